/*
 * Holds public string constants, grouped under comment headings, whose values each repeat their
 * identifier exactly. Identifiers in one class are unique, so no two constants here share a value.
 * Nothing is computed or stored at run time, so there is no setup and no order of calls to follow.
 */
namespace BrineLio.Core
{
    /// <summary>
    /// The class is not static and can be instantiated, but an instance carries nothing beyond what
    /// the constants already give.
    /// </summary>
    public class SessionConstants1
    {
        //Gateway Authentication
        public const string GATEWAYCONNECTION = "GATEWAYCONNECTION";
        public const string GATEWAYCONTEXT = "GATEWAYCONTEXT";
        public const string GATEWAYNAME = "GATEWAYNAME";
        public const string GATEWAYDISPLAYNAME = "GATEWAYDISPLAYNAME";
        public const string GATEWAYPROTOCOL = "GATEWAYPROTOCOL";
        public const string INTERNALADDRESS = "INTERNALADDRESS";
        public const string HOSTCONTEXT = "HOSTCONTEXT";
        //Layout info
        public const string DISABLEDNAVIGATIONLINKS = "DISABLEDNAVIGATIONLINKS";
        public const string SECONDARYNAVIGATIONSECTIONID = "SECONDARYNAVIGATIONSECTIONID";
        //Extra Info
        public const string LOCALTIMEOFFSET = "LOCALTIMEOFFSET";
        public const string LASTLOGINTIME = "LASTLOGINTIME";
        public const string HOMEURL = "HOMEURL";
        public const string ROOTURL = "ROOTURL";

        public const string ERRORKEYTODATA = "ERRORKEYTODATA";
        public const string CUSTOMERNAME = "CUSTOMERNAME";
        public const string LASTINTERACTION = "LASTINTERACTION";
        public const string USERINACTIVETIME = "USERINACTIVETIME";

        /// <summary>
        /// These two names are spelled as they stand, and their values keep those exact spellings,
        /// so any text compared against them must match letter for letter.
        /// </summary>
        public const string ACCOUNTSIDLIST = "ACCOUNTSIDLIST";
        public const string TOKENSIDID = "TOKENSIDID";

        // USER CATEGORY CONSTANTS
        public const string GATEWAYUSERCATEGORY = "GATEWAYUSERCATEGORY";

        // ACCOUNT INFO CONSTANTS
        public const string LOGGEDINUSERNAME = "LOGGEDINUSERNAME";
        public const string LOGGEDINUSERIDENTITYID = "LOGGEDINUSERIDENTITYID";
        public const string LOGGEDINUSERSID = "LOGGEDINUSERSID";
        public const string LOGGEDINUSERGROUPSSIDLIST = "LOGGEDINUSERGROUPSSIDLIST";
        public const string LOGGEDINUSERPASSWORD = "LOGGEDINUSERPASSWORD";
        public const string LOGGEDINUSERPRIMARYWORKSTATION = "LOGGEDINUSERPRIMARYWORKSTATION";
        public const string LOGGEDINUSERPRIMARYGROUPS = "LOGGEDINUSERPRIMARYGROUPS";

        //Client App info
        public const string CLICKONCEREADY = "CLICKONCEREADY";

        // IDS Constants
        public const string LOGOFFREDIRECTERROR = "LOGOFFREDIRECTERROR";
        public const string GATEWAYLICENSEMODEL = "GATEWAYLICENSEMODEL";
        /// <summary>
        /// IDS_NONE and IDS_PERM_DENIED are the only values in either class that contain an
        /// underscore.
        /// </summary>
        public const string IDS_NONE = "IDS_NONE";
        public const string IDS_PERM_DENIED = "IDS_PERM_DENIED";
        public const string USERCATEGORYEDIT = "USERCATEGORYEDIT";

        public const string LICENSEEXPIRATIONMESSAGE = "LICENSEEXPIRATIONMESSAGE";
        public const string AUTOLOGOUTWARNING = "AUTOLOGOUTWARNING";
        public const string AUTOLOGOUTTIMEOUT = "AUTOLOGOUTTIMEOUT";

        //Global search session variables
        public const string SESSIONDIRECTORYSEARCHER = "SESSIONDIRECTORYSEARCHER";

        //Access Session constants
        public const string GATEWAYACCESS = "GATEWAYACCESS";
        public const string GATEWAYSETTINGS = "GATEWAYSETTINGS";
        public const string HOSTSETTINGS = "HOSTSETTINGS";

        //Security Group Access Constants
        public const string GROUPSECURITY = "GROUPSECURITY";
        public const string PROXYGROUPSECURITY = "PROXYGROUPSECURITY";
        public const string HOSTSECURITY = "HOSTSECURITY";
        public const string PROXYHOSTSECURITY = "PROXYHOSTSECURITY";
        public const string REMOTEHOSTSECURITY = "REMOTEHOSTSECURITY";
        public const string TSUSERSSECURITY = "TSUSERSSECURITY";
        public const string PROXYREMOTEHOSTSECURITY = "PROXYREMOTEHOSTSECURITY";
        public const string PROXYTSUSERSSECURITY = "PROXYTSUSERSSECURITY";
        public const string GATEWAYSECURITY = "GATEWAYSECURITY";
        public const string USERGATEWAYSECURITY = "USERGATEWAYSECURITY";
        /// <summary>
        /// The last four entries sit under the security heading only by position, and their names
        /// lack the SECURITY suffix that the entries above share.
        /// </summary>
        public const string ACTIVERECORDINGSPOPUP = "ACTIVERECORDINGSPOPUP";
        public const string RECORDINGIDHASH = "RECORDINGIDHASH";
        /// <summary>
        /// Ordinary string equality is case-sensitive, so a lowercase spelling of any of these
        /// names is a different string.
        /// </summary>
        public const string TOPTENUSERHOSTS = "TOPTENUSERHOSTS"; 
        public const string USERGROUPCACHE = "USERGROUPCACHE";
    }
}
