/*
 * Checks the product links SiteManager reads from the configuration once a request to
 * HomeController has set up the console's context.
 */
using BrineLio.Controllers;
using BrineLio.Core;
using Xunit;

namespace BrineLio.Tests
{
    [Collection("Console")]
    public class SiteManagerTests
    {
        [Fact]
        public void ProductLinksFromWebConfigWithTheInstallerTokenReadAsTheVendorLink()
        {
            new Console("alice@corp.example.com").Request<HomeController>("Home");

            Assert.Equal("https://products.vendor.example/links/ios", SiteManager.IOSMasterApplicationLink());
            Assert.Equal("https://apps.example/ioshost", SiteManager.IOSHostApplicationLink());
            // The Android host link comes back as an empty string.
            Assert.Equal("", SiteManager.AndroidHostApplicationLink());
        }
    }
}
