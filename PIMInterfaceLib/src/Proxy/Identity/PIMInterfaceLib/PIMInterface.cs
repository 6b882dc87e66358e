/*
 * Exposes the PIM operations to COM clients such as VBScript through a COM-visible class that
 * forwards each call to a PIMInterface_v11 instance created in its constructor. Most members catch
 * .NET exceptions and rethrow them as COMException, keeping the message and attaching the original
 * as the inner exception. The token and membership methods forward calls without this wrapping. A
 * private nested COMPIMConfiguration applies the same wrapping to the write-once settings of a
 * PIMConfiguration it owns.
 */
using System;
using ProxySDKv10;
using System.Runtime.InteropServices;
using Proxy.Interface.Log;
using Proxy.Identity.Log;

namespace Proxy.Identity.PIMInterfaceLib
{
    /// <summary>
    /// The fixed Guid is the class identity that COM clients use to create this object, so changing
    /// it breaks existing registrations. With ClassInterfaceType.None, COM sees only the members of
    /// IPIMInterface.
    /// </summary>
    [Guid("F6323236-2910-11E2-A0AC-005056C00008")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class PIMInterface : IPIMInterface
    {
        /// <summary>
        /// Adapter around a private PIMConfiguration: the getters pass values through, and each
        /// setter turns the write-once exception into a COMException with the same message.
        /// </summary>
        private class COMPIMConfiguration : IPIMConfiguration
        {
            private PIMConfiguration configuration_;
            public COMPIMConfiguration()
            {
                configuration_ = new PIMConfiguration();
            }
            public Proxy.Interface.Log.IParentDiagnosticLogSink Logger
            {
                set
                {
                    try
                    {
                        // If forwarding throws, the PrxLog copy below is skipped and the caller
                        // gets a COMException.
                        configuration_.Logger = value;
                        // a service started up the PIMInterface, so that its PrxLog instance is pointed to the one its passed in during the COM part of initialisation
                        Proxy.Log.LogManager.PrxLog = Proxy.Identity.Log.LogManager.PrxLog;
                    }
                    catch (Exception e)
                    {
                        throw new COMException(e.Message, e);
                    }
                }
            }

            public PIMLocalAccessFlags localAccessFlags
            {
                get
                {
                    return configuration_.localAccessFlags;
                }

                set
                {
                    try
                    {
                        configuration_.localAccessFlags = value;
                    }
                    catch (Exception e)
                    {
                        throw new COMException(e.Message, e);
                    }
                }
            }
            public string serverURL
            {
                get
                {
                    return configuration_.serverURL;
                }

                set
                {
                    try
                    {
                        configuration_.serverURL = value;
                    }
                    catch (Exception e)
                    {
                        throw new COMException(e.Message, e);
                    }
                }
            }

            public String PIMAPIClient
            {
                get
                {
                    return configuration_.PIMAPIClient;
                }

                set
                {
                    try
                    {
                        configuration_.PIMAPIClient = value;
                    }
                    catch (Exception e)
                    {
                        throw new COMException(e.Message, e);
                    }
                }
            }

            public String PIMAPIKey
            {
                get
                {
                    return configuration_.PIMAPIKey;
                }

                set
                {
                    try
                    {
                        configuration_.PIMAPIKey = value;
                    }
                    catch (Exception e)
                    {
                        throw new COMException(e.Message, e);
                    }
                }
            }
        }

        private PIMInterface_v11 piminterfacenet_;
        public PIMInterface()
        {
            // Created once per COM object; all members below share this instance and any state it
            // keeps between calls.
            piminterfacenet_ = new PIMInterface_v11();
        }
        public IPIMConfiguration configuration
        {
            get
            {
                // Passed straight through without a try block, unlike most members.
                return piminterfacenet_.configuration;
            }
        }
        public String accountAuthorities
        {
            get
            {
                try
                {
                    // A COMException raised underneath is rethrown as is, so it is not nested
                    // inside a second COMException; every other exception is wrapped with its
                    // message.
                    return piminterfacenet_.accountAuthorities;
                }
                catch (COMException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    throw new COMException(e.Message, e);
                }
            }
        }
        public String computerAuthorities
        {
            get
            {
                try
                {
                    return piminterfacenet_.computerAuthorities;
                }
                catch (COMException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    throw new COMException(e.Message, e);
                }
            }
        }
        public IPIMAccountCollection SearchForAccounts(String Authority, String SearchText, PIMSearchFlags Flags, int SizeLimit)
        {
            try
            {
                // Here every exception, including an existing COMException, is wrapped again, so a
                // COM error from below arrives as the inner exception.
                return piminterfacenet_.SearchForAccounts(Authority, SearchText, Flags, SizeLimit);
            }
            catch (Exception e)
            {
                throw new COMException(e.Message, e);
            }
        }
        // vbscript does not resolve the physical type, so we give back a string here
        public String GetDistinguishedNameForComputer(String Authority, String MachineName)
        {
            try
            {
                return piminterfacenet_.GetDistinguishedNameForComputer(Authority, MachineName);
            }
            catch (Exception e)
            {
                throw new COMException(e.Message, e);
            }
        }
        // vbscript does not resolve enum types
        public String GetPIMOperationMode
        {
            get
            {
                try
                {
                    return piminterfacenet_.GetPIMOperationMode;
                }
                catch (Exception e)
                {
                    throw new COMException(e.Message, e);
                }
            }
        }
        public String GetPIMPreferUPNname
        {
            get
            {
                try
                {
                    return piminterfacenet_.GetPIMPreferUPNname;
                }
                catch (Exception e)
                {
                    throw new COMException(e.Message, e);
                }
            }
        }
        public String GetPIMRequireLDAPS
        {
            get
            {
                try
                {
                    return piminterfacenet_.GetPIMRequireLDAPS;
                }
                catch (Exception e)
                {
                    throw new COMException(e.Message, e);
                }
            }
        }
        // vbscript works better with an interface running on top of pure .net interface 
        public IProxyNamedValues GetPIMSignonInfo()
        {
            try
            {
                var item = piminterfacenet_.GetPIMSignonInfo();

                // A null result is turned into an exception so that it reaches the catch. The COM
                // caller then sees the fixed message "ERROR in GetPIMSignonInfo" with the cause as
                // the inner exception, instead of a null object.
                if (item == null)
                    throw new Exception("null return value");
                return item;
            }
            catch (Exception e)
            {
                throw new COMException("ERROR in GetPIMSignonInfo",e);
            }
        }

        public IPIMAccount ValidateToken(string accessToken, string refreshToken, out string groupMemberships)
        {
            // There is no try block, so any exception from token validation reaches the COM layer
            // unwrapped. groupMemberships is whatever the inner call assigns.
            return piminterfacenet_.ValidateToken(accessToken, refreshToken, out groupMemberships);
        }

        public String RefreshToken(string refreshTokenIn, out String refreshTokenOut)
        {
            // Forwards the call as is; the new refresh token comes back through the out parameter,
            // separate from the returned string.
            return piminterfacenet_.RefreshToken(refreshTokenIn, out refreshTokenOut);
        }
        public String GetMembershipsForComputer(string Authority, string MachineName)
        {
            // Also forwarded without exception wrapping.
            return piminterfacenet_.GetMembershipsForComputer(Authority, MachineName);
        }
    }
}
