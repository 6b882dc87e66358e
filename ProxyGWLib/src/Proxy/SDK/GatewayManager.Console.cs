using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using ProxyGWLib;
using PRXCMNLib;
using Proxy.Common.Enums;
using Proxy.Entity.Common;
using ProxyRightsList = Proxy.Entity.Security.ProxyRightsList;
using ProxyRightsListItem = Proxy.Entity.Security.ProxyRightsListItem;
using Proxy.Entity.Web;

namespace Proxy.SDK
{
    /// <summary>
    /// The web console's side of GatewayManager: one signed-in user's connection to a gateway by
    /// name, what the gateway reports of that user's account, and the gateway's notifications
    /// (licence, recordings, groups, system information) as events.
    /// </summary>
    public partial class GatewayManager
    {
        public delegate void ProxyConnectSucceededHandler(object sender, EventArgs e);
        public delegate void ProxyConnectFailedHandler(object sender, ProxyEventArgs e);
        public delegate void LicenseModelHandler(object sender, EventArgs e);
        public delegate void RecordingErrorHandler(object sender, Proxy.Entity.Common.SessionEventArgs e);
        public delegate void SysInfoCompleteHandler(object sender, EventArgs e);
        public delegate void RefreshGroupHandler(object sender, EventArgs e);

        public event ProxyConnectSucceededHandler ProxyConnectSucceededEvent;
        public event ProxyConnectFailedHandler ProxyConnectFailedEvent;
        public event LicenseModelHandler LicenseModelEvent;
        public event RecordingErrorHandler RecordingErrorEvent;
        public event SysInfoCompleteHandler SysInfoCompleteEvent;
        public event RefreshGroupHandler RefreshGroupEvent;

        private GatewayRightsList m_RightsList;

        /// <summary>A console connection: nothing is mirrored into the database.</summary>
        public GatewayManager(string productName) : this(false, productName)
        {
        }

        public string Protocol { get; private set; }
        public string GatewayName { get; private set; }
        public string GatewayConnectError { get; private set; }

        private IProxyGWUserConnection User => (IProxyGWUserConnection)m_ProxyGW;
        private bool IsUp => ConnectedState == GateWayConnectedState.Connected;

        public UserCategoryEnum UserCategory => IsUp ? (UserCategoryEnum)(int)User.userCategory : UserCategoryEnum.Unknown;
        public int IdentityId => IsUp ? User.identityID : 0;
        public int TokenId => IsUp ? User.tokenID : -1;
        public string AccountName => IsUp ? User.accountName : null;
        public string AccountId => IsUp ? User.accountID : null;
        public string Authority => IsUp ? User.authority : null;
        public string Subscription => IsUp ? User.subscription : null;
        public string GatewayDisplayName => IsUp ? User.gatewayName : GatewayName;

        /// <summary>The rights of every gateway security object, as the SDK's rights enums define them, with the standard rights (and the console's own on the settings).</summary>
        public ProxyRightsList GatewayRightsList => m_RightsList ?? (m_RightsList = BuildRightsList(this));

        /// <summary>The gateway's security objects, for the signed-in user (maxAccess is the user's).</summary>
        internal IProxySecurity DataSecurity => Gateway.security;
        internal IProxySecurity SettingsSecurity => Gateway.settings.security;
        internal IProxySecurity OperationSecurity => Gateway.operationSecurity;

        private ProxyGW Gateway => IsUp ? m_ProxyGW : throw new InvalidOperationException("The gateway is not connected.");

        /// <summary>
        /// Starts connecting as the signed-in user (password: the identity manager's access token);
        /// the result comes as ProxyConnectSucceededEvent or ProxyConnectFailedEvent.
        /// </summary>
        public void ConnectToGatewayByName(string protocol, string gatewayName, string userName, string password, string clientAddress, string pimApiKey)
        {
            lock (m_Lock)
            {
                if (ConnectedState == GateWayConnectedState.Connecting || ConnectedState == GateWayConnectedState.Connected)
                    return;
                if (m_ProxyGW == null)
                {
                    m_ProxyGW = CreateGateway();
                    Subscribe(m_ProxyGW);
                    SubscribeConsole(m_ProxyGW);
                }
                Protocol = protocol;
                GatewayName = gatewayName;
                GatewayConnectError = string.Empty;
                ConnectedState = GateWayConnectedState.Connecting;
            }
            try
            {
                User.connectByName(protocol, gatewayName, userName, password, clientAddress, pimApiKey);
            }
            catch (Exception ex)
            {
                Log.WriteException(ex);
                OnConsoleConnectFailed(ex.HResult);
            }
        }

        private void SubscribeConsole(ProxyGW gw)
        {
            gw.onConnectSucceeded += () =>
            {
                Event(ImportUserLists);
                ProxyConnectSucceededEvent?.Invoke(this, EventArgs.Empty);
            };
            gw.onConnectFailed += OnConsoleConnectFailed;
            gw.onGroupDataChanged += (flags, group) => RefreshGroupEvent?.Invoke(this, EventArgs.Empty);
            gw.onGroupMembershipChanged += (flags, group, host) => RefreshGroupEvent?.Invoke(this, EventArgs.Empty);
            User.onLicenseDataChanged += (flags, license) => LicenseModelEvent?.Invoke(this, EventArgs.Empty);
            gw.onRecordingDataChanged += (flags, item) => Event(() =>
            {
                var recording = (IProxyGWActiveRecording3)item;
                if (recording.status != 0)
                    RecordingErrorEvent?.Invoke(this, new Proxy.Entity.Common.SessionEventArgs(new SessionError
                    {
                        ErrorCode = "0x" + recording.status.ToString("X8"),
                        ErrorText = GetProxyErrorInfo(recording.status),
                        WorkstationId = recording.workstationID,
                        key = recording.key
                    }));
            });
        }

        /// <summary>
        /// The user's group and host lists (PrxUserGroup, PrxUserHost, read for a user who is not an administrator,
        /// under the name of the token's account) are made again from what this connection lets the user read on the gateway.
        /// </summary>
        private void ImportUserLists()
        {
            var category = (ProxyUserCategory)(int)User.userCategory;
            string name;
            using (var accounts = new Proxy.Data.PrxAccountDataManager())
                name = accounts.GetAccountById(TokenId).First().AccountName;
            using (var groups = new GroupHelper())
            using (var hosts = new HostHelper())
            {
                groups.CleanGroupsForUser(name, category);
                hosts.CleanHostsForUser(name, category);
                foreach (IProxyGWGroup group in m_ProxyGW.getGroups())
                    if ((group.security.maxAccess & (int)ProxyGWLib.GroupRights.groupRead) != 0)
                        groups.ImportGroupForUser(group, name, category);
                foreach (IProxyGWHost host in m_ProxyGW.getHosts())
                    if ((host.security.maxAccess & (int)ProxyGWLib.HostRights.hostRead) != 0)
                        hosts.ImportHostForUser(host, name, category);
            }
        }

        private void OnConsoleConnectFailed(int hr)
        {
            ConnectedState = GateWayConnectedState.NotConnected;
            string text = GetProxyErrorInfo(hr);
            GatewayConnectError = string.IsNullOrEmpty(text) ? "Gateway connection failed (0x" + hr.ToString("X8") + ")" : text;
            ProxyConnectFailedEvent?.Invoke(this, new ProxyEventArgs(hr, GatewayConnectError));
        }

        /// <summary>The system's text for a Win32 HRESULT; empty for codes without one.</summary>
        public string GetProxyErrorInfo(int code)
        {
            return ErrorText(code);
        }

        internal static string ErrorText(int code)
        {
            return (code & 0xFFFF0000) == 0x80070000 ? new Win32Exception(code & 0xFFFF).Message : string.Empty;
        }

        /// <summary>The gateway writes its report in the background; SysInfoCompleteEvent carries the ProxySysInfo of a failed run (null when the report was written).</summary>
        public void BeginSysInfoGeneration()
        {
            IProxyGWUserConnection user = (IProxyGWUserConnection)Gateway;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                var info = new ProxySysInfo { Created = DateTime.UtcNow };
                try
                {
                    info.FileName = user.generateSysInfo();
                }
                catch (Exception ex)
                {
                    Log.WriteException(ex);
                    info.Status = ex.HResult;
                }
                SysInfoCompleteEvent?.Invoke(info.Status != 0 ? info : null, EventArgs.Empty);
            });
        }

        /// <summary>Seconds of warning, minutes of inactivity before suspending, seconds from suspension to logout.</summary>
        public void GetCheckInitializationSettings(out int autoLogoutWarning, out int autoSuspendTimeout, out int autoLogoutPastSuspendTimeout)
        {
            IProxyGWUserConnection user = (IProxyGWUserConnection)Gateway;
            autoLogoutWarning = user.autoLogoutWarningSeconds;
            autoSuspendTimeout = user.inactivityTimeout;
            autoLogoutPastSuspendTimeout = user.autoLogoutAdditionalSeconds;
        }

        public string GetGatewayInternalVersionString() => ((IProxyGWUserConnection)Gateway).gatewayVersion;

        /// <summary>major.minor of the internal version ("10.3.0.512" shows as "10.3").</summary>
        public string GetGatewayDisplayVersionString()
        {
            string[] parts = GetGatewayInternalVersionString().Split('.');
            return parts.Length < 2 ? parts[0] : parts[0] + "." + parts[1];
        }

        /// <summary>0 when the gateway's certificate is valid now; 1 when there is none; else the certificate error.</summary>
        public int CheckGatewayCertificateHealth()
        {
            const int CertExpired = unchecked((int)0x800B0101);
            Tuple<DateTime, DateTime> validity;
            using (var dm = new Proxy.Data.ProxyDataManager())
                validity = dm.GetGatewayCertificateValidity();
            if (validity == null)
                return 1;
            DateTime now = DateTime.UtcNow;
            return now < validity.Item1 || now > validity.Item2 ? CertExpired : 0;
        }

        /// <summary>The gateway's licence: validity, trial text, limits from the licences and current use from its active data.</summary>
        public GatewayLicense GetGatewayLicense()
        {
            ProxyGW gw = Gateway;
            IProxyLicenseSummary summary = gw.settings.licenseSummary;
            int Cap(LicenseCapability c) => summary.checkCapability((int)c);
            var hosts = gw.getHosts().Cast<IProxyGWHost8>().Where(h => h.isManaged != 0).ToList();
            var users = gw.getActiveConcurrentUsers().Cast<IProxyGWActiveConcurrentUser2>().ToList();
            string Users(params ProxyGWLib.UserCategory[] c) => users.Count(u => c.Contains(u.category)).ToString();
            return new GatewayLicense
            {
                IsLicenseValid = summary.isLicenseValid != 0,
                IsTrialLicense = summary.isTrialLicense != 0,
                TrialInfo = summary.trialInfo,
                LicenseKeys = GetLicenseKeys(),
                LicenseModel = Cap(LicenseCapability.licLicenseModel),
                MaxManagedHostsCount = Cap(LicenseCapability.licManagedHosts),
                MaxManagedHostsTSCount = Cap(LicenseCapability.licManagedHostsTS),
                MaxManagedHostsHDCount = Cap(LicenseCapability.licManagedHostsHD),
                MaxManagedHostsVDICount = Cap(LicenseCapability.licManagedHostsVDI),
                MaxConcurrentAdminsCount = Cap(LicenseCapability.licConcurrentAdmins),
                MaxConcurrentSubAdmins = Cap(LicenseCapability.licConcurrentSubAdmins).ToString(),
                MaxConcurrentMastersCount = Cap(LicenseCapability.licConcurrentMasters),
                MaxConcurrentUsersCount = Cap(LicenseCapability.licConcurrentUsers),
                MaxConcurrentPersonalUsers = Cap(LicenseCapability.licConcurrentUsers).ToString(),
                MaxConcurrentGlobalUsers = Cap(LicenseCapability.licConcurrentGlobalUsers).ToString(),
                RecordingSupported = Cap(LicenseCapability.licRecording) != 0,
                AutoRecordingSupported = Cap(LicenseCapability.licAutoRecording) != 0,
                RemoteTerminalSupported = Cap(LicenseCapability.licRemoteTerminal) != 0,
                RemoteManagementSupported = Cap(LicenseCapability.licRemoteManagement) != 0,
                CurrentManagedHosts = hosts.Count.ToString(),
                CurrentManagedHostsTS = hosts.Count(h => h.sessionID != 0).ToString(),
                CurrentManagedHostsHDSession = "0",
                CurrentManagedHostsHDPinned = "0",
                CurrentManagedHostsMobile = "0",
                CurrentManagedHostsVDI = "0",
                CurrentConcurrentAdmins = Users(ProxyGWLib.UserCategory.usercatSystem, ProxyGWLib.UserCategory.usercatAdministrator),
                CurrentConcurrentLimitedAdmins = Users(ProxyGWLib.UserCategory.usercatLimitedAdmin),
                CurrentConcurrentSubAdmins = "0",
                CurrentConcurrentGlobalUsers = "0",
                CurrentConcurrentMasters = gw.getActiveMasters().Cast<object>().Count().ToString(),
                CurrentConcurrentUsers = Users(ProxyGWLib.UserCategory.usercatMaster, ProxyGWLib.UserCategory.usercatPersonal),
            };
        }

        /// <summary>The user's view of a group / host (managed or not) of the gateway (KeyNotFoundException when it has none of that id).</summary>
        internal IProxyGWGroup FindGroup(Guid groupId) =>
            Gateway.getGroups().Cast<IProxyGWGroup>().FirstOrDefault(g => Guid.Parse(g.groupID) == groupId) ?? throw new KeyNotFoundException("No group " + groupId);

        /// <summary>Whether the gateway holds a group of that id (groups made in the console are the console's own folders).</summary>
        public bool HasGroup(Guid groupId) => Gateway.getGroups().Cast<IProxyGWGroup>().Any(g => Guid.Parse(g.groupID) == groupId);

        internal IProxyGWHost8 FindHost(string hostKey) =>
            Gateway.getHosts().Cast<IProxyGWHost8>().Concat(Gateway.settings.getUnmanagedHosts().Cast<IProxyGWHost8>()).FirstOrDefault(h => h.key == hostKey)
            ?? throw new KeyNotFoundException("No host " + hostKey);

        private static GatewayRightsList BuildRightsList(GatewayManager owner)
        {
            var list = new GatewayRightsList(owner);
            Type[] kinds = { typeof(GatewayRights), typeof(SettingsRights), typeof(OperationRights), typeof(ProxyGWLib.GroupRights), typeof(ProxyGWLib.HostRights), typeof(ProxyGWLib.SessionRights), typeof(ProxyGWLib.AutoRecordingRights) };
            for (int i = 0; i < kinds.Length; i++)
                foreach (var right in RightsOf(kinds[i], kinds[i].Name, i).Concat(RightsOf(typeof(StandardRightsKey), kinds[i].Name, i)))
                    list.Add(right);
            foreach (var right in RightsOf(typeof(GatewaySettingsRightsKey), typeof(SettingsRights).Name, 1))
                list.Add(right);
            return list;
        }

        /// <summary>One item per value of a rights enum (older all-rights masks left out); one-bit values are the specific rights.</summary>
        internal static IEnumerable<ProxyRightsListItem> RightsOf(Type rights, string typeName, int typeId)
        {
            return Enum.GetNames(rights).Where(n => !n.EndsWith("AllRights")).Select(n =>
            {
                int mask = Convert.ToInt32(Enum.Parse(rights, n));
                return new ProxyRightsListItem { RightName = n, RightTypeName = typeName, BitMask = mask, IsSpecific = (mask & (mask - 1)) == 0, RightTypeId = typeId };
            });
        }
    }

    /// <summary>A GatewayManager's rights list; it names its manager so a security manager built on it reaches the same connection.</summary>
    internal class GatewayRightsList : ProxyRightsList
    {
        public GatewayRightsList(GatewayManager owner)
        {
            Owner = owner;
        }

        public GatewayManager Owner { get; }
    }
}
