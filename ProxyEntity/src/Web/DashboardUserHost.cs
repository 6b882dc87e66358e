/*
 * Holds one host row for a dashboard: stored identity, status and capability flags, plus read-only
 * strings derived from them on every read. Each of the nine *Image properties maps its matching
 * bool flag to "on" when true and to an empty string when false. ConnStatusImage does the same for
 * a positive ConnectionCount. ConnStatusColor combines ConnectionCount and LastStatus into one of
 * three colour names.
 */
using Proxy.Common.Enums;

namespace Proxy.Entity.Web
{
    public class DashboardUserHost : BrineLioBase
    {
        public System.Guid HostId
        {
            get;
            set;
        }
        /// <summary>
        /// Stored as a DateTime, and none of the derived properties read it.
        /// </summary>
        public System.DateTime LastConnect
        {
            get;
            set;
        }
        public LastHostStatus LastStatus
        {
            get;
            set;
        }
        public string DisplayName
        {
            get;
            set;
        }
        public string StationName
        {
            get;
            set;
        }
        public string IpAddress
        {
            get;
            set;
        }
        /// <summary>
        /// A settable flag read only by EncImage; each bool flag below pairs with its own *Image
        /// property the same way.
        /// </summary>
        public bool Enc
        {
            get;
            set;
        }
        public bool RevC
        {
            get;
            set;
        }
        public bool Rec
        {
            get;
            set;
        }
        public bool RC
        {
            get;
            set;
        }
        public bool CB
        {
            get;
            set;
        }
        public bool FT
        {
            get;
            set;
        }
        public bool RP
        {
            get;
            set;
        }
        public bool RD
        {
            get;
            set;
        }
        public bool CH
        {
            get;
            set;
        }
        /// <summary>
        /// Drives both ConnStatusImage and ConnStatusColor, so changing it changes both outputs at
        /// once.
        /// </summary>
        public int ConnectionCount
        {
            get;
            set;
        }
        public string ConnStatusImage
        {
            get
            {
                // Only a strictly positive count counts as connected; zero or a negative value
                // gives an empty string.
                if (ConnectionCount > 0)
                    return "on";
                else
                    return string.Empty;
            }
        }
        public string ConnStatusColor
        {
            get
            {
                // Checked in order: any open connection gives "green" whatever the status,
                // otherwise LastHostStatus.Ok gives "yellow", and every other status gives "grey".
                // For example, count 0 with Ok yields "yellow", and count 3 with any status yields
                // "green".
                if (ConnectionCount > 0)
                    return "green";
                else if (LastStatus == LastHostStatus.Ok)
                    return "yellow";
                else
                    return "grey";
            }
        }

        public string EncImage
        {
            get
            {
                if (Enc)
                    return "on";
                else
                    return string.Empty;
            }
        }
        public string RevCImage
        {
            get
            {
                if (RevC)
                    return "on";
                else
                    return string.Empty;
            }
        }
        public string RecImage
        {
            get
            {
                if (Rec)
                    return "on";
                else
                    return string.Empty;
            }
        }
        public string RCImage
        {
            get
            {
                if (RC)
                    return "on";
                else
                    return string.Empty;
            }
        }
        public string CBImage
        {
            get
            {
                if (CB)
                    return "on";
                else
                    return string.Empty;
            }
        }
        public string FTImage
        {
            get
            {
                if (FT)
                    return "on";
                else
                    return string.Empty;
            }
        }
        public string RPImage
        {
            get
            {
                if (RP)
                    return "on";
                else
                    return string.Empty;
            }
        }
        public string RDImage
        {
            get
            {
                if (RD)
                    return "on";
                else
                    return string.Empty;
            }
        }
        public string CHImage
        {
            get
            {
                if (CH)
                    return "on";
                else
                    return string.Empty;
            }
        }

    }
}
