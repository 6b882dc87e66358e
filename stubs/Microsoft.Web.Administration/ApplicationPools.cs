// Stand-in for IIS (Microsoft.Web.Administration): application pools as kept in the stand-in's
// applicationHost.config, with their run state in the attribute "state".
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    /// <summary>
    /// Pools read and write their attributes in the configuration XML, including their run state.
    /// In IIS, State and Start act on the running pool through the process activation service, and
    /// no state is stored in applicationHost.config. Here State is the "state" attribute, which
    /// defaults from autoStart, and Start writes that attribute and commits through the manager.
    /// </summary>
    public enum ObjectState { Starting = 0, Started = 1, Stopping = 2, Stopped = 3, Unknown = 4 }

    public enum ManagedPipelineMode { Integrated = 0, Classic = 1 }

    public enum ProcessModelIdentityType { LocalSystem = 0, LocalService = 1, NetworkService = 2, SpecificUser = 3, ApplicationPoolIdentity = 4 }

    public class ApplicationPoolCollection : ConfigurationElementCollectionBase<ApplicationPool>
    {
        private readonly ServerManager _manager;

        internal ApplicationPoolCollection(XElement xml, ServerManager manager) : base(xml, "add")
        {
            _manager = manager;
        }

        internal override ApplicationPool Wrap(XElement item) => new ApplicationPool(item, _manager);

        public ApplicationPool this[string name] => this.FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
    }

    public class ApplicationPool : ConfigurationElement
    {
        private readonly ServerManager _manager;

        internal ApplicationPool(XElement xml, ServerManager manager) : base(xml)
        {
            _manager = manager;
        }

        public string Name => Text("name");

        public bool AutoStart => (bool)(GetAttributeValue("autoStart") ?? true);

        public bool Enable32BitAppOnWin64 => (bool)(GetAttributeValue("enable32BitAppOnWin64") ?? false);

        public string ManagedRuntimeVersion => Text("managedRuntimeVersion", "v4.0");

        public ManagedPipelineMode ManagedPipelineMode => Enum("managedPipelineMode", ManagedPipelineMode.Integrated);

        public ObjectState State => Enum("state", AutoStart ? ObjectState.Started : ObjectState.Stopped);

        public ApplicationPoolProcessModel ProcessModel => new ApplicationPoolProcessModel(Child("processModel"));

        public ApplicationPoolRecycling Recycling => new ApplicationPoolRecycling(Child("recycling"));

        /// <summary>Starts the pool at once (no CommitChanges needed), as IIS does.</summary>
        public ObjectState Start()
        {
            Xml.SetAttributeValue("state", ObjectState.Started.ToString());
            _manager.CommitChanges();
            return State;
        }
    }

    public class ApplicationPoolProcessModel : ConfigurationElement
    {
        internal ApplicationPoolProcessModel(XElement xml) : base(xml) { }

        public ProcessModelIdentityType IdentityType => Enum("identityType", ProcessModelIdentityType.ApplicationPoolIdentity);

        public string UserName => Text("userName", "");

        public TimeSpan IdleTimeout => TimeSpan.Parse(Text("idleTimeout", "00:20:00"), CultureInfo.InvariantCulture);
    }

    public class ApplicationPoolRecycling : ConfigurationElement
    {
        internal ApplicationPoolRecycling(XElement xml) : base(xml) { }

        public ApplicationPoolPeriodicRestart PeriodicRestart => new ApplicationPoolPeriodicRestart(Child("periodicRestart"));
    }

    public class ApplicationPoolPeriodicRestart : ConfigurationElement
    {
        internal ApplicationPoolPeriodicRestart(XElement xml) : base(xml) { }

        public TimeSpan Time => TimeSpan.Parse(Text("time", "1.05:00:00"), CultureInfo.InvariantCulture);
    }
}
