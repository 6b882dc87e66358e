/*
 * Event data for status notices, pairing an integer activity value with an info string. Values are
 * fixed at construction, and the default form gives 0 and an empty string.
 */
using System;

namespace Proxy.Entity.Common
{
    public class ProxyHostStatusEventArgs : EventArgs
    {
        public int Activity { get; private set; }
        public string Info { get; private set; }

        public ProxyHostStatusEventArgs()
        {
            this.Activity = 0;
            this.Info = string.Empty;
        }

        public ProxyHostStatusEventArgs(int activity, string info)
        {
            this.Activity = activity;
            this.Info = info;
        }
    }
}
