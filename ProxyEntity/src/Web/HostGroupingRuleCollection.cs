
/*
 * Typed collection of HostGroupingRule; HostGroupingRuleItem keeps one as Value.
 */
namespace Proxy.Entity.Web
{
    public class HostGroupingRuleCollection : ProxyCollectionBase<HostGroupingRule>
    {
    }
}
