namespace Proxy.Common
{
    /// <summary>Values the console writes where a field has no meaning (a virtual workstation's addresses, serial, ...).</summary>
    public static class ProxyConstants
    {
        public const string NOTAPPLICABLE = "N/A";
    }
}
