using System;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices;
using System.Linq;
using System.Text;
using static Proxy.Log.LogManager;
using System.Collections.Specialized;

namespace Proxy.Common.DirectoryServices
{
    /// <summary>
    /// Class that encapsulates LDAP search for active directory
    /// </summary>
    public class LDAPSearcher
    {
        /// <summary>
        /// Short (NetBIOS) domain name to DNS name; filled only by DiscoverDomains, so it stays
        /// empty when the machine is not joined or discovery fails.
        /// </summary>
        private Dictionary<string, string> domainHash;
        /// <summary>
        /// Per-character replacements for filter escaping; built in the constructor before the
        /// computer domain is looked up, so it exists even when that lookup throws.
        /// </summary>
        private Dictionary<string, string> translator;

        /// <summary>
        /// current domain name
        /// </summary>
        public string CurrentDomainName { get; private set; }
        /// <summary>
        /// netbios name of current domain
        /// </summary>
        public string CurrentNetBIOSName { get; private set; }
        /// <summary>
        /// Hash table of domainNames
        ///  where key is netbios name and value is FQD name
        /// </summary>
        public Dictionary<string, string> DomainHash
        {
            get { return this.domainHash; }
        }
        /// <summary>
        /// Constructor looks up all the domains that the current domain trusts
        /// - CN: corresponds to Common-Name.
        ///  CN is used to name leaf(last attribute in Directory schema) objects in the tree.
        /// - OU: corresponds to Organizational Unit.
        ///  OU is used to name a "non-leaf" (not last) object in the tree.
        /// - Other Commonly used acronyms as per schema are:
        ///  O: Organization Name
        ///  L: Locality Name
        ///  DC: Domain Component
        ///  UID: User ID
        /// </summary>
        public LDAPSearcher(bool useLDAPS)
        {
            // Created before the try so DomainHash is never null, even when domain lookup throws
            // and the searcher is left with no domains.
            domainHash = new Dictionary<string, string>();
            // The translator must exist before any search escapes input; it is built here,
            // ahead of domain lookup, so a lookup or discovery failure does not leave it null.
            CreateTranslator();
            try
            {
                var cDomain = Domain.GetComputerDomain();
                CurrentDomainName = cDomain.Name;
                DiscoverDomains(useLDAPS);
            }
            catch (ActiveDirectoryObjectNotFoundException)
            {
                PrxLog.WriteWarning("This computer is not joined to a domain.");
            }
            catch (Exception e)
            {
                PrxLog.WriteWarning("Error discovering domains, user may not have privileges to read the trusted domains.");
                PrxLog.WriteException(e);
            }
        }

        /// <summary>
        /// Find users using the filter criteria
        /// </summary>
        /// <param name="domainName">Name of the Domain controller i.e DC=company,DC=us,DC=au,DC=grp</param>
        /// <param name="text">search text</param>
        /// <returns>collection of objects that match the filter</returns>
        public SearchResultCollection SearchUser(string domainName, string text, string netBiosName, bool useLDAPS)
        {
            SearchResultCollection searchResults = null;
            try
            {
                using (var searchRoot = new DirectoryEntry("LDAP://" + domainName))
                {
                    searchRoot.AuthenticationType = useLDAPS ? AuthenticationTypes.SecureSocketsLayer |
                                                      AuthenticationTypes.ServerBind : AuthenticationTypes.Secure |
                                                                                       AuthenticationTypes.ServerBind;
                    using (var search = new DirectorySearcher(searchRoot))
                    {
                        var toLoad = new StringCollection();
                        search.PropertiesToLoad.AddRange(new string[] { "samaccountname", "displayname", "name", "objectsid" });
                        // A typed "NETBIOS\name" is reduced to "name" because the filter matches
                        // attributes that never hold the domain prefix. Only the given short name
                        // is stripped; any other prefix stays in the text.
                        if (text.StartsWith(netBiosName + "\\", StringComparison.CurrentCultureIgnoreCase))
                        {
                            text = text.Substring(netBiosName.Length + 1);
                        }
                        
                        // If the user queries on '*', then we return empty string so that
                        // we get all the users uptil the SearchLimit.
                        if (text.Equals("*"))
                        {
                            // An empty value turns each clause into "attribute=*", so every user
                            // matches, up to the size limit.
                            text = string.Empty;
                        }

                        // A filter such as (cn=S*) will list all people with names such as Sam,
                        // Samantha, S, etc.
                        string filter = string.Format(
                            "( &(&(objectCategory=person)(objectClass=user)) (|(samAccountName={0}*)(userPrincipalName={0}*)(cn={0}*)(givenName={0}*)(sn={0}*)) )", EscapeInputString(text));
                        
                        // The text is escaped before it goes into the filter, so a parenthesis or
                        // backslash cannot close a clause or add new ones.
                        search.Filter = filter;

                        search.SearchScope = SearchScope.Subtree;

                        // Limiting the result set size, otherwise the application slows down 
                        // if there are a lot of users.
                        search.SizeLimit = 25;

                        // The returned collection outlives the searcher and entry disposed here;
                        // the caller owns it and should dispose it.
                        searchResults = search.FindAll();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return searchResults;
        }

        /// <summary>
        /// Search AD for security group objects
        /// </summary>
        /// <param name="domainName">Name of the Domain controller i.e DC=company,DC=us,DC=au,DC=grp</param>
        /// <param name="text">search text</param>
        /// <returns></returns>
        public SearchResultCollection SearchGroup(string domainName, string text, string netBiosName, bool useLDAPS)
        {
            SearchResultCollection searchResults = null;
            try
            {
                using (DirectoryEntry searchRoot = new DirectoryEntry("LDAP://" + domainName))
                {
                    searchRoot.AuthenticationType = useLDAPS ? AuthenticationTypes.SecureSocketsLayer |
                                                     AuthenticationTypes.ServerBind : AuthenticationTypes.Secure |
                                                                                      AuthenticationTypes.ServerBind;

                    DirectorySearcher search = new DirectorySearcher(searchRoot);

                    if (text.StartsWith(netBiosName + "\\", StringComparison.CurrentCultureIgnoreCase))
                    {
                        text = text.Substring(netBiosName.Length + 1);
                    }
                    // If the user queries on '*', then we return empty string so that
                    // we get all the users uptil the SearchLimit.
                    if (text.Equals("*"))
                    {
                        text = string.Empty;
                    }

                    // A filter such as (cn=Programmers*) will list all groups with names such as Programmers1,
                    // Programmers2, etc.
                    string filter = string.Empty;

                    // The bitwise-AND rule matches groupType bits. int.MinValue sets only the top
                    // bit, so in the current domain any security group matches, including
                    // domain-local groups.
                    if (string.Equals(CurrentDomainName, domainName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        filter = string.Format(
                            // (groupType:1.2.840.113556.1.4.803:=-2147483648) --> any security group
                            // Input on filter arguments needs to be escaped
                            "( &(&(objectCategory=group)(objectClass=group)) (groupType:1.2.840.113556.1.4.803:={0}) (|(samAccountName={1}*)(cn={1}*)) )", int.MinValue, EscapeInputString(text));
                    }
                    else
                    {
                        // For other domains the top bit is combined with another type bit:
                        // int.MinValue + 2 gives the global-group form and int.MinValue + 8 the
                        // universal form, as the comment below says. Domain-local groups are left
                        // out.
                        filter = string.Format(
                            // Search should include 
                            // a) all global security groups
                            // b) all universal security groups
                            "( |( &(&(objectCategory=group)(objectClass=group)) (groupType:1.2.840.113556.1.4.803:={0}) (|(samAccountName={2}*)(cn={2}*)) ) ( &(&(objectCategory=group)(objectClass=group)) (groupType:1.2.840.113556.1.4.803:={1}) (|(samAccountName={2}*)(cn={2}*)) ) )", int.MinValue + 2, int.MinValue + 8, EscapeInputString(text));
                    }

                    search.Filter = filter;

                    search.SearchScope = SearchScope.Subtree;

                    // Limiting the result set size, otherwise the application slows down 
                    // if there are a lot of users.
                    search.SizeLimit = 25;

                    // This searcher is never disposed, unlike the one in SearchUser; the caller
                    // still owns the returned collection.
                    searchResults = search.FindAll();
                }
            }
            catch (Exception)
            {
                throw;
            }
            return searchResults;
        }

        /// <summary>
        /// escape characters that have a special meaning in active directory search filters
        /// with their hex equivalents. Backslash, slash, parentheses and NUL are replaced
        /// for the sake of security, since these characters in the input could be inserted
        /// there to manipulate the filter logic.
        /// </summary>
        /// <param name="inVal">input to search with</param>
        /// <returns>string that is safe to use with input</returns>
        private string EscapeInputString(string inVal)
        {
            StringBuilder newVal = new StringBuilder();
            foreach (char c in inVal)
            {
                // Each character is checked on its own, so "a(b" becomes "a\28b". Characters not
                // in the table, "*" included, pass through unchanged, which keeps the trailing
                // wildcard working.
                if (translator.ContainsKey(c.ToString()))
                {
                    newVal.Append(translator[c.ToString()]);
                }
                else
                {
                    newVal.Append(c);
                }
            }
            return newVal.ToString();
        }

        /// <summary>
        /// Domain Discovery action.
        /// </summary>
        private void DiscoverDomains(bool useLDAPS)
        {
            
            try
            {
                PrxLog.WriteInfo("DiscoverDomains...");
                // The map is cleared so a repeat call does not hit duplicate-key errors from Add.
                domainHash.Clear();

                using (DirectoryEntry entry = new DirectoryEntry("LDAP://" + CurrentDomainName + "/RootDSE"))
                {
                    PrxLog.WriteInfo(string.Format(Environment.NewLine + "Connecting to: {0}", "LDAP://" + CurrentDomainName + "/RootDSE"));

                    entry.AuthenticationType = useLDAPS ? AuthenticationTypes.SecureSocketsLayer |
                                               AuthenticationTypes.ServerBind : AuthenticationTypes.Secure |
                                               AuthenticationTypes.ServerBind;

                    // RootDSE supplies the naming contexts, so no base DN has to be hard-coded.
                    string root = (string)entry.Properties["defaultNamingContext"].Value;
                    PrxLog.WriteInfo("root={0}", root);

                    // Here, we search to find the netbios name for current domain.
                    string configContext = (string)entry.Properties["configurationNamingContext"].Value;
                    PrxLog.WriteInfo("configContext={0}", configContext);

                    using (DirectoryEntry rootObj = new DirectoryEntry("LDAP://CN=Partitions," + configContext))
                    {
                        rootObj.AuthenticationType = useLDAPS ? AuthenticationTypes.SecureSocketsLayer |
                                               AuthenticationTypes.ServerBind : AuthenticationTypes.Secure |
                                               AuthenticationTypes.ServerBind;
                        
                        PrxLog.WriteInfo("rootObj path={0}", rootObj.Path);

                        var searchRoot = new DirectorySearcher(rootObj);
                        // crossRef objects sit directly under CN=Partitions, so one level is
                        // enough.
                        searchRoot.SearchScope = SearchScope.OneLevel;

                        searchRoot.PropertiesToLoad.Add("netbiosname");
                        // Finds the crossRef for the joined domain by its DNS root and gets its
                        // short name. If none is found, the current domain gets no map entry.
                        searchRoot.Filter = string.Format("(&(objectcategory=Crossref)(dnsRoot={0})(netBIOSName=*))", CurrentDomainName);

                        var netBIOSResult = searchRoot.FindOne();

                        if (netBIOSResult != null)
                        {
                            PrxLog.WriteInfo("netbiosname={0}, CurrentDomainName={1}", netBIOSResult.Properties["netbiosname"][0].ToString(), CurrentDomainName);
                            // The current domain goes in first; a trust whose short name is the
                            // same would then make Add throw, and that trust is skipped.
                            domainHash.Add(netBIOSResult.Properties["netbiosname"][0].ToString(), CurrentDomainName);
                        }
                    }

                    // Look up the domains trusted by the current domain.
                    try
                    {
                        // Trust objects (trustedDomain) are kept directly under CN=System of the
                        // domain naming context.
                        using (DirectoryEntry searchEntry = new DirectoryEntry("LDAP://CN=System," + root))
                        {
                            searchEntry.AuthenticationType = useLDAPS ? AuthenticationTypes.SecureSocketsLayer | 
                                                             AuthenticationTypes.ServerBind : AuthenticationTypes.Secure | 
                                                                                              AuthenticationTypes.ServerBind;

                            PrxLog.WriteInfo("searchParent path={0}", searchEntry.Path);

                            using (DirectorySearcher search = new DirectorySearcher(searchEntry))
                            {
                                StringCollection toLoad = new StringCollection();
                                search.PropertiesToLoad.AddRange(new string[] { "flatName", "trustPartner" });

                                string filter = "(objectClass=trustedDomain)";

                                search.Filter = filter;
                                search.SearchScope = SearchScope.OneLevel;

                                SearchResultCollection searchResultColl = search.FindAll();
                                if (searchResultColl != null)
                                {
                                    PrxLog.WriteInfo("Find All returned results");
                                    foreach (SearchResult search_result in searchResultColl)
                                    {
                                        try
                                        {
                                            PrxLog.WriteInfo("trusted domain netbiosname={0}, dnsname={1}", search_result.Properties["flatName"][0].ToString(), search_result.Properties["trustPartner"][0].ToString());
                                            // An entry may return incomplete data, which results in an error;
                                            // such entries are skipped.
                                            domainHash.Add(search_result.Properties["flatName"][0].ToString(), search_result.Properties["trustPartner"][0].ToString());
                                        }
                                        catch (Exception ex)
                                        {
                                            PrxLog.WriteWarning("Error reading domain information");
                                            PrxLog.WriteException(ex);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        PrxLog.WriteWarning("LDAPSearcher::DiscoverDomains::TrustedDomain - Error looking up trusted domains");
                        PrxLog.WriteException(ex);
                        // The user might be locked out or no longer exists. in that case just continue with the default domain
                    }

                    // Determine the netbios name of the current domain
                    foreach (string domainName in domainHash.Values)
                    {
                        // The exact, case-sensitive match here means CurrentNetBIOSName stays null
                        // if the crossRef lookup found nothing.
                        if (CurrentDomainName.Equals(domainName))
                        {
                            CurrentNetBIOSName = domainHash.Where(g => g.Value.Equals(domainName)).First().Key;
                            PrxLog.WriteInfo("CurrentNetBIOSName={0}", CurrentNetBIOSName);
                        }
                    }
                }
                PrxLog.WriteInfo("DiscoverDomains.....");
            }
            catch (Exception exAD)
            {
                PrxLog.WriteWarning("LDAPSearcher::DiscoverDomains - Error looking up trusted domains");
                PrxLog.WriteException(exAD);
            }
        }

        private void CreateTranslator()
        {
            translator = new Dictionary<string, string>();
            // Backslash is escaped first in the table, but order does not matter: each input
            // character is translated once, so output escapes are never escaped again.
            translator.Add("\\", "\\5c");
            translator.Add("/", "\\2f");
            translator.Add("(", "\\28");
            translator.Add(")", "\\29");
            translator.Add("\0", "\\00");
        }
    }
}
