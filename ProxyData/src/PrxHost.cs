/*
 * Maps a host record onto change-tracked fields. It holds a Guid key, a byte type code, connect
 * and update timestamps, a byte status, a 64-bit hash and an optional service-connect timestamp.
 * KnownType registers PrxWorkstation and PrxUser so DataContract serialization can carry those
 * types where a PrxHost is declared. CreatePrxHost fills every non-nullable property through the
 * setters and leaves LastConnectForServices null. Three collections hang off a host. One holds
 * group memberships, and two hold PrxActiveWsUser items reached through different relationships,
 * one on the host id and one on the user id.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Proxy.Data
{
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="Proxy.Data.Model", Name="PrxHost")]
    [KnownTypeAttribute(typeof(global::Proxy.Data.PrxWorkstation))]
    [KnownTypeAttribute(typeof(global::Proxy.Data.PrxUser))]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class PrxHost : EntityObject
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new PrxHost object.
        /// </summary>
        /// <param name="hostId">Initial value of the HostId property.</param>
        /// <param name="hostType">Initial value of the HostType property.</param>
        /// <param name="lastConnect">Initial value of the LastConnect property.</param>
        /// <param name="lastStatus">Initial value of the LastStatus property.</param>
        /// <param name="lastUpdate">Initial value of the LastUpdate property.</param>
        /// <param name="dateModified">Initial value of the DateModified property.</param>
        /// <param name="dateCreated">Initial value of the DateCreated property.</param>
        /// <param name="hostHash">Initial value of the HostHash property.</param>
        public static PrxHost CreatePrxHost(global::System.Guid hostId, global::System.Byte hostType, global::System.DateTime lastConnect, global::System.Byte lastStatus, global::System.DateTime lastUpdate, global::System.DateTime dateModified, global::System.DateTime dateCreated, global::System.Int64 hostHash)
        {
            // A new host starts with Guid.Empty, zero bytes, DateTime.MinValue timestamps and a
            // zero hash before the assignments below overwrite them.
            PrxHost prxHost = new PrxHost();
            // The key guard means hostId equal to Guid.Empty changes nothing and fires no Id
            // hooks. Any other Guid runs the full sequence.
            prxHost.HostId = hostId;
            prxHost.HostType = hostType;
            // The three timestamps and the status are stored exactly as passed; the factory
            // derives none of them from the current time.
            prxHost.LastConnect = lastConnect;
            prxHost.LastStatus = lastStatus;
            prxHost.LastUpdate = lastUpdate;
            prxHost.DateModified = dateModified;
            prxHost.DateCreated = dateCreated;
            // The hash is taken from the caller as is; CreatePrxHost does not compute it from any
            // other argument.
            prxHost.HostHash = hostHash;
            return prxHost;
        }
        #endregion
        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid HostId
        {
            get
            {
                return _HostId;
            }
            set
            {
                // HostId is the entity key, so an equal value is skipped before any hook or
                // tracker call runs.
                if (_HostId != value)
                {
                    OnHostIdChanging(value);
                    ReportPropertyChanging("HostId");
                    _HostId = StructuralObject.SetValidValue(value, "HostId");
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
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Byte HostType
        {
            get
            {
                return _HostType;
            }
            set
            {
                OnHostTypeChanging(value);
                ReportPropertyChanging("HostType");
                // The type code is stored as a raw byte (0 to 255), with no check against a set of
                // allowed values.
                _HostType = StructuralObject.SetValidValue(value, "HostType");
                ReportPropertyChanged("HostType");
                OnHostTypeChanged();
            }
        }
        private global::System.Byte _HostType;
        partial void OnHostTypeChanging(global::System.Byte value);
        partial void OnHostTypeChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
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
                OnLastConnectChanging(value);
                ReportPropertyChanging("LastConnect");
                // DateTime values pass through SetValidValue unchanged. LastConnect has no guard,
                // so re-writing the same time still marks the property as changed.
                _LastConnect = StructuralObject.SetValidValue(value, "LastConnect");
                ReportPropertyChanged("LastConnect");
                OnLastConnectChanged();
            }
        }
        private global::System.DateTime _LastConnect;
        partial void OnLastConnectChanging(global::System.DateTime value);
        partial void OnLastConnectChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Byte LastStatus
        {
            get
            {
                return _LastStatus;
            }
            set
            {
                OnLastStatusChanging(value);
                ReportPropertyChanging("LastStatus");
                // The status is another unvalidated byte; any value from 0 to 255 is accepted.
                _LastStatus = StructuralObject.SetValidValue(value, "LastStatus");
                ReportPropertyChanged("LastStatus");
                OnLastStatusChanged();
            }
        }
        private global::System.Byte _LastStatus;
        partial void OnLastStatusChanging(global::System.Byte value);
        partial void OnLastStatusChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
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
                OnLastUpdateChanging(value);
                ReportPropertyChanging("LastUpdate");
                // LastUpdate is required like LastConnect, but the setter enforces no ordering
                // between the two timestamps.
                _LastUpdate = StructuralObject.SetValidValue(value, "LastUpdate");
                ReportPropertyChanged("LastUpdate");
                OnLastUpdateChanged();
            }
        }
        private global::System.DateTime _LastUpdate;
        partial void OnLastUpdateChanging(global::System.DateTime value);
        partial void OnLastUpdateChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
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
                // Like every scalar here, DateModified is set only when a caller assigns it. This
                // setter does not refresh it when other properties change.
                _DateModified = StructuralObject.SetValidValue(value, "DateModified");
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
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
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
                _DateCreated = StructuralObject.SetValidValue(value, "DateCreated");
                ReportPropertyChanged("DateCreated");
                OnDateCreatedChanged();
            }
        }
        private global::System.DateTime _DateCreated;
        partial void OnDateCreatedChanging(global::System.DateTime value);
        partial void OnDateCreatedChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 HostHash
        {
            get
            {
                return _HostHash;
            }
            set
            {
                OnHostHashChanging(value);
                ReportPropertyChanging("HostHash");
                // HostHash is a plain Int64. The setter stores whatever value it is given and
                // computes nothing from the other fields.
                _HostHash = StructuralObject.SetValidValue(value, "HostHash");
                ReportPropertyChanged("HostHash");
                OnHostHashChanged();
            }
        }
        private global::System.Int64 _HostHash;
        partial void OnHostHashChanging(global::System.Int64 value);
        partial void OnHostHashChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> LastConnectForServices
        {
            get
            {
                return _LastConnectForServices;
            }
            set
            {
                OnLastConnectForServicesChanging(value);
                ReportPropertyChanging("LastConnectForServices");
                // This is the only nullable scalar on the host, so null passes through and is
                // stored as is.
                _LastConnectForServices = StructuralObject.SetValidValue(value, "LastConnectForServices");
                ReportPropertyChanged("LastConnectForServices");
                OnLastConnectForServicesChanged();
            }
        }
        private Nullable<global::System.DateTime> _LastConnectForServices;
        partial void OnLastConnectForServicesChanging(Nullable<global::System.DateTime> value);
        partial void OnLastConnectForServicesChanged();

        #endregion

        #region Navigation Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("Proxy.Data.Model", "FK_Prx_Host_AWksUser_HostId", "PrxActiveWsUser")]
        public EntityCollection<PrxActiveWsUser> PrxActiveWsUser
        {
            get
            {
                // Collection reached through FK_Prx_Host_AWksUser_HostId, one of the two
                // relationships that link a host to PrxActiveWsUser items.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<PrxActiveWsUser>("Proxy.Data.Model.FK_Prx_Host_AWksUser_HostId", "PrxActiveWsUser");
            }
            set
            {
                // Null assignments are ignored, so the existing collection cannot be replaced with
                // null. A non-null collection is connected through InitializeRelatedCollection.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<PrxActiveWsUser>("Proxy.Data.Model.FK_Prx_Host_AWksUser_HostId", "PrxActiveWsUser", value);
                }
            }
        }
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("Proxy.Data.Model", "FK_Prx_Host_AWksUser_UserId", "PrxActiveWsUser")]
        public EntityCollection<PrxActiveWsUser> PrxActiveWsUser1
        {
            get
            {
                // Same item type as PrxActiveWsUser, but through FK_Prx_Host_AWksUser_UserId. The
                // two collections are tracked separately, so an item reached through one need not
                // appear in the other.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<PrxActiveWsUser>("Proxy.Data.Model.FK_Prx_Host_AWksUser_UserId", "PrxActiveWsUser");
            }
            set
            {
                // Same null handling as the first PrxActiveWsUser setter, applied to the second
                // relationship.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<PrxActiveWsUser>("Proxy.Data.Model.FK_Prx_Host_AWksUser_UserId", "PrxActiveWsUser", value);
                }
            }
        }
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("Proxy.Data.Model", "FK_Prx_Group_GroupMem_HostId", "PrxGroupMember")]
        public EntityCollection<PrxGroupMember> PrxGroupMember
        {
            get
            {
                // The memberships come from FK_Prx_Group_GroupMem_HostId, the same relationship
                // whose other end is PrxGroupMember.PrxHost.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<PrxGroupMember>("Proxy.Data.Model.FK_Prx_Group_GroupMem_HostId", "PrxGroupMember");
            }
            set
            {
                // Null is skipped. A non-null collection is handed to InitializeRelatedCollection,
                // which attaches deserialized memberships back to this host.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<PrxGroupMember>("Proxy.Data.Model.FK_Prx_Group_GroupMem_HostId", "PrxGroupMember", value);
                }
            }
        }

        #endregion
    }
}
