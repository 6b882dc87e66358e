/*
 * MVC exception filter that turns unhandled errors into a logged error response. It acts only when
 * custom errors are enabled, no other filter has handled the exception, and the error maps to HTTP
 * 500. It logs the request details and the exception. It then writes a JSON error object for AJAX
 * requests or the shared error view for normal requests. It sets status 400 for argument errors
 * and 500 for all others, and marks the exception handled.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

using static ProxyIdentityManager.LogManager;

namespace ProxyIdentityManager
{
    public class ProxyExceptionHandler : HandleErrorAttribute
    {
        public override void OnException(ExceptionContext filterContext)
        {
            HttpRequestBase request = filterContext.RequestContext.HttpContext.Request;
            HttpResponseBase response = filterContext.RequestContext.HttpContext.Response;
            // Leaves the error to other handlers when something already handled it or custom
            // errors are turned off for this request.
            if (filterContext.ExceptionHandled || !filterContext.HttpContext.IsCustomErrorEnabled)
                return;
            // Wrapping the exception in HttpException yields its HTTP code: an inner HttpException
            // carrying 404 gives 404 and is passed over, while any other exception gives 500.
            if (new HttpException(null, filterContext.Exception).GetHttpCode() != 500)
                return;

            PrxLog.WriteWarning("@@@ ProxyExceptionHandler::OnException error in PIM application");
            PrxLog.WriteWarning("Request Path:{0}, Referrer: {1}, XmlHttpRequest:{2}, IsAjaxRequest:{3}",
                request.Path, (request.UrlReferrer == null) ? String.Empty : request.UrlReferrer.ToString(),
                (request.Headers["X-Requested-With"] == null) ? String.Empty : request.Headers["X-Requested-With"], request.IsAjaxRequest());

            // A referrer from a different host is logged as a cross-site request; handling does
            // not change.
            if (null != request.UrlReferrer && request.Url.Host != request.UrlReferrer.Host)
            {
                PrxLog.WriteWarning("Cross site request - URL Host:{0}, URLREFERRER Host:{1}",
                    request.Url.Host, request.UrlReferrer.Host);
            }
            PrxLog.WriteException(filterContext.Exception);

            // Discards any output already buffered before the error result is written.
            filterContext.HttpContext.Response.Clear();

            try
            {
                // AJAX callers receive JSON with "fatal" and the exception message. GET is allowed
                // so the JSON is returned whatever the request method was.
                if (filterContext.HttpContext.Request.IsAjaxRequest())
                {
                    // display cool popup with error message for ajax requests - supports HTTP POST (javascript 
                    // needs to check exit code is false if web server response is HTTP 200)
                    filterContext.Result = new JsonResult {
                        JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                        Data = new Response<string, string>("fatal", filterContext.Exception.Message)
                    };
                }
                else
                {
                    string controllerName = (string)filterContext.RouteData.Values["controller"];
                    string actionName = (string)filterContext.RouteData.Values["action"];
                    // The error model reaches the view only in developer mode; otherwise ViewData
                    // is null and the view receives no exception details.
                    HandleErrorInfo model = new HandleErrorInfo(filterContext.Exception, controllerName, actionName);
                    // Render a campy error page for fatal application errors
                    filterContext.Result = new ViewResult { ViewName = "~/Views/Shared/Error.cshtml", MasterName = Master,
                        ViewData = SiteManager.IsDeveloperMode() ? new ViewDataDictionary<HandleErrorInfo>(model) : null,
                        TempData = filterContext.Controller.TempData
                    };
                }
                // The result is executed here rather than left to the pipeline. A failure while
                // rendering is logged and does not stop the status code from being set below.
                filterContext.Result.ExecuteResult(filterContext.Controller.ControllerContext);
            }
            catch (Exception ex)
            {
                PrxLog.WriteWarning("ProxyExceptionHandler::OnException: Error calling filterContext.Result.ExecuteResult.");
                PrxLog.WriteException(ex);
                // We'll just proceed to setting the status code and responding...
            }

            // Any ArgumentException, including derived types such as ArgumentNullException, gets
            // 400.
            if (filterContext.Exception is ArgumentException)
            {
                // Reflect the 400 code (but all custom errors handled like internal server error)
                filterContext.HttpContext.Response.StatusCode = 400;
            }
            else
            {
                // Statuc Code of 500 (Internal Server Error)
                filterContext.HttpContext.Response.StatusCode = 500;
            }

            // Marking the exception handled stops it from propagating further.
            filterContext.ExceptionHandled = true;

            filterContext.HttpContext.Response.Clear();
            filterContext.HttpContext.Response.ContentType = "text/html";
            // Stops IIS from replacing this response with its own custom error page for the status
            // code set above.
            filterContext.HttpContext.Response.TrySkipIisCustomErrors = true;
        }
    }
}
