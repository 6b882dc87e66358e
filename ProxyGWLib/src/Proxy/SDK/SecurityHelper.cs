/*
 * Imports access rights from gateway, group, host and auto-recording security objects into the
 * proxy database through one shared ProxyDataManager. Each security object goes through
 * ImportSecurity, which parses its binary security descriptor and saves one row per discretionary
 * ACE via WriteSecurityToDb. Progress is recorded with SetImportFlag: a Started call before an
 * import and a Completed call after it. The bulk entry points write one ALL flag pair around the
 * whole run and call the per-object overloads with isEvent false, so only single-object imports
 * also write a flag pair for each right kind. Because ImportSecurity catches and logs its own
 * exceptions, a Completed flag is still written after a descriptor that failed to import.
 */
using System;
using Proxy.Data;
using Proxy.Entity;
using System.Security.AccessControl;
using System.Security.Principal;
using Proxy.Common.Utils;
using Proxy.Log;

namespace Proxy.SDK
{
    /// <summary>
    /// Provides methods for working with security context.
    /// </summary>
    public class SecurityHelper : HelperBase
    {
        #region members
        /// <summary>
        /// Created once per helper instance and used for both import-flag updates and security
        /// rows, so flags and rights go through the same data manager.
        /// </summary>
        ProxyDataManager m_DataMgr;
        #endregion
        #region Constructor
        public SecurityHelper()
        {
            m_DataMgr = new ProxyDataManager();
        }
        #endregion
        #region internal methods
        /// <summary>
        /// Imports all three gateway right kinds under one ALL flag pair with the GateWayRights
        /// target and the gateway id as context, passing isEvent false so no per-kind flags are
        /// written. This overload has no try block, so an exception from either SetImportFlag call
        /// reaches the caller.
        /// </summary>
        internal void ImportGatewaySecurity(ProxyGWLib.ProxyGW m_ProxyGW, Guid gatewayId)
        {
            SetImportFlag(ProxyObjectNames.ALL.ToString(),
                (byte)ConfigurationNodeActions.Started, (byte)ProxyObjectTypes.GateWayRights, gatewayId);
            ImportGatewaySecurity(m_ProxyGW, gatewayId, true, true, true, false);
            SetImportFlag(ProxyObjectNames.ALL.ToString(),
                (byte)ConfigurationNodeActions.Completed, (byte)ProxyObjectTypes.GateWayRights, gatewayId);
        }
        /// <summary>
        /// Imports the selected gateway right kinds with per-kind Started and Completed flags, as
        /// for a single change event.
        /// </summary>
        internal void ImportGatewaySecurity(ProxyGWLib.ProxyGW m_ProxyGW, Guid gatewayId, bool dataSec, bool settSec, bool opSec)
        {
            ImportGatewaySecurity(m_ProxyGW, gatewayId, dataSec, settSec, opSec, true);
        }
        /// <summary>
        /// Imports data, settings and operation rights in that order, all stored with the
        /// GateWayRights target and the gateway id. Only the right-type name tells them apart. For
        /// example, dataSec false, settSec true, opSec false and isEvent true gives one Started and
        /// one Completed flag around the settings import only. An exception from a flag call skips
        /// the remaining kinds.
        /// </summary>
        internal void ImportGatewaySecurity(ProxyGWLib.ProxyGW m_ProxyGW, Guid gatewayId, bool dataSec, bool settSec, bool opSec, bool isEvent)
        {
            try
            {
                if (dataSec)
                {
                    if (isEvent)
                    {
                        SetImportFlag(ProxyObjectNames.GatewayRights.ToString(),
                            (byte)ConfigurationNodeActions.Started, (byte)ProxyObjectTypes.GateWayRights, gatewayId);
                    }
                    // The gateway object's own security holds the data rights.
                    ImportSecurity(m_ProxyGW.security, ProxyObjectNames.GatewayRights.ToString(),
                        gatewayId, (byte)ProxyObjectTypes.GateWayRights);
                    if (isEvent)
                    {
                        SetImportFlag(ProxyObjectNames.GatewayRights.ToString(),
                            (byte)ConfigurationNodeActions.Completed, (byte)ProxyObjectTypes.GateWayRights, gatewayId);
                    }
                }
                if (settSec)
                {
                    if (isEvent)
                    {
                        SetImportFlag(ProxyObjectNames.SettingsRights.ToString(),
                           (byte)ConfigurationNodeActions.Started, (byte)ProxyObjectTypes.GateWayRights, gatewayId);
                    }
                    // The settings object has its own descriptor, kept apart from the gateway's
                    // own security.
                    ImportSecurity(m_ProxyGW.settings.security, ProxyObjectNames.SettingsRights.ToString(),
                        gatewayId, (byte)ProxyObjectTypes.GateWayRights);
                    if (isEvent)
                    {
                        SetImportFlag(ProxyObjectNames.SettingsRights.ToString(),
                            (byte)ConfigurationNodeActions.Completed, (byte)ProxyObjectTypes.GateWayRights, gatewayId);
                    }
                }
                if (opSec)
                {
                    if (isEvent)
                    {
                        SetImportFlag(ProxyObjectNames.OperationRights.ToString(),
                              (byte)ConfigurationNodeActions.Started, (byte)ProxyObjectTypes.GateWayRights, gatewayId);
                    }
                    ImportSecurity(m_ProxyGW.operationSecurity, ProxyObjectNames.OperationRights.ToString(),
                        gatewayId, (byte)ProxyObjectTypes.GateWayRights);
                    if (isEvent)
                    {
                        SetImportFlag(ProxyObjectNames.OperationRights.ToString(),
                            (byte)ConfigurationNodeActions.Completed, (byte)ProxyObjectTypes.GateWayRights, gatewayId);
                    }
                }

            }
            catch (Exception ex)
            {
                //Log
                PrxLog.WriteError("SecurityHelper.ImportGatewaySecurity::Exception");
                PrxLog.WriteException(ex);
            }

        }
        /// <summary>
        /// Casts to IProxySecurity2 to reach the raw descriptor bytes and the permission-name
        /// lookup. The bytes in sd are parsed from offset 0 as a container, directory-service
        /// descriptor. A failed cast or a malformed descriptor is logged with the right type,
        /// context and target, and the method returns without saving anything.
        /// </summary>
        private void ImportSecurity(
            PRXCMNLib.IProxySecurity proxySecurity, string rightTypeName, Guid contextId, byte target)
        {
            try
            {
                PRXCMNLib.IProxySecurity2 secObj = (PRXCMNLib.IProxySecurity2)proxySecurity;
                // Transform the binary security into a security descriptor
                CommonSecurityDescriptor RawSC = new CommonSecurityDescriptor(true, true, (byte[])secObj.sd, 0);

                // Loop on ACEs
                foreach (CommonAce ACE in RawSC.DiscretionaryAcl)
                {
                    // Each ACE is saved with its SID string, the name resolved from that SID, an
                    // active account, a null account type and the permission text for its mask.
                    // The foreach casts every ACE to CommonAce, so an ACE of another class throws
                    // and stops the loop. Rows saved before that point are not undone here.
                    WriteSecurityToDb(
                        ACE.SecurityIdentifier.Value,
                        TransformUtils.UserSIDToName(ACE.SecurityIdentifier),
                        true,
                        null,
                        rightTypeName,
                        ACE.AceType,
                        ACE.AccessMask,
                        target,
                        contextId,
                        secObj.GetNameForPermissions(ACE.AccessMask));
                }
            }
            catch (Exception ex)
            {
                //Log
                PrxLog.WriteError("SecurityHelper.ImportSecurity - RightTypeName {0}, ContextId {1}, target {2} ::Exception",
                    rightTypeName, contextId.ToString(), target.ToString());
                PrxLog.WriteException(ex);
            }
            
        }

        /// <summary>
        /// Imports every group under a single ALL flag pair with the GroupRights target and an
        /// empty context. Each group's own, host and session rights are imported with isEvent
        /// false. ImportGroupSecurity catches its own exceptions, so one failing group does not
        /// stop the loop.
        /// </summary>
        internal void ImportGroupsSecurity(ProxyGWLib.IProxyGWGroups groupsCollection)
        {
            try
            {
                SetImportFlag(ProxyObjectNames.ALL.ToString(),
                (byte)ConfigurationNodeActions.Started, (byte)ProxyObjectTypes.GroupRights, Guid.Empty);
                foreach (ProxyGWLib.IProxyGWGroup group in groupsCollection)
                {
                    ImportGroupSecurity(group, true, true, false);
                }
                SetImportFlag(ProxyObjectNames.ALL.ToString(),
                    (byte)ConfigurationNodeActions.Completed, (byte)ProxyObjectTypes.GroupRights, Guid.Empty);
            }
            catch (Exception ex) 
            {
                //Log
                PrxLog.WriteError("SecurityHelper.ImportGroupSecurity::Exception");
                PrxLog.WriteException(ex);
            }
        }

        /// <summary>
        /// Single-group import with per-kind flags, as for a change event.
        /// </summary>
        public void ImportGroupSecurity(ProxyGWLib.IProxyGWGroup group, bool hostRights, bool SessionRights)
        {
            ImportGroupSecurity(group, hostRights, SessionRights, true);
        }

        /// <summary>
        /// The group's own rights are always imported. hostRights and SessionRights only add the
        /// extra kinds, and all of them are stored with the GroupRights target and the group id.
        /// </summary>
        public void ImportGroupSecurity(ProxyGWLib.IProxyGWGroup group, bool hostRights, bool SessionRights, bool isEvent)
        {
            try
            {
                // groupID must be a valid Guid string. A malformed value throws FormatException,
                // which is logged below, and nothing is imported for this group.
                Guid id = new Guid(group.groupID);
                if (isEvent)
                {
                    SetImportFlag(ProxyObjectNames.GroupRights.ToString(),
                           (byte)ConfigurationNodeActions.Started, (byte)ProxyObjectTypes.GroupRights, id);
                }
                ImportSecurity(group.security, ProxyObjectNames.GroupRights.ToString(),
                    id, (byte)ProxyObjectTypes.GroupRights);
                if (isEvent)
                {
                    SetImportFlag(ProxyObjectNames.GroupRights.ToString(),
                            (byte)ConfigurationNodeActions.Completed, (byte)ProxyObjectTypes.GroupRights, id);
                }
                // Host rights stored here belong to the group, not to a single host, because the
                // target is GroupRights.
                if (hostRights)
                {
                    if (isEvent)
                    {
                        SetImportFlag(ProxyObjectNames.HostRights.ToString(),
                           (byte)ConfigurationNodeActions.Started, (byte)ProxyObjectTypes.GroupRights, id);
                    }
                    ImportSecurity(group.hostSecurity, ProxyObjectNames.HostRights.ToString(),
                        id, (byte)ProxyObjectTypes.GroupRights);
                    if (isEvent)
                    {
                        SetImportFlag(ProxyObjectNames.HostRights.ToString(),
                           (byte)ConfigurationNodeActions.Completed, (byte)ProxyObjectTypes.GroupRights, id);
                    }
                }
                if (SessionRights)
                {
                    if (isEvent)
                    {
                        SetImportFlag(ProxyObjectNames.SessionRights.ToString(),
                               (byte)ConfigurationNodeActions.Started, (byte)ProxyObjectTypes.GroupRights, id);
                    }
                    ImportSecurity(group.sessionSecurity, ProxyObjectNames.SessionRights.ToString(),
                        id, (byte)ProxyObjectTypes.GroupRights);
                    if (isEvent)
                    {
                        SetImportFlag(ProxyObjectNames.SessionRights.ToString(),
                           (byte)ConfigurationNodeActions.Completed, (byte)ProxyObjectTypes.GroupRights, id);
                    }
                }
            }
            catch (Exception ex)
            {
                //Log
                PrxLog.WriteError("SecurityHelper.ImportGroupSecurity::Exception");
                PrxLog.WriteException(ex);
            }
        }

        /// <summary>
        /// Imports every host under a single ALL flag pair with the HostRights target and an empty
        /// context, without per-kind flags.
        /// </summary>
        internal void ImportHostSecurity(ProxyGWLib.IProxyGWHosts hostsCollection)
        {
            try
            {
                SetImportFlag(ProxyObjectNames.ALL.ToString(),
                (byte)ConfigurationNodeActions.Started, (byte)ProxyObjectTypes.HostRights, Guid.Empty);
                foreach (ProxyGWLib.IProxyGWHost host in hostsCollection)
                {
                    // Every host must implement IProxyGWHost8. A failed cast throws outside the
                    // per-host try, ends the loop and skips the Completed flag.
                    ProxyGWLib.IProxyGWHost8 host8 = (ProxyGWLib.IProxyGWHost8)host;
                    ImportHostSecurity(host8, true, true, false);
                }
                SetImportFlag(ProxyObjectNames.ALL.ToString(),
                    (byte)ConfigurationNodeActions.Completed, (byte)ProxyObjectTypes.HostRights, Guid.Empty);
            }
            catch (Exception ex)
            {
                //Log
                PrxLog.WriteError("SecurityHelper.ImportHostSecurity::Exception");
                PrxLog.WriteException(ex);
            }
        }
        public void ImportHostSecurity(ProxyGWLib.IProxyGWHost8 host, bool hostRights, bool SessionRights)
        {
            ImportHostSecurity(host, hostRights, SessionRights, true);
        }
        /// <summary>
        /// Unlike groups, a host has no separate base rights. Only host and session rights are
        /// imported, both with the HostRights target and the workstation id as context.
        /// </summary>
        public void ImportHostSecurity(ProxyGWLib.IProxyGWHost8 host, bool hostRights, bool SessionRights, bool isEvent)
        {
            try
            {                
                // Hosts whose machine is exactly "virtual" are skipped entirely: no flags and no
                // rows. The comparison is ordinal and case-sensitive.
                if (host.machine != "virtual")
                {
                    // workstationID must parse as a Guid. A malformed value is logged below, and
                    // nothing is imported for this host.
                    Guid id = new Guid(host.workstationID);

                    if (hostRights)
                    {
                        if (isEvent)
                        {
                            SetImportFlag(ProxyObjectNames.HostRights.ToString(),
                               (byte)ConfigurationNodeActions.Started, (byte)ProxyObjectTypes.HostRights, id);
                        }
                        ImportSecurity(host.security, ProxyObjectNames.HostRights.ToString(),
                            id, (byte)ProxyObjectTypes.HostRights);
                        if (isEvent)
                        {
                            SetImportFlag(ProxyObjectNames.HostRights.ToString(),
                                (byte)ConfigurationNodeActions.Completed, (byte)ProxyObjectTypes.HostRights, id);
                        }
                    }
                    if (SessionRights)
                    {
                        if (isEvent)
                        {
                            SetImportFlag(ProxyObjectNames.SessionRights.ToString(),
                               (byte)ConfigurationNodeActions.Started, (byte)ProxyObjectTypes.HostRights, id);
                        }
                        ImportSecurity(host.sessionSecurity, ProxyObjectNames.SessionRights.ToString(),
                            id, (byte)ProxyObjectTypes.HostRights);
                        if (isEvent)
                        {
                            SetImportFlag(ProxyObjectNames.SessionRights.ToString(),
                                (byte)ConfigurationNodeActions.Completed, (byte)ProxyObjectTypes.HostRights, id);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                //Log
                PrxLog.WriteError("SecurityHelper.ImportHostSecurity::Exception");
                PrxLog.WriteException(ex);
            }
        }
        /// <summary>
        /// Auto-recording rights belong to no particular object, so the context is always
        /// Guid.Empty. The ALL flag pair brackets the import, and the inner call writes no per-kind
        /// flags.
        /// </summary>
        internal void ImportAutoRecordingSecurity(PRXCMNLib.IProxySecurity proxySecurity)
        {
            SetImportFlag(ProxyObjectNames.ALL.ToString(),
                (byte)ConfigurationNodeActions.Started, (byte)ProxyObjectTypes.AutoRecording, Guid.Empty);
            ImportAutoRecordingSecurity(proxySecurity, false);
            SetImportFlag(ProxyObjectNames.ALL.ToString(),
                (byte)ConfigurationNodeActions.Completed, (byte)ProxyObjectTypes.AutoRecording, Guid.Empty);
         }
        internal void ImportAutoRecordingSecurity(PRXCMNLib.IProxySecurity proxySecurity, bool isEvent)
        {
            try
            {
                if (isEvent)
                {
                    SetImportFlag(ProxyObjectNames.AutoRecordingRights.ToString(),
                              (byte)ConfigurationNodeActions.Started, (byte)ProxyObjectTypes.AutoRecording, Guid.Empty);
                }
                // The cast to IProxySecurity2 happens before ImportSecurity is called, so a failed
                // cast is logged under ImportAutoRecordingSecurity instead.
                ImportSecurity((PRXCMNLib.IProxySecurity2)proxySecurity, ProxyObjectNames.AutoRecordingRights.ToString(),
                    Guid.Empty, (byte)ProxyObjectTypes.AutoRecording);
                if (isEvent)
                {
                    SetImportFlag(ProxyObjectNames.AutoRecordingRights.ToString(),
                            (byte)ConfigurationNodeActions.Completed, (byte)ProxyObjectTypes.AutoRecording, Guid.Empty);
                }
            }
            catch (Exception ex)
            {
                //Log
                PrxLog.WriteError("SecurityHelper.ImportAutoRecordingSecurity::Exception");
                PrxLog.WriteException(ex);
            }
        }
        #endregion
        #region private methods

        /// <summary>
        /// Passes the values straight through. action is the byte value of Started or Completed,
        /// target is the object type, and the context is either the object's id or Guid.Empty for
        /// flags that cover a whole collection.
        /// </summary>
        private void SetImportFlag(string rightTypeName, byte action, byte target, Guid contextId)
        {
            m_DataMgr.UpdateImportFlag(rightTypeName, action, target, contextId);
        }
        /// <summary>
        /// Splits the resolved user name into domain and account before saving. The ACE type
        /// becomes a two-value setting: AccessAllowed maps to Allow, and any other type, such as
        /// AccessDenied, maps to Deny. The access mask and permission text are stored unchanged
        /// next to the SID and full name.
        /// </summary>
        private void WriteSecurityToDb(string userSid, string userName, bool accountActive, string accountType,
            string rightTypeName, AceType aceType, int accessMask, byte target, Guid contextId, string permissionText)
        {
            string domain = string.Empty;
            string acc = string.Empty;

            TransformUtils.ParseUserName(userName, out domain, out acc);
            m_DataMgr.SaveSecurity(userSid, userName, domain, acc, accountActive, accountType, rightTypeName,
                aceType == AceType.AccessAllowed ? (byte)AceConfigurationType.Allow : (byte)AceConfigurationType.Deny,
                accessMask, target, contextId, permissionText);
        }
        
        #endregion
    }
}
