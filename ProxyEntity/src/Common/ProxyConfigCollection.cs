/*
 * A serializable typed collection of ProxyConfig items, with no members of its own.
 */
using System;

namespace Proxy.Entity.Common
{
    [Serializable]
    public class ProxyConfigCollection : ProxyCollectionBase<ProxyConfig>
    {
    }
}
