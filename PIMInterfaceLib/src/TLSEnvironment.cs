using System;
using Proxy.Log;

/// <summary>
/// Sets the process-wide TLS protocols for System.Net before a request is made, choosing by the OS
/// version number.
/// </summary>
public static class TLSEnvironment
{
    /// <summary>
    /// Determine whether to use Transport Layer Security version 1.2 only or version 1.2 together with 1.3
    /// OS versions from 10.0.20348 onwards (and any later major/minor version) get TLSv1.2 + TLSv1.3
    /// Older OS versions get TLSv1.2 only
    /// </summary>
    public static void ConfigureTLSSecureProtocol()
    {
        Version osVersion = Environment.OSVersion.Version;
        // For example, 10.0.19045 gets TLS 1.2 only, while 10.0.20348, 10.1.x and 11.x get TLS 1.2
        // and 1.3.
        if (osVersion.Major > 10 || (osVersion.Major == 10 && osVersion.Minor > 0) || (osVersion.Major == 10 && osVersion.Minor == 0 && osVersion.Build >= 20348))
        {
            // This assignment replaces the whole process-wide setting, so any protocol not listed
            // here is turned off.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12 | System.Net.SecurityProtocolType.Tls13;
            LogManager.PrxLog.WriteInfo("TLSEnvironment.ConfigureTLSSecureProtocol found OS={0}.{1}.{2} and enabled TLSv1.2 + TLSv1.3", osVersion.Major, osVersion.Minor, osVersion.Build);
        }
        else
        {
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            LogManager.PrxLog.WriteInfo("TLSEnvironment.ConfigureTLSSecureProtocol found OS={0}.{1}.{2} and enabled TLSv1.2 ONLY", osVersion.Major, osVersion.Minor, osVersion.Build);
        }
    }
}
