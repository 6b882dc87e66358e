/*
 * Controller base that keeps the signed-in user's identity in session state and hands it to
 * subclasses. On the first request of a session, CheckInitialization copies claims into session
 * keys and then asks Database for the user category and token id, which the properties later
 * unbox. Every response carries headers that forbid caching, and the JSON helpers wrap a message
 * with a status string.
 */
#pragma warning disable IDE1006 // Naming Styles
using System;
using System.Web;
using System.Web.Mvc;
using System.Security.Claims;

using Proxy.Interface.Log;


namespace ProxyIdentityManager.Controllers
{
	[ProxyExceptionHandler]
	[Authorize]
	public abstract class ApplicationController : Controller
	{
		/// <summary>
		/// The static current context is used because the controller's own HttpContext is not set
		/// while the constructor runs; the past expiry, no-cache and no-store headers keep browsers
		/// and proxies from reusing any page.
		/// </summary>
		internal ApplicationController()
		{
			System.Web.HttpContext.Current.Response.Cache.SetExpires(DateTime.UtcNow.AddDays(-1));
			System.Web.HttpContext.Current.Response.Cache.SetValidUntilExpires(false);
			System.Web.HttpContext.Current.Response.Cache.SetRevalidation(HttpCacheRevalidation.AllCaches);
			System.Web.HttpContext.Current.Response.Cache.SetCacheability(HttpCacheability.NoCache);
			System.Web.HttpContext.Current.Response.Cache.SetNoStore();
		}

		protected string AccountId
		{
			get
			{
				return (string)HttpContext.Session["AccountId"];
			}
		}

		protected string AccountName
		{
			get
			{
				return (string)HttpContext.Session["AccountName"];
			}
		}

		protected string PIMAuthority
		{
			get
			{
				return (string)HttpContext.Session["PIMauthority"];
			}
		}

		protected string GroupsList
		{
			get
			{
				return (string)HttpContext.Session["GroupsList"];
			}
		}

		protected string AccountEmailAddress
		{
			get
			{
				return (string)HttpContext.Session["AccountEmailAddress"];
			}
		}

		protected string AccountFriendlyName
		{
			get
			{
				return (string)HttpContext.Session["AccountFriendlyName"];
			}
		}

		/// <summary>
		/// Unboxing throws if this session key was never set, so this property and TokenId need
		/// CheckInitialization to have run in the session.
		/// </summary>
		protected ProxyUserCategory ProxyUserCategory
		{
			get
			{
				return (ProxyUserCategory)HttpContext.Session["PROXYUSERCATEGORY"];
			}
		}

		protected int TokenId
		{
			get
			{
				return (int)HttpContext.Session["PROXYTOKENID"];
			}
		}

		protected bool HasSettingsAccess
		{
			get
			{
				// CheckPermission is true only when every bit of the settings permission is
				// present in the access mask: mask 6 with bit 4 gives 6 & 4 = 4, true; mask 3
				// gives 0, false.
				return CheckPermission((int)AdminModulePermissions.AdminModulePermSettings,
					Database.GetSettingsMaxAccess(ProxyUserCategory, TokenId));
			}
		}

		protected void CheckInitialization()
		{
			// A missing key and a stored 0 both mean not yet initialized; ParseClaims must run
			// first because ReadUserCategory passes the values it stores, and since lookup
			// failures are caught, a failed lookup still marks the session done.
			if (HttpContext.Session["initialized"] == null || (HttpContext.Session["initialized"] != null && (int)HttpContext.Session["initialized"] == 0))
			{
				ParseClaims();
				ReadUserCategory();
				HttpContext.Session["initialized"] = 1;
			}
		}

		private void ParseClaims()
		{
			// Missing email, friendly name or group claims leave empty strings; AccountId,
			// AccountName and PIMauthority are not reset, so they stay null or keep earlier
			// values. If a claim type repeats, the last one wins.
			HttpContext.Session["AccountEmailAddress"] = string.Empty;
			HttpContext.Session["AccountFriendlyName"] = string.Empty;
			HttpContext.Session["GroupsList"] = string.Empty;

			foreach (Claim claim in ClaimsPrincipal.Current.Claims)
			{
				if (claim.Type == "sub")
				{
					HttpContext.Session["AccountId"] = claim.Value;
				}

				if (claim.Type == "name")
				{
					HttpContext.Session["AccountName"] = claim.Value;
				}

				if (claim.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress")
				{
					HttpContext.Session["AccountEmailAddress"] = claim.Value;
				}

				if (claim.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name")
				{
					HttpContext.Session["AccountFriendlyName"] = claim.Value;
				}

				if (claim.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/groups")
				{
					HttpContext.Session["GroupsList"] = claim.Value;
				}

				if (claim.Type == "PIMauthority")
				{
					HttpContext.Session["PIMauthority"] = claim.Value;
				}
			}
		}

		private void ReadUserCategory()
		{
			int tokenId = 0;
			try
			{
				HttpContext.Session["PROXYUSERCATEGORY"] = Database.GetUserCategory(AccountId, AccountName, AccountEmailAddress, AccountFriendlyName, GroupsList, PIMAuthority, out tokenId);
			}
			catch(Exception)
			{
				// If the lookup throws, the category becomes usercatUnknown and the stored token
				// id is 0 unless the call had already set it.
				HttpContext.Session["PROXYUSERCATEGORY"] = ProxyUserCategory.usercatUnknown;
			}
			HttpContext.Session["PROXYTOKENID"] = tokenId;
		}

		private bool CheckPermission(int enumMask, int accessMask)
		{
			return (accessMask & enumMask) == enumMask;
		}
		
		protected JsonResult JsonEmptyResult()
		{
			return GenerateJsonResult(JSONStatus.OK, string.Empty);
		}

		protected JsonResult GenerateJsonResult(string message)
		{
			return GenerateJsonResult(JSONStatus.OK, message);
		}

		private JsonResult GenerateJsonResult(JSONStatus status, string message)
		{
			// AllowGet lets the result be sent to GET requests, which MVC otherwise refuses for
			// JSON.
			return new JsonResult
			{
				JsonRequestBehavior = JsonRequestBehavior.AllowGet,
				Data = new
				{
					status = JsonStatus(status),
					message = SiteManager.EncodeString(message)
				}
			};
		}

		protected string JsonStatus(JSONStatus status)
		{
			switch (status)
			{
				case JSONStatus.OK:
					return "ok";
				case JSONStatus.Error:
					return "error";
				case JSONStatus.Fatal:
					return "fatal";
				case JSONStatus.FatalRedirect:
					return "fatalredirect";
			}

			// Any status not handled above maps to "ok".
			return "ok";
		}

	}
}
#pragma warning restore IDE1006 // Naming Styles
