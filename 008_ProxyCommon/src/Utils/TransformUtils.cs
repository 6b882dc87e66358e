using System;
using System.Security.Principal;

namespace Proxy.Common.Utils
{
    public static partial class TransformUtils
    {
        /// <summary>
        /// The account name (DOMAIN\user) of a SID; a SID that does not resolve on this machine
        /// is shown as its SID string.
        /// </summary>
        public static string UserSIDToName(SecurityIdentifier sid)
        {
            try
            {
                return sid.Translate(typeof(NTAccount)).Value;
            }
            catch (Exception)
            {
                return sid.Value;
            }
        }
    }
}
