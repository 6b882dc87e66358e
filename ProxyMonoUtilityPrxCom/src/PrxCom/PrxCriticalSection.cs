using System;
using System.Threading;

namespace Proxy.Mono.Utility.PrxCom
{
    /// <summary>
    /// A re-entrant critical section (the managed form of a Win32 CRITICAL_SECTION).
    /// </summary>
    public class PrxCriticalSection
    {
        private readonly object sync = new object();

        public void Enter() { Monitor.Enter(sync); }
        public void Leave() { Monitor.Exit(sync); }
    }

    /// <summary>
    /// Holds a critical section for the extent of a using block; creates the section on first use.
    /// </summary>
    public sealed class SimpleLock : IDisposable
    {
        private PrxCriticalSection held;

        public SimpleLock(ref PrxCriticalSection crit, bool enter)
        {
            if (crit == null)
                crit = new PrxCriticalSection();
            if (enter)
            {
                crit.Enter();
                held = crit;
            }
        }

        public void Dispose()
        {
            held?.Leave();
            held = null;
        }
    }
}
