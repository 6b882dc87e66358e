/*
 * Holds an audit file rollover setting. It keeps the chosen AuditFileRollover value, offers the
 * three choices as a localized list, and turns the current value into its localized label. The
 * list and the label take their text from the same resource keys in BrowserLocale.
 */
namespace Proxy.Entity.Web
{
    using Proxy.Common.Enums;
    using Proxy.Common.Resources;

    public class AuditFileRolloverSettingItem : SettingItemBase
    {
        /// <summary>
        /// Built on the first read of AuditRolloverItems and reused after that, so the item texts
        /// keep the BrowserLocale that was in force at that first read.
        /// </summary>
        private SortListItemCollection _ddlValues = null;

        /// <summary>
        /// Gets or sets Value
        /// </summary>
        public AuditFileRollover Value { get; set; }

        public SortListItemCollection AuditRolloverItems
        {
            get
            {
                if (this._ddlValues == null)
                {
                    // Each entry's Value is the enum's number as text. Its Text is the same
                    // localized label that DisplayValue returns for that member.
                    this._ddlValues = new SortListItemCollection
                    {
                        new SortListItem { Text = LocalizeManager.Localize.LocalizeString(@"IDS_AUDIT_ROLLOVER_MIN", this.BrowserLocale), Value = ((int) AuditFileRollover.EverySixHours).ToString() },
                        new SortListItem { Text = LocalizeManager.Localize.LocalizeString(@"IDS_AUDIT_ROLLOVER_DAILY", this.BrowserLocale), Value = ((int) AuditFileRollover.Daily).ToString() },
                        new SortListItem { Text = LocalizeManager.Localize.LocalizeString(@"IDS_AUDIT_ROLLOVER_WEEKLY", this.BrowserLocale), Value = ((int) AuditFileRollover.Weekly).ToString() }
                    };
                }

                return this._ddlValues;
            }
        }

        public string DisplayValue
        {
            get
            {
                switch (this.Value)
                {
                    case AuditFileRollover.EverySixHours:
                        return LocalizeManager.Localize.LocalizeString(@"IDS_AUDIT_ROLLOVER_MIN", this.BrowserLocale);

                    case AuditFileRollover.Daily:
                        return LocalizeManager.Localize.LocalizeString(@"IDS_AUDIT_ROLLOVER_DAILY", this.BrowserLocale);

                    case AuditFileRollover.Weekly:
                        return LocalizeManager.Localize.LocalizeString(@"IDS_AUDIT_ROLLOVER_WEEKLY", this.BrowserLocale);

                    // A Value outside the three listed members shows as an empty label.
                    default:
                        return string.Empty;
                }
            }
        }
    }
}
