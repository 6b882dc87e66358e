/*
 * Declares a COM-visible interface, dual by default since no InterfaceType is set, whose methods
 * write IIS, SQL database or certificate reports into a caller-supplied IEvvorioReportFile.
 */
using System.Runtime.InteropServices;

namespace Proxy.Utility.NorroTix
{
   [Guid("F632355E-2910-11E2-A0AC-005056C00008")]
   [ComVisible(true)]
   public interface IEvvorioSysInfoNet
   {
      void DoIISReporting(IEvvorioReportFile ReportFile);

      void DoSQLReporting(IEvvorioReportFile ReportFile, string SQLInstance, string SQLDatabase, int SQLAuthenticationType, string Username, string Password);

      void DoCertificateReporting(IEvvorioReportFile ReportFile);
   }
}
