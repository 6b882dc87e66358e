using System;

namespace Proxy.Mono.Utility.PrxPlatformInfo
{
    /// <summary>
    /// What the code needs to know about the platform it runs on.
    /// </summary>
    public abstract class PrxPlatformInfoHandler
    {
        /// <summary>The account system services run under; a session of it has no logged-in user.</summary>
        public abstract string SystemUserName { get; }
    }

    /// <summary>
    /// The platform handler of the process: the Mac one unless the program installs another.
    /// </summary>
    public class PrxPlatformInfo
    {
        public static PrxPlatformInfo Global { get; } = new PrxPlatformInfo();

        public PrxPlatformInfoHandler Handler { get; set; } = new PrxPlatformInfoMac();
    }

    public class PrxPlatformInfoMac : PrxPlatformInfoHandler
    {
        public override string SystemUserName { get { return "root"; } }

        public string PlatformVersionAsString { get { return Environment.OSVersion.Version.ToString(); } }
    }
}
