namespace BrineLio.Controllers
{
    public abstract partial class ApplicationController
    {
        /// <summary>Leaves the gateway (and an open host connection) but keeps the sign-in and the session.</summary>
        protected void DisconnectFromGateway()
        {
            HostContext?.Disconnect();
            GatewayContextNoThrow?.Disconnect();
        }
    }
}
