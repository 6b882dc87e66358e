/*
 * Carries the input for a new access control entry: the account, the target, the domains to
 * search, an AceType with derived text and allow/deny views, and three labeled checkboxes with
 * their checked states. AceType is the only stored access value; AceTypeText and AccessControlType
 * are both computed from it.
 */
using Proxy.Common.Enums;
using Proxy.Common.Resources;
using Proxy.Common.Utils;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Proxy.Entity.Web
{
    public class NewAce: BrineLioBase
    {
        public DomainInfoCollection SearchDomains { get; set; }
        public string GatewayDomain { get; set; }
        public string ObjectType { get; set; }
        public string UserSID { get; set; }
        public string UserName { get; set; }
        public AceType AceType
        {
            get;
            set;
        }
        /// <summary>
        /// Only AccessAllowed and AccessDenied have text; any other AceType, such as SystemAudit,
        /// gives an empty string.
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
        /// <summary>
        /// Reading maps AccessAllowed to Allow and every other AceType to Deny. Writing stores
        /// AccessAllowed for Allow and AccessDenied for anything else. So once AceType is set to
        /// SystemAudit, AccessControlType reads Deny while AceTypeText is empty.
        /// </summary>
        public AccessControlType AccessControlType
        {
            get
            {
                if (AceType == AceType.AccessAllowed)
                {
                    return AccessControlType.Allow;
                }
                return AccessControlType.Deny;
            }
            set
            {
                AceType = value == AccessControlType.Allow ? AceType.AccessAllowed : AceType.AccessDenied;
            }
        }
        public string TargetId { get; set; }

        public bool DisplayAce { get; set; }
        public bool CheckBox1Checked {get; set; }
        public bool CheckBox2Checked { get; set; }
        public bool CheckBox3Checked { get; set; }
        public string CheckBox1Label { get; set; }
        public string CheckBox2Label { get; set; }
        public string CheckBox3Label { get; set; }
    }
}
