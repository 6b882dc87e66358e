namespace Proxy.Entity.Security
{
    /// <summary>
    /// Collection of Rights on "workstation host" object
    /// </summary>
    public class WksHostRightsCollection : ProxyCollectionBase<WksHostRights>
    {
        /// <summary>
        /// Starts empty; it holds only WksHostRights.
        /// </summary>
        public WksHostRightsCollection()
            : base()
        {
        }
    }
}
