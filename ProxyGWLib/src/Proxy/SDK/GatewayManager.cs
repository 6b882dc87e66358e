/*
 * Keeps one gateway SDK object per manager, creates it on the first connect and subscribes its
 * events once, and tracks the link in ConnectedState. A connect call only starts the attempt. The
 * connect-succeeded event reads the gateway id and, when importing is on and the stored import key
 * is not "0", runs a full copy through the host, group, session, active and security helpers.
 * After that, each change event is routed by its flag bits to a delete, insert, update or
 * heartbeat call on the matching helper. Every handler runs inside Event, so a failure is logged
 * and is not thrown back to the gateway.
 */
using System;
using ProxyGWLib;
using Proxy.Interface.Log;

namespace Proxy.SDK
{
    /// <summary>
    /// Holds one connection to the local gateway's SDK object. When it mirrors the gateway
    /// (importData), every successful connect copies the gateway's hosts, groups, sessions, active
    /// data and security into the database, and the gateway's change events keep it current.
    /// </summary>
    public partial class GatewayManager
    {
        /// <summary>
        /// Guards the check-and-set of ConnectedState and the one-time creation of m_ProxyGW, so
        /// two concurrent ConnectToGateway calls cannot both create or subscribe a gateway.
        /// </summary>
        private readonly object m_Lock = new object();
        /// <summary>
        /// Fixed at construction. When false, only the connect, connect-failed and disconnect
        /// events are subscribed, and no data is copied.
        /// </summary>
        private readonly bool m_ImportData;
        private readonly string m_ProductName;
        private ProxyGW m_ProxyGW;
        /// <summary>
        /// Stays empty until a successful connect parses it from the workstation ID. It is used to
        /// tag imported sessions and gateway security.
        /// </summary>
        private Guid m_GatewayId;

        /// <summary>
        /// The helpers live as long as the manager and are shared by the full import and by the
        /// change handlers.
        /// </summary>
        private readonly HostHelper m_HostHelper = new HostHelper();
        private readonly GroupHelper m_GroupHelper = new GroupHelper();
        private readonly SessionHelper m_SessionHelper = new SessionHelper();
        private readonly ActiveHelper m_ActiveHelper = new ActiveHelper();
        private readonly SecurityHelper m_SecurityHelper = new SecurityHelper();
        private readonly ConfigurationHelper m_ConfigHelper = new ConfigurationHelper();

        public GatewayManager(bool importData, string productName)
        {
            m_ImportData = importData;
            m_ProductName = productName;
            // NotConnected is used at start, after a thrown connect and after a failed one.
            // Disconnected is set only by an explicit disconnect or by the gateway's disconnect
            // event.
            ConnectedState = GateWayConnectedState.NotConnected;
        }

        public GateWayConnectedState ConnectedState { get; private set; }

        public Guid GatewayId
        {
            get { return m_GatewayId; }
        }

        private static IPrxLog Log
        {
            get { return Proxy.Log.LogManager.PrxLog; }
        }

        /// <summary>
        /// Starts a connect unless one is running or the link is up. The result arrives through the
        /// gateway's connect events, which set ConnectedState.
        /// </summary>
        public void ConnectToGateway()
        {
            lock (m_Lock)
            {
                // In the Disconnected or NotConnected state a new attempt goes ahead, so
                // reconnecting after a drop reuses the same gateway object.
                if (ConnectedState == GateWayConnectedState.Connecting || ConnectedState == GateWayConnectedState.Connected)
                    return;

                // The gateway is created and subscribed only once, so later reconnects keep the
                // existing handlers and never add a second set.
                if (m_ProxyGW == null)
                {
                    m_ProxyGW = CreateGateway();
                    Subscribe(m_ProxyGW);
                }

                // Set inside the lock before connect is called, so a second caller returns at the
                // check above.
                ConnectedState = GateWayConnectedState.Connecting;
            }

            try
            {
                // Called outside the lock. The outcome is reported by the events wired in
                // Subscribe, not by this call.
                m_ProxyGW.connect(m_ProductName);
            }
            catch (Exception ex)
            {
                // A thrown connect resets the state to NotConnected, so the next ConnectToGateway
                // call can retry.
                ConnectedState = GateWayConnectedState.NotConnected;
                Log.WriteError("GatewayManager.ConnectToGateway failed");
                Log.WriteException(ex);
            }
        }

        public void DisConnectFromGateway()
        {
            lock (m_Lock)
            {
                // disconnect is skipped when no gateway exists or it is NotConnected. The state
                // still becomes Disconnected, which lets a later ConnectToGateway proceed.
                if (m_ProxyGW != null && ConnectedState != GateWayConnectedState.NotConnected)
                    m_ProxyGW.disconnect();
                ConnectedState = GateWayConnectedState.Disconnected;
            }
        }

        /// <summary>
        /// There is no COM registration here: the class standing for the gateway SDK object is
        /// named by the app setting ProxyGWType (an assembly-qualified type name).
        /// </summary>
        private static ProxyGW CreateGateway()
        {
            string typeName = System.Configuration.ConfigurationManager.AppSettings["ProxyGWType"];
            if (string.IsNullOrEmpty(typeName))
                typeName = "ProxyGWLib.ProxyGWClass, ProxyGW";
            // With throwOnError set to true, an unknown type name throws here instead of returning
            // null. The setting falls back to the SDK class name when it is empty.
            return (ProxyGW)Activator.CreateInstance(Type.GetType(typeName, true));
        }

        private void Subscribe(ProxyGW gw)
        {
            gw.onConnectSucceeded += OnConnectSucceeded;
            // The HRESULT is logged as eight hex digits, and the state falls back to NotConnected
            // so a retry is allowed.
            gw.onConnectFailed += hr =>
            {
                ConnectedState = GateWayConnectedState.NotConnected;
                Log.WriteWarning("Gateway connect failed, hr 0x{0:X8}", hr);
            };
            gw.onDisconnect += () =>
            {
                ConnectedState = GateWayConnectedState.Disconnected;
                Log.WriteWarning("Gateway disconnected");
            };
            // Without importing, the data-change events are never subscribed, so only the
            // connection state is tracked.
            if (!m_ImportData)
                return;
            gw.onHostDataChanged += OnHostDataChanged;
            // Changes to unmanaged hosts go through the same handler as changes to managed hosts.
            gw.onUnmanagedHostDataChanged += (flags, host) => OnHostDataChanged(flags, host);
            gw.onGroupDataChanged += OnGroupDataChanged;
            gw.onGroupMembershipChanged += OnGroupMembershipChanged;
            gw.onSessionDataChanged += OnSessionDataChanged;
            gw.onSettingsDataChanged += OnSettingsDataChanged;
            // Each active-data event removes the entry when its Deleted bit is set. Otherwise it
            // imports the item, cast to the interface that the import method takes.
            gw.onActiveHostDataChanged += (flags, item) => Event(() =>
            {
                if (Has((int)flags, (int)ActiveHostProperty.activehostpropDeleted)) m_ActiveHelper.RemoveActiveHost((IProxyGWActiveHost3)item);
                else m_ActiveHelper.ImportActiveHost((IProxyGWActiveHost3)item);
            });
            gw.onActiveMasterDataChanged += (flags, item) => Event(() =>
            {
                if (Has((int)flags, (int)ActiveMasterProperty.activemasterpropDeleted)) m_ActiveHelper.RemoveActiveMaster((IProxyGWActiveMaster3)item);
                else m_ActiveHelper.ImportActiveMaster((IProxyGWActiveMaster5)item);
            });
            gw.onActiveClientDataChanged += (flags, item) => Event(() =>
            {
                if (Has((int)flags, (int)ActiveClientProperty.activeclientpropDeleted)) m_ActiveHelper.RemoveActiveClient((IProxyGWClientConnection3)item);
                else m_ActiveHelper.ImportActiveClient((IProxyGWClientConnection4)item);
            });
            gw.onRecordingDataChanged += (flags, item) => Event(() =>
            {
                if (Has((int)flags, (int)ActiveRecordingProperty.activerecordingpropDeleted)) m_ActiveHelper.RemoveActiveRecording((IProxyGWActiveRecording2)item);
                else m_ActiveHelper.ImportActiveRecording((IProxyGWActiveRecording3)item);
            });
            gw.onActiveHostCtrlDataChanged += (flags, item) => Event(() =>
            {
                if (Has((int)flags, (int)ActiveHostCtrlConnectionProperty.controlDeleted)) m_ActiveHelper.RemoveActiveHostCtrlConnection((IProxyGWHostCtrlConnection2)item);
                else m_ActiveHelper.ImportActiveHostCtrlConnection((IProxyGWHostCtrlConnection2)item);
            });
            gw.onActiveConcurrentUserDataChanged += (flags, item) => Event(() =>
            {
                if (Has((int)flags, (int)ActiveUserProperties.activeuserpropDeleted)) m_ActiveHelper.RemoveActiveConcurrentUser(item);
                else m_ActiveHelper.ImportActiveConcurrentUser((IProxyGWActiveConcurrentUser2)item);
            });
        }

        private static bool Has(int flags, int bit)
        {
            // Returns true only when every bit of bit is present. For example, flags 0x6 with bit
            // 0x4 masks to 0x4, so the result is true.
            return (flags & bit) == bit;
        }

        /// <summary>Event handlers run on the gateway's thread; an error must not reach it.</summary>
        private static void Event(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                // The exception is only logged. The rest of the handler is skipped and nothing is
                // rolled back.
                Log.WriteException(ex);
            }
        }

        private void OnConnectSucceeded()
        {
            Event(() =>
            {
                // The gateway's workstation ID carries a two-character prefix before the GUID.
                m_GatewayId = Guid.Parse(m_ProxyGW.workstationID.Substring(2));
                Log.WriteInfo("Connected to gateway {0}", m_GatewayId);
                // A stored import key of "0" skips the full copy, while the change events
                // subscribed earlier still update the database.
                if (m_ImportData && m_ConfigHelper.GetImportDataKey() != "0")
                    ImportGatewayData();
            });
            // Set after the Event block, so the state becomes Connected even when parsing the id
            // or the import failed and was only logged.
            ConnectedState = GateWayConnectedState.Connected;
        }

        /// <summary>
        /// Full copy of the gateway. startTime is taken first, so the cleanups only remove rows the
        /// gateway no longer reports.
        /// </summary>
        private void ImportGatewayData()
        {
            DateTime startTime = DateTime.UtcNow;
            // hosts and groups are fetched once and reused for the session and security imports
            // rather than fetched again.
            IProxyGWHosts hosts = m_ProxyGW.getHosts();
            IProxyGWGroups groups = m_ProxyGW.getGroups();

            m_HostHelper.ImportHosts(hosts, startTime);
            m_HostHelper.ImportUnManagedHosts(m_ProxyGW.settings.getUnmanagedHosts());
            m_GroupHelper.ImportGroups(groups, startTime);
            m_SessionHelper.ImportSessions(hosts, m_GatewayId, startTime);

            // Active data gets no startTime. It is cleaned up first and then imported from the
            // gateway's current lists.
            m_ActiveHelper.CleanupActiveData();
            m_ActiveHelper.ImportActiveHosts(m_ProxyGW.getActiveHosts());
            m_ActiveHelper.ImportActiveMasters(m_ProxyGW.getActiveMasters());
            m_ActiveHelper.ImportActiveClients(m_ProxyGW.getClientConnections());
            m_ActiveHelper.ImportActiveRecordings(m_ProxyGW.getActiveRecordings());
            m_ActiveHelper.ImportActiveHostCtrlConnections(m_ProxyGW.getHostCtrlConnections());
            // Concurrent users, and auto-recording security below, are read only when the
            // gateway's settings report the feature as supported (non-zero).
            if (m_ProxyGW.settings[SupportedGWSettings.gwsupportActiveConcurrentUsers] != 0)
                m_ActiveHelper.ImportActiveConcurrentUsers(m_ProxyGW.getActiveConcurrentUsers());

            m_SecurityHelper.ImportGatewaySecurity(m_ProxyGW, m_GatewayId);
            m_SecurityHelper.ImportGroupsSecurity(groups);
            m_SecurityHelper.ImportHostSecurity(hosts);
            if (m_ProxyGW.settings[SupportedGWSettings.gwsupportAutoRecording] != 0)
                m_SecurityHelper.ImportAutoRecordingSecurity(((IProxyGWSettings11)m_ProxyGW.settings).autoRecordingSecurity);
            Log.WriteInfo("Gateway data imported");
        }

        private void OnHostDataChanged(HostProperty flags, IProxyGWHost host)
        {
            Event(() =>
            {
                IProxyGWHost8 host8 = (IProxyGWHost8)host;
                if (Has((int)flags, (int)HostProperty.hostpropDeleted))
                {
                    m_HostHelper.DeleteHost(host8);
                    return;
                }
                // Mask of the properties that only report status. A change that touches nothing
                // outside this mask is treated as a heartbeat.
                int statusOnly = (int)(HostProperty.propLastStatus | HostProperty.propLastUpdate | HostProperty.propLastConnect | HostProperty.propIsRunning);
                // Example: flags propLastStatus|propIsRunning mask to 0 outside statusOnly, so
                // they take the heartbeat path. Adding any other property bit, or hostpropAdded,
                // forces a full ImportHost.
                if (!Has((int)flags, (int)HostProperty.hostpropAdded) && ((int)flags & ~statusOnly) == 0)
                {
                    m_HostHelper.UpdateHeartbeat(host8);
                    return;
                }
                m_HostHelper.ImportHost(host8);
                // Security is reimported only for the rights whose bits changed, and only after
                // the host row itself has been imported.
                bool hostRights = ((int)flags & (int)HostProperty.propHostSecurity) != 0;
                bool sessionRights = ((int)flags & (int)HostProperty.propSessionSecurity) != 0;
                if (hostRights || sessionRights)
                    m_SecurityHelper.ImportHostSecurity(host8, hostRights, sessionRights);
            });
        }

        private void OnGroupDataChanged(GroupProperty flags, IProxyGWGroup group)
        {
            Event(() =>
            {
                if (Has((int)flags, (int)GroupProperty.grouppropDeleted))
                {
                    m_GroupHelper.DeleteGroup(group);
                    return;
                }
                // A new group gets its row, its members, and both host and session security in one
                // pass, so the update path below is skipped.
                if (Has((int)flags, (int)GroupProperty.grouppropAdded))
                {
                    m_GroupHelper.InsertGroup(group);
                    m_GroupHelper.ImportGroupMembers(group);
                    m_SecurityHelper.ImportGroupSecurity(group, true, true);
                    return;
                }
                m_GroupHelper.UpdateGroup(group);
                bool groupSec = ((int)flags & (int)GroupProperty.grouppropGroupSecurity) != 0;
                bool hostSec = ((int)flags & (int)GroupProperty.grouppropHostSecurity) != 0;
                bool sessionSec = ((int)flags & (int)GroupProperty.grouppropSessionSecurity) != 0;
                if (groupSec || hostSec || sessionSec)
                {
                    m_SecurityHelper.ImportGroupSecurity(group, hostSec, sessionSec);
                    // InvalidateUserCache takes its flags in the order group, session, host.
                    m_GroupHelper.InvalidateUserCache(group, groupSec, sessionSec, hostSec);
                }
            });
        }

        private void OnGroupMembershipChanged(GroupMembershipProperty flags, IProxyGWGroup group, IProxyGWHost host)
        {
            Event(() =>
            {
                if (Has((int)flags, (int)GroupMembershipProperty.groupmembershippropDeleted))
                    m_GroupHelper.RemoveGroupMember(group, host);
                else
                    m_GroupHelper.AddGroupMember(new Guid(group.groupID), host, true);
            });
        }

        private void OnSessionDataChanged(SessionProperty flags, IProxyGWSession session)
        {
            Event(() =>
            {
                IProxyGWSession2 session2 = (IProxyGWSession2)session;
                if (Has((int)flags, (int)SessionProperty.sessionpropDeleted))
                    m_SessionHelper.DeleteSession(session2);
                else
                {
                    // Sessions of the two virtual application hosts get their id from the name,
                    // as in SessionHelper.ImportSessions.
                    string ws = session2.workstationID;
                    bool application = ws == "Application_GLANCE01_000" || ws == "Application_GWS01_000";
                    // Any other workstation passes null, which leaves the session id to
                    // SessionHelper.
                    m_SessionHelper.ImportSession(session2, m_GatewayId, application ? ws : null);
                }
            });
        }

        private void OnSettingsDataChanged(SettingsProperty flags, IProxyGWSettings2 settings)
        {
            Event(() =>
            {
                // Each kind of gateway security is reimported only when its bit is set, and the
                // three flags are passed on to the helper.
                bool dataSec = ((int)flags & (int)SettingsProperty.settingspropGatewaySecurity) != 0;
                bool settSec = ((int)flags & (int)SettingsProperty.settingspropSettingsSecurity) != 0;
                bool opSec = ((int)flags & (int)SettingsProperty.settingspropOperationSecurity) != 0;
                if (dataSec || settSec || opSec)
                    m_SecurityHelper.ImportGatewaySecurity(m_ProxyGW, m_GatewayId, dataSec, settSec, opSec);
                // Auto-recording security is read from the event's settings object, but support
                // for it is checked on the gateway's own settings.
                if (((int)flags & (int)SettingsProperty.settingspropAutoRecording) != 0
                    && m_ProxyGW.settings[SupportedGWSettings.gwsupportAutoRecording] != 0)
                    m_SecurityHelper.ImportAutoRecordingSecurity(((IProxyGWSettings11)settings).autoRecordingSecurity, true);
            });
        }
    }
}
