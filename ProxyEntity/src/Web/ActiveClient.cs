/*
 * Describes one connected client for display: mostly plain settable strings, flags and
 * identifiers, plus two read-only properties that are computed from other fields on every read.
 * MachineNameDisplay shortens MachineName. UserCategoryDisplay passes ProxyUserCategory to
 * GetUserCategoryDisplay for its text, so neither derived value is stored or cached.
 */
using Proxy.Common.Enums;

namespace Proxy.Entity.Web
{
    public partial class ActiveClient : BrineLioBase
    {
        public string ClientKey
        {
            get;
            set;
        }
        public System.Guid ProcessId
        {
            get;
            set;
        }
        public string TargetKey
        {
            get;
            set;
        }
        public string ClientTarget
        {
            get;
            set;
        }
        public string ClientName
        {
            get;
            set;
        }
        public string ApplicationName
        {
            get;
            set;
        }
        public string ClientUser
        {
            get;
            set;
        }
        public string AuthenticatedUser
        {
            get;
            set;
        }
        public string AuthenticationMethod
        {
            get;
            set;
        }
        public string MachineName
        {
            get;
            set;
        }
        public string MachineNameDisplay
        {
            get
            {
                // Keeps only the text before the first dot, so "pc01.corp.local" gives "pc01", and
                // "pc01" comes back unchanged. MachineName must be non-null when this is read,
                // since Contains is called on it directly.
                if (MachineName.Contains("."))
                    return MachineName.Substring(0, MachineName.IndexOf(".", 0));
                else
                    return MachineName;
            }
        }
        public string Protocol
        {
            get;
            set;
        }
        public string IpAddress
        {
            get;
            set;
        }
        public bool IGS
        {
            get;
            set;
        }
        public bool IC
        {
            get;
            set;
        }
        public string ServiceText
        {
            get;
            set;
        }
        public string ICImage
        {
            get;
            set;
        }
        public string RCImage
        {
            get;
            set;
        }
        public string CBImage
        {
            get;
            set;
        }
        public string FTImage
        {
            get;
            set;
        }
        public string RPImage
        {
            get;
            set;
        }
        public string RDImage
        {
            get;
            set;
        }
        public string CHImage
        {
            get;
            set;
        }
        /// <summary>
        /// Held as a string rather than a DateTime, so any formatting is done before it is assigned
        /// here.
        /// </summary>
        public string StartTime
        {
            get;
            set;
        }
        public bool IRP
        {
            get;
            set;
        }
        public ProxyUserCategory ProxyUserCategory
        {
            get;
            set;
        }
        /// <summary>
        /// Not stored: recomputed from ProxyUserCategory on every read, so it follows any later
        /// change to that property.
        /// </summary>
        public string UserCategoryDisplay
        {
            get
            {
                return GetUserCategoryDisplay(ProxyUserCategory);
            }
        }
        public string Id
        {
            get;
            set;
        }
        /// <summary>
        /// Typed as a string, not a bool, as is GrantInputControl; whatever values callers put here
        /// pass through unchanged.
        /// </summary>
        public string AllowDisconnect
        {
            get;
            set;
        }
        public string GrantInputControl
        {
            get;
            set;
        }
    }
}
