using System;

namespace Proxy.Entity
{
    /// <summary>
    /// Base of the entities the SDK helpers fill and hand on inside a using block.
    /// </summary>
    [Serializable]
    public abstract class ProxySDKBase : ProxyBase, IDisposable
    {
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            IsDisposed = true;
        }
    }
}
