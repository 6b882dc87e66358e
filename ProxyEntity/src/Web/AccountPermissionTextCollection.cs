/*
 * A typed collection that holds AccountPermissionText entries.
 */
using System.Security.AccessControl;
using Proxy.Common.Enums;
using System.Resources;

namespace Proxy.Entity.Web
{
    public class AccountPermissionTextCollection : ProxyCollectionBase<AccountPermissionText>
    {
    }
}
