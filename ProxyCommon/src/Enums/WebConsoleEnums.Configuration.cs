namespace Proxy.Common.Enums
{
    /// <summary>How a Host-on-Demand launch keeps its context; the names are the stored HodContextMode values.</summary>
    public enum HodContextMode { ondemand, ask, persist }
}

namespace Proxy.Common.Enums
{
    /// <summary>Product capabilities a gateway licence grants (GatewayLicense.LicenseCaps bits).</summary>
    [System.Flags]
    public enum ProxyProductCaps : ulong
    {
        RemoteView = 0x1, InputControl = 0x2, FileTransmission = 0x4, FileTransfer = 0x8, PrintingPassthru = 0x10,
        HostAccessCapture = 0x20, Chat = 0x40, AudioOutputPassthru = 0x80, Terminal = 0x100, Recording = 0x200,
        Base = RemoteView | InputControl | FileTransmission | FileTransfer | PrintingPassthru | Chat | AudioOutputPassthru
    }
}
