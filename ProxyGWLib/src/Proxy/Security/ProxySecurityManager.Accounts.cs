/*
 * Edits the discretionary ACLs of gateway, group and host security objects. Reads take each
 * object's descriptor bytes through Sd and wrap every CommonAce in a rights entry of the matching
 * kind. Writes go through Update, which decodes the stored descriptor, lets a callback change its
 * ACL, then re-encodes the whole descriptor and assigns it back. Put and Strip are the callbacks
 * that replace or remove one account's explicit entries; inherited entries are left untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using PRXCMNLib;
using Proxy.Common.Enums;
using Proxy.Entity.Security;
using Proxy.Entity.Web;
using Proxy.SDK;

namespace Proxy.Security
{
    /// <summary>The console's permission editors: the gateway, group and host descriptors read as rights entries and written back.</summary>
    public partial class ProxySecurityManager
    {
        public GatewaySecurity GetGatewaySecurity()
        {
            GatewayManager gw = Gateway(null);
            var result = new GatewaySecurity(Sd(gw.DataSecurity), Sd(gw.SettingsSecurity), Sd(gw.OperationSecurity));
            // Each descriptor's ACEs go to their own rights list; a null descriptor or ACL leaves
            // that list empty.
            Fill(result.DataSecurityDescriptor, a => result.DataRights.Add(new GatewayDataRights(a)));
            Fill(result.SettingSecurityDescriptor, a => result.SettingsRights.Add(new GatewaySettingsRights(a)));
            Fill(result.OperationSecurityDescriptor, a => result.OperationRights.Add(new GatewayOperationRights(a)));
            return result;
        }

        public GroupSecurity GetGroupSecurity(Guid groupId)
        {
            var group = Gateway(null).FindGroup(groupId);
            var result = new GroupSecurity(Sd(group.security), Sd(group.hostSecurity), Sd(group.sessionSecurity));
            Fill(result.GroupSecurityDescriptor, a => result.GroupRights.Add(new GroupRights(a)));
            Fill(result.HostSecurityDescriptor, a => result.HostRights.Add(new HostRights(a)));
            Fill(result.SessionSecurityDescriptor, a => result.SessionRights.Add(new SessionRights(a)));
            return result;
        }

        public HostSecurity GetHostSecurity(string hostKey)
        {
            var host = Gateway(null).FindHost(hostKey);
            var result = new HostSecurity(Sd(host.security), Sd(host.sessionSecurity));
            Fill(result.HostSecurityDescriptor, a => result.HostRights.Add(new WksHostRights(a)));
            Fill(result.SessionSecurityDescriptor, a => result.SessionRights.Add(new WksSessionRights(a)));
            return result;
        }

        /// <summary>Writes the entry's rights of each kind the caller may edit; a kind left unchanged is not written.</summary>
        public void SetGatewaySecurity(ProxyGatewaySecurity psec, bool editData, bool editSettings, bool editOperations)
        {
            GatewayManager gw = Gateway(null);
            // Each enabled kind is its own Update, decoded, changed and stored separately.
            if (editData) Write(gw.DataSecurity, psec.DataRights);
            if (editSettings) Write(gw.SettingsSecurity, psec.SettingsRights);
            if (editOperations) Write(gw.OperationSecurity, psec.OperationRights);
        }

        /// <summary>Takes every explicit entry of the account out of the kinds the caller may edit.</summary>
        public void RemoveGatewaySecurity(string accountId, bool editData, bool editSettings, bool editOperations)
        {
            GatewayManager gw = Gateway(null);
            var kinds = new List<IProxySecurity>();
            if (editData) kinds.Add(gw.DataSecurity);
            if (editSettings) kinds.Add(gw.SettingsSecurity);
            if (editOperations) kinds.Add(gw.OperationSecurity);
            foreach (IProxySecurity sec in kinds)
                Update(sec, acl => Strip(acl, accountId, null));
        }

        public void SetGroupSecurity(GroupSecurity gsec, Guid groupId, bool inheritPermissions, bool editGrpSec, bool editHstSec, bool editSesSec)
        {
            var group = Gateway(null).FindGroup(groupId);
            // WriteAll also sets or clears the descriptor's protection from inheritance according
            // to inheritPermissions, even when no entry changed.
            if (editGrpSec) WriteAll(group.security, gsec.GroupRights, inheritPermissions);
            if (editHstSec) WriteAll(group.hostSecurity, gsec.HostRights, inheritPermissions);
            if (editSesSec) WriteAll(group.sessionSecurity, gsec.SessionRights, inheritPermissions);
        }

        public void SetHostSecurity(HostSecurity hsec, Guid hostId, bool inheritPermissions, bool editHstSec, bool editSesSec)
        {
            GatewayManager gw = Gateway(null);
            // Hosts are found by key, so the id is first mapped with HostKeyOf.
            var host = gw.FindHost(gw.HostKeyOf(hostId));
            if (editHstSec) WriteAll(host.security, hsec.HostRights, inheritPermissions);
            if (editSesSec) WriteAll(host.sessionSecurity, hsec.SessionRights, inheritPermissions);
        }

        private static byte[] Sd(IProxySecurity sec) => (byte[])((IProxySecurity2)sec).sd;

        private static void Fill(CommonSecurityDescriptor sd, Action<CommonAce> add)
        {
            if (sd?.DiscretionaryAcl == null)
                return;
            // Only CommonAce entries are passed on; other ACE kinds in the list are skipped.
            foreach (CommonAce ace in sd.DiscretionaryAcl.OfType<CommonAce>())
                add(ace);
        }

        private static void Write(IProxySecurity sec, SecurityRights rights)
        {
            // OK and None mark entries with nothing to write, so no descriptor is rewritten for
            // them.
            if (rights == null || rights.CurrentState == DataState.OK || rights.CurrentState == DataState.None)
                return;
            Update(sec, acl => Put(acl, rights));
        }

        private static void WriteAll<T>(IProxySecurity sec, IEnumerable<T> rights, bool inherit) where T : SecurityRights
        {
            Update(sec, acl =>
            {
                // Inherited entries come from a parent and are skipped; only explicit entries that
                // changed are put.
                foreach (var r in rights.Where(r => !r.IsInherited && r.CurrentState != DataState.OK && r.CurrentState != DataState.None))
                    Put(acl, r);
            }, inherit);
        }

        /// <summary>The account's explicit entry of that type replaced by the rights' mask and propagation (none for a removed entry or an empty mask).</summary>
        private static void Put(RawAcl acl, SecurityRights r)
        {
            // Only the account's explicit entries of the same ACE type are removed first. Putting
            // a new allow mask for an account that has both allow and deny entries therefore
            // replaces only the allow entry.
            Strip(acl, r.AccountId, r.ACE?.AceType ?? AceType.AccessAllowed);
            if (r.CurrentState == DataState.Removed || r.ComputedAccessMask == 0)
                return;
            // The inherited flag is cleared because the new entry is explicit; the inheritance
            // flags of the entry that was read are kept.
            AceFlags flags = (r.ACE?.AceFlags ?? AceFlags.None) & ~AceFlags.Inherited;
            var qualifier = r.ACE?.AceType == AceType.AccessDenied ? AceQualifier.AccessDenied : AceQualifier.AccessAllowed;
            // Deny entries go to the front and allow entries to the end, which keeps denies ahead
            // of allows in the canonical Windows order.
            acl.InsertAce(qualifier == AceQualifier.AccessDenied ? 0 : acl.Count, new CommonAce(flags, qualifier, r.ComputedAccessMask, new SecurityIdentifier(r.AccountId), false, null));
        }

        private static void Strip(RawAcl acl, string accountId, AceType? type)
        {
            // Walks backwards so removing an entry does not shift the entries still to be checked.
            // SIDs compare ignoring case.
            for (int i = acl.Count - 1; i >= 0; i--)
                if (acl[i] is CommonAce a && !a.IsInherited && string.Equals(a.SecurityIdentifier.Value, accountId, StringComparison.OrdinalIgnoreCase) && (type == null || a.AceType == type))
                    acl.RemoveAce(i);
        }

        private static void Update(IProxySecurity sec, Action<RawAcl> change, bool? inherit = null)
        {
            var sec2 = (IProxySecurity2)sec;
            var sd = new RawSecurityDescriptor((byte[])sec2.sd, 0);
            // A descriptor without a DACL gets an empty one, and DiscretionaryAclPresent is set
            // below so the result always carries it.
            var acl = sd.DiscretionaryAcl ?? new RawAcl(GenericAcl.AclRevision, 0);
            change(acl);
            ControlFlags flags = sd.ControlFlags | ControlFlags.DiscretionaryAclPresent;
            if (inherit.HasValue)
                flags = inherit.Value ? flags & ~ControlFlags.DiscretionaryAclProtected : flags | ControlFlags.DiscretionaryAclProtected;
            var result = new RawSecurityDescriptor(flags, sd.Owner, sd.Group, sd.SystemAcl, acl);
            var bytes = new byte[result.BinaryLength];
            result.GetBinaryForm(bytes, 0);
            // The re-encoded descriptor replaces the stored one as a whole, with owner, group and
            // SACL copied from what was read.
            sec2.sd = bytes;
        }
    }
}

namespace Proxy.Security
{
    public partial class ProxySecurityManager
    {
        /// <summary>The account is named by its token in the gateway database.</summary>
        public void RemoveGatewaySecurity(int identityId, bool editData, bool editSettings, bool editOperations)
        {
            using (var dm = new Proxy.Data.PrxAccountDataManager())
            {
                // The numeric id is resolved to the account's SID string through the data manager.
                // If there is no match, KeyNotFoundException is thrown before any descriptor is
                // touched.
                var account = dm.GetAccountById(identityId).FirstOrDefault() ?? throw new KeyNotFoundException("No account " + identityId);
                // Runs inside the using block, so the data manager is disposed only after the
                // entries are removed.
                RemoveGatewaySecurity(account.AccountId, editData, editSettings, editOperations);
            }
        }
    }
}
