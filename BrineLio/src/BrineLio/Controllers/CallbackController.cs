/*
 * Receives OpenID Connect back-channel logout notifications from the identity server and ends the
 * matching login sessions. The posted logout token is validated as a JWT against signing keys from
 * the identity server's discovery document, held in a static cache shared by all controller
 * instances. The token is then checked for the logout-specific claims. Only after both steps pass
 * is SessionCollectionManager told to invalidate the sessions for the token's sub and sid.
 */
using Duende.IdentityModel.Client;
using Microsoft.IdentityModel.Tokens;
using BrineLio.Core;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;

namespace BrineLio.Controllers
{
    /// <summary>
    /// Anonymous because the identity server calls this endpoint directly, without a user session;
    /// validation of the posted token is the only check applied.
    /// </summary>
    [AllowAnonymous]
    [Route("callback/[action]")]
    public class CallbackController : Controller
    {
        /// <summary>
        /// Created by the first controller instance from IdentityManagerRoot and reused by every
        /// later instance for discovery lookups.
        /// </summary>
        private static IDiscoveryCache _discoveryCache;

        public CallbackController()
        {
            if (_discoveryCache == null)
            {
                var root = Models.GlobalState.StartupConfiguration.IdentityManagerRoot;
                _discoveryCache = new DiscoveryCache(root);
            }
        }


        [HttpPost]
        [AllowAnonymous]
        [ActionName("bcl")]
        public async Task<ActionResult> BackChannelLogout(string logout_token)
        {
            // Caching is disabled before any work, so both the 200 and the 400 outcomes carry
            // these headers.
            Response.Headers["Cache-Control"] = "no-cache, no-store";
            Response.Headers["Pragma"] = "no-cache";

            try
            {
                var claimsPrincipal = await ValidateLogoutToken(logout_token);
                // Either value may be null, since validation requires only one of sub or sid to be
                // present.
                var sub = claimsPrincipal.FindFirst("sub")?.Value;
                var sid = claimsPrincipal.FindFirst("sid")?.Value;
                SessionCollectionManager.InvalidateLoginSession(sub, sid);
                LogManager.PrxLog.WriteInfo("BackChannelLogout(sub = {0}, sessionid = {1}", sub, sid);
                return new HttpStatusCodeResult(HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteInfo("BackChannelLogout(logout_token present = {0}) exception:", !string.IsNullOrEmpty(logout_token));
                LogManager.PrxLog.WriteException(ex);
            }

            return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
        }

        /// <summary>
        /// Applies its rules in order: a valid signed JWT, at least one of sub or sid, no nonce
        /// claim, and an events claim whose JSON object contains the back-channel logout member.
        /// Each failure throws, so the action answers 400.
        /// </summary>
        private async Task<ClaimsPrincipal> ValidateLogoutToken(string logoutToken)
        {
            var claims = await ValidateJwt(logoutToken);
            if (claims == null || (claims.FindFirst("sub") == null && claims.FindFirst("sid") == null))
            {
                throw new Exception("Invalid logout token");
            }

            var nonce = claims.FindFirst("nonce")?.Value;
            if (!string.IsNullOrWhiteSpace(nonce))
            {
                throw new Exception("Invalid logout token");
            }

            var eventValue = claims.FindFirst("events")?.Value;

            if (string.IsNullOrWhiteSpace(eventValue))
            {
                throw new Exception("Invalid logout token");
            }

            using (var events = JsonDocument.Parse(eventValue))
            {
                var backChannelKey = "http://schemas.openid.net/event/backchannel-logout";

                if (!events.RootElement.TryGetProperty(backChannelKey, out _))
                {
                    throw new Exception("Invalid logout token");
                }
            }
            return claims;
        }

        /// <summary>
        /// Returns null rather than throwing on any failure, which ValidateLogoutToken turns into
        /// an invalid-token exception.
        /// </summary>
        private async Task<ClaimsPrincipal> ValidateJwt(string jwt)
        {
            try
            {
                var response = await _discoveryCache.GetAsync();
                //Invalid discovery endpoint.
                if (response == null || response.IsError)
                {
                    throw new Exception("Unable to read discovery document " + response?.Error);
                }

                var keys = new List<JsonWebKey>();

                // Each discovery key is copied into a Microsoft JsonWebKey with both RSA (E, N)
                // and elliptic-curve (X, Y, Crv) fields. A missing key set yields an empty list,
                // and then no signature can validate.
                foreach (var key in response.KeySet?.Keys ?? Enumerable.Empty<Duende.IdentityModel.Jwk.JsonWebKey>())
                {
                    var jsw = new JsonWebKey
                    {
                        Kty = key.Kty,
                        Alg = key.Alg,
                        Kid = key.Kid,
                        X = key.X,
                        Y = key.Y,
                        Crv = key.Crv,
                        E = key.E,
                        N = key.N
                    };
                    keys.Add(jsw);
                }

                // The issuer must match the discovery document and the audience is fixed to
                // "proxy.gatewaysystem"; lifetime checks use the handler's defaults.
                var parameters = new TokenValidationParameters
                {
                    ValidIssuer = response.Issuer,
                    ValidAudience = "proxy.gatewaysystem",
                    IssuerSigningKeys = keys,
                    NameClaimType = "name",
                    RoleClaimType = "role"
                };

                //handler behaviour has changed. Microsoft overhauling the JwtSecurityTokenHandler and added support for System.Text.Json. 
                //For backward compaitability InboundClaimMapType needs to be cleared
                JwtSecurityTokenHandler _jwtValidator = new JwtSecurityTokenHandler();
                // Without clearing the map, the handler would rename short claim types such as sub
                // to long URI forms, and FindFirst("sub") in the caller would find nothing.
                _jwtValidator.InboundClaimTypeMap.Clear();

                return _jwtValidator.ValidateToken(jwt, parameters, out var _);
            }
            catch (Exception ex)
            {
                LogManager.PrxLog.WriteError("CallbackController::ValidateJwt failed");
                LogManager.PrxLog.WriteException(ex);
                return null;
            }
        }
    }
}
