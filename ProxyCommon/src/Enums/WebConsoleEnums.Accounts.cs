namespace Proxy.Common.Enums
{
    /// <summary>Which of an identity's permissions the identity permissions page lists: all, those given on the object itself, or those inherited.</summary>
    public enum PermissionType { PERMISSION_TYPE_ALL = 0, PERMISSION_TYPE_ASSIGNED, PERMISSION_TYPE_INHERITED }

    /// <summary>Host Transience values: a persistent (installed) host is 0; host-on-demand kinds follow (ConnectionType).</summary>
    public static class TransienceValues
    {
        public const int PERSISTENT = (int)ConnectionType.Installed;
    }
}
