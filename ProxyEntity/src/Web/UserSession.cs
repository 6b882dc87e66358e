/*
 * Represents one recorded session row, combining raw fields set by callers with read-only strings
 * for grouping, labels, icons and playback links. The grouping properties build captions from the
 * station, the host user and the starter. DisplayName, SessionKey and the playback URLs derive
 * from SessionId, StationName and StartTime. ConnLabel and ConnIconImage map Transience onto
 * ConnectionType members, and DurationDisplay turns Duration in seconds into a short hours,
 * minutes and seconds phrase.
 */
using System;
using Proxy.Common;
using  Proxy.Common.Enums;
using Proxy.Common.Resources;
using Proxy.Common.Utils;

namespace Proxy.Entity.Web
{
    public partial class UserSession : BrineLioBase
    {
        public string HostKey { get; set; }
        public Guid WorkstationId { get; set; }
        public string StationName { get; set; }
        public string GroupStationName { get; set; }
        public int Transience { get; set; }

        /// <summary>
        /// A Transience of 0 groups by the station's own name; any other value uses
        /// GroupStationName as given.
        /// </summary>
        public string StationNameGroup
        {
            get
            {
                if  ( Transience == 0 )
                    return "Recordings of " + StationName;
                else
                    return GroupStationName;
            }
        }

        public string HostIpAddress { get; set; }

        public string WorkstationUser { get; set; }
        /// <summary>
        /// A null or empty WorkstationUser is shown as "Not-Logged-In"; other names go through
        /// ProxyUtils.EncodeString before being joined to the caption.
        /// </summary>
        public string WorkstationUserGroup
        {
            get
            {
                return "Recordings for Host user " + (string.IsNullOrEmpty(WorkstationUser) ? "Not-Logged-In" : ProxyUtils.EncodeString(WorkstationUser));
            }
        }

        public string StartedBy { get; set; }
        /// <summary>
        /// Joins the caption with StartedBy after ProxyUtils.EncodeString, with no not-logged-in
        /// substitute here.
        /// </summary>
        public string StartedByGroup
        {
            get
            {
                return "Recordings started by " + ProxyUtils.EncodeString(StartedBy);
            }
        }

        public Guid SessionId { get; set; }
        public string RecordingFile { get; set; }
        public long SizeBytes { get; set; }
        public string SizeBytesDisplay { get; set; }
        public DateTime StartTime { get; set; }
        public string DateTimeFormat { get; set; }
        public string StartTimeDisplay { get { return ProxyUtils.ToDateTimeString(StartTime, DateTimeFormat); } }

        /// <summary>
        /// StationName must not be null, since its Length is read. An empty name falls back to the
        /// braced SessionKey, giving "{guid} @ &lt;start time&gt;".
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (this.StationName.Length > 0)
                {
                    return this.StationName + " @ " + this.StartTimeDisplay;
                }
                else
                {
                    return this.SessionKey + " @ " + this.StartTimeDisplay;
                }
            }
        }

        public double Duration { get; set; }
        public string DurationDisplay { get { return PrxDurationToString(); } }
        private string PrxDurationToString()
        {
            string rStr;
            // Rounds to the nearest whole second with halves going up, so 59.5 becomes 60 and is
            // shown as "1 min".
            int secs = (int)(Duration + 0.5);

            // Any value at or below 1 second, including 0, is shown as "1 sec".
            if (secs <= 1)
                rStr = "1 sec";
            else
            {
                if  (secs < 60)
                    rStr = string.Format("{0} sec", secs);
                else if ( secs < 3600)
                {
                    int mins = secs / 60;
                    // Equals secs % 60: 125 gives 2 min and 5 sec, shown as "2 min 5 sec", while
                    // 120 drops the zero seconds and shows "2 min".
                    int  remainingSecs = secs - (secs / 60 * 60);

                    if (remainingSecs > 0)
                        rStr = string.Format("{0} min {1} sec",
                                                mins,
                                                remainingSecs);
                    else
                        rStr = string.Format("{0} min",
                                                mins);
                }
                else
                {
                    // Splits into hours, leftover minutes and seconds, omitting zero parts: 3725
                    // gives "1 hr 2 min 5 sec", 3605 gives "1 hr 5 sec" and 7200 gives "2 hr".
                    int hours = secs / 3600;
                    int remainingMins = (secs - hours * 3600) / 60;
                    int remainingSecs = secs - (hours * 3600 + remainingMins * 60);

                    if (remainingSecs > 0)
                    {
                        if (remainingMins > 0)
                        {
                            rStr = string.Format("{0} hr {1} min {2} sec",
                                                hours,
                                                remainingMins,
                                                remainingSecs);
                        }
                        else
                        {
                            rStr = string.Format("{0} hr {1} sec",
                                     hours,
                                     remainingSecs);
                        }
                    }
                    else
                    {
                        if (remainingMins > 0)
                            rStr = string.Format("{0} hr {1} min",
                                                hours,
                                                remainingMins);
                        else
                        rStr = string.Format("{0} hr",
                                                hours);
                    }
                }
            }

            return rStr;
        }

        public string ExtensionTag { get; set; }

        /// <summary>
        /// The "B" format wraps the GUID in braces. This string is the DisplayName fallback and the
        /// argument passed to PlayRecording.
        /// </summary>
        public string SessionKey { get { return SessionId.ToString("B"); } }

        /// <summary>
        /// Each listed ConnectionType value maps to a fixed caption. Values matching no case fall
        /// to the default, where negative numbers read as transient recordings and zero or positive
        /// numbers as plain Host.
        /// </summary>
        public string ConnLabel
        {
            get
            {
                switch (this.Transience)
                {
                    case (int)ConnectionType.HostOnDemandForVdi: return "Host for VDI Recordings";
                    case (int)ConnectionType.HostOnDemandForRds: return "Host on Demand Recordings";
                    case (int)ConnectionType.HostRdsOneToOne: return "Host for RDS Recordings";
                    case (int)ConnectionType.Installed: return "Installed Host";
                    case (int)ConnectionType.HodPublishedRds: return "Host for RDS";
                    case (int)ConnectionType.HodOneToOne: return "Session Host on Demand";
                    case (int)ConnectionType.HodPersistent: return "Pinned Host on Demand";
                    case (int)ConnectionType.HodPublishedVdi: return "Host for VDI";
                    default: return (Transience < 0) ? "Transient Host Recordings" : "Host";
                }
            }
        }

        /// <summary>
        /// Sorts the host-on-demand, VDI and RDS connection types into three icon classes;
        /// Installed and any unmatched value get the plain connection-icon.
        /// </summary>
        public string ConnIconImage
        {
            get
            {
                if ( Transience == (int)ConnectionType.HodOneToOne ||
                     Transience == (int)ConnectionType.HodPersistent ||
                     Transience == (int)ConnectionType.HostOnDemandForRds)
                    return "connection-icon-hod";
                else if (Transience == (int)ConnectionType.HodPublishedVdi || 
                    Transience == (int)ConnectionType.HostOnDemandForVdi)
                    return "connection-icon-vdi";
                else if (Transience == (int)ConnectionType.HodPublishedRds || 
                    Transience == (int)ConnectionType.HostRdsOneToOne)
                    return "connection-icon-ts";
               
                return "connection-icon";
            }
        }

        public bool DeleteSessionPermission { get; set; }
        public bool PlayRecordingPermission { get; set; }

        /// <summary>
        /// Both URL properties return the same javascript: link, which calls PlayRecording with the
        /// braced session key.
        /// </summary>
        public string ClickOnceUrl
        {
            get
            {
                return (@"javascript:PlayRecording('" + SessionKey + "');");
            }
        }

        public string ClickOnceUrlExt
        {
            get
            {
                return (@"javascript:PlayRecording('" + SessionKey + "');");
            }
        }

        public bool DisplayLink { get; set; }
        public int LicenseModel { get; set; }
    }
}
