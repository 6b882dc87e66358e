/*
 * Event data pairing an integer result code with a message; the parameterless form gives code 0
 * and an empty message instead of null.
 */
using System;

namespace Proxy.Entity.Common
{
    public class ProxyEventArgs : EventArgs
    {
        public int Hr { get; private set; }
        public string Msg { get; private set; }

        public ProxyEventArgs()
        {
            this.Hr = 0;
            this.Msg = string.Empty;
        }

        public ProxyEventArgs(int hr, string msg)
        {
            this.Hr = hr;
            this.Msg = msg;
        }
    }
}
