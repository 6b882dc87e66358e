/*
 * Checks HostSecurity and HostRights against a real binary security descriptor built with the .NET
 * access-control classes. The descriptor is serialized to bytes and given to HostSecurity. Each
 * ACE of its DACL is then turned back into a HostRights entry to check type, mask and account. Two
 * further tests cover creating an empty entry for an account and deriving an access mask from
 * selected specific rights.
 */
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using Proxy.Entity.Security;
using Xunit;

namespace ProxyEntity.Tests
{
    public class SecurityTests
    {
        /// <summary>
        /// Well-known SIDs: builtin Administrators here and Everyone below, so no account lookup is
        /// needed to build them.
        /// </summary>
        private static readonly SecurityIdentifier Admins = new SecurityIdentifier("S-1-5-32-544");
        private static readonly SecurityIdentifier Everyone = new SecurityIdentifier("S-1-1-0");

        private static byte[] Descriptor()
        {
            // A container, directory-object ACL with room for two entries, one allow and one deny.
            var dacl = new DiscretionaryAcl(true, true, 2);
            dacl.AddAccess(AccessControlType.Allow, Admins, 0x0F, InheritanceFlags.None, PropagationFlags.None);
            dacl.AddAccess(AccessControlType.Deny, Everyone, 0x02, InheritanceFlags.None, PropagationFlags.None);
            // Admins is both owner and group, and there is no SACL. The bytes below are the
            // descriptor's binary form.
            var sd = new CommonSecurityDescriptor(true, true, ControlFlags.DiscretionaryAclPresent, Admins, Admins, null, dacl);
            byte[] bytes = new byte[sd.BinaryLength];
            sd.GetBinaryForm(bytes, 0);
            return bytes;
        }

        [Fact]
        public void HostDescriptorBytesGiveItsAcesAsRights()
        {
            // Passing null for the session descriptor leaves SessionSecurityDescriptor null.
            var security = new HostSecurity(Descriptor(), null);

            var rights = security.HostSecurityDescriptor.DiscretionaryAcl.Cast<CommonAce>().Select(a => new HostRights(a)).ToList();

            Assert.Null(security.SessionSecurityDescriptor);
            Assert.Equal(2, rights.Count);
            // Entries are found by type, not position, because the DACL keeps its entries in
            // canonical order with deny entries first.
            var deny = rights.Single(r => r.AceTypeText == "Deny");
            var allow = rights.Single(r => r.AceTypeText == "Allow");
            Assert.Equal(0x02, deny.CurrentMask);
            Assert.Equal(AccessControlType.Deny, deny.AccessControlType);
            Assert.Equal(0x0F, allow.CurrentMask);
            Assert.Equal(Admins, allow.ACE.SecurityIdentifier);
        }

        [Fact]
        public void SetAceMakesAnEmptyEntryForTheAccount()
        {
            var right = new HostRights();
            // A new entry for an account starts with mask 0, and its UniqueId is "False|" followed
            // by the SID.
            right.SetAce(AccessControlType.Deny, Everyone);

            Assert.Equal(0, right.CurrentMask);
            Assert.Equal("False|S-1-1-0", right.UniqueId);
            // The test checks only that some user name is filled in from the SID.
            Assert.False(string.IsNullOrEmpty(right.UserName));
        }

        [Fact]
        public void AccessMaskIsTheSelectedSpecificRights()
        {
            // AccessMask ORs the selected bits, 0x1 | 0x4 = 0x5, and ignores the unselected 0x2.
            var right = new HostRights
            {
                SpecificRights = new AccessRightCollecton
                {
                    new AccessRight { BitMask = 0x1, IsSelected = true },
                    new AccessRight { BitMask = 0x2, IsSelected = false },
                    new AccessRight { BitMask = 0x4, IsSelected = true },
                }
            };

            Assert.Equal(0x5, right.AccessMask);
            Assert.True(right.IsSpecificPermissionSet);
        }
    }
}
