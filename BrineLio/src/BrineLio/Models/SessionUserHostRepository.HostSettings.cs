using System.Globalization;
using BrineLio.Core;
using Proxy.Entity.Web;
using Proxy.SDK;

namespace BrineLio.Models
{
    /// <summary>The system information reports of the host the session's host settings are connected to.</summary>
    public static partial class SessionUserHostRepository
    {
        private static HostManager ConnectedHost =>
            (PrxContext.Current.HttpContext.Session?["HOSTCONTEXT"] as HostContext)?.HostManager
            ?? throw new Proxy.PrxException.BrineLioException("The session has no host connection.");

        /// <summary>The reports with their times in the server's zone, in the user's format.</summary>
        public static ProxySysInfoCollection GetHostSysInfoCollection(string dateTimeFormat, string locale)
        {
            ProxySysInfoCollection reports = ConnectedHost.GetSysInfoReports();
            foreach (SysInfoReport r in reports)
                r.GeneratedDisplay = r.Generated.ToLocalTime().ToString(dateTimeFormat, CultureInfo.GetCultureInfo(locale ?? "en-US"));
            return reports;
        }

        public static string GetSysInfoFileContent(string fileName) => ConnectedHost.ReadSysInfoReport(fileName);

        public static void DeleteSysInfoReport(string fileName) => ConnectedHost.DeleteSysInfoReport(fileName);
    }
}
