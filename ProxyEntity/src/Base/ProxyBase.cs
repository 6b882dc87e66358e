using System;

namespace Proxy.Entity
{
    /// <summary>
    /// Root of every entity.
    /// </summary>
    [Serializable]
    public abstract class ProxyBase
    {
    }
}
