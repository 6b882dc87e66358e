using System;

namespace Proxy.SDK
{
    /// <summary>A finished system information report of the gateway; Status 0 when it was written.</summary>
    public class ProxySysInfo
    {
        public int Status { get; set; }
        public string FileName { get; set; }
        public DateTime Created { get; set; }
    }
}
