namespace Proxy.Entity.Security
{
    /*********************************
      Defines Auto Recording Rights Collection
    *********************************/
    /// <summary>
    /// Collection for Auto Recording rights objects
    /// </summary>
    public class AutoRecordingRightsCollection : ProxyCollectionBase<AutoRecordingRights>
    {
        /// <summary>
        /// List of auto-recording rights.
        /// </summary>
        public AutoRecordingRightsCollection() : base() { }
    }
}
