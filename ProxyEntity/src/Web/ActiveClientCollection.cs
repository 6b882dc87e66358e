/*
 * A typed ActiveClient collection whose ClientExists scans the items in order. It returns true at
 * the first ordinal, case-sensitive ClientKey match, and otherwise false.
 */
namespace Proxy.Entity.Web
{
    public class ActiveClientCollection : ProxyCollectionBase<ActiveClient>
    {
        public bool ClientExists(string clientKey)
        {
            foreach (ActiveClient activeClient in this)
            {
                if (activeClient.ClientKey.Equals(clientKey))
                    return true;
            }
            return false;
        }
    }
}
