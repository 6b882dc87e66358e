/*
 * Holds public string constants whose values are each exactly the same text as their identifiers,
 * so no two share a value and each string can be read straight off its name. The class has no
 * state or methods.
 */
namespace BrineLio.Core
{
    /// <summary>
    /// These are compile-time constants, so their text is copied into any caller when it is
    /// compiled; a changed value reaches other assemblies only after they are rebuilt.
    /// </summary>
    public class ApplicationConstants1
    {
        //ClickOnce
        public const string HIDEINACTIVETAB = "HIDEINACTIVETAB";
        public const string CLICKONCEAPPLICATIONURL = "CLICKONCEAPPLICATIONURL";
        public const string CLICKONCEGATEWAYSPECIFIER = "CLICKONCEGATEWAYSPECIFIER";
        public const string CLICKONCEGATEWAYPROTOCOL = "CLICKONCEGATEWAYPROTOCOL";
        public const string PWGATEWAYMESSAGE = "PWGATEWAYMESSAGE";
        public const string CLICKONCEAUTHENTICATIONMODE = "CLICKONCEAUTHENTICATIONMODE";
        public const string DEFAULTTABLESIZE = "DEFAULTTABLESIZE";
        public const string DEFAULTGROUPLEVEL = "DEFAULTGROUPLEVEL";
        /// <summary>
        /// Each of the five EXT entries matches one of the five unsuffixed entries above except for
        /// the suffix, so both sets stay distinct strings.
        /// </summary>
        public const string CLICKONCEGATEWAYSPECIFIEREXT = "CLICKONCEGATEWAYSPECIFIEREXT";
        public const string CLICKONCEGATEWAYPROTOCOLEXT = "CLICKONCEGATEWAYPROTOCOLEXT";
        public const string PWGATEWAYMESSAGEEXT = "PWGATEWAYMESSAGEEXT";
        public const string CLICKONCEAUTHENTICATIONMODEEXT = "CLICKONCEAUTHENTICATIONMODEEXT";
        public const string CLICKONCEAPPLICATIONURLEXT = "CLICKONCEAPPLICATIONURLEXT";
        //Brand
        public const string PRODUCTNAME = "PRODUCTNAME";
        public const string BRANDNAME = "BRANDNAME";
        public const string COMPANYNAME = "COMPANYNAME";
        public const string COMPANYURL = "COMPANYURL";
        public const string REMOTEDESKTOPAPPNAME = "REMOTEDESKTOPAPPNAME";
    }
}
