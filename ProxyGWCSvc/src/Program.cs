/*
 * Chooses how the companion service runs. With no arguments, it hands a PrxGWC wrapping a new
 * ServiceManager to the service control manager. With -debug, in any case, it runs the same start
 * and stop as a console session that ends when Enter is pressed. Any other first argument exits
 * without starting anything.
 */
namespace Proxy.GWCSvc
{
    using System;
    using System.ServiceProcess;

    /// <summary>
    /// Main entry point of the application.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Entry point of the gateway companion service.
        /// </summary>
        static void Main(string[] args)
        {
            var mgr = new ServiceManager();

            if (args.Length > 0)
            {
                if (args[0].Equals("-debug", StringComparison.CurrentCultureIgnoreCase))
                {
                    mgr.StartOperation();
                    Console.WriteLine("Debug session has started. Click enter to exit.");
                    Console.ReadLine();
                    mgr.StopOperation();
                }
            }
            else
            {
                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[]
                                    {new PrxGWC(mgr)};
                ServiceBase.Run(ServicesToRun);
            }


        }
    }
}
