/*
 * Declares the COM-imported interfaces for recordings in progress on the gateway: their keys and
 * status, start and relative stop time, file and origin details, and a call that ends a recording.
 * IProxyGWActiveRecording builds on IProxyGWRecording, version 2 adds the settable stop time and
 * endRecording, and version 3 repeats the earlier properties and adds the rest;
 * IProxyGWActiveRecordings enumerates them. As the interfaces are dual by default, each member's
 * DispId and its position in its own declaration must both match the component.
 */
using ProxyGWLib;
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace ProxyGWLib
{
    /// <summary>
    /// An active recording is also a recording and inherits its members.
    /// </summary>
    [global::System.Reflection.DefaultMemberAttribute("key")]
    [global::System.Runtime.InteropServices.GuidAttribute("D1290C16-156A-11D4-8356-00105A6BC646")]
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    public interface IProxyGWActiveRecording : IProxyGWRecording
    {

        /// <summary>
        /// IProxyGWRecording declares no members, so key, hostKey and status are all this first
        /// version exposes.
        /// </summary>
        string key { [global::System.Runtime.InteropServices.DispIdAttribute(0)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }

        string hostKey { [global::System.Runtime.InteropServices.DispIdAttribute(2)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }

        /// <summary>
        /// An int rather than an enum, so any code the component sends passes through unchecked.
        /// </summary>
        int status { [global::System.Runtime.InteropServices.DispIdAttribute(8)]get; }
    }

    /// <summary>
    /// Repeats key but not hostKey or status; callers holding only this interface reach those
    /// through the IProxyGWActiveRecording base.
    /// </summary>
    [global::System.Reflection.DefaultMemberAttribute("key")]
    [global::System.Runtime.InteropServices.GuidAttribute("D1290CBA-156A-11D4-8356-00105A6BC646")]
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    public interface IProxyGWActiveRecording2 : IProxyGWActiveRecording, IProxyGWRecording
    {

        string key { [global::System.Runtime.InteropServices.DispIdAttribute(0)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }

        string sessionKey { [global::System.Runtime.InteropServices.DispIdAttribute(4)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }

        /// <summary>
        /// Has a setter as well; both accessors use DispId 7.
        /// </summary>
        double relativeStopTime { [global::System.Runtime.InteropServices.DispIdAttribute(7)]get; [global::System.Runtime.InteropServices.DispIdAttribute(7)][param: global::System.Runtime.InteropServices.InAttribute()]set; }

        /// <summary>
        /// Ends the recording through the component; DispId 100 must match.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(100)]void endRecording();
    }

    /// <summary>
    /// Redeclares the older members with the same DispIds so each one reaches the same component
    /// member.
    /// </summary>
    [global::System.Reflection.DefaultMemberAttribute("key")]
    [global::System.Runtime.InteropServices.GuidAttribute("D1290CCD-156A-11D4-8356-00105A6BC646")]
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    public interface IProxyGWActiveRecording3 : IProxyGWActiveRecording2, IProxyGWActiveRecording, IProxyGWRecording
    {

        /// <summary>
        /// Only this version lists every property declared in this file in one body, so a cast to
        /// IProxyGWActiveRecording3 alone reaches all of them; endRecording still comes from
        /// version 2.
        /// </summary>
        string key { [global::System.Runtime.InteropServices.DispIdAttribute(0)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }

        string hostKey { [global::System.Runtime.InteropServices.DispIdAttribute(2)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }

        /// <summary>
        /// Same DispId 4 as in version 2, so the two declarations reach one property.
        /// </summary>
        string sessionKey { [global::System.Runtime.InteropServices.DispIdAttribute(4)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }

        /// <summary>
        /// Comes back as a VARIANT; the caller converts it to a date.
        /// </summary>
        object startTime { [global::System.Runtime.InteropServices.DispIdAttribute(6)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]get; }

        /// <summary>
        /// Redeclared with both accessors on DispId 7, so the stop time can be set through this
        /// interface or through version 2 and both reach one property.
        /// </summary>
        double relativeStopTime { [global::System.Runtime.InteropServices.DispIdAttribute(7)]get; [global::System.Runtime.InteropServices.DispIdAttribute(7)][param: global::System.Runtime.InteropServices.InAttribute()]set; }

        int status { [global::System.Runtime.InteropServices.DispIdAttribute(8)]get; }

        string extensiontag { [global::System.Runtime.InteropServices.DispIdAttribute(9)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }

        string filename { [global::System.Runtime.InteropServices.DispIdAttribute(10)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }

        string startedBy { [global::System.Runtime.InteropServices.DispIdAttribute(11)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }

        string user { [global::System.Runtime.InteropServices.DispIdAttribute(12)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }

        /// <summary>
        /// DispId 13 here, 6 on IProxyGWActiveMaster5 and 4 on IProxyGWActiveHost3: ids are per
        /// interface, so shared code must not call workstationID by a fixed id.
        /// </summary>
        string workstationID { [global::System.Runtime.InteropServices.DispIdAttribute(13)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }

        /// <summary>
        /// A BStr, not a number, as on IProxyGWActiveMaster5; parse it where a numeric id is
        /// needed.
        /// </summary>
        string processID { [global::System.Runtime.InteropServices.DispIdAttribute(14)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }
    }

    /// <summary>
    /// Gets IEnumerable both through IProxyGWRecordings and directly; the new GetEnumerator below
    /// is the one foreach on this type binds to, wrapping the component's IEnumVARIANT as an
    /// IEnumerator.
    /// </summary>
    [global::System.Reflection.DefaultMemberAttribute("Item")]
    [global::System.Runtime.InteropServices.GuidAttribute("D1290C15-156A-11D4-8356-00105A6BC646")]
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    public interface IProxyGWActiveRecordings : IProxyGWRecordings, IEnumerable
    {

        /// <summary>
        /// DispId -4 is the COM new-enum id.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(-4)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]new global::System.Collections.IEnumerator GetEnumerator();
    }
}
