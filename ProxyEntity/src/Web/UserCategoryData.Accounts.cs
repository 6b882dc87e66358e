using System;
using Proxy.Common.Enums;
using Proxy.Common.Utils;

namespace Proxy.Entity.Web
{
    /// <summary>The account a user category row belongs to, as the console's accounts pages and import wizard name it.</summary>
    public partial class UserCategoryData
    {
        public int IdentityId { get; set; }
        public string AccountName { get { return ObjectName; } set { ObjectName = value; } }
        public string AccountId { get { return ObjectSID; } set { ObjectSID = value; } }
        public string AccountAuthority { get; set; }
        public string EmailAddress { get; set; }
        public string DisplayName { get; set; }
        public ProxyAccountType AccountType
        {
            get { return Enum.TryParse(ObjectType, out ProxyAccountType type) ? type : ProxyAccountType.Unknown; }
            set { ObjectType = value.ToString(); }
        }
        public string AccountTypeDislay { get { return AccountType.ToString(); } }
        /// <summary>The stored category number in the console's names.</summary>
        public UserCategoryEnum UserCategory { get { return (UserCategoryEnum)ProxyUserCategory; } set { ProxyUserCategory = (ProxyUserCategory)value; } }
        public bool IsOperationModeHosted { get; set; }
    }

    /// <summary>An identity of the gateway with its directory details, last log-in and (hosted) subscription.</summary>
    public partial class GatewayAccount
    {
        public int IdentityId { get; set; }
        public string AccountAuthority { get; set; }
        public string DisplayName { get; set; }
        public string EmailAddress { get; set; }
        public DateTime? LastLogin { get; set; }
        public string DateTimeFormat { get; set; }
        public string LastLoginDisplay { get { return LastLogin == null ? string.Empty : ProxyUtils.ToDateTimeString(LastLogin.Value, DateTimeFormat); } }
        public string Subscription { get; set; }
    }

    public partial class GroupsList
    {
        public GroupsList() { }

        /// <summary>The given groups (ids; empty ones skipped) listed for the display mode, each marked selected or not.</summary>
        public GroupsList(Proxy.Common.Enums.GroupListDisplayMode displayMode, string[] groupIds, bool selected)
        {
            DisplayMode = displayMode;
            DisplayList = new GroupsListItemCollection();
            foreach (string id in groupIds ?? new string[0])
                if (Guid.TryParse(id, out Guid groupId))
                    DisplayList.Add(new GroupsListItem { GroupId = groupId, IsSelected = selected });
        }

        /// <summary>As above, the ids given as a comma-separated list.</summary>
        public GroupsList(Proxy.Common.Enums.GroupListDisplayMode displayMode, string groupIds, bool selected)
            : this(displayMode, (groupIds ?? string.Empty).Split(','), selected) { }
    }

    public class ProxyGroupSecurityCollection : ProxyCollectionBase<ProxyGroupSecurity>
    {
    }

    public class ProxyHostSecurityCollection : ProxyCollectionBase<ProxyHostSecurity>
    {
    }
}
