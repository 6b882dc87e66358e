using ProxyHelperManaged;
using Proxy.Log;
using Microsoft.Win32;

using System;
using System.Collections.Generic;

namespace ProxyBundleSettings
{
    public enum BundleSettingsMode
    {
        InstallOrUpgrade = 0,
        Remove
    }

    /// <summary>
    /// Carries one command from parsing to the registry work; the mode decides whether the context
    /// is decoded and saved or the saved data is deleted.
    /// </summary>
    public class BundleSettings
    {
        private string bundleContext;
        private BundleSettingsMode mode;

        public BundleSettings(BundleSettingsMode Mode, string BundleContext)
        {
            // In remove mode the context is empty and never read.
            this.mode = Mode;
            this.bundleContext = BundleContext;
        }

        /// <summary>
        /// Runs the specified command request.
        /// </summary>
        public void Run()
        {
            InstallUtil installUtil;
            switch (this.mode)
            {
                case BundleSettingsMode.InstallOrUpgrade:
                    // create a new object
                    installUtil = new InstallUtil();

                    LogManager.PrxLog.WriteInfo("BundleSettings::Run::InstallorUpgrade got InstallUtil object");

                    // Count is read on the next line, so a null result would throw here, before
                    // the null check in WriteBundleInfo is reached.
                    Dictionary<string, string> outBundle = installUtil.DecodeBundleContext(bundleContext);

                    LogManager.PrxLog.WriteInfo("BundleSettings::Run::InstallorUpgrade bundleProperties has {0} pairs", outBundle.Count);

                    // write it to the registry
                    WriteBundleInfo(outBundle);

                    LogManager.PrxLog.WriteInfo("BundleSettings::Run::InstallorUpgrade WriteBundleInfo complete");
                    break;
                // An undefined mode value matches no case and Run returns without doing anything.
                case BundleSettingsMode.Remove:
                    LogManager.PrxLog.WriteInfo("BundleSettings::Run::Remove calling DeleteBundleInfo");
                    // Delete the subkeys containing bundle information.
                    DeleteBundleInfo();
                    break;
            }
        }

        /// <summary>
        /// Writes the bundle properties to the registry.
        /// </summary>
        /// <param name="BundleProperties">The bundle properties.</param>
        private void WriteBundleInfo(Dictionary<string, string> BundleProperties)
        {
            // create a new object
            InstallUtil installUtil = new InstallUtil();

            // ensure we have some data to write
            if (null == BundleProperties)
                return;

            // write out the info to HKLM.
            installUtil.SavePersistentData(CommonHelper.REGKEY_SOFTWARE_PROXYV10_HKLM
                + @"\" + CommonHelper.PROXYV10_BUNDLE_REG_PATH,
                BundleProperties);
        }

        /// <summary>
        /// Deletes the subkeys containing bundle information.
        /// </summary>
        private void DeleteBundleInfo()
        {
            // A missing key or denied access only prints a warning, so remove mode still reports
            // success and exits with 0.
            try
            {
                // delete all subkeys and subtrees
                Registry.LocalMachine.DeleteSubKeyTree(CommonHelper.REGKEY_SOFTWARE_PROXYV10_HKLM
                    + @"\" + CommonHelper.PROXYV10_BUNDLE_REG_PATH);
            }
            catch (Exception e)
            {
                // Run is entered after a Write with no newline, so this line ends the "Performing"
                // text first.
                Console.WriteLine();
                Console.WriteLine("Warning - exception during delete: {0}", e.Message);
            }
        }
    }
}
