/*
 * Mutable group record: Guid id, name, description, GroupType and integer Ordinal, all settable
 * without validation.
 */
using Proxy.Common.Enums;
using System;
using System.ComponentModel.DataAnnotations;

namespace Proxy.Entity.Group
{
    public class ProxyGroup : ProxySDKBase
    {
        public Guid GroupId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public GroupType Type { get; set; }
        public int Ordinal { get; set; }
    }
}
