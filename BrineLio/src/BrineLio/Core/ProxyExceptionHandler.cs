/*
 * An MVC error filter that turns unhandled controller exceptions into a logged error response. It
 * steps aside when the exception is already handled, when custom errors are off, or when the error
 * does not map to HTTP 500. Otherwise it logs request details and renders a JSON object for AJAX
 * requests or the shared Error view for others. It sets status 400 for argument exceptions and 500
 * for the rest. Exception text reaches the client only in developer mode.
 */
using System;
using System.Web;
using System.Web.Mvc;
using BrineLio.Models;

namespace BrineLio.Core
{
    /// <summary>
    /// Attribute that overrides the default behavior to show exception page
    /// </summary>
    public class ProxyExceptionHandler : System.Web.Mvc.HandleErrorAttribute
    {
        public override void OnException(System.Web.Mvc.ExceptionContext filterContext)
        {
            var httpContext = filterContext.RequestContext.HttpContext;
            var request = httpContext.Request;
            var response = httpContext.Response;

            // If custom errors are disabled, we need to let the normal ASP.NET exception handler
            // execute so that the user can see useful debugging information.
            if (filterContext.ExceptionHandled || !filterContext.HttpContext.IsCustomErrorEnabled)
            {
                return; // jump out since we don't want to redirect to Error view
            }

            // Wrapping lets GetHttpCode map the exception: it gives 500 unless the wrapped
            // exception is an HttpException with another code, so for example a 404 HttpException
            // is left to the default handling.
            var httpException = new HttpException(null, filterContext.Exception);

            if (httpException.GetHttpCode() != 500)
            {
                return; // jump out since we don't want to redirect to Error view
            }

            SiteManager.PrxLog.WriteWarning("@@@ ProxyExceptionHandler::OnException error in WC application");
            SiteManager.PrxLog.WriteWarning("Request Path:{0}, Referrer: {1}, XmlHttpRequest:{2}, IsAjaxRequest:{3}",
                request.Path, (request.UrlReferrer != null) ? request.UrlReferrer.ToString() : string.Empty, (request.Headers["X-Requested-With"] != null) ? request.Headers["X-Requested-With"] : string.Empty, request.IsAjaxRequest());

            // A referrer on another host is logged as a cross-site request but otherwise handled
            // the same way.
            if (null != request.UrlReferrer && request.Url.Host != request.UrlReferrer.Host)
            {
                SiteManager.PrxLog.WriteWarning("Cross site request - URL Host:{0}, URLREFERRER Host:{1}", request.Url.Host, request.UrlReferrer.Host);
            }

            SiteManager.PrxLog.WriteException(filterContext.Exception);
            filterContext.HttpContext.Response.Clear();

            try
            {
                if (filterContext.HttpContext.Request.IsAjaxRequest())
                {
                    // AJAX callers get status "fatal", with the exception message only in
                    // developer mode and an empty message otherwise.
                    filterContext.Result = new System.Web.Mvc.JsonResult
                    {
                        JsonRequestBehavior = System.Web.Mvc.JsonRequestBehavior.AllowGet, Data = new { status = "fatal", message = (SiteManager.IsDeveloperMode()) ? filterContext.Exception.Message : string.Empty }
                    };
                }
                else
                {
                    string controllerName = (string)filterContext.RouteData.Values["controller"];
                    string actionName = (string)filterContext.RouteData.Values["action"];
                    var model = new System.Web.Mvc.HandleErrorInfo(filterContext.Exception, controllerName, actionName);
                    // The view gets the HandleErrorInfo model only in developer mode; in other
                    // modes ViewData is null.
                    filterContext.Result = new System.Web.Mvc.ViewResult
                    {
                        ViewName = "~/Views/Shared/Error.cshtml", MasterName = base.Master, ViewData = (SiteManager.IsDeveloperMode()) ? new System.Web.Mvc.ViewDataDictionary<System.Web.Mvc.HandleErrorInfo>(model) : null, TempData = filterContext.Controller.TempData
                    };
                }
                // The result is executed here; a failure while rendering is logged and does not
                // stop the status code and handled flag from being set below.
                filterContext.Result.ExecuteResult(filterContext.Controller.ControllerContext);
            }
            catch (Exception exp)
            {
                SiteManager.PrxLog.WriteWarning("ProxyExceptionHandler::OnException: Error calling filterContext.Result.ExecuteResult.");
                SiteManager.PrxLog.WriteException(exp);
            }

            // check if the exception is argument exception that can be really thrown in live environment, anything else 500
            if (filterContext.Exception is ArgumentException)
            {
                filterContext.HttpContext.Response.StatusCode = 400;
            }
            else
            {
                filterContext.HttpContext.Response.StatusCode = 500;
            }

            // Marking the exception handled stops further exception handling, and
            // TrySkipIisCustomErrors keeps IIS from replacing the response with its own error
            // page.
            filterContext.ExceptionHandled = true;
            filterContext.HttpContext.Response.Clear();
            filterContext.HttpContext.Response.ContentType = "text/html";
            filterContext.HttpContext.Response.TrySkipIisCustomErrors = true;
        }
    }
}
