/*
 * Defines a permission-text row for an account and an auto-recording variant of it, plus a typed
 * collection of the variant. The base row maps its ACE type to a short label; the variant adds the
 * auto-recording permission text.
 */
using System.Security.AccessControl;
using Proxy.Common.Enums;
using System.Resources;

namespace Proxy.Entity.Web
{
    public class AccountPermissionText : BrineLioBase
    {
        public string AccountFullName { get; set; }

        public string AccountSid { get; set; }

        public AceType AceType { get; set; }

        /// <summary>
        /// Only AccessAllowed and AccessDenied have labels; every other AceType yields an empty
        /// string.
        /// </summary>
        public string AceTypeText
        {
            get
            {
                switch (AceType)
                {
                    case AceType.AccessAllowed:
                        return "Allow";
                    case AceType.AccessDenied:
                        return "Deny";
                    default:
                        return string.Empty;
                }
            }
        }
    }

    public class AutoRecPermissionText : AccountPermissionText
    {
        public string AutoRecordingPermission { get; set; }
    }

    public class AutoRecPermissionTextCollection : ProxyCollectionBase<AutoRecPermissionText>
    {
    }
}
