/*
 * Carries one identity's account details: its SID, SAM and UPN names, account type, and contact
 * fields. LastLogin is nullable, so a missing login time stays null.
 */
using System;
using Proxy.Common;
using Proxy.Common.Enums;


namespace Proxy.Entity.Web
{
    public class PrxIdentity : BrineLioBase
    {
        #region Properties

        public int IdentityId { get; set; }

        public String IdentitySID { get; set; }

        public String IdentitySAMName { get; set; }
        public String IdentityUPNName { get; set; }
        
        public ProxyAccountType IdentityType { get; set; }

        public DateTime? LastLogin { get; set; }

        public String IdentityEmailAddress { get; set; }
        public String IdentityDisplayName { get; set; }

        #endregion
    }
}
