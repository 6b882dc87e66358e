/*
 * Describes one user group for display: identity, name and description, group type, ordering,
 * selection state, per-user permission flags, host count and context-menu settings.
 * GroupTypeDisplay turns GroupType into a fixed label on every read. Ordinal is the only property
 * with an explicit backing field; every other property is auto-implemented.
 */
using Proxy.Common.Enums;

namespace Proxy.Entity.Web
{
    public partial class UserGroup : BrineLioBase
    {
        /// <summary>
        /// Backing field for Ordinal, whose getter and setter pass values through with no checks.
        /// </summary>
        private long _ordinal;
        /// <summary>
        /// Group Id as Guid
        /// </summary>
        public System.Guid GroupId
        {
            get;
            set;
        }

        public string GroupName
        {
            get;
            set;
        }

        /// <summary>
        /// Separate from GroupName and not derived from it; callers fill it independently.
        /// </summary>
        public string GroupNameLink
        {
            get;set;
        }
        public string GroupDescription
        {
            get;
            set;
        }

        /// <summary>
        /// Drives GroupTypeDisplay; only the eight values listed there get a specific label.
        /// </summary>
        public GroupType GroupType
        {
            get;
            set;
        }

       public string GroupTypeDisplay
        {
            get
            {
                // Labels do not always echo the enum names: GrpSys_ProvisionHost shows "Transient
                // Hosts", and GrpSys_Remote_Support shows "Recordings of Host for RDS".
                switch (GroupType)
                {
                    case Proxy.Common.Enums.GroupType.GrpUserFolder:
                        return "User Defined";                        
                    case Proxy.Common.Enums.GroupType.GrpSystem:
                        return "System";                        
                    case Proxy.Common.Enums.GroupType.GrpAllHosts:
                        return "All Hosts";                        
                    case Proxy.Common.Enums.GroupType.GrpSys_SysInfo:
                        return "System Info";                        
                    case Proxy.Common.Enums.GroupType.GrpSys_Diagnostic:
                        return "Diagnostic";                        
                    case Proxy.Common.Enums.GroupType.GrpSys_ProvisionHost:
                        return "Transient Hosts";                        
                    case Proxy.Common.Enums.GroupType.GrpSys_Remote_Support:
                        return "Recordings of Host for RDS";                        
                    case Proxy.Common.Enums.GroupType.GrpUnmanagedHosts:
                        return "Unmanaged Hosts";                        
                    // Any GroupType value not listed above shows as "Unknown" rather than
                    // throwing.
                    default:
                        return "Unknown";                        
                }
            }
        }
        /// <summary>
        /// Ordinal number of the group
        /// </summary>
        public long Ordinal
        {
            get
            { return _ordinal; }
            set
            { _ordinal = value; }

        }

        /// <summary>
        /// A plain state flag, false by default, that callers set to mark the group as selected.
        /// </summary>
        public bool IsSelected
        { get; set; }

        /// <summary>
        /// Permissions 
        /// </summary>
        public bool EditPermission
        { get; set; }
        public bool DeletePermission
        { get; set; }
        public bool SecurityPermission
        { get; set; }

        public bool IsGWAAccessAllowed
        { get; set; }

        /// <summary>
        /// Number of hosts in this group
        /// </summary>
        public int HostCount
        {
            get;
            set;
        }

        /// <summary>
        /// Will group have a context menu
        /// </summary>
        public bool HasContextmenu
        {
            get;
            set;
        }

        /// <summary>
        /// Context menu to use for group
        /// </summary>
        public string ContextMenu
        {
            get;
            set;
        }
    }
}
