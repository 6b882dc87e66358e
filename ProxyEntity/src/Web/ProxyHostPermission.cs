/*
 * Holds the remaining flags of ProxyHostPermission as plain auto-properties; with the HostSettings
 * part they form one class. Neither part computes a flag, so each stays false until whoever builds
 * the object assigns it. There are no dependencies between flags: setting one never changes
 * another.
 */
namespace Proxy.Entity.Web
{
    /// <summary>
    /// What the signed-in user may do on a host (Host*/TSUsers* rights) and what the host supports
    /// (Support* capabilities, *Editable policy locks); the host settings page shows and offers
    /// its rows from these.
    /// </summary>
    public partial class ProxyHostPermission : BrineLioBase
    {
        public bool CitrixDesktopOnlyEditable { get; set; }
        public bool ConnectByGatewayEditable { get; set; }
        public bool ExtensionTagsEditable { get; set; }
        /// <summary>
        /// HostReadAnyPermissions is a flag of its own, not derived from the Hostadmin,
        /// Hostservice, Hostsettings or TSUsers read flags below. Keeping it consistent with them
        /// is left to whoever sets them.
        /// </summary>
        public bool HostReadAnyPermissions { get; set; }
        public bool HostadminReadHostStatus { get; set; }
        public bool HostadminReadPermissions { get; set; }
        public bool HostadminTerminateConnection { get; set; }
        public bool HostserviceReadPermissions { get; set; }
        public bool HostsettingsRead { get; set; }
        public bool HostsettingsReadConfiguration { get; set; }
        public bool HostsettingsReadGatewayConfigs { get; set; }
        public bool HostsettingsReadLicenses { get; set; }
        public bool HostsettingsReadPermissions { get; set; }
        public bool HostsettingsReadWriteExtensionTags { get; set; }
        public bool HostsettingsWrite { get; set; }
        public bool HostsettingsWriteAccess { get; set; }
        public bool HostsettingsWriteGatewayConfigs { get; set; }
        public bool HostsettingsWriteLicenses { get; set; }
        public bool LicensesEditable { get; set; }
        /// <summary>
        /// Support* flags are set independently of the rights above, so a capability can read true
        /// while the matching right reads false, or the reverse.
        /// </summary>
        public bool SupportConfigByGateway { get; set; }
        public bool SupportDisableAeroGlass { get; set; }
        public bool SupportDropProtocolIPX { get; set; }
        public bool SupportExtensionTags { get; set; }
        public bool SupportHostActiveUsers { get; set; }
        public bool SupportHostNotifications { get; set; }
        public bool SupportHostServicesEnabled { get; set; }
        public bool SupportKernelMode { get; set; }
        public bool SupportKernelModeAdvSettings { get; set; }
        public bool SupportKernelModeVersionCheck { get; set; }
        public bool SupportLockWorkstationOnDisconnect { get; set; }
        public bool SupportLogoutOnDisconnect { get; set; }
        public bool SupportManageVisualEffects { get; set; }
        public bool SupportNoAccess { get; set; }
        public bool SupportNoAppearance { get; set; }
        public bool SupportNoBeep { get; set; }
        public bool SupportNoConfigureEncryption { get; set; }
        public bool SupportNoConnectionRestrictions { get; set; }
        public bool SupportNoLicense { get; set; }
        public bool SupportNoPeerToPeer { get; set; }
        public bool SupportNoPermissionToConnect { get; set; }
        public bool SupportNoSimplePassword { get; set; }
        public bool SupportNoUDP { get; set; }
        public bool SupportRebootOnDisconnect { get; set; }
        public bool SupportRemoteSecurity_v9 { get; set; }
        public bool SupportSensitiveToLockScreen { get; set; }
        public bool SupportShowBugPanel { get; set; }
        public bool SupportUseWindowsSecurity { get; set; }
        public bool SupportWebSocketProtocols { get; set; }
        /// <summary>
        /// The two Suppress*Supported flags are capabilities named outside the Support* pattern;
        /// they too default to false.
        /// </summary>
        public bool SuppressAlwaysSupported { get; set; }
        public bool SuppressEnabledSupported { get; set; }
        public bool TSUsersReadPermissions { get; set; }
        public bool UseWindowsSecurityEditable { get; set; }
    }
}
