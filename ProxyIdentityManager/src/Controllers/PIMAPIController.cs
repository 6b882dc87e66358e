/*
 * Exposes identity directory lookups as a Web API under the api prefix. Every action first
 * validates the caller's request headers through GlobalState._clientValidator. On failure it
 * returns an empty or null value of its own return type rather than an error status. Accepted
 * calls go to PIMAdapter.Instance, and all but MembershipsForComputer log their inputs and
 * results.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using ProxyIdentityManager.Models;

namespace ProxyIdentityManager.Controllers
{
    [RoutePrefix("api")]
    public class PIMAPIController : ApiController
    {
        /// <summary>
        /// Replaces PIMAdapter.Instance with a new PIMInterfaceLibAdapter each time a controller is
        /// built, before any of its actions reads it.
        /// </summary>
        public PIMAPIController()
        {
            PIMAdapter.Instance = new PIMInterfaceLibAdapter();
        }

        [Route("AccountAuthorities")]
        public async Task<string[]> GetAccountAuthorities()
        {
            var result = await GlobalState._clientValidator.ValidateAsync(Request.Headers);

            // A failed validation yields an empty array, not an HTTP error.
            if (result.IsError)
            {
                return new string[0];
            }
            string strAuthorities = PIMAdapter.Instance.GetAccountAuthorities();
            LogManager.PrxLog.WriteInfo(@"PIMAPIController::GetAccountAuthorities = {0}", strAuthorities);
            // The adapter returns a comma-separated list. For example, "A,B" becomes two entries,
            // while an empty string still becomes one empty entry.
            return strAuthorities.Split(',');
        }

        [Route("ComputerAuthorities")]
        public async Task<string[]> GetComputerAuthorities()
        {
            var result = await GlobalState._clientValidator.ValidateAsync(Request.Headers);

            if (result.IsError)
            {
                return new string[0];
            }
            string strAuthorities = PIMAdapter.Instance.GetComputerAuthorities();
            LogManager.PrxLog.WriteInfo(@"PIMAPIController::GetComputerAuthorities = {0}", strAuthorities);
            return strAuthorities.Split(',');
        }

        /// <summary>
        /// A route segment left out takes its parameter's own name as the default, so omitting
        /// Authority binds the literal text Authority, not null.
        /// </summary>
        [Route("SearchForAccounts/{Authority=Authority}/{SearchText=SearchText}/{Flags=Flags}/{SizeLimit=SizeLimit}")]
        public async Task<Proxy.Identity.PIMInterfaceLib.IPIMAccountCollection> GetSearchForAccounts(string Authority, string SearchText, Proxy.Identity.PIMInterfaceLib.PIMSearchFlags Flags, int SizeLimit)
        {
            var result = await GlobalState._clientValidator.ValidateAsync(Request.Headers);

            if (result.IsError)
            {
                return null;
            }
            LogManager.PrxLog.WriteInfo(@"PIMAPIController::GetSearchForAccounts('{0}', '{1}', {2}, {3})", Authority, SearchText, Flags.ToString(), SizeLimit);
            // The ?? guards turn null parameters into empty strings before they reach the adapter.
            Proxy.Identity.PIMInterfaceLib.IPIMAccountCollection col = await PIMAdapter.Instance.SearchForAccountsAsync(Authority ?? String.Empty, SearchText ?? String.Empty, Flags, SizeLimit);
            // A null collection is logged as zero results and still returned as null.
            LogManager.PrxLog.WriteInfo(@"PIMAPIController::GetSearchForAccounts found {0} results", col == null ? 0 : col.Count);
            return col;
        }

        [Route("DistinguishedNameForComputer/{Authority=Authority}/{MachineName=MachineName}")]
        public async Task<string> GetDistinguishedNameForComputer(string Authority, string MachineName)
        {
            var result = await GlobalState._clientValidator.ValidateAsync(Request.Headers);

            if (result.IsError)
            {
                return String.Empty;
            }
            string distinguishedName = PIMAdapter.Instance.GetDistinguishedNameForComputer(Authority ?? String.Empty, MachineName ?? String.Empty);
            LogManager.PrxLog.WriteInfo(@"PIMAPIController::GetDistinguishedNameForComputer('{0}', '{1}') = {2}", Authority, MachineName, distinguishedName);

            return distinguishedName;
        }


        [Route("MembershipsForComputer/{Authority=Authority}/{MachineName=MachineName}")]
        public async Task<string> GetMembershipsForComputer(string Authority, string MachineName)
        {
            var result = await GlobalState._clientValidator.ValidateAsync(Request.Headers);

            if (result.IsError)
            {
                return string.Empty;
            }
            // Unlike the other actions, this result is returned without logging.
            return PIMAdapter.Instance.GetMembershipsForComputer(Authority ?? String.Empty, MachineName ?? String.Empty);
        }
    }
}
