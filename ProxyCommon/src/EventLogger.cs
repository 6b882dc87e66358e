using Proxy.Log;

namespace Proxy.Common
{
    /// <summary>Event message ids; the top two bits are the severity (1 informational, 2 warning, 3 error).</summary>
    public enum EventId : uint
    {
        AuthenticationProviderServiceAvailable = 0x400303E8,
        AuthenticationProviderServiceConnectionError = 0xC00303E9,
    }

    /// <summary>
    /// Reports product events under a source name. There is no Windows event log under Mono, so
    /// each event goes to the product log with its id, at the level its severity bits give.
    /// </summary>
    public class EventLogger
    {
        public EventLogger(string source) { Source = source; }

        public string Source { get; }

        public void LogEvent(EventId id, params string[] args) => LogEvent((uint)id, args);

        public void LogEvent(uint id, params string[] args)
        {
            string text = string.Format("{0} event 0x{1:X8} {2}", Source, id, string.Join(" ", args ?? new string[0])).TrimEnd();
            switch (id >> 30)
            {
                case 3: LogManager.PrxLog.WriteError("{0}", text); break;
                case 2: LogManager.PrxLog.WriteWarning("{0}", text); break;
                default: LogManager.PrxLog.WriteInfo("{0}", text); break;
            }
        }
    }
}
