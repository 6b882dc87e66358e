/*
 * Auto-recording permission row for one user. The ACE type and its display text are stored
 * separately, and so are the maximum access value and its display text. Nothing here derives one
 * from the other, so the caller must keep each pair in step.
 */
using System.Security.AccessControl;
using Proxy.Entity.Security;

namespace Proxy.Entity.Web
{
    public class ProxyAutoRecordingSecurity : BrineLioBase
    {
        public string UniqueId { get; set; }

        public string UserSID { get; set; }

        public string UserName { get; set; }

        public AceType AceType { get; set; }

        public string AceTypeText { get; set; }

        public int AutoRecordingMaxAccess { get; set; }

        public string AutoRecordingRightsDisplay { get; set; }

        public AutoRecordingRights AutoRecordingRights { get; set; }

        public bool ViewAutoRecordingPermissions { get; set; }

        public bool EditAutoRecordingPermissions { get; set; }
    }
}
