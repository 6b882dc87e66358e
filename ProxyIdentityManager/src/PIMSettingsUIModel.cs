/*
 * Defines a lookup table of editable settings: each entry names a SettingsModel property and gives
 * its display label, help text, value kind, and a getter and setter that turn the value into a
 * string and back. The table is built once, on first read of PIMSettingProperties, under a lock,
 * and then shared. A caller reads a value as text with UIGetProp and writes text back with
 * UIPutProp. That way one string-based editor can show and edit URIs, booleans and plain strings.
 * A separate helper maps ProxyUserCategory values to display labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProxyIdentityManager
{
    /// <summary>
    /// One settings entry: display text plus a getter and setter that move the value between a
    /// SettingsModel and its string form.
    /// </summary>
    public class UIProperties
    {
        /// <summary>
        /// Returns the current value of one SettingsModel property as a string; booleans come back
        /// as bool.ToString() text, for example "True".
        /// </summary>
        public delegate string DelegateGetPropAccess(SettingsModel m);
        /// <summary>
        /// Parses the string and stores it in one SettingsModel property; the boolean setters use
        /// Convert.ToBoolean, which accepts "true" or "false" in any case, treats null as false and
        /// throws FormatException for other text.
        /// </summary>
        public delegate void DelegatePutPropAccess(SettingsModel m, string s);

        public String UIName;
        public String UIDescription;
        /// <summary>
        /// Tells the caller how the string from UIGetProp should be read: as a URI, a boolean or
        /// free text.
        /// </summary>
        public UIDataType UIDataType;
        public DelegateGetPropAccess UIGetProp;
        public DelegatePutPropAccess UIPutProp;
    }

    public static class Settings
    {
        // Abstraction layer
        static Dictionary<String, UIProperties> _pimProperties = null;

        /// <summary>
        /// Lock object used only to guard the one-time build of _pimProperties.
        /// </summary>
        static object syncObjPIM = new object();

        /// <summary>
        /// Lazily built, shared table keyed by setting key; the keys need not match the property
        /// names, for example "UseLocalDomain" maps to UseLocalDomainAuthentication.
        /// </summary>
        internal static Dictionary<String, UIProperties> PIMSettingProperties
        {
            get
            {
                // The first check skips the lock on every read after the table exists.
                if (_pimProperties == null)
                {
                    lock (syncObjPIM)
                    {
                        // Checked again inside the lock so two threads that both saw null build
                        // the table only once.
                        if (_pimProperties == null)
                        {
                            _pimProperties = InitializePIMSettings();
                        }
                    }
                }

                return _pimProperties;
            }
        }

        private static Dictionary<String, UIProperties> InitializePIMSettings()
        {
            // A repeated key in this initializer throws ArgumentException, and the table is first
            // built on its first read. Each setter and getter closes only over its SettingsModel
            // argument, so one table serves any model instance. AzureADClientId is lowercased on
            // both get and set, so the stored and shown forms are always lowercase.
            Dictionary<String, UIProperties> _properties = new Dictionary<string, UIProperties>
            {
                // Page 1 - General

                {"IdentityManagerRoot", new UIProperties {
                    UIName="Identity Manager URL",
                    UIDescription="Example: https://servername/pim/",
                    UIDataType = UIDataType.isURI,
                    UIGetProp = delegate(SettingsModel m) {return m.IdentityManagerRoot;},
                    UIPutProp = delegate(SettingsModel m, String s) {m.IdentityManagerRoot = s;}
                }},

                {"WebConsoleRootInternal", new UIProperties {
                    UIName="Web Console URL (internal network)",
                    UIDescription="Example: https://servername/",
                    UIDataType = UIDataType.isURI,
                    UIGetProp = delegate(SettingsModel m) {return m.WebConsoleRootInternal;},
                    UIPutProp = delegate(SettingsModel m, String s) {m.WebConsoleRootInternal = s;}
                }},

                {"WebConsoleRootExternal", new UIProperties {
                    UIName="Web Console URL (external network)",
                    UIDescription="Example: https://servername/",
                    UIDataType = UIDataType.isURI,
                    UIGetProp = delegate(SettingsModel m) {return m.WebConsoleRootExternal;},
                    UIPutProp = delegate(SettingsModel m, String s) {m.WebConsoleRootExternal = s;}
                }},


                {"UseLocalDomain", new UIProperties {
                    UIName="Allow local Active Directory login",
                    UIDescription="Set to TRUE to allow local Active Directory login",
                    UIDataType = UIDataType.isBoolean,
                    UIGetProp = delegate(SettingsModel m) {return m.UseLocalDomainAuthentication.ToString();},
                    UIPutProp = delegate(SettingsModel m, String s) {m.UseLocalDomainAuthentication = Convert.ToBoolean(s);}
                }},

                {"RequireLDAPS", new UIProperties {
                    UIName="Use LDAPS for directory searches",
                    UIDescription="Set to TRUE to require use of LDAPS (LDAP over SSL) instead of unencrypted LDAP when accessing Active Directory",
                    UIDataType = UIDataType.isBoolean,
                    UIGetProp = delegate(SettingsModel m) {return m.RequireLDAPS.ToString();},
                    UIPutProp = delegate(SettingsModel m, String s) {m.RequireLDAPS = Convert.ToBoolean(s);}
                }},

                {"AllowMasterSSO", new UIProperties {
                    UIName="Allow installed Master to Single Sign On",
                    UIDescription="Set to TRUE to allow installed Master to SSO with Windows login credentials; otherwise, requires browser-based login",
                    UIDataType = UIDataType.isBoolean,
                    UIGetProp = delegate(SettingsModel m) {return m.AllowMasterSingleSignOn.ToString();},
                    UIPutProp = delegate(SettingsModel m, String s) {m.AllowMasterSingleSignOn = Convert.ToBoolean(s);}
                }},

                {"PreferUPNname", new UIProperties {
                    UIName="Prefer UPN name format",
                    UIDescription="Set to TRUE to prefer User Principal Name (user@domain) over SAM (DOMAIN\\user) account format",
                    UIDataType = UIDataType.isBoolean,
                    UIGetProp = delegate(SettingsModel m) {return m.PreferUPNname.ToString();},
                    UIPutProp = delegate(SettingsModel m, String s) {m.PreferUPNname = Convert.ToBoolean(s);}
                }},

                {"UseAzureAD", new UIProperties {
                    UIName="Allow Entra ID login",
                    UIDescription="Set to TRUE to allow Entra ID login; Entra ID settings must be filled in",
                    UIDataType = UIDataType.isBoolean,
                    UIGetProp = delegate(SettingsModel m) {return m.UseAzureADAuthentication.ToString();},
                    UIPutProp = delegate(SettingsModel m, String s) {m.UseAzureADAuthentication = Convert.ToBoolean(s);}
                }},
                {"AzureADDomain", new UIProperties {
                    UIName="Entra ID Domain",
                    UIDescription="This is the domain name of the directory containing the user accounts",
                    UIDataType = UIDataType.isString,
                    UIGetProp = delegate(SettingsModel m) {return m.AzureAD_azureDomain;},
                    UIPutProp = delegate(SettingsModel m, String s) {m.AzureAD_azureDomain = s;}
                }},
                {"AzureADClientId", new UIProperties {
                    UIName="Application ID (aka Client ID)",
                    UIDescription="This is the Application ID found in the Azure management portal, under Application Registrations",
                    UIDataType = UIDataType.isString,
                    UIGetProp = delegate(SettingsModel m) {return m.AzureAD_ClientId.ToLower();},
                    UIPutProp = delegate(SettingsModel m, String s) {m.AzureAD_ClientId = s.ToLower();}
                }},
                {"AzureADApplicationKey", new UIProperties {
                    UIName="Client Secret (aka Application Key)",
                    UIDescription="This is the application password found in the Azure management portal, under the Application Registration, Certificates and Secrets, Client Secrets",
                    UIDataType = UIDataType.isString,
                    UIGetProp = delegate(SettingsModel m) {return m.AzureAD_AppKey;},
                    UIPutProp = delegate(SettingsModel m, String s) {m.AzureAD_AppKey = s;}
                }},
                {"RequireExternalLoginForWC", new UIProperties {
                    UIName="Require Entra ID authentication for interactive web-based logins",
                    UIDescription="Set to TRUE to cause LOGIN button login path to immediately redirect to Entra ID and disallow local account login; otherwise, user has choice of local account or Entra ID login if both are enabled.",
                    UIDataType = UIDataType.isBoolean,
                    UIGetProp = delegate(SettingsModel m) {return m.RequireExternalLoginForWC.ToString();},
                    UIPutProp = delegate(SettingsModel m, String s) {m.RequireExternalLoginForWC = Convert.ToBoolean(s);}
                }},
                {"ExternalLoginAllowed", new UIProperties {
                    UIName="Allow access to LOGIN button from External Addresses",
                    UIDescription="Set to FALSE to prevent users from logging into Web Console or Identity Manager from external addresses",
                    UIDataType = UIDataType.isBoolean,
                    UIGetProp = delegate(SettingsModel m) {return m.ExternalLoginAllowed.ToString();},
                    UIPutProp = delegate(SettingsModel m, String s) {m.ExternalLoginAllowed = Convert.ToBoolean(s);}
                }},

            };

            // The returned dictionary becomes the shared instance; callers reach it only through
            // PIMSettingProperties.
            return _properties;
        }

        /// <summary>
        /// Maps a user category to its display label; any value not listed, including an undefined
        /// enum value, gets "Unknown".
        /// </summary>
        internal static String GetUserCategoryDisplay(ProxyUserCategory userCategory)
        {
            switch (userCategory)
            {
                case ProxyUserCategory.usercatAdministrator:
                    return "Administrative";
                case ProxyUserCategory.usercatMaster:
                    return "Master";
                case ProxyUserCategory.usercatPersonal:
                    return "Personal";
                case ProxyUserCategory.usercatSystem:
                    return "System";
                case ProxyUserCategory.usercatLimitedAdmin:
                    return "Limited Administrator";
                default:
                    return "Unknown";
            }
        }
    }
}
