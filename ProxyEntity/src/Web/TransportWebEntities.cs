using System;
using System.Linq;
using Proxy.Common.Enums;
using Proxy.Common;

namespace Proxy.Entity.Web
{
    /// <summary>
    /// The local addresses a protocol may bind to, with each one's selection state.
    /// </summary>
    public class ProtocolBindings : BrineLioBase
    {
        public string Protocol { get; set; }

        /// <summary>
        /// Displays a check in all checkboxes if true
        /// </summary>
        public Boolean AllSelected { get; set; }
        public ProtocolBindingItemCollection BindingEntries { get; set; }
    }

    /// <summary>
    /// One local address offered for binding.
    /// </summary>
    public class ProtocolBindingItem : BrineLioBase
    {
        /// <summary>
        /// Identifier of the item, derived from its IP address.
        /// </summary>
        public string Id { get; set; }
        public string IPAddress { get; set; }
        public bool IsSelected { get; set; }
    }

    /// <summary>
    /// Collection of binding addresses.
    /// </summary>
    public class ProtocolBindingItemCollection : ProxyCollectionBase<ProtocolBindingItem>
    {
    }

}
