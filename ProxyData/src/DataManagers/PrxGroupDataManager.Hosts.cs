using System;
using System.Collections.Generic;
using System.Linq;
using Proxy.Common.Enums;

namespace Proxy.Data
{
    /// <summary>The console's own group edits: folders of its group tree (PrxGroup.ParentGroupId, null at the root).</summary>
    public partial class PrxGroupDataManager
    {
        /// <summary>Ordinal after the last group; returns the new group's id.</summary>
        public Guid InsertConsoleGroup(string name, string description, Guid? parentGroupId, GroupType type)
        {
            Guid id = Guid.NewGuid();
            m_Db.Execute("INSERT INTO PrxGroup (GroupId, Name, Description, Ordinal, GroupType, ParentGroupId) " +
                "SELECT @id, @name, @description, COALESCE(MAX(Ordinal), 0) + 1, @type, @parent FROM PrxGroup",
                "@id", id, "@name", name, "@description", description, "@type", (int)type, "@parent", parentGroupId);
            return id;
        }

        /// <summary>Name, description, parent and (when touch is set) DateModified; fixed sets or clears the sticky bit.</summary>
        public void UpdateConsoleGroup(Guid groupId, string name, string description, Guid? parentGroupId, bool fixedGroup, bool touch)
        {
            m_Db.Execute("UPDATE PrxGroup SET Name = @name, Description = @description, ParentGroupId = @parent, " +
                "GroupType = CASE WHEN @fixed = 1 THEN GroupType | @bit ELSE GroupType & ~@bit END, " +
                "DateModified = CASE WHEN @touch = 1 THEN UTC_TIMESTAMP(6) ELSE DateModified END WHERE GroupId = @id",
                "@id", groupId, "@name", name, "@description", description, "@parent", parentGroupId, "@fixed", fixedGroup,
                "@bit", (int)GroupType.FixedGroup, "@touch", touch);
        }

        /// <summary>A group under another (both in PrxGroup); a group cannot go under itself or one of its own subgroups.</summary>
        public void SetParentGroup(Guid groupId, Guid? parentGroupId)
        {
            var parents = GetParentGroups();
            if (!parents.ContainsKey(groupId) || (parentGroupId.HasValue && !parents.ContainsKey(parentGroupId.Value)))
                throw new KeyNotFoundException("No group " + groupId + " or " + parentGroupId);
            for (Guid? p = parentGroupId; p.HasValue; p = parents.TryGetValue(p.Value, out Guid? up) ? up : null)
                if (p.Value == groupId)
                    throw new InvalidOperationException("A group cannot be moved under itself or one of its subgroups.");
            m_Db.Execute("UPDATE PrxGroup SET ParentGroupId = @parent WHERE GroupId = @id", "@id", groupId, "@parent", parentGroupId);
        }

        /// <summary>Deletes the group with its subgroups (their hosts stay in the other groups).</summary>
        public void DeleteConsoleGroup(Guid groupId)
        {
            var parents = GetParentGroups();
            var doomed = new List<Guid> { groupId };
            for (int i = 0; i < doomed.Count; i++)
                doomed.AddRange(parents.Where(p => p.Value == doomed[i]).Select(p => p.Key));
            doomed.ForEach(DeleteGroup);
        }

        /// <summary>Each group's parent (null at the root).</summary>
        public Dictionary<Guid, Guid?> GetParentGroups()
        {
            return m_Db.Query("SELECT GroupId, ParentGroupId FROM PrxGroup", r => Tuple.Create(Guid.Parse(r["GroupId"].ToString()),
                r["ParentGroupId"] is DBNull ? (Guid?)null : Guid.Parse(r["ParentGroupId"].ToString()))).ToDictionary(t => t.Item1, t => t.Item2);
        }
    }
}
