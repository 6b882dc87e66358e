/*
 * Mutable record linking a user to a host: its own Guid and the host's, host type, last
 * connection, status and update, plus proxy user name and account name with domain.
 */
using System;
using Proxy.Common.Enums;
using System.ComponentModel.DataAnnotations;

namespace Proxy.Entity.Host
{
    public class User : ProxySDKBase
    {
        public Guid Id { get; set; }
        public Guid HostId { get; set; }
        public HostType HostType { get; set; }
        public DateTime LastConnect { get; set; }
        public LastHostStatus LastStatus { get; set; }
        public DateTime LastUpdate { get; set; }
        public string PrxUserName { get; set; }
        public string UserName { get; set; }
        public string UserDomain { get; set; }
    }
}
