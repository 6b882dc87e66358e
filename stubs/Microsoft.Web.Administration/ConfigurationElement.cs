// Stand-in for IIS (Microsoft.Web.Administration): configuration elements over the XML of the
// stand-in's configuration file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    /// <summary>
    /// Elements read and write attributes directly on their XElement, and Child adds a missing
    /// child element when it is asked for. Unlike IIS, there is no schema: an absent attribute
    /// gives null rather than its default, and names are not checked. Value types are guessed from
    /// the text, and only attributes named "mode" are read as an enum.
    /// </summary>
    public class ConfigurationElement
    {
        internal readonly XElement Xml;

        internal ConfigurationElement(XElement xml)
        {
            Xml = xml;
        }

        public object this[string attributeName]
        {
            get => GetAttributeValue(attributeName);
            set => SetAttributeValue(attributeName, value);
        }

        /// <summary>
        /// true/false read as bool, numbers as int, the authentication "mode" as its
        /// AuthenticationMode value, anything else as text; null when absent.
        /// </summary>
        public object GetAttributeValue(string attributeName)
        {
            string v = (string)Xml.Attribute(attributeName);
            if (v == null)
                return null;
            if (bool.TryParse(v, out bool b))
                return b;
            if (int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i))
                return i;
            if (attributeName == "mode" && System.Enum.TryParse(v, true, out System.Web.Configuration.AuthenticationMode m))
                return (int)m;
            return v;
        }

        public void SetAttributeValue(string attributeName, object value)
        {
            Xml.SetAttributeValue(attributeName, value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        internal string Text(string name, string fallback = null) => (string)Xml.Attribute(name) ?? fallback;

        internal T Enum<T>(string name, T fallback) where T : struct =>
            System.Enum.TryParse((string)Xml.Attribute(name), true, out T v) ? v : fallback;

        internal XElement Child(string name)
        {
            XElement c = Xml.Element(name);
            if (c == null)
                Xml.Add(c = new XElement(name));
            return c;
        }
    }

    public class ConfigurationSection : ConfigurationElement
    {
        internal ConfigurationSection(XElement xml) : base(xml) { }
    }

    /// <summary>The child elements named itemName of one XML element.</summary>
    public abstract class ConfigurationElementCollectionBase<T> : ConfigurationElement, IEnumerable<T> where T : ConfigurationElement
    {
        private readonly string _itemName;

        internal ConfigurationElementCollectionBase(XElement xml, string itemName) : base(xml)
        {
            _itemName = itemName;
        }

        internal abstract T Wrap(XElement item);

        public int Count => Xml.Elements(_itemName).Count();

        public T this[int index] => Wrap(Xml.Elements(_itemName).ElementAt(index));

        internal T Add(XElement item)
        {
            Xml.Add(item);
            return Wrap(item);
        }

        public void Remove(T element) => element.Xml.Remove();

        public IEnumerator<T> GetEnumerator() => Xml.Elements(_itemName).Select(Wrap).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
