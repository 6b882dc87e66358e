/*
 * Holds a flat set of host values as an Entity Framework complex type, a value object that lives
 * inside a containing entity rather than being tracked on its own. The static factory builds an
 * instance by assigning every property the model marks non-nullable, through the public setters,
 * and leaves the nullable ones at null. Every setter follows the same three steps: report the
 * coming change, pass the value through StructuralObject.SetValidValue, then report the finished
 * change. The data contract attributes expose the properties, not the backing fields, to
 * serialization, and preserve object references.
 */
namespace Proxy.Data
{
    using System;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    
    
    /// <SUMMARY>
    /// No Metadata Documentation available.
    /// </SUMMARY>
    [EdmComplexTypeAttribute(NamespaceName="Proxy.Data.Model", Name="PrxHostByGroup")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class PrxHostByGroup : ComplexObject
    {
        #region Factory Method
        
        /// <SUMMARY>
        /// Create a new PrxHostByGroup object.
        /// </SUMMARY>
        /// <PARAM name="hostId">Initial value of the HostId property.</PARAM>
        /// <PARAM name="lastConnect">Initial value of the LastConnect property.</PARAM>
        /// <PARAM name="lastStatus">Initial value of the LastStatus property.</PARAM>
        /// <PARAM name="lastUpdate">Initial value of the LastUpdate property.</PARAM>
        /// <PARAM name="stationName">Initial value of the StationName property.</PARAM>
        /// <PARAM name="displayName">Initial value of the DisplayName property.</PARAM>
        /// <PARAM name="machineName">Initial value of the MachineName property.</PARAM>
        /// <PARAM name="ipAddress">Initial value of the IpAddress property.</PARAM>
        /// <PARAM name="lastKnownIpAddress">Initial value of the LastKnownIpAddress property.</PARAM>
        /// <PARAM name="protocol">Initial value of the Protocol property.</PARAM>
        /// <PARAM name="serialNumber">Initial value of the SerialNumber property.</PARAM>
        /// <PARAM name="hostCRC">Initial value of the HostCRC property.</PARAM>
        /// <PARAM name="hostVersion">Initial value of the HostVersion property.</PARAM>
        /// <PARAM name="hostCaps">Initial value of the HostCaps property.</PARAM>
        /// <PARAM name="loggedInUser">Initial value of the LoggedInUser property.</PARAM>
        /// <PARAM name="isKnownGateway">Initial value of the IsKnownGateway property.</PARAM>
        /// <PARAM name="isManaged">Initial value of the IsManaged property.</PARAM>
        /// <PARAM name="isRunning">Initial value of the IsRunning property.</PARAM>
        /// <PARAM name="isSharedSecret">Initial value of the IsSharedSecret property.</PARAM>
        /// <PARAM name="lastStatusIsControlConnection">Initial value of the LastStatusIsControlConnection property.</PARAM>
        /// <PARAM name="remoteControl">Initial value of the RemoteControl property.</PARAM>
        /// <PARAM name="clipboard">Initial value of the Clipboard property.</PARAM>
        /// <PARAM name="fileTransfer">Initial value of the FileTransfer property.</PARAM>
        /// <PARAM name="remotePrinting">Initial value of the RemotePrinting property.</PARAM>
        /// <PARAM name="remoteAdmin">Initial value of the RemoteAdmin property.</PARAM>
        /// <PARAM name="chat">Initial value of the Chat property.</PARAM>
        /// <PARAM name="speaker">Initial value of the Speaker property.</PARAM>
        /// <PARAM name="remoteManagement">Initial value of the RemoteManagement property.</PARAM>
        /// <PARAM name="remoteTerminal">Initial value of the RemoteTerminal property.</PARAM>
        /// <PARAM name="softwareDeployment">Initial value of the SoftwareDeployment property.</PARAM>
        /// <PARAM name="connCount">Initial value of the ConnCount property.</PARAM>
        /// <PARAM name="hostMaxAccess">Initial value of the HostMaxAccess property.</PARAM>
        /// <PARAM name="sessionMaxAccess">Initial value of the SessionMaxAccess property.</PARAM>
        /// <PARAM name="isRec">Initial value of the IsRec property.</PARAM>
        /// <PARAM name="isRev">Initial value of the IsRev property.</PARAM>
        /// <PARAM name="transience">Initial value of the Transience property.</PARAM>
        /// <PARAM name="total">Initial value of the Total property.</PARAM>
        /// <PARAM name="inheritPermissions">Initial value of the InheritPermissions property.</PARAM>
        public static PrxHostByGroup CreatePrxHostByGroup(global::System.Guid hostId, global::System.DateTime lastConnect, global::System.Int64 lastStatus, global::System.DateTime lastUpdate, global::System.String stationName, global::System.String displayName, global::System.String machineName, global::System.String ipAddress, global::System.String lastKnownIpAddress, global::System.String protocol, global::System.String serialNumber, global::System.Int32 hostCRC, global::System.String hostVersion, global::System.Int32 hostCaps, global::System.String loggedInUser, global::System.Boolean isKnownGateway, global::System.Boolean isManaged, global::System.Boolean isRunning, global::System.Boolean isSharedSecret, global::System.Boolean lastStatusIsControlConnection, global::System.Boolean remoteControl, global::System.Boolean clipboard, global::System.Boolean fileTransfer, global::System.Boolean remotePrinting, global::System.Boolean remoteAdmin, global::System.Boolean chat, global::System.Boolean speaker, global::System.Boolean remoteManagement, global::System.Boolean remoteTerminal, global::System.Boolean softwareDeployment, global::System.Int32 connCount, global::System.Int32 hostMaxAccess, global::System.Int32 sessionMaxAccess, global::System.Boolean isRec, global::System.Boolean isRev, global::System.Int32 transience, global::System.Int32 total, global::System.Boolean inheritPermissions)
        {
            // Builds the instance through the public setters rather than the fields, so each
            // argument gets the same null check and change reports as any later write. Only
            // properties marked IsNullable=false are assigned here. HostKey, DNSName, HostPIN,
            // OperatingSystem, MacAddress, GpxFlags, SessionId, TrialExp, ExtensionTags and
            // StartTime keep their default null. Assignments run in parameter order, so if one
            // throws, the caller gets no object back.
            PrxHostByGroup prxHostByGroup = new PrxHostByGroup();
            // Guid, DateTime, numeric and Boolean arguments can never be null, so their
            // assignments cannot fail the null check.
            prxHostByGroup.HostId = hostId;
            prxHostByGroup.LastConnect = lastConnect;
            prxHostByGroup.LastStatus = lastStatus;
            prxHostByGroup.LastUpdate = lastUpdate;
            // StationName is the first string argument. A null here makes SetValidValue throw a
            // ConstraintException after HostId through LastUpdate are already set, and the
            // half-built object is dropped. The same applies to each later non-nullable string:
            // for example, a null protocol fails after nine properties are set. An empty string is
            // accepted, because only null is refused.
            prxHostByGroup.StationName = stationName;
            prxHostByGroup.DisplayName = displayName;
            prxHostByGroup.MachineName = machineName;
            prxHostByGroup.IpAddress = ipAddress;
            prxHostByGroup.LastKnownIpAddress = lastKnownIpAddress;
            prxHostByGroup.Protocol = protocol;
            prxHostByGroup.SerialNumber = serialNumber;
            prxHostByGroup.HostCRC = hostCRC;
            prxHostByGroup.HostVersion = hostVersion;
            prxHostByGroup.HostCaps = hostCaps;
            prxHostByGroup.LoggedInUser = loggedInUser;
            prxHostByGroup.IsKnownGateway = isKnownGateway;
            prxHostByGroup.IsManaged = isManaged;
            prxHostByGroup.IsRunning = isRunning;
            prxHostByGroup.IsSharedSecret = isSharedSecret;
            prxHostByGroup.LastStatusIsControlConnection = lastStatusIsControlConnection;
            prxHostByGroup.RemoteControl = remoteControl;
            prxHostByGroup.Clipboard = clipboard;
            prxHostByGroup.FileTransfer = fileTransfer;
            prxHostByGroup.RemotePrinting = remotePrinting;
            prxHostByGroup.RemoteAdmin = remoteAdmin;
            prxHostByGroup.Chat = chat;
            prxHostByGroup.Speaker = speaker;
            prxHostByGroup.RemoteManagement = remoteManagement;
            prxHostByGroup.RemoteTerminal = remoteTerminal;
            prxHostByGroup.SoftwareDeployment = softwareDeployment;
            prxHostByGroup.ConnCount = connCount;
            prxHostByGroup.HostMaxAccess = hostMaxAccess;
            prxHostByGroup.SessionMaxAccess = sessionMaxAccess;
            prxHostByGroup.IsRec = isRec;
            prxHostByGroup.IsRev = isRev;
            prxHostByGroup.Transience = transience;
            prxHostByGroup.Total = total;
            prxHostByGroup.InheritPermissions = inheritPermissions;
            // At this point every non-nullable property holds the caller's argument. Value types
            // hold it as given, and the strings are guaranteed non-null.
            return prxHostByGroup;
        }
        #endregion
        #region Primitive Properties
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid HostId
        {
            get
            {
                return _HostId;
            }
            set
            {
                // The changing report must come before the field write so the old value is still
                // in place when it is recorded, and the changed report must come after it. The
                // name string must match the property's own name, since that is what listeners and
                // the change tracker receive. If SetValidValue throws, the changing report has
                // already gone out, but the field keeps its old value.
                this.ReportPropertyChanging("HostId");
                // The value-type overload of SetValidValue has no null to reject, so HostId
                // accepts any Guid the caller gives.
                _HostId = StructuralObject.SetValidValue(value, "HostId");
                this.ReportPropertyChanged("HostId");
            }
        }
        /// <summary>
        /// The getter reads this field directly. Assigning the field instead of the property skips
        /// both change reports, so a containing entity would not see the change.
        /// </summary>
        private global::System.Guid _HostId;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime LastConnect
        {
            get
            {
                return _LastConnect;
            }
            set
            {
                this.ReportPropertyChanging("LastConnect");
                // DateTime is a value type, so this setter adds no range check. An instance made
                // with the default constructor and never assigned reads DateTime.MinValue here.
                _LastConnect = StructuralObject.SetValidValue(value, "LastConnect");
                this.ReportPropertyChanged("LastConnect");
            }
        }
        private global::System.DateTime _LastConnect;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 LastStatus
        {
            get
            {
                return _LastStatus;
            }
            set
            {
                this.ReportPropertyChanging("LastStatus");
                // Stored as a 64-bit integer, unlike the Int32 properties below, so it can hold
                // values above Int32.MaxValue (2147483647) without wrapping.
                _LastStatus = StructuralObject.SetValidValue(value, "LastStatus");
                this.ReportPropertyChanged("LastStatus");
            }
        }
        private global::System.Int64 _LastStatus;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime LastUpdate
        {
            get
            {
                return _LastUpdate;
            }
            set
            {
                this.ReportPropertyChanging("LastUpdate");
                // Set independently of LastConnect. Nothing in this class keeps the two dates in
                // any order relative to each other.
                _LastUpdate = StructuralObject.SetValidValue(value, "LastUpdate");
                this.ReportPropertyChanged("LastUpdate");
            }
        }
        private global::System.DateTime _LastUpdate;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String HostKey
        {
            get
            {
                return _HostKey;
            }
            set
            {
                this.ReportPropertyChanging("HostKey");
                // Passing true lets null through, which matches IsNullable=true in this property's
                // attribute. The flag and the attribute must agree, or the setter would refuse
                // nulls the model permits.
                _HostKey = StructuralObject.SetValidValue(value, true, "HostKey");
                this.ReportPropertyChanged("HostKey");
            }
        }
        /// <summary>
        /// Left null by the factory until assigned through the property.
        /// </summary>
        private global::System.String _HostKey;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String StationName
        {
            get
            {
                return _StationName;
            }
            set
            {
                this.ReportPropertyChanging("StationName");
                // Passing false makes SetValidValue throw a ConstraintException on null, and that
                // is the only check. A string of any length, including an empty one, is stored as
                // given.
                _StationName = StructuralObject.SetValidValue(value, false, "StationName");
                this.ReportPropertyChanged("StationName");
            }
        }
        private global::System.String _StationName;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String DisplayName
        {
            get
            {
                return _DisplayName;
            }
            set
            {
                this.ReportPropertyChanging("DisplayName");
                // Same non-null rule as StationName. The two names are stored independently, and
                // nothing here derives one from the other.
                _DisplayName = StructuralObject.SetValidValue(value, false, "DisplayName");
                this.ReportPropertyChanged("DisplayName");
            }
        }
        private global::System.String _DisplayName;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String MachineName
        {
            get
            {
                return _MachineName;
            }
            set
            {
                this.ReportPropertyChanging("MachineName");
                // Refuses null the same way. No format or length check is made here.
                _MachineName = StructuralObject.SetValidValue(value, false, "MachineName");
                this.ReportPropertyChanged("MachineName");
            }
        }
        private global::System.String _MachineName;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String DNSName
        {
            get
            {
                return _DNSName;
            }
            set
            {
                this.ReportPropertyChanging("DNSName");
                // Nullable, so null is stored as given. The factory never sets it, and it stays
                // null until assigned.
                _DNSName = StructuralObject.SetValidValue(value, true, "DNSName");
                this.ReportPropertyChanged("DNSName");
            }
        }
        private global::System.String _DNSName;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String HostPIN
        {
            get
            {
                return _HostPIN;
            }
            set
            {
                this.ReportPropertyChanging("HostPIN");
                // Nullable and skipped by the factory, like DNSName. Null passes the check, and so
                // does any string.
                _HostPIN = StructuralObject.SetValidValue(value, true, "HostPIN");
                this.ReportPropertyChanged("HostPIN");
            }
        }
        private global::System.String _HostPIN;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String IpAddress
        {
            get
            {
                return _IpAddress;
            }
            set
            {
                this.ReportPropertyChanging("IpAddress");
                // Held as text. No address format is checked, so any non-null string is accepted.
                _IpAddress = StructuralObject.SetValidValue(value, false, "IpAddress");
                this.ReportPropertyChanged("IpAddress");
            }
        }
        private global::System.String _IpAddress;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String LastKnownIpAddress
        {
            get
            {
                return _LastKnownIpAddress;
            }
            set
            {
                this.ReportPropertyChanging("LastKnownIpAddress");
                // A separate non-nullable string from IpAddress. Writing one never updates the
                // other.
                _LastKnownIpAddress = StructuralObject.SetValidValue(value, false, "LastKnownIpAddress");
                this.ReportPropertyChanged("LastKnownIpAddress");
            }
        }
        private global::System.String _LastKnownIpAddress;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Protocol
        {
            get
            {
                return _Protocol;
            }
            set
            {
                this.ReportPropertyChanging("Protocol");
                // Refuses null and accepts any other text. No list of allowed values is checked
                // here.
                _Protocol = StructuralObject.SetValidValue(value, false, "Protocol");
                this.ReportPropertyChanged("Protocol");
            }
        }
        private global::System.String _Protocol;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String SerialNumber
        {
            get
            {
                return _SerialNumber;
            }
            set
            {
                this.ReportPropertyChanging("SerialNumber");
                // Non-nullable string. The factory requires it, and an empty string is still
                // accepted.
                _SerialNumber = StructuralObject.SetValidValue(value, false, "SerialNumber");
                this.ReportPropertyChanged("SerialNumber");
            }
        }
        private global::System.String _SerialNumber;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 HostCRC
        {
            get
            {
                return _HostCRC;
            }
            set
            {
                this.ReportPropertyChanging("HostCRC");
                // Int32 with no range check, so any value, negative included, is stored as given.
                _HostCRC = StructuralObject.SetValidValue(value, "HostCRC");
                this.ReportPropertyChanged("HostCRC");
            }
        }
        private global::System.Int32 _HostCRC;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String HostVersion
        {
            get
            {
                return _HostVersion;
            }
            set
            {
                this.ReportPropertyChanging("HostVersion");
                // Stored as a string with only the null check. Nothing here parses or compares it
                // as a version.
                _HostVersion = StructuralObject.SetValidValue(value, false, "HostVersion");
                this.ReportPropertyChanged("HostVersion");
            }
        }
        private global::System.String _HostVersion;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String OperatingSystem
        {
            get
            {
                return _OperatingSystem;
            }
            set
            {
                this.ReportPropertyChanging("OperatingSystem");
                // Nullable string left null by the factory. Null and an empty string are distinct
                // stored states.
                _OperatingSystem = StructuralObject.SetValidValue(value, true, "OperatingSystem");
                this.ReportPropertyChanged("OperatingSystem");
            }
        }
        private global::System.String _OperatingSystem;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String MacAddress
        {
            get
            {
                return _MacAddress;
            }
            set
            {
                this.ReportPropertyChanging("MacAddress");
                // Nullable. The text is kept as given, with no format check.
                _MacAddress = StructuralObject.SetValidValue(value, true, "MacAddress");
                this.ReportPropertyChanged("MacAddress");
            }
        }
        private global::System.String _MacAddress;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 HostCaps
        {
            get
            {
                return _HostCaps;
            }
            set
            {
                this.ReportPropertyChanging("HostCaps");
                // A single Int32 stored unchanged. This setter does not split it into parts, and
                // the separate Boolean properties below are not derived from it here.
                _HostCaps = StructuralObject.SetValidValue(value, "HostCaps");
                this.ReportPropertyChanged("HostCaps");
            }
        }
        private global::System.Int32 _HostCaps;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String LoggedInUser
        {
            get
            {
                return _LoggedInUser;
            }
            set
            {
                this.ReportPropertyChanging("LoggedInUser");
                // Non-nullable string, so a null argument to the factory or to this setter throws.
                // An empty string passes.
                _LoggedInUser = StructuralObject.SetValidValue(value, false, "LoggedInUser");
                this.ReportPropertyChanged("LoggedInUser");
            }
        }
        private global::System.String _LoggedInUser;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> GpxFlags
        {
            get
            {
                return _GpxFlags;
            }
            set
            {
                this.ReportPropertyChanging("GpxFlags");
                // Nullable<int> goes through the nullable overload of SetValidValue, so null is
                // stored as given. Readers must check HasValue before reading Value, which throws
                // InvalidOperationException when the value is null.
                _GpxFlags = StructuralObject.SetValidValue(value, "GpxFlags");
                this.ReportPropertyChanged("GpxFlags");
            }
        }
        private Nullable<global::System.Int32> _GpxFlags;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> SessionId
        {
            get
            {
                return _SessionId;
            }
            set
            {
                this.ReportPropertyChanging("SessionId");
                // Nullable like GpxFlags. Null and 0 are distinct values here, and the factory
                // leaves this property null.
                _SessionId = StructuralObject.SetValidValue(value, "SessionId");
                this.ReportPropertyChanged("SessionId");
            }
        }
        private Nullable<global::System.Int32> _SessionId;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> TrialExp
        {
            get
            {
                return _TrialExp;
            }
            set
            {
                this.ReportPropertyChanging("TrialExp");
                // Nullable Int32, not set by the factory. Any value, negative included, is stored
                // without a range check.
                _TrialExp = StructuralObject.SetValidValue(value, "TrialExp");
                this.ReportPropertyChanged("TrialExp");
            }
        }
        private Nullable<global::System.Int32> _TrialExp;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Byte[] ExtensionTags
        {
            get
            {
                // This is the only getter that goes through StructuralObject.GetValidValue instead
                // of returning the field directly. Changing elements of the returned array, as
                // opposed to assigning a new array through the setter, fires no change report.
                return StructuralObject.GetValidValue(_ExtensionTags);
            }
            set
            {
                this.ReportPropertyChanging("ExtensionTags");
                // Passing true allows a null array. An empty array is a distinct, non-null value
                // and passes as well.
                _ExtensionTags = StructuralObject.SetValidValue(value, true, "ExtensionTags");
                this.ReportPropertyChanged("ExtensionTags");
            }
        }
        private global::System.Byte[] _ExtensionTags;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean IsKnownGateway
        {
            get
            {
                return _IsKnownGateway;
            }
            set
            {
                this.ReportPropertyChanging("IsKnownGateway");
                // The setter does not compare the old value with the new one, so assigning the
                // same Boolean again still fires both change reports.
                _IsKnownGateway = StructuralObject.SetValidValue(value, "IsKnownGateway");
                this.ReportPropertyChanged("IsKnownGateway");
            }
        }
        private global::System.Boolean _IsKnownGateway;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean IsManaged
        {
            get
            {
                return _IsManaged;
            }
            set
            {
                this.ReportPropertyChanging("IsManaged");
                // A Boolean cannot be null, and an instance made with the default constructor
                // reads false until assigned.
                _IsManaged = StructuralObject.SetValidValue(value, "IsManaged");
                this.ReportPropertyChanged("IsManaged");
            }
        }
        private global::System.Boolean _IsManaged;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean IsRunning
        {
            get
            {
                return _IsRunning;
            }
            set
            {
                this.ReportPropertyChanging("IsRunning");
                // Stored as given. This setter does not update or read any other property.
                _IsRunning = StructuralObject.SetValidValue(value, "IsRunning");
                this.ReportPropertyChanged("IsRunning");
            }
        }
        private global::System.Boolean _IsRunning;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean IsSharedSecret
        {
            get
            {
                return _IsSharedSecret;
            }
            set
            {
                this.ReportPropertyChanging("IsSharedSecret");
                // An independent flag. Nothing in this class ties it to HostPIN or HostKey.
                _IsSharedSecret = StructuralObject.SetValidValue(value, "IsSharedSecret");
                this.ReportPropertyChanged("IsSharedSecret");
            }
        }
        private global::System.Boolean _IsSharedSecret;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean LastStatusIsControlConnection
        {
            get
            {
                return _LastStatusIsControlConnection;
            }
            set
            {
                this.ReportPropertyChanging("LastStatusIsControlConnection");
                // A separate Boolean stored next to LastStatus. Setting either one never changes
                // the other.
                _LastStatusIsControlConnection = StructuralObject.SetValidValue(value, "LastStatusIsControlConnection");
                this.ReportPropertyChanged("LastStatusIsControlConnection");
            }
        }
        private global::System.Boolean _LastStatusIsControlConnection;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean RemoteControl
        {
            get
            {
                return _RemoteControl;
            }
            set
            {
                this.ReportPropertyChanging("RemoteControl");
                // RemoteControl through SoftwareDeployment are ten flags, each kept in its own
                // property rather than packed into one integer. The factory assigns them in
                // parameter order.
                _RemoteControl = StructuralObject.SetValidValue(value, "RemoteControl");
                this.ReportPropertyChanged("RemoteControl");
            }
        }
        private global::System.Boolean _RemoteControl;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean Clipboard
        {
            get
            {
                return _Clipboard;
            }
            set
            {
                this.ReportPropertyChanging("Clipboard");
                // Stored independently of RemoteControl. No flag in this group implies another
                // here.
                _Clipboard = StructuralObject.SetValidValue(value, "Clipboard");
                this.ReportPropertyChanged("Clipboard");
            }
        }
        private global::System.Boolean _Clipboard;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean FileTransfer
        {
            get
            {
                return _FileTransfer;
            }
            set
            {
                this.ReportPropertyChanging("FileTransfer");
                // Boolean with no extra rule. Both change reports fire on every assignment.
                _FileTransfer = StructuralObject.SetValidValue(value, "FileTransfer");
                this.ReportPropertyChanged("FileTransfer");
            }
        }
        private global::System.Boolean _FileTransfer;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean RemotePrinting
        {
            get
            {
                return _RemotePrinting;
            }
            set
            {
                this.ReportPropertyChanging("RemotePrinting");
                // Stored as given. The factory requires a value for it, like every other flag in
                // the group.
                _RemotePrinting = StructuralObject.SetValidValue(value, "RemotePrinting");
                this.ReportPropertyChanged("RemotePrinting");
            }
        }
        private global::System.Boolean _RemotePrinting;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean RemoteAdmin
        {
            get
            {
                return _RemoteAdmin;
            }
            set
            {
                this.ReportPropertyChanging("RemoteAdmin");
                // Independent of RemoteManagement and RemoteControl. Each is written only through
                // its own setter.
                _RemoteAdmin = StructuralObject.SetValidValue(value, "RemoteAdmin");
                this.ReportPropertyChanged("RemoteAdmin");
            }
        }
        private global::System.Boolean _RemoteAdmin;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean Chat
        {
            get
            {
                return _Chat;
            }
            set
            {
                this.ReportPropertyChanging("Chat");
                // Plain Boolean. There is no null state, and a default-constructed instance reads
                // false.
                _Chat = StructuralObject.SetValidValue(value, "Chat");
                this.ReportPropertyChanged("Chat");
            }
        }
        private global::System.Boolean _Chat;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean Speaker
        {
            get
            {
                return _Speaker;
            }
            set
            {
                this.ReportPropertyChanging("Speaker");
                // Stored unchanged. No other property is derived from it in this class.
                _Speaker = StructuralObject.SetValidValue(value, "Speaker");
                this.ReportPropertyChanged("Speaker");
            }
        }
        private global::System.Boolean _Speaker;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean RemoteManagement
        {
            get
            {
                return _RemoteManagement;
            }
            set
            {
                this.ReportPropertyChanging("RemoteManagement");
                // Separate from RemoteAdmin. Setting one leaves the other as it was.
                _RemoteManagement = StructuralObject.SetValidValue(value, "RemoteManagement");
                this.ReportPropertyChanged("RemoteManagement");
            }
        }
        private global::System.Boolean _RemoteManagement;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean RemoteTerminal
        {
            get
            {
                return _RemoteTerminal;
            }
            set
            {
                this.ReportPropertyChanging("RemoteTerminal");
                // Boolean stored as given, with both change reports fired around the write.
                _RemoteTerminal = StructuralObject.SetValidValue(value, "RemoteTerminal");
                this.ReportPropertyChanged("RemoteTerminal");
            }
        }
        private global::System.Boolean _RemoteTerminal;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean SoftwareDeployment
        {
            get
            {
                return _SoftwareDeployment;
            }
            set
            {
                this.ReportPropertyChanging("SoftwareDeployment");
                // Last of the ten flags. The factory sets it just before the Int32 counters.
                _SoftwareDeployment = StructuralObject.SetValidValue(value, "SoftwareDeployment");
                this.ReportPropertyChanged("SoftwareDeployment");
            }
        }
        private global::System.Boolean _SoftwareDeployment;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 ConnCount
        {
            get
            {
                return _ConnCount;
            }
            set
            {
                this.ReportPropertyChanging("ConnCount");
                // Int32 with no lower bound here, so a negative count is stored as given. A caller
                // incrementing past Int32.MaxValue in unchecked code would pass -2147483648 to
                // this setter.
                _ConnCount = StructuralObject.SetValidValue(value, "ConnCount");
                this.ReportPropertyChanged("ConnCount");
            }
        }
        private global::System.Int32 _ConnCount;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 HostMaxAccess
        {
            get
            {
                return _HostMaxAccess;
            }
            set
            {
                this.ReportPropertyChanging("HostMaxAccess");
                // No range check. Zero and negative values are accepted like any other Int32.
                _HostMaxAccess = StructuralObject.SetValidValue(value, "HostMaxAccess");
                this.ReportPropertyChanged("HostMaxAccess");
            }
        }
        private global::System.Int32 _HostMaxAccess;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 SessionMaxAccess
        {
            get
            {
                return _SessionMaxAccess;
            }
            set
            {
                this.ReportPropertyChanging("SessionMaxAccess");
                // Nothing here ties SessionMaxAccess to HostMaxAccess. For example, a session
                // value of 5 with a host value of 2 is stored without complaint.
                _SessionMaxAccess = StructuralObject.SetValidValue(value, "SessionMaxAccess");
                this.ReportPropertyChanged("SessionMaxAccess");
            }
        }
        private global::System.Int32 _SessionMaxAccess;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean IsRec
        {
            get
            {
                return _IsRec;
            }
            set
            {
                this.ReportPropertyChanging("IsRec");
                // Boolean stored as given. The factory requires a value for it.
                _IsRec = StructuralObject.SetValidValue(value, "IsRec");
                this.ReportPropertyChanged("IsRec");
            }
        }
        private global::System.Boolean _IsRec;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean IsRev
        {
            get
            {
                return _IsRev;
            }
            set
            {
                this.ReportPropertyChanging("IsRev");
                // Stored independently of IsRec. Writing one leaves the other unchanged.
                _IsRev = StructuralObject.SetValidValue(value, "IsRev");
                this.ReportPropertyChanged("IsRev");
            }
        }
        private global::System.Boolean _IsRev;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 Transience
        {
            get
            {
                return _Transience;
            }
            set
            {
                this.ReportPropertyChanging("Transience");
                // Int32 with no range check, stored exactly as passed.
                _Transience = StructuralObject.SetValidValue(value, "Transience");
                this.ReportPropertyChanged("Transience");
            }
        }
        private global::System.Int32 _Transience;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 Total
        {
            get
            {
                return _Total;
            }
            set
            {
                this.ReportPropertyChanging("Total");
                // Stored as given. Nothing in this class computes it from ConnCount or any other
                // property, so it holds whatever the caller assigns.
                _Total = StructuralObject.SetValidValue(value, "Total");
                this.ReportPropertyChanged("Total");
            }
        }
        private global::System.Int32 _Total;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean InheritPermissions
        {
            get
            {
                return _InheritPermissions;
            }
            set
            {
                this.ReportPropertyChanging("InheritPermissions");
                // Boolean set by the factory as its final argument, after every other non-nullable
                // property.
                _InheritPermissions = StructuralObject.SetValidValue(value, "InheritPermissions");
                this.ReportPropertyChanged("InheritPermissions");
            }
        }
        private global::System.Boolean _InheritPermissions;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> StartTime
        {
            get
            {
                return _StartTime;
            }
            set
            {
                this.ReportPropertyChanging("StartTime");
                // The only nullable date in the class, and the factory never sets it. It starts as
                // null, whereas an unset DateTime such as LastConnect on a default-constructed
                // instance reads DateTime.MinValue.
                _StartTime = StructuralObject.SetValidValue(value, "StartTime");
                this.ReportPropertyChanged("StartTime");
            }
        }
        private Nullable<global::System.DateTime> _StartTime;

        #endregion

    }
}
