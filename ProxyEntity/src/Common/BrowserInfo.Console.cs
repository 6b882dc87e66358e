using System;
using System.Web;

namespace Proxy.Entity.Common
{
    /// <summary>
    /// The console's browser: built from the current request (User-Agent, X-ClickOnceSupport,
    /// cookies) with the ClickOnce extension the page's script found; without a request, a browser
    /// of no known kind.
    /// </summary>
    public partial class BrowserInfo
    {
        public BrowserInfo()
            : this(null, null, false, true) { }

        public BrowserInfo(bool isMobileDevice, bool browserHasClickOnceExtension)
            : this(HttpContext.Current?.Request.UserAgent, HttpContext.Current?.Request.Headers["X-ClickOnceSupport"], isMobileDevice,
                  HttpContext.Current?.Request.Browser?.Cookies ?? true)
        {
            BrowserHasClickOnceExtension = browserHasClickOnceExtension;
            string ua = HttpContext.Current?.Request.UserAgent ?? string.Empty;
            // The master's embedded page is the Windows web browser control, which reports itself as IE 7.
            IsEmbeddedBrowserInMaster = ua.Contains("MSIE 7.0") && ua.Contains("Trident/");
        }

        public bool BrowserHasClickOnceExtension { get; private set; }

        public bool IsEmbeddedBrowserInMaster { get; private set; }

        /// <summary>The Mac, iOS and Android masters are native applications the console can start.</summary>
        public bool MacOrMobileNativeMasterSupported
        {
            get { return BrowserOSType == "mac" || BrowserOSType == "ios" || BrowserOSType == "android"; }
        }

        /// <summary>Exports are files the browser downloads: any supported browser.</summary>
        public bool SupportCSVExport { get { return SupportedBrowser(); } }

        public bool SupportXlsxExport { get { return SupportedBrowser(); } }

        /// <summary>
        /// The panel for the console: ClickOnce as the page found it, the client's address and
        /// time offset, and the notes for this platform (3: Mac master, 4: Mac host, 5: iOS
        /// master, 7: iOS host, 8: Android host); their links are the caller's.
        /// </summary>
        public BrowserCompatibility BrowserCompatibility(string productName, string brandName, string clientAddress, TimeSpan? localTimeOffset)
        {
            BrowserCompatibility compat = BrowserCompatibility(false, BrowserHasClickOnceExtension, productName, brandName, false);
            compat.ClientAddress = clientAddress;
            compat.LocalTimeOffset = localTimeOffset;
            compat.DisplayNote3 = BrowserOSType == "mac";
            compat.DisplayNote7 = BrowserOSType == "ios";
            compat.DisplayNote8 = BrowserOSType == "android";
            if (compat.DisplayNote3 || compat.DisplayNote7 || compat.DisplayNote8)
                compat.DisplayFieldset = string.Empty;
            return compat;
        }
    }

    public partial class BrowserCompatibility
    {
        public string ClientAddress { get; set; }
        public TimeSpan? LocalTimeOffset { get; set; }
        public bool DisplayNote3 { get; set; }
        public string DisplayNote3Link { get; set; }
        public string DisplayNote4LinkARM64 { get; set; }
        public string DisplayNote5Link { get; set; }
        public bool DisplayNote7 { get; set; }
        public string DisplayNote7Link { get; set; }
        public bool DisplayNote8 { get; set; }
        public string DisplayNote8Link { get; set; }
    }
}
