// Stand-in for the gateway SDK's named-value collection COM object.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ProxySDKv10
{
    public interface IProxyNamedValues : IEnumerable
    {
        int Count { get; }
        string this[string name] { get; }
    }

    public interface IProxyNamedValuesEdit : IProxyNamedValues
    {
        void Add(string name, string value);
    }

    public class ProxyNamedValues : IProxyNamedValuesEdit
    {
        private readonly List<KeyValuePair<string, string>> values_ = new List<KeyValuePair<string, string>>();

        public int Count => values_.Count;

        /// <summary>The first value of that name, or null.</summary>
        public string this[string name] => values_.FirstOrDefault(v => v.Key == name).Value;

        public void Add(string name, string value) => values_.Add(new KeyValuePair<string, string>(name, value));

        public IEnumerator GetEnumerator() => values_.GetEnumerator();
    }
}
