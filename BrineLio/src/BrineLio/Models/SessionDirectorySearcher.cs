/*
 * Searches directory accounts through a PIMInterface_v11 instance that the constructor configures
 * and keeps in pim_ for later searches. The constructor reads the account and computer authority
 * lists from that instance. It keeps every account authority and only the Active Directory
 * computer authorities, and exposes both lists as properties. SearchDirectory looks up the
 * requested domain in SearchAccountDomains, asks the interface for one more result than the limit,
 * and converts each returned account into an ADSearchResult. Failures during construction are
 * logged, and the object is still created with whatever domain lists were filled.
 */
using Proxy.Common;
using Proxy.Common.Enums;
using Proxy.Entity.Web;
using Proxy.Identity.PIMInterfaceLib;
using Identity = Proxy.Identity;
using Proxy.PrxException;
using System.Linq;
using System.Runtime.InteropServices;
using BrineLio.Core;
using System;

namespace BrineLio.Models
{
    public class SessionDirectorySearcher
    {
        /// <summary>
        /// Used as the AccountName of the placeholder row returned when the search yields no
        /// collection.
        /// </summary>
        private const string NOITEMSFOUND = "No items found. Refine your search.";

        private Identity.PIMInterfaceLib.PIMInterface_v11 pim_;

        public string CurrentDomainName { get; private set; }
        public DomainInfoCollection SearchAccountDomains { get; private set; }
        public DomainInfoCollection SearchComputerDomains { get; private set; }

        /// <summary>
        /// Constructor, examines the Real Time Account and Computer search domain configuration
        /// </summary>
        /// <param name="useLDAPS">This flag should remain false - searches are secured with the Kerberos protocol</param>
        /// <param name="PIMServerURL">Web URL to the Gateway's PIMService COM wrapper (e.g. http://demo1.gateway.example/pim/)</param>
        public SessionDirectorySearcher(bool useLDAPS, string PIMServerURL)
        {
            DomainInfoCollection accountDomains = new DomainInfoCollection();
            DomainInfoCollection computerDomains = new DomainInfoCollection();

            try
            {
                pim_ = new Identity.PIMInterfaceLib.PIMInterface_v11();
                // The access flags combine either the LDAPS flag or the native flag with the
                // real-time search flag; useLDAPS picks which of the first two is used.
                pim_.configuration.localAccessFlags = (PIMLocalAccessFlags)((useLDAPS ? PIMLocalAccessFlags.PMLocalAccessFlag_LDAPS : PIMLocalAccessFlags.PMLocalAccessFlag_Native) |
                    PIMLocalAccessFlags.PMLocalAccessFlag_RealTimeSearch);
                // The server URL, API client name, key and logger are all set before any authority
                // list is read from the interface.
                pim_.configuration.serverURL = PIMServerURL;
                pim_.configuration.PIMAPIClient = "proxy.gatewaysystem";
                pim_.configuration.PIMAPIKey = GlobalState.WebConsoleKey;
                pim_.configuration.Logger = LogManager.GetIParentDiagnosticLogSink("PIMInterfaceLib", "PIX");

         
                // Authorities arrive as one comma-separated string, and each entry becomes a
                // DomainInfo.
                string[] accountDomainInfo = pim_.accountAuthorities.Split(',');               
                CurrentDomainName = accountDomainInfo[0];
                foreach (string authority in accountDomainInfo)
                {
                    accountDomains.Add(new DomainInfo(authority));
                  
                }

                string[] domainInfo = pim_.computerAuthorities.Split(',');                
                // This assignment replaces the value taken from the account list, so
                // CurrentDomainName ends up as the first computer authority.
                CurrentDomainName = domainInfo[0];
                foreach (string authority in domainInfo)
                {
                    DomainInfo adDomain = new DomainInfo(authority);
                    // Computer authorities that are not Active Directory are dropped, while all
                    // account authorities are kept.
                    if (adDomain.IsActiveDirectory)
                    {
                        computerDomains.Add(adDomain);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception is logged as a warning followed by the exception itself, and
                // construction continues; if creating the interface failed, pim_ stays null.
                LogManager.PrxLog.WriteWarning("SessionDirectorySearcher::SessionDirectorySearcher");
                LogManager.PrxLog.WriteException(e);
            }

            // Assigned after the try so the properties are never null; after a failure they hold
            // only the entries added before it.
            SearchAccountDomains = accountDomains;
            SearchComputerDomains = computerDomains;
        }

        public ADSearchResultCollection SearchDirectory(string match, ProxyAccountType accountType, string domainName, int limit, out bool moreItems)
        {
            ADSearchResultCollection searchResults = new ADSearchResultCollection();
            int counter = 1;
            moreItems = false;

            DomainInfo searchDomain = null;
            // The domain match ignores case by upper-casing both sides; a null domainName throws a
            // NullReferenceException here instead of the ProxyException below.
            searchDomain = SearchAccountDomains.Where(d => d.DomainSearchName.ToUpper().Equals(domainName.ToUpper())).FirstOrDefault();

            if (searchDomain == null)
            {
                throw new ProxyException("Invalid domain, please provide correct domain to search.");
            }

            PIMAccountCollectionNet accounts = null;

            try
            {
                // Asks for limit + 1 accounts so the loop can tell whether more exist than will be
                // shown. User requests users only, and every other account type requests groups
                // only.
                accounts = pim_.SearchForAccounts_forNET(searchDomain.DomainSearchName, match, (accountType == ProxyAccountType.User) ? PIMSearchFlags.PMSearchFlag_UsersOnly : PIMSearchFlags.PMSearchFlag_GroupsOnly, limit + 1);
            }
            catch (COMException)
            {
                throw;
            }

            // When no collection comes back, a single placeholder row carrying NOITEMSFOUND and
            // "NOACCOUNTID" is returned; an empty collection gives an empty result set.
            if (accounts == null || accounts.Count < 0)
            {
                if (searchResults.Count != 0)
                    return searchResults;

                searchResults.Add(new ADSearchResult() { DisplayName = string.Empty, AccountAuthority = string.Empty, AccountName = NOITEMSFOUND, AccountId = "NOACCOUNTID", EmailAddress = string.Empty });
                return searchResults;

            }
            foreach (IPIMAccount account in accounts)
            {
                // counter starts at 1. With limit 3 and four accounts, the first three are added
                // (counter reaches 4), and the fourth sets moreItems and ends the loop.
                if (counter > limit)
                {
                    moreItems = true;
                    break;
                }

                counter += 1;
                ADSearchResult ADResult = new ADSearchResult();
                ADResult.AccountName = account.name;
                ADResult.DisplayName = account.friendlyName;
                ADResult.EmailAddress = account.emailAddress;
                ADResult.AccountId = account.accountID;
                ADResult.AccountAuthority = account.authority;
                // AccountType is taken from the returned account's isGroup flag, not from the
                // requested type.
                ADResult.AccountType = account.isGroup ? ProxyAccountType.Group : ProxyAccountType.User;
                searchResults.Add(ADResult);
            }

            return searchResults;

        }
    }
}
