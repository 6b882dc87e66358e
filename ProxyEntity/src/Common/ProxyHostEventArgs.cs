/*
 * Event data carrying one host key string; the parameterless constructor gives an empty string
 * instead of null.
 */
using System;

namespace Proxy.Entity.Common
{
    public class ProxyHostEventArgs : EventArgs
    {
        public string HostKey { get; private set; }

        public ProxyHostEventArgs()
        {
            this.HostKey = string.Empty;
        }

        public ProxyHostEventArgs(string hKey)
        {
            this.HostKey = hKey;
        }
    }
}
