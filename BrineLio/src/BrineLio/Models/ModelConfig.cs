/*
 * Loads root URL, trusted-device and external-login settings from the database into a
 * RootUrlSettings object, and keeps process-wide startup state in static fields on GlobalState.
 * InitializeSettingsFromDatabase makes three configuration reads on one data manager and never
 * throws: a failure is logged and the partly filled object is returned. Only Initialized is read
 * and written under a lock; the other static fields have no synchronization.
 */
using Proxy.Log;
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace BrineLio.Models;

public class GlobalState
{
    private static bool init_ = false;
    /// <summary>
    /// Single lock object shared by the getter and setter of Initialized, so reads and writes of
    /// the flag are serialized.
    /// </summary>
    private static object syncInit = new object();
    public static bool Initialized
    {
        get
        {
            lock (syncInit)
            {
                return init_;
            }
        }
        set
        {
            lock (syncInit)
            {
                init_ = value;
            }
        }
    }

    public static RootUrlSettings StartupConfiguration;
    public static Exception StartupException;

    /// <summary>
    /// One WebConsoleKey for the life of the WebConsole.
    /// </summary>
    public static string WebConsoleKey;
       
    /// <summary>
    /// Safe LowerCase version of configured url.
    /// </summary>
    public static string RootUriInternalLowerCase;
    /// <summary>
    /// Safe LowerCase version of configured path prefix.
    /// </summary>
    public static string PathPrefixInternal;

    /// <summary>
    /// Safe LowerCase version of configured url.
    /// </summary>
    public static string RootUriExternalLowerCase;
    /// <summary>
    /// Safe LowerCase version of configured path prefix.
    /// </summary>
    public static string PathPrefixExternal;

    /// <summary>
    /// Cache of recent RemoteAddresses.
    /// </summary>
    public static ConcurrentDictionary<string, string> RemoteAddressMap;
}

public class RootUrlSettings
{
    public string IdentityManagerRoot;
    public string WebConsoleRootInternal;
    public string WebConsoleRootExternal;
    public string TrustedDeviceList;
    public bool ExternalLoginAllowed;

    /// <summary>
    /// Gets and sets the ROOT_URL_SETTINGS configurations from the database.
    /// </summary>
    /// <returns></returns>
    public static RootUrlSettings InitializeSettingsFromDatabase()
    {
        // Created before the try so a failure part-way still returns an object; fields not yet
        // reached stay null or false.
        RootUrlSettings settings = new RootUrlSettings();
        try
        {
            using (Proxy.Data.PrxConfigDataManager pConfigDataMgr = new Proxy.Data.PrxConfigDataManager())
            {
                foreach (Proxy.Entity.Common.ProxyConfig c in pConfigDataMgr.GetRootUrlConfiguration())
                {
                    switch (c.ConfigKey)
                    {
                        case "IdentityManagerRoot":
                            settings.IdentityManagerRoot = c.ConfigValue.Last() == '/' ? c.ConfigValue : c.ConfigValue + "/";
                            break;
                        case "WebConsoleRootInternal":
                            settings.WebConsoleRootInternal = c.ConfigValue.Last() == '/' ? c.ConfigValue : c.ConfigValue + "/";
                            break;
                        case "WebConsoleRootExternal":
                            settings.WebConsoleRootExternal = c.ConfigValue.Last() == '/' ? c.ConfigValue : c.ConfigValue + "/";
                            break;
                        // Unknown keys are ignored; if a key repeats, the last row read wins.
                        default: break;
                    }
                }

                string net_ClientWarningDisplayTime, net_MaxTrustedDeviceDays, net_TrustedDeviceList;
                // Of the three network values, only the trusted device list is kept on the
                // settings.
                pConfigDataMgr.GetNetworkConfiguration(out net_ClientWarningDisplayTime, out net_MaxTrustedDeviceDays, out net_TrustedDeviceList);

                settings.TrustedDeviceList = net_TrustedDeviceList;
                
                Proxy.Entity.Common.ProxyConfigCollection webConsoleSettings = pConfigDataMgr.GetWebConsoleConfiguration();

                // Defaults to false when the key is absent from the web console configuration.
                settings.ExternalLoginAllowed = false;
                Proxy.Entity.Common.ProxyConfig externalLoginAllowed = webConsoleSettings.Where(p => p.ConfigKey.Equals("ExternalLoginAllowed")).FirstOrDefault();
                if (externalLoginAllowed != null)
                {
                    // Convert.ToBoolean accepts "true" or "false" in any case and returns false
                    // for null; any other text throws FormatException, which is caught below.
                    settings.ExternalLoginAllowed = Convert.ToBoolean(externalLoginAllowed.ConfigValue);
                }
                Proxy.Log.LogManager.PrxLog.WriteDebug("IN ROOT URL SETTINGS: the external login allowed property is {0}.", new object[] { settings.ExternalLoginAllowed });
                
            }
        }
        catch (Exception e)
        {
            // Errors are logged and swallowed, so callers cannot tell a failed read from missing
            // keys.
            Proxy.Log.LogManager.PrxLog.WriteDebug("ERROR in RootUrlSettings InitializeSettings, could not read ROOT URL SETTINGS.");
            Proxy.Log.LogManager.PrxLog.WriteException(e);
        }

        return settings;
    }
}
