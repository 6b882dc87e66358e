/*
 * Holds a domain's NetBIOS and DNS names. DomainDiaplayName shows one name when the two match
 * exactly, and otherwise "CORP (corp.example.com)". DomainDNSName must not be null.
 */
using Proxy.Entity.Web;
using System;

namespace Proxy.Entity.Web
{
    public partial class DomainInfo : BrineLioBase
    {
        public string NetBIOSName { get; set; }
        /// <summary>
        /// Fully-qualified domain name (FQDN)
        /// </summary>
        public string DomainDNSName { get; set; }
        public string DomainDiaplayName { get { if(DomainDNSName.Equals(NetBIOSName)){return DomainDNSName;}else{return NetBIOSName + " (" + DomainDNSName + ")";} } }
        public string DomainType { get; set; }
    }
}
