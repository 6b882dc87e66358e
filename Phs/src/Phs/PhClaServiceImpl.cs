/*
 * Exposes PhClaHostedService as the PhClaService gRPC endpoint. Each override unwraps its request
 * message, such as BoolValue or StringValue, into plain arguments and returns the hosted service's
 * task unchanged, ignoring the call context.
 */
using Phd;
using Grpc.Core;
using Google.Protobuf.WellKnownTypes;
using System.Threading.Tasks;
namespace Phs
{
    public class PhClaServiceImpl : PhClaService.PhClaServiceBase
    {
        PhClaHostedService _service;
        public PhClaServiceImpl(PhClaHostedService service)
        {
            _service = service;
        }
        public override Task<Empty> EnableContentsChangedEvents(BoolValue request, ServerCallContext context)
        {
            return _service.EnableContentsChangedEvents(request.Value);
        }
        public override Task<gRPCDataObject> CaptureLocalClipboard(Empty request, ServerCallContext context)
        {
            return _service.CaptureLocalClipboard();
        }
        public override Task<Empty> DelayRenderDataObject(gRPCDataObject request, ServerCallContext context)
        {
            return _service.DelayRenderDataObject(request);
        }
        public override Task<gRPCFileSystemInfo> GetFileSystemInfo(StringValue request, ServerCallContext context)
        {
            return _service.GetFileSystemInfo(request.Value);
        }
        public override Task<gRPCFileStream> GetReadStreamForFile(StringValue request, ServerCallContext context)
        {
            return _service.GetReadStreamForFile(request.Value);
        }
        public override Task<FileDataMessage> ReadFromFileStream(FileStreamReadMessage request, ServerCallContext context)
        {
            // The read uses the Id nested in request.Stream, which must come from an earlier
            // GetReadStreamForFile reply. An exception from the read is thrown synchronously out
            // of this override.
            return _service.ReadFromFileStream(request.Stream.Id, request.BufferSize);
        }
        public override Task<Empty> CloseFileStream(gRPCFileStream request, ServerCallContext context)
        {
            return _service.CloseFileStream(request.Id);
        }
    } // class PhClaServiceImpl
} // namespace Phs
