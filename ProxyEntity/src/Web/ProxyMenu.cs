/*
 * Holds a whole menu: its top-level MenuLinkCollection, home link and CSS class, plus access and
 * export flags and an integer export key. All of these are set by callers, and the class has no
 * logic of its own.
 */
using System;

namespace Proxy.Entity.Web
{
    public class ProxyMenu : BrineLioBase
    {
        public bool IsGWAAccessAllowed
        {
            get;
            set;
        }
        public bool HasSubMenu
        {
            get;
            set;
        }
        public string HomeLink
        {
            get;
            set;
        }
        public string MenuClass
        {
            get;
            set;
        }
        public MenuLinkCollection MenuLinks
        {
            get;
            set;
        }
        public bool IsExportAllowed
        {
            get;
            set;
        }
        public Int32 ExportKey
        {
            get;
            set;
        }
    }
}
