/*
 * Partial classes give console row types (group list items, hosts, recordings, sessions, search
 * criteria and event rows) the properties their pages bind to. Nearly all are plain
 * auto-properties. IpAddress and UserCategory only read another member of the same partial class.
 * DisplayModeDisplay is the one member that builds text, turning the bits of DisplayMode into a
 * comma-separated list.
 */
using System;
using Proxy.Common.Enums;
using Proxy.Common.Utils;

namespace Proxy.Entity.Web
{
    // Members the console's popups, reports and recordings pages read on their rows.

    public partial class GroupsListItem
    {
        public bool AllowAdd { get; set; }
        public bool AllowMove { get; set; }
        public bool AllowRemove { get; set; }
        public string MoveString { get; set; }
        public string MoveTitle { get; set; }
        public string RemoveString { get; set; }
        public string RemoveTitle { get; set; }
        /// <summary>How many kinds of host (normal, transient, on demand, recording transient) the selection holds.</summary>
        public int HostTypesSelected { get; set; }
        public string Misc1 { get; set; }
        /// <summary>The signed-in user's category number.</summary>
        public int UC { get; set; }
    }

    public partial class UserHost
    {
        public string HostPIN { get; set; }
        public string Subscription { get; set; }
        public string LocalIPAddresses { get; set; }
        public string ExtensionTags { get; set; }
        /// <summary>Remote management, remote speaker and remote terminal services connected.</summary>
        public bool RM { get; set; }
        public bool SP { get; set; }
        public bool TM { get; set; }
    }

    public partial class ActiveRecording
    {
        /// <summary>The console identity (account token) that started the recording, 0 when unknown.</summary>
        public int IdentityId { get; set; }
    }

    public partial class UserSession
    {
        public string StartedByAuthority { get; set; }
        public string MachineName { get; set; }
        /// <summary>
        /// Read-only alias of HostIpAddress with no setter, so code that stores an address must set
        /// HostIpAddress instead.
        /// </summary>
        public string IpAddress { get { return HostIpAddress; } }
        public string Subscription { get; set; }
        public long FileTypeVersion { get; set; }
        public int MaxExtentsHeight { get; set; }
        public int MaxExtentsWidth { get; set; }
        public int SessionMaxAccess { get; set; }
        public bool IsModEnabled { get; set; }
        public bool DisplayClickOnceLink { get; set; }
        public bool DisplayWebRPLink { get; set; }
        public bool DisplayMasterLink { get; set; }
        public RecordingGroupBy RecordingGrouping { get; set; }

        /// <summary>The player's display mode: 0 its default, else the bits of the recorded screen modes.</summary>
        public string DisplayModeDisplay
        {
            get
            {
                // Zero is handled first because none of the bit tests below match it, and they
                // would leave an empty string.
                if (DisplayMode == 0)
                    return "Default";
                string text = string.Empty;
                // Each set bit appends its name and a trailing separator, so DisplayMode 5 (bits 1
                // and 4) builds "Full screen, Multiple monitors, ".
                if ((DisplayMode & 1) != 0) text += "Full screen, ";
                if ((DisplayMode & 2) != 0) text += "Scaled, ";
                if ((DisplayMode & 4) != 0) text += "Multiple monitors, ";
                // Bits outside the low three, the sign bit included, add "Other" only once however
                // many of them are set, so 12 gives "Multiple monitors, Other, ".
                if ((DisplayMode & ~7) != 0) text += "Other, ";
                // TrimEnd strips the final ", ", turning 5 into "Full screen, Multiple monitors".
                // Any nonzero value matches at least one test, so the result is never empty.
                return text.TrimEnd(',', ' ');
            }
        }
    }

    public partial class UserSessionSearchCriteria
    {
        public string MachineName { get; set; }
        public string StartedByAuthority { get; set; }
        public string Subscription { get; set; }
        /// <summary>One host's recordings (its workstation id), null for all.</summary>
        public string WorkstationId { get; set; }
        public TimeSpan LocalTimeOffset { get; set; }
        public string DateTimeFormat { get; set; }
    }

    public partial class ProxyEventData
    {
        /// <summary>
        /// Each of the four event row types below carries this same ClientUserAuthority and
        /// Subscription pair.
        /// </summary>
        public string ClientUserAuthority { get; set; }
        public string Subscription { get; set; }
        /// <summary>
        /// Read-only view of ProxyUserCategory under the name the pages use, so it cannot be
        /// assigned through this property.
        /// </summary>
        public ProxyUserCategory UserCategory { get { return ProxyUserCategory; } }
    }

    public partial class ProxyConnectionData
    {
        public string ClientUserAuthority { get; set; }
        public string Subscription { get; set; }
    }

    public partial class ProxyRecordingEvent
    {
        public string ClientUserAuthority { get; set; }
        public string Subscription { get; set; }
    }

    public partial class ProxyLicenseEvent
    {
        public string ClientUserAuthority { get; set; }
        public string Subscription { get; set; }
    }
}
