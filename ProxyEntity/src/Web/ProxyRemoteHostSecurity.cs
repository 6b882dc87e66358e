/*
 * Data rows for security and permission screens: access entries for remote hosts and sessions, and
 * per-user views of rights on groups, gateways, hosts and recording settings.
 * ProxyRemoteHostSecurity stores one access entry with both raw rights enums and display strings.
 * The view rows share a base. The older ProxySecurityView keeps edit and delete as strings, while
 * ProxySecurityView2 keeps them as booleans. Apart from UserNameDisplay, which encodes the user
 * name on read, no type here computes anything, so whoever fills a row must keep its related
 * fields consistent.
 */
using System;
using Proxy.Common.Enums;
using Proxy.Entity.Security;
using System.Security.AccessControl;
using Proxy.Common.Utils;

namespace Proxy.Entity.Web
{
    public partial class ProxyRemoteHostSecurity : BrineLioBase
    {
        #region Constructors
        public ProxyRemoteHostSecurity()
        {
        }
        #endregion
        #region Properties
        public string HostKey { get; set; }

        public string StationName { get; set; }

        public string UniqueId { get; set; }

        public string UserSID { get; set; }

        public string IdentityName { get; set; }

        public string IdentityUPNName { get; set; }

        public ProxyAccountType IdentityType { get; set; }

        /// <summary>
        /// AceType and the rights enums below are stored next to their text forms, and nothing here
        /// derives one from the other, so the text is only as current as whoever last set it.
        /// </summary>
        public AceType AceType { get; set; }

        public string AceTypeText { get; set; }

        public string ServiceRightsDisplay { get; set; }

        public string AdminRightsDisplay { get; set; }

        public string SettingsRightsDisplay { get; set; }

        public HostSettingsRights HostSettingsRights { get; set; }

        public HostServiceRights HostServiceRights { get; set; }

        public HostAdminRights HostAdminRights { get; set; }

        /// <summary>
        /// These flags are set apart from the rights values and are not computed from them.
        /// </summary>
        public bool ViewHostAdminPermissions { get; set; }

        public bool ViewHostServicePermissions { get; set; }

        public bool ViewHostSettingsPermissions { get; set; }

        /// <summary>
        /// ParentId is nullable, so a row may carry IsInherited and ParentName with no parent id
        /// set.
        /// </summary>
        public bool IsInherited { get; set; }

        public bool IsReadOnly { get; set; }

        public Guid? ParentId { get; set; }

        public string ParentName { get; set; }
       
        #endregion
    }

    /// <summary>
    /// A typed collection of host access entries, with nothing added beyond its base.
    /// </summary>
    public class ProxyRemoteHostSecurityCollection : ProxyCollectionBase<ProxyRemoteHostSecurity>
    {
        #region Constructors
        public ProxyRemoteHostSecurityCollection()
        {
        }
        #endregion
    }

    /// <summary>
    /// EditPermission and DeletePermission are strings here, unlike the booleans on
    /// ProxySecurityView2, so the two view bases cannot be used in each other's place.
    /// </summary>
    public class ProxySecurityView : BrineLioBase
    {
        #region Constructors

        public ProxySecurityView()
        {
        }
        #endregion

        #region Properties

        public string UniqueId { get; set; }

        public string UserSID { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// Encodes UserName through ProxyUtils.EncodeString on each read, while UserName itself
        /// stays raw.
        /// </summary>
        public string UserNameDisplay { get { return ProxyUtils.EncodeString(UserName); } }

        public string AceTypeText { get; set; }

        public bool RemoveAttribute { get; set; }

        public string EditPermission { get; set; }

        public string DeletePermission { get; set; }

        #endregion
    }

    public partial class GroupSecurityView : ProxySecurityView2
    {
        #region Constructors

        /// <summary>
        /// Adds group, session and host rights text to the shared view fields.
        /// </summary>
        public GroupSecurityView()
        {
        }
        #endregion

        #region Properties

        public Guid GroupId { get; set; }

        public string GroupRightsDisplay { get; set; }

        public string SessionRightsDisplay { get; set; }

        public string HostRightsDisplay { get; set; }

        #endregion
    }

    public class GatewaySecurityView : ProxySecurityView2
    {
        #region Constructors

        public GatewaySecurityView()
        {
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gateway rights appear only as prepared text, with no enum values kept beside them.
        /// </summary>
        public string DataRightsDisplay { get; set; }

        public string SettingRightsDisplay { get; set; }

        public string OperationRightsDisplay { get; set; }

        #endregion
    }

    public partial class HostSecurityView : ProxySecurityView2
    {
        #region Properties
        /// <summary>
        /// HostKey links the row to its host, and AddPermission is text, while the inherited edit
        /// and delete permissions are booleans.
        /// </summary>
        public string HostKey { get; set; }

        public string SessionRightsDisplay { get; set; }

        public string HostRightsDisplay { get; set; }

        public string AddPermission { get; set; }
        #endregion
    }

    public class HostEffectiveSecurityView : ProxySecurityView2
    {
        #region Properties

        public string HostKey { get; set; }

        /// <summary>
        /// Holds effective rights as display text, separate from the host's directly granted rights
        /// in HostSecurityView.
        /// </summary>
        public string EffectiveRightsDisplay { get; set; }

        public string SessionEffectiveRightsDisplay { get; set; }

        #endregion
    }

    public class AutoRecordingSecurityView : ProxySecurityView2
    {
        #region Properties
        /// <summary>
        /// The only field this view adds to the shared base.
        /// </summary>
        public string AutoRecordingRightsDisplay { get; set; }
        #endregion
    }

    public partial class ProxySecurityView2 : BrineLioBase
    {
        #region Constructors
        public ProxySecurityView2()
        {
        }
        #endregion

        #region Properties

        public string UniqueId { get; set; }

        public string UserSID { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// Encodes on each read, like ProxySecurityView.UserNameDisplay, so changing UserName
        /// changes it too.
        /// </summary>
        public string UserNameDisplay { get { return ProxyUtils.EncodeString(UserName); } }

        public string AceTypeText { get; set; }

        public bool RemoveAttribute { get; set; }

        public bool ReadPermission { get; set; }

        public bool EditPermission { get; set; }

        public bool DeletePermission { get; set; }

        /// <summary>
        /// ShowDelete is kept apart from DeletePermission, so a row can allow deletion yet hide the
        /// control, or the reverse.
        /// </summary>
        public bool ShowDelete { get; set; }

        public bool IsInherited { get; set; }

        public Guid? ParentId { get; set; }

        public string ParentName { get; set; }

        /// <summary>
        /// Free text with no set list of values checked here.
        /// </summary>
        public string ObjectType { get; set; }

        #endregion
    }

    /// <summary>
    /// Mirrors ProxyRemoteHostSecurity's display strings but drops the enums, and it adds EntryId
    /// as text.
    /// </summary>
    public class RemoteHostSecurityView : ProxySecurityView2
    {
        #region Constructors
        public RemoteHostSecurityView()
        {
        }
        #endregion
        #region Properties

        public string HostKey { get; set; }

        public string StationName { get; set; }

        public string ServiceRightsDisplay { get; set; }

        public string AdminRightsDisplay { get; set; }

        public string SettingsRightsDisplay { get; set; }

        public string AddPermission { get; set; }

        public string EntryId { get; set; }

        #endregion
    }

    public class TSUsersView : ProxySecurityView2
    {
        #region Constructors
        public TSUsersView()
        {
        }
        #endregion
        #region Properties

        public string HostKey { get; set; }

        public string StationName { get; set; }

        /// <summary>
        /// Carries a single rights string, unlike RemoteHostSecurityView's three separate rights
        /// strings.
        /// </summary>
        public string TSUsersRightsDisplay { get; set; }

        public string AddPermission { get; set; }

        public string EntryId { get; set; }

        #endregion
    }

    /// <summary>
    /// Entry for one session, and not derived from BrineLioBase like the other rows.
    /// </summary>
    public class ProxySessionSecurity
    {
        #region Constructors

        /// <summary>
        /// Has no base type, so it lacks the members the other rows get from BrineLioBase.
        /// </summary>
        public ProxySessionSecurity()
        {
        }

        #endregion
        #region Properties

        public string SessionId { get; set; }

        public string UniqueId { get; set; }
        
        public string UserSID { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// As with the host entry, AceType and EffectiveRights sit beside their text forms, and the
        /// caller must keep each pair in step.
        /// </summary>
        public AceType AceType { get; set; }

        public string AceTypeText { get; set; }

        public string EffectiveRightsDisplay { get; set; }

        public EffectiveRights EffectiveRights { get; set; }

        public bool ViewEffectivePermissions { get; set; }

        #endregion
    }
}
