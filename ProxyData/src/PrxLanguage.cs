/*
 * Maps a language record of the Proxy.Data.Model entity model onto an Entity Framework
 * EntityObject. It holds an integer key, two names, two locale identifiers and a default flag,
 * plus the collection of related PrxEnumLanguage entities. Each scalar setter wraps its field
 * write between ReportPropertyChanging and ReportPropertyChanged, so change tracking and
 * property-change events follow every assignment. The static factory builds a detached instance by
 * passing every argument through those same setters. The navigation property reads and replaces
 * the related collection through the entity's RelationshipManager under the
 * FK_Prx_Lang_EnumLang_LanguageId relationship.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Data.Objects;

namespace Proxy.Data
{
    /// <summary>
    /// The EDM attribute binds this class to the PrxLanguage type in the model namespace.
    /// DataContract with IsReference=true makes the serializer write a shared object once and refer
    /// back to it, so a language and related entities that point back to it can be serialized
    /// without looping.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="Proxy.Data.Model", Name="PrxLanguage")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class PrxLanguage : EntityObject
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new PrxLanguage object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="commonName">Initial value of the CommonName property.</param>
        /// <param name="code">Initial value of the Code property.</param>
        /// <param name="windowsLCID">Initial value of the WindowsLCID property.</param>
        /// <param name="sqlLCID">Initial value of the SqlLCID property.</param>
        /// <param name="isDefault">Initial value of the IsDefault property.</param>
        public static PrxLanguage CreatePrxLanguage(int id, string commonName, string code, int windowsLCID, int sqlLCID, bool isDefault)
        {
            // The factory uses the setters rather than the fields, so each value goes through
            // SetValidValue; for example, a null commonName or code is rejected there before any
            // entity is returned.
            PrxLanguage prxLanguage = new PrxLanguage();
            prxLanguage.Id = id;
            prxLanguage.CommonName = commonName;
            prxLanguage.Code = code;
            prxLanguage.WindowsLCID = windowsLCID;
            prxLanguage.SqlLCID = sqlLCID;
            prxLanguage.IsDefault = isDefault;
            return prxLanguage;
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
                // Only the key setter skips notification when the value is unchanged, so assigning
                // the same Id again raises no change events. The other setters report a change
                // even when the new value equals the old one.
                if (_Id != value)
                {
                    // Changing is reported before the field is written and Changed after it, so
                    // the tracker can record the value before it is replaced.
                    ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value, "Id");
                    ReportPropertyChanged("Id");
                }
            }
        }
        private int _Id;
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String CommonName
        {
            get
            {
                return _CommonName;
            }
            set
            {
                ReportPropertyChanging("CommonName");
                // The false argument marks the string as non-nullable, matching IsNullable=false
                // on the attribute, so null is refused instead of stored.
                _CommonName = StructuralObject.SetValidValue(value, false, "CommonName");
                ReportPropertyChanged("CommonName");
            }
        }
        private global::System.String _CommonName;
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Code
        {
            get
            {
                return _Code;
            }
            set
            {
                ReportPropertyChanging("Code");
                _Code = StructuralObject.SetValidValue(value, false, "Code");
                ReportPropertyChanged("Code");
            }
        }
        private global::System.String _Code;
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 WindowsLCID
        {
            get
            {
                return _WindowsLCID;
            }
            set
            {
                ReportPropertyChanging("WindowsLCID");
                _WindowsLCID = StructuralObject.SetValidValue(value, "WindowsLCID");
                ReportPropertyChanged("WindowsLCID");
            }
        }
        private global::System.Int32 _WindowsLCID;
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 SqlLCID
        {
            get
            {
                return _SqlLCID;
            }
            set
            {
                ReportPropertyChanging("SqlLCID");
                _SqlLCID = StructuralObject.SetValidValue(value, "SqlLCID");
                ReportPropertyChanged("SqlLCID");
            }
        }
        private global::System.Int32 _SqlLCID;
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean IsDefault
        {
            get
            {
                return _IsDefault;
            }
            set
            {
                ReportPropertyChanging("IsDefault");
                _IsDefault = StructuralObject.SetValidValue(value, "IsDefault");
                ReportPropertyChanged("IsDefault");
            }
        }
        private global::System.Boolean _IsDefault;
        
        #endregion

        #region Relationships
        
        [EdmRelationshipNavigationPropertyAttribute("Proxy.Data.Model", "FK_Prx_Lang_EnumLang_LanguageId", "PrxEnumLanguage")]
        [XmlIgnoreAttribute()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        public EntityCollection<PrxEnumLanguage> PrxEnumLanguage
        {
            get
            {
                // The relationship name is qualified with the model namespace, and the second
                // string names the PrxEnumLanguage end; both must match the model's association
                // and role names.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<PrxEnumLanguage>("Proxy.Data.Model.FK_Prx_Lang_EnumLang_LanguageId", "PrxEnumLanguage");
            }
            set
            {
                // A null assignment is ignored and the current collection stays in place. A
                // non-null collection is handed to InitializeRelatedCollection to become this
                // entity's end of the relationship.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<PrxEnumLanguage>("Proxy.Data.Model.FK_Prx_Lang_EnumLang_LanguageId", "PrxEnumLanguage", value);
                }
            }
        }
        
        #endregion

    }
}
