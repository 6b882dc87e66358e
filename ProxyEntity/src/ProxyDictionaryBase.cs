using System.Collections.Generic;

namespace Proxy.Entity
{
    /// <summary>
    /// Base Class for Dictionary objects
    /// </summary>
    /// <typeparam name="TValue">The entity type</typeparam>
    public abstract class ProxyDictionaryBase<TKey, TValue> : Dictionary<TKey, TValue> 
                                    where TValue : ProxyBase, new()
    {
        /// <summary>
        /// Values must have a parameterless constructor so entries can be created generically.
        /// </summary>
        protected ProxyDictionaryBase() : base() { }
   }
}
