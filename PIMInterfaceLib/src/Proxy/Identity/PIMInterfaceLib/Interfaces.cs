/*
 * Defines the COM-visible contract that callers use to configure PIM look-ups, search accounts and
 * handle tokens. It also defines the async IPIMInterfaceImpl that a back end implements. Search
 * and access options travel as bit flags, and results come back as IPIMAccount items inside an
 * IPIMAccountCollection.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using ProxySDKv10;

namespace Proxy.Identity.PIMInterfaceLib
{
    /// <summary>
    /// Bit flags, so values combine: UseLDAPS | PreferSAMAccountName is 3. PMLocalAccessFlag_LDAPS
    /// has the same bit as UseLDAPS, so either name tests the same option.
    /// </summary>
    [Flags]
    public enum PIMLocalAccessFlags
    {
        None = 0,
        UseLDAPS = 1,
        PMLocalAccessFlag_LDAPS = UseLDAPS,
        PreferSAMAccountName = 2,
        PMLocalAccessFlag_Native = 4,
        PMLocalAccessFlag_RealTimeSearch = 8,
    }

    /// <summary>
    /// Users and Groups are separate bits, so Users | Groups (3) asks for both kinds of account.
    /// Each pair of older-style names has the same bit as its plain name.
    /// </summary>
    [Flags]
    public enum PIMSearchFlags
    {
        None = 0,
        Users = 1,
        PIMSEARCH_FLAG_PERSON = Users,
        PMSearchFlag_UsersOnly = Users,
        Groups = 2,
        PIMSEARCH_FLAG_SECGROUP = Groups,
        PMSearchFlag_GroupsOnly = Groups,
    }

    [ComVisible(true)]
    public interface IPIMAccount
    {
        string name { get; set; }
        string authority { get; set; }
        string friendlyName { get; set; }
        string emailAddress { get; set; }
        string accountID { get; set; }
        bool isGroup { get; set; }
    }

    /// <summary>
    /// Follows the COM collection shape: _NewEnum for iteration, Item for one entry by an index
    /// object, and isItem to test an index before fetching it.
    /// </summary>
    [ComVisible(true)]
    public interface IPIMAccountCollection
    {
        IEnumerator _NewEnum();
        IPIMAccount Item(object varIndex);
        bool isItem(object varIndex);
        int Count { get; }
    }

    [ComVisible(true)]
    public interface IPIMConfiguration
    {
        Proxy.Interface.Log.IParentDiagnosticLogSink Logger { set; }
        PIMLocalAccessFlags localAccessFlags { get; set; }
        string serverURL { get; set; }
        string PIMAPIClient { get; set; }
        string PIMAPIKey { get; set; }
    }

    [ComVisible(true)]
    public interface IPIMInterface
    {
        IPIMConfiguration configuration { get; }
        string accountAuthorities { get; }
        string computerAuthorities { get; }
        IPIMAccountCollection SearchForAccounts(string Authority, string SearchText, PIMSearchFlags Flags, int SizeLimit);
        string GetDistinguishedNameForComputer(string Authority, string MachineName);
        string GetPIMOperationMode { get; }
        string GetPIMPreferUPNname { get; }
        string GetPIMRequireLDAPS { get; }
        IProxyNamedValues GetPIMSignonInfo();
        /// <summary>
        /// Returns the account for the token pair and hands back its group memberships through the
        /// out string.
        /// </summary>
        IPIMAccount ValidateToken(string accessToken, string refreshToken, out string groupMemberships);
        string RefreshToken(string refreshTokenIn, out string refreshTokenOut);
        string GetMembershipsForComputer(string Authority, string MachineName);
    }

    /// <summary>One way of answering PIM look-ups: the identity manager's web API, or the local directory.</summary>
    public interface IPIMInterfaceImpl
    {
        /// <summary>
        /// Task-returning counterparts of the IPIMInterface look-ups. The configuration and token
        /// members are not part of this interface.
        /// </summary>
        Task<string> GetAccountAuthorities();
        Task<string> GetComputerAuthorities();
        Task<PIMAccountCollection> SearchForAccounts(string Authority, string SearchText, PIMSearchFlags Flags, int SizeLimit);
        Task<string> GetDistinguishedNameForComputer(string Authority, string MachineName);
        Task<string> GetPIMOperationMode();
        Task<string> GetPIMPreferUPNname();
        Task<string> GetPIMRequireLDAPS();
        Task<IProxyNamedValues> GetPIMSignonInfo();
        Task<string> GetMembershipsForComputer(string Authority, string MachineName);
        PIMDiscoveryInformation GetDiscoveryInformation();
    }
}
