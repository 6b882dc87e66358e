/*
 * Reads and edits the polling ranges stored for the session's gateway, triggers an immediate poll,
 * and lists, reads and deletes the gateway's system information reports. Every method goes through
 * the Gateway property, so each one needs a gateway context in the session. Each database call
 * opens and disposes its own PrxConfigDataManager.
 */
using System;
using BrineLio.Core;
using Proxy.Data;
using Proxy.Entity.Web;
using Proxy.SDK;

namespace BrineLio.Models
{
    /// <summary>The configuration pages' polling ranges (kept in the database for the session's gateway) and the gateway's system information reports.</summary>
    public static partial class SessionConfigurationRepository
    {
        /// <summary>
        /// Read again on every access, never cached, so PollNow looks the session up twice.
        /// </summary>
        private static GatewayManager Gateway
        {
            get
            {
                // A missing session and a missing or differently typed entry both end up as null
                // here.
                var gatewayContext = PrxContext.Current.HttpContext.Session?["GATEWAYCONTEXT"] as GatewayContext;
                if (gatewayContext == null)
                    throw new Proxy.PrxException.ProxyGatewayContextNullException("The session has no gateway connection.");
                return gatewayContext.ProxyGatewayManager;
            }
        }

        public static GatewayPollScheduleCollection GetGatewayPollingSchedules(string locale)
        {
            // Every schedule query is scoped by the gateway's id, so the same key under another
            // gateway is never read or changed.
            using (var dm = new PrxConfigDataManager())
                return dm.GetPollSchedules(Gateway.GatewayId, locale);
        }

        public static GatewayPollSchedule GetGatewayPollingSchedule(string key, string locale)
        {
            // A missing range becomes a BrineLioException rather than a null result, so callers
            // such as PollNow can use the schedule directly.
            using (var dm = new PrxConfigDataManager())
                return dm.GetPollSchedule(Gateway.GatewayId, key, locale) ?? throw new Proxy.PrxException.BrineLioException("The polling range no longer exists.");
        }

        public static void ModifyPollingSchedule(GatewayPollSchedule schedule)
        {
            using (var dm = new PrxConfigDataManager())
                dm.SetPollSchedule(Gateway.GatewayId, schedule);
        }

        public static void RemoveGatewayPollingSchedule(string key)
        {
            using (var dm = new PrxConfigDataManager())
                dm.RemovePollSchedule(Gateway.GatewayId, key);
        }

        /// <summary>The gateway polls the range's addresses at once.</summary>
        public static void PollNow(string key)
        {
            // A null locale is passed, since only Protocol and Address are used.
            GatewayPollSchedule schedule = GetGatewayPollingSchedule(key, null);
            Gateway.PollNow(schedule.Protocol, schedule.Address);
        }

        /// <summary>The reports with their times in the user's zone (offset from UTC) and format.</summary>
        public static ProxySysInfoCollection GetGatewaySysInfoCollection(TimeSpan userTimeOffset, string dateTimeFormat, string locale)
        {
            ProxySysInfoCollection reports = Gateway.GetSysInfoReports();
            // Updates the returned report objects in place. For example, Generated 12:00 with an
            // offset of +02:00 displays as 14:00 in dateTimeFormat.
            foreach (SysInfoReport r in reports)
                r.GeneratedDisplay = r.Generated.Add(userTimeOffset).ToString(dateTimeFormat, System.Globalization.CultureInfo.GetCultureInfo(locale ?? "en-US"));
            return reports;
        }

        /// <summary>
        /// The file name is handed to the gateway as given.
        /// </summary>
        public static string GetSysInfoFileContent(string fileName) => Gateway.ReadSysInfoReport(fileName);

        public static void DeleteSysInfoReport(string fileName) => Gateway.DeleteSysInfoReport(fileName);
    }
}
