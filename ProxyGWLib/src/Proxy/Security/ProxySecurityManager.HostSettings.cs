using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using PRXCMNLib;
using Proxy.Common.Enums;
using Proxy.Entity.Security;

namespace Proxy.Security
{
    public partial class ProxySecurityManager
    {
        /// <summary>The descriptor's ACEs (inherited ones too) in order.</summary>
        protected static IEnumerable<CommonAce> Aces(IProxySecurity sec)
        {
            var sd = new CommonSecurityDescriptor(false, false, Sd(sec), 0);
            return sd.DiscretionaryAcl?.OfType<CommonAce>() ?? Enumerable.Empty<CommonAce>();
        }

        /// <summary>The changed explicit entries written into the descriptor (a deleted one taken out).</summary>
        protected static void WriteChanged(IProxySecurity sec, IEnumerable<SecurityRights> rights)
        {
            Update(sec, acl =>
            {
                foreach (var r in rights.Where(r => !r.IsInherited && r.CurrentState != DataState.OK && r.CurrentState != DataState.None))
                    Put(acl, r);
            });
        }
    }
}
