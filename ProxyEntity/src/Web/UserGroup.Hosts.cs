/*
 * Adds a parent name, a system-group test and a conversion to a flat tree-list row to UserGroup,
 * plus UserGroupCollection constructors.
 */
using System;
using System.Collections.Generic;
using Proxy.Common.Enums;

namespace Proxy.Entity.Web
{
    public partial class UserGroup
    {
        public string ParentGroupName { get; set; }

        /// <summary>Gateway system groups (All Hosts, system info, ...) carry the system bit.</summary>
        public bool IsGroupTypeSystem { get { return (GroupType & GroupType.GrpSystem) == GroupType.GrpSystem; } }

        /// <summary>The row the selected-groups tree list shows.</summary>
        public UserGroupModel ToUserGroupModel()
        {
            // Copies six fields and casts GroupType to int; ParentGroupName is not carried over.
            return new UserGroupModel
            {
                GroupId = GroupId,
                ParentGroupId = ParentGroupId,
                GroupName = GroupName,
                GroupDescription = GroupDescription,
                GroupType = (int)GroupType,
                HostCount = HostCount
            };
        }
    }

    public class UserGroupModel
    {
        public Guid GroupId { get; set; }
        public Guid? ParentGroupId { get; set; }
        public string GroupName { get; set; }
        public string GroupDescription { get; set; }
        public int GroupType { get; set; }
        public int HostCount { get; set; }
    }

    public partial class UserGroupCollection
    {
        public UserGroupCollection() { }

        public UserGroupCollection(IEnumerable<UserGroup> groups) : base(groups) { }
    }
}
