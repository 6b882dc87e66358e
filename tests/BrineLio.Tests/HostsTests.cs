/*
 * Exercises host and group handling through the Hosts, Security and Popups controllers of a
 * signed-in console. Results are checked in the database and, where membership reaches the
 * gateway, in a copy of its XML data file. Groups are inserted straight into PrxGroup with Group,
 * and group sizes are read with Members before and after each change, so the checks are relative
 * and tolerate rows other tests leave behind. Tests that touch gateway membership work inside a
 * GatewayDataCopy block. Several of them also put a host back where it started, because it stays
 * in the shared database for the tests that follow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using BrineLio.Controllers;
using BrineLio.Models;
using Kendo.Mvc.UI;
using Proxy.Common.Enums;
using Xunit;

namespace BrineLio.Tests
{
    [Collection("Console")]
    public class HostsTests
    {
        /// <summary>
        /// Id of the group the membership tests add hosts to; Group inserts it with this fixed id,
        /// and the insert is ignored when the row already exists.
        /// </summary>
        private static readonly Guid FrontOffice = new Guid("a1000000-0000-4000-8000-000000000001");
        private readonly Database m_Db;

        public HostsTests(Database db)
        {
            m_Db = db;
        }

        /// <summary>
        /// Inserts a group with Ordinal 1 and GroupType 0 and returns its id. Given a known id, a
        /// second call leaves the existing row, name included, untouched; without one, each call
        /// makes a new group.
        /// </summary>
        private Guid Group(string name, Guid? id = null)
        {
            Guid g = id ?? Guid.NewGuid();
            m_Db.Sql("INSERT IGNORE INTO PrxGroup (GroupId, Name, Ordinal, GroupType) VALUES (@id, @name, 1, 0)", "@id", g.ToString(), "@name", name);
            return g;
        }

        private static int Members(Guid group)
        {
            // Counts come from the data manager rather than the controllers; Single throws unless
            // exactly one group matches the id.
            using (var dm = new Proxy.Data.PrxGroupDataManager())
                return dm.GetUserGroups(0, true, group, null, 0).Single().HostCount;
        }

        /// <summary>The host grid's rows of the group, as the Hosts page asks for them.</summary>
        private static IEnumerable<Proxy.Entity.Web.UserHost> Rows(Console console, Guid group) =>
            ((DataSourceResult)((JsonResult)console.Request<HostsController>("Hosts").SelectHostForGroup(group, new DataSourceRequest { PageSize = 10 },
                null, null, null, null, null, null, null, null, null, null)).Data).Data.Cast<Proxy.Entity.Web.UserHost>();

        [Fact]
        public void HostGridListsTheGroupsHostsFromTheDatabase()
        {
            var console = new Console("alice@corp.example.com");
            console.SignIn();
            // Host returns the new host's id. PC-GRID is joined to the group below and
            // PC-ELSEWHERE never is, so the latter must not show up.
            Guid group = Group("Grid group"), host = m_Db.Host("PC-GRID", "HG1");
            m_Db.Host("PC-ELSEWHERE", "HG2");
            System.Web.HttpContext.Current.Session["BROWSERINFO"] = new Proxy.Entity.Common.BrowserInfo(); // as the session bootstrap leaves it
            m_Db.Sql("INSERT INTO PrxGroupMember (GroupId, HostId) VALUES (@g, @h)", "@g", group.ToString(), "@h", host.ToString());

            // Comparing the whole sequence checks both that the group's host is listed and that no
            // other host is.
            Assert.Equal(new[] { "PC-GRID" }, Rows(console, group).Select(h => h.StationName));
        }

        [Fact]
        public void AHeadlessHostRowOffersTheInBrowserLinksToAUserWithConnectRightsOnIt()
        {
            var console = new Console("alice@corp.example.com");
            console.SignIn();
            Guid group = Group("Headless group"), host = m_Db.Host("LAB01-HEADLESS", "w={0b3f0a52-8a43-4a35-9a6e-2d2c54f1a002}");
            // One batch marks the host headless by the enum's integer value and joins it to the
            // group, reusing @h in both statements.
            m_Db.Sql("UPDATE PrxWorkstation SET HostCaps = @caps WHERE HostId = @h; INSERT INTO PrxGroupMember (GroupId, HostId) VALUES (@g, @h)",
                "@caps", (int)HostCapabilityTypeEnum.Headless, "@g", group.ToString(), "@h", host.ToString());
            System.Web.HttpContext.Current.Session["BROWSERINFO"] = new Proxy.Entity.Common.BrowserInfo();
            System.Web.HttpContext.Current.Session["WEBRCREADY"] = true; // the sign-in posted wrc=1

            // Single requires the group to hold only this host.
            Assert.True(Rows(console, group).Single().DisplayWebRCLink);
        }

        [Fact]
        public void GroupsNestAndDeletingAGroupTakesItsSubgroups()
        {
            var console = new Console("alice@corp.example.com");
            console.SignIn();
            Guid parent = Group("Parent folder");
            var hosts = console.Request<HostsController>("Hosts");

            // The first flag is true here, where InsertFolder passes false; the assertions below
            // expect a FixedGroup carrying the parent's id and name.
            hosts.InsertGroup("Child folder", "", parent.ToString(), true, false, false);
            var child = SessionUserGroupRepository.GetGroupsForUser(0, UserCategoryEnum.SystemAdministrator, true, false).Single(g => g.GroupName == "Child folder");
            Assert.Equal(parent, child.ParentGroupId);
            Assert.Equal("Parent folder", child.ParentGroupName);
            Assert.Equal(GroupType.FixedGroup, child.GroupType);

            // Only the parent is deleted; the child must vanish with it.
            hosts.DeleteGroup(parent.ToString());
            Assert.DoesNotContain(SessionUserGroupRepository.GetGroupsForUser(0, UserCategoryEnum.SystemAdministrator, true, false), g => g.GroupName == "Child folder");
        }

        [Fact]
        public void MembershipChangesGoThroughTheGatewayAndTheLastGroupIsKept()
        {
            // Membership is written to the gateway's data file: a copy of the sample.
            using (new GatewayDataCopy())
            {
                var console = new Console("alice@corp.example.com");
                console.SignIn();
                Group("Front office", FrontOffice);
                var hosts = console.Request<HostsController>("Hosts");

                // Counting first makes the check hold however many members the group already had,
                // for example 3 before and 4 after.
                int before = Members(FrontOffice);
                hosts.AddHostToGroup("w={0b3f0a52-8a43-4a35-9a6e-2d2c54f1a002}", FrontOffice);
                Assert.Equal(before + 1, Members(FrontOffice));

                // LAB01's only membership in the database now: it is kept (the console offers to unmanage it instead).
                var last = (JsonResult)console.Request<HostsController>("Hosts").RemoveHostFromGroup("w={0b3f0a52-8a43-4a35-9a6e-2d2c54f1a002}", FrontOffice);
                Assert.Contains("UNMANAGE", Newtonsoft.Json.JsonConvert.SerializeObject(last.Data));
                // The count is unchanged after the removal call, so the refusal left the
                // membership in place.
                Assert.Equal(before + 1, Members(FrontOffice));
            }
        }

        [Fact]
        public void GroupTreeListsPlainFoldersOfGroupTypeZero()
        {
            var console = new Console("alice@corp.example.com");
            console.SignIn();
            // Group inserts GroupType 0, the plain kind of folder the tree must list.
            Group("Plain folder");

            var tree = console.Request<HostsController>("Hosts").SelectGroups(Guid.Empty, true);

            Assert.Contains("Plain folder", Newtonsoft.Json.JsonConvert.SerializeObject(((JsonResult)tree).Data));
        }

        [Fact]
        public void UnmanagedHostIsAddedToAGatewayGroupAndLeavesItOnToUnmanaged()
        {
            // Membership is written to the gateway's data file: a copy of the sample.
            using (new GatewayDataCopy())
            {
                var console = new Console("alice@corp.example.com");
                console.SignIn();
                Group("Front office", FrontOffice);
                int before = Members(FrontOffice);

                var result = console.Request<HostsController>("Hosts").AddHostToGroup("w={0b3f0a52-8a43-4a35-9a6e-2d2c54f1a003}", FrontOffice);

                // The whole answer is searched for the word error, so any error text in it fails
                // the test.
                Assert.DoesNotContain("error", Newtonsoft.Json.JsonConvert.SerializeObject(((JsonResult)result).Data));
                Assert.Equal(before + 1, Members(FrontOffice));
                // Moving the host to unmanaged must take it back out of the group, returning the
                // count to the first reading.
                console.Request<HostsController>("Hosts").MoveToUnManagedGroup("w={0b3f0a52-8a43-4a35-9a6e-2d2c54f1a003}");
                Assert.Equal(before, Members(FrontOffice));
            }
        }

        [Fact]
        public void ToDefaultGroupPutsAnUnmanagedHostBackInAllHosts()
        {
            Guid allHosts = new Guid("5c11bd82-cfaa-11de-847b-005056c00008");
            const string reception = "w={0b3f0a52-8a43-4a35-9a6e-2d2c54f1a001}";
            using (var data = new GatewayDataCopy())
            {
                var console = new Console("alice@corp.example.com");
                console.SignIn();
                // Makes the All Hosts group present in the database under the id above, so Members
                // can count it.
                Group("All Hosts", allHosts);
                // The host is made unmanaged first so the move back can be measured: the count is
                // taken between the two moves.
                console.Request<HostsController>("Hosts").MoveToUnManagedGroup(reception);
                int before = Members(allHosts);

                console.Request<HostsController>("Hosts").MoveToManagedGroup(reception);

                Assert.Equal(before + 1, Members(allHosts));
                // Besides the database, the gateway data file must list the host's key as a member
                // of the All Hosts group element.
                Assert.Contains(System.Xml.Linq.XDocument.Load(data.File).Root.Elements("group").Single(g => (string)g.Attribute("groupName") == "All Hosts").Elements("member"),
                    m => (string)m.Attribute("key") == reception);
            }
        }

        [Fact]
        public void ToUnmanagedTakesTheWebServicesHostOutOfItsGroupsInTheDatabase()
        {
            const string gws = "w=Application_GWS01_000"; // a virtual host: its workstation id is no GUID
            using (new GatewayDataCopy())
            {
                var console = new Console("alice@corp.example.com");
                console.SignIn();
                Group("Front office", FrontOffice);
                int before = Members(FrontOffice);
                console.Request<HostsController>("Hosts").AddHostToGroup(gws, FrontOffice);
                Assert.Equal(before + 1, Members(FrontOffice));

                // Removal must also work for this key, whose workstation id is no GUID.
                console.Request<HostsController>("Hosts").MoveToUnManagedGroup(gws);

                Assert.Equal(before, Members(FrontOffice));
            }
        }

        [Fact]
        public void MoveToGroupTakesTheHostFromOneGatewayGroupToTheOther()
        {
            const string lab01 = "w={0b3f0a52-8a43-4a35-9a6e-2d2c54f1a002}";
            // The target group exists only in the database until it is added to the gateway file
            // below; lab is where LAB01 starts.
            Guid lab = new Guid("a1000000-0000-4000-8000-000000000002"), target = Group("Move target");
            using (var data = new GatewayDataCopy())
            {
                var doc = System.Xml.Linq.XDocument.Load(data.File);
                // The gateway needs the target as a group element too. The B format writes the id
                // in braces, and the document is written back before the console signs in.
                doc.Root.Add(new System.Xml.Linq.XElement("group", new System.Xml.Linq.XAttribute("groupID", target.ToString("B")), new System.Xml.Linq.XAttribute("groupName", "Move target"), new System.Xml.Linq.XAttribute("GroupType", "0")));
                data.Write(doc.ToString());
                var console = new Console("alice@corp.example.com");
                console.SignIn();

                console.Request<HostsController>("Hosts").MoveHostToGroup(lab01, lab, target);

                // Members(target) is 1 because the group was created empty in this test.
                Assert.Equal(1, Members(target));
                var groups = System.Xml.Linq.XDocument.Load(data.File).Root.Elements("group").ToList();
                // The sequence is compared in document order. After the move, the key must sit in
                // All Hosts and the target and in no other group, Lab included.
                Assert.Equal(new[] { "All Hosts", "Move target" }, groups.Where(g => g.Elements("member").Any(m => (string)m.Attribute("key") == lab01)).Select(g => (string)g.Attribute("groupName")));
                m_Db.Sql("DELETE FROM PrxGroupMember WHERE GroupId = @g", "@g", target.ToString()); // LAB01 has no other row here, as the tests above expect
            }
        }

        [Fact]
        public void AHostMovedOutOfAllHostsKeepsTheEntriesAllHostsHandsDownThroughItsOtherGroups()
        {
            const string reception = "w={0b3f0a52-8a43-4a35-9a6e-2d2c54f1a001}";
            Guid allHosts = new Guid("5c11bd82-cfaa-11de-847b-005056c00008"), lab = new Guid("a1000000-0000-4000-8000-000000000002");
            // Host makes sure the database knows the reception host before the gateway moves it.
            m_Db.Host("RECEPTION", reception);
            // A different account signs in here, and its SignIn happens inside the data copy
            // block.
            var console = new Console("sysadmin@corp.example.com");
            using (new GatewayDataCopy())
            {
                console.SignIn();
                // The host leaves All Hosts for Lab, so when the editor opens, its entries can
                // come only through Lab.
                console.Request<HostsController>("Hosts").MoveHostToGroup(reception, allHosts, lab);
                var editor = (PartialViewResult)console.Request<SecurityController>("Security").HostSecurity(reception);
                // The host is moved back before the assertion; the editor's ViewData was already
                // filled when HostSecurity ran.
                console.Request<HostsController>("Hosts").MoveHostToGroup(reception, lab, allHosts);

                // An empty string, not null, is expected for this entry.
                Assert.Equal(string.Empty, editor.ViewData["AddHostAcePermission"]);
            }
        }

        [Fact]
        public void AConsoleFolderMovesUnderAnotherWhichIsRefusedUnderIt()
        {
            var console = new Console("alice@corp.example.com");
            console.SignIn();
            Guid folder = Group("Move folder"), moving = Group("Moving folder"); // neither is on the gateway

            // First the moving folder goes under the other folder.
            console.Request<HostsController>("Hosts").MoveGroupToGroup(moving, folder);
            // Putting the folder under its own child would make a loop, so this second move must
            // be refused.
            var loop = (JsonResult)console.Request<HostsController>("Hosts").MoveGroupToGroup(folder, moving);

            // The first move stands: the moving folder still has the other as its parent.
            Assert.Equal(folder, SessionUserGroupRepository.GetGroupsForUser(0, UserCategoryEnum.SystemAdministrator, true, false).Single(g => g.GroupId == moving).ParentGroupId);
            Assert.Contains("cannot be moved under itself", loop.Data.ToString());
        }

        [Fact]
        public void StationDetailsReadTheHostOfItsKey()
        {
            var console = new Console("alice@corp.example.com");
            console.SignIn();
            Guid host = m_Db.Host("PC-DETAIL", "HD1");
            // The key is w= followed by the host id in braced B format. It replaces the host's
            // stored key so the popup can find the host by it.
            string key = "w=" + host.ToString("B");
            m_Db.Sql("UPDATE PrxWorkstation SET HostKey = @key WHERE HostId = @id", "@key", key, "@id", host.ToString());

            var popup = console.Request<PopupsController>("Popups").StationDetailsPopup(key, null);

            // The popup's header is the station name of the host the key points to.
            Assert.Equal("PC-DETAIL", ((Proxy.Entity.Web.DetailDisplay)((PartialViewResult)popup).Model).Header);
        }
    }
}
