/*
 * One description and value pair with a sort order, plus a typed collection of such pairs.
 */
using System.Security.AccessControl;
using Proxy.Common.Enums;
using System.Resources;

namespace Proxy.Entity.Web
{
    public class DetailDisplayItem : BrineLioBase
    {
        public string SettingDescription { get; set; }

        public string SettingValue { get; set; }

        /// <summary>
        /// Nothing here sorts by this value; ordering is left to the code that reads the items.
        /// </summary>
        public int SettingSortOrder { get; set; }
    }

    public class DetailDisplayItemCollection : ProxyCollectionBase<DetailDisplayItem>
    {
    }
}
