namespace ProxyGWLib
{
	using System.Reflection;
	using System.Runtime.InteropServices;
	using PRXCMNLib;

	/// <summary>
	/// IProxyGWClientConnection4 Interface
	/// </summary>
	[Guid("D1290CCC-156A-11D4-8356-00105A6BC646"), ComImport]
	[DefaultMember("key")]
	public interface IProxyGWClientConnection4 : IProxyGWClientConnection3
	{
		/// <summary>
		/// The key for this client connection. Client connection keys are generated when the client connection is created.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(0)]
        [return: MarshalAs(UnmanagedType.BStr)]
		new string key { get ; }
		
		/// <summary>
		/// The IP address of this client.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(2)]
        [return: MarshalAs(UnmanagedType.BStr)]
		new string address { get ; }
		
		/// <summary>
		/// The name of this client.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(3)]
        [return: MarshalAs(UnmanagedType.BStr)]
		new string name { get ; }
		
		/// <summary>
		/// The time when this client connected in coordinated universal time (UTC).  
		/// </summary>
		/// <returns>Object of type Object.</returns>
		[DispId(4)]
        [return: MarshalAs(UnmanagedType.Struct)]
		new object startTime{ get ; }
		
		/// <summary>
		/// The workstation ID of the connected client.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(6)]
        [return: MarshalAs(UnmanagedType.BStr)]
		new string workstationID{ get ; }
		
		/// <summary>
		/// The transport protocol used by the client.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(7)]
        [return: MarshalAs(UnmanagedType.BStr)]
		new string protocol { get ; }
		
		/// <summary>
		/// The Proxy application using this connection.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(8)]
        [return: MarshalAs(UnmanagedType.BStr)]
		new string appname{ get ; }
		
		/// <summary>
		/// The Remote Authentication user details if the client has been authenticated using Remote Authentication.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(10)]
        [return: MarshalAs(UnmanagedType.BStr)]
		new string authenticated{ get ; }
		
		/// <summary>
		/// The encryption state of the connection (only for server-side connections).  
		/// </summary>
		/// <returns>Object of type Int.</returns>
		[DispId(11)]
        
		new int isEncrypted{ get ; }

		/// <summary>
		/// The description of the encryption method in use on the client connection.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(12)]
        [return: MarshalAs(UnmanagedType.BStr)]
		new string encryptionDescription{ get ; }
		
		/// <summary>
		/// The authentication package used in creating an authenticated connection or null.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(14)]
        [return: MarshalAs(UnmanagedType.BStr)]
		new string authPackageName{ get ; }
		
		/// <summary>
		/// The process ID associated with this client connection's session.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(15)]
        [return: MarshalAs(UnmanagedType.BStr)]
		new string processID { get ; }
	}
	
	/// <summary>
	/// IProxyGWClientConnections Interface 
	/// </summary>
	[Guid("D1290B58-156A-11D4-8356-00105A6BC646"), ComImport]
	[DefaultMember("Item")]
	public interface IProxyGWClientConnections : System.Collections.IEnumerable
	{
		/// <summary>
		/// Returns an enumerator that iterates through a collection.
		/// </summary>
		[DispId(-4)]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalCookie="", MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		new 
System.Collections.IEnumerator
 GetEnumerator();
	}


	/// <summary>
	/// IProxyGWGroup Interface 
	/// </summary>
	[Guid("D1290B62-156A-11D4-8356-00105A6BC646"), ComImport]
	[DefaultMember("groupName")]
	public interface IProxyGWGroup
	{
		/// <summary>
		/// The unique ID for this group. Group IDs are generated when the host group is created.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(1)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string groupID { get ; }

		/// <summary>
		/// The name of this group.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(0)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string groupName { get ; [param: In, MarshalAs(UnmanagedType.BStr)]set; }

		/// <summary>
		/// A textual description of this group.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(2)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string description { get ; [param: In, MarshalAs(UnmanagedType.BStr)]set; }

		/// <summary>
		/// The hosts that are members of this group.
		/// </summary>
		/// <returns>Object of type IProxyGWHosts.</returns>
		[DispId(100)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IProxyGWHosts getHosts();

		/// <summary>
		/// Perform an action to delete this group.
		/// </summary>
		[DispId(101)]
		void deleteGroup();

		/// <summary>
		/// Adds the specified host to this group.
		/// </summary>
		[DispId(102)]
		void addHost([In, MarshalAs(UnmanagedType.Interface)] IProxyGWHost pHost);

		/// <summary>
		/// Removes the specified host from this group.
		/// </summary>
		[DispId(103)]
		void removeHost([In, MarshalAs(UnmanagedType.Interface)] IProxyGWHost pHost);

		/// <summary>
		/// The type of this group.
		/// </summary>
		/// <returns>Object of type GroupType.</returns>
		[DispId(3)]
		GroupType GroupType { get ; }

		/// <summary>
		/// The ordinal position of this group.
		/// </summary>
		/// <returns>Object of type Int.</returns>
		[DispId(4)]
		int ordinal { get ; }

		/// <summary>
		/// The security controls applying to the group.
		/// </summary>
		/// <returns>Object of type IProxySecurity.</returns>
		[DispId(5)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IProxySecurity security { get ; }

		/// <summary>
		/// The session security of the group.
		/// </summary>
		/// <returns>Object of type IProxySecurity.</returns>
		[DispId(6)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IProxySecurity sessionSecurity { get ; }

		/// <summary>
		/// The host security of the group.
		/// </summary>
		/// <returns>Object of type IProxySecurity.</returns>
		[DispId(7)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IProxySecurity hostSecurity { get ; }
	}
	
	/// <summary>
	/// IProxyGWGroups Interface 
	/// </summary>
	[Guid("D1290B61-156A-11D4-8356-00105A6BC646"), ComImport]
	[DefaultMember("Item")]
	public interface IProxyGWGroups : System.Collections.IEnumerable
	{
		/// <summary>
		/// The number of objects in the collection. This is a read-only property.
		/// </summary>
		/// <returns>Object of type Int.</returns>
		[DispId(1)]
		
		int Count { get ; }

		/// <summary>
		/// Returns an enumerator that iterates through a collection.
		/// </summary>
		[DispId(-4)]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalCookie="", MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		new 
System.Collections.IEnumerator
 GetEnumerator();

		/// <summary>
		/// Returns the specified group using either the name or the ordinal position of the specified group as the index.
		/// </summary>
		[DispId(0)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IProxyGWGroup Item([In, MarshalAs(UnmanagedType.Struct)] object varIndex);
	}

	/// <summary>
	/// IProxyGWHost Interface 
	/// </summary>
	[Guid("D1290B4C-156A-11D4-8356-00105A6BC646"), ComImport]
	[DefaultMember("key")]
	public interface IProxyGWHost
	{
		/// <summary>
		/// The unique Key for this Host.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(0)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string key { get ; }
		
		/// <summary>
		/// A computer host name for TCP transport.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(6)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string machine { get ; }

		/// <summary>
		/// The session recordings of this host.
		/// </summary>
		/// <returns>Object of type IProxyGWSessions.</returns>
		[DispId(100)]
		
		
		[return: MarshalAs(UnmanagedType.Interface)]
		IProxyGWSessions getRecordedSessions();
		
		/// <summary>
		/// The workstation ID of the host or null.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(18)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string workstationID { get ; }
		
		/// <summary>
		/// Whether this host is able to accept inbound connections through the Proxy Gateway system.
		/// </summary>
		/// <returns>Object of type Int.</returns>
		[DispId(20)]
		
		
		int isManaged { get ; [param: In]set; }
		
		/// <summary>
		/// The security controls applying to the host.
		/// </summary>
		/// <returns>Object of type IProxySecurity.</returns>
		[DispId(25)]
		
		
		[return: MarshalAs(UnmanagedType.Interface)]
		IProxySecurity security { get ; }

		/// <summary>
		/// The session security of the host.
		/// </summary>
		/// <returns>Object of type IProxySecurity.</returns>
		[DispId(26)]
		
		
		[return: MarshalAs(UnmanagedType.Interface)]
		IProxySecurity sessionSecurity { get ; }

		/// <summary>
		/// The effective security applying to the host at the present time allowing for time-dependent security rules.
		/// </summary>
		/// <returns>Object of type IProxySecurity.</returns>
		[DispId(27)]
		
		
		[return: MarshalAs(UnmanagedType.Interface)]
		IProxySecurity effectiveSecurity { get ; }
	}
	/// <summary>
	/// IProxyGWHost10 Interface
	/// </summary>
	[Guid("D1290D19-156A-11D4-8356-00105A6BC646"), ComImport]
	[DefaultMember("key")]
	public interface IProxyGWHost10 : IProxyGWHost9
	{

		/// <summary>
		/// <p>The effective security applying to the host at the present time allowing for time-dependent security rules.</p>
		/// </summary>
		/// <returns>Object of type IProxySecurity.</returns>
		[DispId(27)]
		
		
		[return: MarshalAs(UnmanagedType.Interface)]
		new IProxySecurity effectiveSecurity { get ; }
		
		/// <summary>
		/// This property is read-only
		/// </summary>
		[DispId(48)]
		
		
		[return: MarshalAs(UnmanagedType.Interface)]
		IProxySecurity effectiveSessionSecurity { get ; }
		
	}

	/// <summary>
	/// IProxyGWHost8 Interface 
	/// </summary>
	[Guid("D1290CB6-156A-11D4-8356-00105A6BC646"), ComImport]
	[DefaultMember("key")]
	public interface IProxyGWHost8 : IProxyGWHost7
	{
		/// <summary>
		/// The unique Key for this Host.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(0)]
		[return: MarshalAs(UnmanagedType.BStr)]
		new string key { get ; }

		/// <summary>
		/// The friendly Name for this Host.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(2)]
		[return: MarshalAs(UnmanagedType.BStr)]
		new string name { get ; }

		/// <summary>
		/// The protocol in use for this host.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(3)]
		[return: MarshalAs(UnmanagedType.BStr)]
		new string protocol { get ; }

		/// <summary>
		/// The host's Internet Protocol address as a string in dotted notation.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(4)]
		[return: MarshalAs(UnmanagedType.BStr)]
		new string address { get ; }

		/// <summary>
		/// The name of the host's user as known to the host.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(5)]
		[return: MarshalAs(UnmanagedType.BStr)]
		new string user { get ; }
		
		/// <summary>
		/// A computer host name for TCP transport.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(6)]
		[return: MarshalAs(UnmanagedType.BStr)]
		new string machine { get ; }
		
		/// <summary>
		/// The license key of the host.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(7)]
		[return: MarshalAs(UnmanagedType.BStr)]
		new string serialNo { get ; }
		
		/// <summary>
		/// Whether the host is currently running or not: this checks on the last status and may not have been updated recently.
		/// </summary>
		/// <returns>Object of type Int.</returns>
		[DispId(8)]
		
		new int isRunning { get ; }
		
		/// <summary>
		/// The cyclic redundancy count of the host definition.
		/// </summary>
		/// <returns>Object of type Int.</returns>
		[DispId(9)]
		
		new int hostCRC { get ; }
		
		/// <summary>
		/// The user-defined property flags of the host.
		/// </summary>
		/// <returns>Object of type Uint.</returns>
		[DispId(10)]
		
		new uint gpxFlags { get ; }
		
		/// <summary>
		/// The workstation ID of the host or null.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(18)]
		[return: MarshalAs(UnmanagedType.BStr)]
		new string workstationID { get ; }
		
		/// <summary>
		/// Perform an action to delete a hosts definition and/or connections.
		/// </summary>
		[DispId(101)]
		new void deleteHost();
		
		/// <summary>
		/// The host version installed on the server.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(19)]
		[return: MarshalAs(UnmanagedType.BStr)]
		new string hostVersion { get ; }

		/// <summary>
		/// Whether this host is able to accept inbound connections through the Proxy Gateway system.
		/// </summary>
		/// <returns>Object of type Int.</returns>
		[DispId(20)]
		
		new int isManaged { get ; [param: In] set; }

		/// <summary>
		/// The host name at the point where the host agent attached to this server.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(21)]
		[return: MarshalAs(UnmanagedType.BStr)]
		new string stationName { get ; }
		
		/// <summary>
		/// The type of this host.
		/// </summary>
		/// <returns>Object of type HostType.</returns>
		[DispId(22)]
		
		new HostType HostType { get ; }

		/// <summary>
		/// The security controls applying to the host.
		/// </summary>
		/// <returns>Object of type IProxySecurity.</returns>
		[DispId(25)]
		
		
		[return: MarshalAs(UnmanagedType.Interface)]
		new IProxySecurity security { get ; }

		/// <summary>
		/// The session security of the host.
		/// </summary>
		/// <returns>Object of type IProxySecurity.</returns>
		[DispId(26)]
		
		
		[return: MarshalAs(UnmanagedType.Interface)]
		new IProxySecurity sessionSecurity { get ; }

		/// <summary>
		/// The capabilities of the host.
		/// </summary>
		/// <returns>Object of type HostCaps.</returns>
		[DispId(28)]
		
		new HostCaps HostCaps { get ; }

		/// <summary>
		/// The time of the last message received from the host in coordinated universal time (UTC).
		/// </summary>
		/// <returns>Object of type Object.</returns>
		[DispId(29)]
		[return: MarshalAs(UnmanagedType.Struct)]
		new object lastUpdate{ get ; }

		/// <summary>
		/// The status returned by the last Scan or Poll operation on the host.
		/// </summary>
		/// <returns>Object of type Int.</returns>
		[DispId(30)]
		
		new int lastStatus { get ; }
		
		/// <summary>
		/// The time of the last connection to this host or null.
		/// </summary>
		/// <returns>Object of type Object.</returns>
		[DispId(31)]
		[return: MarshalAs(UnmanagedType.Struct)]
		new object lastConnect{ get ; }
		
		/// <summary>
		/// The trial expiry date of the trial license key in coordinated universal time (UTC) format.
		/// </summary>
		/// <returns>Object of type Object.</returns>
		[DispId(33)]
		[return: MarshalAs(UnmanagedType.Struct)]
		new object trialExpiration{ get ; }
		
		/// <summary>
		/// The platform of the host.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(36)]
		[return: MarshalAs(UnmanagedType.BStr)]
		new string platform { get ; }
		
		/// <summary>
		/// A list of MAC addresses seen by the server on the host.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(37)]
		[return: MarshalAs(UnmanagedType.BStr)]
		new string MACAddresses { get ; }
		
		/// <summary>
		/// The transience state of this host.
		/// </summary>
		/// <returns>Object of type Int.</returns>
		[DispId(38)]
		
		new int transience { get ; }
		
		/// <summary>
		/// The transient host recording ID.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(39)]
		[return: MarshalAs(UnmanagedType.BStr)]
		new string transientRecordingID { get ; }
		
		/// <summary>
		/// The last known address of a transient host.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(40)]
		[return: MarshalAs(UnmanagedType.BStr)]
		new string lastKnownAddress { get ; }
		
		/// <summary>
		/// The session id of the host window.
		/// </summary>
		/// <returns>Object of type Int.</returns>
		[DispId(41)]
		
		new int sessionID { get ; }
		
		/// <summary>
		/// This property is read-only
		/// </summary>
		[DispId(42)]
		[return: MarshalAs(UnmanagedType.BStr)]
		new string TSclientName { get ; }

		/// <summary>
		/// An address reported by the terminal services client.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(43)]
		[return: MarshalAs(UnmanagedType.BStr)]
		new string TSclientAddr { get ; }

		/// <summary>
		/// Perform an action to send the Wake On LAN signal to this host.
		/// </summary>
		[DispId(103)]
		new void sendWOLSignal();

		/// <summary>
		/// Perform an action to send the Update Host Status message to all relevant servers.
		/// </summary>
		[DispId(104)]
		new void updateHostStatus();

		/// <summary>
		/// Specifies whether this host entry is a definition resulting from the use of a key that is specific to this application's "gateway" function.
		/// </summary>
		/// <returns>Object of type Int.</returns>
		[DispId(45)]
		
		new int isKnownGateway { get ; }
		
		/// <summary>
		/// This property is read-only
		/// </summary>
		[DispId(46)]
		
		new int isSharedSecret { get ; }
		
		/// <summary>
		/// 1 if the last status is a control connection 
		/// </summary>
		[DispId(47)]
		new int lastStatusIsControlConnection { get ; }		
	}

	/// <summary>
	/// IProxyGWHost9 Interface 
	/// </summary>
	[Guid("D1290D15-156A-11D4-8356-00105A6BC646"), ComImport]
	[DefaultMember("key")]
	public interface IProxyGWHost9 : IProxyGWHost8
	{
		/// <summary>
		/// Perform an action to stop the host instance.
		/// </summary>
		[DispId(105)]
		void stopHostInstance();
	}




	/// <summary>
	/// IProxyGWHostCtrlConnection Interface 
	/// </summary>
	[Guid("D1290C3C-156A-11D4-8356-00105A6BC646"), ComImport]
	[DefaultMember("key")]
	public interface IProxyGWHostCtrlConnection
	{
		/// <summary>
		/// The workstation ID of the connected host agent.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(6)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string workstationID { get ; }

		/// <summary>
		/// Disconnect the host agent connection.
		/// </summary>
		[DispId(100)]
		
		void disconnectHost();
	}

	/// <summary>
	/// IProxyGWHostCtrlConnection2 Interface 
	/// </summary>
	[Guid("D1290C8D-156A-11D4-8356-00105A6BC646"), ComImport]
	[DefaultMember("key")]
	public interface IProxyGWHostCtrlConnection2 : IProxyGWHostCtrlConnection
	{
		/// <summary>
		/// The key of this host agent connection.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(0)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string key { get ; }
		
		/// <summary>
		/// the IP address of this hosts agent connection.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(2)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string address { get ; }
		
		/// <summary>
		/// The name of this host agent connection.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(3)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string name { get ; }

		/// <summary>
		/// The time when this host connected in coordinated universal time (UTC).  
		/// </summary>
		/// <returns>Object of type Object.</returns>
		[DispId(4)]
		[return: MarshalAs(UnmanagedType.Struct)]
		object startTime{ get ; }

		/// <summary>
		/// The workstation ID of the host agent.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(6)]
		[return: MarshalAs(UnmanagedType.BStr)]
		new string workstationID{ get ; }
		
		/// <summary>
		/// The transport protocol used by the connected host.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(7)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string protocol { get ; }

		/// <summary>
		/// The encryption state of the host agent connection (only for server-side connections).  
		/// </summary>
		/// <returns>Object of type Int.</returns>
		[DispId(11)]
		
		int isEncrypted { get ; }

		/// <summary>
		/// The description of the encryption method in use on the host agent connection.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(12)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string encryptionDescription { get ; }

		/// <summary>
		/// Whether there is a connection for this host.
		/// </summary>
		/// <returns>Object of type Int.</returns>
		[DispId(13)]
		
		int isConnected { get ; }

		/// <summary>
		/// Whether this host agent connection is a control connection.
		/// </summary>
		/// <returns>Object of type Int.</returns>
		[DispId(14)]
		
		int isControlConnection { get ; }
		
		/// <summary>
		/// Whether the host agent connection is inbound.
		/// </summary>
		/// <returns>Object of type Int.</returns>
		[DispId(15)]
		
		int isInbound { get ; }

		/// <summary>
		/// The status of this host as reported by its host agent connection.
		/// </summary>
		/// <returns>Object of type Int.</returns>
		[DispId(16)]
		
		int status { get ; }

		/// <summary>
		/// Whether this host is normal or transient.
		/// </summary>
		/// <returns>Object of type Int.</returns>
		[DispId(17)]
		
		int transience { get ; }
	}

	/// <summary>
	/// IProxyGWHostCtrlConnections Interface 
	/// </summary>
	[Guid("D1290C3B-156A-11D4-8356-00105A6BC646"), ComImport]
	[DefaultMember("Item")]
	public interface IProxyGWHostCtrlConnections : System.Collections.IEnumerable
	{
		/// <summary>
		/// Returns an enumerator that iterates through a collection.
		/// </summary>
		[DispId(-4)]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalCookie="", MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		new 
System.Collections.IEnumerator
 GetEnumerator();
	}
	
	/// <summary>
	/// IProxyGWHostGroupingRule Interface 
	/// </summary>
	[Guid("D1290CF8-156A-11D4-8356-00105A6BC646"), ComImport]
	[DefaultMember("key")]
	public interface IProxyGWHostGroupingRule
	{
		/// <summary>
		/// The unique ID for this rule. Rule IDs are generated when the host rule is created.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(0)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string key { get ; }

		/// <summary>
		/// The type of this rule.
		/// </summary>
		/// <returns>Object of type HostGroupingRuleType.</returns>
		[DispId(2)]
		
		HostGroupingRuleType ruleType { get ; }

		/// <summary>
		/// The content of this rule.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(3)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string content { get ; }

		/// <summary>
		/// The group this rule adds entities to.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(4)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string group { get ; }

		/// <summary>
		/// Perform an action to delete a rule.
		/// </summary>
		[DispId(101)]
		
		void deleteRule();
	}

	/// <summary>
	/// IProxyGWHostGroupingRules Interface 
	/// </summary>
	[Guid("D1290CF7-156A-11D4-8356-00105A6BC646"), ComImport]
	[DefaultMember("Item")]
	public interface IProxyGWHostGroupingRules : System.Collections.IEnumerable
	{
		/// <summary>
		/// Returns an enumerator that iterates through a collection.
		/// </summary>
		[DispId(-4)]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalCookie="", MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		new 
System.Collections.IEnumerator
 GetEnumerator();

		/// <summary>
		/// Returns the specified rule using the key of the rule to perform an action on.
		/// </summary>
		[DispId(0)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IProxyGWHostGroupingRule Item([In, MarshalAs(UnmanagedType.Struct)] object varIndex);
	}
	
	/// <summary>
	/// IProxyGWHosts Interface 
	/// </summary>
	[Guid("D1290B4B-156A-11D4-8356-00105A6BC646"), ComImport]
	[DefaultMember("Item")]
	public interface IProxyGWHosts : System.Collections.IEnumerable
	{
		/// <summary>
		/// Returns an enumerator that iterates through a collection.
		/// </summary>
		[DispId(-4)]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalCookie="", MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		new 
System.Collections.IEnumerator
 GetEnumerator();
	}
	
	/// <summary>
	/// IProxyGWPollSchedules Interface 
	/// </summary>
	[Guid("D1290B54-156A-11D4-8356-00105A6BC646"), ComImport]
	[DefaultMember("Item")]
	public interface IProxyGWPollSchedules : System.Collections.IEnumerable
	{
		/// <summary>
		/// Returns an enumerator that iterates through a collection.
		/// </summary>
		[DispId(-4)]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalCookie="", MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		new 
System.Collections.IEnumerator
 GetEnumerator();

		/// <summary>
		/// Returns the specified schedule using the ordinal position of the specified schedule as index.
		/// </summary>
		[DispId(0)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IProxyGWPollSchedule Item([In, MarshalAs(UnmanagedType.Struct)] object varIndex);
	}
	
	/// <summary>
	/// IProxyGWSchedule Interface 
	/// </summary>
	[Guid("D1290B53-156A-11D4-8356-00105A6BC646"), ComImport]
	public interface IProxyGWSchedule
	{
		/// <summary>
		/// Which months of the year the schedule applies to.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(1)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string months { get ; [param: In, MarshalAs(UnmanagedType.BStr)]set; }

		/// <summary>
		/// Which days of the month the schedule applies to.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(2)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string daysofmonth { get ; [param: In, MarshalAs(UnmanagedType.BStr)]set; }

		/// <summary>
		/// Which days of the week the schedule applies to.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(3)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string daysofweek { get ; [param: In, MarshalAs(UnmanagedType.BStr)]set; }

		/// <summary>
		/// Which hours of the day the schedule applies to.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(4)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string hours { get ; [param: In, MarshalAs(UnmanagedType.BStr)]set; }

		/// <summary>
		/// Which minutes of the hour the schedule applies to.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(5)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string minutes { get ; [param: In, MarshalAs(UnmanagedType.BStr)]set; }
	}
	
	/// <summary>
	/// IProxyGWSession Interface 
	/// </summary>
	[Guid("D1290B4E-156A-11D4-8356-00105A6BC646"), ComImport]
	[DefaultMember("key")]
	public interface IProxyGWSession
	{
		/// <summary>
		/// Perform an action to delete the session recording.
		/// </summary>
		[DispId(100)]
		
		void deleteSession();

		/// <summary>
		/// The workstation ID of the Host.
		/// </summary>
		/// <returns>Object of type String.</returns>
		[DispId(8)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string workstationID { get ; }

		/// <summary>
		/// The security controls applying to the session.
		/// </summary>
		/// <returns>Object of type IProxySecurity.</returns>
		[DispId(12)]
		
		
		[return: MarshalAs(UnmanagedType.Interface)]
		IProxySecurity effectiveSecurity { get ; }
	}

}
