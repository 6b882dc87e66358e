namespace Proxy.Entity.Web
{
    using System;
    using System.Linq;
    using System.Text;
    using Proxy.Common;
    using Proxy.Common.Enums;
    using Proxy.Common.Resources;

    public partial class AutoRecordingGroupsList : SettingItemBase
    {
        /// <summary>
        /// Property representing the field value
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Property representing the list that has information regarding identifiers of each group and link to groups
        /// </summary>
        public GroupsListItemCollection GroupsList { get; set; }

        /// <summary>
        /// Property that represents the GroupsList, dialog will use that for the current state of the page
        /// </summary>
        public GroupsListItemCollection GroupsListDialog
        {
            get
            {
                // Clears every selection before re-marking, so groups dropped from Value since the
                // last read do not stay selected.
                foreach (GroupsListItem item in this.GroupsList)
                {
                    item.IsSelected = false;
                }

                // Every id in Value must parse as a Guid; the empty entry of an empty Value is
                // skipped.
                foreach (string groupId in this.GroupsArray.Where(id => id.Length > 0))
                {
                    // Ids with no matching entry in GroupsList are ignored rather than reported.
                    GroupsListItem item = (from g in this.GroupsList where g.GroupId == Guid.Parse(groupId) select g).FirstOrDefault();
                    if (item != null)
                    {
                        item.IsSelected = true;
                    }
                }

                // Returns the same collection as GroupsList, so reading this property also changes
                // IsSelected on GroupsList's items.
                return this.GroupsList;
            }
        }

        /// <summary>
        /// Property representing AutoRecordingMaxAccess
        /// </summary>
        public int AutoRecMaxAccess { get; set; }

        /// <summary>
        /// Gets the list of groups that are part of Groups name
        /// </summary>
        public string[] GroupsArray
        {
            get
            {
                // Value must not be null; "a,b" splits into two ids, and "" splits into one empty
                // entry.
                return this.Value.Split(new char[] { ',' });
            }
        }

        /// <summary>
        /// Gets a comma separated list of Group names
        /// </summary>
        public string GroupsDisplayList
        {
            set { this.displayList = value; }
            get
            {
                if (this.displayList != null) return this.displayList;
                GroupsListItem item;
                StringBuilder groups = new StringBuilder();

                foreach (string group in this.GroupsArray.Where(id => id.Length > 0))
                {
                    item = (from g in this.GroupsList where g.GroupId == Guid.Parse(@group) select g).FirstOrDefault();

                    // The separator goes before each entry after the first, so "id1,id2" gives
                    // "Name1,Name2" with no trailing comma.
                    groups.Append(groups.Length > 0 ? "," : string.Empty);
                    // An id with no matching group still adds an empty slot, so an unknown id in
                    // the middle gives "Name1,,Name3".
                    groups.Append(item != null ? item.GroupName : string.Empty);
                }

                return groups.ToString();
            }
        }
    }
}
