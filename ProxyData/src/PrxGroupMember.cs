/*
 * Represents one membership that links a group to a host, keyed by the pair GroupId and HostId
 * rather than by a single id. The two key setters use the same equality guard as the other
 * entities' keys, while IsActive and both timestamps run the full notify sequence on every
 * assignment. CreatePrxGroupMember takes every scalar as a parameter, so a new member has no unset
 * nullable fields. The group and the host are reached through two separate relationships.
 * PrxHost.PrxGroupMember is the host's collection for the second of these.
 */
using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Proxy.Data
{
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="Proxy.Data.Model", Name="PrxGroupMember")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class PrxGroupMember : EntityObject
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new PrxGroupMember object.
        /// </summary>
        /// <param name="groupId">Initial value of the GroupId property.</param>
        /// <param name="hostId">Initial value of the HostId property.</param>
        /// <param name="isActive">Initial value of the IsActive property.</param>
        /// <param name="dateModified">Initial value of the DateModified property.</param>
        /// <param name="dateCreated">Initial value of the DateCreated property.</param>
        public static PrxGroupMember CreatePrxGroupMember(global::System.Guid groupId, global::System.Guid hostId, global::System.Boolean isActive, global::System.DateTime dateModified, global::System.DateTime dateCreated)
        {
            // All fields start at their defaults: Guid.Empty for both key parts, false for
            // IsActive and DateTime.MinValue for the timestamps.
            PrxGroupMember prxGroupMember = new PrxGroupMember();
            // Guid.Empty for either key part equals the default and is skipped by the guard. A
            // member created with two empty Guids has raised no key notifications at all.
            prxGroupMember.GroupId = groupId;
            prxGroupMember.HostId = hostId;
            prxGroupMember.IsActive = isActive;
            // Both timestamps are taken exactly as passed. Nothing here stamps the current time or
            // checks that DateModified is not earlier than DateCreated.
            prxGroupMember.DateModified = dateModified;
            prxGroupMember.DateCreated = dateCreated;
            return prxGroupMember;
        }
        #endregion
        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid GroupId
        {
            get
            {
                return _GroupId;
            }
            set
            {
                // In this composite key, each part is guarded on its own, so changing only GroupId
                // reports only GroupId and leaves HostId's hooks silent.
                if (_GroupId != value)
                {
                    OnGroupIdChanging(value);
                    ReportPropertyChanging("GroupId");
                    _GroupId = StructuralObject.SetValidValue(value, "GroupId");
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
                // Same guard for the second key part; an unchanged HostId produces no tracker
                // activity.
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
        public global::System.Boolean IsActive
        {
            get
            {
                return _IsActive;
            }
            set
            {
                // IsActive has no guard, so writing the current value again still fires both hooks
                // and both notifications.
                OnIsActiveChanging(value);
                ReportPropertyChanging("IsActive");
                _IsActive = StructuralObject.SetValidValue(value, "IsActive");
                ReportPropertyChanged("IsActive");
                OnIsActiveChanged();
            }
        }
        private global::System.Boolean _IsActive;
        partial void OnIsActiveChanging(global::System.Boolean value);
        partial void OnIsActiveChanged();
        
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
                // For a DateTime, SetValidValue stores the value unchanged, including its Kind; no
                // conversion to a common time zone happens here.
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

        #endregion

        #region Navigation Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("Proxy.Data.Model", "FK_Prx_Group_GroupMem_GroupId", "PrxGroup")]
        public PrxGroup PrxGroup
        {
            get
            {
                // Returns the Value of the group reference, which is null when no group is
                // attached or loaded for this member.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PrxGroup>("Proxy.Data.Model.FK_Prx_Group_GroupMem_GroupId", "PrxGroup").Value;
            }
            // Assigning a group sets this end of FK_Prx_Group_GroupMem_GroupId, and assigning null
            // removes it.
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PrxGroup>("Proxy.Data.Model.FK_Prx_Group_GroupMem_GroupId", "PrxGroup").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<PrxGroup> PrxGroupReference
        {
            get
            {
                // Returns the EntityReference so callers can check IsLoaded or call Load without
                // going through the Value shortcut.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PrxGroup>("Proxy.Data.Model.FK_Prx_Group_GroupMem_GroupId", "PrxGroup");
            }
            set
            {
                // Null is ignored. A non-null reference is handed to InitializeRelatedReference
                // after deserialization.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<PrxGroup>("Proxy.Data.Model.FK_Prx_Group_GroupMem_GroupId", "PrxGroup", value);
                }
            }
        }
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("Proxy.Data.Model", "FK_Prx_Group_GroupMem_HostId", "PrxHost")]
        public PrxHost PrxHost
        {
            get
            {
                // The host reference uses FK_Prx_Group_GroupMem_HostId, the same relationship the
                // host's PrxGroupMember collection reads. It returns null when no host is attached
                // or loaded.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PrxHost>("Proxy.Data.Model.FK_Prx_Group_GroupMem_HostId", "PrxHost").Value;
            }
            // Setting Value re-points the membership at another host object. This setter does not
            // change HostId itself.
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PrxHost>("Proxy.Data.Model.FK_Prx_Group_GroupMem_HostId", "PrxHost").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<PrxHost> PrxHostReference
        {
            get
            {
                // Returns the EntityReference so the caller can load or inspect the host end
                // directly.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PrxHost>("Proxy.Data.Model.FK_Prx_Group_GroupMem_HostId", "PrxHost");
            }
            set
            {
                // Null is skipped, so assigning null here leaves the existing reference in place.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<PrxHost>("Proxy.Data.Model.FK_Prx_Group_GroupMem_HostId", "PrxHost", value);
                }
            }
        }

        #endregion
    }
}
