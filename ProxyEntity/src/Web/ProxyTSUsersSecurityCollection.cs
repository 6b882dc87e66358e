/*
 * Typed collection of ProxyTSUsersSecurity entries built on ProxyCollectionBase.
 */
using Proxy.Common;

namespace Proxy.Entity.Web
{
    public class ProxyTSUsersSecurityCollection : ProxyCollectionBase<ProxyTSUsersSecurity>
    {
    }
}
