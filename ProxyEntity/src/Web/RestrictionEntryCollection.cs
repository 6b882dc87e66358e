/*
 * Collection of RestrictionEntry that ParseRestrictionEntries fills and AddressRestriction
 * carries.
 */
using Proxy.Common;

namespace Proxy.Entity.Web
{
    public class RestrictionEntryCollection : ProxyCollectionBase<RestrictionEntry>
    {
    }
}
