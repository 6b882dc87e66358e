// Part of the gateway stand-in (see ProxyGWClass.cs): the hosts page's actions. Wake-up and status
// requests change the loaded data only; a stopped instance and a deleted or disconnected item are written
// to the data file too, so the companion service's import follows them.
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace ProxyGWLib
{
    internal partial class GwItem : IProxyGWHost9
    {
        /// <summary>A stopped host instance is no longer running.</summary>
        public void stopHostInstance()
        {
            string itemKey = key;
            m_Gateway.Edit(data => data.Elements(m_Element.Name).FirstOrDefault(h => (string)h.Attribute("key") == itemKey)?.SetAttributeValue("isRunning", 0));
        }

        /// <summary>Records when the request was made (a wake-up packet, a status poll).</summary>
        private void Stamp(string attribute) =>
            m_Element.SetAttributeValue(attribute, DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));

        /// <summary>A deleted host leaves its groups too; a disconnected active item is gone.</summary>
        private void Delete()
        {
            string itemKey = key;
            if (m_Element.Name.LocalName == "host")
                m_Gateway.Edit(data => data.Elements("group").Elements("member").Where(m => (string)m.Attribute("key") == itemKey).Remove());
            m_Gateway.Remove(m_Element);
        }
    }
}
