/*
 * Groups detail rows under an optional header, with a flag for concurrent license mode.
 */
using Proxy.Common.Enums;

namespace Proxy.Entity.Web
{
    public class DetailDisplay : BrineLioBase
    {
        public bool DisplayHeader { get; set; }

        public bool IsConcurrentLicenseMode { get; set; }

        public string Header { get; set; }

        public string BtnDisplay { get; set; }

        public DetailDisplayItemCollection Items { get; set; }
    }
}
