/*
 * A collection of ActiveMaster rows. MasterExists scans the items in order, returns true at the
 * first MasterKey equal to the argument (ordinal and case-sensitive), and returns false for an
 * empty collection.
 */
using System;

namespace Proxy.Entity.Web
{
    public class ActiveMasterCollection : ProxyCollectionBase<ActiveMaster>
    {
        public bool MasterExists(string masterKey)
        {
            foreach (ActiveMaster m in this)
            {
                if (m.MasterKey.Equals(masterKey))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
