namespace Phs
{
    /// <summary>The host's state as the daemon reports it (values as gRPCHostState).</summary>
    public enum HostState
    {
        NotRunning = 0,
        RunningDisabled = 1,
        Running = 2,
        RunningConnected = 3,
    }

    public enum HostSharingState
    {
        NotSharing = 0,
        Sharing = 1,
    }

    /// <summary>The connection diagnostics module's state (wire values as gRPCStatusReportingState);
    /// Off until the daemon first reports.</summary>
    public enum StatusReportingModuleState
    {
        Error = -1,
        Initializing = 0,
        Ok = 1,
        Off = 2,
    }

    /// <summary>
    /// Status report event codes (connecting, password, connected, disconnect). No member is named
    /// by any code in the tree, so none is declared here.
    /// </summary>
    public enum ReportingModuleEventCode
    {
    }
}
