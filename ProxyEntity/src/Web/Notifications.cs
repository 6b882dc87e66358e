/*
 * Wraps a SortListItemCollection of notification entries.
 */
using Proxy.Common.Enums;

namespace Proxy.Entity.Web
{
    public class Notifications : BrineLioBase
    {
        public SortListItemCollection Items { get; set; }
    }
}
