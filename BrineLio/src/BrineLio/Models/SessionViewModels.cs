using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Proxy.Common;
using System.Web.Security;
using System.Web;
using Proxy.Common.Enums;
using Proxy.Entity.Web;
using Kendo.Mvc.UI;
using Proxy.Entity;

namespace BrineLio.Models
{
    /// <summary>
    /// Tree-node models that implement Kendo's IHierarchicalItem, each holding its children in an
    /// Items list of its own type so a tree can nest to any depth. Both types expose a read-only
    /// lowercase expanded that mirrors Expanded. Items has no initializer and the constructors are
    /// empty, so Items is null until it is assigned.
    /// </summary>
    public class PrxTreeViewItemModel : IHierarchicalItem
    {
        #region Constructors

        public PrxTreeViewItemModel()
        { }

        #endregion

        #region IHierarchicalItem

        /// <summary>
        /// The @ prefix lets the property be named checked, which is a C# keyword.
        /// </summary>
        public bool @checked { get; set; }
        public bool enabled { get; set; }


        public bool Encoded { get; set; }
        public bool selected { get; set; }
        public bool Expanded { get; set; }

        /// <summary>
        /// Read-only mirror of Expanded; setting Expanded changes both.
        /// </summary>
        public bool expanded
        {
            get { return Expanded; }
        }

        public bool HasChildren { get; set; }
        public string Id { get; set; }
        public List<PrxTreeViewItemModel> Items { get; set; }
        public string Text { get; set; }
        public bool IP { get; set; }

        #endregion
    }

    public class TreeViewNode : IHierarchicalItem
    {
        #region Constructors

        public TreeViewNode()
        { }

        #endregion

        #region IHierarchicalItem

        public bool Expanded { get; set; }

        /// <summary>
        /// Same read-only mirror of Expanded as in PrxTreeViewItemModel.
        /// </summary>
        public bool expanded
        {
            get { return Expanded; }
        }

        public bool HasChildren { get; set; }
        public string Id { get; set; }
        public List<TreeViewNode> Items { get; set; }
        public string Text { get; set; }
        public string Desc { get; set; }
        public string CM { get; set; }

        #endregion
    }

}
