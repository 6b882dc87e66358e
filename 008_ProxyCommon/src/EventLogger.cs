using Proxy.Log;

namespace Proxy.Common
{
    /// <summary>Events a product component reports to the administrator.</summary>
    public enum EventId
    {
        AuthenticationProviderServiceAvailable = 1000,
        AuthenticationProviderServiceConnectionError = 1001,
    }

    /// <summary>
    /// Reports product events under a source name. There is no Windows event log under Mono, so
    /// each event goes to the product log with its id and insertion strings.
    /// </summary>
    public class EventLogger
    {
        public EventLogger(string source) { Source = source; }

        public string Source { get; }

        public void LogEvent(EventId id, params string[] args)
        {
            string text = string.Format("{0} event {1} ({2}) {3}", Source, (int)id, id, string.Join(" ", args)).TrimEnd();
            if (id.ToString().EndsWith("Error"))
                LogManager.PrxLog.WriteError("{0}", text);
            else
                LogManager.PrxLog.WriteInfo("{0}", text);
        }
    }
}
