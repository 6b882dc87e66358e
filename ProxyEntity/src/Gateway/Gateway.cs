/*
 * Mutable record describing one gateway by Guid, names, IP address, protocol, RunAs value and
 * version, with no checks on any value.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Proxy.Entity.Gateway
{
    public class Gateway : ProxySDKBase
    {
        public Guid GatewayId { get; set; }
        public string DisplayName { get; set; }
        public string ServerName { get; set; }
        public string IpAddress { get; set; }
        public string Protocol { get; set; }
        public string RunAs { get; set; }
        public string GatewayVersion { get; set; }
    }
}
