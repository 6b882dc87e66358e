/*
 * Event data wrapping one SessionError; the parameterless form carries null, so handlers must
 * check before reading it.
 */
using System;
using Proxy.Common;

namespace Proxy.Entity.Common
{
    public class SessionEventArgs : EventArgs
    {
        public SessionError SessionError { get; set;}

        public SessionEventArgs()
        {
            this.SessionError = null;
        }

        public SessionEventArgs(SessionError sessionError)
        {
            this.SessionError = sessionError;
        }
    }
}
