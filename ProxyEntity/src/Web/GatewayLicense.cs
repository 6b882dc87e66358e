namespace Proxy.Entity.Web
{
    /// <summary>The gateway's licence as the console shows it: ProxyLicense plus the counts and features of the gateway's licence model.</summary>
    public partial class GatewayLicense : ProxyLicense
    {
        public string MaxConcurrentSubAdmins { get; set; }
        public string MaxConcurrentGlobalUsers { get; set; }
        public string MaxConcurrentPersonalUsers { get; set; }
        public string CurrentConcurrentSubAdmins { get; set; }
        public string CurrentConcurrentGlobalUsers { get; set; }
        public string CurrentManagedHostsMobile { get; set; }
        public bool RecordingSupported { get; set; }
        public bool AutoRecordingSupported { get; set; }
        public bool RemoteTerminalSupported { get; set; }
        public bool RemoteManagementSupported { get; set; }
    }
}
