/*
 * Describes one service running inside an active master connection, with raw fields and read-only
 * display properties recomputed on each read. ProtocolDisplay joins Protocol and Port as
 * "TCP|8080", and EnumServiceDisplay and StartTimeDisplay are formatted through ProxyUtils.
 */
using Proxy.Common.Enums;
using Proxy.Common.Utils;
using System;

namespace Proxy.Entity.Web
{
    public class ActiveMasterService : BrineLioBase
    {
        public long Id { get; set; }
        public string HostKey { get; set; }
        public string MasterKey { get; set; }
        public string IpAddress { get; set; }
        public string EncryptionDescription { get; set; }
        public string MasterUser { get; set; }
        public string MachineName { get; set; }
        public string AuthenticatedUser { get; set; }
        public string Protocol { get; set; }
        public int Port { get; set; }
        public string ProtocolDisplay { get { return Protocol + "|" + Port.ToString(); } }
        public bool IsEncrypted { get; set; }
        public bool HasInputControl { get; set; }
        /// <summary>
        /// Input control only applies to the RemoteDisplay service. Any other service gives an
        /// empty string; for RemoteDisplay, HasInputControl gives "Yes" or "No".
        /// </summary>
        public string InputControlDisplay { get { if (!this.EnumService.Equals(HostService.RemoteDisplay)) { return string.Empty; } if (!this.HasInputControl) { return "No"; } else { return "Yes"; } } }
        public HostService EnumService { get; set; }
        public string EnumServiceDisplay { get { return ProxyUtils.ServiceDisplay(this.EnumService); } }
        public DateTime StartTime { get; set; }
        public string DateTimeFormat { get; set; }
        public string StartTimeDisplay { get { return ProxyUtils.ToDateTimeString(this.StartTime, this.DateTimeFormat); } }
        public long MasterId { get; set; }
        public Guid ProcessId { get; set; }
    }
}
