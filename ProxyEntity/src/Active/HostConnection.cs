/*
 * Holds one host connection's details as plain auto-properties with no checks: workstation and
 * host name, network endpoint and encryption, the connected, control and inbound flags, a status
 * number and the start time.
 */
using System;

namespace Proxy.Entity.Active
{
    /// <summary>A host agent's control connection to the gateway.</summary>
    public class HostConnection : ProxySDKBase
    {
        public long Id { get; set; }
        public Guid WorkstationId { get; set; }
        public string HostName { get; set; }
        public string EncryptionDescription { get; set; }
        public string IpAddress { get; set; }
        public string Protocol { get; set; }
        public int Port { get; set; }
        public bool IsEncrypted { get; set; }
        public bool IsConnected { get; set; }
        public bool IsControlConnection { get; set; }
        public bool IsInbound { get; set; }
        public long HostStatus { get; set; }
        public DateTime StartTime { get; set; }
        public int Transience { get; set; }
    }
}
