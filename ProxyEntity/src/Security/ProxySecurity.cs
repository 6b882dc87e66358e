namespace Proxy.Entity.Security
{
    /// <summary>
    /// Base class for ProxySecurity within several entities
    /// </summary>
    public abstract class ProxySecurity : ProxyBase
    {
        #region Properties

        /// <summary>
        /// Highest access mask this object may grant.
        /// </summary>
        public int MaxAccess { get; set; }

        #endregion

        protected ProxySecurity()
            : base() { }
    }
}
