/*
 * Authorization filter that defers to the connection window site in RCConfig. The standard
 * AuthorizeAttribute check runs only when CWSite exists and its RequiresAuthorization says the
 * request needs it. PostAuthorize runs only after that check succeeds.
 */
using System.Web;
using System.Web.Mvc;
using ConnectionWindow.RCConnectionSessions;
using System.Web.Routing;

namespace ConnectionWindow.Controllers
{
    /// <summary>
    /// Use this attribute to apply a customization of the logic IIS uses when granting access to a connection
    /// window site. If the RCConfig has a Connection Window Site defined, then the ConnectionWindowSite must
    /// implement the ISite methods to support customizations of the authorization logic.
    /// </summary>
    public class RCAuthorizeAttribute : AuthorizeAttribute
    {
        protected override bool AuthorizeCore(HttpContextBase httpContext)
        {
            // With no site configured, or when the site says no authorization is needed, access is
            // granted without any user check.
            if (RCConfig.CWSite != null && RCConfig.CWSite.RequiresAuthorization(httpContext))
            {
                bool ret = base.AuthorizeCore(httpContext);

                if (ret)
                {
                    // This runs only on success, before true is returned.
                    RCConfig.CWSite.PostAuthorize(httpContext);
                }
                return ret;
            }
            else
            {
                return true;
            }
        }
    }
}
