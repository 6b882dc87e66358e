using ProxyGWLib;
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace ProxyGWLib
{
    [global::System.Reflection.DefaultMemberAttribute("key")]
    [global::System.Runtime.InteropServices.GuidAttribute("D1290BE7-156A-11D4-8356-00105A6BC646")]
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    public interface IProxyGWActiveHost
    {

        /// <summary>
        /// Ends the host's connection through the component; DispId 100 must match the component.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(100)]void disconnectHost();
    }

    /// <summary>
    /// Lists both older interfaces it builds on so casts to either of them still succeed.
    /// </summary>
    [global::System.Reflection.DefaultMemberAttribute("key")]
    [global::System.Runtime.InteropServices.GuidAttribute("D1290C7F-156A-11D4-8356-00105A6BC646")]
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    public interface IProxyGWActiveHost3 : IProxyGWActiveHost2, IProxyGWActiveHost
    {

        /// <summary>
        /// Key at DispId 0 acts as the default member, matching the DefaultMember attribute.
        /// </summary>
        string key { [global::System.Runtime.InteropServices.DispIdAttribute(0)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }

        object startTime { [global::System.Runtime.InteropServices.DispIdAttribute(3)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]get; }

        string workstationID { [global::System.Runtime.InteropServices.DispIdAttribute(4)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }

        string inputControlID { [global::System.Runtime.InteropServices.DispIdAttribute(5)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }

        /// <summary>
        /// A COM boolean returned as int; treat any non-zero value as true.
        /// </summary>
        int isEncrypted { [global::System.Runtime.InteropServices.DispIdAttribute(6)]get; }

        int enumService { [global::System.Runtime.InteropServices.DispIdAttribute(7)]get; }

        string protocol { [global::System.Runtime.InteropServices.DispIdAttribute(8)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }

        string address { [global::System.Runtime.InteropServices.DispIdAttribute(9)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }

        string encryptionDescription { [global::System.Runtime.InteropServices.DispIdAttribute(10)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }
    }

    [global::System.Reflection.DefaultMemberAttribute("Item")]
    [global::System.Runtime.InteropServices.GuidAttribute("D1290BE8-156A-11D4-8356-00105A6BC646")]
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    public interface IProxyGWActiveHosts : IEnumerable
    {

        /// <summary>
        /// DispId -4 is the COM new-enum id, which foreach uses.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(-4)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]new global::System.Collections.IEnumerator GetEnumerator();

        /// <summary>
        /// varIndex goes across as a VARIANT, so it can be a number or a key string as the
        /// component accepts.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(0)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)]IProxyGWActiveHost Item([global::System.Runtime.InteropServices.InAttribute()][global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]object varIndex);
    }
}
