// Interop interfaces the other ProxyGWLib files name but that were not in the tree: the
// intermediate versions of the host/active/settings interfaces and the gateway object itself
// (ProxyGW with its event interface), and the protocol descriptor item of PRXCMNLib. Members are
// only those the Proxy.SDK code reaches.
using System.Collections;
using PRXCMNLib;

namespace ProxyGWLib
{
    public interface IProxyGWActiveHost2 : IProxyGWActiveHost { }
    public interface IProxyGWViewer { }
    public interface IProxyGWViewers : IEnumerable { }
    public interface IProxyGWActiveMaster2 : IProxyGWActiveMaster { }
    public interface IProxyGWActiveMaster4 : IProxyGWActiveMaster3 { }
    public interface IProxyGWRecording { }
    public interface IProxyGWRecordings : IEnumerable { }
    public interface IProxyGWClientConnection2 : IProxyGWClientConnection { }
    public interface IProxyGWHost7 : IProxyGWHost { }
    public interface IProxyGWPollSchedule : IProxyGWSchedule { }
    public interface IProxyGWSettings2 : IProxyGWSettings { }
    public interface IProxyGWSettings6 : IProxyGWSettings2 { }
    public interface IProxyGWSettings9 : IProxyGWSettings7 { }

    /// <summary>
    /// The gateway SDK object: the gateway's own identity and security, its settings, and its
    /// host, group, session and active-data collections.
    /// </summary>
    public interface IProxyGW
    {
        string workstationID { get; }
        IProxySecurity security { get; }
        IProxySecurity operationSecurity { get; }
        IProxyGWSettings settings { get; }
        IProxyGWHosts getHosts();
        IProxyGWGroups getGroups();
        IProxyGWSession lookupSession(string bstrKey);
        IProxyGWActiveHosts getActiveHosts();
        IProxyGWActiveMasters getActiveMasters();
        IProxyGWClientConnections getClientConnections();
        IProxyGWActiveRecordings getActiveRecordings();
        IProxyGWHostCtrlConnections getHostCtrlConnections();
        IProxyGWActiveConcurrentUsers getActiveConcurrentUsers();
        /// <summary>Starts connecting to the local gateway; the outcome arrives as onConnectSucceeded or onConnectFailed.</summary>
        void connect(string bstrAppName);
        void disconnect();
    }

    public interface _ProxyGWEvents_Event
    {
        event _ProxyGWEvents_onConnectSucceededEventHandler onConnectSucceeded;
        event _ProxyGWEvents_onConnectFailedEventHandler onConnectFailed;
        event _ProxyGWEvents_onDisconnectEventHandler onDisconnect;
        event _ProxyGWEvents_onHostDataChangedEventHandler onHostDataChanged;
        event _ProxyGWEvents_onUnmanagedHostDataChangedEventHandler onUnmanagedHostDataChanged;
        event _ProxyGWEvents_onGroupDataChangedEventHandler onGroupDataChanged;
        event _ProxyGWEvents_onGroupMembershipChangedEventHandler onGroupMembershipChanged;
        event _ProxyGWEvents_onSessionDataChangedEventHandler onSessionDataChanged;
        event _ProxyGWEvents_onSettingsDataChangedEventHandler onSettingsDataChanged;
        event _ProxyGWEvents_onActiveHostDataChangedEventHandler onActiveHostDataChanged;
        event _ProxyGWEvents_onActiveMasterDataChangedEventHandler onActiveMasterDataChanged;
        event _ProxyGWEvents_onActiveClientDataChangedEventHandler onActiveClientDataChanged;
        event _ProxyGWEvents_onRecordingDataChangedEventHandler onRecordingDataChanged;
        event _ProxyGWEvents_onActiveHostCtrlDataChangedEventHandler onActiveHostCtrlDataChanged;
        event _ProxyGWEvents_onActiveConcurrentUserDataChangedEventHandler onActiveConcurrentUserDataChanged;
    }

    /// <summary>The coclass interface: what "new ProxyGW()" hands out on Windows.</summary>
    public interface ProxyGW : IProxyGW, _ProxyGWEvents_Event { }
}

namespace PRXCMNLib
{
    /// <summary>An item of IProxyProtocolDescriptors: one of the gateway's protocols (its name, e.g. "TCP").</summary>
    public interface IProxyProtocolDescriptor
    {
        string protocol { get; }
        int isEnabled { get; }
        int port { get; }
        int actualPort { get; }
        string fullAddress { get; }
        int status { get; }
    }
}
