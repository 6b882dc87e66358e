/*
 * Holds fixed identifiers for reserved host groups and the option lists for the sort controls of
 * the hosts and audit grids. Each Guid property builds a new Guid from a constant string on every
 * read, so comparisons by value, as in IsTopLevelGroup, stay consistent. GetSortListItems picks a
 * list by grid name and returns it as a List.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Proxy.Data;
using Kendo.Mvc.UI;
using Proxy.Entity;
using Proxy.Entity.Web;
using BrineLio.Core;
using Proxy.Common;
using Proxy.PrxException;
using Proxy.Common.Enums;

namespace BrineLio.Models
{
    public static class SessionRepository
    {
        #region Properties

        public static Guid AllHostId
        {
            get { return new Guid("5C11BD82-CFAA-11DE-847B-005056C00008"); }
        }

        public static Guid MyHostId
        {
            get { return new Guid("5C11BD8F-CFAA-11DE-847B-005056C00008"); }
        }

        /// <summary>
        /// Computed by subtracting GroupTypeHost from GroupTypeAll on the enum's underlying values
        /// and casting the result back to GroupType.
        /// </summary>
        public static GroupType MyHostIdGroupType { get { return (GroupType)(GroupType.GroupTypeAll - GroupType.GroupTypeHost); } }

        public static Guid UnmanagedGroupId
        {
            get { return new Guid("5C11BD8A-CFAA-11DE-847B-005056C00008"); }
        }

        public static Guid SystemGroupId
        {
            get { return new Guid("5C11BD84-CFAA-11DE-847B-005056C00008"); }
        }

        public static Guid RecordingsofDeletedHostsId
        {
            get { return new Guid("5C11BD92-CFAA-11DE-847B-005056C00008"); }
        }

        #endregion

        #region Properties

        public static bool IsTopLevelGroup(Guid groupId)
        {
            // Only AllHostId, UnmanagedGroupId and SystemGroupId count as top level; MyHostId and
            // RecordingsofDeletedHostsId do not.
            return (groupId == AllHostId || groupId == UnmanagedGroupId || groupId == SystemGroupId);
        }

        #endregion

        #region Methods

        public static IEnumerable<SortListItem> GetSortListItems(string gridName, bool isRecordingSupported)
        {
            // Grid names are matched exactly and case-sensitively, and any other name throws
            // BrineLioException.
            switch (gridName)
            {
                case "grdHosts":
                    return GetHostsSortList(isRecordingSupported).ToList();
                case "grdAudit":
                    return GetAuditSortList().ToList();
                default:
                    throw new BrineLioException("Unknown Grid id to get sortlistitems");
            }
        }

        private static SortListItemCollection GetHostsSortList(bool isRecordingSupported)
        {
            var hostSortItems = new SortListItemCollection();
            // Each Value is sort text made of one or more "column DIRECTION" pairs separated by
            // commas, for example "ReverseConnect DESC,ReverseConnectTime DESC".
            hostSortItems.Add(new SortListItem() { Text = "Connections for Services", Value = "StartTime DESC" });
            hostSortItems.Add(new SortListItem() { Text = "Active Reverse Connection", Value = "ReverseConnect DESC,ReverseConnectTime DESC" });

            // The recordings option is added last and only when recording is supported, so the
            // list has two or three entries.
            if (isRecordingSupported)
                hostSortItems.Add(new SortListItem() { Text = "Active Recordings", Value = "ActiveRecording DESC,RecordingStartTime DESC" });

            return hostSortItems;
        }

        private static SortListItemCollection GetAuditSortList()
        {
            var auditSortItems = new SortListItemCollection();
            // Values are numeric codes held as strings. List order sets display order, and the
            // codes are not in numeric order: 5 comes after 8, and 7 does not appear.
            auditSortItems.Add(new SortListItem() { Text = "All Services", Value = "0" });
            auditSortItems.Add(new SortListItem() { Text = "Remote Control", Value = "1" });
            auditSortItems.Add(new SortListItem() { Text = "Clipboard", Value = "2" });
            auditSortItems.Add(new SortListItem() { Text = "File Transfer", Value = "3" });
            auditSortItems.Add(new SortListItem() { Text = "Remote Printing", Value = "4" });
            auditSortItems.Add(new SortListItem() { Text = "Chat", Value = "6" });
            auditSortItems.Add(new SortListItem() { Text = "Remote Speaker", Value = "8" });
            auditSortItems.Add(new SortListItem() { Text = "Remote Management", Value = "5" });
            auditSortItems.Add(new SortListItem() { Text = "Remote Terminal", Value = "9" });
            return auditSortItems;
        }

        #endregion
    }
}
