/*
 * Base for a permission entry described by plain values rather than a CommonAce: access mask,
 * allow or deny type, identity names and SID, inheritance with parent id and name, and
 * propagation. Every constructor starts AccessMask equal to CurrentMask; ResetAccessMaskToNew and
 * RecomputeAccesMask change AccessMask alone, the latter from the selected SpecificRights, so
 * CurrentMask keeps the constructed value to compare against. The UniqueId variants build string
 * keys from inheritance flag and SID, optionally adding the parent or the ACE type.
 */
using Proxy.Common.Enums;
using System.Runtime.Serialization;
using System.Security.AccessControl;
using System;

namespace Proxy.Entity.Security
{
    /// <summary>
    /// Base class for Security Right Entities
    /// </summary>
    public abstract partial class SecurityRights2 : ProxyBase
    {
        #region Constructors
        /// <summary>
        /// Parameter-less Constructor
        /// </summary>
        protected SecurityRights2()
        {
            // Defaults describe a non-inherited allow entry on the current object with no parent
            // and an empty mask; identity fields stay null.
            this.AceType = AceType.AccessAllowed;
            this.AccessMask = 0;
            this.CurrentMask = 0;
            this.IsInherited = false;
            this.ParentId = Guid.Empty;
            this.ParentName = null;
            this.PropagationType = PropagationType.CurrentObject;    
        }


        protected SecurityRights2(SecurityAce secAce)
        {
            this.AccessMask = secAce.AccessMask;
            this.CurrentMask = secAce.AccessMask;
            // The type is not read from secAce; this constructor, like the next, sets
            // AccessAllowed.
            this.AceType = AceType.AccessAllowed; 
            this.IdentityName = secAce.IdentitySAMName;
            this.IdentityUPNName = secAce.IdentityUPNName;
            this.UserSID = secAce.IdentitySid;
            this.IdentityType = secAce.IdentityType;
            this.IsInherited = secAce.IsInherited;
            this.ParentId = secAce.ParentId;
            this.ParentName = secAce.ParentName;
            this.PropagationType = secAce.PropagatinType;
        }

        protected SecurityRights2(int accessMask, string identityName, string identitySid, string identityUPNName, ProxyAccountType identityType, bool isAceInherited, Guid parentId, string parentName, PropagationType propagationType)
        {
            this.AccessMask = accessMask;
            this.CurrentMask = accessMask;
            this.AceType = AceType.AccessAllowed;
            this.IdentityName = identityName;
            this.IdentityUPNName = identityUPNName;
            this.UserSID = identitySid;
            this.IdentityType = identityType;
            this.IsInherited = isAceInherited;
            this.ParentId = parentId;
            this.ParentName = parentName;
            this.PropagationType = propagationType;
        }

        /// <summary>
        /// The one constructor accepting an AceType and an EntryId; the others leave EntryId null.
        /// </summary>
        protected SecurityRights2(int accessMask, string identityName, string identitySid, string identityUPNName, ProxyAccountType identityType, bool isAceInherited, Guid parentId, string parentName, PropagationType propagationType, AceType aceType, string entryId)
        {
            this.AccessMask = accessMask;
            this.CurrentMask = accessMask;
            this.AceType = aceType;
            this.IdentityName = identityName;
            this.IdentityUPNName = identityUPNName;
            this.UserSID = identitySid;
            this.IdentityType = identityType;
            this.IsInherited = isAceInherited;
            this.ParentId = parentId;
            this.ParentName = parentName;
            this.PropagationType = propagationType;
            this.EntryId = entryId;
        }
        #endregion

        #region Methods


        public void ResetAccessMaskToNew()
        {
            this.AccessMask = 0x1;
        }

        /// <summary>
        /// Recompute Accessmask
        /// </summary>
        public void RecomputeAccesMask()
        {
            // Needs SpecificRights to be set, because ComputedAccessMask enumerates it.
            this.AccessMask = this.ComputedAccessMask;
        }

        #endregion

        #region Properties

        public int AccessMask { get; private set; }

        /// <summary>
        /// Private setters; neither ResetAccessMaskToNew nor RecomputeAccesMask touches CurrentMask
        /// or AceType.
        /// </summary>
        public int CurrentMask { get; private set; }
        public AceType AceType { get; private set; }

        public string IdentityName { get; set; }

        public string IdentityUPNName { get; set; }

        public ProxyAccountType IdentityType { get; set; }

        public string UserSID { get; set; }

        public bool IsInherited { get; set; }

        public Guid ParentId { get; set; }

        public string ParentName { get; set; }

        public PropagationType PropagationType { get; set; }

        public AccessRightCollecton GeneralRights { get; set; }

        public AccessRightCollecton SpecificRights { get; set; }
        
        public string GeneralRightsKey 
        {
            // Appends "General" to SpecificRightsKey: "Data" gives "DataGeneral", and an unset key
            // gives just "General", since concatenating null adds nothing.
            get { return this.SpecificRightsKey + "General"; }
        }

        public string SpecificRightsKey { get; set; }

        public string PermissionString { get; set; }

        public DataState CurrentState { get; set; }

        public int ComputedAccessMask
        {
            get
            {
                int access = 0;

                // Selected masks 0x2 and 0x8 give 0xA; nothing selected gives 0.
                foreach (AccessRight apRight in this.SpecificRights)
                {
                    if (apRight.IsSelected)
                    {
                        access = access | apRight.BitMask;
                    }
                }

                return access;
            }
        }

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

        /// <summary>
        /// These keys are derived from other properties, so serialization skips them; this one
        /// looks like "False|S-1-...".
        /// </summary>
        [IgnoreDataMember]
        public string UniqueId { get { return this.IsInherited.ToString() + "|" + this.UserSID; } }

        /// <summary>
        /// ParentId is formatted with "B", in braces with hyphens, giving for example
        /// "True|S-1-...|{...}".
        /// </summary>
        [IgnoreDataMember]
        public string UniqueIdExt { get { return this.IsInherited.ToString() + "|" + this.UserSID + "|" + this.ParentId.ToString("B"); } }

        /// <summary>
        /// Adding Allow or Deny keeps an allow and a deny entry for one SID apart; other ACE types
        /// end in an empty segment.
        /// </summary>
        [IgnoreDataMember]
        public string UniqueIdWithACE { get { return this.IsInherited.ToString() + "|" + this.UserSID + "|" + this.AceTypeText; } }

        public string EntryId { get; set; }

        #endregion
    }
}
