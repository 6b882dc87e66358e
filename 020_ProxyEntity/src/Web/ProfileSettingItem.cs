namespace Proxy.Entity.Web
{
    using Proxy.Common.Enums;
    using Proxy.Common.Resources;

    public class ProfileSettingItem : SettingItemBase
    {
        private SortListItemCollection _ddlValues = null;

        /// <summary>
        /// Gets or sets Value
        /// </summary>
        public GatewayUserModeProfile Value { get; set; }

        public SortListItemCollection ImageTypeItems
        {
            get
            {
                // Built on first read with the locale current then; it is never rebuilt for this
                // instance.
                if (this._ddlValues == null)
                {
                    this._ddlValues = new SortListItemCollection
                    {
                        new SortListItem { Text = LocalizeManager.Localize.LocalizeString(@"IDS_IMAGETYPE_HEXTILE", this.BrowserLocale), Value = ((int) GatewayUserModeProfile.HexTile).ToString() },
                        new SortListItem { Text = LocalizeManager.Localize.LocalizeString(@"IDS_IMAGETYPE_JPEG", this.BrowserLocale), Value = ((int) GatewayUserModeProfile.Jpeg).ToString() }
                    };
                }

                return this._ddlValues;
            }
        }
    }
}
