/*
 * Copies recorded sessions from the gateway's host collection into the local session store and
 * keeps the two in step. ImportSessions and ReconcileSessions both walk every physical host plus
 * two virtual application hosts chosen by workstation ID. Each session goes to ImportSession,
 * which maps it into a Session entity and writes it through the shared PrxSessionDataManager.
 * ImportSessions calls CleanupSession only when every import succeeded. ReconcileSessions compares
 * session IDs both ways, importing the ones missing from the store and deleting the ones the
 * gateway no longer reports.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using ProxyGWLib;
using Proxy.Entity;
using Proxy.Data;
using Proxy.Common.Utils;

namespace Proxy.SDK
{
    public class SessionHelper : HelperBase
    {
        PrxSessionDataManager m_SessionDataMgr;

        public SessionHelper()
        {
            m_SessionDataMgr = new PrxSessionDataManager();
        }

        //Import sessions, checking for virtual machines
        internal void ImportSessions(IProxyGWHosts hostsCollection, Guid gatewayId, DateTime startTime)
        {
            try
            {
                // Any failed import clears this flag, so a single bad session keeps CleanupSession
                // from running for startTime.
                bool syncCompleted = true;

                foreach (IProxyGWHost host in hostsCollection)
                {
                    if (host.machine != "virtual")
                    {
                        foreach (IProxyGWSession session in host.getRecordedSessions())
                        {
                            if (!ImportSession((IProxyGWSession2)session, gatewayId, null))
                            {
                                syncCompleted = false;
                            }
                        }
                    }
                    else
                    {
                        // Only these two virtual hosts are imported. Their session's workstation
                        // ID string is passed down, so ImportSession hashes it instead of parsing
                        // it as a GUID.
                        if (host.workstationID.Equals("Application_GLANCE01_000")|| 
                            host.workstationID.Equals("Application_GWS01_000"))
                        {
                            foreach (IProxyGWSession session in host.getRecordedSessions())
                            {
                                if (!ImportSession((IProxyGWSession2)session, gatewayId, session.workstationID))
                                {
                                    syncCompleted = false;
                                }
                            }
                        }
                    }
                }

                if (syncCompleted)
                {
                    m_SessionDataMgr.CleanupSession(startTime);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one raised while enumerating hosts, ends the whole pass
                // and is only logged, so CleanupSession is skipped as well.
                PrxLog.WriteError("HostHelper.ImportSessions::Exception");
                PrxLog.WriteException(ex);
            }
        }

        //Reconcile sessions
        internal void ReconcileSessions(IProxyGWHosts hostsCollection, Guid gatewayId, ProxyGW m_ProxyGW)
        {
            IList<Guid> gwSessions = new List<Guid>();

            //Add all sessions to a list
            foreach (IProxyGWHost host in hostsCollection)
            {
                // Physical hosts and the two virtual application hosts that ImportSessions reads
                // are collected here; sessions absent from this list are removed from the store
                // further down.
                if(host.machine != "virtual" ||
                   host.workstationID.Equals("Application_GLANCE01_000") ||
                   host.workstationID.Equals("Application_GWS01_000"))
                { 
                    foreach (IProxyGWSession session in host.getRecordedSessions())
                    {
                        // Guid.Parse throws on a malformed key, and this method has no catch, so
                        // one bad key ends reconciliation before any import or delete.
                        Guid gwSession = Guid.Parse(((IProxyGWSession2)session).key);
                        gwSessions.Add(gwSession);
                    }
                }
            }

            //Retrieve all sessionID from sessions table
            IList<Guid> pxSessions = m_SessionDataMgr.GetAllSessionId();

            //Load added sessions
            var added = gwSessions.AsQueryable().Except(pxSessions);
            // Except yields the set difference with duplicates removed; for example, gateway
            // {A,B,C} against store {B,D} imports A and C, and the later pass deletes D.
            foreach (var session in added)
            {
                // The GUID is formatted with "B" (in braces) for the lookup. A null workstation ID
                // makes ImportSession parse the session's own workstationID, whichever host the
                // session belongs to, and the returned bool is not checked here.
                ImportSession((IProxyGWSession2)m_ProxyGW.lookupSession(session.ToString("B")), gatewayId, null);
            }

            //Remove deleted sessions
            var deleted = pxSessions.AsQueryable().Except(gwSessions);
            foreach (var session in deleted)
            {
                m_SessionDataMgr.DeleteSession(session);
            }
        }
        
        internal bool ImportSession(IProxyGWSession2 pSession, Guid gatewayId, string workstationID)
        {
            try
            {
                Proxy.Entity.Session session = new Proxy.Entity.Session();
                session.SessionId = new Guid(pSession.key);
                session.GatewayId = gatewayId;
                session.HostKey = pSession.hostKey;
                // When workstationID is empty, the session's own GUID string is parsed. Otherwise
                // the hash string must be in a form Guid.Parse accepts, such as 32 hex digits; if
                // it is not, the FormatException is caught below and the method returns false.
                session.WorkstationId = String.IsNullOrEmpty(workstationID) ? new Guid(pSession.workstationID) : Guid.Parse(ProxyUtils.GetMd5Hash(workstationID));
                session.WorkstationUser = pSession.user;
                session.RecordingFile = pSession.filename;
                session.SizeBytes = pSession.sizebytes;
                // The start time is turned into text and parsed back under the current culture.
                // ToUniversalTime then treats an Unspecified result as local time, so on a machine
                // at UTC+2 a 10:00 value is stored as 08:00.
                DateTime startTime =  DateTime.Parse(pSession.startTime.ToString());
                session.StartTime = startTime.ToUniversalTime();
                session.Duration = pSession.duration;
                session.StartedBy = pSession.startedBy;
                session.ExtensionTag = pSession.extensiontag;

                m_SessionDataMgr.WriteSession(session);
                return true;
            }
            catch (Exception ex)
            {
                // Every failure is logged and reported as false, and ImportSessions uses that
                // result to hold back CleanupSession.
                PrxLog.WriteException(ex);
                return false;
            }
        }



        internal void DeleteSession(IProxyGWSession2 pSession)
        {
            try
            {
                m_SessionDataMgr.DeleteSession(Guid.Parse(pSession.key));
            }
            catch (Exception ex)
            {
                PrxLog.WriteException(ex);
            }
        }
    }
}
