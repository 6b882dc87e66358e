using System;
using Proxy.Common.Enums;

namespace Proxy.Entity.Active
{
    /// <summary>A user counted against the concurrent-user licence.</summary>
    public class ConcurrentUser : ProxySDKBase
    {
        public long Id { get; set; }
        public Guid? WorkstationId { get; set; }
        public int LicenseCount { get; set; }
        public DateTime StartTime { get; set; }
        public string AuthenticatedUser { get; set; }
        public ProxyUserCategory UserCategory { get; set; }
        public string IpAddress { get; set; }
        /// <summary>Comma-separated ids of the user's active masters.</summary>
        public string MasterIdList { get; set; }
        /// <summary>Comma-separated ids of the user's client connections.</summary>
        public string ClientIdList { get; set; }
    }
}
