using System;
using System.Linq;
using Proxy.Common;
using Proxy.Common.Enums;

namespace Proxy.Entity.Web
{
    public class NetworkItem : BrineLioBase
    {

        /// <summary>
        /// Checks run in order and the first match wins: ':' means IPv6, or masked IPv6 when '/' is
        /// present, then '.' with parentheses, then '.' with brackets, then a plain '.'. Anything
        /// else keeps the default type and an empty address. networkValue must not be null.
        /// </summary>
        public static NetworkItem ParseNetworkItem(int index, String networkValue, NetworkTarget nTarget)
        {

            NetworkItemType retType = default(NetworkItemType);

            String address = string.Empty;
            String ipvMask = string.Empty;

            int? count = null;
            int? ipv6Mask = null;

            if (networkValue.Contains(":") && networkValue.Contains("/"))
            {
                retType = NetworkItemType.IPV6Count;
                int mask;
                // An unparsable mask leaves mask at 0, so IPV6Mask becomes 0 rather than null;
                // "fe80::1/64" gives address "fe80::1" and mask 64.
                Int32.TryParse(networkValue.Substring(networkValue.IndexOf("/") + 1), out mask);
                ipv6Mask = mask;
                address = networkValue.Substring(0, networkValue.IndexOf("/"));
            }
            else if (networkValue.Contains(":"))
            {
                retType = NetworkItemType.IPV6;
                address = networkValue;
            }
            else if (networkValue.Contains(".") && networkValue.Contains("(") && networkValue.Contains(")"))
            {
                // xxx.xxx.xxx.xxx(10)/IPv4 with count
                retType = NetworkItemType.IPV4Count;
                String c = networkValue.Substring(networkValue.IndexOf("(") + 1, networkValue.IndexOf(")") - networkValue.IndexOf("(") - 1);
                if (Int32.TryParse(c, out int d))
                {
                    count = d;
                }

               


                address = networkValue.Substring(0, networkValue.IndexOf("("));
            }
            else if (networkValue.Contains(".") && networkValue.Contains("[") && networkValue.Contains("]"))
            {
                // xxx.xxx.xxx.xxx[-------]/IPv4 with mask
                retType = NetworkItemType.IPV4Mask;
                ipvMask = networkValue.Substring(networkValue.IndexOf("[") + 1, networkValue.IndexOf("]") - networkValue.IndexOf("[") - 1);
                address = networkValue.Substring(0, networkValue.IndexOf("["));
            }
            else if (networkValue.Contains("."))
            {
                // xxx.xxx.xxx.xxx/IPv4
                retType = NetworkItemType.StandardAddress;
                address = networkValue;
            }

            return new NetworkItem
            {
                Index = index,
                Count = count,
                NetworkItemType = retType,
                IpAddress = address,
                IPVMask = ipvMask,
                IPV6Mask = ipv6Mask,
                NetworkTarget = nTarget
            };
        }


        
        /// <summary>
        /// Generally maps directly with the component in the list.
        /// Essentially other entries "misplace" this first item; so its nice to have. 
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Set by ParseNetworkItem, and decides which of the other fields NetworkItemString uses.
        /// </summary>
        public NetworkItemType NetworkItemType { get; set; }

        /// <summary>
        /// When TextAddress Type is IPV4Count this holds the address
        /// </summary>
        public string IpAddress { get; set; }


        /// <summary>
        /// When TextAddress Type is IPV4Count this holds the count
        /// </summary>
        public Int32? Count { get; set; }



        /// <summary>
        /// When TextAddress Type is IPV4Mask this holds the mask
        /// </summary>
        public string IPVMask { get; set; }



        /// <summary>
        /// When TextAddress Type is IPV6Count this holds the mask
        /// </summary>
        public Int32? IPV6Mask { get; set; }



        // Protocol grant/deny string
        public NetworkTarget NetworkTarget { get; set; }

        public string NetworkItemString
        {
            get
            {
                if (NetworkItemType == NetworkItemType.StandardAddress)
                    return IpAddress;
                else if (NetworkItemType == NetworkItemType.IPV4Mask)
                    return IpAddress + "[" + IPVMask + "]";
                else if (NetworkItemType == NetworkItemType.IPV4Count)
                    return IpAddress + "(" + Count.ToString() +")";
                else if (NetworkItemType == NetworkItemType.IPV6)
                    return IpAddress;
                else if (NetworkItemType == NetworkItemType.IPV6Count)
                    return IpAddress + "/" + IPV6Mask.ToString();
                else
                    return null;
            }
        }


        
    }
}
