// Part of the gateway stand-in (see ProxyGWClass.cs): a console user's connection. connectByName
// loads the data file as connect does, resolves the user in the directory stand-in (account id and
// groups) and opens the gateway under those SIDs: every security object's maxAccess is then the
// user's, and the user's category follows from the gateway descriptors (full control: system
// administrator; other gateway, settings or operation rights: administrator; connect only: master;
// none: access denied); its token is the account's row in the gateway database (PrxAccount), added
// for an account never imported. The credentials (the identity manager's access token) must be present;
// the stand-in does not check them with the identity manager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using DirectoryStandIn;
using PRXCMNLib;

namespace ProxyGWLib
{
    public partial class ProxyGWClass : IProxyGWUserConnection
    {
        private const int HResultAccessDenied = unchecked((int)0x80070005), HResultNoneMapped = unchecked((int)0x80070534);
        private const int WriteDac = 0x40000;
        private DirectoryAccount m_Account;
        private int m_TokenId;

        public event _ProxyGWEvents_onLicenseDataChangedEventHandler onLicenseDataChanged;
        private string m_Authority;

        /// <summary>The SIDs of the signed-in user; null on the service's own connection.</summary>
        internal ICollection<string> Caller { get; private set; }

        public void connectByName(string bstrProtocol, string bstrStationSpecifier, string bstrUser, string bstrCredentials, string bstrClientAddress, string bstrApiKey)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                lock (m_Lock)
                {
                    int hr = OpenAsUser(bstrUser, bstrCredentials);
                    if (hr != 0)
                    {
                        m_Data = null;
                        Caller = null;
                        onConnectFailed?.Invoke(hr);
                        return;
                    }
                    ReadToken();
                    m_Watch = new Timer(Watch, null, 1000, 1000);
                    onConnectSucceeded?.Invoke();
                }
            });
        }

        internal int OpenAsUser(string user, string credentials)
        {
            if (DataPath == null || !File.Exists(DataPath))
                return HResultFileNotFound;
            if (string.IsNullOrEmpty(credentials))
                return HResultAccessDenied;
            DirectoryFile directory = DirectoryFile.Load();
            m_Account = Resolve(directory, user ?? "");
            if (m_Account == null)
                return HResultNoneMapped;
            var domain = directory.Domains.FirstOrDefault(d => d.Key == m_Account.Authority);
            m_Authority = domain.Key == null ? m_Account.Authority : domain.Key + " (" + domain.Value + ")";
            Caller = new HashSet<string>(directory.GroupsOf(m_Account).Select(g => g.Id).Concat(new[] { m_Account.Id, "S-1-1-0", "S-1-5-11" }), StringComparer.OrdinalIgnoreCase);
            m_Stamp = File.GetLastWriteTimeUtc(DataPath);
            m_Data = XElement.Load(DataPath);
            return userCategory == UserCategory.usercatUnknown ? HResultAccessDenied : 0;
        }

        /// <summary>The account's token: its row in the gateway database, added for an account never imported (0 without the database).</summary>
        private void ReadToken()
        {
            try
            {
                using (var accounts = new Proxy.Data.PrxAccountDataManager())
                    m_TokenId = accounts.GetTokenId(accountID, accountName, (int)userCategory);
            }
            catch (Exception)
            {
                m_TokenId = 0;
            }
        }

        /// <summary>"AUTHORITY\name", "name@dns.name" or a bare name, as the directory names its users.</summary>
        private static DirectoryAccount Resolve(DirectoryFile directory, string user)
        {
            string name = user, authority = null;
            int slash = user.IndexOf('\\'), at = user.IndexOf('@');
            if (slash > 0)
            {
                authority = user.Substring(0, slash);
                name = user.Substring(slash + 1);
            }
            else if (at > 0 && directory.Accounts.Any(a => string.Equals(a.Email, user, StringComparison.OrdinalIgnoreCase)))
                return directory.Accounts.First(a => !a.IsGroup && string.Equals(a.Email, user, StringComparison.OrdinalIgnoreCase));
            return directory.Accounts.FirstOrDefault(a => !a.IsGroup && string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase)
                && (authority == null || string.Equals(a.Authority, authority, StringComparison.OrdinalIgnoreCase)));
        }

        private XElement AccountRecord => Data.Elements("account").FirstOrDefault(a => string.Equals((string)a.Attribute("id"), m_Account?.Id, StringComparison.OrdinalIgnoreCase));

        public string accountName => m_Account == null ? null : m_Account.Authority + "\\" + m_Account.Name;
        public string accountID => m_Account?.Id;
        public string authority => m_Authority;
        public int tokenID => m_TokenId;
        public int identityID => (int?)AccountRecord?.Attribute("identityID") ?? 0;
        public string subscription => (string)AccountRecord?.Attribute("subscription");
        public string gatewayName => (string)Data.Attribute("gatewayName") ?? Environment.MachineName;
        public string gatewayVersion => (string)Data.Attribute("version") ?? "10.0.0.0";
        public int autoLogoutWarningSeconds => (int?)Data.Attribute("autoLogoutWarningSeconds") ?? 15;
        public int inactivityTimeout => (int?)Data.Attribute("inactivityTimeout") ?? 5;
        public int autoLogoutAdditionalSeconds => (int?)Data.Attribute("autoLogoutAdditionalSeconds") ?? 180;

        public UserCategory userCategory
        {
            get
            {
                if (Caller == null)
                    return UserCategory.usercatUnknown;
                int data = security.maxAccess;
                int other = ((IProxyGWSettings)this).security.maxAccess | operationSecurity.maxAccess;
                if ((data & WriteDac) != 0)
                    return UserCategory.usercatSystem;
                if ((data & ~(int)GatewayRights.gatewayConnect) != 0 || other != 0)
                    return UserCategory.usercatAdministrator;
                return (data & (int)GatewayRights.gatewayConnect) != 0 ? UserCategory.usercatMaster : UserCategory.usercatUnknown;
            }
        }

        public string generateSysInfo()
        {
            XElement data = Data;
            string dir = Path.Combine(Path.GetTempPath(), "Proxy", "SysInfo");
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "SysInfo_" + DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + ".txt");
            File.WriteAllLines(path, new[]
            {
                "Gateway: " + workstationID + " (" + gatewayName + ", version " + gatewayVersion + ")",
                "Machine: " + Environment.MachineName + ", " + Environment.OSVersion,
                "Hosts: " + data.Elements("host").Count() + " managed, " + data.Elements("unmanagedHost").Count() + " unmanaged",
                "Groups: " + data.Elements("group").Count(),
                "Active: " + data.Elements("activeHost").Count() + " hosts, " + data.Elements("activeMaster").Count() + " masters, " + data.Elements("client").Count() + " clients",
            });
            return path;
        }
    }

    /// <summary>
    /// The licences of the data file: &lt;license key description trial="1" expires="yyyy-MM-dd"
    /// managedHosts=... concurrentMasters=... recording="1" .../&gt;, one attribute per capability
    /// (LicenseCapability without "lic"). Expired licences count for nothing.
    /// </summary>
    internal class GwLicenses : IProxyLicenseSummary, IProxyLicenses
    {
        private readonly List<XElement> m_All;

        public GwLicenses(IEnumerable<XElement> licenses)
        {
            m_All = licenses.ToList();
        }

        private static DateTime? Expires(XElement l) => (DateTime?)l.Attribute("expires");
        private IEnumerable<XElement> Valid => m_All.Where(l => Expires(l) == null || Expires(l).Value.Date >= DateTime.UtcNow.Date);
        private static bool Trial(XElement l) => (int?)l.Attribute("trial") == 1;

        public int isLicenseValid => Valid.Any() ? 1 : 0;
        public int isTrialLicense => Valid.Any() && Valid.All(Trial) ? 1 : 0;

        public string trialInfo
        {
            get
            {
                if (m_All.Count == 0)
                    return "No license is installed on the Gateway.";
                if (!Valid.Any())
                    return "The Gateway license has expired.";
                DateTime? end = Valid.Where(Trial).Select(Expires).Where(e => e != null).Min();
                return isTrialLicense == 1 && end != null ? "Trial license expires on " + end.Value.ToString("yyyy-MM-dd") + "." : string.Empty;
            }
        }

        /// <summary>The sum over the valid licences (the licence model: the highest).</summary>
        public int checkCapability(int lType)
        {
            string name = Enum.GetName(typeof(LicenseCapability), lType);
            if (name == null)
                return 0;
            name = char.ToLowerInvariant(name[3]) + name.Substring(4);
            var values = Valid.Select(l => (int?)l.Attribute(name) ?? 0).ToList();
            return lType == (int)LicenseCapability.licLicenseModel ? values.DefaultIfEmpty(0).Max() : values.Sum();
        }

        public IProxyLicenses getLicenses() => this;

        public void addLicense(string bstrLicense) => throw new NotSupportedException("Licences of the stand-in gateway are entries of its data file.");

        public System.Collections.IEnumerator GetEnumerator() => m_All.Select(l => (object)new GwLicense(l)).GetEnumerator();
    }

    internal class GwLicense : IProxyLicense
    {
        private readonly XElement m_Element;

        public GwLicense(XElement element)
        {
            m_Element = element;
        }

        public string license => (string)m_Element.Attribute("key");
        public string description => (string)m_Element.Attribute("description");
        public void deleteLicense() => m_Element.Remove();
    }
}
