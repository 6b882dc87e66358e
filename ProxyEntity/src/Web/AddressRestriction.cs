/*
 * Groups an access mode, a network target and restriction entries; GatewayProtocolDescriptor
 * converts it to and from comma-separated address lists.
 */
using System;
using Proxy.Common.Enums;
using Proxy.Common;

namespace Proxy.Entity.Web
{
    public class AddressRestriction : BrineLioBase
    {
        public String Protocol { get; set; }
        public NetworkTarget NetworkTarget { get; set; }
        public AccessMode AccessMode { get; set; }
        public RestrictionEntryCollection RestrictionEntries { get; set; }
    }
}
