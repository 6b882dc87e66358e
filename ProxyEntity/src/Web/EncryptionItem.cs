/*
 * Holds one encryption option as a code with its description text.
 */
using Proxy.Common;

namespace Proxy.Entity.Web
{
    // inner PR class
    public class EncryptionItem : BrineLioBase
    {
        public string EncCode { get; set; }
        public string EncDescription { get; set; }
    }
}
