using System;
using System.Reflection;

namespace Proxy.Mono.Host.PhServer
{
    /// <summary>
    /// The host server's configuration; Version is the host program's version.
    /// </summary>
    public class PrxConfig
    {
        public static PrxConfig Global { get; } = new PrxConfig();

        public Version Version { get { return typeof(PrxConfig).Assembly.GetName().Version; } }
    }
}
