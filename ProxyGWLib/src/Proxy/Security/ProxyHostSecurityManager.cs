/*
 * Ties rights checks to the host a HostManager is connected to. The base manager receives the
 * host's rights list, and the host's maximum access mask and connected account become the current
 * user's entries on the host's descriptors.
 */
using System;
using Proxy.Common.Enums;
using Proxy.Entity.Security;
using Proxy.Entity.Web;
using Proxy.SDK;

namespace Proxy.Security
{
    /// <summary>Rights of the signed-in user on the host a HostManager is connected to, and that host's rights lists.</summary>
    public partial class ProxyHostSecurityManager : ProxySecurityManager
    {
        private readonly HostManager m_Host;

        /// <summary>
        /// The base class gets the host's rights list at construction; m_Host is kept for the
        /// account and mask calls below.
        /// </summary>
        public ProxyHostSecurityManager(HostManager hostManager) : base(hostManager.HostRightsList)
        {
            m_Host = hostManager;
        }

        public bool CheckPermission(int right, SecurityRights rights)
        {
            // Checks against the entry's computed mask rather than the mask of its ACE.
            return CheckPermission(right, rights.ComputedAccessMask);
        }

        public ProxyRemoteHostSecurity GetRemoteHostPermission()
        {
            // One HostMaxAccess mask fills the admin, service and settings entries alike. Each is
            // an explicit allow entry on the object itself for the connected account.
            int mask = m_Host.HostMaxAccess;
            return new ProxyRemoteHostSecurity
            {
                UserSID = m_Host.AccountId,
                IdentityName = m_Host.AccountName,
                IdentityType = ProxyAccountType.User,
                HostAdminRights = new HostAdminRights(mask, m_Host.AccountName, m_Host.AccountId, null, ProxyAccountType.User, false, Guid.Empty, null, PropagationType.CurrentObject, System.Security.AccessControl.AceType.AccessAllowed, ""),
                HostServiceRights = new HostServiceRights(mask, m_Host.AccountName, m_Host.AccountId, null, ProxyAccountType.User, false, Guid.Empty, null, PropagationType.CurrentObject, System.Security.AccessControl.AceType.AccessAllowed, ""),
                HostSettingsRights = new HostSettingsRights(mask, m_Host.AccountName, m_Host.AccountId, null, ProxyAccountType.User, false, Guid.Empty, null, PropagationType.CurrentObject, System.Security.AccessControl.AceType.AccessAllowed, ""),
            };
        }

        public ProxyTSUsersSecurity GetTSUsersPermission()
        {
            // As with the host entries, the terminal-services entry carries HostMaxAccess for the
            // connected account.
            return new ProxyTSUsersSecurity
            {
                UserSID = m_Host.AccountId,
                IdentityName = m_Host.AccountName,
                IdentityType = ProxyAccountType.User,
                TSUsersRights = new TSUsersRights(m_Host.HostMaxAccess, m_Host.AccountName, m_Host.AccountId, null, ProxyAccountType.User, false, Guid.Empty, null, PropagationType.CurrentObject, System.Security.AccessControl.AceType.AccessAllowed, ""),
            };
        }
    }
}
