/*
 * Describes one gateway poll target, reparsed on every read from two stored strings. Protocol is
 * "IP" or "TCP", alone or with a port as "TCP|8080". Address is IPv6, IPv4 with an optional
 * "(count)" suffix, or another value. PollingNetworkType sorts Address into one of five network
 * types, and the bool/int pairs below expose that choice to the view. Text is localized with
 * BrowserLocale, so set BrowserLocale before reading any display property.
 */
using Proxy.Common.Enums;
using Proxy.Common.Resources;
using Proxy.Entity.Web;
using System;

namespace Proxy.Entity.Web
{
    public class GatewayPollSchedule : BrineLioBase
    {
        /// <summary>
        /// Dropdown list cached by ProtocolItems; it stays null until that property is first read.
        /// </summary>
        private SortListItemCollection _ddlValues;

        public string Key { get; set; }
        public string Address { get; set; }
        public string Protocol { get; set; }
        public string ProtocolDisplay
        {
            get
            {
                // Without '|' there is no port: "IP" gets the IP label and any other value gets
                // the TCP label. With '|', the text after it is parsed as the port, and TryParse
                // leaves 0 when it is not a number. So "TCP|8080" gives the details format with
                // the TCP label and 8080, and "IP|x" gives the IP label with 0.
                if (Protocol.IndexOf('|') == -1)
                {
                    if (Protocol.Equals("IP"))
                    {
                        return LocalizeManager.Localize.LocalizeString("IDS_PROTOCOL_IP", BrowserLocale);
                    }
                    else
                    {
                        return LocalizeManager.Localize.LocalizeString("IDS_PROTOCOL_TCP", BrowserLocale);
                    }
                }
                else
                {
                    int lPort = 0;
                    int.TryParse(Protocol.Split(new char[] { '|' })[1], out lPort);
                    if (Protocol.Split(new char[] { '|' })[0].Equals("IP"))
                    {
                        return string.Format(LocalizeManager.Localize.LocalizeString("IDS_FMT_WORKSTATION_DETAILS", BrowserLocale), LocalizeManager.Localize.LocalizeString("IDS_PROTOCOL_IP", BrowserLocale), lPort);
                    }
                    else
                    {
                        return string.Format(LocalizeManager.Localize.LocalizeString("IDS_FMT_WORKSTATION_DETAILS", BrowserLocale), LocalizeManager.Localize.LocalizeString("IDS_PROTOCOL_TCP", BrowserLocale), lPort);
                    }
                }
            }
        }
        /// <summary>
        /// Without '|' the localized standard-port label is shown; otherwise the parsed port is
        /// shown, so "TCP|443" gives "443" and "TCP|abc" gives "0".
        /// </summary>
        public string PortDisplay
        {
            get
            {
                if (Protocol.IndexOf('|') == -1)
                {
                    return LocalizeManager.Localize.LocalizeString("IDS_PORT_STANDARD", BrowserLocale);
                }
                else
                {
                    int lPort = 0;
                    int.TryParse(Protocol.Split(new char[] { '|' })[1], out lPort);
                    return lPort.ToString();
                }
            }
        }
        /// <summary>
        /// The value the protocol dropdown selects is the part before '|', so "TCP|8080" gives
        /// "TCP" and "IP" stays "IP".
        /// </summary>
        public string ProtocolSelection
        {
            get
            {
                if (Protocol.IndexOf('|') == -1)
                {
                    return Protocol;
                }
                else
                {
                    return Protocol.Split(new char[] { '|' })[0];
                }
            }
        }
        public int Running { get; set; }
        public string RunningDisplay
        {
            get
            {
                // Only 1 counts as running; 0, 2 or any other value shows "No".
                if (Running == 1)
                {
                    return "Yes";
                }
                else
                {
                    return "No";
                }
            }
        }
        public string RunningAddress { get; set; }

        public GatewaySchedule PollSchedule { get; set; }
        /// <summary>
        /// PollSchedule must be set before this is read, because DisplaySchedule is read from it
        /// directly.
        /// </summary>
        public string PollScheduleDisplay { get { return PollSchedule.DisplaySchedule; } }
        /// <summary>
        /// Always returns an empty string.
        /// </summary>
        public string NextScheduled
        {
            get
            {
                return string.Empty;
            }
        }
        public bool EditPermission { get; set; }
        public string BrowserLocale { get; set; }

        /// <summary>
        /// Built once per instance with IP and TCP items, whose values match ProtocolSelection. The
        /// labels use BrowserLocale as it was at the first read, and later changes to BrowserLocale
        /// do not relabel the cached list.
        /// </summary>
        public SortListItemCollection ProtocolItems
        {
            get
            {
                if (_ddlValues == null)
                {
                    SortListItemCollection list = new SortListItemCollection();
                    list.Add(new SortListItem() { Text = LocalizeManager.Localize.LocalizeString("IDS_PROTOCOL_IP", BrowserLocale), Value = "IP" });
                    list.Add(new SortListItem() { Text = LocalizeManager.Localize.LocalizeString("IDS_PROTOCOL_TCP", BrowserLocale), Value = "TCP" });

                    _ddlValues = list;
                }
                return _ddlValues;
            }
        }
        public PollingNetworkType PollingNetworkType
        {
            get
            {
                if (Address.IndexOf(":") != -1)
                {
                    if (Address.Equals("FF05::1"))
                    {
                        // Network
                        return PollingNetworkType.BRDIPV6SL;
                    }
                    else if (Address.Equals("FF02::1"))
                    {
                        // Link
                        return PollingNetworkType.BRDIPV6LL;
                    }
                    else
                    {
                        // single ipv6
                        return PollingNetworkType.IPV6SGL;
                    }
                }
                else if (Address.IndexOf(".") != -1)
                {
                    if (Address.IndexOf("(") != -1)
                    {
                        return PollingNetworkType.SCNIPV4;
                    }
                    else
                    {
                        return PollingNetworkType.BRDIPV4;
                    }
                }
                else
                {
                    // Tcp is defaulted to ipv4
                    if (Protocol.Equals("IP"))
                    {
                        return PollingNetworkType.BRDIPV4;
                    }
                    else
                    {
                        return PollingNetworkType.SCNIPV4;
                    }
                }
            }
        }
        public string IPAddress
        {
            get
            {
                if (Address.IndexOf(":") != -1)
                {
                    return Address;
                }
                else if (Address.IndexOf(".") != -1)
                {
                    if (Address.IndexOf("(") != -1)
                    {
                        return Address.Substring(0, Address.IndexOf("("));
                    }
                    else
                    {
                        return Address;
                    }
                }
                else
                {
                    return string.Empty;
                }
            }
        }
        public string IPAddressCount
        {
            get
            {
                if (Address.IndexOf(".") != -1 && Address.IndexOf("(") != -1)
                {
                    return Address.Substring(Address.IndexOf("(") + 1, Address.IndexOf(")") - (Address.IndexOf("(") + 1));

                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Each bool below is true only when PollingNetworkType equals its member, so exactly one
        /// of the five is true for a given Address. Each paired int returns GetHashCode of that
        /// member as a number the view can compare against.
        /// </summary>
        public bool BroadcastIPV4
        {
            get
            {
                return this.PollingNetworkType == PollingNetworkType.BRDIPV4;
            }
        }
        public int BroadcastIPV4Value
        {
            get
            {
                return PollingNetworkType.BRDIPV4.GetHashCode();
            }
        }

        public bool ScanIPV4Range
        {
            get
            {
                return this.PollingNetworkType == PollingNetworkType.SCNIPV4;
            }
        }
        public int ScanIPV4RangeValue
        {
            get
            {
                return PollingNetworkType.SCNIPV4.GetHashCode();
            }
        }

        public bool BroadcastIPV6LinkLocal
        {
            get
            {
                return this.PollingNetworkType == PollingNetworkType.BRDIPV6LL;
            }
        }
        public int BroadcastIPV6LinkLocalValue
        {
            get
            {
                return PollingNetworkType.BRDIPV6LL.GetHashCode();
            }
        }

        public bool BraodcastIPV6SiteLocal
        {
            get
            {
                return this.PollingNetworkType == PollingNetworkType.BRDIPV6SL;
            }
        }
        public int BraodcastIPV6SiteLocalValue
        {
            get
            {
                return PollingNetworkType.BRDIPV6SL.GetHashCode();
            }
        }

        public bool IPV6Single
        {
            get
            {
                return this.PollingNetworkType == PollingNetworkType.IPV6SGL;
            }
        }
        public int IPV6SingleValue
        {
            get
            {
                return PollingNetworkType.IPV6SGL.GetHashCode();
            }
        }
    }
}
