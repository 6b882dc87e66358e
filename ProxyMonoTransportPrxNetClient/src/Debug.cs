using Proxy.Mono.Utility.PrxLog;

namespace Proxy.Mono.Transport.PrxNetClient
{
    internal static class Debug
    {
        /// <summary>
        /// One shared logger tagged "PrxNetClient" for the whole module.
        /// </summary>
        internal static Logger Log = new Logger("PrxNetClient");
    }
}
