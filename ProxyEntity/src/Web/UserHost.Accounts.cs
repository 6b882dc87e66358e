namespace Proxy.Entity.Web
{
    public partial class UserHost
    {
        /// <summary>The host takes its groups' permissions (PrxWorkstation.InheritPermissions).</summary>
        public bool InheritPermissions { get; set; }
    }
}
