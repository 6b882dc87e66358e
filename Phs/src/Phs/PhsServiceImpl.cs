/*
 * Exposes PhsHostedService as the PhsService gRPC endpoint. Task-returning service methods are
 * passed straight through, while the synchronous ones run inline and their results are wrapped in
 * completed tasks. Capture profiles are mapped between wire and native types by Converter, and
 * opcodes and error codes by plain numeric casts.
 */
using Phd;
using Grpc.Core;
using System.Threading.Tasks;
using Google.Protobuf.WellKnownTypes;
using Proxy.Mono.Common.Host;
using Converter = Phs.Converter;
namespace Phs
{
    public class PhsServiceImpl : PhsService.PhsServiceBase
    {
        PhsHostedService _service;
        public PhsServiceImpl(PhsHostedService service)
        {
            _service = service;
        }

        public override Task<Empty> OnConstruction(PhsServiceConstructMessage request, ServerCallContext context)
        {
            return _service.OnConstruction(request.ScreenBufferSize);
        }

        public override Task<HResult> BeginDisplayCapture(BeginDisplayCaptureMessage request, ServerCallContext context)
        {
            return _service.BeginDisplayCapture(Converter.CapturingProfile(request.Profile), request.WakeScreen);
        }
        public override Task<gRPCActualProtocol> ActualProtocol(Empty request, ServerCallContext context)
        {
            return Task.FromResult(new gRPCActualProtocol { Protocol = _service.ActualProtocol() });
        }
        public override Task<gRPCProcessMessageResult> ProcessMessage(ProcessDisplayCaptureMessage request, ServerCallContext context)
        {
            // The request's ByteString is copied into a new array before the call. The native
            // opcode is cast numerically to gRPCprxcap_errors, so the two enums must keep matching
            // values.
            return Task.FromResult(new gRPCProcessMessageResult { Result = (gRPCprxcap_errors)_service.ProcessMessage(request.Buffer.ToByteArray(), request.Shift, request.Size, request.HeaderSize) });
        }
        public override Task<Empty> RefreshDisplayCapture(Empty request, ServerCallContext context)
        {
            _service.RefreshDisplayCapture();
            return Task.FromResult(new Empty { });
        }
        public override Task<gRPCCapturingProfile> CurrentCapturingProfile(Empty request, ServerCallContext context)
        {
            // CurrentCapturingProfile is null while no capture exists, and it is handed to the
            // converter as it is.
            return Task.FromResult(Converter.gRPCCapturingProfile(_service.CurrentCapturingProfile));
        }
        public override Task<Empty> RefreshCapturingProfile(gRPCCapturingProfile request, ServerCallContext context)
        {
            _service.RefreshCapturingProfile(Converter.CapturingProfile(request));
            return Task.FromResult(new Empty { });
        }
        public override Task<ScreenDataMessage> ReadScreenData(ScreenDataRequest request, ServerCallContext context)
        {
            // A fresh buffer of the requested size is filled from offset 0. The whole buffer is
            // sent back, and Size = avail tells the peer how many leading bytes hold screen data.
            byte[] buffer = new byte[request.BufferSize];
            int avail = 0;
            prxcap_opcode_t opcode = _service.ReadScreenData(buffer, 0, request.BufferSize, ref avail);
            return Task.FromResult(new ScreenDataMessage { Opcode = (gRPCprxcap_opcode_t)opcode, Data = Google.Protobuf.ByteString.CopyFrom(buffer), Size = avail });
        }
        public override Task<gRPCProcessMessageResult> LastError(Empty request, ServerCallContext context)
        {
            // The int error code is cast directly to the wire enum, so the fixed value used when
            // no capture exists is sent as that same number.
            return Task.FromResult(new gRPCProcessMessageResult { Result = (gRPCprxcap_errors)_service.LastError });
        }
        public override Task<Empty> StopDisplayCapture(Empty request, ServerCallContext context)
        {
            return _service.StopDisplayCapture();
        }
    } // class PhsServiceImpl
} // namespace Phs
