/*
 * Row model for one active concurrent user. Raw values are stored as they are set, and read-only
 * properties turn them into display text on each read. The id becomes a string, the user category
 * goes through the inherited GetUserCategoryDisplay, and the start time is formatted with the
 * row's own DateTimeFormat by ProxyUtils.ToDateTimeString.
 */
using System;
using Proxy.Common.Enums;
using Proxy.Common.Utils;

namespace Proxy.Entity.Web
{
    public partial class ActiveConcurrentUser : BrineLioBase
    {
        public string AuthenticatedUser { get; set; }

        public long ConcurrentId { get; set; }

        /// <summary>
        /// Gives the decimal text of ConcurrentId, e.g. 42 gives "42", so the id can serve as a
        /// string key.
        /// </summary>
        public string ConcurrentIdKey 
        {
            get
            {
                return ConcurrentId.ToString();
            }
        }

        public int LicenseCount { get; set; }

        public string IpAddress { get; set; }

        public int ConnectedHostCount { get; set; }

        public ProxyUserCategory UserCategory { get; set; }

        public string UserCategoryDisplay
        {
            get
            {
                // Recomputed from UserCategory on every read, so it follows later changes to the
                // category.
                return GetUserCategoryDisplay(UserCategory);
            }
        }

        public Guid? WorkstationId { get; set; }

        public string DateTimeFormat { get; set; }

        public DateTime StartTime { get; set; }

        public string StartTimeDisplay
        {
            get
            {
                // Uses whatever DateTimeFormat holds when it is read, so set the format before the
                // row is displayed.
                return ProxyUtils.ToDateTimeString(StartTime, DateTimeFormat);
            }
        }

        public string GatewayAdminImage { get; set; }

        public string MasterImage { get; set; }

        public string ConnWindowImage { get; set; }

        public string ConnMasterImage { get; set; }

        public string WebConsoleImage { get; set; }

        public int TotalCount { get; set; }
    }

    public class ActiveConcurrentUserCollection : ProxyCollectionBase<ActiveConcurrentUser>
    {
    }
}
