/*
 * A typed collection of ProxyLicenseKey rows; all of its behavior comes from ProxyCollectionBase.
 */
namespace Proxy.Entity.Web
{
    public class ProxyLicenseKeyCollection : ProxyCollectionBase<ProxyLicenseKey>
    {
    }
}
