/*
 * Wraps one HostManager for a single host connection and keeps the state that web requests read
 * back later. ConnectToHost attaches the handlers that record connect success, connect failure and
 * system-information completion, then starts the connection. A gateway test is a three-step
 * sequence: TestGatewayConnection sets the running flags, the test event stores its answer, and
 * GatewayTestResult reads that answer into a GatewayConfig. System-information progress is a flag
 * guarded by a lock, because request threads and the completion event both write it.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;


using Proxy.Common;
using Proxy.Entity.Common;
using Proxy.Entity.Web;
using Proxy.PrxException;
using Proxy.SDK;
using Proxy.Security;
using Proxy.Common.Enums;

namespace BrineLio.Core
{
    public class HostContext
    {
        /// <summary>
        /// We need to hold a reference to the calling thread's session so that commands submitted by the Host Sync thread(during disconnect) can clean up the current session object.
        /// </summary>
        private HttpSessionState callingSession;

        /// <summary>
        /// Guards only _sysInfoProgress; the other fields are read and written without a lock.
        /// </summary>
        private readonly object syncObjSys = new Object();

        /// <summary>
        /// Holds the arguments of the most recent connect-failed event and is reset to null at the
        /// start of each connection attempt.
        /// </summary>
        private ProxyEventArgs m_EvtArgs = null;
        /// <summary>
        /// Holds the latest gateway test answer. Null means no answer has arrived yet, or the test
        /// was cancelled.
        /// </summary>
        private ProxyTestConnectionEventArgs m_TestEvtArgs = null;
        /// <summary>
        /// Set only when an SSL or WSS test reports a certificate error other than CERT_SUCCESS; it
        /// is reset at the start of each test.
        /// </summary>
        private ProxyCertError m_ProxyCertError = null;

        /// <summary>
        /// Maps a gateway station specifier to its gateway key and never holds more than one entry,
        /// because it is cleared before each add. GatewayTestResult uses it to recover the key from
        /// the specifier carried by the test answer.
        /// </summary>
        private Dictionary<String, String> gatewaySpecifierToKey = null;
        /// <summary>
        /// Locale of the running test, copied onto any certificate error in its answer.
        /// </summary>
        private String m_Locale = null;
        private HostManager m_HostManager = null;
        /// <summary>
        /// Created when a connection succeeds and set back to null by Disconnect, so it is null
        /// before the first successful connect.
        /// </summary>
        private ProxyHostSecurityManager m_HostSecurityManager = null;

        /// <summary>
        /// True from a successful BeginSysInfoGeneration until the completion event fires or
        /// ClearSysInfoGenerationState runs.
        /// </summary>
        private Boolean _sysInfoProgress;


        public HostContext()
        {
            // create host manager
            m_HostManager = new HostManager();
            // Both flags start false, so the first TestGatewayConnection call really starts a
            // test.
            GatewayConnectionTest = false;
            GatewayConnectionTestPending = false;

            gatewaySpecifierToKey = new Dictionary<string, string>();

            _sysInfoProgress = false;

            LogManager.PrxLog.WriteInfo("HostContext - constructed");
        }

        public void CleanupHostContext()
        {
            //unsubscribe event handlers to avoid memory leaks
            m_HostManager?.CleanupHostManager();

            // Members that use m_HostManager have no null check, so the context must not be used
            // after this call.
            m_HostManager = null;

            LogManager.PrxLog.WriteInfo("HostContext - destructed");
        }

        #region Public Properties

        public HostConnectedState ConnectedState
        {
            get { return m_HostManager.ConnectedState; }
        }

        public String HostConnectError
        {
            get { return m_HostManager.HostConnectError; }
        }

        public HostManager HostManager
        {
            get { return m_HostManager; }
        }

        public ProxyHostSecurityManager HostSecurityManager
        {
            get { return m_HostSecurityManager; }
        }

        public String TestGatewayConnectionError
        {
            get
            {
                // Returns an empty string before any answer arrives and after CancelGatewayTest.
                if (null != m_TestEvtArgs)
                    return m_TestEvtArgs.ErrorDescription;
                else
                    return String.Empty;
            }
        }

        public ProxyCertError ProxyCertError
        {
            get { return m_ProxyCertError; }
        }

        /// <summary>
        /// Null until the first ConnectToHost, set even if that connect fails, and set to an empty
        /// string by ClearCache.
        /// </summary>
        public string CurrentHostKey { get; private set; }

        /// <summary>
        /// True from the start of a test until its answer event arrives or the test is cancelled.
        /// </summary>
        public bool GatewayConnectionTest { get; private set; }

        /// <summary>
        /// Stays true after the answer arrives, until GatewayTestResult or CancelGatewayTest clears
        /// it, so it tracks whether the client has collected the result.
        /// </summary>
        public bool GatewayConnectionTestPending { get; private set; }

        #endregion

        //Client Test Feature: Clear all cached host data
        public void ClearCache()
        {
            CurrentHostKey = string.Empty;
            m_HostManager.ClearCache();
        }

        public void RecomputeGatewayLastStatusStr(GatewayConfig cfg)
        {
            // Status 0 maps to "OK" and 1 to a pending message. Any other code, for example 5,
            // takes its text from HostManager.GetProxyErrorInfo.
            if (cfg.GatewayLastStatus == 0) cfg.GatewayLastStatusStr = "OK";
            else if (cfg.GatewayLastStatus == 1) cfg.GatewayLastStatusStr = "Connection attempt pending"; //from gwy data
            else cfg.GatewayLastStatusStr = HostManager.GetProxyErrorInfo(cfg.GatewayLastStatus);
        }

        #region system information section
        public Boolean SysInfoInProgress()
        {
            Boolean result = false;
            // Reading under the lock lets a request thread see a value written by the completion
            // event on another thread.
            lock (syncObjSys)
            {
                result = _sysInfoProgress;
            }

            return result;
        }

        public void BeginSysInfoGeneration()
        {
            try
            {
                m_HostManager.BeginSysInfoGeneration();

                // The flag is raised only after the host manager call returns; if that call
                // throws, the flag stays false and the error is rethrown wrapped.
                lock (syncObjSys)
                {
                    _sysInfoProgress = true;
                }
            }
            catch (Exception ex)
            {
                throw new BrineLioException("Error starting  Gateway System Information report.", ex);
            }
        }

        // Client Test Feature: Clear system info generation state (if previous request failed, or was never received)
        public void ClearSysInfoGenerationState()
        {
            try
            {
                lock (syncObjSys)
                {
                    // Calling this when nothing is in progress has no effect.
                    if (_sysInfoProgress)
                    {
                        _sysInfoProgress = false;   // clear state
                    }
                }
            }
            catch (Exception) {} // disregard any exception
        }

        /// <summary>
        /// Attached in ConnectToHost, so completion clears the flag only if a connect was started
        /// earlier.
        /// </summary>
        private void m_HostManager_SysInfoCompleteEvent(object sender, EventArgs e)
        {
            lock (syncObjSys)
            {
                _sysInfoProgress = false;
            }
        }
        #endregion system information section

        #region Connection Section
        public void ConnectToHost(string gwyProtocol, String gwyStationSpecifier, String hostKey, String accountName, String password, String hostUserName, String hostUserPwd, Boolean ForceCredentialsPrompt)
        {
            LogManager.PrxLog.WriteInfo("HostContext.ConnectToHost Called.");
            // Set before the try block, so the key is kept even when the connect attempt throws.
            CurrentHostKey = hostKey;

            try
            {
                // These handlers are attached here, so connection results, disconnects and
                // system-information completion reach this context only after ConnectToHost has
                // been called.
                m_HostManager.ProxyConnectSucceededEvent += new HostManager.ProxyConnectSucceededHandler(m_HostManager_ProxyConnectSucceededEvent);
                m_HostManager.ProxyConnectFailedEvent += new HostManager.ProxyConnectFailedHandler(m_HostManager_ProxyConnectFailedEvent);
                m_HostManager.ProxyDisconnectEvent += new HostManager.ProxyDisconnectHandler(m_HostManager_ProxyDisconnectEvent);
                m_HostManager.SysInfoCompleteEvent += new HostManager.SysInfoCompleteHandler(m_HostManager_SysInfoCompleteEvent);

                // clear out old state
                m_EvtArgs = null;

                //Determine if host credentials are required, if not hostUserName will be empty and we pass the account name in just to satisfy the Engine API
                if (String.IsNullOrEmpty(hostUserName))
                    m_HostManager.ConnectToHost(gwyProtocol, gwyStationSpecifier, hostKey, accountName, password, accountName, null, ForceCredentialsPrompt);
                else
                    m_HostManager.ConnectToHost(gwyProtocol, gwyStationSpecifier, hostKey, accountName, password, hostUserName, hostUserPwd, ForceCredentialsPrompt);

                //Setup the callingSession object
                callingSession = PrxContext.Current.HttpContext.Session;
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown; callers learn the outcome from
                // ConnectedState and HostConnectError.
                LogManager.PrxLog.WriteError("HostContext::ConnectToHost method - Received following exception:");
                LogManager.PrxLog.WriteException(ex);
            }
        }

        private void m_HostManager_ProxyConnectFailedEvent(object sender, ProxyEventArgs e)
        {
            m_EvtArgs = e;
        }

        private void m_HostManager_ProxyConnectSucceededEvent(object sender, EventArgs e)
        {
            // A fresh security manager is built on each successful connect and wraps the current
            // host manager.
            m_HostSecurityManager = new ProxyHostSecurityManager(m_HostManager);
        }

        private void m_HostManager_ProxyDisconnectEvent(object sender, ProxyEventArgs e)
        {
            _ = callingSession;
        }
        #endregion

        #region Network Test Section
        public bool TestGatewayConnection(String gatewayKey, String locale, string gwyProtocol, String gwyStationSpecifier)
        {
            bool result = false;

            try
            {
                // Attached on each call, so the answer handler is in place before the test can
                // report.
                m_HostManager.ProxyGwyTestConnectiondEvent += new HostManager.ProxyGwyTestConnectiondHandler(m_HostManager_ProxyGwyTestConnectiondEvent);

                // clear out old state
                m_TestEvtArgs = null;
                // Cleared so that a certificate error from an earlier test is not reported for
                // this one.
                m_ProxyCertError = null;

                // If a test is still running, no new test starts, but the earlier answer slot has
                // already been cleared and the method still returns true.
                if (!GatewayConnectionTest)
                {
                    gatewaySpecifierToKey.Clear();
                    // Add cannot hit a duplicate key here, because the map was emptied on the line
                    // before.
                    gatewaySpecifierToKey.Add(gwyStationSpecifier, gatewayKey);

                    // Set before the test starts: its answer may come at once, and is kept only while a test runs.
                    m_Locale = locale;
                    GatewayConnectionTest = true;
                    GatewayConnectionTestPending = true; //keep track of client side state of testconnection request
                    m_HostManager.TestGatewayConnection(gwyProtocol, gwyStationSpecifier);
                }

                // True means a test was started or one was already running; false means an
                // exception was logged.
                result = true;
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteError("HostContext::Test Connection to Gateway method - Received following exception:");
                LogManager.PrxLog.WriteException(ex);
            }

            return result;
        }

        public void CancelGatewayTest()
        {            
            // Without a running test, a late answer is dropped by the event handler, and
            // GatewayTestResult then returns false.
            m_TestEvtArgs = null;
            GatewayConnectionTest = false;
            GatewayConnectionTestPending = false;
            gatewaySpecifierToKey.Clear();
        }

        public bool DoesProtocolRequestUserPermissionUntrustedCert(string protocol)
        {
            // A case-sensitive prefix check: "SSL…" and "WSS…" give true, "TCP" gives false. A
            // null protocol throws.
            return protocol.StartsWith("SSL") || protocol.StartsWith("WSS");
        }

        public bool GatewayTestResult(GatewayConfig cfg)
        {
            bool result = false;
            // With no answer yet the result stays false, but the pending flag is still cleared
            // below.
            if (null != m_TestEvtArgs)
            {
                // An Hr of 0 counts as a passed test, whatever the certificate outcome.
                result = m_TestEvtArgs.Hr == 0;

                if (null != m_TestEvtArgs.CertError)
                {
                    // The indexer throws if the answer's specifier is not the one this test
                    // started with, because the map holds only that one entry.
                    m_TestEvtArgs.CertError.GatewayKey = gatewaySpecifierToKey[m_TestEvtArgs.GatewaySpecifier];
                    m_TestEvtArgs.CertError.Locale = m_Locale;

                    if (cfg?.ProxyCertError != null)
                    {
                        m_TestEvtArgs.CertError.CertAction = cfg.ProxyCertError.CertAction; //required for later certificate validation, otherwise the object state will be lost.
                    }
                }

                //The engine does not close the connection in TestConnection when cert is invalid. But it does close the connection for ServAddressList cert validation.
                if (DoesProtocolRequestUserPermissionUntrustedCert(m_TestEvtArgs.GatewayProtocol) && //SSL or WSS
                    m_TestEvtArgs.CertError != null && m_TestEvtArgs.CertError.CertErrorCode != (int)CertErrorCode.CERT_SUCCESS)
                {
                    m_ProxyCertError = m_TestEvtArgs.CertError; //get the data from the gwythread and store it in the variable for later use in PingGateway in the gwys status page.
                }

                // Needs a non-null cfg. A certificate result of CERT_SUCCESS marks the gateway as
                // user-trusted, stores the certificate data, and turns its code into the cached
                // last status and status text.
                if (cfg != null && m_TestEvtArgs.CertError != null && m_TestEvtArgs.CertError.CertErrorCode == (int)CertErrorCode.CERT_SUCCESS) //AnyProtocol With CertError==success
                {
                    //Updated cached security model
                    cfg.GatewaySecurityModel = GatewayConfigSecurityModel.User_Trusted_Cert;
                    cfg.ProxyCertError = m_TestEvtArgs.CertError;

                    cfg.GatewayLastStatus = cfg.ProxyCertError.CertErrorCode;
                    this.RecomputeGatewayLastStatusStr(cfg);
                }
            }
            GatewayConnectionTestPending = false; //success or failed connection attempt results in no connection attempt actually pending
            return result;
        }

        private void m_HostManager_ProxyGwyTestConnectiondEvent(object sender, ProxyTestConnectionEventArgs e)
        {
            // Only the first answer of a running test is kept, and clearing the flag lets the next
            // TestGatewayConnection start a new test.
            if (GatewayConnectionTest)
            {
                m_TestEvtArgs = e;
                GatewayConnectionTest = false;
            }
        }

        public void ResendHostStatusToGateways()
        {
            // Passes the request straight to the host manager.
            m_HostManager.ResendHostStatusToGateways();
        }

        #endregion

        /// <summary>
        /// Disconnect from host
        /// </summary>
        internal void Disconnect()
        {
            try
            {
                LogManager.PrxLog.WriteInfo("HostContext::Disconnect called");
                // Set to null before the disconnect call, so it is already gone even if
                // DisConnectFromHost throws; that exception is only logged.
                m_HostSecurityManager = null;
                m_HostManager.DisConnectFromHost();
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteError("HostContext::Disconnect method - Received following exception:");
                LogManager.PrxLog.WriteException(ex);
            }
        }
    }
}
