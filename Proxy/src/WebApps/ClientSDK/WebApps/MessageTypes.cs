/*
 * Defines the messages sent to the client. Each concrete constructor stamps msg_type with its
 * ClientProtocol.MSGTYPE code, so every instance is tagged from creation. Property names are
 * lowercase snake_case, the same style as ClientProtocol.MSG_TYPE_NAME.
 */
using System.Text.Json.Serialization;

namespace Proxy.WebApps.ClientSDK.WebApps
{
    public abstract class CPMessage
    {
        /// <summary>
        /// The protected setter means only subclasses assign the code, and outside code can only
        /// read it.
        /// </summary>
        public int msg_type { get; protected set; }
    }

    public class CPConnectionState : CPMessage
    {
        public CPConnectionState(int state, int errorCode, string message)
        {
            // The enum is cast to int, so the field holds the plain number, which is 5 here.
            msg_type = (int)ClientProtocol.MSGTYPE.ConnectionState;
            this.state = state;
            this.error_code = errorCode;
            this.message    = message;
        }
        public int state { get; private set; }
        public int error_code { get; private set; }
        public string message { get; private set; }
    }

    public class CPFYIError : CPMessage
    {
        public CPFYIError(int errorCode, string errorText)
        {
            msg_type = (int)ClientProtocol.MSGTYPE.FYIError;
            error_text = errorText;
            error_code = errorCode;
        }

        public int error_code { get; private set; }
        public string error_text { get; private set; }
    }

    public class CPReqStart : CPMessage
    {
        public CPReqStart(int decidedProtocolVersion)
        {
            msg_type = (int)ClientProtocol.MSGTYPE.ReqStart;
            decided_protocol_version = decidedProtocolVersion;
        }
        /// <summary>
        /// The private setter means the version is fixed once the constructor has run.
        /// </summary>
        public int decided_protocol_version { get; private set; }
    }
}
