/*
 * Describes one host connection for display. Callers set the raw fields, and read-only properties
 * format them as yes/no strings for the flags, a hex status, a formatted start time and a
 * composite host key. HostNameKeyExt builds on HostNameKey, which builds on ProtocolDisplay, so
 * changing either format also changes the disconnect link text.
 */
using Proxy.Common;
using Proxy.Common.Utils;
using System;

namespace Proxy.Entity.Web
{
    public class HostControlConnection : BrineLioBase
    {
        public long Id { get; set; }
        public Guid WorkstationId { get; set; }
        /// <summary>
        /// Joins name, protocol|port and address: host H over protocol P on port 80 at address A
        /// gives "H via P|80 at A".
        /// </summary>
        public string HostNameKey
        {
            get
            {
                return HostName + " via " + ProtocolDisplay + " at " + IpAddress;
            }
        }

        public string HostNameKeyExt
        {
            get
            {
                // Only the key text goes through ProxyUtils.EncodeString; the anchor markup is
                // appended as is, and the "B" format puts the GUID in braces.
                return ProxyUtils.EncodeString(HostNameKey) + " <a onclick=\"this.blur();\" href=\"javascript:DisconnectService('" + WorkstationId.ToString("B") + "')\">Disconnect</a>";
            }
        }

        public string HostName { get; set; }
        public string IpAddress { get; set; }
        public string Protocol { get; set; }
        public int Port { get; set; }
        public string ProtocolDisplay
        {
            get { return Protocol + "|" + Port; }
        }
        public bool IsEncrypted { get; set; }

        public bool IsControlConnection { get; set; }
        public string ControlConnectionDisplay { get { return IsControlConnection ? "Yes" : "No"; } }

        public bool IsConnected { get; set; }
        public string ConnectedDisplay { get { return IsConnected ? "Yes" : "No"; } }
        public bool IsInbound { get; set; }
        public string InboundDisplay { get { return IsInbound ? "Yes" : "No"; } }
        public long HostStatus { get; set; }
        /// <summary>
        /// Lowercase hex with no padding: a status of 255 becomes "0xff".
        /// </summary>
        public string HostStatusDisplay { get { return "0x" + HostStatus.ToString("x"); } }
        public int Transience { get; set; }
        public DateTime StartTime { get; set; }
        public string DateTimeFormat { get; set; }
        public string StartTimeDisplay { get { return ProxyUtils.ToDateTimeString(StartTime, DateTimeFormat); } }
    }
}
