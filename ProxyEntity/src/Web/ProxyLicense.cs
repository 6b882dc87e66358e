/*
 * Plain data holders for a license screen: license limits and current usage, logged license
 * events, and selectable group lists. Each maximum limit is stored as an int Count property, and a
 * paired read-only string property formats it on every read. A license event converts a stored
 * file time into display text using the time offset and format fixed by its constructor. A group
 * list turns its item collection into a comma-joined id string or an id array, and treats a null
 * collection as empty.
 */
using System;
using Proxy.Common.Utils;

namespace Proxy.Entity.Web
{
    public class ProxyLicense : BrineLioBase
    {
        public ProxyLicenseKeyCollection LicenseKeys { get; set; }

        public string MaxHosts { get; set; }

        public string CurrentHosts { get; set; }

        public string Company { get; set; }

        public bool IsFIPSMode { get; set; }

        public bool IsLicenseValid { get; set; }

        public bool IsTrialLicense { get; set; }

        public object TrialExpiration { get; set; }

        public string TrialInfo { get; set; }

        public string TrialInfoEx { get; set; }

        public string UserName { get; set; }

        public int MaxManagedHostsCount { get; set; }

        /// <summary>
        /// Each Max string view is computed from its int Count property on every read, so only the
        /// Count can be set; a count of 25 shows "25" and a count of 0 shows "0".
        /// </summary>
        public string MaxManagedHosts
        {
            get 
            {
                return this.MaxManagedHostsCount.ToString();
            }
        }

        public int MaxManagedHostsTSCount { get; set; }

        public string MaxManagedHostsTS
        {
            get
            {
                return this.MaxManagedHostsTSCount.ToString();
            }
        }

        public int MaxManagedHostsHDCount { get; set; }

        /// <summary>
        /// Unlike the other Max views, a zero or negative HD count gives an empty string, so 0
        /// shows blank while 5 shows "5".
        /// </summary>
        public string MaxManagedHostsHD
        {
            get 
            {
                if (this.MaxManagedHostsHDCount <= 0)
                    return string.Empty;

                return this.MaxManagedHostsHDCount.ToString();
            }
        }

        public int MaxManagedHostsVDICount { get; set; }

        public string MaxManagedHostsVDI
        {
            get
            {
                return this.MaxManagedHostsVDICount.ToString();
            }
        }

        public int MaxConcurrentAdminsCount { get; set; }

        public string MaxConcurrentAdmins
        {
            get
            {
                return this.MaxConcurrentAdminsCount.ToString();
            }
        }

        public int MaxConcurrentMastersCount { get; set; }

        public string MaxConcurrentMasters
        {
            get
            {
                return this.MaxConcurrentMastersCount.ToString();
            }
        }

        public int MaxConcurrentUsersCount { get; set; }

        public string MaxConcurrentUsers
        {
            get
            {
                return this.MaxConcurrentUsersCount.ToString();
            }
        }

        public string CurrentManagedHosts { get; set; }

        public string CurrentManagedHostsTS { get; set; }

        public string CurrentManagedHostsHDSession { get; set; }

        public string CurrentManagedHostsHDPinned { get; set; }

        public string CurrentManagedHostsVDI { get; set; }

        public string CurrentConcurrentAdmins { get; set; }

        public string CurrentConcurrentMasters { get; set; }

        public string CurrentConcurrentUsers { get; set; }

        public string CurrentConcurrentLimitedAdmins { get; set; }

        public bool SupportHostOnDemand { get; set; }

        public int LicenseModel { get; set; }
    }

    /// <summary>
    /// Has every ProxyLicense member plus a Version string.
    /// </summary>
    public class HostLicense : ProxyLicense
    {
        public string Version { get; set; }
    }

    public partial class ProxyLicenseEvent : BrineLioBase
    {
        /// <summary>
        /// Uses a zero offset and an empty format, so display times stay in UTC.
        /// </summary>
        public ProxyLicenseEvent()
        {
            this.LocalTimeOffset = new TimeSpan();
            this.DateTimeFormat = string.Empty;
        }

        public ProxyLicenseEvent(TimeSpan localTimeOffset, string dateTimeFormat)
        {
            this.LocalTimeOffset = localTimeOffset;
            this.DateTimeFormat = dateTimeFormat;
        }

        /// <summary>
        /// LocalTimeOffset and DateTimeFormat have private setters, so only a constructor can set
        /// them and they stay fixed for the event's lifetime.
        /// </summary>
        public TimeSpan LocalTimeOffset { get; private set; }

        public string DateTimeFormat { get; private set; }

        public long LicenseEventId { get; set; }

        public string ClientWksId { get; set; }

        public string ClientAppId { get; set; }

        public string ClientAddress { get; set; }

        public string ClientUser { get; set; }

        /// <summary>
        /// LicenseExceedTimeDisplay reads this as a Windows file time in UTC, counted in
        /// 100-nanosecond ticks since 1601.
        /// </summary>
        public long LicenseExceedTime { get; set; }

        public string LicenseExceedTimeDisplay
        {
            get
            {
                // The file time becomes a UTC DateTime, is shifted by LocalTimeOffset, and is then
                // formatted with DateTimeFormat; with a +2 hour offset, 10:00 UTC displays as
                // 12:00. A negative file time makes DateTime.FromFileTimeUtc throw
                // ArgumentOutOfRangeException.
                return ProxyUtils.ToDateTimeString(DateTime.FromFileTimeUtc(LicenseExceedTime).Add(LocalTimeOffset), DateTimeFormat);
            }
        }

        public int EventId { get; set; }

        /// <summary>
        /// Only event ids 700, 701 and 702 have labels; every other id shows an empty string.
        /// </summary>
        public string EventIdDisplay
        {
            get
            {
                if (EventId == 700)
                    return "Gateway Admin";

                if (EventId == 701)
                    return "Remote Desktop";

                if (EventId == 702)
                    return "Limited Admin";

                return string.Empty;
            }
        }

        public int TotalCount { get; set; }

        public Proxy.Common.Enums.ProxyUserCategory UserCategory { get; set; }

        /// <summary>
        /// Calls GetUserCategoryDisplay on every read, so the text follows later changes to
        /// UserCategory.
        /// </summary>
        public string UserCategoryDisplay
        {
            get
            {
                return GetUserCategoryDisplay(UserCategory);
            }
        }

        public int MaxLicenseCount { get; set; }

        public string UserCategoryName { get; set; }

        public string StationName { get; set; }

        public string WorkstationId { get; set; }
    }

    public class ProxyLicenseEventCollection : ProxyCollectionBase<ProxyLicenseEvent>
    {
    }

    public partial class GroupsList : BrineLioBase
    {
        public Proxy.Common.Enums.GroupListDisplayMode DisplayMode { get; set; }

        public GroupsListItemCollection DisplayList { get; set; }

        /// <summary>
        /// Joins the group ids in DisplayList order with commas; a null list and an empty list both
        /// give an empty string.
        /// </summary>
        public string GroupIdString
        {
            get
            {
                if (DisplayList == null)
                    return string.Empty;

                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                foreach (GroupsListItem item in DisplayList)
                {
                    // A Guid string is never empty, so the builder is empty only before the first
                    // item, and every item except the first gets a leading comma; two items give
                    // "a,b" with no trailing comma.
                    sb.Append(sb.Length == 0 ? string.Empty : ",");
                    sb.Append(item.GroupId.ToString());
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Holds the same ids as GroupIdString, but as an array; a null DisplayList gives an empty
        /// array, not null.
        /// </summary>
        public string[] GroupIdArray
        {
            get
            {
                System.Collections.Generic.List<string> resultList = new System.Collections.Generic.List<string>();
                if (DisplayList != null)
                {
                    foreach (GroupsListItem item in DisplayList)
                    {
                        resultList.Add(item.GroupId.ToString());
                    }
                }
                return resultList.ToArray();
            }
        }
    }

    public partial class GroupsListItem : BrineLioBase
    {
        public System.Guid GroupId { get; set; }

        public string GroupName { get; set; }

        public int GroupType { get; set; }

        /// <summary>
        /// Joins the group id and the type with an underscore, for example "&lt;guid&gt;_3" for
        /// type 3, so one group listed under two types gets two different ids.
        /// </summary>
        public string GroupDdlId { get { return GroupId.ToString() + "_" + GroupType.ToString(); } }

        public bool IsSelected { get; set; }
    }

    public class GroupsListItemCollection : ProxyCollectionBase<GroupsListItem>
    {
    }
}
