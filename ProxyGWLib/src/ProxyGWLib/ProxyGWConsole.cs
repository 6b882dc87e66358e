// Interop members of the gateway SDK that the web console reaches and that were not in the tree:
// the gateway object opened by a signed-in user (connect by name under the user's account, what
// the gateway then reports of that account, licence capabilities, system information) and the
// host administration object (PRXHALib) that HostManager drives. Members are only those called.
using PRXCMNLib;

namespace ProxyGWLib
{
    /// <summary>A console user's connection to a gateway. maxAccess of the security objects is then the user's own.</summary>
    public interface IProxyGWUserConnection
    {
        /// <summary>Outcome as onConnectSucceeded / onConnectFailed, like connect.</summary>
        void connectByName(string bstrProtocol, string bstrStationSpecifier, string bstrUser, string bstrCredentials, string bstrClientAddress, string bstrApiKey);
        string accountName { get; }
        string accountID { get; }
        string authority { get; }
        UserCategory userCategory { get; }
        int tokenID { get; }
        int identityID { get; }
        string subscription { get; }
        string gatewayName { get; }
        string gatewayVersion { get; }
        int autoLogoutWarningSeconds { get; }
        int inactivityTimeout { get; }
        int autoLogoutAdditionalSeconds { get; }
        /// <summary>Writes the gateway's system information report; returns its path.</summary>
        string generateSysInfo();
        event _ProxyGWEvents_onLicenseDataChangedEventHandler onLicenseDataChanged;
    }

    /// <summary>The licence capabilities IProxyLicenseSummary.checkCapability counts.</summary>
    public enum LicenseCapability
    {
        licManagedHosts = 1, licManagedHostsTS, licManagedHostsHD, licManagedHostsVDI, licConcurrentAdmins,
        licConcurrentSubAdmins, licConcurrentMasters, licConcurrentUsers, licConcurrentGlobalUsers,
        licRecording, licAutoRecording, licRemoteTerminal, licRemoteManagement, licLicenseModel
    }
}

namespace PRXHALib
{
    using PRXCMNLib;

    /// <summary>Host administration: a connection through a gateway to one host's settings.</summary>
    public interface ProxyHA
    {
        void connect(string bstrProtocol, string bstrGatewayStationSpecifier, string bstrHostKey, string bstrUser, string bstrPassword,
            string bstrHostUser, string bstrHostPassword, int bForcePrompt);
        void disconnect();
        void testGatewayConnection(string bstrProtocol, string bstrGatewayStationSpecifier);
        void resendHostStatus();
        /// <summary>The connected account's rights on the host's admin, service and settings descriptors.</summary>
        IProxySecurity hostSecurity { get; }
        /// <summary>The account the connection was opened under (its SID).</summary>
        string accountID { get; }
        // The PRXHALib handler types are embedded COM types that no other assembly can raise: plain delegates of the same shape.
        event System.Action onConnectSucceeded;
        event System.Action<int> onConnectFailed;
        event System.Action onDisconnect;
        /// <summary>protocol, gateway station specifier, hr, certificate error (null when none).</summary>
        event System.Action<string, string, int, IProxyCertError> onTestGatewayConnectionReport;
    }
}
