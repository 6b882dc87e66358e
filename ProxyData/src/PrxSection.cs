/*
 * Holds a section record as an Entity Framework entity keyed by a Guid. It carries a display name,
 * controller and action names, an active flag, a display order, and an optional parent section id.
 * Each scalar setter surrounds its field write with ReportPropertyChanging and
 * ReportPropertyChanged, so the context's change tracking and property-change events follow
 * assignments. The grids tied to a section are exposed as a collection through the
 * RelationshipManager under FK_Prx_Section_Grid_SectionId. The static factory builds a detached
 * section by sending its arguments through the setters.
 */
using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Data.Objects;

namespace Proxy.Data
{
    /// <summary>
    /// Unlike PrxLanguage and PrxPreference, which use int keys, this entity is keyed by a Guid.
    /// Callers of the factory must supply the key, because nothing in this class generates one.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="Proxy.Data.Model", Name="PrxSection")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class PrxSection : EntityObject
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new PrxSection object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="displayName">Initial value of the DisplayName property.</param>
        /// <param name="controller">Initial value of the Controller property.</param>
        /// <param name="controllerAction">Initial value of the ControllerAction property.</param>
        /// <param name="isActive">Initial value of the IsActive property.</param>
        /// <param name="displaySequence">Initial value of the DisplaySequence property.</param>
        public static PrxSection CreatePrxSection(global::System.Guid id, global::System.String displayName, global::System.String controller, global::System.String controllerAction, global::System.Boolean isActive, global::System.Int32 displaySequence)
        {
            // ParentId is not a factory parameter, so a section created here starts with a null
            // ParentId until it is assigned.
            PrxSection prxSection = new PrxSection();
            prxSection.Id = id;
            prxSection.DisplayName = displayName;
            prxSection.Controller = controller;
            prxSection.ControllerAction = controllerAction;
            prxSection.IsActive = isActive;
            prxSection.DisplaySequence = displaySequence;
            return prxSection;
        }
        #endregion
        #region Primitive Properties
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid Id
        {
            get
            {
                return _Id;
            }
            set
            {
                // Guids are compared by value, so setting the same key again skips notification.
                // Every other setter reports on each assignment.
                if (_Id != value)
                {
                    ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value, "Id");
                    ReportPropertyChanged("Id");
                }
            }
        }
        private global::System.Guid _Id;
        
        /// <summary>
        /// IsNullable=true matches the Nullable&lt;Guid&gt; type, so a null ParentId is a valid
        /// stored value, unlike every other scalar on this entity.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> ParentId
        {
            get
            {
                return _ParentId;
            }
            set
            {
                ReportPropertyChanging("ParentId");
                // The Nullable<Guid> overload of SetValidValue takes no nullability flag. Clearing
                // the parent stores null in the field and still raises both notifications.
                _ParentId = StructuralObject.SetValidValue(value, "ParentId");
                ReportPropertyChanged("ParentId");
            }
        }
        private Nullable<global::System.Guid> _ParentId;
        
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
                ReportPropertyChanging("DisplayName");
                // DisplayName, Controller and ControllerAction all pass false as the nullability
                // flag, so each of them rejects null.
                _DisplayName = StructuralObject.SetValidValue(value, false, "DisplayName");
                ReportPropertyChanged("DisplayName");
            }
        }
        private global::System.String _DisplayName;
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Controller
        {
            get
            {
                return _Controller;
            }
            set
            {
                ReportPropertyChanging("Controller");
                _Controller = StructuralObject.SetValidValue(value, false, "Controller");
                ReportPropertyChanged("Controller");
            }
        }
        private global::System.String _Controller;
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String ControllerAction
        {
            get
            {
                return _ControllerAction;
            }
            set
            {
                ReportPropertyChanging("ControllerAction");
                _ControllerAction = StructuralObject.SetValidValue(value, false, "ControllerAction");
                ReportPropertyChanged("ControllerAction");
            }
        }
        private global::System.String _ControllerAction;
        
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
                ReportPropertyChanging("IsActive");
                _IsActive = StructuralObject.SetValidValue(value, "IsActive");
                ReportPropertyChanged("IsActive");
            }
        }
        private global::System.Boolean _IsActive;
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 DisplaySequence
        {
            get
            {
                return _DisplaySequence;
            }
            set
            {
                // DisplaySequence is stored as given. No range check or uniqueness among sections
                // is applied here, so two sections may share a value.
                ReportPropertyChanging("DisplaySequence");
                _DisplaySequence = StructuralObject.SetValidValue(value, "DisplaySequence");
                ReportPropertyChanged("DisplaySequence");
            }
        }
        private global::System.Int32 _DisplaySequence;
        
        #endregion

        #region Relationships
        
        [EdmRelationshipNavigationPropertyAttribute("Proxy.Data.Model", "FK_Prx_Section_Grid_SectionId", "PrxGrid")]
        [XmlIgnoreAttribute()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        public EntityCollection<PrxGrid> PrxGrid
        {
            get
            {
                // Each call looks up the EntityCollection by the qualified relationship name and
                // the PrxGrid role, and returns it for reading or changing this section's grids.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<PrxGrid>("Proxy.Data.Model.FK_Prx_Section_Grid_SectionId", "PrxGrid");
            }
            set
            {
                // Null assignments are ignored. A non-null collection is passed to
                // InitializeRelatedCollection to serve as this section's grid collection.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<PrxGrid>("Proxy.Data.Model.FK_Prx_Section_Grid_SectionId", "PrxGrid", value);
                }
            }
        }
        
        #endregion

    }
}
