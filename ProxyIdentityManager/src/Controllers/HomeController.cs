/*
 * Serves the landing page and sign-out for the identity manager UI. Index shows at most one banner
 * message. A startup failure recorded in GlobalState takes priority and hides the menu; otherwise
 * a message carried over in TempData from a previous request is shown; otherwise the banner stays
 * hidden. Logout clears the session before the OWIN sign-out, and SessionExpired reuses the Index
 * view with a fixed warning.
 */
using System.Web;
using System.Web.Mvc;

namespace ProxyIdentityManager.Controllers
{
    public class HomeController : ApplicationController
    {
        [AllowAnonymous]
        public ActionResult Index()
        {
            // These defaults keep the banner hidden and the menu shown when neither branch below
            // applies.
            ViewBag.MessageClass = "invisible";
            ViewBag.MessageDisplay = string.Empty;
            ViewBag.DisplayMenuChoices = true;

            if (GlobalState.StartupException != null)
            {
                ViewBag.MessageClass = "alert alert-danger";
                ViewBag.MessageDisplay = "Fatal startup error.  Identity Manager is not currently functional and needs to be reset.  Reason: " + GlobalState.StartupException.Message;
                ViewBag.DisplayMenuChoices = false;
            }
            else if (TempData["MessageDisplay"] != null)
            {
                ViewBag.MessageDisplay = TempData["MessageDisplay"];
                ViewBag.MessageClass = TempData["MessageClass"];
            }

            return View();
        }

        public ActionResult Logout()
        {
            HttpContext.Session.Clear();
            Request.GetOwinContext().Authentication.SignOut();

            return Redirect("/");
        }

        [AllowAnonymous]
        public ActionResult SessionExpired()
        {
            ViewBag.MessageClass = "alert alert-danger";
            ViewBag.MessageDisplay = "Your session has expired.  Note that there is a 30-minute session timeout; please complete your Settings changes within that timeframe.";
            ViewBag.DisplayMenuChoices = true;
            return View("Index");
        }
    }
}
