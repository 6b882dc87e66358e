/*
 * Holds one master's details as plain auto-properties with no checks: host and master keys, users
 * and machine, protocol, port and encryption, input control and start time.
 */
using System;
using Proxy.Common.Enums;

namespace Proxy.Entity.Active
{
    /// <summary>A master (viewer) connected to an active host.</summary>
    public class Master : ProxySDKBase
    {
        public long Id { get; set; }
        public string HostKey { get; set; }
        public string MasterKey { get; set; }
        public string EncryptionDescription { get; set; }
        public string MasterUser { get; set; }
        public string IpAddress { get; set; }
        public string MachineName { get; set; }
        public string AuthenticatedUser { get; set; }
        public string Protocol { get; set; }
        public int Port { get; set; }
        public bool IsEncrypted { get; set; }
        public bool HasInputControl { get; set; }
        /// <summary>
        /// EnumService and UserCategory use the HostService and ProxyUserCategory enums, so their
        /// values are typed instead of raw integers.
        /// </summary>
        public HostService EnumService { get; set; }
        public DateTime StartTime { get; set; }
        public Guid ProcessId { get; set; }
        public string ApplicationName { get; set; }
        public ProxyUserCategory UserCategory { get; set; }
        public string SessionKey { get; set; }
        public string AuthPackageName { get; set; }
    }
}
