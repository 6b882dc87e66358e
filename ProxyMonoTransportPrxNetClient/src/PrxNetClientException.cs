using System;

namespace Proxy.Mono.Transport.PrxNetClient
{
    /// <summary>
    /// Base of the client transport's exceptions.
    /// </summary>
    public class PrxNetClientException : Exception
    {
        /// <param name="isUserMessage">The message is a text from the module's string resources,
        /// fit to show the user.</param>
        public PrxNetClientException(string message, bool isUserMessage)
            : base(message)
        {
            IsUserMessage = isUserMessage;
        }

        public bool IsUserMessage { get; private set; }
    }
}
