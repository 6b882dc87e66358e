/*
 * Wraps one per-user gateway connection: it builds a GatewayManager and a security manager, turns
 * the manager's asynchronous connect into a blocking call, and forwards the manager's identity and
 * connection properties. After a successful Connect it subscribes to license, recording-error,
 * system-information and group-refresh events. The handlers for those events set flags or store
 * data, each group under its own lock object. Callers poll the results through read-and-clear
 * methods such as IsLicenseModified, RecordingErrors and SysInfoError, each of which reports an
 * event once. InitSession loads timeout settings into the HTTP session and marks the context
 * initialized only when that succeeds.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Proxy.Common;
using Proxy.Common.Enums;
using Proxy.Data;
using Proxy.Entity.Common;
using Proxy.Entity.Gateway;
using Proxy.Entity.Web;
using Proxy.Log;
using Proxy.PrxException;
using Proxy.SDK;
using Proxy.Security;
using BrineLio.Models;
using ProxySDKv10;

namespace BrineLio.Core
{
    public partial class GatewayContext
    {
        #region data

        private TimeSpan _localTimeOffset;
        private string _dateTimeFormat;
        /// <summary>
        /// Signaled by either connect handler; Connect blocks on it until the asynchronous connect
        /// finishes.
        /// </summary>
        private ManualResetEvent myEvt;
        /// <summary>
        /// Set only by the connect-failed handler, so a non-null value after the wait means the
        /// connect failed.
        /// </summary>
        private ProxyEventArgs m_EvtArgs;
        private GatewayManager m_GatewayManager;
        private ProxySecurityManager m_SecurityManager;
        /// <summary>
        /// Becomes true only after InitSession has loaded the session settings without error.
        /// </summary>
        private bool initComplete;
        private string _userHostIp;
        /// <summary>
        /// Each lock object guards one group of handler-written state: the license flag, the
        /// recording errors, the system-information flag and result, and the group-refresh flag.
        /// </summary>
        private object syncObjLic = new object();
        private object syncObjRec = new object();
        private object syncObjSys = new object();
        private object syncObjGrp = new object();
        /// <summary>
        /// Latest recording error per workstation id, filled by the recording-error handler and
        /// drained by RecordingErrors.
        /// </summary>
        private Dictionary<string, SessionError> _recErrors;
        private bool _licModified;
        private bool _sysInfoProgress;
        private bool _refreshUserGroups;
        /// <summary>
        /// Result object passed by the system-information completion event; SysInfoError formats it
        /// and then clears it.
        /// </summary>
        private ProxySysInfo _sysInfoError;
        #endregion

        public GatewayContext(string userHostIp)
        {
            m_GatewayManager = new GatewayManager(SiteManager.ProductName());
            myEvt = new ManualResetEvent(false);
            // The security manager is built from the gateway manager's rights list, so the gateway
            // manager has to be created first.
            m_SecurityManager = new ProxySecurityManager(m_GatewayManager.GatewayRightsList);
            initComplete = false;
            _userHostIp = userHostIp;
            _licModified = false;
            _sysInfoProgress = false;
            _refreshUserGroups = false;
            _recErrors = new Dictionary<string, SessionError>();
        }

        public string GetProxyErrorInfo(int code)
        {
            string errInfo = m_GatewayManager.GetProxyErrorInfo(code);
            // Falls back to the code in lowercase hex when the gateway has no text, e.g. 255 gives
            // "0xff" and -1 gives "0xffffffff".
            if (string.IsNullOrWhiteSpace(errInfo))
            {
                errInfo = "0x" + code.ToString("x");
            }
            return errInfo;
        }

        public bool Connected
        {
            get
            {
                return ProxyGatewayManager.ConnectedState == GateWayConnectedState.CONNECTED;
            }
        }

        public GateWayConnectedState ConnectedState
        {
            get
            {
                return m_GatewayManager.ConnectedState;
            }
        }

        public UserCategoryEnum UserCategory
        {
            get
            {
                return m_GatewayManager.UserCategory;
            }
        }

        public Int32 IdentityId
        {
            get
            {
                return m_GatewayManager.IdentityId;
            }
        }

        public Int32 TokenId
        {
            get
            {
                return m_GatewayManager.TokenId;
            }
        }

        public string AccountName
        {
            get
            {
                return m_GatewayManager.AccountName;
            }
        }

        public string AccountId
        {
            get
            {
                return m_GatewayManager.AccountId;
            }
        }

        public string Authority
        {
            get
            {
                return m_GatewayManager.Authority;
            }
        }

        public string Subscription
        {
            get
            {
                return m_GatewayManager.Subscription;
            }
        }

        public string Protocol
        {
            get
            {
                return m_GatewayManager.Protocol;
            }
        }

        public string GatewaySpecifier
        {
            get
            {
                return m_GatewayManager.GatewayName;
            }
        }

        public string GatewayDisplayName
        {
            get
            {
                return m_GatewayManager.GatewayDisplayName;
            }
        }

        public bool Initialized
        {
            get
            {
                return initComplete;
            }
        }

        public GatewayManager ProxyGatewayManager
        {
            get
            {
                return m_GatewayManager;
            }
        }

        public ProxySecurityManager SecurityManager
        {
            get
            {
                return m_SecurityManager;
            }
        }
        #region Gateway

        /// <summary>
        /// Reads the login gateway list and uses only its first row. For HTTPSYS the name and port
        /// come from the internal web console address and the protocol becomes "WSS|port".
        /// Otherwise a non-zero port is appended, or else a default one: TCP with port 0 becomes
        /// "TCP|2303" and SSL becomes "SSL|443". Other protocols with port 0 stay unchanged.
        /// Returns false, leaving both refs as passed, when no rows exist.
        /// </summary>
        public static bool ComputeGatewayConnectionParams(ref string gwName, ref string gwProtocol)
        {
            LoginGatewayCollection gwList = null;

            using (ProxyDataManager proxyData = new ProxyDataManager())
            {
                gwList = proxyData.GetLoginGateway();
            }
            if (null == gwList || (gwList != null && gwList.Count == 0))
            {
                LogManager.PrxLog.WriteWarning("No Gateway installation detected, the function GetLoginGateway returned no rows.");
                return false;
            }

            gwName = gwList[0].ServerName;
            gwProtocol = gwList[0].ProtocolName;

            if (gwProtocol.Equals("HTTPSYS", StringComparison.InvariantCultureIgnoreCase))
            {
                // ensure HTTP.SYS connectivity by pulling the relevant info from the Web Console web address.
                Uri uri = new Uri(GlobalState.RootUriInternalLowerCase);
                gwName = uri.DnsSafeHost;
                gwProtocol = "WSS|" + uri.Port;
            }
            else if (gwList[0].Port != 0)
            {
                gwProtocol += "|" + gwList[0].Port;
            }
            else if ("UDP" == gwProtocol || "TCP" == gwProtocol)
            {
                gwProtocol += "|2303";
            }
            else if ("SSL" == gwProtocol)
            {
                gwProtocol += "|443";
            }

            Proxy.Log.LogManager.PrxLog.WriteInfo("ComputeGatewayConnectionParams found protocol={0} specifier={1}", gwProtocol, gwName);
            return true;
        }

        /// <summary>
        /// Returns true at once when already connected. Otherwise it starts the asynchronous
        /// connect and blocks the calling thread until one of the two connect handlers signals
        /// myEvt.
        /// </summary>
        public bool Connect(string gwyName, string gwyProtocol, string userName, string password)
        {
            bool fConnected = true;
            SiteManager.PrxLog.WriteInfo("GatewayContext.Connect Called.");

            if (m_GatewayManager.ConnectedState == GateWayConnectedState.CONNECTED)
            {
                return fConnected;
            }

            LogManager.PrxLog.WriteInfo("Connect called with browser address address {0}", _userHostIp);

            // Handlers are attached before the connect starts, so a completion raised during that
            // call is not missed.
            m_GatewayManager.ProxyConnectSucceededEvent += new GatewayManager.ProxyConnectSucceededHandler(m_GatewayManager_ProxyConnectSucceededEvent);
            m_GatewayManager.ProxyConnectFailedEvent += new GatewayManager.ProxyConnectFailedHandler(m_GatewayManager_ProxyConnectFailedEvent);

            // call async connect method
            m_EvtArgs = null;
            // Clearing the failure args and resetting the event before the call keeps a previous
            // attempt's signal or failure from ending this wait early or marking it failed.
            myEvt.Reset();

            m_GatewayManager.ConnectToGatewayByName(gwyProtocol, gwyName, userName, password, _userHostIp, SiteManager.GetGatewayServerPIMAPIKey());

            myEvt.WaitOne();

            if (null != m_EvtArgs)
            {
                fConnected = false;
            }

            if (fConnected)
            {
                // On success the gateway name, display name and protocol are kept in the HTTP
                // session. The notification handlers are attached only here, so a failed connect
                // leaves them unsubscribed.
                PrxContext.Current.HttpContext.Session["GATEWAYNAME"] = m_GatewayManager.GatewayName;
                PrxContext.Current.HttpContext.Session["GATEWAYDISPLAYNAME"] = m_GatewayManager.GatewayDisplayName;
                PrxContext.Current.HttpContext.Session["GATEWAYPROTOCOL"] = m_GatewayManager.Protocol;
                m_GatewayManager.LicenseModelEvent += new GatewayManager.LicenseModelHandler(m_GatewayManager_LicenseModelEvent);
                m_GatewayManager.RecordingErrorEvent += new GatewayManager.RecordingErrorHandler(m_GatewayManager_RecordingErrorEvent);
                m_GatewayManager.SysInfoCompleteEvent += new GatewayManager.SysInfoCompleteHandler(m_GatewayManager_SysInfoCompleteEvent);
                m_GatewayManager.RefreshGroupEvent += new GatewayManager.RefreshGroupHandler(m_GatewayManager_RefreshGroupEvent);
            }
            return fConnected;
        }

        /// <summary>
        /// Read-and-clear: returns true once after each group-refresh event, then false until the
        /// next event.
        /// </summary>
        public bool RefreshUserGroups()
        {
            bool refreshGroups = false;

            lock (syncObjGrp)
            {
                refreshGroups = _refreshUserGroups;
                if (_refreshUserGroups) // If was true, set to false as reporting to client
                    _refreshUserGroups = false;
            }
            return refreshGroups;
        }

        /// <summary>
        /// Same read-and-clear pattern as RefreshUserGroups, applied to license-model events and
        /// with a log line when a change is reported.
        /// </summary>
        public bool IsLicenseModified()
        {
            bool licModified = false;

            lock (syncObjLic)
            {
                licModified = _licModified;
                if (_licModified) // If was true, set to false as reporting to client
                {
                    LogManager.PrxLog.WriteInfo("IsLicenseModified -- found and reporting License Modified");
                    _licModified = false;
                }
            }
            return licModified;
        }

        /// <summary>
        /// Reads the flag under the same lock the completion handler uses.
        /// </summary>
        public bool SysInfoInProgress()
        {
            bool fProgress = false;

            lock (syncObjSys)
            {
                fProgress = _sysInfoProgress;
            }
            return fProgress;
        }

        /// <summary>
        /// The flag is set before the gateway call, whose completion event may come first, and
        /// cleared when the call throws, so a failed start never shows as in progress.
        /// </summary>
        public void BeginSysInfoGeneration()
        {
            try
            {
                lock (syncObjSys)
                {
                    _sysInfoProgress = true;
                }
                m_GatewayManager.BeginSysInfoGeneration();
            }
            catch (Exception exp)
            {
                ClearSysInfoGenerationState();
                throw new BrineLioException("Error starting  Gateway System Information report.", exp);
            }
        }

        /// <summary>
        /// Any exception is swallowed, so calling this from BeginSysInfoGeneration's catch block
        /// cannot replace the error that method wraps and rethrows.
        /// </summary>
        public void ClearSysInfoGenerationState()
        {
            try
            {
                lock (syncObjSys)
                {
                    if (_sysInfoProgress)
                        _sysInfoProgress = false;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stores the failure args before signaling, so Connect sees them once WaitOne returns.
        /// </summary>
        private void m_GatewayManager_ProxyConnectFailedEvent(object sender, ProxyEventArgs e)
        {
            m_EvtArgs = e;
            myEvt.Set();
        }

        /// <summary>
        /// Signals without args, which Connect reads as success.
        /// </summary>
        private void m_GatewayManager_ProxyConnectSucceededEvent(object sender, EventArgs e)
        {
            myEvt.Set();
        }

        internal void m_GatewayManager_RefreshGroupEvent(object sender, EventArgs e)
        {
            lock (syncObjGrp)
            {
                _refreshUserGroups = true;
            }
        }

        internal void m_GatewayManager_LicenseModelEvent(object sender, EventArgs e)
        {
            lock (syncObjLic)
            {
                _licModified = true;
            }
        }

        /// <summary>
        /// Keeps only the latest error per workstation id; a second error for the same id replaces
        /// the first.
        /// </summary>
        internal void m_GatewayManager_RecordingErrorEvent(object sender, Proxy.Entity.Common.SessionEventArgs e)
        {
            lock (syncObjRec)
            {
                SessionError recError = e.SessionError;

                if (!_recErrors.ContainsKey(recError.WorkstationId))
                {
                    _recErrors.Add(recError.WorkstationId, recError);
                }
                else
                {
                    _recErrors[recError.WorkstationId] = recError;
                }
            }
        }

        /// <summary>
        /// Clears the in-progress flag and keeps any non-null sender as the report result; a sender
        /// of another type makes the cast throw.
        /// </summary>
        private void m_GatewayManager_SysInfoCompleteEvent(object sender, EventArgs e)
        {
            lock (syncObjSys)
            {
                _sysInfoProgress = false;
                if (sender != null)
                {
                    _sysInfoError = (ProxySysInfo)sender;
                }
            }
        }

        /// <summary>
        /// Returns an empty string when no result is stored. Otherwise it formats the status in
        /// uppercase hex with the message for that id, stripped of trailing CR/LF; for example,
        /// status 0x1F gives "Error (0x1F) generating report: " followed by the message. It then
        /// clears the result, so each result is reported once.
        /// </summary>
        public string SysInfoError()
        {
            string sysInfoErrStr = "";

            lock (syncObjSys)
            {
                if (_sysInfoError != null)
                {
                    ProxyErrorInfo proxyErrInfo = new ProxyErrorInfo();
                    string errMsg = proxyErrInfo.MessageForID((uint)_sysInfoError.Status);
                    errMsg = errMsg.TrimEnd('\r', '\n');
                    sysInfoErrStr = String.Format("Error (0x{0:X}) generating report: {1}", _sysInfoError.Status, errMsg);
                    _sysInfoError = null;
                }
            }
            return sysInfoErrStr;
        }

        /// <summary>
        /// Returns a copy of the stored errors and empties the store, or null rather than an empty
        /// dictionary when there are none, so callers must check for null.
        /// </summary>
        public Dictionary<string, SessionError> RecordingErrors()
        {
            Dictionary<string, SessionError> recErrors = null;

            lock (syncObjRec)
            {
                if (_recErrors.Count > 0)
                {
                    recErrors = new Dictionary<string, SessionError>();
                    foreach (string key in _recErrors.Keys)
                    {
                        recErrors.Add(key, _recErrors[key]);
                    }
                    _recErrors.Clear();
                }
            }
            return recErrors;
        }

        /// <summary>
        /// Any exception from the gateway yields an empty string instead.
        /// </summary>
        public string GetGatewayInternalVersionString()
        {
            try
            {
                return m_GatewayManager.GetGatewayInternalVersionString();
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Same as the internal version: any failure gives an empty string.
        /// </summary>
        public string GetGatewayDisplayVersionString()
        {
            try
            {
                return m_GatewayManager.GetGatewayDisplayVersionString();
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Stores the time offset and date format, then loads the timeout settings; initComplete is
        /// set only if that succeeds. Any failure is rethrown wrapped with the account name,
        /// account id and token id.
        /// </summary>
        internal void InitSession(DateTime? lastLogin, TimeSpan localTimeOffset, string dateTimeFormat)
        {
            try
            {
                _localTimeOffset = localTimeOffset;
                _dateTimeFormat = dateTimeFormat;

                // get Connection dialog initialization settings
                GetCheckInitializationSettings(true);

                initComplete = true;
            }
            catch (Exception exp)
            {
                throw new BrineLioException(String.Format("Error in init session for accountName {0}, accountId {1}, tokenId {2}", this.AccountName, this.AccountId, this.TokenId), exp);
            }
        }

        /// <summary>
        /// The gateway call fills all three out values, overwriting the starting numbers, and the
        /// results are stored in the HTTP session. isInit only turns on the log lines.
        /// </summary>
        internal void GetCheckInitializationSettings(bool isInit = false)
        {
            if (isInit)
            {
                LogManager.PrxLog.WriteInfo("GetCheckInitializationSettings called");
            }

            int iAutoLogoutWarning = 15;
            int iAutoSuspendTimeout = 5;
            int iAutoLogoutPastSuspendTimeout = 180;

            m_GatewayManager.GetCheckInitializationSettings(out iAutoLogoutWarning, out iAutoSuspendTimeout, out iAutoLogoutPastSuspendTimeout);

            PrxContext.Current.HttpContext.Session["AUTOSUSPENDWARNING"] = iAutoLogoutWarning;
            PrxContext.Current.HttpContext.Session["AUTOSUSPENDTIMEOUT"] = iAutoSuspendTimeout;
            PrxContext.Current.HttpContext.Session["AUTOLOGOUTPASTSUSPENDTIMEOUT"] = iAutoLogoutPastSuspendTimeout;
            if (isInit)
            {
                LogManager.PrxLog.WriteInfo("AutoLogoutWarning: {0}, AutoSuspendTimeout: {1},  AutoLogoutPastSuspendTimeout: {2}", iAutoLogoutWarning, iAutoSuspendTimeout, iAutoLogoutPastSuspendTimeout);
            }
        }

        /// <summary>
        /// Disconnects only when the manager reports CONNECTED; errors are logged and not rethrown,
        /// so a failed disconnect never reaches the caller.
        /// </summary>
        internal void Disconnect()
        {
            try
            {
                LogManager.PrxLog.WriteInfo("GatewayContext::Disconnect called");

                if (m_GatewayManager.ConnectedState == GateWayConnectedState.CONNECTED)
                {
                    m_GatewayManager.DisConnectFromGateway();
                }
            }
            catch (Exception exp)
            {
                LogManager.PrxLog.WriteError("GatewayContext::Disconnect method - Received following exception:");
                LogManager.PrxLog.WriteException(exp);
            }
        }

        #endregion // Gateway

        /// <summary>
        /// Returns the gateway's certificate health value, or 0 when the call throws.
        /// </summary>
        public int CheckGatewayCertificateHealth()
        {
            try
            {
                return m_GatewayManager.CheckGatewayCertificateHealth();
            }
            catch
            {
                return 0;
            }
        }
    }
}
