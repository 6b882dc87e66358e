using System;
using System.Linq;
using Proxy.Common.Enums;

namespace Proxy.Entity.Security
{
    /// <summary>
    /// Wrapper for Winows DACL Entry.  
    /// </summary>
    public class SecurityAce : ProxyBase
    {
        /// <summary>
        /// Id of Permissions Entry Identity
        /// </summary>
        public int IdentityId { get; set; }

        /// <summary>
        /// Three name in Domain\Name Format
        /// </summary>
        public string IdentitySAMName { get; set; }

        /// <summary>
        /// Three name in "Name@Domain.Name" Format
        /// </summary>
        public string IdentityUPNName { get; set; }

        /// <summary>
        /// Identity Sid
        /// </summary>
        public string IdentitySid { get; set; }

        /// <summary>
        /// The kind of account the entry's identity is, as a ProxyAccountType value.
        /// </summary>
        public ProxyAccountType IdentityType { get; set; }

        /// <summary>
        /// Related to the rights identifier defined in Rights tables.
        /// </summary>
        public byte RightTypeId { get; set; }

        /// <summary>
        /// Access Rights Mask for
        /// </summary>
        public int AccessMask { get; set; }

        /// <summary>
        /// True if it was inherited from parent object
        /// </summary>
        public bool IsInherited { get; set;}

        /// <summary>
        /// Guid of Parent Object
        /// </summary>
        public Guid ParentId { get; set; }

        /// <summary>
        /// Parent Object Name
        /// </summary>
        public string ParentName { get; set; }

        /// <summary>
        /// Id of the parent of this parent
        /// </summary>
        public Guid ContextId { get; set; }

        /// <summary>
        /// Name of the parent of this parent
        /// </summary>
        public string ContextName { get; set; }

        /// <summary>
        /// Control Inheritance Flags merged with Propagation Flags
        /// </summary>
        public Boolean InheritPermissions { get; set; }

        /// <summary>
        /// Propagation Rules
        /// </summary>
        public PropagationType PropagatinType { get; set; }
    }

    /// <summary>
    /// Holds SecurityAce items; it starts empty.
    /// </summary>
    public class SecurityAceCollection : ProxyCollectionBase<SecurityAce>
    {
        public SecurityAceCollection()
            : base()
        {
        }
    }
}
