/*
 * Models the gateway encryption setting: a bit-flag value saying which services use encryption,
 * plus cipher strings made of two-character codes. The constructor fills every field at once. The
 * cipher list getters cut those strings into codes and build ordered lists, with an enabled
 * section of preferred ciphers and a disabled section of the remaining supported ones, labelling
 * each code through TranslateEncryptionCode. The flag getters test single bits of Value and return
 * either booleans or localized yes/no text.
 */
namespace Proxy.Entity.Web
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Proxy.Common.Enums;
    using Proxy.Common.Resources;

    public class GatewayEncryptionSettingItem : SettingItemBase
    {
        /// <summary>
        /// Scratch sets for the two cipher list getters, which clear and refill them on every read.
        /// They record which codes already went into the enabled section.
        /// </summary>
        private HashSet<string> cipherConnectionEnabledHash = new HashSet<string>();
        private HashSet<string> cipherDataEnabledHash = new HashSet<string>();

        /// <summary>
        /// The name and group arguments are stored on the item; value is cast directly
        /// to the GatewayEncryption flags.
        /// </summary>
        public GatewayEncryptionSettingItem(string name, SettingGroup group, int value, string sC, string pCCS, string pCDS, string locale)
        {
            this.Name = name;
            this.Group = group;
            // The integer is cast without checking, so bits beyond the four tested below are kept
            // but ignored by the flag getters.
            this.Value = (GatewayEncryption)value;

            // The three cipher strings are stored as given. Every getter that walks them two
            // characters at a time reads their Length, so they must be non-null.
            this.SupportedCiphers = sC;
            this.PreferredCipherConnectionServices = pCCS;
            this.PreferredCipeherDataServices = pCDS;

            this.BrowserLocale = locale;
        }

        /// <summary>
        /// Gets or sets Value
        /// </summary>
        public GatewayEncryption Value { get; set; }

        /// <summary>
        /// Supported ciphers. Format - name number of bits/ID number of bits
        /// </summary>
        public string SupportedCiphers { get; set; }

        /// <summary>
        /// Supported ciphers list. Format - name number of bits/ID number of bits
        /// </summary>
        public List<string> SupportedCiphersList
        {
            get
            {
                List<string> list = new List<string>();

                // Steps two characters at a time, so the string must have even length; an odd
                // trailing character makes Substring throw ArgumentOutOfRangeException. Example:
                // "A4A233" gives A4, A2, 33.
                for (int ctr = 0; ctr < this.SupportedCiphers.Length; ctr += 2)
                {
                    list.Add(this.SupportedCiphers.Substring(ctr, 2));
                }

                return list;
            }
        }

        /// <summary>
        /// Preferred ciphers for connection services. Format - name number of bits/ID number of bits
        /// </summary>
        public string PreferredCipherConnectionServices { get; set; }

        public IEnumerable<EncryptionItem> CipherConnectionList
        {
            get
            {
                // Cleared first so that a second read doesn't treat codes from an earlier read as
                // already enabled.
                this.cipherConnectionEnabledHash.Clear();

                EncryptionItemCollection list = new EncryptionItemCollection();
                // The list is laid out as the EN divider, the preferred codes in their given
                // order, the DS divider, then the supported codes not yet listed. Example:
                // preferred "A4R2" and supported "A4A2R2" give EN, A4, R2, DS, A2.
                list.Add(new EncryptionItem { EncCode = "EN", EncDescription = LocalizeManager.Localize.LocalizeString(@"IDS_DIVIDER_ENABLED", this.BrowserLocale) });

                string current;

                // Preferred codes are added even if SupportedCiphers lacks them, and a code
                // repeated here is listed twice.
                for (int ctr = 0; ctr < this.PreferredCipherConnectionServices.Length; ctr += 2)
                {
                    current = this.PreferredCipherConnectionServices.Substring(ctr, 2);

                    // Display item that matches the reg values
                    list.Add(new EncryptionItem { EncCode = current, EncDescription = this.TranslateEncryptionCode(current) });

                    this.cipherConnectionEnabledHash.Add(current);
                }

                list.Add(new EncryptionItem { EncCode = "DS", EncDescription = LocalizeManager.Localize.LocalizeString(@"IDS_DIVIDER_DISABLED", this.BrowserLocale) });

                for (int ctr = 0; ctr < this.SupportedCiphers.Length; ctr += 2)
                {
                    current = this.SupportedCiphers.Substring(ctr, 2);

                    // Skips codes already shown as enabled, so no supported code appears in both
                    // sections.
                    if (!this.cipherConnectionEnabledHash.Contains(current))
                    {
                        list.Add(new EncryptionItem { EncCode = current, EncDescription = this.TranslateEncryptionCode(current) });
                    }
                }

                // A new collection is built on every read, so changing it does not affect later
                // reads.
                return list;
            }
        }

        /// <summary>
        /// Preferred ciphers for data services. Format - name number of bits/ID number of bits
        /// </summary>
        public string PreferredCipeherDataServices { get; set; }

        public EncryptionItemCollection CipherDataList
        {
            get
            {
                // Same layout as CipherConnectionList, but built from PreferredCipeherDataServices
                // and its own scratch set. The disabled section again draws on SupportedCiphers.
                this.cipherDataEnabledHash.Clear();

                EncryptionItemCollection list = new EncryptionItemCollection();
                list.Add(new EncryptionItem { EncCode = "EN", EncDescription = LocalizeManager.Localize.LocalizeString(@"IDS_DIVIDER_ENABLED", this.BrowserLocale) });

                string current;

                for (int ctr = 0; ctr < this.PreferredCipeherDataServices.Length; ctr += 2)
                {
                    current = this.PreferredCipeherDataServices.Substring(ctr, 2);

                    // Display item that matches the reg values
                    list.Add(new EncryptionItem { EncCode = current, EncDescription = this.TranslateEncryptionCode(current) });

                    this.cipherDataEnabledHash.Add(current);
                }

                list.Add(new EncryptionItem { EncCode = "DS", EncDescription = LocalizeManager.Localize.LocalizeString(@"IDS_DIVIDER_DISABLED", this.BrowserLocale) });

                for (int ctr = 0; ctr < this.SupportedCiphers.Length; ctr += 2)
                {
                    current = this.SupportedCiphers.Substring(ctr, 2);

                    // Example: preferred "33" with supported "A433" gives EN, 33, DS, A4.
                    if (!this.cipherDataEnabledHash.Contains(current))
                    {
                        list.Add(new EncryptionItem { EncCode = current, EncDescription = this.TranslateEncryptionCode(current) });
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// Converts Encyption code to the current locale
        /// </summary>
        /// <param name="encCode">string encCode variable</param>
        /// <returns>returns a string</returns>
        private string TranslateEncryptionCode(string encCode)
        {
            // Codes match exactly and case-sensitively, so "a4" or any unlisted code falls to the
            // localized none label.
            switch (encCode)
            {
                case "A4":
                    return LocalizeManager.Localize.LocalizeString(@"IDS_ENCRYPTIONTYPE_AES_256", this.BrowserLocale);

                case "A3":
                    return LocalizeManager.Localize.LocalizeString(@"IDS_ENCRYPTIONTYPE_AES_192", this.BrowserLocale);

                case "A2":
                    return LocalizeManager.Localize.LocalizeString(@"IDS_ENCRYPTIONTYPE_AES_128", this.BrowserLocale);

                case "33":
                    return LocalizeManager.Localize.LocalizeString(@"IDS_ENCRYPTIONTYPE_3DES_192", this.BrowserLocale);

                case "R2":
                    return LocalizeManager.Localize.LocalizeString(@"IDS_ENCRYPTIONTYPE_RC4_128", this.BrowserLocale);

                default:
                    return LocalizeManager.Localize.LocalizeString(@"IDS_ENCRYPTIONTYPE_NONE", this.BrowserLocale);
            }
        }

        public bool GatewayDataServices
        {
            get
            {
                // Value is a bit set: 1 is gateway data services, 2 master connection services, 4
                // host admin services and 8 host connection services. Example: Value 5 makes this
                // getter and HostAdminServices true and the other two false.
                return 1 == ((int)this.Value & 1);
            }
        }

        public bool MasterConnectionServices
        {
            get
            {
                return 2 == ((int)this.Value & 2);
            }
        }

        public bool HostAdminServices
        {
            get
            {
                return 4 == ((int)this.Value & 4);
            }
        }

        public bool HostConnectionServices
        {
            get
            {
                return 8 == ((int)this.Value & 8);
            }
        }

        public string DisplayGatewayDataServices
        {
            get
            {
                // Tests the same bit as GatewayDataServices and turns it into localized no or yes
                // text. The three Display getters below follow the same pattern with bits 2, 4 and
                // 8.
                if (1 != ((int)this.Value & 1))
                {
                    return LocalizeManager.Localize.LocalizeString(@"IDS_NO", this.BrowserLocale);
                }

                return LocalizeManager.Localize.LocalizeString(@"IDS_YES", this.BrowserLocale);
            }
        }

        public string DisplayMasterConnectionServices
        {
            get
            {
                if (2 != ((int)this.Value & 2))
                {
                    return LocalizeManager.Localize.LocalizeString(@"IDS_NO", this.BrowserLocale);
                }

                return LocalizeManager.Localize.LocalizeString(@"IDS_YES", this.BrowserLocale);
            }
        }

        public string DisplayHostAdminServices
        {
            get
            {
                if (4 != ((int)this.Value & 4))
                {
                    return LocalizeManager.Localize.LocalizeString(@"IDS_NO", this.BrowserLocale);
                }

                return LocalizeManager.Localize.LocalizeString(@"IDS_YES", this.BrowserLocale);
            }
        }

        public string DisplayHostConnectionServices
        {
            get
            {
                if (8 != ((int)this.Value & 8))
                {
                    return LocalizeManager.Localize.LocalizeString(@"IDS_NO", this.BrowserLocale);
                }

                return LocalizeManager.Localize.LocalizeString(@"IDS_YES", this.BrowserLocale);
            }
        }
    }
}
