/*
 * Drives the hosts page's controllers through a signed-in console and checks what they answer. It
 * covers the rights an edit popup opens with, the refusal when a host is added to a folder made in
 * the console, how nested folders come back in the group tree, and the named rights of a host's
 * security rows. Every test runs against the shared database. JSON answers are read as serialized
 * text or parsed with Newtonsoft.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using BrineLio.Controllers;
using BrineLio.Models.Users;
using Newtonsoft.Json;
using Proxy.Common.Enums;
using Proxy.Entity.Web;
using Xunit;

namespace BrineLio.Tests
{
    /// <summary>The hosts page's group and host permissions, group edit rights, console folders and the nested tree.</summary>
    [Collection("Console")]
    public class HostsPageTests
    {
        /// <summary>
        /// Id of the group every test here can rely on: the constructor inserts it, and the tests
        /// hang folders under it or open it for editing.
        /// </summary>
        private static readonly Guid Lab = new Guid("a1000000-0000-4000-8000-000000000002");
        /// <summary>
        /// Host key used both for the refused membership and for the security rows; it is passed as
        /// it stands and never parsed.
        /// </summary>
        private const string Reception = "w={0b3f0a52-8a43-4a35-9a6e-2d2c54f1a001}";
        private readonly Database m_Db;

        public HostsPageTests(Database db)
        {
            m_Db = db;
            // Runs before each test, since xUnit builds a new instance per test; INSERT IGNORE
            // keeps the second and later runs from failing on the existing GroupId.
            m_Db.Sql("INSERT IGNORE INTO PrxGroup (GroupId, Name, Ordinal, GroupType) VALUES (@id, 'Lab', 2, 0)", "@id", Lab.ToString());
        }

        /// <summary>
        /// Throws InvalidCastException when the action answers with anything but a JsonResult; the
        /// serialized Data is the text the assertions search.
        /// </summary>
        private static string Json(ActionResult result) => JsonConvert.SerializeObject(((JsonResult)result).Data);

        /// <summary>A console folder made under a group through the hosts page, and its id.</summary>
        private static Guid InsertFolder(HostsController hosts, string name, Guid parent)
        {
            hosts.InsertGroup(name, "", parent.ToString(), false, false, false);
            // Reads the folder back by name from all groups as a system administrator, so Single
            // throws if two tests create the same name in the shared database: folder names must
            // stay unique.
            return Models.SessionUserGroupRepository.GetGroupsForUser(0, UserCategoryEnum.SystemAdministrator, true, false).Single(g => g.GroupName == name).GroupId;
        }

        [Fact]
        public void EditGroupOpensEditableWithTheUsersRightsFromTheGateway()
        {
            var console = new Console("alice@corp.example.com");
            console.SignIn();

            var popup = (PartialViewResult)console.Request<PopupsController>("Popups").EditUserGroupPopup(Lab, null);

            Assert.True(((UserGroupNode)popup.Model).ModifyPermission);
        }

        [Fact]
        public void AConsoleFolderRefusesHostsWithTheInvalidGroupMessage()
        {
            var console = new Console("alice@corp.example.com");
            console.SignIn();
            var hosts = console.Request<HostsController>("Hosts");
            Guid folder = InsertFolder(hosts, "Folder for hosts", Lab);

            // AddHostToGroup answers with JSON rather than throwing, so the refusal is found in
            // the serialized text.
            string answer = Json(console.Request<HostsController>("Hosts").AddHostToGroup(Reception, folder));

            Assert.Contains("The selected group is not valid.", answer);
            // The second check makes sure the answer is the specific refusal and carries no text
            // of a general failure.
            Assert.DoesNotContain("unexpected", answer);
        }

        [Fact]
        public void ASubgroupOfASubgroupIsDrawnUnderIt()
        {
            var console = new Console("alice@corp.example.com");
            console.SignIn();
            var hosts = console.Request<HostsController>("Hosts");
            // The inner call makes Nest one under Lab and returns its id, so Nest two is made one
            // level deeper.
            InsertFolder(hosts, "Nest two", InsertFolder(hosts, "Nest one", Lab));

            string tree = Json(console.Request<HostsController>("Hosts").SelectGroups(Guid.Empty, true));

            var lab = Newtonsoft.Json.Linq.JArray.Parse(tree).Single(n => (string)n["Text"] == "Lab");
            // Walks Lab, then Nest one, then its Items; Single there requires Nest two to be the
            // only child of Nest one.
            Assert.Equal("Nest two", (string)lab["Items"].Single(n => (string)n["Text"] == "Nest one")["Items"].Single()["Text"]);
        }

        [Fact]
        public void HostPermissionsListTheHostsEntriesWithTheirRightsNamed()
        {
            var console = new Console("alice@corp.example.com");
            console.SignIn();
            // The editor for the host is opened first and its result is not checked; the rows are
            // read only afterwards, for the same host key.
            console.Request<SecurityController>("Security").HostSecurity(Reception);

            string rows = Json(console.Request<SecurityController>("Security").GetHostSecurity(new Kendo.Mvc.UI.DataSourceRequest(), Reception));

            Assert.Contains("BUILTIN", rows);
            Assert.Contains("\"SessionRightsDisplay\":\"Full Control\"", rows);
        }
    }
}
