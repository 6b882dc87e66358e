/*
 * Menu model for one object: its id, key and a collection of links.
 */
using System;
using Proxy.Common.Enums;

namespace Proxy.Entity.Web
{
    public class ContextMenu : BrineLioBase
    {
        public string MenuId
        {
            get
            {
                // The braces are stripped from ObjectId, e.g. "{ab-12}" gives "mab-12". Reading
                // this while ObjectId is null throws.
                return "m" + ObjectId.Replace("{", "").Replace("}", "");
            }
        }

        public string ObjectId { get; set; }

        public string ObjectKey { get; set; }

        public ContextMenuLinkCollection Items { get; set; }
    }
}
