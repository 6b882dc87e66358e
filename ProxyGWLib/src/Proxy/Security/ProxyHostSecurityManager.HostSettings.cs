/*
 * Reads the connected host's admin, service, settings and terminal-services-user descriptors into
 * rights collections for the permission editor, and writes edited collections back. It also lists
 * the domains and accounts the editor can pick from. Read turns each ACE into an entry through a
 * constructor delegate, so one loop serves every rights type, and a descriptor the caller may not
 * read yields an empty collection. Writes are gated on the caller's read and write flags for each
 * kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using PRXCMNLib;
using Proxy.Common.Enums;
using Proxy.Common.Utils;
using Proxy.Entity.Security;
using Proxy.Entity.Web;

namespace Proxy.Security
{
    /// <summary>The connected host's own descriptors (admin, service, settings, terminal-services users) read as rights entries and written back.</summary>
    public partial class ProxyHostSecurityManager
    {
        /// <summary>
        /// Passing null for a kind the caller may not read makes Read return that collection empty.
        /// </summary>
        public RemoteHostSecurity GetRemoteHostSecurity(string locale, bool readService, bool readSettings, bool readAdmin)
        {
            var admin = m_Host.Admin;
            return new RemoteHostSecurity
            {
                HostServiceRights = Read(new HostServiceRightsCollection(), readService ? admin.serviceSecurity : null, (m, n, s, i, p, t) => new HostServiceRights(m, n, s, null, ProxyAccountType.User, i, Guid.Empty, null, p, t, ""), locale),
                HostSettingsRights = Read(new HostSettingsRightsCollection(), readSettings ? admin.settingsSecurity : null, (m, n, s, i, p, t) => new HostSettingsRights(m, n, s, null, ProxyAccountType.User, i, Guid.Empty, null, p, t, ""), locale),
                HostAdminRights = Read(new HostAdminRightsCollection(), readAdmin ? admin.adminSecurity : null, (m, n, s, i, p, t) => new HostAdminRights(m, n, s, null, ProxyAccountType.User, i, Guid.Empty, null, p, t, ""), locale),
            };
        }

        /// <summary>Writes the changed entries of each kind the caller may both read and write.</summary>
        public void SetRemoteHostSecurity(RemoteHostSecurity rhs, bool readService, bool writeService, bool readSettings, bool writeSettings, bool readAdmin, bool writeAdmin)
        {
            // A kind is written only when both its read and write flags are set, matching
            // GetRemoteHostSecurity, which leaves unreadable kinds empty.
            var admin = m_Host.Admin;
            if (readService && writeService) WriteChanged(admin.serviceSecurity, rhs.HostServiceRights);
            if (readSettings && writeSettings) WriteChanged(admin.settingsSecurity, rhs.HostSettingsRights);
            if (readAdmin && writeAdmin) WriteChanged(admin.adminSecurity, rhs.HostAdminRights);
        }

        public TSUsersSecurity GetTSUsersSecurity(string locale)
        {
            return new TSUsersSecurity
            {
                TSUsersRights = Read(new TSUsersRightsCollection(), m_Host.Admin.tsUsersSecurity, (m, n, s, i, p, t) => new TSUsersRights(m, n, s, null, ProxyAccountType.User, i, Guid.Empty, null, p, t, ""), locale)
            };
        }

        public void SetTSUsersSecurity(TSUsersSecurity tss, bool read, bool write)
        {
            if (read && write)
                WriteChanged(m_Host.Admin.tsUsersSecurity, tss.TSUsersRights);
        }

        /// <summary>The host's own machine and the directory's domains (the host's domain) are the authorities its accounts are looked up in.</summary>
        public DomainInfoCollection SearchableDomains(out string defaultDomain, bool service, bool settings, bool admin, bool tsUsers)
        {
            // The host's StationName setting names the machine entry, falling back to the local
            // machine name when the host lacks it. Each directory domain follows as "key (value)".
            defaultDomain = m_Host.Admin.getSetting("StationName") ?? Environment.MachineName;
            var domains = new DomainInfoCollection { new DomainInfo(defaultDomain) };
            foreach (var domain in DirectoryStandIn.DirectoryFile.Load().Domains)
                domains.Add(new DomainInfo(domain.Key + " (" + domain.Value + ")"));
            return domains;
        }

        /// <summary>
        /// The accounts of the directory's domain, or on the host's machine those the host knows (named in its
        /// descriptors, and the connected account), whose name holds the text, at most 20; matchingItems counts them all.
        /// </summary>
        public ADSearchResultCollection SearchRemoteHostADByName(string domainName, string text, ProxyAccountType accountType, out int matchingItems,
            bool service, bool settings, bool admin)
        {
            var a = m_Host.Admin;
            var domain = new DomainInfo(domainName);
            // A directory domain offers all of its accounts. Otherwise the candidates are the
            // accounts named in the host's four descriptors plus the connected account, with nulls
            // dropped and each SID kept once.
            var sids = domain.IsActiveDirectory ? DirectoryStandIn.DirectoryFile.Load().Search(domain.NetBIOSName, "", true, true, int.MaxValue).Select(d => d.Id)
                : new[] { a.adminSecurity, a.serviceSecurity, a.settingsSecurity, a.tsUsersSecurity }.SelectMany(Aces)
                .Select(ace => ace.SecurityIdentifier.Value).Concat(new[] { m_Host.AccountId }).Where(s => s != null).Distinct();
            // Each SID is resolved to a name, and unresolved ones (null name) are dropped. A name
            // is kept when it contains the text, ignoring case; a null text matches every name.
            // The results are then sorted by name.
            var hits = sids.Select(s => new ADSearchResult { AccountId = s, AccountName = TransformUtils.UserSIDToName(new SecurityIdentifier(s)), AccountType = ProxyAccountType.User, AccountAuthority = domainName })
                .Where(r => r.AccountName != null && r.AccountName.IndexOf(text ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0).OrderBy(r => r.AccountName).ToList();
            // Counted before the cap: with 35 matches, matchingItems is 35 and the first 20
            // alphabetically are returned.
            matchingItems = hits.Count;
            var result = new ADSearchResultCollection();
            foreach (var hit in hits.Take(20))
            {
                hit.DisplayName = hit.AccountName;
                result.Add(hit);
            }
            return result;
        }

        /// <summary>
        /// Builds one collection's rights type from an ACE's mask, account name, SID, inherited
        /// flag, propagation and ACE type.
        /// </summary>
        private delegate SecurityRights Entry(int mask, string name, string sid, bool inherited, PropagationType propagation, AceType type);

        /// <summary>The descriptor's entries (none when it may not be read), each with its rights parsed for the editor and unchanged.</summary>
        private TCollection Read<TCollection>(TCollection list, IProxySecurity sec, Entry make, string locale) where TCollection : System.Collections.IList
        {
            if (sec == null)
                return list;
            foreach (CommonAce ace in Aces(sec))
            {
                // With container-inherit the entry also covers child objects; without it the entry
                // covers the object alone.
                PropagationType propagation = (ace.AceFlags & AceFlags.ContainerInherit) != 0 ? PropagationType.CurrentAndChildObjects : PropagationType.CurrentObject;
                SecurityRights r = make(ace.AccessMask, TransformUtils.UserSIDToName(ace.SecurityIdentifier), ace.SecurityIdentifier.Value, ace.IsInherited, propagation, ace.AceType);
                // Both rights lists come from the same mask, under the entry's specific and
                // general keys. A zero mask gets an empty permission text.
                r.SpecificRights = ParseAccessRights(r.SpecificRightsKey, ace.AccessMask, null, locale);
                r.GeneralRights = ParseAccessRights(r.GeneralRightsKey, ace.AccessMask, r.SpecificRightsKey, locale);
                r.PermissionString = ace.AccessMask == 0 ? string.Empty : GetPermissionText(ace.AccessMask, r.GeneralRightsKey, locale);
                // None marks the entry as unchanged since it was read.
                r.CurrentState = DataState.None;
                list.Add(r);
            }
            return list;
        }
    }
}
