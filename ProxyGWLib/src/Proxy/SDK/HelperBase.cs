using Proxy.Interface.Log;

namespace Proxy.SDK
{
    /// <summary>
    /// Base of the import helpers: the process logger they write their errors to.
    /// </summary>
    public abstract class HelperBase
    {
        protected static IPrxLog PrxLog
        {
            get { return Proxy.Log.LogManager.PrxLog; }
        }
    }
}
