/*
 * Declares managed views of COM interfaces, imported with ComImport under fixed GUIDs, so .NET
 * code can call an existing COM component through interop, plus flag enums used with those calls.
 * Each member carries a DispId for late-bound calls and marshaling attributes that turn BSTR,
 * VARIANT and interface pointers into string, object and managed interface types. The settings
 * interfaces form an inheritance chain, and later versions declare some members again with the
 * same DispIds. The enums hold single-bit values that callers OR together, and named combinations
 * built from them. No state is kept here: every call goes straight to the COM object.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ProxyGWLib
{
	/// <summary>
	/// The GUID is the interface ID the runtime asks the COM object for, so it must stay identical
	/// to the component's own. DefaultMember names key as the default property, matching its DispId
	/// 0.
	/// </summary>
	[GuidAttribute("D1290CBB-156A-11D4-8356-00105A6BC646")]
	[ComImport]
	[DefaultMember("key")]
	public interface IProxyGWSession2 : IProxyGWSession
	{
		/// <summary>
		/// DispId 0 is the COM default-value ID, so a late-bound caller that reads the object
		/// itself without naming a member gets this key string.
		/// </summary>
		string key
		{[return: MarshalAs(UnmanagedType.BStr)][DispId(0)] get; }

		/// <summary>
		/// UnmanagedType.Struct marshals the returned VARIANT to object, so the boxed .NET type
		/// depends on the variant type the component fills in.
		/// </summary>
		object startTime
		{[return: MarshalAs(UnmanagedType.Struct)][DispId(2)] get; }


		double duration
		{[DispId(3)] get; }


		/// <summary>
		/// Declared as a 32-bit signed int, so it can report at most 2,147,483,647 bytes.
		/// </summary>
		int sizebytes
		{[DispId(5)] get; }


		string hostKey
		{[return: MarshalAs(UnmanagedType.BStr)][DispId(6)] get; }


		string user
		{[return: MarshalAs(UnmanagedType.BStr)][DispId(7)] get; }


		string workstationID
		{[return: MarshalAs(UnmanagedType.BStr)][DispId(8)] get; }


		string filename
		{[return: MarshalAs(UnmanagedType.BStr)][DispId(9)] get; }


		string startedBy
		{[return: MarshalAs(UnmanagedType.BStr)][DispId(10)] get; }

		string extensiontag
		{[return: MarshalAs(UnmanagedType.BStr)][DispId(13)] get; }

	}



	/// <summary>Collection of <see cref="IProxyGWSession">IProxyGWSession</see> objects. </summary>
	[GuidAttribute("D1290B4D-156A-11D4-8356-00105A6BC646")]
	[ComImport]
	[DefaultMember("Item")]
	public interface IProxyGWSessions : IEnumerable
	{

		/// <summary>
		/// DISPID_NEWENUM together with EnumeratorToEnumVariantMarshaler wraps the component's
		/// IEnumVARIANT as an IEnumerator, so foreach over the collection works. The new modifier
		/// hides IEnumerable.GetEnumerator so that this marshaled declaration is the one the
		/// interface defines.
		/// </summary>
		[DispId(-4)]// DISPID_NEWENUM
		[return: MarshalAs(UnmanagedType.CustomMarshaler,MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		new IEnumerator GetEnumerator();

	}


	
	/// <summary>
	/// Early-bound calls reach a member by its position among the members declared in this
	/// interface, while late-bound calls use the DispId. Reordering members here therefore changes
	/// which native method an early-bound call reaches.
	/// </summary>
	[GuidAttribute("D1290B49-156A-11D4-8356-00105A6BC646")]
	[ComImport]
	public interface IProxyGWSettings
	{
		PRXCMNLib.IProxyVersion gatewayVersion
		{[return: MarshalAs(UnmanagedType.Interface)][DispId(16)] get; }

		[DispId(105)]// DISPID_GetUnmanagedHosts
		[return: MarshalAs(UnmanagedType.Interface)]
		ProxyGWLib.IProxyGWHosts getUnmanagedHosts();

		PRXCMNLib.IProxySecurity security
		{[return: MarshalAs(UnmanagedType.Interface)][DispId(19)] get; }


		/// <summary>
		/// IndexerName exposes this indexer as isSettingSupported to other .NET languages and to
		/// reflection. C# callers write settings[value] with a SupportedGWSettings argument and get
		/// an int back.
		/// </summary>
		[IndexerName("isSettingSupported")]
		int this[[In]  SupportedGWSettings dispid]
		{[DispId(98)] get; }
		PRXCMNLib.IProxyLicenseSummary licenseSummary
		{[return: MarshalAs(UnmanagedType.Interface)][DispId(28)] get; }


	}
	[GuidAttribute("D1290D1A-156A-11D4-8356-00105A6BC646")]
	[ComImport]
	public interface IProxyGWSettings10 : IProxyGWSettings9
	{
		/// <summary>
		/// Getter and setter share DispId 40, as the COM get and put accessors of one property do.
		/// </summary>
		string localNetworkAddresses
		{[return: MarshalAs(UnmanagedType.BStr)][DispId(40)] get;[DispId(40)] set; }


		int autoLogoutWarningSeconds
		{[DispId(51)] get;[DispId(51)] set; }

		int autoLogoutAdditionalSeconds
		{[DispId(52)] get;[DispId(52)] set; }


		/// <summary>
		/// Takes the address as a BSTR and returns an int computed by the component.
		/// </summary>
		[DispId(112)]// DISPID_EvaluateLocalNetworkAddress
		int EvaluateLocalNetworkAddress([In, MarshalAs(UnmanagedType.BStr)] string bstrInputIPAddress);

		int useLDAPS
		{[DispId(56)] get;[DispId(56)] set; }

		string localNetworkAddressExceptions
		{[return: MarshalAs(UnmanagedType.BStr)][DispId(59)] get;[DispId(59)] set; }


		string trustedDeviceList
		{[return: MarshalAs(UnmanagedType.BStr)][DispId(60)] get;[DispId(60)] set; }

	}
	/// <summary>
	/// Members such as gatewayVersion, security and localNetworkAddresses are declared again here
	/// with the same DispIds as in base interfaces. In C# these declarations hide the inherited
	/// ones, so a call through an IProxyGWSettings11 reference binds to this interface's own slot.
	/// </summary>
	[GuidAttribute("D1290D27-156A-11D4-8356-00105A6BC646")]
	[ComImport]
	public interface IProxyGWSettings11 : IProxyGWSettings10
	{
		string gatewayName
		{[return: MarshalAs(UnmanagedType.BStr)][DispId(1)] get;[DispId(1)] set; }

		/// <summary>
		/// C# lets a property share its name with its type, as HostManagementPolicy does here.
		/// </summary>
		HostManagementPolicy HostManagementPolicy
		{[DispId(9)] get;[DispId(9)] set; }


		int maxRecordedSessionSize
		{[DispId(3)] get;[DispId(3)] set; }

		int maxRecordedSessionDuration
		{[DispId(4)] get;[DispId(4)] set; }

		int maxRecordedSessionAge
		{[DispId(5)] get;[DispId(5)] set; }



		int checkpointBytes
		{[DispId(6)] get;[DispId(6)] set; }

		int checkpointSeconds
		{[DispId(7)] get;[DispId(7)] set; }

		int minCheckpointBytes
		{[DispId(11)] get;[DispId(11)] set; }

		/// <summary>
		/// Only a getter is declared. The schedule is reached as an interface object, not replaced
		/// as a whole.
		/// </summary>
		IProxyGWSchedule cleanupSchedule
		{[return: MarshalAs(UnmanagedType.Interface)][DispId(12)] get; }


		PRXCMNLib.IProxyVersion gatewayVersion
		{[return: MarshalAs(UnmanagedType.Interface)][DispId(16)] get; }


		PRXCMNLib.IProxySecurity security
		{[return: MarshalAs(UnmanagedType.Interface)][DispId(19)] get; }

		[DispId(108)]// DISPID_GetProtocols
		[return: MarshalAs(UnmanagedType.Interface)]
		PRXCMNLib.IProxyProtocolDescriptors getProtocols();

		int maxHostStatusAge
		{[DispId(22)] get;[DispId(22)] set; }


		int auditLogToEventLog
		{[DispId(23)] get;[DispId(23)] set; }

		int auditLogToTextFile
		{[DispId(24)] get;[DispId(24)] set; }

		int auditOnlyLogFailures
		{[DispId(25)] get;[DispId(25)] set; }

		string auditOutputFileName
		{[return: MarshalAs(UnmanagedType.BStr)][DispId(26)] get;[DispId(26)] set; }


		int encryptServerConnection
		{[DispId(27)] get;[DispId(27)] set; }



		int reportUserAuthority
		{[DispId(29)] get;[DispId(29)] set; }

		int manageUsers
		{[DispId(30)] get;[DispId(30)] set; }


		string recordingDirectory
		{[return: MarshalAs(UnmanagedType.BStr)][DispId(33)] get;[DispId(33)] set; }

		int auditMaxFileAge
		{[DispId(34)] get;[DispId(34)] set; }

		AuditRollover auditFileRollover
		{[DispId(35)] get;[DispId(35)] set; }

		PRXCMNLib.IProxyEncodedCert gatewayCertificate
		{[return: MarshalAs(UnmanagedType.Interface)][DispId(36)] get;[DispId(36)] set; }


		/// <summary>
		/// Unlike the two preferred cipher lists below, this list has no setter, so it can be read
		/// but not assigned through this interface.
		/// </summary>
		string supportedCiphers
		{[return: MarshalAs(UnmanagedType.BStr)][DispId(37)] get; }


		string preferredCiphersDataServices
		{[return: MarshalAs(UnmanagedType.BStr)][DispId(38)] get;[DispId(38)] set; }


		string preferredCiphersConnectionServices
		{[return: MarshalAs(UnmanagedType.BStr)][DispId(39)] get;[DispId(39)] set; }

		string localNetworkAddresses
		{[return: MarshalAs(UnmanagedType.BStr)][DispId(40)] get;[DispId(40)] set; }


		int overrideHostScrCapSettings
		{[DispId(41)] get;[DispId(41)] set; }


		int preferUserModeScrCap
		{[DispId(42)] get;[DispId(42)] set; }

		[DispId(109)]// DISPID_GetUserModeProfiles
		[return: MarshalAs(UnmanagedType.Interface)]
		PRXCMNLib.IProxyUserModeProfiles getUserModeProfiles();

		PRXCMNLib.IProxyUserModeProfile currentUserModeProfile
		{[return: MarshalAs(UnmanagedType.Interface)][DispId(43)] get;[DispId(43)] set; }


		int maxHostAge
		{[DispId(44)] get;[DispId(44)] set; }

		string auditDataProvider
		{[return: MarshalAs(UnmanagedType.BStr)][DispId(45)] get; }


		string auditDatabase
		{[return: MarshalAs(UnmanagedType.BStr)][DispId(46)] get; }


		string auditDataSource
		{[return: MarshalAs(UnmanagedType.BStr)][DispId(47)] get;[DispId(47)] set; }


		int auditIsOpen
		{[DispId(48)] get; }
		string allLocalNetworkAddresses
		{[return: MarshalAs(UnmanagedType.BStr)][DispId(49)] get; }


		int autoLogoutWarningSeconds
		{[DispId(51)] get;[DispId(51)] set; }

		int autoLogoutAdditionalSeconds
		{[DispId(52)] get;[DispId(52)] set; }

		int autoInputTimeoutSeconds
		{[DispId(53)] get;[DispId(53)] set; }

		string globalHostGroupingGroup
		{[return: MarshalAs(UnmanagedType.BStr)][DispId(55)] get;[DispId(55)] set; }


		/// <summary>
		/// The rule type goes as an enum and the content and group go as BSTR strings. The
		/// component returns an IProxyGWHostGroupingRule, and getHostGroupingRules returns the
		/// collection type.
		/// </summary>
		[DispId(110)]// DISPID_AddHostGroupingRule
		[return: MarshalAs(UnmanagedType.Interface)]
		ProxyGWLib.IProxyGWHostGroupingRule addHostGroupingRule([In] ProxyGWLib.HostGroupingRuleType ruleType, [In, MarshalAs(UnmanagedType.BStr)] string bstrContent, [In, MarshalAs(UnmanagedType.BStr)] string bstrGroup);

		[DispId(111)]// DISPID_GetHostGroupingRules
		[return: MarshalAs(UnmanagedType.Interface)]
		ProxyGWLib.IProxyGWHostGroupingRules getHostGroupingRules();
		int useLDAPS
		{[DispId(56)] get;[DispId(56)] set; }

		ProxyGWLib.HostGroupingPolicy globalHostGroupingPolicy
		{[DispId(57)] get;[DispId(57)] set; }


		int useGlobalHostGroupingGroup
		{[DispId(58)] get;[DispId(58)] set; }

		string localNetworkAddressExceptions
		{[return: MarshalAs(UnmanagedType.BStr)][DispId(59)] get;[DispId(59)] set; }


		string trustedDeviceList
		{[return: MarshalAs(UnmanagedType.BStr)][DispId(60)] get;[DispId(60)] set; }


		int autoRecordingEnabled
		{[DispId(61)] get;[DispId(61)] set; }

		string autoRecordingGroups
		{[return: MarshalAs(UnmanagedType.BStr)][DispId(62)] get;[DispId(62)] set; }


		PRXCMNLib.IProxySecurity autoRecordingSecurity
		{[return: MarshalAs(UnmanagedType.Interface)][DispId(63)] get; }


	}
	/// <summary>
	/// gatewayCertificate is declared again with DispId 36, the same ID IProxyGWSettings11 uses for
	/// it.
	/// </summary>
	[GuidAttribute("D1290CF6-156A-11D4-8356-00105A6BC646")]
	[ComImport]
	public interface IProxyGWSettings7 : IProxyGWSettings6
	{
		[DispId(100)]// DISPID_GetPollSchedules
		[return: MarshalAs(UnmanagedType.Interface)]
		ProxyGWLib.IProxyGWPollSchedules getPollSchedules();

		/// <summary>
		/// Each of the seven schedule fields travels as a separate BSTR and a BSTR comes back.
		/// Their format is decided by the component and not checked here.
		/// </summary>
		[DispId(101)]// DISPID_AddPollSchedule
		[return: MarshalAs(UnmanagedType.BStr)]
		string addPollSchedule([In, MarshalAs(UnmanagedType.BStr)] string bstrProtocol, [In, MarshalAs(UnmanagedType.BStr)] string bstrAddress, [In, MarshalAs(UnmanagedType.BStr)] string bstrMonths, [In, MarshalAs(UnmanagedType.BStr)] string bstrDaysOfMonth, [In, MarshalAs(UnmanagedType.BStr)] string bstrDaysOfWeek, [In, MarshalAs(UnmanagedType.BStr)] string bstrHours, [In, MarshalAs(UnmanagedType.BStr)] string bstrMinutes);

		PRXCMNLib.IProxyEncodedCert gatewayCertificate
		{[return: MarshalAs(UnmanagedType.Interface)][DispId(36)] get;[DispId(36)] set; }


	}

	/// <summary>
	/// licensepropAll is 0. The added and deleted markers sit in the top two bits, apart from any
	/// low property bits.
	/// </summary>
	public enum LicenseProperty
	{
		licensepropAll	= 0,
		licensepropAdded	= 0x40000000,
		/// <summary>
		/// 0x80000000 exceeds int.MaxValue, so the unchecked cast is needed to store it. It becomes
		/// -2147483648, the sign bit.
		/// </summary>
		licensepropDeleted	= unchecked ((int)0x80000000),
	}

	public enum OperationRights
	{
		/// <summary>User can record to a file.</summary>
		operationRecordToFile	= 0x01,
		/// <summary>User can connect to a file.</summary>
		operationConnectToFile	= 0x02,
		/// <summary>User can import a session into the session database.</summary>
		operationImportSession	= 0x04,
		operationDiagnosticAccess	= 0x08,
		/// <summary>
		/// 0xE000F is 0xE0000 plus the four specific rights 1|2|4|8.
		/// </summary>
		operationAllRights	= 0xE000F,
		/// <summary>
		/// 0xE000C is 0xE0000 plus ImportSession (4) and DiagnosticAccess (8), without the two file
		/// rights.
		/// </summary>
		operationFullControlGeneral	= 0xE000C,
		operationEditSecurityGeneral	= 0xE0000,
	}

	public enum SessionProperty
	{
		/// <summary>
		/// Each property is one bit so that callers can OR several into one mask.
		/// </summary>
		sessionpropDuration		= 1,
		sessionpropSizeBytes		= 2,
		sessionpropFilename		= 4,
		sessionpropEffectiveSecurity		= 8,
		sessionpropExtensionTag		= 16,
		/// <summary>v7.0.2 constant, use sessionpropAll</summary>
		v702_sessionpropAll	= 15,
		/// <summary>
		/// 31 is 1|2|4|8|16, every property bit including ExtensionTag. The older value 15 stops at
		/// EffectiveSecurity.
		/// </summary>
		sessionpropAll	= 31,
		/// <summary>
		/// Bit 30 and, below, bit 31 lie outside the property bits. A mask such as 0x40000000|2 can
		/// therefore carry a marker together with SizeBytes.
		/// </summary>
		sessionpropAdded	= 0x40000000,
		sessionpropDeleted	= unchecked ((int)0x80000000),
    }

	public enum SessionRights
	{
		/// <summary>User can read the details of the session.</summary>
		sessionRead	= 0x1,
		/// <summary>User can play or download and play the session.</summary>
		sessionPlay	= 0x2,
		/// <summary>User can modify the session.</summary>
		sessionModify	= 0x4,
		/// <summary>All session rights.</summary>
		sessionAllRights	= 0xF0003,
		/// <summary>
		/// This value equals sessionAllRights. Enum.ToString and Enum.GetName on 0xF0003 return one
		/// of the two names, and which one is not specified.
		/// </summary>
		sessionFullControlGeneral	= 0xF0003,
		sessionFullUserGeneral	= 0x3,
		/// <summary>
		/// 0x10001 is bit 16 plus sessionRead.
		/// </summary>
		sessionDeleteGeneral	= 0x10001,
		/// <summary>
		/// Written in decimal: 917505 is 0xE0001, which is 0xE0000 plus sessionRead.
		/// </summary>
		sessionEditSecurityGeneral	= 917505,
	}


	/// <summary>
	/// Each member is a distinct single bit, from 1 (bit 0) up to 0x2000000 (bit 25).
	/// settingspropAll, 0x3FFFFFF, is 2^26 - 1 and covers exactly those 26 bits, so adding a bit
	/// requires widening it.
	/// </summary>
	public enum SettingsProperty
	{
		settingspropGatewayName	= 1,
		settingspropDataDirectory	= 2,
		settingspropDataSource	= 4,
		settingspropGatewayAuthority	= 8,
		settingspropHostPolicy	= 16,
		settingspropReportUserAuthority	= 32,
		settingspropRecordedSessionParams	= 64,
		settingspropCheckpointParams	= 128,
		settingspropCleanupParams	= 256,
		settingspropGatewaySecurity	= 512,
		settingspropSettingsSecurity	= 1024,
		settingspropMaxHostStatusAge	= 2048,
		settingspropAuditParams	= 4096,
		settingspropEncryptServerConnection	= 8192,
		settingspropManageUsers	= 16384,
		settingspropSystemGroupsVisible	= 32768,
		settingspropOperationSecurity	= 65536,
		settingspropRecordingDirectory	= 131072,
		settingspropGatewayCertificate	= 262144,
		settingspropLocalNetworkAddresses	= 524288,
		settingspropScreenCaptureParams	= 1048576,
		settingspropMaxHostAge	= 2097152,
		settingspropInactivityTimeout	= 4194304,
		settingspropHostGroupingPolicy = 8388608,
		settingspropUseLDAPS = 0x1000000,
		settingspropAutoRecording = 0x2000000,
		/// <summary>Equivalent to all settings properties.</summary>
		settingspropAll	= 0x3FFFFFF,
	}


	/// <summary>Bit values and combinations of bit values that determine rights to general and specific component
	/// attributes.</summary>
	public enum SettingsRights
	{
		/// <summary>Can view Gateway settings.</summary>
        settingsRead	= 0x000001,
		/// <summary>Can change Gateway settings.</summary>
		settingsWrite	= 0x000002,
		/// <summary>Can view the Gateway license.</summary>
        settingsReadLicenses	= 0x000004,
		///  <summary>Can load a license file to the Gateway.</summary>
		settingsWriteLicenses	= 0x000008,
		/// <summary>Can view the Gateway schedules for poll logs.</summary>
        settingsReadPollSettings	= 0x0000010,
		/// <summary>Can modify the Gateway schedules for poll logs.</summary>
        settingsWritePollSettings	= 0x0000020,
		/// <summary>Can view the protocols.</summary>
        settingsReadProtocols	= 0x00000040,
		/// <summary>Can modify the protocols.</summary>
        settingsWriteProtocols	= 0x00000080,
		/// <summary>Can view the audit settings.</summary>
		settingsReadAuditSettings	= 0x0000100,
		/// <summary>Can modify the audit settings.</summary>
        settingsWriteAuditSettings	= 0x00000200,
		/// <summary>Can view the Gateway Encryption settings.</summary>
        settingsReadEncryption	= 0x0000400,
		/// <summary>Can modify the Gateway Encryption settings.</summary>
		settingsWriteEncryption	= 0x0000800,
		/// <summary>Can view the Recorded Session settings.</summary>
        settingsReadRecordingSettings	= 0x0001000,
		/// <summary>Can modify the Recorded Session settings.</summary>
		settingsWriteRecordingSettings	= 0x0002000,
		/// <summary>Can view the Host Grouping Rules settings.</summary>
		settingsReadHostGroupingRules = 0x0004000,
		/// <summary>Can modify the Host Grouping Rules settings.</summary>
		settingsWriteHostGroupingRules = 0x0008000,
		/// <summary>Version 5 rights.</summary>
		v50_settingsAllRights	= 0xE0FFF,
		/// <summary>Version 8 rights.</summary>
		v80_settingsAllRights	= 0xE3FFF,
		/// <summary>All Settings Rights.</summary>
		settingsAllRights	= 0xEFFFF,
		/// <summary>
		/// Equal to settingsAllRights: 0xE0000 plus every specific right in the low 16 bits. The
		/// older v50 value 0xE0FFF stops at the encryption bits, and v80 0xE3FFF adds the two
		/// recording bits.
		/// </summary>
		settingsFullControlGeneral	= 0xEFFFF,
		/// <summary>
		/// 0x5555 sets bits 0, 2, 4 up to 14, which are exactly the eight read rights, from
		/// settingsRead (0x1) to settingsReadHostGroupingRules (0x4000).
		/// </summary>
		settingsViewSettingsGeneral	= 0x5555,
		/// <summary>
		/// 0xFFFF sets all 16 specific read and write bits but none of the 0xE0000 bits.
		/// </summary>
		settingsModifySettingsGeneral	= 0xFFFF,
		/// <summary>
		/// Same value as operationEditSecurityGeneral: only bits 17 to 19, with no specific right.
		/// </summary>
		settingsEditSecurityGeneral	= 0xE0000,
	}

}
