/*
 * Typed collection of EncryptionItem entries built on ProxyCollectionBase.
 */
using Proxy.Common;

namespace Proxy.Entity.Web
{
    public class EncryptionItemCollection : ProxyCollectionBase< EncryptionItem>
    {
    }
}
