/*
 * Maps one grid record of the "Proxy.Data.Model" Entity Framework model onto a change-tracked
 * object. Scalar values live in private fields, and related entities live in the base class's
 * relationship manager. Every scalar setter runs in a fixed order: partial changing hook,
 * ReportPropertyChanging, StructuralObject.SetValidValue, field write, ReportPropertyChanged,
 * partial changed hook. This lets the context's change tracker see the old value before it is
 * overwritten and the new one after. CreatePrxGrid fills only the non-nullable columns, through
 * those same setters. The navigation properties reach the grid's columns, its preferences and its
 * owning section, and only DataContract serialization includes them.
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
    [EdmEntityTypeAttribute(NamespaceName="Proxy.Data.Model", Name="PrxGrid")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class PrxGrid : EntityObject
    {
        #region Factory Method
        /// <summary>
        /// Create a new PrxGrid object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="sectionId">Initial value of the SectionId property.</param>
        /// <param name="isSystem">Initial value of the IsSystem property.</param>
        /// <param name="isStatic">Initial value of the IsStatic property.</param>
        /// <param name="isActive">Initial value of the IsActive property.</param>
        /// <param name="isNested">Initial value of the IsNested property.</param>
        public static PrxGrid CreatePrxGrid(global::System.Guid id, global::System.Guid sectionId, global::System.Boolean isSystem, global::System.Boolean isStatic, global::System.Boolean isActive, global::System.Boolean isNested)
        {
            // A fresh instance holds default fields (Guid.Empty and false), so each assignment
            // below runs the full setter sequence. The object is not attached to any context yet,
            // so the tracker calls reach no state entry.
            PrxGrid prxGrid = new PrxGrid();
            // The Id setter skips equal values. Passing Guid.Empty therefore matches the default
            // field and fires neither hooks nor notifications, while any other Guid goes through
            // the whole sequence.
            prxGrid.Id = id;
            prxGrid.SectionId = sectionId;
            prxGrid.IsSystem = isSystem;
            prxGrid.IsStatic = isStatic;
            prxGrid.IsActive = isActive;
            prxGrid.IsNested = isNested;
            // ParentId, HtmlId and HtmlCssClass are not parameters, so the returned grid has all
            // three null until a caller sets them.
            return prxGrid;
        }
        #endregion
        #region Primitive Properties
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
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
                // Id is the entity key. Because of this guard, assigning the current value again
                // reports nothing, so a no-op assignment is never presented to the change tracker
                // as a change to the key.
                if (_Id != value)
                {
                    OnIdChanging(value);
                    // ReportPropertyChanging must run before the field write so the tracker can
                    // capture the original value. ReportPropertyChanged after the write marks the
                    // property modified with the new value; swapping the two would lose the
                    // original.
                    ReportPropertyChanging("Id");
                    // A Guid has nothing for SetValidValue to reject, so the value is stored as
                    // given.
                    _Id = StructuralObject.SetValidValue(value, "Id");
                    ReportPropertyChanged("Id");
                    OnIdChanged();
                }
            }
        }
        /// <summary>
        /// Key backing field; it holds Guid.Empty on a new instance until the setter or the factory
        /// changes it.
        /// </summary>
        private global::System.Guid _Id;
        /// <summary>
        /// Partial hooks: if no other part of this partial class gives them a body, calls to them
        /// have no effect. A body for OnIdChanging sees the incoming value while _Id still holds
        /// the old one.
        /// </summary>
        partial void OnIdChanging(global::System.Guid value);
        partial void OnIdChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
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
                // Unlike Id, ParentId has no equality guard, so assigning the same value again
                // still runs both hooks and both notifications.
                OnParentIdChanging(value);
                ReportPropertyChanging("ParentId");
                // The nullable Guid lets null pass through SetValidValue and be stored as is.
                _ParentId = StructuralObject.SetValidValue(value, "ParentId");
                ReportPropertyChanged("ParentId");
                OnParentIdChanged();
            }
        }
        private Nullable<global::System.Guid> _ParentId;
        partial void OnParentIdChanging(Nullable<global::System.Guid> value);
        partial void OnParentIdChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid SectionId
        {
            get
            {
                return _SectionId;
            }
            set
            {
                // SectionId is required, but this setter only stores the value; it does not check
                // that a matching section exists or touch the PrxSection navigation property.
                OnSectionIdChanging(value);
                ReportPropertyChanging("SectionId");
                _SectionId = StructuralObject.SetValidValue(value, "SectionId");
                ReportPropertyChanged("SectionId");
                OnSectionIdChanged();
            }
        }
        private global::System.Guid _SectionId;
        partial void OnSectionIdChanging(global::System.Guid value);
        partial void OnSectionIdChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String HtmlId
        {
            get
            {
                return _HtmlId;
            }
            set
            {
                OnHtmlIdChanging(value);
                ReportPropertyChanging("HtmlId");
                // The true argument tells SetValidValue the column is nullable, so null is stored
                // instead of raising a ConstraintException. Non-null strings are stored as given,
                // with no length or format check here.
                _HtmlId = StructuralObject.SetValidValue(value, true, "HtmlId");
                ReportPropertyChanged("HtmlId");
                OnHtmlIdChanged();
            }
        }
        private global::System.String _HtmlId;
        partial void OnHtmlIdChanging(global::System.String value);
        partial void OnHtmlIdChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String HtmlCssClass
        {
            get
            {
                return _HtmlCssClass;
            }
            set
            {
                OnHtmlCssClassChanging(value);
                ReportPropertyChanging("HtmlCssClass");
                // Same nullable string handling as HtmlId: null and empty strings are both
                // accepted.
                _HtmlCssClass = StructuralObject.SetValidValue(value, true, "HtmlCssClass");
                ReportPropertyChanged("HtmlCssClass");
                OnHtmlCssClassChanged();
            }
        }
        private global::System.String _HtmlCssClass;
        partial void OnHtmlCssClassChanging(global::System.String value);
        partial void OnHtmlCssClassChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean IsSystem
        {
            get
            {
                return _IsSystem;
            }
            set
            {
                // None of the boolean flags has a guard, so every assignment, even of the current
                // value, runs the complete notification sequence.
                OnIsSystemChanging(value);
                ReportPropertyChanging("IsSystem");
                _IsSystem = StructuralObject.SetValidValue(value, "IsSystem");
                ReportPropertyChanged("IsSystem");
                OnIsSystemChanged();
            }
        }
        private global::System.Boolean _IsSystem;
        partial void OnIsSystemChanging(global::System.Boolean value);
        partial void OnIsSystemChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean IsStatic
        {
            get
            {
                return _IsStatic;
            }
            set
            {
                OnIsStaticChanging(value);
                ReportPropertyChanging("IsStatic");
                _IsStatic = StructuralObject.SetValidValue(value, "IsStatic");
                ReportPropertyChanged("IsStatic");
                OnIsStaticChanged();
            }
        }
        private global::System.Boolean _IsStatic;
        partial void OnIsStaticChanging(global::System.Boolean value);
        partial void OnIsStaticChanged();
        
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
        public global::System.Boolean IsNested
        {
            get
            {
                return _IsNested;
            }
            set
            {
                OnIsNestedChanging(value);
                ReportPropertyChanging("IsNested");
                _IsNested = StructuralObject.SetValidValue(value, "IsNested");
                ReportPropertyChanged("IsNested");
                OnIsNestedChanged();
            }
        }
        private global::System.Boolean _IsNested;
        partial void OnIsNestedChanging(global::System.Boolean value);
        partial void OnIsNestedChanged();

        #endregion

        #region Navigation Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("Proxy.Data.Model", "FK_Prx_Grid_GridColumn_GridId", "PrxGridColumn")]
        public EntityCollection<PrxGridColumn> PrxGridColumn
        {
            get
            {
                // The collection is owned by the relationship manager and found by relationship
                // name and target role. Both strings must match the model's names for this
                // relationship exactly, or the lookup cannot resolve it.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<PrxGridColumn>("Proxy.Data.Model.FK_Prx_Grid_GridColumn_GridId", "PrxGridColumn");
            }
            set
            {
                // A null assignment is ignored, so setting this property to null neither clears
                // nor detaches the columns. A non-null collection is handed to
                // InitializeRelatedCollection, which connects a deserialized collection back to
                // this grid.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<PrxGridColumn>("Proxy.Data.Model.FK_Prx_Grid_GridColumn_GridId", "PrxGridColumn", value);
                }
            }
        }
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("Proxy.Data.Model", "FK_Prx_Grid_Preference_GridId", "PrxPreference")]
        public EntityCollection<PrxPreference> PrxPreference
        {
            get
            {
                // Same lookup pattern as PrxGridColumn, but through the preference relationship;
                // on the grid's side this relationship is a collection.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<PrxPreference>("Proxy.Data.Model.FK_Prx_Grid_Preference_GridId", "PrxPreference");
            }
            set
            {
                // Null is skipped here as well; only a non-null collection is passed on to the
                // relationship manager.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<PrxPreference>("Proxy.Data.Model.FK_Prx_Grid_Preference_GridId", "PrxPreference", value);
                }
            }
        }
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("Proxy.Data.Model", "FK_Prx_Section_Grid_SectionId", "PrxSection")]
        public PrxSection PrxSection
        {
            get
            {
                // Returns the Value of the section reference, which is null when no section is
                // attached or loaded for this grid.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PrxSection>("Proxy.Data.Model.FK_Prx_Section_Grid_SectionId", "PrxSection").Value;
            }
            // Assigning through Value re-points the relationship, and assigning null removes it.
            // This differs from the collection setters above, which ignore null.
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PrxSection>("Proxy.Data.Model.FK_Prx_Section_Grid_SectionId", "PrxSection").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<PrxSection> PrxSectionReference
        {
            get
            {
                // Returns the EntityReference itself, so callers can read IsLoaded or call Load.
                // Browsable(false) keeps it out of designer property grids.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PrxSection>("Proxy.Data.Model.FK_Prx_Section_Grid_SectionId", "PrxSection");
            }
            set
            {
                // Null is skipped. A non-null reference goes to InitializeRelatedReference, which
                // reconnects a reference produced by deserialization.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<PrxSection>("Proxy.Data.Model.FK_Prx_Section_Grid_SectionId", "PrxSection", value);
                }
            }
        }

        #endregion
    }
}
