/*
 * Checks localized display text and derived flags of setting items. LocalizeManager is tested
 * first: any locale, even an unknown one, resolves to the neutral texts, and a missing key comes
 * back as itself. The other tests rely on that by expecting English labels. Each item is built
 * with a value, and its display or flag properties are read back.
 */
using Proxy.Common.Enums;
using Proxy.Common.Resources;
using Proxy.Entity.Web;
using Xunit;

namespace ProxyEntity.Tests
{
    public class SettingTests
    {
        [Fact]
        public void AnyLocaleReadsTheNeutralTextsAndAMissingKeyAnswersItself()
        {
            // A German locale still returns the English text, because only the neutral texts are
            // available.
            Assert.Equal("Yes", LocalizeManager.Localize.LocalizeString("IDS_YES", "de-DE"));
            Assert.Equal("No", LocalizeManager.Localize.LocalizeString("IDS_NO", "no-such-locale"));
            Assert.Equal("IDS_NO_SUCH_KEY", LocalizeManager.Localize.LocalizeString("IDS_NO_SUCH_KEY", "en-US"));
        }

        [Fact]
        public void BoolSettingShowsYesOrNo()
        {
            Assert.Equal("Yes", new BoolSettingItem("x", SettingGroup.General, true, "en-US").DisplayValue);
            Assert.Equal("No", new BoolSettingItem("x", SettingGroup.General, false, "en-US").DisplayValue);
        }

        [Fact]
        public void StringSettingEncodesItsValue()
        {
            // The angle brackets are HTML-encoded in EncodedValue.
            Assert.Equal("a&lt;b&gt;", new StringSettingItem("x", SettingGroup.General, "a<b>").EncodedValue);
        }

        [Fact]
        public void AuditRolloverShowsItsOptionAndBlankOtherwise()
        {
            var item = new AuditFileRolloverSettingItem { Value = AuditFileRollover.Daily };
            Assert.Equal("Daily", item.DisplayValue);
            // The options are listed in the order 6, 24, 168. A value outside the defined options,
            // such as 12, shows a blank.
            Assert.Equal(new[] { "6", "24", "168" }, item.AuditRolloverItems.ConvertAll(i => i.Value).ToArray());

            item.Value = (AuditFileRollover)12;
            Assert.Equal(string.Empty, item.DisplayValue);
        }

        [Fact]
        public void SuppressKeysReportsItsMode()
        {
            // Windows counts as suppressing always and shows "Always", while None shows "Never".
            var item = new SuppressKeysSettingItem { Value = SuppressKeys.Windows };
            Assert.True(item.SuppressAlways);
            Assert.Equal("Always", item.SuppressKeysDisplay);

            item.Value = SuppressKeys.None;
            Assert.Equal("Never", item.SuppressKeysDisplay);
        }

        [Fact]
        public void CustomUserModeProfilesShowTheirBandwidthLimitInKBPerSecond()
        {
            // Both profile kinds end their description with the bandwidth limit, 100 shown as "100
            // KB/sec", whatever the image type.
            var gateway = new GatewayUserModeProfile { ProfileId = "0", ImageType = ImageType.JPEG, BandwidthLimit = 100, BrowserLocale = "en-US" };
            var host = new HostUserModeProfile { ProfileId = "0", ImageType = ImageType.TightJpeg, BandwidthLimit = 100, BrowserLocale = "en-US" };

            Assert.EndsWith("100 KB/sec", gateway.DescriptionDisplay);
            Assert.EndsWith("100 KB/sec", host.DescriptionDisplay);
        }

        [Fact]
        public void GatewayEncryptionReadsItsServiceBits()
        {
            // Mask 5 is binary 101: bits 0 and 2 give gateway data and host admin services, and
            // bits 1 and 3 are clear. The cipher text "A4A233" splits into two-character codes.
            var item = new GatewayEncryptionSettingItem("x", SettingGroup.Encryption, 5, "A4A233", "", "", "en-US");

            Assert.True(item.GatewayDataServices);
            Assert.False(item.MasterConnectionServices);
            Assert.True(item.HostAdminServices);
            Assert.False(item.HostConnectionServices);
            Assert.Equal(new[] { "A4", "A2", "33" }, item.SupportedCiphersList.ToArray());
        }

        [Fact]
        public void HostServicesShowEachEnabledService()
        {
            // Each display reads "Yes" only for a flag present in the combined value, so file
            // transfer reads "No".
            var item = new HostServicesEnabledItem { Value = HostServicesEnabled.RemoteControl | HostServicesEnabled.Chat };

            Assert.Equal("Yes", item.ServicesEnabledInputControlDisplay);
            Assert.Equal("No", item.ServicesEnabledFileTransferDisplay);
            Assert.Equal("Yes", item.ServicesEnabledChatDisplay);
        }

        [Fact]
        public void HostManagementMovesHostsAndUsersByPolicy()
        {
            // AutoWithUsers moves both hosts and users, while Auto moves hosts only.
            var item = new HostManagementSettingItem { Value = HostManagement.AutoWithUsers };
            Assert.True(item.AutoMoveHosts && item.AutoMoveUsers);

            item.Value = HostManagement.Auto;
            Assert.True(item.AutoMoveHosts);
            Assert.False(item.AutoMoveUsers);
        }
    }
}
