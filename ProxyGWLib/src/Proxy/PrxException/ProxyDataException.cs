using System;

namespace Proxy.PrxException
{
    /// <summary>
    /// A failure of the data store, wrapping the exception that caused it.
    /// </summary>
    [Serializable]
    public class ProxyDataException : Exception
    {
        public ProxyDataException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
