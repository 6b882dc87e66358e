// Part of the gateway stand-in: the host administration of a connected host (PRXHALib.IProxyHAAdmin).
// Its settings are the host's attributes and <setting name value/> elements in the data file (see
// GwItem.HostSettings.cs); writing them raises onSettingsChanged. Masters are disconnected in the
// gateway's active data. System information reports are text files under
// <temp>/Proxy/HostSysInfo/<host key>/.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PRXCMNLib;
using ProxyGWLib;

namespace PRXHALib
{
    public partial class ProxyHAClass : IProxyHAAdmin
    {
        public event Action<int> onSettingsChanged;

        private GwItem Connected => m_Gateway?.Host(m_HostKey) ?? throw new InvalidOperationException("No host is connected.");

        public IProxySecurity adminSecurity => Connected.adminSecurity;
        public IProxySecurity serviceSecurity => Connected.serviceSecurity;
        public IProxySecurity settingsSecurity => Connected.settingsSecurity;
        public IProxySecurity tsUsersSecurity => Connected.tsUsersSecurity;

        internal static XAttribute Attribute(XElement host, string name) =>
            host.Attributes().FirstOrDefault(a => string.Equals(a.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));

        internal static XElement Setting(XElement host, string name) =>
            host.Elements("setting").FirstOrDefault(s => (string)s.Attribute("name") == name);

        public string getSetting(string bstrName)
        {
            XElement host = Connected.Element;
            return Attribute(host, bstrName)?.Value ?? (string)Setting(host, bstrName)?.Attribute("value");
        }

        public void putSettings(string[] names, string[] values)
        {
            if (names.Length != values.Length)
                throw new ArgumentException("Each setting needs one value.");
            m_Gateway.SaveHostSettings(m_HostKey, names, values);
            for (int i = 0; i < names.Length; i++)
                onSettingsChanged?.Invoke(i);
        }

        public void disconnectAllMasters() => m_Gateway.DisconnectMasters(Connected.key);

        private string SysInfoDir => Path.Combine(Path.GetTempPath(), "Proxy", "HostSysInfo", Connected.key);

        public string generateSysInfo()
        {
            GwItem host = Connected;
            Directory.CreateDirectory(SysInfoDir);
            string name = "SysInfo_" + DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + ".txt";
            File.WriteAllLines(Path.Combine(SysInfoDir, name), new[] { "Host: " + host.stationName + " (" + host.key + ")", "Version: " + host.hostVersion, "Platform: " + host.platform }
                .Concat(host.Element.Elements("setting").Select(s => (string)s.Attribute("name") + ": " + (string)s.Attribute("value"))));
            return name;
        }

        public string[] getSysInfoReports() =>
            Directory.Exists(SysInfoDir) ? Directory.GetFiles(SysInfoDir, "SysInfo_*.txt").Select(Path.GetFileName).ToArray() : new string[0];

        public DateTime getSysInfoReportCreated(string bstrName) => File.GetLastWriteTimeUtc(ReportPath(bstrName));

        public string readSysInfoReport(string bstrName) => File.ReadAllText(ReportPath(bstrName));

        public void deleteSysInfoReport(string bstrName) => File.Delete(ReportPath(bstrName));

        /// <summary>Only a report's own file name is taken: a path names no report.</summary>
        private string ReportPath(string name)
        {
            string path = Path.Combine(SysInfoDir, Path.GetFileName(name ?? string.Empty));
            if (Path.GetFileName(name ?? string.Empty) != name || !File.Exists(path))
                throw new FileNotFoundException("No system information report " + name + ".");
            return path;
        }
    }
}
