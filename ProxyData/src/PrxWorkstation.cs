/*
 * Defines the Entity Framework entity for a workstation host, extending PrxHost with 32 scalar
 * columns for naming, addressing, version, capability, flag, terminal-session and sortable-address
 * data. Every property setter runs the same sequence. A partial Changing hook gets the new value,
 * then ReportPropertyChanging notifies the base change tracker. StructuralObject.SetValidValue
 * checks nullability and returns the value to store, after which ReportPropertyChanged fires and a
 * partial Changed hook runs. CreatePrxWorkstation builds an instance through those same setters,
 * so their null checks apply during construction. DataContract with IsReference=true and
 * DataMember let WCF serialize the entity while keeping object reference identity.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;   

namespace Proxy.Data
{
    [Serializable()]
    [DataContract(IsReference =true)]
    [EdmEntityTypeAttribute(NamespaceName="Proxy.Data.Model", Name="PrxWorkstation")]
    public partial class PrxWorkstation : PrxHost
    {
        #region Factory Method
        /// <summary>
        /// Create a new PrxWorkstation object.
        /// </summary>
        /// <param name="hostId">Initial value of the HostId property.</param>
        /// <param name="hostType">Initial value of the HostType property.</param>
        /// <param name="lastConnect">Initial value of the LastConnect property.</param>
        /// <param name="lastStatus">Initial value of the LastStatus property.</param>
        /// <param name="lastUpdate">Initial value of the LastUpdate property.</param>
        /// <param name="dateModified">Initial value of the DateModified property.</param>
        /// <param name="dateCreated">Initial value of the DateCreated property.</param>
        /// <param name="hostHash">Initial value of the HostHash property.</param>
        /// <param name="hostKey">Initial value of the HostKey property.</param>
        /// <param name="stationName">Initial value of the StationName property.</param>
        /// <param name="machineName">Initial value of the MachineName property.</param>
        /// <param name="ipAddress">Initial value of the IpAddress property.</param>
        /// <param name="lastKnownIpAddress">Initial value of the LastKnownIpAddress property.</param>
        /// <param name="protocol">Initial value of the Protocol property.</param>
        /// <param name="serialNumber">Initial value of the SerialNumber property.</param>
        /// <param name="hostCRC">Initial value of the HostCRC property.</param>
        /// <param name="hostVersion">Initial value of the HostVersion property.</param>
        /// <param name="hostCaps">Initial value of the HostCaps property.</param>
        /// <param name="isKnownGateway">Initial value of the IsKnownGateway property.</param>
        /// <param name="isManaged">Initial value of the IsManaged property.</param>
        /// <param name="isRunning">Initial value of the IsRunning property.</param>
        /// <param name="isSharedSecret">Initial value of the IsSharedSecret property.</param>
        /// <param name="lastStatusIsControlConnection">Initial value of the LastStatusIsControlConnection property.</param>
        /// <param name="ipAddressSortable">Initial value of the IpAddressSortable property.</param>
        /// <param name="lastKnownIpAddressSortable">Initial value of the LastKnownIpAddressSortable property.</param>
        public static PrxWorkstation CreatePrxWorkstation(global::System.Guid hostId, global::System.Byte hostType, global::System.DateTime lastConnect, global::System.Byte lastStatus, global::System.DateTime lastUpdate, global::System.DateTime dateModified, global::System.DateTime dateCreated, global::System.Int64 hostHash, global::System.String hostKey, global::System.String stationName, global::System.String machineName, global::System.String ipAddress, global::System.String lastKnownIpAddress, global::System.String protocol, global::System.String serialNumber, global::System.Int32 hostCRC, global::System.String hostVersion, global::System.Int32 hostCaps, global::System.Boolean isKnownGateway, global::System.Boolean isManaged, global::System.Boolean isRunning, global::System.Boolean isSharedSecret, global::System.Boolean lastStatusIsControlConnection, global::System.String ipAddressSortable, global::System.String lastKnownIpAddressSortable)
        {
            // Uses the parameterless constructor and then assigns each value through its public
            // setter rather than its field, so every assignment runs the full hook and
            // change-reporting sequence.
            PrxWorkstation prxWorkstation = new PrxWorkstation();
            // The first eight assignments, HostId through HostHash, target properties not declared
            // in this file; they resolve to the base type or another part of this partial class.
            prxWorkstation.HostId = hostId;
            prxWorkstation.HostType = hostType;
            prxWorkstation.LastConnect = lastConnect;
            prxWorkstation.LastStatus = lastStatus;
            prxWorkstation.LastUpdate = lastUpdate;
            prxWorkstation.DateModified = dateModified;
            prxWorkstation.DateCreated = dateCreated;
            prxWorkstation.HostHash = hostHash;
            // From here on the assignments cover the 17 non-nullable properties declared below. A
            // null for any string parameter makes its setter throw from SetValidValue, so the
            // factory returns nothing. Example: hostKey is set, stationName is null, and creation
            // stops at StationName with HostKey already assigned on an object that is then
            // discarded.
            prxWorkstation.HostKey = hostKey;
            prxWorkstation.StationName = stationName;
            prxWorkstation.MachineName = machineName;
            prxWorkstation.IpAddress = ipAddress;
            prxWorkstation.LastKnownIpAddress = lastKnownIpAddress;
            prxWorkstation.Protocol = protocol;
            prxWorkstation.SerialNumber = serialNumber;
            prxWorkstation.HostCRC = hostCRC;
            prxWorkstation.HostVersion = hostVersion;
            prxWorkstation.HostCaps = hostCaps;
            prxWorkstation.IsKnownGateway = isKnownGateway;
            prxWorkstation.IsManaged = isManaged;
            prxWorkstation.IsRunning = isRunning;
            prxWorkstation.IsSharedSecret = isSharedSecret;
            prxWorkstation.LastStatusIsControlConnection = lastStatusIsControlConnection;
            // The sortable address strings arrive as separate arguments. Nothing here derives
            // IpAddressSortable from IpAddress or LastKnownIpAddressSortable from
            // LastKnownIpAddress, so each pair is only as consistent as the caller's arguments.
            prxWorkstation.IpAddressSortable = ipAddressSortable;
            prxWorkstation.LastKnownIpAddressSortable = lastKnownIpAddressSortable;
            // The 15 nullable properties declared in this file are not touched here and keep their
            // default of null until a caller assigns them after creation.
            return prxWorkstation;
        }
        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// DataMember puts the property in the WCF data contract, and EdmScalarPropertyAttribute
        /// maps it to a scalar column of the model entity. IsNullable=false here matches the false
        /// flag passed to SetValidValue in the setter. Every property in this file has
        /// EntityKeyProperty=false, so none of them forms the entity key.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String HostKey
        {
            // Returns the backing field directly; unlike ExtensionTags, no StructuralObject call
            // is made on read.
            get
            {
                return _HostKey;
            }
            set
            {
                // The Changing hook runs first, with the incoming value, while the field still
                // holds the old one. It is a partial method, so it does nothing unless another
                // part of this class implements it.
                OnHostKeyChanging(value);
                // Must come before the field is overwritten so the base change tracker can record
                // the member as about to change. The literal must equal the property name, so a
                // rename has to update every string in this setter.
                ReportPropertyChanging("HostKey");
                // With isNullable false, SetValidValue throws on null before the assignment
                // happens, leaving _HostKey unchanged even though ReportPropertyChanging has
                // already run. Any non-null string is stored as given.
                _HostKey = StructuralObject.SetValidValue(value, false, "HostKey");
                // Follows the store so listeners and the tracker observe the new value. If
                // SetValidValue threw, neither this call nor OnHostKeyChanged is reached.
                ReportPropertyChanged("HostKey");
                // The Changed hook takes no argument, so an implementation reads the new value
                // back through the property.
                OnHostKeyChanged();
            }
        }
        /// <summary>
        /// Backing store for HostKey. It is null on a new instance until the setter runs, so an
        /// object created with new rather than the factory can hold null here despite the
        /// non-nullable mapping.
        /// </summary>
        private global::System.String _HostKey;
        /// <summary>
        /// Declaration only: both hooks are partial void methods, which the language allows to be
        /// left unimplemented, in which case the calls in the setter have no effect.
        /// </summary>
        partial void OnHostKeyChanging(global::System.String value);
        partial void OnHostKeyChanged();
    
        /// <summary>
        /// Follows the same required-string pattern as HostKey. StationName and MachineName are
        /// separate columns, and neither setter reads or updates the other.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String StationName
        {
            get
            {
                return _StationName;
            }
            set
            {
                OnStationNameChanging(value);
                ReportPropertyChanging("StationName");
                _StationName = StructuralObject.SetValidValue(value, false, "StationName");
                ReportPropertyChanged("StationName");
                OnStationNameChanged();
            }
        }
        private global::System.String _StationName;
        partial void OnStationNameChanging(global::System.String value);
        partial void OnStationNameChanged();
    
        /// <summary>
        /// Required like StationName. The factory passes machineName straight through, so a null
        /// here aborts creation after StationName has been set.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String MachineName
        {
            get
            {
                return _MachineName;
            }
            set
            {
                OnMachineNameChanging(value);
                ReportPropertyChanging("MachineName");
                _MachineName = StructuralObject.SetValidValue(value, false, "MachineName");
                ReportPropertyChanged("MachineName");
                OnMachineNameChanged();
            }
        }
        private global::System.String _MachineName;
        partial void OnMachineNameChanging(global::System.String value);
        partial void OnMachineNameChanged();
    
        /// <summary>
        /// IsNullable=true on the attribute goes together with the true flag in this setter's
        /// SetValidValue call. If one is changed without the other, the entity and the model
        /// disagree about whether null is allowed.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.String DNSName
        {
            get
            {
                return _DNSName;
            }
            set
            {
                OnDNSNameChanging(value);
                ReportPropertyChanging("DNSName");
                // With isNullable true, SetValidValue passes null through. For example, DNSName =
                // null runs both hooks and both reports and leaves _DNSName null.
                _DNSName = StructuralObject.SetValidValue(value, true, "DNSName");
                ReportPropertyChanged("DNSName");
                OnDNSNameChanged();
            }
        }
        private global::System.String _DNSName;
        partial void OnDNSNameChanging(global::System.String value);
        partial void OnDNSNameChanged();
    
        /// <summary>
        /// IpAddress and LastKnownIpAddress are both required strings stored as given. No parsing
        /// or format check happens in this class, so any non-null text is accepted.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String IpAddress
        {
            get
            {
                return _IpAddress;
            }
            set
            {
                OnIpAddressChanging(value);
                ReportPropertyChanging("IpAddress");
                _IpAddress = StructuralObject.SetValidValue(value, false, "IpAddress");
                ReportPropertyChanged("IpAddress");
                OnIpAddressChanged();
            }
        }
        private global::System.String _IpAddress;
        partial void OnIpAddressChanging(global::System.String value);
        partial void OnIpAddressChanged();
    
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String LastKnownIpAddress
        {
            get
            {
                return _LastKnownIpAddress;
            }
            set
            {
                OnLastKnownIpAddressChanging(value);
                ReportPropertyChanging("LastKnownIpAddress");
                _LastKnownIpAddress = StructuralObject.SetValidValue(value, false, "LastKnownIpAddress");
                ReportPropertyChanged("LastKnownIpAddress");
                OnLastKnownIpAddressChanged();
            }
        }
        private global::System.String _LastKnownIpAddress;
        partial void OnLastKnownIpAddressChanging(global::System.String value);
        partial void OnLastKnownIpAddressChanged();
    
        /// <summary>
        /// Protocol is a required free-form string rather than an enumeration; any non-null text
        /// passes SetValidValue unchanged.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String Protocol
        {
            get
            {
                return _Protocol;
            }
            set
            {
                OnProtocolChanging(value);
                ReportPropertyChanging("Protocol");
                _Protocol = StructuralObject.SetValidValue(value, false, "Protocol");
                ReportPropertyChanged("Protocol");
                OnProtocolChanged();
            }
        }
        private global::System.String _Protocol;
        partial void OnProtocolChanging(global::System.String value);
        partial void OnProtocolChanged();
    
        /// <summary>
        /// Port is a Nullable&lt;int&gt;. The value-type overload of SetValidValue takes no
        /// nullability flag, so null and any int value are stored without a range check.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public Nullable<global::System.Int32> Port
        {
            get
            {
                return _Port;
            }
            set
            {
                OnPortChanging(value);
                ReportPropertyChanging("Port");
                _Port = StructuralObject.SetValidValue(value, "Port");
                ReportPropertyChanged("Port");
                OnPortChanged();
            }
        }
        private Nullable<global::System.Int32> _Port;
        partial void OnPortChanging(Nullable<global::System.Int32> value);
        partial void OnPortChanged();
    
        /// <summary>
        /// Required. The factory's serialNumber argument flows directly into this setter, so a null
        /// serial number aborts creation of the whole object.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String SerialNumber
        {
            get
            {
                return _SerialNumber;
            }
            set
            {
                OnSerialNumberChanging(value);
                ReportPropertyChanging("SerialNumber");
                _SerialNumber = StructuralObject.SetValidValue(value, false, "SerialNumber");
                ReportPropertyChanged("SerialNumber");
                OnSerialNumberChanged();
            }
        }
        private global::System.String _SerialNumber;
        partial void OnSerialNumberChanging(global::System.String value);
        partial void OnSerialNumberChanged();
    
        /// <summary>
        /// HostCRC is a plain Int32 with no range or checksum validation here; the setter stores
        /// whatever int it receives.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Int32 HostCRC
        {
            get
            {
                return _HostCRC;
            }
            set
            {
                OnHostCRCChanging(value);
                ReportPropertyChanging("HostCRC");
                _HostCRC = StructuralObject.SetValidValue(value, "HostCRC");
                ReportPropertyChanged("HostCRC");
                OnHostCRCChanged();
            }
        }
        private global::System.Int32 _HostCRC;
        partial void OnHostCRCChanging(global::System.Int32 value);
        partial void OnHostCRCChanged();
    
        /// <summary>
        /// HostVersion is held as a required string and is not parsed into a version type, so this
        /// class offers no ordering or comparison of versions.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String HostVersion
        {
            get
            {
                return _HostVersion;
            }
            set
            {
                OnHostVersionChanging(value);
                ReportPropertyChanging("HostVersion");
                _HostVersion = StructuralObject.SetValidValue(value, false, "HostVersion");
                ReportPropertyChanged("HostVersion");
                OnHostVersionChanged();
            }
        }
        private global::System.String _HostVersion;
        partial void OnHostVersionChanging(global::System.String value);
        partial void OnHostVersionChanged();
    
        /// <summary>
        /// Optional text, null allowed by both the attribute and the setter flag. The factory never
        /// sets it, so a new workstation starts with null here.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.String OperatingSystem
        {
            get
            {
                return _OperatingSystem;
            }
            set
            {
                OnOperatingSystemChanging(value);
                ReportPropertyChanging("OperatingSystem");
                _OperatingSystem = StructuralObject.SetValidValue(value, true, "OperatingSystem");
                ReportPropertyChanged("OperatingSystem");
                OnOperatingSystemChanged();
            }
        }
        private global::System.String _OperatingSystem;
        partial void OnOperatingSystemChanging(global::System.String value);
        partial void OnOperatingSystemChanged();
    
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.String MacAddress
        {
            get
            {
                return _MacAddress;
            }
            set
            {
                OnMacAddressChanging(value);
                ReportPropertyChanging("MacAddress");
                _MacAddress = StructuralObject.SetValidValue(value, true, "MacAddress");
                ReportPropertyChanged("MacAddress");
                OnMacAddressChanged();
            }
        }
        private global::System.String _MacAddress;
        partial void OnMacAddressChanging(global::System.String value);
        partial void OnMacAddressChanged();
    
        /// <summary>
        /// HostCaps is a required Int32 set by the factory from hostCaps; its individual bits are
        /// not interpreted anywhere in this class.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Int32 HostCaps
        {
            get
            {
                return _HostCaps;
            }
            set
            {
                OnHostCapsChanging(value);
                ReportPropertyChanging("HostCaps");
                _HostCaps = StructuralObject.SetValidValue(value, "HostCaps");
                ReportPropertyChanged("HostCaps");
                OnHostCapsChanged();
            }
        }
        private global::System.Int32 _HostCaps;
        partial void OnHostCapsChanging(global::System.Int32 value);
        partial void OnHostCapsChanged();
    
        /// <summary>
        /// SharedSecret is nullable and independent of the required IsSharedSecret flag. Neither
        /// setter in this file touches the other property, so assigning one leaves the other as it
        /// was.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.String SharedSecret
        {
            get
            {
                return _SharedSecret;
            }
            set
            {
                OnSharedSecretChanging(value);
                ReportPropertyChanging("SharedSecret");
                _SharedSecret = StructuralObject.SetValidValue(value, true, "SharedSecret");
                ReportPropertyChanged("SharedSecret");
                OnSharedSecretChanged();
            }
        }
        private global::System.String _SharedSecret;
        partial void OnSharedSecretChanging(global::System.String value);
        partial void OnSharedSecretChanged();
    
        /// <summary>
        /// GpxFlags, TrialExp and SessionId are Nullable&lt;long&gt; columns that follow the same
        /// pattern as Port. Each holds null on a new instance until assigned.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public Nullable<global::System.Int64> GpxFlags
        {
            get
            {
                return _GpxFlags;
            }
            set
            {
                OnGpxFlagsChanging(value);
                ReportPropertyChanging("GpxFlags");
                _GpxFlags = StructuralObject.SetValidValue(value, "GpxFlags");
                ReportPropertyChanged("GpxFlags");
                OnGpxFlagsChanged();
            }
        }
        private Nullable<global::System.Int64> _GpxFlags;
        partial void OnGpxFlagsChanging(Nullable<global::System.Int64> value);
        partial void OnGpxFlagsChanged();
    
        /// <summary>
        /// No conversion or range check is applied, so any long value or null is stored; this class
        /// never interprets the number.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public Nullable<global::System.Int64> TrialExp
        {
            get
            {
                return _TrialExp;
            }
            set
            {
                OnTrialExpChanging(value);
                ReportPropertyChanging("TrialExp");
                _TrialExp = StructuralObject.SetValidValue(value, "TrialExp");
                ReportPropertyChanged("TrialExp");
                OnTrialExpChanged();
            }
        }
        private Nullable<global::System.Int64> _TrialExp;
        partial void OnTrialExpChanging(Nullable<global::System.Int64> value);
        partial void OnTrialExpChanged();
    
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public Nullable<global::System.Int64> SessionId
        {
            get
            {
                return _SessionId;
            }
            set
            {
                OnSessionIdChanging(value);
                ReportPropertyChanging("SessionId");
                _SessionId = StructuralObject.SetValidValue(value, "SessionId");
                ReportPropertyChanged("SessionId");
                OnSessionIdChanged();
            }
        }
        private Nullable<global::System.Int64> _SessionId;
        partial void OnSessionIdChanging(Nullable<global::System.Int64> value);
        partial void OnSessionIdChanged();
    
        /// <summary>
        /// The five Boolean properties are required in the model and set by the factory. The bool
        /// overload of SetValidValue stores the value as given, and an instance built with new
        /// starts at false.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Boolean IsKnownGateway
        {
            get
            {
                return _IsKnownGateway;
            }
            set
            {
                OnIsKnownGatewayChanging(value);
                ReportPropertyChanging("IsKnownGateway");
                _IsKnownGateway = StructuralObject.SetValidValue(value, "IsKnownGateway");
                ReportPropertyChanged("IsKnownGateway");
                OnIsKnownGatewayChanged();
            }
        }
        private global::System.Boolean _IsKnownGateway;
        partial void OnIsKnownGatewayChanging(global::System.Boolean value);
        partial void OnIsKnownGatewayChanged();
    
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Boolean IsManaged
        {
            get
            {
                return _IsManaged;
            }
            set
            {
                OnIsManagedChanging(value);
                ReportPropertyChanging("IsManaged");
                _IsManaged = StructuralObject.SetValidValue(value, "IsManaged");
                ReportPropertyChanged("IsManaged");
                OnIsManagedChanged();
            }
        }
        private global::System.Boolean _IsManaged;
        partial void OnIsManagedChanging(global::System.Boolean value);
        partial void OnIsManagedChanged();
    
        /// <summary>
        /// Set by the factory from isRunning and otherwise changed only by assignment; no setter in
        /// this file updates it from other fields.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Boolean IsRunning
        {
            get
            {
                return _IsRunning;
            }
            set
            {
                OnIsRunningChanging(value);
                ReportPropertyChanging("IsRunning");
                _IsRunning = StructuralObject.SetValidValue(value, "IsRunning");
                ReportPropertyChanged("IsRunning");
                OnIsRunningChanged();
            }
        }
        private global::System.Boolean _IsRunning;
        partial void OnIsRunningChanging(global::System.Boolean value);
        partial void OnIsRunningChanged();
    
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Boolean IsSharedSecret
        {
            get
            {
                return _IsSharedSecret;
            }
            set
            {
                OnIsSharedSecretChanging(value);
                ReportPropertyChanging("IsSharedSecret");
                _IsSharedSecret = StructuralObject.SetValidValue(value, "IsSharedSecret");
                ReportPropertyChanged("IsSharedSecret");
                OnIsSharedSecretChanged();
            }
        }
        private global::System.Boolean _IsSharedSecret;
        partial void OnIsSharedSecretChanging(global::System.Boolean value);
        partial void OnIsSharedSecretChanged();
    
        /// <summary>
        /// Kept separately from LastStatus, which the factory sets as a base-level value. Nothing
        /// in this file updates this flag when LastStatus changes.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Boolean LastStatusIsControlConnection
        {
            get
            {
                return _LastStatusIsControlConnection;
            }
            set
            {
                OnLastStatusIsControlConnectionChanging(value);
                ReportPropertyChanging("LastStatusIsControlConnection");
                _LastStatusIsControlConnection = StructuralObject.SetValidValue(value, "LastStatusIsControlConnection");
                ReportPropertyChanged("LastStatusIsControlConnection");
                OnLastStatusIsControlConnectionChanged();
            }
        }
        private global::System.Boolean _LastStatusIsControlConnection;
        partial void OnLastStatusIsControlConnectionChanging(global::System.Boolean value);
        partial void OnLastStatusIsControlConnectionChanged();
    
        /// <summary>
        /// Transience is a Nullable&lt;int&gt;, and TransientRecordingId below is a nullable
        /// string. This class applies no rule linking the two, so either may be set without the
        /// other.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public Nullable<global::System.Int32> Transience
        {
            get
            {
                return _Transience;
            }
            set
            {
                OnTransienceChanging(value);
                ReportPropertyChanging("Transience");
                _Transience = StructuralObject.SetValidValue(value, "Transience");
                ReportPropertyChanged("Transience");
                OnTransienceChanged();
            }
        }
        private Nullable<global::System.Int32> _Transience;
        partial void OnTransienceChanging(Nullable<global::System.Int32> value);
        partial void OnTransienceChanged();
    
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.String TransientRecordingId
        {
            get
            {
                return _TransientRecordingId;
            }
            set
            {
                OnTransientRecordingIdChanging(value);
                ReportPropertyChanging("TransientRecordingId");
                _TransientRecordingId = StructuralObject.SetValidValue(value, true, "TransientRecordingId");
                ReportPropertyChanged("TransientRecordingId");
                OnTransientRecordingIdChanged();
            }
        }
        private global::System.String _TransientRecordingId;
        partial void OnTransientRecordingIdChanging(global::System.String value);
        partial void OnTransientRecordingIdChanged();
    
        /// <summary>
        /// TSClientIpAddress, TSClientName and TSClientIpAddressSortable are optional strings that
        /// the factory does not set, so they stay null until assigned after creation.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.String TSClientIpAddress
        {
            get
            {
                return _TSClientIpAddress;
            }
            set
            {
                OnTSClientIpAddressChanging(value);
                ReportPropertyChanging("TSClientIpAddress");
                _TSClientIpAddress = StructuralObject.SetValidValue(value, true, "TSClientIpAddress");
                ReportPropertyChanged("TSClientIpAddress");
                OnTSClientIpAddressChanged();
            }
        }
        private global::System.String _TSClientIpAddress;
        partial void OnTSClientIpAddressChanging(global::System.String value);
        partial void OnTSClientIpAddressChanged();
    
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.String TSClientName
        {
            get
            {
                return _TSClientName;
            }
            set
            {
                OnTSClientNameChanging(value);
                ReportPropertyChanging("TSClientName");
                _TSClientName = StructuralObject.SetValidValue(value, true, "TSClientName");
                ReportPropertyChanged("TSClientName");
                OnTSClientNameChanged();
            }
        }
        private global::System.String _TSClientName;
        partial void OnTSClientNameChanging(global::System.String value);
        partial void OnTSClientNameChanged();
    
        /// <summary>
        /// The only array-valued property: its getter goes through StructuralObject.GetValidValue
        /// instead of returning the field, and its setter uses the byte[] overload of SetValidValue
        /// with isNullable true, so null is accepted.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Byte[] ExtensionTags
        {
            get
            {
                // Editing the elements of an array obtained here skips ReportPropertyChanging and
                // ReportPropertyChanged. To have a change tracked, assign a whole array through
                // the setter.
                return StructuralObject.GetValidValue(_ExtensionTags);
            }
            set
            {
                OnExtensionTagsChanging(value);
                ReportPropertyChanging("ExtensionTags");
                _ExtensionTags = StructuralObject.SetValidValue(value, true, "ExtensionTags");
                ReportPropertyChanged("ExtensionTags");
                OnExtensionTagsChanged();
            }
        }
        /// <summary>
        /// Backing field for ExtensionTags; this class never inspects the bytes it holds.
        /// </summary>
        private global::System.Byte[] _ExtensionTags;
        partial void OnExtensionTagsChanging(global::System.Byte[] value);
        partial void OnExtensionTagsChanged();
    
        /// <summary>
        /// Optional string. Null is allowed by both the attribute and the true flag in the setter,
        /// and the factory leaves it null.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.String LoggedInUser
        {
            get
            {
                return _LoggedInUser;
            }
            set
            {
                OnLoggedInUserChanging(value);
                ReportPropertyChanging("LoggedInUser");
                _LoggedInUser = StructuralObject.SetValidValue(value, true, "LoggedInUser");
                ReportPropertyChanged("LoggedInUser");
                OnLoggedInUserChanged();
            }
        }
        private global::System.String _LoggedInUser;
        partial void OnLoggedInUserChanging(global::System.String value);
        partial void OnLoggedInUserChanged();
    
        /// <summary>
        /// Required like IpAddress: the factory demands an ipAddressSortable argument, and
        /// assigning null through this setter throws before the field changes.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String IpAddressSortable
        {
            get
            {
                return _IpAddressSortable;
            }
            set
            {
                OnIpAddressSortableChanging(value);
                ReportPropertyChanging("IpAddressSortable");
                _IpAddressSortable = StructuralObject.SetValidValue(value, false, "IpAddressSortable");
                ReportPropertyChanged("IpAddressSortable");
                OnIpAddressSortableChanged();
            }
        }
        private global::System.String _IpAddressSortable;
        partial void OnIpAddressSortableChanging(global::System.String value);
        partial void OnIpAddressSortableChanged();
    
        /// <summary>
        /// Required, paired with LastKnownIpAddress only by whatever the caller supplies; the two
        /// setters do not reference each other.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String LastKnownIpAddressSortable
        {
            get
            {
                return _LastKnownIpAddressSortable;
            }
            set
            {
                OnLastKnownIpAddressSortableChanging(value);
                ReportPropertyChanging("LastKnownIpAddressSortable");
                _LastKnownIpAddressSortable = StructuralObject.SetValidValue(value, false, "LastKnownIpAddressSortable");
                ReportPropertyChanged("LastKnownIpAddressSortable");
                OnLastKnownIpAddressSortableChanged();
            }
        }
        private global::System.String _LastKnownIpAddressSortable;
        partial void OnLastKnownIpAddressSortableChanging(global::System.String value);
        partial void OnLastKnownIpAddressSortableChanged();


        /// <summary>
        /// Unlike the two sortable columns above, this one is nullable, matching the optional
        /// TSClientIpAddress. The factory omits it, so it is null on creation.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.String TSClientIpAddressSortable
        {
            get
            {
                return _TSClientIpAddressSortable;
            }
            set
            {
                OnTSClientIpAddressSortableChanging(value);
                ReportPropertyChanging("TSClientIpAddressSortable");
                _TSClientIpAddressSortable = StructuralObject.SetValidValue(value, true, "TSClientIpAddressSortable");
                ReportPropertyChanged("TSClientIpAddressSortable");
                OnTSClientIpAddressSortableChanged();
            }
        }
        private global::System.String _TSClientIpAddressSortable;
        partial void OnTSClientIpAddressSortableChanging(global::System.String value);
        /// <summary>
        /// As with every other pair, leaving these hooks unimplemented does not change what the
        /// setter stores or reports.
        /// </summary>
        partial void OnTSClientIpAddressSortableChanged();    
        
        #endregion
    }
}
