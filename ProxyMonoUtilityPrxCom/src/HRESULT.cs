namespace Proxy.Mono.Utility.PrxCom
{
    /// <summary>
    /// Turns the product's HRESULT codes into their message texts.
    /// </summary>
    public static class HRESULT
    {
        /// <summary>
        /// The text of the message table's entry "0x" plus the code as eight lower-case hex digits;
        /// a code with no entry answers "Unknown error 0x........".
        /// </summary>
        public static string GetProxyErrorString(int hResult)
        {
            string key = "0x" + hResult.ToString("x8");
            return PrxMessages.ResourceManager.GetString(key) ?? "Unknown error " + key;
        }
    }
}
