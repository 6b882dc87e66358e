namespace Proxy.Common.Enums
{
    /// <summary>A host's Transience as the host settings title names it (installed, terminal-services instance, hosts on demand, mobile, load simulation).</summary>
    public enum ProxyHostType
    {
        Permanent = 0,
        TSInstance,
        HostOnDemand,
        HostOnDemandPinned,
        MobileHost,
        HostLoadSimulation
    }

    /// <summary>The choices of the host's idle/connected appearance (WindowAppearance values).</summary>
    public enum HostAppearanceSetting
    {
        HIDDEN = WindowAppearance.Hidden,
        ICON = WindowAppearance.Shown
    }

    /// <summary>When the host blanks its screen for a connection.</summary>
    public enum BlankScreen
    {
        Never = 0,
        OnConnect,
        OnStartup
    }

    /// <summary>The host's action when the last master disconnects.</summary>
    public enum ActionOnDisconnect
    {
        NONE_VALUE = 0,
        LOCK_LOCAL_WORKSTATION_VALUE,
        REBOOT_LOCAL_WORKSTATION_VALUE
    }

    /// <summary>Notification bits of the host's HostNotifications setting.</summary>
    [System.Flags]
    public enum HostNotifications
    {
        CHAT_SESSION_NOTIFY = 0x1,
        FT_SESSION_NOTIFY = 0x2,
        SHOW_ACTIVE_USERS = 0x10000
    }

    /// <summary>Which of the host's settings a configured gateway controls.</summary>
    public enum GatewayConfigControlMode
    {
        NONE = 0,
        CONNECT,
        CONFIG
    }

    /// <summary>The standard rights the permission editors check (StandardRightsKey's values).</summary>
    public static class SecurityActions
    {
        public const int READ_DAC = (int)StandardRightsKey.READ_DAC, WRITE_DAC = (int)StandardRightsKey.WRITE_DAC;
    }

    public static class SecurityAction
    {
        public const int READ_DAC = SecurityActions.READ_DAC, WRITE_DAC = SecurityActions.WRITE_DAC;
    }
}
