// Part of the gateway stand-in (see ProxyGWClass.cs): a host group from the data file; its
// <member key="..."/> children name the member hosts; a member added or removed is written to the data file.
using System;
using System.Linq;
using System.Xml.Linq;
using PRXCMNLib;

namespace ProxyGWLib
{
    internal class GwGroup : IProxyGWGroup
    {
        private readonly XElement m_Element;
        private readonly ProxyGWClass m_Gateway;

        public GwGroup(XElement element, ProxyGWClass gateway)
        {
            m_Element = element;
            m_Gateway = gateway;
        }

        public string groupID => (string)m_Element.Attribute("groupID");
        public string groupName { get => (string)m_Element.Attribute("groupName"); set => m_Element.SetAttributeValue("groupName", value); }
        public string description { get => (string)m_Element.Attribute("description"); set => m_Element.SetAttributeValue("description", value); }
        public GroupType GroupType => (GroupType)((int?)m_Element.Attribute("GroupType") ?? 0);
        public int ordinal => (int?)m_Element.Attribute("ordinal") ?? 0;
        /// <summary>The group's own security; the gateway's data descriptor (its right to create and manage groups) counts too unless the group's DACL is protected.</summary>
        public IProxySecurity security => new GwSecurity((string)m_Element.Attribute("security"), typeof(GroupRights), m_Gateway.Caller, s => m_Gateway.SaveSecurity(m_Element, "security", s),
            new[] { (string)m_Element.Parent?.Attribute("security") }, true);
        public IProxySecurity sessionSecurity => Descriptor("sessionSecurity", typeof(SessionRights));
        public IProxySecurity hostSecurity => Descriptor("hostSecurity", typeof(HostRights));

        /// <summary>The group's host or session descriptor, which holds All Hosts' entries too unless its DACL is protected.</summary>
        internal GwSecurity Descriptor(string attribute, Type rights) => new GwSecurity((string)m_Element.Attribute(attribute), rights, m_Gateway.Caller,
            s => m_Gateway.SaveSecurity(m_Element, attribute, s), AllHosts(attribute), true);

        /// <summary>All Hosts' descriptor of that kind, which its subgroups (every other group) hold too unless their DACL is protected.</summary>
        private string[] AllHosts(string attribute) => GroupType == GroupType.groupTypeAllHosts ? null : m_Element.Parent?.Elements("group")
            .Where(g => (int?)g.Attribute("GroupType") == (int)GroupType.groupTypeAllHosts).Select(g => (string)g.Attribute(attribute)).ToArray();

        public IProxyGWHosts getHosts()
        {
            return new GwList(m_Element.Elements("member").Select(m => (object)m_Gateway.Host((string)m.Attribute("key"))).Where(h => h != null));
        }

        /// <summary>A host already a member stays one member.</summary>
        public void addHost(IProxyGWHost pHost) => m_Gateway.Edit(data => Same(data)?.Add(Same(data).Elements("member").Any(m => (string)m.Attribute("key") == pHost.key)
            ? null : new XElement("member", new XAttribute("key", pHost.key))));

        public void removeHost(IProxyGWHost pHost) => m_Gateway.Edit(data => Same(data)?.Elements("member").Where(m => (string)m.Attribute("key") == pHost.key).Remove());

        /// <summary>This group in a load of the data (the connection's, or the file's).</summary>
        private XElement Same(XElement data) => data.Elements("group").FirstOrDefault(g => (string)g.Attribute("groupID") == groupID);

        public void deleteGroup() => throw new NotSupportedException("deleteGroup is not available on the stand-in gateway.");
    }
}
