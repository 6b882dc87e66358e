/*
 * Renders the bad password page: after session initialization it passes a new, empty name-value
 * collection to PruneUnneededBadPasswordEntries and gives that collection to the view as its
 * model.
 */
#pragma warning disable IDE1006 // Naming Styles
using System.Web.Mvc;


namespace ProxyIdentityManager.Controllers
{
    public class BadPasswordController : ApplicationController
    {
        public ActionResult Index()
        {
            CheckInitialization();
            LogManager.PrxLog.WriteInfo("BadPassword page requested");
            ProxyNameValuePairCollection coll = new ProxyNameValuePairCollection();
            GlobalState._badPasswordManager.PruneUnneededBadPasswordEntries(coll);
            LogManager.PrxLog.WriteInfo("Rendering permissions page");
            return View(coll);
        }
    }
}
#pragma warning restore IDE1006 // Naming Styles
