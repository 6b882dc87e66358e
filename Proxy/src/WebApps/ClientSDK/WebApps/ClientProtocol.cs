/*
 * Gives the JSON field name and the numeric message-type codes that the client also uses.
 */
namespace Proxy.WebApps.ClientSDK.WebApps
{
    public class ClientProtocol
    {
        // Keep in sync with client. ===>
        public static string MSG_TYPE_NAME = "msg_type";
        public enum MSGTYPE
        {
            None = 0,
            FYIError = 1,
            ReqStart = 2,
            Start = 3,
            Stop = 4,
            ConnectionState = 5,
            /// <summary>
            /// AppData stands apart at 50, away from the control codes 0 to 5.
            /// </summary>
            AppData = 50,
        }
    }
}
