using System;
using Proxy.Common.Enums;

namespace Proxy.Entity.Web
{
    /// <summary>
    /// Filter and paging inputs for a host search. Unset strings and null times are left for the
    /// search code to interpret.
    /// </summary>
    public partial class UserHostSearchCriteria : BrineLioBase
    {

        /// <summary>
        /// This will store the group ID
        /// </summary>
        public Guid GroupId
        {
            get;
            set;
        }

        /// <summary>
        /// Get / Set Station name
        /// </summary>
        public string StationName
        {
            get;
            set;
        }

        /// <summary>
        /// Get / Set Machine Name
        /// </summary>
        public string MachineName
        {
            get;
            set;
        }
        /// <summary>
        /// Get / Set User name
        /// </summary>
        public string UserName
        {
            get;
            set;
        }

        /// <summary>
        /// Get / Set Proxy user categroy
        /// </summary>
        public ProxyUserCategory ProxyUserCategory
        {
            get;
            set;
        }
        /// <summary>
        /// Get / Set Connect start time
        /// </summary>
        public DateTime? ConnectStartTime
        {
            // Both bounds are nullable, so either side of the time range can be left open.
            get;
            set;
        }

        /// <summary>
        /// Get / Set Connect end time
        /// </summary>
        public DateTime? ConnectEndTime
        {
            get;
            set;
        }
        /// <summary>
        /// Get / Set Host version
        /// </summary>
        public string HostVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Get / Set Ip address
        /// </summary>
        public string IpAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Get / Set Page number
        /// </summary>
        public Int32 PageNumber
        {
            // PageNumber and RowsPerPage are not range-checked here, so zero or negative values
            // pass through.
            get;
            set;
        }

        /// <summary>
        /// Get / Set Rows per page
        /// </summary>
        public Int32 RowsPerPage
        {
            get;
            set;
        }
        /// <summary>
        /// Get / Set Sort expression
        /// </summary>
        public string SortExpression
        {
            // Passed on as text with no validation in this type.
            get;
            set;
        }

        /// <summary>
        /// Logged in user to get explicit groups
        /// </summary>
        public string LoggedInUser
        {
            get;
            set;
        }
    }
}
