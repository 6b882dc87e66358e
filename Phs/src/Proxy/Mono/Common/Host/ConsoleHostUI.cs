/*
 * Implements the host UI on the console: notifications and viewer events become printed lines. A
 * connection permission request prints a prompt, reads the answer in the background and reports
 * the decision through PermissionGrantedEvent.
 */
using System;
using System.Threading.Tasks;

namespace Proxy.Mono.Common.Host
{
    /// <summary>
    /// The start program's user interface, on the console: permission requests are answered with
    /// y (grant) or anything else, and are denied when no answer comes within their timeout.
    /// </summary>
    public class ConsoleHostUI : IHostUIEx
    {
        public event EventHandler<PermissionGrantedEventArgs> PermissionGrantedEvent;

        public void RequestPermissionToConnectEx(string Application, int Permission, int Timeoutsecs, object Owner, string Gateway)
        {
            Console.WriteLine("{0} asks to connect{1}. Allow? [y/N] ({2} s)", Application, string.IsNullOrEmpty(Gateway) ? "" : " through " + Gateway, Timeoutsecs);
            // The method returns at once; the decision arrives later on a thread-pool thread, so
            // subscribers must not assume they run on the caller's thread.
            Task.Run(() =>
            {
                Task<string> answer = Task.Run(() => Console.ReadLine());
                // Permission is granted only when a line arrives before the timeout and equals y,
                // ignoring case and surrounding spaces. For example, " Y " grants; an empty line
                // or "yes" denies; no answer within Timeoutsecs denies.
                bool granted = answer.Wait(TimeSpan.FromSeconds(Timeoutsecs)) && (answer.Result ?? "").Trim().Equals("y", StringComparison.OrdinalIgnoreCase);
                PermissionGrantedEvent?.Invoke(this, new PermissionGrantedEventArgs(granted));
            });
        }

        public void UserNotification(string Title, string Text) { Console.WriteLine("[{0}] {1}", Title, Text); }
        public void ViewerEnteredJoint(WireProtocolViewerEnteredJointArgs Viewer, string Gateway) { Console.WriteLine("{0} joined through {1}", Viewer.DisplayName, Gateway); }
        public void ViewerLeftJoint(WireProtocolViewerEnteredJointArgs Viewer, string Gateway) { Console.WriteLine("{0} left ({1})", Viewer.DisplayName, Gateway); }
        /// <summary>
        /// Shows whichever of the two IDs IsGuid marks as the valid one.
        /// </summary>
        public void FyiMedControlId(WireProtocolFyiControlIdEventArgs ev) { Console.WriteLine("Control ID {0}", ev.IsGuid ? ev.ControlIdGuid.ToString() : ev.ControlId.ToString()); }
        public void ClientApplicationDisconnected() { Console.WriteLine("Client application disconnected"); }
        public void SettingsContextAdded(string Context, string WorkstationID, string HostPIN) { Console.WriteLine("Settings context {0} added (workstation {1})", Context, WorkstationID); }
        public void SettingsContextDeleted(string Context) { Console.WriteLine("Settings context {0} deleted", Context); }
    }
}
