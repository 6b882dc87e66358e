/*
 * Records one web session: its id, user, client and host strings, start time, optional end time
 * and an active flag.
 */
namespace Proxy.Entity.Web
{
    public class WebSession : BrineLioBase
    {
        public string SessionId
        {
            get;
            set;
        }
        public string SessionUser
        {
            get;
            set;
        }
        public string SessionClient
        {
            get;
            set;
        }
        public string SessionHost
        {
            get;
            set;
        }
        public System.DateTime SessionStart
        {
            get;
            set;
        }
        /// <summary>
        /// Nullable, unlike SessionStart, and independent of SessionActive, which is set
        /// separately.
        /// </summary>
        public System.DateTime? SessionEnd
        {
            get;
            set;
        }
        public bool SessionActive
        {
            get;
            set;
        }
    }
}
