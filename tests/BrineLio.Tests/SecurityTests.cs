/*
 * Signs in through Console and drives SecurityController and AccountsController, checking what the
 * security edits and directory lookups produce. Add and Update calls only stage an entry; the
 * gateway's data file changes on the Apply call, so each writing test runs its edits and then
 * applies them, in that order. Writing tests run inside a GatewayDataCopy and read gateway.File,
 * matching the SDDL text of the descriptors stored there. Listings and searches are checked
 * through the controllers' JSON results.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using BrineLio.Controllers;
using BrineLio.Models;
using Proxy.Common.Enums;
using Proxy.Entity.Web;
using Xunit;

namespace BrineLio.Tests
{
    [Collection("Console")]
    public class SecurityTests
    {
        /// <summary>
        /// This SID belongs to the account the tests add, edit and search for.
        /// </summary>
        private const string Bob = "S-1-5-21-100-1002";

        [Fact]
        public void GatewayEntryAddedEditedAndAppliedReachesTheGatewayDescriptor()
        {
            var console = new Console("alice@corp.example.com");
            using (var gateway = new GatewayDataCopy())
            {
                console.SignIn();
                // Before the add, the gateway holds no entry for this SID.
                Assert.Null(SessionConfigurationRepository.GetGatewaySecurity(Bob, "en-US"));

                console.Request<SecurityController>("Security").AddGatewayACE("False|" + Bob, ProxyAccountType.User, "CORP\\bob", "CORP");
                // alice cannot read the operation rights: the entry has no such kind, and the popup shows the staged entry.
                var popup = (PartialViewResult)console.Request<SecurityController>("Security").GatewaySecurityACEPopup("False|" + Bob, null);
                Assert.Equal(Bob, ((ProxyGatewaySecurity)popup.Model).AccountId);
                // "ds" with true and 0x1 sets the data access bits to 1. The setting access stays
                // 0, as asserted below.
                console.Request<SecurityController>("Security").UpdateGatewayAce("False|" + Bob, "ds", true, 0x1);
                // Only after this apply do the repository and the file show the entry.
                console.Request<SecurityController>("Security").ApplyGatewaySecurity();

                var entry = SessionConfigurationRepository.GetGatewaySecurity(Bob, "en-US");
                Assert.Equal(0x1, entry.DataMaxAccess);
                Assert.Equal(0, entry.SettingMaxAccess);
                // In SDDL each ACE ends with its trustee SID and a closing parenthesis, so ";;;" +
                // SID + ")" finds an ACE for this account.
                Assert.Contains(";;;" + Bob + ")", File.ReadAllText(gateway.File));
            }
        }
    

        [Fact]
        public void UntickingAHostsInheritAndCopyingWritesTheGroupsEntriesIntoItsProtectedDescriptor()
        {
            const string reception = "w={0b3f0a52-8a43-4a35-9a6e-2d2c54f1a001}";
            var console = new Console("alice@corp.example.com");
            using (var gateway = new GatewayDataCopy())
            {
                console.SignIn();
                // The host's security page is opened first, before the popup and update calls, as
                // the console does.
                console.Request<SecurityController>("Security").HostSecurity(reception);
                var confirm = (PartialViewResult)console.Request<SecurityController>("Security").ConfirmHostInheritencePopup(reception);
                console.Request<SecurityController>("Security").UpdateHostInheritence(reception, "add");
                console.Request<SecurityController>("Security").ApplyHostSecurity(reception, "false");

                // The confirmation popup must carry the host it was opened for.
                Assert.Equal(reception, confirm.ViewData["CurrentHostKey"]);
                // The host's security attribute must begin O:BAG:BAD:P, which means owner and
                // group are Builtin Administrators and the DACL is protected. It must also hold an
                // ACE for the ...2001 SID copied from its groups.
                Assert.Matches("name=\"Reception PC\"[^>]*\\ssecurity=\"O:BAG:BAD:P[^\"]*;;;S-1-5-21-100-2001\\)", File.ReadAllText(gateway.File));
            }
        }

        [Fact]
        public void UntickingAGroupsInheritAndCopyingProtectsItsDescriptorsWithAllHostsEntries()
        {
            var lab = new Guid("a1000000-0000-4000-8000-000000000002");
            var console = new Console("sysadmin@corp.example.com");
            using (var gateway = new GatewayDataCopy())
            {
                console.SignIn();
                console.Request<SecurityController>("Security").GroupSecurity(lab);
                console.Request<SecurityController>("Security").UpdateGroupInheritence(lab, "add");
                var result = (JsonResult)console.Request<SecurityController>("Security").ApplyGroupSecurity(lab, "false");

                // The JSON data is an anonymous object, whose ToString prints "status = ok" on
                // success.
                Assert.Contains("status = ok", result.Data.ToString());
                // The group's hostSecurity descriptor must gain a protected DACL (D:P) that still
                // holds the ...2001 entry.
                Assert.Matches("groupName=\"Lab\"[^>]*\\shostSecurity=\"[^\"]*D:P[^\"]*;;;S-1-5-21-100-2001\\)", File.ReadAllText(gateway.File));
            }
        }

        [Fact]
        public void GatewaySecurityNamesTheDirectorysAccountsBySid()
        {
            var console = new Console("alice@corp.example.com");
            console.SignIn();

            var json = (JsonResult)console.Request<AccountsController>("Accounts").GetGatewaySecurity(new Kendo.Mvc.UI.DataSourceRequest { Page = 1, PageSize = 50 });

            Assert.Contains(((Kendo.Mvc.UI.DataSourceResult)json.Data).Data.Cast<GatewaySecurityView>(), r => r.AccountName == "CORP\\GatewayAdmins");
            // A user account's row is named from the directory and carries the windows-user image.
            Assert.Contains(((Kendo.Mvc.UI.DataSourceResult)json.Data).Data.Cast<GatewaySecurityView>(), r => r.AccountName == "CORP\\sysadmin" && r.AccountImage == "windows-user");
        }

        [Fact]
        public void AccountSearchFindsTheOneUserInTheChosenDomain()
        {
            var console = new Console("alice@corp.example.com");
            console.SignIn();
            // This sets a StartupConfiguration on GlobalState only when none exists yet; an
            // existing one is kept.
            BrineLio.Models.GlobalState.StartupConfiguration = BrineLio.Models.GlobalState.StartupConfiguration ?? new BrineLio.Models.RootUrlSettings();

            var json = (JsonResult)console.Request<SecurityController>("Security").SearchADByName("CORP (corp.example.com)", "bob", ProxyAccountType.User);

            // The JSON data is an anonymous object whose ToString prints each property as "Name =
            // value,", so the SID followed by a comma matches the AccountId property exactly.
            Assert.Contains("AccountId = " + Bob + ",", json.Data.ToString());
        }
    

        [Fact]
        public void GroupEntryAddedEditedFromItsGridRowAndAppliedReachesTheGroupDescriptor()
        {
            var console = new Console("alice@corp.example.com");
            var allHosts = new Guid("5c11bd82-cfaa-11de-847b-005056c00008");
            using (var gateway = new GatewayDataCopy())
            {
                console.SignIn();
                console.Request<SecurityController>("Security").GroupSecurity(allHosts);
                console.Request<SecurityController>("Security").AddGroupACE(allHosts.ToString(), "False|" + Bob, ProxyAccountType.User, "CORP\\bob", "CORP");
                // The grid holds the group's existing entries together with the staged one.
                var rows = ((Kendo.Mvc.UI.DataSourceResult)((JsonResult)console.Request<SecurityController>("Security").GetGroupSecurity(new Kendo.Mvc.UI.DataSourceRequest(), allHosts, null)).Data).Data.Cast<GroupSecurityView>();
                Assert.Contains(rows, r => r.AccountName == "CORP\\GatewayAdmins");
                // The staged row's UniqueId addresses it in the popup and in both updates.
                string uniqueId = rows.Single(r => r.AccountId == Bob).UniqueId;

                var popup = (PartialViewResult)console.Request<SecurityController>("Security").GroupSecurityACEPopup(uniqueId, allHosts, null);
                Assert.Equal(Bob, ((ProxyGroupSecurity)popup.Model).AccountId);
                console.Request<SecurityController>("Security").UpdateGroupAce(allHosts, uniqueId, "ds", true, 0x1, null);
                console.Request<SecurityController>("Security").UpdateGroupAce(allHosts, uniqueId, "apply", false, 0, null);
                // Applying with "true" must answer ok before the file is read.
                Assert.Contains("status = ok", ((JsonResult)console.Request<SecurityController>("Security").ApplyGroupSecurity(allHosts, "true")).Data.ToString());

                Assert.Contains(";;;" + Bob + ")", File.ReadAllText(gateway.File));
            }
        }
    }
}
