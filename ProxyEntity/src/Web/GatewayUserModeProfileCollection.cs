/*
 * Typed collection of GatewayUserModeProfile entries built on ProxyCollectionBase.
 */
using Proxy.Common;

namespace Proxy.Entity.Web
{
    public class GatewayUserModeProfileCollection : ProxyCollectionBase<GatewayUserModeProfile>
    {
    }
}
