namespace Proxy.Common.Enums
{
    // Rights bits the web console checks, named as it names them. The values are the gateway's
    // (016 ProxyGWLib GatewayRights, HostRights, SessionRights) and the standard access rights.

    public enum StandardRightsKey
    {
        DELETE = 0x00010000,
        READ_DAC = 0x00020000,
        WRITE_DAC = 0x00040000,
        WRITE_OWNER = 0x00080000
    }

    /// <summary>The console's own rights on the gateway's settings (SettingsRights has none of them): the Accounts and Identities pages.</summary>
    public enum GatewaySettingsRightsKey
    {
        ReadAccounts = 0x00100000,
        WriteAccounts = 0x00200000,
        ReadIdentities = 0x00400000
    }

    /// <summary>Rights on the gateway's data (GatewayRights); the gateway has one right for host groups.</summary>
    public enum GatewayDataRightsKey
    {
        ModifyActiveRecording = 0x00000010,
        ManageHosts = 0x00000400,
        CreateHostGroups = 0x00000800,
        ManageHostGroups = CreateHostGroups
    }

    /// <summary>Rights on a host's sessions (SessionRights).</summary>
    public enum GatewaySessionRightsKey
    {
        ViewSessions = 0x00000001
    }

    /// <summary>Rights of a master on a host (HostRights).</summary>
    public enum HostServiceRightsKey
    {
        Connect = 0x00000002,
        View = 0x00000004,
        Control = 0x00000008,
        RemoteExecution = 0x00002000
    }

    public enum HostSettingsRightsKey
    {
        ManageRecording = 0x00000200,
        ModifyHostSettings = 0x00000800
    }

    public enum HostAdminRightsKey
    {
        RemoteManagement = 0x00002000
    }

    /// <summary>Bits of a host's capabilities (HostCaps).</summary>
    public enum HostCapabilityTypeEnum
    {
        Recording = 0x00000200,
        RemoteTerminal = 0x00080000,
        Headless = 0x00100000,
        MobileMonitor = 0x00200000
    }

    /// <summary>The gateway licence's model, as the session's GatewayLicenseModel holds it.</summary>
    public enum LicenseModel
    {
        Proxy = 0,
        Hosted = 4
    }

    public enum LicensingModel
    {
        ConcurrentUser = 2,
        MultiTenant = 4
    }

    /// <summary>The gateway's operation mode; the application state OPERATIONMODE holds its name.</summary>
    public enum OperationMode
    {
        Hosted = 1
    }

    public enum CertErrorCode
    {
        CERT_SUCCESS = 0
    }

    /// <summary>How a gateway configuration is trusted: by address, or by a certificate the user accepted.</summary>
    public enum GatewayConfigSecurityModel
    {
        IP = 0,
        User_Trusted_Cert
    }

    /// <summary>How the connection window signs in to a host.</summary>
    public enum ConnectionWindowAuthMode
    {
        UserName = 0,
        PromptForCredentials
    }
}
