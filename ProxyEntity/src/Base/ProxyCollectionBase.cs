using System;
using System.Collections.Generic;

namespace Proxy.Entity
{
    /// <summary>
    /// Base of the typed entity lists.
    /// </summary>
    [Serializable]
    public abstract class ProxyCollectionBase<T> : List<T>
    {
        protected ProxyCollectionBase() : base() { }

        protected ProxyCollectionBase(IEnumerable<T> items) : base(items) { }
    }
}
