/*
 * Saves host-grouping rules through a console connection and reads them back. Each rule carries a
 * DataState that tells SetGatewaysettings whether to add or delete it. The result is checked both
 * through ReadGatewaySettings and in the gateway data file itself.
 */
using System.IO;
using System.Linq;
using Proxy.Common.Enums;
using Proxy.Entity.Web;
using Xunit;

namespace ProxyGWLib.Tests
{
    public partial class ConsoleTests
    {
        [Fact]
        public void GroupingSaveAddsNewRulesAndDeletesRemovedOnesInTheGatewayDataFile()
        {
            string rules = "<groupingRule key=\"{R1}\" ruleType=\"2\" content=\"Site,Old\" group=\"{G}\"/><groupingRule key=\"{R2}\" ruleType=\"1\" content=\"10.0.0.1(8)\" group=\"{G}\"/>";
            var manager = Connect("CORP\\alice", $"O:BAG:BAD:(A;;0xE3FFF;;;{Admins})", rules, out _);
            var settings = new ProxySetting();
            manager.ReadGatewaySettings(settings, "en-US");
            settings.HostGroupingRules.GlobalHostGroupingPolicy = Proxy.Common.Enums.HostGroupingPolicy.ManageIfMatched;
            // The first rule is marked Deleted and a new rule is added with state Add, while the
            // second rule stays untouched. The read-back must therefore hold exactly the second
            // rule and the new one, compared in sorted order.
            settings.HostGroupingRules.Value.First(r => r.Key == "{R1}").DataState = DataState.Deleted;
            settings.HostGroupingRules.Value.Add(new HostGroupingRule { Key = "ADD1", RuleType = Proxy.Common.Enums.HostGroupingRuleType.Tag, Content = "Site,New", Group = "{G}", DataState = DataState.Add });

            manager.SetGatewaysettings(settings, SettingGroup.HostGroupingRules);

            var read = new ProxySetting();
            manager.ReadGatewaySettings(read, "en-US");
            Assert.Equal(new[] { "10.0.0.1(8)", "Site,New" }, read.HostGroupingRules.Value.Select(r => r.Content).OrderBy(c => c));
            // The policy is written into the data file as its number, which this test expects to
            // be 3 for ManageIfMatched.
            Assert.Contains("globalHostGroupingPolicy=\"3\"", File.ReadAllText(ProxyGWClass.DataFile));
        }
    }
}
