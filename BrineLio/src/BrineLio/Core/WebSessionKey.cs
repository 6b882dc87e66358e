namespace BrineLio.Core
{
    /// <summary>Session keys shared by Startup's sign-in notifications and the controllers.</summary>
    public static class WebSessionKey
    {
        public const string UAClientHints = "UAClientHints";
        public const string AuthenticationTicket = "AuthenticationTicket";
    }
}
