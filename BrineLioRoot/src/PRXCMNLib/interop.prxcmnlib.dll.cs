/*
 * Declares a COM interface extending IProxyNetworkUtilities with one method that takes an IP
 * address, a list of local network addresses and a list of exceptions as BSTR strings, and returns
 * an int.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace PRXCMNLib
{
  [Guid("D1290D1B-156A-11D4-8356-00105A6BC646")]
  [ComImport]
  [TypeIdentifier]
  public interface IProxyNetworkUtilities2 : IProxyNetworkUtilities
  {
    [DispId(1610809344)]
    int EvaluateLocalNetworkAddressWithExceptions([In] [MarshalAs(UnmanagedType.BStr)] string bstrInputIPAddress, [In] [MarshalAs(UnmanagedType.BStr)] string bstrLocalNetworkAddresses, [In] [MarshalAs(UnmanagedType.BStr)] string bstrLocalNetworkAddressExceptions);
  }
}
