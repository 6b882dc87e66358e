/*
 * Runs the three report jobs in order against one TextReportFile on standard output, then prints
 * the possible issues the jobs added. Each job goes through Run, so a failure prints an ERROR line
 * and the next job still runs. The exit code is 1 only for too few arguments, and otherwise 0,
 * even when a job failed.
 */
using System;

namespace Proxy.Utility.NorroTix.Example
{
    /// <summary>
    /// NorroTixReport server database [gwsCertThumbprint [username password]]: prints the database,
    /// IIS and certificate reports (Windows authentication unless a username is given).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: NorroTixReport <server> <database> [<gwsCertThumbprint> [<username> <password>]]");
                return 1;
            }
            var report = new TextReportFile(Console.Out);
            var info = new PrxSysInfoNet();
            // SQL authentication needs all five arguments. With exactly four, the username is
            // ignored and Windows authentication is used.
            bool sqlAuth = args.Length >= 5;
            Run(report, "DoSQLReporting", () => info.DoSQLReporting(report, args[0], args[1], sqlAuth ? 1 : 0, sqlAuth ? args[3] : "", sqlAuth ? args[4] : ""));
            Run(report, "DoIISReporting", () => info.DoIISReporting(report));
            // Without a third argument the thumbprint passed is null.
            Run(report, "DoCertificateReporting", () => info.DoCertificateReporting(report, args.Length > 2 ? args[2] : null));
            report.OutputMajorHeading("Possible Issues");
            report.PossibleIssues.ForEach(report.OutputMessage);
            return 0;
        }

        private static void Run(TextReportFile report, string name, Action job)
        {
            try
            {
                job();
            }
            catch (Exception ex)
            {
                report.OutputString("ERROR", $"{name} failed: {ex.Message}");
            }
        }
    }
}
