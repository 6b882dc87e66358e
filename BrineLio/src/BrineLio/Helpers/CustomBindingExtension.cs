/*
 * Turns grid group descriptors into nested AggregateFunctionsGroup trees, in memory, for six row
 * types: hosts, clients, concurrent-user details, gateway settings, host settings, recordings and
 * sessions. Each public Apply method walks the descriptors from last to first. The first matching
 * descriptor it meets builds the leaf grouping, whose Items are the rows themselves. Each later
 * match wraps the selector built so far in an outer level, whose Items are the inner groups.
 * Descriptors naming any other member are skipped, and the finished selector runs once over the
 * data and is materialised into a list.
 */
using Kendo.Mvc;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.Infrastructure;
using Proxy.Entity.Gateway;
using Proxy.Entity.Web;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace BrineLio.Helpers
{
    /// <summary>
    /// BuildMasterGroup has overloads for ActiveHost, ProxyRecordingEvent and UserSession, and the
    /// compiler picks one by the element type of the selector passed as the second argument.
    /// </summary>
    public static class CustomBindingExtension
    {
        /// <summary>
        /// Groups hosts by StationName only. At least one descriptor must have Member
        /// "StationName"; otherwise selector is still null when it is invoked and a
        /// NullReferenceException is thrown.
        /// </summary>
        public static IEnumerable ApplyMasterGrouping(this IQueryable<ActiveHost> data, IList<GroupDescriptor> groupDescriptors)
        {
            // This stays null until the innermost level exists, and that null is also how the loop
            // tells the leaf case from the wrapping case.
            Func<IEnumerable<ActiveHost>, IEnumerable<AggregateFunctionsGroup>> selector = null;

            // Reverse() here is the LINQ extension, so the caller's list is not reordered. The
            // last descriptor becomes the innermost level and the first becomes the outermost. For
            // [StationName, StationName], the second entry builds the leaf and the first wraps it.
            foreach (var groupDescriptor in groupDescriptors.Reverse())
            {
                // Only the first matching descriptor met in reverse order builds the leaf. A
                // non-matching descriptor seen before it is dropped rather than deferred.
                if (selector == null)
                {
                    if (groupDescriptor.Member == "StationName")
                    {
                        selector = (hosts) =>
                        {
                            return BuildInnerHostGroup(hosts, o => o.StationName);
                        };
                    }
                }
                else
                {
                    if (groupDescriptor.Member == "StationName")
                    {
                        // The current selector is passed in and captured, so the new outer level
                        // calls the old one on each of its groups. Hosts in stations X, X and Y
                        // give outer groups X and Y; X has one subgroup X holding two hosts.
                        selector = BuildMasterGroup(o => o.StationName, selector);
                    }
                }
            }

            // The selector takes IEnumerable, so GroupBy binds to the in-memory LINQ operator and
            // the query is enumerated here rather than grouped by its provider. ToList forces all
            // nested lazy Select calls to run before returning.
            return selector(data).ToList();
        }


        /// <summary>
        /// Returns a selector that groups its input by groupSelector. Each group is marked
        /// HasSubgroups, and its rows are handed to the inner selector to build the level below.
        /// </summary>
        private static Func<IEnumerable<ActiveHost>, IEnumerable<AggregateFunctionsGroup>> BuildMasterGroup<T>(
          Expression<Func<ActiveHost, T>> groupSelector,
          Func<IEnumerable<ActiveHost>, IEnumerable<AggregateFunctionsGroup>> selectorBuilder)
        {
            // The returned lambda closes over this local, which holds the inner selector as it was
            // at call time. Reassigning the caller's selector afterwards therefore never makes a
            // level call itself.
            Func<IEnumerable<ActiveHost>, IEnumerable<AggregateFunctionsGroup>> tempSelector = selectorBuilder;

            // Compile and MemberWithoutInstance run each time the returned selector executes, once
            // per parent group. Groups appear in the order their keys first occur in the input,
            // and a null key forms its own group.
            return g => g.GroupBy(groupSelector.Compile()).Select(c => new AggregateFunctionsGroup
            {
                Key = c.Key,
                Member = groupSelector.MemberWithoutInstance(),
                HasSubgroups = true,
                Items = tempSelector(c).ToList()
            });
        }

        /// <summary>
        /// Builds the bottom level. Each group's Items is a list of the raw rows, and HasSubgroups
        /// is left unset so the grid treats the rows as data, not as nested groups.
        /// </summary>
        private static IEnumerable<AggregateFunctionsGroup> BuildInnerHostGroup<T>(IEnumerable<ActiveHost> group, Expression<Func<ActiveHost, T>> groupSelector)
        {
            return group.GroupBy(groupSelector.Compile()).Select(i => new AggregateFunctionsGroup
            {
                Key = i.Key,
                Member = groupSelector.MemberWithoutInstance(),
                Items = i.ToList()
            });
        }

        /// <summary>
        /// Same scheme as the host version, keyed only on Client. With no "Client" descriptor,
        /// selector stays null and the call at the end throws.
        /// </summary>
        public static IEnumerable ApplyClientGrouping(this IQueryable<ActiveClient> data, IList<GroupDescriptor> groupDescriptors)
        {
            Func<IEnumerable<ActiveClient>, IEnumerable<AggregateFunctionsGroup>> selector = null;

            foreach (var groupDescriptor in groupDescriptors.Reverse())
            {
                if (selector == null)
                {
                    if (groupDescriptor.Member == "Client")
                    {
                        selector = (clients) =>
                        {
                            return BuildInnerClientGroup(clients, o => o.Client);
                        };
                    }
                }
                else
                {
                    if (groupDescriptor.Member == "Client")
                    {
                        // Every outer level also keys on Client, so two "Client" descriptors give
                        // each client group a single subgroup with the same key.
                        selector = BuildClientGroup(o => o.Client, selector);
                    }
                }
            }

            return selector(data).ToList();
        }

        private static Func<IEnumerable<ActiveClient>, IEnumerable<AggregateFunctionsGroup>> BuildClientGroup<T>(
          Expression<Func<ActiveClient, T>> groupSelector,
          Func<IEnumerable<ActiveClient>, IEnumerable<AggregateFunctionsGroup>> selectorBuilder)
        {
            Func<IEnumerable<ActiveClient>, IEnumerable<AggregateFunctionsGroup>> tempSelector = selectorBuilder;

            return g => g.GroupBy(groupSelector.Compile()).Select(c => new AggregateFunctionsGroup
            {
                Key = c.Key,
                Member = groupSelector.MemberWithoutInstance(),
                HasSubgroups = true,
                Items = tempSelector(c).ToList()
            });
        }

        /// <summary>
        /// Leaf level for clients; Items holds the ActiveClient rows of one Client value.
        /// </summary>
        private static IEnumerable<AggregateFunctionsGroup> BuildInnerClientGroup<T>(IEnumerable<ActiveClient> group, Expression<Func<ActiveClient, T>> groupSelector)
        {
            return group.GroupBy(groupSelector.Compile()).Select(i => new AggregateFunctionsGroup
            {
                Key = i.Key,
                Member = groupSelector.MemberWithoutInstance(),
                Items = i.ToList()
            });
        }

        /// <summary>
        /// Unlike the other Apply methods, this one is not an extension method and has to be called
        /// as CustomBindingExtension.ApplyConcurrentUsersGrouping(data, descriptors). It needs a
        /// descriptor for "Group".
        /// </summary>
        public static IEnumerable ApplyConcurrentUsersGrouping(IQueryable<ActiveConcurrentUserDetail> data, IList<GroupDescriptor> groupDescriptors)
        {
            Func<IEnumerable<ActiveConcurrentUserDetail>, IEnumerable<AggregateFunctionsGroup>> selector = null;

            foreach (var groupDescriptor in groupDescriptors.Reverse())
            {
                if (selector == null)
                {
                    if (groupDescriptor.Member == "Group")
                    {
                        selector = (hosts) =>
                        {
                            return BuildInnerConcurrentUsersGroup(hosts, o => o.Group);
                        };
                    }
                }
                else
                {
                    if (groupDescriptor.Member == "Group")
                    {
                        selector = BuildConcurrentUserGroup(o => o.Group, selector);
                    }
                }
            }

            return selector(data).ToList();
        }

        /// <summary>
        /// Outer level for concurrent-user details, keyed on whatever groupSelector returns, which
        /// here is Group.
        /// </summary>
        private static Func<IEnumerable<ActiveConcurrentUserDetail>, IEnumerable<AggregateFunctionsGroup>> BuildConcurrentUserGroup<T>(
          Expression<Func<ActiveConcurrentUserDetail, T>> groupSelector,
          Func<IEnumerable<ActiveConcurrentUserDetail>, IEnumerable<AggregateFunctionsGroup>> selectorBuilder)
        {
            Func<IEnumerable<ActiveConcurrentUserDetail>, IEnumerable<AggregateFunctionsGroup>> tempSelector = selectorBuilder;

            return g => g.GroupBy(groupSelector.Compile()).Select(c => new AggregateFunctionsGroup
            {
                Key = c.Key,
                Member = groupSelector.MemberWithoutInstance(),
                HasSubgroups = true,
                Items = tempSelector(c).ToList()
            });
        }

        private static IEnumerable<AggregateFunctionsGroup> BuildInnerConcurrentUsersGroup<T>(IEnumerable<ActiveConcurrentUserDetail> group, Expression<Func<ActiveConcurrentUserDetail, T>> groupSelector)
        {
            return group.GroupBy(groupSelector.Compile()).Select(i => new AggregateFunctionsGroup
            {
                Key = i.Key,
                Member = groupSelector.MemberWithoutInstance(),
                Items = i.ToList()
            });
        }


        /// <summary>
        /// Only a "Group" descriptor can start the chain, and only an "IpAddress" descriptor met
        /// after it adds a level. For [IpAddress, Group], the reversed walk builds a Group leaf and
        /// then wraps it in another Group level. For [Group, IpAddress], the IpAddress entry comes
        /// first while selector is null and is skipped, so the result is a single Group level.
        /// </summary>
        public static IEnumerable ApplyGatewaySettingsGrouping(this IQueryable<SettingItem> data, IList<GroupDescriptor> groupDescriptors)
        {
            Func<IEnumerable<SettingItem>, IEnumerable<AggregateFunctionsGroup>> selector = null;

            foreach (var groupDescriptor in groupDescriptors.Reverse())
            {
                if (selector == null)
                {
                    if (groupDescriptor.Member == "Group")
                    {
                        selector = (hosts) =>
                        {
                            // The leaf level is built from the rows passed to this lambda.
                            return BuildInnerGatewaySettingsGroup(hosts, o => o.Group);
                        };
                    }
                }
                else
                {
                    // An outer level is added only when a descriptor names IpAddress; a setting
                    // has no address, so that level keys on Group.
                    if (groupDescriptor.Member == "IpAddress")
                    {
                        // The outer Member string comes from this selector, so it reports Group
                        // even though the descriptor that triggered it named IpAddress.
                        selector = BuildGatewaySettingsGroup(o => o.Group, selector);
                    }
                }
            }

            // With no "Group" descriptor, selector is null here and invoking it throws.
            return selector(data).ToList();
        }

        /// <summary>
        /// Same as the other outer builders, apart from the order of the initialiser entries, which
        /// does not affect the result.
        /// </summary>
        private static Func<IEnumerable<SettingItem>, IEnumerable<AggregateFunctionsGroup>> BuildGatewaySettingsGroup<T>(
          Expression<Func<SettingItem, T>> groupSelector,
          Func<IEnumerable<SettingItem>, IEnumerable<AggregateFunctionsGroup>> selectorBuilder)
        {
            Func<IEnumerable<SettingItem>, IEnumerable<AggregateFunctionsGroup>> tempSelector = selectorBuilder;

            return g => g.GroupBy(groupSelector.Compile()).Select(c => new AggregateFunctionsGroup
            {
                Key = c.Key,
                HasSubgroups = true,
                Member = groupSelector.MemberWithoutInstance(),
                Items = tempSelector(c).ToList()
            });
        }

        private static IEnumerable<AggregateFunctionsGroup> BuildInnerGatewaySettingsGroup<T>(IEnumerable<SettingItem> group, Expression<Func<SettingItem, T>> groupSelector)
        {
            return group.GroupBy(groupSelector.Compile()).Select(i => new AggregateFunctionsGroup
            {
                Key = i.Key,
                Member = groupSelector.MemberWithoutInstance(),
                Items = i.ToList()
            });
        }

        /// <summary>
        /// For [ValueExt, Group], the reversed walk builds a Group leaf first and then an outer
        /// ValueExt level. Each ValueExt group holds Group subgroups of the settings sharing that
        /// ValueExt. For [Group, ValueExt], ValueExt comes first in reverse while selector is null
        /// and is dropped.
        /// </summary>
        public static IEnumerable ApplyHostSettingsGrouping(this IQueryable<SettingItem> data, IList<GroupDescriptor> groupDescriptors)
        {
            Func<IEnumerable<SettingItem>, IEnumerable<AggregateFunctionsGroup>> selector = null;

            foreach (var groupDescriptor in groupDescriptors.Reverse())
            {
                if (selector == null)
                {
                    if (groupDescriptor.Member == "Group")
                    {
                        selector = (hosts) =>
                        {
                            // Like the gateway version, the leaf level reads the lambda parameter.
                            return BuildInnerHostSettingsGroup(hosts, o => o.Group);
                        };
                    }
                }
                else
                {
                    // An outer level is added only for a ValueExt descriptor, and it keys on
                    // ValueExt.
                    if (groupDescriptor.Member == "ValueExt")
                    {
                        selector = BuildHostSettingsGroup(o => o.ValueExt, selector);
                    }
                }
            }

            // A "Group" descriptor is required; without one the null selector is invoked and
            // throws.
            return selector(data).ToList();
        }

        /// <summary>
        /// Outer level for settings; here the caller supplies ValueExt, so Key and Member come from
        /// ValueExt.
        /// </summary>
        private static Func<IEnumerable<SettingItem>, IEnumerable<AggregateFunctionsGroup>> BuildHostSettingsGroup<T>(
          Expression<Func<SettingItem, T>> groupSelector,
          Func<IEnumerable<SettingItem>, IEnumerable<AggregateFunctionsGroup>> selectorBuilder)
        {
            Func<IEnumerable<SettingItem>, IEnumerable<AggregateFunctionsGroup>> tempSelector = selectorBuilder;

            return g => g.GroupBy(groupSelector.Compile()).Select(c => new AggregateFunctionsGroup
            {
                Key = c.Key,
                Member = groupSelector.MemberWithoutInstance(),
                HasSubgroups = true,
                Items = tempSelector(c).ToList()
            });
        }

        private static IEnumerable<AggregateFunctionsGroup> BuildInnerHostSettingsGroup<T>(IEnumerable<SettingItem> group, Expression<Func<SettingItem, T>> groupSelector)
        {
            return group.GroupBy(groupSelector.Compile()).Select(i => new AggregateFunctionsGroup
            {
                Key = i.Key,
                Member = groupSelector.MemberWithoutInstance(),
                Items = i.ToList()
            });
        }

        /// <summary>
        /// Groups recordings by GroupColumn with the same reverse-order nesting. The outer level
        /// reuses the ProxyRecordingEvent overload of BuildMasterGroup.
        /// </summary>
        public static IEnumerable ApplyRecordingGrouping(this IQueryable<ProxyRecordingEvent> data, IList<GroupDescriptor> groupDescriptors)
        {
            Func<IEnumerable<ProxyRecordingEvent>, IEnumerable<AggregateFunctionsGroup>> selector = null;

            foreach (var groupDescriptor in groupDescriptors.Reverse())
            {
                if (selector == null)
                {
                    if (groupDescriptor.Member == "GroupColumn")
                    {
                        selector = (recordings) =>
                        {
                            return BuildInnerRecordingGroup(recordings, o => o.GroupColumn);
                        };
                    }
                }
                else
                {
                    if (groupDescriptor.Member == "GroupColumn")
                    {
                        // The selector argument is typed over ProxyRecordingEvent, which chooses
                        // that overload and lets o be inferred as ProxyRecordingEvent.
                        selector = BuildMasterGroup(o => o.GroupColumn, selector);
                    }
                }
            }

            return selector(data).ToList();
        }

        /// <summary>
        /// Same outer-level construction as the host overload, for recordings. Its rows go to the
        /// inner selector one GroupColumn group at a time.
        /// </summary>
        private static Func<IEnumerable<ProxyRecordingEvent>, IEnumerable<AggregateFunctionsGroup>> BuildMasterGroup<T>(
          Expression<Func<ProxyRecordingEvent, T>> groupSelector,
          Func<IEnumerable<ProxyRecordingEvent>, IEnumerable<AggregateFunctionsGroup>> selectorBuilder)
        {
            Func<IEnumerable<ProxyRecordingEvent>, IEnumerable<AggregateFunctionsGroup>> tempSelector = selectorBuilder;

            return g => g.GroupBy(groupSelector.Compile()).Select(c => new AggregateFunctionsGroup
            {
                Key = c.Key,
                Member = groupSelector.MemberWithoutInstance(),
                HasSubgroups = true,
                Items = tempSelector(c).ToList()
            });
        }

        /// <summary>
        /// Leaf level for recordings; Items holds the ProxyRecordingEvent rows of one GroupColumn
        /// value.
        /// </summary>
        private static IEnumerable<AggregateFunctionsGroup> BuildInnerRecordingGroup<T>(IEnumerable<ProxyRecordingEvent> group, Expression<Func<ProxyRecordingEvent, T>> groupSelector)
        {
            return group.GroupBy(groupSelector.Compile()).Select(i => new AggregateFunctionsGroup
            {
                Key = i.Key,
                Member = groupSelector.MemberWithoutInstance(),
                Items = i.ToList()
            });
        }

        /// <summary>
        /// Groups sessions by RecordingGroup. A "RecordingGroup" descriptor is required, or the
        /// final call throws on the null selector.
        /// </summary>
        public static IEnumerable ApplySessionGrouping(this IQueryable<UserSession> data, IList<GroupDescriptor> groupDescriptors)
        {
            Func<IEnumerable<UserSession>, IEnumerable<AggregateFunctionsGroup>> selector = null;

            foreach (var groupDescriptor in groupDescriptors.Reverse())
            {
                if (selector == null)
                {
                    if (groupDescriptor.Member == "RecordingGroup")
                    {
                        selector = (sessions) =>
                        {
                            return BuildInnerSessionGroup(sessions, o => o.RecordingGroup);
                        };
                    }
                }
                else
                {
                    if (groupDescriptor.Member == "RecordingGroup")
                    {
                        // The UserSession-typed selector resolves this to the UserSession overload
                        // of BuildMasterGroup.
                        selector = BuildMasterGroup(o => o.RecordingGroup, selector);
                    }
                }
            }

            // Enumerates the sessions once and groups them in memory; the returned list holds the
            // top-level groups only.
            return selector(data).ToList();
        }

        private static Func<IEnumerable<UserSession>, IEnumerable<AggregateFunctionsGroup>> BuildMasterGroup<T>(
          Expression<Func<UserSession, T>> groupSelector,
          Func<IEnumerable<UserSession>, IEnumerable<AggregateFunctionsGroup>> selectorBuilder)
        {
            Func<IEnumerable<UserSession>, IEnumerable<AggregateFunctionsGroup>> tempSelector = selectorBuilder;

            return g => g.GroupBy(groupSelector.Compile()).Select(c => new AggregateFunctionsGroup
            {
                Key = c.Key,
                Member = groupSelector.MemberWithoutInstance(),
                HasSubgroups = true,
                Items = tempSelector(c).ToList()
            });
        }

        /// <summary>
        /// Leaf level for sessions; Items holds the UserSession rows sharing one RecordingGroup
        /// value.
        /// </summary>
        private static IEnumerable<AggregateFunctionsGroup> BuildInnerSessionGroup<T>(IEnumerable<UserSession> group, Expression<Func<UserSession, T>> groupSelector)
        {
            return group.GroupBy(groupSelector.Compile()).Select(i => new AggregateFunctionsGroup
            {
                Key = i.Key,
                Member = groupSelector.MemberWithoutInstance(),
                Items = i.ToList()
            });
        }

    }
}
