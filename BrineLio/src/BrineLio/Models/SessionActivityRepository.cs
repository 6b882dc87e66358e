/*
 * Turns Kendo grid requests into calls on PrxActiveDataManager for live activity data: hosts, host
 * and master services, clients, recordings, host connections and concurrent users, plus
 * single-record lookups by id. Most paged methods turn the request's Sorts into a comma-separated
 * clause of "column ASC" or "column DESC" pairs. Members that fail IsSafeSortMember are dropped,
 * and several grid field names are renamed to table-prefixed columns. The clause goes to the
 * manager with the page number reduced by one and the page size. Each call creates its own data
 * manager in a using block, so no state is shared between calls and the manager is disposed once
 * the call returns.
 */
using Kendo.Mvc.UI;
using Proxy.Common;
using Proxy.Data;
using Proxy.Entity;
using Entity = Proxy.Entity;
using Proxy.Entity.Web;
using Proxy.PrxException;
using BrineLio.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;


namespace BrineLio.Models
{
    public static class SessionActivityRepository
    {
        /// <summary>
        /// Accepts a member name only when it is non-empty and every character is a letter, digit,
        /// underscore or dot, so "PA.StartTime" passes while "Start Time" or "StartTime;x" fail.
        /// The callers splice the name straight into the sort text, so this check decides what text
        /// can reach the clause.
        /// </summary>
        private static bool IsSafeSortMember(string memberName)
        {
            return !string.IsNullOrEmpty(memberName) && memberName.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '.');
        }

        internal static ActiveHostCollection ActiveHosts([DataSourceRequest] DataSourceRequest request, int tokenId, out int totalCount, TimeSpan localTimeOffset, string dateTimeFormat, bool encodeStationName = false)
        {
            StringBuilder sortClause = new StringBuilder();

            // With no Sorts, or when every member is rejected, the clause stays empty and an empty
            // string is passed to the manager.
            if (request.Sorts != null)
            {
                bool firstNdx = true;

                foreach (var item in request.Sorts)
                {
                    // A rejected member is skipped before the separator step and firstNdx is left
                    // unchanged, so the clause never starts with ", " or gets a doubled one.
                    if (!IsSafeSortMember(item.Member))
                        continue;

                    if (!firstNdx)
                        sortClause.Append(", ");

                    string memberName = item.Member;

                    // Known grid fields map to table-qualified columns, and any other accepted
                    // name passes through as written. Example: Sorts [IpAddress ascending,
                    // StartTime descending] yields "PAM.IpAddressSortable ASC, PA.StartTime DESC".
                    if (memberName.Equals("IpAddress"))
                        memberName = "PAM.IpAddressSortable";
                    else if (memberName.Equals("AuthenticatedUser"))
                        memberName = "PAM.AuthenticatedUser";
                    else if (memberName.Equals("StartTime"))
                        memberName = "PA.StartTime";

                    // Any direction other than Ascending is written as DESC.
                    sortClause.AppendFormat("{0} {1}", memberName, (item.SortDirection == System.ComponentModel.ListSortDirection.Ascending) ? "ASC" : "DESC");

                    firstNdx = false;
                }
            }

            using (PrxActiveDataManager dm = new PrxActiveDataManager())
            {
                // The page number is reduced by one, so page 1 is sent as 0; totalCount is filled
                // by the manager through the out parameter.
                return dm.GetActiveHostData(tokenId, request.Page - 1, request.PageSize, sortClause.ToString(), out totalCount, localTimeOffset, dateTimeFormat, encodeStationName);
            }


        }

        /// <summary>
        /// Returns the services for the host given by hostKey, with no paging or sorting applied
        /// here.
        /// </summary>
        internal static IEnumerable<ActiveHostService> ActiveHostServicesView(string hostKey, TimeSpan localTimeOffset, string dateTimeFormat)
        {

            using (PrxActiveDataManager dm = new PrxActiveDataManager())
            {
                return dm.GetActiveHostServices(hostKey, localTimeOffset, dateTimeFormat).AsEnumerable();
            }
        }

        /// <summary>
        /// Passes the token, client key, process id, host key and display settings to the manager,
        /// which builds the list.
        /// </summary>
        internal static IEnumerable<ActiveMasterService> ActiveMasterServicesView(string clientKey, Guid processId, string hostKey, TimeSpan localTimeOffset, int tokenId, string dateTimeFormat)
        {
            using (PrxActiveDataManager dm = new PrxActiveDataManager())
            {
                return dm.GetActiveMasterServices(tokenId, clientKey, processId, hostKey, localTimeOffset, dateTimeFormat).AsEnumerable();
            }
        }

        /// <summary>
        ///  Gets the active clients
        /// </summary>
        /// <param name="request"></param>
        /// <param name="totalCount"></param>
        /// <returns></returns>
        internal static ActiveClientCollection ActiveClients([DataSourceRequest] DataSourceRequest request,
            bool clientPerm, bool masterPerm, out int totalCount, TimeSpan localTimeOffset, int identityId, string dateTimeFormat)
        {
            // Unlike the other sorted listings, no names are remapped here, so each accepted grid
            // member reaches the manager exactly as the grid sent it.
            var sortClause = new StringBuilder();
            bool firstTime = true;

            if (request.Sorts != null)
            {
                // build sort clause
                foreach (var item in request.Sorts)
                {
                    if (!IsSafeSortMember(item.Member))
                        continue;

                    if (!firstTime)
                        sortClause.Append(", ");

                    string memberName = item.Member;
                    sortClause.AppendFormat("{0} {1}", memberName, (item.SortDirection == System.ComponentModel.ListSortDirection.Ascending) ? "ASC" : "DESC");

                    firstTime = false;
                }
            }

            using (PrxActiveDataManager dm = new PrxActiveDataManager())
            {
                // The identity and the client and master permission flags go to the manager
                // together with the paging and sort clause.
                return dm.GetActiveClientData(identityId, clientPerm, masterPerm, request.Page - 1, request.PageSize, sortClause.ToString(), out totalCount, localTimeOffset, dateTimeFormat);
            }
        }

        internal static ActiveRecordingCollection ActiveRecordings(string hostKey, bool displayAll, TimeSpan localTimeOffset, int tokenId, int identityId, string dateTimeFormat)
        {
            // Wraps the paged overload with a fixed first page of 10 rows and no sorts, so the
            // sort clause is empty; nAny receives the total count, which is discarded.
            int nAny = 0;
            // default to a preconfigured number of items we consider reasonable for the landing page
            return ActiveRecordings(new DataSourceRequest { Page = 1, PageSize = 10 }, hostKey, displayAll, out nAny, localTimeOffset, tokenId, identityId, dateTimeFormat);
        }

        /// <summary>
        ///  Gets the ActiveRecordings
        /// </summary>
        /// <param name="request"></param>
        /// <param name="totalCount"></param>
        /// <returns></returns>
        internal static ActiveRecordingCollection ActiveRecordings([DataSourceRequest] DataSourceRequest request, string hostKey, bool displayAll,
            out int totalCount, TimeSpan localTimeOffset, int tokenId, int identityId, string dateTimeFormat)
        {
            StringBuilder sortClause = new StringBuilder();

            if (request.Sorts != null)
            {
                bool firstNdx = true;

                foreach (var item in request.Sorts)
                {
                    if (!IsSafeSortMember(item.Member))
                        continue;

                    if (!firstNdx)
                        sortClause.Append(", ");

                    string memberName = item.Member;

                    // Maps display fields to PW and PAR columns; for example, StartTimeDisplay is
                    // sorted as PAR.StartTime.
                    if (memberName.Equals("StationName"))
                        memberName = "PW.StationName";
                    else if (memberName.Equals("WorkstationUser"))
                        memberName = "PAR.WorkstationUser";
                    else if (memberName.Equals("StartedBy"))
                        memberName = "PAR.StartedBy";
                    else if (memberName.Equals("StartTimeDisplay"))
                        memberName = "PAR.StartTime";
                    else if (memberName.Equals("RelativeStopTime"))
                        memberName = "PAR.RelativeStopTime";

                    sortClause.AppendFormat("{0} {1}", memberName, (item.SortDirection == System.ComponentModel.ListSortDirection.Ascending) ? "ASC" : "DESC");

                    firstNdx = false;
                }
            }

            using (PrxActiveDataManager dm = new PrxActiveDataManager())
            {
                // identityId, displayAll, tokenId and hostKey are forwarded, and the final
                // argument is always false here.
                return dm.GetActiveRecordings(identityId, displayAll, request.Page - 1, request.PageSize, sortClause.ToString(), out totalCount, localTimeOffset, tokenId, hostKey, dateTimeFormat, false);
            }
        }

        internal static HostControlConnectionCollection ActiveReverseConnections([DataSourceRequest] DataSourceRequest request, string hostId, out int totalCount, TimeSpan localTimeOffset, int tokenId, string dateTimeFormat)
        {
            StringBuilder sortClause = new StringBuilder();

            if (request.Sorts != null)
            {
                bool firstNdx = true;

                foreach (var item in request.Sorts)
                {
                    if (!IsSafeSortMember(item.Member))
                        continue;

                    if (!firstNdx)
                        sortClause.Append(", ");

                    string memberName = item.Member;

                    // Maps display fields to PHC columns; for example, TransienceType sorts by
                    // PHC.Transience and Subscription by PHC.Tenant.
                    if (memberName.Equals("IpAddress"))
                        memberName = "PHC.IpAddressSortable";
                    else if (memberName.Equals("TransienceType"))
                        memberName = "PHC.Transience";
                    else if (memberName.Equals("HostName"))
                        memberName = "PHC.HostName";
                    else if (memberName.Equals("StartTimeDisplay"))
                        memberName = "PHC.StartTime";
                    else if (memberName.Equals("Subscription"))
                        memberName = "PHC.Tenant";

                    sortClause.AppendFormat("{0} {1}", memberName, (item.SortDirection == System.ComponentModel.ListSortDirection.Ascending) ? "ASC" : "DESC");

                    firstNdx = false;
                }
            }

            using (PrxActiveDataManager dm = new PrxActiveDataManager())
            {
                // Shares GetActiveHostConnectionData with ActiveHostStatusUpdates. This call
                // passes true in that flag position and the other passes false, and apart from the
                // sort clause that flag is the only argument that differs.
                return dm.GetActiveHostConnectionData(tokenId, request.Page - 1, request.PageSize, sortClause.ToString(), out totalCount, localTimeOffset, true, dateTimeFormat);
            }
        }

        internal static HostControlConnectionCollection ActiveHostStatusUpdates([DataSourceRequest] DataSourceRequest request, string hostId, out int totalCount, TimeSpan localTimeOffset,
            int tokenId, string dateTimeFormat)
        {
            StringBuilder sortClause = new StringBuilder();

            if (request.Sorts != null)
            {
                bool firstNdx = true;

                foreach (var item in request.Sorts)
                {
                    if (!IsSafeSortMember(item.Member))
                        continue;

                    if (!firstNdx)
                        sortClause.Append(", ");

                    string memberName = item.Member;

                    // Uses the same PHC mapping as ActiveReverseConnections for IpAddress,
                    // HostName and StartTimeDisplay, and adds the inbound and connected display
                    // columns.
                    if (memberName.Equals("IpAddress"))
                        memberName = "PHC.IpAddressSortable";
                    else if (memberName.Equals("IsInboundDisplay"))
                        memberName = "PHC.IsInbound";
                    else if (memberName.Equals("IsConnectedDisplay"))
                        memberName = "PHC.IsConnected";
                    else if (memberName.Equals("HostName"))
                        memberName = "PHC.HostName";
                    else if (memberName.Equals("StartTimeDisplay"))
                        memberName = "PHC.StartTime";

                    sortClause.AppendFormat("{0} {1}", memberName, (item.SortDirection == System.ComponentModel.ListSortDirection.Ascending) ? "ASC" : "DESC");

                    firstNdx = false;
                }
            }

            using (PrxActiveDataManager dm = new PrxActiveDataManager())
            {
                // Passes false where ActiveReverseConnections passes true.
                return dm.GetActiveHostConnectionData(tokenId, request.Page - 1, request.PageSize, sortClause.ToString(), out totalCount, localTimeOffset, false, dateTimeFormat);
            }
        }

        internal static ActiveConcurrentUserCollection ActiveConcurrentUsers([DataSourceRequest] DataSourceRequest request,
            out int totalCount, TimeSpan localTimeOffset, string dateTimeFormat)
        {
            StringBuilder sortClause = new StringBuilder();

            if (request.Sorts != null)
            {
                bool firstNdx = true;

                foreach (var item in request.Sorts)
                {
                    if (!IsSafeSortMember(item.Member))
                        continue;

                    if (!firstNdx)
                        sortClause.Append(", ");

                    string memberName = item.Member;

                    // Concurrent-user display fields map to T1 columns; for example,
                    // UserCategoryDisplay sorts by T1.UserCategory.
                    if (memberName.Equals("UserCategoryDisplay"))
                        memberName = "T1.UserCategory";
                    else if (memberName.Equals("IpAddress"))
                        memberName = "T1.IpAddressSortable";
                    else if (memberName.Equals("StartTimeDisplay"))
                        memberName = "T1.StartTime";
                    else if (memberName.Equals("AuthenticatedUser"))
                        memberName = "T1.AuthenticatedUser";

                    sortClause.AppendFormat("{0} {1}", memberName, (item.SortDirection == System.ComponentModel.ListSortDirection.Ascending) ? "ASC" : "DESC");

                    firstNdx = false;
                }
            }

            using (PrxActiveDataManager dm = new PrxActiveDataManager())
            {
                // Unlike the other paged listings, no token or identity is passed, only the
                // paging, sort clause, offset and format.
                return dm.GetActiveConcurrentData(request.Page - 1, request.PageSize, sortClause.ToString(), out totalCount, localTimeOffset, dateTimeFormat);
            }
        }

        internal static ActiveConcurrentUserDetailCollection ActiveConcurrentUsersDetail([DataSourceRequest] DataSourceRequest request,
            out int totalCount, TimeSpan localTimeOffset, Guid concurrentId, int identityId, bool clientPerm, bool masterPerm, string dateTimeFormat)
        {
            // Only the paging from the request is used and its Sorts are ignored; the concurrent
            // id, identity and permission flags go to the manager.
            using (PrxActiveDataManager dm = new PrxActiveDataManager())
            {
                return dm.GetActiveConcurrentDetailData(request.Page - 1, request.PageSize, out totalCount, localTimeOffset, concurrentId, identityId, clientPerm, masterPerm, dateTimeFormat);
            }
        }

        /// <summary>
        /// Each by-id lookup below forwards one Guid to the matching manager getter inside its own
        /// data manager.
        /// </summary>
        internal static Entity.Active.ConcurrentUserData ActiveConcurrentUserById(Guid concurrentId)
        {
            using (PrxActiveDataManager dm = new PrxActiveDataManager())
            {
                return dm.GetActiveConcurrentUserById(concurrentId);
            }

        }

        internal static Entity.Active.ClientData ActiveClientById(Guid clientId)
        {
            using (PrxActiveDataManager dm = new PrxActiveDataManager())
            {
                return dm.GetActiveClientById(clientId);
            }

        }

        internal static Entity.Active.HostData ActiveHostById(Guid hostId)
        {
            using (PrxActiveDataManager dm = new PrxActiveDataManager())
            {
                return dm.GetActiveHostById(hostId);
            }

        }

        internal static Entity.Active.MasterData ActiveMasterById(Guid masterId)
        {
            using (PrxActiveDataManager dm = new PrxActiveDataManager())
            {
                return dm.GetActiveMasterById(masterId);
            }

        }

        internal static Entity.Active.RecordingData ActiveRecordingById(Guid recordingId)
        {
            using (PrxActiveDataManager dm = new PrxActiveDataManager())
            {
                // The recording lookup always passes false as its second argument.
                return dm.GetActiveRecordingById(recordingId, false);
            }

        }

        internal static Entity.Active.HostConnectionData ActiveHostConnectionById(Guid hostId, bool isControlConnection)
        {
            using (PrxActiveDataManager dm = new PrxActiveDataManager())
            {
                // isControlConnection is forwarded unchanged along with the id.
                return dm.GetActiveHostConnectionById(hostId, isControlConnection);
            }

        }
    }
}
