/*
 * Typed collection of Workstation records with no behavior beyond its base.
 */
namespace Proxy.Entity.Host
{
    public class WorkstationCollection : ProxyCollectionBase<Workstation>
    {
        public WorkstationCollection()
            : base()
        { }
    }
}
