/*
 * Plain holder for an error code, error text, workstation id and key, all settable strings.
 */
namespace Proxy.Entity.Common
{
    public class SessionError
    {
        public string ErrorCode { get; set; }
        public string ErrorText { get; set; }
        public string WorkstationId { get; set; }
        public string key { get; set; }
    }
}
