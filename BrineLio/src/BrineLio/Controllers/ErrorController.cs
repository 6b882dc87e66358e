/*
 * Renders one shared error view for several error cases. Each action logs a warning naming itself,
 * sets a heading and explanation in ViewBag, and passes a model that is non-null only in developer
 * mode. The nonce action also adds the server's UTC time and the caller's User-Agent for
 * diagnosis.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using BrineLio.Core;

namespace BrineLio.Controllers
{
    /// <summary>
    /// AllowAnonymous lets unauthenticated requests reach these actions, so error pages still
    /// render for users who are not signed in.
    /// </summary>
    [AllowAnonymous]
    public class ErrorController: Controller
    {
        /// <summary>
        /// Returns the route value "errorInfo" only when SiteManager reports developer mode;
        /// otherwise the view gets a null model and shows no extra detail.
        /// </summary>
        private object ErrorModelIfDetailedErrorsEnabled()
        {
            if (SiteManager.IsDeveloperMode())
            {
                return this.RouteData.Values["errorInfo"];
            }
            return null;
        }

        // GET: Error
        public ActionResult Index()
        {
            LogManager.PrxLog.WriteWarning("ErrorController::Index");
            
            // Empty strings leave the view with no specific heading or message. Error() does the
            // same.
            ViewBag.ErrorCode = String.Empty;
            ViewBag.ErrorMessage = String.Empty;
            return View("~/Views/Shared/Error.cshtml", ErrorModelIfDetailedErrorsEnabled());
        }

        public ActionResult Error400()
        {
            LogManager.PrxLog.WriteWarning("ErrorController::Error400");
            
            ViewBag.ErrorCode = "400: Bad Request";
            ViewBag.ErrorMessage = "The request could not be understood by the server due to malformed syntax.";
            return View("~/Views/Shared/Error.cshtml", ErrorModelIfDetailedErrorsEnabled());
        }

        public ActionResult Error404()
        {
            LogManager.PrxLog.WriteWarning("ErrorController::Error404");
            
            ViewBag.ErrorCode = "404: Not Found";
            ViewBag.ErrorMessage = "Server can not find requested resource.";
            return View("~/Views/Shared/Error.cshtml", ErrorModelIfDetailedErrorsEnabled());  
        }

        public ActionResult Error414()
        {
            LogManager.PrxLog.WriteWarning("ErrorController::Error414");
            
            ViewBag.ErrorCode = "414: URI Too Long";
            ViewBag.ErrorMessage = "The URI requested by the client is longer than the server is willing to interpret.";
            return View("~/Views/Shared/Error.cshtml", ErrorModelIfDetailedErrorsEnabled());
        }

        public ActionResult ErrorInvalidNonceException()
        {
            LogManager.PrxLog.WriteWarning("ErrorController::ErrorInvalidNonceException");
            
            ViewBag.ErrorCode = "400: Bad Request - missing 'nonce' cookie";
            // The explanation lists the usual causes of a missing nonce cookie, including a client
            // clock offset from the server clock.
            ViewBag.ErrorMessage =
                "A security cookie was missing in the request. Common causes for this are using the browser " +
                "BACK button to navigate through the authentication process, if the client clock is offset " +
                "from the server clock (allowing for time zones), or if the authentication process took more " +
                "than 15 minutes to complete.";
            // Local time is converted to UTC and formatted as hours, minutes and seconds so users
            // can compare it with their own clock.
            ViewBag.ErrorMessage2 = string.Format("Current server time is {0:HH:mm:ss} in UTC",
                DateTime.Now.ToUniversalTime());
            // Read through HttpContext.Current, not the controller's Request; the value is null if
            // the header is absent.
            ViewBag.UserAgentString = System.Web.HttpContext.Current.Request.Headers["User-Agent"];

            return View("~/Views/Shared/Error.cshtml", ErrorModelIfDetailedErrorsEnabled());
        }

        public ActionResult Error()
        {
            LogManager.PrxLog.WriteWarning("ErrorController::Error");
            
            ViewBag.ErrorCode = String.Empty;
            ViewBag.ErrorMessage = String.Empty;
            return View("~/Views/Shared/Error.cshtml", ErrorModelIfDetailedErrorsEnabled());
        }
    }
}
