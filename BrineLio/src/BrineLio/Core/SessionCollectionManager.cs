/*
 * Keeps a process-wide registry of live session states keyed by session ID, guarded by one lock.
 * Session start registers an entry, session end removes it, and InvalidateLoginSession scans every
 * registered session to flag those whose stored token subject and session ID match.
 */
using Proxy.Data;
using Proxy.Security;
using System.Collections.Generic;
using System.Web.SessionState;
using System.Xml.Linq;

namespace BrineLio.Core
{
	public static class SessionCollectionManager
	{
		private static object syncObject = null;

		private static Dictionary<string,HttpSessionState> sessionCollection = null;

		static SessionCollectionManager()
		{
			syncObject = new object();
			sessionCollection = new Dictionary<string, HttpSessionState>();
		}

		public static void ProcessOnStartSession(HttpSessionState state)
		{
			lock (syncObject)
			{
				// Removing first lets a reused session ID replace its old entry, since Add throws
				// on a duplicate key.
				sessionCollection.Remove(state.SessionID);
				sessionCollection.Add(state.SessionID, state);
			}
		}

		public static void ProcessOnEndSession(HttpSessionState state)
		{
			int count = 0;

			lock (syncObject)
			{
				sessionCollection.Remove(state.SessionID);
				count = sessionCollection.Count;
			}

			LogManager.PrxLog.WriteDebug("ProcessOnEndSession has active count of sessions = {0}", count);
		}

		public static void InvalidateLoginSession(string sub, string sid)
		{
			lock (syncObject)
			{
				foreach (var state in sessionCollection.Values)
				{
					string value = (string)state["TokenSID"];
					string value2 = (string)state["TokenSUB"];

					// Sessions lacking either token value are skipped; every match is flagged, not
					// just the first.
					if (value != null && value == sid && value2 != null && value2 == sub)
					{
						LogManager.PrxLog.WriteInfo("InvalidateLoginSession(sub = {0}, sid = {1}) found target session", sub, sid);
						// Only flags are set, so the dictionary is not changed while it is being
						// enumerated.
						state["SESSIONLOGGEDOUT"] = "Y";
						state["INVALIDSESSIONSTART"] = "Y";
					}
				}
			}
		}
	}
}
