/*
 * Holds process-wide static state and works out a request's real client address.
 * EvaluateClientIpAddress walks the X-Forwarded-For chain from the nearest hop outward. It uses
 * the trusted device list and the local network lists from StartupConfiguration. IsIPAddressLocal
 * then classifies the chosen address against the local network lists. Both methods read
 * StartupConfiguration, so it must be loaded before either is called.
 */
using IdentityServer3.Core.Models;
using IdentityServer3.Core.Validation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

using Proxy.Log;

namespace ProxyIdentityManager
{
    public class GlobalState
    {
        public static SettingsModel StartupConfiguration;
        public static X509Certificate2 SigningCertificate;

        public static Exception StartupException;

        public static List<Client> _clients;
        public static ClientSecretValidator _clientValidator;
        public static BadPasswordManager _badPasswordManager;

        /// <summary>
        /// Picks the client address from the forwarded chain. With no X-Forwarded-For, remoteAddr
        /// is returned as is. Otherwise hops are checked nearest first, and trusted devices are
        /// passed over. The first untrusted hop that does not follow a trusted one is chosen. An
        /// untrusted hop that does follow a trusted one is chosen only if it is outside the local
        /// network; otherwise it is remembered and the walk goes on. Example: chain a, b with a
        /// trusted remote r gives the order r, b, a. If b is local, r is skipped, b is remembered,
        /// and a is returned.
        /// </summary>
        public static string EvaluateClientIpAddress(string xForwardedFor, string remoteAddr)
        {
            //  save these since they are getting loaded from the DB
            string netAddrList = StartupConfiguration.LocalNetworkAddresses;
            // Like the line above, these reads sit outside the try, so a null StartupConfiguration
            // throws to the caller instead of being logged.
            string netAddrExcepList = StartupConfiguration.LocalNetworkAddressExceptions;
            string trustedDeviceList = StartupConfiguration.TrustedDeviceList;

            string clientIpAddress = string.Empty;
            string tempLocalAddress = string.Empty;
            bool foundTakAddr = false;
            bool evalLocalNet = false;
            bool evalLocalNetExcep = false;
            try
            {
                LogManager.PrxLog.WriteInfo("ProxyUtils::EvaluateClientIpAddress - xForwardedFor: {0}, remoteAddr: {1}, netAddrList: {2}, netAddrExcepList: {3}, trustedDeviceList: {4}",
                                            xForwardedFor, remoteAddr, netAddrList, netAddrExcepList, trustedDeviceList);

                if (string.IsNullOrEmpty(xForwardedFor))
                {
                    LogManager.PrxLog.WriteInfo("ProxyUtils::EvaluateClientIpAddress - empty xForwardedFor value, selecting remoteAddr as ClientIpAddress");
                    clientIpAddress = remoteAddr;
                }
                else
                {
                    LogManager.PrxLog.WriteInfo("ProxyUtils::EvaluateClientIpAddress - includes xForwardedFor try to find client's IP Address");

                    ProxySDKv10.IProxyNetworkUtilities INetUtils = new ProxySDKv10.ProxyNetworkUtilities();
                    // Appending remoteAddr makes it the first entry after reversing. With "a, b"
                    // and r the order is r, "b", "a"; each entry is trimmed of surrounding
                    // whitespace.
                    string combinedIPAddressList = xForwardedFor + "," + remoteAddr;
                    LogManager.PrxLog.WriteInfo("ProxyUtils::EvaluateClientIpAddress - IPAddresslist before reversing {0}", combinedIPAddressList);

                    // Evaluate the IP addresses: Note that Reverse() respect the order of compound IP address (XFF + RA).
                    var ipAddressList = new List<string>(combinedIPAddressList.Split(',').Select(s => s.Trim()));
                    ipAddressList.Reverse();
                    foreach (var item in ipAddressList)
                    {
                        string evalValue = string.Empty;
                        // If IPv6, trim the square brackets, port, etc
                        if (item.StartsWith("["))
                        {
                            // Takes the text between '[' and ']', so a bracketed host with a port
                            // keeps only the host. A '[' with no ']' makes Substring throw, which
                            // ends the whole evaluation in the outer catch.
                            evalValue = item.Substring(1, item.IndexOf("]") - 1);
                        }
                        // If IPv4, remove the port
                        else if (item.Count(c => c.Equals(char.Parse(":"))) == 1)
                        {
                            evalValue = item.Substring(0, item.IndexOf(":"));
                        }
                        else
                        {
                            evalValue = item;
                        }

                        evalLocalNet = false;
                        evalLocalNetExcep = false;
                        try
                        {
                            // A nonzero result means the address is in the trusted device list; no
                            // exception list is applied here.
                            evalLocalNet = (INetUtils.EvaluateLocalNetworkAddressWithExceptions(evalValue, trustedDeviceList, string.Empty) == 0 ? false : true);
                        }
                        catch (Exception)
                        {
                            LogManager.PrxLog.WriteWarning("ProxyUtils::EvaluateClientIpAddress");
                            LogManager.PrxLog.WriteWarning(String.Format("EvaluateLocalNetworkAddressWithExceptions threw exception for IpAddress{0} with TrustedDeviceList {1}", evalValue, trustedDeviceList));
                            // An address that cannot be evaluated is skipped, and foundTakAddr
                            // keeps its value for the next hop.
                            continue;
                        }

                        // If the remote address itself is untrusted, it is the client. The
                        // comparison is on raw strings, so it matches only when the stripped value
                        // equals remoteAddr exactly.
                        if (evalValue.Equals(remoteAddr) && !evalLocalNet)
                        {
                            clientIpAddress = evalValue;
                            break;
                        }
                        else if (evalLocalNet)
                        {
                            // A trusted hop is passed over but remembered as a fallback. It also
                            // marks the next untrusted hop for the local network test.
                            foundTakAddr = true;
                            tempLocalAddress = evalValue;
                        }
                        else
                        {
                            // An untrusted hop that does not follow a trusted one is the client.
                            // One that does follow a trusted one clears the mark and goes on to
                            // the local network test below.
                            if (foundTakAddr) { foundTakAddr = false; }
                            else
                            {
                                clientIpAddress = evalValue;
                                break;
                            }
                            try
                            {
                                // Tests the address against the local network list minus its
                                // exceptions; a nonzero result means local.
                                evalLocalNetExcep = (INetUtils.EvaluateLocalNetworkAddressWithExceptions(evalValue, netAddrList, netAddrExcepList) == 0 ? false : true);
                            }
                            catch (Exception)
                            {
                                LogManager.PrxLog.WriteWarning("ProxyUtils::EvaluateClientIpAddress");
                                LogManager.PrxLog.WriteWarning(String.Format("EvaluateLocalNetworkAddressWithExceptions threw exception for IpAddress{0} with LocalNetworkAddress {1} & LocalNetworkAddressException {2}", evalValue, netAddrList, netAddrExcepList));
                                continue;
                            }

                            if (!evalLocalNetExcep)
                            {
                                clientIpAddress = evalValue;
                                break;
                            }
                            else
                            {
                                // A local hop is kept as the fallback and the walk goes on.
                                // Because the mark is now cleared, the next untrusted hop is
                                // returned directly.
                                tempLocalAddress = evalValue;
                            }
                        }
                    }

                    // When no hop was chosen, the last remembered trusted or local hop is used
                    // first, and remoteAddr below is the final fallback.
                    if (String.IsNullOrEmpty(clientIpAddress) && !String.IsNullOrEmpty(tempLocalAddress))
                    {
                        clientIpAddress = tempLocalAddress;
                    }

                    if (String.IsNullOrEmpty(clientIpAddress))
                    {
                        clientIpAddress = remoteAddr;
                    }
                }
            }
            catch (Exception except)
            {
                // Any other failure is logged, and whatever was chosen so far is returned, which
                // may be an empty string.
                LogManager.PrxLog.WriteWarning("ProxyUtils::EvaluateClientIpAddress");
                LogManager.PrxLog.WriteException(except);
            }
            LogManager.PrxLog.WriteInfo("ProxyUtils::EvaluateClientIpAddress - Computed Client IpAddress: {0}", clientIpAddress);
            return clientIpAddress;
        }

        /// <summary>
        /// Resolves the client address, then tests it against the local network list minus its
        /// exceptions. Any failure, including a missing StartupConfiguration, is logged and reports
        /// the address as external (false).
        /// </summary>
        public static bool IsIPAddressLocal(string xForwardedFor, string remoteAddr)
        {
            bool isIPAddressLocal = false;
            try
            {
                string clientIpAddress = EvaluateClientIpAddress(xForwardedFor, remoteAddr);
                ProxySDKv10.IProxyNetworkUtilities INetUtils = new ProxySDKv10.ProxyNetworkUtilities();
                isIPAddressLocal = (INetUtils.EvaluateLocalNetworkAddressWithExceptions(clientIpAddress,
                                                                                    StartupConfiguration.LocalNetworkAddresses,
                                                                                    StartupConfiguration.LocalNetworkAddressExceptions) == 0
                   ? false
                   : true);
            }
            catch (Exception except)
            {
                LogManager.PrxLog.WriteWarning("Error evaluating local Network address");
                LogManager.PrxLog.WriteException(except);
                isIPAddressLocal = false;
            }
            LogManager.PrxLog.WriteInfo("GlobalState::IsIPAddressLocal - Computed IP='{0}' X-Forwarded-For='{1}' is {2}",
                                        remoteAddr,
                                        xForwardedFor,
                                        isIPAddressLocal ? "Internal" : "External");

            return isIPAddressLocal;
        }
    }
}
