using System;
using System.Linq;
using System.Security.Principal;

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
                var account = DirectoryStandIn.DirectoryFile.Load().Accounts.FirstOrDefault(a => string.Equals(a.Id, sid.Value, StringComparison.OrdinalIgnoreCase));
                return account == null ? sid.Value : account.Authority + "\\" + account.Name;
            }
        }
    }
}
