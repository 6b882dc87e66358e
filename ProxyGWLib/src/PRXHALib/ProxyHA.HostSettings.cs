namespace PRXHALib
{
    using PRXCMNLib;

    /// <summary>
    /// Host administration of a connected host (ProxyHA): its settings by name (values in
    /// invariant text), its own descriptors, its masters and its system information reports.
    /// </summary>
    public interface IProxyHAAdmin
    {
        IProxySecurity adminSecurity { get; }
        IProxySecurity serviceSecurity { get; }
        IProxySecurity settingsSecurity { get; }
        IProxySecurity tsUsersSecurity { get; }
        /// <summary>The setting's value, null when the host has none.</summary>
        string getSetting(string bstrName);
        void putSettings(string[] names, string[] values);
        void disconnectAllMasters();
        /// <summary>Writes a report of the host and returns its name.</summary>
        string generateSysInfo();
        string[] getSysInfoReports();
        System.DateTime getSysInfoReportCreated(string bstrName);
        string readSysInfoReport(string bstrName);
        void deleteSysInfoReport(string bstrName);
        /// <summary>A setting of the host changed (its number in the host's settings).</summary>
        event System.Action<int> onSettingsChanged;
    }
}
