/*
 * Defines exceptions for session failures, protocol violations and a completed processing loop.
 * Each one derives directly from System.Exception. The first two only pass their message on to the
 * base.
 */
using System;

namespace Proxy.WebApps.ClientSDK.WebApps
{
    public class SessionException : System.Exception
    {
        public SessionException(string Message) : base(Message)
        {
        }
    }

    public class SessionProtocolException : System.Exception
    {
        public SessionProtocolException(string Message) : base(Message)
        {
        }
    }

    public class ProcessingLoopCompletedException : System.Exception
    {
        /// <summary>
        /// Carries no message, so it signals that the loop ended rather than describing an error.
        /// </summary>
        public ProcessingLoopCompletedException() : base()
        {
        }
    }
}
