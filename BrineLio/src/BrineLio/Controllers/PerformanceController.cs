/*
 * Serves a placeholder performance page behind two checks. A failed gateway-context check returns
 * the logon view. A failed top-level access setup records an initialization error in
 * LogOffRedirectError and redirects to LogOffUrl before any page content is set.
 */
using System;
using System.Web;
using System.Web.Mvc;
using BrineLio.Helpers;
using System.Data.SqlClient;
using Proxy.Data;

namespace BrineLio.Controllers
{
    public class PerformanceController : ApplicationController
    {
        public ActionResult Index()
        { 
            if (!CheckGatewayContext())
            { 
                return View("~/Views/Account/LogOn.aspx");
            }
            
            if (!SetTopLevelAccess())
            { 
                LogOffRedirectError = CheckInitializationFailedError();
                return Redirect(LogOffUrl);
            }
     
            ViewData["Message"] = "Future home of Performance Page";
            return View();
        }    
    }
}
