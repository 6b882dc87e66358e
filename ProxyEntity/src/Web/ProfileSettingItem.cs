/*
 * Holds a user-mode profile setting. It keeps the chosen GatewayUserModeProfile and offers the
 * image type choices as a localized list.
 */
namespace Proxy.Entity.Web
{
    using Proxy.Common.Enums;
    using Proxy.Common.Resources;

    public class ProfileSettingItem : SettingItemBase
    {
        /// <summary>
        /// Filled on the first read of ImageTypeItems and reused after that, so the texts keep the
        /// BrowserLocale of that first read. Each entry's Value is the ImageType number as text.
        /// </summary>
        private SortListItemCollection _ddlValues = null;

        /// <summary>
        /// Gets or sets Value
        /// </summary>
        public GatewayUserModeProfile Value { get; set; }

        public SortListItemCollection ImageTypeItems
        {
            get
            {
                if (this._ddlValues == null)
                {
                    this._ddlValues = new SortListItemCollection
                    {
                        new SortListItem { Text = LocalizeManager.Localize.LocalizeString(@"IDS_IMAGETYPE_HEXTILE", this.BrowserLocale), Value = ((int) ImageType.Hextile).ToString() },
                        new SortListItem { Text = LocalizeManager.Localize.LocalizeString(@"IDS_IMAGETYPE_JPEG", this.BrowserLocale), Value = ((int) ImageType.JPEG).ToString() }
                    };
                }

                return this._ddlValues;
            }
        }
    }
}
