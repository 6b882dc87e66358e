/*
 * Flat, mutable record of one workstation host covering identity, naming and addressing, protocol
 * and port, version and operating system, status flags, transient recording fields,
 * terminal-services client details and the logged-in user. Every property is a plain get/set with
 * no checks or logic.
 */
using System;
using Proxy.Common.Enums;
using System.ComponentModel.DataAnnotations;

namespace Proxy.Entity.Host
{
    public class Workstation : ProxySDKBase
    {
        public Guid WorkstationId { get; set; }
        public HostType HostType { get; set; }
        /// <summary>
        /// DateTime is not nullable, so an unset time reads as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime LastConnect { get; set; }
        public LastHostStatus LastStatus { get; set; }
        public DateTime LastUpdate { get; set; }
        public string HostKey { get; set; }
        public string DisplayName { get; set; }
        public string StationName { get; set; }
        public string MachineName { get; set; }
        public string DNSName { get; set; }
        public string IpAddress { get; set; }
        /// <summary>
        /// Kept apart from IpAddress; nothing here keeps the two in step.
        /// </summary>
        public string LastKnownIpAddress { get; set; }
        public string Protocol { get; set; }
        public int Port { get; set; }
        public string SerialNumber { get; set; }
        public int HostCRC { get; set; }
        public string HostVersion { get; set; }
        public string OperatingSystem { get; set; }
        public string MacAddress { get; set; }
        public int HostCaps { get; set; }
        public UInt32 GpxFlags { get; set; }
        public Int64 TrialExp { get; set; }
        public Int64 SessionId { get; set; }
        public bool IsKnownGateway { get; set; }
        public bool IsManaged { get; set; }
        public bool IsRunning { get; set; }
        public bool IsSharedSecret { get; set; }
        public bool LastStatusIsControlConnection { get; set; }
        public int Transience { get; set; }
        public string TransientRecordingId { get; set; }
        public string TSClientIpAddress { get; set; }
        public string TSClientName { get; set; }
        public string LoggedInUser { get; set; }
        /// <summary>
        /// The auto-property keeps the caller's array reference, so later changes to that array
        /// show through here.
        /// </summary>
        public Byte[] ExtensionTags { get; set; }
        public Byte[] CertError { get; set; }
        /// <summary>
        /// Nullable, so null is a state of its own beside Guid.Empty and checks must handle both.
        /// </summary>
        public Guid? EffectiveSecurityId { get; set; }
    }
}
