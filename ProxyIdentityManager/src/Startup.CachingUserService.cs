/*
 * Wraps another IUserService and caches the claims it returns for a subject. Every call except
 * GetProfileDataAsync goes straight to the inner service. GetProfileDataAsync looks up the subject
 * id in the cache and runs the inner service only when no cached claims are found. It then filters
 * the claim set down to the requested types when the request did not ask for all claims.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Security.Claims;
using System.Threading.Tasks;
using IdentityServer3.Core.Extensions;
using IdentityServer3.Core.Services;
using IdentityServer3.Core.Models;
using static ProxyIdentityManager.LogManager;


namespace ProxyIdentityManager
{
    // This example class builds on the IUserService used in the base implementation.  We're
    // adding the ability to cache items if a client requests them.  Remember this code should
    // return faster than the user store lookups, otherwise we wouldn't want to bother with caching.
    public class ProxyCachingUserService : IUserService
    {
        /// <summary>
        /// Service that does the real authentication and profile lookups.
        /// </summary>
        private readonly IUserService inner;
        /// <summary>
        /// Holds claim sets keyed by subject id; the same cache instance may be shared by other
        /// callers.
        /// </summary>
        private readonly ICache<IEnumerable<Claim>> cache;

        /// <summary>
        /// Both arguments are required; a null throws at construction rather than on the first
        /// call.
        /// </summary>
        public ProxyCachingUserService(IUserService inner, ICache<IEnumerable<Claim>> cache)
        {
            if (inner == null) throw new ArgumentNullException("inner");
            if (cache == null) throw new ArgumentNullException("cache");

            this.inner = inner;
            this.cache = cache;
        }

        public Task PreAuthenticateAsync(PreAuthenticationContext context)
        {
            return inner.PreAuthenticateAsync(context);
        }

        public Task AuthenticateLocalAsync(LocalAuthenticationContext context)
        {
            return inner.AuthenticateLocalAsync(context);
        }

        public Task AuthenticateExternalAsync(ExternalAuthenticationContext context)
        {
            return inner.AuthenticateExternalAsync(context);
        }

        public Task PostAuthenticateAsync(PostAuthenticationContext context)
        {
            return inner.PostAuthenticateAsync(context);
        }

        public Task SignOutAsync(SignOutContext context)
        {
            return inner.SignOutAsync(context);
        }

        public async Task GetProfileDataAsync(ProfileDataRequestContext context)
        {
            // The subject id is the cache key, so all clients asking about the same subject share
            // one entry.
            var key = GetKey(context.Subject);
            // On a cache miss the delegate runs the inner service, which fills
            // context.IssuedClaims, and that claim set is returned as the value to cache.
            context.IssuedClaims = await cache.GetAsync(key, async () =>
            {
                await inner.GetProfileDataAsync(context);
                return context.IssuedClaims;
            });
            // A null here means neither the cache nor the inner service produced claims, so
            // nothing is filtered and the call ends with IssuedClaims null.
            if (context.IssuedClaims == null)
            {
                LogManager.PrxLog.WriteError("ProxyCachingUserService miss: key='{0}' failed lookup", key); return;
            }

            // Only claims whose Type appears in RequestedClaimTypes are kept. For example, a
            // cached set of name, email and role with requested types name and role issues two
            // claims.
            if (context.AllClaimsRequested == false)
            {
                context.IssuedClaims = context.IssuedClaims.Where(x => context.RequestedClaimTypes.Contains(x.Type)).ToList();
                LogManager.PrxLog.WriteInfo("ProxyCachingUserService hit: key='{0}' returning filtered claims", key);
            }
            else LogManager.PrxLog.WriteInfo("ProxyCachingUserService hit: key='{0}'", key);
        }

        public Task IsActiveAsync(IsActiveContext context)
        {
            return inner.IsActiveAsync(context);
        }

        /// <summary>
        /// Reads the subject id claim from the principal.
        /// </summary>
        private string GetKey(ClaimsPrincipal subject)
        {
            return subject.GetSubjectId();
        }
    }
}
