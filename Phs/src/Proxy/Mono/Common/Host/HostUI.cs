using System;

namespace Proxy.Mono.Common.Host
{
    public class PermissionGrantedEventArgs : EventArgs
    {
        public PermissionGrantedEventArgs(bool PermissionGranted) { this.PermissionGranted = PermissionGranted; }
        public bool PermissionGranted { get; private set; }
    }

    /// <summary>A viewer that entered or left a session (joint), as the wire protocol reports it.</summary>
    public class WireProtocolViewerEnteredJointArgs : EventArgs
    {
        public bool AppIdIsGuid { get; set; }
        public long AppId { get; set; }
        public Guid AppIdGuid { get; set; }
        public int TypeFlags { get; set; }
        public Guid WksId { get; set; }
        public Guid ProcessId { get; set; }
        public string DisplayName { get; set; }
        public string AuthenticatedName { get; set; }
        public string Protocol { get; set; }
        public string Address { get; set; }
    }

    /// <summary>The control ID a viewer's connection was given, numeric or a GUID.</summary>
    public class WireProtocolFyiControlIdEventArgs : EventArgs
    {
        public long ControlId { get; set; }
        public Guid ControlIdGuid { get; set; }
        public bool IsGuid { get; set; }
    }

    /// <summary>The host's user interface: asks the user and shows notifications.</summary>
    public interface IHostUI
    {
        /// <summary>Raised once the user (or the timeout) has answered a permission request.</summary>
        event EventHandler<PermissionGrantedEventArgs> PermissionGrantedEvent;
        void RequestPermissionToConnectEx(string Application, int Permission, int Timeoutsecs, object Owner, string Gateway);
        void UserNotification(string Title, string Text);
    }

    public interface IHostUIEx : IHostUI
    {
        void ViewerEnteredJoint(WireProtocolViewerEnteredJointArgs Viewer, string Gateway);
        void ViewerLeftJoint(WireProtocolViewerEnteredJointArgs Viewer, string Gateway);
        void FyiMedControlId(WireProtocolFyiControlIdEventArgs ev);
        void ClientApplicationDisconnected();
        void SettingsContextAdded(string Context, string WorkstationID, string HostPIN);
        void SettingsContextDeleted(string Context);
    }
}
