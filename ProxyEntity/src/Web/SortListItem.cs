/*
 * Text/value pair used for dropdown choices, such as the lists Settings builds.
 */
using Proxy.Common;

namespace Proxy.Entity.Web
{
    public class SortListItem : BrineLioBase
    {
        public string Text { get; set; }
        public string Value { get; set; }
    }
}
