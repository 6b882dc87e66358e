/*
 * Holds fixed English message texts as expression-bodied static properties, so every read returns
 * the same literal. ERRORPARSING has one {0} slot and needs one format argument, as in
 * string.Format(ERRORPARSING, name).
 */
namespace ProxyMessages
{
    /// <summary>The console's common messages (the texts ApplicationController also holds).</summary>
    public static class ResxCommonRes
    {
        public static string ACCESSDENIED => "Access is denied.";
        public static string DBCONNECTIONERROR => "An error has occurred while accessing the Web Console Database. If this problem persists, please contact your system administrator.";
        public static string UNEXPECTEDERROR => "An unexpected error has occurred. If this problem persists, please contact your system administrator.";
        public static string ERRORPARSING => "An error has occurred while parsing {0}. Please check the parameter value and try again.";
        public static string SEARCHRETURNEDNOROWS => "No data found matching search parameters provided. Refine your search and try again.";
    }
}
