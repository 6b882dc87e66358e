using System.Runtime.InteropServices;

namespace Proxy.Utility.NorroTix
{
   /// <summary>Version 2 of IEvvorioSysInfoNet: reports into an IPrxReportFile2, and the certificate
   /// report also checks the gateway service's certificate.</summary>
   [ComVisible(true)]
   public interface IPrxSysInfoNet2
   {
      void DoIISReporting(IPrxReportFile2 ReportFile);

      void DoSQLReporting(IPrxReportFile2 ReportFile, string SQLInstance, string SQLDatabase, int SQLAuthenticationType, string Username, string Password);

      void DoCertificateReporting(IPrxReportFile2 ReportFile, string gwsCertThumbprint);
   }
}
