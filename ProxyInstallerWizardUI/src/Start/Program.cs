using System;
using System.Linq;
using Proxy.Log;
using WixToolset.BootstrapperApplicationApi;

namespace ProxyInstallerWizardUI
{
    public static class Program
    {
        /// <summary>The bundle's chain in install order (the bundle's own source is not in the tree; these are the package ids the model plans).</summary>
        public static readonly string[] BundleChain =
        {
            "NetfxForBootstrapper", "visualcredistribution_x86", "visualcredistribution_x64", "dotnetdesktopruntime_x64", "aspnetcoreruntime_x64",
            "sqlodbc", "sqlmsoledb", "sqlexpresscleaninstall", "sqlexpressupgradeinstall", "sqlexpresscumulativeupdate",
            "proxydbinstaller", "proxywcosfeatures", "proxywcosfeaturesgui", "proxygwsinstaller", "proxywcinstaller", "proxypiminstaller",
            "brinelioappsinstaller", "proxybundlesettings"
        };

        /// <summary>"-uninstall" starts in removal mode. Returns the exit code the wizard gave the engine.</summary>
        [STAThread]
        public static int Main(string[] args)
        {
            LogManager.InitializeFileLogger("ProxyInstallerWizardUI");
            bool uninstall = args.Any(a => a.TrimStart('-', '/').Equals("uninstall", StringComparison.OrdinalIgnoreCase));
            var engine = new StandInEngine(BundleChain, uninstall ? LaunchAction.Uninstall : LaunchAction.Install);
            return new ProxyGWSBundleApplication(engine).Run();
        }
    }
}
