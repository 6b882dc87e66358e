/*
 * Moves host records reported by the gateway into the database through one data manager that the
 * helper creates and releases in Dispose. Physical workstations and the two named virtual
 * application hosts are mapped to Guid IDs and written as Workstation records; all other hosts are
 * ignored. Bulk import removes stale hosts only after every host was written, while the user
 * methods link host IDs to a user and category. Failures are logged and swallowed rather than
 * thrown, except for a failing cast in ImportUnManagedHosts.
 */
using System;
using Proxy.Entity;
using Proxy.Entity.Host;
using Proxy.Common;
using Proxy.Common.Utils;
using Proxy.Log;
using Proxy.Data;
using System.Data;
using Proxy.Common.Enums;

namespace Proxy.SDK
{
    /// <summary>
    /// Imports the hosts reported by the gateway into the database.
    /// </summary>
    public class HostHelper : HelperBase, IDisposable
    {
        #region Fields
        /// <summary>
        /// Owned by this helper and shared by every method; it is created in the constructor and
        /// released by Dispose.
        /// </summary>
        private PrxHostDataManager m_HostDataMgr;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="HostHelper"/> class.
        /// </summary>
        public HostHelper()
        {
            m_HostDataMgr = new PrxHostDataManager();
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Imports all the hosts in the collection to the db.
        /// If all the hosts were imported without error, all the hosts which have not
        /// responded till the startTime are deleted.
        /// The startTime refers to the time when the enumeration process started.
        /// </summary>
        /// <param name="hostsCollection">The hosts collection.</param>
        /// <param name="startTime">The start time.</param>
        internal void ImportHosts(ProxyGWLib.IProxyGWHosts hostsCollection, DateTime startTime)
        {
            // Stays true only if ImportHost returned true for every host, so one failed host keeps
            // the cleanup from running.
            bool isClean = true;

            try
            {
                foreach (ProxyGWLib.IProxyGWHost host in hostsCollection)
                {
                    if (!ImportHost((ProxyGWLib.IProxyGWHost8)host))
                    {
                        isClean = false;
                    }
                }

                // A host whose write failed may not have been refreshed since startTime, so
                // cleaning up then could delete a host that is still present.
                if (isClean)
                {
                    m_HostDataMgr.CleanupHost(startTime);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a failed cast to IProxyGWHost8, ends the loop early and
                // skips the cleanup.
                PrxLog.WriteError("HostHelper.ImportHosts::Exception");
                PrxLog.WriteException(ex);
            }
        }

        /// <summary>
        /// Imports without the success tracking or cleanup of ImportHosts; failures inside
        /// ImportHost are logged there, but an exception from the cast reaches the caller.
        /// </summary>
        internal void ImportUnManagedHosts(ProxyGWLib.IProxyGWHosts hostsCollection)
        {
            foreach (ProxyGWLib.IProxyGWHost host in hostsCollection)
            {
                ImportHost((ProxyGWLib.IProxyGWHost8)host);
            }
        }

        /// <summary>
        /// Imports the host.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <returns>false if the import failed with an exception, otherwise true.</returns>
        internal bool ImportHost(ProxyGWLib.IProxyGWHost8 host)
        {
            try
            {
                // Non-virtual hosts are written only when they are workstations; other host types
                // are skipped yet still count as success.
                if (host.machine != "virtual")
                {
                    if (host.HostType == ProxyGWLib.HostType.hostTypeWorkstation)
                    {
                        ProcessWorkstation(host, null);
                    }
                }
                else
                {
                    // Virtual hosts have no Guid workstation ID, so only these two IDs are
                    // accepted and the ID string itself is passed on to be hashed.
                    if (host.workstationID.Equals("Application_GLANCE01_000")
                        || host.workstationID.Equals("Application_GWS01_000"))
                    {
                        ProcessWorkstation(host, host.workstationID);
                    }
                }

                // Also returned for hosts that were skipped, since only an exception marks a
                // failure.
                return true;
            }
            catch (Exception ex)
            {
                PrxLog.WriteError("HostHelper.ImportHost::Exception");
                PrxLog.WriteException(ex);
                return false;
            }
        }

        private void ProcessWorkstation(ProxyGWLib.IProxyGWHost8 host, string generatedWorkstationId)
        {
            using (Workstation workstation = new Workstation())
            {
                // The generated ID is hashed so that the same virtual host always maps to the same
                // Guid; new Guid throws FormatException if either string is not in a Guid format,
                // and ImportHost then returns false.
                workstation.WorkstationId =
                    (string.IsNullOrEmpty(generatedWorkstationId)) ?
                        new Guid(host.workstationID) :
                        new Guid(ProxyUtils.GetMd5Hash(generatedWorkstationId));
                workstation.LastStatus = (LastHostStatus)host.lastStatus;

                // The gateway value is round-tripped through its string form. A parsed value
                // without an offset has Kind Unspecified, so ToUniversalTime treats it as local
                // time and shifts it to UTC.
                DateTime dateTime = DateTime.Parse(host.lastConnect.ToString());
                workstation.LastConnect = dateTime.ToUniversalTime();

                dateTime = DateTime.Parse(host.lastUpdate.ToString());
                workstation.LastUpdate = dateTime.ToUniversalTime();

                workstation.HostKey = host.key;
                // Enum casts keep the numeric value, so the gateway and entity enums must share
                // their numbering.
                workstation.HostType = (HostType)host.HostType;
                workstation.DisplayName = host.name;
                workstation.StationName = host.stationName;
                workstation.MachineName = host.machine;
                workstation.IpAddress = host.address;
                workstation.LastKnownIpAddress = host.lastKnownAddress;
                workstation.Protocol = ProxyUtils.GetProtocol(host.protocol);
                workstation.Port = ProxyUtils.GetPort(host.protocol);
                workstation.SerialNumber = host.serialNo;
                workstation.HostCRC = host.hostCRC;
                workstation.HostVersion = host.hostVersion;
                workstation.OperatingSystem = host.platform;
                workstation.MacAddress = host.MACAddresses;
                workstation.HostCaps = (int)host.HostCaps;
                workstation.SessionId = host.sessionID;

                // TryParse always sets the out value and writes 0 when parsing fails, so -1
                // remains only if ToString throws, which the empty catch absorbs.
                long prxResolver = -1;
                try
                {
                    long.TryParse(host.trialExpiration.ToString(), out prxResolver);
                }
                catch (Exception) { }
                workstation.TrialExp = prxResolver;
                workstation.GpxFlags = host.gpxFlags;
                workstation.IsKnownGateway = host.isKnownGateway != 0;
                workstation.IsManaged = host.isManaged != 0;
                workstation.IsRunning = host.isRunning != 0;
                workstation.IsSharedSecret = host.isSharedSecret != 0;
                workstation.LastStatusIsControlConnection = host.lastStatusIsControlConnection != 0;
                workstation.Transience = host.transience;
                workstation.TransientRecordingId = host.transientRecordingID;
                workstation.TSClientIpAddress = host.TSclientAddr;
                workstation.TSClientName = host.TSclientName;
                workstation.LoggedInUser = host.user;

                // The write happens inside the using block, before the Workstation is disposed.
                m_HostDataMgr.WriteHostToDb(workstation);
            }
        }
        #endregion

        internal void UpdateHeartbeat(ProxyGWLib.IProxyGWHost8 host)
        {
            try
            {
                // All virtual hosts are skipped here, including the two named ones, so their
                // heartbeat is only refreshed by a full ImportHost.
                if (host.machine != "virtual")
                {
                    DateTime lastConnect = DateTime.Parse(host.lastConnect.ToString());
                    DateTime lastUpdate = DateTime.Parse(host.lastUpdate.ToString());
                    // Times are converted to UTC the same way as in ProcessWorkstation, so
                    // heartbeat and import values compare consistently.
                    m_HostDataMgr.UpdateHeartbeat(new Guid(host.workstationID), (HostType)host.HostType,
                        (LastHostStatus)host.lastStatus, lastConnect.ToUniversalTime(),
                        lastUpdate.ToUniversalTime());
                }
            }
            catch (Exception ex)
            {
                PrxLog.WriteError("HostHelper.UpdateHeartbeat::Exception");
                PrxLog.WriteException(ex);
            }
        }

        #region Public Methods
        /// <summary>
        /// Cleans the user hosts.
        /// </summary>
        internal void CleanHostsForUser(string userName, ProxyUserCategory proxyUserCategory)
        {
            try
            {
                // Errors from the data manager are logged only, so the caller cannot tell whether
                // the user's hosts were removed.
                m_HostDataMgr.CleanupHostForUser(null, userName, proxyUserCategory);
            }
            catch (Exception ex)
            {
                PrxLog.WriteError("HostHelper.CleanHostsForUser::Exception");
                PrxLog.WriteException(ex);
            }
        }

        public void ImportHostsForUser(ProxyGWLib.IProxyGWHosts hostsCollection, string userName,
            ProxyUserCategory proxyUserCategory)
        {
            try
            {
                // Objects Ids of Monitors
                DataTable dtObjectIds = new DataTable("PrxObjectIdType");
                // The table is sent to AddHostForUser as one batch of host IDs; its name and
                // single Guid column describe the layout it is expected to have.
                dtObjectIds.Columns.Add(new DataColumn("ObjectId", typeof(Guid)));

                foreach (ProxyGWLib.IProxyGWHost host in hostsCollection)
                {
                    if (host.machine != "virtual")
                    {
                        // The string ID is added to a Guid column and must convert on insert; a
                        // bad ID throws and aborts the whole batch, so no hosts are linked.
                        dtObjectIds.Rows.Add(host.workstationID);
                    }
                    else
                    {
                        if (host.workstationID.Equals("Application_GLANCE01_000")
                            || host.workstationID.Equals("Application_GWS01_000"))
                        {
                            // Hashed exactly as in ProcessWorkstation so the user link points at
                            // the same Guid as the stored workstation.
                            dtObjectIds.Rows.Add(ProxyUtils.GetMd5Hash(host.workstationID));
                        }
                    }
                }

                // Sent once after the loop; an empty collection still makes the call with an empty
                // table.
                m_HostDataMgr.AddHostForUser(userName, (int)proxyUserCategory, dtObjectIds);
            }
            catch (Exception ex)
            {
                PrxLog.WriteError("HostHelper.ImportHostsForUser::Exception");
                PrxLog.WriteException(ex);
            }
        }

        internal void ImportHostForUser(ProxyGWLib.IProxyGWHost host, string userName,
            ProxyUserCategory proxyUserCategory)
        {
            try
            {
                if (host.machine != "virtual")
                {
                    // Single-host form of ImportHostsForUser using the same ID mapping, but a
                    // failure here affects only this one host.
                    m_HostDataMgr.AddHostForUser(new Guid(host.workstationID), userName, proxyUserCategory);
                }
                else
                {
                    if (host.workstationID.Equals("Application_GLANCE01_000")
                        || host.workstationID.Equals("Application_GWS01_000"))
                    {
                        m_HostDataMgr.AddHostForUser(Guid.Parse(ProxyUtils.GetMd5Hash(host.workstationID)),
                            userName, proxyUserCategory);
                    }
                }
            }
            catch (Exception ex)
            {
                PrxLog.WriteError("HostHelper.ImportHostForUser::Exception");
                PrxLog.WriteException(ex);
            }
        }
        #endregion

        /// <summary>Gives the data manager's connection back.</summary>
        public void Dispose() => m_HostDataMgr.Dispose();

        internal void DeleteHost(ProxyGWLib.IProxyGWHost8 host)
        {
            try
            {
                // Unlike the import paths, the ID is parsed directly without the MD5 mapping, so a
                // virtual host's name throws FormatException, which is logged.
                m_HostDataMgr.DeleteHost(new Guid(host.workstationID));
            }
            catch (Exception ex)
            {
                PrxLog.WriteError("HostHelper.DeleteHost::Exception");
                PrxLog.WriteException(ex);
            }
        }
    }
}
