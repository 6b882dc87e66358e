// Plain stand-in for Proxy.Mono.Windows' platform handler (it asks Windows about the machine): the
// Windows answers to what 005's PrxPlatformInfoHandler asks.
using Proxy.Mono.Utility.PrxPlatformInfo;

namespace Proxy.Mono.Windows.PrxPlatformInfoHandler_Windows
{
    public class PrxPlatformInfoWindows : PrxPlatformInfoHandler
    {
        public override string SystemUserName { get { return "SYSTEM"; } }
    }
}
