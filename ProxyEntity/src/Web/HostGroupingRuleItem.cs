/*
 * Holds the host grouping rules together with the global grouping group and policy. It exposes the
 * policy as per-member flags, numeric values and a localized label for the UI.
 * TranslateGroupIdToNames replaces group identifiers with names from a lookup table and writes
 * encoded names into each rule's GroupName and into GlobalHostGroupingGroupDisplay.
 */
using Proxy.Common.Enums;
using System.Collections.Generic;

namespace Proxy.Entity.Web
{
    public partial class HostGroupingRuleItem : SettingItemBase
    {
        public HostGroupingRuleCollection Value { get; set; }

        public string GlobalHostGroupingGroup { get; set; }

        public string GlobalHostGroupingGroupDisplay { get; set; }

        public HostGroupingPolicy GlobalHostGroupingPolicy { get; set; }

        public bool UseGlobalHostGroupingGroup { get; set; }

        #region "Group Policy Access Properties"

        /// <summary>
        /// Each flag is true only when GlobalHostGroupingPolicy equals its member, so at most one
        /// of the four is true.
        /// </summary>
        public bool GroupPolicyAdditiveOnly
        {
            get { return GlobalHostGroupingPolicy == HostGroupingPolicy.AdditiveOnly;  }
        }

        public bool GroupPolicyManageIfMatched
        {
            get { return GlobalHostGroupingPolicy == HostGroupingPolicy.ManageIfMatched; }
        }

        public bool GroupPolicyManagement
        {
            get { return GlobalHostGroupingPolicy == HostGroupingPolicy.Managment; }
        }

        public bool GroupPolicyRuleGroupsOnly
        {
            get { return GlobalHostGroupingPolicy == HostGroupingPolicy.RuleGroupsOnly; }
        }

        /// <summary>
        /// Returns the member's GetHashCode, which for an int-backed enum equals its numeric value.
        /// </summary>
        public int GroupPolicyAdditiveOnlyValue
        {
            get { return (HostGroupingPolicy.AdditiveOnly.GetHashCode());  }
        }

        public int GroupPolicyManageIfMatchedValue
        {
            get { return (HostGroupingPolicy.ManageIfMatched.GetHashCode()); }
        }

        public int GroupPolicyManagementValue
        {
            get { return (HostGroupingPolicy.Managment.GetHashCode()); }
        }

        public int GroupPolicyRuleGroupsOnlyValue
        {
            get { return (HostGroupingPolicy.RuleGroupsOnly.GetHashCode()); }
        }

        public string GroupPolicyDisplay
        {
            get
            {
                if(GlobalHostGroupingPolicy == HostGroupingPolicy.AdditiveOnly) { return Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("IDS_GLOBALGROUPINGPOLICY_ADDITIVE", BrowserLocale); }
                else if(GlobalHostGroupingPolicy == HostGroupingPolicy.ManageIfMatched) { return Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("IDS_GLOBALGROUPINGPOLICY_IFMANAGED", BrowserLocale); }
                else if(GlobalHostGroupingPolicy == HostGroupingPolicy.Managment) { return Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("IDS_GLOBALGROUPINGPOLICY_MANAGEMENT", BrowserLocale); }
                else if (GlobalHostGroupingPolicy == HostGroupingPolicy.RuleGroupsOnly) { return Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString("IDS_GLOBALGROUPINGPOLICY_RULEGROUP", BrowserLocale); }
                // Any policy outside the four listed members yields an empty label.
                return string.Empty;
            }
        }

        #endregion


        /// <summary>
        /// Rules other than AD look up their Group in lower case and take the mapped name on a
        /// match; AD rules and misses keep Group itself, and every result is encoded. For example,
        /// with key "g1" mapped to "Sales", a Tag rule with Group "G1" gets EncodeString("Sales").
        /// Keys match only when stored in lower case, unless the dictionary's comparer ignores
        /// case.
        /// </summary>
        public void TranslateGroupIdToNames(Dictionary<string, string> userGroups)
        {
            foreach (HostGroupingRule rule in Value)
            {
                if (rule.RuleType != HostGroupingRuleType.AD && userGroups.ContainsKey(rule.Group.ToLower()))
                    rule.GroupName = Proxy.Common.Utils.ProxyUtils.EncodeString(userGroups[rule.Group.ToLower()]);
                else
                    rule.GroupName = Proxy.Common.Utils.ProxyUtils.EncodeString(rule.Group);
            }

            // The global group is looked up only when UseGlobalHostGroupingGroup is true, and then
            // GlobalHostGroupingGroup must be non-null; otherwise the raw group is encoded as the
            // display value.
            if (UseGlobalHostGroupingGroup && userGroups.ContainsKey(GlobalHostGroupingGroup.ToLower()))
                GlobalHostGroupingGroupDisplay = Proxy.Common.Utils.ProxyUtils.EncodeString(userGroups[GlobalHostGroupingGroup.ToLower()]);
            else
                GlobalHostGroupingGroupDisplay = Proxy.Common.Utils.ProxyUtils.EncodeString(GlobalHostGroupingGroup);
        }
    }
}
