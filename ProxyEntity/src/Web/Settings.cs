/*
 * Supplies a settings page with dropdown choices and with editable configuration entries grouped
 * for display. Callers set ConfigValues, BrowserLocale and DisplayHODSection. Reading
 * DisplaySettings then filters ConfigValues by module and key into General, Internal, External
 * and, when enabled, HOD groups of SettingItem rows, each carrying a localized group name and a
 * localized edit caption. The two dropdown lists are built once and cached in fields, while
 * DisplaySettings rebuilds its dictionary from ConfigValues on every read, so it reflects the
 * values set at that moment.
 */
using Proxy.Common;
using Proxy.Common.Enums;
using Proxy.Common.Resources;
using Proxy.Common.Utils;
using Proxy.Entity.Common;
using Proxy.Entity.Gateway;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Proxy.Entity.Web
{
    public class Settings : BrineLioBase
    {
        /// <summary>
        /// Caches for the two dropdown lists; null means not yet built, and each getter fills its
        /// field on first read.
        /// </summary>
        private SortListItemCollection _ddlValues = null;
        private SortListItemCollection _ddlDurationValues = null;
        public string SettingGroup { get; set; }
        public IOrderedEnumerable<ProxyConfig> ConfigValues { get; set; }
        public bool DisplayHODSection { get; set; }
        public string BrowserLocale { get; set; }

        /// <summary>
        /// Page-size choices from 5 to 250, where Text and Value hold the same number string. Later
        /// reads return the same cached instance, so changes callers make to it stay visible.
        /// </summary>
        public SortListItemCollection DafaultTableSizeItems
        {
            get
            {
                if (_ddlValues == null)
                {
                    SortListItemCollection listItems = new SortListItemCollection();
                    listItems.Add(new SortListItem() { Text = "5", Value = "5" });
                    listItems.Add(new SortListItem() { Text = "10", Value = "10" });
                    listItems.Add(new SortListItem() { Text = "15", Value = "15" });
                    listItems.Add(new SortListItem() { Text = "20", Value = "20" });
                    listItems.Add(new SortListItem() { Text = "25", Value = "25" });
                    listItems.Add(new SortListItem() { Text = "50", Value = "50" });
                    listItems.Add(new SortListItem() { Text = "100", Value = "100" });
                    listItems.Add(new SortListItem() { Text = "150", Value = "150" });
                    listItems.Add(new SortListItem() { Text = "250", Value = "250" });
                    _ddlValues = listItems;
                }
                return _ddlValues;
            }
        }

        /// <summary>
        /// Permission timeout choices with Value in seconds, so "5 minutes" is 300. "Unlimited"
        /// maps to 0, matching the 0 case that PopulateDisplaySettings renders as Unlimited.
        /// </summary>
        public SortListItemCollection HostPermissionDurationItems
        {
            get
            {
                if (_ddlDurationValues == null)
                {
                    SortListItemCollection listItems = new SortListItemCollection();
                    listItems.Add(new SortListItem() { Text = "10 seconds", Value = "10" });
                    listItems.Add(new SortListItem() { Text = "30 seconds", Value = "30" });
                    listItems.Add(new SortListItem() { Text = "1 minute", Value = "60" });
                    listItems.Add(new SortListItem() { Text = "2 minutes", Value = "120" });
                    listItems.Add(new SortListItem() { Text = "5 minutes", Value = "300" });
                    listItems.Add(new SortListItem() { Text = "15 minutes", Value = "900" });
                    listItems.Add(new SortListItem() { Text = "Unlimited", Value = "0" });
                    _ddlDurationValues = listItems;
                }
                return _ddlDurationValues;
            }
        }

        /// <summary>
        /// Each read runs PopulateDisplaySettings again and returns a new dictionary. ConfigValues
        /// must be non-null by then, since every filter enumerates it directly.
        /// </summary>
        public Dictionary<ConsoleSettingGroup, SettingItemCollection> DisplaySettings
        {
            get
            {
                return PopulateDisplaySettings();
            }
        }

        private Dictionary<ConsoleSettingGroup, SettingItemCollection> PopulateDisplaySettings()
        {
            Localize localize = LocalizeManager.Localize;
            // The edit caption and the four group names are localized once for BrowserLocale and
            // shared by every row built below.
            string editText = localize.LocalizeString("IDS_ACTION_EDIT", BrowserLocale);
            Dictionary<ConsoleSettingGroup, SettingItemCollection> displayValues = new Dictionary<ConsoleSettingGroup, SettingItemCollection>();
            SettingItemCollection generalSettings = new SettingItemCollection();
            SettingItemCollection internalSettings = new SettingItemCollection();
            SettingItemCollection externalSettings = new SettingItemCollection();
            SettingItemCollection hodSettings = new SettingItemCollection();
            // hodGroupName holds the general caption and labels the General rows, while
            // clickOnceGroupName holds the host-on-demand caption and labels the HOD rows.
            string hodGroupName = localize.LocalizeString("IDS_GENERAL", BrowserLocale);
            string internalGroupName = localize.LocalizeString("IDS_INTERNAL_ACCESS", BrowserLocale);
            string externalGroupName = localize.LocalizeString("IDS_EXTERNAL_ACCESS", BrowserLocale);
            string clickOnceGroupName = localize.LocalizeString("IDS_HOST_ON_DEMAND", BrowserLocale);

            // Internal group: every editable ClickOnce entry except ApplicationUrl, in
            // ConfigValues order, with case-sensitive module and key matches. ApplicationUrl is
            // held back so the next step can add it only in user-defined mode.
            foreach (ProxyConfig item in ConfigValues.Where(p => p.Editable && !p.ConfigKey.Equals("ApplicationUrl") && p.ConfigModule.Equals("ClickOnce")))
            {
                internalSettings.Add(new SettingItem()
                {
                    Description = item.ConfigDescription,
                    Text = editText,
                    EditPermission = item.EditPermission,
                    Value = item.ConfigValueDisplay,
                    GroupId = (int)ConsoleSettingGroup.Internal,
                    GroupName = internalGroupName,
                    SettingType = (int)ConsoleSettingType.Simple,
                });
            }

            // ApplicationUrl is shown only when an ApplicationUrlMode entry's value equals the
            // UserDefined member's integer as a string. This check ignores Editable, and a match
            // places the URL row after all other internal rows.
            if (ConfigValues.Where(p => p.ConfigKey.Equals("ApplicationUrlMode") && p.ConfigModule.Equals("ClickOnce") && p.ConfigValue.Equals(((int)ClickOnceApplicationUrlMode.UserDefined).ToString())).Count() > 0)
            {
                // First throws InvalidOperationException if the mode is user-defined but no
                // editable ApplicationUrl entry exists, so the two entries must be configured
                // together.
                ProxyConfig urlSetting = ConfigValues.Where(p => p.Editable && p.ConfigKey.Equals("ApplicationUrl") && p.ConfigModule.Equals("ClickOnce")).First<ProxyConfig>();
                internalSettings.Add(new SettingItem()
                {
                    Description = urlSetting.ConfigDescription,
                    Text = editText,
                    EditPermission = urlSetting.EditPermission,
                    Value = urlSetting.ConfigValueDisplay,
                    GroupId = (int)ConsoleSettingGroup.Internal,
                    GroupName = internalGroupName,
                    SettingType = (int)ConsoleSettingType.Simple,
                });
            }

            // The External group mirrors the internal one using the ClickOnceExt module, with
            // ApplicationUrlExt held back for the mode check below.
            foreach (ProxyConfig item in ConfigValues.Where(p => p.Editable && !p.ConfigKey.Equals("ApplicationUrlExt") && p.ConfigModule.Equals("ClickOnceExt")))
            {
                externalSettings.Add(new SettingItem()
                {
                    Description = item.ConfigDescription,
                    Text = editText,
                    EditPermission = item.EditPermission,
                    Value = item.ConfigValueDisplay,
                    GroupId = (int)ConsoleSettingGroup.External,
                    GroupName = externalGroupName,
                    SettingType = (int)ConsoleSettingType.Simple,
                });
            }

            // The same user-defined mode test runs on ApplicationUrlModeExt, and the following
            // First likewise throws when no editable ApplicationUrlExt entry is present.
            if (ConfigValues.Where(p => p.ConfigKey.Equals("ApplicationUrlModeExt") && p.ConfigModule.Equals("ClickOnceExt") && p.ConfigValue.Equals(((int)ClickOnceApplicationUrlMode.UserDefined).ToString())).Count() > 0)
            {
                ProxyConfig urlSetting = ConfigValues.Where(p => p.Editable && p.ConfigKey.Equals("ApplicationUrlExt") && p.ConfigModule.Equals("ClickOnceExt")).First<ProxyConfig>();
                externalSettings.Add(new SettingItem()
                {
                    Description = urlSetting.ConfigDescription,
                    Text = editText,
                    EditPermission = urlSetting.EditPermission,
                    Value = urlSetting.ConfigValueDisplay,
                    GroupId = (int)ConsoleSettingGroup.External,
                    GroupName = externalGroupName,
                    SettingType = (int)ConsoleSettingType.Simple,
                });
            }

            // HOD rows are collected only when the section is enabled, and the dictionary entry is
            // added under the same flag further down.
            if (DisplayHODSection)
            {
                // Unlike the other groups, the module match here ignores case under the current
                // culture, and rows are ordered by Id rather than kept in ConfigValues order.
                foreach (ProxyConfig item in ConfigValues.Where(p => p.Editable && p.ConfigModule.Equals("HOD", System.StringComparison.CurrentCultureIgnoreCase)).OrderBy(p => p.Id))
                {
                    // The timeout is shown as a duration phrase rather than as ConfigValueDisplay.
                    if (item.ConfigKey.Equals("ConnectionPermissionTimeout"))
                    {
                        string durationString = "10 seconds";
                        int permissionDuration = 300;
                        // TryParse writes 0 on failure, replacing the 300 start value, so a
                        // non-numeric value ends up displayed as Unlimited.
                        int.TryParse(item.ConfigValue, out permissionDuration);
                        // Mapping in seconds: 10 to 59 gives "N seconds", 60 gives "1 minute", and
                        // above 60 gives whole minutes with the remainder dropped, so 300 gives "5
                        // minutes". A value of 0 gives "Unlimited", while 1 to 9 and negative
                        // values keep "10 seconds".
                        if (permissionDuration >= 10 && permissionDuration < 60)
                        {
                            durationString = permissionDuration.ToString() + " seconds";
                        }
                        else if (permissionDuration == 60)
                        {
                            durationString = "1 minute";
                        }
                        else if (permissionDuration > 60)
                        {
                            durationString = (permissionDuration / 60).ToString() + " minutes";
                        }
                        else if (permissionDuration == 0)
                        {
                            durationString = "Unlimited";
                        }
                        hodSettings.Add(new SettingItem()
                        {
                            Description = item.ConfigDescription,
                            Text = editText,
                            EditPermission = item.EditPermission,
                            Value = durationString,
                            GroupId = (int)ConsoleSettingGroup.HOD,
                            GroupName = clickOnceGroupName,
                            SettingType = (int)ConsoleSettingType.Simple,
                        });
                    }
                    else if (item.ConfigKey.Equals("HostServicesEnabled"))
                    {
                        // The value is read as a flags bitmask, and int.Parse throws on a
                        // non-numeric value. Each set flag appends its localized service name
                        // followed by ", ".
                        HostServicesEnabled enabledBit = (HostServicesEnabled)int.Parse(item.ConfigValue);
                        StringBuilder sb = new StringBuilder();
                        if ((enabledBit & HostServicesEnabled.RemoteControl) == HostServicesEnabled.RemoteControl)
                            sb.Append(localize.LocalizeString("IDC_SERVICE_INPUTCONTROL", BrowserLocale) + ", ");
                        if ((enabledBit & HostServicesEnabled.FileTransfer) == HostServicesEnabled.FileTransfer)
                            sb.Append(localize.LocalizeString("IDC_SERVICE_FILETRANSFER", BrowserLocale) + ", ");
                        if ((enabledBit & HostServicesEnabled.Clipboard) == HostServicesEnabled.Clipboard)
                            sb.Append(localize.LocalizeString("IDC_SERVICE_CLIPBOARD", BrowserLocale) + ", ");
                        if ((enabledBit & HostServicesEnabled.RemoteManagement) == HostServicesEnabled.RemoteManagement)
                            sb.Append(localize.LocalizeString("IDC_SERVICE_REMOTEMGMT", BrowserLocale) + ", ");
                        if ((enabledBit & HostServicesEnabled.RemotePrinting) == HostServicesEnabled.RemotePrinting)
                            sb.Append(localize.LocalizeString("IDC_SERVICE_REMOTEPRINTING", BrowserLocale) + ", ");
                        if ((enabledBit & HostServicesEnabled.Chat) == HostServicesEnabled.Chat)
                            sb.Append(localize.LocalizeString("IDC_SERVICE_CHAT", BrowserLocale) + ", ");

                        // TrimEnd drops the trailing separator, so with RemoteControl and Chat set
                        // the value is "<input control name>, <chat name>". With no flags set it
                        // is an empty string.
                        hodSettings.Add(new SettingItem()
                        {
                            Description = item.ConfigDescription,
                            Text = editText,
                            EditPermission = item.EditPermission,
                            Value = sb.ToString().TrimEnd(new char[] { ',', ' ' }),
                            GroupId = (int)ConsoleSettingGroup.HOD,
                            GroupName = clickOnceGroupName,
                            SettingType = (int)ConsoleSettingType.Simple,
                        });
                    }
                    else
                    {
                        // Any other HOD entry uses its ConfigValueDisplay unchanged.
                        hodSettings.Add(new SettingItem()
                        {
                            Description = item.ConfigDescription,
                            Text = editText,
                            EditPermission = item.EditPermission,
                            Value = item.ConfigValueDisplay,
                            GroupId = (int)ConsoleSettingGroup.HOD,
                            GroupName = clickOnceGroupName,
                            SettingType = (int)ConsoleSettingType.Simple,
                        });
                    }
                }
            }

            // General group: editable entries from the PWI or Service modules, matched
            // case-sensitively and kept in ConfigValues order.
            foreach (ProxyConfig item in ConfigValues.Where(p => p.Editable && (p.ConfigModule.Equals("PWI") || p.ConfigModule.Equals("Service"))))
            {
                generalSettings.Add(new SettingItem()
                {
                    Description = item.ConfigDescription,
                    Text = editText,
                    EditPermission = item.EditPermission,
                    Value = item.ConfigValueDisplay,
                    GroupId = (int)ConsoleSettingGroup.General,
                    GroupName = hodGroupName,
                    SettingType = (int)ConsoleSettingType.Simple,
                });
            }

            // The three fixed groups are always present, even when empty, so readers can index
            // them without a key check. HOD is present only when DisplayHODSection is true.
            displayValues.Add(ConsoleSettingGroup.General, generalSettings);
            displayValues.Add(ConsoleSettingGroup.Internal, internalSettings);
            displayValues.Add(ConsoleSettingGroup.External, externalSettings);

            if (DisplayHODSection)
            {
                displayValues.Add(ConsoleSettingGroup.HOD, hodSettings);
            }

            return displayValues;
        }
    }
}
