/*
 * Event data identifying one group by Guid; without an argument the id is Guid.Empty, never null.
 */
using System;

namespace Proxy.Entity.Common
{
    public class ProxyGroupEventArgs : EventArgs
    {
        public Guid GroupId { get; private set; }

        public ProxyGroupEventArgs()
        {
            this.GroupId = Guid.Empty;
        }

        public ProxyGroupEventArgs(Guid gId)
        {
            this.GroupId = gId;
        }
    }
}
