using System;
using System.Collections.Generic;
using System.Linq;
using PRXHALib;
using Proxy.Common.Enums;
using Proxy.Entity.Common;
using Proxy.Entity.Security;

namespace Proxy.SDK
{
    /// <summary>
    /// A console user's connection, through a gateway, to one host's administration (PRXHALib's
    /// ProxyHA), and the gateway connection tests run from it. Results arrive as events.
    /// </summary>
    public partial class HostManager
    {
        public delegate void ProxyConnectSucceededHandler(object sender, EventArgs e);
        public delegate void ProxyConnectFailedHandler(object sender, ProxyEventArgs e);
        public delegate void ProxyDisconnectHandler(object sender, ProxyEventArgs e);
        public delegate void SysInfoCompleteHandler(object sender, EventArgs e);
        public delegate void ProxyGwyTestConnectiondHandler(object sender, ProxyTestConnectionEventArgs e);

        public event ProxyConnectSucceededHandler ProxyConnectSucceededEvent;
        public event ProxyConnectFailedHandler ProxyConnectFailedEvent;
        public event ProxyDisconnectHandler ProxyDisconnectEvent;
        public event SysInfoCompleteHandler SysInfoCompleteEvent;
        public event ProxyGwyTestConnectiondHandler ProxyGwyTestConnectiondEvent;

        private ProxyHA m_Host;

        public HostManager()
        {
            ConnectedState = HostConnectedState.NotConnected;
            HostConnectError = string.Empty;
        }

        public HostConnectedState ConnectedState { get; private set; }
        public string HostConnectError { get; private set; }
        public int HostConnectErrorCode { get; private set; }
        public string AccountName { get; private set; }
        public string AccountId => m_Host?.accountID;

        /// <summary>The signed-in user's rights on the connected host.</summary>
        public int HostMaxAccess => Host.hostSecurity.maxAccess;

        /// <summary>The host's rights and the standard rights (WRITE_DAC: who may edit security), under the keys of the host's admin, service and settings rights and of the TS users.</summary>
        public ProxyRightsList HostRightsList
        {
            get
            {
                var list = new ProxyRightsList();
                string[] keys = { "HostSpecificAdminRights", "HostSpecificServiceRights", "HostSpecificSettingsRights", "SessionSpecificViewRights" };
                for (int i = 0; i < keys.Length; i++)
                    foreach (var item in GatewayManager.RightsOf(typeof(ProxyGWLib.HostRights), keys[i], i).Concat(GatewayManager.RightsOf(typeof(StandardRightsKey), keys[i], i)))
                        list.Add(item);
                return list;
            }
        }

        private ProxyHA Host => ConnectedState == HostConnectedState.Connected ? m_Host : throw new InvalidOperationException("No host is connected.");

        public string GetProxyErrorInfo(int code)
        {
            return GatewayManager.ErrorText(code);
        }

        public void ConnectToHost(string gwyProtocol, string gwyStationSpecifier, string hostKey, string accountName, string password,
            string hostUserName, string hostUserPwd, bool forceCredentialsPrompt)
        {
            ProxyHA host = Create();
            ConnectedState = HostConnectedState.Connecting;
            AccountName = accountName;
            host.onConnectSucceeded += () =>
            {
                // The handlers (the console's host security manager) are ready before the console sees the state.
                m_Host = host;
                ProxyConnectSucceededEvent?.Invoke(this, EventArgs.Empty);
                ConnectedState = HostConnectedState.Connected;
            };
            host.onConnectFailed += hr =>
            {
                HostConnectErrorCode = hr;
                HostConnectError = GetProxyErrorInfo(hr);
                ProxyConnectFailedEvent?.Invoke(this, new ProxyEventArgs(hr, HostConnectError));
                ConnectedState = HostConnectedState.AuthenticationFailed;
            };
            host.onDisconnect += () =>
            {
                ConnectedState = HostConnectedState.NotConnected;
                ProxyDisconnectEvent?.Invoke(this, new ProxyEventArgs());
            };
            host.connect(gwyProtocol, gwyStationSpecifier, hostKey, accountName, password, hostUserName, hostUserPwd, forceCredentialsPrompt ? 1 : 0);
        }

        public void DisConnectFromHost()
        {
            ProxyHA host = m_Host;
            m_Host = null;
            host?.disconnect();
            ConnectedState = HostConnectedState.NotConnected;
        }

        public void TestGatewayConnection(string gwyProtocol, string gwyStationSpecifier)
        {
            ProxyHA tester = Create();
            tester.onTestGatewayConnectionReport += (protocol, specifier, hr, certError) =>
                ProxyGwyTestConnectiondEvent?.Invoke(this, new ProxyTestConnectionEventArgs(protocol, specifier, hr, hr == 0 ? string.Empty : GetProxyErrorInfo(hr), null));
            tester.testGatewayConnection(gwyProtocol, gwyStationSpecifier);
        }

        public void ResendHostStatusToGateways()
        {
            Host.resendHostStatus();
        }

        /// <summary>The host writes its report in the background; SysInfoCompleteEvent carries the ProxySysInfo.</summary>
        public void BeginSysInfoGeneration()
        {
            var admin = (IProxyHAAdmin)Host;
            System.Threading.ThreadPool.QueueUserWorkItem(_ =>
            {
                var info = new ProxySysInfo { Created = DateTime.UtcNow };
                try { info.FileName = admin.generateSysInfo(); }
                catch (Exception ex) { info.Status = ex.HResult; }
                SysInfoCompleteEvent?.Invoke(info, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Clears the last error and drops the host connection; unless a connect is under way, the host asked for next is
        /// then ready to be connected (ConnectFailed, from which the console connects; a failed connect is AuthenticationFailed).
        /// </summary>
        public void ClearCache()
        {
            HostConnectError = string.Empty;
            HostConnectErrorCode = 0;
            if (ConnectedState != HostConnectedState.Connecting)
            {
                DisConnectFromHost();
                ConnectedState = HostConnectedState.ConnectFailed;
            }
        }

        /// <summary>Drops the event handlers so the session's objects can go.</summary>
        public void CleanupHostManager()
        {
            DisConnectFromHost();
            ProxyConnectSucceededEvent = null;
            ProxyConnectFailedEvent = null;
            ProxyDisconnectEvent = null;
            SysInfoCompleteEvent = null;
            ProxyGwyTestConnectiondEvent = null;
        }

        /// <summary>The class standing for the COM object is named by the app setting ProxyHAType.</summary>
        private static ProxyHA Create()
        {
            string typeName = System.Configuration.ConfigurationManager.AppSettings["ProxyHAType"];
            return (ProxyHA)Activator.CreateInstance(Type.GetType(string.IsNullOrEmpty(typeName) ? "PRXHALib.ProxyHAClass, ProxyGW" : typeName, true));
        }
    }
}
