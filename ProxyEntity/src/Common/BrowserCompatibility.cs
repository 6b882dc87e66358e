using System;

namespace Proxy.Entity.Common
{
    /// <summary>
    /// The browser compatibility panel: the browser found, whether it is supported and can start
    /// ClickOnce, and the notes shown with it (4: the Mac host download, 5: the iOS application);
    /// DisplayFieldset is "nodisplay" when no note is shown.
    /// </summary>
    [Serializable]
    public partial class BrowserCompatibility
    {
        public string ProductName { get; set; }
        public string BrandName { get; set; }
        public string BrowserName { get; set; }
        public string BrowserVersion { get; set; }
        public string BrowserOS { get; set; }
        public string BrowserPlatform { get; set; }
        public bool SupportedBrowser { get; set; }
        public string Message { get; set; }
        public bool ClickOnceReady { get; set; }
        public string ClearCacheUrl { get; set; }
        public string RemotePrintingUrl { get; set; }
        public bool DisplayNote4 { get; set; }
        public bool DisplayNote5 { get; set; }
        public string DisplayNote5Html { get; set; }
        public string DisplayFieldset { get; set; }
    }
}
