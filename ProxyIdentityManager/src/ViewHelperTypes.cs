/*
 * Plain containers for tabular view data: a row is a list of name and value pairs, and a table is
 * a list of rows.
 */
using System.Collections.Generic;

namespace ProxyIdentityManager
{
    public class ProxyNameValuePair
    {
        public string Name;
        public string Value;
        
        public ProxyNameValuePair() { }

        public ProxyNameValuePair(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }

    public class ProxyNameValuePairCollection : List<ProxyNameValuePair>
    { }

    public class ProxyRow
    {
        /// <summary>
        /// The constructor always sets this to an empty collection, so a new row can take pairs at
        /// once.
        /// </summary>
        public ProxyNameValuePairCollection Properties;

        public ProxyRow()
        {
            Properties = new ProxyNameValuePairCollection();
        }
    }

    public class ProxyRowCollection : List<ProxyRow>
    { }
}
