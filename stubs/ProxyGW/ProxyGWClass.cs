// Stand-in for the gateway server and its COM SDK object (ProxyGWLib.ProxyGW). There is no COM
// under Mono, so this managed class implements 016's interop interfaces over a data file (XML, see
// README) that holds the gateway's hosts, groups, sessions, active data and security. connect()
// loads the file and raises onConnectSucceeded, or onConnectFailed when it is missing; while
// connected the file is re-read when it changes and the differences are raised as change events;
// a removed file is a lost link (onDisconnect).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using PRXCMNLib;

namespace ProxyGWLib
{
    public partial class ProxyGWClass : ProxyGW, IProxyGWSettings2
    {
        /// <summary>The data file (relative to the program's folder); the app setting ProxyGWDataFile unless set here.</summary>
        public static string DataFile = ConfigurationManager.AppSettings["ProxyGWDataFile"];

        private static string DataPath => DataFile == null ? null : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DataFile);

        private const int HResultFileNotFound = unchecked((int)0x80070002);
        private readonly object m_Lock = new object();
        /// <summary>One writer of the data file at a time, across the connections of the process: each loads the file, changes its part and replaces it.</summary>
        private static readonly object s_FileLock = new object();
        private XElement m_Data;
        private DateTime m_Stamp;
        private Timer m_Watch;

        public event _ProxyGWEvents_onConnectSucceededEventHandler onConnectSucceeded;
        public event _ProxyGWEvents_onConnectFailedEventHandler onConnectFailed;
        public event _ProxyGWEvents_onDisconnectEventHandler onDisconnect;
        public event _ProxyGWEvents_onHostDataChangedEventHandler onHostDataChanged;
        public event _ProxyGWEvents_onUnmanagedHostDataChangedEventHandler onUnmanagedHostDataChanged;
        public event _ProxyGWEvents_onGroupDataChangedEventHandler onGroupDataChanged;
        public event _ProxyGWEvents_onGroupMembershipChangedEventHandler onGroupMembershipChanged;
        public event _ProxyGWEvents_onSessionDataChangedEventHandler onSessionDataChanged;
        public event _ProxyGWEvents_onSettingsDataChangedEventHandler onSettingsDataChanged;
        public event _ProxyGWEvents_onActiveHostDataChangedEventHandler onActiveHostDataChanged;
        public event _ProxyGWEvents_onActiveMasterDataChangedEventHandler onActiveMasterDataChanged;
        public event _ProxyGWEvents_onActiveClientDataChangedEventHandler onActiveClientDataChanged;
        public event _ProxyGWEvents_onRecordingDataChangedEventHandler onRecordingDataChanged;
        public event _ProxyGWEvents_onActiveHostCtrlDataChangedEventHandler onActiveHostCtrlDataChanged;
        public event _ProxyGWEvents_onActiveConcurrentUserDataChangedEventHandler onActiveConcurrentUserDataChanged;

        private XElement Data
        {
            get { return m_Data ?? throw new InvalidOperationException("The gateway is not connected."); }
        }

        /// <summary>The gateway's id; like the SDK object's, readable without a connection (from the data file).</summary>
        public string workstationID => (string)(m_Data ?? (DataPath != null && File.Exists(DataPath) ? XElement.Load(DataPath) : Data)).Attribute("workstationID");
        public IProxySecurity security => new GwSecurity((string)Data.Attribute("security"), typeof(GatewayRights), Caller, s => SaveSecurity(Data, "security", s));
        public IProxySecurity operationSecurity => new GwSecurity((string)Data.Attribute("operationSecurity"), typeof(OperationRights), Caller, s => SaveSecurity(Data, "operationSecurity", s));
        public IProxyGWSettings settings => this;

        public IProxyGWHosts getHosts() => List("host");
        public IProxyGWGroups getGroups() => new GwList(Data.Elements("group").Select(g => (object)new GwGroup(g, this)));
        public IProxyGWActiveHosts getActiveHosts() => List("activeHost");
        public IProxyGWActiveMasters getActiveMasters() => List("activeMaster");
        public IProxyGWClientConnections getClientConnections() => List("client");
        public IProxyGWActiveRecordings getActiveRecordings() => List("recording");
        public IProxyGWHostCtrlConnections getHostCtrlConnections() => List("hostCtrl");
        public IProxyGWActiveConcurrentUsers getActiveConcurrentUsers() => List("concurrentUser");

        public IProxyGWSession lookupSession(string bstrKey)
        {
            XElement session = Data.Descendants("session").FirstOrDefault(s => Guid.Parse((string)s.Attribute("key")) == Guid.Parse(bstrKey));
            return session == null ? null : new GwItem(session, this);
        }

        internal GwItem Host(string key, XElement data = null)
        {
            XElement host = (data ?? Data).Elements().FirstOrDefault(h => (h.Name == "host" || h.Name == "unmanagedHost") && (string)h.Attribute("key") == key);
            return host == null ? null : new GwItem(host, this);
        }

        private GwList List(string name) => new GwList(Data.Elements(name).Select(e => (object)new GwItem(e, this)));

        public void connect(string bstrAppName)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                lock (m_Lock)
                {
                    if (DataPath == null || !File.Exists(DataPath))
                    {
                        m_Data = null;
                        onConnectFailed?.Invoke(HResultFileNotFound);
                        return;
                    }
                    m_Stamp = File.GetLastWriteTimeUtc(DataPath);
                    m_Data = XElement.Load(DataPath);
                    m_Watch = new Timer(Watch, null, 1000, 1000);
                    onConnectSucceeded?.Invoke();
                }
            });
        }

        public void disconnect()
        {
            lock (m_Lock)
            {
                m_Watch?.Dispose();
                m_Watch = null;
                m_Data = null;
            }
        }

        private void Watch(object state)
        {
            lock (m_Lock)
            {
                if (m_Data == null)
                    return;
                if (!File.Exists(DataPath))
                {
                    disconnect();
                    onDisconnect?.Invoke();
                    return;
                }
                DateTime stamp = File.GetLastWriteTimeUtc(DataPath);
                if (stamp == m_Stamp)
                    return;
                XElement old = m_Data;
                try
                {
                    m_Data = XElement.Load(DataPath);
                    m_Stamp = stamp;
                }
                catch (System.Xml.XmlException)
                {
                    return; // written halfway; read again on the next tick
                }
                RaiseChanges(old, m_Data);
            }
        }

        /// <summary>Raises one event per added, deleted or changed object between two loads.</summary>
        private void RaiseChanges(XElement old, XElement now)
        {
            Diff(old, now, "host", (f, e) => onHostDataChanged?.Invoke((HostProperty)HostFlags(f, e), new GwItem(e.Item2 ?? e.Item1, this)));
            Diff(old, now, "unmanagedHost", (f, e) => onUnmanagedHostDataChanged?.Invoke((HostProperty)HostFlags(f, e), new GwItem(e.Item2 ?? e.Item1, this)));
            Diff(old.Descendants("session"), now.Descendants("session"), "key", (f, e) => onSessionDataChanged?.Invoke((SessionProperty)(f == 0 ? (int)SessionProperty.sessionpropAll : f), new GwItem(e.Item2 ?? e.Item1, this)));
            Diff(old, now, "group", (f, e) =>
            {
                var group = new GwGroup(e.Item2 ?? e.Item1, this);
                int flags = f != 0 ? f : Changed(e, "groupName", 1) | Changed(e, "description", 2) | Changed(e, "ordinal", 4)
                    | Changed(e, "security", 8) | Changed(e, "hostSecurity", 0x10) | Changed(e, "sessionSecurity", 0x20);
                if (flags != 0)
                    onGroupDataChanged?.Invoke((GroupProperty)flags, group);
                if (f != 0)
                    return;
                var before = e.Item1.Elements("member").Select(m => (string)m.Attribute("key")).ToList();
                var after = e.Item2.Elements("member").Select(m => (string)m.Attribute("key")).ToList();
                foreach (string key in after.Except(before))
                    onGroupMembershipChanged?.Invoke(GroupMembershipProperty.groupmembershippropAdded, group, Host(key));
                foreach (string key in before.Except(after))
                    onGroupMembershipChanged?.Invoke(GroupMembershipProperty.groupmembershippropDeleted, group, Host(key, old));
            }, "groupID");
            Diff(old, now, "activeHost", (f, e) => onActiveHostDataChanged?.Invoke((ActiveHostProperty)(f == 0 ? 1 : f), new GwItem(e.Item2 ?? e.Item1, this)));
            Diff(old, now, "activeMaster", (f, e) => onActiveMasterDataChanged?.Invoke((ActiveMasterProperty)(f == 0 ? 7 : f), new GwItem(e.Item2 ?? e.Item1, this)));
            Diff(old, now, "client", (f, e) => onActiveClientDataChanged?.Invoke((ActiveClientProperty)(f == 0 ? 3 : f), new GwItem(e.Item2 ?? e.Item1, this)));
            Diff(old, now, "recording", (f, e) => onRecordingDataChanged?.Invoke((ActiveRecordingProperty)(f == 0 ? 31 : f), new GwItem(e.Item2 ?? e.Item1, this)));
            Diff(old, now, "hostCtrl", (f, e) => onActiveHostCtrlDataChanged?.Invoke((ActiveHostCtrlConnectionProperty)(f == 0 ? 1023 : f), new GwItem(e.Item2 ?? e.Item1, this)));
            Diff(old, now, "concurrentUser", (f, e) => onActiveConcurrentUserDataChanged?.Invoke((ActiveUserProperties)(f == 0 ? 0x1F : f), new GwItem(e.Item2 ?? e.Item1, this)));

            Diff(old, now, "license", (f, e) => onLicenseDataChanged?.Invoke((LicenseProperty)f, new GwLicense(e.Item2 ?? e.Item1)));
            var pair = Tuple.Create(old, now);
            int settingsFlags = Changed(pair, "security", (int)SettingsProperty.settingspropGatewaySecurity)
                | Changed(pair, "settingsSecurity", (int)SettingsProperty.settingspropSettingsSecurity)
                | Changed(pair, "operationSecurity", (int)SettingsProperty.settingspropOperationSecurity)
                | Changed(pair, "globalHostGroupingPolicy", (int)SettingsProperty.settingspropHostGroupingPolicy)
                | new[] { "autoRecordingEnabled", "autoRecordingGroups", "autoRecordingSecurity" }.Aggregate(0, (f, a) => f | Changed(pair, a, (int)SettingsProperty.settingspropAutoRecording));
            if (settingsFlags != 0)
                onSettingsDataChanged?.Invoke((SettingsProperty)settingsFlags, this);
        }

        private const int Added = 0x40000000, Deleted = unchecked((int)0x80000000);

        private static void Diff(XElement old, XElement now, string name, Action<int, Tuple<XElement, XElement>> raise, string key = "key")
        {
            Diff(old.Elements(name), now.Elements(name), key, raise);
        }

        /// <summary>raise gets Added, Deleted or 0 (changed) and the (old, new) elements.</summary>
        private static void Diff(IEnumerable<XElement> old, IEnumerable<XElement> now, string key, Action<int, Tuple<XElement, XElement>> raise)
        {
            var before = old.ToDictionary(e => (string)e.Attribute(key));
            var after = now.ToDictionary(e => (string)e.Attribute(key));
            foreach (var e in after)
            {
                XElement was;
                if (!before.TryGetValue(e.Key, out was))
                    raise(Added, Tuple.Create((XElement)null, e.Value));
                else if (!XNode.DeepEquals(was, e.Value))
                    raise(0, Tuple.Create(was, e.Value));
            }
            foreach (var e in before.Where(b => !after.ContainsKey(b.Key)))
                raise(Deleted, Tuple.Create(e.Value, (XElement)null));
        }

        private static int Changed(Tuple<XElement, XElement> e, string attribute, int bit)
        {
            return (string)e.Item1.Attribute(attribute) == (string)e.Item2.Attribute(attribute) ? 0 : bit;
        }

        /// <summary>Host change flags: the status and security bits by attribute, any other attribute as the rest of hostpropAll.</summary>
        private static int HostFlags(int f, Tuple<XElement, XElement> e)
        {
            if (f != 0)
                return f;
            var bits = new Dictionary<string, int>
            {
                { "lastStatus", (int)HostProperty.propLastStatus }, { "lastUpdate", (int)HostProperty.propLastUpdate },
                { "lastConnect", (int)HostProperty.propLastConnect }, { "isRunning", (int)HostProperty.propIsRunning },
                { "security", (int)HostProperty.propHostSecurity }, { "sessionSecurity", (int)HostProperty.propSessionSecurity },
            };
            int flags = 0;
            foreach (string name in e.Item1.Attributes().Concat(e.Item2.Attributes()).Select(a => a.Name.LocalName).Distinct())
            {
                int bit;
                if (Changed(e, name, 1) != 0)
                    flags |= bits.TryGetValue(name, out bit) ? bit : (int)HostProperty.hostpropAll & ~bits.Values.Sum();
            }
            return flags;
        }

        // IProxyGWSettings: the gateway's settings object.
        IProxyVersion IProxyGWSettings.gatewayVersion => throw new NotSupportedException("The stand-in gateway reports no version.");
        IProxySecurity IProxyGWSettings.security => new GwSecurity((string)Data.Attribute("settingsSecurity"), typeof(SettingsRights), Caller, s => SaveSecurity(Data, "settingsSecurity", s));
        IProxyLicenseSummary IProxyGWSettings.licenseSummary => new GwLicenses(Data.Elements("license"));
        IProxyGWHosts IProxyGWSettings.getUnmanagedHosts() => List("unmanagedHost");

        /// <summary>The stand-in supports the features its data file can hold.</summary>
        int IProxyGWSettings.this[SupportedGWSettings dispid]
        {
            get { return dispid == SupportedGWSettings.gwsupportActiveConcurrentUsers || dispid == SupportedGWSettings.gwsupportRecording || dispid == SupportedGWSettings.gwsupportAutoRecording ? 1 : 0; }
        }
    }
}
