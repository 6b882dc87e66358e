/*
 * Sets up file logging, prints a banner, and turns the command line into a BundleSettingsMode and
 * a bundle context string. It then hands both to BundleSettings.Run. In installorupgrade mode, Run
 * decodes the context through InstallUtil and saves the resulting pairs under the HKLM bundle
 * registry path. In remove mode, it deletes that registry subtree. The process exit code is 0 only
 * when parsing succeeds and Run returns without throwing; every other path returns 1.
 */
using Proxy.Log;

using System;
using System.Reflection;

namespace ProxyBundleSettings
{
    internal class Program
    {
        private static int Main(string[] args)
        {
            // Starts as failure and becomes 0 only after Run returns, so any exception on the way
            // leaves the exit code at 1.
            int result = 1;
            BundleSettingsMode Mode = BundleSettingsMode.InstallOrUpgrade;

            // this is the bundle settings data to be saved
            string BundleContext = "";

            // initialize logging subsystem
            LogManager.InitializeFileLogger("ProxyBundleSettings");
            // The banner is printed before parsing, so it appears even when the command line is
            // rejected.
            Logo();

            try
            {
                // ParseCommandLine assigns its defaults before any check can throw, but both catch
                // blocks return, so Mode and BundleContext are only used after a successful parse.
                ParseCommandLine(args, out Mode, out BundleContext);
            }
            catch (ArgumentException e)
            {
                Console.WriteLine("");
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Error in command line: ");
                Console.WriteLine("");
                Console.WriteLine("\t{0}", e.Message);
                Console.ResetColor();

                LogManager.PrxLog.WriteError("ProxyBundleSettings fatal error: ArgumentException");
                LogManager.PrxLog.WriteException(e);

                Console.WriteLine("");
                // Usage is shown only for ArgumentException, which is what ParseCommandLine throws
                // for its own argument checks.
                Usage();
                return 1;
            }
            catch (Exception e)
            {
                Console.WriteLine("");
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Error in command line:");
                Console.WriteLine("");
                Console.WriteLine("\t{0}", e.Message);
                Console.WriteLine("");
                Console.WriteLine("Check log file for details.");
                Console.ResetColor();
                Console.WriteLine("");

                LogManager.PrxLog.WriteError("ProxyBundleSettings fatal error: Exception");
                LogManager.PrxLog.WriteException(e);

                Console.WriteLine("");
                return 1;
            }

            try
            {
                // Write leaves the line open, which is why the catch block starts with two
                // WriteLine calls; the enum prints by name, for example "Performing Remove".
                Console.Write("Performing {0}", Mode);
                BundleSettings runSettings = new BundleSettings(Mode, BundleContext);
                // In remove mode, DeleteBundleInfo catches its own exceptions and prints a
                // warning, so a failed delete still reaches result = 0.
                runSettings.Run();
                result = 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("");
                Console.WriteLine("");
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Error during execution: ");
                Console.WriteLine("");
                Console.WriteLine("\t{0}", e.Message);
                Exception inner = e.InnerException;
                // Walks the whole InnerException chain, so a wrapper with two nested levels prints
                // three messages in total.
                while (inner != null)
                {
                    Console.WriteLine();
                    Console.WriteLine("{0}", inner.Message);
                    inner = inner.InnerException;
                }
                Console.WriteLine("");
                Console.WriteLine("Check the log file for further details.");
                Console.ResetColor();
                Console.WriteLine("");

                LogManager.PrxLog.WriteException(e);

                Console.WriteLine("");
                result = 1;
            }

            return result;
        }

        /// <summary>
        /// Parses the command line arguments.
        /// </summary>
        /// <param name="Args">The arguments.</param>
        /// <param name="InstallMode">Type of the install.</param>
        /// <param name="BundleContext">The bundle context.</param>
        private static void ParseCommandLine(string[] Args,
                                                out BundleSettingsMode InstallMode,
                                                out string BundleContext)
        {

            // default value(s)
            InstallMode = BundleSettingsMode.InstallOrUpgrade;
            // Remove mode keeps this empty string, because only installorupgrade reads a second
            // argument.
            BundleContext = "";

            // need at least one parameter
            if (Args.Length < 1)
                throw new ArgumentException("Not enough arguments");

            // Only the first argument selects the mode, and the comparison is exact and
            // case-sensitive, so "Remove" is rejected as unknown.
            int index = 0;
            // Which kind of install, upgrade or remove.
            if (Args[index] == "installorupgrade")
                InstallMode = BundleSettingsMode.InstallOrUpgrade;
            else if (Args[index] == "remove")
                InstallMode = BundleSettingsMode.Remove;
            else
                throw new ArgumentException("Unknown command '" + Args[0] + "'");

            // install or upgrade needs a bundle context
            if (InstallMode == BundleSettingsMode.InstallOrUpgrade)
            {
                // The context must be exactly the second argument; any further arguments are
                // ignored in both modes.
                if (Args.Length >= 2)
                    BundleContext = Args[1];
                else
                    throw new ArgumentException("Missing bundlecontext parameter");
            }
        }

        /// <summary>
        /// Displays the banner with name and version.
        /// </summary>
        private static void Logo()
        {
            // just a convenience method, no assertions made
            string Copyright = "";
            object[] attr = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
            if ((attr != null) && (attr.Length > 0))
            {
                Copyright = ((AssemblyCopyrightAttribute)attr[0]).Copyright;
            }

            // utility version
            Version v = Assembly.GetExecutingAssembly().GetName().Version;
            string version = string.Format("{0}.{1}.{2}", v.Major, v.Minor, v.Revision);

            Console.WriteLine("{0} Version: {1}", Copyright, version);
            Console.WriteLine();
        }

        /// <summary>
        /// Displays the command line syntax.
        /// </summary>
        private static void Usage()
        {
            Console.WriteLine("Usage:");
            Console.WriteLine("");
            // bundlecontext is checked only for installorupgrade; ParseCommandLine ignores it for
            // remove.
            Console.WriteLine("ProxyBundleSettings <installorupgrade|remove> bundlecontext");
            Console.WriteLine("");
        }
    }
}
