namespace BrineLio.Core
{
    /// <summary>The console's error texts a page hands to the log-off page (the same texts ApplicationController holds).</summary>
    public static class PrxTokenManager
    {
        public const string ACCESSDENIED = "Access is denied.";
        public const string DBCONNECTIONERROR = "An error has occurred while accessing the Web Console Database. If this problem persists, please contact your system administrator.";
        public const string UNEXPECTEDERROR = "An unexpected error has occurred. If this problem persists, please contact your system administrator.";
        public const string SERVERSESSIONERROR = "The server session has ended. Please log in again to start a new session. If this problem persists, please contact your system administrator.";
    }
}
