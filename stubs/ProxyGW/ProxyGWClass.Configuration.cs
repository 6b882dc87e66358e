// Part of the gateway stand-in (see ProxyGWClass.cs): the system information reports it writes
// (generateSysInfo) listed, read and deleted by file name, and polls of a range requested at once
// (recorded in the loaded data as <poll protocol address at/>, as the gateway's own log would).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ProxyGWLib
{
    public partial class ProxyGWClass : IProxyGWSysInfoReports, IProxyGWPolling
    {
        private static string SysInfoDir => Path.Combine(Path.GetTempPath(), "Proxy", "SysInfo");

        private class Report : IProxyGWSysInfoReport
        {
            public string name { get; set; }
            public DateTime created { get; set; }
        }

        public IProxyGWSysInfoReport[] getSysInfoReports() =>
            Directory.Exists(SysInfoDir)
                ? Directory.GetFiles(SysInfoDir, "SysInfo_*.txt").Select(f => (IProxyGWSysInfoReport)new Report { name = Path.GetFileName(f), created = File.GetLastWriteTimeUtc(f) }).ToArray()
                : new IProxyGWSysInfoReport[0];

        /// <summary>Only a report's own file name is taken: a path names no report (file not found).</summary>
        private static string ReportPath(string name)
        {
            string path = Path.Combine(SysInfoDir, Path.GetFileName(name ?? string.Empty));
            if (Path.GetFileName(name ?? string.Empty) != name || !File.Exists(path))
                throw new FileNotFoundException("No system information report " + name + ".");
            return path;
        }

        public string readSysInfoReport(string bstrName) => File.ReadAllText(ReportPath(bstrName));

        public void deleteSysInfoReport(string bstrName) => File.Delete(ReportPath(bstrName));

        public void pollNow(string bstrProtocol, string bstrAddress)
        {
            lock (m_Lock)
                Data.Add(new XElement("poll", new XAttribute("protocol", bstrProtocol), new XAttribute("address", bstrAddress),
                    new XAttribute("at", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture))));
        }
    }
}
