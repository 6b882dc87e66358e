/*
 * Holds SQL Server distribution constants and the two eligibility checks ProcessPackagePlan
 * consults; both checks return false for every input, so those SQL Express packages always stay
 * None.
 */
using System;

namespace ProxyInstallerWizardUI
{
    public class ProxySQLExpressManagement
    {
        public const int SQLDistributionMajorVersion = 15;
        public const int SQLDistributionBuildNumber = 2000;
        public const string SQLDistributionDescription = "Microsoft SQL Server 2019 (RTM build 2000)";

        public static bool IsSqlEligibleForVersionUpgrade(string SqlServerAndInstance, Version instVersion)
        {
            return false;
        }

        public static bool IsSqlEligibleForCumulativeUpdate(string SqlServerAndInstance, Version instVersion, string instDescription)
        {
            return false;
        }
    }
}
