using ProxyGWLib;
using System.Runtime.InteropServices;

namespace ProxyGWLib
{
    /// <summary>
    /// Base client-connection interface; it exposes only the key.
    /// </summary>
    [global::System.Reflection.DefaultMemberAttribute("key")]
    [global::System.Runtime.InteropServices.GuidAttribute("D1290B59-156A-11D4-8356-00105A6BC646")]
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    public interface IProxyGWClientConnection
    {

        string key { [global::System.Runtime.InteropServices.DispIdAttribute(0)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }
    }

    /// <summary>
    /// Lists both earlier interfaces so casts to either still succeed.
    /// </summary>
    [global::System.Reflection.DefaultMemberAttribute("key")]
    [global::System.Runtime.InteropServices.GuidAttribute("D1290CAA-156A-11D4-8356-00105A6BC646")]
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    public interface IProxyGWClientConnection3 : IProxyGWClientConnection2, IProxyGWClientConnection
    {

        /// <summary>
        /// DispId 0 again, the default member named by DefaultMember.
        /// </summary>
        string key { [global::System.Runtime.InteropServices.DispIdAttribute(0)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }
    }
}
