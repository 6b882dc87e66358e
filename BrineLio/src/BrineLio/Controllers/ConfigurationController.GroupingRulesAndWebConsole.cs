/*
 * Serves the settings popups and JSON endpoints for host grouping rules (Active Directory group,
 * Active Directory security group, IP range and tag) and for web console options, all working on
 * the ProxySetting object kept in the HTTP session. HostGroupingRulePopup builds the rule model
 * and the dropdown data for a popup. The Apply*GroupingRule actions validate the posted form and
 * add or edit a rule in the session's HostGroupingRules list. They resolve group ids to names and
 * write the settings back to the session without pushing them anywhere. UpdateHostGroupingRules,
 * called after those edits, sets the grouping policy and calls ApplyGatewaySettings.
 * UpdateWebConsoleSettings and the popup actions follow the same read-session, validate,
 * write-session, apply pattern.
 */
using Microsoft.Owin.Security;
using Microsoft.Win32;
using Proxy.Common;
using Proxy.Common.Enums;
using static Proxy.Common.Resources.LocalizeManager;
using Proxy.Common.Utils;
using Proxy.Data;
using Proxy.Entity.Web;
using Proxy.PrxException;
using Proxy.Security;
using BrineLio.Core;
using BrineLio.Models;
using BrineLio.Models.Misc;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using ProxyEntity = Proxy.Entity;

namespace BrineLio.Controllers
{
    /// <summary>
    /// Configuration Controller
    /// </summary>
    public partial class ConfigurationController : RefactorController
    {
        #region Popup Methods
        #region Host Grouping

        /// <summary>
        /// Displays AddADGroupingRule PartialView, AddIPGroupingRule PartialView or AddTagGroupingRule PartialView
        /// depending on target.
        /// </summary>
        /// <param name="target">0: Active directory rule 1: IP rule 2: Tag rule to be displayed.</param>
        /// <param name="key">Key associated with rule if modify is intended.</param>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult HostGroupingRulePopup(string target, string key)
        {
            // Error handling is in three layers: a failed CheckInitialization gives a logoff error
            // view, InvalidSessionStartException gives the server-session logoff view, and any
            // other exception, including a null rule from an unknown key, is logged and shown in
            // the error popup.
            try
            {
                if (CheckInitialization())
                {
                    // The model is either a fresh rule (no key) or the existing rule taken from
                    // the session, and the view chosen at the end depends only on target.
                    HostGroupingRule hG = null;
                    // An empty or null key means "add"; the blank rule gets DataState.New so a
                    // later save treats it as an insert.
                    if (string.IsNullOrEmpty(key))
                    {
                        hG = new HostGroupingRule();
                        hG.BrowserLocale = this.BrowserLocale();
                        hG.DataState = DataState.New;
                        hG.Content = string.Empty;
                        hG.Key = string.Empty;
                        hG.ExtraInfo = false;
                        // Targets "0" (AD group) and "3" (AD security group) both need the list of
                        // Active Directory search domains; IP and tag rules leave SearchDomains
                        // unset.
                        if (target == "0" || target == "3")
                        {
                            var searcher = GetSessionDirectorySearcher();
                            DomainInfoCollection searchDomains = new DomainInfoCollection();
                            // Only domains flagged IsActiveDirectory are offered, so a non-AD
                            // computer domain never appears in the dropdown.
                            searchDomains.AddRange(searcher.SearchComputerDomains.Where(p => p.IsActiveDirectory));
                            hG.SearchDomains = searchDomains;
                            // For a new rule the preselected domain is the searcher's current
                            // domain; FindIndex below yields -1 when that name is not among the AD
                            // domains.
                            hG.GatewayDomain = searcher.CurrentDomainName;
                            hG.Group = "";
                            // default to the gateway domain if we could find it.
                            ViewData["DomainsListSelectedIndex"] = hG.SearchDomains.FindIndex(d => d.DomainSearchName == hG.GatewayDomain);
                        }
                    }
                    else
                    {
                        // In edit mode the rule is found by Key; if no rule matches, hG is null
                        // and the first member access throws into the generic catch, which returns
                        // the error popup.
                        var settings = (ProxySetting)PrxContext.Current.HttpContext.Session["GatewaySettings"];
                        hG = settings.HostGroupingRules.Value.Where(p => p.Key == key).FirstOrDefault();
                        // For AD rules the stored Content holds the domain name, and for
                        // security-group rules also the keep-hierarchy flag.
                        if (target == "0" || target == "3")
                        {
                            var searcher = GetSessionDirectorySearcher();
                            DomainInfoCollection searchDomains = new DomainInfoCollection();
                            searchDomains.AddRange(searcher.SearchComputerDomains.Where(p => p.IsActiveDirectory));
                            hG.SearchDomains = searchDomains;
                            // Defaults used when Content has no valid "domain|flag" form: the
                            // whole Content is the domain and hierarchy is not kept.
                            bool keepHierarchy = false;
                            string domainName = hG.Content;
                            // Only security-group rules (target "3") carry the flag, written by
                            // ApplyADGroupingRule as "domain|1" or "domain|0".
                            if (target == "3")
                            {
                                var parts = domainName.Split(new char[] { '|' });
                                // Example: "domainA|1" gives domain "domainA" and keepHierarchy
                                // true; "domainA|x" gives domain "domainA" but leaves
                                // keepHierarchy false; "|1" or "domainA" with no bar keeps the
                                // whole Content as the domain name.
                                if (parts.Length == 2 && parts[0].Length > 0)
                                {
                                    domainName = parts[0];
                                    int keepHierarchyFlag = 0;
                                    if (int.TryParse(parts[1], out keepHierarchyFlag))
                                    {
                                        // Only the value 1 turns the option on; 0 or any other
                                        // integer leaves it off.
                                        keepHierarchy = keepHierarchyFlag == 1 ? true : false;
                                    }
                                }
                            }
                            // GatewayDomain is reused here to carry the rule's own domain, so the
                            // view preselects the rule's domain rather than the gateway's.
                            hG.GatewayDomain = domainName;
                            hG.ExtraInfo = keepHierarchy;
                            // default to the gateway domain if we could find it.
                            ViewData["DomainsListSelectedIndex"] = hG.SearchDomains.FindIndex(d => d.DomainSearchName == hG.GatewayDomain);
                        }
                    }
                    // The groups offered depend on the logged-in session token and on whether GWA
                    // access is allowed, so different users can see different group lists.
                    var userGroups = BrineLio.Models.SessionUserGroupRepository.GetUserGroups(ProxyTokenId, IsGWAAccessAllowed);
                    var groupsList = BuildGroupsDropDown(ref userGroups);
                    ViewData["GroupsList"] = groupsList;
                    // Index 0 is the fallback selection when the rule's Group is empty or not a
                    // GUID, as it is for new rules.
                    ViewData["GroupsListSelectedIndex"] = 0;
                    // we need to set the data specifically the index selected to the one of the rule.
                    Guid hgGroupId = Guid.Empty;
                    if (Guid.TryParse(hG.Group, out hgGroupId))
                    {
                        // When the GUID parses but is not in the dropdown list, FindIndex returns
                        // -1 and no group index matches.
                        ViewData["GroupsListSelectedIndex"] = groupsList.ToList().FindIndex(g => g.GroupId == hgGroupId);
                    }
                    // RuleType is set only for new rules; edited rules keep the type already
                    // stored, and the view is chosen by target alone.
                    if (target == "0")
                    {
                        if (string.IsNullOrEmpty(key))
                        {
                            hG.RuleType = HostGroupingRuleType.ActiveDirectoryGroup;
                        }
                        return PartialView("~/Views/Controls/Settings/AddADGroupingRule.ascx", hG);
                    }
                    else if (target == "1")
                    {
                        if (string.IsNullOrEmpty(key))
                        {
                            hG.RuleType = HostGroupingRuleType.IPAddress;
                        }
                        return PartialView("~/Views/Controls/Settings/AddIPGroupingRule.ascx", hG);
                    }
                    else if (target == "2")
                    {
                        if (string.IsNullOrEmpty(key))
                        {
                            hG.RuleType = HostGroupingRuleType.TagRule;
                        }
                        return PartialView("~/Views/Controls/Settings/AddTagGroupingRule.ascx", hG);
                    }
                    else if (target == "3")
                    {
                        if (string.IsNullOrEmpty(key))
                        {
                            hG.RuleType = HostGroupingRuleType.ActiveDirectorySecurityGroup;
                        }
                        // Security-group rules reuse the AD rule view; the view tells them apart
                        // through RuleType and ExtraInfo.
                        return PartialView("~/Views/Controls/Settings/AddADGroupingRule.ascx", hG);
                    }
                    // Any target other than "0" to "3" returns an empty JSON result instead of a
                    // view.
                    return JsonEmptyResult();
                }
                else
                {
                    // The log label says AddHostGroupingRulePopup, so search the logs under that
                    // name for this action's messages.
                    LogManager.PrxLog.WriteWarning("ConfigurationController::AddHostGroupingRulePopup::GatewayDisconnect");
                    // LogOffRedirectError is set along with the logoff view so the later logoff
                    // redirect can show the same message.
                    LogOffRedirectError = CheckInitializationFailedError();
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData() { ExceptionToReport = null, ViewMode = "logoff", Message = CheckInitializationFailedError() });
                }
            }
            catch (Proxy.PrxException.InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::AddHostGroupingRulePopup::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData() { ExceptionToReport = null, ViewMode = "logoff", Message = SERVERSESSIONERROR });
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::AddHostGroupingRulePopup");
                LogManager.PrxLog.WriteException(ex);
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData() { ExceptionToReport = ex });
            }
        }

        /// <summary>
        /// Set the specific rule from the view with the values we expect.
        /// </summary>
        /// <param name="key">Key to look for when this is a modify rule.</param>
        /// <param name="ruletype">IPAddress rule, AD group rule or tag rule type.</param>
        /// <param name="ddlSearchDomains">AD Search domains list index that contains the selected item to display to the user.</param>
        /// <param name="ddlSpecificGroup">Specific group, it can be all users in the user list for the logged in user or all groups in the case of the admin</param>
        /// <param name="cbKeepHierarchy">Keep Hierarchy option, with this options all OUs and subordinates will keep its subordinate structure in different groups</param>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ApplyADGroupingRule(string key, string ruletype, string ddlSearchDomains, string ddlSpecificGroup, string cbKeepHierarchy)
        {
            // Validation failures return a localized JSON error; any exception, including a null
            // rule for an unknown key, is logged and returned through GenerateJsonResult(ex).
            try
            {
                // The edit happens only on the session copy; nothing reaches the gateway until
                // UpdateHostGroupingRules runs ApplyGatewaySettings.
                var settings = (ProxySetting)PrxContext.Current.HttpContext.Session["GatewaySettings"];
                if (!string.IsNullOrEmpty(ddlSpecificGroup))
                {
                    Guid specificGroupGuid;
                    // The group must be a parseable GUID and not the all-zero GUID string;
                    // otherwise execution falls through to the IDS_INVALID_GROUP error below.
                    if ((ddlSpecificGroup != Guid.Empty.ToString()) && Guid.TryParse(ddlSpecificGroup, out specificGroupGuid))
                    {
                        HostGroupingRuleType type;
                        // we send the context domain just in a string buffer separated by | character
                        string content = ddlSearchDomains;
                        // An HTML checkbox posts "on" when checked and nothing when unchecked, so
                        // null or any other value means false.
                        var keepHierarchy = cbKeepHierarchy != null && cbKeepHierarchy.ToLower() == "on";
                        // Only this exact ruletype string selects a security-group rule; any other
                        // value, including null, makes a plain AD group rule.
                        if (ruletype == "hostgroupruleSecurityGroups")
                        {
                            type = HostGroupingRuleType.ActiveDirectorySecurityGroup;
                            // Example: domain "domainA" with the box checked gives Content
                            // "domainA|1", the form HostGroupingRulePopup splits when the rule is
                            // edited again.
                            content += "|" + (keepHierarchy ? "1" : "0"); // add the keep hierarchy option
                        }
                        else
                        {
                            type = HostGroupingRuleType.ActiveDirectoryGroup;
                        }
                        // New rules get a key of "ADD" followed by the current UTC file time; the
                        // "ADD" prefix marks rules created in this session.
                        if (string.IsNullOrEmpty(key))
                        {
                            // Group is stored as an uppercase GUID in braces ("B" format), e.g.
                            // "{6F9619FF-8B86-D011-B42D-00C04FC964FF}".
                            settings.HostGroupingRules.Value.Add(new HostGroupingRule()
                            {
                                Key = "ADD" + DateTime.UtcNow.ToFileTime().ToString(),
                                BrowserLocale = this.BrowserLocale(),
                                DataState = DataState.New,
                                RuleType = type,
                                Content = content,
                                ExtraInfo = keepHierarchy,
                                Group = specificGroupGuid.ToString("B").ToUpper()
                            });
                        }
                        else
                        {
                            // In edit mode the rule must exist in the session list; a missing key
                            // gives a null hR and the catch returns an error result.
                            HostGroupingRule hR = settings.HostGroupingRules.Value.Where(p => p.Key == key).FirstOrDefault();
                            // Rules added in this session keep DataState.New (and an "ADD" key)
                            // when edited, so they are still inserted on save instead of updated;
                            // only rules that came from the gateway become Updated.
                            if (hR.DataState != DataState.New)
                            {
                                if (key.StartsWith("ADD") == false)
                                {
                                    hR.DataState = DataState.Updated;
                                }
                            }
                            hR.RuleType = type;
                            hR.Content = content;
                            hR.ExtraInfo = keepHierarchy;
                            hR.Group = specificGroupGuid.ToString("B").ToUpper();
                        }
                        // ClearDisplay runs before the group names are resolved here, while the IP
                        // and tag actions call it after.
                        settings.ClearDisplay();
                        // Group ids are translated into display names using the cached groups for
                        // this user.
                        var ugs = AllUserGroupsForLoggedInUser();
                        // If translation fails with the cached list, the group list is refreshed
                        // once and translation is retried; the retry's result is not checked.
                        if (!settings.HostGroupingRules.TranslateGroupIdToNames(ugs))
                        {
                            ugs = ForceRefreshUserGroupsForLoggedInUser();
                            settings.HostGroupingRules.TranslateGroupIdToNames(ugs);
                        }
                        // Storing the object again under the session key keeps the session entry
                        // pointing at the edited settings.
                        PrxContext.Current.HttpContext.Session["GatewaySettings"] = settings; // need to update the SESSION
                        return JsonEmptyResult();
                    }
                }
                // Reached when ddlSpecificGroup is empty, is the all-zero GUID string or does not
                // parse as a GUID.
                return GenerateJsonResultError(Localize.LocalizeString("IDS_INVALID_GROUP", this.BrowserLocale()));
            }
            catch (Exception ex)
            {
                // The log label names AddADGroupingRule though the action is ApplyADGroupingRule.
                LogManager.PrxLog.WriteWarning("ConfigurationController::AddADGroupingRule");
                LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Set the specific rule from the view with the values we expect.
        /// </summary>
        /// <param name="key">Key to look for when this is a modify rule.</param>
        /// <param name="txtIpAddress">Type IP address.</param>
        /// <param name="ipv4CountVal">Mask range size.</param>
        /// <param name="ddlSpecificGroup">Specific group, it can be all users in the user list for the logged in user or all groups in the case of the admin</param>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ApplyIPGroupingRule(string key, string txtIpAddress, string ipv4CountVal, string ddlSpecificGroup)
        {
            try
            {
                // The posted value is decoded before validation, so the check and the stored
                // Content both use the decoded address.
                txtIpAddress = ProxyUtils.DecodeInput(txtIpAddress);
                // Only IPv4 addresses are accepted; any other input returns the IDS_FMT_IP_ADDRESS
                // error before the group is looked at.
                if (!ProxyUtils.IsValidIPV4Address(txtIpAddress))
                {
                    return GenerateJsonResultError(Localize.LocalizeString("IDS_FMT_IP_ADDRESS", this.BrowserLocale()));
                }
                // The range is the number of addresses in the block, and a non-numeric value
                // returns the same 1 to 16777215 range error as an out-of-range one.
                int range = -1;
                if (!int.TryParse(ipv4CountVal, out range))
                {
                    return GenerateJsonResultError(string.Format(Localize.LocalizeString("IDS_ERROR_INT_RANGE", this.BrowserLocale()), 1, 16777215));
                }
                // Example: "0" and "16777216" are rejected, while "1" and "256" pass.
                if (range < 1 || range > 16777215)
                {
                    return GenerateJsonResultError(string.Format(Localize.LocalizeString("IDS_ERROR_INT_RANGE", this.BrowserLocale()), 1, 16777215));
                }
                Guid specificGroupGuid;
                if (!string.IsNullOrEmpty(ddlSpecificGroup))
                {
                    // The same group rule applies as in ApplyADGroupingRule: empty, all-zero or
                    // unparseable values fall through to IDS_INVALID_GROUP.
                    if ((ddlSpecificGroup != Guid.Empty.ToString()) && Guid.TryParse(ddlSpecificGroup, out specificGroupGuid))
                    {
                        // The settings are read under "GATEWAYSETTINGS" here, while the AD actions
                        // and UpdateHostGroupingRules use "GatewaySettings".
                        var settings = (ProxySetting)PrxContext.Current.HttpContext.Session["GATEWAYSETTINGS"];
                        if (string.IsNullOrEmpty(key))
                        {
                            // Content takes the form "address(range)": address a.b.c.d with range
                            // 256 is stored as "a.b.c.d(256)".
                            settings.HostGroupingRules.Value.Add(new HostGroupingRule()
                            {
                                Key = "ADD" + DateTime.UtcNow.ToFileTime().ToString(),
                                BrowserLocale = this.BrowserLocale(),
                                DataState = DataState.New,
                                RuleType = HostGroupingRuleType.IPAddress,
                                Content = string.Format("{0}({1})", txtIpAddress, range),
                                Group = specificGroupGuid.ToString("B").ToUpper()
                            });
                        }
                        else
                        {
                            // Editing an IP rule always sets RuleType to IPAddress, whatever type
                            // the matched rule had before.
                            HostGroupingRule hR = settings.HostGroupingRules.Value.Where(p => p.Key == key).FirstOrDefault();
                            // Rules created in this session stay New so they are inserted on save;
                            // only gateway-sourced rules move to Updated.
                            if (hR.DataState != DataState.New)
                            {
                                if (!key.StartsWith("ADD"))
                                {
                                    hR.DataState = DataState.Updated;
                                }
                            }
                            hR.RuleType = HostGroupingRuleType.IPAddress;
                            hR.Content = string.Format("{0}({1})", txtIpAddress, range);
                            hR.Group = specificGroupGuid.ToString("B").ToUpper();
                        }
                        // Names are resolved with the cached groups first and a refreshed list
                        // once if that fails, as in the AD action.
                        var ugs = AllUserGroupsForLoggedInUser();
                        if (!settings.HostGroupingRules.TranslateGroupIdToNames(ugs))
                        {
                            ugs = ForceRefreshUserGroupsForLoggedInUser();
                            settings.HostGroupingRules.TranslateGroupIdToNames(ugs);
                        }
                        // Here ClearDisplay runs after name translation, just before the settings
                        // are written back to the session.
                        settings.ClearDisplay();
                        PrxContext.Current.HttpContext.Session["GATEWAYSETTINGS"] = settings; // need to update the SESSION
                        return JsonEmptyResult();
                    }
                }
                // A bad or missing group gets the invalid-group error even when the IP and range
                // were valid.
                return GenerateJsonResultError(Localize.LocalizeString("IDS_INVALID_GROUP", this.BrowserLocale()));
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::AddIPGroupingRule");
                LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Set the specific rule from the view with the values we expect.
        /// </summary>
        /// <param name="key">Key to look for when this is a modify rule.</param>
        /// <param name="txtTagName">Type the tag name.</param>
        /// <param name="txtTagValue">Type the tag value (can be empty).</param>
        /// <param name="ddlSpecificGroup">Specific group, it can be all users in the user list for the logged in user or all groups in the case of the admin</param>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ApplyTagGroupingRule(string key, string txtTagName, string txtTagValue, string ddlSpecificGroup)
        {
            try
            {
                // Both inputs are decoded first, so every length and character check below applies
                // to the decoded text.
                txtTagName = ProxyUtils.DecodeInput(txtTagName);
                txtTagValue = ProxyUtils.DecodeInput(txtTagValue);
                // A missing tag name throws; the generic catch turns this and the other
                // BrineLioExceptions below into a JSON error through GenerateJsonResult.
                if (string.IsNullOrEmpty(txtTagName))
                {
                    // Tag Name Must be set!
                    throw new BrineLioException(Localize.LocalizeString("IDS_INVALID_TAGNAME", this.BrowserLocale()));
                }
                // Tag Names Can Not START With Prx or be exactly *
                if (!string.IsNullOrEmpty(txtTagName))
                {
                    // Tag names are reserved when equal to "*" or starting with "Prx" in any
                    // letter case, e.g. "prxOwner" is rejected; this check runs before the
                    // character check so "*" gets the reserved-name message rather than the format
                    // one.
                    if (txtTagName.Equals("*") || txtTagName.StartsWith("Prx", StringComparison.CurrentCultureIgnoreCase))
                    {
                        throw new BrineLioException(string.Format(Localize.LocalizeString("IDS_TAG_RESERVED", this.BrowserLocale()), '*', "Prx"));
                    }
                }
                // verify special characters
                if (!string.IsNullOrEmpty(txtTagName) && !Regex.IsMatch(txtTagName, @"^[a-zA-Z0-9_]+$"))
                {
                    // Names must consist only of ASCII letters, digits and underscores, so "Env-1"
                    // or "Env Name" is rejected while "Env_1" passes.
                    throw new BrineLioException(Localize.LocalizeString("IDS_TAG_NAME_WRONG_FORMAT", this.BrowserLocale()));
                }
                // The name may be at most 128 characters and the value at most 1024; the value may
                // be empty.
                if (!string.IsNullOrEmpty(txtTagName) && txtTagName.Length > 128)
                {
                    throw new BrineLioException(string.Format(Localize.LocalizeString("IDS_FMT_MAX_CHARS", this.BrowserLocale()), 128, "tag name"));
                }
                if (!string.IsNullOrEmpty(txtTagValue) && txtTagValue.Length > 1024)
                {
                    throw new BrineLioException(string.Format(Localize.LocalizeString("IDS_FMT_MAX_CHARS", this.BrowserLocale()), 1024, "tag value"));
                }
                // A null value becomes an empty string so Content is "name," rather than carrying
                // a null.
                if (string.IsNullOrEmpty(txtTagValue))
                {
                    txtTagValue = string.Empty;
                }
                Guid specificGroupGuid;
                // Same group checks as the other Apply actions; failure returns IDS_INVALID_GROUP
                // after the tag checks have passed.
                if (!string.IsNullOrEmpty(ddlSpecificGroup))
                {
                    if ((ddlSpecificGroup != Guid.Empty.ToString()) && Guid.TryParse(ddlSpecificGroup, out specificGroupGuid))
                    {
                        var settings = (ProxySetting)PrxContext.Current.HttpContext.Session["GATEWAYSETTINGS"];
                        if (string.IsNullOrEmpty(key))
                        {
                            // Content joins name and value with a comma: name "Env" and value
                            // "Prod" give "Env,Prod", and an empty value gives "Env,".
                            settings.HostGroupingRules.Value.Add(new HostGroupingRule()
                            {
                                Key = "ADD" + DateTime.UtcNow.ToFileTime().ToString(),
                                BrowserLocale = this.BrowserLocale(),
                                DataState = DataState.New,
                                RuleType = HostGroupingRuleType.TagRule,
                                Content = string.Format("{0},{1}", txtTagName, txtTagValue), // proper format: "tag=value" split char = ','
                                Group = specificGroupGuid.ToString("B").ToUpper()
                            });
                        }
                        else
                        {
                            // An edited rule must exist under this key; its RuleType is forced to
                            // TagRule.
                            HostGroupingRule hR = settings.HostGroupingRules.Value.Where(p => p.Key == key).FirstOrDefault();
                            if (hR.DataState != DataState.New)
                            {
                                // Session-added rules ("ADD" keys, state New) are not marked
                                // Updated so they are still inserted on save.
                                if (!key.StartsWith("ADD"))
                                {
                                    hR.DataState = DataState.Updated;
                                }
                            }
                            hR.RuleType = HostGroupingRuleType.TagRule;
                            hR.Content = string.Format("{0},{1}", txtTagName, txtTagValue);
                            hR.Group = specificGroupGuid.ToString("B").ToUpper();
                        }
                        // Group ids are resolved to names with one forced refresh if the cached
                        // groups fail.
                        var ugs = AllUserGroupsForLoggedInUser();
                        if (!settings.HostGroupingRules.TranslateGroupIdToNames(ugs))
                        {
                            ugs = ForceRefreshUserGroupsForLoggedInUser();
                            settings.HostGroupingRules.TranslateGroupIdToNames(ugs);
                        }
                        // The display is cleared after translation and before the settings are
                        // written back to the session.
                        settings.ClearDisplay();
                        PrxContext.Current.HttpContext.Session["GATEWAYSETTINGS"] = settings; // need to update the SESSION
                        return JsonEmptyResult();
                    }
                }
                // A missing, all-zero or unparseable group returns the invalid-group error.
                return GenerateJsonResultError(Localize.LocalizeString("IDS_INVALID_GROUP", this.BrowserLocale()));
            }
            catch (Exception ex)
            {
                // The log label names AddTagGroupingRule though the action is
                // ApplyTagGroupingRule.
                LogManager.PrxLog.WriteWarning("ConfigurationController::AddTagGroupingRule");
                LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        /// <summary>
        /// Updates HostGrouping rules.
        /// </summary>
        /// <param name="rbGroupingOption">Grouping by Tag or OwnerAD</param>
        /// <returns>JSON empty to proceed or JSON message to display error.</returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult UpdateHostGroupingRules(int rbGroupingOption)
        {
            try
            {
                // This commit step expects the Apply*GroupingRule actions to have already put
                // their added or edited rules in the session settings.
                if (CheckInitialization())
                {
                    // delete/modify/add rules should already be in SESSION
                    var settings = (ProxySetting)PrxContext.Current.HttpContext.Session["GatewaySettings"];
                    // The posted integer is cast straight to HostGroupingPolicy with no range
                    // check, so its value must match one of the enum's members.
                    settings.HostGroupingRules.GlobalHostGroupingPolicy = (HostGroupingPolicy)rbGroupingOption; // set the grouping policy
                    // The settings are written back to the session before ApplyGatewaySettings,
                    // which runs with only the HostGroupingRules group selected.
                    PrxContext.Current.HttpContext.Session["GatewaySettings"] = settings;
                    // now apply the modified gateway settings if connection is online
                    ApplyGatewaySettings(SettingGroup.HostGroupingRules);
                    // Success returns an empty JSON result; errors go through the logoff or
                    // exception JSON results below.
                    return JsonEmptyResult();
                }
                else
                {
                    LogManager.PrxLog.WriteWarning("ConfigurationController::UpdateHostGroupingRules::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError();
                    // A JSON action reports a failed initialization with a logoff JSON result
                    // instead of the error popup view.
                    return GenerateJsonResultLogoff(CheckInitializationFailedError());
                }
            }
            catch (Proxy.PrxException.InvalidSessionStartException)
            {
                // An invalid session start forces a logoff with the server-session message.
                LogManager.PrxLog.WriteWarning("ConfigurationController::UpdateHostGroupingRules::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateJsonResultLogoff(SERVERSESSIONERROR);
            }
            catch (Exception ex)
            {
                // Any other failure, including the apply step, is logged and returned as a JSON
                // error.
                LogManager.PrxLog.WriteWarning("ConfigurationController::UpdateHostGroupingRules");
                LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }
        #endregion

        #region WebConsole Settings Presentation
        /// <summary>
        /// Gets WebConsole settings Popup for rendering.
        /// </summary>
        /// <returns>Partial View with WebConsoleSettings user control.</returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult WebConsoleSettingsPopup()
        {
            try
            {
                // The popup renders straight from the session settings; nothing is changed here.
                if (CheckInitialization())
                {
                    var settings = (ProxySetting)PrxContext.Current.HttpContext.Session["GATEWAYSETTINGS"];

                    // The whole ProxySetting object is the view's model, so the view reads the
                    // WebConsole* values from it.
                    return PartialView("~/Views/Controls/Settings/WebConsoleSettings.ascx", settings);
                }
                else
                {
                    // When initialization fails, the logoff error message is stored and the error
                    // popup is shown in logoff mode.
                    LogManager.PrxLog.WriteWarning("ConfigurationController::WebConsoleSettingsPopup::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError();
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData() { ExceptionToReport = null, ViewMode = "logoff", Message = CheckInitializationFailedError() });
                }
            }
            catch (Proxy.PrxException.InvalidSessionStartException)
            {
                // An invalid session start shows the logoff view with the server-session message.
                LogManager.PrxLog.WriteWarning("ConfigurationController::WebConsoleSettingsPopup::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData() { ExceptionToReport = null, ViewMode = "logoff", Message = SERVERSESSIONERROR });
            }
            catch (Exception ex)
            {
                // Other exceptions are logged and passed to the error popup for display.
                LogManager.PrxLog.WriteWarning("ConfigurationController::WebConsoleSettingsPopup");
                LogManager.PrxLog.WriteException(ex);
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData() { ExceptionToReport = ex });
            }
        }

        /// <summary>
        /// Set the gateway settings from the web console settings view
        /// </summary>
        /// <param name="ddlDefaultTableSize">Default Table value.</param>
        /// <param name="rbDisplayCustomStyle">Display custom style?</param>
        /// <param name="rbHideDisabledTabs">Hide featuers that are disabled?</param>
        /// <param name="txtGatewayMessage">Banner text to be displayed.</param>
        /// <param name="rbShowQuickConnect">Show quick connect menu?</param>
        /// <returns>JSON error or JSON empty result if successful</returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult UpdateWebConsoleSettings(
            string ddlDefaultTableSize,
            bool rbDisplayCustomStyle,
            bool rbHideDisabledTabs,
            string txtGatewayMessage, bool rbShowQuickConnect)
        {
            try
            {
                // All validation happens before any setting is assigned, so a rejected value
                // leaves the session settings unchanged.
                if (CheckInitialization())
                {
                    var settings = (ProxySetting)PrxContext.Current.HttpContext.Session["GATEWAYSETTINGS"];
                    // The banner text is decoded from its posted encoding before it is stored.
                    string decodeHTMLMessage = ProxyUtils.DecodeInput(txtGatewayMessage);
                    int defaultTableValue = 0;
                    // Example: "abc" returns the need-number error naming the default-table-rows
                    // label.
                    if (int.TryParse(ddlDefaultTableSize, out defaultTableValue) == false) // "LBL_DEFAULT_TABLE_ROWS"
                    {
                        return GenerateJsonResultError(string.Format(Localize.LocalizeString("IDS_FMT_NEED_NUMBER", this.BrowserLocale()), Localize.LocalizeString("LBL_DEFAULT_TABLE_ROWS", this.BrowserLocale())));
                    }
                    // Bounds come from the settings object; if they were 10 and 100, "150" would
                    // return the out-of-range error naming both bounds, and "25" would pass.
                    if (defaultTableValue < settings.WebConsoleDefaultTableSizeMin || defaultTableValue > settings.WebConsoleDefaultTableSizeMax)
                    {
                        return GenerateJsonResultError(string.Format(Localize.LocalizeString("IDS_FMT_OUT_OF_RANGE", this.BrowserLocale()), Localize.LocalizeString("LBL_DEFAULT_TABLE_ROWS", this.BrowserLocale()), settings.WebConsoleDefaultTableSizeMin, settings.WebConsoleDefaultTableSizeMax));
                    }
                    // Each setting is written through its Value property.
                    settings.WebConsoleDefaultTableSize.Value = defaultTableValue; // "LBL_DEFAULT_TABLE_ROWS"
                    settings.WebConsoleDisplayCustomStyle.Value = rbDisplayCustomStyle;
                    settings.WebConsoleHideInactiveTab.Value = rbHideDisabledTabs;
                    settings.WebConsoleGatewayMessage.Value = decodeHTMLMessage;
                    settings.WebConsoleShowQuickConnect.Value = rbShowQuickConnect;
                    // The session is updated before ApplyGatewaySettings so the apply step works
                    // on the new web console values.
                    PrxContext.Current.HttpContext.Session["GATEWAYSETTINGS"] = settings; // need to update the SESSION
                    // Only the WebConsole setting group is applied here.
                    ApplyGatewaySettings(SettingGroup.WebConsole);
                    // After the apply, SiteManager checks the site configuration against the
                    // current HttpContext.
                    SiteManager.CheckAndUpdateConfig(this.HttpContext);
                }
                else
                {
                    // Initialization failure is reported as a logoff JSON result with the stored
                    // message.
                    LogManager.PrxLog.WriteWarning("ConfigurationController::UpdateWebConsoleSettings::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError();
                    return GenerateJsonResultLogoff(CheckInitializationFailedError());
                }
                // Reached only on success; validation failures have already returned their JSON
                // errors.
                return JsonEmptyResult();
            }
            catch (Proxy.PrxException.InvalidSessionStartException)
            {
                // An invalid session start forces a logoff with the server-session message.
                LogManager.PrxLog.WriteWarning("ConfigurationController::UpdateWebConsoleSettings::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateJsonResultLogoff(SERVERSESSIONERROR);
            }
            catch (Exception ex)
            {
                // Any other exception, including one from the apply or config steps, is logged and
                // returned as a JSON error.
                LogManager.PrxLog.WriteWarning("ConfigurationController::UpdateWebConsoleSettings");
                LogManager.PrxLog.WriteException(ex);
                return GenerateJsonResult(ex);
            }
        }

        #endregion

        #region additional gateways configuration popup
        /// <summary>
        /// Renders the additional gateways popup with the session settings as its model, using the
        /// same initialization and error handling as the other popups.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult AdditionalGatewaysPopup()
        {
            try
            {
                if (CheckInitialization())
                {
                    // The settings are only read here; this action changes nothing.
                    var settings = (ProxySetting)PrxContext.Current.HttpContext.Session["GATEWAYSETTINGS"];
                    return PartialView("~/Views/Controls/Settings/AdditionalGateways.ascx", settings);
                }
                else
                {
                    // When initialization fails, the logoff error is stored and the error popup is
                    // shown in logoff mode.
                    LogManager.PrxLog.WriteWarning("ConfigurationController::AdditionalGatewaysPopup::GatewayDisconnect");
                    LogOffRedirectError = CheckInitializationFailedError();
                    return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData() { ExceptionToReport = null, ViewMode = "logoff", Message = CheckInitializationFailedError() });
                }
            }
            catch (Proxy.PrxException.InvalidSessionStartException)
            {
                // Log labels in both catch blocks name HostonDemandSettingsPopup, so this action's
                // warnings appear under that name.
                LogManager.PrxLog.WriteWarning("ConfigurationController::HostonDemandSettingsPopup::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData() { ExceptionToReport = null, ViewMode = "logoff", Message = SERVERSESSIONERROR });
            }
            catch (Exception ex)
            {
                // Other exceptions are logged and shown in the error popup.
                LogManager.PrxLog.WriteWarning("ConfigurationController::HostonDemandSettingsPopup");
                LogManager.PrxLog.WriteException(ex);
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData() { ExceptionToReport = ex });
            }
        }
        #endregion

        #endregion
    }
}
