namespace Proxy.Entity.Web
{
    /// <summary>A master connection on an active host, as the masters dashboard grid shows it.</summary>
    public class ActiveHost : ActiveMaster
    {
        public bool IsOperationModeHosted { get; set; }
    }

    public class ActiveHostCollection : ProxyCollectionBase<ActiveHost> { }
}
