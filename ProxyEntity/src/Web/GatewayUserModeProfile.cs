/*
 * Models a user mode profile for the web UI, converting between the service's stored values and
 * what an admin sees and edits. Bandwidth 200 and the stored -1 are treated as one no-limit value.
 * For Hextile images, ImageQualityValue and TranslateWriteImageType map stored percentages to bpp
 * and back. DescriptionDisplay builds a localized summary only for profile "0" with a Hextile or
 * JPEG image type. The Min, Max and step properties give slider limits, some of which depend on
 * ImageType.
 */
using System;
using System.Linq;
using Proxy.Common;
using Proxy.Common.Enums;
using static Proxy.Common.Resources.LocalizeManager;
using Proxy.Common.Utils;

namespace Proxy.Entity.Web
{
    public class GatewayUserModeProfile : BrineLioBase
    {
        /// <summary>
        /// Raw service value; -1 is the stored form that BandwidthLimit reports as 200.
        /// </summary>
        private int _bandwidthLimit; // default value from service
        private int _imageQuality;
        /// <summary>
        /// Exposes the raw field with no -1/200 conversion, so after BandwidthLimit is set to 200
        /// this reads -1.
        /// </summary>
        public int GatewayBandWidthLimit { get { return _bandwidthLimit; } set { _bandwidthLimit = value; } }

        // default value from service
        // 200 BandwidthLimit should also be NoLimit in service (There are service functions to convert)
        public int BandwidthLimit
        {
            get
            {
                if (_bandwidthLimit == -1)
                    return 200;

                return _bandwidthLimit;
            }
            set
            {
                // Writing 200 stores -1 and reading -1 returns 200, so the two forms stay inverse;
                // other values such as 150 pass through unchanged both ways.
                if (value == 200) 
                    _bandwidthLimit = -1;
                else
                    _bandwidthLimit = value;

            }
        }

        // Background polling frequency
        public int BgPollingFrequency { get; set; }


        // Capture
        public int CaptureFrequency { get; set; }

        public string Description { get; set; }
        public string BrowserLocale { get; set; }

        public string DescriptionDisplay
        {
            get
            {
                // ProfileId must be non-null, since Equals is called on it; other profile ids, and
                // profile "0" with other image types, just return Description.
                if (ProfileId.Equals("0"))
                {
                    // User Mode Profile: Custom: Non-Remote Session Defaults
                    if (ImageType == Proxy.Common.Enums.ImageType.Hextile)
                    {
                        // The default bandwidth limit is set to 200 KB/s on the service code, which
                        // on the Gateway will return a value "unlimited" and this is what the admin should see
                        return String.Format(Localize.LocalizeString("IDS_CUSTOM_HEXTILE_PROFILE_FMT", BrowserLocale),
                            Localize.LocalizeString("IDS_USERMODEPROFILE_DEFAULT_CUSTOM", BrowserLocale),
                        Localize.LocalizeString("IDS_IMAGETYPE_HEXTILE", BrowserLocale),
                        ImageQualityValue.ToString() + " bpp",
                            CaptureFrequency,
                            FpPollingFrequency,
                            BgPollingFrequency,
                            BandwidthLimit == 200 ? Proxy.Common.Utils.ProxyUtils.EncodeString( Localize.LocalizeString("IDS_BANDWIDTH_UNLIMITED", BrowserLocale)) :
                            BandwidthLimit.ToString() + " KB/sec");

                    }
                    else if (ImageType == Proxy.Common.Enums.ImageType.JPEG)
                    {
                        // The JPEG branch reuses the Hextile format key but shows the raw
                        // ImageQuality with "%" where Hextile shows ImageQualityValue in bpp; in
                        // both, 200 shows the encoded unlimited text and any other limit shows as,
                        // for example, "150 KB/sec".
                        return String.Format(Localize.LocalizeString("IDS_CUSTOM_HEXTILE_PROFILE_FMT", BrowserLocale),
                            Localize.LocalizeString("IDS_USERMODEPROFILE_DEFAULT_CUSTOM", BrowserLocale),
                        Localize.LocalizeString("IDS_IMAGETYPE_JPEG", BrowserLocale),
                        ImageQuality.ToString() + "%",
                            CaptureFrequency,
                            FpPollingFrequency,
                            BgPollingFrequency,
                            BandwidthLimit == 200 ? Proxy.Common.Utils.ProxyUtils.EncodeString(Localize.LocalizeString("IDS_BANDWIDTH_UNLIMITED", BrowserLocale)) :
                            BandwidthLimit.ToString() + " KB/sec");
                    }
                    else
                    {
                        return Description;
                    }
                }
                else
                {
                    return Description;
                }
            }
        }

        // Foreground polling frequency
        public int FpPollingFrequency { get; set; }
        public int ImageQuality
        {
            get { return _imageQuality; }
            set
            {
                _imageQuality = value;
            }
        }

        // Converts the service representation of Image Quality (percent)
        // to the displayed version (bpp)
        // the Image Qulity properties in the Web Entity; is always a % integer, only getter translates.
        public int ImageQualityValue
        {
            get
            {
                // translate Imagequality to bpp if hextile
                if (ImageType == Proxy.Common.Enums.ImageType.Hextile)
                {
                    switch (_imageQuality)
                    {
                        case 100: return 24;
                        case 88: return 21;
                        case 75: return 18;
                        case 63: return 15;
                        case 50: return 12;
                        case 38: return 9;
                        case 25: return 6;
                        default:
                            // Values outside the table are divided by 4 in integer arithmetic
                            // before Math.Round, so the result is truncated: 90 gives 22 and 99
                            // gives 24.
                            return (int)Math.Round((double)(_imageQuality / 4));
                    }
                }
                else
                {
                    // Non-Hextile types such as JPEG use the stored percentage unchanged.
                    return _imageQuality;
                }
            }
        }

        /// <summary>
        /// Reverses ImageQualityValue for the given image type without reading or changing this
        /// object's state. Table values round-trip, for example 18 bpp to 75 and back. Other values
        /// are multiplied by 4, so 10 becomes 40, which reads back as 10. A read value of 22, which
        /// comes from 90, writes back as 88 and then reads as 21.
        /// </summary>
        public int TranslateWriteImageType(Proxy.Common.Enums.ImageType imageType, int inVal)
        {
            if (imageType == Proxy.Common.Enums.ImageType.Hextile)
            {
                int v = inVal;
                switch (v)
                {
                    case 24: return 100;
                    case 21: return 88;
                    case 18: return 75;
                    case 15: return 63;
                    case 12: return 50;
                    case 9: return 38;
                    case 6: return 25;
                    default: return (int)Math.Round((double)(inVal * 4));
                }
            }
            else
            {
                return inVal;
            }
        }


        public Proxy.Common.Enums.ImageType ImageType { get; set; }
        public string ProfileId { get; set; }

        /// <summary>
        /// The bandwidth slider spans 20 to 200; the large step of 180 equals the whole span, and
        /// the top value 200 is the one stored as -1.
        /// </summary>
        public int MinBandwidthLimit { get { return 20; } }
        public int MaxBandwidthLimit { get { return 200; } }
        public int BandwidthLimitSmallStep { get { return 2; } }
        public int BandwidthLimitLargeStep { get { return 180; } }


        /// <summary>
        /// Polling and capture sliders span 1 to 10, with a large step of 9 that covers the full
        /// range.
        /// </summary>
        public int MinBgPollingFrequency { get { return 1; } }
        public int MaxBgPollingFrequency { get { return 10; } }
        public int BgPollingFrequencySmallStep { get { return 1; } }
        public int BgPollingFrequencyLargeStep { get { return 9; } }


        public int MinFpPollingFrequency { get { return 1; } }
        public int MaxFpPollingFrequency { get { return 10; } }
        public int FpPollingFrequencySmallStep { get { return 1; } }
        public int FpPollingFrequencyLargeStep { get { return 9; } }

        public int MinCaptureFrequency { get { return 1; } }
        public int MaxCaptureFrequency { get { return 10; } }
        public int CaptureFrequencySmallStep { get { return 1; } }
        public int CaptureFrequencyLargeStep { get { return 9; } }


        /// <summary>
        /// JPEG quality runs from 20 to 100 percent, and Hextile from 6 to 24 bpp.
        /// </summary>
        public int MinImageQuality
        {
            get
            {
                if (ImageType == Proxy.Common.Enums.ImageType.JPEG)
                    return 20;
                else
                    return 6;

            }
        }
        public int MaxImageQuality {
            get
            {
                if (ImageType == Proxy.Common.Enums.ImageType.JPEG)
                    return 100;
                else
                    return 24;
            }
        }
        /// <summary>
        /// A Hextile step of 3 from 6 visits 6, 9 and so on up to 24, which are exactly the bpp
        /// values in the ImageQualityValue table; each large step, 80 or 18, equals the whole
        /// range.
        /// </summary>
        public int ImageQualitySmallStep {
            get { 
                if (ImageType == Proxy.Common.Enums.ImageType.JPEG)
                    return 1;
                else
                    return 3;
            }
        }
        public int ImageQualityLargeStep
        {
            get
            {
                if (ImageType == Proxy.Common.Enums.ImageType.JPEG)
                    return 80;
                else
                    return 18;
            }
        }
    }
}
