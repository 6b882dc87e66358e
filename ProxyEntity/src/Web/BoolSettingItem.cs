/*
 * Boolean configuration setting. DisplayValue turns the flag into the localized IDS_YES or IDS_NO
 * text for the locale given to the constructor, and looks it up again on every read.
 */
using Proxy.Common.Enums;
using Proxy.Common.Resources;

namespace Proxy.Entity.Web
{
    public class BoolSettingItem : SettingItemBase
    {
        public BoolSettingItem(string name, SettingGroup group, bool value, string locale)
        {
            this.Name = name;
            this.Group = group;
            this.Value = value;
            this.BrowserLocale = locale;
        }

        public bool Value { get; set; }
        public string DisplayValue { get { return (Value) ? LocalizeManager.Localize.LocalizeString("IDS_YES", BrowserLocale) : LocalizeManager.Localize.LocalizeString("IDS_NO", BrowserLocale); } }
    }
}
