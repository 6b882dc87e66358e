using ProxyGWLib;
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace ProxyGWLib
{
    /// <summary>
    /// Flags naming which properties of an active concurrent user changed in a notification; values
    /// combine with bitwise OR.
    /// </summary>
    public enum ActiveUserProperties
    {

        /// <summary>
        /// Each single property takes its own bit, so a change mask can carry any mix of them.
        /// </summary>
        activeuserpropLicenseCount = 0x00000001,

        activeuserpropWorkstationID = 0x00000002,

        activeuserpropClientConnectionIDs = 0x00000004,

        activeuserpropActiveMasterIDs = 0x00000008,

        activeuserpropActiveMasterLicensedIDs = 0x00000010,

        /// <summary>
        /// Covers exactly the five property bits 0x01 through 0x10 (0x1F); a new property bit must
        /// be added here too, or "all" will miss it.
        /// </summary>
        activeuserpropAll = 0x0000001F,

        /// <summary>
        /// Added and Deleted sit in the high bits, well clear of the property bits, so they can be
        /// tested apart from which fields changed.
        /// </summary>
        activeuserpropAdded = 0x40000000,

        /// <summary>
        /// Bit 31 is the sign bit of a 32-bit int, so unchecked is needed to fit 0x80000000; as an
        /// int this value is negative.
        /// </summary>
        activeuserpropDeleted = unchecked((int)0x80000000),
    }

    public enum AuditRollover
    {

        /// <summary>
        /// Rollover periods are in hours: 6 is the minimum, 24 is one day and 168 is seven days
        /// times 24.
        /// </summary>
        auditFileRolloverMin = 6,

        auditFileRolloverDaily = 24,

        auditFileRolloverWeekly = 168,

        /// <summary>
        /// Default equals the weekly value, so the two names cannot be told apart once converted
        /// back to a name.
        /// </summary>
        auditFileRolloverDefault = 168,
    }

    public enum AutoRecordingRights
    {

        autoRecordingRecordOnConnect = 0x00000001,

        /// <summary>
        /// 0x000E0001 is record-on-connect plus the 0x000E0000 bits that the EditSecurity entry
        /// uses on its own.
        /// </summary>
        autoRecordingAllRights = 0x000E0001,

        /// <summary>
        /// Alias only; checks against either name compare the same bits.
        /// </summary>
        autoRecordingFullControlGeneral = autoRecordingAllRights,

        autoRecordingEditSecurityGeneral = 0x000E0000,
    }

    /// <summary>
    /// Access-right bits on the gateway object; several names are aliases sharing one bit, so a
    /// check on one also passes for the other.
    /// </summary>
    public enum GatewayRights
    {

        gatewayConnect = 0x00000001,

        gatewayReadClientConnections = 0x00000002,

        gatewayModifyClientConnections = 0x00000004,

        gatewayReadRecordings = 0x00000008,

        /// <summary>
        /// Active recordings and recordings share bit 0x08; granting one grants both.
        /// </summary>
        gatewayReadActiveRecordings = gatewayReadRecordings,

        gatewayModifyRecordings = 0x00000010,

        gatewayModifyActiveRecordings = gatewayModifyRecordings,

        gatewayReadViewers = 0x00000020,

        /// <summary>
        /// Viewers and active masters share bit 0x20, and modify rights likewise share 0x40.
        /// </summary>
        gatewayReadActiveMasters = gatewayReadViewers,

        gatewayModifyViewers = 0x00000040,

        gatewayModifyActiveMasters = gatewayModifyViewers,

        gatewaySendIPCData = 0x00000080,

        gatewayReadActiveHosts = 0x00000100,

        gatewayModifyActiveHosts = 0x00000200,

        gatewayManageHosts = 0x00000400,

        gatewayCreateGroups = 0x00000800,

        gatewayReadAuditLogs = 0x00001000,

        gatewayReadActiveConcurrentUsers = 0x00002000,

        /// <summary>
        /// Earlier all-rights masks stay here so masks built against them still compare equal;
        /// 0x0F67 leaves out bits 0x08, 0x10 and 0x80.
        /// </summary>
        v50_gatewayAllRights = 0x000E0F67,

        /// <summary>
        /// Adds bits 0x08, 0x10 and 0x80 over the previous mask, but not audit logs (0x1000) or
        /// concurrent users (0x2000).
        /// </summary>
        v70_gatewayAllRights = 0x000E0FFF,

        /// <summary>
        /// 0x3FFF covers every gateway bit from 0x0001 to 0x2000, plus the shared 0x000E0000 bits.
        /// </summary>
        gatewayAllRights = 0x000E3FFF,

        gatewayFullControlGeneral = gatewayAllRights,

        /// <summary>
        /// Read-only set: every read bit plus connect, with no modify, manage-hosts or
        /// create-groups bits.
        /// </summary>
        gatewayViewInformationGeneral = gatewayConnect | gatewayReadClientConnections | gatewayReadActiveRecordings | gatewayReadActiveMasters | gatewayReadActiveHosts | gatewayReadAuditLogs | gatewayReadViewers | gatewayReadActiveConcurrentUsers,

        /// <summary>
        /// Built on the view set; manage hosts (0x400) and create groups (0x800) are still left
        /// out, so this is not full control.
        /// </summary>
        gatewayModifyInformationGeneral = gatewayViewInformationGeneral | gatewayModifyClientConnections | gatewayModifyActiveRecordings | gatewayModifyActiveMasters | gatewayModifyViewers | gatewayModifyActiveHosts | gatewaySendIPCData,

        gatewayConnectFromMasterGeneral = gatewayConnect,

        /// <summary>
        /// The same 0x000E0000 high bits are used in every EditSecurity entry across these rights
        /// enums.
        /// </summary>
        gatewayConnectEditSecurityGeneral = gatewayConnect | 0x000E0000,
    }

    public enum GroupMembershipProperty
    {

        /// <summary>
        /// Zero means all here, unlike the other property enums where all is a full bit mask; a
        /// test like (x &amp; All) != 0 is therefore always false.
        /// </summary>
        groupmembershippropAll = 0,

        /// <summary>
        /// Refresh, Added and Deleted are the three top bits; Deleted needs unchecked because it is
        /// the sign bit.
        /// </summary>
        groupmembershippropRefresh = 0x20000000,

        groupmembershippropAdded = 0x40000000,

        groupmembershippropDeleted = unchecked((int)0x80000000),
    }

    public enum GroupProperty
    {

        grouppropName = 0x00000001,

        grouppropDescription = 0x00000002,

        grouppropOrdinal = 0x00000004,

        grouppropGroupSecurity = 0x00000008,

        grouppropHostSecurity = 0x00000010,

        grouppropSessionSecurity = 0x00000020,

        /// <summary>
        /// 0x3F covers the six property bits 0x01 through 0x20.
        /// </summary>
        grouppropAll = 0x0000003F,

        grouppropAdded = 0x40000000,

        grouppropDeleted = unchecked((int)0x80000000),
    }

    public enum GroupRights
    {

        groupRead = 0x00000001,

        groupModify = 0x00000002,

        /// <summary>
        /// Read and modify plus 0x000F0000; the delete bit 0x00010000 used below falls inside this
        /// mask.
        /// </summary>
        groupAllRights = groupRead | groupModify | 0x000F0000,

        groupFullControlGeneral = groupAllRights,

        groupModifyGeneral = groupRead | groupModify,

        /// <summary>
        /// Written as literals and not as groupRead, but 0x00000001 is the same bit as groupRead.
        /// </summary>
        groupDeleteGeneral = 0x00000001 | 0x00010000,

        groupVisibleGeneral = groupRead,

        groupEditSecurityGeneral = groupRead | 0x000E0000,
    }

    public enum GroupType
    {

        groupTypeNormal = 0x00000000,

        /// <summary>
        /// System groups set bit 30; test that bit to tell system groups from normal ones, since
        /// the low bits only pick the kind.
        /// </summary>
        groupTypeSystem = 0x40000000,

        groupTypeAllHosts = groupTypeSystem | 0x00000001,

        groupTypeSystemInfo = groupTypeSystem | 0x00000002,

        groupTypeDebugging = groupTypeSystem | 0x00000004,

        groupTypeTransientHosts = groupTypeSystem | 0x00000008,

        groupTypeTerminalServicesRecordings = groupTypeSystem | 0x00000010,
    }

    /// <summary>
    /// Capability bits a host reports; bits 0x01 and 0x02 are not used.
    /// </summary>
    public enum HostCaps
    {

        hostcapScreenCapture = 0x00000004,

        hostcapInputControl = 0x00000008,

        hostcapGatewayEnabled = 0x00000010,

        hostcapP2PEnabled = 0x00000020,

        hostcapFileTransfer = 0x00000040,

        hostcapRemotePrinting = 0x00000080,

        hostcapClipboardTransfer = 0x00000100,

        hostcapRecording = 0x00000200,

        hostcapFIPSmode = 0x00000400,

        hostcapChat = 0x00000800,

        hostcapInventory = 0x00001000,
    }

    public enum HostGroupingPolicy
    {

        /// <summary>
        /// Plain values, not flags: 3 is a value of its own here, not the sum of 1 and 2.
        /// </summary>
        hostgrouppolicyManagement = 0x00000000,

        hostgrouppolicyRuleGroupsOnly = 0x00000001,

        hostgrouppolicyAdditiveOnly = 0x00000002,

        hostgrouppolicyManageIfMatched = 0x00000003,
    }

    public enum HostGroupingRuleType
    {

        hostgroupruleActiveDirectory = 0x00000000,

        hostgroupruleIPv4Address = 0x00000001,

        hostgroupruleExtensionTag = 0x00000002,

        hostgroupruleActiveDirectoryRoot = 0x00000003,
    }

    public enum HostManagementPolicy
    {

        manageNone = 0x00000000,

        manageWorkstations = 0x00000001,

        manageUsers = 0x00000002,

        /// <summary>
        /// This value is the OR of the workstation and user bits, so flag tests work for it.
        /// </summary>
        manageBoth = 0x00000003,
    }

    public enum HostProperty
    {

        /// <summary>
        /// Bit 0x0004 is unused; the all masks below (…fb) leave it out.
        /// </summary>
        propAddress = 0x00001,

        propHostCRC = 0x00002,

        propIsRunning = 0x00008,

        /// <summary>
        /// Name and DisplayName share bit 0x0010, so a change mask cannot tell them apart.
        /// </summary>
        propName = 0x0010,

        propDisplayName = 0x0010,

        propProtocol = 0x0020,

        propUser = 0x0040,

        propWorkstationID = 0x0080,

        propStationName = 0x0100,

        propHostSecurity = 0x0200,

        propLastUpdate = 0x0400,

        /// <summary>
        /// LastUpdate and LastStatusUpdate share bit 0x0400.
        /// </summary>
        propLastStatusUpdate = 0x0400,

        propLastStatus = 0x0800,

        propLastConnect = 0x1000,

        propSessionSecurity = 0x2000,

        propLastKnownAddress = 0x00004000,

        propExtensionTags = 0x00008000,

        propGatewayConfigFlags = 0x00010000,

        propMachineName = 0x00020000,

        /// <summary>
        /// Earlier all masks stay for older masks; each one widens the run of set bits, up to
        /// 0x03fffb here, which ends at MachineName (0x20000).
        /// </summary>
        v702_hostpropAll = 0x007ffb,

        v800_hostpropAll = 0x01fffb,

        hostpropAll = 0x03fffb,

        /// <summary>
        /// Added and Deleted sit in the high bits, clear of every property bit.
        /// </summary>
        hostpropAdded = 0x40000000,

        hostpropDeleted = unchecked((int)0x80000000),
    }

    public enum HostRights
    {

        hostRead = 0x00000001,

        hostConnect = 0x00000002,

        hostRemoteView = 0x00000004,

        hostRemoteControl = 0x00000008,

        hostFileTransferRead = 0x00000010,

        hostFileTransferWrite = 0x00000020,

        hostRemotePrinting = 0x00000040,

        hostClipboardRead = 0x00000080,

        hostClipboardWrite = 0x00000100,

        hostStartRecording = 0x00000200,

        hostTakeInputControl = 0x00000400,

        hostAdmin = 0x00000800,

        hostChat = 0x00001000,

        hostRemoteManagement = 0x00002000,

        /// <summary>
        /// Bit 0x4000 is skipped; this 0x8000 bit lies outside every all-rights mask below.
        /// </summary>
        hostBypassConnectionPermission = 0x00008000,

        /// <summary>
        /// Earlier all-rights masks stay here; each adds bits on top of the one before, and none
        /// includes the bypass bit.
        /// </summary>
        v50_hostAllRights = 0x000F0DFF,

        v510_hostAllRights = 0x000F0FFF,

        v60_hostAllRights = 0x000F1FFF,

        hostAllRights = 0x000F3FFF,

        hostFullControlGeneral = hostAllRights,

        /// <summary>
        /// Every user right up to 0x2000 but no high security bits, so this sits below full
        /// control.
        /// </summary>
        hostFullUserGeneral = hostRead | hostConnect | hostRemoteView | hostRemoteControl | hostFileTransferRead | hostFileTransferWrite | hostStartRecording | hostTakeInputControl | hostChat | hostRemotePrinting | hostClipboardRead | hostClipboardWrite | hostAdmin | hostRemoteManagement,

        hostRemoteControlGeneral = hostRead | hostConnect | hostRemoteView | hostRemoteControl | hostStartRecording | hostTakeInputControl,

        /// <summary>
        /// View-only still includes hostStartRecording but leaves out control and input bits.
        /// </summary>
        hostViewOnlyGeneral = hostRead | hostConnect | hostRemoteView | hostStartRecording,

        hostFileTransferGeneral = hostRead | hostConnect | hostFileTransferRead | hostFileTransferWrite,

        hostRemoteAdminGeneral = hostRead | hostAdmin,

        /// <summary>
        /// The same 0x000E0000 high bits as the other EditSecurity entries.
        /// </summary>
        hostEditSecurityGeneral = hostRead | 0x000E0000,
    }

    public enum HostType
    {

        /// <summary>
        /// Zero marks an invalid host, so an uninitialised value never reads as a real type.
        /// </summary>
        hostTypeInvalid = 0x00000000,

        hostTypeWorkstation = 0x00000001,

        hostTypeUser = 0x00000002,
    }

    /// <summary>
    /// COM interface made by type embedding; members are called by DispId, so these ids must match
    /// the component.
    /// </summary>
    [global::System.Reflection.DefaultMemberAttribute("key")]
    [global::System.Runtime.InteropServices.GuidAttribute("D1290CEB-156A-11D4-8356-00105A6BC646")]
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    public interface IProxyGWActiveConcurrentUser
    {

        /// <summary>
        /// DispId 0 is the default member, which is why the DefaultMember attribute names key.
        /// </summary>
        string key { [global::System.Runtime.InteropServices.DispIdAttribute(0)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }
    }

    [global::System.Reflection.DefaultMemberAttribute("key")]
    [global::System.Runtime.InteropServices.GuidAttribute("D1290CFA-156A-11D4-8356-00105A6BC646")]
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    public interface IProxyGWActiveConcurrentUser2 : IProxyGWActiveConcurrentUser
    {

        /// <summary>
        /// Redeclared in the derived interface so it binds by DispId 0 through this interface too.
        /// </summary>
        string key { [global::System.Runtime.InteropServices.DispIdAttribute(0)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }

        int licenseCount { [global::System.Runtime.InteropServices.DispIdAttribute(2)]get; }

        string authenticated { [global::System.Runtime.InteropServices.DispIdAttribute(3)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }

        UserCategory category { [global::System.Runtime.InteropServices.DispIdAttribute(4)]get; }

        string address { [global::System.Runtime.InteropServices.DispIdAttribute(5)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }

        string workstationID { [global::System.Runtime.InteropServices.DispIdAttribute(6)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }

        /// <summary>
        /// Struct marshaling returns a VARIANT as object; the caller must check the runtime type
        /// before a cast.
        /// </summary>
        object gatewayClientConnectionIDs { [global::System.Runtime.InteropServices.DispIdAttribute(7)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]get; }

        object activeMasterIDs { [global::System.Runtime.InteropServices.DispIdAttribute(8)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]get; }

        /// <summary>
        /// Comes back as a VARIANT, so the caller converts it to a date.
        /// </summary>
        object startTime { [global::System.Runtime.InteropServices.DispIdAttribute(9)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]get; }
    }

    [global::System.Reflection.DefaultMemberAttribute("Item")]
    [global::System.Runtime.InteropServices.GuidAttribute("D1290CEA-156A-11D4-8356-00105A6BC646")]
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    public interface IProxyGWActiveConcurrentUsers : IEnumerable
    {

        /// <summary>
        /// DispId -4 is the COM new-enum id; the custom marshaler wraps the component's enumerator
        /// so foreach works.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(-4)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]new global::System.Collections.IEnumerator GetEnumerator();
    }
}
