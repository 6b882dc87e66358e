/*
 * Shared helpers for the controller's pages: they check and format network, port, day and cipher
 * input, search hosts and build their context menus, build group trees and drop-downs, merge and
 * edit security entries, and export rows to Excel or CSV. Host rows pass through
 * ApplyUserHostSecurity before SetHostContextMenu, because the menu reads the ConnPerm, DelPerm
 * and SecPerm flags and the access masks set there. Menus are hand-built JSON text stored on each
 * host or group. Rights edits change IsSelected flags, and ProcessHelper always re-derives the
 * general rights from the specific ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Web;
using System.Web.Mvc;

using Proxy.Common;
using Proxy.Common.Enums;
using Proxy.Common.Resources;
using Proxy.Common.Utils;
using Proxy.Entity.Web;
using Proxy.Entity.Security;
using Proxy.SDK;
using BrineLio.Core;
using BrineLio.Models;
using BrineLio.Models.Hosts;
using BrineLio.Models.Misc;
using Proxy.PrxException;
using Kendo.Mvc;
using Kendo.Mvc.UI;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Newtonsoft.Json;

namespace BrineLio.Controllers
{
    public partial class RefactorController : ApplicationController
    {
        #region 'Pre-Refactoring'...

        /// <summary>
        /// Appends one list entry for this value plus a comma, and clears bNew when it matches the
        /// range value. When networkVal equals both values it is appended twice.
        /// </summary>
        protected void Helper(ref StringBuilder sb, ref bool bNew, string networkVal, string networkValue, string networkRangeValue)
        {
            // The result is what this appends to sb and whether it clears bNew. A value other than
            // networkValue is kept as typed. For example, networkVal "A", networkValue "A" and
            // networkRangeValue "B" skip the first branch, take the second, clear bNew and append
            // "B,", so the edited entry is replaced by the new one.
            if (!networkVal.Equals(networkValue))
            {
                sb.Append(networkVal);
                sb.Append(",");
            }
            else if (!networkVal.Equals(networkRangeValue))
            {
                bNew = false;
                sb.Append(networkRangeValue);
                sb.Append(",");
            }
            // This test runs after either branch above. A networkVal that differs from
            // networkValue but equals networkRangeValue is appended by the first branch and again
            // here, and bNew is cleared.
            if (networkVal.Equals(networkRangeValue))
            {
                bNew = false;
                sb.Append(networkVal);
                sb.Append(",");
            }
        }

        /// <summary>
        /// Index 0 appends a new entry under the highest key plus 1, and starting at key 1 when the
        /// dictionary is empty. Any other index overwrites or adds that key. The dictionary is
        /// changed in place.
        /// </summary>
        protected string GenerateRestrictionList(int index, Dictionary<int, string> dict, string networkValue, string networkRangeValue)
        {
            StringBuilder sb = new StringBuilder();
            // For example, keys {1, 3} with index 0 add the value under key 4, and an empty
            // dictionary starts at key 1. Index 2 on keys {1, 2} replaces the value at key 2
            // instead.
            if (index == 0)
                dict.Add((dict.Keys.Count == 0 ? 0 : dict.Keys.Max()) + 1, networkRangeValue);
            else
                dict[index] = networkRangeValue;
            // Every value is rejoined, so the result always holds the whole list, not just the
            // changed entry.
            foreach (string strip in dict.Values)
                sb.Append(strip + ",");
            // Only the trailing comma is removed. An entry is always added or set first, so the
            // list has at least one value.
            return sb.ToString().TrimEnd(',');
        }

        /// <summary>
        /// Days are numbered 1 for Sunday through 7 for Saturday. For example, Monday and Friday
        /// give "2,6". No days give an empty string.
        /// </summary>
        protected string DaysString(bool cbSunday, bool cbMonday, bool cbTuesday, bool cbWednesday, bool cbThursday, bool cbFriday, bool cbSaturday)
        {
            // Each later day adds a comma only once something precedes it, so the list never
            // starts with a comma. Sunday alone gives "1", and Sunday with Saturday gives "1,7".
            StringBuilder days = new StringBuilder();
            if (cbSunday)
                days.Append("1");
            if (cbMonday)
                days.Append(days.Length > 0 ? ",2" : "2");
            if (cbTuesday)
                days.Append(days.Length > 0 ? ",3" : "3");
            if (cbWednesday)
                days.Append(days.Length > 0 ? ",4" : "4");
            if (cbThursday)
                days.Append(days.Length > 0 ? ",5" : "5");
            if (cbFriday)
                days.Append(days.Length > 0 ? ",6" : "6");
            if (cbSaturday)
                days.Append(days.Length > 0 ? ",7" : "7");
            return days.ToString();
        }

        protected string ValidateNetworkAddressInput(NetworkItemType itemType, string txtIpv4Mask, string txtIpAddress, string ipv6MaskVal, string ipv4CountVal)
        {
            // A kind that none of the branches below matches passes the address check and then
            // returns this empty string.
            string networkVal = string.Empty;
            if (itemType == NetworkItemType.IPv6Single || itemType == NetworkItemType.IPv6Subnet)
            {
                if (!ProxyUtils.IsValidIPV6Address(txtIpAddress))
                    throw new BrineLioException(LocalizeManager.Localize.LocalizeString("IDS_FMT_IP_ADDRESS", BrowserLocale()));
            }
            else if (!ProxyUtils.IsValidIPV4Address(txtIpAddress))
                throw new BrineLioException(LocalizeManager.Localize.LocalizeString("IDS_FMT_IP_ADDRESS", BrowserLocale()));

            if (itemType == NetworkItemType.IPv4Single || itemType == NetworkItemType.IPv6Single)
                networkVal = txtIpAddress;
            else if (itemType == NetworkItemType.IPv4Subnet)
            {
                if (!ProxyUtils.IsValidIPV4Address(txtIpv4Mask))
                    throw new BrineLioException(LocalizeManager.Localize.LocalizeString("IDS_ERROR_VALID_MASK", BrowserLocale()));
                networkVal = txtIpAddress + "[" + txtIpv4Mask + "]";
            }
            else if (itemType == NetworkItemType.IPv4Range)
            {
                int val = -1;
                // The count must parse as an integer from 1 to 16777215. The text as typed is
                // appended, not the parsed number, so "010" passes as 10 but is kept as "010". The
                // IPv6 prefix below is handled the same way.
                if (int.TryParse(ipv4CountVal, out val) && (val >= 1 && val <= 16777215))
                    networkVal = txtIpAddress + "(" + ipv4CountVal + ")";
                else
                    throw new BrineLioException(string.Format(LocalizeManager.Localize.LocalizeString("IDS_ERROR_INT_RANGE", BrowserLocale()), 1, 16777215));
            }
            else if (itemType == NetworkItemType.IPv6Subnet)
            {
                int val = -1;
                // The IPv6 prefix length must be between 10 and 128, for example "fe80::1/64".
                if (int.TryParse(ipv6MaskVal, out val) && (val >= 10 && val <= 128))
                    networkVal = txtIpAddress + "/" + ipv6MaskVal;
                else
                    throw new BrineLioException(string.Format(LocalizeManager.Localize.LocalizeString("IDS_ERROR_INT_RANGE", BrowserLocale()), 10, 128));
            }
            return networkVal;
        }

        /// <summary>
        /// Joins the entries with no separator. "EN" entries are skipped, and everything from the
        /// first "DS" onward is dropped. For example, "A,EN,B,DS,C" gives "AB".
        /// </summary>
        protected string CreateCipherString(string input)
        {
            string cipherList = string.Empty;
            // Entries are split on commas without trimming, so " EN" with a leading space is kept
            // rather than skipped. An empty input yields an empty result.
            string[] ciphers = input.Split(',');
            foreach (string cipher in ciphers)
            {
                if (cipher.Equals("EN"))
                    continue;
                if (cipher.Equals("DS"))
                    break;
                cipherList += cipher;
            }
            return cipherList;
        }

        /// <summary>
        /// Turns the port field into a number and accepts two special texts in place of a number.
        /// txtPort must not be null, since Equals is called on it. A null or empty standardText2
        /// turns off the second special text.
        /// </summary>
        protected int ExractPortValue(string txtPort, bool portEnabled, string standardText, int defaultPort, string standardText2)
        {

            int port = 0;
            // The first standard text gives port 0 and the second gives defaultPort, but only when
            // the port is enabled. Otherwise the result is 0. Any other text must be a number from
            // 1 to 65534.
            if (txtPort.Equals(standardText))
            {
                if (portEnabled)
                    port = 0;
            }
            else if (!string.IsNullOrEmpty(standardText2) && txtPort.Equals(standardText2))
            {
                if (portEnabled)
                    port = defaultPort;
            }
            else if (!int.TryParse(txtPort, out port) || (port < 1 || port > 65534))
                throw new BrineLioException(string.Format(LocalizeManager.Localize.LocalizeString("IDS_ERROR_INT_RANGE", BrowserLocale()), 1, 65534));

            // When neither special text matched, port holds the value TryParse wrote, so "8080"
            // returns 8080. Out-of-range or non-numeric text never reaches this line.
            return port;
        }

        /// <summary>
        /// Null or empty values are returned unchanged rather than as "{}".
        /// </summary>
        protected string AddBraces(string val)
        {
            // For example, "abc" gives "{abc}".
            if (!string.IsNullOrEmpty(val))
                return "{" + val + "}";
            else
                return val;
        }

        /// <summary>
        /// Loads one page of hosts in a group that match the client's filters, then prepares each
        /// host for display. The filters are normalized and placed in a UserHostSearchCriteria
        /// together with the user's token, category, time offset and date format. The repository
        /// fills totalCount and returns the page, and ApplyUserHostSecurity sets the per-host
        /// rights. The loop then sets the link flags and the context-menu JSON on each host.
        /// </summary>
        protected IEnumerable<UserHost> SearchHostsForCriteria(Guid groupId, string sortExpression, int pageSize, int pageNumber, string stationName, string hostPIN, string machineName, string ipAddress, string hostVersion, string startTime, string endTime, string loggedInUser, string filterStatus, string subscription, out int totalCount)
        {
            // totalCount must be assigned before the method can return, and the repository call
            // below overwrites it with the real count.
            totalCount = 0;

            UserHostSearchCriteria criteria = new UserHostSearchCriteria();

            // The client sends the literal text "null" for blank fields. Date filters only treat
            // that literal as null, while the text filters also treat empty strings as null.
            if (!string.IsNullOrEmpty(startTime) && startTime.Equals("null"))
                startTime = null;
            if (!string.IsNullOrEmpty(endTime) && endTime.Equals("null"))
                endTime = null;
            if (string.IsNullOrEmpty(stationName) || stationName.Equals("null"))
                stationName = null;
            if (string.IsNullOrEmpty(hostPIN) || hostPIN.Equals("null"))
                hostPIN = null;
            if (string.IsNullOrEmpty(machineName) || machineName.Equals("null"))
                machineName = null;
            if (string.IsNullOrEmpty(ipAddress) || ipAddress.Equals("null"))
                ipAddress = null;
            if (string.IsNullOrEmpty(hostVersion) || hostVersion.Equals("null"))
                hostVersion = null;
            if (string.IsNullOrEmpty(loggedInUser) || loggedInUser.Equals("null"))
                loggedInUser = null;
            // A missing status filter falls back to "All" rather than null.
            if (string.IsNullOrEmpty(filterStatus) || filterStatus.Equals("null"))
                filterStatus = "All";

            // Text filters pass through EscapeInputStringQuery. Dates are decoded with DecodeInput
            // and parsed only when present, so a missing date becomes a null bound.
            // EncodeStationName is false, so the station name is only escaped.
            criteria = new UserHostSearchCriteria
            {
                GroupId = groupId,
                StationName = ProxyUtils.EscapeInputStringQuery(stationName),
                HostPIN = ProxyUtils.EscapeInputStringQuery(hostPIN),
                MachineName = ProxyUtils.EscapeInputStringQuery(machineName),
                LoggedInUser = ProxyUtils.EscapeInputStringQuery(loggedInUser),
                IpAddress = ProxyUtils.EscapeInputStringQuery(ipAddress),
                HostVersion = ProxyUtils.EscapeInputStringQuery(hostVersion),
                ConnectStartTime = !string.IsNullOrEmpty(startTime) ? TransformUtils.ParseDateTime(ProxyUtils.DecodeInput(startTime)) : null,
                ConnectEndTime = !string.IsNullOrEmpty(endTime) ? TransformUtils.ParseDateTime(ProxyUtils.DecodeInput(endTime)) : null,
                FilterStatus = ProxyUtils.EscapeInputStringQuery(filterStatus),
                RowsPerPage = pageSize,
                PageNumber = pageNumber,
                SortExpression = sortExpression,
                LocalTimeOffset = GatewayUserTimeOffset,
                DateTimeFormat = UserDateTimeFormat,
                TokenId = ProxyTokenId,
                UserCategory = ProxyUserCategory,
                DisplayAllActiveRecording = DisplayAllActiveRecording,
                IdentityId = ProxyIdentityId,
                EncodeStationName = false,
                Subscription = subscription
            };


            // Limited administrators are restricted to their primary workstation both in the query
            // and again in ApplyUserHostSecurity.
            if (ProxyUserCategory == UserCategoryEnum.LimitedAdministrator)
                criteria.WorkstationId = LoggedinUserPrimaryWorkstation;

            // The rights pass runs before the loop, so SetHostContextMenu sees ConnPerm, DelPerm,
            // SecPerm and the access masks already set. Its result is a filled collection, so the
            // loop below changes the same host objects that are returned.
            IEnumerable<UserHost> userHostCollection = ApplyUserHostSecurity(SessionUserHostRepository.GetHostForGroup(criteria, out totalCount, IsOperationModeHosted));

            HostContextMenu cm = null;

            // ManageHosts is checked once against the gateway data access mask and shared by every
            // host. It also goes into ViewData for the view.
            bool manageHosts = GatewayContext.SecurityManager.CheckPermission((int)GatewayDataRightsKey.ManageHosts, GatewayAccess.DataMaxAccess);
            this.ViewData["ManageHosts"] = manageHosts;

            bool isMasterReady;
            // The return value feeds the clickOnceReady parameter of SetHostContextMenu.
            bool isCoImplantedReady = IsBrowserHostLinkable(out isMasterReady);
            bool isWin = BrowserInfo.BrowserOSType.Equals("win");

            // The cookie must hold exactly "true". A missing cookie or any other value leaves
            // isMasterTheDefault false, so an Installed Master link on its own does not set
            // DisplayLink.
            var ccSG = System.Web.HttpContext.Current.Request.Cookies.Get("ProxyProMasterIsDefault");
            bool isMasterTheDefault = ccSG != null && ccSG.Value == "true";

            bool displayRemoteTerminal = isWin;
            foreach (UserHost userHost in userHostCollection)
            {
                // The fourth argument is the Windows-browser flag and fills SetHostContextMenu's
                // masterReady parameter. The isMasterReady value computed above is not passed.
                cm = SetHostContextMenu(userHost, manageHosts, isCoImplantedReady, displayRemoteTerminal, IsLimitedAdministrator || IsLimitedSubAdmin, isWin, BrowserInfo.IsEmbeddedBrowserInMaster);
                userHost.IsModEnabled = IsMODLicensed;
                // The generic link is shown when ClickOnce is offered, or when the Installed
                // Master is offered and a cookie marks it as the default.
                userHost.DisplayLink = cm.DisplayClickOnceLink || (cm.DisplayMasterLink && isMasterTheDefault);
                userHost.DisplayWebRCLink = cm.DisplayWebRCLink;
                userHost.DisplayMasterLink = cm.DisplayMasterLink;
                // HostCaps is a bit set, and a capability counts only when every bit of its flag
                // is present.
                bool bIsHeadless = ((userHost.HostCaps & (int)HostCapabilityTypeEnum.Headless) == (int)HostCapabilityTypeEnum.Headless);
                // Headless hosts never get the Remote Terminal link, even with the capability and
                // the permission.
                userHost.DisplayRemoteTerminalLink = !bIsHeadless && cm.IsHostManaged && cm.RemoteTerminalEnabled && IsRemoteTerminalSupported && cm.RemoteTerminalPermission;
                // The literal "nodisplay" replaces the host's recording image value when the
                // server has no recording support.
                if (!IsRecordingSupported)
                    userHost.RecImage ="nodisplay";
            }

            // The returned hosts carry the link flags and ContextMenu strings set in the loop.
            return userHostCollection;
        }

        /// <summary>
        /// Builds the model for the multi-selection menu from the host counts the client sends.
        /// ClickOnce and browser links are always off for bulk actions. The manage permission is
        /// checked against the gateway data mask, as in SearchHostsForCriteria.
        /// </summary>
        protected MultiHostContextMenu GetMultiHostContextMenu(int normalHosts, int transientHosts, int hodHosts, int recTransientHosts)
        {
            bool manageHosts = GatewayContext.SecurityManager.CheckPermission((int)GatewayDataRightsKey.ManageHosts, GatewayAccess.DataMaxAccess);
            MultiHostContextMenu cm = new MultiHostContextMenu()
            {
                UserCategory = ProxyUserCategory,
                ManageHostPermission = manageHosts,
                DisplayClickOnceLink = false,
                DisplayWebRCLink = false,
                TransientHosts = transientHosts,
                HodHosts = hodHosts,
                RecTransientHosts = recTransientHosts,
                NormalHosts = normalHosts
            };

            return cm;
        }

        /// <summary>
        /// The three short overloads set only some filters: none, a group id with MaxLevel 0, or a
        /// MaxLevel alone. All of them pass -1 as the group type and no group name.
        /// </summary>
        protected UserGroupSearchCriteria GenerateGroupSearchParams(bool encodeGroupName)
        {
            return GenerateGroupSearchParams(null, null, -1, null, encodeGroupName);
        }

        protected UserGroupSearchCriteria GenerateGroupSearchParams(Guid groupId, bool encodeGroupName)
        {
            return GenerateGroupSearchParams(groupId, null, -1, 0, encodeGroupName);
        }

        protected UserGroupSearchCriteria GenerateGroupSearchParams(int maxLevel, bool encodeGroupName)
        {
            return GenerateGroupSearchParams(null, null, -1, maxLevel, encodeGroupName);
        }

        /// <summary>
        /// Every search is sorted by group name ascending and carries the user's token and
        /// category. IsAdmin follows IsGWAAccessAllowed.
        /// </summary>
        protected UserGroupSearchCriteria GenerateGroupSearchParams(Guid? groupId, string groupName, int groupType, int? maxLevel, bool encodeGroupName)
        {
            UserGroupSearchCriteria criteria = new UserGroupSearchCriteria()
            {
                TokenId = ProxyTokenId,
                GroupId = groupId,
                GroupName = groupName,
                GroupType = groupType,
                MaxLevel = maxLevel,
                UserCategory = ProxyUserCategory,
                SortExpression = "GroupName ASC",
                IsAdmin = IsGWAAccessAllowed,
                EncodeGroupName = encodeGroupName
            };
            return criteria;
        }

        /// <summary>
        /// Builds the menu model for one host and also writes the menu JSON to uh.ContextMenu.
        /// Capability flags come from bit tests on HostCaps, and the connection links come from the
        /// ready flags and ConnPerm. Permissions come from one of three cases: a host named
        /// "virtual", a host with transience 0 or more, or a host with negative transience, which
        /// clears them. It reads ConnPerm, DelPerm, SecPerm, HostMaxAccess and SessionMaxAccess, so
        /// ApplyUserHostSecurity has to run first.
        /// </summary>
        protected HostContextMenu SetHostContextMenu(UserHost uh, bool manageHosts, bool clickOnceReady, bool masterReady, bool isLimitedAdmin, bool isWin, bool isEmbeddedMaster)
        {
            HostContextMenu cm = new HostContextMenu();
            cm.HostId = uh.HostId.ToString();
            cm.UserCategory = ProxyUserCategory;
            cm.Transience = uh.Transience;
            cm.IsHostManaged = uh.IsManaged;
            // Starts false, and only the cases below can set it.
            cm.IsHostVirtual = false;
            cm.StationName = uh.StationName;
            cm.HostKey = uh.HostKey;
            cm.HostProtocol = uh.Protocol;
            cm.ManageHostPermission = manageHosts;
            cm.DeleteHostPermission = uh.DelPerm;
            // The Security item needs both the host's SecPerm and gateway administrator access.
            cm.HostSecurityPermission = uh.SecPerm && IsGWAAccessAllowed;
            // Recording capability is never offered for mobile hosts, even when the Recording bit
            // is set.
            cm.RecordingCapabilityEnabled = ((uh.HostCaps & (int)HostCapabilityTypeEnum.Recording) == (int)HostCapabilityTypeEnum.Recording) && (!uh.IsMobileHost);
            cm.RemoteTerminalEnabled = ((uh.HostCaps & (int)HostCapabilityTypeEnum.RemoteTerminal) == (int)HostCapabilityTypeEnum.RemoteTerminal);
            bool bMobileMonitor = ((uh.HostCaps & (int)HostCapabilityTypeEnum.MobileMonitor) == (int)HostCapabilityTypeEnum.MobileMonitor);
            // Remote management needs the MobileMonitor bit and a host that is not mobile.
            cm.RemoteManagementEnabled = bMobileMonitor && (!uh.IsMobileHost);
            // Despite its name, bIsMobileHost is true for mobile hosts or headless hosts. The
            // three connection links, View Recordings and Modify Active Recording are all shown
            // only when it is true.
            bool bIsMobileHost = uh.IsMobileHost || ((uh.HostCaps & (int)HostCapabilityTypeEnum.Headless) == (int)HostCapabilityTypeEnum.Headless);
            // ClickOnce is offered to a mobile host only from a Windows browser. For a non-mobile
            // host (which here must be headless) the OS does not matter.
            cm.DisplayClickOnceLink = clickOnceReady && uh.ConnPerm && (isWin || !uh.IsMobileHost) && bIsMobileHost;
            // The browser link is hidden inside the embedded master browser, whatever the other
            // flags say.
            cm.DisplayWebRCLink = WebRCReady && uh.ConnPerm && !isEmbeddedMaster && bIsMobileHost;
            // All three links need ConnPerm, which comes from the rights applied to the host
            // before this call.
            cm.DisplayMasterLink = masterReady && uh.ConnPerm && bIsMobileHost;

            cm.IsWin = isWin;
            // Recording shows as active only when the host reports a recording and is not mobile.
            cm.IsRecordingActive = uh.Rec && !uh.IsMobileHost; ;
            // View Recordings is checked against the host's session mask, and Modify Active
            // Recording against the gateway data mask.
            cm.ViewRecordedSessions = GatewayContext.SecurityManager.CheckPermission((int)GatewaySessionRightsKey.ViewSessions, uh.SessionMaxAccess) && (!uh.IsMobileHost) && bIsMobileHost;
            cm.ModifyActiveRecordingPermission = GatewayContext.SecurityManager.CheckPermission((int)GatewayDataRightsKey.ModifyActiveRecording, GatewayAccess.DataMaxAccess) && (!uh.IsMobileHost) && bIsMobileHost;
            
            // A host whose machine name is "virtual" (compared case-insensitively) is treated as
            // virtual whatever its transience.
            if (uh.MachineName.Equals("virtual", StringComparison.CurrentCultureIgnoreCase))
            {
                cm.IsHostVirtual = true;
                // Limited administrators never get Edit Host Settings here. They always get Start
                // Recording, because the || skips the ManageRecording check for them.
                cm.EditHostSettingsPermission = !isLimitedAdmin && (GatewayContext.SecurityManager.CheckPermission((int)HostSettingsRightsKey.ModifyHostSettings, uh.HostMaxAccess) && uh.ConnPerm);
                cm.StartRecordingPermission = isLimitedAdmin || GatewayContext.SecurityManager.CheckPermission((int)HostSettingsRightsKey.ManageRecording, uh.HostMaxAccess);
                cm.RemoteTerminalPermission = GatewayContext.SecurityManager.CheckPermission((int)HostServiceRightsKey.RemoteExecution, uh.HostMaxAccess) && uh.ConnPerm;
                cm.RemoteManagementPermission = GatewayContext.SecurityManager.CheckPermission((int)HostAdminRightsKey.RemoteManagement, uh.HostMaxAccess) && uh.ConnPerm;
            }
            // transience < 0 so that pulled down hosts can still be deleted
            else if (uh.Transience >= 0)
            {
                // In this case a mobile host is treated as virtual. That drops its full-control
                // connection items and most of its Management items in GenerateContextMenuString.
                cm.IsHostVirtual = uh.IsMobileHost;
                // Unlike the virtual case, editing settings is also denied for mobile hosts.
                cm.EditHostSettingsPermission = !isLimitedAdmin && (GatewayContext.SecurityManager.CheckPermission((int)HostSettingsRightsKey.ModifyHostSettings, uh.HostMaxAccess) && uh.ConnPerm && !uh.IsMobileHost);
                cm.StartRecordingPermission = isLimitedAdmin || GatewayContext.SecurityManager.CheckPermission((int)HostSettingsRightsKey.ManageRecording, uh.HostMaxAccess);
                cm.RemoteTerminalPermission = GatewayContext.SecurityManager.CheckPermission((int)HostServiceRightsKey.RemoteExecution, uh.HostMaxAccess) && uh.ConnPerm;
                cm.RemoteManagementPermission = GatewayContext.SecurityManager.CheckPermission((int)HostAdminRightsKey.RemoteManagement, uh.HostMaxAccess) && uh.ConnPerm;
            }
            else if (uh.Transience < 0)
            {
                // Values set above are overwritten here: no links, no active recording and no
                // action permissions. ViewRecordedSessions is left as computed, so View Recordings
                // can still appear. Delete also stays possible because DeleteHostPermission is
                // untouched.
                cm.IsRecordingActive = false;
                cm.DisplayClickOnceLink = false;
                cm.DisplayWebRCLink = false;
                cm.DisplayMasterLink = false;
                cm.EditHostSettingsPermission = false;
                cm.ModifyActiveRecordingPermission = false;
                cm.StartRecordingPermission = false;
                cm.RemoteTerminalPermission = false;
                cm.RemoteManagementPermission = false;
                // Only the placeholder host that holds recordings of deleted hosts is marked
                // virtual, which keeps the Delete from Gateway item off it.
                if (uh.HostId == SessionRepository.RecordingsofDeletedHostsId)
                    cm.IsHostVirtual = true;
            }

            // The host also gets the menu JSON as a side effect. Callers can rely on
            // uh.ContextMenu after this call, not only on the returned object.
            uh.ContextMenu = GenerateContextMenuString(cm);

            // The caller reads DisplayClickOnceLink, DisplayWebRCLink, DisplayMasterLink and the
            // Remote Terminal fields from this object.
            return cm;
        }

        /// <summary>
        /// Builds the host context menu as hand-written JSON for the client: an array of
        /// {"text":...} items and submenus of the form {"text":...,"items":[...]}. Each item ends
        /// with a comma, and trailing commas are trimmed at each level.
        /// </summary>
        private string GenerateContextMenuString(HostContextMenu cm)
        {
            // Literal braces cannot appear in a format string without escaping, so "{" and "},"
            // are passed as arguments. For example, "{", "\"text\"", "\"Details\"" and "},"
            // produce {"text":"Details"}, including its trailing comma.
            string fmtItem = "{0}{1}:{2}{3}";
            // A submenu fills six slots, giving {"text":"Connection","items":[...]}, with the
            // inner items already trimmed by the caller.
            string fmtSub = "{0}{1}:{2}{3}{4}{5}";

            // pItem holds the top-level items. sItem is reused for each submenu and cleared before
            // it is filled.
            StringBuilder pItem = new StringBuilder();
            StringBuilder sItem = new StringBuilder();

            // Connection items need at least one link flag and a managed host.
            if (cm.DisplayClickOnceLink || cm.DisplayWebRCLink || cm.DisplayMasterLink)
            {
                if (cm.IsHostManaged)
                {
                    // Without MOD licensing the ClickOnce and browser entries are shown disabled,
                    // while the Installed Master entries stay enabled.
                    if (!IsMODLicensed)
                    {
                        // In this branch at least one link flag is set and the view-only items
                        // ignore IsHostVirtual, so the Connection submenu always has at least one
                        // item.
                        sItem.Clear();
                        if (cm.DisplayClickOnceLink && (!cm.IsHostVirtual))
                            sItem.AppendFormat(fmtItem, "{", "\"text\"", (cm.IsWin) ? "\"Connect via ClickOnce\"" : "\"Connect via Helper\"", ",\"enabled\":false},");
                        if (cm.DisplayWebRCLink && (!cm.IsHostVirtual))
                            sItem.AppendFormat(fmtItem, "{", "\"text\"", "\"Connect In Browser\"", ",\"enabled\":false},");
                        if (cm.DisplayMasterLink && (!cm.IsHostVirtual))
                            sItem.AppendFormat(fmtItem, "{", "\"text\"", "\"Connect via Installed Master\"", "},");
                        // The view-only entries are kept for virtual hosts, whereas the
                        // full-control entries above are not.
                        if (cm.DisplayClickOnceLink)
                            sItem.AppendFormat(fmtItem, "{", "\"text\"", (cm.IsWin) ? "\"Connect via ClickOnce for View Only\"" : "\"Connect via Helper for View Only\"", ",\"enabled\":false},");
                        if (cm.DisplayWebRCLink)
                            sItem.AppendFormat(fmtItem, "{", "\"text\"", "\"Connect In Browser for View Only\"", ",\"enabled\":false},");
                        if (cm.DisplayMasterLink)
                            sItem.AppendFormat(fmtItem, "{", "\"text\"", "\"Connect via Installed Master for View Only\"", "},");
                        pItem.AppendFormat(fmtSub, "{", "\"text\"", "\"Connection\"", ",\"items\":[", sItem.ToString().TrimEnd(','), "]},");
                    }
                    else
                    {
                        // Always true at this point, since the outer test requires the same
                        // condition.
                        if (cm.DisplayClickOnceLink || cm.DisplayWebRCLink || cm.DisplayMasterLink)
                        {
                            // Pulled-down hosts (negative transience) get no Connection submenu at
                            // all in licensed mode.
                            if (cm.Transience >= 0)
                            {
                                // Licensed mode shows the same items enabled and adds View
                                // Connection Urls at the end.
                                sItem.Clear();
                                if (cm.DisplayClickOnceLink && (!cm.IsHostVirtual))
                                    sItem.AppendFormat(fmtItem, "{", "\"text\"", (cm.IsWin) ? "\"Connect via ClickOnce\"" : "\"Connect via Helper\"", "},");

                                if (cm.DisplayWebRCLink && (!cm.IsHostVirtual))
                                    sItem.AppendFormat(fmtItem, "{", "\"text\"", "\"Connect In Browser\"", "},");
                                
                                if (cm.DisplayMasterLink && (!cm.IsHostVirtual))
                                    sItem.AppendFormat(fmtItem, "{", "\"text\"", "\"Connect via Installed Master\"", "},");
                                
                                if (cm.DisplayClickOnceLink)
                                    sItem.AppendFormat(fmtItem, "{", "\"text\"", (cm.IsWin) ? "\"Connect via ClickOnce for View Only\"" : "\"Connect via Helper for View Only\"", "},");

                                if (cm.DisplayWebRCLink)
                                    sItem.AppendFormat(fmtItem, "{", "\"text\"", "\"Connect In Browser for View Only\"", "},");
                                
                                if (cm.DisplayMasterLink)
                                    sItem.AppendFormat(fmtItem, "{", "\"text\"", "\"Connect via Installed Master for View Only\"", "},");
                                // This final item has no trailing comma, so the submenu is not
                                // trimmed in this branch.
                                sItem.AppendFormat(fmtItem, "{", "\"text\"", "\"View Connection Urls\"", "}");
                                pItem.AppendFormat(fmtSub, "{", "\"text\"", "\"Connection\"", ",\"items\":[", sItem.ToString(), "]},");
                            }
                        }
                    }
                }
            }

            // The Recording submenu is added only when it has at least one item.
            if (cm.IsHostManaged && IsRecordingSupported)
            {
                // Record... needs both the recording capability and the start permission.
                sItem.Clear();
                if (cm.RecordingCapabilityEnabled && cm.StartRecordingPermission)
                    sItem.AppendFormat(fmtItem, "{", "\"text\"", "\"Record...\"", "},");
                if (cm.IsRecordingActive)
                {
                    // Adjust and Stop depend only on IsRecordingActive in this method.
                    sItem.AppendFormat(fmtItem, "{", "\"text\"", "\"Adjust Recording Time...\"", "},");
                    sItem.AppendFormat(fmtItem, "{", "\"text\"", "\"Stop Recording...\"", "},");
                }
                if (cm.ViewRecordedSessions)
                    sItem.AppendFormat(fmtItem, "{", "\"text\"", "\"View Recordings\"", "},");
                if (sItem.Length > 0)
                    pItem.AppendFormat(fmtSub, "{", "\"text\"", "\"Recording\"", ",\"items\":[", sItem.ToString().TrimEnd(','), "]},");
            }

            // The Management submenu is built in sItem from here on. UserCategoryAllow gates every
            // item except the fallback below.
            sItem.Clear();
            if (!cm.IsHostVirtual && cm.IsHostManaged && cm.UserCategoryAllow && !IsOperationModeHosted)
                sItem.AppendFormat(fmtItem, "{", "\"text\"", "\"Change Group Membership...\"", "},");
            // Transience 0 marks an ordinary, non-transient host. Moves, Wake-On-LAN and status
            // updates are offered only for those.
            if ((cm.Transience == 0) && (!cm.IsHostVirtual) && cm.UserCategoryAllow)
            {
                // An unmanaged host can be moved to the default group and a managed one to the
                // unmanaged list. Both need the manage permission, and the first is not offered in
                // hosted mode.
                if (!cm.IsHostManaged && cm.ManageHostPermission && !IsOperationModeHosted)
                    sItem.AppendFormat(fmtItem, "{", "\"text\"", "\"Move to the Default Group\"", "},");
                if (cm.IsHostManaged && cm.ManageHostPermission)
                    sItem.AppendFormat(fmtItem, "{", "\"text\"", "\"Move to Unmanaged Hosts\"", "},");
                if (cm.IsHostManaged)
                {
                    // Do not display these if unmanaged hosts
                    sItem.AppendFormat(fmtItem, "{", "\"text\"", "\"Send Wake-On-LAN Signal\"", "},");
                    sItem.AppendFormat(fmtItem, "{", "\"text\"", "\"Queue for Status Update\"", "},");
                }
            }
            // Delete and Stop Host Instance both need the host's delete permission.
            if (cm.DeleteHostPermission && cm.UserCategoryAllow)
            {
                // Delete is offered for ordinary and pulled-down hosts. Transience values 2, 5 and
                // 6 get Stop Host Instance instead.
                if (cm.Transience <= 0 && !cm.IsHostVirtual)
                    sItem.AppendFormat(fmtItem, "{", "\"text\"", "\"Delete from Gateway\"", "},");
                if (cm.Transience == 2 || cm.Transience == 5 || cm.Transience == 6)
                    sItem.AppendFormat(fmtItem, "{", "\"text\"", "\"Stop Host Instance\"", "},");
            }
            // The fallback runs when no Management item qualified. For an ordinary, managed,
            // non-virtual host that happens only when UserCategoryAllow is false, so such users
            // still get Send Wake-On-LAN Signal on its own.
            if (sItem.Length > 0)
                pItem.AppendFormat(fmtSub, "{", "\"text\"", "\"Management\"", ",\"items\":[", sItem.ToString().TrimEnd(','), "]},");
            else if ((cm.Transience == 0) && (!cm.IsHostVirtual) && cm.IsHostManaged)
            {
                sItem.AppendFormat(fmtItem, "{", "\"text\"", "\"Send Wake-On-LAN Signal\"", "},");
                pItem.AppendFormat(fmtSub, "{", "\"text\"", "\"Management\"", ",\"items\":[", sItem.ToString().TrimEnd(','), "]},");
            }

            // Details is always present, so the result is never the empty array in practice.
            pItem.AppendFormat(fmtItem, "{", "\"text\"", "\"Details\"", "},");

            // Remote Terminal needs a managed host, the RemoteTerminal capability, server support
            // and the RemoteExecution permission set in SetHostContextMenu.
            if (cm.IsHostManaged && cm.RemoteTerminalEnabled && IsRemoteTerminalSupported && cm.RemoteTerminalPermission)
            {
                pItem.AppendFormat(fmtItem, "{", "\"text\"", "\"Remote Terminal\"", "},");
            }

            // Do not display these if unmanaged hosts
            if (cm.IsHostManaged && cm.EditHostSettingsPermission && (!cm.HostProtocol.Equals("internal")))
                pItem.AppendFormat(fmtItem, "{", "\"text\"", "\"Host Settings\"", "},");
            if (cm.IsHostManaged && cm.HostSecurityPermission)
                pItem.AppendFormat(fmtItem, "{", "\"text\"", "\"Security\"", "},");

            // Only the final trailing comma is removed, so the output is a well-formed array such
            // as [{"text":"Details"}].
            if (pItem.Length > 0)
                return "[" + pItem.ToString().TrimEnd(',') + "]";
            else
                return "[]";
        }

        protected bool HostConnectionActive()
        {
            // Assumes the session holds a HostContext. If it is missing, the cast yields null and
            // the next line throws.
            HostContext hostContext = (HostContext)PrxContext.Current.HttpContext.Session["HOSTCONTEXT"];
            return (hostContext.ConnectedState == HostConnectedState.Connected);
        }

        protected string NoHostConnectionError()
        {
            HostContext hostContext = (HostContext)PrxContext.Current.HttpContext.Session["HOSTCONTEXT"];
            // A stored connection error message is preferred over the generic not-connected text.
            if(!string.IsNullOrEmpty(hostContext.HostConnectError)) {
                return hostContext.HostConnectError;
            }
            // Like HostConnectionActive, this needs a HostContext in the session.
            return LocalizeManager.Localize.LocalizeString("IDERR_NOTCONNECTED_HOST", BrowserLocale());
        }

        /// <summary>
        /// Maps each general right to a checkable tree item whose id is its bit mask as decimal
        /// text; for example, mask 4 gives "4". Items can be checked only when readOnly is false,
        /// and a right with dependents is shown as having children.
        /// </summary>
        protected AceItemModelCollection PopulateGeneralRights2(AccessRightCollecton rights, bool readOnly)
        {
            AceItemModelCollection resultCollection = new AceItemModelCollection();
            foreach (AccessRight ar in rights)
            {
                resultCollection.Add(
                    new AceItemModel
                    {
                        text = ar.RightNameDisplay,
                        id = ar.BitMask.ToString(),
                        enabled = !readOnly,
                        isSelected = ar.IsSelected,
                        expanded = false,
                        hasChildren = (ar.DependentRights != null) && ar.DependentRights.Count > 0,
                        checkable = true
                    }
                );
            }
            return resultCollection;
        }

        /// <summary>
        /// Dependent rights are listed for display only: disabled, unchecked and not checkable.
        /// </summary>
        protected AceItemModelCollection PopulateDependentRights2(DependentRightCollecton rights)
        {
            AceItemModelCollection resultCollection = new AceItemModelCollection();
            foreach (DependentRight dr in rights)
            {
                resultCollection.Add(
                    new AceItemModel
                    {
                        text = dr.RightNameDisplay,
                        id = dr.BitMask.ToString(),
                        enabled = false,
                        isSelected = false,
                        expanded = false,
                        hasChildren = false,
                        checkable = false
                    }
                );
            }
            return resultCollection;
        }

        /// <summary>
        /// Specific rights are leaves. They are checkable unless readOnly is true and are never
        /// shown with children.
        /// </summary>
        protected AceItemModelCollection PopulateSpecificRights2(AccessRightCollecton rights, bool readOnly)
        {
            AceItemModelCollection resultCollection = new AceItemModelCollection();
            foreach (AccessRight ar in rights)
            {
                resultCollection.Add(
                    new AceItemModel
                    {
                        text = ar.RightNameDisplay,
                        id = ar.BitMask.ToString(),
                        enabled = !readOnly,
                        isSelected = ar.IsSelected,
                        expanded = false,
                        hasChildren = false,
                        checkable = true
                    }
                );
            }
            return resultCollection;
        }

        /// <summary>
        /// Unlike PopulateDependentRights2, these items are enabled and show each dependent's
        /// IsSelected state. They are appended to the caller's list.
        /// </summary>
        protected void PopulateDependentRights(ref List<TreeViewItem> tList, DependentRightCollecton rights)
        {
            foreach (DependentRight dr in rights)
            {
                tList.Add(
                    new TreeViewItem
                    {
                        Text = dr.RightNameDisplay,
                        Id = dr.BitMask.ToString(),
                        Enabled = true,
                        Checked = dr.IsSelected
                    }
                );
            }
        }

        /// <summary>
        /// Applies pending additions and removals to the specific rights by name, then re-derives
        /// every general right from them. For example, with general G depending on S1 and S2,
        /// adding S1 while S2 is already selected selects G, and removing S2 clears G.
        /// </summary>
        protected void ProcessHelper(HashSet<string> addeddNodes, HashSet<string> removedNodes, AccessRightCollecton generalCollection, AccessRightCollecton specificCollection)
        {
            // Additions are checked before removals, so a right named in both sets ends up
            // selected.
            foreach (AccessRight right in specificCollection)
            {
                if (addeddNodes.Contains(right.RightName))
                    right.IsSelected = true;
                else if (removedNodes.Contains(right.RightName))
                    right.IsSelected = false;
            }

            // Collects the names of all selected specific rights after the changes, for lookup in
            // the general pass below.
            HashSet<string> filteredSelectedSpecifics = new HashSet<string>();
            foreach (AccessRight right in specificCollection)
            {
                if (right.IsSelected)
                    filteredSelectedSpecifics.Add(right.RightName);
            }

            // set selected
            foreach (AccessRight right in generalCollection)
            {
                // A general right counts as selected only when every one of its dependents is
                // selected among the specifics. A general right with no dependents therefore
                // always ends up selected.
                bool allRightsSelected = true;
                // Assumes DependentRights is non-null for every general right.
                // PopulateGeneralRights2 and CloneDependentRightsCollection both allow it to be
                // null.
                foreach (DependentRight dr in right.DependentRights)
                {
                    if (!filteredSelectedSpecifics.Contains(dr.RightName))
                        allRightsSelected = false;
                }
                // This overwrites any earlier selection state of the general right, so general
                // checkboxes are always derived from the specifics and never set independently.
                right.IsSelected = allRightsSelected;
            }
        }

        protected SecurityRights CloneSecurityRights(SecurityRights inObj)
        {
            // Returns null for null input or for a rights type not listed here. The exact runtime
            // type is matched, so subclasses are not cloned.
            SecurityRights secrOut = null;
            if (inObj != null)
            {
                // The first five types are built with AccountAuthority. The last four take AceType
                // and EntryId instead and have no authority.
                if (inObj.GetType() == typeof(GroupRights))
                    secrOut = new GroupRights(inObj.AccessMask, inObj.IdentityId, inObj.AccountName, inObj.AccountId, inObj.AccountAuthority, inObj.AccountType, inObj.IsInherited, inObj.ParentId, inObj.ParentName, inObj.PropagationType);
                else if (inObj.GetType() == typeof(SessionRights))
                    secrOut = new SessionRights(inObj.AccessMask, inObj.IdentityId, inObj.AccountName, inObj.AccountId, inObj.AccountAuthority, inObj.AccountType, inObj.IsInherited, inObj.ParentId, inObj.ParentName, inObj.PropagationType);
                else if (inObj.GetType() == typeof(HostRights))
                    secrOut = new HostRights(inObj.AccessMask, inObj.IdentityId, inObj.AccountName, inObj.AccountId, inObj.AccountAuthority, inObj.AccountType, inObj.IsInherited, inObj.ParentId, inObj.ParentName, inObj.PropagationType);
                else if (inObj.GetType() == typeof(WksSessionRights))
                    secrOut = new WksSessionRights(inObj.AccessMask, inObj.IdentityId, inObj.AccountName, inObj.AccountId, inObj.AccountAuthority, inObj.AccountType, inObj.IsInherited, inObj.ParentId, inObj.ParentName, inObj.PropagationType);
                else if (inObj.GetType() == typeof(WksHostRights))
                    secrOut = new WksHostRights(inObj.AccessMask, inObj.IdentityId, inObj.AccountName, inObj.AccountId, inObj.AccountAuthority, inObj.AccountType, inObj.IsInherited, inObj.ParentId, inObj.ParentName, inObj.PropagationType);
                else if (inObj.GetType() == typeof(HostAdminRights))
                    secrOut = new HostAdminRights(inObj.AccessMask, inObj.IdentityId, inObj.AccountName, inObj.AccountId, inObj.AccountType, inObj.IsInherited, inObj.ParentId, inObj.ParentName, inObj.PropagationType, inObj.AceType, inObj.EntryId);
                else if (inObj.GetType() == typeof(HostServiceRights))
                    secrOut = new HostServiceRights(inObj.AccessMask, inObj.IdentityId, inObj.AccountName, inObj.AccountId, inObj.AccountType, inObj.IsInherited, inObj.ParentId, inObj.ParentName, inObj.PropagationType, inObj.AceType, inObj.EntryId);
                else if (inObj.GetType() == typeof(HostSettingsRights))
                    secrOut = new HostSettingsRights(inObj.AccessMask, inObj.IdentityId, inObj.AccountName, inObj.AccountId, inObj.AccountType, inObj.IsInherited, inObj.ParentId, inObj.ParentName, inObj.PropagationType, inObj.AceType, inObj.EntryId);
                else if (inObj.GetType() == typeof(TSUsersRights))
                    secrOut = new TSUsersRights(inObj.AccessMask, inObj.IdentityId, inObj.AccountName, inObj.AccountId, inObj.AccountType, inObj.IsInherited, inObj.ParentId, inObj.ParentName, inObj.PropagationType, inObj.AceType, inObj.EntryId);
                else
                    return null;

                // The rights lists are copied deeply, so editing the clone's selections leaves the
                // original untouched.
                secrOut.GeneralRights = CloneAccessRightsCollection(inObj.GeneralRights);
                secrOut.PermissionString = inObj.PermissionString;
                secrOut.SpecificRightsKey = inObj.SpecificRightsKey;
                // CurrentState is copied too, so a Modified or New entry keeps that state in the
                // clone.
                secrOut.CurrentState = inObj.CurrentState;
                secrOut.SpecificRights = CloneAccessRightsCollection(inObj.SpecificRights);
            }

            return secrOut;
        }

        /// <summary>
        /// inObj must not be null, since it is enumerated directly. Each right is rebuilt with a
        /// cloned dependent list.
        /// </summary>
        protected AccessRightCollecton CloneAccessRightsCollection(AccessRightCollecton inObj)
        {
            AccessRightCollecton collOut = new AccessRightCollecton();

            foreach (AccessRight ar in inObj)
                collOut.Add(new AccessRight
                {
                    RightName = ar.RightName,
                    RightNameDisplay = ar.RightNameDisplay,
                    BitMask = ar.BitMask,
                    IsSelected = ar.IsSelected,
                    DependentRights = CloneDependentRightsCollection(ar.DependentRights)
                });

            return collOut;
        }

        protected DependentRightCollecton CloneDependentRightsCollection(DependentRightCollecton inObj)
        {
            // A null dependent list stays null rather than becoming empty.
            if (inObj == null)
                return null;

            DependentRightCollecton collOut = new DependentRightCollecton();

            foreach (DependentRight dr in inObj)
                collOut.Add(new DependentRight
                {
                    RightName = dr.RightName,
                    RightNameDisplay = dr.RightNameDisplay,
                    BitMask = dr.BitMask,
                    IsSelected = dr.IsSelected
                });

            return collOut;
        }

        /// <summary>
        /// Gets the signed-in user's permissions on one group from the gateway security manager.
        /// ExtractEditPermissions reads its masks.
        /// </summary>
        protected ProxyGroupSecurity GroupAccess(Guid groupId)
        {
            // A token id of 0 or less is passed as null.
            if (ProxyTokenId > 0)
                return GatewayContext.SecurityManager.GetGroupPermissionForUser(groupId, AccountName, AccountId, (int)ProxyUserCategory, ProxyTokenId, ProxyIdentityId, AccountAuthority);
            else
                return GatewayContext.SecurityManager.GetGroupPermissionForUser(groupId, AccountName, AccountId, (int)ProxyUserCategory, null, ProxyIdentityId, AccountAuthority); 
        }

        /// <summary>
        /// Returns root tree items for the groups, checked according to the comma-separated
        /// selectedGroupIds. Text that is not a GUID is skipped. Children come from
        /// BuildGroupsNodesWithCheckBoxes, and eOverride decides whether items can be changed at
        /// all.
        /// </summary>
        protected List<PrxTreeViewItemModel> BuildGroupsTreeWithCheckBoxes(ref IEnumerable<UserGroup> groups, string selectedGroupIds, GroupListDisplayMode displayMode, bool eOverride, bool excludeSystem)
        {
            HashSet<Guid> selectedGroups = new HashSet<Guid>();
            if (!string.IsNullOrEmpty(selectedGroupIds))
            {
                Guid id;
                foreach (string groupId in selectedGroupIds.Split(','))
                {
                    if (Guid.TryParse(groupId, out id) && !selectedGroups.Contains(id))
                        selectedGroups.Add(id);
                }
            }

            PrxTreeViewItemModel item = null;
            List<PrxTreeViewItemModel> tree = new List<PrxTreeViewItemModel>();
            bool isParentSelected = false;

            // In multi-inclusive mode only the explicitly selected groups become roots, in the
            // order of the id set. A selected child therefore also appears as its own root.
            if ((displayMode == GroupListDisplayMode.MultiInclusive))
            {
                foreach (Guid groupId in selectedGroups.AsEnumerable())
                {
                    UserGroup g = groups.Where(p => p.GroupId == groupId).FirstOrDefault();
                    if (g != null)
                    {
                        // Always true here, since g was found through an id taken from
                        // selectedGroups.
                        isParentSelected = selectedGroups.Contains(g.GroupId);

                        List<PrxTreeViewItemModel> nodes = null;
                        if (g.HasChildren)
                            nodes = BuildGroupsNodesWithCheckBoxes(ref groups, g.GroupId, isParentSelected, selectedGroups, displayMode, eOverride);

                        // Root items set both selected and checked, while child items set only
                        // checked.
                        item = new PrxTreeViewItemModel
                        {
                            Id = g.GroupId.ToString().ToLower(),
                            selected = isParentSelected,
                            @checked = isParentSelected,
                            enabled = eOverride,
                            HasChildren = g.HasChildren,
                            Text = g.GroupName,
                            Encoded = false,
                            Expanded = true,
                            IP = g.InheritPermissions,
                            Items = nodes
                        };
                        if (item != null)
                            tree.Add(item);
                    }
                }
            }
            else
            {
                // The other modes start from level-0 groups, in the order the sequence gives them.
                foreach (UserGroup group in groups.Where(p => p.Level == 0))
                {
                    isParentSelected = selectedGroups.Contains(group.GroupId);
                    // When system groups are not excluded, every root is shown. Otherwise only the
                    // listed types are kept, and the files-and-commands sync mode also keeps
                    // system-info groups.
                    if (!excludeSystem)
                    {
                        List<PrxTreeViewItemModel> nodes = null;
                        if (group.HasChildren)
                            nodes = BuildGroupsNodesWithCheckBoxes(ref groups, group.GroupId, isParentSelected, selectedGroups, displayMode, eOverride);

                        item = new PrxTreeViewItemModel
                        {
                            Id = group.GroupId.ToString().ToLower(),
                            selected = isParentSelected,
                            @checked = isParentSelected,
                            enabled = eOverride,
                            HasChildren = group.HasChildren,
                            Text = group.GroupName,
                            Encoded = false,
                            Expanded = true,
                            IP = group.InheritPermissions,
                            Items = nodes
                        };
                        if (item != null)
                            tree.Add(item);
                    }
                    else if (displayMode == GroupListDisplayMode.FilesAndCommandsSync)
                    {
                        if (group.IsGroupTypeAllHosts || group.IsGroupTypeNormal ||
                            group.IsGroupTypeTransient || group.IsGroupTypeTerminalServices ||
                            group.IsGroupTypeAD || group.IsGroupTypeSystemInfo)
                        {
                            List<PrxTreeViewItemModel> nodes = null;
                            if (group.HasChildren)
                                nodes = BuildGroupsNodesWithCheckBoxes(ref groups, group.GroupId, isParentSelected, selectedGroups, displayMode, eOverride);

                            item = new PrxTreeViewItemModel
                            {
                                Id = group.GroupId.ToString().ToLower(),
                                selected = isParentSelected,
                                @checked = isParentSelected,
                                enabled = eOverride,
                                HasChildren = group.HasChildren,
                                Text = group.GroupName,
                                Encoded = false,
                                Expanded = true,
                                IP = group.InheritPermissions,
                                Items = nodes
                            };
                            if (item != null)
                                tree.Add(item);
                        }
                    }
                    else if (group.IsGroupTypeAllHosts || group.IsGroupTypeNormal ||
                        group.IsGroupTypeTransient || group.IsGroupTypeTerminalServices ||
                        group.IsGroupTypeAD)
                    {
                        List<PrxTreeViewItemModel> nodes = null;
                        if (group.HasChildren)
                            nodes = BuildGroupsNodesWithCheckBoxes(ref groups, group.GroupId, isParentSelected, selectedGroups, displayMode, eOverride);

                        item = new PrxTreeViewItemModel
                        {
                            Id = group.GroupId.ToString().ToLower(),
                            selected = isParentSelected,
                            @checked = isParentSelected,
                            enabled = eOverride,
                            HasChildren = group.HasChildren,
                            Text = group.GroupName,
                            Encoded = false,
                            Expanded = true,
                            IP = group.InheritPermissions,
                            Items = nodes
                        };
                        if (item != null)
                            tree.Add(item);
                    }
                }
            }

            return tree;
        }

        /// <summary>
        /// Returns the children of one group and recurses while a group reports children. Each
        /// level scans the whole groups sequence again for a matching ParentGroupId.
        /// </summary>
        private List<PrxTreeViewItemModel> BuildGroupsNodesWithCheckBoxes(ref IEnumerable<UserGroup> groups, Guid parentGroupId, bool isParentSelected, HashSet<Guid> selectedGroups, GroupListDisplayMode displayMode, bool eOverride)
        {
            PrxTreeViewItemModel item = null;
            List<PrxTreeViewItemModel> tree = new List<PrxTreeViewItemModel>();
            bool isSelected = false;
            // enabled stays true except in sync mode, where it is set on every pass.
            bool enabled = true;
            foreach (UserGroup group in groups.Where(g => g.ParentGroupId == parentGroupId))
            {
                if (displayMode == GroupListDisplayMode.FilesAndCommandsSync)
                {
                    // In sync mode a child inherits its parent's check when it inherits
                    // permissions. Such an inherited check is shown disabled so it cannot be
                    // cleared on its own.
                    isSelected = (selectedGroups.Contains(group.GroupId) || (isParentSelected && group.InheritPermissions));
                    // For example, a checked parent with an inheriting child that was not chosen
                    // gives isSelected true and enabled false. A child chosen on its own under an
                    // unchecked parent stays enabled.
                    enabled = (isSelected && isParentSelected && group.InheritPermissions) ? false : true;
                }
                else if (displayMode == GroupListDisplayMode.AllExclusive)
                    isSelected = selectedGroups.Contains(group.GroupId);
                else if (displayMode == GroupListDisplayMode.MultiInclusive)
                {
                    // In multi-inclusive mode, children that do not inherit permissions are
                    // hidden, even when they are selected themselves. Their subtrees are skipped
                    // as well.
                    isSelected = (selectedGroups.Contains(group.GroupId) || isParentSelected) && group.InheritPermissions;
                    if (!isSelected)
                        continue;
                }
                List<PrxTreeViewItemModel> nodes = null;
                // isSelected becomes the parent flag for the next level, so a check passes down
                // through inheriting children in sync and multi-inclusive modes.
                if (group.HasChildren)
                    nodes = BuildGroupsNodesWithCheckBoxes(ref groups, group.GroupId, isSelected, selectedGroups, displayMode, eOverride);

                // enabled is false whenever eOverride is false, whatever the mode.
                item = new PrxTreeViewItemModel
                {
                    Id = group.GroupId.ToString().ToLower(),
                    @checked = isSelected,
                    enabled = eOverride && enabled,
                    HasChildren = group.HasChildren,
                    Text = group.GroupName,
                    Encoded = false,
                    Expanded = true,
                    IP = group.InheritPermissions,
                    Items = nodes
                };

                if (item != null)
                    tree.Add(item);
            }
            return tree;
        }

        /// <summary>
        /// Sets the permission flags and menu on each group in place and returns the same sequence.
        /// </summary>
        protected IEnumerable<UserGroup> ApplyUserGroupSecurity(IEnumerable<UserGroup> groups)
        {
            foreach(UserGroup g in groups)
                ApplyUserGroupSecurity(g);

            return groups;
        }

        /// <summary>
        /// Permissions depend on both the group's type and the access mask the user holds on it.
        /// The resulting menu JSON is written to group.ContextMenu.
        /// </summary>
        protected void ApplyUserGroupSecurity(UserGroup group)
        {
            // Only normal, directory, terminal-services and transient groups can be deleted. All
            // Hosts and system groups cannot.
            bool showDelete = (group.IsGroupTypeNormal || group.IsGroupTypeAD || group.IsGroupTypeTerminalServices || group.IsGroupTypeTransient);
            // A child group can be added only under All Hosts or a normal group, and it needs
            // CreateHostGroups.
            group.AddPermission = (group.IsGroupTypeAllHosts || group.IsGroupTypeNormal) && GatewayContext.SecurityManager.CheckPermission((int)GatewayDataRightsKey.CreateHostGroups, group.GroupMaxAccess);
            // Directory groups can be edited and moved but cannot be given child groups.
            group.ModifyPermission = (group.IsGroupTypeAllHosts || group.IsGroupTypeNormal || group.IsGroupTypeAD) && GatewayContext.SecurityManager.CheckPermission((int)GatewayDataRightsKey.ManageHostGroups, group.GroupMaxAccess);
            group.MovePermission = (group.IsGroupTypeNormal || group.IsGroupTypeAD) && GatewayContext.SecurityManager.CheckPermission((int)GatewayDataRightsKey.ManageHostGroups, group.GroupMaxAccess);
            group.DeletePermission = showDelete && GatewayContext.SecurityManager.CheckPermission((int)StandardRightsKey.DELETE, group.GroupMaxAccess);
            // Security needs the gateway manager to know the group and READ_DAC on the group,
            // session or host mask.
            group.SecurityPermission = GatewayContext.ProxyGatewayManager.HasGroup(group.GroupId) && (
                GatewayContext.SecurityManager.CheckPermission((int)StandardRightsKey.READ_DAC, group.GroupMaxAccess) ||
                GatewayContext.SecurityManager.CheckPermission((int)StandardRightsKey.READ_DAC, group.SessionMaxAccess) ||
                GatewayContext.SecurityManager.CheckPermission((int)StandardRightsKey.READ_DAC, group.HostMaxAccess));

            StringBuilder sb = new StringBuilder();
            if (group.AddPermission)
                sb.Append("{\"text\":\"Add Group...\"},");
            // Users who cannot edit get a read-only View Details item instead, so the menu is
            // never empty.
            if (group.ModifyPermission)
                sb.Append("{\"text\":\"Edit Group...\"},");
            else
                sb.Append("{\"text\":\"View Details...\"},");
            if (group.MovePermission)
                sb.Append("{\"text\":\"Move Group...\"},");
            // Delete is offered only for an empty group with no hosts and no child groups.
            if (group.DeletePermission && group.HostCount == 0 && !group.HasChildren)
                sb.Append("{\"text\":\"Delete\"},");
            if (group.SecurityPermission)
                sb.Append("{\"text\":\"Security\"},");

            // For a user with no rights the result is [{"text":"View Details..."}].
            group.ContextMenu = "[" + sb.ToString().TrimEnd(',') + "]";
        }

        /// <summary>
        /// Returns a flat list for a drop-down. My Hosts comes first when asked for, then root
        /// groups by name with their children indented below them, then system-info groups, then
        /// the unmanaged group.
        /// </summary>
        protected IEnumerable<GroupsListItem> BuildGroupsDropDown(ref IEnumerable<UserGroup> groups, bool includeMyHosts, bool includeSystemInfo, bool includeUnManaged)
        {
            GroupsListItemCollection items = new GroupsListItemCollection();
            GroupsListItemCollection systemGroup = new GroupsListItemCollection();
            GroupsListItem itemUnmanaged = null;

            // My Hosts uses the repository's fixed id and group type rather than a group from the
            // sequence.
            if (includeMyHosts)
                items.Add(new GroupsListItem(SessionRepository.MyHostId, "My Hosts", "My Hosts", (int)SessionRepository.MyHostIdGroupType));

            // Only root groups are listed, sorted by name. The group type -1073741760 is always
            // excluded.
            foreach (UserGroup group in groups.Where(g => !g.ParentGroupId.HasValue && (int)g.GroupType != -1073741760).OrderBy(o => o.GroupName))
            {
                // With includeSystemInfo false, system-info groups are not dropped: they reach the
                // last branch and are listed among ordinary groups. The same holds for unmanaged
                // groups when includeUnManaged is false. When it is true and several unmanaged
                // roots exist, only the last one by name is kept.
                if ((group is not null && group.IsGroupTypeSystemInfo) && includeSystemInfo)
                {
                    systemGroup.Add(new GroupsListItem(group.GroupId, group.GroupName, group.GroupName, (int)group.GroupType));
                    // Children are added right after their parent at level 1, so the list reads as
                    // a depth-first tree.
                    if (groups.Where(g => g.ParentGroupId == group.GroupId).Count() > 0)
                        AddChildGroups(ref systemGroup, ref groups, group.GroupId, 1);
                }
                else if ((group is not null && group.IsGroupTypeUnmanaged) && includeUnManaged)
                    itemUnmanaged = new GroupsListItem(group.GroupId, group.GroupName, group.GroupName, (int)group.GroupType);
                else
                {
                    items.Add(new GroupsListItem(group.GroupId, group.GroupName, group.GroupName, (int)group.GroupType));
                    if (groups.Where(g => g.ParentGroupId == group.GroupId).Count() > 0)
                        AddChildGroups(ref items, ref groups, group.GroupId, 1);
                }
            }

            // System-info groups and the unmanaged group are moved to the end of the list, after
            // all ordinary groups.
            if (systemGroup.Count > 0)
                items.AddRange(systemGroup);
            if (itemUnmanaged is not null)
                items.Add(itemUnmanaged);

            return items;
        }

        private void AddChildGroups(ref GroupsListItemCollection groupList, ref IEnumerable<UserGroup> groups, Guid groupId, int level)
        {
            // Indents child groups by two non-breaking spaces per level, so depth shows in the
            // drop-down. For example, level 2 gives four spaces.
            string displayValue = new string('\u00A0', level * 2);
            // Siblings are sorted by name at each level, and each child's own children follow it
            // before the next sibling.
            foreach (UserGroup group in groups.Where(g => g.ParentGroupId == groupId).OrderBy(o => o.GroupName))
            {
                if (group is not null)
                {
                    groupList.Add(new GroupsListItem(group.GroupId, group.GroupName, displayValue + group.GroupName, (int)group.GroupType));
                    if (groups.Where(g => g.ParentGroupId == group.GroupId).Count() > 0)
                        AddChildGroups(ref groupList, ref groups, group.GroupId, level + 1);
                }
            }
        }

        /// <summary>
        /// Keeps the input order and uses plain group names as values. Each group is shown with its
        /// parent path, taken from the user's full group list.
        /// </summary>
        protected IEnumerable<GroupsListItem> BuildGroupsComboDropDown(ref IEnumerable<UserGroup> groups)
        {
            GroupsListItemCollection items = new GroupsListItemCollection();
            UserGroupCollection allGroups = AllUserGroupsForLoggedInUser();

            foreach (UserGroup group in groups)
            {
                var myGroup = allGroups.Where(g => g.GroupId == group.GroupId).FirstOrDefault();
                if (myGroup == null)
                {
                    // If a group is missing from the cached list, the cache is refreshed once per
                    // missing group, and the list is rebuilt before falling back to the plain
                    // name.
                    allGroups = ForceRefreshUserGroupsForLoggedInUser();
                    myGroup = allGroups.Where(g => g.GroupId == group.GroupId).FirstOrDefault();
                }
                // A group found in neither list is shown with its plain name.
                items.Add(new GroupsListItem(group.GroupId, group.GroupName, myGroup != null ? myGroup.GroupNameWithParentPath : group.GroupName, (int)group.GroupType));
            }

            return items;
        }

        /// <summary>
        /// Edit rights on a group's security need WRITE_DAC on any one of its group, host or
        /// session masks. GroupAccess must return a result that holds all three rights objects.
        /// </summary>
        protected bool ExtractEditPermissions(Guid id)
        {
            ProxyGroupSecurity psec = GroupAccess(id);
            bool canEdit = GatewayContext.SecurityManager.CheckPermission((int)StandardRightsKey.WRITE_DAC, psec.GroupRights.AccessMask) ||
                                GatewayContext.SecurityManager.CheckPermission((int)StandardRightsKey.WRITE_DAC, psec.HostRights.AccessMask) ||
                                GatewayContext.SecurityManager.CheckPermission((int)StandardRightsKey.WRITE_DAC, psec.SessionRights.AccessMask);
            return canEdit;
        }

        /// <summary>
        /// Same token rule as GroupAccess: a token id of 0 or less is sent as null.
        /// </summary>
        protected ProxyHostSecurity HostAccess(string hostKey)
        {
            if (ProxyTokenId > 0)
                return GatewayContext.SecurityManager.GetHostPermissionForUser(hostKey, AccountName, AccountId, (int)ProxyUserCategory, ProxyTokenId, ProxyIdentityId, AccountAuthority);
            else
                return GatewayContext.SecurityManager.GetHostPermissionForUser(hostKey, AccountName, AccountId, (int)ProxyUserCategory, null, ProxyIdentityId, AccountAuthority);
        }

        protected UserHost ApplyUserHostSecurity(UserHost host)
        {
            // The signed-in user's rights on the host, from the gateway; a host the gateway no longer
            // holds (the database lists it still) grants none.
            try
            {
                // When the gateway has no entry for the host key, the two masks keep the values
                // the host object already had, and the checks below use those.
                ProxyHostSecurity rights = HostAccess(host.HostKey);
                host.HostMaxAccess = rights.HostMaxAccess;
                host.SessionMaxAccess = rights.SessionMaxAccess;
            }
            catch (KeyNotFoundException) { }
            if (IsLimitedAdministrator || IsLimitedSubAdmin)
            {
                // Limited administrators never get security, connect or delete rights on a host.
                // DisplayDelete is left as it was on this path.
                host.SecPerm = host.ConnPerm = host.DelPerm = false;
            }
            else
            {
                // DisplayDelete follows DelPerm only on this path.
                host.DelPerm = GatewayContext.SecurityManager.CheckPermission((int)StandardRightsKey.DELETE, host.HostMaxAccess);
                host.DisplayDelete = host.DelPerm;
                // The Security item appears if either the host or the session entries grant
                // READ_DAC.
                host.SecPerm = GatewayContext.SecurityManager.CheckPermission((int)StandardRightsKey.READ_DAC, host.HostMaxAccess) || GatewayContext.SecurityManager.CheckPermission((int)StandardRightsKey.READ_DAC, host.SessionMaxAccess);
                // Connecting needs all three of Connect, Control and View. Any one missing hides
                // every connection link.
                host.ConnPerm = GatewayContext.SecurityManager.CheckPermission((int)HostServiceRightsKey.Connect, host.HostMaxAccess) && GatewayContext.SecurityManager.CheckPermission((int)HostServiceRightsKey.Control, host.HostMaxAccess) && GatewayContext.SecurityManager.CheckPermission((int)HostServiceRightsKey.View, host.HostMaxAccess);
            }
            return host;
        }

        protected IEnumerable<UserHost> ApplyUserHostSecurity(IEnumerable<UserHost> hosts)
        {
            UserHostCollection coll = new UserHostCollection();

            // A limited administrator with a primary workstation sees only that one host, and
            // every other host is dropped. Guid.Parse throws if the stored value is not a GUID.
            if (ProxyUserCategory == UserCategoryEnum.LimitedAdministrator && !String.IsNullOrEmpty(LoggedinUserPrimaryWorkstation))
            {
                Guid primaryHostId = Guid.Parse(LoggedinUserPrimaryWorkstation);
                foreach (UserHost host in hosts)
                    if (host.HostId == primaryHostId)
                        coll.Add(ApplyUserHostSecurity(host));
            }
            else  
            {
                foreach (UserHost host in hosts)
                    coll.Add(ApplyUserHostSecurity(host));
            }

            // The result is a filled collection, so later loops can enumerate it more than once
            // without repeating the rights calls.
            return coll.AsEnumerable();
        }

        protected bool ExtractEditPermissions(string hostKey)
        {
            ProxyHostSecurity psec = HostAccess(hostKey);
            // Host edit rights need WRITE_DAC on the host or the session entries. The group
            // version also accepts it on the group entries.
            bool canEdit = GatewayContext.SecurityManager.CheckPermission((int)StandardRightsKey.WRITE_DAC, psec.HostRights.AccessMask) || 
                GatewayContext.SecurityManager.CheckPermission((int)StandardRightsKey.WRITE_DAC, psec.SessionRights.AccessMask);

            return canEdit;
        }

        /// <summary>
        /// Remote-host rights come from HostContext's security manager rather than the gateway's.
        /// </summary>
        protected ProxyRemoteHostSecurity RemoteHostAccess()
        {
            return HostContext.HostSecurityManager.GetRemoteHostPermission();
        }

        /// <summary>
        /// Editing is allowed with WRITE_DAC on any one of the service, settings or admin masks.
        /// </summary>
        protected bool ExtractRemoteHostEditPermissions()
        {
            ProxyRemoteHostSecurity psec = RemoteHostAccess();
            return HostContext.HostSecurityManager.CheckPermission((int)StandardRightsKey.WRITE_DAC, psec.HostServiceRights) ||
                HostContext.HostSecurityManager.CheckPermission((int)StandardRightsKey.WRITE_DAC, psec.HostSettingsRights) ||
                HostContext.HostSecurityManager.CheckPermission((int)StandardRightsKey.WRITE_DAC, psec.HostAdminRights);
        }

        protected ProxyTSUsersSecurity TSUsersAccess()
        {
            return HostContext.HostSecurityManager.GetTSUsersPermission();
        }

        /// <summary>
        /// Terminal-services users need WRITE_DAC on their own mask only.
        /// </summary>
        protected bool ExtractTSUsersEditPermissions()
        {
            ProxyTSUsersSecurity psec = TSUsersAccess();
            return HostContext.HostSecurityManager.CheckPermission((int)StandardRightsKey.WRITE_DAC, psec.TSUsersRights);
        }

        /// <summary>
        /// Merges one group-level entry into its account's row, keyed by uniqueId, so an account
        /// with group, host and session entries becomes one row with three display columns. For
        /// example, a group entry followed by a host entry with the same key creates a row with
        /// GroupRightsDisplay set, then fills in HostRightsDisplay. The view flags and
        /// IsRecordingSupported take the latest call's values. The inheritance and account fields
        /// keep the values from the entry that created the row.
        /// </summary>
        protected void ParseGroupGroupACE(ref Dictionary<string, ProxyGroupSecurity> pGS, string uniqueId, GroupRights groupRights, bool viewGrpSec, bool viewSesSec, bool viewHstSec, Guid groupId)
        {
            // Removed entries are skipped entirely, so they neither create a row nor overwrite
            // another kind of right on an existing row.
            if (groupRights.CurrentState == DataState.Removed)
                return;
            else if (pGS.ContainsKey(uniqueId))
            {
                ProxyGroupSecurity existing = pGS[uniqueId];

                existing.GroupRights = groupRights;
                existing.GroupRightsDisplay = groupRights.PermissionString;
                existing.ViewGroupPermissions = viewGrpSec;
                existing.ViewSessionPermissions = viewSesSec;
                existing.ViewHostPermissions = viewHstSec;
                existing.IsRecordingSupported = IsRecordingSupported;

                // The account name is filled in only when the existing row has none, so the name
                // from the first entry that set one wins.
                if (String.IsNullOrEmpty(existing.AccountName))
                    existing.AccountName = groupRights.AccountName;

                pGS[uniqueId] = existing;
            }
            else
            {
                // A new row leaves the other two display columns null until their entries arrive.
                pGS.Add(uniqueId, new ProxyGroupSecurity
                {
                    GroupId = groupId,
                    UniqueId = groupRights.UniqueId,
                    IdentityId = groupRights.IdentityId,
                    AceTypeText = groupRights.AceTypeText,
                    AceType = groupRights.AceType,
                    AccountId = groupRights.AccountId,
                    AccountName = groupRights.AccountName,
                    AccountAuthority = groupRights.AccountAuthority,
                    AccountType = groupRights.AccountType,
                    GroupRightsDisplay = groupRights.PermissionString,
                    HostRightsDisplay = null,
                    SessionRightsDisplay = null,
                    GroupRights = groupRights,
                    ViewGroupPermissions = viewGrpSec,
                    ViewSessionPermissions = viewSesSec,
                    ViewHostPermissions = viewHstSec,
                    IsInherited = groupRights.IsInherited,
                    ParentId = groupRights.ParentId,
                    ParentName = groupRights.ParentName,
                    PropagationType = groupRights.PropagationType,
                    IsRecordingSupported = IsRecordingSupported
                });
            }
        }

        /// <summary>
        /// Host-rights counterpart of ParseGroupGroupACE, filling HostRights and HostRightsDisplay.
        /// </summary>
        protected void ParseGroupHostACE(ref Dictionary<string, ProxyGroupSecurity> pGS, string uniqueId, HostRights hostRights, bool viewGrpSec, bool viewSesSec, bool viewHstSec, Guid groupId)
        {
            if (hostRights.CurrentState == DataState.Removed)
                return;
            else if (pGS.ContainsKey(uniqueId))
            {
                ProxyGroupSecurity existing = pGS[uniqueId];

                existing.HostRightsDisplay = hostRights.PermissionString;
                existing.HostRights = hostRights;
                existing.ViewGroupPermissions = viewGrpSec;
                existing.ViewSessionPermissions = viewSesSec;
                existing.ViewHostPermissions = viewHstSec;
                existing.IsRecordingSupported = IsRecordingSupported;

                if (String.IsNullOrEmpty(existing.AccountName))
                    existing.AccountName = hostRights.AccountName;

                pGS[uniqueId] = existing;
            }
            else
            {
                pGS.Add(uniqueId, new ProxyGroupSecurity
                {
                    GroupId = groupId,
                    UniqueId = hostRights.UniqueId,
                    IdentityId = hostRights.IdentityId,
                    AceTypeText = hostRights.AceTypeText,
                    AceType = hostRights.AceType,
                    AccountId = hostRights.AccountId,
                    AccountName = hostRights.AccountName,
                    AccountAuthority = hostRights.AccountAuthority,
                    AccountType = hostRights.AccountType,
                    GroupRightsDisplay = null,
                    HostRightsDisplay = hostRights.PermissionString,
                    SessionRightsDisplay = null,
                    HostRights = hostRights,
                    ViewGroupPermissions = viewGrpSec,
                    ViewSessionPermissions = viewSesSec,
                    ViewHostPermissions = viewHstSec,
                    IsInherited = hostRights.IsInherited,
                    ParentId = hostRights.ParentId,
                    ParentName = hostRights.ParentName,
                    PropagationType = hostRights.PropagationType,
                    IsRecordingSupported = IsRecordingSupported
                });
            }
        }

        /// <summary>
        /// Session-rights counterpart, filling SessionRights and SessionRightsDisplay.
        /// </summary>
        protected void ParseGroupSessionACE(ref Dictionary<string, ProxyGroupSecurity> pGS, string uniqueId, SessionRights sessionRights, bool viewGrpSec, bool viewSesSec, bool viewHstSec, Guid groupId)
        {
            if (sessionRights.CurrentState == DataState.Removed)
                return;
            else if (pGS.ContainsKey(uniqueId))
            {
                ProxyGroupSecurity existing = pGS[uniqueId];
                
                existing.SessionRightsDisplay = sessionRights.PermissionString;
                existing.SessionRights = sessionRights;
                existing.ViewGroupPermissions = viewGrpSec;
                existing.ViewSessionPermissions = viewSesSec;
                existing.ViewHostPermissions = viewHstSec;
                existing.IsRecordingSupported = IsRecordingSupported;

                if (String.IsNullOrEmpty(existing.AccountName))
                    existing.AccountName = sessionRights.AccountName;

                pGS[uniqueId] = existing;
            }
            else
            {
                pGS.Add(uniqueId, new ProxyGroupSecurity
                {
                    GroupId = groupId,
                    UniqueId = sessionRights.UniqueId,
                    IdentityId = sessionRights.IdentityId,
                    AceTypeText = sessionRights.AceTypeText,
                    AceType = sessionRights.AceType,
                    AccountId = sessionRights.AccountId,
                    AccountName = sessionRights.AccountName,
                    AccountAuthority = sessionRights.AccountAuthority,
                    AccountType = sessionRights.AccountType,
                    GroupRightsDisplay = null,
                    HostRightsDisplay = null,
                    SessionRightsDisplay = sessionRights.PermissionString,
                    SessionRights = sessionRights,
                    ViewGroupPermissions = viewGrpSec,
                    ViewSessionPermissions = viewSesSec,
                    ViewHostPermissions = viewHstSec,
                    IsInherited = sessionRights.IsInherited,
                    ParentId = sessionRights.ParentId,
                    ParentName = sessionRights.ParentName,
                    PropagationType = sessionRights.PropagationType,
                    IsRecordingSupported = IsRecordingSupported
                });
            }
        }

        /// <summary>
        /// Counterpart for a single host. Rows are keyed to hostKey rather than a group, carry only
        /// the session and host view flags, and take no propagation type.
        /// </summary>
        protected void ParseHostHostACE(ref Dictionary<string, ProxyHostSecurity> pHS, string uniqueId, WksHostRights hostRights, bool viewSesSec, bool viewHstSec, string hostKey)
        {
            if (hostRights.CurrentState == DataState.Removed)
                return;
            else if (pHS.ContainsKey(uniqueId))
            {
                ProxyHostSecurity existing = pHS[uniqueId];

                existing.HostRights = hostRights;
                existing.HostRightsDisplay = hostRights.PermissionString;
                existing.ViewSessionPermissions = viewSesSec;
                existing.ViewHostPermissions = viewHstSec;
                existing.IsRecordingSupported = IsRecordingSupported;

                if (String.IsNullOrEmpty(existing.AccountName))
                    existing.AccountName = hostRights.AccountName;

                pHS[uniqueId] = existing;
            }
            else
            {
                pHS.Add(uniqueId, new ProxyHostSecurity
                {
                    HostKey = hostKey,
                    UniqueId = hostRights.UniqueId,
                    IdentityId = hostRights.IdentityId,
                    AceTypeText = hostRights.AceTypeText,
                    AceType = hostRights.AceType,
                    AccountId = hostRights.AccountId,
                    AccountName = hostRights.AccountName,
                    AccountAuthority = hostRights.AccountAuthority,
                    AccountType = hostRights.AccountType,
                    HostRightsDisplay = hostRights.PermissionString,
                    SessionRightsDisplay = null,
                    HostRights = hostRights,
                    ViewSessionPermissions = viewSesSec,
                    ViewHostPermissions = viewHstSec,
                    IsInherited = hostRights.IsInherited,
                    ParentId = hostRights.ParentId,
                    ParentName = hostRights.ParentName,
                    IsRecordingSupported = IsRecordingSupported
                });
            }
        }

        /// <summary>
        /// Session entries on a single host merge into the same rows as the host entries.
        /// </summary>
        protected void ParseHostSessionACE(ref Dictionary<string, ProxyHostSecurity> pHS, string uniqueId, WksSessionRights sessionRights, bool viewSesSec, bool viewHstSec, string hostKey)
        {
            if (sessionRights.CurrentState == DataState.Removed)
                return;
            else if (pHS.ContainsKey(uniqueId))
            {
                ProxyHostSecurity existing = pHS[uniqueId];

                existing.SessionRights = sessionRights;
                existing.SessionRightsDisplay = sessionRights.PermissionString;
                existing.ViewSessionPermissions = viewSesSec;
                existing.ViewHostPermissions = viewHstSec;
                existing.IsRecordingSupported = IsRecordingSupported;

                if (String.IsNullOrEmpty(existing.AccountName))
                    existing.AccountName = sessionRights.AccountName;

                pHS[uniqueId] = existing;
            }
            else
            {
                pHS.Add(uniqueId, new ProxyHostSecurity
                {
                    HostKey = hostKey,
                    UniqueId = sessionRights.UniqueId,
                    IdentityId = sessionRights.IdentityId,
                    AceTypeText = sessionRights.AceTypeText,
                    AceType = sessionRights.AceType,
                    AccountId = sessionRights.AccountId,
                    AccountName = sessionRights.AccountName,
                    AccountAuthority = sessionRights.AccountAuthority,
                    AccountType = sessionRights.AccountType,
                    HostRightsDisplay = null,
                    SessionRightsDisplay = sessionRights.PermissionString,
                    SessionRights = sessionRights,
                    ViewSessionPermissions = viewSesSec,
                    ViewHostPermissions = viewHstSec,
                    IsInherited = sessionRights.IsInherited,
                    ParentId = sessionRights.ParentId,
                    ParentName = sessionRights.ParentName,
                    IsRecordingSupported = IsRecordingSupported
                });
            }
        }

        /// <summary>
        /// Unlike the group and host parsers, a remote-host row also takes the AceType of the
        /// latest entry merged into it. Its UniqueId comes from UniqueIdWithACE, so allow and deny
        /// entries for one account stay separate rows.
        /// </summary>
        protected void ParseRemoteHostServiceACE(ref Dictionary<string, ProxyRemoteHostSecurity> prHS, string uniqueId, HostServiceRights hostServiceRights, bool viewSvcSec, bool viewSetSec, bool viewAdmSec, string hostKey)
        {
            if (hostServiceRights.CurrentState == DataState.Removed)
                return;
            else if (prHS.ContainsKey(uniqueId))
            {
                ProxyRemoteHostSecurity existing = prHS[uniqueId];

                // Remote-host rows have three columns, service, admin and settings, and this fills
                // the service column.
                existing.HostServiceRights = hostServiceRights;
                existing.ServiceRightsDisplay = hostServiceRights.PermissionString;
                existing.ViewHostAdminPermissions = viewAdmSec;
                existing.ViewHostServicePermissions = viewSvcSec;
                existing.ViewHostSettingsPermissions = viewSetSec;
                existing.AceType = hostServiceRights.AceType;

                if (String.IsNullOrEmpty(existing.AccountName))
                    existing.AccountName = hostServiceRights.AccountName;

                prHS[uniqueId] = existing;
            }
            else
            {
                prHS.Add(uniqueId, new ProxyRemoteHostSecurity
                {
                    HostKey = hostKey,
                    UniqueId = hostServiceRights.UniqueIdWithACE,
                    AceTypeText = hostServiceRights.AceTypeText,
                    AceType = hostServiceRights.AceType,
                    AccountId = hostServiceRights.AccountId,
                    AccountName = hostServiceRights.AccountName,
                    AccountType = hostServiceRights.AccountType,
                    ServiceRightsDisplay = hostServiceRights.PermissionString,
                    AdminRightsDisplay = null,
                    SettingsRightsDisplay = null,
                    HostServiceRights = hostServiceRights,
                    ViewHostAdminPermissions = viewAdmSec,
                    ViewHostServicePermissions = viewSvcSec,
                    ViewHostSettingsPermissions = viewSetSec,
                    IsInherited = hostServiceRights.IsInherited,
                    ParentId = hostServiceRights.ParentId,
                    ParentName = hostServiceRights.ParentName
                });
            }
        }

        /// <summary>
        /// Admin counterpart of ParseRemoteHostServiceACE, filling HostAdminRights and
        /// AdminRightsDisplay and also updating AceType.
        /// </summary>
        protected void ParseRemoteHostAdminACE(ref Dictionary<string, ProxyRemoteHostSecurity> prHS, string uniqueId, HostAdminRights hostAdminRights, bool viewSvcSec, bool viewSetSec, bool viewAdmSec, string hostKey)
        {
            if (hostAdminRights.CurrentState == DataState.Removed)
                return;
            else if (prHS.ContainsKey(uniqueId))
            {
                ProxyRemoteHostSecurity existing = prHS[uniqueId];

                existing.HostAdminRights = hostAdminRights;
                existing.AdminRightsDisplay = hostAdminRights.PermissionString;
                existing.ViewHostAdminPermissions = viewAdmSec;
                existing.ViewHostServicePermissions = viewSvcSec;
                existing.ViewHostSettingsPermissions = viewSetSec;
                existing.AceType = hostAdminRights.AceType;

                if (String.IsNullOrEmpty(existing.AccountName))
                    existing.AccountName = hostAdminRights.AccountName;

                prHS[uniqueId] = existing;
            }
            else
            {
                prHS.Add(uniqueId, new ProxyRemoteHostSecurity
                {
                    HostKey = hostKey,
                    UniqueId = hostAdminRights.UniqueIdWithACE,
                    AceTypeText = hostAdminRights.AceTypeText,
                    AceType = hostAdminRights.AceType,
                    AccountId = hostAdminRights.AccountId,
                    AccountName = hostAdminRights.AccountName,
                    AccountType = hostAdminRights.AccountType,
                    ServiceRightsDisplay = null,
                    AdminRightsDisplay = hostAdminRights.PermissionString,
                    SettingsRightsDisplay = null,
                    HostAdminRights = hostAdminRights,
                    ViewHostAdminPermissions = viewAdmSec,
                    ViewHostServicePermissions = viewSvcSec,
                    ViewHostSettingsPermissions = viewSetSec,
                    IsInherited = hostAdminRights.IsInherited,
                    ParentId = hostAdminRights.ParentId,
                    ParentName = hostAdminRights.ParentName
                });
            }
        }

        /// <summary>
        /// Settings counterpart, filling HostSettingsRights and SettingsRightsDisplay.
        /// </summary>
        protected void ParseRemoteHostSettingsACE(ref Dictionary<string, ProxyRemoteHostSecurity> prHS, string uniqueId, HostSettingsRights hostSettingsRights, bool viewSvcSec, bool viewSetSec, bool viewAdmSec, string hostKey)
        {
            if (hostSettingsRights.CurrentState == DataState.Removed)
                return;
            else if (prHS.ContainsKey(uniqueId))
            {
                ProxyRemoteHostSecurity existing = prHS[uniqueId];

                existing.HostSettingsRights = hostSettingsRights;
                existing.SettingsRightsDisplay = hostSettingsRights.PermissionString;
                existing.ViewHostAdminPermissions = viewAdmSec;
                existing.ViewHostServicePermissions = viewSvcSec;
                existing.ViewHostSettingsPermissions = viewSetSec;
                existing.AceType = hostSettingsRights.AceType;

                if (String.IsNullOrEmpty(existing.AccountName))
                    existing.AccountName = hostSettingsRights.AccountName;

                prHS[uniqueId] = existing;
            }
            else
            {
                prHS.Add(uniqueId, new ProxyRemoteHostSecurity
                {
                    HostKey = hostKey,
                    UniqueId = hostSettingsRights.UniqueIdWithACE,
                    AceTypeText = hostSettingsRights.AceTypeText,
                    AceType = hostSettingsRights.AceType,
                    AccountId = hostSettingsRights.AccountId,
                    AccountName = hostSettingsRights.AccountName,
                    AccountType = hostSettingsRights.AccountType,
                    ServiceRightsDisplay = null,
                    AdminRightsDisplay = null,
                    SettingsRightsDisplay = hostSettingsRights.PermissionString,
                    HostSettingsRights = hostSettingsRights,
                    ViewHostAdminPermissions = viewAdmSec,
                    ViewHostServicePermissions = viewSvcSec,
                    ViewHostSettingsPermissions = viewSetSec,
                    IsInherited = hostSettingsRights.IsInherited,
                    ParentId = hostSettingsRights.ParentId,
                    ParentName = hostSettingsRights.ParentName
                });
            }
        }

        /// <summary>
        /// Terminal-services rows have a single rights column and view flag, and no inheritance
        /// fields.
        /// </summary>
        protected void ParseTSUsersACE(ref Dictionary<string, ProxyTSUsersSecurity> prHS, string uniqueId, TSUsersRights tsRights, bool viewtsSec, string hostKey)
        {
            if (tsRights.CurrentState == DataState.Removed)
                return;
            else if (prHS.ContainsKey(uniqueId))
            {
                ProxyTSUsersSecurity existing = prHS[uniqueId];

                existing.TSUsersRights = tsRights;
                existing.TSUsersRightsDisplay = tsRights.PermissionString;
                existing.ViewTSUsersPermissions = viewtsSec;
                existing.AceType = tsRights.AceType;

                if (String.IsNullOrEmpty(existing.AccountName))
                    existing.AccountName = tsRights.AccountName;

                prHS[uniqueId] = existing;
            }
            else
            {
                prHS.Add(uniqueId, new ProxyTSUsersSecurity
                {
                    HostKey = hostKey,
                    UniqueId = tsRights.UniqueIdWithACE,
                    AceTypeText = tsRights.AceTypeText,
                    AceType = tsRights.AceType,
                    AccountId = tsRights.AccountId,
                    AccountName = tsRights.AccountName,
                    AccountType = tsRights.AccountType,
                    TSUsersRightsDisplay = tsRights.PermissionString,
                    TSUsersRights = tsRights,
                    ViewTSUsersPermissions = viewtsSec
                });
            }
        }

        /// <summary>
        /// Rebuilds an existing entry's rights lists and text after its mask is reset, always with
        /// the gateway's security manager.
        /// </summary>
        protected void ResetAceToNew(ref SecurityRights secAce)
        {
            // Resets the mask first, because the rights lists and permission text below are all
            // recomputed from the new AccessMask.
            secAce.ResetAccessMaskToNew();
            // The entry is marked Modified, not New, since it already exists.
            secAce.CurrentState = DataState.Modified;
            secAce.SpecificRights = GatewayContext.SecurityManager.ParseAccessRights(secAce.SpecificRightsKey, secAce.AccessMask, null, BrowserLocale());
            secAce.GeneralRights = GatewayContext.SecurityManager.ParseAccessRights(secAce.GeneralRightsKey, secAce.AccessMask, secAce.SpecificRightsKey, BrowserLocale());
            secAce.PermissionString = GatewayContext.SecurityManager.GetPermissionText(secAce.AccessMask, secAce.GeneralRightsKey, BrowserLocale());
        }

        /// <summary>
        /// Shorthand that creates an allow entry.
        /// </summary>
        protected SecurityRights AddNewAce(ProxySecurityType secObj, string accountName, string AccountId, string accountAuthority, ProxyAccountType accountType, PropagationType propagataionType)
        {
            return AddNewAce(secObj, accountName, AccountId, accountAuthority, accountType, propagataionType, System.Security.AccessControl.AceType.AccessAllowed);
        }

        /// <summary>
        /// Creates an unsaved entry for an account on the given object type, with no rights chosen.
        /// aceType is used only by the remote-host and terminal-services types, and the others
        /// ignore it.
        /// </summary>
        protected SecurityRights AddNewAce(ProxySecurityType secObj, string accountName, string accountId, string accountAuthority, ProxyAccountType accountType, PropagationType propagataionType, System.Security.AccessControl.AceType aceType)
        {
            SecurityRights secRights = null;
            switch (secObj)
            {
                case ProxySecurityType.GATEWAY_DATA:
                    // Every new entry starts with access mask 0 and -1 as the second constructor
                    // argument, and is not inherited. The remote-host and terminal-services types
                    // also get an empty entry id.
                    secRights = new GatewayDataRights(0, -1, accountName, accountId, accountAuthority, accountType);
                    break;
                case ProxySecurityType.GATEWAY_OPERATION:
                    secRights = new GatewayOperationRights(0, -1, accountName, accountId, accountAuthority, accountType);
                    break;
                case ProxySecurityType.GATEWAY_SETTINGS:
                    secRights = new GatewaySettingsRights(0, -1, accountName, accountId, accountAuthority, accountType);
                    break;
                case ProxySecurityType.GROUP_GROUP:
                    secRights = new GroupRights(0, -1, accountName, accountId, accountAuthority, accountType, false, Guid.Empty, null, propagataionType);
                    break;
                case ProxySecurityType.GROUP_HOST:
                    secRights = new HostRights(0, -1, accountName, accountId, accountAuthority, accountType, false, Guid.Empty, null, propagataionType);
                    break;
                case ProxySecurityType.GROUP_SESSION:
                    secRights = new SessionRights(0, -1, accountName, accountId, accountAuthority, accountType, false, Guid.Empty, null, propagataionType);
                    break;
                case ProxySecurityType.HOST_HOST:
                    secRights = new WksHostRights(0, -1, accountName, accountId, accountAuthority, accountType, false, Guid.Empty, null, propagataionType);
                    break;
                case ProxySecurityType.HOST_SESSION:
                    secRights = new WksSessionRights(0, -1, accountName, accountId, accountAuthority, accountType, false, Guid.Empty, null, propagataionType);
                    break;
                case ProxySecurityType.REMOTE_HOST_ADMIN:
                    secRights = new HostAdminRights(0, -1, accountName, accountId, accountType, false, Guid.Empty, null, propagataionType, aceType, "");
                    break;
                case ProxySecurityType.REMOTE_HOST_SERVICE:
                    secRights = new HostServiceRights(0, -1, accountName, accountId, accountType, false, Guid.Empty, null, propagataionType, aceType, "");
                    break;
                case ProxySecurityType.REMOTE_HOST_SETTINGS:
                    secRights = new HostSettingsRights(0, -1, accountName, accountId, accountType, false, Guid.Empty, null, propagataionType, aceType, "");
                    break;
                case ProxySecurityType.TSUSERS:
                    secRights = new TSUsersRights(0, -1, accountName, accountId, accountType, false, Guid.Empty, null, propagataionType, aceType, "");
                    break;
            }
            // These four types get their rights lists and text from the connected host. A new
            // entry starts with mask 0, so its text is the "none" label until bits are chosen.
            if ((secObj == ProxySecurityType.REMOTE_HOST_ADMIN) || (secObj == ProxySecurityType.REMOTE_HOST_SERVICE) || (secObj == ProxySecurityType.REMOTE_HOST_SETTINGS) || (secObj == ProxySecurityType.TSUSERS))
            {
                // If secObj matches none of the switch cases, secRights is still null here and
                // this dereference throws.
                secRights.SpecificRights = HostContext.HostSecurityManager.ParseAccessRights(secRights.SpecificRightsKey, secRights.AccessMask, null, BrowserLocale());
                secRights.GeneralRights = HostContext.HostSecurityManager.ParseAccessRights(secRights.GeneralRightsKey, secRights.AccessMask, secRights.SpecificRightsKey, BrowserLocale());
                // A zero mask shows the IDS_NONE text without asking the security manager.
                secRights.PermissionString = secRights.AccessMask == 0 ? IDS_NONE : HostContext.HostSecurityManager.GetPermissionText(secRights.AccessMask, secRights.GeneralRightsKey, BrowserLocale());
            }
            else
            {
                secRights.SpecificRights = GatewayContext.SecurityManager.ParseAccessRights(secRights.SpecificRightsKey, secRights.AccessMask, null, BrowserLocale());
                secRights.GeneralRights = GatewayContext.SecurityManager.ParseAccessRights(secRights.GeneralRightsKey, secRights.AccessMask, secRights.SpecificRightsKey, BrowserLocale());
                secRights.PermissionString = secRights.AccessMask == 0 ? IDS_NONE : GatewayContext.SecurityManager.GetPermissionText(secRights.AccessMask, secRights.GeneralRightsKey, BrowserLocale());
            }
            // Marks the entry as unsaved, so ReApplySpecificSelection will not later downgrade it
            // to Modified.
            secRights.CurrentState = DataState.New;

            return secRights;
        }

        /// <summary>
        /// Refreshes the state and the permission text after the selection changed. The text is
        /// built from ComputedAccessMask, the pending mask, not from the stored AccessMask.
        /// </summary>
        protected void ReApplySpecificSelection(SecurityRights rights)
        {
            // New and Removed states are kept as they are, so editing a freshly added entry still
            // inserts it and editing a removed one does not bring it back.
            if (rights.CurrentState != DataState.Removed && rights.CurrentState != DataState.New)
                rights.CurrentState = DataState.Modified;
            // Remote-host and terminal-services rights are described by the host connection's
            // security manager, and all other rights by the gateway's. The same split appears in
            // AddNewAce.
            if ((rights.GetType() == typeof(HostAdminRights)) || (rights.GetType() == typeof(HostServiceRights)) || (rights.GetType() == typeof(HostSettingsRights)) || (rights.GetType() == typeof(TSUsersRights)))
                rights.PermissionString = HostContext.HostSecurityManager.GetPermissionText(rights.ComputedAccessMask, rights.GeneralRightsKey, BrowserLocale());
            else
                rights.PermissionString = GatewayContext.SecurityManager.GetPermissionText(rights.ComputedAccessMask, rights.GeneralRightsKey, BrowserLocale());
        }

        /// <summary>
        /// Handles a click on the general right with the given mask. Checking adds the names of all
        /// its dependents. Unchecking narrows the current mask with UnSelectGeneralRight and
        /// removes each dependent whose bits are no longer all present. ProcessHelper then updates
        /// the specific flags and re-derives the general ones. Only IsSelected flags change,
        /// because currentMask is local and is not written back.
        /// </summary>
        protected void ProcessGeneralSelection(int accessMask, bool isChecked, SecurityRights securityRights)
        {
            AccessRightCollecton generalCollection = securityRights.GeneralRights;
            AccessRightCollecton specificCollection = securityRights.SpecificRights;
            HashSet<string> addeddNodes = new HashSet<string>();
            HashSet<string> removedNodes = new HashSet<string>();
            if (isChecked)
            {
                foreach (AccessRight right in generalCollection)
                {
                    if (right.BitMask == accessMask)
                    {
                        // DependentRights must not be null for the clicked general right.
                        foreach (DependentRight dr in right.DependentRights)
                        {
                            if (!addeddNodes.Contains(dr.RightName))
                                addeddNodes.Add(dr.RightName);
                        }
                    }
                }
            }
            else
            {
                // Rights that are new or already edited carry their pending value in
                // ComputedAccessMask. Untouched ones still hold the stored AccessMask, so the
                // current mask is read from whichever holds the live value.
                int currentMask = (securityRights.CurrentState == DataState.New || securityRights.CurrentState == DataState.Modified) ? securityRights.ComputedAccessMask : securityRights.AccessMask;
                // For example, take general G1 (mask 3, dependents S1 with mask 1 and S2 with mask
                // 2) and general G2 (mask 1, dependent S1), with both generals and both specifics
                // selected and a current mask of 3. Unchecking G1 leaves mask 1, so S2 is removed
                // while S1 stays, and ProcessHelper then clears G1 and keeps G2.
                UnSelectGeneralRight(ref currentMask, ref generalCollection, accessMask);
                foreach (AccessRight right in generalCollection)
                {
                    foreach (DependentRight dr in right.DependentRights)
                    {
                        // A dependent right is marked removed when any of its bits are missing
                        // from the reduced mask, not only when all of them are.
                        if ((dr.BitMask & currentMask) != dr.BitMask)
                        {
                            if (!removedNodes.Contains(dr.RightName))
                                removedNodes.Add(dr.RightName);
                        }
                    }
                }
            }
            ProcessHelper(addeddNodes, removedNodes, generalCollection, specificCollection);
        }

        /// <summary>
        /// Clears the bits of the general right with mask accessMask from currentMask, but keeps
        /// bits that another still-selected general right also holds. currentMask is passed by ref,
        /// so the recursive calls narrow the same value.
        /// </summary>
        protected void UnSelectGeneralRight(ref int currentMask, ref AccessRightCollecton generalCollection, int accessMask)
        {
            int allSubMask = accessMask;
            int accumSubMask = allSubMask;
            // Returns at once when the target right is not selected, which keeps the recursion
            // from running again on rights already cleared. First() throws if no general right has
            // exactly this mask.
            if (!generalCollection.Where(t => t.BitMask == accessMask).First().IsSelected) return;
            // Find all small sub mask
            foreach (AccessRight right in generalCollection)
            {
                // A selected general right whose mask fully contains this one is itself deselected
                // first, through recursion. This right is unselected too, so a narrower right
                // cannot stay checked under a broader one that is being cleared.
                if (right.BitMask != accessMask && right.IsSelected && ((right.BitMask & allSubMask) == allSubMask))
                {
                    generalCollection.Where(t => t.BitMask == accessMask).First().IsSelected = false;
                    UnSelectGeneralRight(ref currentMask, ref generalCollection, right.BitMask);
                }
            }
            // Turn off all other general bits that not equal to selected General
            foreach (AccessRight right in generalCollection)
            {
                if (right.BitMask != accessMask && right.IsSelected)
                {
                    // For example, clearing mask 3 while a general right with mask 1 stays
                    // selected leaves accumSubMask at 2, so only bit 2 is removed from
                    // currentMask.
                    accumSubMask &= ~right.BitMask;
                }
            }
            // Add result to current mask
            currentMask = (currentMask & ~accumSubMask);
        }

        /// <summary>
        /// Handles a click on one specific right: its name goes into the added or removed set, and
        /// ProcessHelper applies it and re-derives the general rights. Unchecking a dependent
        /// therefore also clears every general right that needs it.
        /// </summary>
        protected void ProcessSpecificSelection(int accessMask, bool isChecked, SecurityRights securityRights)
        {
            AccessRightCollecton generalCollection = securityRights.GeneralRights;
            AccessRightCollecton specificCollection = securityRights.SpecificRights;
            HashSet<string> addeddNodes = new HashSet<string>();
            HashSet<string> removedNodes = new HashSet<string>();

            // A mask that matches no specific right leaves both sets empty, but ProcessHelper
            // still re-derives the general flags.
            foreach (AccessRight right in specificCollection)
            {
                if (right.BitMask == accessMask)
                {
                    if (isChecked)
                    {
                        if (!addeddNodes.Contains(right.RightName))
                            addeddNodes.Add(right.RightName);
                    }
                    else
                    {
                        if (!removedNodes.Contains(right.RightName))
                            removedNodes.Add(right.RightName);
                    }
                }
            }
            ProcessHelper(addeddNodes, removedNodes, generalCollection, specificCollection);
        }

    /// <summary>
    /// Promotes a Master user to Super only in hosted operation mode, and only when the user's mask
    /// on the All Hosts group has bit 0x1 set. In every other case the category is returned
    /// unchanged.
    /// </summary>
    internal UserCategoryEnum MaybeMasterToSuper(UserCategoryEnum cat, int tokenId, UserGroup allHosts = null)
        {
            // Non-hosted mode, or any category other than Master, returns at once without a
            // gateway call.
            if ((IsOperationModeHosted == false) || (cat != UserCategoryEnum.Master))
                return cat;
            // The All Hosts group is looked up only when the caller did not pass one. If none is
            // found, the category stays as it was.
            if (allHosts == null)
                allHosts = (SessionUserGroupRepository.GetGroupsForUser(GenerateGroupSearchParams(false), IsOperationModeHosted).Where(p => p.IsGroupTypeAllHosts)).FirstOrDefault();
            // The lookup uses the given token and category, with no account name and identity 0.
            var groupPermissions = allHosts != null ? GatewayContext.SecurityManager.GetGroupPermissionForUser(allHosts.GroupId, null, null, (int)cat, tokenId, 0, null) : null;
            return groupPermissions != null && ((groupPermissions.GroupMaxAccess & 1) == 1) ? UserCategoryEnum.Super : cat;
        }

        #region 'Other methods'...

        /// <summary>
        /// Builds the menu for several selected hosts in a group. The items depend on the user
        /// category, the group's type and which host counts are above zero. Json is given a string,
        /// so the client receives a JSON string whose content is the array text, not an array.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult GetMultiContextMenu(string groupId, int normalHosts, int transientHosts, int hodHosts, int recTransientHosts)
        {
            // An empty group id means the All Hosts group. A non-empty value that is not a GUID
            // throws.
            Guid id = !String.IsNullOrEmpty(groupId) ? Guid.Parse(groupId) : SessionRepository.AllHostId;
            // GetGroupById must return a group, since the type checks below read it without a null
            // test.
            UserGroup group = SessionUserGroupRepository.GetGroupById(ProxyTokenId, ProxyUserCategory, id, IsGWAAccessAllowed);
            MultiHostContextMenu cm = GetMultiHostContextMenu(normalHosts, transientHosts, hodHosts, recTransientHosts);
            string fmtItem = "{0}{1}:{2}{3}";
            StringBuilder sb = new StringBuilder();
            // System-info groups never get bulk actions, so the response is the empty array.
            if (!group.IsGroupTypeSystemInfo)
            {
                // Only Administrators get the group-membership change and the default-group move,
                // and neither is offered in hosted mode.
                if (cm.UserCategory == UserCategoryEnum.Administrator && !group.IsGroupTypeUnmanaged && !IsOperationModeHosted)
                    sb.AppendFormat(fmtItem, "{", "\"text\"", "\"Change Group Membership...\"", "},");
                if (cm.UserCategory == UserCategoryEnum.Administrator && group.IsGroupTypeUnmanaged && cm.NormalHosts > 0 && cm.ManageHostPermission && !IsOperationModeHosted)
                    sb.AppendFormat(fmtItem, "{", "\"text\"", "\"Move to the Default Group\"", "},");
                if (cm.UserCategory == UserCategoryEnum.Administrator || cm.UserCategory == UserCategoryEnum.SubAdministrator)
                {
                    if (group.IsGroupTypeNormal || group.IsGroupTypeAD || group.IsGroupTypeAllHosts || group.IsGroupTypeMyHosts)
                    {
                        // The host counts come from the client's current selection. An item that
                        // acts on a kind of host is shown only when that count is above zero.
                        if (cm.NormalHosts > 0 && cm.ManageHostPermission)
                            sb.AppendFormat(fmtItem, "{", "\"text\"", "\"Move to Unmanaged Hosts\"", "},");
                    }
                }
                // Wake-On-LAN is offered to any category when ordinary hosts are selected. Queue
                // for Status Update needs an administrator category.
                if (group.IsGroupTypeNormal || group.IsGroupTypeAD || group.IsGroupTypeAllHosts || group.IsGroupTypeMyHosts)
                {
                    if (cm.NormalHosts > 0)
                    {
                        sb.AppendFormat(fmtItem, "{", "\"text\"", "\"Send Wake-On-LAN Signal\"", "},");
                        if (cm.UserCategory == UserCategoryEnum.Administrator || cm.UserCategory == UserCategoryEnum.SubAdministrator)
                            sb.AppendFormat(fmtItem, "{", "\"text\"", "\"Queue for Status Update\"", "},");
                    }
                }
                if (cm.UserCategory == UserCategoryEnum.Administrator || cm.UserCategory == UserCategoryEnum.SubAdministrator)
                {
                    if (group.IsGroupTypeNormal || group.IsGroupTypeAD || group.IsGroupTypeAllHosts || group.IsGroupTypeMyHosts || 
                        group.IsGroupTypeUnmanaged || group.IsGroupTypeTransient)
                    {
                        // Either RecTransientHosts or NormalHosts above zero is enough for Delete.
                        if (cm.RecTransientHosts > 0 || cm.NormalHosts > 0)
                            sb.AppendFormat(fmtItem, "{", "\"text\"", "\"Delete from Gateway\"", "},");
                    }
                    if (group.IsGroupTypeNormal || group.IsGroupTypeAD || group.IsGroupTypeAllHosts || group.IsGroupTypeMyHosts ||
                        group.IsGroupTypeTransient)
                    {
                        // Stop Host Instance needs HodHosts above zero and is not offered in the
                        // unmanaged group.
                        if (cm.HodHosts > 0)
                            sb.AppendFormat(fmtItem, "{", "\"text\"", "\"Stop Host Instance\"", "},");
                    }
                }
            }

            if (sb.Length > 0)
                return Json("[" + sb.ToString().TrimEnd(',') + "]");
            else
                return Json("[]");
        }

        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
        public ActionResult GetExportedFile(string fileKey, string fileType, string fileName)
        {
            // The exported file is single-use: the session slot is cleared before returning. A
            // second request, or an unknown key, gets 403.
            byte[] data = (byte[])PrxContext.Current.HttpContext.Session[fileKey];
            PrxContext.Current.HttpContext.Session[fileKey] = null;
            // fileType becomes the response content type and fileName the download name.
            if (data != null)
                return File(data, fileType, fileName);
            else
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.Forbidden);
        }

        /// <summary>
        /// Writes the rows into a one-sheet workbook in memory and returns its bytes. The parts are
        /// created before any data is added: the workbook, the worksheet, a stylesheet with the
        /// user's date format, then the sheet entry that links to the worksheet. Cells of type Date
        /// get style 2 from CreateCell.
        /// </summary>
        protected byte[] GenerateExcel(string workSheetName, List<ExpRow> expRows)
        {
            MemoryStream ms = new MemoryStream();
            using (SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Create(ms, SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart workbookPart = spreadsheetDocument.AddWorkbookPart();
                workbookPart.Workbook = new Workbook();

                // The worksheet name is also used as the part's relationship id.
                WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>(workSheetName);
                worksheetPart.Worksheet = new Worksheet(new SheetData());

                // Create and set the number format
                WorkbookStylesPart stylePart = workbookPart.AddNewPart<WorkbookStylesPart>();
                stylePart.Stylesheet = new Stylesheet();
                stylePart.Stylesheet.NumberingFormats = new NumberingFormats();
                string format = UserDateTimeFormat;
                // Excel's number format needs AM/PM where a .NET format uses "tt".
                format = format.Replace("tt", "AM/PM");
                // Format id 2 is redefined here with the user's date format, and CreateCell uses
                // StyleIndex 2 for dates.
                NumberingFormat nfDT = new NumberingFormat()
                {
                    NumberFormatId = UInt32Value.FromUInt32(2),
                    FormatCode = StringValue.FromString(format)
                };
                stylePart.Stylesheet.NumberingFormats.Append(nfDT);
                stylePart.Stylesheet.Fonts = new Fonts(new Font());
                // Excel expects the first two fills to be None and Gray125, even when no cell uses
                // them.
                stylePart.Stylesheet.Fills = new Fills(new Fill(new PatternFill() { PatternType = PatternValues.None }), new Fill(new PatternFill() { PatternType = PatternValues.Gray125 }));
                stylePart.Stylesheet.Borders = new Borders(new Border());
                // Cell formats 0 and 1 are plain. Index 2 applies number format 2, which is what
                // StyleIndex 2 refers to.
                stylePart.Stylesheet.CellFormats = new CellFormats(new CellFormat(), new CellFormat(), new CellFormat() { NumberFormatId = 2, ApplyNumberFormat = true });

                // The sheet's Id links it to the worksheet part, and its display name is
                // workSheetName with "Sheet" appended.
                Sheets sheets = spreadsheetDocument.WorkbookPart.Workbook.AppendChild(new Sheets());
                Sheet sheet = new Sheet()
                {
                    Id = spreadsheetDocument.WorkbookPart.GetIdOfPart(worksheetPart),
                    SheetId = 1,
                    Name = workSheetName + "Sheet"
                };

                sheets.Append(sheet);

                SheetData sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();

                // Row and column indexes are 1-based, matching Excel references such as A1.
                uint i = 1;
                foreach (ExpRow row in expRows)
                {
                    Row r = new Row();
                    r.RowIndex = i;

                    int col = 1;
                    foreach (ExpCell cell in row.ExpCells)
                    {
                        // Each cell takes the next column in turn, so the second cell of row 3 is
                        // B3.
                        var cellx = CreateCell(cell, col, i);
                        r.AppendChild(cellx);
                        col++;
                    }
                    sheetData.AppendChild(r);
                    i++;
                }
                // The workbook is saved before the document is closed, and the bytes are copied
                // out only after that, once the package is complete.
                workbookPart.Workbook.Save();

                // Close the document.
                spreadsheetDocument.Dispose();
            }
            return ms.ToArray();
        }

        protected byte[] GenerateCSV(List<ExpRow> expRows)
        {
            StringBuilder csvStrb = new StringBuilder();
            // A byte-order mark lets Excel detect UTF-8. A value holding a comma, a quote or a line
            // break is quoted, with its quotes doubled.
            csvStrb.Append('\uFEFF');
            foreach (ExpRow row in expRows)
            {
                // A null value is written as an empty field. For example, a"b becomes "a""b" and
                // x,y becomes "x,y", and each row ends with a line break.
                csvStrb.AppendLine(string.Join(",", row.ExpCells.Select(p => p.Value != null && p.Value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0
                    ? "\"" + p.Value.Replace("\"", "\"\"") + "\"" : p.Value).ToArray()));
            }
            // The whole text, byte-order mark included, is encoded as UTF-8.
            return Encoding.UTF8.GetBytes(csvStrb.ToString());
        }

        /// <summary>
        /// Picks the cell form by type. Inline strings go through CreateInlineStringCell, dates
        /// become serial numbers with the date style, and any other type is written with its own
        /// data type and the value text.
        /// </summary>
        private Cell CreateCell(ExpCell cell, int columnIndex, uint rowIndex)
        {
            Cell newCell = null;

            if (cell.ValueType == CellValues.InlineString)
                newCell = CreateInlineStringCell(cell.Value, columnIndex, rowIndex);
            else
            {
                newCell = new Cell();
                newCell.CellReference = GetColumnName(columnIndex) + Convert.ToString(rowIndex);

                if (cell.ValueType == CellValues.Date)
                {
                    DateTime dateTime;
                    // Text that parses as a date is stored as an OLE Automation serial number, for
                    // example 2000-01-01 becomes 36526. Anything else falls back to an inline
                    // string.
                    if (DateTime.TryParse(cell.Value, out dateTime))
                    {
                        newCell.DataType = CellValues.Number;
                        newCell.StyleIndex = 2;
                        // The value is parsed again with the current culture, the same way
                        // TryParse read it.
                        CellValue cdt = new CellValue(DateTime.Parse(cell.Value).ToOADate().ToString());
                        newCell.AppendChild(cdt);
                    }
                    else
                    {
                        newCell.DataType = CellValues.InlineString;
                        CellValue cdt = new CellValue(cell.Value);
                        newCell.AppendChild(cdt);
                    }
                }
                else
                {
                    // Numbers and other types store the value text as it is.
                    newCell.DataType = cell.ValueType;
                    CellValue cdt = new CellValue(cell.Value);
                    newCell.AppendChild(cdt);
                }
            }
            return newCell;
        }

        /// <summary>
        /// An inline string keeps its text in an InlineString element inside the cell instead of a
        /// CellValue, so no shared string table is needed.
        /// </summary>
        private Cell CreateInlineStringCell(string cellValue, int columnIndex, uint rowIndex)
        {
            Cell cell = new Cell();
            cell.DataType = CellValues.InlineString;
            cell.CellReference = GetColumnName(columnIndex) + Convert.ToString(rowIndex);

            InlineString icst = new InlineString();
            Text iv = new Text(cellValue);

            icst.AppendChild(iv);

            cell.AppendChild(icst);

            return cell;
        }

        /// <summary>
        /// Given an integer value represening the cell column index (e.g. 1), return the Microsoft Excel
        /// sheet column name (e.g. A).
        /// </summary>
        /// <param name="columnIndex">One based column index (e.g. 1).</param>
        /// <returns>Microsoft Excel sheet column name (e.g. A).</returns>
        private string GetColumnName(int columnIndex)
        {
            int dividend = columnIndex;
            string columnName = string.Empty;
            int modulo = 0;

            while (dividend > 0)
            {
                // Uses base-26 digits with no zero. For example, 28 gives modulo 1 ("B") and then
                // 1 ("A"), which is "AB". An index of 0 or less gives an empty name.
                modulo = (dividend - 1) % 26;
                columnName = Convert.ToChar(65 + modulo).ToString() + columnName;
                // For example, 27 gives modulo 0 ("A") and dividend 1, then modulo 0 ("A") again,
                // which is "AA".
                dividend = ((dividend - modulo) / 26);
            }

            return columnName;
        }
        #endregion
        #endregion
    }
}
