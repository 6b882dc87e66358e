/*
 * Adds setting value types and console-side members to the settings model. These cover a generic
 * setting item, a stored screen-profile value, and the console's own setting fields and view
 * flags. They also cover group-id-to-name translation for auto recording and host grouping rules,
 * a system-report row, subscription usage figures, and the capability mask a licence grants. Both
 * TranslateGroupIdToNames methods read the user's groups and return false when a referenced group
 * is not found, so a caller can tell a dangling id apart.
 */
using System.Collections.Generic;
using System.Linq;
using Proxy.Common.Enums;

namespace Proxy.Entity.Web
{
    /// <summary>A setting of any value type; DataState is its Status.</summary>
    public class ValueSettingItem<T> : SettingItemBase
    {
        /// <summary>
        /// Sets Name, Group and Value only; Status, and so DataState, keeps whatever the base class
        /// starts it with.
        /// </summary>
        public ValueSettingItem(string name, SettingGroup group, T value)
        {
            Name = name;
            Group = group;
            Value = value;
        }

        public T Value { get; set; }
        /// <summary>
        /// No storage of its own: reading or writing DataState reads or writes the base Status.
        /// </summary>
        public DataState DataState { get { return Status; } set { Status = value; } }
    }

    /// <summary>A Host-on-Demand screen profile as stored: the user-mode profile's id, or the custom profile's JSON.</summary>
    public class HodProfileValue
    {
        public string ProfileId { get; set; }
        public string Definition { get; set; }
        /// <summary>
        /// A null Definition yields an empty string, never null; ProfileId plays no part in the
        /// result.
        /// </summary>
        public string ToJson() { return Definition ?? string.Empty; }
    }

    /// <summary>The console-side settings (network access, on-demand apps, Host on Demand, web console) kept in the database.</summary>
    public partial class ProxySetting
    {
        public ValueSettingItem<ProxyAccountCollection> AutoRecordingUsers { get; set; }

        public StringSettingItem GatewaySpecifierInternal { get; set; }
        public StringSettingItem GatewayProtocolInternal { get; set; }
        public StringSettingItem GatewaySpecifierExternal { get; set; }
        public StringSettingItem GatewayProtocolExternal { get; set; }
        public ValueSettingItem<OnDemandAppsMode> OnDemandAppsUrlMode { get; set; }
        public StringSettingItem OnDemandAppsCustomURL { get; set; }
        public StringSettingItem HodAdditionalGateways { get; set; }

        public StringSettingItem HodStationName { get; set; }
        public ValueSettingItem<HostPermission> HodPermissionToConnect { get; set; }
        public IntSettingItem HodPermissionToConnectTimeout { get; set; }
        public BoolSettingItem HodLockWorkstationOnDefault { get; set; }
        public ValueSettingItem<HODFileDeliveryMode> HodJsonDeliveryMode { get; set; }
        public StringSettingItem HodExtensionTag { get; set; }
        public ValueSettingItem<HostServicesEnabled> HodHostServicesEnabled { get; set; }
        public ValueSettingItem<HodContextMode> HodContextMode { get; set; }
        public ValueSettingItem<HodProfileValue> HodCurrentUserModeProfile { get; set; }
        public ValueSettingItem<HodProfileValue> HodCustomProfile { get; set; }

        public IntSettingItem WebConsoleDefaultTableSize { get; set; }
        /// <summary>
        /// The table-size bounds default to 5 and 100 unless a caller assigns others. They are
        /// plain ints, not setting items, and SetGatewaysettings never writes them.
        /// </summary>
        public int WebConsoleDefaultTableSizeMin { get; set; } = 5;
        public int WebConsoleDefaultTableSizeMax { get; set; } = 100;
        public BoolSettingItem WebConsoleDisplayCustomStyle { get; set; }
        public BoolSettingItem WebConsoleHideInactiveTab { get; set; }
        public StringSettingItem WebConsoleGatewayMessage { get; set; }
        public BoolSettingItem WebConsoleShowQuickConnect { get; set; }

        /// <summary>
        /// Plain view/edit flags per settings group, false unless set; SetGatewaysettings writes
        /// none of them.
        /// </summary>
        public bool ViewSMTPPermission { get; set; }
        public bool EditSMTPPermission { get; set; }
        public bool ViewWebConsoleSettingPermission { get; set; }
        public bool EditWebConsoleSettingPermission { get; set; }
        public bool ViewHodSettingPermission { get; set; }
        public bool EditHodSettingPermission { get; set; }
        public bool ViewOnDemandAppsModePermission { get; set; }
        public bool EditOnDemandAppsModePermission { get; set; }
        public bool ViewAccessInternalPermission { get; set; }
        public bool EditAccessInternalPermission { get; set; }
        public bool ViewAccessExternalPermission { get; set; }
        public bool EditAccessExternalPermission { get; set; }
        public bool RecordingSupported { get; set; }
        public bool AutoRecordingSupported { get; set; }
        public StringSettingItem DefaultManagedGroupId { get; set; }
        public StringSettingItem DefaultManagedGroupName { get; set; }
    }

    public partial class AutoRecordingGroupsList
    {
        /// <summary>
        /// Comma-joined names of the recorded groups, rebuilt on each TranslateGroupIdToNames call.
        /// </summary>
        private string displayList;

        /// <summary>Lists the user's groups for the dialog and names the recorded ones (none when no group is recorded); false when a recorded group is not among them.</summary>
        public bool TranslateGroupIdToNames(UserGroupCollection userGroups)
        {
            // GroupsList is replaced, not appended to, so repeated calls never duplicate rows.
            // Each row's name prefers the parent-path name and falls back to GroupName.
            GroupsList = new GroupsListItemCollection();
            foreach (UserGroup g in userGroups)
                GroupsList.Add(new GroupsListItem(g.GroupId, g.GroupNameWithParentPath ?? g.GroupName, g.GroupNameWithParentPath, (int)g.GroupType));
            // Each id in GroupsArray maps to the first row with the same Guid, in GroupsArray
            // order. It maps to null when the id does not parse as a Guid or no row matches.
            var recorded = GroupsArray.Select(id => GroupsList.FirstOrDefault(i => System.Guid.TryParse(id, out var gid) && i.GroupId == gid)).ToList();
            // string.Join writes a null entry as empty text. For example, ids [A, bad] with A
            // named Sales give "Sales,", and the method returns false.
            displayList = string.Join(",", recorded.Select(i => i?.GroupName));
            // An empty GroupsArray gives an empty list, so All is true and displayList is empty.
            return recorded.All(i => i != null);
        }
    }

    /// <summary>A system information report the gateway wrote, as the reports grid lists it.</summary>
    public class SysInfoReport
    {
        public string FileName { get; set; }
        public System.DateTime Generated { get; set; }
        public string GeneratedDisplay { get; set; }
        public long Size { get; set; }
    }

    public class ProxySysInfoCollection : ProxyCollectionBase<SysInfoReport>
    {
    }

    public partial class GatewayConfig
    {
        public int GatewayOrdinal { get; set; }
        public string GatewayKey { get; set; }
        public bool GatewayConfigsEditable { get; set; }
        public int TotalConfigItems { get; set; }
        public bool IsHODTemplate { get; set; }
    }

    public partial class HostGroupingRule
    {
        /// <summary>An AD security group rule's "keep hierarchy" option (content "domain|1").</summary>
        public bool ExtraInfo { get; set; }
    }

    public partial class HostGroupingRuleItem
    {
        /// <summary>Names the rules' groups from the user's groups; false when a group of a rule is not among them.</summary>
        public bool TranslateGroupIdToNames(UserGroupCollection userGroups)
        {
            // Keys use the braced form of Guid.ToString("B"), lowercased; a later group with the
            // same id overwrites the earlier entry.
            var names = new Dictionary<string, string>();
            foreach (UserGroup g in userGroups)
                names[g.GroupId.ToString("B").ToLower()] = g.GroupNameWithParentPath ?? g.GroupName;
            // The dictionary overload does the naming; this method only builds its input and then
            // judges the rules.
            TranslateGroupIdToNames(names);
            // A rule passes when it is an AD rule, has no group, or its lowercased group matches a
            // key. A group stored without braces never matches a key and makes the result false.
            return Value.All(r => r.RuleType == HostGroupingRuleType.AD || r.Group == null || names.ContainsKey(r.Group.ToLower()));
        }
    }

    public partial class HostSetting
    {
        public HostSetting(string locale, ProxyHostPermission hostPermissions, string dateTimeFormat, string brandName)
            : this(locale, hostPermissions, dateTimeFormat)
        {
        }
    }

    /// <summary>A hosted subscription's limits and current use.</summary>
    public class HostedSubscriptionUsage
    {
        public int AdminUserInUse { get; set; }
        public int AdminUserLimit { get; set; }
        public int ConcurrentUserInUse { get; set; }
        public int ConcurrentUserLimit { get; set; }
        public int ManagedHostInUse { get; set; }
        public int ManagedHostLimit { get; set; }
    }

    public partial class GatewayLicense
    {
        /// <summary>ProxyProductCaps a valid licence grants: the base set plus its licensed recording, terminal and management.</summary>
        public ulong LicenseCaps
        {
            get
            {
                // An invalid licence grants nothing: 0, not even the base set.
                if (!IsLicenseValid) return 0;
                // Example: a valid licence with recording and terminal but no management gives
                // Base | Recording | Terminal. Remote management maps to HostAccessCapture.
                var caps = ProxyProductCaps.Base;
                if (RecordingSupported) caps |= ProxyProductCaps.Recording;
                if (RemoteTerminalSupported) caps |= ProxyProductCaps.Terminal;
                if (RemoteManagementSupported) caps |= ProxyProductCaps.HostAccessCapture;
                // The flag values of ProxyProductCaps carry over unchanged into the ulong.
                return (ulong)caps;
            }
        }
        public string CurrentSubscriptions { get; set; }
        public string MaxSubscriptions { get; set; }
    }
}
