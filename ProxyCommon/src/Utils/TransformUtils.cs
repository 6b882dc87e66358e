using System;
using System.Linq;
using System.Security.Principal;
using Proxy.Common.Enums;

namespace Proxy.Common.Utils
{
    public static partial class TransformUtils
    {
        /// <summary>
        /// The account name (DOMAIN\user) of a SID; a SID the machine does not resolve is looked
        /// up in the directory (the directory stand-in's file), else shown as its SID string.
        /// </summary>
        public static string UserSIDToName(SecurityIdentifier sid)
        {
            try
            {
                return sid.Translate(typeof(NTAccount)).Value;
            }
            catch (Exception)
            {
                var account = DirectoryAccount(sid);
                return account == null ? sid.Value : account.Authority + "\\" + account.Name;
            }
        }

        /// <summary>A user of the directory (the directory stand-in's file) is a user account; any other SID (a directory or well-known group) a group.</summary>
        public static ProxyAccountType SIDAccountType(SecurityIdentifier sid) =>
            DirectoryAccount(sid) is DirectoryStandIn.DirectoryAccount account && !account.IsGroup ? ProxyAccountType.User : ProxyAccountType.Group;

        /// <summary>The directory's account of a SID (the directory stand-in's file), or null.</summary>
        private static DirectoryStandIn.DirectoryAccount DirectoryAccount(SecurityIdentifier sid) =>
            DirectoryStandIn.DirectoryFile.Load().Accounts.FirstOrDefault(a => string.Equals(a.Id, sid.Value, StringComparison.OrdinalIgnoreCase));
    }
}
