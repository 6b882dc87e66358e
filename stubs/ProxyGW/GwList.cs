// Part of the gateway stand-in (see ProxyGWClass.cs): the collections the gateway hands out.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ProxyGWLib
{
    internal class GwList : IProxyGWHosts, IProxyGWGroups, IProxyGWSessions, IProxyGWActiveHosts, IProxyGWActiveMasters,
        IProxyGWClientConnections, IProxyGWActiveRecordings, IProxyGWHostCtrlConnections, IProxyGWActiveConcurrentUsers, PRXCMNLib.IProxyProtocolDescriptors
    {
        private readonly List<object> m_Items;

        public GwList(IEnumerable<object> items)
        {
            m_Items = items.ToList();
        }

        public int Count => m_Items.Count;

        public IEnumerator GetEnumerator() => m_Items.GetEnumerator();

        /// <summary>By position or by name (groups) / key (active hosts), as the gateway indexes.</summary>
        IProxyGWGroup IProxyGWGroups.Item(object varIndex) =>
            varIndex is int i ? (IProxyGWGroup)m_Items[i] : m_Items.Cast<IProxyGWGroup>().FirstOrDefault(g => g.groupName == (string)varIndex);

        IProxyGWActiveHost IProxyGWActiveHosts.Item(object varIndex) =>
            varIndex is int i ? (IProxyGWActiveHost)m_Items[i] : m_Items.Cast<IProxyGWActiveHost3>().FirstOrDefault(h => h.key == (string)varIndex);
    }
}
