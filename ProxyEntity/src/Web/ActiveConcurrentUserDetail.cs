/*
 * Detail row for one active concurrent user session. It holds identity, licensing, image,
 * application and count values as set, and read-only properties derive display text from them.
 * Category and start time are shown the same way as in the summary row. TargetConnection depends
 * only on HostKey. GroupKey chooses between the application name and a fixed Remote Desktop
 * Services label, which can carry a license icon.
 */
using System;
using Proxy.Common.Enums;
using Proxy.Common.Utils;

namespace Proxy.Entity.Web
{
    public partial class ActiveConcurrentUserDetail : BrineLioBase
    {
        public string AuthenticatedUser { get; set; }

        public long ConcurrentId { get; set; }

        public int LicenseCount { get; set; }

        public string IpAddress { get; set; }

        public int ConnectedHostCount { get; set; }

        public ProxyUserCategory UserCategory { get; set; }

        public string UserCategoryDisplay
        {
            get
            {
                // Recomputed from UserCategory on every read.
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
                // Formatted with the DateTimeFormat held at read time.
                return ProxyUtils.ToDateTimeString(StartTime, DateTimeFormat);
            }
        }

        public string GatewayAdminImage { get; set; }

        public string MasterImage { get; set; }

        public string ConnWindowImage { get; set; }

        public string ConnMasterImage { get; set; }

        public string WebConsoleImage { get; set; }

        public string ICImage { get; set; }

        public string RCImage { get; set; }

        public string CBImage { get; set; }

        public string FTImage { get; set; }

        public string RPImage { get; set; }

        public string RDImage { get; set; }

        public string CHImage { get; set; }

        public Guid? ClientWorkstationId { get; set; }

        public string ApplicationName { get; set; }

        public string HostKey { get; set; }

        public Guid ProcessId { get; set; }

        public string AppGroup { get; set; }

        public string MasterKey { get; set; }

        public string StationName { get; set; }

        public bool IGS { get; set; }

        public bool IC { get; set; }

        public string ServiceText { get; set; }

        public string Id { get; set; }

        public int TotalDataServiceCount { get; set; }

        public int TotalInputControlCount { get; set; }

        public string GrantInputControl { get; set; }

        /// <summary>
        /// Gives "Master" when HostKey has any text and "Client" when it is null or empty; an empty
        /// key counts as no host.
        /// </summary>
        public string TargetConnection
        {
            get
            {
                if (!string.IsNullOrEmpty(HostKey))
                {
                    return "Master";
                }
                else
                {
                    return "Client";
                }
            }
        }

        /// <summary>
        /// When IGS or IRP is true, the row groups under its ApplicationName; otherwise it groups
        /// under the Remote Desktop Services label.
        /// </summary>
        public string GroupKey
        {
            get
            {
                if (IGS || IRP)
                {
                    return ApplicationName; 
                }
                else
                {
                    // The license icon markup is added only when there are no data services and at
                    // least one input control. For example, counts 0 and 2 add the icon, while
                    // counts 1 and 2 or 0 and 0 give the plain label. The result can contain raw
                    // HTML.
                    return "Remote Desktop Services" + (TotalDataServiceCount == 0 && TotalInputControlCount > 0 ? "<p title=\"License in use\" style=\"margin-left:659px;\" class=\"appicon check\"><span></span></p>" : string.Empty);
                }
            }
        }

        /// <summary>
        /// Read by GroupKey together with IGS.
        /// </summary>
        public bool IRP { get; set; }
    }

    public class ActiveConcurrentUserDetailCollection : ProxyCollectionBase<ActiveConcurrentUserDetail>
    {
    }
}
