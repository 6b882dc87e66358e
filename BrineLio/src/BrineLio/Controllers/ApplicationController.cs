/*
 * Acts as the base for the web console's MVC controllers, giving each one per-request setup,
 * session-backed state and shared actions. The constructor fills common view data, tracks user
 * inactivity and turns off response caching; CheckGatewayContext and CheckInitialization then
 * decide whether the session's gateway connection is usable, connecting and loading license data
 * when needed. Nearly all state lives in the ASP.NET session under fixed keys, so many members
 * assume another has already stored a key. Actions build launch URLs, the navigation menu, popups
 * and JSON status replies, which all share one status and firstparam shape.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Claims;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using Kendo.Mvc.UI;
using Microsoft.Security.Application;
using Owin;
using Proxy.Common.Enums;
using Proxy.Common.Resources;
using Proxy.Common.Utils;
using Proxy.Data;
using Proxy.Entity;
using Proxy.Entity.Common;
using Proxy.Entity.Web;
using Proxy.Log;
using Proxy.PrxException;
using BrineLio.Core;
using BrineLio.Helpers;
using BrineLio.Models;
using BrineLio.Models.Accounts;
using BrineLio.Models.Home;
using BrineLio.Models.Misc;
using static BrineLio.Core.LogManager;
using Encoder = Microsoft.Security.Application.Encoder;

namespace BrineLio.Controllers
{
    /// <summary>
    /// ApplicationController class.
    /// </summary>
    [ProxyExceptionHandler]
    [Authorize]
    public abstract partial class ApplicationController : ApplicationRootController
    {
        #region Error message constants

        /// <summary>
        /// NOTPERMITTED constant.
        /// </summary>
        protected const string NOTPERMITTED = "Not Permitted";

        /// <summary>
        /// NOTSET constant.
        /// </summary>
        protected const string NOTSET = "Not Set";

        /// <summary>
        /// ACCESSDENIED constant.
        /// </summary>
        protected const string ACCESSDENIED = "Access is denied.";

        /// <summary>
        /// SESSIONERROR exception text constant.
        /// </summary>
        protected const string SESSIONERROR = "An unexpected error has occurred in your session. If this problem persists, please contact your system administrator.";

        /// <summary>
        /// DISCONNECTEDMESSAGE exception text constant.
        /// </summary>
        protected const string DISCONNECTEDMESSAGE = "Connection to Gateway has been interrupted. If this problem persists, please contact your system administrator.";

        /// <summary>
        /// DBCONNECTIONERROR exception text constant.
        /// </summary>
        protected const string DBCONNECTIONERROR = "An error has occurred while accessing the Web Console Database. If this problem persists, please contact your system administrator.";

        /// <summary>
        /// UNEXPECTEDERROR exception text constant.
        /// </summary>
        protected const string UNEXPECTEDERROR = "An unexpected error has occurred. If this problem persists, please contact your system administrator.";

        /// <summary>
        /// CONNECTIONURLERROR exception text constant.
        /// </summary>
        protected const string CONNECTIONURLERROR = "An unexpected error has occurred. {0} Please contact your system administrator to review Web Console Application Access settings.";

        /// <summary>
        /// SERVERSESSIONERROR exception text constant.
        /// </summary>
        protected const string SERVERSESSIONERROR = "The server session has ended. Please log in again to start a new session. If this problem persists, please contact your system administrator.";

        /// <summary>
        /// MULTIPLEERRORS exception text constant.
        /// </summary>
        protected const string MULTIPLEERRORS = "Error(s) have occurred during the operation. If this problem persists, please contact your system administrator.";

        /// <summary>
        /// MOREITEMSAVAILABLE text constant.
        /// </summary>
        protected const string MOREITEMSAVAILABLE = "More items available. Refine your search.";

        /// <summary>
        /// NOITEMSFOUND text constant.
        /// </summary>
        protected const string NOITEMSFOUND = "No items found. Refine your search.";

        /// <summary>
        /// ERRORPARSING text constant.
        /// </summary>
        protected const string ERRORPARSING = "An error has occurred while parsing {0}. Please check the parameter value and try again.";

        /// <summary>
        /// SEARCHRETURNEDNOROWS text constant.
        /// </summary>
        protected const string SEARCHRETURNEDNOROWS = "No data found matching search parameters provided. Refine your search and try again.";

        /// <summary>
        /// NOROWSTOEXPORT text constant.
        /// </summary>
        protected const string NOROWSTOEXPORT = "No records to export.";

        /// <summary>
        /// hostedSubscriptionNameValidationError constant.
        /// </summary>
        protected const string hostedSubscriptionNameValidationError = "\"Hosted Subscription Name\" can only contain the following characters: \"A-Za-z0-9 \".";
        #endregion

        #region Security privileges

        /// <summary>
        /// DELETE constant.
        /// </summary>
        protected const int DELETE = 0x00010000;

        /// <summary>
        /// READ_DAC constant.
        /// </summary>
        protected const int READ_DAC = 0x00020000;

        /// <summary>
        /// WRITE_DAC constant.
        /// </summary>
        protected const int WRITE_DAC = 0x00040000;

        /// <summary>
        /// WRITE_OWNER constant.
        /// </summary>
        protected const int WRITE_OWNER = 0x00080000;
        #endregion

        #region Constructor

        /// <summary>
        /// Sets cache expire date to one day before current date, and caching to NoCache.
        /// </summary>
        internal ApplicationController()
        {
            // BrowserLocale is only available once session has been created, which happens sometime before ApplicationController
            // is constructed.  Any controller that derives from ApplicationController should therefore have access to BrowserLocale
            // by the time its controller code is executing (i.e. their base constructor has been called).
            if (GatewayContextNoThrow != null)
            {
                // BrowserLocale and everything below read the session, so this block runs only
                // when a gateway context is already stored there; a request without one still gets
                // the cache headers at the end.
                ViewData["BrowserLocale"] = BrowserLocale();

                //Update User Request
                //Checking except Ajax calls
                string url = PrxContext.Current.RequestPath;
                // Requests whose path ends in one of these action names, such as InitStatus,
                // GatewayConnStatus, CheckNotifications and the two session popups, do not move
                // LASTINTERACTION. Repeated status and list-refresh calls therefore do not count
                // as user activity. Any new endpoint that the page calls on a timer has to be
                // added to this list, or it will keep the session looking active.
                if (!url.EndsWith("InitStatus") && !url.EndsWith("GatewayConnStatus") && !url.EndsWith("DisplayBanner") && !url.EndsWith("InActiveSessionPopup") && !url.EndsWith("SuspendedSessionPopup")
                        && !url.EndsWith("GetActiveClients") && !url.EndsWith("GetActiveHosts") && !url.EndsWith("GetActiveRecordings")
                        && !url.EndsWith("GetConcurrentUsers") && !url.EndsWith("GetReverseConnections") && !url.EndsWith("GetHostStatusUpdates") &&
                        !url.EndsWith("SelectHostForGroup") && !url.EndsWith("SelectHosts") && !url.EndsWith("SelectMasters") &&
                        !url.EndsWith("SelectAccounts") && !url.EndsWith("SelectAudits") && !url.EndsWith("ReadGatewayStats") &&
                        !url.EndsWith("ReadGatewayInfo") && !url.EndsWith("GetGatewayLicense") && !url.EndsWith("LicenseCountData") &&
                        !url.EndsWith("LicenseCountView") && !url.EndsWith("CheckNotifications") && !url.EndsWith("CheckHostSettingsRefresh") &&
                        !url.EndsWith("CheckGatewayTest") && !url.EndsWith("GatewayConfigsApply"))
                {
                    // Stored as a UTC DateTime; the unboxing cast a few lines down requires
                    // exactly that type.
                    PrxContext.Current.HttpContext.Session["LASTINTERACTION"] = DateTime.UtcNow;
                }

                if (PrxContext.Current.HttpContext.Session["LASTINTERACTION"] != null)
                {
                    // Idle time is the gap since the last counted request, truncated to whole
                    // minutes and stored as a string. A last interaction 7 minutes 50 seconds ago
                    // stores "7"; on a counted request the gap is almost zero, so "0" is stored.
                    var userInactiveTime = DateTime.UtcNow - (DateTime)PrxContext.Current.HttpContext.Session["LASTINTERACTION"];
                    PrxContext.Current.HttpContext.Session["UserInactiveTime"] = ((int)userInactiveTime.TotalMinutes).ToString();
                }

                // Get default table size from application settings
                var iDefaultTableSize = 20;
                // The application value is cast to string first, so a non-string value throws
                // here. A null or non-numeric value makes TryParse fail, and the only action taken
                // is the warning.
                if (!int.TryParse((string)PrxContext.Current.HttpContext.Application["DEFAULTTABLESIZE"], out iDefaultTableSize))
                {
                    PrxLog.WriteWarning("Invalid value for configuration setting DefaultTableSize in database: {0}", PrxContext.Current.HttpContext.Application["DEFAULTTABLESIZE"]);
                }

                // These view data entries are set for every derived controller, so views can read
                // them without each action filling them again.
                ViewData["InitialGridSize"] = iDefaultTableSize;
                // The fixed set of page sizes offered to grid drop-downs, rebuilt on every
                // request.
                ViewData["DropDownPageSize"] = new[] { 5, 10, 15, 20, 25, 50, 100, 150, 250 };
                ViewData["DisplayCustomStyle"] = DisplayCustomStyle;
                ViewData["IsOperationModeHosted"] = IsOperationModeHosted;
                ViewData["ProxyUserCategory"] = ProxyUserCategory;
            }

            // Set these so IE doesn't cache everything. This is most important for IE8 as it ignores CacheControl.NoCache
            PrxContext.Current.HttpContext.Response.Cache.SetExpires(DateTime.UtcNow.AddDays(-1));
            // With the past expiry set just above, these calls mark every response from derived
            // controllers as non-cacheable and non-storable. They run whether or not a gateway
            // context exists, so login and error pages get the same headers.
            PrxContext.Current.HttpContext.Response.Cache.SetValidUntilExpires(false);
            PrxContext.Current.HttpContext.Response.Cache.SetRevalidation(HttpCacheRevalidation.AllCaches);
            PrxContext.Current.HttpContext.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            PrxContext.Current.HttpContext.Response.Cache.SetNoStore();
        }
        #endregion

        #region Check functions

        /// <summary>
        /// Checks the string for true, 1, false or 0.
        /// </summary>
        /// <param name="s">The string to check.</param>
        /// <returns>True if the parameter is one of the specified values. Otherwise, false.</returns>
        protected bool StringIsTrueFalseOneOrZero(string s)
        {
            // Only the exact lowercase strings pass; "True", "yes", an empty string and null all
            // return false. Actions use it to refuse a malformed viewOnly value with 403 before
            // any lookup.
            return (s == "true" || s == "false" || s == "1" || s == "0");
        }

        /// <summary>
        /// Checks the context status of the currently running gateway process.
        /// </summary>
        /// <returns>True if connection successful; otherwise false.</returns>
        protected bool CheckGatewayContext()
        {
            // The gateway check runs first, but the view data below is filled whatever it returns,
            // so the logon view shown on failure still gets consistent flags.
            var rVal = SiteManager.CheckGatewayContext(HttpContext);

            // Set ViewData to blank here.
            ViewData["DisplayCustomStyle"] = DisplayCustomStyle;
            // With no gateway context ProxyUserCategory is -1, which is stored here as that
            // integer.
            ViewData["UserCategory"] = (int)ProxyUserCategory;
            // "nodisplay" is used as a CSS class to hide the host search field; the five listed
            // categories get an empty class and see the field.
            ViewData["SearchHostField"] = (ProxyUserCategory == UserCategoryEnum.SystemAdministrator || ProxyUserCategory == UserCategoryEnum.Limited || ProxyUserCategory == UserCategoryEnum.AccountProvisioner || ProxyUserCategory == UserCategoryEnum.AccountUser || ProxyUserCategory == UserCategoryEnum.StandardUser) ? string.Empty : "nodisplay";
            ViewData["IsGWAAccessAllowed"] = IsGWAAccessAllowed ? string.Empty : "nodisplay";
            // The settings icon needs both gateway access and DisplaySettingsSubMenu. That
            // property reads GatewayAccess, which asks the security manager the first time and
            // caches the result in the session.
            ViewData["DislaySettingsIcon"] = (IsGWAAccessAllowed && DisplaySettingsSubMenu) ? string.Empty : "nodisplay";

            // Enable merge to export format appropriate to the browser.
            if (System.Web.HttpContext.Current.Request.Headers != null && System.Web.HttpContext.Current.Request.Headers["User-Agent"] != null)
            {
                // BROWSERINFO is stored once MoreInformation has run; before that, and whenever
                // neither export format is supported, ExportSupported is "0".
                var browserInfo = (BrowserInfo)System.Web.HttpContext.Current.Session["BROWSERINFO"];
                ViewData["ExportSupported"] = (browserInfo != null) ? ((browserInfo.SupportCSVExport || browserInfo.SupportXlsxExport) ? "1" : "0") : "0";
            }

            // Both names start empty and are filled only for an authenticated request with a
            // connected gateway, so a disconnected session shows no account name.
            ViewData["LogonAccountName"] = ViewData["LogonAccountNameDisplay"] = string.Empty;
            if (System.Web.HttpContext.Current.Request.IsAuthenticated &&
                GatewayContextNoThrow?.ProxyGatewayManager.ConnectedState == GatewayConnectStateEnum.Connected)
            {
                // Names longer than 38 characters are cut to 36 and given an ellipsis. A
                // 40-character name displays as its first 36 characters plus "...", 39 in all,
                // while the full name stays in LogonAccountName.
                ViewData["LogonAccountNameDisplay"] = (AccountName.Length > 38) ? AccountName.Substring(0, 36) + "..." : AccountName;
                ViewData["LogonAccountName"] = AccountName;
            }

            return rVal;
        }

        /// <summary>
        /// Gets user credentials.
        /// </summary>
        /// <returns>User credentials.</returns>
        protected async Task<string> GetUserAccessCredentials()
        {
            // Exchanges the session's refresh token through the site manager and returns the
            // resulting credential string, which the launch URL builders put in the t parameter.
            return await SiteManager.RefreshToken(LoggedinRefreshToken);
        }

        /// <summary>
        /// Gets user credentials.
        /// </summary>
        /// <returns>User credentials.</returns>
        protected string GetWCUserAccessCredentials()
        {
            // The token is read from the session before Task.Run, so the session lookup happens on
            // the request thread. .Result then blocks until the refresh finishes, and a failure
            // surfaces as an AggregateException, which CheckInitialization logs and passes on to
            // its caller.
            string refreshToken = LoggedinRefreshToken;
            return Task.Run(async () => { return await SiteManager.RefreshToken(refreshToken); }).Result;
        }

        /// <summary>
        /// Gets browser information for the session.
        /// </summary>
        protected BrowserInfo BrowserInfo
        {
            get
            {
                // Null until MoreInformation has stored browser information. The launch URL
                // builders and ViewConnectionWindowUrl read its members directly, so they depend
                // on that call having happened earlier in the session.
                return (System.Web.HttpContext.Current.Session["BROWSERINFO"] != null) ? ((BrowserInfo)System.Web.HttpContext.Current.Session["BROWSERINFO"]) : null;
            }
        }

        /// <summary>
        /// Gets proxy token ID.
        /// </summary>
        protected int ProxyTokenId
        {
            get 
            {
                // The identity accessors here return a sentinel instead of throwing when no
                // gateway context is stored: -1 for numeric ids and an empty string for text.
                return (GatewayContextNoThrow != null) ? GatewayContextNoThrow.TokenId : -1;
            }
        }

        /// <summary>
        /// Gets proxy user category.
        /// </summary>
        protected UserCategoryEnum ProxyUserCategory
        {
            get 
            {
                // -1 is not a named member here; code such as CheckInitialization and
                // SetTopLevelAccess tests (int)category == -1 to mean no context or no account,
                // and it matches none of the category comparisons.
                return (GatewayContextNoThrow != null) ? GatewayContextNoThrow.UserCategory : (UserCategoryEnum)(-1);
            }
        }

        /// <summary>
        /// Gets proxy identity ID.
        /// </summary>
        protected int ProxyIdentityId
        {
            get
            {
                return (GatewayContextNoThrow != null) ? GatewayContextNoThrow.IdentityId : -1;
            }
        }

        /// <summary>
        /// Gets account name.
        /// </summary>
        protected string AccountName
        {
            get
            {
                // Comes from the LOGGEDINUSERNAME session value rather than the gateway context,
                // so it can still hold a name after the context is gone.
                return LoggedinUserName;
            }
        }

        /// <summary>
        /// Gets account ID.
        /// </summary>
        protected string AccountId
        {
            get
            {
                return (GatewayContextNoThrow != null) ? GatewayContextNoThrow.AccountId : string.Empty;
            }
        }

        /// <summary>
        /// Gets account authority.  Is non-empty for a hosted case.
        /// </summary>
        protected string AccountAuthority
        {
            get
            {
                return (GatewayContextNoThrow != null) ? GatewayContextNoThrow.Authority : string.Empty;
            }
        }

        /// <summary>
        /// Gets account subscription.  Is non-empty for a hosted case.
        /// </summary>
        protected string AccountSubscription
        {
            get
            {
                // CheckInitialization copies this into SubscriptionName for non-administrative
                // users in hosted mode.
                return (GatewayContextNoThrow != null) ? GatewayContextNoThrow.Subscription : string.Empty;
            }
        }

        /// <summary>
        /// Gets/Sets logeedin proxy refresh token.
        /// </summary>
        protected string LoggedinRefreshToken
        {
            // Null until stored; CheckInitialization attempts a gateway connection only when this
            // token is present.
            get { return (string)PrxContext.Current.HttpContext.Session["LOGGEDINREFRESHTOKEN"]; }
            set { PrxContext.Current.HttpContext.Session["LOGGEDINREFRESHTOKEN"] = value; }
        }

        /// <summary>
        /// Gets/Sets logeedin proxy user name.
        /// </summary>
        protected string LoggedinUserName
        {
            // Source of AccountName, and the user name passed to the gateway Connect call and
            // written to the login logs.
            get { return (string)PrxContext.Current.HttpContext.Session["LOGGEDINUSERNAME"]; }
            set { PrxContext.Current.HttpContext.Session["LOGGEDINUSERNAME"] = value; }
        }

        /// <summary>
        /// Gets if logeedin user is a limited administrator or not.
        /// </summary>
        protected bool IsLimitedAdministrator
        {
            // True only for the Administrator category; Limited and LimitedSupervisor do not
            // satisfy it.
            get { return (ProxyUserCategory == UserCategoryEnum.Administrator); }
        }

        /// <summary>
        /// Gets if logeedin user is a limited sub administrator or not.
        /// </summary>
        protected bool IsLimitedSubAdmin
        {
            // True only for the LimitedSupervisor category.
            get { return (ProxyUserCategory == UserCategoryEnum.LimitedSupervisor); }
        }

        /// <summary>
        /// Gets/Sets logeedin proxy user workstation.
        /// </summary>
        protected string LoggedinUserPrimaryWorkstation
        {
            // Set by CheckInitialization for HostProvisioning users from the first row of their
            // category data, and read by LaunchRemoteControl as the workstation filter; null when
            // no row or no workstation id exists.
            get { return (string)PrxContext.Current.HttpContext.Session["LOGGEDINUSERPRIMARYWORKSTATION"]; }
            set { PrxContext.Current.HttpContext.Session["LOGGEDINUSERPRIMARYWORKSTATION"] = value; }
        }

        /// <summary>
        /// Gets if Gateway function access is allowed or not.
        /// </summary>
        protected bool IsGWAAccessAllowed
        {
            // Gateway administration is allowed for SystemAdministrator and Limited only. Group
            // lookups and several view flags take this value as an input.
            get { return (ProxyUserCategory == UserCategoryEnum.SystemAdministrator) || (ProxyUserCategory == UserCategoryEnum.Limited); }
        }

        /// <summary>
        /// Gets/Sets gateway user time offset.
        /// </summary>
        protected TimeSpan GatewayUserTimeOffset
        {
            get
            {
                // Without a stored offset, the server's current UTC offset is used but only its
                // whole hours are kept, so a server at UTC+05:30 yields 05:00.
                if ((PrxContext.Current.HttpContext.Session == null) || (PrxContext.Current.HttpContext.Session["LOCALTIMEOFFSET"] == null))
                {
                    // Assume client and server in same timezone.
                    return new TimeSpan(TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).Hours, 0, 0);
                }

                // The stored value must be a TimeSpan; the unboxing cast throws for any other
                // type.
                return (TimeSpan)PrxContext.Current.HttpContext.Session["LOCALTIMEOFFSET"];
            }

            set
            {
                PrxContext.Current.HttpContext.Session["LOCALTIMEOFFSET"] = value;
            }
        }

        /// <summary>
        /// Gets DateTime offset label.
        /// </summary>
        protected string DateTimeOffsetLabel
        {
            get
            {
                if ((PrxContext.Current.HttpContext.Session == null) || (PrxContext.Current.HttpContext.Session["LOCALTIMEOFFSET"] == null))
                {
                    return string.Empty;
                }

                var offset = (TimeSpan)PrxContext.Current.HttpContext.Session["LOCALTIMEOFFSET"];
                // Hours and minutes are each padded to two digits, so an offset of 5 hours 30
                // minutes gives " (UTC 05:30)", including the leading space. With no session or no
                // stored offset the label is empty.
                return " (UTC " + string.Format("{0}:{1}", offset.Hours.ToString("00"), offset.Minutes.ToString("00")) + ")";
            }
        }

        /// <summary>
        /// Gets user local time.
        /// </summary>
        /// <returns>User local time.</returns>
        protected DateTime GetUserLocalTime()
        {
            // Requires LOCALTIMEOFFSET to be set; a missing value makes the unboxing cast throw.
            // The user's local time is then moved forward to the next half-hour mark.
            var currenttimes = DateTime.UtcNow.Add((TimeSpan)PrxContext.Current.HttpContext.Session["LOCALTIMEOFFSET"]);
            // Minute 17 adds 30 - 17 = 13 and lands on :30; minute 45 adds 60 - 45 = 15 and lands
            // on the next hour. Minute 30 is not above 30, so it adds 30 and also lands on the
            // hour, and minute 0 adds a full 30. Seconds are kept, so 10:17:40 becomes 10:30:40.
            var minutesaddition = (currenttimes.Minute > 30) ? 60 - (currenttimes.Minute % 60) : 30 - (currenttimes.Minute % 30);
            return currenttimes.AddMinutes(minutesaddition);
        }

        /// <summary>
        /// Gets user GMT time.
        /// </summary>
        /// <returns>User GMT time.</returns>
        protected DateTime GetUserGMTTime()
        {
            // Same rounding as GetUserLocalTime, applied to plain UTC, so it needs no session
            // offset.
            var currenttimes = DateTime.UtcNow;
            var minutesaddition = (currenttimes.Minute > 30) ? 60 - (currenttimes.Minute % 60) : 30 - (currenttimes.Minute % 30);
            return currenttimes.AddMinutes(minutesaddition);
        }

        /// <summary>
        /// Gets/Sets log off redirect error.
        /// </summary>
        public string LogOffRedirectError
        {
            // Holds the message shown after a forced logoff. Many failure paths set it before
            // redirecting to LogOffUrl, and LogOffUser keeps it across the session wipe.
            get { return (string)PrxContext.Current.HttpContext.Session["LOGOFFREDIRECTERROR"]; }
            set { PrxContext.Current.HttpContext.Session["LOGOFFREDIRECTERROR"] = value; }
        }

        /// <summary>
        /// Gets/Sets log off time.
        /// </summary>
        public string LogOffTime
        {
            // Formatted logoff time; LogOffUser computes it before clearing the session and writes
            // it back afterwards.
            get { return (string)PrxContext.Current.HttpContext.Session["LOGOFFTIME"]; }
            set { PrxContext.Current.HttpContext.Session["LOGOFFTIME"] = value; }
        }

        /// <summary>
        /// Gets/Sets gateway license model.
        /// </summary>
        public int GatewayLicenseModel
        {
            get
            {
                // The unboxing cast throws if RefreshLicenseModel has not yet stored a value, so
                // reading this before a successful login fails. License model 1 switches off the
                // auto-suspend timers in the popup actions and MainMenu, and blocks remote control
                // in RC and LaunchRemoteControl.
                return (int)PrxContext.Current.HttpContext.Session["GATEWAYLICENSEMODEL"];
            }

            set
            {
                PrxContext.Current.HttpContext.Session["GATEWAYLICENSEMODEL"] = value;
            }
        }

        /// <summary>
        /// Gets/Sets max software managed host count.
        /// </summary>
        public int MaxManagedHostsHD
        {
            get
            {
                return (int)PrxContext.Current.HttpContext.Session["MAXMANAGEDHOSTSHD"];
            }

            set
            {
                PrxContext.Current.HttpContext.Session["MAXMANAGEDHOSTSHD"] = value;
            }
        }

        /// <summary>
        /// Gets/Sets if recording is supported or not.
        /// </summary>
        public bool IsRecordingSupported
        {
            get
            {
                // Like the other license flags here, this is written by RefreshLicenseModel and
                // its unboxing cast throws until then. SetTopLevelAccess hides the recording
                // sections when it is false.
                return (bool)PrxContext.Current.HttpContext.Session["ISRECORDINGSUPPORTED"];
            }

            set
            {
                PrxContext.Current.HttpContext.Session["ISRECORDINGSUPPORTED"] = value;
            }
        }

        /// <summary>
        /// Gets/Sets if auto recording is supported or not.
        /// </summary>
        public bool IsAutoRecordingSupported
        {
            get
            {
                return (bool)PrxContext.Current.HttpContext.Session["ISAUTORECORDINGSUPPORTED"];
            }

            set
            {
                PrxContext.Current.HttpContext.Session["ISAUTORECORDINGSUPPORTED"] = value;
            }
        }

        /// <summary>
        /// Gets/Sets if remote terminal is supported or not.
        /// </summary>
        public bool IsRemoteTerminalSupported
        {
            get
            {
                return (bool)PrxContext.Current.HttpContext.Session["ISREMOTETERMINALSUPPORTED"];
            }

            set
            {
                PrxContext.Current.HttpContext.Session["ISREMOTETERMINALSUPPORTED"] = value;
            }
        }

        /// <summary>
        /// Gets/Sets if remote management is supported or not.
        /// </summary>
        public bool IsRemoteManagementSupported
        {
            get
            {
                return (bool)PrxContext.Current.HttpContext.Session["ISREMOTEMANAGEMENTSUPPORTED"];
            }

            set
            {
                PrxContext.Current.HttpContext.Session["ISREMOTEMANAGEMENTSUPPORTED"] = value;
            }
        }

        /// <summary>
        /// Gets/Sets if MOD is licensed or not.
        /// </summary>
        public bool IsMODLicensed
        {
            get
            {
                object objIsMODLicensed = PrxContext.Current.HttpContext.Session["ISMODLICENSED"];
                // Unlike the license flags above, a missing value reads as false instead of
                // throwing.
                return (objIsMODLicensed != null) && (bool)objIsMODLicensed;
            }

            set
            {
                PrxContext.Current.HttpContext.Session["ISMODLICENSED"] = value;
            }
        }

        /// <summary>
        /// Gets base location url to use.
        /// </summary>
        protected string LocationHref
        {
            get
            {
                // Chooses the internal or external web console root depending on whether the site
                // manager judges the client, from XForwardedFor and RemoteAddress, to be local.
                return SiteManager.IsIPAddressLocal(XForwardedFor, RemoteAddress) ? WebConsoleRootInternal : WebConsoleRootExternal;
            }
        }

        /// <summary>
        /// Gets localized string for "None" constant.
        /// </summary>
        protected string IDS_NONE
        {
            get 
            {
                // The localized text is cached in the session on first use, so a later change of
                // browser language does not alter it for that session. Without a session it is
                // localized again on every call.
                if (PrxContext.Current.HttpContext.Session != null)
                {
                    if (PrxContext.Current.HttpContext.Session["IDS_NONE"] == null)
                    {
                        PrxContext.Current.HttpContext.Session["IDS_NONE"] = LocalizeManager.Localize.LocalizeString("IDS_NONE", BrowserLocale());
                    }

                    return (string)PrxContext.Current.HttpContext.Session["IDS_NONE"];
                }

                return LocalizeManager.Localize.LocalizeString("IDS_NONE", BrowserLocale());
            }
        }

        /// <summary>
        /// Gets IDS_PERM_DENIED.
        /// </summary>
        protected string IDS_PERM_DENIED
        {
            get 
            {
                // Same session caching as IDS_NONE, under its own key.
                if (PrxContext.Current.HttpContext.Session != null)
                {
                    if (PrxContext.Current.HttpContext.Session["IDS_PERM_DENIED"] == null)
                    {
                        PrxContext.Current.HttpContext.Session["IDS_PERM_DENIED"] = LocalizeManager.Localize.LocalizeString("IDS_PERM_DENIED", BrowserLocale());
                    }

                    return (string)PrxContext.Current.HttpContext.Session["IDS_PERM_DENIED"];
                }

                return LocalizeManager.Localize.LocalizeString("IDS_PERM_DENIED", BrowserLocale());
            }
        }

        /// <summary>
        /// Gets log off URL.
        /// </summary>
        protected string LogOffUrl
        {
            // Points at the Logout action of the Logon controller; failure paths set
            // LogOffRedirectError first and then redirect here.
            get { return Url.Action("Logout", "Logon"); }
        }

        /// <summary>
        /// Clear the cache user groups and resets by UserGroupsForLoggedInUser()
        /// </summary>
        protected void ClearUserGroupsCache()
        {
            // Only the group list is cleared; the next AllUserGroupsForLoggedInUser call reloads
            // it from the repository. The separate group count cache is not reset by this.
            PrxContext.Current.HttpContext.Session["LOGGEDINUSERGROUPS"] = null;
        }

        /// <summary>
        /// Gets all user groups for logged in user.
        /// </summary>
        /// <returns>user groups.</returns>
        protected UserGroupCollection AllUserGroupsForLoggedInUser()
        {
            // Make sure groups stored in the session up-to-date when server/DB restarted.
            if (PrxContext.Current.HttpContext.Session != null)
            {
                // The first use in a session loads the groups and fills in parent paths before
                // caching them. Later calls reuse the cached collection unless the gateway context
                // reports that groups must be refreshed.
                if (PrxContext.Current.HttpContext.Session["LOGGEDINUSERGROUPS"] == null)
                {
                    var groups = SessionUserGroupRepository.GetGroupsForUser(ProxyTokenId, ProxyUserCategory, IsGWAAccessAllowed, IsOperationModeHosted);
                    SetParentPath(ref groups);
                    PrxContext.Current.HttpContext.Session["LOGGEDINUSERGROUPS"] = groups;
                }
                else if(GatewayContextNoThrow != null && GatewayContextNoThrow.RefreshUserGroups())
                {
                    // RefreshUserGroups is consulted only when a cached list already exists, so a
                    // fresh load never triggers a second load in the same call.
                    var groups = SessionUserGroupRepository.GetGroupsForUser(ProxyTokenId, ProxyUserCategory, IsGWAAccessAllowed, IsOperationModeHosted);
                    SetParentPath(ref groups);
                    PrxContext.Current.HttpContext.Session["LOGGEDINUSERGROUPS"] = groups;
                }
 
                // The cached collection itself is returned, so path updates and any caller changes
                // to its groups stay in the session.
                return (UserGroupCollection)PrxContext.Current.HttpContext.Session["LOGGEDINUSERGROUPS"];
            }

            // Without a session the groups are loaded and given parent paths on every call.
            var rVal = SessionUserGroupRepository.GetGroupsForUser(ProxyTokenId, ProxyUserCategory, IsGWAAccessAllowed, IsOperationModeHosted);
            SetParentPath(ref rVal);
            return rVal;
        }

        /// <summary>
        /// First clear cache (which does not hurt) and then gets back AllUserGroupsForLoggedInUser 
        /// </summary>
        /// <returns>user groups.</returns>
        protected UserGroupCollection ForceRefreshUserGroupsForLoggedInUser()
        {
            // Clearing first forces the null branch in AllUserGroupsForLoggedInUser, so the list
            // is reloaded whatever RefreshUserGroups would say.
            ClearUserGroupsCache();
            return AllUserGroupsForLoggedInUser();
        }

        /// <summary>
        /// Sets path to the parrent group in the list.
        /// </summary>
        /// <param name="groups">groups list.</param>
        protected void SetParentPath(ref UserGroupCollection groups)
        {
            // Root groups, those with no ParentGroupId, get an empty path, and each root with
            // children starts a recursive walk. For a root A with child B and grandchild C, B's
            // path becomes "A" and C's becomes "A > B".
            foreach (var group in groups.Where(g => g.ParentGroupId == null))
            {
                if (group != null)
                {
                    group.GroupParentPath = string.Empty;
                    // Children are found by scanning the whole collection, so every level visited
                    // costs a full pass over all groups.
                    if (groups.Where(g => g.ParentGroupId == group.GroupId).Count() > 0)
                    {
                        this.UpdateParentPath(ref groups, group.GroupId, group.GroupName);
                    }
                }
            }
        }

        /// <summary>
        /// Updates parrent group path of the given group.
        /// </summary>
        /// <param name="groups">groups list</param>
        /// <param name="groupId">group Id</param>
        /// <param name="parentGroupPath">group parent path</param>
        private void UpdateParentPath(ref UserGroupCollection groups, Guid groupId, string parentGroupPath)
        {
            // parentGroupPath is the chain of ancestor names down to the direct parent. Each child
            // stores it and hands its own children the chain extended with its name. Groups whose
            // chain never reaches a root are not visited, so their paths are left as loaded.
            foreach (var group in groups.Where(g => g.ParentGroupId == groupId))
            {
                if(group != null)
                {
                    group.GroupParentPath = parentGroupPath;
                    if (groups.Where(g => g.ParentGroupId == group.GroupId).Count() > 0)
                    {
                        this.UpdateParentPath(ref groups, group.GroupId, string.Format("{0} > {1}", parentGroupPath, group.GroupName));
                    }
                }
            }
        }

        /// <summary>
        /// Get a specific group from the list stored in the session.
        /// </summary>
        /// <param name="groupId">group Id.</param>
        /// <returns>Group object if found; otherwise null returned.</returns>
        protected UserGroup GetGroupFromSessionList(Guid groupId)
        {
            try
            {
                //Check in the group from stored group list for the user.
                var group = AllUserGroupsForLoggedInUser().Where(g => g.GroupId == groupId).FirstOrDefault();
                //If not found then refresh the list and look into the refreshed copy.
                if(group == null)
                {
                    // A miss in the cached list triggers one forced reload, which finds groups
                    // created after the cache was filled; the reloaded list also replaces the
                    // session cache for later callers.
                    group = ForceRefreshUserGroupsForLoggedInUser().Where(g => g.GroupId == groupId).FirstOrDefault();
                }

                // Not found after the reload returns null with an info log, and any exception
                // during the lookup also returns null, so a caller sees the same result in both
                // cases.
                if(group == null)
                {
                    PrxLog.WriteInfo("ApplicationController::GetGroupFromSessionList - Group not found in the groups list even after updating the liost from database.");
                    return null;
                }

                return group;
            }
            catch(Exception ex)
            {
                PrxLog.WriteInfo("ApplicationController::GetGroupFromSessionList - Exception occured while reading group from Session list.");
                PrxLog.WriteException(ex);
                return null;
            }
        }

        /// <summary>
        /// Gets user group count for logged in user.
        /// </summary>
        /// <returns>user group count.</returns>
        protected int UserGroupsCountForLoggedInUser()
        {
            // Make sure groups count stored in the session up-to-date when server/DB restarted.
            if (PrxContext.Current.HttpContext.Session != null)
            {
                // The count is cached under its own key with the same refresh rule as the group
                // list; clearing the group list cache does not reset it.
                if (PrxContext.Current.HttpContext.Session["LOGGEDINUSERGROUPSCOUNT"] == null)
                {                   
                    PrxContext.Current.HttpContext.Session["LOGGEDINUSERGROUPSCOUNT"] = SessionUserGroupRepository.GetUserGroupCount(ProxyTokenId, ProxyUserCategory, IsGWAAccessAllowed, IsOperationModeHosted);
                }
                else if (GatewayContextNoThrow != null && GatewayContextNoThrow.RefreshUserGroups())
                {                   
                    PrxContext.Current.HttpContext.Session["LOGGEDINUSERGROUPSCOUNT"] = SessionUserGroupRepository.GetUserGroupCount(ProxyTokenId, ProxyUserCategory, IsGWAAccessAllowed, IsOperationModeHosted);
                }

                // Unboxed as Int32, matching the value stored from GetUserGroupCount.
                return (Int32)PrxContext.Current.HttpContext.Session["LOGGEDINUSERGROUPSCOUNT"];
            }

            return SessionUserGroupRepository.GetUserGroupCount(ProxyTokenId, ProxyUserCategory, IsGWAAccessAllowed, IsOperationModeHosted);
            
        }

        /// <summary>
        /// Returns true if still connected; otherwise false.
        /// </summary>
        /// <param name="isQuery">true if 'Non-Action' invocation; otherwise false.</param>
        /// <returns>true if success; otherwise false.</returns>
        internal bool CheckInitialization(bool isQuery = true)
        {
            // Both flags are plain "Y" strings in the session. Either one clears both flags and
            // ends the call with InvalidSessionStartException, so the next request starts without
            // them.
            var logoffFlag = (string)PrxContext.Current.HttpContext.Session["SESSIONLOGGEDOUT"];
            var invalidSessionStartFlag = (string)PrxContext.Current.HttpContext.Session["INVALIDSESSIONSTART"];

            if ((logoffFlag != null) && (logoffFlag.Equals("Y")))
            {
                PrxLog.WriteInfo("ApplicationController::CheckInitialization IsLoggedOut - IsAuthenticated = {0} IsAjaxRequest = {1}", Request.IsAuthenticated, Request.IsAjaxRequest());
                PrxContext.Current.HttpContext.Session["SESSIONLOGGEDOUT"] = null;
                PrxContext.Current.HttpContext.Session["INVALIDSESSIONSTART"] = null;

                // Thrown before the try block below, so it goes straight to the caller. RC, RP and
                // TM catch it and redirect to logoff with SERVERSESSIONERROR; SetTopLevelAccess
                // swallows it and returns false.
                throw new InvalidSessionStartException();
            }
            else if ((invalidSessionStartFlag != null) && (invalidSessionStartFlag.Equals("Y")))
            {
                PrxLog.WriteInfo("ApplicationController::CheckInitialization IsInvalidSessionStart - IsAuthenticated = {0} IsAjaxRequest = {1}", Request.IsAuthenticated, Request.IsAjaxRequest());
                PrxContext.Current.HttpContext.Session["SESSIONLOGGEDOUT"] = null;
                PrxContext.Current.HttpContext.Session["INVALIDSESSIONSTART"] = null;

                throw new InvalidSessionStartException();
            }

            bool rVal = false;
            try
            {
                // GatewayContext itself throws when the session holds no context, so the null test
                // here is only a second guard. Either way the ProxyGatewayContextNullException
                // catch below handles a missing context.
                if (GatewayContext == null)
                {
                    throw new ProxyGatewayContextNullException("GatewayContext==NULL in CheckInitialization");
                }
                else if (isQuery && !ClaimsPrincipal.Current.Identity.IsAuthenticated)
                {
                    // For queries an unauthenticated principal returns false at once, without
                    // touching connection state.
                    return rVal;
                }

                // Initialized alone is not enough: the next test also requires the Connected
                // state, otherwise the result is forced to false and a logoff message is stored if
                // none is pending.
                rVal = GatewayContextNoThrow != null ? GatewayContextNoThrow.Initialized : false;

                if (!(GatewayContextNoThrow != null ? GatewayContextNoThrow.ProxyGatewayManager.ConnectedState == GatewayConnectStateEnum.Connected : false))
                {
                    if (PrxContext.Current.HttpContext.Session["LogOffRedirectError"] == null)
                    {
                        LogOffRedirectError = CheckInitializationFailedError();
                    }

                    rVal = false;
                }

                // Query calls stop here and only report state; the connect attempt below runs only
                // when isQuery is false.
                if (isQuery)
                {
                    return rVal;
                }

                if (rVal == false)
                {
                    // Another request is already connecting, so this one returns false instead of
                    // starting a second connection.
                    if ((GatewayContextNoThrow != null ? GatewayContextNoThrow.ProxyGatewayManager.ConnectedState == GatewayConnectStateEnum.Connecting : false))
                    {
                        // Race condition with 2 concurrent connects - return false since a resultant login should kick in soon.
                        PrxLog.WriteInfo("CheckInitialization::InConnecting state = true");
                    }
                    else
                    {
                        string serverName = null;
                        string port = null;

                        // ComputeGatewayConnectionParams fills serverName and port by reference;
                        // false means no gateway entry was found, which ends the attempt with a
                        // setup message for the logoff page.
                        if (GatewayContext.ComputeGatewayConnectionParams(ref serverName, ref port) == false)
                        {
                            PrxLog.WriteWarning("No Gateway installation detected, the function GetLoginGateway returned no rows.");
                            LogOffRedirectError = "No Gateway connection parameters detected, please install Gateway Server and ensure one or more protocols are listening.";
                            return false;
                        }

                        PrxLog.WriteInfo("Complete Login called for user {0}", LoggedinUserName);

                        PrxLog.WriteInfo("CheckInitialization::connecting to gateway");
                        bool connected = false;
                        // A connection is attempted only for an authenticated principal with a
                        // stored refresh token; the token is exchanged for credentials
                        // synchronously here, and connected stays false otherwise.
                        if (ClaimsPrincipal.Current.Identity.IsAuthenticated && LoggedinRefreshToken != null)
                        {
                            connected = GatewayContextNoThrow != null ? GatewayContextNoThrow.Connect(serverName, port, LoggedinUserName, GetWCUserAccessCredentials()) : false;
                        }

                        // The gateway's own error text is stored first and replaced through
                        // CheckInitializationFailedError when the connect failed; a successful
                        // login clears the message to empty further down.
                        LogOffRedirectError = GatewayContextNoThrow != null ? GatewayContextNoThrow.ProxyGatewayManager.GatewayConnectError : DISCONNECTEDMESSAGE;

                        if (!connected)
                        {
                            LogOffRedirectError = CheckInitializationFailedError();
                        }

                        // Both the Connect result and the manager's state must say connected
                        // before the session is set up.
                        if (connected && (GatewayContextNoThrow != null ? GatewayContextNoThrow.ProxyGatewayManager.ConnectedState == GatewayConnectStateEnum.Connected : false))
                        {
                            PrxLog.WriteDebug("Gateway connection state: Connected for SessionID={0}", Session.SessionID);

                            UserCategoryEnum uType = GatewayContextNoThrow != null ? GatewayContextNoThrow.UserCategory : (UserCategoryEnum)(-1);
                            // Unknown means the supplied credentials belong to the gateway service
                            // account. The BrineLioException thrown here is caught by the general
                            // catch below, which returns false with this text as the logoff
                            // message.
                            if (uType == UserCategoryEnum.Unknown)
                            {
                                throw new BrineLioException("User credentials provided are same as the Gateway service account, please provide non-service credentials.");
                            }

                            // User not set up in database (new account)
                            if ((int)uType == -1)
                            {
                                // A -1 category means no account record exists yet; the method
                                // returns false without setting up the session.
                                return false;
                            }

                            // The suspension marker is cleared for the new connection.
                            PrxContext.Current.HttpContext.Session["ConnectionSuspendedTime"] = null;
                            // Must run before any license flag property is read, because those
                            // getters throw until it has stored values. It throws
                            // BrineLioException for provisioning users on an invalid license,
                            // which turns this login into a false result carrying the license
                            // text.
                            RefreshLicenseModel();                            
                            PrxLog.WriteDebug("License model refreshed.");

                            PrxLog.WriteInfo(String.Format("Logged in user name: {0}, tokenId: {1}, identityId:{2}", this.AccountName, this.ProxyTokenId, this.ProxyIdentityId));

                            // One UTC timestamp feeds both the gateway session setup and
                            // LASTLOGINTIME, so the two agree.
                            var lastLogin = DateTime.UtcNow;

                            // Initialize the GGC Session timezone and time formatting settings
                            GatewayContextNoThrow?.InitSession(lastLogin, GatewayUserTimeOffset, UserDateTimeFormat);
                            PrxLog.WriteDebug("Init Session complete for user:{0}.", AccountName);

                            // HostProvisioning users are tied to one workstation; the first row of
                            // their category data supplies LoggedinUserPrimaryWorkstation, which
                            // LaunchRemoteControl later uses to filter host searches.
                            if (ProxyUserCategory == UserCategoryEnum.HostProvisioning)
                            {
                                var totalRows = 0;
                                using (PrxAccountDataManager pdmdb = new PrxAccountDataManager())
                                {
                                    // Only totalRows and the first returned row are used from this
                                    // query.
                                    var dt = pdmdb.GetUserCategoryData(AccountName, null, null, (byte)this.ProxyUserCategory, 0, 10, null, this.ProxyIdentityId, out totalRows, GatewayUserTimeOffset, null, null, UserDateTimeFormat);

                                    if (totalRows > 0)
                                    {
                                        this.LoggedinUserPrimaryWorkstation = dt[0].WorkstationId?.ToString();
                                    }
                                }
                            }

                            //Get Subscription name for hosted subscriptions.
                            if (IsOperationModeHosted)
                            {
                                // In hosted mode the administrative categories share the fixed
                                // name "Administration"; other users take their gateway
                                // subscription, or null without a context.
                                if (ProxyUserCategory == UserCategoryEnum.SystemAdministrator || ProxyUserCategory == UserCategoryEnum.Limited || ProxyUserCategory == UserCategoryEnum.Administrator)
                                {
                                    SubscriptionName = "Administration";
                                }
                                else
                                {
                                    SubscriptionName = GatewayContextNoThrow != null ? GatewayContextNoThrow.Subscription : null;
                                }
                            }

                            // "G" formats with the current culture's general date and long time
                            // pattern.
                            PrxContext.Current.HttpContext.Session["LASTLOGINTIME"] = lastLogin.ToString("G");
                            // After a successful login the result comes from Initialized again, so
                            // a connected but uninitialized context still returns false.
                            rVal = GatewayContextNoThrow != null ? GatewayContextNoThrow.Initialized : false;

                            LogOffRedirectError = string.Empty;
                            PrxLog.WriteInfo("Login successful for user {0} as user category: {1}", AccountName, (int)uType);
                        }
                    }
                }
            }
            catch (System.AggregateException e)
            {
                // An AggregateException, such as one from the blocking credential refresh, is
                // logged and passed on to the caller instead of becoming a false result.
                PrxLog.WriteWarning("ApplicationController::CheckInitialization - Caught System.AggregateException.");
                PrxLog.WriteException(e);
                throw e;
            }
            catch (ProxyGatewayContextNullException)
            {
                // A missing context is fatal only for action calls, where it is rethrown; query
                // calls get false with UNEXPECTEDERROR stored as the logoff message.
                rVal = false;
                PrxLog.WriteError("ApplicationController::CheckInitialization - GatewayContext object is detected to be null");
                LogOffRedirectError = UNEXPECTEDERROR;
                if (!isQuery)
                {
                    throw;
                }
            }
            catch (InvalidSessionStartException)
            {
                // Only an InvalidSessionStartException raised inside the try reaches this catch;
                // it is rethrown after SERVERSESSIONERROR is stored.
                rVal = false;
                PrxLog.WriteError("ApplicationController::CheckInitialization - Session has been started incorrectly");
                LogOffRedirectError = SERVERSESSIONERROR;
                throw;
            }
            catch (Exception e)
            {
                // Any other failure becomes a false result whose logoff message is the exception's
                // own text, so that text can reach the user on the logoff page.
                rVal = false;
                PrxLog.WriteWarning("ApplicationController::CheckInitialization");
                PrxLog.WriteException(e);
                LogOffRedirectError = e.Message;
            }

            return rVal;
        }

        /// <summary>
        /// Gets login failed error.
        /// </summary>
        /// <returns>login failure string reason.</returns>
        protected string CheckInitializationFailedError()
        {
            // Uses the gateway manager's last connect error, or DISCONNECTEDMESSAGE when no
            // context is stored.
            return GatewayContextNoThrow != null ? GatewayContextNoThrow.ProxyGatewayManager.GatewayConnectError : DISCONNECTEDMESSAGE;
        }

        // Create string from group identities with the user identity first
        private string ExtractGroupIdentities(WindowsIdentity identity)
        {
            StringBuilder sIdentities = new StringBuilder();
            // The user SID goes first; since the builder is never empty after that, every group
            // SID is preceded by a comma, giving "userSid,groupSid1,groupSid2".
            sIdentities.Append(identity.User.Value);
            foreach (IdentityReference group in identity.Groups)
            {
                if (sIdentities.Length > 0)
                {
                    sIdentities.Append(",");
                }

                sIdentities.Append(group.Value);
            }

            // The whole SID list is written to the log at info level before being returned.
            PrxLog.WriteInfo(String.Format("Logged in user name: {0}, sid: {1}, groups sids:{2}", identity.Name, identity.User.Value, sIdentities.ToString()));
            return sIdentities.ToString();
        }

        /// <summary>
        /// Refreshes license model.
        /// </summary>
        protected void RefreshLicenseModel(GatewayLicense license = null)
        {
            // Reads GatewayContext through the throwing getter, so a missing context stops the
            // refresh with ProxyGatewayContextNullException before anything is stored.
            GatewayContext.IsLicenseModified();
            if (license == null)
            {
                // RC and LaunchRemoteControl pass in a license they already fetched, which avoids
                // a second repository read here.
                license = SessionConfigurationRepository.GetGatewayLicense();
            }
            // The trial text is stored before the validity check, so it is in the session even
            // when the check below throws.
            PrxContext.Current.HttpContext.Session["LICENSEEXPIRATIONMESSAGE"] = license.TrialInfo;

            if (!license.IsLicenseValid)
            {
                var userCategory = GatewayContextNoThrow != null ? GatewayContextNoThrow.UserCategory : (UserCategoryEnum)(-1);
                // An invalid license blocks only AccountProvisioner and HostProvisioning users;
                // every other category continues and gets the license flags stored as usual.
                if (userCategory == UserCategoryEnum.AccountProvisioner
                    || userCategory == UserCategoryEnum.HostProvisioning)
                {
                    throw new BrineLioException(license.TrialInfo + " Please contact your administrator.");
                }
            }

            // These writes fill the session flags whose getters throw until set. They come after
            // the validity check, so when that check throws the previous values stay in place.
            GatewayLicenseModel = license.LicenseModel;
            MaxManagedHostsHD = license.MaxManagedHostsHDCount;
            IsRecordingSupported = license.RecordingSupported;
            IsAutoRecordingSupported = license.AutoRecordingSupported;
            IsRemoteTerminalSupported = license.RemoteTerminalSupported;
            IsRemoteManagementSupported = license.RemoteManagementSupported;
        }
        #endregion

        #region "Connector Functions"

        /// <summary>
        /// Gets Partial View for InActiveSessionPopup
        /// </summary>
        /// <returns>Pertial View of InActiveSessionPopup</returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
        public ActionResult InActiveSessionPopup()
        {
            // License model 1 turns the timers off by sending zeros. Otherwise stored session
            // values are used, with defaults of 15 and 5 when absent; MainMenu repeats the same
            // defaults.
            if (GatewayLicenseModel == 1)
            {
                ViewData["AutoSuspendWarning"] = 0;
                ViewData["AutoSuspendTimeout"] = 0;
            }
            else
            {
                ViewData["AutoSuspendWarning"] = (PrxContext.Current.HttpContext.Session["AUTOSUSPENDWARNING"] != null) ? (int)PrxContext.Current.HttpContext.Session["AUTOSUSPENDWARNING"] : 15;
                ViewData["AutoSuspendTimeout"] = (PrxContext.Current.HttpContext.Session["AUTOSUSPENDTIMEOUT"] != null) ? (int)PrxContext.Current.HttpContext.Session["AUTOSUSPENDTIMEOUT"] : 5;
            }

            return PartialView("~/Views/Controls/Base/InActiveSessionMessage.ascx");
        }

        /// <summary>
        /// Gets Partial View for SuspendedSessionPopup
        /// </summary>
        /// <returns>Pertial View of SuspendedSessionPopup</returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
        public ActionResult SuspendedSessionPopup()
        {
            if (GatewayLicenseModel == 1)
            {
                ViewData["AutoLogoutTimeout"] = 0;
            }
            else
            {
                // Defaults to 180 when the session has no value, the same default MainMenu uses.
                ViewData["AutoLogoutTimeout"] = (PrxContext.Current.HttpContext.Session["AUTOLOGOUTPASTSUSPENDTIMEOUT"] != null) ? (int)PrxContext.Current.HttpContext.Session["AUTOLOGOUTPASTSUSPENDTIMEOUT"] : 180;
            }

            return PartialView("~/Views/Controls/Base/SuspendedSessionMessage.ascx");
        }

        /// <summary>
        /// Returns to call from ajax function to refresh user session time.
        /// </summary>
        /// <returns>Jason Empty Result.</returns>
        [HttpPost]
        public ActionResult ContinueSession()
        {
            // Reaching this action is the point: its path is not in the constructor's exclusion
            // list, so LASTINTERACTION has already been refreshed, and the empty OK reply only
            // confirms it.
            return this.JsonEmptyResult();
        }

        /// <summary>
        /// Gets Partial View for PrintHtmlTemplate
        /// </summary>
        /// <returns>Pertial View of PrintHtmlTemplate</returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
        public ActionResult PrintHtmlTemplate()
        {
            return PartialView("~/Views/Controls/Base/PrintTemplate.ascx");
        }

        /// <summary>
        /// Gets Partial View for PrintHtmlTemplateDlg
        /// </summary>
        /// <returns>Pertial View of PrintHtmlTemplateDlg</returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
        public ActionResult PrintHtmlTemplateDlg()
        {
            return PartialView("~/Views/Controls/Base/PrintTemplateDlg.ascx");
        }

        /// <summary>
        /// Gets the http base url of the server.
        /// </summary>
        /// <returns>string.</returns>
        private string GetHttpServerBaseUrl()
        {
            // Plain http with the SERVER_NAME server variable.
            return "http://" + Request.ServerVariables["SERVER_NAME"].ToString();
        }

        /// <summary>
        /// Uses the HTTP_HOST header, which can include a port, unlike SERVER_NAME above; RP builds
        /// its playback URL from this.
        /// </summary>
        private string GetHttpsServerBaseUrl()
        {
            return "https://" + Request.ServerVariables["HTTP_HOST"].ToString();
        }

        /// <summary>
        /// Blocks on the asynchronous GetDmgVersion call for the named package file, using the
        /// internal or external location chosen by isAddressLocal.
        /// </summary>
        private string MacMasterVersion(bool isAddressLocal)
        {
            var appVersion = GetDmgVersion(isAddressLocal, "PROXYProMaster.pkg.xml").Result;
            return appVersion;
        }

        /// <summary>
        /// The download link is URL-encoded because it travels as a value inside another URL's
        /// query string; ViewConnectionWindowUrl decodes it again before showing it.
        /// </summary>
        private string MacMasterDownload(bool isAddressLocal)
        {
            var locationHref = WCAppsUrlPath(isAddressLocal);
            var appDownload = System.Web.HttpUtility.UrlEncode(locationHref + MACMASTERDOWNLOADPACKAGE);
            return appDownload;
        }

        /// <summary>
        /// isAddressLocal selects the internal or external gateway address. An empty value throws
        /// ProxyConnectionUrlException, which ExtractExceptionString places into CONNECTIONURLERROR
        /// for the user.
        /// </summary>
        private string GatewaySpecifier(bool isAddressLocal)
        {
            // External/internal/server name alias name(from GetLoginGateway)
            if (isAddressLocal)
            {
                if (string.IsNullOrEmpty(GatewaySpecifierInternal))
                {
                    throw new ProxyConnectionUrlException("\"Gateway Server address (internal network)\" value is invalid.");
                }
            }
            else
            {
                if (string.IsNullOrEmpty(GatewaySpecifierExternal))
                {
                    throw new ProxyConnectionUrlException("\"Gateway Server address value (external network)\" value is invalid.");
                }
            }

            return isAddressLocal ? GatewaySpecifierInternal : GatewaySpecifierExternal;
        }

        /// <summary>
        /// Same side selection and failure rule as GatewaySpecifier, applied to the gateway
        /// protocol setting.
        /// </summary>
        private string GatewayProtocol(bool isAddressLocal)
        {
            // External/internal connection protocol(from GetLoginGateway)
            if (isAddressLocal)
            {
                if (string.IsNullOrEmpty(GatewayProtocolInternal))
                {
                    throw new ProxyConnectionUrlException("\"Gateway Server protocol and port\" value is invalid.");
                }
            }
            else
            {
                if (string.IsNullOrEmpty(GatewayProtocolExternal))
                {
                    throw new ProxyConnectionUrlException("\"Gateway Server protocol and port\" value is invalid.");
                }
            }

            return isAddressLocal ? GatewayProtocolInternal : GatewayProtocolExternal;
        }

        /// <summary>
        /// Builds Connection Window url.
        /// </summary>
        /// <param name="hostKey">host key.</param>
        /// <param name="stationName">station name.</param>
        /// <param name="hostCaps">host capabilities.</param>
        /// <param name="transience">host transiency.</param>
        /// <param name="viewOnly">if view only session.</param>
        /// <param name="clickOnce">if clickonce deployment.</param>
        /// <returns>connection window url.</returns>
        protected async Task<string> BuildConnectionWindowUrl(string hostKey, string stationName, int hostCaps, int transience, string viewOnly, bool clickOnce = true)
        {
            // The launcher manifest name is appended to the custom scheme URL for Mac and mobile
            // browsers and to the ClickOnce folder URL for all others except the Windows
            // installed-master case.
            var applicationManifest = "ConnectionWindow.Launcher.application";

            string hrefUrl = string.Empty;
            string protocol = string.Empty;
            string specifier = string.Empty;

            // Requires BrowserInfo; when it is null these reads throw NullReferenceException,
            // which GetConnectionWindowUrl reports as an unexpected error.
            var isMobileMaster = (BrowserInfo.IsMobile && (BrowserInfo.BrowserType.Equals("safari") || BrowserInfo.BrowserType.Equals("chrome") ));
            var isMac = (BrowserInfo.BrowserOSType.Equals("mac"));
            var isWin = (BrowserInfo.BrowserOSType.Equals("win"));
            bool isAddressLocal = SiteManager.IsIPAddressLocal(XForwardedFor, RemoteAddress);
            // Three bases are possible. Mac browsers, and Safari or Chrome on mobile, get the
            // custom scheme with the manifest; Windows without ClickOnce gets the bare custom
            // scheme for the installed master; everything else gets the ClickOnce manifest under
            // the web apps path.
            if (isMobileMaster || isMac)
            {
                hrefUrl = MOBILEMASTERPREFIX + @"://" + Request.ServerVariables["SERVER_NAME"].ToString() + @"/" + applicationManifest;
            }
            else if(isWin && !clickOnce)
            {
                hrefUrl = MOBILEMASTERPREFIX + @"://" + Request.ServerVariables["SERVER_NAME"].ToString();
            }
            else
            {
                hrefUrl = (WCAppsUrlPath(isAddressLocal)) + CLICKONCEFOLDER + @"/" + applicationManifest;
            }

            // Both lookups throw ProxyConnectionUrlException when the address or protocol for this
            // network side is empty, so the URL is never built with blank gateway values.
            specifier = GatewaySpecifier(isAddressLocal);
            protocol = GatewayProtocol(isAddressLocal);            

            StringBuilder queryString = new StringBuilder();
            // Every string value is URL-encoded, while hostCaps and transience are integers
            // inserted as is, giving
            // base?gatewayprotocol=P&gatewayspecifier=S&hostkey=K&hostname=N&hostcaps=3&transience=0
            // for those sample values.
            queryString.Append(string.Format("{0}?gatewayprotocol={1}&gatewayspecifier={2}&hostkey={3}&hostname={4}&hostcaps={5}&transience={6}", hrefUrl, HttpUtility.UrlEncode(protocol), HttpUtility.UrlEncode(specifier), HttpUtility.UrlEncode(hostKey), HttpUtility.UrlEncode(stationName), hostCaps, transience));

            // authMode is fixed to UserName, so the user name and a newly refreshed credential are
            // always appended.
            ConnectionWindowAuthMode authMode = ConnectionWindowAuthMode.UserName;
            switch (authMode)
            {
                case ConnectionWindowAuthMode.UserName:
                    queryString.Append(string.Format("&username={0}", HttpUtility.UrlEncode(AccountName)));
                    // Each launch gets a new credential from the refresh token, URL-encoded
                    // because it is a query value.
                    queryString.Append(string.Format("&t={0}", HttpUtility.UrlEncode(await GetUserAccessCredentials())));
                    break;

                case ConnectionWindowAuthMode.PromptForCredentials:
                    queryString.Append("&credentialsprompt=1");
                    break;

                default:
                    break;
            }
            
            // Only the exact string "1" adds view-only mode.
            if (!string.IsNullOrEmpty(viewOnly) && viewOnly.Equals("1"))
            {
                queryString.Append("&viewonly=1");
            }

            if (isMobileMaster || isMac)
            {
                // Mac and mobile launches also carry the web console root chosen by LocationHref.
                queryString.Append("&wc=" + LocationHref);
            }

            if (isMac)
            {
                queryString.Append("&ver=" + MacMasterVersion(isAddressLocal));
                queryString.Append("&wcapps=" + MacMasterDownload(isAddressLocal));
                // The URL is logged with the t value masked, so the credential does not reach the
                // log: "&t=abc&ver=2" becomes "&t=***&ver=2".
                PrxLog.WriteWarning("Mac Master Connection Window Url {0}", Regex.Replace(queryString.ToString(), "&t=[^&]*", "&t=***"));
            }

            if (isWin && !clickOnce)
            {
                // hide and multi are added only for the Windows installed-master form, matching
                // the bare-scheme base chosen above.
                queryString.Append("&hide=1");

                queryString.Append("&multi=1");
            }
            
            return queryString.ToString();
        }

        /// <summary>
        /// Gets launchable url of connection window.
        /// </summary>
        /// <param name="hKey">host key.</param>
        /// <param name="viewOnly">"1" if view only session; otherwise "0".</param>
        /// <param name="clickOnce">if clickOnce deployment.</param>
        /// <param name="iKnowWhatIWant">if knows.</param>
        /// <returns>connection window url.</returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
        public async Task<ActionResult> GetConnectionWindowUrl(string hKey, string viewOnly, bool clickOnce = true, bool iKnowWhatIWant = true)
        {
            try
            {
                // A failed gateway context check answers with the CompleteLogOn path inside JSON
                // instead of an HTTP redirect.
                if (!CheckGatewayContext())
                {
                    return GenerateJsonResultData("Logon/CompleteLogOn");
                }

                // viewOnly must be one of the four accepted strings; anything else, null included,
                // is refused with 403 before any database access.
                if (!StringIsTrueFalseOneOrZero(viewOnly))
                {
                    return new HttpStatusCodeResult(HttpStatusCode.Forbidden, "Forbidden: improper query string");
                }
                else if (CheckInitialization())
                {
                    // The host is looked up with the caller's category, token, time settings and
                    // hosted mode; a null result is turned into an exception that the catch
                    // reports as an error reply.
                    ProxyHost host = SessionUserHostRepository.GetHostByHostKey(hKey, ProxyUserCategory, GatewayUserTimeOffset, UserDateTimeFormat, ProxyTokenId, IsOperationModeHosted);
                    if (host == null)
                    {
                        throw new Exception("Host object read from database for HostId: " + hKey + " is null.");
                    }

                    // The stored station name is decoded here, and BuildConnectionWindowUrl
                    // URL-encodes it again for the query.
                    string stationName = ProxyUtils.DecodeString(host.StationName);
                    string hostKey = host.HostKey;
                    int caps = host.HostCaps;
                    int transience = host.Transience;
                    // With iKnowWhatIWant false the reply is the relative /Home/mod/ page URL with
                    // the key and view flag, so no credential is issued.
                    if (!iKnowWhatIWant)
                    {
                        return GenerateJsonResultData(string.Format("{0}?hostkey={1}&viewonly={2}", "/Home/mod/", HttpUtility.UrlEncode(hKey), viewOnly));
                    }

                    // Despite the variable's name, this holds the whole launch URL, credential
                    // included.
                    var strUserAccessCredentials = await BuildConnectionWindowUrl(hostKey, stationName, caps, transience, viewOnly, clickOnce);
                    return GenerateJsonResultData(strUserAccessCredentials);
                }
                else
                {
                    return GenerateJsonResultData("Logon/CompleteLogOn");
                }
            }
            catch (Exception e)
            {
                PrxLog.WriteWarning("ApplicationController::GetConnectionWindowUrl - Error occured.");
                PrxLog.WriteException(e);
                // Any failure, a missing BrowserInfo included, becomes an error reply whose text
                // ExtractExceptionString chooses.
                return GenerateJsonResult(e);
            }
        }

        /// <summary>
        /// Views connection window url.
        /// </summary>
        /// <param name="hKey">host key.</param>
        /// <returns>connection window url.</returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
        public ActionResult ViewConnectionWindowUrl(string hKey)
        {
            try
            {
                string hrefUrl = string.Empty;
                string specifier = string.Empty;
                string protocol = string.Empty;
                string ccExtensionUrl = string.Empty;
                ConnectionWindowAuthMode authMode = ConnectionWindowAuthMode.UserName;
                var applicationManifest = "ConnectionWindow.Launcher.application";

                // No null check follows this lookup; a missing host makes the property reads below
                // throw, and the catch renders the error partial.
                ProxyHost host = SessionUserHostRepository.GetHostByHostKey(hKey, ProxyUserCategory, GatewayUserTimeOffset, UserDateTimeFormat, ProxyTokenId, IsOperationModeHosted);

                // The station name is decoded and then re-encoded with ProxyUtils.EncodeString
                // before going into the link titles.
                string machineName = ProxyUtils.EncodeString(ProxyUtils.DecodeString(host.StationName));
                // The key is placed in a JavaScript string inside an onclick attribute, so it is
                // JavaScript-encoded and then HTML-attribute-encoded; hKeyText is only
                // HTML-encoded because it appears in link text.
                string hKeyScript = Encoder.HtmlAttributeEncode(Encoder.JavaScriptEncode(hKey, false));
                string hKeyText = Encoder.HtmlEncode(hKey);
                string hostKey = host.HostKey;
                // BrowserInfo must already be stored; a null value throws and the error partial is
                // shown.
                bool isMobileMaster = (BrowserInfo.IsMobile &&
                                       (BrowserInfo.BrowserType.Equals("safari") || BrowserInfo.BrowserType.Equals("chrome")));
                bool isMobileHost = host.IsMobileHost;
                // Hosts whose machine name equals "virtual", in any letter case, get none of the
                // three full-control links; the view-only links are guarded differently below.
                bool isVirtual = host.MachineName.Equals("virtual", StringComparison.CurrentCultureIgnoreCase);
                var isMac = (BrowserInfo.BrowserOSType.Equals("mac"));
                var isWin = (BrowserInfo.BrowserOSType.Equals("win"));
                // isLinkable is true when the browser has the ClickOnce extension or supports a
                // native Mac or mobile master.
                bool isLinkable = IsBrowserHostLinkable(out bool clickOnceDeployment);
                bool webrcReady = WebRCReady;
                // The installed-master options are offered to every Windows browser.
                bool isMultiInstance = isWin;

                bool isAddressLocal = SiteManager.IsIPAddressLocal(XForwardedFor, RemoteAddress);
                if (isMobileMaster || isMac)
                {
                    hrefUrl = MOBILEMASTERPREFIX + @"://" + Request.ServerVariables["SERVER_NAME"].ToString() + @"/" + applicationManifest;
                }
                else
                {
                    hrefUrl = (WCAppsUrlPath(isAddressLocal)) + CLICKONCEFOLDER + @"/" + applicationManifest;
                }

                if (isMultiInstance)
                {
                    // Base for the installed-master links: the custom scheme with the server name
                    // and no manifest.
                    ccExtensionUrl = MOBILEMASTERPREFIX + @"://" + Request.ServerVariables["SERVER_NAME"].ToString();
                }

                // External/internal/server name alias name(from GetLoginGateway)
                specifier = GatewaySpecifier(isAddressLocal);

                // External/internal connection protocol(from GetLoginGateway)
                protocol = GatewayProtocol(isAddressLocal);

                StringBuilder paramList = new StringBuilder();
                // This text is shown as link text in the reply; it contains no t credential,
                // unlike the URL GetConnectionWindowUrl returns.
                paramList.Append(string.Format("{0}?gatewayprotocol={1}&gatewayspecifier={2}&hostkey={3}&hostname={4}&hostcaps={5}", ProxyUtils.EncodeString(hrefUrl), protocol, ProxyUtils.EncodeString(specifier), hostKey, host.StationName, host.HostCaps));

                StringBuilder ccParamList = new StringBuilder();
                // Same parameters as paramList on the installed-master base, with hide=1 and
                // multi=1 always on.
                ccParamList.Append(string.Format("{0}?gatewayprotocol={1}&gatewayspecifier={2}&hostkey={3}&hostname={4}&hostcaps={5}&hide=1&multi=1", ProxyUtils.EncodeString(ccExtensionUrl), protocol, ProxyUtils.EncodeString(specifier), hostKey, host.StationName, host.HostCaps));
                
                string queryString = string.Empty;
                // authMode is fixed to UserName above, so the displayed parameters always include
                // the account name.
                switch (authMode)
                {
                    case ConnectionWindowAuthMode.UserName:
                        queryString = string.Format("&username={0}", AccountName);
                        break;

                    case ConnectionWindowAuthMode.PromptForCredentials:
                        queryString = "&credentialsprompt=1";
                        break;

                    default:
                        break;
                }

                string param1 = string.Empty;
                string param2 = string.Empty;
                string clickTitleCommon = "ClickOnce";

                // For Mac or mobile browsers a line break splits the displayed URL and the wc root
                // is added; Mac also gets the package version and the decoded download link. The
                // link label changes from ClickOnce to Helper.
                if (isMobileMaster || isMac)
                {
                    string param4 = string.Empty;
                    string param5 = string.Empty;
                    if (isMac)
                    {
                        param4 = MacMasterVersion(isAddressLocal);
                        param5 = HttpUtility.UrlDecode(MacMasterDownload(isAddressLocal));
                        param4 = string.Format("&ver={0}&wcapps={1}", param4, param5);
                    }

                    param1 = "<br/>";
                    param2 = string.Format("&wc={0}{1}", LocationHref, param4);
                    clickTitleCommon = "Helper";
                }
                StringBuilder sb = new StringBuilder();
                sb.Append("<div style=\"padding:5px;\"><ul class=\"detailDisplay\">");
                // Each option renders one list item whose onclick calls Connect(key, viewOnly,
                // mode), with viewOnly 0 or 1 and mode 1 for ClickOnce or Helper, 2 for in-browser
                // and 3 for the installed master.
                if (isLinkable && !isMobileHost && !isVirtual)
                {
                    sb.AppendFormat("<li class=\"marginb6\"><fieldset><legend class=\"detailLabel\">Connect via {3}</legend><div style=\"padding:7px;width:650px;\" class=\"break-word\"><a href=\"javascript:void(0);\" onclick=\"{0}\" title=\"{1} (Connect via {3})\">{2}</a></div></fieldset></li>", string.Format("Connect('{0}',0,1)", hKeyScript), machineName, paramList.ToString() + string.Format("{0}{1}{2}", param1, queryString, param2), clickTitleCommon);
                }

                if (webrcReady && !isMobileHost && !isVirtual)
                {
                    // The in-browser link is built from this controller's RC action with its first
                    // character removed by Substring(1), followed by the key and a last segment of
                    // 0 here and 1 in the view-only variant.
                    sb.AppendFormat("<li class=\"marginb6\"><fieldset><legend class=\"detailLabel\">Connect In Browser</legend><div style=\"padding:7px;width:650px;\" class=\"break-word\"><a href=\"javascript:void(0);\" onclick=\"{0}\" title=\"{1} (Connect In Browser)\">{2}</a></div></fieldset></li>", string.Format("Connect('{0}',0,2)", hKeyScript), machineName, (isAddressLocal ? WebConsoleRootInternal : WebConsoleRootExternal) + Url.Action("RC").Substring(1) + "/" + hKeyText + "/0");
                }

                if (isMultiInstance && !isMobileHost && !isVirtual)
                {
                    sb.AppendFormat("<li class=\"marginb6\"><fieldset><legend class=\"detailLabel\">Connect via Installed Master</legend><div style=\"padding:7px;width:650px;\" class=\"break-word\"><a href=\"javascript:void(0);\" onclick=\"{0}\" title=\"{1} (Connect via Installed Master)\">{2}</a></div></fieldset></li>", string.Format("Connect('{0}',0,3)", hKeyScript), machineName, ccParamList.ToString() + string.Format("{0}{1}{2}", param1, queryString, param2));
                }
                
                if (isLinkable)
                {
                    // The view-only ClickOnce option is left out only for a mobile host viewed
                    // from a non-Windows browser.
                    if (isWin || !host.IsMobileHost)
                    {
                        sb.AppendFormat("<li class=\"marginb6\"><fieldset><legend class=\"detailLabel\">Connect via {3} For View Only</legend><div style=\"padding:7px;width:650px;\" class=\"break-word\"><a href=\"javascript:void(0);\" onclick=\"{0}\" title=\"{1} (Connect via {3} For View Only)\">{2}</a></div></fieldset></li>", string.Format("Connect('{0}',1,1)", hKeyScript), machineName, paramList.ToString() + string.Format("{0}&viewonly=1{1}{2}", param1, queryString, param2), clickTitleCommon);
                    }
                }

                if (webrcReady)
                {
                    sb.AppendFormat("<li class=\"marginb6\"><fieldset><legend class=\"detailLabel\">Connect In Browser For View Only</legend><div style=\"padding:7px;width:650px;\" class=\"break-word\"><a href=\"javascript:void(0);\" onclick=\"{0}\" title=\"{1} (Connect In Browser For View Only)\">{2}</a></div></fieldset></li>", string.Format("Connect('{0}',1,2)", hKeyScript), machineName, (isAddressLocal ? WebConsoleRootInternal : WebConsoleRootExternal) + Url.Action("RC").Substring(1) + "/" + hKeyText + "/1");
                }

                if (isMultiInstance)
                {
                    sb.AppendFormat("<li class=\"marginb6\"><fieldset><legend class=\"detailLabel\">Connect via Installed Master For View Only</legend><div style=\"padding:7px;width:650px;\" class=\"break-word\"><a href=\"javascript:void(0);\" onclick=\"{0}\" title=\"{1} (Connect via Installed Master For View Only)\">{2}</a></div></fieldset></li>", string.Format("Connect('{0}',1,3)", hKeyScript), machineName, ccParamList.ToString() + string.Format("{0}&viewonly=1{1}{2}", param1, queryString, param2));
                }

                sb.Append("</ul></div>");

                // The list is returned as raw HTML content, not through a view.
                return Content(sb.ToString());
            }
            catch (Exception e)
            {
                PrxLog.WriteWarning("ApplicationController::ViewConnectionWindowUrl");
                PrxLog.WriteException(e);
                // Failures render the error partial in text-only mode.
                return this.PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = e, ViewMode = "textonly" });
            }
        }

        /// <summary>
        /// Builds url to play recording.
        /// </summary>
        /// <param name="sessionKey">session key.</param>
        /// <param name="displayName">display name.</param>
        /// <param name="displayMode">display mode of player.</param>
        /// <param name="clickOnce">if clickonce.</param>
        /// <returns>recording player url.</returns>
        protected async Task<string> BuildPlayRecordingUrl(string sessionKey, string displayName, int displayMode, bool clickOnce = true)
        {
            // Builds the recording player launch URL with the same base selection, gateway lookups
            // and Mac and Windows extras as BuildConnectionWindowUrl, but for the RecordingPlayer
            // launcher.
            var applicationManifest = "RecordingPlayer.Launcher.application";

            string hrefUrl = string.Empty;
            string protocol = string.Empty;
            string specifier = string.Empty;

            var isMobileMaster = (BrowserInfo.IsMobile && (BrowserInfo.BrowserType.Equals("safari") || BrowserInfo.BrowserType.Equals("chrome")));
            var isMac = (BrowserInfo.BrowserOSType.Equals("mac"));
            var isWin = (BrowserInfo.BrowserOSType.Equals("win"));
            bool isAddressLocal = SiteManager.IsIPAddressLocal(XForwardedFor, RemoteAddress);
            if (isMobileMaster || isMac)
            {
                hrefUrl = MOBILEMASTERPREFIX + @"://" + Request.ServerVariables["SERVER_NAME"].ToString() + @"/" + applicationManifest;
            }
            else if (isWin && !clickOnce)
            {
                hrefUrl = MOBILEMASTERPREFIX + @"://" + Request.ServerVariables["SERVER_NAME"].ToString();
            }
            else
            {
                hrefUrl = (WCAppsUrlPath(isAddressLocal)) + CLICKONCEFOLDER + @"/" + applicationManifest;
            }

            specifier = GatewaySpecifier(isAddressLocal);
            protocol = GatewayProtocol(isAddressLocal);

            StringBuilder queryString = new StringBuilder();
            // autoplay=1 is always set, and displayMode is passed through as the integer from the
            // session record.
            queryString.Append(string.Format("{0}?gatewayprotocol={1}&gatewayspecifier={2}&sessionkey={3}&sessionname={4}&autoplay=1&displayMode={5}", hrefUrl, HttpUtility.UrlEncode(protocol), HttpUtility.UrlEncode(specifier), HttpUtility.UrlEncode(sessionKey), HttpUtility.UrlEncode(displayName), displayMode));

            queryString.Append(string.Format("&username={0}", HttpUtility.UrlEncode(AccountName)));
            // There is no auth-mode choice here: the user name and a freshly refreshed credential
            // are always added.
            queryString.Append(string.Format("&t={0}", HttpUtility.UrlEncode(await GetUserAccessCredentials())));

            if (isMobileMaster || isMac)
            {
                queryString.Append("&wc=" + LocationHref);
            }

            if (isMac)
            {
                queryString.Append("&ver=" + MacMasterVersion(isAddressLocal));
                queryString.Append("&wcapps=" + MacMasterDownload(isAddressLocal));
                // The credential is masked in the log the same way as for connection windows.
                PrxLog.WriteWarning("Mac Master Recording Player Url {0}", Regex.Replace(queryString.ToString(), "&t=[^&]*", "&t=***"));
            }

            if (isWin && !clickOnce)
            {
                queryString.Append("&hide=1");
                queryString.Append("&multi=1");
            }
            
            return queryString.ToString();
        }

        /// <summary>
        /// Gets url to play session.
        /// </summary>
        /// <param name="sKey">session key.</param>
        /// <param name="clickOnce">clickonce.</param>
        /// <param name="iKnowWhatIWant">if knows.</param>
        /// <returns>url to play session.</returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
        public async Task<ActionResult> GetPlayRecordingUrl(string sKey, bool clickOnce = true, bool iKnowWhatIWant = true)
        {
            try
            {
                // Guid.Parse throws FormatException for a malformed or null key, which the catch
                // turns into an error reply.
                UserSession session = SessionUserSessionRepository.GetUserSessionById(Guid.Parse(sKey), GatewayUserTimeOffset, UserDateTimeFormat);
                if (session == null)
                {
                    throw new Exception("Session object read from database for sessionId: " + sKey + " is null.");
                }

                string displayName = ProxyUtils.DecodeString(session.DisplayName);
                string sessionKey = session.SessionKey;

                if (!iKnowWhatIWant)
                {
                    // With iKnowWhatIWant false only the /Home/rec/ page URL with the encoded key
                    // is returned, and no credential is issued.
                    return GenerateJsonResultData(string.Format("{0}?skey={1}", "/Home/rec/", HttpUtility.UrlEncode(sKey)));
                }

                var strUserAccessCredentials = await BuildPlayRecordingUrl(sessionKey, displayName, session.DisplayMode, clickOnce);
                return GenerateJsonResultData(strUserAccessCredentials);
            }
            catch (Exception e)
            {
                PrxLog.WriteWarning("ApplicationController::GetPlayRecordingUrl - Error occured.");
                PrxLog.WriteException(e);
                return GenerateJsonResult(e);
            }
        }

        /// <summary>
        /// Loads Remote Console
        /// </summary>
        /// <param name="id">HostId</param>
        /// <param name="vOnly">View Only</param>
        /// <returns>Remote Console page</returns>        
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
        public ActionResult RC(string id, string vOnly)
        {
            try
            {
                // An unusable gateway context shows the logon view directly instead of
                // redirecting.
                if (!CheckGatewayContext())
                {
                    return View("~/Views/Account/LogOn.aspx");
                }

                // An absent or empty vOnly is allowed; any other value must be an accepted boolean
                // string or the request gets 403.
                if (!String.IsNullOrEmpty(vOnly) && !StringIsTrueFalseOneOrZero(vOnly))
                {
                    return new HttpStatusCodeResult(HttpStatusCode.Forbidden, "Forbidden: improper query string");
                }
                else if (CheckInitialization())
                {
                    ViewBag.Message = string.Empty;
                    string hostKey = id;
                    PrxLog.WriteInfo("ApplicationController::RC - hostKey {0}, viewOnly {1}", hostKey, vOnly);

                    //Check license model while requesting for RC.
                    var gatewayLicense = SessionConfigurationRepository.GetGatewayLicense();
                    // The license is fetched once and passed in, so the refresh and the check
                    // below use the same data.
                    RefreshLicenseModel(gatewayLicense);

                    // Remote control is refused for an invalid license or license model 1 with a
                    // license error page rather than an exception.
                    if (!gatewayLicense.IsLicenseValid || gatewayLicense.LicenseModel == 1)
                    {
                        ViewBag.Title = "License Error";
                        ViewBag.ErrorCode = string.Empty;
                        ViewBag.ErrorMessage = "Gateway is not licensed for this operation. Please contact your administrator.";
                        return View("~/Views/Shared/Error.cshtml");
                    }

                    // The key must be non-empty and consist only of letters, digits and the
                    // characters { } = _ -. Anything else raises ApplicationException, which the
                    // outer catch renders as an Invalid Argument page.
                    if (string.IsNullOrEmpty(hostKey))
                    {
                        throw new ApplicationException("Please provide a host key to initiate connection to remote host.");
                    }
                    else if (!Regex.IsMatch(hostKey, "^[A-Za-z0-9{}=_\\-]+$"))
                    {
                        throw new ApplicationException("Please provide a valid host key to initiate connection to remote host.");
                    }

                    // A null host is reported without saying whether the key is unknown or hidden
                    // from this user.
                    ProxyHost host = SessionUserHostRepository.GetHostByHostKey(hostKey, ProxyUserCategory, GatewayUserTimeOffset, UserDateTimeFormat, ProxyTokenId, IsOperationModeHosted);
                    if (host == null)
                    {
                        throw new ApplicationException(string.Format("Could not find a Host with given ID. The user '{0}' may not have permissions to see that Host, or the Host with that ID is no longer known to this Server.", this.AccountName));
                    }

                    try
                    {
                        // Mobile hosts use the media connect action; otherwise only vOnly "1"
                        // requests view-only, and string.Format writes the flag as "True".
                        if (host.IsMobileHost)
                        {
                            ViewBag.ConnectionWindowUrl = string.Format("{0}?hostkey={1}", Url.Action("ConnectToMediaHost", "RCConnectionWindow"), hostKey);
                        }
                        else if (!string.IsNullOrEmpty(vOnly) && vOnly.Equals("1"))
                        {
                            ViewBag.ConnectionWindowUrl = string.Format("{0}?hostkey={1}&viewonly={2}", Url.Action("ConnectToHost", "RCConnectionWindow"), HttpUtility.UrlEncode(hostKey), true);
                        }
                        else
                        {
                            ViewBag.ConnectionWindowUrl = string.Format("{0}?hostkey={1}", Url.Action("ConnectToHost", "RCConnectionWindow"), HttpUtility.UrlEncode(hostKey));
                        }
                    }
                    catch (Exception ex1)
                    {
                        PrxLog.WriteDebug(string.Format("Unable to start RC for host key:{0}.", hostKey));
                        PrxLog.WriteException(ex1);
                        // Logged and rethrown; this action handles only
                        // InvalidSessionStartException and ApplicationException, so other
                        // exception types leave it.
                        throw ex1;
                    }

                    return View("~/Views/Home/RC.cshtml");
                }
                else
                {
                    PrxLog.WriteWarning("HostsController::RC");
                    LogOffRedirectError = CheckInitializationFailedError();
                    // A failed initialization stores the gateway error and redirects to logoff.
                    return Redirect(LogOffUrl);
                }
            }
            catch (InvalidSessionStartException)
            {
                PrxLog.WriteWarning("HostsController::RC - InvalidSessionStartException");
                LogOffRedirectError = SERVERSESSIONERROR;
                return Redirect(LogOffUrl);
            }
            catch (ApplicationException appex)
            {
                PrxLog.WriteWarning("HostsController::RC - ApplicationException");
                PrxLog.WriteException(appex);
                ViewBag.Title = "Invalid Argument";
                ViewBag.ErrorCode = string.Empty;
                ViewBag.ErrorMessage = appex.Message;

                return View("~/Views/Shared/Error.cshtml");
            }
        }

        /// <summary>
        /// Loads Remote Playback
        /// </summary>
        /// <param name="id">sessionId</param>
        /// <returns>Remote Playback page</returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
        public ActionResult RP(string id)
        {
            try
            {
                if (!CheckGatewayContext())
                {
                    return View("~/Views/Account/LogOn.aspx");
                }
                else if (CheckInitialization())
                {
                    ViewBag.Message = string.Empty;
                    string sessionId = id;
                    PrxLog.WriteInfo("ApplicationController::RP - sessionId {0}", sessionId);

                    if (string.IsNullOrEmpty(id))
                    {
                        throw new ApplicationException("Please provide a session key to initiate connection to recording.");
                    }
                    else if (!Regex.IsMatch(id, "^[A-Za-z0-9{}=_\\-]+$"))
                    {
                        throw new ApplicationException("Please provide a valid session key to initiate connection to recording.");
                    }

                    try
                    {
                        // The message shows while the playback window connects; the connection URL
                        // is https on the request's Host header.
                        ViewBag.Message = new HtmlString("<br/><b>Connecting, please wait...</b><br/>");
                        // The id already matched the key pattern above and is still URL-encoded
                        // for the query.
                        string url = GetHttpsServerBaseUrl() + Url.Action("ConnectToSession", "RCConnectionWindow") + string.Format("?sessionkey={0}", HttpUtility.UrlEncode(id));
                        ViewBag.ConnectionWindowUrl = url;
                    }
                    catch (Exception ex)
                    {
                        PrxLog.WriteDebug(string.Format("Unable to start Recording Playback for session key:{0}..", sessionId));
                        PrxLog.WriteException(ex);
                        ViewBag.Message = new HtmlString("<br/><div style=\"color:red;\"><b>" + "An unexpected error has occurred. If this problem persists, please contact your system administrator." + "</b></div><br/>");
                    }

                    return View("~/Views/Home/RP.cshtml");
                }
                else
                {
                    PrxLog.WriteWarning("RecordingController::RP");
                    LogOffRedirectError = CheckInitializationFailedError();
                    return Redirect(LogOffUrl);
                }
            }
            catch (InvalidSessionStartException)
            {
                PrxLog.WriteWarning("RecordingController::RP");
                LogOffRedirectError = SERVERSESSIONERROR;
                return Redirect(LogOffUrl);
            }
        }

        /// <summary>
        /// Connect To Terminal Mode
        /// </summary>
        /// <param name="id">workstationId</param>
        /// <param name="hostname">Hostname</param>
        /// <returns>Terminal Mode Window</returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
        public ActionResult TM(string id, string hostname)
        {
            try
            {
                if (!CheckGatewayContext())
                {
                    return View("~/Views/Account/LogOn.aspx");
                }
                else if (CheckInitialization())
                {
                    ViewBag.Message = string.Empty;
                    var hostKey = id;
                    PrxLog.WriteInfo("ApplicationController::TM - workstationid {0}", hostKey);

                    // Only emptiness is checked for the terminal host key; it is then URL-encoded
                    // into the terminal app's handler query.
                    if (string.IsNullOrEmpty(id))
                    {
                        throw new ApplicationException("Please provide a host key to initiate connection to host.");
                    }

                    try
                    {
                        string href = string.Format("/app/terminal/Connect?handler=ConnectToHostViaGateway&{0}", "hostkey=" + HttpUtility.UrlEncode(hostKey));
                        // On success the action ends with this redirect. The code after the catch
                        // runs only if building it failed, and the ApplicationException it throws
                        // is not caught by this action.
                        return Redirect(href);
                    }
                    catch (Exception ex)
                    {
                        PrxLog.WriteDebug(string.Format("Unable to connect to Host {0} with key {1}.", hostname, hostKey));
                        PrxLog.WriteException(ex);
                        ViewBag.Message = new HtmlString("<br/><div style=\"color:red;\"><b>" + "An unexpected error has occurred. If this problem persists, please contact your system administrator." + "</b></div><br/>");
                    }

                    throw new ApplicationException(string.Format("Unable to connect to Host {0} with key {1}.", hostname, hostKey));
                }
                else
                {
                    PrxLog.WriteWarning("ApplicationController::TM");
                    LogOffRedirectError = CheckInitializationFailedError();
                    return Redirect(LogOffUrl);
                }
            }
            catch (InvalidSessionStartException)
            {
                PrxLog.WriteWarning("ApplicationController::TM");
                LogOffRedirectError = SERVERSESSIONERROR;
                return Redirect(LogOffUrl);
            }
        }

        /// <summary>
        /// Launches Remote Console
        /// </summary>
        /// <param name="s">Station</param>
        /// <param name="m">Machine Name</param>
        /// <param name="ip">IP</param>
        /// <param name="u">User</param>
        /// <param name="pin">Pin</param>
        /// <param name="vOnly">View Only</param>
        /// <returns>Remote Console page</returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
        public ActionResult LaunchRemoteControl(String s, String m, String ip, String u, String pin, String vOnly)
        {
            try
            {
                if (!CheckGatewayContext())
                {
                    return View("~/Views/Account/LogOn.aspx");
                }

                // Here a null vOnly is allowed, but an empty string fails the check and gets 403.
                if (vOnly != null && !StringIsTrueFalseOneOrZero(vOnly))
                {
                    return new HttpStatusCodeResult(HttpStatusCode.Forbidden, "Forbidden: improper query string");
                }

                // SetTopLevelAccess runs CheckInitialization and rebuilds the session's disabled
                // navigation links; it returns false on any failure, including exceptions it logs
                // itself.
                if (SetTopLevelAccess())
                {
                    // Null parameters concatenate as empty strings, so queryparams is empty only
                    // when none of s, m, ip, u or pin has text; the joined value is used only for
                    // this test and the log.
                    String queryparams = s + m + ip + u + pin;
                    PrxLog.WriteInfo("ApplicationController::LaunchRemoteControl - queryparams {0}", queryparams);
                    ViewBag.Message = string.Empty;

                    //Check license model while launch RC Window and allow the user to move towards RC , when model is other than 
                    //Locked due to converting to Trial/license expire.

                    var gatewayLicense = SessionConfigurationRepository.GetGatewayLicense();
                    RefreshLicenseModel(gatewayLicense);

                    if (!gatewayLicense.IsLicenseValid || gatewayLicense.LicenseModel == 1)
                    {
                        ViewBag.Title = "License Error";
                        ViewBag.ErrorCode = string.Empty;
                        ViewBag.ErrorMessage = "Gateway is not licensed for this operation. Please contact your administrator.";
                        return View("~/Views/Shared/Error.cshtml");
                    }

                    UserHostSearchCriteria hostFilter = new UserHostSearchCriteria();
                    // Each supplied value is escaped for the query before being set as a filter;
                    // absent values leave that filter unset.
                    if (s != null)
                    {
                        hostFilter.StationName = ProxyUtils.EscapeInputStringQuery(s);
                    }

                    if (m != null)
                    {
                        hostFilter.MachineName = ProxyUtils.EscapeInputStringQuery(m);
                    }

                    if (ip != null)
                    {
                        hostFilter.IpAddress = ProxyUtils.EscapeInputStringQuery(ip);
                    }

                    if (pin != null)
                    {
                        hostFilter.HostPIN = ProxyUtils.EscapeInputStringQuery(pin);
                    }

                    if (u != null)
                    {
                        hostFilter.LoggedInUser = ProxyUtils.EscapeInputStringQuery(u);
                    }

                    hostFilter.TokenId = this.ProxyTokenId;
                    hostFilter.UserCategory = this.ProxyUserCategory;
                    hostFilter.DisplayAllActiveRecording = this.DisplayAllActiveRecording;
                    hostFilter.IdentityId = this.ProxyIdentityId;
                    // HostProvisioning users are limited to their primary workstation, stored by
                    // CheckInitialization.
                    if (this.ProxyUserCategory == UserCategoryEnum.HostProvisioning)
                    {
                        hostFilter.WorkstationId = LoggedinUserPrimaryWorkstation;
                    }

                    hostFilter.GroupId = SessionRepository.MyHostId;
                    hostFilter.LocalTimeOffset = this.GatewayUserTimeOffset;
                    hostFilter.DateTimeFormat = this.UserDateTimeFormat;
                    hostFilter.FilterStatus = "All";
                    hostFilter.SortExpression = "StartTime DESC";
                    // Two rows are enough to tell one match from several, which is all the checks
                    // below need.
                    hostFilter.RowsPerPage = 2;

                    IEnumerable<UserHost> hosts = null;
                    int totalRows;
                    // The search runs only when at least one criterion was given, so hosts stays
                    // null otherwise.
                    if (queryparams.Length > 0)
                    {
                        hosts = SessionUserHostRepository.GetHostForGroup(hostFilter, out totalRows, IsOperationModeHosted);
                    }

                    String errorMessage = null;
                    // Errors are tested in order: no criteria, no matching host, then more than
                    // one host. Any of them re-renders the hosts page with the entered values
                    // escaped and a quick search panel.
                    if (queryparams.Length == 0)
                    {
                        errorMessage = "Please provide at least one host property (s=, m=, ip=, u= or pin=) to initiate connection to host.";
                    }
                    else if (hosts == null || hosts.Count() <= 0)
                    {
                        errorMessage = string.Format("Could not find a Host with given criteria. The user '{0}' may not have permissions to see that Host, or the Host meeting those criteria is no longer known to this Server.", this.AccountName);
                    }
                    else if (hosts != null && hosts.Count() > 1)
                    {
                        errorMessage = string.Format("Could not find a unique Host with given criteria. Try refining your search criteria.", queryparams);
                    }

                    // Reset the existing parameters
                    if (errorMessage != null)
                    {
                        ViewData["QuickConnectErrMsg"] = errorMessage;
                        ViewData["LaunchRemoteControl"] = new LaunchRemoteControl
                        {
                            StationName = ProxyUtils.EscapeString(s),
                            MachineName = ProxyUtils.EscapeString(m),
                            IpAddress = ProxyUtils.EscapeString(ip),
                            User = ProxyUtils.EscapeString(u),
                            HostPIN = ProxyUtils.EscapeString(pin),
                        };

                        ViewData["QuickSearchModel"] = new QuickSearch
                        {
                            LabelClass = "detailWidthSM",
                            Width = 300,
                            ClickAction = "SearchHost()",
                            Hint = "Contains",
                            Label = "Host Name",
                            DefaultValue = null,
                            DisplayAdvancedLink = true,
                            DisplayRequired = false,
                            ReSize = true
                        };

                        // The selected group is the MyHostId group used in the filter, written in
                        // lowercase.
                        ViewData["SelectedGroupId"] = hostFilter.GroupId.ToString().ToLower();
                        ViewData["total"] = 0;

                        return View("~/Views/Hosts/Index.aspx");
                    }

                    // Exactly one host remains at this point.
                    UserHost host = hosts.First();
                    try
                    {
                        if (host.IsMobileHost)
                        {
                            ViewBag.ConnectionWindowUrl = string.Format("{0}?hostkey={1}", Url.Action("ConnectToMediaHost", "RCConnectionWindow"), host.HostKey);
                        }
                        else if (!String.IsNullOrEmpty(vOnly) && vOnly.Equals("1"))
                        {
                            ViewBag.ConnectionWindowUrl = string.Format("{0}?hostkey={1}&viewonly={2}", Url.Action("ConnectToHost", "RCConnectionWindow"), HttpUtility.UrlEncode(host.HostKey), true);
                        }
                        else
                        {
                            ViewBag.ConnectionWindowUrl = string.Format("{0}?hostkey={1}", Url.Action("ConnectToHost", "RCConnectionWindow"), HttpUtility.UrlEncode(host.HostKey));
                        }
                        return View("~/Views/Home/RC.cshtml");
                    }
                    catch (Exception ex1)
                    {
                        PrxLog.WriteDebug(string.Format("Unable to connect to Host {0}", host.HostKey));
                        PrxLog.WriteException(ex1);
                        ViewBag.Message = new HtmlString("<br/><div style=\"color:red;\"><b>" + "An unexpected error has occurred. If this problem persists, please contact your system administrator." + "</b></div><br/>");
                    }

                    // Reached only when building the URL failed; this ApplicationException is not
                    // caught by the action.
                    throw new ApplicationException(string.Format("Unable to connect to Host {0}.", host.HostKey));
                }
                else
                {
                    PrxLog.WriteWarning("ApplicationController::LaunchRemoteControl");
                    LogOffRedirectError = CheckInitializationFailedError();
                    return Redirect(LogOffUrl);
                }
            }
            catch (InvalidSessionStartException)
            {
                PrxLog.WriteWarning("ApplicationController::LaunchRemoteControl");
                LogOffRedirectError = SERVERSESSIONERROR;
                return Redirect(LogOffUrl);
            }
        }

        /// <summary>
        /// Return current Gateway connection status in Json json result.
        /// </summary>
        /// <returns>connection status.</returns>        
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
        public ActionResult InitStatus()
        {
            string retVal = "0";
            if (GatewayContext != null)
            {
                // The reply is "1" when the context is initialized and "0" otherwise.
                retVal = Convert.ToInt32(GatewayContext.Initialized).ToString();
            }

            return this.GenerateJsonResult(retVal);
        }

        /// <summary>
        /// Return current Gateway connection status in Json json result.
        /// </summary>
        /// <param name="dm">1 if session manager login is defined; otherwise 0.</param>
        /// <param name="hb">heart beat bool.</param>
        /// <returns>connection status.</returns>        
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
        public ActionResult GatewayConnStatus(int dm, bool hb = false)
        {
            // dm equal to 1 answers "1:0" at once, without checking the gateway or the database.
            if (dm == 1)
            {
                return this.GenerateJsonResult("1:0");
            }

            string retVal = "0";
            string sRetVal = "0";
            // A missing or disconnected context produces a logoff reply carrying the gateway
            // error, and the same text is stored for the logoff page.
            if (GatewayContextNoThrow == null || GatewayContextNoThrow?.Connected == false)
            {
                PrxLog.WriteWarning("ApplicationController::GatewayConnStatus::GatewayDisconnect");
                LogOffRedirectError = CheckInitializationFailedError();
                return this.GenerateJsonResultLogoff(CheckInitializationFailedError());
            }
            
            retVal = Convert.ToInt32(GatewayContextNoThrow?.Connected ?? false).ToString();
            try
            {
                using (PrxConfigDataManager pdm = new PrxConfigDataManager())
                {
                    // The setting value is discarded; the read only probes the database, so a
                    // failure becomes a logoff reply with DBCONNECTIONERROR or UNEXPECTEDERROR,
                    // chosen by IsSqlException.
                    pdm.GetPIMSettingValue("PIMConfigHash");
                }
            }
            catch (Exception ex)
            {
                PrxLog.WriteWarning("ApplicationController::GatewayConnStatus");
                PrxLog.WriteException(ex);
                if (this.IsSqlException(ex))
                {
                    PrxContext.Current.HttpContext.Session["LogOffRedirectError"] = DBCONNECTIONERROR;
                    return this.GenerateJsonResultLogoff(DBCONNECTIONERROR);
                }
                else
                {
                    PrxContext.Current.HttpContext.Session["LogOffRedirectError"] = UNEXPECTEDERROR;
                    return this.GenerateJsonResultLogoff(UNEXPECTEDERROR);
                }
            }

            // With hb true the stored inactivity minutes follow a colon, so a connected gateway
            // with 7 idle minutes answers "1:7"; with hb false the suffix is cleared and the
            // answer is "1".
            if (PrxContext.Current.HttpContext.Session["USERINACTIVETIME"] != null)
            {
                sRetVal = ":" + (string)PrxContext.Current.HttpContext.Session["USERINACTIVETIME"];
            }
            if(hb == false)
            {
                sRetVal = string.Empty;
            }
            // Once the status is known, the context reloads its check settings, and the session
            // license flags are refreshed when the license has changed.
            GatewayContextNoThrow?.GetCheckInitializationSettings();

            if (GatewayContextNoThrow?.IsLicenseModified() == true)
            {
                RefreshLicenseModel();
            }

            return this.GenerateJsonResult(retVal + sRetVal);
        }
        #endregion

        #region Controller functions

        /// <summary>
        /// Logs off user.
        /// </summary>
        protected void LogOffUser()
        {
            PrxLog.WriteInfo("LOGOFFUSER::Begin");
            // The gateway is disconnected only when connected; any host context is then
            // disconnected and cleaned up, and an authenticated user is signed out through the
            // OWIN context.
            if (GatewayContextNoThrow?.ProxyGatewayManager.ConnectedState == GatewayConnectStateEnum.Connected)
            {
                GatewayContextNoThrow?.Disconnect();
            }

            HostContext?.Disconnect();
            HostContext?.CleanupHostContext();

            if (ClaimsPrincipal.Current.Identity.IsAuthenticated)
            {
                this.Request.GetOwinContext().Authentication.SignOut();
            }
            
            // The logoff message, logoff time and hosted subscription name are captured before
            // Session.RemoveAll. The time is formatted now because GatewayUserTimeOffset and
            // UserDateTimeFormat read the session that is about to be cleared.
            var oldluser = LogOffRedirectError;
            var oldltime = ProxyUtils.ToDateTimeString(DateTime.UtcNow.Add(GatewayUserTimeOffset), UserDateTimeFormat);
            var oldHostedSubscriptionName = string.Empty;
            if (IsOperationModeHosted)
            {
                oldHostedSubscriptionName = SubscriptionName;
            }

            Session.RemoveAll();

            //Retain credentials needed, not the entire environment cleared out.
            LogOffRedirectError = oldluser;
            LogOffTime = oldltime;

            if (IsOperationModeHosted)
            {
                SubscriptionName = oldHostedSubscriptionName;
            }
            PrxLog.WriteInfo("LOGOFFUSER::End");
        }

        /// <summary>Main Menu / Side Navigation call: MainMenu()
        /// Before AppSys Basic Modifications, this was handled in Visual Basic in the 
        /// MasterPage HTML Page of the Session Cell Proxy. This was moved out to a 
        /// Web UI partial PRXUIListMenu.ascx to allow a page reload.
        /// Use the same mechanism as the PRXUIAlerts strings to set the current page's
        /// option to have the class="active" tag set so the CSS styling can set it to
        /// the "active" color.
        /// In addition, MasterPage also no longer has a programmable class="titleHead", but
        /// a new ViewData["SectionTitle"] variable is expected to be set correctly before
        /// the Page is loaded.
        /// </summary>
        /// <returns>Partial View of ProxyMenu.</returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
        public ActionResult MainMenu()
        {
            //Session Manager Related - Placing the licenseModel Value.
            if ((int)PrxContext.Current.HttpContext.Session["GATEWAYLICENSEMODEL"] == 1)
            {
                // GATEWAYLICENSEMODEL is unboxed without a null check, so this action requires
                // RefreshLicenseModel to have run. Model 1 zeros all three timers; other models
                // use session values or the defaults 15, 5 and 180.
                this.ViewData["AutoSuspendWarning"] = this.ViewData["AutoSuspendTimeout"] = this.ViewData["AutoLogoutTimeout"] = 0;
            }
            else
            {
                this.ViewData["AutoSuspendWarning"] = PrxContext.Current.HttpContext.Session["AUTOSUSPENDWARNING"] != null ? (int)PrxContext.Current.HttpContext.Session["AUTOSUSPENDWARNING"] : 15;
                this.ViewData["AutoSuspendTimeout"] = PrxContext.Current.HttpContext.Session["AUTOSUSPENDTIMEOUT"] != null ? (int)PrxContext.Current.HttpContext.Session["AUTOSUSPENDTIMEOUT"] : 5;
                this.ViewData["AutoLogoutTimeout"] = PrxContext.Current.HttpContext.Session["AUTOLOGOUTPASTSUSPENDTIMEOUT"] != null ? (int)PrxContext.Current.HttpContext.Session["AUTOLOGOUTPASTSUSPENDTIMEOUT"] : 180;
            }

            try
            {
                ProxyMenu proxyMenu = new ProxyMenu();
                bool hasSubMenu = false;
                string parentSection = null;
                proxyMenu.HomeLink = Request.ApplicationPath;
                // The settings submenu permission doubles as the menu's gateway access flag.
                proxyMenu.IsGWAAccessAllowed = this.DisplaySettingsSubMenu;

                //Get the first and last child sites
                MenuLinkCollection menuLinks = new MenuLinkCollection();
                MenuLinkCollection subMenuLinks = null;

                // action holds the current route's controller value, which is compared with each
                // section's Controller to find the active section.
                string action = ((String)(HttpContext.Request.RequestContext.RouteData.Values["controller"]));
                bool hideWhenDisabled = this.HideInactiveTab;

                //Create list of Main Menu Items
                var firstMainMenuAction = SiteManager.ProxySection.OrderBy(p => p.DisplaySequence).First();
                // First and last are taken over all sections, child sections included, by
                // DisplaySequence. First throws when SiteManager.ProxySection is empty, and the
                // catch then redirects to logoff.
                var lastMainMenuAction = SiteManager.ProxySection.OrderBy(p => p.DisplaySequence).Last();

                string specificCSS = string.Empty;
                string specificCSSSub = string.Empty;

                // Only sections with a null ParentId become top-level entries.
                foreach (var section in SiteManager.ProxySection.Where(p => p.ParentId == parentSection).OrderBy(p => p.DisplaySequence))
                {
                    // subMenuLinks is reset for each section, so only the active section carries
                    // children.
                    subMenuLinks = null;
                    specificCSS = string.Empty;

                    //Add Active at mainmenu level
                    if (section.Equals(firstMainMenuAction))
                    {
                        // The first top-level entry always gets both "first" and "active"; a
                        // section matching the current controller adds "active " as well.
                        specificCSS += "first active ";
                    }

                    if (action.Equals(section.Controller))
                    {
                        specificCSS += "active ";

                        //Create list of Main Menu Items
                        var firstSecondaryMenuAction = SiteManager.ProxySection.Where(p => p.ParentId == section.Id).OrderBy(p => p.DisplaySequence).FirstOrDefault();
                        var lastSecondaryMenuAction = SiteManager.ProxySection.Where(p => p.ParentId == section.Id).OrderBy(p => p.DisplaySequence).LastOrDefault();

                        string activeSubSectionSessionGuid = string.Empty;
                        // The active submenu entry is the one whose Id string equals the
                        // SECONDARYNAVIGATIONSECTIONID session value.
                        if (PrxContext.Current.HttpContext.Session["SECONDARYNAVIGATIONSECTIONID"] != null)
                        {
                            activeSubSectionSessionGuid = (string)PrxContext.Current.HttpContext.Session["SECONDARYNAVIGATIONSECTIONID"];
                        }

                        // loop only on active main menu to create child sub-menus
                        foreach (var subSection in SiteManager.ProxySection.Where(p => p.ParentId == section.Id).OrderBy(p => p.DisplaySequence))
                        {
                            // Submenus are built only under the active top-level section, and
                            // hasSubMenu records that it has at least one child.
                            if (subMenuLinks == null)
                            {
                                subMenuLinks = new MenuLinkCollection();
                                hasSubMenu = true;
                            }

                            specificCSSSub = string.Empty;

                            // Class strings accumulate, so a section's only child whose id is
                            // stored in the session gets "first active last ".
                            if (subSection.Equals(firstSecondaryMenuAction))
                            {
                                specificCSSSub += "first ";
                            }

                            if (subSection.Id.ToString().Equals(activeSubSectionSessionGuid))
                            {
                                specificCSSSub += "active ";
                            }

                            if (subSection.Equals(lastSecondaryMenuAction))
                            {
                                specificCSSSub += "last ";
                            }

                            //Add Active class at submenu level
                            subMenuLinks.Add(new MenuLink
                            {
                                Class = specificCSSSub,
                                IsEnabled = this.IsNavLinkDisabled(subSection.Id.ToString()),
                                LinkAction = subSection.ControllerAction,
                                LinkController = subSection.Controller,
                                LinkText = SiteManager.SectionDisplayName(subSection.Id.ToString()),
                                Id = subSection.Id,
                                ParentId = subSection.ParentId,
                                HideWhenDisabled = hideWhenDisabled,
                                SubMenuLinks = null
                            });
                        }
                    }

                    // The entry built next takes IsEnabled from IsNavLinkDisabled, which is true
                    // when the id is not in the session's disabled list.
                    if (section.Equals(lastMainMenuAction))
                    {
                        specificCSS += "last ";
                    }

                    /* Append submenu and mainmenu*/
                    menuLinks.Add(new MenuLink
                    {
                        Class = specificCSS,
                        IsEnabled = this.IsNavLinkDisabled(section.Id.ToString()),
                        LinkAction = section.ControllerAction,
                        LinkController = section.Controller,
                        LinkText = SiteManager.SectionDisplayName(section.Id.ToString()),
                        Id = section.Id,
                        ParentId = section.ParentId,
                        HideWhenDisabled = hideWhenDisabled,
                        SubMenuLinks = subMenuLinks
                    });
                }

                proxyMenu.HasSubMenu = hasSubMenu;
                proxyMenu.MenuClass = string.Empty;
                // Menu classes are "custom " when custom images exist and custom style is on, and
                // "active-submenu " when the active section has children.
                if (SiteManager.CustomMenuImagesExists() && this.DisplayCustomStyle)
                {
                    proxyMenu.MenuClass += "custom ";
                }

                if (hasSubMenu)
                {
                    proxyMenu.MenuClass += "active-submenu ";
                }

                proxyMenu.MenuLinks = menuLinks;

                return this.PartialView("~/Views/Controls/Navigation/ProxyMenu.ascx", proxyMenu);
            }
            catch (Exception e)
            {
                PrxLog.WriteError("Exception in ApplicationController!MainMenu");
                PrxLog.WriteException(e);
                // Any menu failure ends the session through the logoff redirect with SESSIONERROR.
                LogOffRedirectError = SESSIONERROR;
                return Redirect(LogOffUrl);
            }
        }

        /// <summary>
        /// SubMenu not implemented
        /// 
        /// This should return subsection restricted to those currently operational for current user in the section
        /// </summary>
        /// <param name="sectionId">Section Guid</param>
        /// <param name="subSection">Sub Section to invoke</param>
        /// <returns>Sub Section to invoke</returns>
        [ChildActionOnly]
        public ActionResult SubMenu(Guid sectionId, string subSection)
        {
            return this.JsonEmptyResult();
        }

        /// <summary>
        /// Returns About Popup
        /// </summary>
        /// <returns>About</returns>        
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
        public ActionResult About()
        {
            try
            {
                string gatewayProtocol = string.Empty;
                object objgatewayProtocol = PrxContext.Current.HttpContext.Session["GATEWAYPROTOCOL"];
                if (objgatewayProtocol != null)
                {
                    gatewayProtocol = (string)objgatewayProtocol;
                    // A protocol string ending in "|0" loses its last "|" and everything after it,
                    // so "X|0" shows as "X"; other values show as stored.
                    if (gatewayProtocol.EndsWith("|0"))
                    {
                        gatewayProtocol = gatewayProtocol.Remove(gatewayProtocol.LastIndexOf("|"));
                    }
                }

                AboutProxy about = new AboutProxy();
                about.ProductName = SiteManager.ProductName();

                GatewayStatsItemCollection histList = new GatewayStatsItemCollection();
                // Items carry explicit sort orders 1 to 9; gateway values show as empty strings
                // when no context exists.
                histList.Add(new GatewayStatsItem
                {
                    SettingDescription = "Version",
                    SettingValue = GatewayContextNoThrow != null ? GatewayContextNoThrow.GetGatewayDisplayVersionString() : string.Empty,
                    SettingSortOrder = 1
                });
                histList.Add(new GatewayStatsItem
                {
                    SettingDescription = "License Mode",
                    SettingValue = SiteManager.GatewayLicenseMode() + SiteManager.LicenseExpirationMessage(),
                    SettingSortOrder = 2
                });
                histList.Add(new GatewayStatsItem
                {
                    SettingDescription = "Gateway Name",
                    SettingValue = ProxyUtils.DecodeString(GatewayContextNoThrow != null ? GatewayContextNoThrow.GatewayDisplayName : string.Empty),
                    SettingSortOrder = 3
                });
                histList.Add(new GatewayStatsItem
                {
                    SettingDescription = "Gateway Protocol",
                    SettingValue = gatewayProtocol,
                    SettingSortOrder = 4
                });
                histList.Add(new GatewayStatsItem
                {
                    SettingDescription = "Gateway Internal Version",
                    SettingValue = GatewayContextNoThrow != null ? GatewayContextNoThrow.GetGatewayInternalVersionString() : string.Empty,
                    SettingSortOrder = 5
                });
                histList.Add(new GatewayStatsItem
                {
                    SettingDescription = "Web Console Internal Version",
                    SettingValue = SiteManager.BrineLioVersion,
                    SettingSortOrder = 6
                });
                histList.Add(new GatewayStatsItem
                {
                    SettingDescription = "Authentication Manager Internal Version",
                    SettingValue = SiteManager.GetIdentityManagerVersion(),
                    SettingSortOrder = 7
                });
                histList.Add(new GatewayStatsItem
                {
                    SettingDescription = "Web Applications Internal Version",
                    SettingValue = SiteManager.GetWebAppsVersion(),
                    SettingSortOrder = 8
                });
                histList.Add(new GatewayStatsItem
                {
                    SettingDescription = "Web Server Authentication",
                    SettingValue = this.AuthenticationName(),
                    SettingSortOrder = 9
                });

                about.Items = histList;
                return PartialView("~/Views/Controls/Base/About.ascx", about);
            }
            catch (Exception ex)
            {
                PrxLog.WriteWarning("About");
                PrxLog.WriteException(ex);
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = ex });
            }
        }

        /// <summary>
        /// Gets access link to Authentication Manager.
        /// </summary>
        /// <returns>access link Authentication Manager.</returns>
        protected string AuthenticationName()
        {
            return "via Authentication Manager";
        }

        /// <summary>
        /// Gets data to show More Information.
        /// </summary>
        /// <param name="ct">compile time.</param>
        /// <param name="co">ClickOnce deployment ready or not.</param>
        /// <param name="wrc">WebRC ready or not.</param>
        /// <param name="uach">User agent Client Hints.</param>
        /// <returns>data to show More Information.</returns>
        [HttpPost]
        public ActionResult MoreInformation(string ct, string co, string wrc, string uach)
        {
            try
            {
                // The posted values and the client-hint headers are logged at info level before
                // anything is stored.
                PrxLog.WriteInfo("MoreInformation got ct={0}, co={1}, wrc={2}, uach={3}", ct, co, wrc, uach);
                PrxLog.WriteInfo("MoreInformation got UserAgent={0}", HttpContext.Request.Headers["User-Agent"]);
                PrxLog.WriteInfo("MoreInformation got SEC-CH-UA: arch={0}, bitness={1}, platform={2}", HttpContext.Request.Headers["sec-ch-ua-arch"], HttpContext.Request.Headers["sec-ch-ua-bitness"], HttpContext.Request.Headers["sec-ch-ua-platform"]);
                
                // The session values are written first, then InitBrowserInfo runs, and the
                // BROWSERINFO object read right below is what later actions such as the launch URL
                // builders depend on.
                SetUserOffset(ct);
                ClickOnceReadyDetected = (co == "1");
                WebRCReady = (wrc == "1");
                PrxContext.Current.HttpContext.Session["UAClientHints"] = string.IsNullOrEmpty(uach) ? "" : uach;
                InitBrowserInfo(co == "1");

                // LOCALTIMEOFFSET is read as a nullable TimeSpan, so a missing offset passes null
                // instead of throwing.
                BrowserCompatibility browserCompatibility = ((BrowserInfo)System.Web.HttpContext.Current.Session["BROWSERINFO"]).BrowserCompatibility(SiteManager.ProductName(), SiteManager.BrandName(), SiteManager.GetClientAddressForDisplay(HttpContext), (TimeSpan?)PrxContext.Current.HttpContext.Session["LOCALTIMEOFFSET"]);

                bool isAddressLocal = SiteManager.IsIPAddressLocal(XForwardedFor, RemoteAddress);
                // The cache-clearing and remote printing links are filled only when ClickOnce is
                // ready.
                browserCompatibility.ClearCacheUrl = !browserCompatibility.ClickOnceReady ? string.Empty : this.ClearClickOnceCacheUrl(isAddressLocal);
                browserCompatibility.RemotePrintingUrl = !browserCompatibility.ClickOnceReady ? string.Empty : this.RemotePrintingUrl(isAddressLocal);

                // Display the IOS remote master instructions to user only if
                // "Display setting for remote masters" is enabled and the href is non-empty GitHub #140
                if (browserCompatibility.DisplayNote5)
                {
                    browserCompatibility.DisplayNote5Link = SiteManager.IOSMasterApplicationLink();
                    // hide complete fieldset
                    if (string.IsNullOrEmpty(browserCompatibility.DisplayNote5Link))
                    {
                        browserCompatibility.DisplayNote5 = false;
                        browserCompatibility.DisplayFieldset = "nodisplay";
                    }
                }

                // Display the IOS remote host instructions to user only if
                // "Display setting for remote hosts" is enabled and the href is non-empty GitHub #140
                if (browserCompatibility.DisplayNote7)
                {
                    browserCompatibility.DisplayNote7Link = SiteManager.IOSHostApplicationLink();
                    // hide complete fieldset
                    if (string.IsNullOrEmpty(browserCompatibility.DisplayNote7Link))
                    {
                        browserCompatibility.DisplayNote7 = false;
                        browserCompatibility.DisplayFieldset = "nodisplay";
                    }
                }

                // Display the Android remote host instructions to user only if
                // "Display setting for remote hosts" is enabled and the href is non-empty GitHub #140
                if (browserCompatibility.DisplayNote8)
                {
                    browserCompatibility.DisplayNote8Link = SiteManager.AndroidHostApplicationLink();
                    // hide complete fieldset
                    if (string.IsNullOrEmpty(browserCompatibility.DisplayNote8Link))
                    {
                        browserCompatibility.DisplayNote8 = false;
                        browserCompatibility.DisplayFieldset = "nodisplay";
                    }
                }

                // Notes 3 and 4 get download links without an empty-link check; note 4 uses the
                // ARM64 Mac host package.
                if (browserCompatibility.DisplayNote3)
                {
                    browserCompatibility.DisplayNote3Link = this.MacMasterDownloadUrl(isAddressLocal);
                }

                if (browserCompatibility.DisplayNote4)
                {
                    browserCompatibility.DisplayNote4LinkARM64 = this.MacHostDownloadUrl(isAddressLocal, PlatformArchitecture.platformARM64);
                }

                return PartialView("~/Views/Controls/Base/MoreInformation.ascx", browserCompatibility);
            }
            catch (Exception ex)
            {
                PrxLog.WriteWarning("MoreInformation");
                PrxLog.WriteException(ex);
                return PartialView("~/Views/Controls/Popups/ErrorDisplay.ascx", new ErrorData { ExceptionToReport = ex });
            }
        }

        /// <summary>
        /// Checks if new notifications are available or not.
        /// </summary>
        /// <returns>if new notifications are available or not.</returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
        public ActionResult CheckNotifications()
        {
            try
            {
                // Notifications accumulate in the session between polls; GetNotifications hands
                // them over and clears them.
                SortListItemCollection notifications = (PrxContext.Current.HttpContext.Session["NOTIFICATIONDATA"] == null) ? new SortListItemCollection() : PrxContext.Current.HttpContext.Session["NOTIFICATIONDATA"] as SortListItemCollection;
                Dictionary<string, SessionError> sessionErrors = GatewayContextNoThrow?.RecordingErrors();

                // The set removes duplicates only within this call, so a workstation still
                // reporting an error on the next poll adds another entry.
                HashSet<String> activeRecordingWorkstationIds = new HashSet<string>();
                if (sessionErrors != null)
                {
                    Guid workstationGuid;
                    foreach (var sessionError in sessionErrors.Values)
                    {
                        // Errors whose WorkstationId is not a Guid are skipped; a host missing
                        // from the repository still yields an entry, with an empty station name.
                        if (!activeRecordingWorkstationIds.Contains(sessionError.WorkstationId) && Guid.TryParse(sessionError.WorkstationId, out workstationGuid))
                        {
                            var host = SessionUserHostRepository.GetHostById(workstationGuid, ProxyUserCategory, GatewayUserTimeOffset, UserDateTimeFormat, ProxyTokenId, false, IsOperationModeHosted);
                            notifications.Add(new SortListItem
                            {
                                Text = "Recording",
                                Value = string.Format("Unable to record {0} ({1}). {2}", host != null ? host.StationName : string.Empty, sessionError.ErrorCode, sessionError.ErrorText)
                            });
                            activeRecordingWorkstationIds.Add(sessionError.WorkstationId);
                        }
                    }
                }

                // Store all errors starting now.
                PrxContext.Current.HttpContext.Session["NOTIFICATIONDATA"] = notifications;

                // The reply is "1" when any notification is pending and "0" otherwise.
                return GenerateJsonResult(Convert.ToInt32(notifications.Count > 0).ToString());
            }
            catch (Exception notificationException)
            {
                PrxLog.WriteWarning("ApplicationController::CheckNotifications.");
                PrxLog.WriteException(notificationException);

                return GenerateJsonResult(notificationException);
            }
        }

        /// <summary>
        /// Gets partial view of notifications.
        /// </summary>
        /// <returns>Partial view of notifications.</returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
        public ActionResult GetNotifications()
        {
            // Reading and clearing happen together, so each stored notification is shown once.
            SortListItemCollection notifications = (PrxContext.Current.HttpContext.Session["NOTIFICATIONDATA"] == null) ? new SortListItemCollection() : PrxContext.Current.HttpContext.Session["NOTIFICATIONDATA"] as SortListItemCollection;

            // Delete old errors.
            PrxContext.Current.HttpContext.Session["NOTIFICATIONDATA"] = null;

            return PartialView("~/Views/Controls/Base/Notifications.ascx", new Notifications { Items = notifications });
        }

        /// <summary>
        /// Gets partial View for LaunchMacMasterPopup
        /// </summary>
        /// <param name="wc">Web Console Url</param>
        /// <param name="downloaded">Has DMG been downloaded already</param>
        /// <param name="hKey">hKey</param>
        /// <param name="viewOnly">viewOnly</param>
        /// <returns>Partial View of LaunchMacMasterPopup</returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
        public ActionResult LaunchMacMasterPopup(string wc, bool downloaded, string hKey, string viewOnly)
        {
            // viewOnly must be an accepted boolean string; anything else gets 403.
            if (!StringIsTrueFalseOneOrZero(viewOnly))
            {
                return new HttpStatusCodeResult(HttpStatusCode.Forbidden, "Forbidden: improper query string");
            }

            // wc is decoded and given a trailing slash, with a warning when one was missing.
            wc = ProxyUtils.DecodeInput(wc);
            if (!wc.EndsWith("/"))
            {
                PrxLog.WriteWarning("ApplicationController::LaunchMacMasterPopup - wc {0} missing trailing slash, fixed", wc);
                wc = wc + "/";
            }

            this.ViewData["LinkToContinue"] = string.Empty;
            this.ViewData["DisplayNote1"] = "nodisplay";
            this.ViewData["DisplayNote2"] = "nodisplay";

            bool isAddressLocal = SiteManager.IsIPAddressLocal(XForwardedFor, RemoteAddress);
            // Not downloaded shows note 1 with the Mac package download link; downloaded shows
            // note 2 with a javascript link that calls the page function with the key and view
            // flag.
            if (!downloaded)
            {
                this.ViewData["DisplayNote1"] = string.Empty;
                this.ViewData["LinkToContinue"] = this.MacMasterDownloadUrl(isAddressLocal);
            }
            else
            {
                this.ViewData["DisplayNote2"] = string.Empty;
                // Key and view flag are JavaScript-encoded before being placed inside the
                // javascript: call.
                this.ViewData["LinkToContinue"] =
                    "javascript:ConnectFromMacMasterPopup(" +
                        Encoder.JavaScriptEncode(hKey) + "," +
                        Encoder.JavaScriptEncode(viewOnly) + ");";
            }

            return PartialView("~/Views/Controls/Popups/MacMasterLaunch.ascx");
        }

        /// <summary>
        /// Gets partial View for LaunchInsMasterPopup
        /// </summary>
        /// <param name="wc">Web Console Url</param>
        /// <param name="installed">Has DMG been installed already</param>
        /// <param name="isdefault">Default state of installation</param>
        /// <param name="hKey">hKey</param>
        /// <param name="viewOnly">viewOnly</param>
        /// <returns>Partial View of LaunchInsMasterPopup</returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
        public ActionResult LaunchInsMasterPopup(string wc, bool installed, bool isdefault, string hKey, string viewOnly)
        {
            if (!StringIsTrueFalseOneOrZero(viewOnly))
            {
                return new HttpStatusCodeResult(HttpStatusCode.Forbidden, "Forbidden: improper query string");
            }

            wc = ProxyUtils.DecodeInput(wc);
            if (!wc.EndsWith("/"))
            {
                PrxLog.WriteWarning("ApplicationController::LaunchInsMasterPopup - wc {0} missing trailing slash, fixed", wc);
                wc = wc + "/";
            }

            bool isAddressLocal = SiteManager.IsIPAddressLocal(XForwardedFor, RemoteAddress);
            // Same encoding as the Mac popup, with the quote flag passed explicitly; installed and
            // isdefault become "checked" values for the view's check boxes.
            this.ViewData["LinkToContinue"] =
                "javascript:ConnectFromInsMasterPopup(" +
                    Encoder.JavaScriptEncode(hKey, true) + "," +
                    Encoder.JavaScriptEncode(viewOnly, true) + ");";
            this.ViewData["ProxyProMasterInstalled"] = installed ? "checked" : "";
            this.ViewData["ProxyProMasterIsDefault"] = isdefault ? "checked" : "";
            return PartialView("~/Views/Controls/Popups/InsMasterLaunch.ascx");
        }

        /// <summary>
        /// Gets partial View for LaunchMacRecPlayerPopup
        /// </summary>
        /// <param name="wc">Web Console Url</param>
        /// <param name="downloaded">Has DMG been downloaded already</param>
        /// <param name="sKey">sKey</param>
        /// <returns>Partial View of LaunchMacRecPlayerPopup</returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
        public ActionResult LaunchMacRecPlayerPopup(string wc, bool downloaded, string sKey)
        {
            wc = ProxyUtils.DecodeInput(wc);
            if (!wc.EndsWith("/"))
            {
                PrxLog.WriteWarning("ApplicationController::LaunchMacRecPlayerPopup - wc {0} missing trailing slash, fixed", wc);
                wc = wc + "/";
            }

            this.ViewData["LinkToContinue"] = string.Empty;
            this.ViewData["DisplayNote1"] = "nodisplay";
            this.ViewData["DisplayNote2"] = "nodisplay";
            // Same two states as LaunchMacMasterPopup, ending in a playback call with the session
            // key instead of a connect call.
            if (!downloaded)
            {
                this.ViewData["DisplayNote1"] = string.Empty;
                this.ViewData["LinkToContinue"] = this.MacMasterDownloadUrl(SiteManager.IsIPAddressLocal(XForwardedFor, RemoteAddress));
            }
            else
            {
                this.ViewData["DisplayNote2"] = string.Empty;
                this.ViewData["LinkToContinue"] = "javascript:PlayRecFromMacMasterPopup(" + Encoder.JavaScriptEncode(sKey) + ");";
            }

            return PartialView("~/Views/Controls/Popups/MacMasterLaunch.ascx");
        }

        /// <summary>
        /// Gets partial View for LaunchInsRecPlayerPopup
        /// </summary>
        /// <param name="wc">Web Console Url</param>
        /// <param name="installed">Has DMG been installed already</param>
        /// <param name="isdefault">Default State of installation</param>
        /// <param name="sKey">sKey</param>
        /// <returns>Partial View of LaunchInsRecPlayerPopup</returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
        public ActionResult LaunchInsRecPlayerPopup(string wc, bool installed, bool isdefault, string sKey)
        {
            wc = ProxyUtils.DecodeInput(wc);
            if (!wc.EndsWith("/"))
            {
                PrxLog.WriteWarning("ApplicationController::LaunchInsRecPlayerPopup - wc {0} missing trailing slash, fixed", wc);
                wc = wc + "/";
            }
            this.ViewData["LinkToContinue"] = "javascript:PlayRecFromInsMasterPopup(" + Encoder.JavaScriptEncode(sKey) + ");";
            this.ViewData["ProxyProMasterInstalled"] = installed ? "checked" : "";
            this.ViewData["ProxyProMasterIsDefault"] = isdefault ? "checked" : "";
            return PartialView("~/Views/Controls/Popups/InsMasterLaunch.ascx");
        }
        #endregion

        #region "Protected Functions"

        /// <summary>
        /// Sets top level menu access.
        /// </summary>
        /// <returns>true if success; otherwise false.</returns>
        protected bool SetTopLevelAccess()
        {
            bool rVal = false;

            try
            {
                // CheckInitialization runs with its default query mode, so this never connects;
                // the disabled links are rebuilt only when it succeeds.
                rVal = CheckInitialization();
                if (rVal)
                {
                    // ClearDisabledNavLinks also creates the session list when absent, which
                    // AddDisabledNavLinks relies on. It keeps Section.Recordings and
                    // Section.Gateway entries from earlier requests and drops the rest.
                    ClearDisabledNavLinks();
                    // Administrative categories lose sections according to their permission
                    // properties, each of which reads GatewayAccess and the security manager.
                    if (this.ProxyUserCategory == UserCategoryEnum.SystemAdministrator || this.ProxyUserCategory == UserCategoryEnum.Limited || this.ProxyUserCategory == UserCategoryEnum.Administrator)
                    {
                        //Check if Administrator remove Hosts and Recordings
                        if (this.ProxyUserCategory == UserCategoryEnum.Administrator)
                        {
                            // The Administrator category never gets Hosts, Recordings or Accounts,
                            // whatever its permissions.
                            AddDisabledNavLinks("Section.Hosts");
                            AddDisabledNavLinks("Section.Recordings");
                            AddDisabledNavLinks("Section.Accounts");
                        }


                        // IOC restrictions that must always be taken out for IOC operation mode.
                        if (IsOperationModeHosted)
                        {
                            AddDisabledNavLinks("Section.AtAGlance");
                        }

                        if (this.DisplayConfigurationLink == false)
                        {
                            AddDisabledNavLinks("Section.Gateway");
                        }

                        if (this.DisplayActivityLink == false)
                        {
                            AddDisabledNavLinks("Section.Activity");
                        }

                        if (this.DisplayReportingLink == false)
                        {
                            AddDisabledNavLinks("Section.Analytics");
                        }

                        if (this.DisplayAccountsLink == false)
                        {
                            AddDisabledNavLinks("Section.Accounts");
                        }

                        if (this.DisplayAllActiveHosts == false)
                        {
                            AddDisabledNavLinks("Section.Activity.HostActivity");
                            AddDisabledNavLinks("Section.Activity.ReverseConnections");
                            AddDisabledNavLinks("Section.Activity.HostStatusUpdates");
                        }

                        if (DisplayAllActiveConcurrentUsers == false)
                        {
                            AddDisabledNavLinks("Section.Activity.AccountActivity");
                        }

                        if (this.DisplayLicenseSubMenu == false)
                        {
                            AddDisabledNavLinks("Section.Gateway.Licenses");
                        }

                        if (this.DisplayPollingSubMenu == false)
                        {
                            AddDisabledNavLinks("Section.Gateway.PollingRanges");
                        }
                    }
                    else if (this.ProxyUserCategory == UserCategoryEnum.AccountUser || this.ProxyUserCategory == UserCategoryEnum.LimitedSupervisor)
                    {
                        // AccountUser and LimitedSupervisor never get Gateway or Accounts;
                        // LimitedSupervisor also loses Hosts and Recordings.
                        if (this.ProxyUserCategory == UserCategoryEnum.LimitedSupervisor)
                        {
                            AddDisabledNavLinks("Section.Hosts");
                            AddDisabledNavLinks("Section.Recordings");
                        }

                        AddDisabledNavLinks("Section.Gateway");

                        AddDisabledNavLinks("Section.Accounts");

                        if (IsOperationModeHosted)
                        {
                            AddDisabledNavLinks("Section.AtAGlance");
                        }

                        AddDisabledNavLinks("Section.Accounts.GatewaySecurity");
                        AddDisabledNavLinks("Section.Accounts.GatewayIdentities");
                        AddDisabledNavLinks("Section.Accounts.IdentityPermissions");
                    }
                    else if ((int)this.ProxyUserCategory != -1)
                    {
                        // Any other known category, that is not -1, loses Activity, Analytics,
                        // Gateway, Accounts and Subscriptions.
                        AddDisabledNavLinks("Section.Activity");

                        AddDisabledNavLinks("Section.Analytics");

                        AddDisabledNavLinks("Section.Gateway");

                        AddDisabledNavLinks("Section.Accounts");

                        //Subscription plans should not visible to the End Users.
                        AddDisabledNavLinks("Section.Subscriptions");

                        // IOC restrictions that must always be taken out for IOC operation mode.
                        if (IsOperationModeHosted)
                        {
                            AddDisabledNavLinks("Section.AtAGlance");
                        }

                        if (this.ProxyUserCategory == UserCategoryEnum.HostProvisioning)
                        {
                            // HostProvisioning additionally loses AtAGlance and Recordings.
                            AddDisabledNavLinks("Section.AtAGlance");
                            AddDisabledNavLinks("Section.Recordings");
                        }
                    }

                    // Without recording support in the license the recording sections are hidden
                    // for every category; IsRecordingSupported throws until the license has been
                    // refreshed.
                    if (!IsRecordingSupported)
                    {
                        AddDisabledNavLinks("Section.Recordings");
                        AddDisabledNavLinks("Section.Analytics.RecordingsAudit");
                        AddDisabledNavLinks("Section.Activity.RecordingActivity");
                    }
                }
            }
            catch (Exception ex)
            {
                PrxLog.WriteWarning("ApplicationController::SetTopLevelAccess();");
                // Exceptions are logged and swallowed, InvalidSessionStartException from
                // CheckInitialization included. rVal keeps whatever CheckInitialization returned,
                // so a failure while building the list after a successful check still returns
                // true.
                if (ex is ProxyGatewayContextNullException)
                {
                    PrxLog.WriteError("Gateway context is null");
                }
                else
                {
                    PrxLog.WriteException(ex);
                }
            }

            return rVal;
        }

        /// <summary>
        /// Checks user access through role associated.
        /// </summary>
        /// <param name="actionLink">action link.</param>
        /// <returns>true if has access; otherwise false.</returns>
        protected bool CheckUserAccessByRole(string actionLink)
        {
            try
            {
                // Maps a navigation key to a category check, sometimes combined with a permission
                // property; keys not listed, unknown ones included, are allowed.
                switch (actionLink)
                {
                    case "Section.Activity.AccountActivity":
                        return ((this.ProxyUserCategory == UserCategoryEnum.SystemAdministrator || this.ProxyUserCategory == UserCategoryEnum.Administrator || this.ProxyUserCategory == UserCategoryEnum.Limited || this.ProxyUserCategory == UserCategoryEnum.LimitedSupervisor || this.ProxyUserCategory == UserCategoryEnum.AccountUser) && (this.DisplayAllActiveConcurrentUsers));

                    case "Section.Activity.Connections":
                    case "Section.Activity.HostActivity":
                    case "Section.Activity.RecordingActivity":
                    case "Section.Activity.HostStatusUpdates":
                    case "Section.Activity.ReverseConnections":
                        return ((this.ProxyUserCategory == UserCategoryEnum.SystemAdministrator || this.ProxyUserCategory == UserCategoryEnum.Administrator || this.ProxyUserCategory == UserCategoryEnum.Limited || this.ProxyUserCategory == UserCategoryEnum.AccountUser || this.ProxyUserCategory == UserCategoryEnum.LimitedSupervisor) && (this.DisplayAllActiveHosts));

                    case "Section.Gateway.PollingRanges":
                    case "Section.Gateway.GatewaySettings":
                    case "Section.Gateway.Network":
                    case "Section.Gateway.Licenses":
                    case "Section.Gateway.SystemInformation":
                        return (this.ProxyUserCategory == UserCategoryEnum.SystemAdministrator || this.ProxyUserCategory == UserCategoryEnum.Administrator || this.ProxyUserCategory == UserCategoryEnum.Limited);

                    case "Section.Analytics.ConnectionsAudit":
                    case "Section.Analytics.ServicesAudit":
                    case "Section.Analytics.RecordingsAudit":
                        return (this.ProxyUserCategory == UserCategoryEnum.SystemAdministrator || this.ProxyUserCategory == UserCategoryEnum.Administrator || this.ProxyUserCategory == UserCategoryEnum.Limited || this.ProxyUserCategory == UserCategoryEnum.AccountUser || this.ProxyUserCategory == UserCategoryEnum.LimitedSupervisor);
                    case "Section.Analytics.LicensesAudit":
                        return (this.ProxyUserCategory == UserCategoryEnum.SystemAdministrator || this.ProxyUserCategory == UserCategoryEnum.Administrator || this.ProxyUserCategory == UserCategoryEnum.Limited);

                    case "Section.Accounts.GatewaySecurity":
                    case "Section.Accounts.GatewayIdentities":
                    case "Section.Accounts.IdentityPermissions":
                        return (this.ProxyUserCategory == UserCategoryEnum.SystemAdministrator || this.ProxyUserCategory == UserCategoryEnum.Limited);

                    case "Section.Accounts.GatewayAccounts":
                        return (this.ProxyUserCategory == UserCategoryEnum.SystemAdministrator || this.ProxyUserCategory == UserCategoryEnum.Limited);

                    case "Section.Recordings":
                        // Recordings is refused only to HostProvisioning.
                        return (this.ProxyUserCategory != UserCategoryEnum.HostProvisioning);

                    case "Section.Hosts":
                        return (true);

                    case "Section.Subscriptions":
                        // Subscription sections need hosted mode and one of the five listed
                        // categories.
                        return (IsOperationModeHosted && (this.ProxyUserCategory == UserCategoryEnum.SystemAdministrator || this.ProxyUserCategory == UserCategoryEnum.Administrator || this.ProxyUserCategory == UserCategoryEnum.Limited || this.ProxyUserCategory == UserCategoryEnum.AccountUser || this.ProxyUserCategory == UserCategoryEnum.LimitedSupervisor));

                    case "Section.Subscriptions.HostedSubscriptions":
                        return (IsOperationModeHosted && (this.ProxyUserCategory == UserCategoryEnum.SystemAdministrator || this.ProxyUserCategory == UserCategoryEnum.Administrator || this.ProxyUserCategory == UserCategoryEnum.Limited || this.ProxyUserCategory == UserCategoryEnum.AccountUser || this.ProxyUserCategory == UserCategoryEnum.LimitedSupervisor));

                    case "Section.Subscriptions.SubscriptionAccounts":
                        return (IsOperationModeHosted && (this.ProxyUserCategory == UserCategoryEnum.SystemAdministrator || this.ProxyUserCategory == UserCategoryEnum.Administrator || this.ProxyUserCategory == UserCategoryEnum.Limited || this.ProxyUserCategory == UserCategoryEnum.AccountUser || this.ProxyUserCategory == UserCategoryEnum.LimitedSupervisor));

                    default:
                        return (true);
                }
            }
            catch (Exception ex)
            {
                PrxLog.WriteWarning("ApplicationController::CheckUserAccessByRole");
                PrxLog.WriteException(ex);
                // A failure, such as a missing gateway context inside a permission property,
                // denies access.
                return false;
            }
        }

        /// <summary>
        /// Checks if exception is sql exception or not.
        /// </summary>
        /// <param name="ex">the exception.</param>
        /// <returns>true if sql exception; otherwise false.</returns>
        protected bool IsSqlException(Exception ex)
        {
            // Compares full type names at up to three levels, the exception, its inner exception
            // and that one's inner exception, against the entity and both SQL client exception
            // types. A SqlException wrapped twice is found; one wrapped three times is not, and
            // null gives false.
            bool rVal = false;
            if (ex == null)
            {
                return rVal;
            }

            if (ex.InnerException == null)
            {
                rVal = ex.GetType().FullName.Equals("System.Data.EntityException") ||
                   ex.GetType().FullName.Equals("System.Data.SqlClient.SqlException") ||
                   ex.GetType().FullName.Equals("Microsoft.Data.SqlClient.SqlException");
            }
            else if (ex.InnerException.InnerException == null)
            {
                rVal = ex.GetType().FullName.Equals("System.Data.EntityException") ||
                   ex.GetType().FullName.Equals("System.Data.SqlClient.SqlException") ||
                   ex.GetType().FullName.Equals("Microsoft.Data.SqlClient.SqlException") ||
                   ex.InnerException.GetType().FullName.Equals("System.Data.EntityException") ||
                   ex.InnerException.GetType().FullName.Equals("System.Data.SqlClient.SqlException") ||
                   ex.InnerException.GetType().FullName.Equals("Microsoft.Data.SqlClient.SqlException");
            }
            else
            {
                rVal = ex.GetType().FullName.Equals("System.Data.EntityException") ||
                   ex.GetType().FullName.Equals("System.Data.SqlClient.SqlException") ||
                   ex.GetType().FullName.Equals("Microsoft.Data.SqlClient.SqlException") ||
                   ex.InnerException.GetType().FullName.Equals("System.Data.EntityException") ||
                   ex.InnerException.GetType().FullName.Equals("System.Data.SqlClient.SqlException") ||
                   ex.InnerException.GetType().FullName.Equals("Microsoft.Data.SqlClient.SqlException") ||
                   ex.InnerException.InnerException.GetType().FullName.Equals("System.Data.EntityException") ||
                   ex.InnerException.InnerException.GetType().FullName.Equals("System.Data.SqlClient.SqlException") ||
                   ex.InnerException.InnerException.GetType().FullName.Equals("Microsoft.Data.SqlClient.SqlException");
            }

            return rVal;
        }

        /// <summary>
        /// Checks if current host data based on this browser info linakable or not.
        /// </summary>
        /// <param name="clickOnceDeployment">output clickonce deployment source.</param>
        /// <returns>true if linkable; otherwise false.</returns>
        protected bool IsBrowserHostLinkable(out bool clickOnceDeployment)
        {
            bool rVal = false;
            clickOnceDeployment = false;
            try
            {
                // A missing BROWSERINFO makes the member read throw; that is logged and both
                // results stay false.
                var info = (BrowserInfo)PrxContext.Current.HttpContext.Session["BROWSERINFO"];
                clickOnceDeployment = info.BrowserHasClickOnceExtension;
                rVal = info.BrowserHasClickOnceExtension || info.MacOrMobileNativeMasterSupported;
            }
            catch (Exception ex)
            {
                PrxLog.WriteWarning("ApplicationController::IsBrowserHostLinkable");
                PrxLog.WriteException(ex);
            }

            return rVal;
        }

        /// <summary>
        /// Gets session directory searcher.
        /// </summary>
        /// <returns>session directory searcher.</returns>
        protected SessionDirectorySearcher GetSessionDirectorySearcher()
        {
            // Without a session the user is logged off and BrineLioException is thrown.
            if (PrxContext.Current.HttpContext.Session == null)
            {
                LogOffUser();
                throw new BrineLioException();
            }

            if (PrxContext.Current.HttpContext.Session["SESSIONDIRECTORYSEARCHER"] == null)
            {
                // One searcher per session, created on first use with IdentityManagerRoot.
                PrxContext.Current.HttpContext.Session["SESSIONDIRECTORYSEARCHER"] = new SessionDirectorySearcher(false, this.IdentityManagerRoot);
            }

            return (SessionDirectorySearcher)PrxContext.Current.HttpContext.Session["SESSIONDIRECTORYSEARCHER"];
        }

        /// <summary>
        /// Gets proxy account by account ID.
        /// </summary>
        /// <param name="accountId">account ID.</param>
        /// <returns>Proxy account.</returns>
        protected ProxyAccount GetProxyAccountById(string accountId)
        {
            if (PrxContext.Current.HttpContext.Session == null)
            {
                LogOffUser();
                throw new BrineLioException();
            }

            // Accounts are cached per session by id, so a later change to an account is not seen
            // while the session lasts.
            if (PrxContext.Current.HttpContext.Session["PROXYACCOUNTS"] == null)
            {
                PrxContext.Current.HttpContext.Session["PROXYACCOUNTS"] = new Dictionary<string, ProxyAccount>();
            }

            Dictionary<string, ProxyAccount> dictionay = (Dictionary<string, ProxyAccount>)PrxContext.Current.HttpContext.Session["PROXYACCOUNTS"];
            if (!dictionay.ContainsKey(accountId))
            {
                using (PrxAccountDataManager dm = new PrxAccountDataManager())
                {
                    // First throws InvalidOperationException when the lookup returns no account,
                    // and nothing is cached in that case.
                    dictionay.Add(accountId, dm.GetAccount(null, accountId, null, null).First());
                }
            }

            return dictionay[accountId];
        }

        /// <summary>
        /// Parses unique ID.
        /// </summary>
        /// <param name="uniqueId">unique ID.</param>
        /// <returns>pasred unique ID.</returns>
        protected string ParseUniqueId(string uniqueId)
        {
            // Returns the second pipe-separated part: "a|b|c" gives "b" and "x" is returned
            // unchanged; a null argument throws.
            if (uniqueId.Contains("|"))
            {
                return (uniqueId.Split('|')[1]);
            }
            else
            {
                return uniqueId;
            }
        }

        /// <summary>
        /// Gets browser locale.
        /// </summary>
        /// <returns>user browser locale.</returns>
        internal string BrowserLocale()
        {
            // The first Accept-Language entry is cached in the session with any quality suffix
            // removed, so "en-US;q=0.8" becomes "en-US". Null is returned when neither the session
            // nor the request supplies one.
            object userLocale = PrxContext.Current.HttpContext.Session["BROWSERLOCALE"];
            if (userLocale == null && PrxContext.Current.HttpContext.Request != null && PrxContext.Current.HttpContext.Request.UserLanguages != null
                && PrxContext.Current.HttpContext.Request.UserLanguages.Length > 0)
            {
                string rawLanguage = PrxContext.Current.HttpContext.Request.UserLanguages.First();
                PrxContext.Current.HttpContext.Session["BROWSERLOCALE"] = rawLanguage.IndexOf(';') != -1 ? rawLanguage.Substring(0, rawLanguage.IndexOf(';')) : rawLanguage;
                userLocale = PrxContext.Current.HttpContext.Session["BROWSERLOCALE"];
            }

            return (userLocale != null) ? (string)userLocale : null;
        }

        /// <summary>
        /// Gets user date time format.
        /// </summary>
        /// <returns>user date time format.</returns>
        public string UserDateTimeFormat
        {
            get
            {
                // Built once per session from the browser locale or, without one, the thread
                // culture, as short date plus long time; en-US gives "M/d/yyyy h:mm:ss tt". An
                // unrecognized locale makes the CultureInfo constructor throw
                // CultureNotFoundException.
                if (string.IsNullOrEmpty((string)PrxContext.Current.HttpContext.Session["USERDATETIMEFORMAT"]))
                {
                    CultureInfo cultureUserInfo = null;
                    if (!String.IsNullOrEmpty(this.BrowserLocale()))
                    {
                        cultureUserInfo = new CultureInfo(this.BrowserLocale(), false);
                        PrxLog.WriteInfo("Selecting User Language based on http headers => {0}", BrowserLocale());
                    }
                    else
                    {
                        cultureUserInfo = Thread.CurrentThread.CurrentCulture;
                        PrxLog.WriteInfo("Selecting User Language based on Current Thread CurrentCulture");
                    }

                    PrxContext.Current.HttpContext.Session["USERDATETIMEFORMAT"] = cultureUserInfo.DateTimeFormat.ShortDatePattern + " " + cultureUserInfo.DateTimeFormat.LongTimePattern;
                    PrxLog.WriteInfo("DateTimeFormat based on user languge is {0}", cultureUserInfo.DateTimeFormat.ShortDatePattern + " " + cultureUserInfo.DateTimeFormat.LongTimePattern);
                }

                return (string)PrxContext.Current.HttpContext.Session["USERDATETIMEFORMAT"];
            }
        }

        /// <summary>
        /// Gets calendar date time format.
        /// </summary>
        /// <returns>calendar date time format.</returns>
        public string CalendarDateTimeFormat
        {
            get
            {
                // Not cached: the culture is rebuilt and the pattern logged on every read; en-US
                // gives "M/d/yyyy h:mm tt".
                CultureInfo cultureUserInfo = (!String.IsNullOrEmpty(this.BrowserLocale())) ? new CultureInfo(this.BrowserLocale(), false) : Thread.CurrentThread.CurrentCulture;
                PrxLog.WriteInfo("CalendarDateTimeFormat based on user languge is {0}", cultureUserInfo.DateTimeFormat.ShortDatePattern + " " + cultureUserInfo.DateTimeFormat.ShortTimePattern);
                return cultureUserInfo.DateTimeFormat.ShortDatePattern + " " + cultureUserInfo.DateTimeFormat.ShortTimePattern;
            }
        }

        /// <summary>
        /// Gets calendar time format.
        /// </summary>
        /// <returns>calendar time format.</returns>
        public string CalendarTimeFormat
        {
            get
            {
                // Short time pattern only; en-US gives "h:mm tt".
                CultureInfo cultureUserInfo = (!String.IsNullOrEmpty(this.BrowserLocale())) ? new CultureInfo(this.BrowserLocale(), false) : Thread.CurrentThread.CurrentCulture;
                PrxLog.WriteInfo("CalendarTimeFormat based on user languge is {0}", cultureUserInfo.DateTimeFormat.ShortTimePattern);
                return cultureUserInfo.DateTimeFormat.ShortTimePattern;
            }
        }

        /// <summary>
        /// Clears list of disabled nivigation links.
        /// </summary>
        protected void ClearDisabledNavLinks()
        {
            // Creates the session list if absent, then keeps only Section.Recordings and
            // Section.Gateway entries. The same list object is cleared and refilled, so the
            // session keeps that instance.
            object items = PrxContext.Current.HttpContext.Session["DISABLEDNAVIGATIONLINKS"];
            if (items == null)
            {
                PrxContext.Current.HttpContext.Session["DISABLEDNAVIGATIONLINKS"] = new List<string>();
            }

            var disabledLinksSection = (List<string>)PrxContext.Current.HttpContext.Session["DISABLEDNAVIGATIONLINKS"];
            if (disabledLinksSection.Count > 0)
            {
                var enabledRecordings = new List<string>();
                foreach (string link in disabledLinksSection)
                {
                    if (link.Equals("Section.Recordings") || link.Equals("Section.Gateway"))
                    {
                        enabledRecordings.Add(link);
                    }
                }

                disabledLinksSection.Clear();
                if (enabledRecordings.Count > 0)
                {
                    disabledLinksSection.AddRange(enabledRecordings);
                }

                PrxContext.Current.HttpContext.Session["DISABLEDNAVIGATIONLINKS"] = disabledLinksSection;
            }
        }

        /// <summary>
        /// Adds an entry of disabled navigation link.
        /// </summary>
        /// <param name="actionLink">link action.</param>
        protected void AddDisabledNavLinks(string actionLink)
        {
            // Requires the list created by ClearDisabledNavLinks; with a session but no list the
            // cast yields null and Contains throws. A link already present is not added twice.
            if (PrxContext.Current.HttpContext.Session == null)
            {
                LogOffUser();
                return;
            }

            var disabledLinksSection = (List<string>)PrxContext.Current.HttpContext.Session["DISABLEDNAVIGATIONLINKS"];
            if (!disabledLinksSection.Contains(actionLink))
            {
                disabledLinksSection.Add(actionLink);
                PrxContext.Current.HttpContext.Session["DISABLEDNAVIGATIONLINKS"] = disabledLinksSection;
            }
        }

        /// <summary>
        /// Checks if given navigation link is disabled or not.
        /// </summary>
        /// <param name="actionLink">navigation link.</param>
        /// <returns>true/false accordingly.</returns>
        protected bool IsNavLinkDisabled(string actionLink)
        {
            try
            {
                // Returns true when the link is not in the disabled list, and false after logging
                // off when there is no session; MainMenu stores the result as IsEnabled.
                if (PrxContext.Current.HttpContext.Session == null)
                {
                    LogOffUser();
                    return false;
                }

                return (!((List<string>)PrxContext.Current.HttpContext.Session["DISABLEDNAVIGATIONLINKS"]).Contains(actionLink));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Generates content result by exception.
        /// </summary>
        /// <param name="ex">exception.</param>
        /// <returns>content result.</returns>
        protected ContentResult GenerateContentResult(Exception ex)
        {
            return GenerateContentResult(ExtractExceptionString(ex));
        }

        /// <summary>
        /// Generates content result by message.
        /// </summary>
        /// <param name="message">message.</param>
        /// <returns>content result.</returns>
        protected ContentResult GenerateContentResult(string message)
        {
            // The content type is the bare string "text", with UTF-8 encoding.
            return Content(message, "text", Encoding.UTF8);
        }

        /// <summary>
        /// Generates content result with logoff notation.
        /// </summary>
        /// <param name="message">message.</param>
        /// <returns>content result.</returns>
        protected ContentResult GenerateContentResultLogoff(string message)
        {
            // Prefixes such as "logoff", "updlogoff" and "error" are prepended with no separator:
            // "logoff" plus "Session ended" gives "logoffSession ended".
            return GenerateContentResult("logoff" + message);
        }

        /// <summary>
        /// Generates content result for logoff update.
        /// </summary>
        /// <param name="message">message.</param>
        /// <returns>content result.</returns>
        protected ContentResult GenerateContentResultLogoffUpdate(string message)
        {
            return GenerateContentResult("updlogoff" + message);
        }

        /// <summary>
        /// Generates content result for exception.
        /// </summary>
        /// <param name="ex">exception.</param>
        /// <returns>content result.</returns>
        protected ContentResult GenerateContentResultError(Exception ex)
        {
            return GenerateContentResult("error" + ExtractExceptionString(ex));
        }

        /// <summary>
        /// Generates content result for message.
        /// </summary>
        /// <param name="message">message.</param>
        /// <returns>content result.</returns>
        protected ContentResult GenerateContentResultError(string message)
        {
            return GenerateContentResult("error" + message);
        }

        /// <summary>
        /// File result.
        /// </summary>
        /// <returns>file result.</returns>
        protected FileResult GenerateEmptyFileResult()
        {
            // Produces a text/plain download named file.txt; disposing the writer would close the
            // memory stream that the result reads from.
            var memory = new MemoryStream();
            var writer = new StreamWriter(memory);
            var result = new FileStreamResult(memory, "text/plain")
            {
                FileDownloadName = "file.txt"
            };

            writer.WriteLine("");
            memory.Position = 0;
            writer.Flush();
            memory.Flush();
            return result;
        }

        /// <summary>
        /// Json controller result with empty text.
        /// </summary>
        /// <returns>json controller result.</returns>
        protected JsonResult JsonEmptyResult()
        {
            // An empty message with status "ok".
            return GenerateJsonResult(JSONStatus.OK, string.Empty);
        }

        /// <summary>
        /// Json controller result from list of errors.
        /// </summary>
        /// <param name="errors">list of errors.</param>
        /// <returns>json controller result.</returns>
        protected JsonResult GenerateJsonResult(HashSet<String> errors)
        {
            bool addextraMessages = false;
            // No errors gives the empty OK reply, one gives an error reply with that text, and
            // several are joined with the separator string and flagged with secondparam 1.
            if (errors.Count == 0)
            {
                return this.JsonEmptyResult();
            }
            else if (errors.Count == 1)
            {
                return this.GenerateJsonResult(JSONStatus.Error, errors.First());
            }
            else
            {
                // multiple errors
                StringBuilder errorAggregate = new StringBuilder();
                foreach (var error in errors)
                {
                    if (errorAggregate.Length > 0)
                    {
                        // The separator goes only between entries, so errors A and B give A, the
                        // separator, then B.
                        errorAggregate.Append("%3C%42%52%2F%3E %3C%42%52%2F%3E");
                    }

                    errorAggregate.Append(error);
                    addextraMessages = true;
                }

                return this.GenerateJsonResult(JSONStatus.Error, errorAggregate.ToString(), addextraMessages);
            }
        }

        /// <summary>
        /// Json controller result containing file path.
        /// </summary>
        /// <param name="filePath">file path.</param>
        /// <returns>json controller result.</returns>
        protected JsonResult GenerateJsonFilePathResult(string filePath)
        {
            // Same shape as the other replies, with the file path as firstparam.
            return new JsonResult
            {
                JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                Data = new
                {
                    status = JsonStatus(JSONStatus.OK),
                    firstparam = filePath
                }
            };
        }

        /// <summary>
        /// Json controller result containing message.
        /// </summary>
        /// <param name="message">the message.</param>
        /// <returns>json controller result.</returns>
        protected JsonResult GenerateJsonResult(string message)
        {
            return this.GenerateJsonResult(JSONStatus.OK, message);
        }

        /// <summary>
        /// Json controller result containing exception.
        /// </summary>
        /// <param name="ex">exception.</param>
        /// <returns>json controller result.</returns>
        protected JsonResult GenerateJsonResult(Exception ex)
        {
            // lineBreak comes back true only for ProxySDKException, whose text includes an error
            // code part; the reply then carries secondparam 1.
            bool lineBreak = false;
            var errorMessage = this.ExtractExceptionString(ex, out lineBreak);
            return this.GenerateJsonResult(JSONStatus.Error, errorMessage, lineBreak);
        }

        /// <summary>
        /// Json controller result containing error message.
        /// </summary>
        /// <param name="message">the message.</param>
        /// <returns>json controller result.</returns>
        protected JsonResult GenerateJsonResultError(string message)
        {
            return this.GenerateJsonResult(JSONStatus.Error, message);
        }

        /// <summary>
        /// Json controller result containing warning message.
        /// </summary>
        /// <param name="message">the message.</param>
        /// <returns>json controller result.</returns>
        protected JsonResult GenerateJsonResultWarning(string message)
        {
            return this.GenerateJsonResult(JSONStatus.Warning, message);
        }

        /// <summary>
        /// Json controller result containing logoff message.
        /// </summary>
        /// <param name="message">the message.</param>
        /// <returns>json controller result.</returns>
        protected JsonResult GenerateJsonResultLogoff(string message)
        {
            return this.GenerateJsonResult(JSONStatus.LogOff, message);
        }

        /// <summary>
        /// Json controller result containing exception.
        /// </summary>
        /// <param name="ex">exception.</param>
        /// <returns>json controller result.</returns>
        protected JsonResult GenerateJsonResultError(Exception ex)
        {
            // Wraps "error" plus the extracted text in a reply with status "ok", unlike
            // GenerateJsonResult(Exception), which uses status "error".
            return this.GenerateJsonResult("error" + this.ExtractExceptionString(ex));
        }

        /// <summary>
        /// Json controller result containing JSON status.
        /// </summary>
        /// <param name="status">status.</param>
        /// <param name="message">message.</param>
        /// <returns>json controller result.</returns>
        private JsonResult GenerateJsonResult(JSONStatus status, string message)
        {
            // Every JSON reply has status and firstparam; AllowGet is required because many of
            // these actions answer GET requests.
            return new JsonResult
            {
                JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                Data = new
                {
                    status = JsonStatus(status),
                    firstparam = message
                }
            };
        }

        /// <summary>
        /// Json controller result containing JSON status with extra message.
        /// </summary>
        /// <param name="status">status.</param>
        /// <param name="message">message.</param>
        /// <param name="lineBreak">true if has line break.</param>
        /// <returns>json controller result.</returns>
        private JsonResult GenerateJsonResult(JSONStatus status, string message, bool lineBreak)
        {
            if (lineBreak)
            {
                // secondparam appears only when lineBreak is true.
                return new JsonResult
                {
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                    Data = new
                    {
                        status = JsonStatus(status),
                        firstparam = message,
                        secondparam = 1
                    }
                };
            }
            else
            {
                return this.GenerateJsonResult(status, message);
            }
        }

        /// <summary>
        /// Json status.
        /// </summary>
        /// <param name="status">Json status.</param>
        /// <returns>the string status.</returns>
        protected string JsonStatus(JSONStatus status)
        {
            // Maps the enum to the status string in the reply: LogOff becomes "fatal",
            // LogOffRedirect "fatalredirect", and any unlisted value "ok".
            switch (status)
            {
                case JSONStatus.OK:
                    return "ok";
                case JSONStatus.Error:
                    return "error";
                case JSONStatus.LogOff:
                    return "fatal";
                case JSONStatus.LogOffRedirect:
                    return "fatalredirect";
                case JSONStatus.Warning:
                    return "warning";
                default:
                    return "ok";
            }
        }

        /// <summary>
        /// Extracts message from exception.
        /// </summary>
        /// <param name="ex">exception.</param>
        /// <returns>extracted message.</returns>
        protected string ExtractExceptionString(Exception ex)
        {
            bool lineBreak = false;
            return this.ExtractExceptionString(ex, out lineBreak);
        }

        /// <summary>
        /// Extracts message from exception.
        /// </summary>
        /// <param name="ex">exception.</param>
        /// <param name="lineBreak">true if has line break.</param>
        /// <returns>extracted message.</returns>
        protected string ExtractExceptionString(Exception ex, out bool lineBreak)
        {
            lineBreak = false;
            StringBuilder errorMessage = new StringBuilder();
            // For SDK exceptions the text is PrxErrorInfo, unless that equals "Unknown error", in
            // which case the inner message, or the exception's own message when there is no inner
            // one, is used; a leading space is always added.
            if (ex is ProxySDKException)
            {
                errorMessage.Append((((ProxySDKException)ex).PrxErrorInfo.Equals("Unknown error") && ex.InnerException != null) ?
                    " " + ex.InnerException.Message :
                        (((ProxySDKException)ex).PrxErrorInfo.Equals("Unknown error") && ex.InnerException == null) ?
                        " " + ex.Message :
                            " " + ((ProxySDKException)ex).PrxErrorInfo);

                try
                {
                    // The code is appended after the separator string in uppercase hex, so a
                    // PrxHResult of 255 gives "0xFF". If that formatting throws, the plain decimal
                    // form is used instead.
                    errorMessage.Append(" %3C%42%52%2F%3E Error Code: 0x" + ((ProxySDKException)ex).PrxHResult.ToString("x").ToUpper());
                    lineBreak = true;
                }
                catch (Exception)
                {
                    errorMessage.Append(" %3C%42%52%2F%3E Error Code: " + ((ProxySDKException)ex).PrxHResult.ToString().ToUpper());
                    lineBreak = true;
                }
            }
            else if (ex is BrineLioException)
            {
                // BrineLioException messages are shown as written, so their text reaches the user.
                errorMessage.Append(ex.Message);
            }
            else if (ex is ProxyConnectionUrlException)
            {
                // Connection URL errors put the message into CONNECTIONURLERROR's {0} slot.
                errorMessage.Append(string.Format(CONNECTIONURLERROR, ex.Message));
            }
            else
            {
                // Any other exception's text is replaced by one of two generic messages, chosen by
                // IsSqlException.
                errorMessage.Append(this.IsSqlException(ex) ? DBCONNECTIONERROR : UNEXPECTEDERROR);
            }

            return errorMessage.ToString();
        }
        #endregion

        #region HTML Input Validation
        /// <summary>
        /// Validates int value string values.
        /// </summary>
        /// <param name="inputValue">the value.</param>
        /// <param name="minValue">Minimum value.</param>
        /// <param name="maxValue">Maximum value.</param>
        /// <returns>true if valid; otherwise false.</returns>
        protected bool ValidateIntValue(string inputValue, int minValue, int maxValue)
        {
            bool valid = false;
            // Null, empty, non-numeric or beyond-int input is invalid, and bounds are inclusive:
            // "10" with range 1 to 10 is valid, "11" is not.
            if (string.IsNullOrEmpty(inputValue) == false)
            {
                int value = 1;
                if (int.TryParse(inputValue, out value))
                {
                    if (value >= minValue && value <= maxValue)
                    {
                        valid = true;
                    }
                }
            }

            return valid;
        }

        /// <summary>
        /// Validates Windows SID.
        /// </summary>
        /// <param name="inputValue">SID.</param>
        /// <returns>true if valid SID; otherwise false.</returns>
        protected bool ValidateWindowsSID(string inputValue)
        {
            try
            {
                // Any failure to parse the SID string, null included, returns false; the object is
                // created only to test parsing.
                SecurityIdentifier sid = new SecurityIdentifier(inputValue);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        #region Session Objects
        /// <summary>
        /// Gets current gateway context object from session.
        /// </summary>
        protected GatewayContext GatewayContext
        {
            get
            {
                // Throws ProxyGatewayContextNullException with the session id whenever the context
                // is missing, whether or not a session exists; CheckInitialization relies on this
                // to detect a lost context.
                GatewayContext retval = PrxContext.Current.HttpContext.Session == null ? null : (GatewayContext)PrxContext.Current.HttpContext.Session["GATEWAYCONTEXT"];
                if (retval == null)
                {
                    throw new ProxyGatewayContextNullException(string.Format("GatewayContext==NULL in SessionID={0}", Session?.SessionID));
                }

                return retval;
            }
        }

        /// <summary>
        /// Gets current gateway context object from session.
        /// </summary>
        protected GatewayContext GatewayContextNoThrow
        {
            get
            {
                // Returns null instead of throwing when there is no session or no context.
                return (PrxContext.Current.HttpContext.Session != null) ? ((GatewayContext)PrxContext.Current.HttpContext.Session["GATEWAYCONTEXT"]) : null;
            }
        }

        /// <summary>
        /// Gets current host context object from session.
        /// </summary>
        protected HostContext HostContext
        {
            get
            {
                // Null when there is no session or no host context stored.
                return ((PrxContext.Current.HttpContext.Session != null) && (PrxContext.Current.HttpContext.Session["HOSTCONTEXT"] != null)) ? ((HostContext)PrxContext.Current.HttpContext.Session["HOSTCONTEXT"]) : null;
            }
        }

        /// <summary>
        /// Gets gateway access mode object from session.
        /// </summary>
        protected GatewayAccessPermission GatewayAccess
        {
            get
            {
                try
                {
                    // Gateway permissions are fetched once per session and cached; a
                    // ProxySecurityException logs the user off and returns null.
                    if (PrxContext.Current.HttpContext.Session["GATEWAYACCESS"] == null)
                    {
                        PrxContext.Current.HttpContext.Session["GATEWAYACCESS"] = GatewayContext.SecurityManager.GetGatewayPermission(this.AccountName, this.AccountId, (int)this.ProxyUserCategory, this.ProxyTokenId, this.ProxyIdentityId);
                    }

                    return (GatewayAccessPermission)PrxContext.Current.HttpContext.Session["GATEWAYACCESS"];
                }
                catch (ProxySecurityException)
                {
                    this.LogOffUser();
                    return null;
                }
            }
        }

        /// <summary>
        /// Extracts Edit Permissions.
        /// </summary>
        /// <returns>true if user has permission to edit; otherwise false.</returns>
        protected bool ExtractEditPermissions()
        {
            var permissions = GatewayAccess;
            // Edit rights mean WRITE_DAC is granted on any one of the data, setting or operation
            // maximum access values.
            return (GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, permissions.DataMaxAccess)
            || GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, permissions.SettingMaxAccess)
            || GatewayContext.SecurityManager.CheckPermission(WRITE_DAC, permissions.OperationMaxAccess));
        }
        #endregion

        #region Permissions

        /// <summary>
        /// Gets if user has granted permission to display hosts or not.
        /// </summary>
        protected bool DisplayHostsLink
        {
            // Also requires at least one user group, which may trigger a repository count on first
            // use.
            get { return this.ProxyUserCategory != UserCategoryEnum.Administrator && this.ProxyUserCategory != UserCategoryEnum.LimitedSupervisor && UserGroupsCountForLoggedInUser() > 0; }
        }

        /// <summary>
        /// Gets if user has granted permission to access reports or not.
        /// </summary>
        protected bool DisplayReportingLink
        {
            get
            {
                // Three categories are excluded, then a permission check on the data access value
                // decides.
                return (this.ProxyUserCategory != UserCategoryEnum.AccountProvisioner && this.ProxyUserCategory != UserCategoryEnum.StandardUser && this.ProxyUserCategory != UserCategoryEnum.HostProvisioning && GatewayContext.SecurityManager.CheckPermission(4096, this.GatewayAccess.DataMaxAccess));
            }
        }

        /// <summary>
        /// Gets if user has granted permission to access configuration or not.
        /// </summary>
        protected bool DisplayConfigurationLink
        {
            get
            {
                // Any visible gateway submenu makes the configuration section visible;
                // DisplayIntegritySubMenu always returns false, so it never adds to this.
                return this.DisplaySettingsSubMenu || this.DisplayNetworkSubMenu || this.DisplayLicenseSubMenu || this.DisplayPollingSubMenu || this.DisplaySysInfoSubMenu || this.DisplayIntegritySubMenu;
            }
        }

        /// <summary>
        /// Gets if user has granted permission to access activities or not.
        /// </summary>
        protected bool DisplayActivityLink
        {
            get
            {
                // Visible when any of the four activity-related permissions is granted.
                return this.DisplayAllActiveConcurrentUsers || this.DisplayAllActiveMasters || this.DisplayAllActiveHosts || this.DisplayHostActivitySubMenu;
            }
        }

        /// <summary>
        /// Gets if user has granted permission to display Security sub menu.
        /// </summary>
        protected bool DisplaySecuritySubMenu
        {
            get
            {
                GatewayAccessPermission access = this.GatewayAccess;
                // The security submenu needs SystemAdministrator or Limited and READ_DAC on any
                // one of the three access values.
                return (
                    (this.ProxyUserCategory == UserCategoryEnum.SystemAdministrator || this.ProxyUserCategory == UserCategoryEnum.Limited) &&
                       (
                           (GatewayContext.SecurityManager.CheckPermission(READ_DAC, access.DataMaxAccess)) ||
                           (GatewayContext.SecurityManager.CheckPermission(READ_DAC, access.SettingMaxAccess)) ||
                           (GatewayContext.SecurityManager.CheckPermission(READ_DAC, access.OperationMaxAccess))
                       )
                   );
            }
        }

        /// <summary>
        /// Gets if user has granted permission to display settings sub menu or not.
        /// </summary>
        protected bool DisplaySettingsSubMenu
        {
            get
            {
                GatewayAccessPermission access = this.GatewayAccess;
                // True when any one of the listed masks passes on the setting access value.
                return (
                    (GatewayContext.SecurityManager.CheckPermission(1, access.SettingMaxAccess)) ||
                    (GatewayContext.SecurityManager.CheckPermission(64, access.SettingMaxAccess)) ||
                    (GatewayContext.SecurityManager.CheckPermission(256, access.SettingMaxAccess)) ||
                    (GatewayContext.SecurityManager.CheckPermission(1024, access.SettingMaxAccess)) ||
                    (GatewayContext.SecurityManager.CheckPermission(4096, access.SettingMaxAccess)) ||
                    (GatewayContext.SecurityManager.CheckPermission(16384, access.SettingMaxAccess)) ||
                    (GatewayContext.SecurityManager.CheckPermission(16777216, access.SettingMaxAccess)) ||
                    (GatewayContext.SecurityManager.CheckPermission(67108864, access.SettingMaxAccess))
                );
            }
        }

        /// <summary>
        /// Gets if user has granted permission to display network sub menu or not.
        /// </summary>
        protected bool DisplayNetworkSubMenu
        {
            get
            {
                GatewayAccessPermission access = this.GatewayAccess;
                return (
                        (GatewayContext.SecurityManager.CheckPermission(1, access.SettingMaxAccess)) ||
                        (GatewayContext.SecurityManager.CheckPermission(67108864, access.SettingMaxAccess)));
            }
        }

        /// <summary>
        /// Gets if user has granted permission to view PIM settings or not.
        /// </summary>
        protected bool ViewPIMSettingsPermission
        {
            get
            {
                var access = this.GatewayAccess;
                return (GatewayContext.SecurityManager.CheckPermission(1073741824, access.SettingMaxAccess));
            }
        }

        /// <summary>
        /// Gets if user has granted permission to display license sub menu or not.
        /// </summary>
        protected bool DisplayLicenseSubMenu
        {
            get { return this.ProxyUserCategory != UserCategoryEnum.AccountProvisioner && this.ProxyUserCategory != UserCategoryEnum.HostProvisioning && GatewayContext.SecurityManager.CheckPermission(4, this.GatewayAccess.SettingMaxAccess); }
        }

        /// <summary>
        /// Gets if user has granted permission to display polling sub menu or not.
        /// </summary>
        protected bool DisplayPollingSubMenu
        {
            get { return (GatewayContext.SecurityManager.CheckPermission(16, this.GatewayAccess.SettingMaxAccess)); }
        }

        /// <summary>
        /// Gets if user has granted permission to display sys info sub menu or not.
        /// </summary>
        protected bool DisplaySysInfoSubMenu
        {
            get { return GatewayContext.SecurityManager.CheckPermission(8, this.GatewayAccess.OperationMaxAccess); }
        }

        /// <summary>
        /// Gets if user has granted permission to display host trigger rules or not.
        /// </summary>
        protected bool DisplayGatewayTriggerRules
        {
            get { return GatewayContext.SecurityManager.CheckPermission(256, this.GatewayAccess.SettingMaxAccess); }
        }

        /// <summary>
        /// Gets if user has granted permission to display integrity sub menu or not.
        /// </summary>
        protected bool DisplayIntegritySubMenu
        {
            get { return false; }
        }

        /// <summary>
        /// Gets if user has granted permission to display hosted subscription sub menu or not.
        /// </summary>
        protected bool DisplayHostedSubscriptionsSubMenu
        {
            get
            {
                // Hosted mode plus one of five categories; DisplaySubscriptionAccountsSubMenu
                // applies the same rule.
                return (IsOperationModeHosted && (this.ProxyUserCategory == UserCategoryEnum.SystemAdministrator || this.ProxyUserCategory == UserCategoryEnum.Limited
                    || this.ProxyUserCategory == UserCategoryEnum.Administrator || this.ProxyUserCategory == UserCategoryEnum.AccountUser
                    || this.ProxyUserCategory == UserCategoryEnum.LimitedSupervisor));
            }
        }

        /// <summary>
        /// Gets if user has granted permission to display subscription account sub menu or not.
        /// </summary>
        protected bool DisplaySubscriptionAccountsSubMenu
        {
            get
            {
                return (IsOperationModeHosted && (this.ProxyUserCategory == UserCategoryEnum.SystemAdministrator || this.ProxyUserCategory == UserCategoryEnum.Limited
                    || this.ProxyUserCategory == UserCategoryEnum.Administrator || this.ProxyUserCategory == UserCategoryEnum.AccountUser
                    || this.ProxyUserCategory == UserCategoryEnum.LimitedSupervisor));
            }
        }

        /// <summary>
        /// Gets if user has granted permission to display all client connections or not.
        /// </summary>
        protected bool DisplayAllClientConnections
        {
            get
            {
                return GatewayContext.SecurityManager.CheckPermission(2, this.GatewayAccess.DataMaxAccess);
            }
        }

        /// <summary>
        /// Gets if user has granted permission to display all active recording or not.
        /// </summary>
        protected bool DisplayAllActiveRecording
        {
            get
            {
                return GatewayContext.SecurityManager.CheckPermission(8, this.GatewayAccess.DataMaxAccess);
            }
        }

        /// <summary>
        /// Gets if user has granted permission to display all active masters or not.
        /// </summary>
        protected bool DisplayAllActiveMasters
        {
            get
            {
                return GatewayContext.SecurityManager.CheckPermission(32, this.GatewayAccess.DataMaxAccess);
            }
        }

        /// <summary>
        /// Gets if user has granted permission to display all master connections or not.
        /// </summary>
        protected bool DisplayAllMasterConnections
        {
            get
            {
                // Uses the same mask and access value as DisplayAllActiveMasters, so the two
                // always agree.
                return GatewayContext.SecurityManager.CheckPermission(32, this.GatewayAccess.DataMaxAccess);
            }
        }

        /// <summary>
        /// Gets if user has granted permission to display all active hosts or not.
        /// </summary>
        protected bool DisplayAllActiveHosts
        {
            get
            {
                return GatewayContext.SecurityManager.CheckPermission(256, this.GatewayAccess.DataMaxAccess);
            }
        }

        /// <summary>
        /// Gets if user has granted permission to display all active concurrent users or not.
        /// </summary>
        protected bool DisplayAllActiveConcurrentUsers
        {
            get
            {
                return GatewayContext.SecurityManager.CheckPermission(8192, this.GatewayAccess.DataMaxAccess);
            }
        }

        /// <summary>
        /// Gets if user has granted permission to display host activity sub menu or not.
        /// </summary>
        protected bool DisplayHostActivitySubMenu
        {
            get
            {
                return GatewayContext.SecurityManager.CheckPermission(256, this.GatewayAccess.DataMaxAccess);
            }
        }

        /// <summary>
        /// Gets if user has granted permission to display concurrent users sub menu or not.
        /// </summary>
        protected bool DisplayActiveConcurrentUsers
        {
            get { return (GatewayContext.SecurityManager.CheckPermission(8192, this.GatewayAccess.DataMaxAccess)); }
        }

        /// <summary>
        /// Gets if user has granted permission to display all recordings or not.
        /// </summary>
        protected bool DisplayAllRecording
        {
            get
            {
                return GatewayContext.SecurityManager.CheckPermission(8, this.GatewayAccess.DataMaxAccess);
            }
        }

        /// <summary>
        /// Gets if user has granted permission to display account sub menu or not.
        /// </summary>
        protected bool DisplayAccountsLink
        {
            // Visible when any of the account, identity or security submenus is.
            get { return this.DisplayAccountSubMenu || this.DisplayIdentitySubMenu || this.DisplaySecuritySubMenu; }
        }

        /// <summary>
        /// Gets if user has granted permission to display account sub menu or not.
        /// </summary>
        protected bool DisplayAccountSubMenu
        {
            // AccountUser and LimitedSupervisor never get the account submenu; other categories
            // depend on the permission check.
            get { return (this.ProxyUserCategory == UserCategoryEnum.AccountUser || this.ProxyUserCategory == UserCategoryEnum.LimitedSupervisor) ? false : GatewayContext.SecurityManager.CheckPermission(1048576, this.GatewayAccess.SettingMaxAccess); }
        }

        /// <summary>
        /// Gets if user has granted permission to display identity sub menu or not.
        /// </summary>
        protected bool DisplayIdentitySubMenu
        {
            get { return (this.ProxyUserCategory == UserCategoryEnum.SystemAdministrator || this.ProxyUserCategory == UserCategoryEnum.Limited) && GatewayContext.SecurityManager.CheckPermission(4194304, this.GatewayAccess.SettingMaxAccess); }
        }

        /// <summary>
        /// Gets if user has granted permission to display analytics sub menu or not.
        /// </summary>
        protected bool DisplayAnalyticsSubMenu
        {
            get
            {
                return (GatewayContext.SecurityManager.CheckPermission(4096, this.GatewayAccess.DataMaxAccess));
            }
        }

        /// <summary>
        /// Gets if user has granted permission to display the license auidts menu or not.
        /// </summary>
        protected bool DisplayLicenseAnalyticsSubMenu
        {
            // Same check as DisplayAnalyticsSubMenu, further limited to SystemAdministrator and
            // Limited.
            get { return (this.ProxyUserCategory == UserCategoryEnum.SystemAdministrator || this.ProxyUserCategory == UserCategoryEnum.Limited) && GatewayContext.SecurityManager.CheckPermission(4096, this.GatewayAccess.DataMaxAccess); }
        }
        #endregion
    }
}
