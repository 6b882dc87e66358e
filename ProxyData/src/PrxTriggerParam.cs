/*
 * Holds one named parameter as a name and text value keyed by a Guid, as an Entity Framework
 * complex type. The factory sets all three properties, each declared non-nullable, through their
 * setters. Each setter reports the change, checks the value through
 * StructuralObject.SetValidValue, and reports again.
 */
namespace Proxy.Data
{
    using System;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    
    
    /// <SUMMARY>
    /// No Metadata Documentation available.
    /// </SUMMARY>
    [EdmComplexTypeAttribute(NamespaceName="Proxy.Data.Model", Name="PrxTriggerParam")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class PrxTriggerParam : ComplexObject
    {
        #region Factory Method
        
        /// <SUMMARY>
        /// Create a new PrxTriggerParam object.
        /// </SUMMARY>
        /// <PARAM name="ruleId">Initial value of the RuleId property.</PARAM>
        /// <PARAM name="paramName">Initial value of the ParamName property.</PARAM>
        /// <PARAM name="paramValue">Initial value of the ParamValue property.</PARAM>
        public static PrxTriggerParam CreatePrxTriggerParam(global::System.Guid ruleId, global::System.String paramName, global::System.String paramValue)
        {
            // Goes through the setters, so a null paramName throws a ConstraintException after
            // RuleId is already set, and no object is returned. A null paramValue fails after the
            // first two assignments.
            PrxTriggerParam prxTriggerParam = new PrxTriggerParam();
            prxTriggerParam.RuleId = ruleId;
            prxTriggerParam.ParamName = paramName;
            prxTriggerParam.ParamValue = paramValue;
            return prxTriggerParam;
        }
        #endregion
        #region Primitive Properties
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid RuleId
        {
            get
            {
                return _RuleId;
            }
            set
            {
                // The changing report must come before the field write and the changed report
                // after it, under the property's own name.
                this.ReportPropertyChanging("RuleId");
                // Any Guid is accepted. Nothing here checks that RuleId together with ParamName is
                // unique across instances.
                _RuleId = StructuralObject.SetValidValue(value, "RuleId");
                this.ReportPropertyChanged("RuleId");
            }
        }
        private global::System.Guid _RuleId;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String ParamName
        {
            get
            {
                return _ParamName;
            }
            set
            {
                this.ReportPropertyChanging("ParamName");
                // Refuses null and accepts any other string, including an empty one.
                _ParamName = StructuralObject.SetValidValue(value, false, "ParamName");
                this.ReportPropertyChanged("ParamName");
            }
        }
        private global::System.String _ParamName;
        
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String ParamValue
        {
            get
            {
                return _ParamValue;
            }
            set
            {
                this.ReportPropertyChanging("ParamValue");
                // The value is kept as text. Nothing here converts it to another type or checks
                // its format against ParamName.
                _ParamValue = StructuralObject.SetValidValue(value, false, "ParamValue");
                this.ReportPropertyChanged("ParamValue");
            }
        }
        private global::System.String _ParamValue;

        #endregion

    }
}
