using System.Runtime.InteropServices;

namespace ProxyGWLib
{
	///<summary>
	///strongly typed enumerator declaration 
	///</summary>
	public enum SupportedGWSettings : int
	{
		/// <summary>
		/// Members without an initializer count up by one from here, so gwsupportRecording is 1,
		/// gwsupportAddressRestrictionsTCP is 2 and gwsupportAddressRestrictionsIP is 3. Inserting,
		/// removing or reordering a member shifts the value of every member after it. Values are
		/// matched by number across the COM boundary, so a shift makes a check for one feature read
		/// as another.
		/// </summary>
		gwsupportFirst = 1,
		/// <summary>
		/// Gateway supports recording
		/// </summary>
		gwsupportRecording = gwsupportFirst,
		/// <summary>
		/// Gateway supports address restrictions using TCP/IP
		/// </summary>
		gwsupportAddressRestrictionsTCP,
		/// <summary>
		/// Gateway supports address restrictions using IP
		/// </summary>
		gwsupportAddressRestrictionsIP,
		/// <summary>
		/// Gateway produces v5.10 notification events
		/// </summary>
		gwsupportv510Notifications,
		/// <summary>
		/// Gateway supports operation security
		/// </summary>
		gwsupportOperationSecurity,
		/// <summary>
		/// Gateway supports cleanup schedule
		/// </summary>
		gwsupportCleanupSchedule,
		/// <summary>
		/// Gateway supports checking workstation capabilities
		/// </summary>
		gwsupportCheckCapabilityWorkstations,
		/// <summary>
		/// Gateway supports audit log rollover
		/// </summary>
		gwsupportAuditLogRollover,
		/// <summary>
		/// Gateway supports address restrictions using SSL
		/// </summary>
		gwsupportAddressRestrictionsSSL,
		/// <summary>
		/// Gateway supports preferred ciphers
		/// </summary>
		gwsupportPreferredCiphers,
		/// <summary>
		/// Gateway supports certificate management
		/// </summary>
		gwsupportCertificate,
		/// <summary>
		/// Gateway supports network addresses with ports
		/// </summary>
		gwsupportNetworkAddresses,
		/// <summary>
		/// Gateway supports FIPS mode
		/// </summary>
		gwsupportFIPSMode,
		/// <summary>
		/// Gateway supports screen capture settings.
		/// </summary>
		gwsupportScreenCaptureSettings,
		/// <summary>
		/// Gateway supports max host age.
		/// </summary>
		gwsupportMaxHostAge,
		/// <summary>
		/// Gateway supports terminal services.
		/// </summary>
		gwsupportTerminalServices,
		/// <summary>
		/// Gateway supports Hextiling for encoding.
		/// </summary>
		gwsupportHextileEncoding,
		/// <summary>
		/// Gateway supports wake on LAN.
		/// </summary>
		gwsupportWakeOnLAN,
		/// <summary>
		/// Gateway supports queueing for session status.
		/// </summary>
		gwsupportQueueForStatus,
		/// <summary>
		/// Gateway supports extension tag filtering.
		/// </summary>
		gwsupportExtensionTags,
		/// <summary>
		/// Gateway supports auditing of data source information.
		/// </summary>
		gwsupportAuditDataSource,
		/// <summary>
		/// Gateway supports process ID of the client application.
		/// </summary>
		gwsupportProcessID,
		/// <summary>
		/// Gateway supports listener address bindings.
		/// </summary>
		gwsupportListenerAddressBindings,
		/// <summary>
		/// Gateway supports showing ActiveConcurrentUsers 
		/// as opposed to ActiveUsers.
		/// </summary>
		gwsupportActiveConcurrentUsers,
		/// <summary>
		/// Gateway supports Host on demand scenarios
		/// </summary>
		gwsupportHostOnDemand,
		/// <summary>
		/// Gateway supports inactivity timeout
		/// </summary>
		gwsupportInactivityTimeout,
		/// <summary>
		/// Gateway supports v8.02 Host Grouping Rules
		/// </summary>
		gwsupportv802_HostGroupingRules,
		/// <summary>
		/// Gateway supports the evaluation of the local
		/// network address for a virtual workstation
		/// </summary>
		gwsupportEvaluateLocalNetworkAddress,
		/// <summary>
		/// Gateway supports transient VDI host machines
		/// </summary>
		gwsupportTransientVDIHosts,
		/// <summary>
		/// Gateway supports v8.02 license model 
		/// (i.e. Proxy License)
		/// </summary>
		gwsupportLicenseModelv802,
		/// <summary>
		/// Gateway supports "Logout Host Instance" of a host.
		/// </summary>
		gwsupportStopHostInstance,
		/// <summary>
		/// Gateway supports LDAPS
		/// </summary>
		gwsupportUseLDAPS,
		/// <summary>
		/// Gateway supports Host Grouping Rules.
		/// </summary>
		gwsupportHostGroupingRules,
		/// <summary>
		/// Gateway supports Effective Session Security.
		/// </summary>
		gwsupportEffectiveSessionSecurity,
		/// <summary>
		/// Gateway supports Network Address Exceptions
		/// for Address filters.
		/// </summary>
		gwsupportNetworkAddressExceptions,
		/// <summary>
		/// Gateway supports trusted devices.
		/// </summary>
		gwsupportTrustedDeviceList,
		/// <summary>
		/// Gateway supports active directory root rules.
		/// </summary>
		gwsupportRuleActiveDirectoryRoot,
		/// <summary>
		/// Gateway supports automatic session recording.
		/// </summary>
		gwsupportAutoRecording,
		/// <summary>
		/// This alias must track the final real member so that a loop from gwsupportFirst to
		/// gwsupportLast covers every feature exactly once. A new feature goes after
		/// gwsupportAutoRecording, and this line must then name the new member, or loops over the
		/// range will silently skip it. Because it is an alias, it has the same value as
		/// gwsupportAutoRecording and is not a separate feature.
		/// </summary>
		gwsupportLast = gwsupportAutoRecording
	}
	///<summary>
	///strongly typed enumerator declaration 
	///</summary>
	public enum UserCategory : int
	{
		/// <summary>
		/// Unknown is set to -1 so that it sits outside the run of real categories. The next
		/// member, usercatSystem, is therefore 0. A zeroed or default UserCategory reads as
		/// usercatSystem, not as unknown.
		/// </summary>
		usercatUnknown = -1,
		/// <summary>
		/// The categories that follow take consecutive values: System 0, Administrator 1, Master 2,
		/// Personal 3 and LimitedAdmin 4. These are compared by number through COM, so a reorder or
		/// an insertion changes the meaning of stored or transmitted values.
		/// </summary>
		usercatSystem,
		usercatAdministrator,
		usercatMaster,
		usercatPersonal,
		usercatLimitedAdmin,
		/// <summary>
		/// usercatLast is an alias with the value 4, not an extra category. A range walk from
		/// usercatSystem to usercatLast covers the five real categories and leaves out
		/// usercatUnknown. A category added later must be placed before this line, and this line
		/// must be repointed to it.
		/// </summary>
		usercatLast = usercatLimitedAdmin
	}
	///<summary>
	///signature for the onActiveClientDataChanged
	///</summary>
	///<param name="eFlags">type ActiveClientProperty</param>
	///<param name="pClient">type IProxyGWClientConnection</param>
	public delegate void _ProxyGWEvents_onActiveClientDataChangedEventHandler(ActiveClientProperty eFlags, [MarshalAs(UnmanagedType.Interface)] IProxyGWClientConnection pClient);
	///<summary>
	///signature for the onActiveConcurrentUserDataChanged
	///</summary>
	///<param name="eFlags">type ActiveUserProperties</param>
	///<param name="pActiveConcurrentUser">type IProxyGWActiveConcurrentUser</param>
	public delegate void _ProxyGWEvents_onActiveConcurrentUserDataChangedEventHandler(ActiveUserProperties eFlags, [MarshalAs(UnmanagedType.Interface)] IProxyGWActiveConcurrentUser pActiveConcurrentUser);
	///<summary>
	///signature for the onActiveHostCtrlDataChanged
	///</summary>
	///<param name="eFlags">type ActiveHostCtrlConnectionProperty</param>
	///<param name="pHostCtrlConnection">type IProxyGWHostCtrlConnection</param>
	public delegate void _ProxyGWEvents_onActiveHostCtrlDataChangedEventHandler(ActiveHostCtrlConnectionProperty eFlags, [MarshalAs(UnmanagedType.Interface)] IProxyGWHostCtrlConnection pHostCtrlConnection);
	///<summary>
	///signature for the onActiveHostDataChanged
	///</summary>
	///<param name="eFlags">type ActiveHostProperty</param>
	///<param name="pActiveHost">type IProxyGWActiveHost</param>
	public delegate void _ProxyGWEvents_onActiveHostDataChangedEventHandler(ActiveHostProperty eFlags, [MarshalAs(UnmanagedType.Interface)] IProxyGWActiveHost pActiveHost);
	///<summary>
	///signature for the onActiveMasterDataChanged
	///</summary>
	///<param name="eFlags">type ActiveMasterProperty</param>
	///<param name="pActiveMaster">type IProxyGWActiveMaster</param>
	public delegate void _ProxyGWEvents_onActiveMasterDataChangedEventHandler(ActiveMasterProperty eFlags, [MarshalAs(UnmanagedType.Interface)] IProxyGWActiveMaster pActiveMaster);
	///<summary>
	///signature for the onConnectFailed
	///</summary>
	///<param name="hr">type int</param>
	public delegate void _ProxyGWEvents_onConnectFailedEventHandler(int hr);
	///<summary>
	///signature for the onConnectProgress
	///</summary>
	///<param name="hr">type int</param>
	public delegate void _ProxyGWEvents_onConnectProgressEventHandler(int hr);
	///<summary>
	///signature for the onConnectSucceeded
	///</summary>
	public delegate void _ProxyGWEvents_onConnectSucceededEventHandler();
	///<summary>
	///signature for the onDisconnect
	///</summary>
	public delegate void _ProxyGWEvents_onDisconnectEventHandler();
	///<summary>
	///signature for the onGroupDataChanged
	///</summary>
	///<param name="eFlags">type GroupProperty</param>
	///<param name="pGroup">type IProxyGWGroup</param>
	public delegate void _ProxyGWEvents_onGroupDataChangedEventHandler(GroupProperty eFlags, [MarshalAs(UnmanagedType.Interface)] IProxyGWGroup pGroup);
	///<summary>
	///signature for the onGroupMembershipChanged
	///</summary>
	///<param name="eFlags">type GroupMembershipProperty</param>
	///<param name="pGroup">type IProxyGWGroup</param>
	///<param name="pHost">type IProxyGWHost</param>
	public delegate void _ProxyGWEvents_onGroupMembershipChangedEventHandler(GroupMembershipProperty eFlags, [MarshalAs(UnmanagedType.Interface)] IProxyGWGroup pGroup, [MarshalAs(UnmanagedType.Interface)] IProxyGWHost pHost);
	///<summary>
	///signature for the onhostDataChanged
	///</summary>
	///<param name="eFlags">type HostProperty</param>
	///<param name="pHost">type IProxyGWHost</param>
	public delegate void _ProxyGWEvents_onHostDataChangedEventHandler(HostProperty eFlags, [MarshalAs(UnmanagedType.Interface)] IProxyGWHost pHost);
	///<summary>
	///signature for the onLicenseDataChanged
	///</summary>
	///<param name="eFlags">type LicenseProperty</param>
	///<param name="pLicense">type IProxyLicense</param>
	public delegate void _ProxyGWEvents_onLicenseDataChangedEventHandler(LicenseProperty eFlags, [MarshalAs(UnmanagedType.Interface)] PRXCMNLib.IProxyLicense pLicense);
	///<summary>
	///signature for the onRecordingDataChanged
	///</summary>
	///<param name="eFlags">type ActiveRecordingProperty</param>
	///<param name="pActiveRecording">type IProxyGWActiveRecording</param>
	public delegate void _ProxyGWEvents_onRecordingDataChangedEventHandler(ActiveRecordingProperty eFlags, [MarshalAs(UnmanagedType.Interface)] IProxyGWActiveRecording pActiveRecording);
	///<summary>
	///signature for the onSessionDataChanged
	///</summary>
	///<param name="eFlags">type SessionProperty</param>
	///<param name="pSession">type IProxyGWSession</param>
	public delegate void _ProxyGWEvents_onSessionDataChangedEventHandler(SessionProperty eFlags, [MarshalAs(UnmanagedType.Interface)] IProxyGWSession pSession);
	///<summary>
	///signature for the onSettingsDataChanged
	///</summary>
	///<param name="eFlags">type SettingsProperty</param>
	///<param name="pSettings2">type IProxyGWSettings2</param>
	public delegate void _ProxyGWEvents_onSettingsDataChangedEventHandler(SettingsProperty eFlags, [MarshalAs(UnmanagedType.Interface)] IProxyGWSettings2 pSettings2);
	///<summary>
	///signature for the onTransportError
	///</summary>
	///<param name="nID">type int</param>
	///<param name="strMessage">type System.string</param>
	public delegate void _ProxyGWEvents_onTransportErrorEventHandler([In] int nID, [In][MarshalAs(UnmanagedType.BStr)] string strMessage);
	///<summary>
	///signature for the onunmanagedhostDataChanged
	///</summary>
	///<param name="eFlags">type HostProperty</param>
	///<param name="pHost">type IProxyGWHost</param>
	public delegate void _ProxyGWEvents_onUnmanagedHostDataChangedEventHandler(HostProperty eFlags, [MarshalAs(UnmanagedType.Interface)] IProxyGWHost pHost);
	///<summary>
	///signature for the onUnmanagedWorkstationDataChanged
	///</summary>
	///<param name="eFlags">type HostProperty</param>
	///<param name="pHost">type IProxyGWHost</param>
	public delegate void _ProxyGWEvents_onUnmanagedWorkstationDataChangedEventHandler(HostProperty eFlags, [MarshalAs(UnmanagedType.Interface)] IProxyGWHost pHost);
}
