/*
 * Holds one recording's details as plain auto-properties with no checks: workstation, host, user,
 * session, output file, start time, relative stop time, its RecordingStatus value and who started
 * it.
 */
using System;
using Proxy.Common.Enums;

namespace Proxy.Entity.Active
{
    /// <summary>A recording in progress on the gateway.</summary>
    public class Recording : ProxySDKBase
    {
        public long Id { get; set; }
        public Guid WorkstationId { get; set; }
        public string HostKey { get; set; }
        public string WorkstationUser { get; set; }
        public Guid SessionKey { get; set; }
        public bool IsSessionBased { get; set; }
        public string RecordingFile { get; set; }
        public DateTime StartTime { get; set; }
        public double RelativeStopTime { get; set; }
        public RecordingStatus RecordingStatus { get; set; }
        public string StartedBy { get; set; }
        public string ExtensionTag { get; set; }
        public Guid ProcessId { get; set; }
    }
}
