/*
 * Records one audit event for a host: its type and time, alongside the host's identity, network
 * and version details. Only EventTimeDisplay is computed; every other member is a plain settable
 * value.
 */
using System;
using Proxy.Common.Enums;
using Proxy.Common.Utils;

namespace Proxy.Entity.Web
{
    public class UserAudit : BrineLioBase
    {
        public Guid HostId
        {
            get;
            set;
        }
        public Proxy.Common.Enums.EventType EventType
        {
            get;
            set;
        }
        /// <summary>
        /// Set independently of EventType rather than derived from it, so callers must keep the two
        /// consistent.
        /// </summary>
        public string EventTypeDisplay
        {
            get;
            set;
        }
        public DateTime EventTime
        {
            get;
            set;
        }
        /// <summary>
        /// The format that EventTimeDisplay passes to ProxyUtils.ToDateTimeString; set it before
        /// reading that property.
        /// </summary>
        public string DateTimeFormat
        {
            get;
            set;
        }

        public string EventTimeDisplay
        {
            get
            {
                // Formatted anew on each read, so changing EventTime or DateTimeFormat afterwards
                // changes the text returned.
                return ProxyUtils.ToDateTimeString(EventTime, DateTimeFormat);
            }
        }

        public string HostKey
        {
            get;
            set;
        }
        public string UserName
        {
            get;
            set;
        }
        public string StationName
        {
            get;
            set;
        }
        public string MachineName
        {
            get;
            set;
        }
        public string DNSName
        {
            get;
            set;
        }
        public string IpAddress
        {
            get;
            set;
        }
        public string LastKnownIpAddress
        {
            get;
            set;
        }
        public string Protocol
        {
            get;
            set;
        }
        public int Port
        {
            get;
            set;
        }
        public string SerialNumber
        {
            get;
            set;
        }
        /// <summary>
        /// Stored as a signed int, while HostVersion is held as text.
        /// </summary>
        public int HostCRC
        {
            get;
            set;
        }
        public string HostVersion
        {
            get;
            set;
        }
        public string OperatingSystem
        {
            get;
            set;
        }
        public string MacAddress
        {
            get;
            set;
        }
    }
}
