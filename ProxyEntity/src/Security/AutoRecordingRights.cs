using System.Security.AccessControl;

namespace Proxy.Entity.Security
{
    /*********************************
      Defines Auto Recording Rights
      with "user rights" values
    *********************************/

    /// <summary>
    /// Rights Entity class for Auto Recording.
    /// </summary>
    public class AutoRecordingRights : SecurityRights
    {
        /// <summary>
        /// A new entry, marked for adding by the base class.
        /// </summary>
        public AutoRecordingRights() : base() { }

        /// <summary>
        /// Wraps an existing entry. DataState is left at its default.
        /// </summary>
        public AutoRecordingRights(CommonAce ca) : base(ca) { }

    }
}
