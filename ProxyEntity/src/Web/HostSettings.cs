/*
 * Defines the in-memory models for host settings that web pages show and edit. A common base gives
 * every setting an Id, name, group, edit state and browser locale, and subclasses add a typed
 * Value such as a string, secure string, bool, int, enum or bit mask. Most subclasses pair that
 * raw Value with read-only properties that test it and Display properties that turn it into text
 * through LocalizeManager for BrowserLocale, so BrowserLocale must be set before those are read.
 * The user-mode profile, protocol descriptor and encryption item also convert between stored and
 * presented forms: a bandwidth sentinel, bits-per-pixel versus percentage quality, comma-separated
 * restriction lists and two-character cipher codes. Dropdown item lists are built lazily and
 * cached per instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using Proxy.Common;
using Proxy.Common.Enums;
using Proxy.Common.Resources;
using Proxy.Common.Utils;

namespace Proxy.Entity.Web
{
    /// <summary>
    /// Encapsulates a persisted host data setting.
    /// </summary>
    public abstract class HostSettingItemBase 
    {
        /// <summary>
        /// Each new setting gets a fresh random Id and starts in the Normal state. Subclass
        /// constructors run after this one and fill in the name, group, value and locale.
        /// </summary>
        protected HostSettingItemBase()
        {
            Id = Guid.NewGuid();
            Status = DataState.Normal;
        }

        #region Properties

        public Guid Id
        {
            get;
            set;
        }

        /// <summary>
        /// Get/Set the host setting name.
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Get/Set the host setting group (category).
        /// </summary>
        public HostSettingGroup Group
        {
            get;
            set;
        }

        /// <summary>
        /// Get/set the Normal/Edit/Delete state of this setting.
        /// </summary>
        public DataState Status
        {
            get;
            set;
        }

        /// <summary>
        /// Get/Set the browser locale.
        /// </summary>
        /// <remarks>
        /// Necessary to provide localized strings to display
        /// in the request grid.
        /// </remarks>
        public string BrowserLocale
        {
            get;
            set;
        }
        #endregion
    }

    /// <summary>
    /// Encapsulates a persisted string host setting.
    /// </summary>
    public class HostStringSettingItem : HostSettingItemBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The setting name string identifier.</param>
        /// <param name="group">The setting logical group the setting is contained by.</param>
        /// <param name="value">The setting value.</param>
        public HostStringSettingItem(string name, HostSettingGroup group, string value)
        {
            Name = name;
            this.Group = group;
            this.Value = value;
        }

        #region Properties
        public string Value
        {
            get;
            set;
        }

        /// <summary>
        /// Recomputed from Value through ProxyUtils.EncodeString on every read. It has no setter,
        /// so it always follows the current Value.
        /// </summary>
        public string EncodedValue
        {
            get 
            { 
                return ProxyUtils.EncodeString(Value); 
            }
        }
        #endregion
    }

    /// <summary>
    /// Encapsulates a persisted secure string (password) host setting.
    /// </summary>
    public class HostSecureStringSettingItem : HostSettingItemBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The setting name string identifier.</param>
        /// <param name="group">The setting logical group the setting is contained by.</param>
        public HostSecureStringSettingItem(string name, HostSettingGroup group)
        {
            // The secret is not passed to the constructor. ValueSet stays false and InternalValue
            // stays unassigned until SetValue is called.
            Name = name;
            this.Group = group;
            ValueSet = false;
        }

        #region Methods
        /// <summary>
        /// Copies the plain string into a new SecureString one character at a time, then marks the
        /// setting as set. value must be non-null because ToCharArray is called on it. Each call
        /// replaces InternalValue with a new SecureString rather than appending to the previous
        /// one.
        /// </summary>
        public void SetValue(string value)
        {
            SecureString secureValue = new SecureString();
            foreach (char c in value.ToCharArray())
            {
                secureValue.AppendChar(c);
            }
            InternalValue = secureValue;
            ValueSet = true;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Holds the secret between SetValue and reads of Value. It is only assigned by SetValue,
        /// so it has no content while ValueSet is false.
        /// </summary>
        private SecureString InternalValue
        {
            get;
            set;
        }

        /// <summary>
        /// Decodes InternalValue into an ordinary string on every read. Check ValueSet first,
        /// because before SetValue there is nothing to decode.
        /// </summary>
        public string Value
        {
            get 
            {
                return ReadSecureStringValue(); 
            }
        }

        /// <summary>
        /// Copies the SecureString into an unmanaged BSTR, builds a managed string from it, then
        /// zeroes and frees the BSTR so the plain-text copy in unmanaged memory does not outlive
        /// the call. The returned managed string is an ordinary string like any other.
        /// </summary>
        private string ReadSecureStringValue()
        {
            IntPtr stringContents = IntPtr.Zero;
           
            stringContents = Marshal.SecureStringToBSTR(InternalValue);
           
            string value = Marshal.PtrToStringBSTR(stringContents);
            // This must follow PtrToStringBSTR: the managed copy has to be made before the buffer
            // is cleared and released.
            Marshal.ZeroFreeBSTR(stringContents);
            return (value);
        }

        /// <summary>
        /// Set to false by the constructor and to true by SetValue. It is the only way to tell
        /// whether a secret has been supplied.
        /// </summary>
        public bool ValueSet
        {
            get;
            set;
        }
        #endregion
    }

    /// <summary>
    /// Encapsulates a persisted boolean host setting.
    /// </summary>
    public class HostBoolSettingItem : HostSettingItemBase 
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The setting name string identifier.</param>
        /// <param name="group">The setting logical group the setting is contained by.</param>
        /// <param name="value">The setting value.</param>
        /// <param name="locale">The client locale setting.</param>
        public HostBoolSettingItem(string name, HostSettingGroup group, bool value, string locale)
        {
            Name = name;
            this.Group = group;
            Value = value;
            BrowserLocale = locale;
        }

        #region Properties

        public bool Value
        {
            get;
            set;
        }

        /// <summary>
        /// Turns Value into the localized yes/no text for BrowserLocale, for display in grids.
        /// false gives IDS_NO and true gives IDS_YES.
        /// </summary>
        public string DisplayValue
        {
            get 
            { 
                if (!Value)
                    return LocalizeManager.Localize.LocalizeString("IDS_NO", BrowserLocale);
                else
                    return LocalizeManager.Localize.LocalizeString("IDS_YES", BrowserLocale); 
            }
        }
        #endregion
    }

    /// <summary>
    /// Encapsulates a persisted int host setting.
    /// </summary>
    public class HostIntSettingItem : HostSettingItemBase 
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The setting name string identifier.</param>
        /// <param name="group">The setting logical group the setting is contained by.</param>
        /// <param name="value">The setting value.</param>
        public HostIntSettingItem(string name, HostSettingGroup group, int value)
        {
            Name = name;
            this.Group = group;
            this.Value = value;
        }
        
        #region Properties

        public int Value
        {
            get;
            set;
        }
        #endregion
    }

    /// <summary>
    /// Encapsulates the host window appearance setting.
    /// </summary>
    public partial class WindowAppearanceSettingItem : HostSettingItemBase
    {
        /// <summary>
        /// Cache for WindowAppearanceItems; null until the first read.
        /// </summary>
        private SortListItemCollection _ddlValues;

        #region Properties

        public WindowAppearance Value { get; set; }

        /// <summary>
        /// Builds the dropdown choices on first read and returns the same collection afterwards.
        /// Each item's Value is the enum's integer as text, so a posted selection can be parsed
        /// back to WindowAppearance. Only Hidden and Shown are offered. The texts use the
        /// BrowserLocale current at the first read and are not rebuilt if BrowserLocale changes
        /// later.
        /// </summary>
        public SortListItemCollection WindowAppearanceItems
        {
            get
            {
                if (_ddlValues == null)
                {
                    SortListItemCollection appearanceValues = new SortListItemCollection();
                    appearanceValues.Add(new SortListItem
                    {
                        Text = LocalizeManager.Localize.LocalizeString("IDS_HIDDEN", BrowserLocale),
                        Value = ((int)WindowAppearance.Hidden).ToString()
                    });
                    appearanceValues.Add(new SortListItem
                    {
                        Text = LocalizeManager.Localize.LocalizeString("IDS_SHOWN", BrowserLocale),
                        Value = ((int)WindowAppearance.Shown).ToString()
                    });
                    _ddlValues = appearanceValues;
                }
                return _ddlValues;
            }
        }

        /// <summary>
        /// Uses the same localized texts as the dropdown for Hidden and Shown. Minimized and any
        /// other value give an empty string.
        /// </summary>
        public string DisplayValue
        {
            get
            {
                switch (Value)
                {
                    case WindowAppearance.Hidden:
                        return LocalizeManager.Localize.LocalizeString("IDS_HIDDEN", BrowserLocale);
                    case WindowAppearance.Shown:
                        return LocalizeManager.Localize.LocalizeString("IDS_SHOWN", BrowserLocale);
                    case WindowAppearance.Minimized:
                    default:
                        return String.Empty;
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Encapsulates HOSTUserModeProfile persisted data.
    /// </summary>
    public class HostUserModeProfile : BrineLioBase 
    {
        #region Private Fields

        /// <summary>
        /// Backing store shared by GatewayBandWidthLimit and BandwidthLimit. A value of -1 here is
        /// the stored form of the top setting, which BandwidthLimit reports as 200.
        /// </summary>
        private int _bandwidthLimit;

        /// <summary>
        /// Stored image quality, always kept in percentage form whatever the image type.
        /// ImageQualityValue derives bits per pixel from it for Hextile.
        /// </summary>
        private int _imageQuality;

        #endregion

        #region Properties

        /// <summary>
        /// Get/Set the primary gateway bandwidth limit.
        /// </summary>
        /// <remarks>This field is here to allow us to use a HTML input
        /// with restricted min/max values to prevent "improper" data.
        /// </remarks>
         public int GatewayBandWidthLimit
         {
             // Passes the raw stored value through with no mapping, so a stored -1 reads as -1
             // here, unlike BandwidthLimit.
             get
             {
                 return _bandwidthLimit;
             }
             set
             {
                 _bandwidthLimit = value;
             }
         }

        /// <summary>
        /// Get/Set the gateway bandwidth limit.
        /// </summary>
        /// <remarks>This property is used by presentation layers.</remarks>
        public int BandwidthLimit
        {
            // Maps the stored sentinel -1 to 200, which is MaxBandwidthLimit, so presentation code
            // sees a number on the input's scale. For example, stored -1 reads as 200 and stored
            // 64 reads as 64.
            get
            {
                if (_bandwidthLimit == -1)
                    return 200;
                else
                    return _bandwidthLimit;
            }
            // Reverses the getter: writing 200 stores -1, and any other value is stored unchanged,
            // so 200 and -1 round-trip to each other. No range check is made here; the page limits
            // come from MinBandwidthLimit and MaxBandwidthLimit.
            set
            {
                if (value == 200)
                    _bandwidthLimit = -1;
                else
                    _bandwidthLimit = value;
            }
        }

        /// <summary>
        /// Gets/Sets the background polling frequency.
        /// </summary>
        public int BgPollingFrequency
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the capture frequency.
        /// </summary>
        public int CaptureFrequency
        {
            get;
            set;
        }

        /// <summary>
        /// Get the profile description.
        /// </summary>
        public string Description
        {
            get;
            set;
        }
        
        /// <summary>
        /// Gets the profile display description.
        /// </summary>
        public string DescriptionDisplay
        {
            // Only the profile whose ProfileId is "0" gets a generated description. Every other
            // profile, and profile "0" with an image type other than TightHextile or TightJpeg,
            // returns Description as stored.
            get
            {
                if (ProfileId.Equals("0"))
                {
                    // Both branches fill the same format resource with, in order: the localized
                    // custom-profile name, the image type name, the quality text,
                    // CaptureFrequency, FpPollingFrequency, BgPollingFrequency and the bandwidth
                    // text. For Hextile the quality text is bits per pixel from ImageQualityValue;
                    // a stored 75 gives "18 bpp".
                    if (this.ImageType == Proxy.Common.Enums.ImageType.TightHextile)
                    {
                        return String.Format(LocalizeManager.Localize.LocalizeString("IDS_CUSTOM_HEXTILE_PROFILE_FMT", BrowserLocale),
                            LocalizeManager.Localize.LocalizeString("IDS_USERMODEPROFILE_DEFAULT_CUSTOM", BrowserLocale),
                            LocalizeManager.Localize.LocalizeString("IDS_IMAGETYPE_HEXTILE", BrowserLocale),
                            ImageQualityValue.ToString() + " bpp",
                            CaptureFrequency, FpPollingFrequency, BgPollingFrequency, BandwidthLimit == 200 ? LocalizeManager.Localize.LocalizeString("IDS_BANDWIDTH_UNLIMITED", BrowserLocale) :
                            BandwidthLimit + " KB/sec");
                    }
                    else if (this.ImageType == Proxy.Common.Enums.ImageType.TightJpeg)
                    {
                        // For JPEG the quality text is the stored percentage, for example "75%".
                        // In both branches a BandwidthLimit of 200, which includes a stored -1, is
                        // shown as the localized unlimited text. Any other limit is shown as, for
                        // example, "64 KB/sec".
                        return String.Format(LocalizeManager.Localize.LocalizeString("IDS_CUSTOM_HEXTILE_PROFILE_FMT", BrowserLocale),
                            LocalizeManager.Localize.LocalizeString("IDS_USERMODEPROFILE_DEFAULT_CUSTOM", BrowserLocale),
                            LocalizeManager.Localize.LocalizeString("IDS_IMAGETYPE_JPEG", BrowserLocale),
                            ImageQuality.ToString() + "%", CaptureFrequency, FpPollingFrequency, BgPollingFrequency, BandwidthLimit == 200 ? LocalizeManager.Localize.LocalizeString("IDS_BANDWIDTH_UNLIMITED", BrowserLocale) :
                            BandwidthLimit + " KB/sec");
                    }
                    else
                    {
                        return this.Description;
                    }
                }
                else
                {
                    return this.Description;
                }
            }
        }
        
        /// <summary>
        /// Gets/Sets the foreground polling frequency.
        /// </summary>
        public int FpPollingFrequency
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the image quality.
        /// </summary>
        public int ImageQuality
        {
            get
            {
                return _imageQuality;
            }
            set
            {
                _imageQuality = value;
            }
        }

        /// <summary>
        /// Converts the stored percentage to bits per pixel when ImageType is TightHextile; for any
        /// other type it returns the stored value unchanged. The table maps the bpp values 6 to 24,
        /// in steps of 3, each to bpp × 100 / 24 rounded half up. For example, 21 gives 87.5, which
        /// is stored as 88.
        /// </summary>
        public int ImageQualityValue
        {
            get
            {
                if (this.ImageType == Proxy.Common.Enums.ImageType.TightHextile)
                {
                    switch (this._imageQuality)
                    {
                        case 100:
                            return 24;
                        case 88:
                            return 21;
                        case 75:
                            return 18;
                        case 63:
                            return 15;
                        case 50:
                            return 12;
                        case 38:
                            return 9;
                        case 25:
                            return 6;
                        default:
                            // Stored values outside the table fall back to a quarter of the stored
                            // value; a stored 40 reads as 10.
                            return (int)Math.Round((double)(this._imageQuality / 4));
                    }
                }
                else
                    return this._imageQuality;
            }  
        }

        /// <summary>
        /// Inverse of ImageQualityValue, used to turn a value entered on the page into the stored
        /// form. For TightHextile a bpp value maps to its percentage, so 18 gives 75; for other
        /// types inVal is returned as is. It reads only its arguments, not this profile's
        /// ImageType, and it does not assign ImageQuality itself.
        /// </summary>
        public int TranslateWriteImageType(ImageType imageType, int inVal)
        {
            if (imageType == Proxy.Common.Enums.ImageType.TightHextile)
            {
                switch (inVal)
                {
                    case 24:
                        return 100;
                    case 21:
                        return 88;
                    case 18:
                        return 75;
                    case 15:
                        return 63;
                    case 12:
                        return 50;
                    case 9:
                        return 38;
                    case 6:
                        return 25;
                    default:
                        // Values outside the table are multiplied by 4, so 10 gives 40, which
                        // ImageQualityValue maps back to 10.
                        return (int)Math.Round(inVal * 4.0);
                }
            }
            else
                return inVal;
        }

        /// <summary>
        /// Gets/Sets the image type.
        /// </summary>
        public ImageType ImageType
        {
            get;
            set;
        }

        /// <summary>
        /// Get/Set the client locale settings.
        /// </summary>
        /// <remarks>
        /// We use this value to present localized description
        /// strings to the user.
        /// </remarks>
        public string BrowserLocale
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the profile identifier.
        /// </summary>
        public string ProfileId {
            get;
            set;
        }
        
        #region Properties for Validation
        /// <summary>
        /// Fixed bounds for the HTML number inputs. The bandwidth range is 20 to 200, and the top
        /// value 200 is the one BandwidthLimit stores as -1 and the description shows as unlimited.
        /// </summary>
        public int MinBandwidthLimit
        {
            get
            {
                return 20;
            }
        }

        public int MaxBandwidthLimit
        {
            get
            {
                return 200;
            }
        }

        /// <summary>
        /// Step sizes for the bandwidth input. The large step of 180 equals Max minus Min, so one
        /// large step crosses the whole range.
        /// </summary>
        public int BandwidthLimitSmallStep
        {
            get
            {
                return 2;
            }
        }

        public int BandwidthLimitLargeStep
        {
            get
            {
                return 180;
            }
        }

        /// <summary>
        /// The background polling input uses the range 1 to 10 with a small step of 1 and a large
        /// step of 9, which again equals Max minus Min.
        /// </summary>
        public int MinBgPollingFrequency
        {
            get
            {
                return 1;
            }
        }

        public int MaxBgPollingFrequency
        {
            get
            {
                return 10;
            }
        }

        public int BgPollingFrequencySmallStep
        {
            get
            {
                return 1;
            }
        }

        public int BgPollingFrequencyLargeStep
        {
            get
            {
                return 9;
            }
        }

        /// <summary>
        /// The foreground polling input uses the same 1 to 10 range and the same steps as
        /// background polling.
        /// </summary>
        public int MinFpPollingFrequency
        {
            get
            {
                return 1;
            }
        }

        public int MaxFpPollingFrequency
        {
            get
            {
                return 10;
            }
        }
        
        public int FpPollingFrequencySmallStep
        {
            get
            {
                return 1;
            }
        }
        
        public int FpPollingFrequencyLargeStep
        {
            get
            {
                return 9;
            }
        }

        /// <summary>
        /// The capture frequency input also uses the 1 to 10 range with steps of 1 and 9.
        /// </summary>
        public int MinCaptureFrequency
        {
            get
            {
                return 1;
            }
        }

        public int MaxCaptureFrequency
        {
            get
            {
                return 10;
            }
        }
        
        public int CaptureFrequencySmallStep
        {
            get
            {
                return 1;
            }
        }
        
        public int CaptureFrequencyLargeStep
        {
            get
            {
                return 9;
            }
        }

        /// <summary>
        /// Quality bounds depend on ImageType. TightJpeg uses a percentage range of 20 to 100, and
        /// every other type uses the bpp range 6 to 24 that ImageQualityValue produces. Set
        /// ImageType before reading these so the limits match the unit being shown.
        /// </summary>
        public int MinImageQuality
        {
            get
            {
                if (this.ImageType != ImageType.TightJpeg)
                    return 6;
                else
                    return 20;
            }
        }
        
        public int MaxImageQuality
        {
            get
            {
                if (this.ImageType != ImageType.TightJpeg)
                    return 24;
                else
                    return 100;
            }
        }
        
        /// <summary>
        /// For non-JPEG types the small step of 3 walks exactly through the bpp table values 6, 9,
        /// ..., 24. JPEG moves one percent at a time.
        /// </summary>
        public int ImageQualitySmallStep
        {
            get
            {
                if (this.ImageType != ImageType.TightJpeg)
                    return 3;
                else
                    return 1;
            }
        }
        
        /// <summary>
        /// Each large step equals Max minus Min for its type: 24 - 6 = 18 and 100 - 20 = 80.
        /// </summary>
        public int ImageQualityLargeStep
        {
            get
            {
                if (this.ImageType != ImageType.TightJpeg)
                    return 18;
                else
                    return 80;
            }
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Encapsulates User mode profile to allow us to present the
    /// data to user mode users and persist the selection.
    /// </summary>
    public class HostUserModeProfileCollection : ProxyCollectionBase<HostUserModeProfile> 
    {
    }

    /// <summary>
    /// Encapsulates protocol selection choices.
    /// </summary>
    public class HostProtocolDescriptor : BrineLioBase
    {
        /// <summary>
        /// Any positive value makes PortDisplay show the dynamic-port text while the protocol is
        /// enabled.
        /// </summary>
        public int Transience {get; set;}

        /// <summary>
        /// When true and the protocol is enabled, PortDisplay and PrimaryAddressDisplay both show
        /// their dynamic text instead of a concrete port or address.
        /// </summary>
        public bool IsTSTemplateMode { get; set; }

        public string BrowserLocale { get; set; }

        /// <summary>
        /// PrimaryAddressDisplay formats this value together with FullAddress, while PortDisplay
        /// uses Port instead.
        /// </summary>
        public int ActualPort { get; set; }

        public string FullAddress { get; set; }

        /// <summary>
        /// Gets or sets the port.
        /// </summary>
        /// <value>The port.</value>
        public int Port { get; set; }

        /// <summary>
        /// Gets the port display.
        /// </summary>
        /// <value>The port display.</value>
        public string PortDisplay
        {
            // A disabled protocol shows the standard-port text. An enabled one shows the dynamic
            // text in template mode or when Transience is positive, the standard text when Port is
            // 0, and otherwise the number itself; for example, Port 4000 shows "4000".
            get
            {
                if (IsEnabled)
                {
                    if (this.IsTSTemplateMode || Transience > 0)
                    {
                        return LocalizeManager.Localize.LocalizeString("IDS_PORT_DYNAMIC", BrowserLocale);
                    }
                    else
                    {
                        if (this.Port == 0)
                        {
                            return LocalizeManager.Localize.LocalizeString("IDS_PORT_STANDARD", BrowserLocale);
                        }
                        else
                        {
                            return this.Port.ToString();
                        }
                    }
                }
                return LocalizeManager.Localize.LocalizeString("IDS_PORT_STANDARD", BrowserLocale);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value><c>true</c> if this instance is enabled; otherwise, <c>false</c>.</value>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Get/set the primary IP address.
        /// </summary>
        /// <value>The primary address.</value>
        public string PrimaryAddress { get; set; }

        /// <summary>
        /// Gets PrimaryAddressDisplay.
        /// </summary>
        /// <value>The primary address display.</value>
        public string PrimaryAddressDisplay
        {
            // The order of checks matters: disabled wins over everything, then template mode, then
            // a nonzero Status, then the address. A nonzero Status is shown as lowercase hex
            // inside the error text, so 10 gives "0xa". With Status 0 and a null or empty
            // FullAddress, the result is an empty string.
            get
            {
                if (IsEnabled)
                {
                    if (this.IsTSTemplateMode)
                        return LocalizeManager.Localize.LocalizeString("IDS_PROTOCOL_DESCRIPTION_DYNAMIC", BrowserLocale);
                    else
                    {
                        if (Status != 0)
                            return String.Format(LocalizeManager.Localize.LocalizeString("IDS_PROTOCOL_ERROR", BrowserLocale), "0x" + Status.ToString("x"));
                        else if (!String.IsNullOrEmpty(FullAddress))
                            return String.Format(LocalizeManager.Localize.LocalizeString("IDS_PROTOCOL_DESCRIPTION2", BrowserLocale), ActualPort, FullAddress);
                        else
                            return String.Empty;
                    }
                }
                else
                {
                    return LocalizeManager.Localize.LocalizeString("IDS_PROTOCOL_NOTENABLED", BrowserLocale);
                }
            }
        }

        /// <summary>
        /// Get/set the protocol name string identifier.
        /// </summary>
        /// <value>The protocol name.</value>
        public string ProtocolName { get; set; }

        /// <summary>
        /// Get/set the image quality setting.
        /// </summary>
        /// <value>The image quality.</value>
        public Int64 ImageQuality { get; set; }

        /// <summary>
        /// Get/set the host access mode.
        /// </summary>
        /// <value>The host access mode.</value>
        public AccessMode HostAccessMode { get; set; }

        /// <summary>
        /// Get/set the original host access mode value.
        /// </summary>
        /// <value>The host access mode orig.</value>
        public AccessMode HostAccessModeOrig { get; set; }

        /// <summary>
        /// Get/set the host restrictions list.
        /// </summary>
        /// <value>The host restrictions list.</value>
        public string HostRestrictionsList { get; set; }

        /// <summary>
        /// Get/set the host restrictions list denied.
        /// </summary>
        /// <value>The host restrictions list denied.</value>
        public string HostRestrictionsListDenied { get; set; }

        /// <summary>
        /// Get/set the host restrictions granted list.
        /// </summary>
        /// <value>The host restrictions list granted.</value>
        public string HostRestrictionsListGranted { get; set; }

        /// <summary>
        /// Get/set the original host restrictions list.
        /// </summary>
        /// <value>The host restrictions list orig.</value>
        public string HostRestrictionsListOrig { get; set; }

        /// <summary>
        /// Gets the host restrictions enumerator.
        /// </summary>
        /// <value>The host restrictions enumerator.</value>
        public Dictionary<int, string> HostRestrictionsEnumerator
        {
            get
            {
                // ProxySetting.ParseNetwork parses HostRestrictionsList again on every read;
                // nothing is cached.
                return ProxySetting.ParseNetwork(HostRestrictionsList);
            }
        }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        public int Status { get; set; }

        /// <summary>
        /// Gets or sets the user setting.
        /// </summary>
        /// <value>The user setting.</value>
        public string UserSetting { get; set; }

        public AddressRestriction HostRestriction
        {
            get
            {
                // The getter builds a fresh AddressRestriction on every read from HostAccessMode
                // and HostRestrictionsList, always with NetworkTarget.Dual and an empty Protocol.
                // Changing the returned object therefore does not change this descriptor.
                return new AddressRestriction
                {
                    AccessMode = HostAccessMode,
                    RestrictionEntries = ParseRestrictionEntries(HostAccessMode, HostRestrictionsList),
                    NetworkTarget = NetworkTarget.Dual,
                    Protocol = string.Empty
                };
            }

            set
            {
                // The setter keeps only entries whose RestrictionIdentifier equals the integer of
                // the incoming AccessMode, then joins their addresses with commas into
                // HostRestrictionsList. Entries for the other mode are dropped, and the value's
                // NetworkTarget and Protocol are not stored.
                HostAccessMode = value.AccessMode;

                HostRestrictionsList =
                    ToRestrictionEntriesList((from rE in value.RestrictionEntries
                                              where rE.RestrictionIdentifier == (int)value.AccessMode
                                              select rE).ToList());
            }
        }

        /// <summary>
        /// Splits a comma-separated address list into entries numbered from 1, all tagged with
        /// accessMode as their RestrictionIdentifier. The display label is the localized denied
        /// text for AccessMode.Denied and the granted text for any other mode. Null or empty input
        /// gives an empty collection. Parts are not trimmed, so "a, b" yields "a" and " b".
        /// </summary>
        public RestrictionEntryCollection ParseRestrictionEntries(AccessMode accessMode, string entriesList)
        {
            RestrictionEntryCollection resEntries = new RestrictionEntryCollection();

            if (!String.IsNullOrEmpty(entriesList))
            {
                int i = 1;
                foreach (string denied in entriesList.Split(','))
                {
                    if (accessMode == Proxy.Common.Enums.AccessMode.Denied)
                        resEntries.Add(
                        new RestrictionEntry
                        {
                            Index = i++,
                            RestrictionIdentifier = (int)accessMode,
                            RestrictionDisplay = LocalizeManager.Localize.LocalizeString("IDS_ITEM_DENIED", BrowserLocale),
                            RestrictionAddress = denied
                        }
                        );
                    else
                        resEntries.Add(
                            new RestrictionEntry
                            {
                                Index = i++,
                                RestrictionIdentifier = (int)accessMode,
                                RestrictionDisplay = LocalizeManager.Localize.LocalizeString("IDS_ITEM_GRANTED", BrowserLocale),
                                RestrictionAddress = denied
                            }
                        );
                }
            }
            return resEntries;
        }

        /// <summary>
        /// Joins the entries' RestrictionAddress values with commas, the inverse of
        /// ParseRestrictionEntries. Two addresses a and b give "a,b", and an empty list gives "".
        /// Each address is appended with a comma and the trailing commas are then removed with
        /// TrimEnd, which strips every trailing comma, not just the last one.
        /// </summary>
        private string ToRestrictionEntriesList(List<RestrictionEntry> coll)
        {
            StringBuilder sb = new StringBuilder();
            if (coll.Count > 0)
            {
                foreach (var item in coll)
                {
                    sb.Append(item.RestrictionAddress + ",");
                }
            }
            if (sb.ToString().EndsWith(","))
                return sb.ToString().TrimEnd(',');
            else
                return sb.ToString();
        }
    }

    /// <summary>
    /// Encapsulates the host settings for notification messaging.
    /// </summary>
    public class HostNotificationsSettingItem : HostSettingItemBase
    {
        #region Properties
        /// <summary>
        /// Bit mask; each bool property below tests one bit of it.
        /// </summary>
        public int Value { get; set; }

        /// <summary>
        /// Tests bit 0x1. For example, Value 0x10003 makes ConnectDisconnect,
        /// FileTransferOperations and ShowActiveUsersAtConnect all true, while Value 2 makes only
        /// FileTransferOperations true.
        /// </summary>
        public bool ConnectDisconnect { get { return (Value & 0x1) == 0x1; } }

        /// <summary>
        /// Each flag's display text follows the same pattern: IDS_YES when the bit is set and
        /// IDS_NO otherwise, localized for BrowserLocale.
        /// </summary>
        public string ConnectDisconnectDisplay
        {
            get
            {
                if (!this.ConnectDisconnect)
                    return LocalizeManager.Localize.LocalizeString("IDS_NO", BrowserLocale);
                else
                    return LocalizeManager.Localize.LocalizeString("IDS_YES", BrowserLocale);
            }
        }

        public bool FileTransferOperations { get { return (Value & 0x2) == 0x2; } }

        public string FileTransferOperationsDisplay
        {
            get
            {
                if (!this.FileTransferOperations)
                    return LocalizeManager.Localize.LocalizeString("IDS_NO", BrowserLocale);
                else
                    return LocalizeManager.Localize.LocalizeString("IDS_YES", BrowserLocale);
            }
        }

        /// <summary>
        /// Tests bit 0x10000, which is separate from the low bits used by the other two flags.
        /// </summary>
        public bool ShowActiveUsersAtConnect { get { return (Value & 0x10000) == 0x10000; } }

        public string ShowActiveUsersAtConnectDisplay
        {
            get
            {
                if (!ShowActiveUsersAtConnect)
                    return LocalizeManager.Localize.LocalizeString("IDS_NO", BrowserLocale);
                else
                    return LocalizeManager.Localize.LocalizeString("IDS_YES", BrowserLocale);
            }
        }
        #endregion
    }

    /// <summary>
    /// Encapsulates settings related to keyboard handling.
    /// </summary>
    public class SuppressKeysSettingItem : HostSettingItemBase 
    {
        #region Properties

        public SuppressKeys Value { get; set; }

        /// <summary>
        /// There are three outcomes. None gives the never text, Windows gives the always text, and
        /// every other value, FullScreen included, gives the enabled text.
        /// </summary>
        public string SuppressKeysDisplay
        {
            get 
            { 
                if (!SuppressNever)
                {
                    if (SuppressAlways)
                        return LocalizeManager.Localize.LocalizeString("IDC_SUPPRESS_ALWAYS", BrowserLocale);
                    else
                        return LocalizeManager.Localize.LocalizeString("IDC_SUPPRESS_ENABLED", BrowserLocale); 
                }
                else
                    return LocalizeManager.Localize.LocalizeString("IDC_SUPPRESS_NEVER", BrowserLocale);

            }
        }

        public bool SuppressAlways
        {
            get
            {
                return Value == SuppressKeys.Windows;
            }
        }

        public bool SuppressNever
        {
            get
            {
                return Value == SuppressKeys.None;
            }
        }

        /// <summary>
        /// True only for FullScreen, which SuppressKeysDisplay reports with the enabled text.
        /// </summary>
        public bool SuppressPermit
        {
            get
            {
                return Value == SuppressKeys.FullScreen;
            }
        }
        #endregion
    }

    /// <summary>
    /// Encapsulates settings related to the protocols the host knows about.
    /// </summary>
    public class HostProtocolSettingItem : HostSettingItemBase 
    {
        #region Properties

        /// <summary>
        /// The descriptor carries its own display and restriction logic; this item only adds the
        /// common setting fields around it.
        /// </summary>
        public HostProtocolDescriptor Value { get; set; }

        #endregion
    }

    /// <summary>
    /// Encapsulates encryption settings.
    /// </summary>
    public class EncryptionSettingItem : HostSettingItemBase 
    {
        /// <summary>
        /// Dictionary to help determine ciphers that should be enabled in the connection data
        /// </summary>
        private HashSet<string> cipherConnectionEnabledHash = new HashSet<string>();

        /// <summary>
        /// Dictionary to help determine ciphers that should be enabled in the connection data
        /// </summary>
        private HashSet<string> cipherDataEnabledHash = new HashSet<string>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The setting name string identifier.</param>
        /// <param name="group">The setting logical group the setting is contained by.</param>
        /// <param name="value">The setting value.</param>
        /// <param name="sC">Supported ciphers.</param>
        /// <param name="pC">Preferred ciphers.</param>
        /// <param name="locale">Browser locale</param>
        public EncryptionSettingItem(string name, HostSettingGroup group, bool value, string sC, string pC, string locale)
        {
            // sC and pC are strings of two-character cipher codes, read by SupportedCiphersList
            // and CipherConnectionList.
            Name = name;
            this.Group = group;
            Value = value;
            SupportedCiphers = sC;
            PreferredCiphers = pC;
            BrowserLocale = locale;
        }

        #region Properties
        /// <summary>
        /// Get/Set the enabled/disabled value.
        /// </summary>
        public bool Value
        {
            get;
            set;
        }

        /// <summary>
        /// Returns a localized display string indicating whether the 
        /// value is "Yes" or "No".
        /// </summary>
        /// <remarks>This is used to display the Yes or No vales in 
        /// the UI Grid.</remarks>
        public string DisplayValue
        {
            get
            {
                if (!this.Value)
                    return LocalizeManager.Localize.LocalizeString("IDS_NO", BrowserLocale);
                else
                    return LocalizeManager.Localize.LocalizeString("IDS_YES", BrowserLocale);
            }
        }

        /// <summary>
        /// Supported ciphers (CP_CAPABILITY_DATA)
        /// </summary>
        public string SupportedCiphers
        {
            get;
            set;
        }

        /// <summary>
        /// Returns a list of "split" supported ciphers
        /// </summary>
        public List<string> SupportedCiphersList
        {
            get
            {
                // Cuts SupportedCiphers into consecutive two-character codes, so "A4A2R2" gives
                // A4, A2 and R2. The string must be non-null and of even length, because otherwise
                // the last Substring(i, 2) would run past the end.
                List<string> splitCiphers = new List<string>();
                for (int i = 0; i < SupportedCiphers.Length; i += 2)
                {
                    splitCiphers.Add(SupportedCiphers.Substring(i, 2));
                }
                return splitCiphers;

            }
        }

        /// <summary>
        /// Preferred Ciphers (CP_FIPS_LEVEL)
        /// </summary>
        public string PreferredCiphers
        {
            get;
            set;
        }

        public IEnumerable<EncryptionItem> CipherConnectionList
        {
            get
            {
                // Builds the ordered list for the cipher picker: an "EN" divider, each preferred
                // cipher in its given order, a "DS" divider, then the supported ciphers that are
                // not preferred. For example, preferred "A4A2" and supported "A4A3A2R2" give EN,
                // A4, A2, DS, A3, R2. The hash set is a field that survives between reads, so it
                // is cleared first; otherwise codes from an earlier PreferredCiphers value would
                // still count as enabled.
                this.cipherConnectionEnabledHash.Clear();
                EncryptionItemCollection ecd = new EncryptionItemCollection
                {
                    new EncryptionItem
                    {
                        EncCode = "EN",
                        EncDescription = LocalizeManager.Localize.LocalizeString("IDS_DIVIDER_ENABLED", BrowserLocale)
                    }
                };

                for (int i = 0; i < this.PreferredCiphers.Length; i += 2)
                {
                    string cipherCode = this.PreferredCiphers.Substring(i, 2);
                    ecd.Add(
                        new EncryptionItem
                        {
                            EncCode = cipherCode,
                            EncDescription = this.TranslateEncryptionCode(cipherCode)
                        }
                        );
                    // Recording the code here is what keeps it out of the disabled section below.
                    // A code listed twice in PreferredCiphers still appears twice above, because
                    // only the disabled loop consults the set.
                    this.cipherConnectionEnabledHash.Add(cipherCode);
                }
                ecd.Add(
                    new EncryptionItem
                    {
                        EncCode = "DS",
                        EncDescription = LocalizeManager.Localize.LocalizeString("IDS_DIVIDER_DISABLED", BrowserLocale)
                    }
                );

                for (int i = 0; i < this.SupportedCiphers.Length; i += 2)
                {
                    string cipherCode = this.SupportedCiphers.Substring(i, 2);
                    // Filtering only against the preferred set means that a code repeated in
                    // SupportedCiphers, but not preferred, appears once for each repetition.
                    if (!this.cipherConnectionEnabledHash.Contains(cipherCode))
                    {
                        ecd.Add(
                            new EncryptionItem
                            {
                                EncCode = cipherCode,
                                EncDescription = this.TranslateEncryptionCode(cipherCode)
                            }
                        );
                    }
                }
                return ecd;
            }
        }

        private string TranslateEncryptionCode(string encCode)
        {
            // Maps a two-character code to its localized cipher name. Any code outside the five
            // known cases gets the localized none text.
            switch (encCode)
            {
                case "A4":
                    return LocalizeManager.Localize.LocalizeString("IDS_ENCRYPTIONTYPE_AES_256", BrowserLocale);
                case "A3":
                    return LocalizeManager.Localize.LocalizeString("IDS_ENCRYPTIONTYPE_AES_192", BrowserLocale);
                case "A2":
                    return LocalizeManager.Localize.LocalizeString("IDS_ENCRYPTIONTYPE_AES_128", BrowserLocale);
                case "33":
                    return LocalizeManager.Localize.LocalizeString("IDS_ENCRYPTIONTYPE_3DES_192", BrowserLocale);
                case "R2":
                    return LocalizeManager.Localize.LocalizeString("IDS_ENCRYPTIONTYPE_RC4_128", BrowserLocale);
                default:
                    return LocalizeManager.Localize.LocalizeString("IDS_ENCRYPTIONTYPE_NONE", BrowserLocale);
            }
        }

        #endregion


    }

    /// <summary>
    /// Encapsulates settings for host administrator password.
    /// </summary>
    public class RequireAdminPaswordSettingItem : HostSettingItemBase 
    {
        #region Properties
        public RequiredAdminPassword Value { get; set; }

        /// <summary>
        /// Only RAP_DIFF and RAP_SAME are tested, so any other value leaves both properties false.
        /// </summary>
        public bool RequireDifferent { get { return Value == RequiredAdminPassword.RAP_DIFF; } }

        public bool RequireSameAsConnect { get { return Value == RequiredAdminPassword.RAP_SAME; } }
        #endregion
    }

    /// <summary>
    /// Encapsulates host access settings.
    /// </summary>
    public class HostAccessSettingItem : HostSettingItemBase 
    {
        #region Properties

        public HostAccess Value { get; set; }

        public string HostAccessDisplay
        {
            get
            {
                // Always shows the permit text and Never shows the lock text. Every other value,
                // Time included, shows the time-based text.
                if (AccessPermit)
                    return LocalizeManager.Localize.LocalizeString("IDC_PERMIT", BrowserLocale);
                else if (AccessLocked)
                    return LocalizeManager.Localize.LocalizeString("IDC_LOCK", BrowserLocale);
                else
                    return LocalizeManager.Localize.LocalizeString("IDC_TIMEZONE", BrowserLocale);
            }
        }

        public bool AccessLocked
        {
            get
            {
                return Value == HostAccess.Never;
            }
        }

        public bool AccessPermit
        {
            get
            {
                return Value == HostAccess.Always;
            }
        }

        public bool AccessTime
        {
            get
            {
                return Value == HostAccess.Time;
            }
        }
        #endregion
    }

    /// <summary>
    /// Encapsulates settings for permission (consent) messaging.
    /// </summary>
    public class PermissionSettingItem : HostSettingItemBase 
    {
        /// <summary>
        /// Cache for HostPermissionDurationItems; null until the first read.
        /// </summary>
        private SortListItemCollection _ddlValues;

        #region Properties

        public HostPermission Value { get; set; }

        public string HostPermissionDisplay
        {
            get
            {
                // PromptAdmin shows the request text and Granted shows the granted text. None and
                // any other value show the no-permission-required text.
                if (PermitRequest)
                    return LocalizeManager.Localize.LocalizeString("IDC_PERMISSIONREQUEST", BrowserLocale);
                else if (PermitGrant)
                    return LocalizeManager.Localize.LocalizeString("IDC_PERMISSIONGRANTED", BrowserLocale);
                else
                    return LocalizeManager.Localize.LocalizeString("IDC_NOPERMISSIONREQD", BrowserLocale);
            }
        }

        public bool PermitGrant
        {
            get
            {
                return Value == HostPermission.Granted;
            }
        }

        public bool PermitNone
        {
            get
            {
                return Value == HostPermission.None;
            }
        }

        public bool PermitRequest
        {
            get
            {
                return Value == HostPermission.PromptAdmin;
            }
        }

        public SortListItemCollection HostPermissionDurationItems
        {
            get
            {
                // Built once on first read and reused afterwards. Each item's Value is the
                // duration in seconds as text, so "2 minutes" is "120", and "0" stands for
                // unlimited. The texts are literal English rather than LocalizeManager lookups, so
                // they do not follow BrowserLocale.
                if (_ddlValues == null)
                {
                    SortListItemCollection homePageValues = new SortListItemCollection();
                    homePageValues.Add(new SortListItem
                    {
                        Text = "10 seconds",
                        Value = "10"
                    });
                    homePageValues.Add(new SortListItem
                    {
                        Text = "30 seconds",
                        Value = "30"
                    });
                    homePageValues.Add(new SortListItem
                    {
                        Text = "1 minute",
                        Value = "60"
                    });
                    homePageValues.Add(new SortListItem
                    {
                        Text = "2 minutes",
                        Value = "120"
                    });
                    homePageValues.Add(new SortListItem
                    {
                        Text = "5 minutes",
                        Value = "300"
                    });
                    homePageValues.Add(new SortListItem
                    {
                        Text = "15 minutes",
                        Value = "900"
                    });
                    homePageValues.Add(new SortListItem
                    {
                        Text = "Unlimited",
                        Value = "0"
                    });
                    _ddlValues = homePageValues;
                }
                return _ddlValues;
            }
        }
        #endregion
    }

    /// <summary>
    /// Encapsulates settings for manage visual effects settings access.
    /// </summary>
    public class ManageVisualEffectsSettingItem : HostSettingItemBase {
        #region Properties

        public ManageVisualEffectsMode Value { get; set; }

        public string ManageVisualEffectsModeDisplay
        {
            get
            {
                // PermitYield shows the permit text and AlwaysYield shows the always text.
                // NeverYield and any other value show the never text.
                if (ManagePermit)
                    return LocalizeManager.Localize.LocalizeString("IDC_MANAGE_PERMIT", BrowserLocale);
                else if (ManageAlways)
                    return LocalizeManager.Localize.LocalizeString("IDC_MANAGE_ALWAYS", BrowserLocale);
                else
                    return LocalizeManager.Localize.LocalizeString("IDC_MANAGE_NEVER", BrowserLocale);
            }
        }

        public bool ManageAlways
        {
            get
            {
                return Value == ManageVisualEffectsMode.AlwaysYield;
            }
        }

        public bool ManageNever
        {
            get
            {
                return Value == ManageVisualEffectsMode.NeverYield;
            }
        }

        public bool ManagePermit
        {
            get
            {
                return Value == ManageVisualEffectsMode.PermitYield;
            }
        }
        #endregion
    }

    /// <summary>
    /// Visual-effects item built on a bit mask. Each Ve property tests flags of Value, and each
    /// Display property gives the matching localized yes or no.
    /// </summary>
    public class VisualEffectsFlagsSettingItem : HostSettingItemBase 
    {
        #region Properties
        public VisualEffectsFlags Value { get; set; }

        public bool SupportAeroGlass { get; set; }

        /// <summary>
        /// True only when all seven listed flags are set. Bits outside that list do not affect the
        /// result.
        /// </summary>
        public bool V50_VeAllEffects
        {
            // Aero is deprecated so we ignore the VE_AEROGLASS flag and only check for the 7 flags we use now.
            get { return (Value & (VisualEffectsFlags.VE_ACTIVEDESKTOP | VisualEffectsFlags.VE_FONTSMOOTHING
                    | VisualEffectsFlags.VE_FULLDRAG | VisualEffectsFlags.VE_MOUSEEFFECTS
                    | VisualEffectsFlags.VE_SCREENSAVE | VisualEffectsFlags.VE_WALLPAPER
                    | VisualEffectsFlags.VE_WINDOWEFFECTS)) == (VisualEffectsFlags.VE_ACTIVEDESKTOP | VisualEffectsFlags.VE_FONTSMOOTHING
                    | VisualEffectsFlags.VE_FULLDRAG | VisualEffectsFlags.VE_MOUSEEFFECTS
                    | VisualEffectsFlags.VE_SCREENSAVE | VisualEffectsFlags.VE_WALLPAPER
                    | VisualEffectsFlags.VE_WINDOWEFFECTS); }
        }

        /// <summary>
        /// Each single-flag property is true when that flag's bits are set in Value, whatever the
        /// other bits hold.
        /// </summary>
        public bool VeActiveDesktop { get { return (Value & VisualEffectsFlags.VE_ACTIVEDESKTOP) == VisualEffectsFlags.VE_ACTIVEDESKTOP; } }

        public string VeActiveDesktopDisplay
        {
            get
            {
                if (!this.VeActiveDesktop)
                    return LocalizeManager.Localize.LocalizeString("IDS_NO", BrowserLocale);
                else
                    return LocalizeManager.Localize.LocalizeString("IDS_YES", BrowserLocale);
            }
        }

        /// <summary>
        /// Requires both SupportAeroGlass and the VE_AEROGLASS bit. When SupportAeroGlass is false
        /// this reads false, even if the bit is stored.
        /// </summary>
        public bool VeAeroGlass { get { return this.SupportAeroGlass && (Value & VisualEffectsFlags.VE_AEROGLASS) == VisualEffectsFlags.VE_AEROGLASS; } }

        public string VeAeroGlassDisplay
        {
            get
            {
                if (!VeAeroGlass)
                    return LocalizeManager.Localize.LocalizeString("IDS_NO", BrowserLocale);
                else
                    return LocalizeManager.Localize.LocalizeString("IDS_YES", BrowserLocale);
            }
        }

        /// <summary>
        /// Tests the VE_ALLEFFECTS mask as a whole, unlike V50_VeAllEffects, which checks a fixed
        /// list of seven flags.
        /// </summary>
        public bool VeAllEffects { get { return (Value & VisualEffectsFlags.VE_ALLEFFECTS) == VisualEffectsFlags.VE_ALLEFFECTS; } }

        public bool VeFontSmoothing { get { return (Value & VisualEffectsFlags.VE_FONTSMOOTHING) == VisualEffectsFlags.VE_FONTSMOOTHING; } }

        public string VeFontSmoothingDisplay
        {
            get
            {
                if (!this.VeFontSmoothing)
                    return LocalizeManager.Localize.LocalizeString("IDS_NO", BrowserLocale);
                else
                    return LocalizeManager.Localize.LocalizeString("IDS_YES", BrowserLocale);
            }
        }

        public bool VeFullDrag { get { return (Value & VisualEffectsFlags.VE_FULLDRAG) == VisualEffectsFlags.VE_FULLDRAG; } }

        public string VeFullDragDisplay
        {
            get
            {
                if (!this.VeFullDrag)
                    return LocalizeManager.Localize.LocalizeString("IDS_NO", BrowserLocale);
                else
                    return LocalizeManager.Localize.LocalizeString("IDS_YES", BrowserLocale);
            }
        }

        public bool VeMouseEffects { get { return (Value & VisualEffectsFlags.VE_MOUSEEFFECTS) == VisualEffectsFlags.VE_MOUSEEFFECTS; } }

        public string VeMouseEffectsDisplay
        {
            get
            {
                if (!this.VeMouseEffects)
                    return LocalizeManager.Localize.LocalizeString("IDS_NO", BrowserLocale);
                else
                    return LocalizeManager.Localize.LocalizeString("IDS_YES", BrowserLocale);
            }
        }

        public bool VeNone
        {
            get
            {
                // Uses an exact comparison: true only when Value equals VE_NONE, not when some
                // particular bit happens to be clear.
                return Value == VisualEffectsFlags.VE_NONE;
            }
        }

        public bool VeScreenSaver { get { return (Value & VisualEffectsFlags.VE_SCREENSAVE) == VisualEffectsFlags.VE_SCREENSAVE; } }

        public string VeScreenSaverDisplay
        {
            get
            {
                if (!this.VeScreenSaver)
                    return LocalizeManager.Localize.LocalizeString("IDS_NO", BrowserLocale);
                else
                    return LocalizeManager.Localize.LocalizeString("IDS_YES", BrowserLocale);
            }
        }

        /// <summary>
        /// True when either VE_WALLPAPER or VE_ACTIVEDESKTOP is set, so enabling the active desktop
        /// alone also shows wallpaper as yes.
        /// </summary>
        public bool VeWallPaper { get { return (Value & VisualEffectsFlags.VE_WALLPAPER) == VisualEffectsFlags.VE_WALLPAPER || (Value & VisualEffectsFlags.VE_ACTIVEDESKTOP) == VisualEffectsFlags.VE_ACTIVEDESKTOP; } }

        public string VeWallPaperDisplay
        {
            get
            {
                if (!this.VeWallPaper)
                    return LocalizeManager.Localize.LocalizeString("IDS_NO", BrowserLocale);
                else
                    return LocalizeManager.Localize.LocalizeString("IDS_YES", BrowserLocale);
            }
        }

        public bool VeWindowEffects { get { return (Value & VisualEffectsFlags.VE_WINDOWEFFECTS) == VisualEffectsFlags.VE_WINDOWEFFECTS; } }

        public string VeWindowEffectsDisplay
        {
            get
            {
                if (!this.VeWindowEffects)
                    return LocalizeManager.Localize.LocalizeString("IDS_NO", BrowserLocale);
                else
                    return LocalizeManager.Localize.LocalizeString("IDS_YES", BrowserLocale);
            }
        }
        #endregion
    }
}
