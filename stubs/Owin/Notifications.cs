// Stand-in for Microsoft.Owin.Security.Notifications and the OpenID Connect / cookie options the web
// console sets. The console's SecurityTokenValidated notification runs when the OpenID Connect
// middleware signs the user in (before the cookie is written), with the tokens as the ticket's
// properties (SaveTokens) and in the protocol message.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.Owin.Security.Notifications;

namespace Microsoft.Owin
{
    public enum SameSiteMode { None, Lax, Strict }
}

namespace Microsoft.Owin.Security
{
    public class AuthenticationProperties
    {
        /// <summary>
        /// RedirectUri is its own property in this stub and is not kept in Dictionary, unlike
        /// Katana, where RedirectUri reads and writes an entry of Dictionary.
        /// </summary>
        public IDictionary<string, string> Dictionary { get; } = new Dictionary<string, string>();
        public string RedirectUri { get; set; }
    }

    public class AuthenticationTicket
    {
        public AuthenticationTicket(ClaimsIdentity identity, AuthenticationProperties properties) { Identity = identity; Properties = properties; }
        public ClaimsIdentity Identity { get; }
        public AuthenticationProperties Properties { get; }
    }
}

namespace Microsoft.Owin.Security.Cookies
{
    public enum CookieSecureOption { SameAsRequest, Never, Always }

    public partial class CookieAuthenticationOptions
    {
        public bool SlidingExpiration { get; set; }
        public CookieSecureOption CookieSecure { get; set; }
        public bool CookieHttpOnly { get; set; } = true;
        public SameSiteMode CookieSameSite { get; set; }
    }
}

namespace Microsoft.Owin.Security.Notifications
{
    public class BaseNotification<TOptions>
    {
        public BaseNotification(IOwinContext context, TOptions options) { OwinContext = context; Options = options; }
        public IOwinContext OwinContext { get; }
        public TOptions Options { get; }
        public bool Handled { get; private set; }
        /// <summary>
        /// HandleResponse only sets Handled, and nothing in these stubs reads it, so sign-in goes
        /// on; in Katana it stops the middleware's processing of the message.
        /// </summary>
        public void HandleResponse() => Handled = true;
    }

    public class MessageReceivedNotification<TMessage, TOptions> : BaseNotification<TOptions>
    {
        public MessageReceivedNotification(IOwinContext context, TOptions options) : base(context, options) { }
        public TMessage ProtocolMessage { get; set; }
    }

    public class SecurityTokenReceivedNotification<TMessage, TOptions> : MessageReceivedNotification<TMessage, TOptions>
    {
        public SecurityTokenReceivedNotification(IOwinContext context, TOptions options) : base(context, options) { }
    }

    public class AuthenticationFailedNotification<TMessage, TOptions> : MessageReceivedNotification<TMessage, TOptions>
    {
        public AuthenticationFailedNotification(IOwinContext context, TOptions options) : base(context, options) { }
        public Exception Exception { get; set; }
    }

    public class SecurityTokenValidatedNotification<TMessage, TOptions> : MessageReceivedNotification<TMessage, TOptions>
    {
        public SecurityTokenValidatedNotification(IOwinContext context, TOptions options) : base(context, options) { }
        public AuthenticationTicket AuthenticationTicket { get; set; }
    }

    public class RedirectToIdentityProviderNotification<TMessage, TOptions> : MessageReceivedNotification<TMessage, TOptions>
    {
        public RedirectToIdentityProviderNotification(IOwinContext context, TOptions options) : base(context, options) { }
    }

    public class AuthorizationCodeReceivedNotification : MessageReceivedNotification<OpenIdConnectMessage, Microsoft.Owin.Security.OpenIdConnect.OpenIdConnectAuthenticationOptions>
    {
        public AuthorizationCodeReceivedNotification(IOwinContext context, Microsoft.Owin.Security.OpenIdConnect.OpenIdConnectAuthenticationOptions options) : base(context, options) { }
        public string Code { get; set; }
        public string RedirectUri { get; set; }
        public OpenIdConnectMessage TokenEndpointRequest { get; set; }
        public AuthenticationTicket AuthenticationTicket { get; set; }
    }

    public class TokenResponseReceivedNotification : MessageReceivedNotification<OpenIdConnectMessage, Microsoft.Owin.Security.OpenIdConnect.OpenIdConnectAuthenticationOptions>
    {
        public TokenResponseReceivedNotification(IOwinContext context, Microsoft.Owin.Security.OpenIdConnect.OpenIdConnectAuthenticationOptions options) : base(context, options) { }
        public OpenIdConnectMessage TokenEndpointResponse { get; set; }
    }
}

namespace Microsoft.Owin.Security.OpenIdConnect
{
    using Options = OpenIdConnectAuthenticationOptions;

    /// <summary>
    /// Of these callbacks only SecurityTokenValidated is ever invoked by these stubs; the others
    /// are stored and never called, unlike Katana, which raises each at its step of the flow.
    /// </summary>
    public class OpenIdConnectAuthenticationNotifications
    {
        public Func<AuthenticationFailedNotification<OpenIdConnectMessage, Options>, Task> AuthenticationFailed { get; set; }
        public Func<AuthorizationCodeReceivedNotification, Task> AuthorizationCodeReceived { get; set; }
        public Func<MessageReceivedNotification<OpenIdConnectMessage, Options>, Task> MessageReceived { get; set; }
        public Func<SecurityTokenReceivedNotification<OpenIdConnectMessage, Options>, Task> SecurityTokenReceived { get; set; }
        public Func<SecurityTokenValidatedNotification<OpenIdConnectMessage, Options>, Task> SecurityTokenValidated { get; set; }
        public Func<RedirectToIdentityProviderNotification<OpenIdConnectMessage, Options>, Task> RedirectToIdentityProvider { get; set; }
        public Func<TokenResponseReceivedNotification, Task> TokenResponseReceived { get; set; }
    }

    public partial class OpenIdConnectAuthenticationOptions
    {
        private OpenIdConnectAuthenticationNotifications notifications_;

        /// <summary>The code flow with PKCE is the only one the middleware runs; these record the caller's choice.</summary>
        public string ResponseType { get; set; } = "code";
        public bool UsePkce { get; set; } = true;
        public bool SaveTokens { get; set; }
        public bool RedeemCode { get; set; } = true;
        public bool UseTokenLifetime { get; set; } = true;

        /// <summary>Setting them hooks the sign-in the middleware makes, so SecurityTokenValidated sees the new identity first.</summary>
        public OpenIdConnectAuthenticationNotifications Notifications
        {
            get => notifications_;
            set
            {
                // Each assignment made while the field is still null adds another handler to the
                // shared list; the Katana setter only stores the value.
                if (notifications_ == null)
                    AuthenticationHandlers.All.Add(new NotificationsHandler(this));
                notifications_ = value;
            }
        }

        private class NotificationsHandler : IAuthenticationHandler
        {
            private readonly Options options_;
            public NotificationsHandler(Options options) { options_ = options; }
            public string AuthenticationType => options_.SignInAsAuthenticationType;

            public void SignIn(IOwinContext context, ClaimsIdentity identity)
            {
                string Token(string name) => identity.FindFirst(name)?.Value;
                var validated = options_.notifications_?.SecurityTokenValidated;
                if (Token("id_token") == null || validated == null)
                    return;
                var properties = new AuthenticationProperties { RedirectUri = options_.RedirectUri };
                if (options_.SaveTokens)
                    foreach (var name in new[] { "id_token", "access_token", "refresh_token" }.Where(n => Token(n) != null))
                        properties.Dictionary[name] = Token(name);
                // The message is rebuilt from the identity's token claims rather than taken from
                // the provider's response as in Katana.
                var message = new OpenIdConnectMessage { IdToken = Token("id_token"), AccessToken = Token("access_token"), RefreshToken = Token("refresh_token") };
                validated(new SecurityTokenValidatedNotification<OpenIdConnectMessage, Options>(context, options_)
                {
                    ProtocolMessage = message, AuthenticationTicket = new AuthenticationTicket(identity, properties)
                }).GetAwaiter().GetResult();
            }

            public void SignOut(IOwinContext context) { }
            public bool Challenge(IOwinContext context) => false;
        }
    }
}
