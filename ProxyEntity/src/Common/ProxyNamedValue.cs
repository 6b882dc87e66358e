/*
 * A name/value string pair tagged with a DataState that every constructor sets, falling back to
 * None when the caller supplies none. All three properties stay settable after construction, and
 * the parameterless form leaves name and value null.
 */
using Proxy.Common.Enums;

namespace Proxy.Entity.Common
{
    public class ProxyNamedValue : BrineLioBase
    {
        public ProxyNamedValue()
            : base()
        {
            DataState = DataState.None;
        }

        public ProxyNamedValue(string name, string value, DataState dataState)
            : base()
        {
            ItemName = name;
            ItemValue = value;
            DataState = dataState;
        }

        public ProxyNamedValue(string name, string value)
            : base()
        {
            ItemName = name;
            ItemValue = value;
            DataState = DataState.None;
        }

        public string ItemName { get; set; }
        
        public string ItemValue { get; set; }

        public DataState DataState { get; set; }
    }
}
