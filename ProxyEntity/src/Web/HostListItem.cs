/*
 * Pairs a host GUID with its station name for list display, with no logic.
 */
using Proxy.Common;
using System;

namespace Proxy.Entity.Web
{
    public class HostListItem : BrineLioBase
    {
        public Guid HostId { get; set; }
        public string StationName { get; set; }
    }
}
