/*
 * Defines three classes that hold values shaped as Entity Framework complex types, each mapped by
 * name to a type in the Proxy.Data.Model namespace of the conceptual model. Every public property
 * uses the same setter sequence: a partial Changing hook, a changing notice, validation through
 * StructuralObject.SetValidValue, storage in a private backing field, a changed notice, then a
 * partial Changed hook. WebSessionView and WellKnownSidView add static factories that fill every
 * non-nullable property in one call and leave the nullable ones at null. The data-contract and
 * serializable attributes let instances cross data-contract and binary serialization with the same
 * members.
 */
using System;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using Proxy.Entity;

namespace Proxy.Data
{
    [EdmComplexTypeAttribute(NamespaceName="Proxy.Data.Model", Name="UpdateUserLogin_Result")]
    [DataContractAttribute(IsReference=true)]
    [Serializable()]
    public partial class UpdateUserLogin_Result : ComplexObject
    {

        #region Primitive Properties

        /// <summary>
        /// Nullable, so a missing result stays null rather than turning into false; IsNullable=true
        /// in the mapping attribute matches this, and DataMember puts the property in the
        /// serialized contract.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Boolean> RetVal
        {
            get
            {
                return _RetVal;
            }
            set
            {
                // The hook runs before any notice or validation, so an implementation sees the raw
                // incoming value; when no part of the partial class implements it, the language
                // removes the call altogether.
                OnRetValChanging(value);
                // The changing and changed notices bracket the assignment, so listeners observe
                // the old value first and the new one after; on a complex object they are also
                // passed up to an owning entity, if one holds this object, so that entity's change
                // tracking records the edit.
                ReportPropertyChanging("RetVal");
                _RetVal = StructuralObject.SetValidValue(value, "RetVal");
                ReportPropertyChanged("RetVal");
                OnRetValChanged();
            }
        }
        /// <summary>
        /// Backing store read directly by the getter; writing it bypasses the hooks, notices and
        /// validation, so changes should go through the setter.
        /// </summary>
        private Nullable<global::System.Boolean> _RetVal;
        /// <summary>
        /// Declared without a body; a partial class elsewhere may implement these two hooks to
        /// react to RetVal edits.
        /// </summary>
        partial void OnRetValChanging(Nullable<global::System.Boolean> value);
        partial void OnRetValChanged();

        #endregion

    
    }
    
    [EdmComplexTypeAttribute(NamespaceName="Proxy.Data.Model", Name="WebSessionView")]
    [DataContractAttribute(IsReference=true)]
    [Serializable()]
    public partial class WebSessionView : ComplexObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new WebSessionView object.
        /// </summary>
        /// <param name="sessionId">Initial value of the SessionId property.</param>
        /// <param name="sessionUser">Initial value of the SessionUser property.</param>
        /// <param name="sessionClient">Initial value of the SessionClient property.</param>
        /// <param name="sessionHost">Initial value of the SessionHost property.</param>
        /// <param name="sessionStart">Initial value of the SessionStart property.</param>
        /// <param name="sessionActive">Initial value of the SessionActive property.</param>
        /// <param name="dateModified">Initial value of the DateModified property.</param>
        /// <param name="dateCreated">Initial value of the DateCreated property.</param>
        public static WebSessionView CreateWebSessionView(global::System.String sessionId, global::System.String sessionUser, global::System.String sessionClient, global::System.String sessionHost, global::System.DateTime sessionStart, global::System.Boolean sessionActive, global::System.DateTime dateModified, global::System.DateTime dateCreated)
        {
            // Each assignment goes through the public setter, so every hook and notice fires and
            // SetValidValue checks each string; passing null for any string argument throws at
            // that assignment, with the earlier properties already set on an object that is never
            // returned.
            WebSessionView webSessionView = new WebSessionView();
            webSessionView.SessionId = sessionId;
            webSessionView.SessionUser = sessionUser;
            webSessionView.SessionClient = sessionClient;
            webSessionView.SessionHost = sessionHost;
            webSessionView.SessionStart = sessionStart;
            webSessionView.SessionActive = sessionActive;
            webSessionView.DateModified = dateModified;
            webSessionView.DateCreated = dateCreated;
            // SessionEnd is not a parameter, so a view from this factory starts with SessionEnd
            // null.
            return webSessionView;
        }

        #endregion

        #region Primitive Properties
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String SessionId
        {
            get
            {
                return _SessionId;
            }
            set
            {
                OnSessionIdChanging(value);
                ReportPropertyChanging("SessionId");
                // Passing false as the nullability flag makes SetValidValue throw on null rather
                // than store it, enforcing the IsNullable=false mapping; an empty string is still
                // accepted.
                _SessionId = StructuralObject.SetValidValue(value, false, "SessionId");
                ReportPropertyChanged("SessionId");
                OnSessionIdChanged();
            }
        }
        /// <summary>
        /// Holds the last value that passed validation; reads come straight from here with no hook
        /// or notice.
        /// </summary>
        private global::System.String _SessionId;
        partial void OnSessionIdChanging(global::System.String value);
        partial void OnSessionIdChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String SessionUser
        {
            get
            {
                return _SessionUser;
            }
            set
            {
                OnSessionUserChanging(value);
                ReportPropertyChanging("SessionUser");
                // Same non-null rule as SessionId; because the hook and the changing notice run
                // first, a rejected null reaches them before the exception.
                _SessionUser = StructuralObject.SetValidValue(value, false, "SessionUser");
                ReportPropertyChanged("SessionUser");
                OnSessionUserChanged();
            }
        }
        private global::System.String _SessionUser;
        partial void OnSessionUserChanging(global::System.String value);
        partial void OnSessionUserChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String SessionClient
        {
            get
            {
                return _SessionClient;
            }
            set
            {
                OnSessionClientChanging(value);
                ReportPropertyChanging("SessionClient");
                // For example, setting SessionClient to null leaves _SessionClient holding its
                // previous value, since the exception leaves SetValidValue before the assignment
                // completes.
                _SessionClient = StructuralObject.SetValidValue(value, false, "SessionClient");
                ReportPropertyChanged("SessionClient");
                OnSessionClientChanged();
            }
        }
        private global::System.String _SessionClient;
        partial void OnSessionClientChanging(global::System.String value);
        partial void OnSessionClientChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String SessionHost
        {
            get
            {
                return _SessionHost;
            }
            set
            {
                OnSessionHostChanging(value);
                ReportPropertyChanging("SessionHost");
                // Unlike the DateTime and Boolean properties below, the string properties pass an
                // explicit nullability flag; value types cannot be null, so their SetValidValue
                // calls take only the value and the property name.
                _SessionHost = StructuralObject.SetValidValue(value, false, "SessionHost");
                ReportPropertyChanged("SessionHost");
                OnSessionHostChanged();
            }
        }
        private global::System.String _SessionHost;
        partial void OnSessionHostChanging(global::System.String value);
        partial void OnSessionHostChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime SessionStart
        {
            get
            {
                return _SessionStart;
            }
            set
            {
                OnSessionStartChanging(value);
                ReportPropertyChanging("SessionStart");
                // SessionStart is required by the mapping; an instance created with new instead of
                // the factory holds default(DateTime) here until assigned.
                _SessionStart = StructuralObject.SetValidValue(value, "SessionStart");
                ReportPropertyChanged("SessionStart");
                OnSessionStartChanged();
            }
        }
        private global::System.DateTime _SessionStart;
        partial void OnSessionStartChanging(global::System.DateTime value);
        partial void OnSessionStartChanged();
    
        /// <summary>
        /// Nullable DateTime, left null by the factory, so a view can carry a start time with no
        /// end time.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> SessionEnd
        {
            get
            {
                return _SessionEnd;
            }
            set
            {
                OnSessionEndChanging(value);
                ReportPropertyChanging("SessionEnd");
                // A null end time is stored as null; no check here compares it with SessionStart.
                _SessionEnd = StructuralObject.SetValidValue(value, "SessionEnd");
                ReportPropertyChanged("SessionEnd");
                OnSessionEndChanged();
            }
        }
        private Nullable<global::System.DateTime> _SessionEnd;
        partial void OnSessionEndChanging(Nullable<global::System.DateTime> value);
        partial void OnSessionEndChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean SessionActive
        {
            get
            {
                return _SessionActive;
            }
            set
            {
                OnSessionActiveChanging(value);
                ReportPropertyChanging("SessionActive");
                // An instance not built through the factory reads false here until assigned.
                _SessionActive = StructuralObject.SetValidValue(value, "SessionActive");
                ReportPropertyChanged("SessionActive");
                OnSessionActiveChanged();
            }
        }
        private global::System.Boolean _SessionActive;
        partial void OnSessionActiveChanging(global::System.Boolean value);
        partial void OnSessionActiveChanged();
    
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
                // DateModified and DateCreated follow the same sequence as SessionStart and are
                // both required arguments of the factory.
                _DateModified = StructuralObject.SetValidValue(value, "DateModified");
                ReportPropertyChanged("DateModified");
                OnDateModifiedChanged();
            }
        }
        private global::System.DateTime _DateModified;
        partial void OnDateModifiedChanging(global::System.DateTime value);
        partial void OnDateModifiedChanged();
    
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
                // No ordering between DateCreated and DateModified is enforced; each is stored as
                // given.
                _DateCreated = StructuralObject.SetValidValue(value, "DateCreated");
                ReportPropertyChanged("DateCreated");
                OnDateCreatedChanged();
            }
        }
        private global::System.DateTime _DateCreated;
        partial void OnDateCreatedChanging(global::System.DateTime value);
        partial void OnDateCreatedChanged();

        #endregion

    
    }
    
    [EdmComplexTypeAttribute(NamespaceName="Proxy.Data.Model", Name="WellKnownSidView")]
    [DataContractAttribute(IsReference=true)]
    [Serializable()]
    public partial class WellKnownSidView : ComplexObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new WellKnownSidView object.
        /// </summary>
        /// <param name="objectName">Initial value of the ObjectName property.</param>
        /// <param name="sidValue">Initial value of the SidValue property.</param>
        /// <param name="isEnabled">Initial value of the IsEnabled property.</param>
        /// <param name="minOSVersion">Initial value of the MinOSVersion property.</param>
        public static WellKnownSidView CreateWellKnownSidView(global::System.String objectName, global::System.String sidValue, global::System.Boolean isEnabled, global::System.Int32 minOSVersion)
        {
            // Mirrors CreateWebSessionView: the four non-nullable properties are set through their
            // setters, so null for objectName or sidValue throws, while MaxOSVersion stays null.
            WellKnownSidView wellKnownSidView = new WellKnownSidView();
            wellKnownSidView.ObjectName = objectName;
            wellKnownSidView.SidValue = sidValue;
            wellKnownSidView.IsEnabled = isEnabled;
            wellKnownSidView.MinOSVersion = minOSVersion;
            return wellKnownSidView;
        }

        #endregion

        #region Primitive Properties
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String ObjectName
        {
            get
            {
                return _ObjectName;
            }
            set
            {
                OnObjectNameChanging(value);
                ReportPropertyChanging("ObjectName");
                // Null is rejected here as for the session strings; any other string, including an
                // empty one, is stored unchanged.
                _ObjectName = StructuralObject.SetValidValue(value, false, "ObjectName");
                ReportPropertyChanged("ObjectName");
                OnObjectNameChanged();
            }
        }
        private global::System.String _ObjectName;
        partial void OnObjectNameChanging(global::System.String value);
        partial void OnObjectNameChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String SidValue
        {
            get
            {
                return _SidValue;
            }
            set
            {
                OnSidValueChanging(value);
                ReportPropertyChanging("SidValue");
                // The value is kept as a plain string; nothing in this setter checks its format or
                // content beyond the null rule.
                _SidValue = StructuralObject.SetValidValue(value, false, "SidValue");
                ReportPropertyChanged("SidValue");
                OnSidValueChanged();
            }
        }
        private global::System.String _SidValue;
        partial void OnSidValueChanging(global::System.String value);
        partial void OnSidValueChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean IsEnabled
        {
            get
            {
                return _IsEnabled;
            }
            set
            {
                OnIsEnabledChanging(value);
                ReportPropertyChanging("IsEnabled");
                // Boolean needs no null check, so SetValidValue takes only the value and the
                // property name.
                _IsEnabled = StructuralObject.SetValidValue(value, "IsEnabled");
                ReportPropertyChanged("IsEnabled");
                OnIsEnabledChanged();
            }
        }
        private global::System.Boolean _IsEnabled;
        partial void OnIsEnabledChanging(global::System.Boolean value);
        partial void OnIsEnabledChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 MinOSVersion
        {
            get
            {
                return _MinOSVersion;
            }
            set
            {
                OnMinOSVersionChanging(value);
                ReportPropertyChanging("MinOSVersion");
                // Any Int32 is accepted; the setter does not compare MinOSVersion with
                // MaxOSVersion, so nothing here keeps the minimum at or below the maximum.
                _MinOSVersion = StructuralObject.SetValidValue(value, "MinOSVersion");
                ReportPropertyChanged("MinOSVersion");
                OnMinOSVersionChanged();
            }
        }
        private global::System.Int32 _MinOSVersion;
        partial void OnMinOSVersionChanging(global::System.Int32 value);
        partial void OnMinOSVersionChanged();
    
        /// <summary>
        /// Nullable bound that the factory leaves at null; a value that is set is stored as given,
        /// with the same hook and notice sequence as the other properties.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> MaxOSVersion
        {
            get
            {
                return _MaxOSVersion;
            }
            set
            {
                OnMaxOSVersionChanging(value);
                ReportPropertyChanging("MaxOSVersion");
                // Both null and non-null values pass through to the backing field; for example,
                // setting 5 and then null leaves _MaxOSVersion null.
                _MaxOSVersion = StructuralObject.SetValidValue(value, "MaxOSVersion");
                ReportPropertyChanged("MaxOSVersion");
                OnMaxOSVersionChanged();
            }
        }
        private Nullable<global::System.Int32> _MaxOSVersion;
        partial void OnMaxOSVersionChanging(Nullable<global::System.Int32> value);
        partial void OnMaxOSVersionChanged();

        #endregion

    
    }
}
