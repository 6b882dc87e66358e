namespace Proxy.Data
{
    #region Entities
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="Proxy.Data.Model", Name="PrxSession")]
    [global::System.Serializable()]
    public partial class PrxSession : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new PrxSession object.
        /// </summary>
        /// <param name="sessionId">Initial value of the SessionId property.</param>
        /// <param name="gatewayId">Initial value of the GatewayId property.</param>
        /// <param name="hostKey">Initial value of the HostKey property.</param>
        /// <param name="workstationId">Initial value of the WorkstationId property.</param>
        /// <param name="workstationUser">Initial value of the WorkstationUser property.</param>
        /// <param name="recordingFile">Initial value of the RecordingFile property.</param>
        /// <param name="sizeBytes">Initial value of the SizeBytes property.</param>
        /// <param name="startTime">Initial value of the StartTime property.</param>
        /// <param name="duration">Initial value of the Duration property.</param>
        /// <param name="startedBy">Initial value of the StartedBy property.</param>
        /// <param name="fileTypeVersion">Initial value of the FileTypeVersion property.</param>
        /// <param name="extensionTag">Initial value of the ExtensionTag property.</param>
        /// <param name="dateModified">Initial value of the DateModified property.</param>
        /// <param name="dateCreated">Initial value of the DateCreated property.</param>
        public static PrxSession CreatePrxSession(global::System.Guid sessionId, global::System.Guid gatewayId, global::System.String hostKey, global::System.Guid workstationId, global::System.String workstationUser, global::System.String recordingFile, global::System.Int64 sizeBytes, global::System.DateTime startTime, global::System.Decimal duration, global::System.String startedBy, global::System.Int64 fileTypeVersion, global::System.String extensionTag, global::System.DateTime dateModified, global::System.DateTime dateCreated)
        {
            PrxSession prxSession = new PrxSession();
            prxSession.SessionId = sessionId;
            prxSession.GatewayId = gatewayId;
            prxSession.HostKey = hostKey;
            prxSession.WorkstationId = workstationId;
            prxSession.WorkstationUser = workstationUser;
            prxSession.RecordingFile = recordingFile;
            prxSession.SizeBytes = sizeBytes;
            prxSession.StartTime = startTime;
            prxSession.Duration = duration;
            prxSession.StartedBy = startedBy;
            prxSession.FileTypeVersion = fileTypeVersion;
            prxSession.ExtensionTag = extensionTag;
            prxSession.DateModified = dateModified;
            prxSession.DateCreated = dateCreated;
            return prxSession;
        }
        #endregion
        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public global::System.Guid SessionId
        {
            get
            {
                return _SessionId;
            }
            set
            {
                if (_SessionId != value)
                {
                    OnSessionIdChanging(value);
                    ReportPropertyChanging("SessionId");
                    _SessionId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "SessionId");
                    ReportPropertyChanged("SessionId");
                    OnSessionIdChanged();
                }
            }
        }
        private global::System.Guid _SessionId;
        partial void OnSessionIdChanging(global::System.Guid value);
        partial void OnSessionIdChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Guid GatewayId
        {
            get
            {
                return _GatewayId;
            }
            set
            {
                OnGatewayIdChanging(value);
                ReportPropertyChanging("GatewayId");
                _GatewayId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "GatewayId");
                ReportPropertyChanged("GatewayId");
                OnGatewayIdChanged();
            }
        }
        private global::System.Guid _GatewayId;
        partial void OnGatewayIdChanging(global::System.Guid value);
        partial void OnGatewayIdChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String HostKey
        {
            get
            {
                return _HostKey;
            }
            set
            {
                OnHostKeyChanging(value);
                ReportPropertyChanging("HostKey");
                _HostKey = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "HostKey");
                ReportPropertyChanged("HostKey");
                OnHostKeyChanged();
            }
        }
        private global::System.String _HostKey;
        partial void OnHostKeyChanging(global::System.String value);
        partial void OnHostKeyChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Guid WorkstationId
        {
            get
            {
                return _WorkstationId;
            }
            set
            {
                OnWorkstationIdChanging(value);
                ReportPropertyChanging("WorkstationId");
                _WorkstationId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "WorkstationId");
                ReportPropertyChanged("WorkstationId");
                OnWorkstationIdChanged();
            }
        }
        private global::System.Guid _WorkstationId;
        partial void OnWorkstationIdChanging(global::System.Guid value);
        partial void OnWorkstationIdChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String WorkstationUser
        {
            get
            {
                return _WorkstationUser;
            }
            set
            {
                OnWorkstationUserChanging(value);
                ReportPropertyChanging("WorkstationUser");
                _WorkstationUser = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "WorkstationUser");
                ReportPropertyChanged("WorkstationUser");
                OnWorkstationUserChanged();
            }
        }
        private global::System.String _WorkstationUser;
        partial void OnWorkstationUserChanging(global::System.String value);
        partial void OnWorkstationUserChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String RecordingFile
        {
            get
            {
                return _RecordingFile;
            }
            set
            {
                OnRecordingFileChanging(value);
                ReportPropertyChanging("RecordingFile");
                _RecordingFile = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "RecordingFile");
                ReportPropertyChanged("RecordingFile");
                OnRecordingFileChanged();
            }
        }
        private global::System.String _RecordingFile;
        partial void OnRecordingFileChanging(global::System.String value);
        partial void OnRecordingFileChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Int64 SizeBytes
        {
            get
            {
                return _SizeBytes;
            }
            set
            {
                OnSizeBytesChanging(value);
                ReportPropertyChanging("SizeBytes");
                _SizeBytes = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "SizeBytes");
                ReportPropertyChanged("SizeBytes");
                OnSizeBytesChanged();
            }
        }
        private global::System.Int64 _SizeBytes;
        partial void OnSizeBytesChanging(global::System.Int64 value);
        partial void OnSizeBytesChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.DateTime StartTime
        {
            get
            {
                return _StartTime;
            }
            set
            {
                OnStartTimeChanging(value);
                ReportPropertyChanging("StartTime");
                _StartTime = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "StartTime");
                ReportPropertyChanged("StartTime");
                OnStartTimeChanged();
            }
        }
        private global::System.DateTime _StartTime;
        partial void OnStartTimeChanging(global::System.DateTime value);
        partial void OnStartTimeChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Decimal Duration
        {
            get
            {
                return _Duration;
            }
            set
            {
                OnDurationChanging(value);
                ReportPropertyChanging("Duration");
                _Duration = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Duration");
                ReportPropertyChanged("Duration");
                OnDurationChanged();
            }
        }
        private global::System.Decimal _Duration;
        partial void OnDurationChanging(global::System.Decimal value);
        partial void OnDurationChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String StartedBy
        {
            get
            {
                return _StartedBy;
            }
            set
            {
                OnStartedByChanging(value);
                ReportPropertyChanging("StartedBy");
                _StartedBy = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "StartedBy");
                ReportPropertyChanged("StartedBy");
                OnStartedByChanged();
            }
        }
        private global::System.String _StartedBy;
        partial void OnStartedByChanging(global::System.String value);
        partial void OnStartedByChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Int64 FileTypeVersion
        {
            get
            {
                return _FileTypeVersion;
            }
            set
            {
                OnFileTypeVersionChanging(value);
                ReportPropertyChanging("FileTypeVersion");
                _FileTypeVersion = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "FileTypeVersion");
                ReportPropertyChanged("FileTypeVersion");
                OnFileTypeVersionChanged();
            }
        }
        private global::System.Int64 _FileTypeVersion;
        partial void OnFileTypeVersionChanging(global::System.Int64 value);
        partial void OnFileTypeVersionChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String ExtensionTag
        {
            get
            {
                return _ExtensionTag;
            }
            set
            {
                OnExtensionTagChanging(value);
                ReportPropertyChanging("ExtensionTag");
                _ExtensionTag = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "ExtensionTag");
                ReportPropertyChanged("ExtensionTag");
                OnExtensionTagChanged();
            }
        }
        private global::System.String _ExtensionTag;
        partial void OnExtensionTagChanging(global::System.String value);
        partial void OnExtensionTagChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.DateTime DateModified
        {
            get
            {
                return _DateModified;
            }
            set
            {
                OnDateModifiedChanging(value);
                ReportPropertyChanging("DateModified");
                _DateModified = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "DateModified");
                ReportPropertyChanged("DateModified");
                OnDateModifiedChanged();
            }
        }
        private global::System.DateTime _DateModified;
        partial void OnDateModifiedChanging(global::System.DateTime value);
        partial void OnDateModifiedChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.DateTime DateCreated
        {
            get
            {
                return _DateCreated;
            }
            set
            {
                OnDateCreatedChanging(value);
                ReportPropertyChanging("DateCreated");
                _DateCreated = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "DateCreated");
                ReportPropertyChanged("DateCreated");
                OnDateCreatedChanged();
            }
        }
        private global::System.DateTime _DateCreated;
        partial void OnDateCreatedChanging(global::System.DateTime value);
        partial void OnDateCreatedChanged();

        #endregion
    
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="Proxy.Data.Model", Name="PrxUser")]
    [global::System.Serializable()]
    public partial class PrxUser : PrxHost
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new PrxUser object.
        /// </summary>
        /// <param name="hostId">Initial value of the HostId property.</param>
        /// <param name="hostType">Initial value of the HostType property.</param>
        /// <param name="lastConnect">Initial value of the LastConnect property.</param>
        /// <param name="lastStatus">Initial value of the LastStatus property.</param>
        /// <param name="lastUpdate">Initial value of the LastUpdate property.</param>
        /// <param name="dateModified">Initial value of the DateModified property.</param>
        /// <param name="dateCreated">Initial value of the DateCreated property.</param>
        /// <param name="hostHash">Initial value of the HostHash property.</param>
        /// <param name="prxName">Initial value of the PrxName property.</param>
        /// <param name="userName">Initial value of the UserName property.</param>
        public static PrxUser CreatePrxUser(global::System.Guid hostId, global::System.Byte hostType, global::System.DateTime lastConnect, global::System.Byte lastStatus, global::System.DateTime lastUpdate, global::System.DateTime dateModified, global::System.DateTime dateCreated, global::System.Int64 hostHash, global::System.String prxName, global::System.String userName)
        {
            PrxUser prxUser = new PrxUser();
            prxUser.HostId = hostId;
            prxUser.HostType = hostType;
            prxUser.LastConnect = lastConnect;
            prxUser.LastStatus = lastStatus;
            prxUser.LastUpdate = lastUpdate;
            prxUser.DateModified = dateModified;
            prxUser.DateCreated = dateCreated;
            prxUser.HostHash = hostHash;
            prxUser.PrxName = prxName;
            prxUser.UserName = userName;
            return prxUser;
        }
        #endregion
        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String PrxName
        {
            get
            {
                return _PrxName;
            }
            set
            {
                OnPrxNameChanging(value);
                ReportPropertyChanging("PrxName");
                _PrxName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "PrxName");
                ReportPropertyChanged("PrxName");
                OnPrxNameChanged();
            }
        }
        private global::System.String _PrxName;
        partial void OnPrxNameChanging(global::System.String value);
        partial void OnPrxNameChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                OnUserNameChanging(value);
                ReportPropertyChanging("UserName");
                _UserName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "UserName");
                ReportPropertyChanged("UserName");
                OnUserNameChanged();
            }
        }
        private global::System.String _UserName;
        partial void OnUserNameChanging(global::System.String value);
        partial void OnUserNameChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.String UserDomain
        {
            get
            {
                return _UserDomain;
            }
            set
            {
                OnUserDomainChanging(value);
                ReportPropertyChanging("UserDomain");
                _UserDomain = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "UserDomain");
                ReportPropertyChanged("UserDomain");
                OnUserDomainChanged();
            }
        }
        private global::System.String _UserDomain;
        partial void OnUserDomainChanging(global::System.String value);
        partial void OnUserDomainChanged();

        #endregion
    
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="Proxy.Data.Model", Name="PrxUserGroup")]
    [global::System.Serializable()]
    public partial class PrxUserGroup : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new PrxUserGroup object.
        /// </summary>
        /// <param name="userName">Initial value of the UserName property.</param>
        /// <param name="groupId">Initial value of the GroupId property.</param>
        /// <param name="userCategory">Initial value of the UserCategory property.</param>
        public static PrxUserGroup CreatePrxUserGroup(global::System.String userName, global::System.Guid groupId, global::System.Int32 userCategory)
        {
            PrxUserGroup prxUserGroup = new PrxUserGroup();
            prxUserGroup.UserName = userName;
            prxUserGroup.GroupId = groupId;
            prxUserGroup.UserCategory = userCategory;
            return prxUserGroup;
        }
        #endregion
        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public global::System.String UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                if (_UserName != value)
                {
                    OnUserNameChanging(value);
                    ReportPropertyChanging("UserName");
                    _UserName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "UserName");
                    ReportPropertyChanged("UserName");
                    OnUserNameChanged();
                }
            }
        }
        private global::System.String _UserName;
        partial void OnUserNameChanging(global::System.String value);
        partial void OnUserNameChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public global::System.Guid GroupId
        {
            get
            {
                return _GroupId;
            }
            set
            {
                if (_GroupId != value)
                {
                    OnGroupIdChanging(value);
                    ReportPropertyChanging("GroupId");
                    _GroupId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "GroupId");
                    ReportPropertyChanged("GroupId");
                    OnGroupIdChanged();
                }
            }
        }
        private global::System.Guid _GroupId;
        partial void OnGroupIdChanging(global::System.Guid value);
        partial void OnGroupIdChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public global::System.Int32 UserCategory
        {
            get
            {
                return _UserCategory;
            }
            set
            {
                if (_UserCategory != value)
                {
                    OnUserCategoryChanging(value);
                    ReportPropertyChanging("UserCategory");
                    _UserCategory = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "UserCategory");
                    ReportPropertyChanged("UserCategory");
                    OnUserCategoryChanged();
                }
            }
        }
        private global::System.Int32 _UserCategory;
        partial void OnUserCategoryChanging(global::System.Int32 value);
        partial void OnUserCategoryChanged();

        #endregion
    
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="Proxy.Data.Model", Name="PrxUserHost")]
    [global::System.Serializable()]
    public partial class PrxUserHost : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new PrxUserHost object.
        /// </summary>
        /// <param name="userName">Initial value of the UserName property.</param>
        /// <param name="hostId">Initial value of the HostId property.</param>
        /// <param name="userCategory">Initial value of the UserCategory property.</param>
        public static PrxUserHost CreatePrxUserHost(global::System.String userName, global::System.Guid hostId, global::System.Int32 userCategory)
        {
            PrxUserHost prxUserHost = new PrxUserHost();
            prxUserHost.UserName = userName;
            prxUserHost.HostId = hostId;
            prxUserHost.UserCategory = userCategory;
            return prxUserHost;
        }
        #endregion
        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public global::System.String UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                if (_UserName != value)
                {
                    OnUserNameChanging(value);
                    ReportPropertyChanging("UserName");
                    _UserName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "UserName");
                    ReportPropertyChanged("UserName");
                    OnUserNameChanged();
                }
            }
        }
        private global::System.String _UserName;
        partial void OnUserNameChanging(global::System.String value);
        partial void OnUserNameChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public global::System.Guid HostId
        {
            get
            {
                return _HostId;
            }
            set
            {
                if (_HostId != value)
                {
                    OnHostIdChanging(value);
                    ReportPropertyChanging("HostId");
                    _HostId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "HostId");
                    ReportPropertyChanged("HostId");
                    OnHostIdChanged();
                }
            }
        }
        private global::System.Guid _HostId;
        partial void OnHostIdChanging(global::System.Guid value);
        partial void OnHostIdChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public global::System.Int32 UserCategory
        {
            get
            {
                return _UserCategory;
            }
            set
            {
                if (_UserCategory != value)
                {
                    OnUserCategoryChanging(value);
                    ReportPropertyChanging("UserCategory");
                    _UserCategory = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "UserCategory");
                    ReportPropertyChanged("UserCategory");
                    OnUserCategoryChanged();
                }
            }
        }
        private global::System.Int32 _UserCategory;
        partial void OnUserCategoryChanging(global::System.Int32 value);
        partial void OnUserCategoryChanged();

        #endregion
    
    }

    #endregion

    
}
