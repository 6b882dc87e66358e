namespace Proxy.Entity.Security
{
    /// <summary>
    /// Collection class for Access Rights
    /// </summary>
    public class AccessRightCollecton : ProxyCollectionBase<AccessRight>
    {
        public AccessRightCollecton()
            : base()
        { }

        /// <summary>
        /// Copies the references into a new list, so the rights objects themselves are shared with
        /// inColl.
        /// </summary>
        public AccessRightCollecton(AccessRightCollecton inColl)
            : this()
        {
            this.AddRange(inColl);
        }
    }

    /// <summary>
    /// Collection class for Dependent Rights
    /// </summary>
    public class DependentRightCollecton : ProxyCollectionBase<DependentRight>
    {
        /// <summary>
        /// Rights that depend on a parent right.
        /// </summary>
        public DependentRightCollecton()
            : base()
        { }
    }
}
