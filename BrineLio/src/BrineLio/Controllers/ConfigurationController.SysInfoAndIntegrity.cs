/*
 * Runs the system-information report workflow and the gateway integrity page for the configuration
 * area. Clients start report generation, poll its status, then read, download or delete a report
 * by file name, using the session configuration repository and the gateway context. Each POST
 * action first calls CheckInitialization(true). If that check fails, the action logs a warning,
 * stores the reason in LogOffRedirectError and returns a logoff result. An
 * InvalidSessionStartException maps to SERVERSESSIONERROR, and any other exception is logged and
 * returned as an error result. Downloading takes two steps: the report bytes are cached in session
 * under a new GUID, and the client receives a URL that carries that key.
 */
using System ;
using System.Text ;
using System.Web.Mvc ;
using System.Collections.Generic ;
using BrineLio.Core;
using BrineLio.Models;
using PrxException = Proxy.PrxException;
using BrineLio.Helpers ;
using Proxy.Common.Utils ;

namespace BrineLio.Controllers
{
	public partial class ConfigurationController : RefactorController {
		/// <summary>
		/// The path set leaves out '\\' and ':', which the gateway name set adds, so drive and
		/// folder separators are not treated as invalid in file paths.
		/// </summary>
		private char[] invalidFilePathChars = { '<', '>', '"', '/', '|', '?', '*'};
		private char[] invalidGatewayNameChars = { '<', '>', '"', '/', '|', '?', '*', '\\', ':' };
		private char[] invalidGatewaySpecifierChars = { ' ', '"', ',', '(', ')', ';', '<', '>', '@', '[', '\\', ']' };
		/// <summary>
		/// No comparer is passed, so protocol lookups use the default case-sensitive string
		/// comparison: "tcp" would not match "TCP".
		/// </summary>
		private HashSet<string> protocols = new HashSet<string>() { "TCP", "UDP", "SSL", "WS", "WSS" };

		[HttpPost]
		[ValidateAntiForgeryToken]
		public ActionResult DownloadSysInfoReport(string fileName) {
			try {
				if(CheckInitialization(true)) {
                    string content = SessionConfigurationRepository.GetSysInfoFileContent(fileName);
                    // Keeps only the text after the last backslash, so "C:\\reports\\sys.txt"
                    // becomes "sys.txt". A name with no backslash is kept whole, and forward
                    // slashes are not split.
                    string[] fileNameSplit = fileName.Split('\\');
                    string fileNameOnly = fileNameSplit[fileNameSplit.Length - 1];
                    // A fresh GUID is both the session key for the bytes and the fileKey in the
                    // URL, which lets the export action find this download's content.
                    string guid = System.Guid.NewGuid().ToString();
                    string url = Url.Action("GetExportedFile", new { fileKey = guid, fileType = "text/plain", fileName = fileNameOnly });
                    PrxContext.Current.HttpContext.Session[guid] = GenerateTXT(content);
                    return GenerateJsonFilePathResult(url);
                }
				LogManager.PrxLog.WriteWarning("ConfigurationController::DownloadSysInfoReport::GatewayDisconnect");
				LogOffRedirectError = CheckInitializationFailedError();
				return GenerateJsonResultLogoff(CheckInitializationFailedError());
			} catch (PrxException.InvalidSessionStartException) {
				LogManager.PrxLog.WriteWarning("ConfigurationController::DownloadSysInfoReport::InvalidSessionStart");
				LogOffRedirectError = SERVERSESSIONERROR;
				return GenerateJsonResultLogoff(SERVERSESSIONERROR);
			} catch (Exception e) {
				LogManager.PrxLog.WriteWarning("ConfigurationController::DownloadSysInfoReport");
				LogManager.PrxLog.WriteException(e);
				return GenerateJsonResult(e);
			}
		}

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult GenerateSysInfoReport()
        {
            try
            {
                if (CheckInitialization(true))
                {
					// Generation starts only if none is running, so repeated requests never begin
					// a second run. Either way the reply is "WAIT", and the client then polls
					// SysInfoReportStatus.
					if (!GatewayContext.SysInfoInProgress()) {
						GatewayContext.BeginSysInfoGeneration();
					}
					return GenerateJsonResult("WAIT");
				}
                LogManager.PrxLog.WriteWarning("ConfigurationController::GenerateSysInfoReport::GatewayDisconnect");
                LogOffRedirectError = CheckInitializationFailedError();
                return GenerateJsonResultLogoff(CheckInitializationFailedError());
            }
            catch (PrxException.InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::GenerateSysInfoReport::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateJsonResultLogoff(SERVERSESSIONERROR);
            }
            catch (Exception e)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::GenerateSysInfoReport");
                LogManager.PrxLog.WriteException(e);
                return GenerateJsonResult(e);
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult SysInfoReportStatus()
        {
            try
            {
                if (CheckInitialization(true))
                {
					// While generation runs the reply is "WAIT". After it finishes, a non-empty
					// SysInfoError string is returned as-is, and an empty one yields "DONE".
					if (!GatewayContext.SysInfoInProgress()) { 
						string error = GatewayContext.SysInfoError();
						if (error.Length > 0) {
							return GenerateJsonResult(error);
						}
						return GenerateJsonResult("DONE");
					}
					return GenerateJsonResult("WAIT");
                }
                LogManager.PrxLog.WriteWarning("ConfigurationController::SysInfoReportStatus::GatewayDisconnect");
                LogOffRedirectError = CheckInitializationFailedError();
                return GenerateJsonResultLogoff(CheckInitializationFailedError());
            }
            catch (PrxException.InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::SysInfoReportStatus::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateJsonResultLogoff(SERVERSESSIONERROR);
            }
            catch (Exception e)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::SysInfoReportStatus");
                LogManager.PrxLog.WriteException(e);
                return GenerateJsonResult(e);
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult GetSysInfoReport(string fileName)
        {
            try
            {
                if (CheckInitialization(true))
                {
					StringBuilder jsonString = new StringBuilder();
					// Unlike the other actions, this one returns the content as a single JSON
					// string built directly in a JsonResult, after ProxyUtils.EncodeString has
					// encoded it.
					jsonString.Append(ProxyUtils.EncodeString(SessionConfigurationRepository.GetSysInfoFileContent(fileName)));
					return new JsonResult() { Data = jsonString.ToString() };
				}
                LogManager.PrxLog.WriteWarning("ConfigurationController::GetSysInfoReport::GatewayDisconnect");
                LogOffRedirectError = CheckInitializationFailedError();
                return GenerateJsonResultLogoff(CheckInitializationFailedError());
            }
            catch (PrxException.InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::GetSysInfoReport::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateJsonResultLogoff(SERVERSESSIONERROR);
            }
            catch (Exception e)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::GetSysInfoReport");
                LogManager.PrxLog.WriteException(e);
                return GenerateJsonResult(e);
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteSysInfoReport(string fileName)
        {
            try
            {
                if (CheckInitialization(true))
                {
					// On success the client receives an empty JSON result rather than a status
					// string.
					SessionConfigurationRepository.DeleteSysInfoReport(fileName);
					return JsonEmptyResult();
				}
                LogManager.PrxLog.WriteWarning("ConfigurationController::DeleteSysInfoReport::GatewayDisconnect");
                LogOffRedirectError = CheckInitializationFailedError();
                return GenerateJsonResultLogoff(CheckInitializationFailedError());
            }
            catch (PrxException.InvalidSessionStartException)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::DeleteSysInfoReport::InvalidSessionStart");
                LogOffRedirectError = SERVERSESSIONERROR;
                return GenerateJsonResultLogoff(SERVERSESSIONERROR);
            }
            catch (Exception e)
            {
                LogManager.PrxLog.WriteWarning("ConfigurationController::DeleteSysInfoReport");
                LogManager.PrxLog.WriteException(e);
                return GenerateJsonResult(e);
            }
        }
        /// <summary>
        /// Produces the byte payload that DownloadSysInfoReport stores in session.
        /// </summary>
        protected byte[] GenerateTXT(string fileContent){
            var builder = new StringBuilder();
            // Encoding.UTF8.GetBytes writes no preamble, so this U+FEFF character is what makes
            // the output start with the bytes EF BB BF, marking the file as UTF-8 for text
            // editors.
            builder.Append((char)0xFEFF);                                       // BOM
            builder.Append(fileContent);
            return System.Text.Encoding.UTF8.GetBytes(builder.ToString());
        }

        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Head)]
		public ActionResult GatewayIntegrity()
		{
			try
			{
				// Without a gateway context the logon view is rendered directly rather than
				// redirected to.
				if (!CheckGatewayContext()) return View("~/Views/Account/LogOn.aspx");
				// A failed top-level access check sends a redirect to the logoff URL,
				// with the reason stored in LogOffRedirectError for that page to show.
				if (!SetTopLevelAccess()) { LogOffRedirectError = CheckInitializationFailedError(); return Redirect(LogOffUrl); }
				ProcessDisabledLinks();
				// Access needs both the Section.Gateway.Integrity role and
				// DisplayIntegritySubMenu. If either is missing, the request is redirected to
				// logoff with ACCESSDENIED.
				if (!CheckUserAccessByRole("Section.Gateway.Integrity") || !DisplayIntegritySubMenu){ LogOffRedirectError = ACCESSDENIED; return Redirect(LogOffUrl); }
                // Records the active secondary navigation section in session for the page being
                // rendered.
                PrxContext.Current.HttpContext.Session["SECONDARYNAVIGATIONSECTIONID"] = "Section.Gateway.Integrity";
				return View("GatewayIntegrity");
			}
			catch (Exception ex)
			{
				// Although this is a GET page action, an exception produces a JSON error result
				// rather than a view.
				return GenerateJsonResult(ex);
			}
		}

		[HttpPost]
		[ValidateAntiForgeryToken]
		public ActionResult GetGatewayIntegrity()
		{
			try
			{
				if (CheckInitialization(true))
				{
					// The initialization check is the whole job here; a passing check answers with
					// empty JSON.
					return JsonEmptyResult();
				}
				LogManager.PrxLog.WriteWarning("ConfigurationController::GetGatewayIntegrity::GatewayDisconnect");
				LogOffRedirectError = CheckInitializationFailedError();
				// Disconnects and general errors use content results here, while the session-start
				// failure below still returns a JSON logoff result.
				return GenerateContentResultLogoff(CheckInitializationFailedError());
			}
			catch (PrxException.InvalidSessionStartException)
			{
				LogManager.PrxLog.WriteWarning("ConfigurationController::GetGatewayIntegrity::InvalidSessionStart");
				LogOffRedirectError = SERVERSESSIONERROR;
				return GenerateJsonResultLogoff(SERVERSESSIONERROR);
			}
			catch (Exception e)
			{
				LogManager.PrxLog.WriteWarning("ConfigurationController::GetGatewayIntegrity");
				LogManager.PrxLog.WriteException(e);
				return GenerateContentResult(e);
			}
		}
	}
}
