using System;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Data.Metadata.Edm;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Proxy.Data
{
    [EdmComplexTypeAttribute(NamespaceName="Proxy.Data.Model", Name="AutoRecordingPermissionView")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class AutoRecordingPermissionView : ComplexObject
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new AutoRecordingPermissionView object.
        /// </summary>
        /// <param name="accountFullName">Initial value of the AccountFullName property.</param>
        /// <param name="accountSid">Initial value of the AccountSid property.</param>
        /// <param name="aceType">Initial value of the AceType property.</param>
        public static AutoRecordingPermissionView CreateAutoRecordingPermissionView(global::System.String accountFullName, global::System.String accountSid, global::System.Int32 aceType)
        {
            AutoRecordingPermissionView autoRecordingPermissionView = new AutoRecordingPermissionView();
            autoRecordingPermissionView.AccountFullName = accountFullName;
            autoRecordingPermissionView.AccountSid = accountSid;
            autoRecordingPermissionView.AceType = aceType;
            return autoRecordingPermissionView;
        }

        #endregion
        #region Primitive Properties
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String AccountFullName
        {
            get
            {
                return _AccountFullName;
            }
            set
            {
                OnAccountFullNameChanging(value);
                ReportPropertyChanging("AccountFullName");
                _AccountFullName = StructuralObject.SetValidValue(value, false, "AccountFullName");
                ReportPropertyChanged("AccountFullName");
                OnAccountFullNameChanged();
            }
        }
        private global::System.String _AccountFullName;
        partial void OnAccountFullNameChanging(global::System.String value);
        partial void OnAccountFullNameChanged();
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String AccountSid
        {
            get
            {
                return _AccountSid;
            }
            set
            {
                OnAccountSidChanging(value);
                ReportPropertyChanging("AccountSid");
                _AccountSid = StructuralObject.SetValidValue(value, false, "AccountSid");
                ReportPropertyChanged("AccountSid");
                OnAccountSidChanged();
            }
        }
        private global::System.String _AccountSid;
        partial void OnAccountSidChanging(global::System.String value);
        partial void OnAccountSidChanged();
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 AceType
        {
            get
            {
                return _AceType;
            }
            set
            {
                OnAceTypeChanging(value);
                ReportPropertyChanging("AceType");
                _AceType = StructuralObject.SetValidValue(value, "AceType");
                ReportPropertyChanged("AceType");
                OnAceTypeChanged();
            }
        }
        private global::System.Int32 _AceType;
        partial void OnAceTypeChanging(global::System.Int32 value);
        partial void OnAceTypeChanged();
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String AutoRecordingPermission
        {
            get
            {
                return _AutoRecordingPermission;
            }
            set
            {
                OnAutoRecordingPermissionChanging(value);
                ReportPropertyChanging("AutoRecordingPermission");
                _AutoRecordingPermission = StructuralObject.SetValidValue(value, true, "AutoRecordingPermission");
                ReportPropertyChanged("AutoRecordingPermission");
                OnAutoRecordingPermissionChanged();
            }
        }
        private global::System.String _AutoRecordingPermission;
        partial void OnAutoRecordingPermissionChanging(global::System.String value);
        partial void OnAutoRecordingPermissionChanged();
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> TotalCount
        {
            get
            {
                return _TotalCount;
            }
            set
            {
                OnTotalCountChanging(value);
                ReportPropertyChanging("TotalCount");
                _TotalCount = StructuralObject.SetValidValue(value, "TotalCount");
                ReportPropertyChanged("TotalCount");
                OnTotalCountChanged();
            }
        }
        private Nullable<global::System.Int32> _TotalCount;
        partial void OnTotalCountChanging(Nullable<global::System.Int32> value);
        partial void OnTotalCountChanged();

        #endregion

    
    }
    
    #region ComplexTypes
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmComplexTypeAttribute(NamespaceName="Proxy.Data.Model", Name="GroupPermissionTextView")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class GroupPermissionTextView : ComplexObject
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new GroupPermissionTextView object.
        /// </summary>
        /// <param name="groupName">Initial value of the GroupName property.</param>
        /// <param name="accountFullName">Initial value of the AccountFullName property.</param>
        /// <param name="accountSid">Initial value of the AccountSid property.</param>
        /// <param name="aceType">Initial value of the AceType property.</param>
        /// <param name="totalCount">Initial value of the TotalCount property.</param>
        public static GroupPermissionTextView CreateGroupPermissionTextView(global::System.String groupName, global::System.String accountFullName, global::System.String accountSid, global::System.Int32 aceType, global::System.Int32 totalCount)
        {
            GroupPermissionTextView groupPermissionTextView = new GroupPermissionTextView();
            groupPermissionTextView.GroupName = groupName;
            groupPermissionTextView.AccountFullName = accountFullName;
            groupPermissionTextView.AccountSid = accountSid;
            groupPermissionTextView.AceType = aceType;
            groupPermissionTextView.TotalCount = totalCount;
            return groupPermissionTextView;
        }

        #endregion
        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String GroupName
        {
            get
            {
                return _GroupName;
            }
            set
            {
                OnGroupNameChanging(value);
                ReportPropertyChanging("GroupName");
                _GroupName = StructuralObject.SetValidValue(value, false, "GroupName");
                ReportPropertyChanged("GroupName");
                OnGroupNameChanged();
            }
        }
        private global::System.String _GroupName;
        partial void OnGroupNameChanging(global::System.String value);
        partial void OnGroupNameChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String AccountFullName
        {
            get
            {
                return _AccountFullName;
            }
            set
            {
                OnAccountFullNameChanging(value);
                ReportPropertyChanging("AccountFullName");
                _AccountFullName = StructuralObject.SetValidValue(value, false, "AccountFullName");
                ReportPropertyChanged("AccountFullName");
                OnAccountFullNameChanged();
            }
        }
        private global::System.String _AccountFullName;
        partial void OnAccountFullNameChanging(global::System.String value);
        partial void OnAccountFullNameChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String AccountSid
        {
            get
            {
                return _AccountSid;
            }
            set
            {
                OnAccountSidChanging(value);
                ReportPropertyChanging("AccountSid");
                _AccountSid = StructuralObject.SetValidValue(value, false, "AccountSid");
                ReportPropertyChanged("AccountSid");
                OnAccountSidChanged();
            }
        }
        private global::System.String _AccountSid;
        partial void OnAccountSidChanging(global::System.String value);
        partial void OnAccountSidChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 AceType
        {
            get
            {
                return _AceType;
            }
            set
            {
                OnAceTypeChanging(value);
                ReportPropertyChanging("AceType");
                _AceType = StructuralObject.SetValidValue(value, "AceType");
                ReportPropertyChanged("AceType");
                OnAceTypeChanged();
            }
        }
        private global::System.Int32 _AceType;
        partial void OnAceTypeChanging(global::System.Int32 value);
        partial void OnAceTypeChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String GroupPermission
        {
            get
            {
                return _GroupPermission;
            }
            set
            {
                OnGroupPermissionChanging(value);
                ReportPropertyChanging("GroupPermission");
                _GroupPermission = StructuralObject.SetValidValue(value, true, "GroupPermission");
                ReportPropertyChanged("GroupPermission");
                OnGroupPermissionChanged();
            }
        }
        private global::System.String _GroupPermission;
        partial void OnGroupPermissionChanging(global::System.String value);
        partial void OnGroupPermissionChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String HostPermission
        {
            get
            {
                return _HostPermission;
            }
            set
            {
                OnHostPermissionChanging(value);
                ReportPropertyChanging("HostPermission");
                _HostPermission = StructuralObject.SetValidValue(value, true, "HostPermission");
                ReportPropertyChanged("HostPermission");
                OnHostPermissionChanged();
            }
        }
        private global::System.String _HostPermission;
        partial void OnHostPermissionChanging(global::System.String value);
        partial void OnHostPermissionChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String SessionPermission
        {
            get
            {
                return _SessionPermission;
            }
            set
            {
                OnSessionPermissionChanging(value);
                ReportPropertyChanging("SessionPermission");
                _SessionPermission = StructuralObject.SetValidValue(value, true, "SessionPermission");
                ReportPropertyChanged("SessionPermission");
                OnSessionPermissionChanged();
            }
        }
        private global::System.String _SessionPermission;
        partial void OnSessionPermissionChanging(global::System.String value);
        partial void OnSessionPermissionChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 TotalCount
        {
            get
            {
                return _TotalCount;
            }
            set
            {
                OnTotalCountChanging(value);
                ReportPropertyChanging("TotalCount");
                _TotalCount = StructuralObject.SetValidValue(value, "TotalCount");
                ReportPropertyChanged("TotalCount");
                OnTotalCountChanged();
            }
        }
        private global::System.Int32 _TotalCount;
        partial void OnTotalCountChanging(global::System.Int32 value);
        partial void OnTotalCountChanged();

        #endregion

    
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmComplexTypeAttribute(NamespaceName="Proxy.Data.Model", Name="HostPermissionTextView")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class HostPermissionTextView : ComplexObject
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new HostPermissionTextView object.
        /// </summary>
        /// <param name="stationName">Initial value of the StationName property.</param>
        /// <param name="accountFullName">Initial value of the AccountFullName property.</param>
        /// <param name="accountSid">Initial value of the AccountSid property.</param>
        /// <param name="aceType">Initial value of the AceType property.</param>
        /// <param name="totalCount">Initial value of the TotalCount property.</param>
        public static HostPermissionTextView CreateHostPermissionTextView(global::System.String stationName, global::System.String accountFullName, global::System.String accountSid, global::System.Int32 aceType, global::System.Int32 totalCount)
        {
            HostPermissionTextView hostPermissionTextView = new HostPermissionTextView();
            hostPermissionTextView.StationName = stationName;
            hostPermissionTextView.AccountFullName = accountFullName;
            hostPermissionTextView.AccountSid = accountSid;
            hostPermissionTextView.AceType = aceType;
            hostPermissionTextView.TotalCount = totalCount;
            return hostPermissionTextView;
        }

        #endregion
        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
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
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String AccountFullName
        {
            get
            {
                return _AccountFullName;
            }
            set
            {
                OnAccountFullNameChanging(value);
                ReportPropertyChanging("AccountFullName");
                _AccountFullName = StructuralObject.SetValidValue(value, false, "AccountFullName");
                ReportPropertyChanged("AccountFullName");
                OnAccountFullNameChanged();
            }
        }
        private global::System.String _AccountFullName;
        partial void OnAccountFullNameChanging(global::System.String value);
        partial void OnAccountFullNameChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String AccountSid
        {
            get
            {
                return _AccountSid;
            }
            set
            {
                OnAccountSidChanging(value);
                ReportPropertyChanging("AccountSid");
                _AccountSid = StructuralObject.SetValidValue(value, false, "AccountSid");
                ReportPropertyChanged("AccountSid");
                OnAccountSidChanged();
            }
        }
        private global::System.String _AccountSid;
        partial void OnAccountSidChanging(global::System.String value);
        partial void OnAccountSidChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 AceType
        {
            get
            {
                return _AceType;
            }
            set
            {
                OnAceTypeChanging(value);
                ReportPropertyChanging("AceType");
                _AceType = StructuralObject.SetValidValue(value, "AceType");
                ReportPropertyChanged("AceType");
                OnAceTypeChanged();
            }
        }
        private global::System.Int32 _AceType;
        partial void OnAceTypeChanging(global::System.Int32 value);
        partial void OnAceTypeChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String HostPermission
        {
            get
            {
                return _HostPermission;
            }
            set
            {
                OnHostPermissionChanging(value);
                ReportPropertyChanging("HostPermission");
                _HostPermission = StructuralObject.SetValidValue(value, true, "HostPermission");
                ReportPropertyChanged("HostPermission");
                OnHostPermissionChanged();
            }
        }
        private global::System.String _HostPermission;
        partial void OnHostPermissionChanging(global::System.String value);
        partial void OnHostPermissionChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String SessionPermission
        {
            get
            {
                return _SessionPermission;
            }
            set
            {
                OnSessionPermissionChanging(value);
                ReportPropertyChanging("SessionPermission");
                _SessionPermission = StructuralObject.SetValidValue(value, true, "SessionPermission");
                ReportPropertyChanged("SessionPermission");
                OnSessionPermissionChanged();
            }
        }
        private global::System.String _SessionPermission;
        partial void OnSessionPermissionChanging(global::System.String value);
        partial void OnSessionPermissionChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 TotalCount
        {
            get
            {
                return _TotalCount;
            }
            set
            {
                OnTotalCountChanging(value);
                ReportPropertyChanging("TotalCount");
                _TotalCount = StructuralObject.SetValidValue(value, "TotalCount");
                ReportPropertyChanged("TotalCount");
                OnTotalCountChanged();
            }
        }
        private global::System.Int32 _TotalCount;
        partial void OnTotalCountChanging(global::System.Int32 value);
        partial void OnTotalCountChanged();

        #endregion

    
    }

    #endregion

    
}
