/*
 * Holds one user category assignment for display and for a step-by-step edit flow, plus read-only
 * views derived from its raw fields. GroupIds feeds a comma string, a set and a link flag, and
 * WorkstationId with StationName feeds a host list of zero or one item. ProxyUserCategory selects
 * what AssignedTo and AssignedToExp show. Each derived property is recomputed on every read from
 * the current field values.
 */
using Proxy.Common;
using Proxy.Common.Enums;
using Proxy.Common.Utils;
using Proxy.Entity.Common;
using System;
using System.Collections.Generic;
using Proxy.Common.Resources;

namespace Proxy.Entity.Web
{
    public partial class UserCategoryData : BrineLioBase
    {
        public Guid UserCategoryId { get; set; }
        public string ObjectName { get; set; }
        public string ObjectSID { get; set; }
        public string ObjectType { get; set; }
        public string ObjectImage { get; set; }
        public string DateTimeFormat { get; set; }
        public DateTime? LastLogin { get; set; }
        /// <summary>
        /// Gives an empty string when there is no login time; otherwise ProxyUtils formats the time
        /// with DateTimeFormat.
        /// </summary>
        public string LastLoginDisplay
        {
            get
            {
                if (LastLogin != null)
                    return ProxyUtils.ToDateTimeString(LastLogin.Value, DateTimeFormat);
                else
                    return string.Empty;
            }
        }

        public DateTime DateCreated { get; set; }
        public DateTime DateModified { get; set; }
        public GroupsList GroupsList { get; set; }

        public string[] GroupIds { get; set; }
        /// <summary>
        /// Null and empty GroupIds both give an empty string, so ProxyUtils.ConvertToCommaDelStr
        /// only ever receives a non-empty array.
        /// </summary>
        public string GroupIdString
        {
            get
            {
                if (GroupIds != null && GroupIds.Length > 0)
                    return ProxyUtils.ConvertToCommaDelStr(GroupIds);
                else
                    return string.Empty;
            }
        }
        /// <summary>
        /// Returns a new set on each read, so adding to it does not change GroupIds. Duplicate ids
        /// collapse, and matching uses the default case-sensitive string comparison.
        /// </summary>
        public HashSet<string> GroupIdsHash
        {
            get
            {
                HashSet<string> groupIdHash = new HashSet<string>();
                if (GroupIds != null && GroupIds.Length > 0)
                {
                    foreach (string obj in GroupIds)
                    {
                        groupIdHash.Add(obj);
                    }
                }
                return groupIdHash;
            }
        }

        public string[] SavedGroupIds { get; set; }
        /// <summary>
        /// Built the same way as GroupIdsHash but from SavedGroupIds; null or empty input gives an
        /// empty set.
        /// </summary>
        public HashSet<string> SavedGroupIdsHash
        {
            get
            {
                HashSet<string> groupIdHash = new HashSet<string>();
                if (SavedGroupIds != null && SavedGroupIds.Length > 0)
                {
                    foreach (string obj in SavedGroupIds)
                    {
                        groupIdHash.Add(obj);
                    }
                }
                return groupIdHash;
            }
        }

        public Guid? WorkstationId { get; set; }
        public string StationName { get; set; }
        public string StationNameExp { get; set; }
        public HostListItemCollection SelectedHost
        {
            get
            {
                return PersonalUSerHost();
            }
        }

        /// <summary>
        /// Returns an empty collection when WorkstationId is null. Otherwise it holds one item
        /// whose name is StationName passed through ProxyUtils.DecodeString, and the collection is
        /// rebuilt on each read.
        /// </summary>
        private HostListItemCollection PersonalUSerHost()
        {
            HostListItemCollection hostListItemCollection = new HostListItemCollection();
            if (WorkstationId != null)
            {
                hostListItemCollection.Add(new HostListItem
                {
                    HostId = WorkstationId.Value,
                    StationName = ProxyUtils.DecodeString(StationName)
                });
            }
            return hostListItemCollection;
        }

        public string IpAddress { get; set; }
        public ProxyUserCategory ProxyUserCategory { get; set; }
        public string UserCategoryDisplay
        {
            get { return GetUserCategoryDisplay(ProxyUserCategory); }
        }

        /// <summary>
        /// True only with two or more group ids; null, empty and single-entry arrays give false.
        /// </summary>
        public bool IsLinkDisplay
        {
            get
            {
                return (GroupIds != null && GroupIds.Length > 1);
            }
        }
        /// <summary>
        /// Local user groups show GroupName and personal users show StationName; every other
        /// category gives an empty string.
        /// </summary>
        public string AssignedTo 
        { 
            get
            {
                if (ProxyUserCategory == ProxyUserCategory.LocalUserGroup)
                {
                    return GroupName;
                }

                if (ProxyUserCategory == ProxyUserCategory.PersonalUser)
                {
                    return StationName;
                }

               return string.Empty;
            } 
        }

        /// <summary>
        /// Makes the same choice as AssignedTo, except that personal users show StationNameExp
        /// instead of StationName.
        /// </summary>
        public string AssignedToExp
        {
            get
            {
                if (ProxyUserCategory == ProxyUserCategory.LocalUserGroup)
                {
                    return GroupName;
                }
                else if (ProxyUserCategory == ProxyUserCategory.PersonalUser)
                {
                    return StationNameExp;
                }
                return string.Empty;
            }
        }

        public string GroupName { get; set; }        
        public bool EditPermission { get; set; }
        public bool DeletePermission { get; set; }

        public int StepNumber { get; set; }
        public bool IsNewRecord { get; set; }
        public NewAce NewAceObject { get; set; }
        public string Previous { get; set; }
        public string Next { get; set; }
        public string NextButtonText { get; set; }
    }
}
