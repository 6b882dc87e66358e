// Part of the gateway stand-in (see ProxyGWClass.cs): one gateway object read from an element of
// the data file - a host, a recorded session or an active item. Each property reads the attribute
// of its own name.
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using PRXCMNLib;

namespace ProxyGWLib
{
    internal partial class GwItem : IProxyGWHost8, IProxyGWSession2, IProxyGWActiveHost3, IProxyGWActiveMaster5,
        IProxyGWClientConnection4, IProxyGWActiveRecording3, IProxyGWHostCtrlConnection2, IProxyGWActiveConcurrentUser2
    {
        private readonly XElement m_Element;
        private readonly ProxyGWClass m_Gateway;

        public GwItem(XElement element, ProxyGWClass gateway)
        {
            m_Element = element;
            m_Gateway = gateway;
        }

        private string S([CallerMemberName] string name = null) => (string)m_Element.Attribute(name);
        private int I([CallerMemberName] string name = null) => (int?)m_Element.Attribute(name) ?? 0;
        private object D([CallerMemberName] string name = null)
        {
            string value = S(name);
            return value == null ? null : (object)DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
        }
        private string[] Ids([CallerMemberName] string name = null) => (S(name) ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        private IProxySecurity Sec(Type rights, string[] inherited = null, [CallerMemberName] string name = null) =>
            new GwSecurity(S(name), rights, m_Gateway.Caller, s => m_Gateway.SaveSecurity(m_Element, name, s), inherited, true);

        /// <summary>A host's groups hand their host or session security down to it (the descriptors of the groups it is a member of, as the groups hold them).</summary>
        private string[] GroupSecurity(string attribute) => m_Element.Parent == null ? null : m_Element.Parent.Elements("group")
            .Where(g => g.Elements("member").Any(m => (string)m.Attribute("key") == key))
            .Select(g => new GwGroup(g, m_Gateway).Descriptor(attribute, typeof(HostRights)).Sddl).ToArray();

        public string key => S();
        public string name => S();
        public string address => S();
        public string protocol => S();
        public string user => S();
        public string machine => S();
        public string workstationID => S();
        public object startTime => D();
        public int isEncrypted => I();
        public string encryptionDescription => S();
        public string hostKey => S();
        public string sessionKey => S();
        public string processID => S();
        public string appname => S();
        public string authenticated => S();
        public string authPackageName => S();
        public int enumService => I();
        public int status => I();
        public int transience => I();

        // host
        public string serialNo => S();
        public int isRunning => I();
        public int hostCRC => I();
        public uint gpxFlags => (uint?)m_Element.Attribute("gpxFlags") ?? 0;
        public string hostVersion => S();
        public int isManaged { get => I(); set => m_Element.SetAttributeValue("isManaged", value); }
        public string stationName => S();
        public HostType HostType => (HostType)I();
        public HostCaps HostCaps => (HostCaps)I();
        public object lastUpdate => D();
        public int lastStatus => I();
        public object lastConnect => D();
        public object trialExpiration => S();
        public string platform => S();
        public string MACAddresses => S();
        public string transientRecordingID => S();
        public string lastKnownAddress => S();
        public int sessionID => I();
        public string TSclientName => S();
        public string TSclientAddr => S();
        public int isKnownGateway => I();
        public int isSharedSecret => I();
        public int lastStatusIsControlConnection => I();
        public IProxySecurity security => Sec(typeof(HostRights), GroupSecurity("hostSecurity"));
        public IProxySecurity sessionSecurity => Sec(typeof(SessionRights), GroupSecurity("sessionSecurity"));
        public IProxySecurity effectiveSecurity => Sec(typeof(SessionRights));
        public IProxyGWSessions getRecordedSessions() => new GwList(m_Element.Elements("session").Select(s => (object)new GwItem(s, m_Gateway)));

        // session
        public double duration => (double?)m_Element.Attribute("duration") ?? 0;
        public int sizebytes => I();
        public string filename => S();
        public string startedBy => S();
        public string extensiontag => S();

        // active items
        public string inputControlID => S();
        public int hasInputControl => I();
        public UserCategory UserCategory => (UserCategory)I();
        public UserCategory category => (UserCategory)I();
        public double relativeStopTime { get => (double?)m_Element.Attribute("relativeStopTime") ?? 0; set => m_Gateway.AdjustRecording(m_Element, value); }
        public int isConnected => I();
        public int isControlConnection => I();
        public int isInbound => I();
        public int licenseCount => I();
        public object gatewayClientConnectionIDs => Ids();
        public object activeMasterIDs => Ids();

        // Operations on live hosts and connections: the stand-in gateway drives no hosts.
        public void deleteHost() => Delete();
        public void deleteSession() => m_Gateway.Remove(m_Element);
        public void sendWOLSignal() => Stamp("lastWOL");
        public void updateHostStatus() => Stamp("lastUpdate");
        public void disconnectHost() => Delete();
        public void takeInputControl(int bUnconditional) => throw Unsupported();
        public void releaseInputControl() => throw Unsupported();
        public void endRecording() => m_Gateway.EndRecording(m_Element);

        private static NotSupportedException Unsupported([CallerMemberName] string name = null)
        {
            return new NotSupportedException(name + " is not available on the stand-in gateway.");
        }
    }
}
