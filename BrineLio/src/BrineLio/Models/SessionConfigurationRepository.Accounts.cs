/*
 * Builds the editor's gateway permission rows from the security manager kept in the session's
 * gateway context, which must be present or every call throws. GatewayRows drops inherited
 * entries, merges the data, settings and operation entries into one row per entry type and
 * account, and takes account details from the account store, or from the SID when the store has no
 * match. Rights fills each kind's lists and text from its mask. The two public queries only filter
 * these rows, so each call reads the gateway afresh.
 */
using System.Collections.Generic;
using System.Linq;
using BrineLio.Core;
using Proxy.Common.Enums;
using Proxy.Data;
using Proxy.Entity.Security;
using Proxy.Entity.Web;
using Proxy.Security;

namespace BrineLio.Models
{
    /// <summary>The gateway's permission entries, read from the session's gateway connection, one row per account and entry type.</summary>
    public static partial class SessionConfigurationRepository
    {
        internal static ProxySecurityManager SecurityManager
        {
            get
            {
                // A missing session, a missing key or a value of another type all leave context
                // null, which the next line turns into ProxyGatewayContextNullException.
                var context = PrxContext.Current.HttpContext.Session?["GATEWAYCONTEXT"] as GatewayContext;
                return (context ?? throw new Proxy.PrxException.ProxyGatewayContextNullException("The session has no gateway connection.")).SecurityManager;
            }
        }

        /// <summary>The account's explicit allow entry on the gateway, null when it has none; a kind it has no entry of gets an empty one.</summary>
        public static ProxyGatewaySecurity GetGatewaySecurity(string accountId, string locale)
        {
            // Rows are grouped by a case-sensitive key, so ids differing only in case form
            // separate rows; this case-insensitive match returns the first of them.
            return GatewayRows(locale).FirstOrDefault(r => r.AceType == System.Security.AccessControl.AceType.AccessAllowed
                && string.Equals(r.AccountId, accountId, System.StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Entries of other accounts holding the right on all three kinds (the last editor may not lock everyone out); accounts not imported all have identity 0, so an id of 0 or below excludes no entry.</summary>
        public static ProxyGatewaySecurityCollection GetGatewaySecurityWithEditPermOnly(int right, string locale, int identityId)
        {
            var result = new ProxyGatewaySecurityCollection();
            // A kind passes only when all bits of right are set in its mask. For example, right 4
            // with DataMaxAccess 6 gives 6 & 4 = 4 and passes, but SettingMaxAccess 3 gives 3 & 4
            // = 0 and drops the row. A right of 0 keeps every allowed row.
            result.AddRange(GatewayRows(locale).Where(r => (identityId <= 0 || r.IdentityId != identityId) && r.AceType == System.Security.AccessControl.AceType.AccessAllowed
                && (r.DataMaxAccess & right) == right && (r.SettingMaxAccess & right) == right && (r.OperationMaxAccess & right) == right));
            return result;
        }

        internal static List<ProxyGatewaySecurity> GatewayRows(string locale)
        {
            ProxySecurityManager sm = SecurityManager;
            GatewaySecurity gs = sm.GetGatewaySecurity();
            // Cast gives the first sequence the common base type, so the other two kinds can be
            // concatenated onto it.
            var all = gs.DataRights.Cast<SecurityRights>().Concat(gs.SettingsRights).Concat(gs.OperationRights).Where(r => !r.IsInherited);
            var rows = new List<ProxyGatewaySecurity>();
            // Each group looks up its account inside the loop, so the data manager must stay open
            // until the loop ends.
            using (var dm = new PrxAccountDataManager())
            {
                // The key joins the entry type text and the account id, so an account's allow and
                // deny entries become separate rows.
                foreach (var entry in all.GroupBy(r => r.AceTypeText + r.AccountId))
                {
                    SecurityRights first = entry.First();
                    // With no matching account, IdentityId falls back to 0 and the name and type
                    // are derived from the entry's SID.
                    ProxyAccount account = dm.GetAccountBySid(first.AccountId).FirstOrDefault();
                    var row = new ProxyGatewaySecurity
                    {
                        UniqueId = "False|" + first.AccountId, AccountId = first.AccountId, AceType = first.AceType, AceTypeText = first.AceTypeText,
                        IdentityId = account?.IdentityId ?? 0, AccountAuthority = account?.AccountAuthority,
                        AccountName = account?.AccountName ?? Proxy.Common.Utils.TransformUtils.UserSIDToName(first.ACE.SecurityIdentifier),
                        AccountType = account?.AccountType ?? Proxy.Common.Utils.TransformUtils.SIDAccountType(first.ACE.SecurityIdentifier)
                    };
                    // Building the missing kind from the row's own fields gives every row all
                    // three kinds, so later code never meets a null rights object.
                    row.DataRights = Rights(sm, entry.OfType<GatewayDataRights>().FirstOrDefault() ?? new GatewayDataRights(0, row.IdentityId, row.AccountName, row.AccountId, row.AccountAuthority, row.AccountType), row, locale);
                    row.SettingsRights = Rights(sm, entry.OfType<GatewaySettingsRights>().FirstOrDefault() ?? new GatewaySettingsRights(0, row.IdentityId, row.AccountName, row.AccountId, row.AccountAuthority, row.AccountType), row, locale);
                    row.OperationRights = Rights(sm, entry.OfType<GatewayOperationRights>().FirstOrDefault() ?? new GatewayOperationRights(0, row.IdentityId, row.AccountName, row.AccountId, row.AccountAuthority, row.AccountType), row, locale);
                    // These masks are the values the edit-permission filter tests.
                    row.DataMaxAccess = row.DataRights.CurrentMask;
                    row.SettingMaxAccess = row.SettingsRights.CurrentMask;
                    row.OperationMaxAccess = row.OperationRights.CurrentMask;
                    row.DataRightsDisplay = row.DataRights.PermissionString;
                    row.SettingRightsDisplay = row.SettingsRights.PermissionString;
                    row.OperationRightsDisplay = row.OperationRights.PermissionString;
                    rows.Add(row);
                }
            }
            return rows;
        }

        /// <summary>The entry's rights lists and text parsed from its mask, as the editor shows them.</summary>
        internal static T Rights<T>(ProxySecurityManager sm, T rights, ProxyGatewaySecurity row, string locale) where T : SecurityRights
        {
            // The mask is read once, and every list and text below is derived from it.
            int mask = rights.CurrentMask;
            rights.IdentityId = row.IdentityId;
            rights.AccountId = row.AccountId;
            rights.AccountName = row.AccountName;
            rights.AccountAuthority = row.AccountAuthority;
            rights.AccountType = row.AccountType;
            rights.SpecificRights = sm.ParseAccessRights(rights.SpecificRightsKey, mask, null, locale);
            rights.GeneralRights = sm.ParseAccessRights(rights.GeneralRightsKey, mask, rights.SpecificRightsKey, locale);
            // A zero mask skips GetPermissionText and shows empty text.
            rights.PermissionString = mask == 0 ? string.Empty : sm.GetPermissionText(mask, rights.GeneralRightsKey, locale);
            rights.CurrentState = DataState.OK;
            return rights;
        }
    }
}
