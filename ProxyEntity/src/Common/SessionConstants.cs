/*
 * Defines string keys as public constants so that code reading and code writing one stored item
 * use the same spelling. Every value is identical to its identifier, which keeps the keys distinct
 * from one another and lets a key seen at runtime be traced to its constant by name. The class
 * holds no state and no logic.
 */
namespace Proxy.Entity.Common
{
    public class SessionConstants
    {
        /// <summary>
        /// C# copies const values into each referencing assembly at compile time, so changing a
        /// value here reaches other assemblies only after they are rebuilt.
        /// </summary>
        public const string GATEWAYCONNECTION = "GATEWAYCONNECTION";
        public const string GATEWAYCONTEXT = "GATEWAYCONTEXT";
        public const string GATEWAYNAME = "GATEWAYNAME";
        public const string GATEWAYDISPLAYNAME = "GATEWAYDISPLAYNAME";
        public const string GATEWAYPROTOCOL = "GATEWAYPROTOCOL";
        public const string INTERNALADDRESS = "INTERNALADDRESS";
        public const string HOSTCONTEXT = "HOSTCONTEXT";
        public const string DISABLEDNAVIGATIONLINKS = "DISABLEDNAVIGATIONLINKS";
        public const string SECONDARYNAVIGATIONSECTIONID = "SECONDARYNAVIGATIONSECTIONID";
        public const string LOCALTIMEOFFSET = "LOCALTIMEOFFSET";
        public const string LASTLOGINTIME = "LASTLOGINTIME";
        public const string HOMEURL = "HOMEURL";
        public const string ROOTURL = "ROOTURL";
        public const string NOTIFICATIONDATA = "NOTIFICATIONDATA";
        public const string CUSTOMERNAME = "CUSTOMERNAME";
        public const string LASTINTERACTION = "LASTINTERACTION";
        public const string USERINACTIVETIME = "USERINACTIVETIME";
        public const string ACCOUNTSIDLIST = "ACCOUNTSIDLIST";
        public const string TOKENSIDID = "TOKENSIDID";
        public const string GATEWAYUSERCATEGORY = "GATEWAYUSERCATEGORY";
        public const string LOGGEDINUSERNAME = "LOGGEDINUSERNAME";
        public const string AUTHENTICATEDUSERNAME = "AUTHENTICATEDUSERNAME";
        public const string LOGGEDINUSERIDENTITYID = "LOGGEDINUSERIDENTITYID";
        public const string LOGGEDINUSERSID = "LOGGEDINUSERSID";
        public const string LOGGEDINUSERGROUPSSIDLIST = "LOGGEDINUSERGROUPSSIDLIST";
        public const string LOGGEDINUSERPASSWORD = "LOGGEDINUSERPASSWORD";
        public const string LOGGEDINUSERPRIMARYWORKSTATION = "LOGGEDINUSERPRIMARYWORKSTATION";
        public const string LOGGEDINUSERPRIMARYGROUPS = "LOGGEDINUSERPRIMARYGROUPS";
        public const string CLICKONCEREADY = "CLICKONCEREADY";
        public const string LOGOFFREDIRECTERROR = "LOGOFFREDIRECTERROR";
        public const string GATEWAYLICENSEMODEL = "GATEWAYLICENSEMODEL";
        /// <summary>
        /// These two keys use an IDS_ prefix unlike their neighbours but keep the same rule of
        /// value equal to name.
        /// </summary>
        public const string IDS_NONE = "IDS_NONE";
        public const string IDS_PERM_DENIED = "IDS_PERM_DENIED";
        public const string USERCATEGORYEDIT = "USERCATEGORYEDIT";
        public const string LICENSEEXPIRATIONMESSAGE = "LICENSEEXPIRATIONMESSAGE";
        public const string AUTOLOGOUTWARNING = "AUTOLOGOUTWARNING";
        public const string AUTOLOGOUTTIMEOUT = "AUTOLOGOUTTIMEOUT";
        public const string SESSIONDIRECTORYSEARCHER = "SESSIONDIRECTORYSEARCHER";
        public const string GATEWAYACCESS = "GATEWAYACCESS";
        public const string GATEWAYSETTINGS = "GATEWAYSETTINGS";
        public const string HOSTSETTINGS = "HOSTSETTINGS";
        /// <summary>
        /// GROUPSECURITY and PROXYGROUPSECURITY, like the HOST and GATEWAY pairs that follow, are
        /// separate keys despite similar names, so reading one never returns what was stored under
        /// the other.
        /// </summary>
        public const string GROUPSECURITY = "GROUPSECURITY";
        public const string PROXYGROUPSECURITY = "PROXYGROUPSECURITY";
        public const string HOSTSECURITY = "HOSTSECURITY";
        public const string PROXYHOSTSECURITY = "PROXYHOSTSECURITY";
        public const string PROXYREMOTEHOSTSECURITY = "PROXYREMOTEHOSTSECURITY";
        public const string PROXYTSUSERSSECURITY = "PROXYTSUSERSSECURITY";
        public const string GATEWAYSECURITY = "GATEWAYSECURITY";
        public const string USERGATEWAYSECURITY = "USERGATEWAYSECURITY";
        public const string ACTIVERECORDINGSPOPUP = "ACTIVERECORDINGSPOPUP";
        public const string RECORDINGIDHASH = "RECORDINGIDHASH";
        public const string TOPTENUSERHOSTS = "TOPTENUSERHOSTS";
        public const string USERGROUPCACHE = "USERGROUPCACHE";
        public const string BROWSERIPADDRESS = "BROWSERIPADDRESS";
        public const string BROWSERINFO = "BROWSERINFO";
        public const string CUSTOMLOGO = "CUSTOMLOGO";
        public const string CUSTOMMENUIMAGES = "CUSTOMMENUIMAGES";
        public const string USERDATETIMEFORMAT = "USERDATETIMEFORMAT";
        /// <summary>
        /// A new key should keep the value equal to its identifier; two constants with the same
        /// value would address the same stored item and overwrite each other.
        /// </summary>
        public const string PROXYAUTORECORDINGSECURITY = "PROXYAUTORECORDINGSECURITY";
    }
}
