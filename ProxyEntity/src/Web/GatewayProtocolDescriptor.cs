/*
 * Adapts a gateway protocol's settings for a localized web UI. The display properties turn ports,
 * status codes and addresses into text in BrowserLocale, and the restriction and binding
 * properties translate between comma-separated strings and entry collections. Reading
 * ServerRestriction, ServerRestrictionsHost or ProtocolBindings builds a fresh object from the
 * string fields each time. Assigning one writes the strings back, so edits to a returned object
 * have no effect until it is assigned again. The ProtocolBindings setter compares against
 * AllLocalIpAddressesList so that an empty AddressBindingList keeps meaning every address is
 * selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Proxy.Common;
using Proxy.Common.Enums;
using static Proxy.Common.Resources.LocalizeManager;
using System.Net;
using Proxy.Common.Utils;

namespace Proxy.Entity.Web
{
    /// <summary>
    /// Represents a Gateway Protocol nicely and translates all vaules into Strings. 
    /// and manages convertation between display values and Web Entity representation. 
    /// </summary>
    public class GatewayProtocolDescriptor : BrineLioBase
    {
        /// <summary>
        /// Locale passed to every Localize.LocalizeString call here, including the granted and
        /// denied labels put on parsed restriction entries.
        /// </summary>
        public string BrowserLocale { get; set; }
        /// <summary>
        /// Port shown in the enabled description, and the fallback in PortDisplay when Port is zero
        /// or negative.
        /// </summary>
        public int ActualPort { get; set; }
        public string FullAddress { get; set; }
        public int Port { get; set; }
        /// <summary>
        /// A nonzero value makes PrimaryAddressDisplay show the localized error text with this
        /// value in hex instead of the address.
        /// </summary>
        public int Status { get; set; }
        public string PortDisplay
        {
            get
            {
                // Port 2303 or 443, or Port 0 with ActualPort 0 or 2303, shows the localized
                // standard-port text; for example Port 0 with ActualPort 0 gives that text rather
                // than "0".
                if ((Port == 0 && (ActualPort == 0 || ActualPort == 2303)) || Port == 2303 || (ActualPort == 2303 && ActualPort != 2303)
                    || Port == 443 || (ActualPort == 443 && ActualPort != 443))
                {
                    // 443 or (null and standard)
                    return Localize.LocalizeString("IDS_PORT_STANDARD", BrowserLocale);
                }
                else
                {
                    // Otherwise a positive Port wins and ActualPort is the fallback: Port 0 with
                    // ActualPort 8080 shows "8080", and Port 8443 shows "8443".
                    return ((Port <= 0) ? ActualPort.ToString() : Port.ToString());
                }
            }
        }

        public bool IsEnabled { get; set; }

        /// <summary>
        /// Includes everything that is stored in the IP address root key (not bindings)
        /// </summary>
        public string PrimaryAddress { get; set; }
        public string PrimaryAddressDisplay
        {
            get
            {
                // A disabled protocol shows only the not-enabled text, so Status and the address
                // are ignored then.
                if (IsEnabled)
                {
                    // An enabled protocol with Status 0 is described by passing ActualPort and
                    // FullAddress as the two format arguments.
                    if (Status != 0)
                    {
                        // Status is printed as lowercase hex with a 0x prefix, so Status 255
                        // becomes "0xff" and -1 becomes "0xffffffff".
                        return String.Format(Localize.LocalizeString("IDS_PROTOCOL_ERROR", BrowserLocale), "0x" + Status.ToString("x"));
                    }
                    else
                    {
                        // construct printable string from the port and the address
                        return String.Format(Localize.LocalizeString("IDS_PROTOCOL_DESCRIPTION2", BrowserLocale), ActualPort, FullAddress);
                    }
                }
                else
                {
                    return Localize.LocalizeString("IDS_PROTOCOL_NOTENABLED", BrowserLocale);
                }
            }
        }
        public String ProtocolName { get; set; }

        public long ImageQuality { get; set; }

        public string StartupPort { get; set; }

        public string UserSetting { get; set; }

        #region "Address Restriction Properties"



        /// <summary>
        /// Rough Web entity representation of the Address Restriction for display and manipulation. 
        /// Note that it is not a perfect mapping. Use the ToAddresRestriction value to construct the entire Addresss restriction.  
        /// </summary>
        public Proxy.Common.Enums.AccessMode ServerAccessMode { get; set; }
        public Proxy.Common.Enums.AccessMode ServerAccessModeOrig { get; set; }

        public Proxy.Common.Enums.AccessMode ServerAccessModeHost { get; set; }
        public Proxy.Common.Enums.AccessMode ServerAccessModeHostOrig { get; set; }

        /// <summary>
        /// Comma-separated address list for the server restriction. ServerRestriction and
        /// ServerRestrictionsEnumerator read it afresh on each access, and the ServerRestriction
        /// setter overwrites it.
        /// </summary>
        public string ServerRestrictionsList { get; set; }
        public string ServerRestrictionsListDenied { get; set; }
        public string ServerRestrictionsListGranted { get; set; }
        public string ServerRestrictionsListOrig { get; set; }

        /// <summary>
        /// Computed on every read from the current ServerRestrictionsList through
        /// ProxySetting.ParseNetwork, so it always reflects the latest list.
        /// </summary>
        public Dictionary<int, string> ServerRestrictionsEnumerator
        {
            get
            {
                return ProxySetting.ParseNetwork(ServerRestrictionsList);
            }
        }

        public string ServerRestrictionsHostList { get; set; }
        public string ServerRestrictionsHostListDenied { get; set; }
        public string ServerRestrictionsHostListGranted { get; set; }
        public string ServerRestrictionsHostListOrig { get; set; }


        /// <summary>
        /// Same as ServerRestrictionsEnumerator, but over ServerRestrictionsHostList.
        /// </summary>
        public Dictionary<int, string> ServerRestrictionsHostEnumerator
        {
            get
            {
                return ProxySetting.ParseNetwork(ServerRestrictionsHostList);
            }
        }

        /// <summary>
        /// Rough Web entity representation of the Address Restriction for display and manipulation. 
        /// Note that it is not a perfect mapping. Use the ToAddresRestriction value to construct the entire Addresss restriction.  
        /// </summary>
        public AddressRestriction ServerRestriction
        {
            // Builds a new AddressRestriction on each read, targeting NetworkTarget.All with an
            // empty Protocol; every entry carries the current ServerAccessMode as its identifier.
            get
            {
                // Copy the accessmode directly
                return new AddressRestriction()
                {
                    AccessMode = this.ServerAccessMode,
                    RestrictionEntries = ParseRestrictionEntries(this.ServerAccessMode, ServerRestrictionsList),
                    NetworkTarget = NetworkTarget.All,
                    Protocol = String.Empty
                };
            }

            set
            {
                // Reverse copy of value
                this.ServerAccessMode = value.AccessMode;

                // Only entries whose RestrictionIdentifier equals the new access mode's integer
                // value are joined back, so entries tagged with another mode are dropped;
                // RestrictionEntries must not be null, since Where throws on a null source.
                this.ServerRestrictionsList = ToRestrictionEntriesList(
                    value.RestrictionEntries.Where(t => t.RestrictionIdentifier == (Int32)value.AccessMode).ToList());
            }
        }

        /// <summary>
        /// Rough Web entity representation of the Address Restriction for display and manipulation. 
        /// Note that it is not a perfect mapping. Use the ToAddresRestriction value to construct the entire Addresss restriction.  
        /// </summary>
        public AddressRestriction ServerRestrictionsHost
        {
            get
            {
                // Copy the accessmode directly
                return new AddressRestriction()
                {
                    AccessMode = this.ServerAccessModeHost,
                    RestrictionEntries = ParseRestrictionEntries(this.ServerAccessModeHost, ServerRestrictionsHostList),
                    NetworkTarget = NetworkTarget.All,
                    Protocol = String.Empty
                };
            }

            set
            {
                // Reverse copy of value
                this.ServerAccessModeHost = value.AccessMode;

                // Unlike the ServerRestriction setter, all entries are joined back whatever their
                // RestrictionIdentifier.
                this.ServerRestrictionsHostList = ToRestrictionEntriesList(value.RestrictionEntries);
            }
        }

        public RestrictionEntryCollection ParseRestrictionEntries(Proxy.Common.Enums.AccessMode accessMode, String entriesList)
        {
            RestrictionEntryCollection restrictionEntries = new RestrictionEntryCollection();

            if  (!String.IsNullOrEmpty(entriesList))
            {
                int index = 1;

                foreach (string restrictionAddress in entriesList.Split(','))
                {
                    if (accessMode == Proxy.Common.Enums.AccessMode.RestrictedAccessDeny)
                    {
                        restrictionEntries.Add(new RestrictionEntry()
                        {
                            Index = index++,
                            RestrictionIdentifier = (int)accessMode,
                            RestrictionDisplay = Localize.LocalizeString("IDS_ITEM_DENIED", BrowserLocale),
                            RestrictionAddress = restrictionAddress
                        });

                    }
                    else
                    {
                        restrictionEntries.Add(new RestrictionEntry()
                        {
                            Index = index++,
                            RestrictionIdentifier = (int)accessMode,
                            RestrictionDisplay = Localize.LocalizeString("IDS_ITEM_GRANTED", BrowserLocale),
                            RestrictionAddress = restrictionAddress
                        });
                        

                    }
                }

            }

            return restrictionEntries;
        }



        // join the restriction entries back into a comma separated string.  
        private String ToRestrictionEntriesList( List<RestrictionEntry> coll)
        {
            
            // Each address is appended with a trailing comma and the final commas are trimmed, so
            // ["a","b"] gives "a,b" and an empty list gives an empty string; TrimEnd removes every
            // trailing comma, so trailing empty addresses vanish too.
            StringBuilder x = new StringBuilder();

            if (coll.Count > 0)
            {
                    foreach (RestrictionEntry ProtocolEntry in coll)
                    {
                        x.Append(ProtocolEntry.RestrictionAddress + ",");
                    }



            }

            return x.ToString().EndsWith(",") ? x.ToString().TrimEnd(',') : x.ToString();
        }
        #endregion


        #region "Binding Address Restriction Properties"
        /// <summary>
        /// Comma-separated addresses the protocol is bound to; an empty value is read as every
        /// address in AllLocalIpAddressesList being selected.
        /// </summary>
        public string AddressBindingList { get; set; }
        /// <summary>
        /// Comma-separated list of every local address offered for binding; it fixes the order and
        /// the set of items that ProtocolBindings returns.
        /// </summary>
        public string AllLocalIpAddressesList { get; set; }

        /// <summary>
        /// baseList must be non-null in both branches, because it is split unconditionally.
        /// </summary>
        private ProtocolBindingItemCollection ParseAddressBindingList(String baseList, String entriesList)
        {
            ProtocolBindingItemCollection bindingEntries = new ProtocolBindingItemCollection();

            if (!String.IsNullOrEmpty(entriesList))
            {
                // Selected addresses go into a set for exact, case-sensitive lookups, and a
                // selected address missing from baseList produces no item. For example baseList
                // "A,B,C" with entriesList "B" gives A and C unselected and B selected.
                HashSet<string> bindingAddresses = new HashSet<string>();


                foreach (string bindingAddress in entriesList.Split(','))
                {
                    bindingAddresses.Add(bindingAddress);
               
                }

                foreach (string allAddresses in baseList.Split(',')) 
                {
                    // Id comes from ProxyUtils.GetMd5Hash of the address, so duplicate addresses
                    // in baseList get equal Ids.
                    bindingEntries.Add(new ProtocolBindingItem()
                    {
                        Id = ProxyUtils.GetMd5Hash(allAddresses),
                        IPAddress = allAddresses,
                        IsSelected = bindingAddresses.Contains(allAddresses)
                    });
                }
            
            }
            else
            {
                //if empty, select every address listed in AllLocalIpAddressesList
                foreach (string allAddresses in baseList.Split(','))
                {
                    bindingEntries.Add(new ProtocolBindingItem()
                    {
                        Id = Proxy.Common.Utils.ProxyUtils.GetMd5Hash(allAddresses),
                        IPAddress = allAddresses,
                        IsSelected = true
                    });
                }

            }

            return bindingEntries;
        }

        private Boolean ComputeAllSelected(ProtocolBindingItemCollection bindingEntries)
        {

            
            // Starts true and is cleared at the first unselected item, so an empty collection
            // counts as all selected.
            Boolean allChecked = true;
            foreach (ProtocolBindingItem i in bindingEntries) {

                if (!i.IsSelected) {
                    allChecked = false; break; 
                }
                    
            }


            return allChecked;
            
        }


        // join the selected binding addresses back into a comma separated string.  
        private String ToAddressBindingList(ProtocolBindingItemCollection coll)
        {

            // concat together, as the IDS_PROTOCOL_BIND_IPS string list provided is the "selected" proper service representation
            // comma delimited.

            //end result = service representation. 

            StringBuilder x = new StringBuilder();

            // Only selected items are joined, in collection order, and the trailing commas are
            // trimmed; no selection gives an empty string.
            if (coll.Count > 0)
            {

                foreach (ProtocolBindingItem ProtocolEntry in coll)
                {
                    if (ProtocolEntry.IsSelected)
                    {
                        x.Append(ProtocolEntry.IPAddress + ",");
                    }
                }
            }

            return x.ToString().EndsWith(",") ? x.ToString().TrimEnd(',') : x.ToString();
        }

        public ProtocolBindings ProtocolBindings
        {
            get
            {
                // Built fresh from the two address strings on each read, so AllSelected is true
                // whenever AddressBindingList is empty.
                ProtocolBindingItemCollection protocolBindingList = this.ParseAddressBindingList(AllLocalIpAddressesList, AddressBindingList);

                return new ProtocolBindings()
                {
                    BindingEntries = protocolBindingList,
                    AllSelected = this.ComputeAllSelected(protocolBindingList),
                    Protocol = String.Empty
                };
            }

            set
            {

                // Reverse copy of value
                String retVal2 = ToAddressBindingList(value.BindingEntries);


                // An empty AddressBindingList is replaced only when the new selection differs from
                // AllLocalIpAddressesList, which keeps empty meaning all. With
                // AllLocalIpAddressesList "A,B", selecting both leaves it empty, while selecting
                // only A stores "A". Once it is non-empty it is always overwritten, even with the
                // full list. AddressBindingList must be non-null here, since Equals is called on
                // it.
                if ((this.AddressBindingList.Equals(String.Empty)  && !(retVal2.Equals(AllLocalIpAddressesList))) ||
                    (!this.AddressBindingList.Equals(String.Empty) )){


                        this.AddressBindingList = retVal2;


                        // Display text.

                        this.FullAddress = retVal2;
                        // FullAddress and PrimaryAddress get the same joined list so the display
                        // text follows the new binding; they stay unchanged when the binding
                        // string is kept.
                        this.PrimaryAddress = retVal2;
                }
            }
        }

        #endregion

       

    }

}
