using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace ProxyIdentityManager
{
    public enum JSONStatus { OK, Error, Fatal, FatalRedirect }

    public enum UIDataType { isString, isBoolean, isURI }

    [Flags]
    public enum AdminModulePermissions { AdminModulePermNone = 0, AdminModulePermSettings = 1 }

    /// <summary>A status and a payload, as the pages' scripts read them.</summary>
    public class Response<TStatus, TData>
    {
        public Response(TStatus status, TData data) { this.status = status; this.data = data; }
        public TStatus status { get; set; }
        public TData data { get; set; }
    }

    public static class SiteManager
    {
        private const string HashKey = "PIMSettingsHash", BusyKey = "PIMSettingsCheckBusy";

        public static string EncodeString(string text) => HttpUtility.HtmlEncode(text ?? string.Empty);

        /// <summary>The app setting "DeveloperMode" = true shows error details; never on a deployed site.</summary>
        public static bool IsDeveloperMode()
        {
            bool on;
            return bool.TryParse(ConfigurationManager.AppSettings["DeveloperMode"], out on) && on;
        }

        /// <summary>A hash over every PIM and network setting in the database.</summary>
        public static string ComputeSettingsHash()
        {
            var all = Database.GetAllPIMSettings().Concat(Database.GetNetworkConfig()).OrderBy(p => p.Name, StringComparer.Ordinal);
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(string.Join("\n", all.Select(p => p.Name + "=" + p.Value)))));
        }

        public static void RecordSettingsHash(HttpApplicationState state, string hash)
        {
            state.Lock();
            state[HashKey] = hash;
            state.UnLock();
        }

        /// <summary>True once the startup settings are recorded and no other check is running.</summary>
        public static bool CanCallDatabaseChangeCheck(HttpApplicationState state)
        {
            return state != null && state[HashKey] != null && state[BusyKey] == null;
        }

        /// <summary>True when the settings in the database no longer match those the site started with.</summary>
        public static bool PerformDatabaseChangeCheck(HttpApplicationState state)
        {
            state.Lock();
            state[BusyKey] = true;
            state.UnLock();
            try
            {
                string now = ComputeSettingsHash();
                bool changed = now != (string)state[HashKey];
                if (changed)
                    LogManager.PrxLog.WriteInfo("SiteManager::PerformDatabaseChangeCheck found changed settings");
                return changed;
            }
            finally
            {
                state.Lock();
                state.Remove(BusyKey);
                state.UnLock();
            }
        }
    }

    /// <summary>Failed sign-ins per account, kept for a window, for the BadPassword page.</summary>
    public class BadPasswordManager
    {
        private readonly ConcurrentDictionary<string, ConcurrentQueue<DateTime>> failures_ = new ConcurrentDictionary<string, ConcurrentQueue<DateTime>>(StringComparer.OrdinalIgnoreCase);
        private readonly TimeSpan window_;

        public BadPasswordManager(TimeSpan window) { window_ = window; }

        public void RecordBadPassword(string account) => failures_.GetOrAdd(account ?? "", _ => new ConcurrentQueue<DateTime>()).Enqueue(DateTime.UtcNow);

        /// <summary>Drops failures older than the window and lists each account still holding some, with its count.</summary>
        public void PruneUnneededBadPasswordEntries(ProxyNameValuePairCollection collection)
        {
            DateTime oldest = DateTime.UtcNow - window_;
            foreach (var entry in failures_)
            {
                DateTime when;
                while (entry.Value.TryPeek(out when) && when < oldest)
                    entry.Value.TryDequeue(out when);
                if (entry.Value.IsEmpty)
                    failures_.TryRemove(entry.Key, out _);
                else
                    collection.Add(new ProxyNameValuePair(entry.Key, entry.Value.Count.ToString()));
            }
        }
    }
}
