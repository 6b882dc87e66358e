/*
 * Holds one active session recording for display: the host, workstation user, client, starter and
 * recording file. Times are DateTime values formatted through ProxyUtils with DateTimeFormat,
 * while RecordingStatus, ResultHash and AdjustRecording are carried exactly as set.
 */
using Proxy.Common.Enums;
using Proxy.Common.Utils;
using System;

namespace Proxy.Entity.Web
{
    public partial class ActiveRecording : BrineLioBase
    {
        public long Id { get; set; }
        public string HostKey { get; set; }
        public string StationName { get; set; }
        public string HostIpAddress { get; set; }
        public string WorkstationUser { get; set; }
        public string ClientIpAddress { get; set; }
        public string ApplicationName { get; set; }
        public string StartedBy { get; set; }
        public Guid SessionKey { get; set; }
        public string RecordingFile { get; set; }
        public DateTime StartTime { get; set; }
        public string DateTimeFormat { get; set; }
        public string StartTimeDisplay { get { return ProxyUtils.ToDateTimeString(this.StartTime, this.DateTimeFormat); } }
        public int RelativeStopTime { get; set; }
        public int NewRelativeStopTime { get; set; }
        /// <summary>
        /// The stop time shown is StartTime plus NewRelativeStopTime minutes; RelativeStopTime is
        /// not used. For example, a 10:00 start with NewRelativeStopTime of 90 displays as 11:30 in
        /// DateTimeFormat.
        /// </summary>
        public string RelativeStopTimeDisplay { get { return ProxyUtils.ToDateTimeString(this.StartTime.AddMinutes(this.NewRelativeStopTime), this.DateTimeFormat); } }
        public RecordingStatus RecordingStatus { get; set; }
        public string ExtensionTag { get; set; }
        public long ResultHash { get; set; }
        public string AdjustRecording { get; set; }
    }
}
