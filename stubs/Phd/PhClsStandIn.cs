// Stand-in for the Mac host's clipboard service (PhClsService), served beside the daemon: it holds
// the viewer's clipboard by format name and renders a format from it on request.
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Phd;

namespace PhdStandIn
{
    public class PhClsStandIn : PhClsService.PhClsServiceBase
    {
        public readonly ConcurrentDictionary<string, byte[]> Clipboard = new ConcurrentDictionary<string, byte[]>();
        int changes_;
        public int Changes { get { return changes_; } }

        public override Task<Empty> ClipboardContentsChanged(Empty m, ServerCallContext c) { Interlocked.Increment(ref changes_); return Task.FromResult(m); }

        public override Task<gRPCFormatEtc> RenderData(gRPCFormatEtc fmt, ServerCallContext c)
        {
            byte[] data;
            gRPCFormatEtc r = fmt.Clone();
            r.Data = Clipboard.TryGetValue(fmt.Name, out data) ? ByteString.CopyFrom(data) : ByteString.Empty;
            r.Size = r.Data.Length;
            return Task.FromResult(r);
        }
    }
}
