// Part of the gateway stand-in: the host administration object (PRXHALib.ProxyHA). A host
// connection goes through the stand-in gateway: the user is opened there as on a console
// connection, the host is looked up by key in the gateway's data file and must be running, and
// the user needs the host's admin right (hostAdmin) in its security. Status resends stamp the
// host's lastUpdate in the data file, which the gateway then reports as a host change.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;
using PRXCMNLib;
using ProxyGWLib;

namespace PRXHALib
{
    public partial class ProxyHAClass : ProxyHA
    {
        private const int HResultNotFound = unchecked((int)0x80070490), HResultRefused = unchecked((int)0x800704C9),
            HResultAccessDenied = unchecked((int)0x80070005), HResultHostNotFound = unchecked((int)0x80072AF9);
        private ProxyGWClass m_Gateway;
        private string m_HostKey;

        public event Action onConnectSucceeded;
        public event Action<int> onConnectFailed;
        public event Action onDisconnect;
        public event Action<string, string, int, IProxyCertError> onTestGatewayConnectionReport;

        public IProxySecurity hostSecurity => (m_Gateway?.Host(m_HostKey) ?? throw new InvalidOperationException("No host is connected.")).security;

        public string accountID => m_Gateway?.accountID;

        public void connect(string bstrProtocol, string bstrGatewayStationSpecifier, string bstrHostKey, string bstrUser, string bstrPassword,
            string bstrHostUser, string bstrHostPassword, int bForcePrompt)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                var gateway = new ProxyGWClass();
                int hr = gateway.OpenAsUser(bstrUser, bstrPassword);
                GwItem host = hr == 0 ? gateway.Host(bstrHostKey) : null;
                if (hr == 0 && host == null)
                    hr = HResultNotFound;
                else if (hr == 0 && host.isRunning == 0)
                    hr = HResultRefused;
                else if (hr == 0 && (host.security.maxAccess & (int)HostRights.hostAdmin) == 0)
                    hr = HResultAccessDenied;
                if (hr != 0)
                {
                    onConnectFailed?.Invoke(hr);
                    return;
                }
                m_Gateway = gateway;
                m_HostKey = bstrHostKey;
                onConnectSucceeded?.Invoke();
            });
        }

        public void disconnect()
        {
            bool was = m_Gateway != null;
            m_Gateway = null;
            m_HostKey = null;
            if (was)
                onDisconnect?.Invoke();
        }

        /// <summary>The gateway answers when its name resolves and it is running (its data file is there).</summary>
        public void testGatewayConnection(string bstrProtocol, string bstrGatewayStationSpecifier)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                int hr = 0;
                try
                {
                    Dns.GetHostAddresses(bstrGatewayStationSpecifier);
                    if (ProxyGWClass.DataFile == null || !File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ProxyGWClass.DataFile)))
                        hr = HResultRefused;
                }
                catch (Exception)
                {
                    hr = HResultHostNotFound;
                }
                onTestGatewayConnectionReport?.Invoke(bstrProtocol, bstrGatewayStationSpecifier, hr, null);
            });
        }

        public void resendHostStatus()
        {
            if (m_Gateway == null)
                throw new InvalidOperationException("No host is connected.");
            ProxyGWClass.EditFile(data => data.Elements("host").First(h => (string)h.Attribute("key") == m_HostKey).SetAttributeValue("lastUpdate", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ")));
        }
    }
}
