using System;

namespace Proxy.Data
{
    public partial class PrxHostDataManager
    {
        /// <summary>Whether the host takes its groups' permissions.</summary>
        public void SetInheritPermissions(Guid hostId, bool inherit) =>
            m_Db.Execute("UPDATE PrxWorkstation SET InheritPermissions = @inherit WHERE HostId = @id", "@inherit", inherit, "@id", hostId);
    }
}
