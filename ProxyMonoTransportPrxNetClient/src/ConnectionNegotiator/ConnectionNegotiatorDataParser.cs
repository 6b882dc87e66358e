/*
 * Reads one framed authentication message from a stream, wraps it in a CNMessage, and routes it by
 * type to a typed payload object and a matching event. ProcessData reads a sixteen-byte header of
 * four 32-bit fields: total size, message type, payload size and signature size. It then reads the
 * payload and an optional signature and passes the frame to ProcessMessage. ProcessMessage
 * switches on the type, and an On* method deserializes the payload from the frame's BinaryReader
 * and raises the subscribed event synchronously. Unexpected errors during dispatch are logged and
 * converted to NetSessionMgrException, so callers see that type or a security exception.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Proxy.Mono.Transport.PrxNetClient.ConnectionNegotiator
{
    /// <summary>
    /// One decoded frame. MessageReader is created once over Message and keeps its position, so a
    /// payload can be parsed through it only once; a second Deserialize on the same CNMessage would
    /// start where the first stopped.
    /// </summary>
    public class CNMessage
    {
        int Size;
        public AUTHMESSAGETYPE Type { get; private set; }
        public byte[] Message { get; private set; }
        public BinaryReader MessageReader { get; private set; }
        public byte[] Signature { get; private set; }

        public CNMessage( int size, AUTHMESSAGETYPE type, byte[] message, byte[] signature )
        {
            this.Size = size;
            this.Type = type;
            this.Message = message;
            // Encoding.Unicode makes string and char reads through this reader decode UTF-16
            // little-endian, so every payload deserializer that reads text depends on that
            // encoding.
            this.MessageReader = new BinaryReader( new MemoryStream( this.Message ), Encoding.Unicode );
            this.Signature = signature;
        }
    };

    public class ConnectionNegotiatorDataParser
    {
        /// <summary>
        /// Every delegate passes this parser as the sender argument; the payload-carrying ones also
        /// pass the object deserialized from the frame, and the no-payload ones pass nothing else.
        /// </summary>
        public delegate void ResponseInitialMessage_EventHandler( object shim, AuthMsgInitialMessage parameters );
        public delegate void ResponseInitialMessage_v9_EventHandler( object shim, AuthMsgInitialMessage_v9 parameters );
        public delegate void ResponseInitialMessage_v10_EventHandler( object shim, AuthMsgInitialMessage_v10 parameters );
        public delegate void ResponseSSPICredentialChallenge_EventHandler( object shim, AuthResponseSSPICredentialChallenge parameters );
        public delegate void ResponseSSPICredentialAccepted_V6_EventHandler( object shim, AuthResponseSSPICredentialAccepted_V6 parameters );
        public delegate void ResponseTokenAccepted_EventHandler( object shim );
        public delegate void NoPayloadEventHandler( object shim );
        public delegate void SessionIDEventHandler( object shim, uint SessionID );
        public delegate void ResponseServerFailure_EventHandler( object shim, AuthMsgServerFailure parameters );
        public delegate void SimplePasswordNegotiationV6_EventHandler( object shim, AuthMsgSimplePasswordNegotiation_V6 parameters );
        public delegate void InitiateSimplePasswordNegotiation_V6_EventHandler( object shim, AuthMsgInitiateSimplePassword_V6 parameters );
        public delegate void SimplePasswordAccepted_V6_EventHandler( object shim, AuthMsgSimplePasswordAccepted_V6 parameters );
        public delegate void RequestTlsCertificateCompletion_EventHandler( object shim, AuthMsgCertificateCompletion parameters );

        public event ResponseInitialMessage_EventHandler ResponseInitialMessage;
        public event ResponseInitialMessage_v9_EventHandler ResponseInitialMessage_v9;
        public event ResponseInitialMessage_v10_EventHandler ResponseInitialMessage_v10;
        public event ResponseSSPICredentialChallenge_EventHandler ResponseSSPICredentialChallenge;
        public event ResponseSSPICredentialAccepted_V6_EventHandler ResponseSSPICredentialAccepted_V6;
        public event ResponseTokenAccepted_EventHandler ResponseTokenAccepted;
        public event NoPayloadEventHandler ResponseCredentialAccepted_v9;
        public event NoPayloadEventHandler ResponseCredentialDenied_v9;
        public event NoPayloadEventHandler ResponseSSPICredentialsDenied;
        public event NoPayloadEventHandler ResponseTokenDenied;
        public event SessionIDEventHandler ResponseKeysAccepted_V6;
        public event ResponseServerFailure_EventHandler ResponseServerFailure;
        public event SimplePasswordNegotiationV6_EventHandler SimplePasswordNegotiation_V6;
        public event InitiateSimplePasswordNegotiation_V6_EventHandler InitiateSimplePasswordNegotiation_V6;
        public event SimplePasswordAccepted_V6_EventHandler SimplePasswordAccepted_V6;
        public event RequestTlsCertificateCompletion_EventHandler RequestTlsCertificateCompletion;
        /// <summary>
        /// The source of all frames. ProcessData reads header, payload and signature strictly in
        /// sequence, so two overlapping calls on one parser would interleave their reads and
        /// misparse both frames.
        /// </summary>
        Stream stream;
        private Utility.PrxLog.InstanceLogger instanceLogger;

        private const ulong LogCategory = 1024ul;
        /// <summary>
        /// The code attached to the NetSessionMgrException thrown for an unknown message type and
        /// for any unexpected exception raised while a message is handled.
        /// </summary>
        private const int InvalidConfigurationError = unchecked( (int) 0xC004C01A );

        /// <summary>
        /// The log entry is written before the null check, so even a rejected null stream is
        /// logged. The ArgumentNullException carries no parameter name.
        /// </summary>
        public ConnectionNegotiatorDataParser( Stream stream )
        {
            Log.WriteInfo( LogCategory, "ConnectionNegotiatorDataParser Called" );

            if ( stream == null )
            {
                throw new System.ArgumentNullException();
            }

            this.stream = stream;
        }

        /// <summary>
        /// Reads exactly one frame and returns what ProcessMessage reports: true for types it marks
        /// as final, false when more frames are expected. Failures while reading the stream surface
        /// unwrapped, because the reads happen before the try block.
        /// </summary>
        public async Task<bool> ProcessData()
        {
            byte[] buffer;
            byte[] message;
            byte[] signature = null;

            buffer = await AsyncStreamHelper.ReadSizeInBytesAsync( stream, 4 );
            // BitConverter decodes in host byte order, and each field is cast from uint to int, so
            // in an unchecked context a value above 2147483647 becomes negative.
            int totalSize = (int) BitConverter.ToUInt32( buffer, (int) 0 );

            Log.WriteDebug( LogCategory,
                "ProcessData Got message of size {0}", totalSize );

            buffer = await AsyncStreamHelper.ReadSizeInBytesAsync( stream, 4 );
            AUTHMESSAGETYPE messageType = (AUTHMESSAGETYPE) BitConverter.ToUInt32( buffer, (int) 0 );
            
            buffer = await AsyncStreamHelper.ReadSizeInBytesAsync( stream, 4 );
            int messageSize = (int) BitConverter.ToUInt32( buffer, (int) 0 );
            
            buffer = await AsyncStreamHelper.ReadSizeInBytesAsync( stream, 4 );
            int signatureSize = (int) BitConverter.ToUInt32( buffer, (int) 0 );

            // The payload precedes the signature on the wire, so these reads must stay in this
            // order to match the sender's layout.
            buffer = await AsyncStreamHelper.ReadSizeInBytesAsync( stream, messageSize );
            message = buffer;

            // A signature size of zero means no signature bytes follow and Signature stays null,
            // so anything reading CNMessage.Signature must allow for null.
            if ( signatureSize != 0 )
            {
                signature = await AsyncStreamHelper.ReadSizeInBytesAsync( stream, signatureSize );
            }

            // The On* handlers and their event subscribers run synchronously inside this try, so
            // exceptions thrown by a subscriber are caught here as well.
            try
            {
                return ProcessMessage( new CNMessage( totalSize, messageType, message, signature ) );
            }
            catch ( NetSessionMgrDef.NetSessionMgrException )
            {
                // Rethrown unchanged, so the exception from ProcessMessage's default case, or one
                // thrown by a handler, keeps its own error code instead of being wrapped again.
                throw;
            }
            catch ( Utility.PrxException.ProxySecurityException )
            {
                // Security exceptions also keep their type, so callers can tell them apart from
                // the generic wrap below.
                throw;
            }
            catch ( Exception e )
            {
                Log.WriteError( LogCategory,
                    "ProcessData ProcessMessage() throws an exception: {0}", e.Message );
                Log.WriteException( LogCategory, e );

                // Any other exception is logged with its message and details and replaced by one
                // carrying InvalidConfigurationError. An example is EndOfStreamException, thrown
                // when a payload Deserialize reads past the end of the message bytes.
                throw new NetSessionMgrDef.NetSessionMgrException( InvalidConfigurationError );
            }
        }

        /// <summary>
        /// done stays false for the three initial-message versions, the SSPI challenge, SSPI
        /// credential accepted V6 and initiate simple password V6. Every other listed type sets it
        /// to true, and an unlisted type throws before anything is returned.
        /// </summary>
        private bool ProcessMessage( CNMessage message )
        {
            bool done = false;

            Log.WriteDebug( LogCategory,
                "ProcessMessage Got message: {0}", message.Type.ToString() );

            // Supporting a new message type needs a case here and an On* handler. The done value
            // set in that case is what ProcessData returns to its caller.
            switch ( message.Type )
            {
            case AUTHMESSAGETYPE.eRESPONSE_INITIAL_MESSAGE:
                OnResponseInitialMessage( message );
                break;
            case AUTHMESSAGETYPE.eRESPONSE_INITIAL_MESSAGE_V9:
                OnResponseInitialMessage_v9( message );
                break;
            case AUTHMESSAGETYPE.eRESPONSE_INITIAL_MESSAGE_V10:
                OnResponseInitialMessage_v10( message );
                break;
            case AUTHMESSAGETYPE.eRESPONSE_SSPI_CREDENTIAL_CHALLENGE:
                OnResponseSSPICredentialChallenge( message );
                break;
            case AUTHMESSAGETYPE.eRESPONSE_SSPI_CREDENTIAL_ACCEPTED_V6:
                OnResponseSSPICredentialAccepted_V6( message );
                break;
            case AUTHMESSAGETYPE.eRESPONSE_KEYS_ACCEPTED_V6:
                OnResponseKeysAccepted_V6( message );
                done = true;
                break;
            case AUTHMESSAGETYPE.eRESPONSE_SSPI_CREDENTIAL_DENIED:
                OnResponseSSPICredentialsDenied( message );
                done = true;
                break;
            case AUTHMESSAGETYPE.eRESPONSE_CREDENTIAL_ACCEPTED_V9:
                OnResponseCredentialAccepted_v9( message );
                done = true;
                break;
            case AUTHMESSAGETYPE.eRESPONSE_CREDENTIAL_DENIED_V9:
                OnResponseCredentialDenied_v9( message );
                done = true;
                break;
            case AUTHMESSAGETYPE.eRESPONSE_SERVER_FAILURE:
                OnResponseServerFailure( message );
                done = true;
                break;
            case AUTHMESSAGETYPE.eRESPONSE_INITIATE_SIMPLE_PASSWORD_V6:
                OnInitiateSimplePasswordNegotiation_V6( message );
                break;
            case AUTHMESSAGETYPE.eREQUEST_SIMPLE_PASSWORD_NEGOTIATION_V6:
                OnSimplePasswordNegotiation_V6( message );
                done = true;
                break;
            case AUTHMESSAGETYPE.eRESPONSE_SIMPLE_PASSWORD_ACCEPTED_V6:
                OnSimplePasswordAccepted_V6( message );
                done = true;
                break;
            case AUTHMESSAGETYPE.eRESPONSE_TOKEN_ACCEPTED:
                OnResponseTokenAccepted( message );
                done = true;
                break;
            case AUTHMESSAGETYPE.eRESPONSE_TOKEN_DENIED:
                OnResponseTokenDenied( message );
                done = true;
                break;
            case AUTHMESSAGETYPE.eREQUEST_TLS_CERTIFICATE_COMPLETION:
                OnRequestTlsCertificateCompletion( message );
                done = true;
                break;
            default:
                Log.WriteError( LogCategory,
                    "ProcessMessage Got unknown message: {0}", message.Type.ToString() );
                throw new NetSessionMgrDef.NetSessionMgrException( InvalidConfigurationError );
            }

            return done;
        }

        /// <summary>
        /// Pattern shared by the payload handlers: the payload is deserialized first, whether or
        /// not anyone subscribes, so a malformed payload throws even with no handler attached. The
        /// event is then raised on the calling thread, with this parser as sender.
        /// </summary>
        void OnResponseInitialMessage( CNMessage message )
        {
            AuthMsgInitialMessage parameters = new AuthMsgInitialMessage();
            parameters.Deserialize( message.MessageReader );
            if ( ResponseInitialMessage != null )
            {
                ResponseInitialMessage( this, parameters );
            }
        }

        void OnResponseInitialMessage_v9( CNMessage message )
        {
            AuthMsgInitialMessage_v9 parameters = new AuthMsgInitialMessage_v9();
            parameters.Deserialize( message.MessageReader );
            if ( ResponseInitialMessage_v9 != null )
            {
                ResponseInitialMessage_v9( this, parameters );
            }
        }

        void OnResponseInitialMessage_v10( CNMessage message )
        {
            AuthMsgInitialMessage_v10 parameters = new AuthMsgInitialMessage_v10();
            parameters.Deserialize( message.MessageReader );
            if ( ResponseInitialMessage_v10 != null )
            {
                ResponseInitialMessage_v10( this, parameters );
            }
        }

        void OnResponseSSPICredentialChallenge( CNMessage message )
        {
            AuthResponseSSPICredentialChallenge parameters = new AuthResponseSSPICredentialChallenge();
            parameters.Deserialize( message.MessageReader );
            if ( ResponseSSPICredentialChallenge != null )
            {
                ResponseSSPICredentialChallenge( this, parameters );
            }
        }

        void OnResponseSSPICredentialAccepted_V6( CNMessage message )
        {
            AuthResponseSSPICredentialAccepted_V6 paramaters = new AuthResponseSSPICredentialAccepted_V6();
            // cn_message is set before Deserialize, so the payload object has the whole frame,
            // including Signature, while it parses.
            paramaters.cn_message = message;
            paramaters.Deserialize( message.MessageReader );
            if ( ResponseSSPICredentialAccepted_V6 != null )
            {
                ResponseSSPICredentialAccepted_V6( this, paramaters );
            }
        }

        void OnResponseKeysAccepted_V6( CNMessage message )
        {
            AuthMsgResponseKeysAccepted_V6 parameters = new AuthMsgResponseKeysAccepted_V6();
            parameters.Deserialize( message.MessageReader );
            if ( ResponseKeysAccepted_V6 != null )
            {
                // Only the session identifier is forwarded; the rest of the deserialized payload
                // is discarded when this method returns.
                ResponseKeysAccepted_V6( this, parameters.sessionID );
            }
        }

        /// <summary>
        /// This handler and the v9 and token accept and deny handlers parse nothing: the message
        /// body and signature are ignored and only the sender is passed to subscribers.
        /// </summary>
        void OnResponseSSPICredentialsDenied( CNMessage message )
        {
            if ( ResponseSSPICredentialsDenied != null )
            {
                ResponseSSPICredentialsDenied( this );
            }
        }

        void OnInitiateSimplePasswordNegotiation_V6( CNMessage message )
        {
            AuthMsgInitiateSimplePassword_V6 parameters = new AuthMsgInitiateSimplePassword_V6();
            parameters.Deserialize( message.MessageReader );
            if ( InitiateSimplePasswordNegotiation_V6 != null )
            {
                InitiateSimplePasswordNegotiation_V6( this, parameters );
            }
        }

        void OnSimplePasswordNegotiation_V6( CNMessage message )
        {
            AuthMsgSimplePasswordNegotiation_V6 parameters = new AuthMsgSimplePasswordNegotiation_V6();
            parameters.Deserialize( message.MessageReader );
            if ( SimplePasswordNegotiation_V6 != null )
            {
                SimplePasswordNegotiation_V6( this, parameters );
            }
        }

        void OnSimplePasswordAccepted_V6( CNMessage message )
        {
            AuthMsgSimplePasswordAccepted_V6 parameters = new AuthMsgSimplePasswordAccepted_V6();
            parameters.Deserialize( message.MessageReader );
            if ( SimplePasswordAccepted_V6 != null )
            {
                SimplePasswordAccepted_V6( this, parameters );
            }
        }

        void OnResponseServerFailure( CNMessage message )
        {
            AuthMsgServerFailure parameters = new AuthMsgServerFailure();
            parameters.Deserialize( message.MessageReader );
            if ( ResponseServerFailure != null )
            {
                ResponseServerFailure( this, parameters );
            }
        }

        void OnResponseCredentialAccepted_v9( CNMessage message )
        {
            if ( ResponseCredentialAccepted_v9 != null )
            {
                ResponseCredentialAccepted_v9( this );
            }
        }

        void OnResponseCredentialDenied_v9( CNMessage message )
        {
            if ( ResponseCredentialDenied_v9 != null )
            {
                ResponseCredentialDenied_v9( this );
            }
        }

        void OnResponseTokenAccepted( CNMessage message )
        {
            if ( ResponseTokenAccepted != null )
            {
                ResponseTokenAccepted( this );
            }
        }

        void OnResponseTokenDenied( CNMessage message )
        {
            if ( ResponseTokenDenied != null )
            {
                ResponseTokenDenied( this );
            }
        }

        void OnRequestTlsCertificateCompletion( CNMessage message )
        {
            AuthMsgCertificateCompletion parameters = new AuthMsgCertificateCompletion();
            parameters.Deserialize( message.MessageReader );
            if ( RequestTlsCertificateCompletion != null )
            {
                RequestTlsCertificateCompletion( this, parameters );
            }
        }

        /// <summary>
        /// The logger is created on first access and reused for later calls, so the constructor's
        /// first log line is what creates it.
        /// </summary>
        private Utility.PrxLog.InstanceLogger Log
        {
            get
            {
                if ( instanceLogger == null )
                {
                    instanceLogger = new Utility.PrxLog.InstanceLogger( Debug.Log, this );
                }
                return instanceLogger;
            }
        }

    }
}
