/*
 * String configuration setting whose EncodedValue runs Value through ProxyUtils.EncodeString on
 * each read. The constructor leaves BrowserLocale unset.
 */
using Proxy.Common.Enums;
using Proxy.Common.Utils;

namespace Proxy.Entity.Web
{
    public class StringSettingItem : SettingItemBase
    {
        public StringSettingItem(string name, SettingGroup group, string value)
        {
            this.Name = name;
            this.Group = group;
            this.Value = value;
        }

        public string Value { get; set; }

        public string EncodedValue { get { return ProxyUtils.EncodeString(Value); } }
    }
}
