/*
 * Turns a failure into an error code and message, built from either an exception or a bare
 * HRESULT. Both paths get the text through HRESULT.GetProxyErrorString, except for one HResult.
 * Also declares the parameters a web-app side states: application, stream media, protocol version
 * range and buffer sizes.
 */
using System;
using Proxy.WebApps.ClientSDK.WebApps;

namespace Proxy.WebApps.ClientSDK.WebApps
{
    public class WebAppError
    {
        public int ErrorCode { get; protected set; }
        public Exception InnerException { get; protected set; }
        public string ErrorMessage { get; protected set; }

        public WebAppError(Exception ex)
        {
            InnerException = ex;
            // With a null exception, ErrorCode stays 0 and ErrorMessage stays null.
            if (InnerException != null)
            {
                ErrorCode = InnerException.HResult;
                // For this one code the exception's own Message is kept, and returning early skips
                // the lookup.
                if (ErrorCode == unchecked((int)0x80131500))
                {
                    ErrorMessage = InnerException.Message;
                    return;
                }
                ErrorMessage = Mono.Utility.PrxCom.HRESULT.GetProxyErrorString(InnerException.HResult);
            }
        }

        /// <summary>
        /// Unlike the exception constructor, this one leaves InnerException null and always looks
        /// up the text.
        /// </summary>
        public WebAppError(int HResult)
        {
            this.ErrorCode = HResult;
            this.ErrorMessage = Mono.Utility.PrxCom.HRESULT.GetProxyErrorString(HResult);
        }
    }

    public class WebAppParams
    {
        public string Application;
        public Mono.Transport.PrxNetClient.Asf.MediumType
            ReadableStream;    // What medium does this side support for readable stream
        public Mono.Transport.PrxNetClient.Asf.MediumType
            WritableStream;    // What medium does this side support for writable stream

        public int ReadableStreamProtocolVersion;
        /// <summary>
        /// Together with MaxAcceptedProtocolVersion, this sets the range of protocol versions the
        /// side accepts.
        /// </summary>
        public int MinAcceptedProtocolVersion;
        public int MaxAcceptedProtocolVersion;

        public int InputBufferSize;
        public int OutputBufferSize;
    }
}
