using System;
using System.Linq;
using ProxyGWLib;

namespace Proxy.SDK
{
    /// <summary>
    /// The hosts page's actions on the gateway. The console's connection mirrors nothing by events,
    /// so each action writes its own result into the database (the helpers the import uses).
    /// </summary>
    public partial class GatewayManager
    {
        /// <summary>Ends one active service of a host; serviceId is the active item's key (hex).</summary>
        public void DisconnectHostService(string hostKey, string serviceId)
        {
            long id = ProxyUtils.ConvertIdToLong(serviceId);
            var service = Gateway.getActiveHosts().Cast<IProxyGWActiveHost3>().FirstOrDefault(a => ProxyUtils.ConvertIdToLong(a.key) == id)
                ?? throw new System.Collections.Generic.KeyNotFoundException("No active service " + serviceId + " on host " + hostKey);
            service.disconnectHost();
            m_ActiveHelper.RemoveActiveHost(service);
        }

        /// <summary>Drops the host agent's control connection of a workstation ("{guid}", braces and case free).</summary>
        public void DisconnectHostControlConnection(string workstationId)
        {
            Guid ws = Guid.Parse(workstationId);
            var connection = Gateway.getHostCtrlConnections().Cast<IProxyGWHostCtrlConnection2>().FirstOrDefault(c => Guid.TryParse(c.workstationID, out Guid w) && w == ws)
                ?? throw new System.Collections.Generic.KeyNotFoundException("No host control connection of " + workstationId);
            connection.disconnectHost();
            m_ActiveHelper.RemoveActiveHostCtrlConnection(connection);
        }

        public void SendWOL(string hostKey) => FindHost(hostKey).sendWOLSignal();

        public void QueueHostStatusUpdate(string hostKey) => FindHost(hostKey).updateHostStatus();

        public void StopHostInstance(string hostKey)
        {
            var host = FindHost(hostKey);
            ((IProxyGWHost9)host).stopHostInstance();
            m_HostHelper.ImportHost(host);
        }

        public void DeleteHost(string hostKey)
        {
            var host = FindHost(hostKey);
            host.deleteHost();
            m_HostHelper.DeleteHost(host);
        }

        public void AddGroupMember(string hostKey, Guid groupId)
        {
            var host = FindHost(hostKey);
            FindGroup(groupId).addHost(host);
            m_GroupHelper.AddGroupMember(groupId, host, true);
        }

        public void RemoveGroupMember(string hostKey, Guid groupId)
        {
            var host = FindHost(hostKey);
            var group = FindGroup(groupId);
            group.removeHost(host);
            m_GroupHelper.RemoveGroupMember(group, host);
        }

        /// <summary>Into the target group first, so the host is never in no group.</summary>
        public void MoveGroupMember(string hostKey, Guid from, Guid to)
        {
            AddGroupMember(hostKey, to);
            RemoveGroupMember(hostKey, from);
        }

        /// <summary>
        /// Group nesting is the console's own (the gateway's groups are flat), so either group may be a console folder;
        /// a system group of the gateway or Guid.Empty as target is the root.
        /// </summary>
        public void MoveGroupToGroup(Guid move, Guid to)
        {
            bool root = to == Guid.Empty || (HasGroup(to) && ((int)FindGroup(to).GroupType & (int)ProxyGWLib.GroupType.groupTypeSystem) != 0);
            using (var dm = new Proxy.Data.PrxGroupDataManager())
                dm.SetParentGroup(move, root ? (Guid?)null : to);
        }

        /// <summary>A managed host is a member of the gateway's default group, All Hosts.</summary>
        public void MoveHostToManaged(string hostKey)
        {
            var host = FindHost(hostKey);
            host.isManaged = 1;
            m_HostHelper.ImportHost(host);
            AddGroupMember(hostKey, Guid.Parse(Gateway.getGroups().Cast<IProxyGWGroup>().First(g => g.GroupType == ProxyGWLib.GroupType.groupTypeAllHosts).groupID));
        }

        /// <summary>An unmanaged host leaves its groups unless keepMemberships is set.</summary>
        public void MoveHostToUnmanaged(string hostKey, bool keepMemberships)
        {
            var host = FindHost(hostKey);
            if (!keepMemberships)
                foreach (var group in Gateway.getGroups().Cast<IProxyGWGroup>().Where(g => g.getHosts().Cast<IProxyGWHost>().Any(h => h.key == hostKey)).ToList())
                {
                    group.removeHost(host);
                    m_GroupHelper.RemoveGroupMember(group, host);
                }
            host.isManaged = 0;
            m_HostHelper.ImportHost(host);
        }
    }
}
