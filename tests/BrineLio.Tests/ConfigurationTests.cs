/*
 * Exercises the Configuration controller's gateway pages for a signed-in administrator: polling
 * schedules, system information reports, web console settings, the settings popups and licence
 * keys. Saved values are read back through SessionConfigurationRepository rather than through the
 * controller, so each test checks what the gateway holds and not only what the page answered.
 */
using System;
using System.Linq;
using System.Threading;
using System.Web.Mvc;
using BrineLio.Controllers;
using BrineLio.Core;
using BrineLio.Models;
using Kendo.Mvc.UI;
using Newtonsoft.Json;
using Proxy.Common.Enums;
using Proxy.Entity.Web;
using Xunit;

namespace BrineLio.Tests
{
    [Collection("Console")]
    public class ConfigurationTests
    {
        /// <summary>
        /// Every test here uses alice, the account with gateway rights.
        /// </summary>
        private static Console SignedIn()
        {
            var console = new Console("alice@corp.example.com");
            console.SignIn();
            return console;
        }

        private static ConfigurationController Page(Console console) => console.Request<ConfigurationController>("Configuration");

        [Fact]
        public void PollingRangeSavedIsListedWithItsScheduleAndRemoved()
        {
            var console = SignedIn();
            Page(console).UpdatePollingSchedule("", "IP", "", (int)NetworkOption.BlockV4, null, "127.0.0.1", "16", null, (int)ScheduleType.Schedule, null,
                false, false, false, false, false, false, false, null, null, "", "", "2,4", "8,12", "5,35");

            GatewayPollSchedule range = ((GatewayPollScheduleCollection)((DataSourceResult)((JsonResult)Page(console).GetGatewayPollingSchedule()).Data).Data).Single();
            Assert.Equal(new[] { "127.0.0.1(16)", "2,4", "8,12", "5,35" }, new[] { range.Address, range.PollSchedule.DaysOfWeek, range.PollSchedule.Hours, range.PollSchedule.Minutes });

            // The range is removed by the key the grid returned, after which the gateway holds no
            // polling schedules at all.
            Page(console).RemovePollingSchedule(range.Key);
            Assert.Empty(SessionConfigurationRepository.GetGatewayPollingSchedules("en-US"));
        }

        [Fact]
        public void SystemInformationReportIsGeneratedReadAndDeleted()
        {
            var console = SignedIn();
            Page(console).GenerateSysInfoReport();
            var gateway = (GatewayContext)console.Session["GATEWAYCONTEXT"];
            // The report is made in the background; this waits up to 100 times 50 ms, about five
            // seconds, while it is still in progress.
            for (int i = 0; i < 100 && gateway.SysInfoInProgress(); i++)
                Thread.Sleep(50);

            var reports = (DataSourceResult)((JsonResult)Page(console).GetGatewaySysInfo()).Data;
            string name = reports.Data.Cast<SysInfoReport>().First().FileName;
            // The report text is returned as the JSON data itself, and a gateway report holds a
            // "Gateway: " line.
            Assert.Contains("Gateway: ", (string)((JsonResult)Page(console).GetSysInfoReport(name)).Data);

            Page(console).DeleteSysInfoReport(name);
            // The deleted report must be gone from the gateway's own list, not just the grid.
            Assert.DoesNotContain(SessionConfigurationRepository.GetGatewaySysInfoCollection(TimeSpan.Zero, "u", "en-US"), r => r.FileName == name);
        }

        [Fact]
        public void WebConsoleSettingsSavedAreReadBack()
        {
            var console = SignedIn();
            // Cancels any pending settings edit before the save, as the other settings saves in
            // these tests do.
            Page(console).CancelUpdateSettings();
            Page(console).UpdateWebConsoleSettings("30", false, true, "Maintenance at noon", true);

            // Read straight back from the gateway: "30" becomes a default table size of 30 and the
            // message text is kept as given.
            ProxySetting read = SessionConfigurationRepository.GetGatewaySetting("en-US", "Proxy");
            Assert.Equal(30, read.WebConsoleDefaultTableSize.Value);
            Assert.Equal("Maintenance at noon", read.WebConsoleGatewayMessage.Value);
        }

        [Fact]
        public void GatewaySettingsPageLeavesTheSettingsForItsPopups()
        {
            var console = SignedIn();
            var page = (ViewResult)Page(console).GatewaySettings();

            Assert.Equal("GatewaySettings", page.ViewName);
            var popup = (PartialViewResult)Page(console).WebConsoleSettingsPopup();
            // The popup is given the very object the page built, not another instance.
            Assert.Same(page.Model, popup.Model);
            Assert.True(((ProxySetting)popup.Model).ViewWebConsoleSettingPermission);
        }

        [Fact]
        public void LicenseKeyTheGatewayRefusesIsReportedAndNotAdded()
        {
            var console = SignedIn();
            int before = SessionConfigurationRepository.GetGatewayLicense(true).LicenseKeys.Count;

            // A key the gateway refuses must come back as an error and leave the key count
            // unchanged.
            var result = (JsonResult)Page(console).AddLicense("AAAA-BBBB-CCCC-DDDD");

            // Lower-casing the serialised result makes the match independent of how status and
            // error are cased.
            Assert.Contains("\"status\":\"error\"", JsonConvert.SerializeObject(result.Data).ToLowerInvariant());
            Assert.Equal(before, SessionConfigurationRepository.GetGatewayLicense(true).LicenseKeys.Count);
        }
    }
}
