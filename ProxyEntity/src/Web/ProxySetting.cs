/*
 * Holds the gateway's configuration values, per-group view and edit permission flags and input
 * bounds for the web UI, and turns them into localized display rows. Callers set the settings and
 * permissions first, then read DisplaySettings. On first access it builds one
 * SettingItemCollection per visible SettingGroup through PopulateDisplaySettrigs and caches the
 * result. ClearDisplay drops that cache, so the next read rebuilds from the current values. The
 * constructor's locale and brand feed every localized label. ParseNetwork splits the
 * comma-separated network settings into numbered entries for the list properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Proxy.Common.Enums;
using Proxy.Common.Resources;
using Proxy.Common.Utils;
using Proxy.Entity.Gateway;
using Proxy.Entity.Security;

namespace Proxy.Entity.Web
{
    /// <summary>
    ///  Used by UI to display setting values
    /// </summary>
    public partial class ProxySetting
    {
        /// <summary>
        /// Cached result of PopulateDisplaySettrigs. Null means it has not been built yet or
        /// ClearDisplay has cleared it, and the DisplaySettings getter rebuilds it on the next
        /// read.
        /// </summary>
        private Dictionary<SettingGroup, SettingItemCollection> displaySettings;
        /// <summary>
        /// Locale passed to every LocalizeString call when rows are built. Only the two-argument
        /// constructor sets it, so the parameterless constructor leaves it null.
        /// </summary>
        private string browserLocale;
        /// <summary>
        /// Replaces the ~ProductName~ token in the gateway version label.
        /// </summary>
        private string brandName;

        /// <summary>
        /// Leaves locale, brand and every setting unset. Settings and permissions must be assigned
        /// before DisplaySettings is read, because building the rows dereferences them.
        /// </summary>
        public ProxySetting()
        {
        }

        /// <summary>
        /// Use this constructor when the rows will be displayed, since only it supplies the locale
        /// and brand used in the labels.
        /// </summary>
        public ProxySetting(string locale, string brand)
        {
            browserLocale = locale;
            brandName = brand;
        }

        /// <summary>
        /// Discards the cached rows. Changes to settings or permissions made after the first read
        /// of DisplaySettings appear only on the next read after this call. Without the call, the
        /// old rows keep being returned.
        /// </summary>
        public void ClearDisplay()
        {
            displaySettings = null;
        }

        /// <summary>
        /// Lazily built map from each visible group to its rows. A group is present only if its
        /// view permission was true at build time, so callers should test with ContainsKey or
        /// TryGetValue rather than index by every SettingGroup. The same dictionary instance is
        /// returned until ClearDisplay is called.
        /// </summary>
        public Dictionary<SettingGroup, SettingItemCollection> DisplaySettings
        {
            get
            {
                if (displaySettings == null)
                {
                    displaySettings = PopulateDisplaySettrigs();
                }
                
                return displaySettings;
            }
        }

        /// <summary>
        /// Populate the display list.
        /// </summary>
        private Dictionary<SettingGroup, SettingItemCollection> PopulateDisplaySettrigs()
        {
            // Adds groups in the order General, Audit, Protocol, Encryption, Scheduled Tasks,
            // Recording, Auto-Recording, Network, Host Grouping. Every row is a Label whose Text
            // is the localized edit action and whose EditPermission is the group's edit flag. Each
            // SettingGroup key is added at most once, so Dictionary.Add does not meet a duplicate
            // key here.
            Localize localize = LocalizeManager.Localize;
            string group;
            // Localized once and reused as the Text of every row.
            string edit = localize.LocalizeString("IDS_ACTION_EDIT", this.browserLocale);
            // Each section reassigns group and allowEdit before adding any rows, so no value
            // carries over from the previous section.
            bool allowEdit = false;
            Dictionary<SettingGroup, SettingItemCollection> retval = new Dictionary<SettingGroup, SettingItemCollection>();

            #region General

            // When this flag is on, GatewayVersion, GatewayName, HostManagement, ManageUsers,
            // ReportUserAuthority and the int items read below must all be non-null, or building
            // throws NullReferenceException.
            if (this.ViewGeneralPermission)
            {
                SettingItemCollection sic = new SettingItemCollection();
                group = localize.LocalizeString("IDS_GENERAL", this.browserLocale);
                allowEdit = this.EditGeneralPermission;

                // The ~ProductName~ token in the localized label is replaced by the brand passed
                // to the constructor.
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_GATEWAY_SERVER_VERSION", this.browserLocale).Replace("~ProductName~", this.brandName), Text = edit, EditPermission = allowEdit, Value = this.GatewayVersion.Value, GroupId = 0, GroupName = group, SettingType = SettingType.Label });
                // The station name is shown through EncodedValue, which runs it through
                // ProxyUtils.EncodeString. Most other string values in this method go in
                // unchanged.
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_STATION_NAME", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.GatewayName.EncodedValue, GroupId = 0, GroupName = group, SettingType = SettingType.Label });
                // HostManagement flags are turned into IDS_YES or IDS_NO text inline, the same way
                // BoolSettingItem.DisplayValue does it.
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_AUTO_MANAGE_WORKSTATIONS", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.HostManagement.AutoMoveHosts ? localize.LocalizeString("IDS_YES", this.browserLocale) : localize.LocalizeString("IDS_NO", this.browserLocale), GroupId = 0, GroupName = group, SettingType = SettingType.Label });
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_MANAGE_USERS", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.ManageUsers.DisplayValue, GroupId = 0, GroupName = group, SettingType = SettingType.Label });
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_USERAUTHORITY", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.ReportUserAuthority.DisplayValue, GroupId = 0, GroupName = group, SettingType = SettingType.Label });
                // The auto-manage-users row appears only when user management is on. For example,
                // ManageUsers.Value false gives ten General rows instead of eleven.
                if (this.ManageUsers.Value)
                {
                    sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_AUTO_MANAGE_USERS", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.HostManagement.AutoMoveUsers ? localize.LocalizeString("IDS_YES", this.browserLocale) : localize.LocalizeString("IDS_NO", this.browserLocale), GroupId = 0, GroupName = group, SettingType = SettingType.Label });
                }
                // Int settings are shown with plain ToString(), with no units added.
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_MAX_HOSTSTATUSAGE", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.MaxHostStatusAge.Value.ToString(), GroupId = 0, GroupName = group, SettingType = SettingType.Label });
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_MAX_HOSTAGE", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.MaxHostAge.Value.ToString(), GroupId = 0, GroupName = group, SettingType = SettingType.Label });
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_LOGOUT_WARNING", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.AutoLogoutWarningSeconds.Value.ToString(), GroupId = 0, GroupName = group, SettingType = SettingType.Label });
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_LOGOUT_ADDITIONAL", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.AutoLogoutAdditionalSeconds.Value.ToString(), GroupId = 0, GroupName = group, SettingType = SettingType.Label });
                // The input timeout row comes after the two logout rows, which sets the on-screen
                // order.
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_INPUT_TIMEOUT", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.AutoInputTimeoutSeconds.Value.ToString(), GroupId = 0, GroupName = group, SettingType = SettingType.Label });

                // Stored under SettingGroup.General with GroupId 0 on every row.
                retval.Add(SettingGroup.General, sic);
            }

            #endregion

            #region Audit

            if (this.ViewAuditPermission)
            {
                SettingItemCollection sic = new SettingItemCollection();
                group = localize.LocalizeString("IDS_TITLE_AUDIT", this.browserLocale);
                allowEdit = this.EditAuditPermission;

                // Audit rows all use GroupId 1. The BoolSettingItem rows show their localized yes
                // or no text.
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_AUDIT_LOGTOEVENTLOG", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.AuditLogToEventLog.DisplayValue, GroupId = 1, GroupName = group, SettingType = SettingType.Label });
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_AUDIT_LOGTOTEXTFILE", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.AuditLogToTextFile.DisplayValue, GroupId = 1, GroupName = group, SettingType = SettingType.Label });
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_AUDIT_ONLYLOGFAILURES", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.AuditOnlyLogFailures.DisplayValue, GroupId = 1, GroupName = group, SettingType = SettingType.Label });
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_AUDIT_OUTPUTFILENAME", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.AuditOutputFileName.Value, GroupId = 1, GroupName = group, SettingType = SettingType.Label });
                // The max file age is shown as its raw int.
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_AUDIT_MAXFILEAGE", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.AuditMaxFileAge.Value.ToString(), GroupId = 1, GroupName = group, SettingType = SettingType.Label });
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_AUDIT_FILEROLLOVER", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.AuditFileRollover.DisplayValue, GroupId = 1, GroupName = group, SettingType = SettingType.Label });
                // The data provider, data source, database and connection state are plain strings
                // assigned as they are, so a null one produces a row whose Value is null.
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_AUDIT_DATAPROVIDER", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.AuditDataProvider, GroupId = 1, GroupName = group, SettingType = SettingType.Label });
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_AUDIT_DATASOURCE", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.AuditDataSource, GroupId = 1, GroupName = group, SettingType = SettingType.Label });
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_AUDIT_DATABASE", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.AuditDatabase, GroupId = 1, GroupName = group, SettingType = SettingType.Label });
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_AUDIT_ISOPEN", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.AuditConnectionState, GroupId = 1, GroupName = group, SettingType = SettingType.Label });

                retval.Add(SettingGroup.Audit, sic);
            }

            #endregion

            #region Protocol

            // Each protocol row shows the PrimaryAddressDisplay of the setting's Value, encoded
            // with ProxyUtils.EncodeString. UDPProtocol, TCPProtocol, SSLProtocol and each of
            // their Value objects must be non-null.
            if (this.ViewProtocolPermission)
            {
                SettingItemCollection sic = new SettingItemCollection();
                group = localize.LocalizeString("IDS_PAGETITLE_PROTOCOLS", this.browserLocale);
                allowEdit = this.EditProtocolPermission;

                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_NETWORK_PROTOCOLS_IP", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = ProxyUtils.EncodeString(this.UDPProtocol.Value.PrimaryAddressDisplay), GroupId = 2, GroupName = group, SettingType = SettingType.Label });
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_NETWORK_PROTOCOLS_TCP", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = ProxyUtils.EncodeString(this.TCPProtocol.Value.PrimaryAddressDisplay), GroupId = 2, GroupName = group, SettingType = SettingType.Label });
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_NETWORK_PROTOCOLS_SSL", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = ProxyUtils.EncodeString(this.SSLProtocol.Value.PrimaryAddressDisplay), GroupId = 2, GroupName = group, SettingType = SettingType.Label });

                retval.Add(SettingGroup.Protocol, sic);
            }

            #endregion

            #region Encryption

            if (this.ViewEncryptionPermission)
            {
                SettingItemCollection sic = new SettingItemCollection();
                group = localize.LocalizeString("IDS_TITLE_ENCRYPTION", this.browserLocale);
                allowEdit = this.EditEncryptionPermission;

                // The four service rows come from separate display properties of the single
                // EncryptServerConnection item. The LDAPS row that follows is a BoolSettingItem
                // shown as yes or no.
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_ENCRYPT_MASTERADMIN", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.EncryptServerConnection.DisplayGatewayDataServices, GroupId = 3, GroupName = group, SettingType = SettingType.Label });
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_ENCRYPT_HOSTADMIN", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.EncryptServerConnection.DisplayHostAdminServices, GroupId = 3, GroupName = group, SettingType = SettingType.Label });
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_ENCRYPT_HOSTCONNECTION", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.EncryptServerConnection.DisplayHostConnectionServices, GroupId = 3, GroupName = group, SettingType = SettingType.Label });
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_ENCRYPT_MASTERVIEWER", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.EncryptServerConnection.DisplayMasterConnectionServices, GroupId = 3, GroupName = group, SettingType = SettingType.Label });
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_ENCRYPT_USELDAPS", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.UseLDAPS.DisplayValue, GroupId = 3, GroupName = group, SettingType = SettingType.Label });

                retval.Add(SettingGroup.Encryption, sic);
            }

            #endregion

            #region Scheduled Tasks

            // Visibility here follows the general view permission, since this class has no
            // separate schedule view flag. Edit rights come from EditSchedulePermission.
            if (this.ViewGeneralPermission)
            {
                SettingItemCollection sic = new SettingItemCollection();
                group = localize.LocalizeString("IDS_PERIODIC_TASKS_LISTNAME", this.browserLocale);
                allowEdit = this.EditSchedulePermission;

                // A single row carrying the schedule's own display text, with GroupId 4.
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_PERIODIC_TASKS_SCHEDULE", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.GatewaySchedule.DisplaySchedule, GroupId = 4, GroupName = group, SettingType = SettingType.Label });

                retval.Add(SettingGroup.ScheduledTask, sic);
            }

            #endregion 

            #region Recording

            // Recording rows use GroupId 5. Every recording setting object read below must be
            // non-null when this flag is on.
            if (this.ViewRecordingPermission)
            {
                SettingItemCollection sic = new SettingItemCollection();
                group = localize.LocalizeString("IDS_TITLE_RECORDING", this.browserLocale);
                allowEdit = this.EditRecordingPermission; 
                
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_RECORDING_DIRECTORY", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.RecordingFileDirectory.Value, GroupId = 5, GroupName = group, SettingType = SettingType.Label });
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_MAX_RECORDED_SESSION_SIZE", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.MaxRecordedSessionSize.Value.ToString(), GroupId = 5, GroupName = group, SettingType = SettingType.Label });
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_MAX_RECORDED_SESSION_DURATION", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.MaxRecordedSessionDuration.Value.ToString(), GroupId = 5, GroupName = group, SettingType = SettingType.Label });
                // The auto-delete row shows MaxRecordedSessionAge.
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_AUTO_DELETE_SESSIONS", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.MaxRecordedSessionAge.Value.ToString(), GroupId = 5, GroupName = group, SettingType = SettingType.Label });
                // The minimum checkpoint bytes row is listed before the checkpoint bytes and
                // checkpoint seconds rows.
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_CHECKPOINT_MIN_BYTES", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.MinCheckpointBytes.Value.ToString(), GroupId = 5, GroupName = group, SettingType = SettingType.Label });
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_CHECKPOINT_BYTES", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.CheckpointBytes.Value.ToString(), GroupId = 5, GroupName = group, SettingType = SettingType.Label });
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_CHECKPOINT_SECONDS", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.CheckpointSeconds.Value.ToString(), GroupId = 5, GroupName = group, SettingType = SettingType.Label });                
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_OVERRIDE_HOSTSCRCAPSETTINGS", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.OverrideHostScrCapSettings.DisplayValue, GroupId = 5, GroupName = group, SettingType = SettingType.Label });
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_PREFER_USERMODESCRCAP", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.PreferUserModeScrCap.DisplayValue, GroupId = 5, GroupName = group, SettingType = SettingType.Label });
                // Shows the description of the selected user-mode profile, so
                // CurrentUserModeProfile.Value must be non-null.
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_PREFER_CURRENTUSERMODEPROFILE", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.CurrentUserModeProfile.Value.DescriptionDisplay, GroupId = 5, GroupName = group, SettingType = SettingType.Label });
                retval.Add(SettingGroup.Recording, sic);
            }

            #endregion 

            #region Auto-Recording 

            if (this.ViewAutoRecordingPermission)
            {
                SettingItemCollection sic = new SettingItemCollection();
                group = localize.LocalizeString("IDS_TITLE_AUTORECORDING", this.browserLocale);
                allowEdit = this.EditAutoRecordingPermission;

                // Auto-Recording rows use GroupId 9, while the other groups use 0 through 7.
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_ENABLE_AUTORECORDING", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.AutoRecordingEnabled.DisplayValue, GroupId = 9, GroupName = group, SettingType = SettingType.Label });
                // All auto-recording groups appear as the single GroupsDisplayList string, not as
                // one row per group.
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_GROUPS", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.AutoRecordingGroups.GroupsDisplayList, GroupId = 9, GroupName = group, SettingType = SettingType.Label });

                retval.Add(SettingGroup.AutoRecording, sic);
            }

            #endregion 

            #region Network

            if (this.ViewNetworkPermission)
            {
                SettingItemCollection sic = new SettingItemCollection();
                group = localize.LocalizeString("IDS_TITLE_NETWORK", this.browserLocale);
                allowEdit = this.EditNetworkPermission;

                // The network rows show the raw comma-separated strings. The numbered lists come
                // from ParseNetwork through the list properties further down.
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_NETWORK_LOCAL_NET_ADDRESSES", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.LocalNetworkAddresses.Value, GroupId = 6, GroupName = group, SettingType = SettingType.Label });
                sic.Add(new SettingItem { Description = "\"Local Network\" address range exceptions", Text = edit, EditPermission = allowEdit, Value = this.LocalNetworkAddressExceptions.Value, GroupId = 6, GroupName = group, SettingType = SettingType.Label });
                sic.Add(new SettingItem { Description = "Trusted Device list", Text = edit, EditPermission = allowEdit, Value = this.TrustedDeviceList.Value, GroupId = 6, GroupName = group, SettingType = SettingType.Label });

                retval.Add(SettingGroup.Network, sic);
            }

            #endregion 
            
            #region Host Grouping

            if (this.ViewGroupingPermission)
            {
                SettingItemCollection sic = new SettingItemCollection();
                // Host Grouping rows use GroupId 7.
                group = localize.LocalizeString("IDS_TITLE_HOSTGROUPINGRULES", this.browserLocale);
                allowEdit = this.EditGroupingPermission;

                // The policy row always comes first. The global group row follows only when
                // UseGlobalHostGroupingGroup is true.
                sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_GROUPING_POLICY", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.HostGroupingRules.GroupPolicyDisplay, GroupId = 7, GroupName = group, SettingType = SettingType.Label });
                if (this.HostGroupingRules.UseGlobalHostGroupingGroup)
                {
                    sic.Add(new SettingItem { Description = localize.LocalizeString("IDS_GROUPING_GROUP", this.browserLocale), Text = edit, EditPermission = allowEdit, Value = this.HostGroupingRules.GlobalHostGroupingGroupDisplay, GroupId = 7, GroupName = group, SettingType = SettingType.Label });
                }
                // Adds one row per rule not marked DataState.Deleted, in collection order, with
                // the rule type as Description. For example, three rules with one deleted add two
                // rows. Deleted rules stay in the collection and are only hidden here.
                foreach (HostGroupingRule hgr in this.HostGroupingRules.Value.Where(p => p.DataState != DataState.Deleted))
                {
                    sic.Add(new SettingItem { Description = hgr.RuleTypeDisplay, Text = edit, EditPermission = allowEdit, Value = hgr.RuleDisplay, GroupId = 7, GroupName = group, SettingType = SettingType.Label });
                }

                retval.Add(SettingGroup.HostGrouping, sic);
            }

            #endregion 

            // An empty dictionary when every view permission is false.
            return retval;
        }

        #region range properties

        /// <summary>
        /// Max lengths and Min/Max pairs hold input bounds for the matching settings, for example
        /// MaxHostAgeMin and MaxHostAgeMax for MaxHostAge. They are plain auto-properties, and
        /// PopulateDisplaySettrigs does not read them.
        /// </summary>
        public int GatewayNameMaxLength { get; set; }
        public int ConfigFilePathMaxLength { get; set; }
        public int MaxHostStatusAgeMin { get; set; }
        public int MaxHostStatusAgeMax { get; set; }
        public int MaxHostAgeMin { get; set; }
        public int MaxHostAgeMax { get; set; }
        public int AutoInputTimeoutSecondsMin { get; set; }
        public int AutoInputTimeoutSecondsMax { get; set; }
        public int AutoLogoutAdditionalSecondsMin { get; set; }
        public int AutoLogoutAdditionalSecondsMax { get; set; }
        public int AuditMaxFileAgeMin { get; set; }
        public int AuditMaxFileAgeMax { get; set; }
        public int CheckpointSecondsMin { get; set; }
        public int CheckpointSecondsMax { get; set; }
        public int CheckpointBytesMin { get; set; }
        public int CheckpointBytesMax { get; set; }
        public int MinCheckpointBytesMin { get; set; }
        public int MinCheckpointBytesMax { get; set; }
        public int MaxRecordedSessionAgeMin { get; set; }
        public int MaxRecordedSessionAgeMax { get; set; }
        public int MaxRecordedSessionDurationMin { get; set; }
        public int MaxRecordedSessionDurationMax { get; set; }
        public int MaxRecordedSessionSizeMin { get; set; }
        public int MaxRecordedSessionSizeMax { get; set; }

        #endregion

        #region General

        /// <summary>
        /// The version and station name are StringSettingItem values. The version is displayed raw
        /// and the name encoded.
        /// </summary>
        public StringSettingItem GatewayVersion { get; set; }
        public StringSettingItem GatewayName { get; set; }
        public BoolSettingItem ManageUsers { get; set; }
        public BoolSettingItem ReportUserAuthority { get; set; }
        /// <summary>
        /// Holds the AutoMoveHosts and AutoMoveUsers flags that the General rows show as yes or no.
        /// </summary>
        public HostManagementSettingItem HostManagement { get; set; }
        public IntSettingItem MaxHostStatusAge { get; set; }
        public IntSettingItem MaxHostAge { get; set; }
        /// <summary>
        /// True when MaxHostStatusAge is non-zero: 0 gives false and 30 gives true.
        /// MaxHostStatusAge must be non-null.
        /// </summary>
        public bool DisplayMaxHostStatusAgeDisabled { get { return !(this.MaxHostStatusAge.Value == 0); } }
        /// <summary>
        /// The same non-zero test applied to MaxHostAge.
        /// </summary>
        public bool DisplayMaxHostAgeDisabled { get { return !(this.MaxHostAge.Value == 0); } }

        /// <summary>
        /// Controls both the General group and the Scheduled Tasks group in
        /// PopulateDisplaySettrigs.
        /// </summary>
        public bool ViewGeneralPermission { get; set; }
        public bool EditGeneralPermission { get; set; }
        public IntSettingItem AutoInputTimeoutSeconds { get; set; }
        public IntSettingItem AutoLogoutAdditionalSeconds { get; set; }
        public IntSettingItem AutoLogoutWarningSeconds { get; set; }
        /// <summary>
        /// Bounds for AutoLogoutWarningSeconds, kept with the general settings rather than in the
        /// range region.
        /// </summary>
        public int AutoLogoutWarningSecondsMin { get; set; }
        public int AutoLogoutWarningSecondsMax { get; set; }

        #endregion

        #region Audit

        public BoolSettingItem AuditLogToEventLog { get; set; }
        public BoolSettingItem AuditLogToTextFile { get; set; }
        public StringSettingItem AuditOutputFileName { get; set; }
        public AuditFileRolloverSettingItem AuditFileRollover { get; set; }
        public IntSettingItem AuditMaxFileAge { get; set; }
        public BoolSettingItem AuditOnlyLogFailures { get; set; }
        /// <summary>
        /// The audit connection details are plain strings, not setting items, so they carry no
        /// name, group or status.
        /// </summary>
        public string AuditDataSource { get; set; }
        public string AuditDataProvider { get; set; }
        public string AuditDatabase { get; set; }
        public string AuditConnectionState { get; set; }

        public bool ViewAuditPermission { get; set; }
        public bool EditAuditPermission { get; set; }

        #endregion

        #region Encryption

        public GatewayEncryptionSettingItem EncryptServerConnection { get; set; }
        public bool ViewEncryptionPermission { get; set; }
        public bool EditEncryptionPermission { get; set; }
        /// <summary>
        /// Displayed in the Encryption group, not the Network group.
        /// </summary>
        public BoolSettingItem UseLDAPS { get; set; }

        #endregion

        #region Scheduled Task

        /// <summary>
        /// Its DisplaySchedule text is the only Scheduled Tasks row.
        /// </summary>
        public GatewaySchedule GatewaySchedule { get; set; }
        public bool EditSchedulePermission { get; set; }

        #endregion

        #region Protocol

        /// <summary>
        /// Each protocol item is read through Value.PrimaryAddressDisplay when the rows are built.
        /// </summary>
        public ProtocolSettingItem UDPProtocol { get; set; }
        public ProtocolSettingItem TCPProtocol { get; set; }
        public ProtocolSettingItem SSLProtocol { get; set; }
        
        public bool ViewProtocolPermission { get; set; }
        public bool EditProtocolPermission { get; set; }

        public bool HasCertificate { get; set; }

        /// <summary>
        /// Returns the markup attribute text disabled="disabled" when HasCertificate is false. With
        /// a certificate it returns string.Empty, so no attribute is written.
        /// </summary>
        public string CertificateLinkClass
        {
            get
            {
                if (!this.HasCertificate)
                    return "disabled=\"disabled\"";
                return string.Empty;
            }
        }

        public GatewayStats CertificateData { get; set; }

        #endregion

        #region Recording

        /// <summary>
        /// The directory string is displayed unencoded, while the int items below are shown with
        /// ToString().
        /// </summary>
        public StringSettingItem RecordingFileDirectory { get; set; }
        public IntSettingItem CheckpointSeconds { get; set; }
        public IntSettingItem CheckpointBytes { get; set; }
        public IntSettingItem MinCheckpointBytes { get; set; }
        public IntSettingItem MaxRecordedSessionAge { get; set; }
        public IntSettingItem MaxRecordedSessionDuration { get; set; }
        public IntSettingItem MaxRecordedSessionSize { get; set; }

        public BoolSettingItem PreferUserModeScrCap { get; set; }
        public BoolSettingItem OverrideHostScrCapSettings { get; set; }
        /// <summary>
        /// The Recording group reads only CurrentUserModeProfile. UserModeProfiles is not read when
        /// rows are built.
        /// </summary>
        public ProfileSettingItem CurrentUserModeProfile { get; set; }
        public GatewayUserModeProfileCollection UserModeProfiles { get; set; }

        public bool ViewRecordingPermission { get; set; }
        public bool EditRecordingPermission { get; set; }

        #endregion 

        #region Auto-Recording 

        public BoolSettingItem AutoRecordingEnabled { get; set; }
        /// <summary>
        /// Displayed through GroupsDisplayList only.
        /// </summary>
        public AutoRecordingGroupsList AutoRecordingGroups { get; set; }
        public bool ViewAutoRecordingPermission { get; set; }
        public bool EditAutoRecordingPermission { get; set; }
        /// <summary>
        /// AutoRecordingSecurity and AutoRecordingSecurityOrg are two instances of the same type,
        /// and PopulateDisplaySettrigs reads neither.
        /// </summary>
        public AutoRecordingSecurity AutoRecordingSecurity { get; set; }
        public AutoRecordingSecurity AutoRecordingSecurityOrg { get; set; }
        #endregion 

        #region Network

        public StringSettingItem LocalNetworkAddresses { get; set; }
        /// <summary>
        /// Re-parses LocalNetworkAddresses on every read, so each access returns a new dictionary.
        /// LocalNetworkAddresses must be non-null, but a null or empty Value gives an empty
        /// dictionary.
        /// </summary>
        public Dictionary<int, string> LocalNetworkAddrressList
        {
            get
            {
                return ProxySetting.ParseNetwork(this.LocalNetworkAddresses.Value);
            }
        }

        public StringSettingItem LocalNetworkAddressExceptions { get; set; }
        /// <summary>
        /// The same parsing applied to the exception list.
        /// </summary>
        public Dictionary<int, string> LocalNetworkAddrressExceptionsList
        {
            get
            {
                return ProxySetting.ParseNetwork(this.LocalNetworkAddressExceptions.Value);
            }
        }

        public StringSettingItem TrustedDeviceList { get; set; }
        /// <summary>
        /// The same parsing applied to the trusted device list.
        /// </summary>
        public Dictionary<int, string> TrustedDeviceListList
        {
            get
            {
                return ProxySetting.ParseNetwork(this.TrustedDeviceList.Value);
            }
        }

        public bool ViewNetworkPermission { get; set; }
        public bool EditNetworkPermission { get; set; }

        #endregion 

        #region Host Grouping

        /// <summary>
        /// Supplies the policy text, the optional global group and the rule collection that the
        /// Host Grouping rows are built from.
        /// </summary>
        public HostGroupingRuleItem HostGroupingRules { get; set; }
        public bool ViewGroupingPermission { get; set; }
        public bool EditGroupingPermission { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Splits on commas and numbers the pieces from 1 in order, so "a,b,c" gives {1:a, 2:b,
        /// 3:c}. Null or empty input gives an empty dictionary. Pieces are not trimmed or filtered:
        /// "a,,b" gives three entries with an empty middle one, and " b" keeps its leading space.
        /// Keys are positions, so duplicate addresses never collide.
        /// </summary>
        public static Dictionary<int, string> ParseNetwork(string addressList)
        {
            Dictionary<int, string> networkList = new Dictionary<int, string>();
            if (!string.IsNullOrEmpty(addressList))
            {
                int i = 1;
                foreach (string thisNetwork in addressList.Split(',').ToList())
                {
                    // The post-increment stores the current index, then advances it, so the first
                    // piece gets key 1.
                    networkList.Add(i++, thisNetwork);
                }
            }
            return networkList;
        }

        #endregion 
    }
}
