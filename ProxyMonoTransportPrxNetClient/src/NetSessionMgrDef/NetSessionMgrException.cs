/*
 * Maps ProgressState values to localized display text, and defines the exception this transport
 * throws for negotiation and session errors. On construction, that exception logs its code
 * together with the text from HRESULT.GetProxyErrorString.
 */
using System.Collections.Generic;

using Proxy.Mono.Utility.PrxCom;

namespace Proxy.Mono.Transport.PrxNetClient.NetSessionMgrDef
{
    public class ProgressStateStrings
    {
        /// <summary>
        /// Filled once by the static constructor and only read after that.
        /// </summary>
        static Dictionary<ProgressState, string> ProgressStateMap;

        /// <summary>
        /// States with no entry return an empty string rather than throwing.
        /// </summary>
        public static string ToString( ProgressState b )
        {
            if ( ProgressStateMap.ContainsKey( b ) )
            {
                return ProgressStateMap[b];
            }
            return "";
        }

        /// <summary>
        /// Runs before the first use of ToString. The map is built in a local and assigned only
        /// after every Add succeeds. Add throws on a duplicate key, so two enum members sharing a
        /// value would make the type fail to initialize.
        /// </summary>
        static ProgressStateStrings()
        {
            Dictionary<ProgressState, string>
                map = new Dictionary<ProgressState, string>();

            map.Add( ProgressState.NSMPROGRESSSTATE_SEARCHING, strings.Message_ProgressState_Searching );
            map.Add( ProgressState.NSMPROGRESSSTATE_CONNECTING, strings.Message_ProgressState_Connecting );
            map.Add( ProgressState.NSMPROGRESSSTATE_CONNECTING_VIA_PROXY, strings.Message_ProgressState_ConnectingViaProxy );
            map.Add( ProgressState.NSMPROGRESSSTATE_AUTHENTICATING, strings.Message_ProgressState_Authenticating );
            map.Add( ProgressState.NSMPROGRESSSTATE_INITIALIZING, strings.Message_ProgressState_Initializing );
            map.Add( ProgressState.NSMPROGRESSSTATE_COMPLETE, strings.Message_ProgressState_Complete );
            map.Add( ProgressState.NSMPROGRESSSTATE_ITEM_BASE, strings.Message_ProgressState_ItemSearching );
            map.Add( ProgressState.NSMPROGRESSSTATE_ITEM_SEARCHING_WOL, strings.Message_ProgressState_ItemSearchingWOL );
            map.Add( ProgressState.NSMPROGRESSSTATE_ITEM_SEARCHING_RETRY, strings.Message_ProgressState_ItemSearchingRetry );
            map.Add( ProgressState.NSMPROGRESSSTATE_ITEM_CONNECTING, strings.Message_ProgressState_ItemConnecting );
            map.Add( ProgressState.NSMPROGRESSSTATE_ITEM_AUTHENTICATING, strings.Message_ProgressState_ItemAuthenticating );
            map.Add( ProgressState.NSMPROGRESSSTATE_ITEM_INITIALIZING, strings.Message_ProgressState_ItemInitializing );
            map.Add( ProgressState.NSMPROGRESSSTATE_ITEM_COMPLETE, strings.Message_ProgressState_ItemComplete );
            map.Add( ProgressState.NSMPROGRESSSTATE_ITEM_PASSTHROUGHAUTH, strings.Message_ProgressState_ItemPassThroughAuth );
            map.Add( ProgressState.NSMPROGRESSSTATE_FINALIZE_RECDATA, strings.Message_ProgressState_FinalizeRecData );
            map.Add( ProgressState.NSMPROGRESSSTATE_FINALIZE_COMPLETE, strings.Message_ProgressState_FinalizeComplete );

            ProgressStateMap = map;
        }
    }

    public class NetSessionMgrException : PrxNetClientException
    {
        public int ErrorCode;

        /// <summary>
        /// The error is written to the log inside the constructor, so every instance logs even if
        /// it is later caught and ignored. ErrorCode keeps the raw hResult for callers to inspect.
        /// </summary>
        public NetSessionMgrException(int hResult)
            : base(strings.Error_NetSessionMgr, true)
        {
            Debug.Log.WriteError(strings.Error_NetSessionMgr_Formatted, hResult,
                HRESULT.GetProxyErrorString(hResult));

            this.ErrorCode = hResult;
        }
    }
}
