/*
 * Classifies a browser from its User-Agent once, in the constructor. ParseBrowser and ParseOS fill
 * the read-only properties by trying regular expressions in a fixed order, and the mobile and
 * ClickOnce flags are then derived from the OS result. The other methods only read those
 * properties. SupportedBrowser checks cookies and browser type, and BrowserCompatibility combines
 * that result with the caller's ClickOnce flags into the object a page shows, choosing the message
 * and which notes to display.
 */
using System;
using System.Text.RegularExpressions;

namespace Proxy.Entity.Common
{
    /// <summary>
    /// The client browser as its User-Agent describes it. BrowserType is ie, edge, chrome,
    /// firefox, safari, opera or other; BrowserOSType is win, mac, ios, android, linux or other.
    /// ClickOnce is Windows only: the .NET tokens Internet Explorer puts in its User-Agent
    /// (".NET CLR 3.5", ".NET4.0C/E") or the versions the X-ClickOnceSupport header lists say
    /// which runtimes can start it.
    /// </summary>
    [Serializable]
    public partial class BrowserInfo
    {
        public BrowserInfo(string userAgent, string clickOnceSupport, bool isMobileDevice, bool cookies)
        {
            // Null inputs become empty strings, so Contains and Regex.Match never receive null.
            string ua = userAgent ?? string.Empty;
            string co = clickOnceSupport ?? string.Empty;
            CookiesEnabled = cookies;
            ParseBrowser(ua);
            ParseOS(ua);
            // ParseOS has to run first, because IsMobile and the ClickOnce flags read
            // BrowserOSType.
            IsMobile = isMobileDevice || ua.Contains("Mobi") || BrowserOSType == "ios" || BrowserOSType == "android";
            bool win = BrowserOSType == "win";
            ClickOnce3Enabled = win && (ua.Contains(".NET CLR 3.5") || co.Contains("3.5"));
            // "4." accepts any listed 4.x runtime; for example, a header of "3.5, 4.8" on Windows
            // turns on both flags.
            ClickOnce4Enabled = win && (ua.Contains(".NET4.0C") || ua.Contains(".NET4.0E") || co.Contains("4."));
        }

        public string BrowserType { get; private set; }
        public string BrowserName { get; private set; }
        public string BrowserVersionStr { get; private set; }
        public int BrowserMajorVersion { get; private set; }
        public string BrowserOSType { get; private set; }
        public string BrowserOS { get; private set; }
        public string BrowserPlatform { get; private set; }
        /// <summary>5 (2000/XP), 6 (Vista), 7, 8 (8 and 8.1), 10; 0 when not Windows.</summary>
        public int WindowsOSVersion { get; private set; }
        public int MacMajorVersion { get; private set; }
        public int MacMinorVersion { get; private set; }
        public bool IsMobile { get; private set; }
        public bool CookiesEnabled { get; private set; }
        public bool ClickOnce3Enabled { get; private set; }
        public bool ClickOnce4Enabled { get; private set; }

        public string UnSuportedBrowserWarning
        {
            // Trim drops the trailing space when the version is empty, giving "Unknown" rather
            // than "Unknown ".
            get { return string.Format("Your browser ({0}) is not supported.", (BrowserName + " " + BrowserVersionStr).Trim()); }
        }

        public string ClickOnceWarning
        {
            get { return "ClickOnce is not enabled in this browser, so remote sessions cannot be started from it."; }
        }

        /// <summary>Cookies on and Internet Explorer 11, Edge, Chrome, Firefox or Safari.</summary>
        public bool SupportedBrowser()
        {
            if (!CookiesEnabled)
                return false;
            switch (BrowserType)
            {
                // Only Internet Explorer is gated by version: IE 10 fails and IE 11 passes. Opera
                // and other types always fail.
                case "ie": return BrowserMajorVersion >= 11;
                case "edge": case "chrome": case "firefox": case "safari": return true;
                default: return false;
            }
        }

        /// <summary>Firefox on Windows, when the site turns ClickOnce for Firefox on.</summary>
        public bool FirefoxClickonceReady(bool firefoxClickonceSupport)
        {
            return firefoxClickonceSupport && BrowserType == "firefox" && BrowserOSType == "win";
        }

        public BrowserCompatibility BrowserCompatibility(bool clickOnce3Ready, bool clickOnce4Ready, string productName, string brandName, bool firefoxClickonceSupport)
        {
            bool supported = SupportedBrowser();
            // ClickOnceReady is true when the User-Agent or header shows a runtime, when the
            // caller reports one, or when Firefox on Windows has the site option turned on.
            var compat = new BrowserCompatibility
            {
                ProductName = productName,
                BrandName = brandName,
                BrowserName = BrowserName,
                BrowserVersion = BrowserVersionStr,
                BrowserOS = BrowserOS,
                BrowserPlatform = BrowserPlatform,
                SupportedBrowser = supported,
                ClickOnceReady = ClickOnce3Enabled || ClickOnce4Enabled || clickOnce3Ready || clickOnce4Ready || FirefoxClickonceReady(firefoxClickonceSupport),
                DisplayNote4 = BrowserOSType == "mac" && (BrowserType == "safari" || BrowserType == "chrome"),
                DisplayNote5 = BrowserOSType == "ios"
            };
            // The unsupported warning wins. A supported browser gets the ClickOnce warning only on
            // non-mobile Windows with no ClickOnce route, and an empty message otherwise.
            compat.Message = !supported ? UnSuportedBrowserWarning
                : (BrowserOSType == "win" && !IsMobile && !compat.ClickOnceReady ? ClickOnceWarning : string.Empty);
            // "nodisplay" hides the fieldset unless one of the two notes applies.
            compat.DisplayFieldset = compat.DisplayNote4 || compat.DisplayNote5 ? string.Empty : "nodisplay";
            return compat;
        }

        private void ParseBrowser(string ua)
        {
            Match m;
            // Order matters: Edge and Opera User-Agents also carry Chrome/ and Safari/, and
            // Chrome's carries Safari/, so each is tested before the browser it resembles. Safari
            // is recognised only by its Version/ token. For example, "Chrome/99.0 Safari/537.36
            // Edg/99.1" is classed as edge with version 99.1.
            if ((m = Regex.Match(ua, @"\b(?:Edge|Edg|EdgA|EdgiOS)/([\d.]+)")).Success)
                SetBrowser("edge", "Microsoft Edge", m);
            else if ((m = Regex.Match(ua, @"\bOPR/([\d.]+)|\bOpera[/ ]([\d.]+)")).Success)
                SetBrowser("opera", "Opera", m);
            else if ((m = Regex.Match(ua, @"\b(?:Firefox|FxiOS)/([\d.]+)")).Success)
                SetBrowser("firefox", "Firefox", m);
            else if ((m = Regex.Match(ua, @"\b(?:Chrome|CriOS)/([\d.]+)")).Success)
                SetBrowser("chrome", "Chrome", m);
            else if ((m = Regex.Match(ua, @"\bMSIE ([\d.]+)|\bTrident/.*\brv:([\d.]+)")).Success)
                SetBrowser("ie", "Internet Explorer", m);
            else if (ua.Contains("Safari/") && (m = Regex.Match(ua, @"\bVersion/([\d.]+)")).Success)
                SetBrowser("safari", "Safari", m);
            else
                SetBrowser("other", "Unknown", Match.Empty);
        }

        private void SetBrowser(string type, string name, Match m)
        {
            BrowserType = type;
            BrowserName = name;
            // Patterns with two alternatives capture the version in group 1 or group 2:
            // "Trident/7.0; rv:11.0" fills group 2 with 11.0. Match.Empty has neither group, which
            // leaves an empty string.
            BrowserVersionStr = m.Groups[1].Success ? m.Groups[1].Value : (m.Groups[2].Success ? m.Groups[2].Value : string.Empty);
            int major;
            // TryParse leaves 0 when the first part is empty or not a number, so an unknown
            // browser has major version 0.
            int.TryParse(BrowserVersionStr.Split('.')[0], out major);
            BrowserMajorVersion = major;
        }

        private void ParseOS(string ua)
        {
            Match m;
            // iOS is tested before Mac because iPhone and iPad User-Agents also contain Mac OS X,
            // and Android before Linux because Android's contains Linux.
            if ((m = Regex.Match(ua, @"\b(iPhone|iPad|iPod)\b")).Success)
            {
                Match v = Regex.Match(ua, @"\bOS (\d+)_(\d+)");
                // "OS 16_1" gives "iOS 16.1", and the platform is the matched device name, such as
                // iPad.
                SetOS("ios", v.Success ? "iOS " + v.Groups[1].Value + "." + v.Groups[2].Value : "iOS", m.Groups[1].Value);
            }
            else if ((m = Regex.Match(ua, @"\bAndroid ?([\d.]*)")).Success)
                SetOS("android", ("Android " + m.Groups[1].Value).Trim(), "Android");
            else if ((m = Regex.Match(ua, @"\bWindows NT (\d+)\.(\d+)")).Success)
            {
                string nt = m.Groups[1].Value + "." + m.Groups[2].Value;
                string name;
                switch (nt)
                {
                    case "5.0": WindowsOSVersion = 5; name = "2000"; break;
                    case "5.1": case "5.2": WindowsOSVersion = 5; name = "XP"; break;
                    case "6.0": WindowsOSVersion = 6; name = "Vista"; break;
                    case "6.1": WindowsOSVersion = 7; name = "7"; break;
                    case "6.2": WindowsOSVersion = 8; name = "8"; break;
                    case "6.3": WindowsOSVersion = 8; name = "8.1"; break;
                    // Other NT versions keep only the major number: "Windows NT 10.0" gives
                    // WindowsOSVersion 10 and "Windows 10".
                    default: WindowsOSVersion = int.Parse(m.Groups[1].Value); name = m.Groups[1].Value; break;
                }
                SetOS("win", "Windows " + name, Regex.IsMatch(ua, @"Win64|WOW64|x64") ? "Win64" : "Win32");
            }
            else if (ua.Contains("Macintosh") || ua.Contains("Mac OS X"))
            {
                // Underscores and dots are both accepted: "Mac OS X 10_15_7" gives 10 and 15,
                // named "Mac OS X 10.15". Without a match, both numbers stay 0.
                m = Regex.Match(ua, @"Mac OS X (\d+)[._](\d+)");
                if (m.Success)
                {
                    MacMajorVersion = int.Parse(m.Groups[1].Value);
                    MacMinorVersion = int.Parse(m.Groups[2].Value);
                }
                SetOS("mac", m.Success ? "Mac OS X " + MacMajorVersion + "." + MacMinorVersion : "Mac OS X", "MacIntel");
            }
            else if (ua.Contains("Linux") || ua.Contains("X11"))
                SetOS("linux", "Linux", ua.Contains("x86_64") ? "Linux x86_64" : "Linux");
            else
                SetOS("other", "Unknown", "Unknown");
        }

        private void SetOS(string type, string os, string platform)
        {
            BrowserOSType = type;
            BrowserOS = os;
            BrowserPlatform = platform;
        }
    }
}
