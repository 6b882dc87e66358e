using System;
using System.Collections.Generic;
using System.Security.Principal;

namespace Proxy.Entity.Security
{
    /// <summary>
    /// Proxy Rights List Item
    /// </summary>
    public class ProxyRightsListItem : ProxyBase
    {
        /// <summary>
        /// Rigth's Name
        /// </summary>
        public string RightName { get; set; }

        /// <summary>
        /// Right Type Name
        /// </summary>
        public string RightTypeName { get; set; }

        /// <summary>
        /// BitMask
        /// </summary>
        public int BitMask { get; set; }

        /// <summary>
        /// True when this bit belongs to the object-specific rights rather than the general ones.
        /// </summary>
        public bool IsSpecific { get; set; }

        /// <summary>
        /// An int here, while SecurityAce.RightTypeId is a byte, so a value copied from here must
        /// fit in 0–255.
        /// </summary>
        public int RightTypeId { get; set; }

    }

    /// <summary>
    /// Proxy Rights List
    /// </summary>
    public class ProxyRightsList : ProxyCollectionBase<ProxyRightsListItem>
    {
    }
}
