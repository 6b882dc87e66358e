// Part of the gateway stand-in (see ProxyGWClass.cs): a security object whose descriptor is
// given in the data file as SDDL and handed out in binary form, as the gateway does.
using System;
using System.Linq;
using System.Security.AccessControl;
using PRXCMNLib;

namespace ProxyGWLib
{
    internal class GwSecurity : IProxySecurity2
    {
        private readonly Type m_Rights;
        private RawSecurityDescriptor m_Descriptor;

        public GwSecurity(string sddl, Type rights)
        {
            m_Descriptor = string.IsNullOrEmpty(sddl)
                ? new RawSecurityDescriptor(ControlFlags.DiscretionaryAclPresent, null, null, null, new RawAcl(GenericAcl.AclRevision, 0))
                : new RawSecurityDescriptor(sddl);
            m_Rights = rights;
        }

        /// <summary>The union of the rights the descriptor allows.</summary>
        public int maxAccess =>
            m_Descriptor.DiscretionaryAcl == null ? 0 : m_Descriptor.DiscretionaryAcl.OfType<CommonAce>()
                .Where(a => a.AceType == AceType.AccessAllowed).Aggregate(0, (m, a) => m | a.AccessMask);

        public object sd
        {
            get
            {
                var bytes = new byte[m_Descriptor.BinaryLength];
                m_Descriptor.GetBinaryForm(bytes, 0);
                return bytes;
            }
            set { m_Descriptor = new RawSecurityDescriptor((byte[])value, 0); }
        }

        /// <summary>The name of the rights value the mask equals, else the mask in hex.</summary>
        public string GetNameForPermissions(int dwPermissions)
        {
            string name = Enum.GetValues(m_Rights).Cast<object>().Where(v => Convert.ToInt32(v) == dwPermissions)
                .Select(v => Enum.GetName(m_Rights, v)).FirstOrDefault();
            return name ?? "0x" + dwPermissions.ToString("X8");
        }

        public IProxyAccessRights GetProxyAccessRights() => throw new NotSupportedException("The stand-in gateway lists no access rights.");
    }
}
