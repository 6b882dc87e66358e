using System;
using System.Collections.Generic;
using Proxy.Common.Enums;
using Proxy.Data;
using Xunit;

namespace ProxyData.Tests
{
    public class EntityTests
    {
        [Fact]
        public void GroupFactoryFillsTheRowAndReportsChanges()
        {
            var id = Guid.NewGuid();
            var now = DateTime.UtcNow;
            var group = PrxGroup.CreatePrxGroup(id, "Sales", 3, (int)GroupType.GrpUserFolder, now, now);
            var changed = new List<string>();
            group.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            group.Description = null;
            group.Name = "Support";

            Assert.Equal(id, group.GroupId);
            Assert.Equal(3, group.Ordinal);
            Assert.Equal(new[] { "Description", "Name" }, changed.ToArray());
        }

        [Fact]
        public void GroupNameIsRequired()
        {
            var group = new PrxGroup();

            Assert.ThrowsAny<Exception>(() => group.Name = null);
        }

        [Fact]
        public void MemberJoinsItsGroup()
        {
            var group = PrxGroup.CreatePrxGroup(Guid.NewGuid(), "Sales", 1, 0, DateTime.UtcNow, DateTime.UtcNow);
            var member = PrxGroupMember.CreatePrxGroupMember(group.GroupId, Guid.NewGuid(), true, DateTime.UtcNow, DateTime.UtcNow);

            group.PrxGroupMember.Add(member);

            Assert.Same(group, member.PrxGroup);
        }
    }
}
