using System;

namespace Proxy.Data
{
    public partial class PrxGroupDataManager
    {
        /// <summary>Whether the group takes its parent's permissions.</summary>
        public void SetInheritPermissions(Guid groupId, bool inherit) =>
            m_Db.Execute("UPDATE PrxGroup SET InheritPermissions = @inherit, DateModified = UTC_TIMESTAMP(6) WHERE GroupId = @id", "@inherit", inherit, "@id", groupId);
    }
}
