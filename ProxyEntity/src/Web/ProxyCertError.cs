namespace Proxy.Entity.Web
{
    /// <summary>
    /// The certificate error a gateway connection test met; null on the event when there was none.
    /// </summary>
    public partial class ProxyCertError : BrineLioBase
    {
    }
}
