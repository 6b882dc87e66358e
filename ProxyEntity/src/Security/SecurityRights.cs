/*
 * Base for a permission entry that wraps one CommonAce along with the account name, SID string and
 * the general and specific rights offered for selection. The ACE supplies AceType,
 * AccessControlType and CurrentMask, while AccessMask is worked out from the selected specific
 * rights, so the two masks can differ. SetAce and the AccessControlType setter replace the ACE
 * object instead of changing it.
 */
using Proxy.Common;
using Proxy.Common.Enums;
using Proxy.Common.Utils;
using System.Runtime.Serialization;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Proxy.Entity.Security
{
    /*********************************
      Defines security rights for objects
      which are a combination of ACE and 
      "user rights" values
    *********************************/
    /// <summary>
    /// Base class for Security Right Entities
    /// </summary>
    public abstract partial class SecurityRights : ProxyBase
    {
        #region Constructors
        /// <summary>
        /// Parameter-less Constructor
        /// </summary>
        protected SecurityRights()
        {
            this.ACE = null;
            // Entries made without an ACE count as additions; CurrentMask reads 0 until SetAce
            // supplies one.
            this.DataState = DataState.Add;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ca"></param>
        protected SecurityRights(CommonAce ca)
        {
            // DataState is not set here, so an entry built from an existing ACE keeps the default
            // value instead of Add.
            this.ACE = ca;
        }

        #endregion

        #region Methods
        /// <summary>
        /// Builds a new ACE with no flags, mask 0 and no callback data, allowing or denying by
        /// accessControlType, then sets UserName via TransformUtils and UserSID from the SID's
        /// string form; CurrentMask is therefore 0 afterwards.
        /// </summary>
        public void SetAce(AccessControlType accessControlType, SecurityIdentifier userSid)
        {
            ACE = new CommonAce((AceFlags)0, (accessControlType == AccessControlType.Allow) ?
                AceQualifier.AccessAllowed : AceQualifier.AccessDenied, 0, userSid, false, null);

            UserName = TransformUtils.UserSIDToName(userSid);
            UserSID = userSid.Value;
        }

        #endregion

        #region Properties
        
        /// <summary>
        /// Key of the inherited flag and the SID ("False|S-1-..."), as the console's editors name an
        /// entry (UniqueIdExt adds the parent). Excluded from serialization because it is derived.
        /// </summary>
        [IgnoreDataMember]
        public string UniqueId { get { return IsInherited.ToString() + "|" + UserSID; } }

        public DataState DataState { get; set; }

        public CommonAce ACE { get; private set; }

        public AceType AceType { get { return ACE.AceType; } }

        public string AceTypeText
        {
            get
            {
                switch (this.AceType)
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

        public AccessControlType AccessControlType
        {
            get
            {
                // Any ACE type other than AccessAllowed, not only AccessDenied, reports Deny.
                return (AceType == AceType.AccessAllowed) ? AccessControlType.Allow : AccessControlType.Deny;
            }
            set
            {
                if (ACE != null)
                {
                    // QualifiedAce exposes its qualifier read-only, so switching allow and deny
                    // rebuilds the ACE, copying flags, mask, SID, callback flag and opaque data;
                    // with no ACE the assignment has no effect.
                    ACE = new CommonAce(ACE.AceFlags, (value == AccessControlType.Allow) ?
                        AceQualifier.AccessAllowed : AceQualifier.AccessDenied, ACE.AccessMask,
                        ACE.SecurityIdentifier, ACE.IsCallback, ACE.GetOpaque());
                }
            }
        }
        
        public string UserName { get; set; }
        
        public string UserSID { get; set; }
        
        public AccessRightCollecton GeneralRights { get; set; }
        
        public AccessRightCollecton SpecificRights { get; set; }
        
        public string PermissionString { get; set; }

        /// <summary>
        /// Determines whether this right has any specific right already selected
        /// </summary>
        public bool IsSpecificPermissionSet
        {
            get
            {
                bool retVal = false;

                // Stops at the first selected right; an empty list gives false.
                foreach (AccessRight apRight in this.SpecificRights)
                {

                    if (apRight.IsSelected)
                    {
                        retVal = true;
                        break;
                    }
                }

                return retVal;
            }
        }

        public int CurrentMask
        {
            get
            {
                // Mask actually held in the ACE, or 0 without one; compare it with AccessMask to
                // see whether the selection differs.
                return (ACE == null) ? 0 : ACE.AccessMask;
            }
        }        
        
        /// <summary>
        /// Combined bit mask of the selected specific rights
        /// </summary>
        public int AccessMask
        {
            get
            {
                int chksum = 0;

                // ORs each selected BitMask: selected 0x1 and 0x4 with an unselected 0x2 give 0x5,
                // overlapping bits merge, and no selection gives 0.
                foreach (AccessRight apRight in this.SpecificRights)
                {

                    if (apRight.IsSelected)
                    {
                        chksum = chksum | apRight.BitMask;
                    }
                }

                return chksum;
            }
        }

        #endregion
    }
}
