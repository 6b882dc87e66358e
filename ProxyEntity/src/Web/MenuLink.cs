/*
 * Describes one menu entry with its text, target controller and action, display flags and CSS
 * class. SubMenuLinks holds child entries of the same type, so menus can nest to any depth.
 */
using System;

namespace Proxy.Entity.Web
{
    public class MenuLink : BrineLioBase
    {
        public string Id
        {
            get;
            set;
        }
        public string ParentId
        {
            get;
            set;
        }
        public bool IsEnabled
        {
            get;
            set;
        }
        public string LinkText
        {
            get;
            set;
        }
        public string LinkController
        {
            get;
            set;
        }
        public string LinkAction
        {
            get;
            set;
        }
        public bool HideWhenDisabled
        {
            get;
            set;
        }
        public string Class
        {
            get;
            set;
        }
        /// <summary>
        /// Null until assigned; a leaf link may leave it unset.
        /// </summary>
        public MenuLinkCollection SubMenuLinks
        {
            get;
            set;
        }
    }
}
