/*
 * Holds one client connection record whose times are stored as Windows file times and shown as
 * local text. A constructor fixes LocalTimeOffset and DateTimeFormat, which have private setters.
 * Each display property converts with DateTime.FromFileTimeUtc, adds the offset, and formats the
 * result through ProxyUtils.
 */
using Proxy.Common.Enums;
using Proxy.Common.Utils;
using System;
using System.Security.Principal;

namespace Proxy.Entity.Web
{
    public partial class ProxyConnectionData : BrineLioBase
    {
        /// <summary>
        /// Uses a zero offset, so displayed times stay in UTC, and an empty format string.
        /// </summary>
        public ProxyConnectionData()
        {
            this.LocalTimeOffset = new TimeSpan();
            this.DateTimeFormat = string.Empty;
        }

        public ProxyConnectionData( TimeSpan localTimeOffset, string dateTimeFormat )
        {
            this.LocalTimeOffset = localTimeOffset;
            this.DateTimeFormat = dateTimeFormat;
        }

        public TimeSpan LocalTimeOffset { get; private set; }
        public string DateTimeFormat { get; private set; }
 
        public string ClientWksId { get; set; }
        public string ClientAppId { get; set; }
        public string ClientAddress { get; set; }
        public string ClientUser { get; set; }
        public long BeginTime { get; set; }
        public string BeginTimeDisplay { get { return ProxyUtils.ToDateTimeString(DateTime.FromFileTimeUtc(this.BeginTime).Add(this.LocalTimeOffset), this.DateTimeFormat); } }
        public long AuthTime { get; set; }
        public long EndTime { get; set; }
        /// <summary>
        /// An EndTime of -1 shows as an empty string. Any other value is converted, so 0 shows
        /// 1601-01-01 shifted by the offset.
        /// </summary>
        public string EndTimeDisplay { get { if (-1 != this.EndTime) { return ProxyUtils.ToDateTimeString(DateTime.FromFileTimeUtc(this.EndTime).Add(this.LocalTimeOffset), this.DateTimeFormat); } else { return string.Empty; } } }
        public bool ConnectionStatus { get; set; }
        public string ApplicationName { get; set; }
        
        public int TotalCount { get; set; }
    }
}
