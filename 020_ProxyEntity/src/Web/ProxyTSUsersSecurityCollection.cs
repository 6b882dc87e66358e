using Proxy.Common;
using Proxy.Common.UI;

namespace Proxy.Entity.Web
{
    /// <summary>
    /// Collection of terminal user permission entries.
    /// </summary>
    public class ProxyTSUsersSecurityCollection : ProxyCollectionBase<ProxyTSUsersSecurity>
    {
    }
}
