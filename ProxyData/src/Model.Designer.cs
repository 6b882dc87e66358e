#pragma warning disable 1591

namespace Proxy.Data
{
    #region Entities
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="Proxy.Data.Model", Name="PrxActiveWsUser")]
    [global::System.Serializable()]
    public partial class PrxActiveWsUser : global::System.Data.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new PrxActiveWsUser object.
        /// </summary>
        /// <param name="hostId">Initial value of the HostId property.</param>
        /// <param name="userId">Initial value of the UserId property.</param>
        /// <param name="lastConnect">Initial value of the LastConnect property.</param>
        public static PrxActiveWsUser CreatePrxActiveWsUser(global::System.Guid hostId, global::System.Guid userId, global::System.DateTime lastConnect)
        {
            PrxActiveWsUser prxActiveWsUser = new PrxActiveWsUser();
            prxActiveWsUser.HostId = hostId;
            prxActiveWsUser.UserId = userId;
            prxActiveWsUser.LastConnect = lastConnect;
            return prxActiveWsUser;
        }
    
        private global::System.Guid _HostId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public global::System.Guid HostId
        {
            get
            {
                return this._HostId;
            }
            set
            {
                if (this._HostId != value)
                {
                    this.OnHostIdChanging(value);
                    this.ReportPropertyChanging("HostId");
                    this._HostId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "HostId");
                    this.ReportPropertyChanged("HostId");
                    this.OnHostIdChanged();
                }
            }
        }
        partial void OnHostIdChanging(global::System.Guid value);
        partial void OnHostIdChanged();
    
        private global::System.Guid _UserId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public global::System.Guid UserId
        {
            get
            {
                return this._UserId;
            }
            set
            {
                if (this._UserId != value)
                {
                    this.OnUserIdChanging(value);
                    this.ReportPropertyChanging("UserId");
                    this._UserId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "UserId");
                    this.ReportPropertyChanged("UserId");
                    this.OnUserIdChanged();
                }
            }
        }
        partial void OnUserIdChanging(global::System.Guid value);
        partial void OnUserIdChanged();
    
        private global::System.DateTime _LastConnect;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.DateTime LastConnect
        {
            get
            {
                return this._LastConnect;
            }
            set
            {
                this.OnLastConnectChanging(value);
                this.ReportPropertyChanging("LastConnect");
                this._LastConnect = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "LastConnect");
                this.ReportPropertyChanged("LastConnect");
                this.OnLastConnectChanged();
            }
        }
        partial void OnLastConnectChanging(global::System.DateTime value);
        partial void OnLastConnectChanged();

        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("Proxy.Data.Model", "FK_Prx_Host_AWksUser_HostId", "PrxHost")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public PrxHost PrxHost
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PrxHost>("Proxy.Data.Model.FK_Prx_Host_AWksUser_HostId", "PrxHost").Value;
            }
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PrxHost>("Proxy.Data.Model.FK_Prx_Host_AWksUser_HostId", "PrxHost").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.ComponentModel.Browsable(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityReference<PrxHost> PrxHostReference
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PrxHost>("Proxy.Data.Model.FK_Prx_Host_AWksUser_HostId", "PrxHost");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<PrxHost>("Proxy.Data.Model.FK_Prx_Host_AWksUser_HostId", "PrxHost", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("Proxy.Data.Model", "FK_Prx_Host_AWksUser_UserId", "PrxHost")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public PrxHost PrxHost1
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PrxHost>("Proxy.Data.Model.FK_Prx_Host_AWksUser_UserId", "PrxHost").Value;
            }
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PrxHost>("Proxy.Data.Model.FK_Prx_Host_AWksUser_UserId", "PrxHost").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.ComponentModel.Browsable(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityReference<PrxHost> PrxHost1Reference
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PrxHost>("Proxy.Data.Model.FK_Prx_Host_AWksUser_UserId", "PrxHost");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<PrxHost>("Proxy.Data.Model.FK_Prx_Host_AWksUser_UserId", "PrxHost", value);
                }
            }
        }

        #endregion
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="Proxy.Data.Model", Name="PrxEnum")]
    [global::System.Serializable()]
    public partial class PrxEnum : global::System.Data.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new PrxEnum object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="enumType">Initial value of the EnumType property.</param>
        /// <param name="enumName">Initial value of the EnumName property.</param>
        /// <param name="enumKey">Initial value of the EnumKey property.</param>
        public static PrxEnum CreatePrxEnum(global::System.Int32 id, global::System.Int32 enumType, global::System.String enumName, global::System.Byte enumKey)
        {
            PrxEnum prxEnum = new PrxEnum();
            prxEnum.Id = id;
            prxEnum.EnumType = enumType;
            prxEnum.EnumName = enumName;
            prxEnum.EnumKey = enumKey;
            return prxEnum;
        }
    
        private global::System.Int32 _Id;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public global::System.Int32 Id
        {
            get
            {
                return this._Id;
            }
            set
            {
                if (this._Id != value)
                {
                    this.OnIdChanging(value);
                    this.ReportPropertyChanging("Id");
                    this._Id = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Id");
                    this.ReportPropertyChanged("Id");
                    this.OnIdChanged();
                }
            }
        }
        partial void OnIdChanging(global::System.Int32 value);
        partial void OnIdChanged();
    
        private global::System.Int32 _EnumType;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Int32 EnumType
        {
            get
            {
                return this._EnumType;
            }
            set
            {
                this.OnEnumTypeChanging(value);
                this.ReportPropertyChanging("EnumType");
                this._EnumType = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "EnumType");
                this.ReportPropertyChanged("EnumType");
                this.OnEnumTypeChanged();
            }
        }
        partial void OnEnumTypeChanging(global::System.Int32 value);
        partial void OnEnumTypeChanged();
    
        private global::System.String _EnumName;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String EnumName
        {
            get
            {
                return this._EnumName;
            }
            set
            {
                this.OnEnumNameChanging(value);
                this.ReportPropertyChanging("EnumName");
                this._EnumName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "EnumName");
                this.ReportPropertyChanged("EnumName");
                this.OnEnumNameChanged();
            }
        }
        partial void OnEnumNameChanging(global::System.String value);
        partial void OnEnumNameChanged();
    
        private global::System.Byte _EnumKey;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Byte EnumKey
        {
            get
            {
                return this._EnumKey;
            }
            set
            {
                this.OnEnumKeyChanging(value);
                this.ReportPropertyChanging("EnumKey");
                this._EnumKey = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "EnumKey");
                this.ReportPropertyChanged("EnumKey");
                this.OnEnumKeyChanged();
            }
        }
        partial void OnEnumKeyChanging(global::System.Byte value);
        partial void OnEnumKeyChanged();

        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("Proxy.Data.Model", "FK_Prx_Enum_EnumLang_EnumId", "PrxEnumLanguage")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityCollection<PrxEnumLanguage> PrxEnumLanguage
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<PrxEnumLanguage>("Proxy.Data.Model.FK_Prx_Enum_EnumLang_EnumId", "PrxEnumLanguage");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<PrxEnumLanguage>("Proxy.Data.Model.FK_Prx_Enum_EnumLang_EnumId", "PrxEnumLanguage", value);
                }
            }
        }

        #endregion
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="Proxy.Data.Model", Name="PrxEnumLanguage")]
    [global::System.Serializable()]
    public partial class PrxEnumLanguage : global::System.Data.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new PrxEnumLanguage object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="enumId">Initial value of the EnumId property.</param>
        /// <param name="languageId">Initial value of the LanguageId property.</param>
        /// <param name="enumValue">Initial value of the EnumValue property.</param>
        /// <param name="enumText">Initial value of the EnumText property.</param>
        public static PrxEnumLanguage CreatePrxEnumLanguage(global::System.Int32 id, global::System.Int32 enumId, global::System.Int32 languageId, global::System.String enumValue, global::System.String enumText)
        {
            PrxEnumLanguage prxEnumLanguage = new PrxEnumLanguage();
            prxEnumLanguage.Id = id;
            prxEnumLanguage.EnumId = enumId;
            prxEnumLanguage.LanguageId = languageId;
            prxEnumLanguage.EnumValue = enumValue;
            prxEnumLanguage.EnumText = enumText;
            return prxEnumLanguage;
        }
    
        private global::System.Int32 _Id;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public global::System.Int32 Id
        {
            get
            {
                return this._Id;
            }
            set
            {
                if (this._Id != value)
                {
                    this.OnIdChanging(value);
                    this.ReportPropertyChanging("Id");
                    this._Id = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Id");
                    this.ReportPropertyChanged("Id");
                    this.OnIdChanged();
                }
            }
        }
        partial void OnIdChanging(global::System.Int32 value);
        partial void OnIdChanged();
    
        private global::System.Int32 _EnumId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Int32 EnumId
        {
            get
            {
                return this._EnumId;
            }
            set
            {
                this.OnEnumIdChanging(value);
                this.ReportPropertyChanging("EnumId");
                this._EnumId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "EnumId");
                this.ReportPropertyChanged("EnumId");
                this.OnEnumIdChanged();
            }
        }
        partial void OnEnumIdChanging(global::System.Int32 value);
        partial void OnEnumIdChanged();
    
        private global::System.Int32 _LanguageId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Int32 LanguageId
        {
            get
            {
                return this._LanguageId;
            }
            set
            {
                this.OnLanguageIdChanging(value);
                this.ReportPropertyChanging("LanguageId");
                this._LanguageId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "LanguageId");
                this.ReportPropertyChanged("LanguageId");
                this.OnLanguageIdChanged();
            }
        }
        partial void OnLanguageIdChanging(global::System.Int32 value);
        partial void OnLanguageIdChanged();
    
        private global::System.String _EnumValue;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String EnumValue
        {
            get
            {
                return this._EnumValue;
            }
            set
            {
                this.OnEnumValueChanging(value);
                this.ReportPropertyChanging("EnumValue");
                this._EnumValue = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "EnumValue");
                this.ReportPropertyChanged("EnumValue");
                this.OnEnumValueChanged();
            }
        }
        partial void OnEnumValueChanging(global::System.String value);
        partial void OnEnumValueChanged();
    
        private global::System.String _EnumText;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String EnumText
        {
            get
            {
                return this._EnumText;
            }
            set
            {
                this.OnEnumTextChanging(value);
                this.ReportPropertyChanging("EnumText");
                this._EnumText = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "EnumText");
                this.ReportPropertyChanged("EnumText");
                this.OnEnumTextChanged();
            }
        }
        partial void OnEnumTextChanging(global::System.String value);
        partial void OnEnumTextChanged();

        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("Proxy.Data.Model", "FK_Prx_Enum_EnumLang_EnumId", "PrxEnum")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public PrxEnum PrxEnum
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PrxEnum>("Proxy.Data.Model.FK_Prx_Enum_EnumLang_EnumId", "PrxEnum").Value;
            }
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PrxEnum>("Proxy.Data.Model.FK_Prx_Enum_EnumLang_EnumId", "PrxEnum").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.ComponentModel.Browsable(false)]
        public global::System.Data.Objects.DataClasses.EntityReference<PrxEnum> PrxEnumReference
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PrxEnum>("Proxy.Data.Model.FK_Prx_Enum_EnumLang_EnumId", "PrxEnum");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<PrxEnum>("Proxy.Data.Model.FK_Prx_Enum_EnumLang_EnumId", "PrxEnum", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("Proxy.Data.Model", "FK_Prx_Lang_EnumLang_LanguageId", "PrxLanguage")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public PrxLanguage PrxLanguage
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PrxLanguage>("Proxy.Data.Model.FK_Prx_Lang_EnumLang_LanguageId", "PrxLanguage").Value;
            }
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PrxLanguage>("Proxy.Data.Model.FK_Prx_Lang_EnumLang_LanguageId", "PrxLanguage").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.ComponentModel.Browsable(false)]
        public global::System.Data.Objects.DataClasses.EntityReference<PrxLanguage> PrxLanguageReference
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PrxLanguage>("Proxy.Data.Model.FK_Prx_Lang_EnumLang_LanguageId", "PrxLanguage");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<PrxLanguage>("Proxy.Data.Model.FK_Prx_Lang_EnumLang_LanguageId", "PrxLanguage", value);
                }
            }
        }

        #endregion
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="Proxy.Data.Model", Name="PrxGateway")]
    [global::System.Serializable()]
    public partial class PrxGateway : global::System.Data.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new PrxGateway object.
        /// </summary>
        /// <param name="workstationId">Initial value of the WorkstationId property.</param>
        /// <param name="displayName">Initial value of the DisplayName property.</param>
        /// <param name="ipAddress">Initial value of the IpAddress property.</param>
        /// <param name="protocol">Initial value of the Protocol property.</param>
        /// <param name="runAs">Initial value of the RunAs property.</param>
        /// <param name="gatewayVersion">Initial value of the GatewayVersion property.</param>
        /// <param name="dateModified">Initial value of the DateModified property.</param>
        /// <param name="dateCreated">Initial value of the DateCreated property.</param>
        public static PrxGateway CreatePrxGateway(global::System.Guid workstationId, global::System.String displayName, global::System.String ipAddress, global::System.String protocol, global::System.String runAs, global::System.String gatewayVersion, global::System.DateTime dateModified, global::System.DateTime dateCreated)
        {
            PrxGateway prxGateway = new PrxGateway();
            prxGateway.WorkstationId = workstationId;
            prxGateway.DisplayName = displayName;
            prxGateway.IpAddress = ipAddress;
            prxGateway.Protocol = protocol;
            prxGateway.RunAs = runAs;
            prxGateway.GatewayVersion = gatewayVersion;
            prxGateway.DateModified = dateModified;
            prxGateway.DateCreated = dateCreated;
            return prxGateway;
        }
    
        private global::System.Guid _WorkstationId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public global::System.Guid WorkstationId
        {
            get
            {
                return this._WorkstationId;
            }
            set
            {
                if (this._WorkstationId != value)
                {
                    this.OnWorkstationIdChanging(value);
                    this.ReportPropertyChanging("WorkstationId");
                    this._WorkstationId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "WorkstationId");
                    this.ReportPropertyChanged("WorkstationId");
                    this.OnWorkstationIdChanged();
                }
            }
        }
        partial void OnWorkstationIdChanging(global::System.Guid value);
        partial void OnWorkstationIdChanged();
    
        private global::System.String _DisplayName;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String DisplayName
        {
            get
            {
                return this._DisplayName;
            }
            set
            {
                this.OnDisplayNameChanging(value);
                this.ReportPropertyChanging("DisplayName");
                this._DisplayName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "DisplayName");
                this.ReportPropertyChanged("DisplayName");
                this.OnDisplayNameChanged();
            }
        }
        partial void OnDisplayNameChanging(global::System.String value);
        partial void OnDisplayNameChanged();
    
        private global::System.String _ServerName;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.String ServerName
        {
            get
            {
                return this._ServerName;
            }
            set
            {
                this.OnServerNameChanging(value);
                this.ReportPropertyChanging("ServerName");
                this._ServerName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "ServerName");
                this.ReportPropertyChanged("ServerName");
                this.OnServerNameChanged();
            }
        }
        partial void OnServerNameChanging(global::System.String value);
        partial void OnServerNameChanged();
    
        private global::System.String _IpAddress;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String IpAddress
        {
            get
            {
                return this._IpAddress;
            }
            set
            {
                this.OnIpAddressChanging(value);
                this.ReportPropertyChanging("IpAddress");
                this._IpAddress = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "IpAddress");
                this.ReportPropertyChanged("IpAddress");
                this.OnIpAddressChanged();
            }
        }
        partial void OnIpAddressChanging(global::System.String value);
        partial void OnIpAddressChanged();
    
        private global::System.String _Protocol;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String Protocol
        {
            get
            {
                return this._Protocol;
            }
            set
            {
                this.OnProtocolChanging(value);
                this.ReportPropertyChanging("Protocol");
                this._Protocol = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Protocol");
                this.ReportPropertyChanged("Protocol");
                this.OnProtocolChanged();
            }
        }
        partial void OnProtocolChanging(global::System.String value);
        partial void OnProtocolChanged();
    
        private global::System.String _RunAs;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String RunAs
        {
            get
            {
                return this._RunAs;
            }
            set
            {
                this.OnRunAsChanging(value);
                this.ReportPropertyChanging("RunAs");
                this._RunAs = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "RunAs");
                this.ReportPropertyChanged("RunAs");
                this.OnRunAsChanged();
            }
        }
        partial void OnRunAsChanging(global::System.String value);
        partial void OnRunAsChanged();
    
        private global::System.String _GatewayVersion;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String GatewayVersion
        {
            get
            {
                return this._GatewayVersion;
            }
            set
            {
                this.OnGatewayVersionChanging(value);
                this.ReportPropertyChanging("GatewayVersion");
                this._GatewayVersion = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "GatewayVersion");
                this.ReportPropertyChanged("GatewayVersion");
                this.OnGatewayVersionChanged();
            }
        }
        partial void OnGatewayVersionChanging(global::System.String value);
        partial void OnGatewayVersionChanged();
    
        private global::System.DateTime _DateModified;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.DateTime DateModified
        {
            get
            {
                return this._DateModified;
            }
            set
            {
                this.OnDateModifiedChanging(value);
                this.ReportPropertyChanging("DateModified");
                this._DateModified = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "DateModified");
                this.ReportPropertyChanged("DateModified");
                this.OnDateModifiedChanged();
            }
        }
        partial void OnDateModifiedChanging(global::System.DateTime value);
        partial void OnDateModifiedChanged();
    
        private global::System.DateTime _DateCreated;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.DateTime DateCreated
        {
            get
            {
                return this._DateCreated;
            }
            set
            {
                this.OnDateCreatedChanging(value);
                this.ReportPropertyChanging("DateCreated");
                this._DateCreated = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "DateCreated");
                this.ReportPropertyChanged("DateCreated");
                this.OnDateCreatedChanged();
            }
        }
        partial void OnDateCreatedChanging(global::System.DateTime value);
        partial void OnDateCreatedChanged();

        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("Proxy.Data.Model", "FK_Prx_GW_GWSetting_GatewayId", "PrxGatewaySetting")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityCollection<PrxGatewaySetting> PrxGatewaySetting
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<PrxGatewaySetting>("Proxy.Data.Model.FK_Prx_GW_GWSetting_GatewayId", "PrxGatewaySetting");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<PrxGatewaySetting>("Proxy.Data.Model.FK_Prx_GW_GWSetting_GatewayId", "PrxGatewaySetting", value);
                }
            }
        }

        #endregion
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="Proxy.Data.Model", Name="PrxGatewaySetting")]
    [global::System.Serializable()]
    public partial class PrxGatewaySetting : global::System.Data.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new PrxGatewaySetting object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="gatewayId">Initial value of the GatewayId property.</param>
        /// <param name="tabName">Initial value of the TabName property.</param>
        /// <param name="groupName">Initial value of the GroupName property.</param>
        /// <param name="settingName">Initial value of the SettingName property.</param>
        /// <param name="settingValue">Initial value of the SettingValue property.</param>
        /// <param name="dateModified">Initial value of the DateModified property.</param>
        /// <param name="dateCreated">Initial value of the DateCreated property.</param>
        public static PrxGatewaySetting CreatePrxGatewaySetting(global::System.Int32 id, global::System.Guid gatewayId, global::System.String tabName, global::System.String groupName, global::System.String settingName, global::System.String settingValue, global::System.DateTime dateModified, global::System.DateTime dateCreated)
        {
            PrxGatewaySetting prxGatewaySetting = new PrxGatewaySetting();
            prxGatewaySetting.Id = id;
            prxGatewaySetting.GatewayId = gatewayId;
            prxGatewaySetting.TabName = tabName;
            prxGatewaySetting.GroupName = groupName;
            prxGatewaySetting.SettingName = settingName;
            prxGatewaySetting.SettingValue = settingValue;
            prxGatewaySetting.DateModified = dateModified;
            prxGatewaySetting.DateCreated = dateCreated;
            return prxGatewaySetting;
        }
    
        private global::System.Int32 _Id;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public global::System.Int32 Id
        {
            get
            {
                return this._Id;
            }
            set
            {
                if (this._Id != value)
                {
                    this.OnIdChanging(value);
                    this.ReportPropertyChanging("Id");
                    this._Id = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Id");
                    this.ReportPropertyChanged("Id");
                    this.OnIdChanged();
                }
            }
        }
        partial void OnIdChanging(global::System.Int32 value);
        partial void OnIdChanged();
    
        private global::System.Guid _GatewayId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Guid GatewayId
        {
            get
            {
                return this._GatewayId;
            }
            set
            {
                this.OnGatewayIdChanging(value);
                this.ReportPropertyChanging("GatewayId");
                this._GatewayId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "GatewayId");
                this.ReportPropertyChanged("GatewayId");
                this.OnGatewayIdChanged();
            }
        }
        partial void OnGatewayIdChanging(global::System.Guid value);
        partial void OnGatewayIdChanged();
    
        private global::System.String _TabName;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String TabName
        {
            get
            {
                return this._TabName;
            }
            set
            {
                this.OnTabNameChanging(value);
                this.ReportPropertyChanging("TabName");
                this._TabName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "TabName");
                this.ReportPropertyChanged("TabName");
                this.OnTabNameChanged();
            }
        }
        partial void OnTabNameChanging(global::System.String value);
        partial void OnTabNameChanged();
    
        private global::System.String _GroupName;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String GroupName
        {
            get
            {
                return this._GroupName;
            }
            set
            {
                this.OnGroupNameChanging(value);
                this.ReportPropertyChanging("GroupName");
                this._GroupName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "GroupName");
                this.ReportPropertyChanged("GroupName");
                this.OnGroupNameChanged();
            }
        }
        partial void OnGroupNameChanging(global::System.String value);
        partial void OnGroupNameChanged();
    
        private global::System.String _SettingName;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String SettingName
        {
            get
            {
                return this._SettingName;
            }
            set
            {
                this.OnSettingNameChanging(value);
                this.ReportPropertyChanging("SettingName");
                this._SettingName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "SettingName");
                this.ReportPropertyChanged("SettingName");
                this.OnSettingNameChanged();
            }
        }
        partial void OnSettingNameChanging(global::System.String value);
        partial void OnSettingNameChanged();
    
        private global::System.String _SettingValue;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String SettingValue
        {
            get
            {
                return this._SettingValue;
            }
            set
            {
                this.OnSettingValueChanging(value);
                this.ReportPropertyChanging("SettingValue");
                this._SettingValue = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "SettingValue");
                this.ReportPropertyChanged("SettingValue");
                this.OnSettingValueChanged();
            }
        }
        partial void OnSettingValueChanging(global::System.String value);
        partial void OnSettingValueChanged();
    
        private global::System.DateTime _DateModified;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.DateTime DateModified
        {
            get
            {
                return this._DateModified;
            }
            set
            {
                this.OnDateModifiedChanging(value);
                this.ReportPropertyChanging("DateModified");
                this._DateModified = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "DateModified");
                this.ReportPropertyChanged("DateModified");
                this.OnDateModifiedChanged();
            }
        }
        partial void OnDateModifiedChanging(global::System.DateTime value);
        partial void OnDateModifiedChanged();
    
        private global::System.DateTime _DateCreated;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.DateTime DateCreated
        {
            get
            {
                return this._DateCreated;
            }
            set
            {
                this.OnDateCreatedChanging(value);
                this.ReportPropertyChanging("DateCreated");
                this._DateCreated = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "DateCreated");
                this.ReportPropertyChanged("DateCreated");
                this.OnDateCreatedChanged();
            }
        }
        partial void OnDateCreatedChanging(global::System.DateTime value);
        partial void OnDateCreatedChanged();

        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("Proxy.Data.Model", "FK_Prx_GW_GWSetting_GatewayId", "PrxGateway")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public PrxGateway PrxGateway
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PrxGateway>("Proxy.Data.Model.FK_Prx_GW_GWSetting_GatewayId", "PrxGateway").Value;
            }
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PrxGateway>("Proxy.Data.Model.FK_Prx_GW_GWSetting_GatewayId", "PrxGateway").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.ComponentModel.Browsable(false)]
        public global::System.Data.Objects.DataClasses.EntityReference<PrxGateway> PrxGatewayReference
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PrxGateway>("Proxy.Data.Model.FK_Prx_GW_GWSetting_GatewayId", "PrxGateway");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<PrxGateway>("Proxy.Data.Model.FK_Prx_GW_GWSetting_GatewayId", "PrxGateway", value);
                }
            }
        }

        #endregion
    }

    #endregion
    
}
#pragma warning restore 1591
