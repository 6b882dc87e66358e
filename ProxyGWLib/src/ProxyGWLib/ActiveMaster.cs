/*
 * Declares the COM-imported interfaces through which managed code reads the gateway's active
 * master connections and moves input control between them. IProxyGWActiveMaster adds input control
 * to the viewer members, the numbered versions stack on it up to IProxyGWActiveMaster5 with the
 * full set of connection details, and IProxyGWActiveMasters enumerates the live masters. No
 * interface here sets InterfaceType, so each is dual by default: callers reach a member by its
 * DispId or by its place in its own declaration, and both must agree with the component.
 */
using ProxyGWLib;
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace ProxyGWLib
{
    /// <summary>
    /// An active master is also a viewer and inherits its members.
    /// </summary>
    [global::System.Reflection.DefaultMemberAttribute("key")]
    [global::System.Runtime.InteropServices.GuidAttribute("D1290C18-156A-11D4-8356-00105A6BC646")]
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    public interface IProxyGWActiveMaster : IProxyGWViewer
    {

        /// <summary>
        /// Redeclared in each version because a ComImport interface lays out only the members
        /// written in its own body; the shared DispId 0 keeps every copy on one property.
        /// </summary>
        string key { [global::System.Runtime.InteropServices.DispIdAttribute(0)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }

        /// <summary>
        /// A COM boolean as int; non-zero means this master holds input control.
        /// </summary>
        int hasInputControl { [global::System.Runtime.InteropServices.DispIdAttribute(9)]get; }

        /// <summary>
        /// bUnconditional is an int flag passed as a COM boolean.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(101)]void takeInputControl([global::System.Runtime.InteropServices.InAttribute()] int bUnconditional);

        /// <summary>
        /// Nothing comes back from this call, so hasInputControl is the only shown way to read the
        /// resulting state.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(102)]void releaseInputControl();
    }

    /// <summary>
    /// The whole inheritance chain is listed so casts to any earlier interface still succeed.
    /// </summary>
    [global::System.Reflection.DefaultMemberAttribute("key")]
    [global::System.Runtime.InteropServices.GuidAttribute("D1290CA9-156A-11D4-8356-00105A6BC646")]
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    public interface IProxyGWActiveMaster3 : IProxyGWActiveMaster2, IProxyGWActiveMaster, IProxyGWViewer
    {

        /// <summary>
        /// This is its only own member; IProxyGWActiveMaster2 declares none either, so the rest
        /// comes from IProxyGWActiveMaster and IProxyGWViewer.
        /// </summary>
        string key { [global::System.Runtime.InteropServices.DispIdAttribute(0)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }
    }

    /// <summary>
    /// Same chain as above; DispIds 2 to 17 here must match the component.
    /// </summary>
    [global::System.Reflection.DefaultMemberAttribute("key")]
    [global::System.Runtime.InteropServices.GuidAttribute("D1290CE1-156A-11D4-8356-00105A6BC646")]
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    public interface IProxyGWActiveMaster5 : IProxyGWActiveMaster4, IProxyGWActiveMaster3, IProxyGWActiveMaster2, IProxyGWActiveMaster, IProxyGWViewer
    {

        /// <summary>
        /// IProxyGWActiveMaster4 declares no members, so this is the first interface in the chain
        /// to expose the connection details from name onward.
        /// </summary>
        string key { [global::System.Runtime.InteropServices.DispIdAttribute(0)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }

        string name { [global::System.Runtime.InteropServices.DispIdAttribute(2)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }

        string hostKey { [global::System.Runtime.InteropServices.DispIdAttribute(3)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }

        string sessionKey { [global::System.Runtime.InteropServices.DispIdAttribute(4)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }

        /// <summary>
        /// DispIds belong to one interface: startTime is 5 here but 3 on IProxyGWActiveHost3, so
        /// ids must never be copied between interfaces. The value comes as a VARIANT, so an empty
        /// one arrives as null.
        /// </summary>
        object startTime { [global::System.Runtime.InteropServices.DispIdAttribute(5)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]get; }

        string workstationID { [global::System.Runtime.InteropServices.DispIdAttribute(6)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }

        /// <summary>
        /// Same int-for-boolean form as hasInputControl; test for non-zero rather than comparing
        /// with 1.
        /// </summary>
        int isEncrypted { [global::System.Runtime.InteropServices.DispIdAttribute(7)]get; }

        int enumService { [global::System.Runtime.InteropServices.DispIdAttribute(8)]get; }

        /// <summary>
        /// Same DispId 9 as in IProxyGWActiveMaster, so both declarations reach one member.
        /// </summary>
        int hasInputControl { [global::System.Runtime.InteropServices.DispIdAttribute(9)]get; }

        /// <summary>
        /// Comes back as a string, not an int flag like isEncrypted, so compare its text rather
        /// than treating it as a boolean.
        /// </summary>
        string authenticated { [global::System.Runtime.InteropServices.DispIdAttribute(10)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }

        string protocol { [global::System.Runtime.InteropServices.DispIdAttribute(11)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }

        string address { [global::System.Runtime.InteropServices.DispIdAttribute(12)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }

        string encryptionDescription { [global::System.Runtime.InteropServices.DispIdAttribute(13)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }

        string authPackageName { [global::System.Runtime.InteropServices.DispIdAttribute(14)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }

        /// <summary>
        /// A BStr rather than a number; parse it if a numeric id is needed, and allow for the parse
        /// to fail.
        /// </summary>
        string processID { [global::System.Runtime.InteropServices.DispIdAttribute(15)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }

        string appname { [global::System.Runtime.InteropServices.DispIdAttribute(16)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }

        /// <summary>
        /// The member shares its type's name, so inside this interface UserCategory means the
        /// property.
        /// </summary>
        UserCategory UserCategory { [global::System.Runtime.InteropServices.DispIdAttribute(17)]get; }
    }

    /// <summary>
    /// Inherits IProxyGWViewers, which extends IEnumerable, and declares no Item member, so through
    /// this interface masters are reached by enumeration alone. Its GetEnumerator is declared new,
    /// so foreach over this type binds to the marshalled one that wraps the component's
    /// IEnumVARIANT as an IEnumerator.
    /// </summary>
    [global::System.Reflection.DefaultMemberAttribute("Item")]
    [global::System.Runtime.InteropServices.GuidAttribute("D1290C17-156A-11D4-8356-00105A6BC646")]
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    public interface IProxyGWActiveMasters : IProxyGWViewers, IEnumerable
    {

        /// <summary>
        /// DispId -4 is the COM new-enum id.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(-4)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]new global::System.Collections.IEnumerator GetEnumerator();
    }
}
