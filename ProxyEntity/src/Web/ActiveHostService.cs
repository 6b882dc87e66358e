/*
 * Holds one running service on a host for display, pairing raw fields with read-only properties
 * that format them on every read. ProtocolDisplay joins protocol and port, so "TCP" and 8080
 * become "TCP|8080", and EnumServiceDisplay and StartTimeDisplay (StartTime formatted with
 * DateTimeFormat) come from ProxyUtils.
 */
using Proxy.Common.Enums;
using Proxy.Common.Utils;
using Proxy.Entity.Web;
using System;

namespace Proxy.Entity.Web
{
    public class ActiveHostService : BrineLioBase
    {
        public long Id { get; set; }
        public string HostKey { get; set; }
        public string IpAddress { get; set; }
        public string EncryptionDescription { get; set; }
        public string Protocol { get; set; }
        public int Port { get; set; }
        public long InputControlid { get; set; }
        public string ProtocolDisplay { get { return Protocol + "|" + Port.ToString(); } }
        public bool IsEncrypted { get; set; }
        public HostService EnumService { get; set; }
        public string EnumServiceDisplay { get { return ProxyUtils.ServiceDisplay(this.EnumService); } }
        public DateTime StartTime { get; set; }
        public string DateTimeFormat { get; set; }
        public string StartTimeDisplay { get { return ProxyUtils.ToDateTimeString(this.StartTime, this.DateTimeFormat); } }
    }
}
