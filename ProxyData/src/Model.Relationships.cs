using System.Data.Metadata.Edm;
using System.Data.Objects.DataClasses;
using Proxy.Data;

// The model's associations (the foreign keys the navigation properties name): EF reads them from
// these attributes to relate entities, attached or not. One parent row to many child rows each.
[assembly: EdmSchemaAttribute()]
[assembly: EdmRelationshipAttribute("Proxy.Data.Model", "FK_Prx_Enum_EnumLang_EnumId", "PrxEnum", RelationshipMultiplicity.One, typeof(PrxEnum), "PrxEnumLanguage", RelationshipMultiplicity.Many, typeof(PrxEnumLanguage))]
[assembly: EdmRelationshipAttribute("Proxy.Data.Model", "FK_Prx_GW_GWSetting_GatewayId", "PrxGateway", RelationshipMultiplicity.One, typeof(PrxGateway), "PrxGatewaySetting", RelationshipMultiplicity.Many, typeof(PrxGatewaySetting))]
[assembly: EdmRelationshipAttribute("Proxy.Data.Model", "FK_Prx_Grid_GridColumn_GridId", "PrxGrid", RelationshipMultiplicity.One, typeof(PrxGrid), "PrxGridColumn", RelationshipMultiplicity.Many, typeof(PrxGridColumn))]
[assembly: EdmRelationshipAttribute("Proxy.Data.Model", "FK_Prx_Grid_Preference_GridId", "PrxGrid", RelationshipMultiplicity.One, typeof(PrxGrid), "PrxPreference", RelationshipMultiplicity.Many, typeof(PrxPreference))]
[assembly: EdmRelationshipAttribute("Proxy.Data.Model", "FK_Prx_Group_GroupMem_GroupId", "PrxGroup", RelationshipMultiplicity.One, typeof(PrxGroup), "PrxGroupMember", RelationshipMultiplicity.Many, typeof(PrxGroupMember))]
[assembly: EdmRelationshipAttribute("Proxy.Data.Model", "FK_Prx_Group_GroupMem_HostId", "PrxHost", RelationshipMultiplicity.One, typeof(PrxHost), "PrxGroupMember", RelationshipMultiplicity.Many, typeof(PrxGroupMember))]
[assembly: EdmRelationshipAttribute("Proxy.Data.Model", "FK_Prx_Host_AWksUser_HostId", "PrxHost", RelationshipMultiplicity.One, typeof(PrxHost), "PrxActiveWsUser", RelationshipMultiplicity.Many, typeof(PrxActiveWsUser))]
[assembly: EdmRelationshipAttribute("Proxy.Data.Model", "FK_Prx_Host_AWksUser_UserId", "PrxHost", RelationshipMultiplicity.One, typeof(PrxHost), "PrxActiveWsUser", RelationshipMultiplicity.Many, typeof(PrxActiveWsUser))]
[assembly: EdmRelationshipAttribute("Proxy.Data.Model", "FK_Prx_Lang_EnumLang_LanguageId", "PrxLanguage", RelationshipMultiplicity.One, typeof(PrxLanguage), "PrxEnumLanguage", RelationshipMultiplicity.Many, typeof(PrxEnumLanguage))]
[assembly: EdmRelationshipAttribute("Proxy.Data.Model", "FK_Prx_Section_Grid_SectionId", "PrxSection", RelationshipMultiplicity.One, typeof(PrxSection), "PrxGrid", RelationshipMultiplicity.Many, typeof(PrxGrid))]
