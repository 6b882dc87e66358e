/*
 * Copies live gateway state (hosts, masters, client connections, recordings, host control
 * connections and concurrent users) into entity objects and stores them through one data manager,
 * or deletes stored rows by key. Each bulk Import method walks a gateway collection, casts every
 * item to a newer interface version and hands it to the matching single-item Import method. That
 * method fills a disposable entity, converts flags, times and IDs, and writes it. Every method
 * catches and logs exceptions itself, so a bad record is skipped rather than stopping the caller.
 */
using System;
using ProxyGWLib;
using Proxy.Data;
using Proxy.Entity.Active;
using Proxy.Common;
using System.Linq;
using Proxy.Log;
using Proxy.Common.Enums;
using System.Text;
using Proxy.Common.Utils;

namespace Proxy.SDK
{
    /// <summary>
    /// Every public path ends in a call on the data manager, so read and write behaviour depends on
    /// that manager rather than on this class.
    /// </summary>
    public class ActiveHelper : HelperBase
    {
        /// <summary>
        /// Each helper creates and owns its own manager in the constructor; it is never replaced,
        /// so all imports and removals on one instance share it.
        /// </summary>
        private PrxActiveDataManager m_ActiveDataMgr;

        public ActiveHelper()
        {
            this.m_ActiveDataMgr = new PrxActiveDataManager();
        }

        /// <summary>
        /// Failures are logged and swallowed, so callers cannot tell whether the cleanup ran.
        /// </summary>
        internal void CleanupActiveData()
        {
            try
            {
                this.m_ActiveDataMgr.CleanupActiveData();
            }
            catch (Exception ex)
            {
                PrxLog.WriteException(ex);
            }
        }

        /// <summary>
        /// Unlike the other bulk imports, the try block wraps the whole loop. If a cast to the
        /// newer interface fails or the enumeration throws, the remaining hosts are not imported.
        /// Errors inside ImportActiveHost are caught there and do not end the loop.
        /// </summary>
        internal void ImportActiveHosts(IProxyGWActiveHosts activeHosts)
        {
            try
            {
                foreach (IProxyGWActiveHost activeHost in activeHosts)
                {
                    this.ImportActiveHost((IProxyGWActiveHost3)activeHost);
                }
            }
            catch (Exception ex)
            {
                PrxLog.WriteException(ex);
            }
        }

        /// <summary>
        /// The try sits inside the loop. An item that does not implement the newer interface throws
        /// InvalidCastException, which is logged, and the loop moves on to the next master.
        /// </summary>
        internal void ImportActiveMasters(IProxyGWActiveMasters activeMasters)
        {
            foreach (IProxyGWActiveMaster pActiveMaster in activeMasters)
            {
                try
                {
                    ImportActiveMaster((IProxyGWActiveMaster5)pActiveMaster);
                }
                catch (Exception ex)
                {
                    PrxLog.WriteException(ex);
                }
            }
        }

        /// <summary>
        /// Works per item like ImportActiveMasters: a failed cast is logged and the rest of the
        /// connections are still imported.
        /// </summary>
        internal void ImportActiveClients(IProxyGWClientConnections activeClients)
        {
            foreach (IProxyGWClientConnection pClient in activeClients)
            {
                try
                {
                    ImportActiveClient((IProxyGWClientConnection4)pClient);
                }
                catch (Exception ex)
                {
                    PrxLog.WriteException(ex);
                }
            }
        }

        /// <summary>
        /// Works per item: a failed cast or enumeration step inside the body is logged and the next
        /// recording is tried.
        /// </summary>
        internal void ImportActiveRecordings(IProxyGWActiveRecordings activeRecordings)
        {
            foreach (IProxyGWActiveRecording pRecording in activeRecordings)
            {
                try
                {
                    ImportActiveRecording((IProxyGWActiveRecording3)pRecording);
                }
                catch (Exception ex)
                {
                    PrxLog.WriteException(ex);
                }
            }
        }

        /// <summary>
        /// A failure on any field, such as a bad ID or an unparsable start time, is logged and
        /// nothing is written for this host. The entity is disposed after the write.
        /// </summary>
        internal void ImportActiveHost(IProxyGWActiveHost3 pActiveHost)
        {
            try
            {
                using (Host activeHost = new Host())
                {
                    activeHost.Id               = ProxyUtils.ConvertIdToLong(pActiveHost.key);
                    activeHost.HostKey          = pActiveHost.workstationID;
                    activeHost.EncryptionDescription = pActiveHost.encryptionDescription;
                    activeHost.IpAddress        = pActiveHost.address;
                    activeHost.Protocol         = pActiveHost.protocol;
                    // The gateway reports flags as integers: zero means false and any other value,
                    // such as 1 or -1, means true.
                    activeHost.IsEncrypted      = (pActiveHost.isEncrypted == 0) ? false : true;
                    activeHost.InputControlId   = ProxyUtils.ConvertIdToLong(pActiveHost.inputControlID);
                    activeHost.EnumService      = (HostService)pActiveHost.enumService;
                    // The start time goes through its string form and DateTime.Parse, which yields
                    // an Unspecified kind. ToUniversalTime then treats it as local time: for
                    // example, 10:00 on a machine at UTC+2 is stored as 08:00 UTC.
                    DateTime startTime          = DateTime.Parse(pActiveHost.startTime.ToString());
                    activeHost.StartTime        = startTime.ToUniversalTime();

                    this.m_ActiveDataMgr.WriteActiveHost(activeHost);
                }
            }
            catch (Exception ex)
            {
                PrxLog.WriteException(ex);
            }
        }

        /// <summary>
        /// Builds and writes one master, or logs and skips it if any conversion fails.
        /// </summary>
        internal void ImportActiveMaster(IProxyGWActiveMaster5 pActiveMaster)
        {
            try
            {
                using (Master activeMaster = new Master())
                {
                    activeMaster.Id                     = ProxyUtils.ConvertIdToLong(pActiveMaster.key);
                    activeMaster.HostKey                = pActiveMaster.hostKey;
                    activeMaster.MasterKey              = pActiveMaster.workstationID;
                    activeMaster.EncryptionDescription  = pActiveMaster.encryptionDescription;
                    activeMaster.MasterUser             = pActiveMaster.name;
                    activeMaster.IpAddress              = pActiveMaster.address;
                    // The machine name is looked up from the IP address at import time, so each
                    // master import can include that lookup.
                    activeMaster.MachineName            = ProxyUtils.IpToServerName(pActiveMaster.address);
                    activeMaster.AuthenticatedUser      = pActiveMaster.authenticated;
                    // Protocol and Port are both derived from the same gateway protocol value by
                    // two separate helper calls.
                    activeMaster.Protocol               = ProxyUtils.GetProtocol(pActiveMaster.protocol);
                    activeMaster.Port                   = ProxyUtils.GetPort(pActiveMaster.protocol);
                    activeMaster.IsEncrypted            = (pActiveMaster.isEncrypted == 0) ? false : true;
                    activeMaster.HasInputControl        = (pActiveMaster.hasInputControl == 0) ? false : true;
                    activeMaster.EnumService            = (HostService)pActiveMaster.enumService;
                    DateTime startTime                  = DateTime.Parse(pActiveMaster.startTime.ToString());
                    activeMaster.StartTime              = startTime.ToUniversalTime();
                    // new Guid throws FormatException when processID is not in a GUID format; the
                    // exception lands in the catch below and this master is not written.
                    activeMaster.ProcessId              = new Guid(pActiveMaster.processID);

                    activeMaster.ApplicationName        = pActiveMaster.appname;
                    activeMaster.UserCategory           = (ProxyUserCategory)pActiveMaster.UserCategory;
                    activeMaster.SessionKey             = pActiveMaster.sessionKey;

                    activeMaster.AuthPackageName        = pActiveMaster.authPackageName;

                    this.m_ActiveDataMgr.WriteActiveMaster(activeMaster);
                }
            }
            catch (Exception ex)
            {
                PrxLog.WriteException(ex);
            }
        }

        /// <summary>
        /// Same mapping pattern as masters, except that the authentication package name is stored
        /// as AuthenticationMethod and there is no input-control or service field.
        /// </summary>
        internal void ImportActiveClient(IProxyGWClientConnection4 pClient)
        {
            try
            {
                using (Client client = new Client())
                {
                    client.Id                    = ProxyUtils.ConvertIdToLong(pClient.key);
                    client.ApplicationName       = pClient.appname;
                    client.ClientKey             = pClient.workstationID;
                    client.EncryptionDescription = pClient.encryptionDescription;
                    client.ClientUser            = pClient.name;
                    client.IpAddress             = pClient.address;
                    client.MachineName           = ProxyUtils.IpToServerName(pClient.address);
                    client.AuthenticatedUser     = pClient.authenticated;
                    client.AuthenticationMethod  = pClient.authPackageName;
                    client.Protocol              = ProxyUtils.GetProtocol(pClient.protocol);
                    client.Port                  = ProxyUtils.GetPort(pClient.protocol);
                    client.IsEncrypted           = (pClient.isEncrypted == 0) ? false : true;
                    DateTime startTime           = DateTime.Parse(pClient.startTime.ToString());
                    client.StartTime             = startTime.ToUniversalTime();
                    // A malformed process ID throws here, after every other field is set, so
                    // nothing is written for the client.
                    client.ProcessId             = new Guid(pClient.processID);

                    this.m_ActiveDataMgr.WriteActiveClient(client);
                }
            }
            catch (Exception ex)
            {
                PrxLog.WriteException(ex);
            }
        }

        /// <summary>
        /// Builds a recording whose workstation ID is forced into a Guid either way, then writes
        /// it. Any parse failure is logged and the recording is skipped.
        /// </summary>
        internal void ImportActiveRecording(IProxyGWActiveRecording3 pRecording)
        {
            try
            {
                using (Recording activeRecording = new Recording())
                {
                    // The comparison is ordinal and case-sensitive, so only these exact spellings
                    // take the hash path. A null workstationID throws here and the recording is
                    // skipped.
                    bool isDefaultGuid = (pRecording.workstationID.Equals("Application_GLANCE01_000") ||
                        pRecording.workstationID.Equals("Application_GWS01_000")) ? true : false;

                    if (isDefaultGuid)
                    {
                        // Application_GLANCE01_000 and Application_GWS01_000 are not GUIDs, so
                        // a GUID is derived from the hash of the identifier instead.
                        activeRecording.WorkstationId   = System.Guid.Parse(ProxyUtils.GetMd5Hash(pRecording.workstationID));
                    }
                    else
                    {
                        // Every other workstation ID must already be a GUID string, or
                        // FormatException skips the recording.
                        activeRecording.WorkstationId   = new Guid(pRecording.workstationID);
                    }

                    activeRecording.Id                  = ProxyUtils.ConvertIdToLong(pRecording.key);
                    activeRecording.HostKey             = pRecording.hostKey;
                    activeRecording.WorkstationUser     = pRecording.user;
                    // A null or empty session key stores Guid.Empty. The next line then marks the
                    // recording as not session based, so the two fields always agree.
                    activeRecording.SessionKey          = string.IsNullOrEmpty(pRecording.sessionKey) ? Guid.Empty : new Guid(pRecording.sessionKey);
                    activeRecording.IsSessionBased      = string.IsNullOrEmpty(pRecording.sessionKey) ? false : true;
                    activeRecording.RecordingFile       = pRecording.filename;

                    DateTime startTime                  = DateTime.Parse(pRecording.startTime.ToString());
                    activeRecording.StartTime           = startTime.ToUniversalTime();
                    // The relative stop time is copied as received, with no UTC conversion, unlike
                    // StartTime.
                    activeRecording.RelativeStopTime    = pRecording.relativeStopTime;
                    activeRecording.RecordingStatus     = (RecordingStatus)pRecording.status;

                    activeRecording.StartedBy           = pRecording.startedBy;
                    activeRecording.ExtensionTag        = pRecording.extensiontag;
                    // Process ID parsing comes last, so a bad value discards a fully mapped
                    // recording.
                    activeRecording.ProcessId           = new Guid(pRecording.processID);
                    this.m_ActiveDataMgr.WriteActiveRecording(activeRecording);
                }
            }
            catch (Exception ex)
            {
                PrxLog.WriteException(ex);
            }
        }

        /// <summary>
        /// Per-item try: a connection that does not implement the newer interface is logged and
        /// skipped.
        /// </summary>
        internal void ImportActiveHostCtrlConnections(IProxyGWHostCtrlConnections activeHostCtrlConns)
        {
            foreach (IProxyGWHostCtrlConnection pActiveHostCtrlConn in activeHostCtrlConns)
            {
                try
                {
                    this.ImportActiveHostCtrlConnection((IProxyGWHostCtrlConnection2)pActiveHostCtrlConn);
                }
                catch (Exception ex)
                {
                    PrxLog.WriteException(ex);
                }
            }
        }

        /// <summary>
        /// Unlike masters and clients, the workstation ID here is parsed directly as a GUID with no
        /// special cases, and no machine name lookup is done.
        /// </summary>
        internal void ImportActiveHostCtrlConnection(IProxyGWHostCtrlConnection2 activeHostCtrlConn)
        {
            try
            {
                using (var hostConn = new HostConnection())
                {
                    hostConn.Id                    = ProxyUtils.ConvertIdToLong(activeHostCtrlConn.key);
                    hostConn.WorkstationId         = new Guid(activeHostCtrlConn.workstationID);
                    hostConn.HostName              = activeHostCtrlConn.name;
                    hostConn.EncryptionDescription = activeHostCtrlConn.encryptionDescription;
                    hostConn.IpAddress             = activeHostCtrlConn.address;
                    hostConn.Protocol              = ProxyUtils.GetProtocol(activeHostCtrlConn.protocol);
                    hostConn.Port                  = ProxyUtils.GetPort(activeHostCtrlConn.protocol);
                    hostConn.IsEncrypted           = (activeHostCtrlConn.isEncrypted == 0) ? false : true;
                    // Connected, control and inbound flags all follow the same rule: zero is
                    // false, any other integer is true.
                    hostConn.IsConnected           = (activeHostCtrlConn.isConnected == 0) ? false : true;
                    hostConn.IsControlConnection   = (activeHostCtrlConn.isControlConnection == 0) ? false : true;
                    hostConn.IsInbound             = (activeHostCtrlConn.isInbound == 0) ? false : true;
                    // The gateway status is widened to long and stored as a number, not mapped to
                    // an enum.
                    hostConn.HostStatus            = (long)activeHostCtrlConn.status;
                    DateTime startTime             = DateTime.Parse(activeHostCtrlConn.startTime.ToString());
                    hostConn.StartTime             = startTime.ToUniversalTime();
                    hostConn.Transience            = activeHostCtrlConn.transience;

                    this.m_ActiveDataMgr.WriteActiveHostConnection(hostConn);
                }
            }
            catch (Exception ex)
            {
                PrxLog.WriteException(ex);
            }        
        }

        /// <summary>
        /// Deletion needs only the key, converted the same way as during import, so the stored Id
        /// matches and the right row is removed.
        /// </summary>
        internal void RemoveActiveHost(IProxyGWActiveHost3 activeHost)
        {
            try
            {
                this.m_ActiveDataMgr.DeleteActiveHost(ProxyUtils.ConvertIdToLong(activeHost.key));
            }
            catch (Exception ex)
            {
                PrxLog.WriteException(ex);
            }
        }

        /// <summary>
        /// Takes an older master interface version than the import does; only the key is read.
        /// </summary>
        internal void RemoveActiveMaster(IProxyGWActiveMaster3 activeMaster)
        {
            try
            {
                this.m_ActiveDataMgr.DeleteActiveMaster(ProxyUtils.ConvertIdToLong(activeMaster.key));
            }
            catch (Exception ex)
            {
                PrxLog.WriteException(ex);
            }
        }

        /// <summary>
        /// Only the key is read; it is converted exactly as in ImportActiveClient so the IDs line
        /// up.
        /// </summary>
        internal void RemoveActiveClient(IProxyGWClientConnection3 activeClient)
        {
            try
            {
                this.m_ActiveDataMgr.DeleteActiveClient(ProxyUtils.ConvertIdToLong(activeClient.key));
            }
            catch (Exception ex)
            {
                PrxLog.WriteException(ex);
            }
        }

        /// <summary>
        /// Removes by the same converted key that ImportActiveRecording stored as Id.
        /// </summary>
        internal void RemoveActiveRecording(IProxyGWActiveRecording2 activeRecording)
        {
            try
            {
                this.m_ActiveDataMgr.DeleteActiveRecording(ProxyUtils.ConvertIdToLong(activeRecording.key));
            }
            catch (Exception ex)
            {
                PrxLog.WriteException(ex);
            }
        }

        /// <summary>
        /// Uses the same interface version as the import and reads only its key.
        /// </summary>
        internal void RemoveActiveHostCtrlConnection(IProxyGWHostCtrlConnection2 activeHostCtrlConn)
        {
            try
            {
                this.m_ActiveDataMgr.DeleteActiveHostConnection(ProxyUtils.ConvertIdToLong(activeHostCtrlConn.key));
            }
            catch (Exception ex)
            {
                PrxLog.WriteException(ex);
            }
        }

        /// <summary>
        /// Per-item try: a failed cast to the newer concurrent user interface is logged and the
        /// loop continues.
        /// </summary>
        internal void ImportActiveConcurrentUsers(IProxyGWActiveConcurrentUsers pActiveConcurrentUsers)
        {
            foreach (IProxyGWActiveConcurrentUser pActiveConcurrentUser in pActiveConcurrentUsers)
            {
                try
                {
                    this.ImportActiveConcurrentUser((IProxyGWActiveConcurrentUser2)pActiveConcurrentUser);
                }
                catch (Exception ex)
                {
                    PrxLog.WriteException(ex);
                }
            }
        }

        /// <summary>
        /// Besides the scalar fields, this flattens the user's master and connection ID arrays into
        /// comma-separated strings of converted IDs before writing.
        /// </summary>
        internal void ImportActiveConcurrentUser(IProxyGWActiveConcurrentUser2 pActiveConcurrentUser)
        {
            try
            {
                using (var activeConcurrentUser = new ConcurrentUser())
                {
                    activeConcurrentUser.Id             = ProxyUtils.ConvertIdToLong(pActiveConcurrentUser.key);
                    // The first two characters are dropped before parsing, so the remainder must
                    // be a GUID string. A null or empty ID stores null. An ID shorter than two
                    // characters throws and the user is skipped.
                    activeConcurrentUser.WorkstationId  = string.IsNullOrEmpty(pActiveConcurrentUser.workstationID) ? (Guid?)null : new Guid(pActiveConcurrentUser.workstationID.Substring(2));
                    activeConcurrentUser.LicenseCount   = pActiveConcurrentUser.licenseCount;
                    DateTime startTime                  = DateTime.Parse(pActiveConcurrentUser.startTime.ToString());
                    activeConcurrentUser.StartTime      = startTime.ToUniversalTime();
                    activeConcurrentUser.AuthenticatedUser
                        = pActiveConcurrentUser.authenticated;
                    activeConcurrentUser.UserCategory
                        = (ProxyUserCategory)pActiveConcurrentUser.category;
                    activeConcurrentUser.IpAddress
                        = pActiveConcurrentUser.address;

                    // One builder is reused for both ID lists.
                    StringBuilder sb = new StringBuilder();

                    // master list
                    string[] masterIds = (string[])pActiveConcurrentUser.activeMasterIDs;
                    if (masterIds.Length > 0)
                    {
                        // Clear is required because the builder is shared. Without it, a leftover
                        // value would make the first ID get a leading comma and older IDs.
                        sb.Clear();
                        foreach (var id in masterIds)
                        {
                            // A comma goes only before the second and later entries: if the IDs
                            // convert to 5 and 9, the result is "5,9" with no trailing comma.
                            if (sb.Length > 0)
                            {
                                sb.Append(",");
                            }

                            sb.Append(ProxyUtils.ConvertIdToLong(id).ToString());
                        }

                        activeConcurrentUser.MasterIdList = sb.ToString();
                    }

                    // client list
                    string[] clientIds = (string[])pActiveConcurrentUser.gatewayClientConnectionIDs;
                    if (clientIds.Length > 0)
                    {
                        // Clearing drops the master list text, so the client list does not start
                        // with the master IDs followed by a comma.
                        sb.Clear();
                        foreach (var id in clientIds)
                        {
                            if (sb.Length > 0)
                            {
                                sb.Append(",");
                            }

                            sb.Append(ProxyUtils.ConvertIdToLong(id).ToString());
                        }

                        // As with masters, an empty array leaves ClientIdList unset instead of
                        // storing an empty string.
                        activeConcurrentUser.ClientIdList = sb.ToString();
                    }

                    this.m_ActiveDataMgr.WriteActiveConcurrentUser(activeConcurrentUser);
                }
            }
            catch (Exception ex)
            {
                PrxLog.WriteException(ex);
            }        
        }

        /// <summary>
        /// Takes the base concurrent user interface, not the newer one used on import, since only
        /// the key is needed.
        /// </summary>
        internal void RemoveActiveConcurrentUser(IProxyGWActiveConcurrentUser pActiveConcurrentUser)
        {
            try
            {
                this.m_ActiveDataMgr.DeleteActiveConcurrentUser(ProxyUtils.ConvertIdToLong(pActiveConcurrentUser.key));
            }
            catch (Exception ex)
            {
                PrxLog.WriteException(ex);
            }
        }
    }
}
