/*
 * Checks console-side entity types on their own, with no database or process. It covers rights
 * built from account details or from a security descriptor entry, and the mapping of console user
 * categories onto gateway categories. It also covers section lookup by key, parsing of authority
 * display names, search-text escaping and subscription-name validation. Each test builds objects
 * directly and reads back their derived properties.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using Proxy.Common.Enums;
using Proxy.Common.Utils;
using Proxy.Entity.Common;
using Proxy.Entity.Security;
using Proxy.Entity.Web;
using Xunit;

namespace ProxyEntity.Tests
{
    public class ConsoleTests
    {
        /// <summary>
        /// A SID string of the domain account form; it must be well formed because the rights
        /// object builds a SecurityIdentifier from it.
        /// </summary>
        private const string Ann = "S-1-5-21-1-2-3-1001";

        [Fact]
        public void RightsForAnAccountKeepMaskAccountAndPropagationInTheirAce()
        {
            // The mask 0x3, the SID and ChildObjects are the values read back below. The ACE
            // carries the SID passed here.
            var right = new GroupRights(0x3, -1, @"CORP\ann", Ann, "CORP", ProxyAccountType.User, false, Guid.Empty, null, PropagationType.ChildObjects);

            Assert.Equal(0x3, right.AccessMask);
            Assert.Equal(Ann, right.ACE.SecurityIdentifier.Value);
            Assert.Equal(PropagationType.ChildObjects, right.PropagationType);
            Assert.False(right.IsInherited);
            Assert.Equal("GroupRightsGeneral", right.GeneralRightsKey);
            Assert.Equal("GatewayRights", new GatewayDataRights(0, -1, "a", Ann, null, ProxyAccountType.User).SpecificRightsKey);

            // Resetting takes the computed mask from 0x3 to 0x1, and this line pins that value.
            right.ResetAccessMaskToNew();
            Assert.Equal(0x1, right.ComputedAccessMask);
        }

        [Fact]
        public void RightsFromADescriptorEntryReadAccountAndInheritanceFromIt()
        {
            // The Inherited flag gives IsInherited. ContainerInherit plus ObjectInherit, with no
            // InheritOnly flag, means CurrentAndChildObjects.
            var ace = new CommonAce(AceFlags.Inherited | AceFlags.ContainerInherit | AceFlags.ObjectInherit, AceQualifier.AccessAllowed, 0x5, new SecurityIdentifier(Ann), false, null);

            var right = new HostRights(ace);

            Assert.Equal(Ann, right.AccountId);
            Assert.True(right.IsInherited);
            Assert.Equal(PropagationType.CurrentAndChildObjects, right.PropagationType);
        }

        [Fact]
        public void HostSearchKeepsConsoleCategoryAndGivesTheGatewayOnlyItsOwn()
        {
            var criteria = new UserHostSearchCriteria { UserCategory = UserCategoryEnum.LimitedAdministrator };
            // LimitedAdministrator has a gateway counterpart, usercatLimitedAdmin.
            Assert.Equal(ProxyUserCategory.usercatLimitedAdmin, criteria.ProxyUserCategory);

            // SubscriptionAdmin has no gateway counterpart. The console value is kept while
            // ProxyUserCategory falls back to usercatUnknown.
            criteria.UserCategory = UserCategoryEnum.SubscriptionAdmin;
            Assert.Equal(UserCategoryEnum.SubscriptionAdmin, criteria.UserCategory);
            Assert.Equal(ProxyUserCategory.usercatUnknown, criteria.ProxyUserCategory);
        }

        [Fact]
        public void SectionsFindTheirParentAndNameByKey()
        {
            var sections = new ProxySectionCollection
            {
                new ProxySection("Section.Hosts", null, "Hosts", "Hosts", "Index", true, 1),
                new ProxySection("Section.Hosts.Groups", "Section.Hosts", "Groups", "Hosts", "Groups", true, 1)
            };

            // The child's ParentId was given as the parent's key string, and it equals the
            // parent's Id, so Id is that key.
            Assert.Equal(sections[0].Id, sections[1].ParentId);
            Assert.Null(sections[0].ParentId);
            Assert.Equal("Groups", sections.GetSectionName("Section.Hosts.Groups"));
            // An unknown key gives an empty string, not null.
            Assert.Equal(string.Empty, sections.GetSectionName("Section.Unknown"));
        }

        [Fact]
        public void AuthoritiesWithADnsNameAreDirectoryDomains()
        {
            // The form "NAME (dns.name)" splits into a NetBIOS name before the parenthesis and a
            // DNS name inside it. A bare name is not a directory domain and displays as given.
            var domain = new DomainInfo("CORP (corp.example.com)");
            var machine = new DomainInfo("WS01");

            Assert.True(domain.IsActiveDirectory);
            Assert.Equal("CORP", domain.NetBIOSName);
            Assert.Equal("corp.example.com", domain.DomainDNSName);
            Assert.False(machine.IsActiveDirectory);
            Assert.Equal("WS01", machine.DomainDiaplayName);
        }

        [Fact]
        public void SearchTextMatchesLiterallyAndSubscriptionNamesAreChecked()
        {
            // Outer spaces are trimmed, and % and _ are escaped with a backslash so a LIKE search
            // matches them literally. Null passes through unchanged.
            Assert.Equal(@"50\% off\_x", ProxyUtils.EscapeInputStringQuery(" 50% off_x "));
            Assert.Null(ProxyUtils.EscapeInputStringQuery(null));
            Assert.True(ProxyUtils.ValidateHostedSubscriptionName("Acme 2"));
            // Letters, digits and spaces pass, while a semicolon fails.
            Assert.False(ProxyUtils.ValidateHostedSubscriptionName("Acme;drop"));
        }
    }
}
