// Interop members of the gateway SDK that the console's configuration pages reach and that were
// not in the tree: the system information reports the gateway keeps, and an immediate poll of a
// polling range. Members are only those called.
namespace ProxyGWLib
{
    public interface IProxyGWSysInfoReports
    {
        IProxyGWSysInfoReport[] getSysInfoReports();
        string readSysInfoReport(string bstrName);
        void deleteSysInfoReport(string bstrName);
    }

    /// <summary>A report by its file name (no folder) and when it was written (UTC).</summary>
    public interface IProxyGWSysInfoReport
    {
        string name { get; }
        System.DateTime created { get; }
    }

    public interface IProxyGWPolling
    {
        /// <summary>Polls the address (range) at once with the protocol ("IP" or "TCP", "|port" optional).</summary>
        void pollNow(string bstrProtocol, string bstrAddress);
    }
}
