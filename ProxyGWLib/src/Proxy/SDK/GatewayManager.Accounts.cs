using System;
using System.Linq;
using ProxyGWLib;

namespace Proxy.SDK
{
    /// <summary>
    /// After a permission change: the gateway computes a user's access from the descriptors on each
    /// read, so nothing is kept here to drop; the calls re-read the changed object for the user
    /// and fail when the user no longer reaches it.
    /// </summary>
    public partial class GatewayManager
    {
        public void InvalidateGatewayMaxAccess() => GC.KeepAlive(DataSecurity.maxAccess | SettingsSecurity.maxAccess | OperationSecurity.maxAccess);

        public void InvalidateGroupMaxAccess(Guid groupId) => GC.KeepAlive(FindGroup(groupId).security.maxAccess);

        public void InvalidateHostMaxAccess(Guid hostId) => GC.KeepAlive(FindHost(HostKeyOf(hostId)).security.maxAccess);

        /// <summary>The key of the host whose key holds this id ("{guid}|..." or a two-character prefix and the id).</summary>
        internal string HostKeyOf(Guid hostId) =>
            Gateway.getHosts().Cast<IProxyGWHost8>().Select(h => h.key).FirstOrDefault(k => k.IndexOf(hostId.ToString(), StringComparison.OrdinalIgnoreCase) >= 0)
            ?? throw new System.Collections.Generic.KeyNotFoundException("No host " + hostId);
    }
}
