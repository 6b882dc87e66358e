// Stand-in for WixToolset.BootstrapperApplicationApi (the WiX Burn engine's interface to a
// bootstrapper application). Only the members the installer wizard calls; the engine is a host
// program, so StandInEngine keeps the bundle's variables and chain and runs the planning callbacks,
// but installs nothing.
using System;
using System.Collections.Generic;
using System.IO;

namespace WixToolset.BootstrapperApplicationApi
{
    public enum RequestState { None, ForceAbsent, Absent, Cache, Present, ForcePresent, Repair }

    public enum RelationType { None, Detect, Upgrade, Addon, Patch, DependentAddon, DependentPatch, Update, ChainPackage }

    public enum LaunchAction { Unknown, Uninstall, Modify, Install }

    public interface IBootstrapperCommand
    {
        LaunchAction Action { get; }
        RelationType Relation { get; }
    }

    public interface IEngine
    {
        bool ContainsVariable(string name);
        string GetVariableString(string name);
        void SetVariableString(string name, string value, bool formatted);
        void Plan(LaunchAction action);
        void Quit(int exitCode);
    }

    public class PlanPackageBeginEventArgs : EventArgs
    {
        public PlanPackageBeginEventArgs(string packageId, RequestState recommendedState)
        {
            PackageId = packageId;
            RecommendedState = recommendedState;
            State = recommendedState;
        }

        public string PackageId { get; }
        public RequestState RecommendedState { get; }
        public RequestState State { get; set; }
    }

    public class StandInEngine : IEngine, IBootstrapperCommand
    {
        private readonly Dictionary<string, string> variables = new Dictionary<string, string>(StringComparer.Ordinal);
        private readonly List<string> chain;

        public StandInEngine(IEnumerable<string> chainPackageIds, LaunchAction action = LaunchAction.Install, RelationType relation = RelationType.None)
        {
            chain = new List<string>(chainPackageIds);
            Action = action;
            Relation = relation;
            // Burn's built-in variable; Debian marks a pending restart with this file.
            variables["RebootPending"] = File.Exists("/run/reboot-required") ? "1" : "0";
        }

        public LaunchAction Action { get; }
        public RelationType Relation { get; }
        public int? ExitCode { get; private set; }

        /// <summary>Last plan: each chain package and the state the application chose for it.</summary>
        public IList<KeyValuePair<string, RequestState>> PlannedPackages { get; } = new List<KeyValuePair<string, RequestState>>();

        public event EventHandler<PlanPackageBeginEventArgs> PlanPackageBegin;

        public bool ContainsVariable(string name) => variables.ContainsKey(name);

        public string GetVariableString(string name) =>
            variables.TryGetValue(name, out var value) ? value : throw new KeyNotFoundException("Bundle variable not set: " + name);

        public void SetVariableString(string name, string value, bool formatted) => variables[name] = value;

        /// <summary>Recommends Present for every package on install/modify and Absent on uninstall, then lets the application change each state.</summary>
        public void Plan(LaunchAction action)
        {
            PlannedPackages.Clear();
            foreach (string id in chain)
            {
                var args = new PlanPackageBeginEventArgs(id, action == LaunchAction.Uninstall ? RequestState.Absent : RequestState.Present);
                PlanPackageBegin?.Invoke(this, args);
                PlannedPackages.Add(new KeyValuePair<string, RequestState>(id, args.State));
            }
        }

        public void Quit(int exitCode) => ExitCode = exitCode;
    }
}
