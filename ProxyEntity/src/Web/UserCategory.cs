/*
 * Associates a user name with a ProxyUserCategory and an optional workstation GUID, as plain data
 * only.
 */
using Proxy.Common;
using Proxy.Common.Enums;
using System;

namespace Proxy.Entity.Web
{
    public class UserCategory : BrineLioBase
    {
        public string UserName { get; set; }
        public ProxyUserCategory ProxyUserCategory { get; set; }
        public Guid? WorkstationId { get; set; }
    }
}
