/*
 * Typed collection of WellKnownSid entries with no behavior beyond its base.
 */
namespace Proxy.Entity.Common
{
    public class WellKnownSidCollection : ProxyCollectionBase<WellKnownSid>
    {
        public WellKnownSidCollection()
            : base() { }
    }
}
