/*
 * Connects the console's settings, licence, subscription and system-report model to the gateway
 * object. Reads go straight to Gateway and its settings interface. SetGatewaysettings splits
 * writes by group between the configuration database, through PrxConfigDataManager, and the
 * gateway's own settings. ReadGatewaySettings fills the model from the gateway-held settings only.
 * The two meet on state the gateway keeps: host grouping rules are read with their keys and
 * DataState Unchanged, which a later save uses to delete by key. The auto-recording users read
 * from the descriptor are written back only when marked Modified.
 */
using System;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using ProxyGWLib;
using PRXCMNLib;
using Proxy.Common.Enums;
using Proxy.Data;
using Proxy.Entity.Web;

namespace Proxy.SDK
{
    public partial class GatewayManager
    {
        /// <summary>The gateway's installed licence keys (key and description).</summary>
        public ProxyLicenseKeyCollection GetLicenseKeys()
        {
            var keys = new ProxyLicenseKeyCollection();
            // Every key is hashed, with a null key treated as empty text, so ProxyKeyHash is never
            // computed from null.
            foreach (IProxyLicense l in Gateway.settings.licenseSummary.getLicenses())
                keys.Add(new ProxyLicenseKey { ProxyKey = l.license, ProxyKeyHash = ProxyUtils.GetMd5Hash(l.license ?? string.Empty), Description = l.description });
            return keys;
        }

        /// <summary>Hands a licence key to the gateway, which checks it (a refused key throws).</summary>
        public void AddLicense(string licenseKey)
        {
            Gateway.settings.licenseSummary.addLicense(licenseKey);
        }

        /// <summary>A subscription's limits from the gateway licence and the gateway's active users of the subscription categories.</summary>
        public HostedSubscriptionUsage GetSubscriptionUsage(string subscriptionName)
        {
            GatewayLicense license = GetGatewayLicense();
            // Cast throws InvalidCastException if any active user does not implement
            // IProxyGWActiveConcurrentUser2. The list is taken once, so every count below sees the
            // same snapshot.
            var users = Gateway.getActiveConcurrentUsers().Cast<IProxyGWActiveConcurrentUser2>().ToList();
            // Counts users whose category is any of those given. With one limited admin, one
            // master and one personal user, In(limited admin) is 1 and In(master, personal) is 2.
            int In(params ProxyGWLib.UserCategory[] c) => users.Count(u => c.Contains(u.category));
            return new HostedSubscriptionUsage
            {
                AdminUserLimit = int.Parse(license.MaxConcurrentSubAdmins),
                AdminUserInUse = In(ProxyGWLib.UserCategory.usercatLimitedAdmin),
                ConcurrentUserLimit = license.MaxConcurrentMastersCount,
                ConcurrentUserInUse = In(ProxyGWLib.UserCategory.usercatMaster, ProxyGWLib.UserCategory.usercatPersonal),
                ManagedHostLimit = license.MaxManagedHostsCount,
                ManagedHostInUse = int.Parse(license.CurrentManagedHosts),
            };
        }

        /// <summary>The system information reports the gateway keeps, with when each was written.</summary>
        public ProxySysInfoCollection GetSysInfoReports()
        {
            // Direct cast: a gateway object without IProxyGWSysInfoReports throws
            // InvalidCastException here, as in the read and delete methods below.
            var reports = (IProxyGWSysInfoReports)Gateway;
            var list = new ProxySysInfoCollection();
            foreach (IProxyGWSysInfoReport r in reports.getSysInfoReports())
                list.Add(new SysInfoReport { FileName = r.name, Generated = r.created });
            return list;
        }

        public string ReadSysInfoReport(string fileName) => ((IProxyGWSysInfoReports)Gateway).readSysInfoReport(fileName);

        public void DeleteSysInfoReport(string fileName) => ((IProxyGWSysInfoReports)Gateway).deleteSysInfoReport(fileName);

        /// <summary>
        /// Casts to IProxyGWPolling on each call; protocol and address go through as given.
        /// </summary>
        public void PollNow(string protocol, string address) => ((IProxyGWPolling)Gateway).pollNow(protocol, address);

        /// <summary>
        /// Saves one settings group. The console's own groups (network access, on-demand apps,
        /// Host on Demand, web console) are the gateway's configuration rows in its database; the
        /// gateway-held groups (recording, auto recording, host grouping) go to the gateway's settings.
        /// </summary>
        public void SetGatewaysettings(ProxySetting settings, SettingGroup group)
        {
            // The data manager is opened for every group, even gateway-held ones that never use
            // it, and is disposed when the switch ends or throws.
            using (var dm = new PrxConfigDataManager())
            {
                switch (group)
                {
                    case SettingGroup.AccessInternal:
                        // The specifiers and protocols are passed as they are, without the
                        // null-to-empty guard the later string settings use.
                        dm.UpdateConfiguration("Access", "GatewaySpecifierInternal", settings.GatewaySpecifierInternal.Value);
                        dm.UpdateConfiguration("Access", "GatewayProtocolInternal", settings.GatewayProtocolInternal.Value);
                        break;
                    case SettingGroup.AccessExternal:
                        dm.UpdateConfiguration("Access", "GatewaySpecifierExternal", settings.GatewaySpecifierExternal.Value);
                        dm.UpdateConfiguration("Access", "GatewayProtocolExternal", settings.GatewayProtocolExternal.Value);
                        break;
                    case SettingGroup.OnDemandAppsUrl:
                        // This enum is stored as its number, via (int) then ToString; for example,
                        // a mode of value 2 is saved as "2".
                        dm.UpdateConfiguration("Access", "OnDemandAppsMode", ((int)settings.OnDemandAppsUrlMode.Value).ToString());
                        dm.UpdateConfiguration("Access", "OnDemandAppsCustomURL", settings.OnDemandAppsCustomURL.Value ?? string.Empty);
                        break;
                    case SettingGroup.HODApplication:
                        // Additional gateways are written to the Access section, while the rest of
                        // this group goes to HOD.
                        dm.UpdateConfiguration("Access", "HodAdditionalGateways", settings.HodAdditionalGateways.Value ?? string.Empty);
                        dm.UpdateConfiguration("HOD", "HodStationName", settings.HodStationName.Value ?? string.Empty);
                        dm.UpdateConfiguration("HOD", "HodPermissionToConnect", ((int)settings.HodPermissionToConnect.Value).ToString());
                        dm.UpdateConfiguration("HOD", "HodPermissionToConnectTimeout", settings.HodPermissionToConnectTimeout.Value.ToString());
                        // Booleans are stored as "1" or "0".
                        dm.UpdateConfiguration("HOD", "HodLockWorkstationOnDefault", settings.HodLockWorkstationOnDefault.Value ? "1" : "0");
                        // Unlike the (int) casts around it, the delivery and context modes use the
                        // enum's ToString. That gives the member name, or the number when the
                        // value has no name.
                        dm.UpdateConfiguration("HOD", "HodJsonDeliveryMode", settings.HodJsonDeliveryMode.Value.ToString());
                        dm.UpdateConfiguration("HOD", "HodExtensionTag", settings.HodExtensionTag.Value ?? string.Empty);
                        dm.UpdateConfiguration("HOD", "HodHostServicesEnabled", ((int)settings.HodHostServicesEnabled.Value).ToString());
                        dm.UpdateConfiguration("HOD", "HodContextMode", settings.HodContextMode.Value.ToString());
                        break;
                    case SettingGroup.WebConsoleApplication:
                        dm.UpdateConfiguration("WebConsole", "WebConsoleDefaultTableSize", settings.WebConsoleDefaultTableSize.Value.ToString());
                        dm.UpdateConfiguration("WebConsole", "WebConsoleDisplayCustomStyle", settings.WebConsoleDisplayCustomStyle.Value ? "1" : "0");
                        dm.UpdateConfiguration("WebConsole", "WebConsoleHideInactiveTab", settings.WebConsoleHideInactiveTab.Value ? "1" : "0");
                        dm.UpdateConfiguration("WebConsole", "WebConsoleGatewayMessage", settings.WebConsoleGatewayMessage.Value ?? string.Empty);
                        dm.UpdateConfiguration("WebConsole", "WebConsoleShowQuickConnect", settings.WebConsoleShowQuickConnect.Value ? "1" : "0");
                        break;
                    case SettingGroup.AutoRecording:
                        // AutoRecordingEnabled and AutoRecordingGroups are written on every save
                        // of this group, whatever their state.
                        GatewaySettings.autoRecordingEnabled = settings.AutoRecordingEnabled.Value ? 1 : 0;
                        GatewaySettings.autoRecordingGroups = settings.AutoRecordingGroups.Value ?? string.Empty;
                        // A null AutoRecordingUsers yields null, which is not Modified, so the
                        // stored users are kept; only a Modified list replaces them.
                        if (settings.AutoRecordingUsers?.DataState == DataState.Modified)
                        {
                            // The users recorded on connect are the auto-recording descriptor's entries.
                            var acl = new RawAcl(GenericAcl.AclRevision, 0);
                            // Each user becomes one access-allowed entry carrying
                            // autoRecordingRecordOnConnect for the SID in AccountId. Entries are
                            // inserted at acl.Count, so list order is kept. A malformed AccountId
                            // makes SecurityIdentifier throw before anything is stored.
                            foreach (ProxyAccount user in settings.AutoRecordingUsers.Value)
                                acl.InsertAce(acl.Count, new CommonAce(AceFlags.None, AceQualifier.AccessAllowed, (int)AutoRecordingRights.autoRecordingRecordOnConnect, new SecurityIdentifier(user.AccountId), false, null));
                            // Only DiscretionaryAclPresent is set: no owner, group or SACL. An
                            // empty user list still stores a descriptor with an empty DACL, which
                            // ReadGatewaySettings reads back as no users.
                            var sd = new RawSecurityDescriptor(ControlFlags.DiscretionaryAclPresent, null, null, null, acl);
                            // The buffer is exactly BinaryLength bytes, which GetBinaryForm fills
                            // from offset 0; the assignment to sd that follows is the only write
                            // to the gateway.
                            var bytes = new byte[sd.BinaryLength];
                            sd.GetBinaryForm(bytes, 0);
                            ((IProxySecurity2)GatewaySettings.autoRecordingSecurity).sd = bytes;
                        }
                        break;
                    case SettingGroup.Recording:
                        // Recording values go straight to the gateway with no range checks here;
                        // the bounds ReadGatewaySettings sets are only given to the pages' model.
                        GatewaySettings.recordingDirectory = settings.RecordingFileDirectory.Value;
                        GatewaySettings.minCheckpointBytes = settings.MinCheckpointBytes.Value;
                        GatewaySettings.checkpointBytes = settings.CheckpointBytes.Value;
                        GatewaySettings.checkpointSeconds = settings.CheckpointSeconds.Value;
                        GatewaySettings.maxRecordedSessionSize = settings.MaxRecordedSessionSize.Value;
                        GatewaySettings.maxRecordedSessionDuration = settings.MaxRecordedSessionDuration.Value;
                        GatewaySettings.overrideHostScrCapSettings = settings.OverrideHostScrCapSettings.Value ? 1 : 0;
                        GatewaySettings.preferUserModeScrCap = settings.PreferUserModeScrCap.Value ? 1 : 0;
                        break;
                    case SettingGroup.Grouping:
                        HostGroupingRuleItem rules = settings.HostGroupingRules;
                        // Enums cross between the console and gateway types through int, so the
                        // two types must share numeric values.
                        GatewaySettings.globalHostGroupingPolicy = (ProxyGWLib.HostGroupingPolicy)(int)rules.GlobalHostGroupingPolicy;
                        GatewaySettings.useGlobalHostGroupingGroup = rules.UseGlobalHostGroupingGroup ? 1 : 0;
                        GatewaySettings.globalHostGroupingGroup = rules.GlobalHostGroupingGroup ?? string.Empty;
                        // An edited rule is replaced: the gateway's rules have no setters.
                        foreach (HostGroupingRule rule in rules.Value.Where(r => r.DataState == DataState.Deleted || r.DataState == DataState.Modified))
                            GatewaySettings.getHostGroupingRules().Item(rule.Key)?.deleteRule();
                        // Add and Modified rules are then added from type, content and group;
                        // Unchanged rules are never touched.
                        foreach (HostGroupingRule rule in rules.Value.Where(r => r.DataState == DataState.Add || r.DataState == DataState.Modified))
                            GatewaySettings.addHostGroupingRule((ProxyGWLib.HostGroupingRuleType)(int)rule.RuleType, rule.Content, rule.Group);
                        break;
                    default:
                        // Any other group, such as General or Audit, is refused; the data manager
                        // is still disposed.
                        throw new ArgumentException("No settings group " + group + " is saved from the console.");
                }
            }
        }

        /// <summary>
        /// Casts Gateway.settings on every access; an object without IProxyGWSettings11 throws
        /// InvalidCastException.
        /// </summary>
        private IProxyGWSettings11 GatewaySettings => (IProxyGWSettings11)Gateway.settings;

        /// <summary>
        /// Reads the gateway-held settings groups (general, audit, protocols, encryption, cleanup schedule, recording,
        /// network, auto recording, host grouping rules) into the settings pages' model, with the recording fields'
        /// bounds (a path as long as a Windows path, numbers not below 0).
        /// </summary>
        public void ReadGatewaySettings(ProxySetting settings, string locale)
        {
            IProxyGWSettings11 gw = GatewaySettings;
            BoolSettingItem B(string n, SettingGroup g, int v) => new BoolSettingItem(n, g, v != 0, locale);
            IntSettingItem I(string n, SettingGroup g, int v) => new IntSettingItem(n, g, v);
            StringSettingItem S(string n, SettingGroup g, string v) => new StringSettingItem(n, g, v ?? string.Empty);
            // Protocols are read once and looked up by name for each of the three items below.
            var protocols = gw.getProtocols().Cast<IProxyProtocolDescriptor>().ToList();
            ProtocolSettingItem P(string name)
            {
                // A protocol the gateway does not list yields a disabled item with ports 0, no
                // address and status 0. This is because d?.isEnabled > 0 compares null and is
                // false.
                IProxyProtocolDescriptor d = protocols.FirstOrDefault(p => p.protocol == name);
                return new ProtocolSettingItem
                {
                    Name = name + "Protocol", Group = SettingGroup.Protocol,
                    Value = new GatewayProtocolDescriptor { ProtocolName = name, BrowserLocale = locale, IsEnabled = d?.isEnabled > 0, Port = d?.port ?? 0, ActualPort = d?.actualPort ?? 0, FullAddress = d?.fullAddress, Status = d?.status ?? 0 }
                };
            }
            // Item names follow name + "Protocol", so the first is "UDPProtocol".
            settings.UDPProtocol = P("UDP");
            settings.TCPProtocol = P("TCP");
            settings.SSLProtocol = P("SSL");
            settings.GatewayVersion = S("GatewayVersion", SettingGroup.General, GetGatewayInternalVersionString());
            settings.GatewayName = S("GatewayName", SettingGroup.General, gw.gatewayName);
            settings.HostManagement = new HostManagementSettingItem { Name = "HostManagement", Group = SettingGroup.General, Value = (HostManagement)(int)gw.HostManagementPolicy };
            settings.ManageUsers = B("ManageUsers", SettingGroup.General, gw.manageUsers);
            settings.ReportUserAuthority = B("ReportUserAuthority", SettingGroup.General, gw.reportUserAuthority);
            settings.MaxHostStatusAge = I("MaxHostStatusAge", SettingGroup.General, gw.maxHostStatusAge);
            settings.MaxHostAge = I("MaxHostAge", SettingGroup.General, gw.maxHostAge);
            settings.AutoLogoutWarningSeconds = I("AutoLogoutWarningSeconds", SettingGroup.General, gw.autoLogoutWarningSeconds);
            settings.AutoLogoutAdditionalSeconds = I("AutoLogoutAdditionalSeconds", SettingGroup.General, gw.autoLogoutAdditionalSeconds);
            settings.AutoInputTimeoutSeconds = I("AutoInputTimeoutSeconds", SettingGroup.General, gw.autoInputTimeoutSeconds);
            settings.AuditLogToEventLog = B("AuditLogToEventLog", SettingGroup.Audit, gw.auditLogToEventLog);
            settings.AuditLogToTextFile = B("AuditLogToTextFile", SettingGroup.Audit, gw.auditLogToTextFile);
            settings.AuditOnlyLogFailures = B("AuditOnlyLogFailures", SettingGroup.Audit, gw.auditOnlyLogFailures);
            settings.AuditOutputFileName = S("AuditOutputFileName", SettingGroup.Audit, gw.auditOutputFileName);
            settings.AuditMaxFileAge = I("AuditMaxFileAge", SettingGroup.Audit, gw.auditMaxFileAge);
            settings.AuditFileRollover = new AuditFileRolloverSettingItem { Name = "AuditFileRollover", Group = SettingGroup.Audit, BrowserLocale = locale, Value = (AuditFileRollover)(int)gw.auditFileRollover };
            settings.AuditDataProvider = gw.auditDataProvider;
            settings.AuditDataSource = gw.auditDataSource;
            settings.AuditDatabase = gw.auditDatabase;
            // Only the display text of the open-state item is kept, not the item itself.
            settings.AuditConnectionState = B("AuditIsOpen", SettingGroup.Audit, gw.auditIsOpen).DisplayValue;
            settings.EncryptServerConnection = new GatewayEncryptionSettingItem("EncryptServerConnection", SettingGroup.Encryption, gw.encryptServerConnection,
                gw.supportedCiphers, gw.preferredCiphersConnectionServices, gw.preferredCiphersDataServices, locale);
            settings.UseLDAPS = B("UseLDAPS", SettingGroup.Encryption, gw.useLDAPS);
            IProxyGWSchedule cleanup = gw.cleanupSchedule;
            // Null schedule parts become empty strings.
            settings.GatewaySchedule = new GatewaySchedule { BrowserLocale = locale, Months = cleanup.months ?? "", DaysOfMonth = cleanup.daysofmonth ?? "", DaysOfWeek = cleanup.daysofweek ?? "", Hours = cleanup.hours ?? "", Minutes = cleanup.minutes ?? "" };
            settings.RecordingFileDirectory = S("RecordingFileDirectory", SettingGroup.Recording, gw.recordingDirectory);
            settings.MaxRecordedSessionSize = I("MaxRecordedSessionSize", SettingGroup.Recording, gw.maxRecordedSessionSize);
            settings.MaxRecordedSessionDuration = I("MaxRecordedSessionDuration", SettingGroup.Recording, gw.maxRecordedSessionDuration);
            settings.MaxRecordedSessionAge = I("MaxRecordedSessionAge", SettingGroup.Recording, gw.maxRecordedSessionAge);
            settings.MinCheckpointBytes = I("MinCheckpointBytes", SettingGroup.Recording, gw.minCheckpointBytes);
            settings.CheckpointBytes = I("CheckpointBytes", SettingGroup.Recording, gw.checkpointBytes);
            settings.CheckpointSeconds = I("CheckpointSeconds", SettingGroup.Recording, gw.checkpointSeconds);
            settings.OverrideHostScrCapSettings = B("OverrideHostScrCapSettings", SettingGroup.Recording, gw.overrideHostScrCapSettings);
            settings.PreferUserModeScrCap = B("PreferUserModeScrCap", SettingGroup.Recording, gw.preferUserModeScrCap);
            IProxyUserModeProfile profile = gw.currentUserModeProfile;
            settings.CurrentUserModeProfile = new ProfileSettingItem
            {
                Name = "CurrentUserModeProfile", Group = SettingGroup.Recording, BrowserLocale = locale,
                Value = new GatewayUserModeProfile
                {
                    ProfileId = profile.profileKey ?? "", Description = profile.description, BrowserLocale = locale, ImageType = (ImageType)(int)profile.imageType, ImageQuality = profile.imageQuality,
                    FpPollingFrequency = profile.fgPollingFrequency, BgPollingFrequency = profile.bgPollingFrequency, CaptureFrequency = profile.captureFrequency, GatewayBandWidthLimit = profile.bandwidthLimit
                }
            };
            // These bounds are fixed values, not read from the gateway; every recording number is
            // capped at int.MaxValue.
            settings.ConfigFilePathMaxLength = 260;
            settings.MaxRecordedSessionSizeMax = settings.MaxRecordedSessionDurationMax = settings.MinCheckpointBytesMax = settings.CheckpointBytesMax = settings.CheckpointSecondsMax = int.MaxValue;
            settings.LocalNetworkAddresses = S("LocalNetworkAddresses", SettingGroup.Network, gw.localNetworkAddresses);
            settings.LocalNetworkAddressExceptions = S("LocalNetworkAddressExceptions", SettingGroup.Network, gw.localNetworkAddressExceptions);
            settings.TrustedDeviceList = S("TrustedDeviceList", SettingGroup.Network, gw.trustedDeviceList);
            settings.AutoRecordingEnabled = new BoolSettingItem("AutoRecordingEnabled", SettingGroup.AutoRecording, gw.autoRecordingEnabled != 0, locale);
            // GroupsList starts empty; AutoRecordingGroupsList.TranslateGroupIdToNames is what
            // fills it from the user's groups.
            settings.AutoRecordingGroups = new AutoRecordingGroupsList { Name = "AutoRecordingGroups", Group = SettingGroup.AutoRecording, Value = gw.autoRecordingGroups, GroupsList = new GroupsListItemCollection() };
            var users = new ProxyAccountCollection();
            // Parses the descriptor bytes from offset 0. A descriptor without a DACL gives a null
            // DiscretionaryAcl, which the loop treats as no entries.
            var recorded = new RawSecurityDescriptor((byte[])((IProxySecurity2)gw.autoRecordingSecurity).sd, 0);
            // Only access-allowed common entries count; denied entries and other entry types are
            // skipped.
            foreach (CommonAce ace in recorded.DiscretionaryAcl?.OfType<CommonAce>().Where(a => a.AceQualifier == AceQualifier.AccessAllowed) ?? Enumerable.Empty<CommonAce>())
            {
                // Named as the console adds them (authority and name apart), from the SID's account name.
                string name = Proxy.Common.Utils.TransformUtils.UserSIDToName(ace.SecurityIdentifier);
                int slash = name.IndexOf('\\');
                // Every entry is typed User, whatever the SID names.
                users.Add(new ProxyAccount { AccountId = ace.SecurityIdentifier.Value, AccountName = name.Substring(slash + 1), AccountAuthority = slash < 0 ? null : name.Substring(0, slash), AccountType = ProxyAccountType.User });
            }
            // SetGatewaysettings writes this list back only when its DataState is Modified.
            settings.AutoRecordingUsers = new ValueSettingItem<ProxyAccountCollection>("AutoRecordingUsers", SettingGroup.AutoRecording, users);
            var rules = new HostGroupingRuleCollection();
            foreach (IProxyGWHostGroupingRule r in gw.getHostGroupingRules())
                rules.Add(new HostGroupingRule { Key = r.key, RuleType = (Proxy.Common.Enums.HostGroupingRuleType)(int)r.ruleType, Content = r.content, Group = r.group, BrowserLocale = locale, DataState = DataState.Unchanged });
            settings.HostGroupingRules = new HostGroupingRuleItem
            {
                Name = "HostGroupingRules", Group = SettingGroup.Grouping, BrowserLocale = locale, Value = rules,
                GlobalHostGroupingPolicy = (Proxy.Common.Enums.HostGroupingPolicy)(int)gw.globalHostGroupingPolicy,
                UseGlobalHostGroupingGroup = gw.useGlobalHostGroupingGroup != 0, GlobalHostGroupingGroup = gw.globalHostGroupingGroup,
            };
        }
    }
}
