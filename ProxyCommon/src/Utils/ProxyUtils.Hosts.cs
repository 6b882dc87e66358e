namespace Proxy.Common.Utils
{
    public static partial class ProxyUtils
    {
        /// <summary>An active item's id as the gateway keys it (upper-case hexadecimal, e.g. 26 gives "1A").</summary>
        public static string ConvertIdToHex(long id)
        {
            return id.ToString("X");
        }
    }
}
