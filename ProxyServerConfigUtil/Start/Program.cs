/*
 * Runs the check as a fixed sequence on one ConfigurationState. Phases 1 and 2 can end the run as
 * unsupported, and phases 3, 4 and 99 fill in the rest along with the findings text. Propose then
 * derives a second state, and ComputeChanges fills its change list by comparing it with the
 * current one. The changes run only after confirmation. Both states are also stored in
 * GlobalState. Exit codes are 0 for no changes, a declined prompt or all changes made; 1 for an
 * error or any failed change; and 2 for an unsupported setup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrxCertificateLib;
using Proxy.Log;

namespace ServerConfigCheck
{
    /// <summary>
    /// Console start of the server configuration check: collects and validates this server's
    /// configuration, prints the findings and proposed changes, and executes them when confirmed.
    /// Arguments: [new-fqdn] [/y]  (/y confirms without asking).
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            LogManager.InitializeFileLogger("ProxyServerConfigUtil");
            // /y matches in any letter case. Only the first argument not starting with "/" is
            // taken as the new fqdn; later ones are ignored.
            bool confirmed = args.Contains("/y", StringComparer.OrdinalIgnoreCase);
            string newFqdn = args.FirstOrDefault(a => !a.StartsWith("/"));
            try
            {
                ConfigurationState current = new ConfigurationState();
                GlobalState._currentConfiguration = current;
                // With ||, phase 2 runs only when phase 1 succeeded.
                if (!current.CollectPhase1_InstalledSoftware() || !current.CollectPhase2_DatabaseInforation())
                {
                    Console.WriteLine("Unsupported configuration:\n" + current.unsupportedConfigDetails);
                    return 2;
                }
                current.CollectPhase3_IISConfiguration();
                current.CollectPhase4_PIMDiscovery();
                current.CollectPhase99_ValidateConfiguration();
                Console.WriteLine("Server {0} (database {1} on {2}), site '{3}' ports {4}",
                    current.fqdn, current.SQLDatabaseDatabase, current.SQLDatabaseInstance, current.actualWebSite, current.actualWebSitePorts);
                Console.WriteLine("Findings:\n" + (current.explainConfigDetails ?? "none\n"));

                // A given fqdn goes through GlobalState.ValidateDNSName first. Without one,
                // Propose keeps the current fqdn.
                ConfigurationState proposed = Propose(current, newFqdn == null ? null : GlobalState.ValidateDNSName(newFqdn));
                // When ComputeChanges returns false, nothing is listed or run and the exit code is
                // 0.
                if (!proposed.ComputeChanges(current))
                {
                    Console.WriteLine("No changes are needed.");
                    return 0;
                }
                Console.WriteLine("Proposed changes:");
                foreach (ChangeRequest req in proposed.changeRequestList)
                    Console.WriteLine("  [{0}] {1}", req.TypeDescription, req);
                if (!confirmed)
                {
                    Console.Write("Execute these changes? [y/N] ");
                    // Closed input, where ReadLine gives null, counts as no. Any answer starting
                    // with y or Y, such as "yes", confirms.
                    confirmed = (Console.ReadLine() ?? "").Trim().StartsWith("y", StringComparison.OrdinalIgnoreCase);
                }
                return confirmed ? Execute(proposed.changeRequestList) : 0;
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteException(ex);
                Console.WriteLine("Error: " + ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// The proposed state: the URLs recomputed for fqdn (default: the current one) and the
        /// certificate to use, the longest valid one naming fqdn, else the one now in use.
        /// </summary>
        internal static ConfigurationState Propose(ConfigurationState current, string fqdn)
        {
            ConfigurationState proposed = current.ShallowCopy();
            proposed.fqdn = fqdn ?? current.fqdn;
            proposed.RecomputeRecommendedURLs();
            // The certificate is chosen in this order: among FindMatchingCertificates' results for
            // the fqdn, the one expiring last; else the first web binding that has a certificate;
            // else gwsCertInfo. If none exists it throws, which Main reports with exit code 1.
            proposed.newCertificateSelection = new CertificateUtils().FindMatchingCertificates(proposed.fqdn)
                .OrderByDescending(c => c.ExpirationDate).FirstOrDefault()
                ?? current.webBindings?.Select(b => b.cert).FirstOrDefault(c => c != null)
                ?? current.gwsCertInfo
                ?? throw new Exception("No certificate for " + proposed.fqdn + " is in the machine's personal store.");
            // The proposal is stored in GlobalState only after a certificate was found.
            GlobalState._proposedConfiguration = proposed;
            return proposed;
        }

        static int Execute(List<ChangeRequest> changes)
        {
            int failed = 0;
            // Only enabled requests run, each in its own try, so one failure does not stop the
            // changes after it.
            foreach (ChangeRequest req in changes.Where(c => c.enabled))
            {
                try
                {
                    req.ExecuteChange();
                    Console.WriteLine("  done: " + req);
                }
                catch (ChangeRequestWarning w)
                {
                    // A ChangeRequestWarning is printed but not counted, so it leaves the exit
                    // code at 0.
                    Console.WriteLine("  warning: " + w.Message.Trim());
                }
                catch (Exception ex)
                {
                    failed++;
                    LogManager.PrxLog.WriteException(ex);
                    Console.WriteLine("  FAILED: {0}: {1}", req, ex.Message);
                }
            }
            Console.WriteLine(failed == 0 ? "All changes were made." : failed + " change(s) failed.");
            return failed == 0 ? 0 : 1;
        }
    }
}
