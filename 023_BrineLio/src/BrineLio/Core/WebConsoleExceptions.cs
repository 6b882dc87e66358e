using System;

namespace Proxy.PrxException
{
    /// <summary>An error the web console reports to the user with its own message.</summary>
    public class BrineLioException : Exception
    {
        public BrineLioException(string message) : base(message) { }
        public BrineLioException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>A request reached a console page before the user's session was set up by the sign-in.</summary>
    public class InvalidSessionStartException : Exception
    {
        public InvalidSessionStartException() : base("The web console session was not started by a sign-in.") { }
    }

    /// <summary>The session holds no gateway connection.</summary>
    public class ProxyGatewayContextNullException : Exception
    {
        public ProxyGatewayContextNullException(string message) : base(message) { }
    }

    /// <summary>A gateway address or protocol setting cannot make a connection URL.</summary>
    public class ProxyConnectionUrlException : Exception
    {
        public ProxyConnectionUrlException(string message) : base(message) { }
    }
}
