/*
 * Carries a transport error's numeric ID and message text in an argument object, plus the delegate
 * signature through which handlers receive it.
 */
namespace AxPRXCHATLib
{
    public class _ProxyChatEvents_onTransportErrorEvent
    {
        public int nID;
        public string strMessage;

        public _ProxyChatEvents_onTransportErrorEvent(int nID, string strMessage)
        {
            // Both values are stored unchecked, so strMessage can be null.
            this.nID = nID;
            this.strMessage = strMessage;
        }

    }

    public delegate void _ProxyChatEvents_onTransportErrorEventHandler(object sender, AxPRXCHATLib._ProxyChatEvents_onTransportErrorEvent e);

}
