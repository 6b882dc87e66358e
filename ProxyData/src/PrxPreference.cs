/*
 * Represents a stored page-size setting tied to a user name and a grid as an Entity Framework
 * entity in the Proxy.Data.Model namespace. It carries an integer key, creation and modification
 * timestamps, and a single-valued link to a PrxGrid. Scalar setters wrap each field write in
 * ReportPropertyChanging and ReportPropertyChanged so change tracking and property-change events
 * follow every assignment. The related grid is reached two ways over
 * FK_Prx_Grid_Preference_GridId: PrxGrid reads or writes the referenced entity itself, and
 * PrxGridReference exposes the EntityReference object that holds it.
 */
using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Data.Objects;

namespace Proxy.Data
{
    [EdmEntityTypeAttribute(NamespaceName="Proxy.Data.Model", Name="PrxPreference")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class PrxPreference : EntityObject
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new PrxPreference object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="gridId">Initial value of the GridId property.</param>
        /// <param name="userName">Initial value of the UserName property.</param>
        /// <param name="pageSize">Initial value of the PageSize property.</param>
        /// <param name="dateModified">Initial value of the DateModified property.</param>
        /// <param name="dateCreated">Initial value of the DateCreated property.</param>
        public static PrxPreference CreatePrxPreference(int id, global::System.Guid gridId, global::System.String userName, global::System.Int32 pageSize, global::System.DateTime dateModified, global::System.DateTime dateCreated)
        {
            // The factory takes no grid object. A new preference therefore holds the GridId value
            // but no PrxGrid reference until one is assigned or loaded.
            PrxPreference prxPreference = new PrxPreference();
            prxPreference.Id = id;
            prxPreference.GridId = gridId;
            prxPreference.UserName = userName;
            prxPreference.PageSize = pageSize;
            prxPreference.DateModified = dateModified;
            prxPreference.DateCreated = dateCreated;
            return prxPreference;
        }
        #endregion
        #region Primitive Properties
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public int Id
        {
            get
            {
                return _Id;
            }
            set
            {
                // Unchanged key values are filtered here, so reassigning the same Id produces no
                // change notifications. Every other property notifies on each assignment.
                if (_Id != value)
                {
                    ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value, "Id");
                    ReportPropertyChanged("Id");
                }
            }
        }
        private int _Id;
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid GridId
        {
            get
            {
                return _GridId;
            }
            set
            {
                ReportPropertyChanging("GridId");
                // Guid, int and DateTime are value types, so the SetValidValue overloads used for
                // them take no nullability flag and apply no null check.
                _GridId = StructuralObject.SetValidValue(value, "GridId");
                ReportPropertyChanged("GridId");
            }
        }
        private global::System.Guid _GridId;
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                ReportPropertyChanging("UserName");
                // The false flag forbids null, so every preference must carry a user name.
                _UserName = StructuralObject.SetValidValue(value, false, "UserName");
                ReportPropertyChanged("UserName");
            }
        }
        private global::System.String _UserName;
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 PageSize
        {
            get
            {
                return _PageSize;
            }
            set
            {
                ReportPropertyChanging("PageSize");
                _PageSize = StructuralObject.SetValidValue(value, "PageSize");
                ReportPropertyChanged("PageSize");
            }
        }
        private global::System.Int32 _PageSize;
        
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
                ReportPropertyChanging("DateModified");
                // Neither timestamp is filled in automatically here. Callers supply DateModified
                // and DateCreated, and a default DateTime is stored as given.
                _DateModified = StructuralObject.SetValidValue(value, "DateModified");
                ReportPropertyChanged("DateModified");
            }
        }
        private global::System.DateTime _DateModified;
        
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
                ReportPropertyChanging("DateCreated");
                _DateCreated = StructuralObject.SetValidValue(value, "DateCreated");
                ReportPropertyChanged("DateCreated");
            }
        }
        private global::System.DateTime _DateCreated;
        
        #endregion

        #region Relationships
        
        /// <summary>
        /// XmlIgnore and SoapIgnore drop the navigation property from XML and SOAP output, while
        /// DataMember keeps it in data-contract serialization.
        /// </summary>
        [EdmRelationshipNavigationPropertyAttribute("Proxy.Data.Model", "FK_Prx_Grid_Preference_GridId", "PrxGrid")]
        [XmlIgnoreAttribute()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        public PrxGrid PrxGrid
        {
            get
            {
                // Each access looks up the EntityReference by relationship and role name and
                // returns its Value, which is null when no grid is attached or loaded.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PrxGrid>("Proxy.Data.Model.FK_Prx_Grid_Preference_GridId", "PrxGrid").Value;
            }
            // Assigning through Value changes which grid this preference relates to. Assigning
            // null sets Value to null.
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PrxGrid>("Proxy.Data.Model.FK_Prx_Grid_Preference_GridId", "PrxGrid").Value = value;
            }
        }
        /// <summary>
        /// Browsable(false) hides the reference object from designer property lists. Code uses it
        /// to reach the EntityReference, for example to load the grid, rather than the grid itself.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<PrxGrid> PrxGridReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PrxGrid>("Proxy.Data.Model.FK_Prx_Grid_Preference_GridId", "PrxGrid");
            }
            set
            {
                // Only non-null references are initialized; a null assignment leaves the existing
                // reference unchanged.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<PrxGrid>("Proxy.Data.Model.FK_Prx_Grid_Preference_GridId", "PrxGrid", value);
                }
            }
        }
        
        #endregion

    }
}
