/*
 * Adds plain boolean auto-properties to ProxyHostPermission, with no logic of their own. Each
 * defaults to false, so any lock or capability that whoever builds the object never sets reads as
 * not editable or not supported.
 */
namespace Proxy.Entity.Web
{
    // The host settings dialogs' edit locks (a setting a policy fixes is not editable) and the
    // capabilities and rights they ask for besides those of ProxyHostPermission.cs.
    public partial class ProxyHostPermission
    {
        public bool AccessEditable { get; set; }
        public bool AccessTimesEditable { get; set; }
        public bool AdminPasswordEditable { get; set; }
        public bool AdminPasswordRequiredEditable { get; set; }
        public bool AllowRemoteAdminEditable { get; set; }
        public bool BeepEveryEditable { get; set; }
        public bool BeepOnConnectEditable { get; set; }
        public bool ConnectedAppearanceEditable { get; set; }
        public bool GatewayConfigsEditable { get; set; }
        public bool HostNotificationsEditable { get; set; }
        public bool HostServicesEditable { get; set; }
        /// <summary>
        /// HostsettingsTSRead is a right, not an *Editable lock, although it sits among them; like
        /// the others it is false unless set.
        /// </summary>
        public bool HostsettingsTSRead { get; set; }
        public bool IdleAppearanceEditable { get; set; }
        public bool KeySuppressionEditable { get; set; }
        public bool LockWorkstationOnDisconnectEditable { get; set; }
        public bool ManageVisualEffectsEditable { get; set; }
        public bool PasswordEditable { get; set; }
        public bool PermissionEditable { get; set; }
        public bool PreferredCiphersEditable { get; set; }
        public bool ProtocolsEditable { get; set; }
        public bool RebootEditable { get; set; }
        public bool ScreenBlankingEditable { get; set; }
        public bool ShowBugPanelEditable { get; set; }
        public bool StationNameEditable { get; set; }
        /// <summary>
        /// The Support* flags from here to SupportWatermarkSettings are capabilities and are also
        /// false unless set. Nothing in this file ties a capability to its matching *Editable flag.
        /// </summary>
        public bool SupportControlConnections { get; set; }
        public bool SupportLockWorkstationOnDefault { get; set; }
        public bool SupportPermitScreenBlankingOnConnect { get; set; }
        public bool SupportPermitScreenBlankingOnStartup { get; set; }
        public bool SupportScreenBlankingSettings { get; set; }
        public bool SupportWatermarkSettings { get; set; }
        public bool UseEncryptionEditable { get; set; }
        public bool VisualEffectsEditable { get; set; }
        public bool WatermarksEditable { get; set; }
    }
}
