/*
 * Holds an indexed address string with an accompanying Custom string.
 */
using System;
using Proxy.Common;

namespace Proxy.Entity.Web
{
    public class NetAddr : BrineLioBase
    {
        public int Index { get; set; }
        public String Addr { get; set; }
        public String Custom { get; set; }
    }
}
