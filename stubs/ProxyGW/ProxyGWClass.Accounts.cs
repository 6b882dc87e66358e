// Part of the gateway stand-in (see ProxyGWClass.cs): a descriptor the console sets is kept in the
// data file, so every connection to the gateway reads it.
using System.IO;
using System.Xml.Linq;

namespace ProxyGWLib
{
    public partial class ProxyGWClass
    {
        internal void SaveSecurity(XElement element, string attribute, string sddl)
        {
            lock (m_Lock)
            {
                element.SetAttributeValue(attribute, sddl);
                if (DataPath == null || !File.Exists(DataPath))
                    return;
                EditFile(file => (element.Parent == null ? file : Match(file, element))?.SetAttributeValue(attribute, sddl));
                m_Stamp = File.GetLastWriteTimeUtc(DataPath);
            }
        }

        private static XElement Match(XElement file, XElement element)
        {
            string id = (string)element.Attribute("key") ?? (string)element.Attribute("groupID");
            foreach (XElement e in file.Elements(element.Name))
                if (((string)e.Attribute("key") ?? (string)e.Attribute("groupID")) == id)
                    return e;
            return null;
        }
    }
}
