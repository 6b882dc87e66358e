using System;
using System.Data;
using Proxy.Common.Enums;
using Proxy.Data;
using Proxy.Common.Utils;
using Proxy.Entity.Group;
using ProxyGWLib;

namespace Proxy.SDK
{
  /// <summary>
  /// Group helper
  /// </summary>
  public class GroupHelper: HelperBase, IDisposable
  {
    PrxGroupDataManager m_GroupDataMgr;

    /// <summary>
    /// Initializes a new instance of the <see cref="GroupHelper"/> class.
    /// </summary>
    public GroupHelper()
    {
      m_GroupDataMgr = new PrxGroupDataManager();
    }

    /// <summary>
    /// imports a group
    /// </summary>
    /// <param name="groupsCollection"></param>
    /// <param name="startTime"></param>
    internal void ImportGroups(IProxyGWGroups groupsCollection, DateTime startTime)
    {
      try
      {
        // Stays true only if every group and every member list imported without error; one failure
        // anywhere skips the cleanup below.
        bool bSuccess = true;
        foreach (IProxyGWGroup pGroup in groupsCollection)
        {
          if (!InsertGroup(pGroup))
            bSuccess = false;
          if (!ImportGroupMembers(pGroup))
            bSuccess = false;
        }
        if (bSuccess)
        {
          // Cleanup runs only after a fully successful pass, so a partial import never leads to
          // removing groups that simply failed to be written in this run.
          m_GroupDataMgr.CleanupGroup(startTime);
        }
      }
      catch (Exception ex)
      {
        Proxy.Log.PrxLog.WriteError("GroupHelper.ImportGroups::Exception");
        Proxy.Log.PrxLog.WriteException(ex);
      }
    }

    /// <summary>
    /// Imports the group members.
    /// </summary>
    /// <param name="pGroup">The p group.</param>
    /// <returns></returns>
    internal bool ImportGroupMembers(IProxyGWGroup pGroup)
    {
      bool bRet;
      try
      {
        foreach (IProxyGWHost pHost in pGroup.getHosts())
        {
          // secondTry is false here, so AddGroupMember swallows a failing host and returns true;
          // one bad host does not stop the rest of the group or mark the import as failed.
          AddGroupMember(new Guid(pGroup.groupID), pHost, false);
        }
        // Reached only if reading the host list and converting every groupID succeeded; an invalid
        // groupID throws and returns false.
        bRet = true;
      }
      catch (Exception ex)
      {
        Proxy.Log.PrxLog.WriteError("GroupHelper.ImportGroupMembers::Exception");
        Proxy.Log.PrxLog.WriteException(ex);
        bRet = false;
      }
      return bRet;
    }

    /// <summary>
    /// Imports groups for user.
    /// </summary>
    /// <param name="groupsCollection">The groups collection.</param>
    /// <param name="userName">Name of the user.</param>
    /// <param name="proxyUserCategory">The proxy user category.</param>
    internal void ImportGroupsForUser(IProxyGWGroups groupsCollection, string userName, ProxyUserCategory proxyUserCategory)
    {
      try
      {
        // The table name and single ObjectId column make up the shape AddGroupForUser receives as
        // one batch. An empty collection still sends an empty table.
        DataTable dt = new DataTable("PrxObjectIdType");
        dt.Columns.Add(new DataColumn("ObjectId", typeof(System.Guid)));

        foreach (IProxyGWGroup pGroup in groupsCollection)
        {
          // groupID is a string put into a Guid column, so DataTable converts it on Add; an
          // unparsable value throws and no links are written.
          dt.Rows.Add(new object[] { pGroup.groupID });
        }

        m_GroupDataMgr.AddGroupForUser(userName, (int)proxyUserCategory, dt);
      }
      catch (Exception ex)
      {
        Proxy.Log.PrxLog.WriteError("GroupHelper.ImportGroupsForUser::Exception");
        Proxy.Log.PrxLog.WriteException(ex);
      }
    }

    /// <summary>
    /// Imports group for user.
    /// </summary>
    /// <param name="group">The group.</param>
    /// <param name="userName">Name of the user.</param>
    /// <param name="proxyUserCategory">The proxy user category.</param>
    internal void ImportGroupForUser(IProxyGWGroup group, string userName, ProxyUserCategory proxyUserCategory)
    {
      try
      {
        m_GroupDataMgr.AddGroupForUser(new Guid(group.groupID), userName, proxyUserCategory);
      }
      catch (Exception ex)
      {
        Proxy.Log.PrxLog.WriteError("GroupHelper.ImportGroupForUser::Exception");
        Proxy.Log.PrxLog.WriteException(ex);
      }
    }

    /// <summary>
    /// Cleans the groups for user.
    /// </summary>
    /// <param name="userName">Name of the user.</param>
    /// <param name="proxyUserCategory">The proxy user category.</param>
    internal void CleanGroupsForUser(string userName, ProxyUserCategory proxyUserCategory)
    {
      try
      {
        // A null first argument is passed, so the call is not limited to one group.
        m_GroupDataMgr.CleanupGroupsForUser(null, userName, proxyUserCategory);
      }
      catch (Exception ex)
      {
        Proxy.Log.PrxLog.WriteError("GroupHelper.CleanGroupForUser::Exception");
        Proxy.Log.PrxLog.WriteException(ex);
      }
    }

    #region Group Member operations

    /// <summary>
    /// Inserts the group.
    /// </summary>
    /// <param name="group">The group.</param>
    /// <returns></returns>
    internal bool InsertGroup(IProxyGWGroup group)
    {
      try
      {
        using (ProxyGroup prxGroup = new ProxyGroup())
        {
          prxGroup.GroupId = new Guid(group.groupID);
          prxGroup.Name = group.groupName;
          prxGroup.Description = group.description;
          prxGroup.Ordinal = group.ordinal;
          prxGroup.Type = (Proxy.Common.Enums.GroupType)group.GroupType;

          // Success is reported only if the insert itself returns without throwing.
          m_GroupDataMgr.InsertGroup(prxGroup);
          return true;
        }
      }
      catch (Exception ex)
      {
        Proxy.Log.PrxLog.WriteError("GroupHelper.InsertGroup::Exception");
        Proxy.Log.PrxLog.WriteException(ex);
        return false;
      }
    }

    /// <summary>
    /// Updates the group.
    /// </summary>
    /// <param name="group">The group.</param>
    internal void UpdateGroup(IProxyGWGroup group)
    {
      try
      {
        using (ProxyGroup prxGroup = new ProxyGroup())
        {
          prxGroup.GroupId = new Guid(group.groupID);
          prxGroup.Name = group.groupName;
          prxGroup.Description = group.description;
          prxGroup.Ordinal = group.ordinal;
          prxGroup.Type = (Proxy.Common.Enums.GroupType)group.GroupType;
          m_GroupDataMgr.UpdateGroup(prxGroup);
        }
      }
      catch (Exception ex)
      {
        Proxy.Log.PrxLog.WriteError("GroupHelper.UpdateGroup::Exception");
        Proxy.Log.PrxLog.WriteException(ex);
      }
    }

    /// <summary>
    /// Deletes the group.
    /// </summary>
    /// <param name="group">The group.</param>
    internal void DeleteGroup(IProxyGWGroup group)
    {
      // Unlike the other operations this has no try/catch, so a bad groupID or a data error
      // reaches the caller.
      m_GroupDataMgr.DeleteGroup(Guid.Parse(group.groupID));
    }

    /// <summary>
    /// Adds the group member.
    /// </summary>
    /// <param name="groupId">The group id.</param>
    /// <param name="pHost">The p host.</param>
    /// <param name="secondTry">if set to <c>true</c> [second try].</param>
    /// <returns></returns>
    internal bool AddGroupMember(Guid groupId, IProxyGWHost pHost, bool secondTry)
    {
      try
      {
        //for "all hosts" there is no workstation Id
        if (pHost.machine != "virtual")
        {
          m_GroupDataMgr.AddGroupMember(groupId, new Guid(pHost.workstationID));
        }
        else if (pHost.workstationID.Equals("Application_GLANCE01_000") || pHost.workstationID.Equals("Application_GWS01_000"))
        {
          // These virtual IDs are not GUIDs, so a stable GUID is derived from the MD5 hash of the
          // ID; the same ID always maps to the same workstation row.
          Guid virtualWorkstationId = System.Guid.Parse(ProxyUtils.GetMd5Hash(pHost.workstationID));
          m_GroupDataMgr.AddGroupMember(groupId, virtualWorkstationId);
        }
      }
      catch (Exception ex)
      {
        // On a first try the error is neither logged nor reported as failure (true is returned);
        // only a second try logs it.
        if (!secondTry)
          return true;
        
        Proxy.Log.PrxLog.WriteError("GroupHelper.AddGroupMember::Exception");
        Proxy.Log.PrxLog.WriteException(ex);
      }
      // Returned both when a member was added and when a second try failed, so false does not by
      // itself mean failure.
      return false;
    }

    /// <summary>
    /// Removes the group member.
    /// </summary>
    /// <param name="pGroup">The p group.</param>
    /// <param name="pHost">The p host.</param>
    internal void RemoveGroupMember(IProxyGWGroup pGroup, IProxyGWHost pHost)
    {
      try
      {
        // the virtual hosts' ids are not GUIDs: theirs derives from the MD5 hash, as AddGroupMember's
        m_GroupDataMgr.RemoveGroupMember(new Guid(pGroup.groupID), pHost.machine != "virtual" ? new Guid(pHost.workstationID) : System.Guid.Parse(ProxyUtils.GetMd5Hash(pHost.workstationID)));
      }
      catch (Exception ex)
      {
        Proxy.Log.PrxLog.WriteError("GroupHelper.RemoveGroupMember::Exception");
        Proxy.Log.PrxLog.WriteException(ex);
      }
    }

    #endregion

    /// <summary>Gives the data manager's connection back.</summary>
    public void Dispose() => m_GroupDataMgr.Dispose();

    /// <summary>
    /// Invalidates the user cache.
    /// </summary>
    /// <param name="pGroup">The group.</param>
    /// <param name="bGroupSecurity">if set to <c>true</c> [b group security].</param>
    /// <param name="bSessionSecurity">if set to <c>true</c> [b session security].</param>
    /// <param name="bHostSecurity">if set to <c>true</c> [b host security].</param>
    internal void InvalidateUserCache(IProxyGWGroup pGroup, bool bGroupSecurity, bool bSessionSecurity, bool bHostSecurity)
    {
      try
      {
        m_GroupDataMgr.InvalidateUserCache(new Guid(pGroup.groupID), bGroupSecurity, bSessionSecurity, bHostSecurity);
      }
      catch (Exception ex)
      {
        // Errors are only logged, so a failed cache clear does not stop the caller.
        Proxy.Log.PrxLog.WriteException(ex);
      }
    }
  }
}
