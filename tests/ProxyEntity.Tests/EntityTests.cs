/*
 * Pins how network item text is parsed and the display labels that several entities derive from
 * enum values. Each parse case checks the recognized form and that NetworkItemString rebuilds
 * exactly the input text, so parsing and formatting must stay inverse.
 */
using System;
using Proxy.Common.Enums;
using Proxy.Common.Utils;
using Proxy.Entity.Web;
using Xunit;

namespace ProxyEntity.Tests
{
    public class EntityTests
    {
        /// <summary>
        /// The five forms are a single IPv4 address, an address with a mask in brackets, an address
        /// with a count in parentheses, an IPv6 address, and an IPv6 address with a prefix length.
        /// </summary>
        [Theory]
        [InlineData("10.1.2.3", NetworkItemType.StandardAddress)]
        [InlineData("10.1.2.0[255.255.255.0]", NetworkItemType.IPV4Mask)]
        [InlineData("10.1.2.3(10)", NetworkItemType.IPV4Count)]
        [InlineData("fe80::1", NetworkItemType.IPV6)]
        [InlineData("fe80::1/64", NetworkItemType.IPV6Count)]
        public void NetworkItemsParseAndRebuild(string text, NetworkItemType type)
        {
            var item = NetworkItem.ParseNetworkItem(1, text, NetworkTarget.All);

            Assert.Equal(type, item.NetworkItemType);
            Assert.Equal(text, item.NetworkItemString);
        }

        [Fact]
        public void UnknownNetworkTextHasNoForm()
        {
            // Text that is not an address yields Unknown and a null string rather than an
            // exception.
            var item = NetworkItem.ParseNetworkItem(1, "host", NetworkTarget.Dual);

            Assert.Equal(NetworkItemType.Unknown, item.NetworkItemType);
            Assert.Null(item.NetworkItemString);
        }

        [Fact]
        public void HostStatusFoldsIntoLabels()
        {
            Assert.Equal("Auth Problem", new UserHost { LastStatus = LastHostStatus.LogonFailure }.LastStatusDisplay);
            Assert.Equal("Unreachable", new UserHost { LastStatus = LastHostStatus.Timeout }.LastStatusDisplay);
            // An undefined status value such as 99 falls back to the "Error" label.
            Assert.Equal("Error", new UserHost { LastStatus = (LastHostStatus)99 }.LastStatusDisplay);
        }

        [Fact]
        public void ServicesAndCategoriesShowTheirNames()
        {
            Assert.Equal("Remote Control", new ActiveHostService { EnumService = HostService.RemoteDisplay }.EnumServiceDisplay);
            Assert.Equal("Master", new ActiveMaster { ProxyUserCategory = ProxyUserCategory.usercatMaster }.UserCategoryDisplay);
        }

        [Fact]
        public void Md5HashIsAStableGuid()
        {
            string hash = ProxyUtils.GetMd5Hash("WKS-01");

            Assert.Equal(hash, ProxyUtils.GetMd5Hash("WKS-01"));
            // new Guid throws unless the hash text is in a GUID format, so this line checks the
            // format as well as the equality.
            Assert.Equal(new Guid(hash), Guid.Parse(hash));
            Assert.NotEqual(hash, ProxyUtils.GetMd5Hash("WKS-02"));
        }
    }
}
