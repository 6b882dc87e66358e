/*
 * A typed collection of DashboardUserHost items with no added members.
 */
namespace Proxy.Entity.Web
{
    public class DashboardUserHostCollection : ProxyCollectionBase<DashboardUserHost>
    {
    }
}
