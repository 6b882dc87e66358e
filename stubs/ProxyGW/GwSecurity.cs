// Part of the gateway stand-in (see ProxyGWClass.cs): a security object whose descriptor is
// given in the data file as SDDL and handed out in binary form, as the gateway does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Text.RegularExpressions;
using PRXCMNLib;

namespace ProxyGWLib
{
    internal class GwSecurity : IProxySecurity2
    {
        private readonly Type m_Rights;
        private readonly ICollection<string> m_Caller;
        private RawSecurityDescriptor m_Descriptor;
        private readonly Action<string> m_Save;
        private readonly string[] m_Inherited;
        private readonly bool m_HandDown;

        /// <summary>
        /// caller: the SIDs of a console user's connection (null for the gateway's own service connection);
        /// inherited: the descriptors of the parents (a host's groups), whose entries count unless this DACL is protected;
        /// handDown: sd also holds those entries, as inherited ones (a gateway object's descriptor).
        /// </summary>
        public GwSecurity(string sddl, Type rights, ICollection<string> caller = null, Action<string> save = null, string[] inherited = null, bool handDown = false)
        {
            m_Save = save;
            m_Inherited = inherited;
            m_HandDown = handDown;
            m_Caller = caller;
            m_Descriptor = string.IsNullOrEmpty(sddl)
                ? new RawSecurityDescriptor(ControlFlags.DiscretionaryAclPresent, null, null, null, new RawAcl(GenericAcl.AclRevision, 0))
                : Parse(sddl);
            m_Rights = rights;
        }

        /// <summary>
        /// Mono's SDDL reader refuses a DACL without entries ("D:", "D:P", as GetSddlForm writes an empty one):
        /// the rest is read, and the DACL set empty with its flags.
        /// </summary>
        private static RawSecurityDescriptor Parse(string sddl)
        {
            Match empty = Regex.Match(sddl, "D:([A-Z]*)(?=S:|$)");
            if (!empty.Success)
                return new RawSecurityDescriptor(sddl);
            var sd = new RawSecurityDescriptor(sddl.Remove(empty.Index, empty.Length));
            string flags = empty.Groups[1].Value;
            ControlFlags dacl = ControlFlags.DiscretionaryAclPresent | (flags.Contains("P") ? ControlFlags.DiscretionaryAclProtected : 0)
                | (flags.Contains("AI") ? ControlFlags.DiscretionaryAclAutoInherited : 0) | (flags.Contains("AR") ? ControlFlags.DiscretionaryAclAutoInheritRequired : 0);
            return new RawSecurityDescriptor(sd.ControlFlags | dacl, sd.Owner, sd.Group, sd.SystemAcl, new RawAcl(GenericAcl.AclRevision, 0));
        }

        /// <summary>
        /// The union of the rights the descriptor (and, unless it is protected, its parents') allows; on a
        /// user's connection only the ACEs of the user's SIDs count, and the rights they deny are taken away.
        /// </summary>
        public int maxAccess
        {
            get
            {
                if (m_Descriptor.DiscretionaryAcl == null)
                    return 0;
                var acl = m_Descriptor.DiscretionaryAcl.OfType<CommonAce>().Concat(Parents());
                var aces = acl.Where(a => m_Caller == null || m_Caller.Contains(a.SecurityIdentifier.Value)).ToList();
                int allowed = aces.Where(a => a.AceType == AceType.AccessAllowed).Aggregate(0, (m, a) => m | a.AccessMask);
                int denied = m_Caller == null ? 0 : aces.Where(a => a.AceType == AceType.AccessDenied).Aggregate(0, (m, a) => m | a.AccessMask);
                return allowed & ~denied;
            }
        }

        /// <summary>The parents' entries, each once, unless this DACL is protected (denials first).</summary>
        private IEnumerable<CommonAce> Parents() => m_Inherited == null || (m_Descriptor.ControlFlags & ControlFlags.DiscretionaryAclProtected) != 0 ? Enumerable.Empty<CommonAce>()
            : m_Inherited.Where(s => !string.IsNullOrEmpty(s)).SelectMany(s => Parse(s).DiscretionaryAcl?.OfType<CommonAce>() ?? Enumerable.Empty<CommonAce>())
                .GroupBy(a => new { a.AceQualifier, a.AccessMask, a.SecurityIdentifier }).Select(g => g.First()).OrderBy(a => a.AceType != AceType.AccessDenied);

        /// <summary>Handed out with the parents' entries after its own, marked inherited, where it hands them down; set, it keeps its own entries.</summary>
        public object sd
        {
            get
            {
                var sd = m_Descriptor;
                if (m_HandDown && Parents().Any())
                {
                    var acl = new RawAcl(GenericAcl.AclRevision, 0);
                    foreach (CommonAce a in (sd.DiscretionaryAcl?.OfType<CommonAce>() ?? Enumerable.Empty<CommonAce>()).Concat(Parents().Select(a => new CommonAce(a.AceFlags | AceFlags.Inherited, a.AceQualifier, a.AccessMask, a.SecurityIdentifier, false, null))))
                        acl.InsertAce(acl.Count, a);
                    sd = new RawSecurityDescriptor(sd.ControlFlags, sd.Owner, sd.Group, sd.SystemAcl, acl);
                }
                var bytes = new byte[sd.BinaryLength];
                sd.GetBinaryForm(bytes, 0);
                return bytes;
            }
            set
            {
                m_Descriptor = new RawSecurityDescriptor((byte[])value, 0);
                for (int i = (m_Descriptor.DiscretionaryAcl?.Count ?? 0) - 1; i >= 0; i--)
                    if (m_Descriptor.DiscretionaryAcl[i].IsInherited)
                        m_Descriptor.DiscretionaryAcl.RemoveAce(i);
                m_Save?.Invoke(m_Descriptor.GetSddlForm(AccessControlSections.All));
            }
        }

        /// <summary>The descriptor as it is handed out, in SDDL.</summary>
        internal string Sddl => new RawSecurityDescriptor((byte[])sd, 0).GetSddlForm(AccessControlSections.All);

        /// <summary>The name of the rights value the mask equals, else the mask in hex.</summary>
        public string GetNameForPermissions(int dwPermissions)
        {
            string name = Enum.GetValues(m_Rights).Cast<object>().Where(v => Convert.ToInt32(v) == dwPermissions)
                .Select(v => Enum.GetName(m_Rights, v)).FirstOrDefault();
            return name ?? "0x" + dwPermissions.ToString("X8");
        }

        /// <summary>The rights of the descriptor's kind: one-bit values are specific rights, the *General sets general ones.</summary>
        public IProxyAccessRights GetProxyAccessRights() => new GwRights(Enum.GetNames(m_Rights).Where(n => !n.Contains("_") && !n.EndsWith("AllRights"))
            .Select(n => new GwRight(n, Convert.ToInt32(Enum.Parse(m_Rights, n)))));
    }

    internal class GwRight : IProxyAccessRight
    {
        public GwRight(string name, int mask)
        {
            this.name = name;
            bitmask = mask;
        }

        public string name { get; }
        public int bitmask { get; }
        public ProxyAccessRightType rightType => (bitmask & (bitmask - 1)) == 0 ? ProxyAccessRightType.PROXY_ACCESS_SPECIFIC : ProxyAccessRightType.PROXY_ACCESS_GENERAL;
    }

    internal class GwRights : List<GwRight>, IProxyAccessRights
    {
        public GwRights(IEnumerable<GwRight> rights) : base(rights) { }

        System.Collections.IEnumerator IProxyAccessRights.GetEnumerator() => GetEnumerator();
    }
}
