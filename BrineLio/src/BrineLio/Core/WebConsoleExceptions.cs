using System;

namespace Proxy.PrxException
{
    /// <summary>An error the web console reports to the user with its own message.</summary>
    public class BrineLioException : Exception
    {
        public BrineLioException() { }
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

    /// <summary>A request the console refuses, e.g. a directory search in an unknown domain.</summary>
    public class ProxyException : Exception
    {
        public ProxyException(string message) : base(message) { }
    }

    /// <summary>The gateway's security check for the signed-in account failed.</summary>
    public class ProxySecurityException : Exception
    {
        public ProxySecurityException(string message) : base(message) { }
    }
}
