/*
 * Mutable record of one recorded session: its Guid with the gateway, host and workstation that
 * produced it, the user, the recording file and its byte size, start time, duration as a double,
 * who started it, file-type version and extension tag, with no logic in any member.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Proxy.Entity
{
    public class Session : ProxySDKBase
    {
        public Guid SessionId { get; set; }
        public Guid GatewayId { get; set; }
        public string HostKey { get; set; }
        public Guid WorkstationId { get; set; }
        public string WorkstationUser { get; set; }
        public string RecordingFile { get; set; }
        public long SizeBytes { get; set; }
        public DateTime StartTime { get; set; }
        public double Duration { get; set; }
        public string StartedBy { get; set; }
        public long FileTypeVersion { get; set; }
        public string ExtensionTag { get; set; }
    }
}
