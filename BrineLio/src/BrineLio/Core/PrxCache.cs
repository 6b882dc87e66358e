/*
 * Stores values in the ASP.NET runtime cache with a 60-second sliding expiration, normal priority
 * and no absolute expiration; the removal callback does nothing.
 */
using System;
using System.Web;
using System.Web.Caching;
using Proxy.Log;

namespace BrineLio.Core
{
    public class PrxCache
    {
        public void AddToCache(string key, object value, int slidingTimeout)
        {
            HttpRuntime.Cache.Insert(key, value, null, System.Web.Caching.Cache.NoAbsoluteExpiration, new TimeSpan(0, 0, 60), System.Web.Caching.CacheItemPriority.Normal, new CacheItemRemovedCallback(OnRemoveCallback));
        }


        public static void OnRemoveCallback(string key, object value, CacheItemRemovedReason removedReason)
        {
            return;
        }
    }
}
