/*
 * Declares the delegate shapes for the events of the native _ProxyHAEvents source interface, one
 * for each notification: connection progress, success, failure and disconnect, settings changes,
 * host status reports, gateway connection test reports and transport errors. TypeIdentifier gives
 * each delegate a scope GUID and a name, so the runtime treats it as equivalent to a delegate with
 * the same identity in another assembly. The gateway test report carries a
 * PRXCMNLib.IProxyCertError, which connects these events to the certificate types.
 */
namespace PRXHALib {
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    
    [TypeIdentifierAttribute("d1290a0c-156a-11d4-8356-00105a6bc646", "PRXHALib._ProxyHAEvents_onConnectFailedEventHandler")]
    public delegate void _ProxyHAEvents_onConnectFailedEventHandler(int hr);
    
    [TypeIdentifierAttribute("d1290a0c-156a-11d4-8356-00105a6bc646", "PRXHALib._ProxyHAEvents_onConnectProgressEventHandler")]
    public delegate void _ProxyHAEvents_onConnectProgressEventHandler([In()] int nProgress);
    
    [TypeIdentifierAttribute("d1290a0c-156a-11d4-8356-00105a6bc646", "PRXHALib._ProxyHAEvents_onConnectSucceededEventHandler")]
    public delegate void _ProxyHAEvents_onConnectSucceededEventHandler();
    
    [TypeIdentifierAttribute("d1290a0c-156a-11d4-8356-00105a6bc646", "PRXHALib._ProxyHAEvents_onDisconnectEventHandler")]
    public delegate void _ProxyHAEvents_onDisconnectEventHandler();
    
    [TypeIdentifierAttribute("d1290a0c-156a-11d4-8356-00105a6bc646", "PRXHALib._ProxyHAEvents_onSettingsChangedEventHandler")]
    public delegate void _ProxyHAEvents_onSettingsChangedEventHandler(int dispid);
    
    [TypeIdentifierAttribute("d1290a0c-156a-11d4-8356-00105a6bc646", "PRXHALib._ProxyHAEvents_onHostStatusReportProgressEventHandler")]
    public delegate void _ProxyHAEvents_onHostStatusReportProgressEventHandler([In()] int nActivity, [In()] [MarshalAs(UnmanagedType.BStr)] string bstrInformation);
    
    /// <summary>
    /// hr arrives as an HRESULT through UnmanagedType.Error, and pCertError arrives as an interface
    /// pointer; each BSTR is converted to a .NET string.
    /// </summary>
    [TypeIdentifierAttribute("d1290a0c-156a-11d4-8356-00105a6bc646", "PRXHALib._ProxyHAEvents_onTestGatewayConnectionReportEventHandler")]
    public delegate void _ProxyHAEvents_onTestGatewayConnectionReportEventHandler([In()] [MarshalAs(UnmanagedType.BStr)] string bstrProtocol, [In()] [MarshalAs(UnmanagedType.BStr)] string bstrGatewayStationSpecifier, [In()] [MarshalAs(UnmanagedType.Error)] int hr, [In()] [MarshalAs(UnmanagedType.Interface)] PRXCMNLib.IProxyCertError pCertError);
    
    [TypeIdentifierAttribute("d1290a0c-156a-11d4-8356-00105a6bc646", "PRXHALib._ProxyHAEvents_onTransportErrorEventHandler")]
    public delegate void _ProxyHAEvents_onTransportErrorEventHandler([In()] int nID, [In()] [MarshalAs(UnmanagedType.BStr)] string strMessage);
}
