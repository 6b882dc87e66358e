/*
 * Event data reporting a gateway connection test: a result code, error text, gateway protocol and
 * specifier, and an optional certificate error object. The default form reports code 0, empty
 * strings and a null certificate error.
 */
using System;
using Proxy.Entity.Web;

namespace Proxy.Entity.Common
{
    public class ProxyTestConnectionEventArgs : EventArgs
    {
        public int Hr { get; private set; }
        public string ErrorDescription { get; private set; }
        public string GatewayProtocol { get; private set; }
        public string GatewaySpecifier { get; private set; }
        public ProxyCertError CertError { get; private set; }

        public ProxyTestConnectionEventArgs()
        {
            this.Hr = 0;
            this.ErrorDescription = string.Empty;
            this.GatewayProtocol = string.Empty;
            this.GatewaySpecifier = string.Empty;
            this.CertError = null;
        }

        /// <summary>
        /// Positional order is protocol, specifier, code, description, certificate error, which
        /// differs from the property order, so callers must follow this list.
        /// </summary>
        public ProxyTestConnectionEventArgs(string gwyProt, string gwySpecifier, int hr, string errDesc, ProxyCertError certError)
        {
            this.Hr = hr;
            this.ErrorDescription = errDesc;
            this.GatewayProtocol = gwyProt;
            this.GatewaySpecifier = gwySpecifier;
            this.CertError = certError;
        }
    }
}
