/*
 * Saves gateway settings through the Configuration controller's popups and reads them back, both
 * from the data file of a per-test copy and through SessionConfigurationRepository. Each test's
 * instance gets a new copy, signs alice in from the constructor and disposes the copy afterwards,
 * so file edits don't carry over between tests, while database rows do.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using BrineLio.Controllers;
using BrineLio.Core;
using BrineLio.Models;
using Kendo.Mvc.UI;
using Proxy.Common.Enums;
using Proxy.Entity.Web;
using Xunit;

namespace BrineLio.Tests
{
    /// <summary>The settings popups' saves: the polling popup's daily schedule, and the gateway-held groups on a copy of the stand-in gateway's data.</summary>
    [Collection("Console")]
    public class GatewaySettingsTests : IDisposable
    {
        // The console first: its type's start-up points the gateway at the sample, which the copy then replaces.
        private readonly Console m_Console = new Console("alice@corp.example.com");
        private readonly GatewayDataCopy m_Gateway = new GatewayDataCopy();
        /// <summary>
        /// The shared database from the Console collection's fixture, used here to seed a group.
        /// </summary>
        private readonly Database m_Db;

        public GatewaySettingsTests(Database db)
        {
            m_Db = db;
            // Field initialisers have run by now, so sign-in happens with the copy already in
            // place.
            m_Console.SignIn();
        }

        public void Dispose()
        {
            m_Gateway.Dispose();
        }

        /// <summary>
        /// A property, so every access makes a new request in the same session.
        /// </summary>
        private ConfigurationController Page => m_Console.Request<ConfigurationController>("Configuration");

        [Fact]
        public void DailyPollingScheduleTakesTheTickedDaysAndStartTimeAndTheGridCountsIt()
        {
            // Daily schedule at "09:30" with the second and fourth day flags set: the saved
            // schedule has days "2,4", hour "9" and minute "30".
            Page.UpdatePollingSchedule("", "IP", "", (int)NetworkOption.SpecificV4, "127.0.0.1", null, null, null, (int)ScheduleType.Daily, "09:30",
                false, true, false, true, false, false, false, null, null, null, null, null, null, null);

            var grid = (DataSourceResult)((JsonResult)Page.GetGatewayPollingSchedule()).Data;
            GatewayPollSchedule range = ((GatewayPollScheduleCollection)grid.Data).Single();
            // The grid's total must count the one range, not only list it.
            Assert.Equal(1, grid.Total);
            Assert.Equal(new[] { "2,4", "9", "30" }, new[] { range.PollSchedule.DaysOfWeek, range.PollSchedule.Hours, range.PollSchedule.Minutes });
            Page.RemovePollingSchedule(range.Key);
        }

        [Fact]
        public void SystemInformationReportWrittenIsReportedDone()
        {
            Page.GenerateSysInfoReport();
            var gateway = (GatewayContext)m_Console.Session["GATEWAYCONTEXT"];
            // Waits at most about five seconds while the report is still being written.
            for (int i = 0; i < 100 && gateway.SysInfoInProgress(); i++)
                System.Threading.Thread.Sleep(50);

            // The status is checked in the serialised JSON, where a finished report reads DONE.
            Assert.Contains("DONE", Newtonsoft.Json.JsonConvert.SerializeObject(((JsonResult)Page.SysInfoReportStatus()).Data));
        }

        [Fact]
        public void AutoRecordingSavedGoesToTheGatewayAndIsReadBack()
        {
            Page.CancelUpdateSettings();
            // The group id is given in lower case without braces.
            Page.UpdateAutoRecordingSettings(true, "5c11bd82-cfaa-11de-847b-005056c00008");

            // The file records the switch as autoRecordingEnabled="1".
            Assert.Contains("autoRecordingEnabled=\"1\"", File.ReadAllText(m_Gateway.File));
            ProxySetting read = SessionConfigurationRepository.GetGatewaySetting("en-US", "Proxy");
            Assert.True(read.AutoRecordingEnabled.Value);
            // Read back, the group comes braced and upper-cased.
            Assert.Equal("{5C11BD82-CFAA-11DE-847B-005056C00008}", read.AutoRecordingGroups.Value);
        }

        [Fact]
        public void RecordingSettingsSavedGoToTheGatewayAndAreReadBack()
        {
            Page.CancelUpdateSettings();
            // Directory "D:\\Rec", "45" and "1" are the values checked below: they come back as
            // the directory, a maximum duration of 45 and the host screen capture override turned
            // on.
            Page.UpdateRecordingSettings("D:\\Rec", "0", "1048576", "60", "500", "45", "1", "0");

            Assert.Contains("recordingDirectory=\"D:\\Rec\"", File.ReadAllText(m_Gateway.File));
            ProxySetting read = SessionConfigurationRepository.GetGatewaySetting("en-US", "Proxy");
            Assert.Equal(new object[] { "D:\\Rec", 45, true }, new object[] { read.RecordingFileDirectory.Value, read.MaxRecordedSessionDuration.Value, read.OverrideHostScrCapSettings.Value });
        }

        [Fact]
        public void AutoRecordingTurnedOnWithNoGroupIsReadBackWithTheGroupsToChoose()
        {
            // INSERT IGNORE with a fixed id lets the row be added on every run without a
            // duplicate-key error.
            m_Db.Sql("INSERT IGNORE INTO PrxGroup (GroupId, Name, Ordinal, GroupType) VALUES ('a1000000-0000-4000-8000-000000000002', 'Lab', 2, 0)");
            // A separate console for sysadmin, with its own session apart from alice's.
            var console = new Console("sysadmin@corp.example.com");
            console.SignIn();
            ConfigurationController Page() => console.Request<ConfigurationController>("Configuration");
            Page().CancelUpdateSettings();
            Page().UpdateAutoRecordingSettings(true, "");
            Page().CancelUpdateSettings();

            // The settings are read from the session under GatewaySettings, as the cancel left
            // them.
            AutoRecordingGroupsList groups = ((ProxySetting)console.Session["GatewaySettings"]).AutoRecordingGroups;
            // No group was chosen, so the display list is empty, while the list to choose from
            // still offers Lab.
            Assert.Equal("", groups.GroupsDisplayList);
            Assert.Contains(groups.GroupsList, g => g.GroupName == "Lab");
        }

        [Fact]
        public void HostGroupingRuleAddedInThePopupIsSavedWithThePolicy()
        {
            Page.CancelUpdateSettings();
            // A tag rule Site = North for the group is staged in the popup and then saved with the
            // AdditiveOnly policy.
            Page.ApplyTagGroupingRule(null, "Site", "North", "5c11bd82-cfaa-11de-847b-005056c00008");
            Page.UpdateHostGroupingRules((int)HostGroupingPolicy.AdditiveOnly);

            HostGroupingRuleItem read = SessionConfigurationRepository.GetGatewaySetting("en-US", "Proxy").HostGroupingRules;
            Assert.Equal(HostGroupingPolicy.AdditiveOnly, read.GlobalHostGroupingPolicy);
            HostGroupingRule rule = read.Value.Single();
            // The rule's content joins tag and value with a comma, and the group is stored braced
            // and upper-cased.
            Assert.Equal(new[] { "Site,North", "{5C11BD82-CFAA-11DE-847B-005056C00008}" }, new[] { rule.Content, rule.Group });
        }
    }
}
