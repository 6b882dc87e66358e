/*
 * Connects the host settings dialog to the host's admin interface. GetHostSettings reads each
 * setting by name through getSetting, falling back to a per-setting default, and builds a
 * HostSetting whose items carry a name, group and locale. ApplyHostSettings walks the same items
 * by reflection and writes only one group's values back in a single putSettings call.
 * HostPermission turns the four descriptors' maxAccess masks, plus per-name overrides from the
 * host, into the flags both methods rely on. The host's settings-changed event sets a shared flag:
 * CheckReloadHostSettings reports it and GetHostSettings clears it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using PRXCMNLib;
using PRXHALib;
using Proxy.Common.Enums;
using Proxy.Entity.Common;
using Proxy.Entity.Web;
using G = Proxy.Common.Enums.HostSettingGroup;

namespace Proxy.SDK
{
    /// <summary>
    /// The host settings dialog's side of the host administration: settings read into a HostSetting
    /// and a group of them written back, the user's rights and the host's capabilities, masters
    /// disconnected, the host's gateways and system information reports.
    /// </summary>
    public partial class HostManager
    {
        /// <summary>
        /// Bits tested against a descriptor's maxAccess: HostRead for reading, HostAdmin for
        /// writing or administering, ReadDac for reading that descriptor's permissions.
        /// </summary>
        private const int HostRead = 0x1, HostAdmin = 0x800, ReadDac = 0x20000;
        /// <summary>
        /// Holds 0 or 1. It is an int rather than a bool so the event handler can set it with
        /// Interlocked.Exchange and callers can read it with Volatile.Read.
        /// </summary>
        private int m_SettingsChanged;
        /// <summary>
        /// The host whose onSettingsChanged event is subscribed. When Host returns a different
        /// instance, Watch subscribes to that one and replaces this field.
        /// </summary>
        private ProxyHA m_Watched;

        /// <summary>
        /// Host viewed as its admin interface; the cast throws InvalidCastException when Host does
        /// not implement it.
        /// </summary>
        internal IProxyHAAdmin Admin => (IProxyHAAdmin)Host;

        /// <summary>True once the host reported a changed setting since the settings were last read.</summary>
        public bool CheckReloadHostSettings()
        {
            // Subscribing first means a newly assigned host reports changes from this call on;
            // changes made before the subscription are not seen.
            Watch();
            return Volatile.Read(ref m_SettingsChanged) != 0;
        }

        /// <summary>
        /// Instances are compared by reference, so repeated calls add at most one handler per host.
        /// </summary>
        private void Watch()
        {
            ProxyHA host = Host;
            if (m_Watched == host)
                return;
            ((IProxyHAAdmin)host).onSettingsChanged += d => Interlocked.Exchange(ref m_SettingsChanged, 1);
            m_Watched = host;
        }

        /// <summary>
        /// Rights: settings read (hostRead) and write (hostAdmin) on the host's settings descriptor, host status and
        /// terminating connections on its admin descriptor, READ_DAC on each descriptor for its permissions.
        /// Capabilities and policy locks: the host's own setting of that name, else a current host's (every
        /// Support* but the SupportNo*/SupportDrop* ones; every *Editable when the settings may be written).
        /// </summary>
        public ProxyHostPermission HostPermission
        {
            get
            {
                // Each property queries the host's descriptor, so the four masks are read once, up
                // front.
                int admin = Admin.adminSecurity.maxAccess, service = Admin.serviceSecurity.maxAccess,
                    settings = Admin.settingsSecurity.maxAccess, tsUsers = Admin.tsUsersSecurity.maxAccess;
                // Example: a settings mask of 0x801 gives read and write. A mask of 0x1 gives read
                // only, and every *Editable flag below then defaults to false.
                bool read = (settings & HostRead) != 0, write = (settings & HostAdmin) != 0;
                var p = new ProxyHostPermission();
                // Every writable bool property of ProxyHostPermission takes its default from its
                // name, so a new flag of that shape needs no code here.
                foreach (PropertyInfo prop in typeof(ProxyHostPermission).GetProperties().Where(x => x.PropertyType == typeof(bool) && x.CanWrite))
                {
                    string name = prop.Name;
                    // The Editable suffix is tested first, so a Support…Editable flag follows
                    // write rather than the Support rule. A name that matches no rule defaults to
                    // false.
                    bool value = name.EndsWith("Editable") ? write
                        : name.StartsWith("Support") ? !(name.StartsWith("SupportNo") || name.StartsWith("SupportDrop"))
                        : name.StartsWith("HostsettingsRead") ? read
                        : name.StartsWith("HostsettingsWrite") ? write
                        : false;
                    // A host setting with the property's exact name overrides the default and is
                    // parsed by Flag, so a value of "0" switches a Support* capability off.
                    string own = Admin.getSetting(name);
                    prop.SetValue(p, own != null ? Flag(own) : value);
                }
                // These are assigned after the loop, so they win over both the name rule and any
                // host setting of the same name. HostsettingsReadPermissions, for example, first
                // got the read default and is replaced here.
                p.HostsettingsReadWriteExtensionTags = read && write;
                p.HostsettingsReadPermissions = (settings & ReadDac) != 0;
                p.HostadminReadPermissions = (admin & ReadDac) != 0;
                p.HostserviceReadPermissions = (service & ReadDac) != 0;
                p.TSUsersReadPermissions = (tsUsers & ReadDac) != 0;
                p.HostReadAnyPermissions = p.HostsettingsReadPermissions || p.HostadminReadPermissions || p.HostserviceReadPermissions || p.TSUsersReadPermissions;
                p.HostsettingsTSRead = (tsUsers & HostRead) != 0;
                p.HostadminReadHostStatus = (admin & HostRead) != 0;
                p.HostadminTerminateConnection = (admin & HostAdmin) != 0;
                return p;
            }
        }

        /// <summary>The host's settings; reading them clears the reload flag.</summary>
        public HostSetting GetHostSettings(string locale, string brandName, string hostKey, bool isTSTemplateMode, string dateTimeFormat, string calendarTimeFormat)
        {
            // The flag is cleared before reading rather than after. A change reported while the
            // settings are being read therefore sets it again, and the next
            // CheckReloadHostSettings still returns true.
            Watch();
            Interlocked.Exchange(ref m_SettingsChanged, 0);
            IProxyHAAdmin a = Admin;
            // A missing setting (null) yields the given default. Bool goes through Flag, and Int
            // parses with the invariant culture, so a non-numeric stored value throws
            // FormatException.
            string Str(string n, string d = "") => a.getSetting(n) ?? d;
            bool Bool(string n, bool d = false) { string v = a.getSetting(n); return v == null ? d : Flag(v); }
            int Int(string n, int d = 0) { string v = a.getSetting(n); return v == null ? d : int.Parse(v, CultureInfo.InvariantCulture); }
            HostBoolSettingItem B(string n, G g, bool d = false) => new HostBoolSettingItem(n, g, Bool(n, d), locale);
            HostIntSettingItem I(string n, G g, int d = 0) => new HostIntSettingItem(n, g, Int(n, d));
            HostStringSettingItem S(string n, G g, string d = "") => new HostStringSettingItem(n, g, Str(n, d));
            // Stamps the name, group and locale onto an item built with an object initializer, for
            // item types that have no (name, group, value) constructor.
            T E<T>(T item, string n, G g) where T : HostSettingItemBase { item.Name = n; item.Group = g; item.BrowserLocale = locale; return item; }
            // Each protocol reads five settings prefixed with its property name, such as
            // TCPProtocolEnabled, Port, Address, AccessMode and Restrictions. The *Orig copies
            // keep the stored values. The restrictions list goes to Granted or Denied only when
            // the access mode matches, so a Denied mode with list L gives Granted "" and Denied L.
            HostProtocolSettingItem P(string n, string protocol, bool on) => E(new HostProtocolSettingItem
            {
                Value = new HostProtocolDescriptor
                {
                    ProtocolName = protocol, BrowserLocale = locale, IsTSTemplateMode = isTSTemplateMode, Transience = Int("Transience"),
                    IsEnabled = Bool(n + "Enabled", on), Port = Int(n + "Port"), ActualPort = Int(n + "Port"), FullAddress = Str(n + "Address", null),
                    HostAccessMode = (AccessMode)Int(n + "AccessMode"), HostAccessModeOrig = (AccessMode)Int(n + "AccessMode"),
                    HostRestrictionsList = Str(n + "Restrictions"), HostRestrictionsListOrig = Str(n + "Restrictions"),
                    HostRestrictionsListGranted = Int(n + "AccessMode") == (int)AccessMode.Granted ? Str(n + "Restrictions") : "",
                    HostRestrictionsListDenied = Int(n + "AccessMode") == (int)AccessMode.Denied ? Str(n + "Restrictions") : ""
                }
            }, n, G.Network);

            // Read once and reused below for the aero-glass flag and for the view and edit
            // permissions, because each read queries the host again.
            ProxyHostPermission permission = HostPermission;
            // Defaults apply only when the host lacks a setting: UseWindowsSecurity,
            // PreferUserMode, FileTransferCapabilityEnabled and UseEncryption become true, the
            // appearances 1, grant and request times 10, and access times 42 zero bytes. The
            // password items start empty.
            var hs = new HostSetting(locale, permission, dateTimeFormat)
            {
                IsTSTemplateMode = isTSTemplateMode,
                Transience = Int("Transience"),
                TSSessionId = Int("sessionID"),
                FileTransferCapabilityEnabled = Bool("FileTransferCapabilityEnabled", true),
                ConnectedName = S("ConnectedName", G.Details, "-1"),
                StationName = S("StationName", G.Settings),
                IdleAppearance = E(new WindowAppearanceSettingItem { Value = (WindowAppearance)Int("IdleAppearance", 1) }, "IdleAppearance", G.Settings),
                ConnectedAppearance = E(new WindowAppearanceSettingItem { Value = (WindowAppearance)Int("ConnectedAppearance", 1) }, "ConnectedAppearance", G.Settings),
                BeepOnConnect = B("BeepOnConnect", G.Settings),
                BeepEvery = B("BeepEvery", G.Settings),
                BeepInterval = I("BeepInterval", G.Settings),
                HostNotifications = E(new HostNotificationsSettingItem { Value = Int("HostNotifications") }, "HostNotifications", G.Settings),
                ShowBugPanel = B("ShowBugPanel", G.Settings),
                WatermarkMonitors = B("WatermarkMonitors", G.Settings),
                WatermarkConnections = B("WatermarkConnections", G.Settings),
                WatermarkSize = I("WatermarkSize", G.Settings),
                WatermarkLocation = I("WatermarkLocation", G.Settings),
                UseWindowsSecurity = B("UseWindowsSecurity", G.Security, true),
                IsPasswordSet = B("IsPasswordSet", G.Security),
                IsAdminPasswordSet = B("IsAdminPasswordSet", G.Security),
                RequireAdminPasword = E(new RequireAdminPaswordSettingItem { Value = (RequiredAdminPassword)Int("RequireAdminPasword") }, "RequireAdminPasword", G.Security),
                AllowRemoteAdmin = B("AllowRemoteAdmin", G.Security),
                SimplePassword = new HostSecureStringSettingItem("SimplePassword", G.Security),
                AdminPassword = new HostSecureStringSettingItem("AdminPassword", G.Security),
                KeySuppression = E(new SuppressKeysSettingItem { Value = (SuppressKeys)Int("KeySuppression") }, "KeySuppression", G.Options),
                BlankScreen = E(new BlankScreenSettingItem { Value = (BlankScreen)Int("BlankScreen") }, "BlankScreen", G.Options),
                BlankScreenMessage = S("BlankScreenMessage", G.Options),
                BlankScreenBackground = I("BlankScreenBackground", G.Options),
                LockWorkstationOnDisconnect = B("LockWorkstationOnDisconnect", G.Options),
                RebootComputerOnDisconnect = B("RebootComputerOnDisconnect", G.Options),
                LogoutOnDisconnect = B("LogoutOnDisconnect", G.Options),
                SensitiveToLockScreen = B("SensitiveToLockScreen", G.Access),
                HostAccess = E(new HostAccessSettingItem { Value = (HostAccess)Int("HostAccess") }, "HostAccess", G.Access),
                HostConnectionPermission = E(new PermissionSettingItem { Value = (Proxy.Common.Enums.HostPermission)Int("HostConnectionPermission") }, "HostConnectionPermission", G.Access),
                AccessTimesBytes = Convert.FromBase64String(Str("AccessTimes", Convert.ToBase64String(new byte[42]))),
                GrantTime = I("GrantTime", G.Access, 10),
                RequestTime = I("RequestTime", G.Access, 10),
                AccessControlPanel = B("AccessControlPanel", G.Access),
                LockWorkstationOnDefault = B("LockWorkstationOnDefault", G.Access),
                HostServicesEnabled = E(new HostServicesEnabledItem { Value = (HostServicesEnabled)Int("HostServicesEnabled", 0x3F) }, "HostServicesEnabled", G.Access),
                HostDiagnoticsItem = E(new HostDiagnoticsItem { Value = new DiagnoticsItemCollection() }, "HostDiagnoticsItem", G.Diagnostics),
                ManageVisualEffects = E(new ManageVisualEffectsSettingItem { Value = (ManageVisualEffectsMode)Int("ManageVisualEffects") }, "ManageVisualEffects", G.Effects),
                VisualEffects = E(new VisualEffectsFlagsSettingItem { Value = (VisualEffectsFlags)Int("VisualEffects"), SupportAeroGlass = !permission.SupportDisableAeroGlass }, "VisualEffects", G.Effects),
                UDPProtocol = P("UDPProtocol", "IP", false),
                TCPProtocol = P("TCPProtocol", "TCP", true),
                IPXProtocol = P("IPXProtocol", "IPX", false),
                UseEncryption = E(new EncryptionSettingItem("UseEncryption", G.Network, Bool("UseEncryption", true), Str("SupportedCiphers"), Str("PreferredCiphers"), locale), "UseEncryption", G.Network),
                WorkstationID = S("WorkstationID", G.Gateways),
                GatewayConfigs = E(new GatewayConfigsItem { Value = GetGatewayConfigs(locale, dateTimeFormat, calendarTimeFormat) }, "GatewayConfigs", G.Gateways),
                ConnectByGatewayOnly = B("ConnectByGatewayOnly", G.Gateways),
                ConfigByGatewayOnly = B("ConfigByGatewayOnly", G.Gateways),
                NormalizePerformance = B("NormalizePerformance", G.Screen),
                PreferUserMode = B("PreferUserMode", G.Screen, true),
                CurrentUserModeProfile = E(new HostProfileSettingItem { Value = new HostUserModeProfile { ProfileId = Str("CurrentUserModeProfile", "0") } }, "CurrentUserModeProfile", G.Screen),
                UserModeProfiles = new HostUserModeProfileCollection(),
                AllowKernelMode = B("AllowKernelMode", G.Screen),
                AttachAtStartup = B("AttachAtStartup", G.Screen),
                KernelmodeWaitTimeoutMS = I("KernelmodeWaitTimeoutMS", G.Screen),
                KernelmodeRingBufferSizeKB = I("KernelmodeRingBufferSizeKB", G.Screen),
                CitrixDesktopOnly = B("CitrixDesktopOnly", G.TSServices),
                ExtensionTags = E(new ExtensionTagsItem { Value = Pairs(Str("ExtensionTags")) }, "ExtensionTags", G.ExtensionTags),
                HostLicenses = E(new HostLicenseItem
                {
                    Value = new HostLicense
                    {
                        IsLicenseValid = Bool("IsLicenseValid"),
                        LicenseKeys = new ProxyLicenseKeyCollection(),
                        IsTrialLicense = Bool("IsTrialLicense"),
                        TrialInfo = Str("TrialInfo")
                    }
                }, "HostLicenses", G.Licenses),
                HostVersion = S("HostVersion", G.Host),
            };
            // LicenseKeys holds a comma-separated list with empty parts skipped, so "A,,B" adds
            // two keys to the license item's collection, which starts empty.
            foreach (string key in Str("LicenseKeys").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                hs.HostLicenses.Value.LicenseKeys.Add(new ProxyLicenseKey { ProxyKey = key });
            // Terminal-services settings apply only when Transience equals the TSInstance host
            // type.
            hs.IsTSSettingSupported = hs.Transience == (int)ProxyHostType.TSInstance;
            hs.ViewGeneralPermission = permission.HostsettingsRead;
            hs.EditGeneralPermission = permission.HostsettingsWrite;
            return hs;
        }

        /// <summary>
        /// Writes the group's settings of the edited HostSetting to the host (simple values by their
        /// names; protocols, access times and gateways with their groups; a password only when one was set).
        /// </summary>
        public void ApplyHostSettings(HostSetting hs, HostSettingGroup group)
        {
            // The rights are checked before anything is collected, so an account without write
            // rights changes nothing.
            if (!HostPermission.HostsettingsWrite)
                throw new UnauthorizedAccessException("The host's settings may not be written by this account.");
            var values = new Dictionary<string, string>();
            // Only properties typed as HostSettingItemBase descendants are walked. Plain
            // properties such as AccessTimesBytes are skipped here, which is why access times are
            // added separately below.
            foreach (PropertyInfo prop in typeof(HostSetting).GetProperties().Where(p => typeof(HostSettingItemBase).IsAssignableFrom(p.PropertyType)))
            {
                var item = (HostSettingItemBase)prop.GetValue(hs);
                PropertyInfo value = prop.PropertyType.GetProperty("Value");
                // Null items, items of other groups and item types without a Value property are
                // left out, so one call writes a single group.
                if (item == null || item.Group != group || value == null)
                    continue;
                // For a password item, only the matching IsPasswordSet or IsAdminPasswordSet flag
                // is written, and only once ValueSet is true: "1" for a non-empty value, "0" for
                // an empty one.
                if (item is HostSecureStringSettingItem secret)
                {
                    if (secret.ValueSet)
                        values[prop.Name == "SimplePassword" ? "IsPasswordSet" : "IsAdminPasswordSet"] = string.IsNullOrEmpty(secret.Value) ? "0" : "1";
                    continue;
                }
                object v = value.GetValue(item);
                // Values are encoded the way GetHostSettings decodes them: bools as 1 or 0, enums
                // and ints as invariant-culture integers, strings unchanged. Other value types,
                // such as diagnostics, licenses or extension tags, match no branch and are not
                // written.
                if (v is bool b)
                    values[prop.Name] = b ? "1" : "0";
                else if (v is Enum || v is int)
                    values[prop.Name] = Convert.ToInt32(v).ToString(CultureInfo.InvariantCulture);
                else if (v is string s)
                    values[prop.Name] = s;
                else if (v is HostProtocolDescriptor d)
                {
                    // These use the same name prefixes that P reads. Only the enabled flag, port,
                    // access mode and restrictions list are written; the address and the
                    // granted/denied split are not.
                    values[prop.Name + "Enabled"] = d.IsEnabled ? "1" : "0";
                    values[prop.Name + "Port"] = d.Port.ToString(CultureInfo.InvariantCulture);
                    values[prop.Name + "AccessMode"] = ((int)d.HostAccessMode).ToString(CultureInfo.InvariantCulture);
                    values[prop.Name + "Restrictions"] = d.HostRestrictionsList ?? string.Empty;
                }
                else if (v is GatewayConfigCollection configs)
                    values["GatewayConfigs"] = string.Join(";", configs.Where(c => c.DataState != DataState.DELETED && c.DataState != DataState.CANCELNEW)
                        .OrderBy(c => c.GatewayOrdinal).Select(c => c.GatewayKey + "," + c.GatewayProtocol + "," + c.GatewayStationSpecifier + "," + (c.ProxyCertError?.CertAction ?? 0)));
            }
            // The preferred ciphers live on the encryption item but are not its Value, so the
            // Network group adds them here.
            if (group == G.Network)
                values["PreferredCiphers"] = hs.UseEncryption.PreferredCiphers ?? string.Empty;
            if (group == G.Access)
                values["AccessTimes"] = Convert.ToBase64String(hs.AccessTimesBytes);
            // Dictionary Keys and Values enumerate in the same order, so the two arrays stay
            // paired name to value. A key assigned twice keeps only its last value.
            Admin.putSettings(values.Keys.ToArray(), values.Values.ToArray());
        }

        /// <summary>The gateways the host reports to ("key,protocol,station,certificate action;..."), in order, as stored on the host.</summary>
        public GatewayConfigCollection GetGatewayConfigs(string locale, string dateTimeFormat, string calendarTimeFormat)
        {
            var list = new GatewayConfigCollection();
            string stored = Admin.getSetting("GatewayConfigs") ?? string.Empty;
            // Example: "K1,TCP,S1,2;K2,IP,S2" yields two gateways with certificate actions 2 and
            // 0. Each entry needs at least three fields, and the third serves as both station
            // specifier and display name.
            foreach (string entry in stored.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] f = entry.Split(',');
                // GatewayOrdinal is the entry's position in the stored string; ApplyHostSettings
                // orders by it when writing back.
                list.Add(new GatewayConfig
                {
                    GatewayKey = f[0], GatewayProtocol = f[1], GatewayStationSpecifier = f[2], GatewayDisplayName = f[2],
                    GatewayOrdinal = list.Count, GatewaySecurityModel = GatewayConfigSecurityModel.IP,
                    ProxyCertError = new ProxyCertError { GatewayKey = f[0], Locale = locale, CertAction = f.Length > 3 ? int.Parse(f[3], CultureInfo.InvariantCulture) : 0 }
                });
            }
            return list;
        }

        public void DisconnectAllMasterConnections()
        {
            Admin.disconnectAllMasters();
        }

        public ProxySysInfoCollection GetSysInfoReports()
        {
            var list = new ProxySysInfoCollection();
            // The creation time is fetched with a separate call for each report name.
            foreach (string name in Admin.getSysInfoReports())
                list.Add(new SysInfoReport { FileName = name, Generated = Admin.getSysInfoReportCreated(name) });
            return list;
        }

        public string ReadSysInfoReport(string fileName) => Admin.readSysInfoReport(fileName);

        public void DeleteSysInfoReport(string fileName) => Admin.deleteSysInfoReport(fileName);

        /// <summary>
        /// Only "1", or "true" in any letter case, counts as set; "0", "yes" and an empty string
        /// are false.
        /// </summary>
        private static bool Flag(string v) => v == "1" || string.Equals(v, "true", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Splits each pair at its first '=': "a=1;b;c=x=y" gives (a, 1), (b, "") and (c, x=y).
        /// Empty parts between semicolons are skipped.
        /// </summary>
        private static ProxyNamedValueCollection Pairs(string text)
        {
            var list = new ProxyNamedValueCollection();
            foreach (string pair in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                list.Add(new ProxyNamedValue(eq < 0 ? pair : pair.Substring(0, eq), eq < 0 ? string.Empty : pair.Substring(eq + 1)));
            }
            return list;
        }
    }
}
