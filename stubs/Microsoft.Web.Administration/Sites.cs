// Stand-in for IIS (Microsoft.Web.Administration): sites, their bindings, applications and
// virtual directories as kept in the stand-in's applicationHost.config.
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    /// <summary>
    /// Sites, bindings, applications and virtual directories are views over nested XML elements.
    /// Each collection is built afresh on every access, and edits go straight into the XML.
    /// </summary>
    public class SiteCollection : ConfigurationElementCollectionBase<Site>
    {
        internal SiteCollection(XElement xml, ServerManager manager) : base(xml, "site") { }

        internal override Site Wrap(XElement item) => new Site(item);

        public Site this[string name] => this.FirstOrDefault(s => s.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
    }

    public class Site : ConfigurationElement
    {
        internal Site(XElement xml) : base(xml) { }

        public string Name => Text("name");

        public long Id => long.Parse(Text("id", "0"), CultureInfo.InvariantCulture);

        public BindingCollection Bindings => new BindingCollection(Child("bindings"));

        public ApplicationCollection Applications => new ApplicationCollection(Xml);
    }

    public class BindingCollection : ConfigurationElementCollectionBase<Binding>
    {
        internal BindingCollection(XElement xml) : base(xml, "binding") { }

        internal override Binding Wrap(XElement item) => new Binding(item);

        public Binding Add(string bindingInformation, string bindingProtocol) =>
            Add(new XElement("binding", new XAttribute("protocol", bindingProtocol), new XAttribute("bindingInformation", bindingInformation)));

        /// <summary>An https binding that presents the certificate with this hash from the named store.</summary>
        public Binding Add(string bindingInformation, byte[] certificateHash, string certificateStoreName)
        {
            Binding b = Add(bindingInformation, "https");
            b.CertificateHash = certificateHash;
            b.CertificateStoreName = certificateStoreName;
            return b;
        }
    }

    /// <summary>bindingInformation is "address:port:host", address "*" for all.</summary>
    public class Binding : ConfigurationElement
    {
        internal Binding(XElement xml) : base(xml) { }

        public string Protocol => Text("protocol");

        public string BindingInformation => Text("bindingInformation");

        public IPEndPoint EndPoint
        {
            get
            {
                // Because the text is split on every colon, a bracketed IPv6 binding such as
                // "[::1]:80:" throws here, while IIS's EndPoint reads IPv6 bindings.
                string[] parts = BindingInformation.Split(':');
                IPAddress address = parts[0] == "*" || parts[0] == "" ? IPAddress.Any : IPAddress.Parse(parts[0]);
                return new IPEndPoint(address, int.Parse(parts[1], CultureInfo.InvariantCulture));
            }
        }

        public string Host => BindingInformation.Split(':').ElementAtOrDefault(2) ?? "";

        public byte[] CertificateHash
        {
            get
            {
                string hex = Text("certificateHash");
                return string.IsNullOrEmpty(hex) ? null
                    : Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
            }
            set => Xml.SetAttributeValue("certificateHash", value == null ? null : string.Concat(value.Select(b => b.ToString("X2"))));
        }

        public string CertificateStoreName
        {
            get => Text("certificateStoreName");
            set => Xml.SetAttributeValue("certificateStoreName", value);
        }
    }

    public class ApplicationCollection : ConfigurationElementCollectionBase<Application>
    {
        internal ApplicationCollection(XElement xml) : base(xml, "application") { }

        internal override Application Wrap(XElement item) => new Application(item);
    }

    public class Application : ConfigurationElement
    {
        internal Application(XElement xml) : base(xml) { }

        public string Path => Text("path");

        public string ApplicationPoolName => Text("applicationPool", "DefaultAppPool");

        public string EnabledProtocols => Text("enabledProtocols", "http");

        public VirtualDirectoryCollection VirtualDirectories => new VirtualDirectoryCollection(Xml);
    }

    public class VirtualDirectoryCollection : ConfigurationElementCollectionBase<VirtualDirectory>
    {
        internal VirtualDirectoryCollection(XElement xml) : base(xml, "virtualDirectory") { }

        internal override VirtualDirectory Wrap(XElement item) => new VirtualDirectory(item);

        public VirtualDirectory this[string path] => this.FirstOrDefault(v => v.Path == path);
    }

    public class VirtualDirectory : ConfigurationElement
    {
        internal VirtualDirectory(XElement xml) : base(xml) { }

        public string Path => Text("path");

        /// <summary>
        /// Environment variables such as %SystemDrive% are expanded here, whereas IIS returns the
        /// physical path as stored, unexpanded.
        /// </summary>
        public string PhysicalPath => Environment.ExpandEnvironmentVariables(Text("physicalPath", ""));
    }
}
