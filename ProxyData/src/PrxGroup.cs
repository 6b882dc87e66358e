/*
 * Maps one PrxGroup row to an Entity Framework EntityObject. Every scalar setter reports the
 * change before and after it stores the value, so the object context can track the original value
 * and mark the entity modified. Each setter also passes the value through
 * StructuralObject.SetValidValue, which enforces the nullability declared in the property's EDM
 * attribute. The PrxGroupMember property reaches the group's member rows through the relationship
 * manager, using the FK_Prx_Group_GroupMem_GroupId association declared at assembly level.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Proxy.Data
{
    /// <summary>
    /// A host group (table PrxGroup); its members are PrxGroupMember rows. GroupType holds the
    /// Proxy.Common.Enums.GroupType value.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="Proxy.Data.Model", Name="PrxGroup")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class PrxGroup : EntityObject
    {
        /// <summary>
        /// Fills every non-nullable scalar, so a new group can be added without a required value
        /// missing. Description is nullable and is left null. Nothing is attached to a context or
        /// saved here.
        /// </summary>
        public static PrxGroup CreatePrxGroup(Guid groupId, String name, Int32 ordinal, Int32 groupType, DateTime dateModified, DateTime dateCreated)
        {
            PrxGroup prxGroup = new PrxGroup();
            prxGroup.GroupId = groupId;
            prxGroup.Name = name;
            prxGroup.Ordinal = ordinal;
            prxGroup.GroupType = groupType;
            prxGroup.DateModified = dateModified;
            prxGroup.DateCreated = dateCreated;
            return prxGroup;
        }

        /// <summary>
        /// EntityKeyProperty=true makes GroupId the entity key: the context uses it to tell groups
        /// apart and to match PrxGroupMember rows to this group.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public Guid GroupId
        {
            get
            {
                return _GroupId;
            }
            set
            {
                // Changing has to be reported before the field is written and Changed after it.
                // Without the pair, the context would not see the new value as an update to save.
                ReportPropertyChanging("GroupId");
                _GroupId = StructuralObject.SetValidValue(value, "GroupId");
                ReportPropertyChanged("GroupId");
            }
        }
        private Guid _GroupId;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                ReportPropertyChanging("Name");
                // With isNullable false, SetValidValue rejects null for Name, while Description
                // below passes true and accepts null.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
            }
        }
        private String _Name;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public String Description
        {
            get
            {
                return _Description;
            }
            set
            {
                ReportPropertyChanging("Description");
                _Description = StructuralObject.SetValidValue(value, true, "Description");
                ReportPropertyChanged("Description");
            }
        }
        private String _Description;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public Int32 Ordinal
        {
            get
            {
                return _Ordinal;
            }
            set
            {
                ReportPropertyChanging("Ordinal");
                _Ordinal = StructuralObject.SetValidValue(value, "Ordinal");
                ReportPropertyChanged("Ordinal");
            }
        }
        private Int32 _Ordinal;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public Int32 GroupType
        {
            get
            {
                return _GroupType;
            }
            set
            {
                ReportPropertyChanging("GroupType");
                // GroupType is stored as a plain Int32, and nothing here checks that the number is
                // a defined GroupType value.
                _GroupType = StructuralObject.SetValidValue(value, "GroupType");
                ReportPropertyChanged("GroupType");
            }
        }
        private Int32 _GroupType;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public DateTime DateModified
        {
            get
            {
                return _DateModified;
            }
            set
            {
                ReportPropertyChanging("DateModified");
                _DateModified = StructuralObject.SetValidValue(value, "DateModified");
                ReportPropertyChanged("DateModified");
            }
        }
        private DateTime _DateModified;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public DateTime DateCreated
        {
            get
            {
                return _DateCreated;
            }
            set
            {
                ReportPropertyChanging("DateCreated");
                _DateCreated = StructuralObject.SetValidValue(value, "DateCreated");
                ReportPropertyChanged("DateCreated");
            }
        }
        private DateTime _DateCreated;

        /// <summary>
        /// XmlIgnore and SoapIgnore leave the member collection out of XML and SOAP serialization,
        /// while DataMember keeps it for DataContract serialization, where IsReference=true on the
        /// class lets a group and its members refer back to each other without looping.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("Proxy.Data.Model", "FK_Prx_Group_GroupMem_GroupId", "PrxGroupMember")]
        public EntityCollection<PrxGroupMember> PrxGroupMember
        {
            get
            {
                // The entity keeps no list of its own: each get asks the relationship manager for
                // the association's PrxGroupMember end, named with its full Proxy.Data.Model
                // prefix.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<PrxGroupMember>("Proxy.Data.Model.FK_Prx_Group_GroupMem_GroupId", "PrxGroupMember");
            }
            set
            {
                // Assigning null does nothing; only a non-null collection is handed to
                // InitializeRelatedCollection to become the related collection.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<PrxGroupMember>("Proxy.Data.Model.FK_Prx_Group_GroupMem_GroupId", "PrxGroupMember", value);
                }
            }
        }
    }
}
