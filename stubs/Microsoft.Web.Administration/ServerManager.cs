// Stand-in for IIS (Microsoft.Web.Administration). The host's configuration is an
// applicationHost.config-style XML file named by IIS_APPLICATIONHOST_CONFIG, else
// <CommonApplicationData>/iis/applicationHost.config. Pool run state is kept in the same file
// (attribute "state"), since there is no IIS process here.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public class ServerManager : IDisposable
    {
        public static string ConfigPath =>
            Environment.GetEnvironmentVariable("IIS_APPLICATIONHOST_CONFIG")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "iis", "applicationHost.config");

        private readonly Configuration _host;

        public ServerManager()
        {
            _host = new Configuration(ConfigPath, true);
        }

        private XElement AppHost => _host.Element("system.applicationHost");

        public SiteCollection Sites => new SiteCollection(AppHost.Element("sites"), this);

        public ApplicationPoolCollection ApplicationPools => new ApplicationPoolCollection(AppHost.Element("applicationPools"), this);

        public Configuration GetApplicationHostConfiguration() => _host;

        /// <summary>The web.config in the physical folder of the site's application at path (an empty one where the folder has none, as IIS inherits).</summary>
        public Configuration GetWebConfiguration(string siteName, string path)
        {
            Site site = Sites[siteName] ?? throw new FileNotFoundException("No such site: " + siteName);
            Application app = site.Applications.FirstOrDefault(a => a.Path.Equals(path, StringComparison.OrdinalIgnoreCase))
                ?? throw new FileNotFoundException("No such application: " + siteName + path);
            return new Configuration(Path.Combine(app.VirtualDirectories["/"].PhysicalPath, "web.config"), true);
        }

        public void CommitChanges() => _host.Save();

        public void Dispose() { }
    }

    public class Configuration
    {
        private readonly string _path;
        private readonly XDocument _doc;

        internal Configuration(string path, bool createIfMissing)
        {
            _path = path;
            if (File.Exists(path))
                _doc = XDocument.Load(path);
            else if (createIfMissing)
                _doc = new XDocument(new XElement("configuration", new XElement("system.applicationHost", new XElement("applicationPools"), new XElement("sites"))));
            else
                throw new FileNotFoundException("Configuration file not found", path);
        }

        internal XElement Element(string name) => _doc.Root.Element(name);

        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            _doc.Save(_path);
        }

        public ConfigurationSection GetSection(string sectionPath) => Find(_doc.Root, sectionPath);

        /// <summary>
        /// The section inside &lt;location path="locationPath"&gt; when there is one, else the
        /// file's own section; null when neither exists.
        /// </summary>
        public ConfigurationSection GetSection(string sectionPath, string locationPath)
        {
            XElement location = _doc.Root.Elements("location")
                .FirstOrDefault(l => string.Equals(((string)l.Attribute("path") ?? "").TrimEnd('/'), locationPath.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
            return (location != null ? Find(location, sectionPath) : null) ?? GetSection(sectionPath);
        }

        private static ConfigurationSection Find(XElement root, string sectionPath)
        {
            XElement e = root;
            foreach (string part in sectionPath.Split('/'))
            {
                e = e?.Element(part);
            }
            return e == null ? null : new ConfigurationSection(e);
        }
    }
}
