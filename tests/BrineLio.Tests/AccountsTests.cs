/*
 * xUnit tests that sign a user in through the Console helper, call AccountsController actions as
 * the console would, and check the outcome in the JSON or view each action returns and in the
 * account rows read back through PrxAccountDataManager. The import wizard is driven by opening it
 * with GetUserAccountPopup and then posting ProcessImportWizardStep step by step, with the
 * wizard's state held in the session between calls. Groups and accounts are written straight to
 * the database beforehand, and the rights checks are exercised by signing in as alice, who passes
 * them on the sample data, or as bob, who is refused.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using BrineLio.Controllers;
using Kendo.Mvc.UI;
using Proxy.Common.Enums;
using Proxy.Data;
using Proxy.Entity.Web;
using Xunit;

namespace BrineLio.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel with each other, and the Database taken
    /// by the constructor is the fixture xUnit shares across that collection.
    /// </summary>
    [Collection("Console")]
    public class AccountsTests
    {
        private readonly Database m_Db;

        public AccountsTests(Database db)
        {
            m_Db = db;
        }

        /// <summary>
        /// A fresh Guid makes a new group on each call, while a fixed id lets a test name a group
        /// the gateway data also knows. INSERT IGNORE (MySQL) skips a row that would duplicate a
        /// key, so a repeated id keeps the first row and its name, and the id is still returned.
        /// </summary>
        private Guid Group(string name, Guid? id = null)
        {
            Guid g = id ?? Guid.NewGuid();
            m_Db.Sql("INSERT IGNORE INTO PrxGroup (GroupId, Name, Ordinal, GroupType) VALUES (@id, @name, 1, 0)", "@id", g.ToString(), "@name", name);
            return g;
        }

        /// <summary>
        /// Gives null when no account is stored for the SID; SingleOrDefault throws if more than
        /// one row comes back. Tests use it to see whether a save or removal took effect and to get
        /// the IdentityId that the controller actions take.
        /// </summary>
        private static UserCategoryData Row(string sid)
        {
            using (var dm = new PrxAccountDataManager())
                return dm.GetUserCategoryData(null, sid, null, null, 0, 10, null, null, out _, TimeSpan.Zero, null, null, null).SingleOrDefault();
        }

        /// <summary>
        /// Writes the account through the data manager rather than the controller's wizard and its
        /// rights checks, so a test can set up an account of any category; the group ids passed
        /// become its groups.
        /// </summary>
        private static void Save(string sid, string name, UserCategoryEnum category, params string[] groups)
        {
            using (var dm = new PrxAccountDataManager())
                dm.UpdateUserCategory(-1, sid, name, category, true, "CORP", ProxyAccountType.User, groups, null, null, null, null, 1, 0, 0, 1, 1081343, 3);
        }

        [Fact]
        public void ImportWizardTakesANewAccountThroughCategoryAndGroupToTheSaveStep()
        {
            var console = new Console("alice@corp.example.com");
            console.SignIn();
            BrineLio.Models.GlobalState.StartupConfiguration = BrineLio.Models.GlobalState.StartupConfiguration ?? new BrineLio.Models.RootUrlSettings();
            string group = Group("Import group").ToString();

            // Opens the wizard for a new account, with -1 as the id, before any step is posted.
            console.Request<AccountsController>("Accounts").GetUserAccountPopup(-1);
            // Step 1 posts USER_CATEGORY_UNKNOWN and steps 2 and 3 post IMPORTED; the same SID,
            // name, group and email go with every step.
            foreach (var (step, category) in new[] { (1, UserCategoryEnum.USER_CATEGORY_UNKNOWN), (2, UserCategoryEnum.USER_CATEGORY_IMPORTED), (3, UserCategoryEnum.USER_CATEGORY_IMPORTED) })
            {
                var json = (JsonResult)console.Request<AccountsController>("Accounts").ProcessImportWizardStep("next", -1, "S-1-5-21-100-3001", step, "CORP\\carol", category,
                    group, group, null, "CORP", ProxyAccountType.User, "carol@corp.example.com", "Carol");
                // Data is an anonymous object whose ToString gives "{ status = ok, firstparam =
                // }" when status is "ok" and firstparam is empty or null, the two spaces coming
                // from the empty value; one string comparison checks both fields.
                Assert.Equal("{ status = ok, firstparam =  }", json.Data.ToString());
            }

            // The test reads the wizard record the controller keeps in the session under
            // USERCATEGORYEDIT, not anything stored in the database.
            var record = (UserCategoryData)System.Web.HttpContext.Current.Session["USERCATEGORYEDIT"];
            // After step 3 the record stands at step 5 with the Save button text, so the wizard
            // skips step 4 for this account, and the IMPORTED category is kept.
            Assert.Equal((5, "Save", UserCategoryEnum.USER_CATEGORY_IMPORTED), (record.StepNumber, record.NextButtonText, record.UserCategory));
            // The same id was posted as both group arguments, and the record holds it once.
            Assert.Equal(new[] { group }, record.GroupIds);
            Assert.Equal("carol@corp.example.com", record.EmailAddress);
        }

        [Fact]
        public void AccountsGridFiltersByNameAndCategoryAndShowsSeveralGroupsAsGroups()
        {
            var console = new Console("alice@corp.example.com");
            console.SignIn();
            Save("S-1-5-21-100-3002", "CORP\\dave", UserCategoryEnum.USER_CATEGORY_IMPORTED, Group("Grid group A").ToString(), Group("Grid group B").ToString());
            // davey differs from dave in category, ADMIN against the IMPORTED filter, so Single
            // below holds only if the category filter leaves him out.
            Save("S-1-5-21-100-3004", "CORP\\davey", UserCategoryEnum.USER_CATEGORY_ADMIN);

            // The category filter is passed as the enum's number in text form; the other filters
            // are null.
            var json = (JsonResult)console.Request<AccountsController>("Accounts").GetGatewayAccounts(new DataSourceRequest { Page = 1, PageSize = 50 },
                "dave", null, ((int)UserCategoryEnum.USER_CATEGORY_IMPORTED).ToString(), null, null);

            var row = ((DataSourceResult)json.Data).Data.Cast<UserCategoryData>().Single();
            Assert.Equal("CORP\\dave", row.AccountName);
            // With two groups the grid shows the text "Group(s)" in place of a group name.
            Assert.Equal("Group(s)", row.GroupName);
        }

        [Fact]
        public void EditingAnAccountNamesItsGroupsOnTheGroupsStep()
        {
            var console = new Console("alice@corp.example.com");
            console.SignIn();
            Save("S-1-5-21-100-3005", "CORP\\erin", UserCategoryEnum.USER_CATEGORY_IMPORTED, Group("Edit group A").ToString(), Group("Edit group B").ToString());

            // Opening the wizard on the stored IdentityId starts it on the existing account rather
            // than a new one.
            console.Request<AccountsController>("Accounts").GetUserAccountPopup(Row("S-1-5-21-100-3005").IdentityId);
            // No group is posted, so the group names shown next can only come from the stored
            // account.
            Step(console, 2, "S-1-5-21-100-3005", "CORP\\erin", UserCategoryEnum.USER_CATEGORY_IMPORTED, null);
            var shown = (UserCategoryData)((PartialViewResult)console.Request<AccountsController>("Accounts").LoadImportWizardStep()).Model;

            // Sorting first makes the check independent of the order the display list gives the
            // groups in.
            Assert.Equal(new[] { "Edit group A", "Edit group B" }, shown.GroupsList.DisplayList.Select(i => i.GroupName).OrderBy(n => n));
        }

        /// <summary>
        /// Always posts "next" with -1 as the account id, the same group id as both group arguments
        /// and no email or display name, and returns the action's JSON for the caller to check.
        /// </summary>
        private static JsonResult Step(Console console, int step, string sid, string name, UserCategoryEnum category, string group) =>
            (JsonResult)console.Request<AccountsController>("Accounts").ProcessImportWizardStep("next", -1, sid, step, name, category,
                group, group, null, "CORP", ProxyAccountType.User, null, null);

        [Fact]
        public void ImportSaveStepChecksTheAllHostsGroupRightsAndStoresTheAccount()
        {
            var console = new Console("alice@corp.example.com");
            console.SignIn();
            BrineLio.Models.GlobalState.StartupConfiguration = BrineLio.Models.GlobalState.StartupConfiguration ?? new BrineLio.Models.RootUrlSettings();
            string group = Group("Saved group").ToString();
            console.Request<AccountsController>("Accounts").GetUserAccountPopup(-1);
            // Steps 1 to 3 fill the wizard and step 5 is the save step, where the rights checks
            // run before the account is stored; every step must answer ok.
            foreach (int step in new[] { 1, 2, 3, 5 })
                Assert.Equal("{ status = ok, firstparam =  }", Step(console, step, "S-1-5-21-100-3005", "CORP\\erin", UserCategoryEnum.USER_CATEGORY_IMPORTED, group).Data.ToString());

            // The row exists only if the save step stored it, with the category and name that were
            // posted.
            var row = Row("S-1-5-21-100-3005");
            Assert.Equal((UserCategoryEnum.USER_CATEGORY_IMPORTED, "CORP\\erin"), (row.UserCategory, row.AccountName));
        }

        [Fact]
        public void ImportSaveStepChecksTheSelectedGroupsRights()
        {
            // In a copy of the sample, alice is denied the right to change Front office's host security.
            using (var gateway = new GatewayDataCopy())
            {
                // Adds a deny entry for WRITE_DAC (0x40000) to the host security of the group
                // whose security attribute matches; Replace changes nothing when the text is not
                // found, so this search string must match the sample file exactly.
                gateway.Write(System.IO.File.ReadAllText(gateway.File).Replace("security=\"O:BAG:BAD:(A;;0xF0003;;;BA)\" hostSecurity=\"O:BAG:BAD:\"",
                    "security=\"O:BAG:BAD:(A;;0xF0003;;;BA)\" hostSecurity=\"O:BAG:BAD:(D;;0x40000;;;S-1-5-21-100-1001)\""));
                var console = new Console("alice@corp.example.com");
                console.SignIn();
                BrineLio.Models.GlobalState.StartupConfiguration = BrineLio.Models.GlobalState.StartupConfiguration ?? new BrineLio.Models.RootUrlSettings();
                // Unlike the other tests this group gets a fixed id, which ties it to Front office
                // in the edited gateway data.
                string group = Group("Front office", new Guid("a1000000-0000-4000-8000-000000000001")).ToString();
                console.Request<AccountsController>("Accounts").GetUserAccountPopup(-1);
                foreach (int step in new[] { 1, 2, 3 })
                    Step(console, step, "S-1-5-21-100-3009", "CORP\\ivan", UserCategoryEnum.USER_CATEGORY_IMPORTED, group);

                string json = Step(console, 5, "S-1-5-21-100-3009", "CORP\\ivan", UserCategoryEnum.USER_CATEGORY_IMPORTED, group).Data.ToString();
                // The save step answers with the group-rights message instead of ok.
                Assert.Contains("must have security access rights to change the selected group's security settings", json);
                // No row is stored for ivan after the refusal.
                Assert.Null(Row("S-1-5-21-100-3009"));
            }
        }

        [Fact]
        public void ImportSaveStepRefusesAUserWithoutTheGatewayDataSecurityRight()
        {
            // bob is the user these tests expect to lack the right to change the gateway's
            // security.
            var console = new Console("bob@corp.example.com");
            console.SignIn();
            BrineLio.Models.GlobalState.StartupConfiguration = BrineLio.Models.GlobalState.StartupConfiguration ?? new BrineLio.Models.RootUrlSettings();
            string group = Group("Refused group").ToString();
            console.Request<AccountsController>("Accounts").GetUserAccountPopup(-1);
            foreach (int step in new[] { 1, 2, 3 })
                Step(console, step, "S-1-5-21-100-3006", "CORP\\frank", UserCategoryEnum.USER_CATEGORY_IMPORTED, group);

            string json = Step(console, 5, "S-1-5-21-100-3006", "CORP\\frank", UserCategoryEnum.USER_CATEGORY_IMPORTED, group).Data.ToString();
            // Here the failing check is the gateway-wide one, so the message names the gateway's
            // security settings rather than the selected group's.
            Assert.Contains("must have security access rights to change the gateway security settings", json);
            Assert.Null(Row("S-1-5-21-100-3006"));
        }

        [Fact]
        public void RemovingAServerAdminAccountNeedsTheGatewaySecurityRights()
        {
            var console = new Console("bob@corp.example.com");
            console.SignIn();
            // hank is stored directly as a server administrator, the category whose removal these
            // tests tie to the gateway security rights.
            Save("S-1-5-21-100-3008", "CORP\\hank", UserCategoryEnum.USER_CATEGORY_SVR_ADMIN);

            string json = ((JsonResult)console.Request<AccountsController>("Accounts").RemoveUserAccount(Row("S-1-5-21-100-3008").IdentityId)).Data.ToString();

            Assert.Contains("must have security access rights to change the gateway security settings", json);
            // The refused removal leaves hank's row in place.
            Assert.NotNull(Row("S-1-5-21-100-3008"));
        }

        [Fact]
        public void RemovingAnAccountChecksItsGroupsAgainstTheAllHostsGroupAndDeletesIt()
        {
            var console = new Console("alice@corp.example.com");
            console.SignIn();
            Save("S-1-5-21-100-3007", "CORP\\gina", UserCategoryEnum.USER_CATEGORY_IMPORTED, Group("Removed group").ToString());

            var json = (JsonResult)console.Request<AccountsController>("Accounts").RemoveUserAccount(Row("S-1-5-21-100-3007").IdentityId);

            // gina's single group passes alice's check, so the action answers ok and the row is
            // deleted.
            Assert.Equal("{ status = ok, firstparam =  }", json.Data.ToString());
            Assert.Null(Row("S-1-5-21-100-3007"));
        }
    }
}
