/*
 * Integer configuration setting. The constructor fills the base name and group and sets Value, and
 * leaves BrowserLocale unset.
 */
using Proxy.Common.Enums;

namespace Proxy.Entity.Web
{
    public class IntSettingItem : SettingItemBase
    {
        public IntSettingItem(string name, SettingGroup group, int value)
        {
            this.Name = name;
            this.Group = group;
            this.Value = value;
        }

        public int Value { get; set; }
    }
}
