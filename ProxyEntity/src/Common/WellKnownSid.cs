using System;
using Proxy.Common.Utils;

namespace Proxy.Entity.Common
{
    /// <summary>
    /// A built-in Windows account with the range of OS versions on which it exists.
    /// </summary>
    public class WellKnownSid : ProxyBase 
    {
        /// <summary>
        /// Name of Well Known Builtin Object
        /// </summary>
        public string ObjectName { get; set; }
        /// <summary>
        /// Sid of the object
        /// </summary>
        public string SidValue { get; set; }
        /// <summary>
        /// Is this Identity enabled for this OS 
        /// </summary>
        public bool IsEnabled { get; set; }
        /// <summary>
        /// Minimum OS for which this sid is available
        /// if not present assume all
        /// </summary>
        public int MinOSVersion { get; set; }
        /// <summary>
        /// Maximum OS Version for which this sid is available
        /// if -1 assume all
        /// </summary>
        public int? MaxOSVersion { get; set; }
    }
}
