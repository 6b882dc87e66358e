using System.Collections.Generic;

namespace Proxy.Mono.Common.PrxDataObject
{
    /// <summary>
    /// One clipboard format (as a Win32 FORMATETC) with its data; data_ is null until rendered.
    /// </summary>
    public class FormatEtc
    {
        public int format_;
        public string name_;
        public int aspect_;
        public int tymed_;
        public int index_;
        public bool local_;
        public byte[] data_;
    }

    /// <summary>
    /// Clipboard contents: the formats offered, in order.
    /// </summary>
    public class ProxyDataObject
    {
        public List<FormatEtc> Formats { get; } = new List<FormatEtc>();
    }
}
