using System.Linq;
using System.Threading.Tasks;
using Proxy.Mono.Common.PrxDataObject;

namespace Proxy.Mono.Common.Host
{
    /// <summary>
    /// The host's local clipboard. A viewer's clipboard is placed here for delayed rendering: its
    /// formats come without data, which is fetched from the clipboard service when captured.
    /// </summary>
    public class ClipboardServices
    {
        readonly ServiceHost host_;
        ProxyDataObject contents_ = new ProxyDataObject();

        public ClipboardServices(ServiceHost Host) { host_ = Host; }

        public bool ContentsChangedEvents { get; private set; }

        public void EnableContentsChangedEvents(bool Enable) { ContentsChangedEvents = Enable; }

        public ProxyDataObject CreateDataObject() { return new ProxyDataObject(); }

        public async Task<ProxyDataObject> CaptureLocalClipboard()
        {
            ProxyDataObject contents = contents_;
            foreach (FormatEtc fmt in contents.Formats.Where(f => f.data_ == null))
                await host_.PhCla.RenderData(fmt);
            return contents;
        }

        public Task DelayRenderDataObject(ProxyDataObject Data)
        {
            contents_ = Data;
            return Task.FromResult(0);
        }

        /// <summary>A local program put new contents on the clipboard.</summary>
        public async Task SetContents(ProxyDataObject Data)
        {
            contents_ = Data;
            if (ContentsChangedEvents)
                await host_.PhCla.ClipboardContentsChanged();
        }
    }
}
