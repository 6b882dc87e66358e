/*
 * Groups a header text, a flag for showing it, and a collection of setting items.
 */
using System.ComponentModel.DataAnnotations;

namespace Proxy.Entity.Gateway
{
    public class Setting : ProxySDKBase
    {
        public bool DisplayHeader { get; set; }
        public string Header { get; set; }
        public SettingItemCollection Items { get; set; }
    }
}
