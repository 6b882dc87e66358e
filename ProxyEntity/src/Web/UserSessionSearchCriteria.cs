/*
 * Holds search filters, paging and sort input for session queries. Nullable time and span fields
 * let a filter be left unset, and no member validates or combines the values.
 */
using System;
using Proxy.Common;
using Proxy.Common.Enums;

namespace Proxy.Entity.Web
{
    public partial class UserSessionSearchCriteria : BrineLioBase
    {
        public string StationName { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public string StartedBy { get; set; }
        public int? StartRecSpan { get; set; }
        public int? EndRecSpan { get; set; }
        public string UserName { get; set; }
        public ProxyUserCategory UserCategory { get; set; }
        public int PageNumber { get; set; }
        public int RowsPerPage { get; set; }
        public string SortExpression { get; set; }
        public string WorkstationUser { get; set; }
    }
}
