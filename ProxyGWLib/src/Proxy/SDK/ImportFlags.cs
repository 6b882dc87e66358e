namespace Proxy.SDK
{
    /// <summary>Right categories written to the import flags and the ACE rows.</summary>
    internal enum ProxyObjectNames
    {
        ALL,
        GatewayRights,
        SettingsRights,
        OperationRights,
        GroupRights,
        HostRights,
        SessionRights,
        AutoRecordingRights
    }

    /// <summary>Progress of one security import, as stored in the import flag.</summary>
    internal enum ConfigurationNodeActions : byte
    {
        Started = 1,
        Completed = 2
    }

    /// <summary>The kind of object whose security is imported.</summary>
    internal enum ProxyObjectTypes : byte
    {
        GateWayRights = 1,
        GroupRights = 2,
        HostRights = 3,
        AutoRecording = 4
    }

    internal enum AceConfigurationType : byte
    {
        Allow = 0,
        Deny = 1
    }
}
