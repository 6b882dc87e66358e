/*
 * Customises the IdentityServer login view so that Web Console sign-ins can skip the login page.
 * When the client is the gateway system, an external provider exists, and the configuration
 * requires external login, Login returns a small HTML page that immediately refreshes to the first
 * provider's sign-in link. Otherwise, and for the logout views, the base view service renders as
 * usual. A string extension turns that HTML into the stream the view service must return.
 */
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System;
using System.Security.Cryptography;

using IdentityServer3.Core;
using IdentityServer3.Core.Services;
using IdentityServer3.Core.Services.Default;
using IdentityServer3.Core.ViewModels;

using IdentityServer3.Core.Configuration;

using IdentityServer3.Core.Models;

using static ProxyIdentityManager.LogManager;

namespace ProxyIdentityManager
{
    /// <summary>
    /// Turns strings into readable streams for the view service.
    /// </summary>
    internal static class StringExtensions
        {
        // ha - http://stackoverflow.com/questions/1879395/how-to-generate-a-stream-from-a-string
        // write the string to a stream - this will be done once so it may be efficient to completely cache this in memory thereafter

        public static async Task<Stream> ToStream(this string s)
        {
            if (s == null)
                throw new ArgumentNullException("s");

            // The writer is not disposed, because disposing a StreamWriter also closes the
            // MemoryStream that is being returned.
            var ms = new MemoryStream();
            var sw = new StreamWriter(ms);
            // StreamWriter writes UTF-8 without a byte order mark by default, and Flush moves its
            // buffered text into the MemoryStream.
            await sw.WriteAsync(s);
            sw.Flush();
            // Rewinding to the start lets the caller read the whole text; without it the reader
            // would start at the end and see nothing.
            ms.Seek(0, SeekOrigin.Begin);

            return ms;
        }
    }

    // Override ProcessSignInMessage via inheritence
    // http://stackoverflow.com/questions/4942943/call-a-base-class-method-on-child-instance
    // "Any virtual (Overridable in VB) can be called with its base implementation by using the base keyword."
    public class ProxyViewService : DefaultViewService
    {
        public ProxyViewService(DefaultViewServiceOptions config, IViewLoader viewLoader) : base(config, viewLoader)
        {
        }

        public override Task<Stream> LoggedOut(LoggedOutViewModel model, SignOutMessage message)
        {
            return base.LoggedOut(model, message);
        }

        public override Task<Stream> Login(LoginViewModel model, SignInMessage message)
        {
            // Reads the current shared configuration on every login, so a change to
            // RequireExternalLoginForWC applies to the next login.
            SettingsModel StartupConfiguration = GlobalState.StartupConfiguration;
            // If we're signing in from the WebConsole app, and we require Azure login, go straight to it

            // Falls through if client is wasn't webconsole or external login not required or machine isn't azure application domain

            if (message.ClientId == "proxy.gatewaysystem" && model.ExternalProviders.Count() > 0 && StartupConfiguration.RequireExternalLoginForWC == true)
            {
                // Use first provider.

                string redirecturi = model.ExternalProviders.First().Href;

                // use stream hack from link above to build new stream...  mandatory utf8 encoding for bom-free text, for what it's worth

                string response = "<!DOCTYPE html><html><head><meta content=\"text/html; charset=utf-8\" http-equiv=\"Content-Type\" />" + 
                    "<meta http-equiv=\"REFRESH\" content=\"0; url=" + redirecturi + "\">";
                // The page has an empty body; the zero-second refresh in the head sends the
                // browser to the provider.
                response += "</head><body></body></html>";
                // The stream is completed by the extension, so it matches the Task<Stream> the
                // base class returns.
                return response.ToStream();
            }

            // Any other client, no external providers, or the setting turned off gives the normal
            // login page.
            return base.Login(model, message);

        }

        public override Task<Stream> Logout(LogoutViewModel model, SignOutMessage message)
        {
            return base.Logout(model, message);
        }
    }

}
