/*
 * Describes one host grouping rule and splits its Content string into display parts according to
 * RuleType. Tag content is read as "first,second" and IPv4 content as "address(count)"; AD and AD
 * root rules show Content whole. GroupName is set in encoded form by
 * HostGroupingRuleItem.TranslateGroupIdToNames, which GroupNameDisplay decodes and RuleDisplay
 * passes on unchanged.
 */
using Proxy.Common;
using Proxy.Common.Enums;
using static Proxy.Common.Resources.LocalizeManager;
using Proxy.Common.Utils;

namespace Proxy.Entity.Web
{
    public partial class HostGroupingRule : BrineLioBase
    {
        public DomainInfoCollection SearchDomains { get; set; } //Valid AD Domain Names Retrieved by Service
        public string GatewayDomain { get; set; } //Gateway Domain

        public string BrowserLocale { get; set; }

        public string Content { get; set; }
        /// <summary>
        /// Group identifier that TranslateGroupIdToNames looks up, lowercased, to produce
        /// GroupName.
        /// </summary>
        public string Group { get; set; }
        public string GroupName { get; set; }

        public string GroupNameDisplay { get { return ProxyUtils.DecodeString(GroupName); } }

        public string Key { get; set; }

        public HostGroupingRuleType RuleType { get; set; }

        public DataState DataState { get; set; }

        #region "Rule Display Properties"

        public string TextOne
        {
            get
            {
                switch (RuleType)
                {
                    case HostGroupingRuleType.AD:
                    case HostGroupingRuleType.AD_Root:
                        return Content;
                    case HostGroupingRuleType.Tag:
                        // Tag content yields the text before the first comma, so "a,b" gives "a".
                        if (!string.IsNullOrEmpty(Content))
                            return Content.Split(',')[0];
                        return string.Empty;
                    case HostGroupingRuleType.IPv4:
                        if (!string.IsNullOrEmpty(Content))
                            return Content.Substring(0, Content.IndexOf('('));
                        return string.Empty;
                    default:
                        return string.Empty;
                }
            }
        }

        public string TextTwo
        {
            get
            {
                switch (RuleType)
                {
                    case HostGroupingRuleType.AD:
                    case HostGroupingRuleType.AD_Root:
                    default:
                        return string.Empty;
                    case HostGroupingRuleType.Tag:
                        // Tag content needs at least one comma, since index 1 of the split is
                        // read; the second part is encoded with EncodeString.
                        if (!string.IsNullOrEmpty(Content))
                            return Proxy.Common.Utils.ProxyUtils.EncodeString(Content.Split(',')[1]);
                        return string.Empty;
                    case HostGroupingRuleType.IPv4:
                        if (!string.IsNullOrEmpty(Content))
                            return Content.Substring(Content.IndexOf('(') + 1, Content.IndexOf(')') - (Content.IndexOf('(') + 1));
                        return "0";
                }
            }
        }

        public string RuleTypeDisplay
        {
            get
            {
                if (RuleType == HostGroupingRuleType.AD) { return Localize.LocalizeString("IDS_HOSTGROUPINGRULE_AD", BrowserLocale); }
                else if (RuleType == HostGroupingRuleType.Tag) { return Localize.LocalizeString("IDS_HOSTGROUPINGRULE_TAG", BrowserLocale); }
                else if (RuleType == HostGroupingRuleType.IPv4) { return Localize.LocalizeString("IDS_HOSTGROUPINGRULE_IPV4", BrowserLocale); }
                else if (RuleType == HostGroupingRuleType.AD_Root) { return Localize.LocalizeString("IDS_HOSTGROUPINGRULE_ADROOT", BrowserLocale); }
                return string.Empty;
            }
        }

        public string EditRuleTitle
        {
            get
            {
                // AD and AD root rules share the AD label in the title, unlike RuleTypeDisplay,
                // and the words "Edit" and "Rule" are fixed English; other rule types fall back to
                // "Edit Rule".
                if (RuleType == HostGroupingRuleType.AD || RuleType == HostGroupingRuleType.AD_Root) { return string.Format("{0} {1} {2}","Edit", Localize.LocalizeString("IDS_HOSTGROUPINGRULE_AD", BrowserLocale),"Rule"); }
                else if (RuleType == HostGroupingRuleType.Tag) { return string.Format("{0} {1} {2}", "Edit", Localize.LocalizeString("IDS_HOSTGROUPINGRULE_TAG", BrowserLocale), "Rule"); }
                else if (RuleType == HostGroupingRuleType.IPv4) { return string.Format("{0} {1} {2}", "Edit", Localize.LocalizeString("IDS_HOSTGROUPINGRULE_IPV4", BrowserLocale), "Rule"); }
                return "Edit Rule";
            }
        }

        #endregion

        public string RuleDisplay
        {
            get
            {
                // Content is encoded here, while GroupName is already encoded, giving
                // "content,group".
                return string.Format("{0},{1}", Proxy.Common.Utils.ProxyUtils.EncodeString(Content), GroupName);
            }
        }
    }
}
