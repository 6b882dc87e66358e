/*
 * Gives the module's user-visible texts by name from the embedded strings resource, all through
 * one ResourceManager for this assembly. Nothing is cached: every property read calls Text, which
 * asks the ResourceManager, so the current UI culture at the time of the read picks the
 * translation. When the table lacks a name, the caller gets the name back instead of null. For
 * format texts the name also carries the format placeholders, so a later string.Format still shows
 * the arguments.
 */
using System.Resources;

namespace Proxy.Mono.Transport.PrxNetClient
{
    /// <summary>
    /// The module's texts, from strings.resx.
    /// </summary>
    internal static class strings
    {
        /// <summary>
        /// The base name has to equal the manifest name of the embedded resources. If no such
        /// resource exists at all, GetString throws MissingManifestResourceException instead of
        /// returning null, and the name fallback in Text does not apply.
        /// </summary>
        private static readonly ResourceManager ResourceManager = new ResourceManager("Proxy.Mono.Transport.PrxNetClient.strings", typeof(strings).Assembly);

        /// <summary>
        /// The text named <paramref name="name"/>; a text the table lacks answers its name, and a
        /// format text its name followed by the format's arguments.
        /// </summary>
        private static string Text(string name, string arguments = "")
        {
            // Worked case: with no entry for Error_NetSessionMgr_Formatted, the text is
            // "Error_NetSessionMgr_Formatted 0x{0:x8} {1}". Formatting that with 5 and "text"
            // gives "Error_NetSessionMgr_Formatted 0x00000005 text".
            return ResourceManager.GetString(name) ?? name + arguments;
        }

        /// <summary>
        /// Plain texts pass no arguments, so a missing one yields just its name.
        /// </summary>
        internal static string Error_NetSessionMgr => Text("Error_NetSessionMgr");
        // Arguments: the HRESULT and its message text.
        internal static string Error_NetSessionMgr_Formatted => Text("Error_NetSessionMgr_Formatted", " 0x{0:x8} {1}");
        internal static string Message_ProgressState_Searching => Text("Message_ProgressState_Searching");
        internal static string Message_ProgressState_Connecting => Text("Message_ProgressState_Connecting");
        internal static string Message_ProgressState_ConnectingViaProxy => Text("Message_ProgressState_ConnectingViaProxy");
        internal static string Message_ProgressState_Authenticating => Text("Message_ProgressState_Authenticating");
        internal static string Message_ProgressState_Initializing => Text("Message_ProgressState_Initializing");
        internal static string Message_ProgressState_Complete => Text("Message_ProgressState_Complete");
        internal static string Message_ProgressState_ItemSearching => Text("Message_ProgressState_ItemSearching");
        internal static string Message_ProgressState_ItemSearchingWOL => Text("Message_ProgressState_ItemSearchingWOL");
        internal static string Message_ProgressState_ItemSearchingRetry => Text("Message_ProgressState_ItemSearchingRetry");
        internal static string Message_ProgressState_ItemConnecting => Text("Message_ProgressState_ItemConnecting");
        internal static string Message_ProgressState_ItemAuthenticating => Text("Message_ProgressState_ItemAuthenticating");
        internal static string Message_ProgressState_ItemInitializing => Text("Message_ProgressState_ItemInitializing");
        internal static string Message_ProgressState_ItemComplete => Text("Message_ProgressState_ItemComplete");
        internal static string Message_ProgressState_ItemPassThroughAuth => Text("Message_ProgressState_ItemPassThroughAuth");
        internal static string Message_ProgressState_FinalizeRecData => Text("Message_ProgressState_FinalizeRecData");
        internal static string Message_ProgressState_FinalizeComplete => Text("Message_ProgressState_FinalizeComplete");
    }
}
