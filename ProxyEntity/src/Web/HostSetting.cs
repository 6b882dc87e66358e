/*
 * Builds the summary of a remote host's settings that a settings dialog shows, grouped by tab, and
 * holds the setting values behind it. The three-argument constructor supplies three things: the
 * browser locale used for every localized label, the permission object that decides which groups
 * and rows appear and what edit flag each row gets, and the date format used for diagnostics
 * timestamps. The first read of DisplaySettings runs PopulateDisplaySettrigs and caches the
 * resulting dictionary until ClearDisplay drops it. Until then, later changes to the setting
 * properties do not show up in the rows. ProtocolItems caches its drop-down list in the same lazy
 * way. Helper display properties and TranslateAccessTime turn stored values into readable or
 * localized row text.
 */
using Proxy.Common.Enums;
using Proxy.Common.Resources;
using Proxy.Common.Utils;
using Proxy.Entity.Common;
using Proxy.Entity.Gateway;
using Proxy.Entity.Security;
using System;
using System.Collections.Generic;

namespace Proxy.Entity.Web
{
    // These settings are associated with remote host settings dialog(s)

    public partial class HostSetting : BrineLioBase
    {
        /// <summary>
        /// Cache of the grouped display rows built by PopulateDisplaySettrigs. It stays null until
        /// the first DisplaySettings read and becomes null again after ClearDisplay, which is what
        /// makes the next read rebuild it from the current property values.
        /// </summary>
        private Dictionary<HostSettingGroup, SettingItemCollection> displaySettings = null;
        /// <summary>
        /// Locale passed to every LocalizeManager.Localize.LocalizeString call in the class, so
        /// group names, row labels and Yes/No texts all use it. It is assigned by the
        /// three-argument constructor.
        /// </summary>
        private string browserLocale;
        /// <summary>
        /// Permission and capability flags of the host. They decide which groups and rows
        /// PopulateDisplaySettrigs emits, what each row's EditPermission holds, and which entries
        /// ProtocolItems lists.
        /// </summary>
        private ProxyHostPermission m_ProxyHostPermission;
        
        /// <summary>
        /// Lazily built protocol list behind ProtocolItems. Once filled, it is returned as is on
        /// every later read.
        /// </summary>
        private SortListItemCollection _ddlValues;

        #region Construction

        /// <summary>
        /// Assigns nothing, so the locale, the permission object and DateTimeFormat keep their
        /// default values. DisplaySettings and ProtocolItems read the permission object directly.
        /// </summary>
        public HostSetting()
        {
        }

        /// <summary>
        /// Stores what the display code needs besides the setting properties: the locale for
        /// localized text, the permissions that gate groups and rows, and the format string for
        /// diagnostics timestamps.
        /// </summary>
        public HostSetting(string locale, ProxyHostPermission hostPermissions, string dateTimeFormat)
        {
            browserLocale = locale;
            m_ProxyHostPermission = hostPermissions;
            this.DateTimeFormat = dateTimeFormat;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Drops the cached groups so the next DisplaySettings read runs PopulateDisplaySettrigs
        /// again. Without this call after changing setting properties, the previously built rows
        /// keep being returned.
        /// </summary>
        public void ClearDisplay()
        {
            displaySettings = null;
        }

        #endregion

        #region DisplaySettings

        /// <summary>
        /// Format string that ProxyUtils.ToDateTimeString receives for the Diagnostics rows. Only
        /// code inside the class can set it, here through the three-argument constructor.
        /// </summary>
        public string DateTimeFormat { get; private set; }

        /// <summary>
        /// Maps each visible settings group to its rows. The getter returns the cached dictionary
        /// object itself, so a caller that modifies it changes what later reads return.
        /// </summary>
        public Dictionary<HostSettingGroup, SettingItemCollection> DisplaySettings
        {
            get
            {
                // The first read after construction or after ClearDisplay builds the groups. Later
                // reads return the same dictionary without rechecking permissions or values.
                if (displaySettings == null)
                {
                    displaySettings = PopulateDisplaySettrigs();
                }

                return displaySettings;
            }
        }

        /// <summary>
        /// Exposes the permission object passed to the constructor. The class reads that same
        /// object both through this property and through the field.
        /// </summary>
        public ProxyHostPermission HostPermission
        {
            get { return m_ProxyHostPermission; }
        }

        /// <summary>
        /// Builds a fresh dictionary of groups in a fixed sequence: Details, General, Security,
        /// Options, Access, Effects, Network, Gateways, Screen, Terminal Services, Diagnostics,
        /// Tags, Licenses and Information. A group is added only when its permission, capability
        /// and license conditions hold, and within a group each row needs its own flags. T and N
        /// carry the current group's letter prefix and name, and readOnly carries the value written
        /// to every row's EditPermission, so each block sets these before adding rows. Each group
        /// key is added at most once, because a second Add with the same key would throw.
        /// </summary>
        private Dictionary<HostSettingGroup, SettingItemCollection> PopulateDisplaySettrigs()
        {
            String T, N;
            bool? readOnly;
            // Localized edit label reused as the Text of most rows. The Details row uses a literal
            // Disconnect label, and the Information rows use empty Text instead.
            String edit = LocalizeManager.Localize.LocalizeString("IDS_ACTION_EDIT", this.browserLocale);
            readOnly = false;
            // True for temporary and license-type hosts. The Security, Terminal Services and
            // Licenses blocks combine their edit flag with transient == false, so for such hosts
            // those rows get EditPermission false.
            bool transient = this.Transience == (int) eHostTransientType.Temporary || this.Transience == (int) eHostTransientType.License;
            // Filled block by block below. A group whose conditions fail is absent from the result
            // rather than present with an empty list.
            Dictionary<HostSettingGroup, SettingItemCollection> newDisplaySettings = new Dictionary<HostSettingGroup, SettingItemCollection>();

            // Details tab

            SettingItemCollection items;

            // Details group: requires permission to read host status or to terminate the
            // connection, the license check, and a host that is not in terminal-services template
            // mode.
            if (m_ProxyHostPermission.HostadminReadHostStatus || m_ProxyHostPermission.HostadminTerminateConnection)
            {
                // License gate repeated in almost every group. A HostLicenses item must exist and
                // report a valid license, or the permission object must declare support for
                // running without a license.
                if ((this.HostLicenses != null && this.HostLicenses.Value.IsLicenseValid == true) || m_ProxyHostPermission.SupportNoLicense)
                {
                    if (this.IsTSTemplateMode == false)
                    {
                        items = new SettingItemCollection();

                        // Connecting

                        T = "A";
                        N = "Status";
                        if (m_ProxyHostPermission.HostadminReadHostStatus && this.ConnectedName.Value.Equals("-1"))
                        {
                            readOnly = false;
                            items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Details, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = "Connected to", Text = "Disconnect", EditPermission = readOnly, Value = "&lt;none&gt;" });
                        }
                        else
                        {
                            // Here the Disconnect action is editable exactly when the user may
                            // terminate the connection. A user who can read status sees the
                            // encoded connected name, while a user who may only terminate sees the
                            // localized permission-denied text instead.
                            readOnly = this.m_ProxyHostPermission.HostadminTerminateConnection;
                            if (m_ProxyHostPermission.HostadminReadHostStatus)
                            {
                                items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Details, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = "Connected to", Text =  "Disconnect", EditPermission = readOnly, Value = this.ConnectedName.EncodedValue });
                            }
                            else
                            {
                                items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Details, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = "Connected to", Text = "Disconnect", EditPermission = readOnly, Value = LocalizeManager.Localize.LocalizeString("IDS_PERM_DENIED", this.browserLocale) });
                            }
                        }

                     
                        // Add setting item list per main group
                        newDisplaySettings.Add(HostSettingGroup.Details, items);
                    }
                }
            }

            // General tab

            if (m_ProxyHostPermission.HostsettingsRead)
            {
                // The General group needs settings-read permission plus the license gate. Its rows
                // are editable when HostsettingsWrite is set.
                if ((this.HostLicenses != null && this.HostLicenses.Value.IsLicenseValid == true) || m_ProxyHostPermission.SupportNoLicense)
                {
                    items = new SettingItemCollection();

                    T = "B";
                    N = LocalizeManager.Localize.LocalizeString("IDS_GENERAL", this.browserLocale);

                    readOnly = this.m_ProxyHostPermission.HostsettingsWrite;
              
                    // Station name
                    items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Settings, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDS_STATION_NAME", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.StationName.EncodedValue });


                    // The idle and connected window appearance rows are left out when the host
                    // reports no appearance support.
                    if (m_ProxyHostPermission.SupportNoAppearance == false)
                    {
                        items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Settings, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_NOCONN_DISPLAY", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.IdleAppearance.DisplayValue });
                        items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Settings, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_CONN_DISPLAY", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.ConnectedAppearance.DisplayValue });
                    }


                    // The two beep rows appear unless the host reports no beep support.
                    if (m_ProxyHostPermission.SupportNoBeep == false)
                    {
                        items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Settings, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_CONNECTBEEP", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.BeepOnConnect.DisplayValue });
                        // When BeepEvery is on, the row shows the interval followed by a literal
                        // seconds unit; for example, a BeepInterval of 30 gives "30 seconds". When
                        // BeepEvery is off, the row shows the localized No text.
                        items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Settings, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_BEEP", this.browserLocale), Text = edit, EditPermission = readOnly, Value = (this.BeepEvery.Value?(this.BeepInterval.Value.ToString() +" seconds"):Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("IDS_NO", this.browserLocale)) });
                    }

                    // Notification rows depend on host support. The file-transfer notification row
                    // also needs FileTransferCapabilityEnabled, so it never appears without the
                    // connect/disconnect row before it.
                    if (m_ProxyHostPermission.SupportHostNotifications)
                    {
                        items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Settings, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_CONNECTNOTIFY", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.HostNotifications.ConnectDisconnectDisplay });

                        if (this.FileTransferCapabilityEnabled)
                        {
                            items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Settings, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_NOTIFYFILETRANSFER", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.HostNotifications.FileTransferOperationsDisplay });
                        }
                    }

                    // The row for showing active users at connect comes from HostNotifications and
                    // needs its own capability flag.
                    if (m_ProxyHostPermission.SupportHostActiveUsers)
                    {
                        items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Settings, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_SHOWACTIVEUSERS", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.HostNotifications.ShowActiveUsersAtConnectDisplay });
                    }

                    if (m_ProxyHostPermission.SupportShowBugPanel)
                    {
                        items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Settings, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_SHOWBUGPANEL", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.ShowBugPanel.DisplayValue});
                    }

                    // Add setting item list per main group
                    newDisplaySettings.Add(HostSettingGroup.Settings, items);
                }
            }

            // Only populate the Security tab under certain conditions
            if ((this.HostLicenses != null && this.HostLicenses.Value.IsLicenseValid == true) || m_ProxyHostPermission.SupportNoLicense)
            {
                // Security group: requires the license gate, host support for Windows security,
                // and any one of four read permissions.
                if (m_ProxyHostPermission.SupportUseWindowsSecurity)
                {
                    if ((m_ProxyHostPermission.HostsettingsRead == true) ||
                        (m_ProxyHostPermission.HostserviceReadPermissions == true) ||
                        (m_ProxyHostPermission.HostsettingsReadPermissions == true) ||
                        (m_ProxyHostPermission.HostadminReadPermissions == true))
                    {
                        items = new SettingItemCollection();

                        T = "C";
                        N = "Security";

                        // Edit flag for every Security row. It is true when the host has remote
                        // security v9 together with HostReadAnyPermissions, or when Windows
                        // security is editable and SupportNoSimplePassword is off, but only for a
                        // non-transient host. For example, a transient host gives false even with
                        // every other flag true.
                        readOnly = ((m_ProxyHostPermission.SupportRemoteSecurity_v9 && m_ProxyHostPermission.HostReadAnyPermissions)
                            || (m_ProxyHostPermission.UseWindowsSecurityEditable && !m_ProxyHostPermission.SupportNoSimplePassword)) && transient == false;

                        // With settings-read permission, the group lists the authentication type,
                        // the administrator password mode and the remote-admin rows. Otherwise it
                        // holds one row with empty description and value, so the group still
                        // appears for users who hold only one of the other read permissions.
                        if (m_ProxyHostPermission.HostsettingsRead)
                        {
                            items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Security, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = "Authentication configuration", Text = edit, EditPermission = readOnly, Value = this.UseWindowsSecurity.Value ? LocalizeManager.Localize.LocalizeString("IDC_RADIO_WINDOWS_AUTH", this.browserLocale) : LocalizeManager.Localize.LocalizeString("IDC_RADIO_SIMPLE_AUTH", this.browserLocale) });
                            // RequireDifferent and RequireSameAsConnect are tested separately, so
                            // two, one or no administrator password rows can appear depending on
                            // those flags.
                            if (this.RequireAdminPasword.RequireDifferent)
                            {
                                items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Security, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = "Administrator password", Text = edit, EditPermission = readOnly, Value = LocalizeManager.Localize.LocalizeString("IDC_ADMIN_PASSWORD_DIFFERENT", this.browserLocale) });
                            }
                            if (this.RequireAdminPasword.RequireSameAsConnect)
                            {
                                items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Security, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = "Administrator password", Text = edit, EditPermission = readOnly, Value = LocalizeManager.Localize.LocalizeString("IDC_ADMIN_PASSWORD_SAME", this.browserLocale) });
                            }
                            items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Security, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_ALLOW_REMOTE_ADMIN", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.AllowRemoteAdmin.DisplayValue });
                        }
                        else
                        {
                            items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Security, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = string.Empty, Text = edit, EditPermission = readOnly, Value = string.Empty });
                        }


                        // Add setting item list per main group
                        newDisplaySettings.Add(HostSettingGroup.Security, items);
                    }
                }
            }


            // Only populate the Access tab under certain conditions
            if (m_ProxyHostPermission.HostsettingsRead)
            {
                // Options, Access, Effects and Network all sit under settings-read permission and
                // the license gate.
                if ((this.HostLicenses != null && this.HostLicenses.Value.IsLicenseValid == true) || m_ProxyHostPermission.SupportNoLicense)
                {


                    // Options is created only when at least one of its four capability flags is
                    // set. The two inner checks split those same flags, so the group always has at
                    // least one row.
                    if (m_ProxyHostPermission.SuppressEnabledSupported || m_ProxyHostPermission.SuppressAlwaysSupported || m_ProxyHostPermission.SupportRebootOnDisconnect || m_ProxyHostPermission.SupportLogoutOnDisconnect)
                    {

                        items = new SettingItemCollection();

                        T = "D";
                        N = "Options";

                        readOnly = m_ProxyHostPermission.HostsettingsWrite;

                        // The on-disconnect row shows the single action chosen by
                        // ActionOnDisconnectDisplay.
                        if (m_ProxyHostPermission.SupportRebootOnDisconnect || m_ProxyHostPermission.SupportLogoutOnDisconnect)
                        {
                            items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Options, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_ONDISC_GROUP_BOX", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.ActionOnDisconnectDisplay });
                        }

                        if (m_ProxyHostPermission.SuppressEnabledSupported || m_ProxyHostPermission.SuppressAlwaysSupported)
                        {
                            items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Options, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_SUPPRESS_GROUP_BOX", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.KeySuppression.SuppressKeysDisplay });
                        }

                        // Add setting item list per main group
                        newDisplaySettings.Add(HostSettingGroup.Options, items);

                    }


                    // Once this point is reached, the Access group is always added, even if none
                    // of its conditional rows apply. Its rows are editable under
                    // HostsettingsWriteAccess rather than the general write permission.
                    items = new SettingItemCollection();

                    T = "E";
                    N = "Access";
                    readOnly = this.m_ProxyHostPermission.HostsettingsWriteAccess;

                    if (!m_ProxyHostPermission.SupportNoAccess)
                    {
                        items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Access, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_GRPBOX_ACCESS_RESTIONS", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.HostAccess.HostAccessDisplay });
                    }

                    if (!m_ProxyHostPermission.SupportNoPermissionToConnect)
                    {
                        items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Access, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_GRPBOX_CONNECT_PERM", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.HostConnectionPermission.HostPermissionDisplay });
                    }

                    // Grant
                    if (this.HostConnectionPermission.PermitGrant)
                    {
                        // The grant timeout text comes from TranslateAccessTime; for example, a
                        // GrantTime of 120 shows "2 minutes".
                        items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Access, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_GRANT_TIMEOUT_PROMPT", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.TranslateAccessTime(this.GrantTime.Value) });

                        // The lock-on-default row is added under grant and again under request, so
                        // a host that permits both shows it twice with the same value.
                        if (m_ProxyHostPermission.SupportLockWorkstationOnDisconnect)
                        {
                            items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Access, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_LOCKONDEFAULT", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.LockWorkstationOnDefaultDisplay });
                        }
                    }

                    // Request
                    if (this.HostConnectionPermission.PermitRequest)
                    {
                        // The request timeout uses the same translation; for example, 0 shows
                        // Unlimited and 45 shows "45 seconds".
                        items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Access, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_REQUEST_TIMEOUT_PROMPT2", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.TranslateAccessTime(this.RequestTime.Value) });

                        if (m_ProxyHostPermission.SupportLockWorkstationOnDisconnect)
                        {
                            items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Access, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_LOCKONDEFAULT", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.LockWorkstationOnDefaultDisplay });
                        }
                    }

                    if (this.HostPermission.SupportSensitiveToLockScreen)
                    {
                        items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Access, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_SENSITIVETOLOCKSCREEN", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.SensitiveToLockScreenDisplay });
                    }

                    // With host services support, six rows show the enabled state of input
                    // control, file transfer, clipboard, remote management, remote printing and
                    // chat, each taken as display text from HostServicesEnabled.
                    if (m_ProxyHostPermission.SupportHostServicesEnabled)
                    {
                        items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Access, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_SERVICE_INPUTCONTROL", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.HostServicesEnabled.ServicesEnabledInputControlDisplay});
                        items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Access, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_SERVICE_FILETRANSFER", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.HostServicesEnabled.ServicesEnabledFileTransferDisplay});
                        items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Access, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_SERVICE_CLIPBOARD", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.HostServicesEnabled.ServicesEnabledClipboardTransferDisplay});
                        items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Access, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_SERVICE_REMOTEMGMT", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.HostServicesEnabled.ServicesEnabledRemoteManagementDisplay});
                        items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Access, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_SERVICE_REMOTEPRINTING", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.HostServicesEnabled.ServicesEnabledRemotePrintingDisplay });
                        items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Access, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_SERVICE_CHAT", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.HostServicesEnabled.ServicesEnabledChatDisplay});
                    }


                    // Add setting item list per main group
                    newDisplaySettings.Add(HostSettingGroup.Access, items);

                    // The Effects group sits inside the Access block, so besides visual-effects
                    // support it also requires settings-read permission and the license gate.
                    if (m_ProxyHostPermission.SupportManageVisualEffects)
                    {
                        items = new SettingItemCollection();

                        T = "F";
                        N = "Effects";
                        readOnly = this.m_ProxyHostPermission.HostsettingsWrite;

                        items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Effects, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_MANAGE_GROUPBOX", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.ManageVisualEffects.ManageVisualEffectsModeDisplay });

                        // The Aero glass row depends on its own capability flag. The other six
                        // effect rows always follow the mode row.
                        if (m_ProxyHostPermission.SupportDisableAeroGlass)
                        {
                            items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Effects, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_EFFECTS_AEROGLASS", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.VisualEffects.VeAeroGlassDisplay });
                        }

                        items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Effects, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_EFFECTS_WALLPAPER", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.VisualEffects.VeWallPaperDisplay });
                        items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Effects, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_EFFECTS_MOUSEEFFECTS", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.VisualEffects.VeMouseEffectsDisplay });
                        items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Effects, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_EFFECTS_FONTSMOOTHING", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.VisualEffects.VeFontSmoothingDisplay });
                        items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Effects, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_EFFECTS_WINDOWEFFECTS", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.VisualEffects.VeWindowEffectsDisplay });
                        items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Effects, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_EFFECTS_FULLDRAG", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.VisualEffects.VeFullDragDisplay });
                        items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Effects, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_EFFECTS_SCREENSAVER", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.VisualEffects.VeScreenSaverDisplay });

                        // Add setting item list per main group
                        newDisplaySettings.Add(HostSettingGroup.Effects, items);
                    }

                    // Only populate the Network tab under certain conditions
                    if (m_ProxyHostPermission.SupportNoPeerToPeer == false)
                    {

                        // The Network group is shown unless the host reports no peer-to-peer
                        // support. Its rows are editable under HostsettingsWrite.
                        items = new SettingItemCollection();

                        T = "G";
                        N = LocalizeManager.Localize.LocalizeString("IDS_PAGETITLE_PROTOCOLS", this.browserLocale);
                        readOnly = this.m_ProxyHostPermission.HostsettingsWrite;

                        // Each protocol row shows the protocol's primary address passed through
                        // ProxyUtils.EncodeString. The UDP row needs a UDPProtocol item, and the
                        // IPX row needs both an item and IPX support, while the TCP row is added
                        // unconditionally.
                        if (this.UDPProtocol != null)
                        {
                            items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Network, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDS_NETWORK_PROTOCOLS_IP", this.browserLocale), Text = edit, EditPermission = readOnly, Value = ProxyUtils.EncodeString(this.UDPProtocol.Value.PrimaryAddressDisplay) });
                        }

                        items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Network, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDS_NETWORK_PROTOCOLS_TCP", this.browserLocale), Text = edit, EditPermission = readOnly, Value = ProxyUtils.EncodeString(this.TCPProtocol.Value.PrimaryAddressDisplay) });
                        if (m_ProxyHostPermission.SupportDropProtocolIPX == false && this.IPXProtocol != null)
                        {
                            items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Network, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDS_NETWORK_PROTOCOLS_IPX", this.browserLocale), Text = edit, EditPermission = readOnly, Value = ProxyUtils.EncodeString(this.IPXProtocol.Value.PrimaryAddressDisplay) });
                        }

                        if (m_ProxyHostPermission.SupportNoConfigureEncryption == false)
                        {
                            items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Network, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = "Use encryption", Text = edit, EditPermission = readOnly, Value = this.UseEncryption.DisplayValue });
                        }

                        // Add setting item list per main group
                        newDisplaySettings.Add(HostSettingGroup.Network, items);
                    }
                }
            }

            // The Gateways group needs gateway-config read permission and the license gate. Its
            // rows are editable if the user may write gateway configs or if connect-by-gateway is
            // editable.
            if (m_ProxyHostPermission.HostsettingsReadGatewayConfigs)
            {
                if ((this.HostLicenses != null && this.HostLicenses.Value.IsLicenseValid == true) || m_ProxyHostPermission.SupportNoLicense)
                {

                    items = new SettingItemCollection();

                    T = "H";
                    N = "Gateways";
                    readOnly = this.m_ProxyHostPermission.HostsettingsWriteGatewayConfigs || m_ProxyHostPermission.ConnectByGatewayEditable;

                    // The gateway requirement rows need connection-restriction support and
                    // settings-read permission. When the host supports config-by-gateway, two rows
                    // show the connect and remote-admin requirements; otherwise one row with a
                    // different label shows only the connect requirement.
                    if (m_ProxyHostPermission.SupportNoConnectionRestrictions == false && m_ProxyHostPermission.HostsettingsRead == true)
                    {
                        if (m_ProxyHostPermission.SupportConfigByGateway)
                        {
                            items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Gateways, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_GATEWAY_REQUIREGW2", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.ConnectByGatewayOnly.DisplayValue });
                            items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Gateways, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_REMOTE_ADMIN_REQUIREGW", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.ConfigByGatewayOnly.DisplayValue });
                        }
                        else
                        {
                            items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Gateways, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_GATEWAY_REQUIREGW", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.ConnectByGatewayOnly.DisplayValue });
                        }
                    }

                    // The workstation ID row is skipped when the ID is null or empty.
                    if (!string.IsNullOrEmpty(this.WorkstationID.Value))
                    {
                        items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Gateways, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = "Host workstation ID", Text = edit, EditPermission = readOnly, Value = this.WorkstationID.EncodedValue });
                    }

                    if (m_ProxyHostPermission.HostsettingsReadGatewayConfigs)
                    {
                        // Adds one row per configured gateway, in the collection's order. An empty
                        // collection adds none.
                        foreach (GatewayConfig gc in this.GatewayConfigs.Value)
                        {
                            // The Description joins the gateway's display name with its last
                            // status, using the station specifier when the name is null or empty;
                            // for example, an empty name, specifier gw-a and status OK give "gw-a
                            // OK". The Value is the specifier, the word via, then the protocol and
                            // address texts with nothing between them. Both strings are encoded
                            // after formatting.
                            items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Gateways, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = ProxyUtils.EncodeString(string.Format("{0} {1}", string.IsNullOrEmpty(gc.GatewayDisplayName) ? gc.GatewayStationSpecifier : gc.GatewayDisplayName, gc.GatewayLastStatusDisplay)), Text = edit, EditPermission = readOnly, Value = ProxyUtils.EncodeString(string.Format("{0} via {1}{2}", gc.GatewayStationSpecifier, gc.GatewayProtocolDisplay, gc.GatewayNetworkAddressDisplay)) });
                        }
                    }

                    // Add setting item list per main group
                    newDisplaySettings.Add(HostSettingGroup.Gateways, items);
                }
            }
            if (m_ProxyHostPermission.HostsettingsRead)
            {
                if ((this.HostLicenses != null && this.HostLicenses.Value.IsLicenseValid == true) || m_ProxyHostPermission.SupportNoLicense)
                {

                    // The Screen group needs settings-read permission and the license gate. Its
                    // rows are editable under HostsettingsWrite.
                    items = new SettingItemCollection();

                    T = "I";
                    N = "Screen";

                    readOnly = m_ProxyHostPermission.HostsettingsWrite;

                    // The capture preference reads User-mode when PreferUserMode is true and
                    // Kernel-mode otherwise. Both labels are literal strings, not localized.
                    items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Screen, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = "Screen capture preference", Text = edit, EditPermission = readOnly, Value = this.PreferUserMode.Value ? "User-mode" : "Kernel-mode" });
                    items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Screen, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDS_PREFER_CURRENTUSERMODEPROFILE", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.CurrentUserModeProfile.Value.DescriptionDisplay});
                    // The kernel-mode permission row needs both kernel-mode support and its
                    // version-check flag.
                    if (m_ProxyHostPermission.SupportKernelMode && m_ProxyHostPermission.SupportKernelModeVersionCheck)
                    {
                        items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Screen, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = "Allow use of kernel-mode screen capture", Text = edit, EditPermission = readOnly, Value = this.AllowKernelMode.DisplayValue });
                    }
                    // The advanced kernel rows need host support, advanced settings mode, and a
                    // host outside template mode.
                    if (m_ProxyHostPermission.SupportKernelModeAdvSettings && this.IsHostSettingsModeAdvanced && !this.IsTSTemplateMode)
                    {
                        // A zero timeout or buffer size shows as an empty value. Any other number
                        // shows as its decimal text; for example, 250 gives "250".
                        items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Screen, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_KERNELADV_WAITTIME", this.browserLocale), Text = edit, EditPermission = readOnly, Value = (this.KernelmodeWaitTimeoutMS.Value == 0) ? (string.Empty) : (this.KernelmodeWaitTimeoutMS.Value.ToString()) });
                        items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Screen, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_KERNELADV_BUFFERSIZE", this.browserLocale), Text = edit, EditPermission = readOnly, Value = (this.KernelmodeRingBufferSizeKB.Value == 0) ? (string.Empty) : (this.KernelmodeRingBufferSizeKB.Value.ToString()) });
                    }

                    // Add setting item list per main group
                    newDisplaySettings.Add(HostSettingGroup.Screen, items);
                }
            }

            // Only populate the Terminal Services tab under certain conditions
            if (this.IsTSSettingSupported)
            {
                // The Terminal Services group needs TS setting support, the license gate, and
                // either settings-read or TS-users read permission.
                if ((this.HostLicenses != null && this.HostLicenses.Value.IsLicenseValid == true) || m_ProxyHostPermission.SupportNoLicense)
                {
                    if ((m_ProxyHostPermission.HostsettingsRead) ||
                        (m_ProxyHostPermission.TSUsersReadPermissions))
                    {

                        items = new SettingItemCollection();

                        T = "J";
                        N = LocalizeManager.Localize.LocalizeString("IDC_TS_CAPTION", this.browserLocale);
                        // Editable when Citrix-desktop-only is editable or TS-users permissions
                        // can be read, and the host is not transient.
                        readOnly = ((m_ProxyHostPermission.CitrixDesktopOnlyEditable) ||
                            m_ProxyHostPermission.TSUsersReadPermissions) && transient == false;

                        // With settings-read permission, the group shows the Citrix desktop-only
                        // row. Without it, TS-users read permission together with remote security
                        // v9 adds a blank row instead. With neither, the group is still added but
                        // holds no rows.
                        if (m_ProxyHostPermission.HostsettingsRead)
                        {
                            items.Add(new SettingItem { GroupId = (int)HostSettingsTab.TSServices, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = LocalizeManager.Localize.LocalizeString("IDC_CHECK_CITRIXDESKTOPONLY", this.browserLocale), Text = edit, EditPermission = readOnly, Value = this.CitrixDesktopOnly.DisplayValue });
                        }
                        else if (m_ProxyHostPermission.TSUsersReadPermissions && m_ProxyHostPermission.SupportRemoteSecurity_v9)
                        {
                            items.Add(new SettingItem { GroupId = (int)HostSettingsTab.TSServices, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = string.Empty, Text = edit, EditPermission = readOnly, Value = string.Empty });
                        }

                        // Add setting item list per main group
                        newDisplaySettings.Add(HostSettingGroup.TSServices, items);
                    }
                }
            }

            // Only populate the Diagnostics tab under certain conditions
            if (this.IsHostSettingsModeAdvanced && m_ProxyHostPermission.HostsettingsReadConfiguration)
            {
                // The Diagnostics group needs advanced mode, configuration-read permission and the
                // license gate.
                if ((this.HostLicenses != null && this.HostLicenses.Value.IsLicenseValid == true) || m_ProxyHostPermission.SupportNoLicense)
                {

                    items = new SettingItemCollection();

                    T = "K";
                    N = "Diagnostics";
                    // EditPermission is left null here rather than false, the same null used for
                    // the Information rows and for Tags outside advanced mode.
                    readOnly = null;

                    foreach (DiagnoticsItem item in this.HostDiagnoticsItem.Value)
                    {
                        // The Description is the encoded key. The Value is the encoded value, a
                        // comma and a space, then the timestamp formatted with DateTimeFormat.
                        items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Diagnostics, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = ProxyUtils.EncodeString(item.Key), Text = edit, EditPermission = readOnly, Value = ProxyUtils.EncodeString(item.Value) + ", " + ProxyUtils.ToDateTimeString(item.Timestamp, this.DateTimeFormat) });
                    }

                    // Add setting item list per main group
                    newDisplaySettings.Add(HostSettingGroup.Diagnostics, items);
                }
            }

            // Only populate the labels tab under certain conditions
            if (m_ProxyHostPermission.SupportExtensionTags && m_ProxyHostPermission.HostsettingsReadWriteExtensionTags)
            {
                // The Tags group requires tag support and read/write tag permission, plus the
                // license gate.
                if ((this.HostLicenses != null && this.HostLicenses.Value.IsLicenseValid == true) || m_ProxyHostPermission.SupportNoLicense)
                {

                    items = new SettingItemCollection();

                    T = "L";
                    N = "Tags";
                    // In advanced mode the edit flag is true only when tags are editable. Outside
                    // advanced mode it becomes null, so Tags rows carry one of three states: true,
                    // false or null.
                    readOnly = m_ProxyHostPermission.ExtensionTagsEditable && this.IsHostSettingsModeAdvanced == true;

                    if (this.IsHostSettingsModeAdvanced == false)
                    {
                        readOnly = null;
                    }

                    // With no tags, one blank row is added so the group is not empty; otherwise
                    // there is one row per tag.
                    if (this.ExtensionTags.Value.Count == 0)
                    {
                        items.Add(new SettingItem { GroupId = (int)HostSettingsTab.ExtensionTags, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = string.Empty, Text = edit, EditPermission = readOnly, Value = string.Empty });
                    }
                    else
                    {
                        foreach (ProxyNamedValue item in this.ExtensionTags.Value)
                        {
                            // Tag names and values are encoded for HTML.
                            items.Add(new SettingItem { GroupId = (int)HostSettingsTab.ExtensionTags, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = ProxyUtils.EncodeString(item.ItemName), Text = edit, EditPermission = readOnly, Value = ProxyUtils.EncodeString(item.ItemValue) });
                        }
                    }

                    // Add setting item list per main group
                    newDisplaySettings.Add(HostSettingGroup.ExtensionTags, items);
                }
            }

            // Licenses

            if (this.IsTSTemplateMode == false)
            {
                // The Licenses group needs a permanent host, license-read permission, and a host
                // without support for running unlicensed. Unlike the other groups, it does not use
                // the license-validity gate.
                if (this.Transience == (int) eHostTransientType.Permanent && m_ProxyHostPermission.HostsettingsReadLicenses && !m_ProxyHostPermission.SupportNoLicense)
                {
                    items = new SettingItemCollection();

                    T = "N";
                    N = "License(s)";
                    // Editable only with license write permission, editable licenses and a
                    // non-transient host.
                    readOnly = m_ProxyHostPermission.HostsettingsWriteLicenses && m_ProxyHostPermission.LicensesEditable && transient == false;

                    // Iterate through Licenses.Value 
                    if (this.HostLicenses.Value.LicenseKeys != null)
                    {
                        // When LicenseKeys is null, the group is still added with no rows. An
                        // empty list adds one blank row. Otherwise each key becomes a row with its
                        // encoded description and its key text.
                        ProxyLicenseKeyCollection LicenseList = this.HostLicenses.Value.LicenseKeys;
                        if (LicenseList.Count == 0)
                        {
                            // Every license row carries the literal Add License... label as its
                            // action text.
                            items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Licenses, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = string.Empty, Text = "Add License...", EditPermission = readOnly, Value = string.Empty });
                        }
                        else
                        {
                            foreach (ProxyLicenseKey item in LicenseList)
                            {
                                items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Licenses, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = ProxyUtils.EncodeString(item.Description), Text = "Add License...", EditPermission = readOnly, Value = item.ProxyKey});
                            }
                        }
                    }
                    
                    // Add setting item list per main group
                    newDisplaySettings.Add(HostSettingGroup.Licenses, items);
                }

                // Information
                items = new SettingItemCollection();

                // The Information group is added for every host outside template mode, with no
                // permission or license gate. Its rows have empty action text and a null edit
                // flag.
                T = "M";
                readOnly = null;               
                N = LocalizeManager.Localize.LocalizeString("IDS_INFORMATION", this.browserLocale);

                items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Host, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = "Host service version", Text = string.Empty, EditPermission = readOnly, Value = this.HostVersion.Value });
                
                // The trial info row appears only when a license item exists and reports a trial
                // license.
                if (this.HostLicenses != null && this.HostLicenses.Value.IsTrialLicense)
                {
                    items.Add(new SettingItem { GroupId = (int)HostSettingsTab.Host, GroupName = N, GroupPrefix = T, SettingType = (int)eHostSettingsType.simpleString, Description = "Info", Text = string.Empty, EditPermission = readOnly, Value = this.HostLicenses.Value.TrialInfo });
                }

                
                // Add setting item list per main group
                newDisplaySettings.Add(HostSettingGroup.Host, items);


            }

            // The returned dictionary becomes the DisplaySettings cache.
            return newDisplaySettings;
        }


        #endregion

        #region General data

        public string Title { get; set; }
        public int TSSessionId { get; set; }
        /// <summary>
        /// Compared against eHostTransientType values. Permanent allows the Licenses group, while
        /// Temporary and License make the computed transient flag true.
        /// </summary>
        public int Transience { get; set; }
        public bool IsTSSettingSupported { get; set; }
        /// <summary>
        /// Template mode removes the Details, Licenses and Information groups and the advanced
        /// kernel-mode rows.
        /// </summary>
        public bool IsTSTemplateMode { get; set; }
        /// <summary>
        /// Advanced mode enables the Diagnostics group and the advanced kernel-mode rows. Together
        /// with the editable flag, it also allows editing of tags.
        /// </summary>
        public bool IsHostSettingsModeAdvanced { get; set; }
        /// <summary>
        /// Gates the file-transfer notification row in the General group.
        /// </summary>
        public bool FileTransferCapabilityEnabled { get; set; }

        #endregion

        #region Details tab

        /// <summary>
        /// Its Value is compared with "-1" for the Details row; in the other cases, its
        /// EncodedValue is what the row shows.
        /// </summary>
        public HostStringSettingItem ConnectedName { set; get; }

        #endregion

        #region General tab

        public HostStringSettingItem StationName { get; set; }
        public WindowAppearanceSettingItem IdleAppearance { get; set; }
        public WindowAppearanceSettingItem ConnectedAppearance { get; set; }
        public HostBoolSettingItem BeepOnConnect { get; set; }
        public HostBoolSettingItem BeepEvery { get; set; }
        public HostNotificationsSettingItem HostNotifications { get; set; }
        public HostBoolSettingItem ShowBugPanel { get; set; }

        /// <summary>
        /// Shown in seconds in the General group when BeepEvery is on.
        /// </summary>
        public HostIntSettingItem BeepInterval { get; set; }

        public bool ViewGeneralPermission { get; set; }
        public bool EditGeneralPermission { get; set; }
        #endregion

        #region Security tab
        
        /// <summary>
        /// Its Value chooses between the Windows and the simple authentication labels in the
        /// Security group.
        /// </summary>
        public HostBoolSettingItem UseWindowsSecurity { get; set; }
        public HostBoolSettingItem IsPasswordSet { set; get; }
        public HostBoolSettingItem IsAdminPasswordSet { set; get; }
        /// <summary>
        /// Its RequireDifferent and RequireSameAsConnect flags drive the administrator password
        /// rows.
        /// </summary>
        public RequireAdminPaswordSettingItem RequireAdminPasword { get; set; }
        public HostBoolSettingItem AllowRemoteAdmin { get; set; }
        public HostSecureStringSettingItem SimplePassword { get; set; }
        public HostSecureStringSettingItem AdminPassword { get; set; }
        public RemoteHostSecurity RemoteHostSecurity { get; set; }
        public bool RemoteHostSecurityModified { get; set; }
        public TSUsersSecurity TSUsersSecurity { get; set; }
        public bool TSUsersSecurityModified { get; set; }

        #endregion

        #region Options tab

        /// <summary>
        /// Supplies the suppression display text for the Options group.
        /// </summary>
        public SuppressKeysSettingItem KeySuppression { get; set; }
        
        /// <summary>
        /// The lock action takes priority over reboot, and reboot over log-out, if several are set.
        /// </summary>
        public string ActionOnDisconnectDisplay
        {
            get
            {
                if (this.LockWorkstationOnDisconnect.Value == true)
                {
                    return LocalizeManager.Localize.LocalizeString("IDC_LOCK_ON_DISC", this.browserLocale);
                }

                if (this.RebootComputerOnDisconnect.Value == true)
                {
                    return LocalizeManager.Localize.LocalizeString("IDC_REBOOT_ON_DISC", this.browserLocale);
                }

                if (this.LogoutOnDisconnect.Value == true)
                {
                    return LocalizeManager.Localize.LocalizeString("IDC_LOGOUT_ON_DISC", this.browserLocale);
                }

                // Reached only when none of the three flags is true, giving the localized none
                // text.
                return LocalizeManager.Localize.LocalizeString("IDC_NONE_ON_DISC", this.browserLocale); 
            }
        }

        #endregion

        #region Access tab

        public HostBoolSettingItem LockWorkstationOnDisconnect { get; set; }
        public HostBoolSettingItem SensitiveToLockScreen { get; set; }

        public HostBoolSettingItem RebootComputerOnDisconnect { get; set; }
        public HostBoolSettingItem LogoutOnDisconnect { get; set; }
        public HostAccessSettingItem HostAccess { get; set; }
        /// <summary>
        /// PermitGrant and PermitRequest decide whether the grant and request timeout rows appear.
        /// HostPermissionDisplay fills the connect-permission row.
        /// </summary>
        public PermissionSettingItem HostConnectionPermission { get; set; }
        public byte[] AccessTimesBytes { get; set; }
        /// <summary>
        /// Grant and request times go through TranslateAccessTime before display.
        /// </summary>
        public HostIntSettingItem GrantTime { get; set; }
        public HostIntSettingItem RequestTime { get; set; }
        public HostBoolSettingItem AccessControlPanel { get; set; }
        public HostBoolSettingItem LockWorkstationOnDefault { get; set; }
        public HostDiagnoticsItem HostDiagnoticsItem { set; get; }
        public HostServicesEnabledItem HostServicesEnabled { get; set; }

        public string LockWorkstationOnDefaultDisplay
        {
            get
            {
                // Any value other than false gives the localized Yes.
                if (this.LockWorkstationOnDefault.Value == false)
                {
                    return LocalizeManager.Localize.LocalizeString("IDS_NO", this.browserLocale);
                }
                return LocalizeManager.Localize.LocalizeString("IDS_YES", this.browserLocale);
            }
        }

        public string SensitiveToLockScreenDisplay
        {
            get
            {
                // Same Yes/No mapping as LockWorkstationOnDefaultDisplay, applied to
                // SensitiveToLockScreen.
                if (this.SensitiveToLockScreen.Value == false)
                {
                    return LocalizeManager.Localize.LocalizeString("IDS_NO", this.browserLocale);
                }
                return LocalizeManager.Localize.LocalizeString("IDS_YES", this.browserLocale);
            }
        }
        /// <summary>
        /// Turns a time in seconds into display text. A value of 0 gives Unlimited, 10 to 59 gives
        /// that many seconds, 60 gives "1 minute", and above 60 gives whole minutes by integer
        /// division, so 90 gives "1 minutes" and 150 gives "2 minutes". Values from 1 to 9 and
        /// negative values keep "10 seconds". The texts are literal, not localized.
        /// </summary>
        private string TranslateAccessTime(int val)
        {
            // The text returned for every value that matches none of the branches below.
            String translatedTime = "10 seconds";
            try
            {
                if (val >= 10 && val < 60)
                {
                    translatedTime = val.ToString() + " seconds";
                }
                else if (val == 60)
                {
                    translatedTime = "1 minute";
                }
                else if (val > 60)
                {
                    translatedTime = (val / 60).ToString() + " minutes";
                }
                else if (val == 0)
                {
                    translatedTime = "Unlimited";
                }
            }
            catch (Exception)
            {
            }

            return translatedTime;
        }

        #endregion

        #region Effects tab

        public ManageVisualEffectsSettingItem ManageVisualEffects { get; set; }
        public VisualEffectsFlagsSettingItem VisualEffects { get; set; }

        #endregion

        #region Network tab

        /// <summary>
        /// The UDP and IPX items may be null; the Network group adds their rows only when they are
        /// set.
        /// </summary>
        public HostProtocolSettingItem UDPProtocol { get; set; }
        public HostProtocolSettingItem TCPProtocol { get; set; }
        public HostProtocolSettingItem IPXProtocol { get; set; }

        public bool ViewProtocolPermission { get; set; }
        public bool EditProtocolPermission { get; set; }

        public bool HasCertificate { get; set; }

        /// <summary>
        /// Returns an HTML disabled attribute, not a class name, when HasCertificate is false, and
        /// an empty string otherwise.
        /// </summary>
        public string CertificateLinkClass
        {
            get
            {
                if (this.HasCertificate == false)
                {
                    return "disabled=\"disabled\"";
                }
                return string.Empty;
            }
        }

        public GatewayStats CertificateData { get; set; }

        public EncryptionSettingItem UseEncryption { get; set; }
       
        #endregion

        #region Gateways tab

        public HostStringSettingItem WorkstationID { get; set; }
        /// <summary>
        /// Enumerated in the Gateways group, one row per GatewayConfig.
        /// </summary>
        public GatewayConfigsItem GatewayConfigs { get; set; }

        public HostBoolSettingItem ConnectByGatewayOnly { get; set; }

        public HostBoolSettingItem ConfigByGatewayOnly { get; set; }
        
        #endregion

        #region Screen tab

        public HostBoolSettingItem NormalizePerformance { get; set; }
        /// <summary>
        /// Selects the User-mode or Kernel-mode label in the Screen group.
        /// </summary>
        public HostBoolSettingItem PreferUserMode { get; set; }
        public HostProfileSettingItem CurrentUserModeProfile { get; set; }
        public HostUserModeProfileCollection UserModeProfiles { get; set; }
        
        public HostBoolSettingItem AllowKernelMode { get; set; }
        public HostBoolSettingItem AttachAtStartup { get; set; }
        /// <summary>
        /// For this value and the buffer size below, zero shows as an empty string in the Screen
        /// group.
        /// </summary>
        public HostIntSettingItem KernelmodeWaitTimeoutMS { get; set; }
        public HostIntSettingItem KernelmodeRingBufferSizeKB { get; set; }


        #endregion

        #region Terminal services tab

        public HostBoolSettingItem CitrixDesktopOnly { get; set; }
        public int CitrixLicenseCount { get; set; }

        #endregion

        #region Tags tab

        /// <summary>
        /// An empty collection produces one blank Tags row.
        /// </summary>
        public ExtensionTagsItem ExtensionTags { get; set; }

        #endregion

        #region Licenses tab
        /// <summary>
        /// The license gates and the trial-info check test this for null before reading its Value.
        /// </summary>
        public HostLicenseItem HostLicenses { get; set; }

        #endregion

        #region Host tab
        /// <summary>
        /// Shown as the host service version row in the Information group.
        /// </summary>
        public HostStringSettingItem HostVersion { get; set; }

        #endregion


        #region ddlValues

        /// <summary>
        /// Protocol choices for a drop-down, built on first read from the permission flags and then
        /// cached, so later permission changes do not alter the list. The order is IPX, UDP/IP,
        /// TCP/IP, SSL, then WS and WSS. TCP/IP and SSL are always present; the others depend on
        /// host capability.
        /// </summary>
        public SortListItemCollection ProtocolItems
        {
            get
            {
                if (_ddlValues == null)
                {
                    SortListItemCollection pList = new SortListItemCollection();

                    if (m_ProxyHostPermission.SupportDropProtocolIPX == false)
                    {
                        pList.Add(new SortListItem { Text = "IPX", Value = "IPX" });
                    }
                    if (!m_ProxyHostPermission.SupportNoUDP)
                    {
                        // Displayed as UDP/IP but carried with the value IP. TCP/IP likewise
                        // carries TCP, while the other entries use the same text for display and
                        // value.
                        pList.Add(new SortListItem { Text = "UDP/IP", Value = "IP" });
                    }
                    pList.Add(new SortListItem { Text = "TCP/IP", Value = "TCP" });
                    pList.Add(new SortListItem { Text = "SSL", Value = "SSL" });
                    if (m_ProxyHostPermission.SupportWebSocketProtocols)
                    {
                        pList.Add(new SortListItem { Text = "WS", Value = "WS" });
                        pList.Add(new SortListItem { Text = "WSS", Value = "WSS" });
                    }

                    // Stored only after the list is complete, so if building it throws, the cache
                    // stays empty and the next read builds the list again.
                    _ddlValues = pList;
                }

                return _ddlValues;
            }
        }

        #endregion


    }
}
