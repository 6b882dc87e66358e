namespace Proxy.Entity.Security
{
    /// <summary>
    /// Derived Entity class for Access Right
    /// Includes Dependent Right collection
    /// </summary>
    public class AccessRight : AccessRightBase
    {
        /// <summary>
        /// Rights tied to this one. May be null if never assigned.
        /// </summary>
        public DependentRightCollecton DependentRights { get; set; }
    }
}
