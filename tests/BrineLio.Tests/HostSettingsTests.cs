/*
 * Drives the host settings dialogs through the Hosts controller, connecting to host H1 in a
 * per-test copy of the gateway data file and checking both what the dialogs show and what is
 * written to the copy. The constructor grants S-1-5-21-100-1001 host rights in the copy's security
 * string. Open signs in, opens H1's dialog and calls Connect, which links the session's
 * HostContext to the host and waits for the connection to settle before reading the dialog's
 * model. Every test opens the dialog first, since the other actions work on the connected host
 * kept in the session.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.Mvc;
using BrineLio.Controllers;
using BrineLio.Core;
using Kendo.Mvc.UI;
using Proxy.Common.Enums;
using Proxy.Entity.Web;
using Proxy.SDK;
using Xunit;

namespace BrineLio.Tests
{
    /// <summary>The host settings dialogs on host H1 of a copy of the stand-in gateway's data, where alice may administer the host.</summary>
    [Collection("Console")]
    public class HostSettingsTests : IDisposable
    {
        /// <summary>
        /// Bob is a SID; H1 and Lab01 are host keys in the form the controller takes.
        /// </summary>
        private const string Bob = "S-1-5-21-100-1002", H1 = "w={0b3f0a52-8a43-4a35-9a6e-2d2c54f1a001}", Lab01 = "w={0b3f0a52-8a43-4a35-9a6e-2d2c54f1a002}";
        // The console first: its first use points the gateway stand-in at the tracked sample, which the copy then replaces.
        private readonly Console m_Console = new Console("alice@corp.example.com");
        /// <summary>
        /// Each test instance gets its own copy, removed in Dispose.
        /// </summary>
        private readonly GatewayDataCopy m_Data = new GatewayDataCopy();
        /// <summary>
        /// Set by Open and read by Connect for the gateway's protocol and specifier, so Connect
        /// needs Open to have run first.
        /// </summary>
        private GatewayContext m_Gateway;

        public HostSettingsTests()
        {
            // Adds an entry granting 0x60FFF to S-1-5-21-100-1001 right after the built-in
            // administrators entry; if the searched text is not in the file, Replace leaves it
            // unchanged.
            m_Data.Write(File.ReadAllText(m_Data.File)
                .Replace("security=\"O:BAG:BAD:(A;;0xF003F;;;BA)", "security=\"O:BAG:BAD:(A;;0xF003F;;;BA)(A;;0x60FFF;;;S-1-5-21-100-1001)"));
        }

        public void Dispose() => m_Data.Dispose();

        private HostsController Hosts => m_Console.Request<HostsController>("Hosts");

        /// <summary>
        /// Signs in and connects to H1's administration with the user's gateway credentials (as HostSettings does once the
        /// identity service has refreshed them); the settings the dialog then shows.
        /// </summary>
        private HostSetting Open()
        {
            m_Gateway = m_Console.SignIn();
            // A HostContext is created only when the session has none, so a later Open or
            // reconnect reuses the existing one.
            if (HttpContext.Current.Session["HOSTCONTEXT"] == null)
                HttpContext.Current.Session["HOSTCONTEXT"] = new HostContext();
            Hosts.HostSettingsPopup(H1);
            // The model is cast to HostSetting, so Open fails if H1 answers with an error instead.
            return (HostSetting)Connect(H1);
        }

        /// <summary>Connects the opened dialog to the host's administration; the settings, or the connect error, it then shows.</summary>
        private object Connect(string hostKey)
        {
            var context = (HostContext)HttpContext.Current.Session["HOSTCONTEXT"];
            // Connects as alice with the given token text; the call returns before the connection
            // has settled.
            context.ConnectToHost(m_Gateway.Protocol, m_Gateway.GatewaySpecifier, hostKey, "alice@corp.example.com", "a=token", null, null, false);
            // Waits up to 100 times 50 ms, about five seconds, while the state is still
            // Connecting.
            for (int i = 0; i < 100 && context.ConnectedState == HostConnectedState.Connecting; i++)
                Thread.Sleep(50);
            // The model is the settings on success or an error model when the connect failed,
            // which is why this returns object.
            return ((PartialViewResult)Hosts.HostSettings(hostKey, null, null, null, 0)).Model;
        }

        [Fact]
        public void AnotherHostsDialogConnectsToThatHostAndShowsItsConnectError()
        {
            Open();
            // Opening another host's dialog moves the session to Lab01, which is not connected
            // yet.
            Hosts.HostSettingsPopup(Lab01);
            // Before any connect, the dialog for Lab01 does not give its settings view.
            Assert.IsNotType<PartialViewResult>(Hosts.HostSettings(Lab01, null, null, null, 0));

            // Connecting then fails, and the dialog's model carries the error message.
            Assert.Equal("Connection refused", ((BrineLio.Models.Misc.ErrorData)Connect(Lab01)).Message);
        }

        [Fact]
        public void GeneralSettingsAreReadAndSavedThroughTheHostAdministration()
        {
            HostSetting settings = Open();
            // The copy's H1 is named RECEPTION.
            Assert.Equal("RECEPTION", settings.StationName.Value);

            // Saves a new station name and a beep interval of 30 among the general settings.
            Hosts.UpdateGeneralSettings("FRONT DESK", "1", "1", true, "30", true, false, false, "0", false, false, false, null, null);

            // The saved name is also kept in the session's HOSTSETTINGS.
            Assert.Equal("FRONT DESK", ((HostSetting)HttpContext.Current.Session["HOSTSETTINGS"]).StationName.Value);
            string data = File.ReadAllText(m_Data.File);
            Assert.Contains("stationName=\"FRONT DESK\"", data);
            // The interval is written as a setting element with its value.
            Assert.Contains("<setting name=\"BeepInterval\" value=\"30\" />", data);
        }

        [Fact]
        public void GatewayAdminsEditTheSettingsAndSeeTheSavedNameOnReopening()
        {
            // The sample as it is: alice's host rights are those the All Hosts group grants its members.
            m_Data.Write(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../ProxyGWCSvc/ProxyGW.xml")));
            // Open still connects, so the dialog must work without the entry the constructor adds.
            Open();
            // The general settings popup opens as a view, not an error.
            Assert.IsType<PartialViewResult>(Hosts.GeneralSettingsPopup());
            Hosts.UpdateGeneralSettings("FRONT DESK", "1", "1", false, "0", false, false, false, "0", false, false, false, null, null);

            // Reopening and reconnecting reads the settings again from the host, which must now
            // show the saved name.
            Hosts.HostSettingsPopup(H1);
            var reopened = (HostSetting)Connect(H1);

            Assert.Equal("FRONT DESK", reopened.StationName.Value);
        }

        [Fact]
        public void TheDialogReadsAsWordsAndATooLongNameIsRefusedWithItsFieldAndLimit()
        {
            HostSetting settings = Open();
            // The dialog's title and rows are plain words rather than keys.
            Assert.Equal("Host Settings", settings.Title);
            Assert.Contains(settings.DisplaySettings[HostSettingGroup.Settings], i => i.GroupName == "General" && i.Description == "Station name" && i.Text == "Edit...");

            // 81 characters, one over the limit.
            var answer = (JsonResult)Hosts.UpdateGeneralSettings(new string('x', 81), "1", "1", false, "0", false, false, false, "0", false, false, false, null, null);

            // The refusal names the field and its 80-character limit in firstparam.
            Assert.Equal("\"Station name\" can't be longer than 80 characters.", (string)Newtonsoft.Json.Linq.JObject.FromObject(answer.Data)["firstparam"]);
        }

        /// <summary>Generates a system information report of the connected host; the newest report's name.</summary>
        private string GenerateReport()
        {
            Hosts.GenerateSysInfoReport();
            // Polls while the status still contains WAIT, up to 100 times 50 ms; the loop also
            // stops if the status is not a JsonResult.
            for (int i = 0; i < 100 && Hosts.SysInfoReportStatus() is JsonResult r && r.Data.ToString().Contains("WAIT"); i++)
                Thread.Sleep(50);
            var reports = ((DataSourceResult)((JsonResult)Hosts.GetHostSysInfo()).Data).Data.Cast<SysInfoReport>().ToList();
            // Other reports may be listed too, so the one with the latest Generated time is taken.
            return reports.OrderByDescending(r => r.Generated).First().FileName;
        }

        [Fact]
        public void SystemInformationReportIsGeneratedListedReadAndDeleted()
        {
            Open();
            string name = GenerateReport();
            // H1's report text includes its station name.
            Assert.Contains("RECEPTION", (string)((JsonResult)Hosts.GetSysInfoReport(name)).Data);

            Hosts.DeleteSysInfoReport(name);
            // After deleting, the host's list no longer has a report of that name.
            Assert.DoesNotContain(((DataSourceResult)((JsonResult)Hosts.GetHostSysInfo()).Data).Data.Cast<SysInfoReport>(), r => r.FileName == name);
        }

        [Fact]
        public void AccessTimesAreSavedWithTheAccessSettingsAndShownAgain()
        {
            Open();
            // Each day is given as 48 characters of '1' or '0'; this one has every character set.
            string all = new string('1', 48);
            // One day has its first 16 characters cleared and the last day is cleared entirely.
            Hosts.UpdateTimeZoneSettings(all, new string('0', 16) + new string('1', 32), all, all, all, all, new string('0', 48));
            // Saving the access settings is what stores the times set just before.
            Hosts.UpdateHostAccessSettings(2, 0, "", "", false, false, "0", true, true, true, true, true, true, true, true);

            // Reopening reads the times again from the host.
            Hosts.HostSettingsPopup(H1);
            Connect(H1);
            // The popup's model holds a list of slot marks per day, tzr where a slot is marked.
            var times = (TimeZoneData)((PartialViewResult)Hosts.TimeZoneSettingsPopup()).Model;

            Assert.Equal(16, times.Monday.Count(s => s == "tzr"));
            Assert.All(times.Saturday, s => Assert.Equal("tzr", s));
            Assert.DoesNotContain("tzr", times.Sunday);
        }

        [Fact]
        public void SystemInformationReportDownloadsAsATextFile()
        {
            Open();
            string name = GenerateReport();
            // The download answer is an anonymous object; RouteValueDictionary turns its
            // properties into entries, and firstparam holds a URL.
            string path = (string)new System.Web.Routing.RouteValueDictionary(((JsonResult)Hosts.DownloadSysInfoReport(name)).Data)["firstparam"];
            // The fileKey is taken from the URL's query string and fetched as text/plain under the
            // report's name.
            var file = (FileContentResult)Hosts.GetExportedFile(HttpUtility.ParseQueryString(path.Split('?')[1])["fileKey"], "text/plain", name);
            // The report is deleted once its contents are in hand.
            Hosts.DeleteSysInfoReport(name);

            Assert.Contains("fileName=" + name, path);
            // The bytes are decoded as UTF-8 and must hold the host line naming RECEPTION.
            Assert.Contains("Host: RECEPTION", System.Text.Encoding.UTF8.GetString(file.FileContents));
        }

        [Fact]
        public void RemoteHostAcePopupShowsTheEntrysGeneralRights()
        {
            Open();
            // The entry id joins a flag, the SID and Allow with '|'; this is the entry the
            // constructor added.
            string uniqueId = "False|S-1-5-21-100-1001|Allow";

            // Opening the popup for that entry must show its SID.
            var popup = (PartialViewResult)Hosts.RemoteHostSecurityACEPopup(uniqueId, H1, ProxyAccountType.User, false);
            // The entry's general rights are listed for the HostAdmin security type.
            var rights = (JsonResult)Hosts.RemoteHostACECheckboxes("general", (int)ProxySecurityType.HostAdmin, null);

            Assert.Equal("S-1-5-21-100-1001", ((ProxyRemoteHostSecurity)popup.Model).AccountId);
            Assert.NotEmpty(((System.Collections.IEnumerable)rights.Data).Cast<object>());
        }

        [Fact]
        public void TcpAddressRestrictionsAreAddedEditedRemovedAndWrittenWithTheProtocols()
        {
            Open();
            // Numbers for the TCP target and a single standard address, as the controller takes
            // them.
            int tcp = (int)NetworkTarget.TCP;
            string single = ((int)NetworkItemType.StandardAddress).ToString();
            Hosts.UpdateNetworkItem(0, "", tcp, single, "", "127.0.0.5", null, null);
            Hosts.UpdateNetworkItem(0, "", tcp, single, "", "127.0.0.6", null, null);
            // Asks the update popup for .5 at position 1, then uses the index and type it returns
            // to change .5 to .7.
            var edited = (NetworkItem)((PartialViewResult)Hosts.SelectNetworkPopUp(1, "update", "127.0.0.5", tcp)).Model;
            Hosts.UpdateNetworkItem(edited.Index, "127.0.0.5", tcp, ((int)edited.NetworkItemType).ToString(), "", "127.0.0.7", null, null);
            // Deletes .6 at position 2, so only .7 is left.
            Hosts.ModifyNetworkRange("delete", 2, "127.0.0.6", tcp);
            // The protocol settings save writes the list to the data file, where the value is just
            // 127.0.0.7.
            Hosts.UpdateProtocolSettings(false, "2303", true, "2303", true, "0", false, "2303");

            Assert.Contains("<setting name=\"TCPProtocolRestrictions\" value=\"127.0.0.7\" />", File.ReadAllText(m_Data.File));
        }

        [Fact]
        public void NewGatewayConfigIsPendingAndListed()
        {
            Open();
            // "0" opens the connection properties popup for a new gateway, which gets a key of its
            // own.
            var popup = (PartialViewResult)Hosts.GatewayConnectionPropertiesPopUp("0");
            string key = ((GatewayConfig)popup.Model).GatewayKey;

            // Applying the configs answers with "1" in its data.
            Assert.Contains("\"1\"", Newtonsoft.Json.JsonConvert.SerializeObject(((JsonResult)Hosts.GatewayConfigsApply()).Data));
            var grid = ((DataSourceResult)((JsonResult)Hosts.SelectGatewayConfigs()).Data).Data.Cast<GatewayConfig>();
            // The config stays marked NEW in the grid, since it is only pending.
            Assert.Equal(DataState.NEW, grid.Single(g => g.GatewayKey == key).DataState);
        }

        [Fact]
        public void GatewayAddedByAddressIsTestedAndWrittenToTheHost()
        {
            Open();
            string key = ((GatewayConfig)((PartialViewResult)Hosts.GatewayConnectionPropertiesPopUp("0")).Model).GatewayKey;
            // The test runs in the background and answers WAIT until it is done.
            string answer = Newtonsoft.Json.JsonConvert.SerializeObject(((JsonResult)Hosts.TestGatewayConnection(key, "TCP", "localhost")).Data);
            // Sleep sits in the loop's iterator, so it runs after every check; at most 100 checks
            // are made.
            for (int i = 0; i < 100 && answer.Contains("WAIT"); i++, Thread.Sleep(50))
                answer = Newtonsoft.Json.JsonConvert.SerializeObject(((JsonResult)Hosts.CheckGatewayTest(key)).Data);

            // The gateway settings save writes the config as the key, TCP, localhost and a
            // trailing 0.
            Hosts.UpdateGatewaySettings("0");

            Assert.Contains("\"ok\"", answer);
            Assert.Contains("<setting name=\"GatewayConfigs\" value=\"" + key + ",TCP,localhost,0\" />", File.ReadAllText(m_Data.File));
        }

        [Fact]
        public void CertificateActionsChosenInDetailsAreWrittenWithTheGatewaysAndShownAgain()
        {
            // Adds two gateway configs to the copy ahead of the first session element: 1A without
            // a certificate action and 2B with 1.
            m_Data.Write(File.ReadAllText(m_Data.File).Replace("<session key=\"{9d0c1e8a-1111", "<setting name=\"GatewayConfigs\" value=\"1A,TCP,localhost;2B,TCP,vm,1\" /><session key=\"{9d0c1e8a-1111"));
            Open();
            Hosts.UpdateCertificateAction("1A", 1);
            Hosts.UpdateCertificateAction("2B", 0);
            // The actions are staged per key and written by this save.
            Hosts.UpdateGatewaySettings("0");

            // 1A now ends in 1 and 2B in 0, in the order they were listed.
            Assert.Contains("<setting name=\"GatewayConfigs\" value=\"1A,TCP,localhost,1;2B,TCP,vm,0\" />", File.ReadAllText(m_Data.File));
            // The details popup for 1A reads the action back as 1.
            Assert.Equal(1, ((GatewayConfig)((PartialViewResult)Hosts.GatewayConnectionDetailsPopUp("1A")).Model).ProxyCertError.CertAction);
        }

        [Fact]
        public void TSUserAddedIsListedWithNoRights()
        {
            Open();
            // Bob is given here by bare SID, where other tests pass the "False|SID|Allow" form.
            Hosts.AddTSUsersACE(H1, Bob, "Allow", ProxyAccountType.User, "CORP\\bob");

            var rows = ((DataSourceResult)((JsonResult)Hosts.GetTSUsers(new DataSourceRequest(), H1)).Data).Data.Cast<TSUsersView>();

            // Bob's row appears with RemoveAttribute set.
            Assert.Contains(rows, r => r.AccountId == Bob && r.RemoveAttribute);
        }

        [Fact]
        public void HostPermissionAddedAndAppliedIsWrittenToTheHostAndReadAgain()
        {
            Open();
            string uniqueId = "False|" + Bob + "|Allow";
            Hosts.AddRemoteHostACE(H1, Bob, "Allow", ProxyAccountType.User, "CORP\\bob");
            var entry = (ProxyRemoteHostSecurity)((PartialViewResult)Hosts.RemoteHostSecurityACEPopup(uniqueId, H1, ProxyAccountType.User, false)).Model;
            // Sets the bit of the first general right on the entry, then confirms the edit with
            // apply.
            Hosts.UpdateRemoteHostAce(H1, uniqueId, "sg", true, entry.HostServiceRights.GeneralRights.First().BitMask);
            Hosts.UpdateRemoteHostAce(H1, uniqueId, "apply", false, 0);
            // The grid is read before applying, as in the test that applies both lists.
            Hosts.GetRemoteHostSecurity(new DataSourceRequest(), H1);

            // Writes the host's permission list to the data file.
            Hosts.ApplyRemoteHostSecurity();

            // The regex matches a serviceSecurity attribute holding an entry that ends in Bob's
            // SID.
            Assert.Matches("serviceSecurity=\"[^\"]*;;;" + Bob + "\\)", File.ReadAllText(m_Data.File));
            var grid = ((DataSourceResult)((JsonResult)Hosts.GetRemoteHostSecurity(new DataSourceRequest(), H1)).Data).Data.Cast<RemoteHostSecurityView>();
            Assert.Contains(grid, r => r.AccountId == Bob);
        }

        [Fact]
        public void AfterApplyingBothListsTheAllHostsGroupStillGrantsTheHostsSettingsAndLists()
        {
            // Starts from the unmodified file, without the entry the constructor adds.
            m_Data.Write(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../ProxyGWCSvc/ProxyGW.xml")));
            Open();
            // Each list is added to, read and applied in turn, host services first and then TS
            // users.
            Hosts.AddRemoteHostACE(H1, "False|" + Bob + "|Allow", "Allow", ProxyAccountType.User, "CORP\\bob");
            Hosts.GetRemoteHostSecurity(new DataSourceRequest(), H1);
            Hosts.ApplyRemoteHostSecurity();
            Hosts.AddTSUsersACE(H1, "False|" + Bob + "|Allow", "Allow", ProxyAccountType.User, "CORP\\bob");
            Hosts.GetTSUsers(new DataSourceRequest(), H1);
            Hosts.ApplyTSUsers();

            // Reopening after both applies must still grant the host settings and TS users read
            // rights.
            Hosts.HostSettingsPopup(H1);
            var reopened = (HostSetting)Connect(H1);

            Assert.Contains("tsUsersSecurity=", File.ReadAllText(m_Data.File));
            // Only the part of the file from the Reception PC entry on is searched, so the
            // settingsSecurity found lies at or after that host.
            Assert.Contains("settingsSecurity=", File.ReadAllText(m_Data.File).Substring(File.ReadAllText(m_Data.File).IndexOf("Reception PC")));
            Assert.True(reopened.HostPermission.HostsettingsRead && reopened.HostPermission.TSUsersReadPermissions);
        }

        [Fact]
        public void AnAccountFoundInTheHostsDomainIsAddedOnceAndAgainRefused()
        {
            Open();
            // Searches the domain, given by name and DNS name, for bob; the hit lists his SID as
            // accountid.
            string hit = ((JsonResult)Hosts.SearchRemoteADByName("CORP (corp.example.com)", "bob", ProxyAccountType.User)).Data.ToString();
            Hosts.AddRemoteHostACE(H1, "False|" + Bob + "|Allow", "Allow", ProxyAccountType.User, "CORP\\bob");

            // Adding the same Allow entry again is refused with a message naming the account and
            // the entry type.
            var again = (JsonResult)Hosts.AddRemoteHostACE(H1, "False|" + Bob + "|Allow", "Allow", ProxyAccountType.User, "CORP\\bob");

            Assert.Contains("accountid = " + Bob + ",", hit);
            Assert.Equal("CORP\\bob already has a host services permission entry (Allow).", (string)Newtonsoft.Json.Linq.JObject.FromObject(again.Data)["firstparam"]);
        }

        [Fact]
        public void RemovingAnEditorOfTheHostsSecurityIsTakenWhileAnotherRemainsAndTheLastIsRefused()
        {
            Open();
            // The constructor's entry for S-1-5-21-100-1001 is listed on H1.
            var grid = ((DataSourceResult)((JsonResult)Hosts.GetRemoteHostSecurity(new DataSourceRequest(), H1)).Data).Data.Cast<RemoteHostSecurityView>();
            Assert.Contains(grid, r => r.AccountId == "S-1-5-21-100-1001");

            // Entries are removed by an id prefixed with "x~"; removing alice's leaves the
            // administrators' entry, so no warning is given.
            var alice = (JsonResult)Hosts.RemoveRemoteHostAce("x~False|S-1-5-21-100-1001|Allow");
            // S-1-5-32-544 is the well-known Administrators SID; with alice's entry gone it is the
            // last editor, and removing it answers with a warning.
            var administrators = (JsonResult)Hosts.RemoveRemoteHostAce("x~False|S-1-5-32-544|Allow");

            Assert.DoesNotContain("Warning", Newtonsoft.Json.JsonConvert.SerializeObject(alice.Data));
            Assert.Contains("Warning", Newtonsoft.Json.JsonConvert.SerializeObject(administrators.Data));
        }
    }
}
