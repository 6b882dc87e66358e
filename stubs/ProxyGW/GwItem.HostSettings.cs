// Part of the gateway stand-in (see ProxyGWClass.cs): a host's own descriptors, as its host
// administration (ProxyHAClass) reads them. Until one is set it is the host's gateway descriptor;
// the host's groups hand their host descriptors down to either unless its DACL is protected.
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using PRXCMNLib;

namespace ProxyGWLib
{
    internal partial class GwItem
    {
        internal XElement Element => m_Element;

        public IProxySecurity adminSecurity => Own();
        public IProxySecurity serviceSecurity => Own();
        public IProxySecurity settingsSecurity => Own();
        public IProxySecurity tsUsersSecurity => Own();

        private IProxySecurity Own([CallerMemberName] string name = null) =>
            new GwSecurity(S(name) ?? S("security"), typeof(HostRights), m_Gateway.Caller, s => m_Gateway.SaveSecurity(m_Element, name, s),
                GroupSecurity("hostSecurity"));
    }

    public partial class ProxyGWClass
    {
        /// <summary>A host's setting is its attribute of that name (any case) when it has one, else a &lt;setting name value/&gt; of the host.</summary>
        internal void SaveHostSettings(string hostKey, string[] names, string[] values)
        {
            Edit(data =>
            {
                XElement host = Host(hostKey, data)?.Element;
                if (host == null)
                    return;
                for (int i = 0; i < names.Length; i++)
                {
                    XAttribute own = PRXHALib.ProxyHAClass.Attribute(host, names[i]);
                    if (own != null)
                    {
                        own.Value = values[i];
                        continue;
                    }
                    XElement setting = PRXHALib.ProxyHAClass.Setting(host, names[i]);
                    if (setting == null)
                        host.Add(setting = new XElement("setting", new XAttribute("name", names[i])));
                    setting.SetAttributeValue("value", values[i]);
                }
            });
        }

        /// <summary>The masters connected to the host are dropped from the gateway's active data.</summary>
        internal void DisconnectMasters(string hostKey) => Edit(data => data.Elements("activeMaster").Where(m => (string)m.Attribute("hostKey") == hostKey).Remove());
    }
}
