/*
 * Represents one audit record of a recording action and turns its raw fields into display text.
 * GroupColumn builds a grouping label from the host fields, and EventDescripton maps the numeric
 * EventId to a fixed phrase. AuditTimeDisplay converts the stored file-time value to a local date
 * string using the offset and format fixed when the object is built. ProxyRecordingEventCollection
 * holds these rows as a typed list.
 */
using System;
using System.Linq;
using System.Text;
using Proxy.Common.Utils;

namespace Proxy.Entity.Web
{
    public partial class ProxyRecordingEvent : BrineLioBase
    {
        #region Constructors
        /// <summary>
        /// Uses a zero offset and an empty format, so AuditTimeDisplay keeps UTC time and passes an
        /// empty format to ToDateTimeString.
        /// </summary>
        public ProxyRecordingEvent()
        {
            LocalTimeOffset = new TimeSpan();
            DateTimeFormat=string.Empty;
        }

        /// <summary>
        /// The setters for offset and format are private, so the values given here hold for the
        /// life of the object.
        /// </summary>
        public ProxyRecordingEvent(TimeSpan localTimeOffset, string dateTimeFormat)
        {
            LocalTimeOffset = localTimeOffset;
            DateTimeFormat = dateTimeFormat;
        }
        #endregion
        #region Properties

        public TimeSpan LocalTimeOffset{get; private set;}

        public string DateTimeFormat { get; private set; }

        public long RecordingId{get;set;}

        public long RecordingDetailId{get;set;}

        public string RecordingFile { get; set; }

        /// <summary>
        /// Rebuilt on every read from the current host fields, so it follows any later property
        /// change.
        /// </summary>
        public string GroupColumn
        {
            get
            {
                StringBuilder strGroup = new StringBuilder();
                // A case-insensitive match in the current culture: MachineName "WS1" with
                // StationName "ws1" yields "mp4 (HOST: ws1 via RDP at …)", while differing names
                // add "[WS1]" after the station.
                if (MachineName.Equals(StationName, StringComparison.CurrentCultureIgnoreCase))
                {
                    strGroup.Append(FileExtension + " (HOST: " + StationName + " via " + Protocol + " at " + HostIpAddress + ")");
                }
                else
                {
                    strGroup.Append(FileExtension + " (HOST: " + StationName + "[" + MachineName + "] via " + Protocol + " at " + HostIpAddress + ")");
                }
                return strGroup.ToString();
            }
        }
         
        public string FileExtension { get; set; }              

        public string StationName { get; set; }            

        public string MachineName { get; set; }            

        public string Protocol { get; set; }               

        public string HostIpAddress { get; set; }          

        public string ClientAddress { get; set; }          

        public string ClientUser { get; set; }             

        public int EventId { get; set; }

        public string EventDescripton
        {
            get 
            {
                // Only the listed ids have text; any other EventId, including 0, gives an empty
                // string rather than an exception.
                switch(EventId)
                {
                    case 832:
                        return "Recording Denied";
                    case 833:
                        return "Recording Initiated";
                    case 834:
                        return "Recording Cancelled";
                    case 835:
                        return "Recording Cancel denied";
                    case 840:
                        return "Recording Playback Begin";
                    case 841:
                        return "Recording Playback End";
                    case 842:
                        return "Recording Playback Denied";
                    case 843:
                        return "Recording Played";
                    case 851:
                        return "Recording Completed";
                    case 5002:
                        return "Recording Deleted";
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Read by DateTime.FromFileTimeUtc, so it holds Windows file time: 100-nanosecond ticks
        /// since 1601 UTC.
        /// </summary>
        public long AuditTime { get; set; }                

        /// <summary>
        /// Converts to UTC, shifts by LocalTimeOffset, then formats; with an offset of -5 hours, an
        /// audit at 15:00 UTC shows as 10:00.
        /// </summary>
        public string AuditTimeDisplay { get { return DateTime.FromFileTimeUtc(AuditTime).Add(LocalTimeOffset).ToDateTimeString(DateTimeFormat); } }

        public string SessionId { get; set; }

        public int TotalCount { get; set; }
        #endregion
    }

    public class ProxyRecordingEventCollection : ProxyCollectionBase<ProxyRecordingEvent>
    {
        #region Constructors
        public ProxyRecordingEventCollection()
        {
        }
        #endregion
    }

}
