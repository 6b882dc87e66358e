/*
 * Checks that the session repositories limit hosts and groups to what a signed-in account may see.
 * Each test seeds its own hosts, accounts and membership rows with names carrying a random
 * six-character suffix, so rows left in the shared database by other tests don't change its
 * counts. Host visibility comes from PrxUserHost rows and group visibility from PrxUserGroup rows,
 * both keyed by account name. The Administrator category with token 0 is checked as seeing every
 * host.
 */
using System;
using System.Linq;
using BrineLio.Models;
using Proxy.Common.Enums;
using Proxy.Entity.Web;
using Xunit;

namespace BrineLio.Tests
{
    /// <summary>What the dashboard and host pages read: the hosts and groups a signed-in user sees.</summary>
    [Collection("Console")]
    public class RepositoryTests
    {
        private readonly Database m_Db;

        public RepositoryTests(Database db)
        {
            m_Db = db;
        }

        [Fact]
        public void UserSeesOnlyListedHostsAdministratorSeesAll()
        {
            string suffix = Guid.NewGuid().ToString("N").Substring(0, 6);
            Guid listed = m_Db.Host("PC-A-" + suffix, "key-a-" + suffix);
            m_Db.Host("PC-B-" + suffix, "key-b-" + suffix);
            // Account returns the new token id through LAST_INSERT_ID.
            int user = m_Db.Account("CORP\\bob" + suffix, (int)UserCategoryEnum.Master);
            // Only host A is listed for this account.
            m_Db.Sql("INSERT INTO PrxUserHost (UserName, HostId, UserCategory) VALUES (@name, @id, @category)",
                "@name", "CORP\\bob" + suffix, "@id", listed.ToString(), "@category", (int)UserCategoryEnum.Master);

            // StationName = suffix narrows the all-hosts group to this test's two hosts, whose
            // names both contain the suffix. The results come as page 1 of 10, sorted by station
            // name.
            UserHostSearchCriteria Criteria(int token, UserCategoryEnum category) => new UserHostSearchCriteria
            {
                GroupId = SessionRepository.AllHostId, StationName = suffix, TokenId = token, UserCategory = category,
                PageNumber = 1, RowsPerPage = 10, SortExpression = "StationName ASC"
            };
            var seen = SessionUserHostRepository.GetHostForGroup(Criteria(user, UserCategoryEnum.Master), out int userTotal, false).ToList();
            var all = SessionUserHostRepository.GetHostForGroup(Criteria(0, UserCategoryEnum.Administrator), out int adminTotal, false).ToList();

            Assert.Equal(new[] { "PC-A-" + suffix }, seen.Select(h => h.StationName));
            Assert.Equal(1, userTotal);
            // The totals count every match, not just the page: 1 for the listed account and 2 for
            // the administrator.
            Assert.Equal(2, adminTotal);
            Assert.Equal("key-b-" + suffix, SessionUserHostRepository.GetHostByHostKey("key-b-" + suffix, UserCategoryEnum.Administrator, TimeSpan.Zero, null, 0, false).HostKey);
            // Looking up the unlisted host by its key as this account returns null.
            Assert.Null(SessionUserHostRepository.GetHostByHostKey("key-b-" + suffix, UserCategoryEnum.Master, TimeSpan.Zero, null, user, false));
        }

        [Fact]
        public void GroupsOfTheAccountWithTheirHostCount()
        {
            string suffix = Guid.NewGuid().ToString("N").Substring(0, 6);
            Guid host = m_Db.Host("PC-G-" + suffix, "key-g-" + suffix);
            var group = Guid.NewGuid();
            // The group has GroupType 2 and one member host.
            m_Db.Sql("INSERT INTO PrxGroup (GroupId, Name, Ordinal, GroupType) VALUES (@id, @name, 1, 2);" +
                "INSERT INTO PrxGroupMember (GroupId, HostId) VALUES (@id, @host)", "@id", group.ToString(), "@name", "Lab " + suffix, "@host", host.ToString());
            int user = m_Db.Account("CORP\\carol" + suffix, (int)UserCategoryEnum.Master);

            // The account cannot read the group until a PrxUserGroup row gives it access.
            Assert.Null(SessionUserGroupRepository.GetGroupById(user, UserCategoryEnum.Master, group, false));
            m_Db.Sql("INSERT INTO PrxUserGroup (UserName, GroupId, UserCategory) VALUES (@name, @id, @category)",
                "@name", "CORP\\carol" + suffix, "@id", group.ToString(), "@category", (int)UserCategoryEnum.Master);

            UserGroup seen = SessionUserGroupRepository.GetGroupById(user, UserCategoryEnum.Master, group, true);
            Assert.Equal(1, seen.HostCount);
            Assert.True(seen.IsGWAAccessAllowed);
            // The account's group count now includes this one group.
            Assert.Equal(1, SessionUserGroupRepository.GetUserGroupCount(user, UserCategoryEnum.Master, false, false));
        }
    }
}
