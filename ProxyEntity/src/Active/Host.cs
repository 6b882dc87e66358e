using System;
using Proxy.Common.Enums;

namespace Proxy.Entity.Active
{
    /// <summary>A host with a live session on the gateway.</summary>
    public class Host : ProxySDKBase
    {
        public long Id { get; set; }
        public string HostKey { get; set; }
        public string EncryptionDescription { get; set; }
        public string IpAddress { get; set; }
        public string Protocol { get; set; }
        public bool IsEncrypted { get; set; }
        /// <summary>Id of the master holding input control.</summary>
        public long InputControlId { get; set; }
        public HostService EnumService { get; set; }
        public DateTime StartTime { get; set; }
    }
}
