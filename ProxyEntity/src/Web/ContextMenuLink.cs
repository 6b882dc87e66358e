/*
 * One menu entry with its text, action and type, plus a typed collection of such entries.
 */
using Proxy.Common.Enums;

namespace Proxy.Entity.Web
{
    public class ContextMenuLink : BrineLioBase
    {
        public string LinkText { get; set; }

        public string LinkAction { get; set; }

        public ContextMenuLinkType LinkType { get; set; }
    }

    public class ContextMenuLinkCollection : ProxyCollectionBase<ContextMenuLink>
    {
    }
}
