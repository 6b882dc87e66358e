/*
 * Holds one connected client's details as plain auto-properties with no checks or logic: identity
 * keys, user and machine, authentication, protocol, port, encryption and start time. Any value,
 * including null strings, can be set.
 */
using System;

namespace Proxy.Entity.Active
{
    /// <summary>A client application connected to the gateway.</summary>
    public class Client : ProxySDKBase
    {
        public long Id { get; set; }
        public string ApplicationName { get; set; }
        public string ClientKey { get; set; }
        public string EncryptionDescription { get; set; }
        public string ClientUser { get; set; }
        public string IpAddress { get; set; }
        public string MachineName { get; set; }
        public string AuthenticatedUser { get; set; }
        public string AuthenticationMethod { get; set; }
        public string Protocol { get; set; }
        public int Port { get; set; }
        public bool IsEncrypted { get; set; }
        public DateTime StartTime { get; set; }
        public Guid ProcessId { get; set; }
    }
}
