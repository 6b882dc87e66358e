/*
 * Holds one logged proxy event for display: client and host identities, an event type, and times
 * stored as Windows file times. LocalTimeOffset and DateTimeFormat are fixed by a constructor and
 * used by every time display. Each one converts with DateTime.FromFileTimeUtc and adds the offset
 * before ProxyUtils formats it. The user and station displays merge two names into one when they
 * match.
 */
using Proxy.Common;
using Proxy.Common.Enums;
using Proxy.Common.Utils;
using System;

namespace Proxy.Entity.Web
{
    public partial class ProxyEventData : BrineLioBase
    {
        public ProxyEventData()
        {
            this.LocalTimeOffset = new TimeSpan();
            this.DateTimeFormat = string.Empty;
        }

        public ProxyEventData(TimeSpan localTimeOffset, string dateTimeFormat)
        {
            this.LocalTimeOffset = localTimeOffset;
            this.DateTimeFormat = dateTimeFormat;
        }

        public Guid EventId { get; set; }
        public string ClientWksId { get; set; }
        public string ClientAppId { get; set; }
        public string ClientAddress { get; set; }
        public string ClientUser { get; set; }
        /// <summary>
        /// MasterUser and ClientUser are compared ignoring case, so "admin" and "ADMIN" show
        /// "admin", while "admin" and "bob" show "admin(bob)". MasterUser must not be null.
        /// </summary>
        public string UserDisplay { get { if (this.MasterUser.Equals(this.ClientUser,StringComparison.CurrentCultureIgnoreCase)) { return this.MasterUser; } else { return this.MasterUser + "(" + this.ClientUser + ")"; } } }
        public Guid ProcessId { get; set; }
        public long StartTime { get; set; }
        public TimeSpan LocalTimeOffset { get; private set; }
        public string DateTimeFormat { get; private set; }
        public string StartTimeDisplay { get { return ProxyUtils.ToDateTimeString(DateTime.FromFileTimeUtc(this.StartTime).Add(this.LocalTimeOffset), this.DateTimeFormat); } }
        public long ConnectTime { get; set; }
        /// <summary>
        /// ConnectTime and EndTime use -1 for a time not yet reached and then show an empty string.
        /// StartTime has no such check and is always converted.
        /// </summary>
        public string ConnectTimeDisplay { get { if (-1 != this.ConnectTime) { return ProxyUtils.ToDateTimeString(DateTime.FromFileTimeUtc(this.ConnectTime).Add(this.LocalTimeOffset), this.DateTimeFormat); } else { return string.Empty; } } }
        public long EndTime { get; set; }
        public string EndTimeDisplay { get { if (-1 != this.EndTime) { return ProxyUtils.ToDateTimeString(DateTime.FromFileTimeUtc(this.EndTime).Add(this.LocalTimeOffset), this.DateTimeFormat); } else { return string.Empty; } } }
        public long Duration { get; set; }
        public string MasterUser { get; set; }
        public bool ConnectionStatus { get; set; }
        public HostService EventType { get; set; }
        public string EventTypeDisplay { get { return ProxyUtils.ServiceDisplay(this.EventType); } }
        public string StationName { get; set; }
        /// <summary>
        /// Works like UserDisplay with MachineName first: "PC7" and "pc7" show "PC7", and different
        /// names show "PC7(HALL)". MachineName must not be null.
        /// </summary>
        public string StationNameDisplay { get { if (this.MachineName.Equals(this.StationName, StringComparison.CurrentCultureIgnoreCase)) { return this.MachineName; } else { return this.MachineName + "(" + this.StationName + ")"; } } }
        public Guid HostId { get; set; }
        public string MachineName { get; set; }
        public string Protocol { get; set; }
        public string Port { get; set; }
        /// <summary>
        /// Port is a string here; when it is null or empty only Protocol is shown, and otherwise
        /// the result is "TCP|8080".
        /// </summary>
        public string ProtocolDisplay { get { if (string.IsNullOrEmpty(this.Port)) { return this.Protocol; } else { return this.Protocol + "|" + this.Port; } } }
        public string HostIpAddress { get; set; }
        public int TotalCount { get; set; }
        public ProxyUserCategory ProxyUserCategory { get; set; }
        public string UserCategoryDisplay { get { return GetUserCategoryDisplay(this.ProxyUserCategory); } }
    }
}
