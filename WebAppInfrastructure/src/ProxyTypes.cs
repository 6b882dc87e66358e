namespace Proxy
{
    /// <summary>The user categories by their SDK names; values as Proxy.Common.Enums.ProxyUserCategory.</summary>
    public enum ProxyUserCategory { Unknown = -1, System = 0, ProxyAdmin = 1, Master = 2, Personal = 3, LimitedAdmin = 4 }

    [System.Flags]
    public enum ProxyPermissionFlags { None = 0, Settings = 1 }

    /// <summary>Component types as PrxComponent.ComponentType holds them (2 is the identity manager).</summary>
    public enum ProxyComponentType { IdentityManager = 2 }

    public class GatewayConnectionInfo
    {
        public GatewayConnectionInfo(string protocol, long port, string specifier)
        {
            Protocol = protocol;
            Port = port;
            Specifier = specifier;
        }

        public string Protocol { get; }
        public long Port { get; }
        public string Specifier { get; }
    }
}

namespace ProxyProtection
{
    using System;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>Secrets stored for this machine: base64 of the machine-scope protected UTF-8 text.</summary>
    public static class ProxyProtectMachineData
    {
        public static string Decrypt(string data) =>
            Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(data), null, DataProtectionScope.LocalMachine));
    }
}
