/*
 * Holds a gateway account together with its station and address. AccountNameEscaped runs
 * AccountName through ProxyUtils.EscapeString on each read. AccountTypeString and AccountType are
 * set separately, and no code here links them.
 */
using Proxy.Common.Enums;
using Proxy.Common.Utils;
using System;

namespace Proxy.Entity.Web
{
    public partial class GatewayAccount : BrineLioBase
    {
        public string AccountId { get; set; }
        public string AccountSid { get; set; }
        public string AccountName { get; set; }
        public string AccountNameEscaped { get { return ProxyUtils.EscapeString(AccountName); } }

        public Guid? HostId { get; set; }
        public string StationName { get; set; }
        public string IPAddress { get; set; }

        public string AccountTypeString { get; set; }
        public UserAccountType AccountType { get; set; }
    }
}
