/*
 * A typed collection of GatewayPollSchedule rows; all of its behavior comes from
 * ProxyCollectionBase.
 */
namespace Proxy.Entity.Web
{
    public class GatewayPollScheduleCollection : ProxyCollectionBase<GatewayPollSchedule>
    {
    }
}
