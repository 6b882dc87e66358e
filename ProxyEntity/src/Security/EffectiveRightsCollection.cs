namespace Proxy.Entity.Security
{
    /// <summary>
    /// Collection of Rights on "host" object
    /// </summary>
    public class EffectiveRightsCollection : ProxyCollectionBase<EffectiveRights>
    {
        /// <summary>
        /// Starts empty; the same type serves both host and session effective rights.
        /// </summary>
        public EffectiveRightsCollection()
            : base()
        {
        }
    }
}
