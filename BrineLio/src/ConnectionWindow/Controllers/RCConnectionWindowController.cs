/*
 * Sets up and serves remote connection windows. Each Connect* action fills in missing request
 * arguments from the hosting site's RCConfig.CWSite hooks, creates a session in one
 * application-wide RCSessions registry and puts the session's ConnectionId and display values in
 * ViewBag. It then starts the session's gateway or on-disk connection and returns a view. Later
 * requests carrying that id reach the same session: Connect upgrades to a WebSocket the session
 * handles, SendClipboardFile hands it an uploaded file and Close ends it. GetAudio streams local
 * audio files for disk playback. The registry and the cached upload limit live in Application
 * state, guarded by one static lock.
 */
using ConnectionWindow.RCConnectionSessions;

using Lib.Web.Mvc;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using System.Web.Security;
using AntiXssEncoder = Microsoft.Security.Application.Encoder; // Mono's System.Web has no AntiXssEncoder: the Anti-XSS library it takes in
using System.Configuration;
using System.IO;
using System.Web.Configuration;
using System.Xml;

namespace ConnectionWindow.Controllers
{
    /// <summary>
    /// RC connection window controller.
    /// </summary>
	public class RCConnectionWindowController : Controller
	{
        /// <summary>
        /// Connects to host.
        /// </summary>
        [RCAuthorize]
        public ActionResult ConnectToHost(string hostname, string protocol, string port, string gateway, string hostkey, bool? viewonly, string username, string password)
        {
            // These stay null unless a CWSite is configured, and the license key stays null even
            // then unless the gateway also comes from the site.
            string sdkRunTimeLicensekey = null;
            string brandName = null;
            string displayName = null;
            string fullClientUrl = null;

            // Without a site implementation the request arguments are used exactly as given,
            // including null or empty ones.
            if (RCConfig.CWSite != null)
            {
                try
                {
                    // Arguments from the request take priority, and only null or empty ones are
                    // asked of the site, so a caller can override each value separately.
                    if (string.IsNullOrEmpty(username))
                    {
                        username = RCConfig.CWSite.GetUsername(HttpContext, Session);
                    }
                    if (string.IsNullOrEmpty(password))
                    {
                        password = RCConfig.CWSite.GetPassword(HttpContext, Session);
                    }
                    if (string.IsNullOrEmpty(hostname))
                    {
                        hostname = RCConfig.CWSite.GetHostName(HttpContext, Session, hostkey);
                    }
                    // A site-supplied gateway also replaces protocol and port, even if the caller
                    // gave them; a caller-supplied gateway keeps the caller's protocol and port.
                    if (string.IsNullOrEmpty(gateway))
                    {
                        var gatewayDefs = RCConfig.CWSite.GetGatewayDefs(HttpContext, Session);
                        gateway = gatewayDefs.GatewaySpecifier;
                        protocol = gatewayDefs.Protocol;
                        port = gatewayDefs.Port;
                        sdkRunTimeLicensekey = gatewayDefs.SdkRuntimeLicensekey;
                    }
                    brandName = RCConfig.CWSite.GetBrandName();
                    displayName = RCConfig.CWSite.GetDisplayName(HttpContext, Session);
                    // A null viewonly counts as false for the client URL, but the nullable value
                    // itself is passed on to ConnectToHostViaGateway.
                    fullClientUrl = RCConfig.CWSite.GetFullClientUrlForControlSession(HttpContext, Session, hostkey, viewonly.HasValue ? viewonly.Value : false);
                }
                catch (Exception ex)
                {
                    // Any failing site hook ends the request with a 500 here, before a session is
                    // created, so no partly set up session is left in the registry.
                    RCConfig.RcLog.WriteError("IConnectionWindowSite (GetUsername | GetPassword | GetHostName | GetGatewayDefs) Error: {0}.", ex.Message);
                    RCConfig.RcLog.WriteException(ex);
                    return new HttpStatusCodeResult(HttpStatusCode.InternalServerError, "IConnectionWindowSite implementation failed.");
                }
            }

            // The password is never logged; it shows as "<empty>" or "****". For example, protocol
            // P, port 443, gateway G, host key H, user U and a set password give "protocol:port
            // P|443 gateway:host G:H username: U:**** viewonly: True". A null viewonly prints as
            // nothing.
            ViewBag.ConnectionString = string.Format("protocol:port {0}|{1} gateway:host {2}:{3} username: {4}:{5} viewonly: {6}",
                protocol, port, gateway, hostkey, username, String.IsNullOrEmpty(password) ? "<empty>" : "****", viewonly);

            RCConfig.RcLog.WriteInfo("RCConnectionWindowController Connecting to Host: {0}", ViewBag.ConnectionString);

            // The session is registered before any ViewBag value that depends on it is set; its
            // ConnectionId is the key that Connect, Close and SendClipboardFile later use to look
            // it up.
            var session = GetSessions(HttpContext).CreateNewSession(HttpContext, Request, Session, ConnectionSessionType.ImageStream);

            ViewBag.ConnectionId = session.ConnectionId;
            ViewBag.GatewayName = gateway;
            // A host name is HTML-encoded and then Base64-encoded, so "a<b" becomes the Base64 of
            // "a&lt;b". Only a null host name falls back to the raw host key, which is
            // Base64-encoded without HTML encoding; an empty host name is still encoded.
            ViewBag.HostName = hostname != null ? Base64Encode(AntiXssEncoder.HtmlEncode(hostname, false)) : Base64Encode(hostkey);
            ViewBag.BrandName = (brandName == null) ? "" : brandName;
            ViewBag.FullClientUrl = (fullClientUrl == null) ? "" : fullClientUrl;
            ViewBag.MaxFileUploadSize = MaxFileUploadSize(HttpContext);

            // The connection is started only after the ViewBag values are filled, using the
            // possibly site-completed arguments.
            session.ConnectToHostViaGateway(protocol, port, gateway, hostkey, username, password, viewonly, sdkRunTimeLicensekey, displayName);

            return View("RCConnectionWindow");
        }


        /// <summary>
        /// Connects to media host.
        /// </summary>
        [RCAuthorize]
        public ActionResult ConnectToMediaHost(string hostname, string protocol, string port, string gateway, string hostkey, bool? viewonly, string username, string password)
        {
            // Same flow as ConnectToHost, but it creates a MediaStream session, sets no full
            // client URL or upload limit, and renders the media window.
            string sdkRunTimeLicensekey = null;
            string brandName = null;
            string displayName = null;

            if (RCConfig.CWSite != null)
            {
                try
                {
                    if (string.IsNullOrEmpty(username))
                    {
                        username = RCConfig.CWSite.GetUsername(HttpContext, Session);
                    }
                    if (string.IsNullOrEmpty(password))
                    {
                        password = RCConfig.CWSite.GetPassword(HttpContext, Session);
                    }
                    if (string.IsNullOrEmpty(hostname))
                    {
                        hostname = RCConfig.CWSite.GetHostName(HttpContext, Session, hostkey);
                    }
                    if (string.IsNullOrEmpty(gateway))
                    {
                        var gatewayDefs = RCConfig.CWSite.GetGatewayDefs(HttpContext, Session);
                        gateway = gatewayDefs.GatewaySpecifier;
                        protocol = gatewayDefs.Protocol;
                        port = gatewayDefs.Port;
                        sdkRunTimeLicensekey = gatewayDefs.SdkRuntimeLicensekey;
                    }
                    brandName = RCConfig.CWSite.GetBrandName();
                    displayName = RCConfig.CWSite.GetDisplayName(HttpContext, Session);
                }
                catch (Exception ex)
                {
                    RCConfig.RcLog.WriteError("IConnectionWindowSite (GetUsername | GetPassword | GetHostName | GetGatewayDefs) Error: {0}.", ex.Message);
                    RCConfig.RcLog.WriteException(ex);
                    return new HttpStatusCodeResult(HttpStatusCode.InternalServerError, "IConnectionWindowSite implementation failed.");
                }
            }

            ViewBag.ConnectionString = string.Format("protocol:port {0}|{1} gateway:host {2}:{3} username: {4}:{5} viewonly: {6}",
                protocol, port, gateway, hostkey, username, String.IsNullOrEmpty(password) ? "<empty>" : "****", viewonly);

            RCConfig.RcLog.WriteInfo("RCConnectionWindowController Connecting to Media Host: {0}", ViewBag.ConnectionString);

            // MediaStream is the only difference in session type from ConnectToHost, which uses
            // ImageStream.
            var session = GetSessions(HttpContext).CreateNewSession(HttpContext, Request, Session, ConnectionSessionType.MediaStream);

            ViewBag.ConnectionId = session.ConnectionId;
            ViewBag.GatewayName = gateway;
            ViewBag.HostName = hostname != null ? Base64Encode(AntiXssEncoder.HtmlEncode(hostname, false)) : Base64Encode(hostkey);
            ViewBag.BrandName = (brandName == null) ? "" : brandName;

            session.ConnectToHostViaGateway(protocol, port, gateway, hostkey, username, password, viewonly, sdkRunTimeLicensekey, displayName);

            return View("RCMediaWindow");
        }

        /// <summary>
        /// Connects to recording session.
        /// </summary>
        [RCAuthorize]
        public ActionResult ConnectToSession(string protocol, string port, string gateway, string sessionkey, string username, string password)
        {
            // Without a site the key itself is used as the display name; with a site it is always
            // replaced by GetSessionName, even when the caller passed other values.
            var sessionname = sessionkey;
            string sdkRunTimeLicensekey = null;
            string brandName = null;
            string displayName = null;
            string fullClientUrl = null;

            if (RCConfig.CWSite != null)
            {
                try
                {
                    if (string.IsNullOrEmpty(username))
                    {
                        username = RCConfig.CWSite.GetUsername(HttpContext, Session);
                    }
                    if (string.IsNullOrEmpty(password))
                    {
                        password = RCConfig.CWSite.GetPassword(HttpContext, Session);
                    }
                    // Unlike the host actions, this lookup is not skipped when a value is already
                    // present, because there is no session name parameter.
                    sessionname = RCConfig.CWSite.GetSessionName(HttpContext, Session, sessionkey);
                    if (string.IsNullOrEmpty(gateway))
                    {
                        var gatewayDefs = RCConfig.CWSite.GetGatewayDefs(HttpContext, Session);
                        gateway = gatewayDefs.GatewaySpecifier;
                        protocol = gatewayDefs.Protocol;
                        port = gatewayDefs.Port;
                        sdkRunTimeLicensekey = gatewayDefs.SdkRuntimeLicensekey;
                    }
                    brandName = RCConfig.CWSite.GetBrandName();
                    displayName = RCConfig.CWSite.GetDisplayName(HttpContext, Session);
                    fullClientUrl = RCConfig.CWSite.GetFullClientUrlForRecordingSession(HttpContext, Session, sessionkey);
                }
                catch (Exception ex)
                {
                    RCConfig.RcLog.WriteError("IConnectionWindowSite (GetUsername | GetPassword | GetSessionName | GetGatewayDefs) Error: {0}.", ex.Message);
                    RCConfig.RcLog.WriteException(ex);
                    return new HttpStatusCodeResult(HttpStatusCode.InternalServerError, "IConnectionWindowSite implementation failed.");
                }
            }

            // Same masking as the host actions, but without labels: "P|443 G:K U:****" for
            // protocol P, port 443, gateway G, session key K and user U.
            ViewBag.ConnectionString = string.Format("{0}|{1} {2}:{3} {4}:{5}",
                protocol, port, gateway, sessionkey, username, String.IsNullOrEmpty(password) ? "<empty>" : "****");

            RCConfig.RcLog.WriteInfo("RCConnectionWindowController Connecting to Session: {0}", ViewBag.ConnectionString);

            var session = GetSessions(HttpContext).CreateNewSession(HttpContext, Request, Session, ConnectionSessionType.ImageStream);

            ViewBag.ConnectionId = session.ConnectionId;
            ViewBag.GatewayName = gateway;
            ViewBag.HostName = Base64Encode(AntiXssEncoder.HtmlEncode(sessionname, false));
            // Gateway playback carries no separate audio track, so the player's audio values are
            // set to their empty defaults.
            ViewBag.HasAudio = false;
            ViewBag.AudioUrl = "";
            ViewBag.AudioStartposition = 0.0;
            ViewBag.BrandName = (brandName == null) ? "" : brandName;
            ViewBag.FullClientUrl = (fullClientUrl == null) ? "" : fullClientUrl;

            session.ConnectToRecordingSessionViaGateway(protocol, port, gateway, sessionkey, true, username, password, sdkRunTimeLicensekey, displayName);

            return View("RCRecordingPlayer");
        }

        /// <summary>
        /// Connects to recording session by description identifier.
        /// </summary>
        [RCAuthorize]
        public ActionResult ConnectToSessionByDescripton(string descriptionid)
        {
            // The description id is only logged here; every other value comes from the site's
            // playback description.
            ViewBag.ConnectionString = string.Format("{0}", descriptionid);

            RCConfig.RcLog.WriteInfo("RCConnectionWindowController Connecting to Session By Description: {0}", ViewBag.ConnectionString);

            // Disk playback needs the site to resolve the description id, so unlike the gateway
            // actions this one fails with a 500 when no site is configured.
            if (RCConfig.CWSite == null)
            {
                RCConfig.RcLog.WriteError("RCConnectionWindowController Error in Connecting to Session By Description: Hosting application should provide IConnectionWindowSite implementation.");
                return new HttpStatusCodeResult(HttpStatusCode.InternalServerError);
            }

            RCDiskPlaybackDescription description = null;
            string brandName = null;

            try
            {
                description = RCConfig.CWSite.GetDiskPlaybackDescription(descriptionid);
                brandName = RCConfig.CWSite.GetBrandName();
            }
            catch (Exception ex)
            {
                RCConfig.RcLog.WriteError("IConnectionWindowSite GetDiskPlaybackDescription() Error: {0}.", ex.Message);
                RCConfig.RcLog.WriteException(ex);
                return new HttpStatusCodeResult(HttpStatusCode.InternalServerError, "IConnectionWindowSite implementation failed.");
            }

            // A null description from the site is reported as 404, separately from a hook that
            // throws (500).
            if (description == null)
            {
                RCConfig.RcLog.WriteError("RCConnectionWindowController Error in Connecting to Session By Description: Description not found: {0}.", descriptionid);
                return new HttpStatusCodeResult(HttpStatusCode.NotFound);
            }

            var session = GetSessions(HttpContext).CreateNewSession(HttpContext, Request, Session, ConnectionSessionType.ImageStream);

            ViewBag.ConnectionId = session.ConnectionId;
            // Playback from disk uses no gateway, so the view gets an empty gateway name.
            ViewBag.GatewayName = "";
            // Backslashes become forward slashes only in the displayed name; the session receives
            // the unchanged RecordingPath.
            ViewBag.HostName = Base64Encode(description.RecordingPath.Replace("\\", "/"));
            ViewBag.HasAudio = description.HasAudio;
            ViewBag.AudioUrl = GetAudioUrl(description, HttpContext);
            ViewBag.AudioStartposition = description.AudioStartPosition;
            ViewBag.BrandName = brandName ?? "";

            // Playback starts only after the audio URL and start position are in ViewBag, so the
            // view has them when it renders.
            session.ConnectToRecordingSessionOnDisk(description.RecordingPath, true);

            return View("RCRecordingPlayer");
        }

        /// <summary>
        /// Connects to specified session webSocket by connectionId
        /// </summary>
        [RCAuthorize]
        public ActionResult Connect(string connectionId)
        {
            RCConfig.RcLog.WriteInfo("RCConnectionWindowController Connect({0})", connectionId);

            // An unknown or already removed connection id yields 404 before any protocol check.
            var session = GetSessions(HttpContext).GetSession(connectionId);

            if (session == null)
            {
                return HttpNotFound();
            }

            // Only WebSocket requests or upgrades are accepted; an ordinary HTTP request to a
            // valid session gets 405.
            if (HttpContext.IsWebSocketRequest || HttpContext.IsWebSocketRequestUpgrading)
            {
                // The session's AcceptWebSocket becomes the socket handler, so from here on all
                // traffic for this window goes to that session and not to this controller.
                HttpContext.AcceptWebSocketRequest(session.AcceptWebSocket);

                return new HttpStatusCodeResult(HttpStatusCode.SwitchingProtocols);
            }
            else
            {
                // 405 tells a plain HTTP caller that this endpoint only serves WebSockets.
                return new HttpStatusCodeResult(HttpStatusCode.MethodNotAllowed);
            }
        }

        /// <summary>
        /// Closes the media connection by connectionId
        /// </summary>
        [RCAuthorize]
        public ActionResult Close(string connectionId, string reason)
        {
            RCConfig.RcLog.WriteInfo("RCConnectionWindowController Close({0}, {1})", connectionId, reason);

            // Close does not check whether the socket is open; it only needs the id to resolve to
            // a registered session.
            var session = GetSessions(HttpContext).GetSession(connectionId);

            if (session == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.NotFound);
            }

            // The caller's reason string is logged above and passed to the session as is, with no
            // validation.
            session.Close(reason);

            return new HttpStatusCodeResult(HttpStatusCode.OK);
        }

        /// <summary>
        /// Gets the audio by description identifier.
        /// </summary>
        [RCAuthorize]
        public ActionResult GetAudio(string descriptionid)
        {
            RCConfig.RcLog.WriteInfo("RCConnectionWindowController GetAudio({0})", descriptionid);

            RCDiskPlaybackDescription description = null;

            try
            {
                // No null check on CWSite here: a missing site makes this line throw, and the
                // catch turns that into the same 500 as a failing hook.
                description = RCConfig.CWSite.GetDiskPlaybackDescription(descriptionid);
            }
            catch (Exception ex)
            {
                RCConfig.RcLog.WriteError("IConnectionWindowSite GetDiskPlaybackDescription() Error: {0}.", ex.Message);
                RCConfig.RcLog.WriteException(ex);
                return new HttpStatusCodeResult(HttpStatusCode.InternalServerError, "IConnectionWindowSite implementation failed.");
            }

            if (description == null)
            {
                RCConfig.RcLog.WriteError("RCConnectionWindowController Error in GetAudio: Description not found: {0}.", descriptionid);
                return new HttpStatusCodeResult(HttpStatusCode.NotFound);
            }

            // Only file URIs are served by this action; other audio URIs are handed to the player
            // directly by GetAudioUrl and never come here.
            if (!description.HasAudio ||
                string.IsNullOrEmpty(description.AudioUri) ||
                !new Uri(description.AudioUri).IsFile)
            {
                RCConfig.RcLog.WriteError("RCConnectionWindowController Error in GetAudio: Audio file not found for Description: {0}.", descriptionid);
                return new HttpStatusCodeResult(HttpStatusCode.NotFound);
            }

            // The file URI's LocalPath gives the disk path; FileInfo supplies the full name, last
            // write time and length for the result.
            var audiofile = new FileInfo(new Uri(description.AudioUri).LocalPath);

            // The MIME type is taken from the URI's extension, so an audio URI ending in .wav is
            // served with the type mapped for .wav.
            return new RangeFilePathResult(MimeMapping.GetMimeMapping(Path.GetExtension(description.AudioUri)), audiofile.FullName, audiofile.LastWriteTimeUtc, audiofile.Length);
        }

        /// <summary>
        /// Sends Clipboard File content to remote computer.
        /// </summary>
        [RCAuthorize]
        public ActionResult SendClipboardFile(String connectionId, HttpPostedFileBase fileUpload)
        {
            // The limit is computed once per application and then read from Application state, so
            // the log shows the same value on every call.
            var maxFileUploadSize = MaxFileUploadSize(HttpContext);
            RCConfig.RcLog.WriteInfo("RCConnectionWindowController SendClipboardFile({0}) Max size: {1}", connectionId, maxFileUploadSize);

            // The file is read from Request.Files[0], not from the fileUpload parameter; with no
            // files or an empty connection id the request goes straight to the generic 500 at the
            // end.
            if (Request.Files.Count > 0 && (connectionId != null && connectionId.Length > 0))
            {
                // The cast to RCConnectionSession is needed to reach SendClipboardFileStream; an
                // unknown id yields null and also ends in the generic 500.
                var session = (RCConnectionSession)GetSessions(HttpContext).GetSession(connectionId);
                if (session != null)
                {
                    // Only the first uploaded file is used; any further files in the request are
                    // ignored.
                    var file = Request.Files[0];

                    if (file.InputStream != null)
                    {
                        if (file.InputStream.Length <= maxFileUploadSize)
                        {
                            try
                            {
                                // The buffer is sized to the upload length, which the check above
                                // keeps within the int limit, so the cast cannot truncate.
                                MemoryStream ms = new MemoryStream((int)file.InputStream.Length);
                                file.InputStream.CopyTo(ms);
                                // Rewinding matters because CopyTo leaves the position at the end,
                                // and the session would otherwise read nothing from the stream.
                                ms.Position = 0;
                                session.SendClipboardFileStream = ms;

                                // The session keeps the buffered stream; the client gets back only
                                // the file name as a confirmation.
                                return Json(new
                                {
                                    name = file.FileName
                                });
                            }
                            catch (Exception ex)
                            {
                                RCConfig.RcLog.WriteError("SendClipboardFile('{0}') Error: {1}.", file.FileName, ex.Message);
                                RCConfig.RcLog.WriteException(ex);
                            }
                        }
                        else
                        {
                            RCConfig.RcLog.WriteError("SendClipboardFile('{0}') Error: File is too large: {1}. Max size is: {2}.",
                                file.FileName, file.InputStream.Length, maxFileUploadSize);
                            // An oversize upload gets its own message, while every other failure,
                            // including an exception while copying, falls through to the generic
                            // 500 below.
                            return new HttpStatusCodeResult(HttpStatusCode.InternalServerError, "SendClipboardFile uploaded file is too large.");
                        }
                    }
                }
            }
            // Reached on every failure path except an oversize file: no files, an empty id, an
            // unknown session, a null input stream or an exception while copying.
            RCConfig.RcLog.WriteError("SendClipboardFile({0}) Error: implementation failed", connectionId);
            return new HttpStatusCodeResult(HttpStatusCode.InternalServerError, "SendClipboardFile implementation failed.");
        }

        // *** Private Methods ***
        static private System.Object ConnectionLock = new System.Object(); // To serialize access to Application Connection Session

        /// <summary>
        /// Returns the single RCSessions registry shared by all requests, creating it on first use
        /// under Application["RCConnectionSessions"].
        /// </summary>
        private static RCSessions GetSessions(HttpContextBase httpContext)
        {
            RCSessions sessions;
            // The lock makes the check and the create one step, so two first requests running at
            // once cannot each store a different registry and lose sessions.
            lock (ConnectionLock)
            {
                // If the key holds an object that is not RCSessions, the "as" cast gives null and
                // that null is returned.
                if (httpContext.Application["RCConnectionSessions"] != null)
                {
                    sessions = httpContext.Application["RCConnectionSessions"] as RCSessions;
                }
                else
                {
                    sessions = new RCSessions();
                    httpContext.Application["RCConnectionSessions"] = sessions;
                }
            }
            return sessions;
        }

        /// <summary>
        /// Gets audio url from disk.
        /// </summary>
        public string GetAudioUrl(RCDiskPlaybackDescription description, HttpContextBase httpContext)
        {
            // Picks the audio source for the player: an empty string when there is no audio, the
            // URI itself when it is not a file, and otherwise a URL for this controller's GetAudio
            // action.
            if (!description.HasAudio ||
                string.IsNullOrEmpty(description.AudioUri))
            {
                return "";
            }
            else if (!new Uri(description.AudioUri).IsFile)
            {
                // Non-file URIs such as http ones go to the player unchanged, without passing
                // through this server.
                return description.AudioUri; ; // Not a file, so lets assume it is a playable URI.
            }
            else
            {
                // A local file cannot be reached by the browser directly, so the player gets a URL
                // for the GetAudio action carrying descriptionid, and GetAudio resolves the same
                // description again to find the file.
                return Url.Action("GetAudio", "RCConnectionWindow", new { descriptionid = description.DescriptionId });
            }
        }

        /// <summary>
        /// Html encodes the string.
        /// </summary>
        static private string EncodeString(String input)
        {
            // Null and empty input are returned as they are, so a null stays null instead of
            // making the encoder fail.
            if (String.IsNullOrEmpty(input))
                return input;

            return AntiXssEncoder.HtmlEncode(input, false);
        }

        /// <summary>
        /// Urls the encode.
        /// </summary>
        static string EncodeUrl(String input)
        {
            // Same null and empty pass-through as EncodeString, but the output is URL-encoded
            // instead of HTML-encoded.
            if (String.IsNullOrEmpty(input))
                return input;

            return AntiXssEncoder.UrlEncode(input);
        }

        /// <summary>
        /// Converts enumeration to java script string.
        /// </summary>
        private static string EnumToJs<T>()
        {
            Type type = typeof(T);
            // Maps each enum member name to its integer value; an enum with two names for one
            // value yields that value twice under the same name, so ToDictionary throws.
            Dictionary<string, int> map = Enum.GetValues(type).Cast<T>().ToDictionary(e => e.ToString(), e => Convert.ToInt32(e));
            string json = new JavaScriptSerializer().Serialize(map);
            // For enum Color { Red = 0, Blue = 2 } this produces Color = {"Red":0,"Blue":2}; as a
            // JavaScript assignment.
            return string.Format("{0} = {1};", type.Name, json);
        }


        /// <summary>
        /// Base64 encoding
        /// </summary>
        /// <param name="plainText"></param>
        /// <returns></returns>
        public static string Base64Encode(string plainText)
        {
            // UTF-8 bytes are Base64-encoded, so "ab" becomes "YWI="; a null argument makes
            // GetBytes throw ArgumentNullException.
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// Works out the largest clipboard upload in bytes from the httpRuntime and requestLimits
        /// settings, minus a header allowance, and caches it in Application state.
        /// </summary>
        private static int MaxFileUploadSize(HttpContextBase httpContext)
        {
            int maxFileUploadSize;
            // The shared ConnectionLock keeps two first calls from reading the configuration at
            // the same time and writing the cache twice.
            lock (ConnectionLock)
            {
                if (httpContext.Application["MaxFileUploadSize"] != null)
                {
                    maxFileUploadSize = (int)httpContext.Application["MaxFileUploadSize"];
                }
                else
                {
                    // 4194304 bytes is used when the configuration cannot be read; it equals the
                    // httpRuntime default of 4096 KB.
                    int defMaxFileUploadSize = 4194304; //default
                    try
                    {
                        // If the section is missing, httpRuntime is null and the next line throws
                        // into the catch, leaving the default in place.
                        var httpRuntime = ConfigurationManager.GetSection("system.web/httpRuntime") as HttpRuntimeSection;
                        // MaxRequestLength is in kilobytes, so 4096 becomes 4194304 bytes; a
                        // product that is not positive leaves the default unchanged.
                        var httpRuntimeMaxRequestLength = httpRuntime.MaxRequestLength * 1024;
                        if (httpRuntimeMaxRequestLength > 0)
                        {
                            defMaxFileUploadSize = httpRuntimeMaxRequestLength;
                        }

                        // The system.webServer section is not parsed by this configuration API, so
                        // its raw XML is read by hand below.
                        var configuration = WebConfigurationManager.OpenWebConfiguration("~");
                        var httpProtocol = configuration.GetSection("system.webServer") as IgnoreSection;

                        // With no XmlResolver set, the reader does not fetch external resources
                        // while it parses the raw section.
                        var reader = new XmlTextReader(new StringReader(httpProtocol.SectionInformation.GetRawXml()));
                        reader.XmlResolver = null;
                        var defMaxAllowedContentLength = 0;
                        // ReadToDescendant finds the first requestLimits element anywhere under
                        // the section root and moves the reader onto it.
                        if (reader.ReadToDescendant("requestLimits")) // see https://msdn.microsoft.com/en-us/library/ms689462(v=vs.90).aspx
                        {
                            // A missing or non-numeric attribute leaves the value at 0, which
                            // sends the code to the fixed cap below.
                            int.TryParse(reader.GetAttribute("maxAllowedContentLength"), out defMaxAllowedContentLength);
                        }

                        // The smaller of the two limits applies: with 4194304 from httpRuntime and
                        // maxAllowedContentLength 1000000, the result is 1000000.
                        if (defMaxAllowedContentLength > 0)
                        {
                            defMaxFileUploadSize = Math.Min(defMaxFileUploadSize, defMaxAllowedContentLength);
                        }
                        else
                        {
                            // requestLimits in ASP Net Core by default is set to 30000000.
                            defMaxFileUploadSize = Math.Min(defMaxFileUploadSize, 30000000);
                        }
                    }
                    catch (Exception)
                    {
                        // This exception happen if the neither web.config not machine.config contains httpRuntime or httpProtocol tags.
                    }

                    // Account for the possibility that the other values sent in the request may be larger than the uploaded file...Lets play it safe and assume that the maximum header content is 16k.
                    defMaxFileUploadSize = Math.Max(defMaxFileUploadSize - 16384, 0);
                    // After the 16384-byte allowance, 4194304 becomes 4177920; a limit under 16384
                    // becomes 0. If the configuration read failed partway, the value reached so
                    // far is cached, and later calls skip the configuration entirely.
                    httpContext.Application["MaxFileUploadSize"] = defMaxFileUploadSize;
                    maxFileUploadSize = defMaxFileUploadSize;
                }
            }
            return maxFileUploadSize;
        }
    }
}
