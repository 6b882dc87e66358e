/*
 * Maps one column definition of a grid to a change-tracked entity. It has an integer key, a
 * required Guid for its grid, a required name, a width, a sequence number, two boolean flags, a
 * byte type code and an optional expression. Setters follow the same hook, notify, validate,
 * notify, hook order as the other entities. CreatePrxGridColumn drives every required property
 * through them and leaves only ColumnExpression null. PrxGrid and PrxGridReference both use
 * FK_Prx_Grid_GridColumn_GridId, the same relationship the grid's PrxGridColumn collection reads,
 * so both ends describe one relationship.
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
    [EdmEntityTypeAttribute(NamespaceName="Proxy.Data.Model", Name="PrxGridColumn")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class PrxGridColumn : EntityObject
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new PrxGridColumn object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="gridId">Initial value of the GridId property.</param>
        /// <param name="columnName">Initial value of the ColumnName property.</param>
        /// <param name="columnWidth">Initial value of the ColumnWidth property.</param>
        /// <param name="columnSequence">Initial value of the ColumnSequence property.</param>
        /// <param name="reOrderEnable">Initial value of the ReOrderEnable property.</param>
        /// <param name="columnSortable">Initial value of the ColumnSortable property.</param>
        /// <param name="columnType">Initial value of the ColumnType property.</param>
        public static PrxGridColumn CreatePrxGridColumn(global::System.Int32 id, global::System.Guid gridId, global::System.String columnName, global::System.Int32 columnWidth, global::System.Int32 columnSequence, global::System.Boolean reOrderEnable, global::System.Boolean columnSortable, global::System.Byte columnType)
        {
            // A new column starts with _Id at 0, _ColumnName null and every other field at its
            // default before the assignments run.
            PrxGridColumn prxGridColumn = new PrxGridColumn();
            // Passing 0 as id matches the default field, so the key guard skips the setter. For
            // example, CreatePrxGridColumn(0, ...) raises no Id notifications, while an id of 5
            // raises both hooks and both reports.
            prxGridColumn.Id = id;
            prxGridColumn.GridId = gridId;
            // ColumnName is non-nullable, so a null columnName makes SetValidValue throw a
            // ConstraintException here and the factory returns no object. An empty string is
            // accepted.
            prxGridColumn.ColumnName = columnName;
            prxGridColumn.ColumnWidth = columnWidth;
            prxGridColumn.ColumnSequence = columnSequence;
            prxGridColumn.ReOrderEnable = reOrderEnable;
            prxGridColumn.ColumnSortable = columnSortable;
            // Because ColumnType is a byte, the parameter type alone limits callers to values 0
            // through 255.
            prxGridColumn.ColumnType = columnType;
            return prxGridColumn;
        }
        #endregion
        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 Id
        {
            get
            {
                return _Id;
            }
            set
            {
                // The key guard compares integers, so an equal value leaves the entity untouched,
                // including both partial hooks.
                if (_Id != value)
                {
                    OnIdChanging(value);
                    ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value, "Id");
                    ReportPropertyChanged("Id");
                    OnIdChanged();
                }
            }
        }
        private global::System.Int32 _Id;
        partial void OnIdChanging(global::System.Int32 value);
        partial void OnIdChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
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
                OnGridIdChanging(value);
                ReportPropertyChanging("GridId");
                // GridId is stored as given. Nothing in this setter checks that a grid with this
                // Guid exists or updates the PrxGrid navigation property.
                _GridId = StructuralObject.SetValidValue(value, "GridId");
                ReportPropertyChanged("GridId");
                OnGridIdChanged();
            }
        }
        private global::System.Guid _GridId;
        partial void OnGridIdChanging(global::System.Guid value);
        partial void OnGridIdChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String ColumnName
        {
            get
            {
                return _ColumnName;
            }
            set
            {
                OnColumnNameChanging(value);
                ReportPropertyChanging("ColumnName");
                // The false argument marks the column non-nullable, so null raises a
                // ConstraintException before _ColumnName changes. By then OnColumnNameChanging and
                // ReportPropertyChanging have already run, while the changed notification and hook
                // never do.
                _ColumnName = StructuralObject.SetValidValue(value, false, "ColumnName");
                ReportPropertyChanged("ColumnName");
                OnColumnNameChanged();
            }
        }
        private global::System.String _ColumnName;
        partial void OnColumnNameChanging(global::System.String value);
        partial void OnColumnNameChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 ColumnWidth
        {
            get
            {
                return _ColumnWidth;
            }
            set
            {
                OnColumnWidthChanging(value);
                ReportPropertyChanging("ColumnWidth");
                // Any Int32 is accepted here, including zero and negative widths; there is no
                // range check.
                _ColumnWidth = StructuralObject.SetValidValue(value, "ColumnWidth");
                ReportPropertyChanged("ColumnWidth");
                OnColumnWidthChanged();
            }
        }
        private global::System.Int32 _ColumnWidth;
        partial void OnColumnWidthChanging(global::System.Int32 value);
        partial void OnColumnWidthChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 ColumnSequence
        {
            get
            {
                return _ColumnSequence;
            }
            set
            {
                OnColumnSequenceChanging(value);
                ReportPropertyChanging("ColumnSequence");
                // Also unchecked: the setter stores duplicate or gapped sequence numbers across
                // the columns of one grid as given.
                _ColumnSequence = StructuralObject.SetValidValue(value, "ColumnSequence");
                ReportPropertyChanged("ColumnSequence");
                OnColumnSequenceChanged();
            }
        }
        private global::System.Int32 _ColumnSequence;
        partial void OnColumnSequenceChanging(global::System.Int32 value);
        partial void OnColumnSequenceChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean ReOrderEnable
        {
            get
            {
                return _ReOrderEnable;
            }
            set
            {
                OnReOrderEnableChanging(value);
                ReportPropertyChanging("ReOrderEnable");
                // Boolean flags have no guard, so re-assigning the current value still reports a
                // change to the tracker.
                _ReOrderEnable = StructuralObject.SetValidValue(value, "ReOrderEnable");
                ReportPropertyChanged("ReOrderEnable");
                OnReOrderEnableChanged();
            }
        }
        private global::System.Boolean _ReOrderEnable;
        partial void OnReOrderEnableChanging(global::System.Boolean value);
        partial void OnReOrderEnableChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean ColumnSortable
        {
            get
            {
                return _ColumnSortable;
            }
            set
            {
                OnColumnSortableChanging(value);
                ReportPropertyChanging("ColumnSortable");
                _ColumnSortable = StructuralObject.SetValidValue(value, "ColumnSortable");
                ReportPropertyChanged("ColumnSortable");
                OnColumnSortableChanged();
            }
        }
        private global::System.Boolean _ColumnSortable;
        partial void OnColumnSortableChanging(global::System.Boolean value);
        partial void OnColumnSortableChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Byte ColumnType
        {
            get
            {
                return _ColumnType;
            }
            set
            {
                OnColumnTypeChanging(value);
                ReportPropertyChanging("ColumnType");
                // Stored as the raw byte; the setter does not restrict it to any particular set of
                // values.
                _ColumnType = StructuralObject.SetValidValue(value, "ColumnType");
                ReportPropertyChanged("ColumnType");
                OnColumnTypeChanged();
            }
        }
        private global::System.Byte _ColumnType;
        partial void OnColumnTypeChanging(global::System.Byte value);
        partial void OnColumnTypeChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String ColumnExpression
        {
            get
            {
                return _ColumnExpression;
            }
            set
            {
                OnColumnExpressionChanging(value);
                ReportPropertyChanging("ColumnExpression");
                // The true argument allows null, so ColumnExpression is the only string on this
                // entity that can be cleared to null.
                _ColumnExpression = StructuralObject.SetValidValue(value, true, "ColumnExpression");
                ReportPropertyChanged("ColumnExpression");
                OnColumnExpressionChanged();
            }
        }
        private global::System.String _ColumnExpression;
        partial void OnColumnExpressionChanging(global::System.String value);
        partial void OnColumnExpressionChanged();

        #endregion

        #region Navigation Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("Proxy.Data.Model", "FK_Prx_Grid_GridColumn_GridId", "PrxGrid")]
        public PrxGrid PrxGrid
        {
            get
            {
                // Returns null when no grid is attached or loaded for this column.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PrxGrid>("Proxy.Data.Model.FK_Prx_Grid_GridColumn_GridId", "PrxGrid").Value;
            }
            // Assigning a grid sets this end of the relationship, and assigning null removes it.
            // Unlike PrxGridReference's setter, null here has an effect.
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PrxGrid>("Proxy.Data.Model.FK_Prx_Grid_GridColumn_GridId", "PrxGrid").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<PrxGrid> PrxGridReference
        {
            get
            {
                // Returns the EntityReference itself so callers can inspect IsLoaded or call Load;
                // it is hidden from designers by Browsable(false).
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PrxGrid>("Proxy.Data.Model.FK_Prx_Grid_GridColumn_GridId", "PrxGrid");
            }
            set
            {
                // Null is ignored. A non-null reference goes to InitializeRelatedReference to
                // reconnect a deserialized reference to this column.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<PrxGrid>("Proxy.Data.Model.FK_Prx_Grid_GridColumn_GridId", "PrxGrid", value);
                }
            }
        }

        #endregion
    }
}
