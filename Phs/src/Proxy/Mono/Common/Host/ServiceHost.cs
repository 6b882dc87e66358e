/*
 * Runs one host agent. The constructor builds the three hosted services around the host. Start
 * then opens the channel to the daemon, starts a loopback gRPC server for those services,
 * registers as the active agent and loads settings. The services reach the daemon through Channel
 * and the UI through HostUI, while status updates and settings reloads go out as events. Main
 * wires the host to a console UI and runs until Ctrl+C.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using Phd;
using Phs;
using Proxy.Mono.Host.PhSettings;

namespace Proxy.Mono.Common.Host
{
    /// <summary>
    /// Hosts the Mac host agent's gRPC services (PhsService, PhaService, PhClaService) and holds the
    /// channel to the host daemon, on which the services call PhdService and PhClsService.
    /// </summary>
    public class ServiceHost
    {
        /// <summary>
        /// The counter is shared across instances, so each host in the process gets a distinct Id
        /// starting at 1.
        /// </summary>
        static int ids_;
        Server server_;

        public ServiceHost(IHostUI HostUI)
        {
            Id = Interlocked.Increment(ref ids_);
            this.HostUI = HostUI;
            // The services are built before Start runs, so they can't use Channel or Socket until
            // it has.
            ClipboardServices = new ClipboardServices(this);
            Phs = new PhsHostedService(this);
            Pha = new PhaHostedService(this);
            PhCla = new PhClaHostedService(this);
        }

        public int Id { get; private set; }
        /// <summary>Where this host serves, "127.0.0.1:port"; the daemon calls the agent back there.</summary>
        public string Socket { get; private set; }
        public Channel Channel { get; private set; }
        public IHostUI HostUI { get; private set; }
        public ClipboardServices ClipboardServices { get; private set; }
        public PhsHostedService Phs { get; private set; }
        public PhaHostedService Pha { get; private set; }
        public PhClaHostedService PhCla { get; private set; }
        public bool Sharing { get { return Pha.sharing_ == HostSharingState.Sharing; } }

        public event EventHandler StatusUpdated;
        public event EventHandler<int> SettingsChanged;

        public void NotifyStatusUpdate() { StatusUpdated?.Invoke(this, EventArgs.Empty); }

        public void NotifySettingsChanged(int DispID)
        {
            // SettingsChanged fires after the reload finishes, even when the reload failed,
            // because the continuation runs either way.
            LoadSettings().ContinueWith(t => SettingsChanged?.Invoke(this, DispID));
        }

        async Task LoadSettings()
        {
            SettingsJson json = await Pha.GetSettingsJson("");
            // A null reply leaves the current settings in place.
            if (json != null)
                Settings.Instance.Load(json.Settings);
        }

        /// <summary>Serves on 127.0.0.1:Port (0 picks a free port) and registers with the daemon at PhdTarget.</summary>
        public async Task Start(string PhdTarget, int Port)
        {
            // The channel is created before the server starts so services can call the daemon as
            // soon as requests arrive.
            Channel = new Channel(PhdTarget, ChannelCredentials.Insecure);
            server_ = new Server
            {
                Services =
                {
                    PhsService.BindService(new PhsServiceImpl(Phs)),
                    PhaService.BindService(new PhaServiceImpl(Pha)),
                    PhClaService.BindService(new PhClaServiceImpl(PhCla)),
                },
                Ports = { new ServerPort("127.0.0.1", Port, ServerCredentials.Insecure) },
            };
            server_.Start();
            // The port is read after Start, so a Port of 0 reports the port actually bound. Socket
            // must be set before registering, since the daemon calls back there.
            Socket = "127.0.0.1:" + server_.Ports.First().BoundPort;
            await Pha.SetActiveAgent();
            await LoadSettings();
        }

        public async Task Stop()
        {
            await server_.ShutdownAsync();
            await Channel.ShutdownAsync();
        }

        /// <summary>Phs.exe [port (50551)] [host daemon address (127.0.0.1:50550)]</summary>
        public static void Main(string[] args)
        {
            Trace.Listeners.Add(new ConsoleTraceListener());
            var host = new ServiceHost(new ConsoleHostUI());
            string phd = args.Length > 1 ? args[1] : "127.0.0.1:50550";
            host.Start(phd, args.Length > 0 ? int.Parse(args[0]) : 50551).Wait();
            Console.WriteLine("Phs[{0}] serving on {1}, host daemon at {2}; Ctrl+C stops", host.Id, host.Socket, phd);
            var exit = new ManualResetEvent(false);
            // Cancelling the default Ctrl+C handling keeps the process alive, so Stop still runs
            // after the wait ends.
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; exit.Set(); };
            exit.WaitOne();
            host.Stop().Wait();
        }
    }
}
