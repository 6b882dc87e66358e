/*
 * Exposes PhaHostedService as the PhaService gRPC endpoint by turning each request message into
 * the arguments that service takes and passing its task straight back. Integer wire fields are
 * cast to the host's enums, and joint and control-Id messages go through Converter first. Two
 * calls pass their whole message on unchanged.
 */
using System.Threading.Tasks;
using Grpc.Core;
using Google.Protobuf.WellKnownTypes;
using Phd;

namespace Phs
{
    public class PhaServiceImpl : PhaService.PhaServiceBase
    {
        PhaHostedService _service;
        public PhaServiceImpl(PhaHostedService service)
        {
            _service = service; 
        }
        public override Task<Empty> StatusUpdate(StatusUpdateMessage request, ServerCallContext context)
        {
            // The integer fields are cast straight to HostState, HostSharingState and
            // StatusReportingModuleState with no range check, so an unknown number arrives as an
            // unnamed enum value.
            return _service.StatusUpdate((HostState)request.State, (HostSharingState)request.Sharing, request.Waiting, (StatusReportingModuleState)request.Reporting);
        }
        public override Task<Empty> RequestPermissionToConnect(PermissionToConnectMessage request, ServerCallContext context)
        {
            // Timeoutsecs is passed through as received; no default or bound is applied here.
            return _service.RequestPermissionToConnect(request.Application, request.Permission, request.Timeoutsecs, request.Gateway);
        }
        public override Task<Empty> UserNotification(UserNotificationMessage request, ServerCallContext context)
        {
            return _service.UserNotification(request.Title, request.Text);
        }
        public override Task<Google.Protobuf.WellKnownTypes.BoolValue> IsScreenAsleep(Empty request, ServerCallContext context)
        {
            return _service.IsScreenAsleep();
        }
        public override Task<Empty> ViewerEnteredJoint(ViewerJointMessage request, ServerCallContext context)
        {
            return _service.ViewerEnteredJoint(Converter.WireProtocolViewerEnteredJointArgs(request), request.Gateway);
        }
        public override Task<Empty> ViewerLeftJoint(ViewerJointMessage request, ServerCallContext context)
        {
            // Uses the same converter as ViewerEnteredJoint, because both calls carry a
            // ViewerJointMessage; only the service method called differs.
            return _service.ViewerLeftJoint(Converter.WireProtocolViewerEnteredJointArgs(request), request.Gateway);
        }
        public override Task<Empty> FyiMedControlId(FyiMedControlIdMessage request, ServerCallContext context)
        {
            return _service.FyiMedControlId(Converter.WireProtocolFyiControlIdEventArgs(request));
        }
        public override Task<Empty> SettingsChanged(SettingsChangedMessage request, ServerCallContext context)
        {
            return _service.SettingsChanged(request.DispID);
        }
        public override Task<Empty> TestGatewayResult(TestGatewayMessage request, ServerCallContext context)
        {
            // Passed through as the raw message with no conversion; StatusReportingProgress does
            // the same.
            return _service.TestGatewayResult(request);
        }
        public override Task<Empty> StatusReportingProgress(StatusReportingMessage request, ServerCallContext context)
        {
            return _service.StatusReportingProgress(request);
        }
        public override Task<Empty> ClientApplicationDisconnected(Empty request, ServerCallContext context)
        {
            return _service.ClientApplicationDisconnected();
        }
        public override Task<PlatformInfoMessage> PlatformInfo(Empty request, ServerCallContext context)
        {
            return _service.PlatformInfo();
        }
        public override Task<Empty> SettingsContextAdded(SettingsContextServerMessage request, ServerCallContext context)
        {
            // Adding a context needs the workstation Id and host PIN from the message, while
            // SettingsContextDeleted below passes only the context.
            return _service.SettingsContextAdded(request.Context, request.WorkstationID, request.HostPIN);
        }
        public override Task<Empty> SettingsContextDeleted(SettingsContextServerMessage request, ServerCallContext context)
        {
            return _service.SettingsContextDeleted(request.Context);
        }
    }
}
