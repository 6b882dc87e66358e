// Stand-in for the Mac host daemon (Phd): a plain server for the PhdService calls the host
// agent's services make. It keeps what it is told (agent, settings contexts, grants, states) and
// answers from it.
using System;
using System.Collections.Concurrent;
using System.Json;
using System.Threading.Tasks;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Phd;

namespace PhdStandIn
{
    public class PhdDaemon : PhdService.PhdServiceBase
    {
        public readonly ConcurrentDictionary<string, string> Contexts = new ConcurrentDictionary<string, string>();
        public readonly BlockingCollection<PermissionToConnectMessage> Grants = new BlockingCollection<PermissionToConnectMessage>();
        public readonly TaskCompletionSource<bool> Exit = new TaskCompletionSource<bool>();
        public AgentRegistration ActiveAgent { get; private set; }
        public int TerminatedFor { get; private set; }
        public bool Suspended { get; private set; }
        public int Resends { get; private set; }
        public TestGatewayMessage GatewayTest { get; private set; }
        public StatusReportingMessage LastStatus { get; set; } = new StatusReportingMessage();

        static Task<T> Done<T>(T t) { return Task.FromResult(t); }
        string Settings(string context) { string s; return Contexts.TryGetValue(context, out s) ? s : "{}"; }

        public override Task<HResult> SetActiveAgent(AgentRegistration r, ServerCallContext c) { ActiveAgent = r; return Done(new HResult()); }
        public override Task<HResult> TerminateConnection(HResult r, ServerCallContext c) { TerminatedFor = r.Scode; return Done(new HResult()); }
        public override Task<Empty> PermissionToConnectGranted(PermissionToConnectMessage m, ServerCallContext c) { Grants.Add(m); return Done(new Empty()); }
        public override Task<SettingsJson> GetSettingsJson(SettingsContextClientMessage m, ServerCallContext c) { return Done(new SettingsJson { Settings = Settings(m.Context) }); }
        public override Task<Empty> PutSettingsJson(SettingsContextClientMessage m, ServerCallContext c) { Contexts[m.Context] = m.Settings; return Done(new Empty()); }
        public override Task<BoolValue> LoadSettingsContext(SettingsContextClientMessage m, ServerCallContext c) { return Done(new BoolValue { Value = Contexts.TryAdd(m.Context, m.Settings) }); }
        public override Task<Empty> UnloadSettingsContext(SettingsContextClientMessage m, ServerCallContext c) { string s; Contexts.TryRemove(m.Context, out s); return Done(new Empty()); }
        public override Task<StringValue> GetStationNameEvaluated(StringValue m, ServerCallContext c) { return Done(new StringValue { Value = Environment.ExpandEnvironmentVariables(m.Value) }); }
        public override Task<Empty> ResendHostStatusToGateways(Empty m, ServerCallContext c) { Resends++; return Done(m); }
        public override Task<Empty> SystemSuspend(Empty m, ServerCallContext c) { Suspended = true; return Done(m); }
        public override Task<Empty> SystemResume(Empty m, ServerCallContext c) { Suspended = false; return Done(m); }
        public override Task<Empty> TestGateway(TestGatewayMessage m, ServerCallContext c) { GatewayTest = m; return Done(new Empty()); }
        public override Task<Empty> CancelTestGateway(Empty m, ServerCallContext c) { GatewayTest = null; return Done(m); }
        public override Task<StatusReportingMessage> LastStatusReportingProgress(SettingsContextClientMessage m, ServerCallContext c) { return Done(LastStatus); }
        public override Task<Empty> ExitHost(Empty m, ServerCallContext c) { Exit.TrySetResult(true); return Done(m); }

        /// <summary>The context's session parameters are the like-named keys of its settings JSON.</summary>
        public override Task<SessionParameters> GetSessionParameters(SettingsContextClientMessage m, ServerCallContext c)
        {
            var o = (JsonObject)JsonValue.Parse(Settings(m.Context));
            Func<string, string> get = k => o.ContainsKey(k) ? (string)o[k] : "";
            return Done(new SessionParameters { Protocol = get("Protocol"), Station = get("Station"), Gateway = get("Gateway"), WorkstationID = get("WorkstationID"), HostPIN = get("HostPIN") });
        }

        public static Server Serve(int port, PhdDaemon daemon, PhClsStandIn clipboard)
        {
            var server = new Server
            {
                Services = { PhdService.BindService(daemon), PhClsService.BindService(clipboard) },
                Ports = { new ServerPort("127.0.0.1", port, ServerCredentials.Insecure) },
            };
            server.Start();
            return server;
        }

        /// <summary>Phd.exe [port (50550)]: serves until ExitHost or Ctrl+C.</summary>
        public static void Main(string[] args)
        {
            var daemon = new PhdDaemon();
            Server server = Serve(args.Length > 0 ? int.Parse(args[0]) : 50550, daemon, new PhClsStandIn());
            Console.WriteLine("Phd stand-in serving on 127.0.0.1:{0}", System.Linq.Enumerable.First(server.Ports).BoundPort);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; daemon.Exit.TrySetResult(true); };
            daemon.Exit.Task.Wait();
            server.ShutdownAsync().Wait();
        }
    }
}
