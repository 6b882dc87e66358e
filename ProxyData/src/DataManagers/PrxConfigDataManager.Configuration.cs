/*
 * Reads and writes the polling ranges of one gateway in PrxGatewayPollSetting. Every statement is
 * scoped by GatewayId, so a key belonging to another gateway is never read or changed. Poll maps a
 * row by column position into a GatewayPollSchedule and its nested GatewaySchedule.
 * SetPollSchedule chooses between insert and update by whether the range already has a key.
 */
using System;
using System.Linq;
using Proxy.Entity.Web;

namespace Proxy.Data
{
    /// <summary>The gateway's polling ranges (PrxGatewayPollSetting): address, protocol and run times.</summary>
    public partial class PrxConfigDataManager
    {
        /// <summary>
        /// The text ends in an open WHERE, so callers append "AND ..." or "ORDER BY ...". Poll
        /// depends on this column order.
        /// </summary>
        private const string PollColumns = "SELECT Id, IpAddress, Protocol, SchMonths, DaysOfMonth, DaysOfWeek, SchHours, SchMinutes FROM PrxGatewayPollSetting WHERE GatewayId = @gw";

        /// <summary>
        /// Columns are read by position, 0 to 7, as PollColumns lists them. The Id is turned into a
        /// string to serve as the key.
        /// </summary>
        private static GatewayPollSchedule Poll(System.Data.IDataRecord r, string locale) => new GatewayPollSchedule
        {
            Key = Convert.ToString(r.GetValue(0)), Address = r.GetString(1), Protocol = r.GetString(2), BrowserLocale = locale,
            PollSchedule = new GatewaySchedule { Months = r.GetString(3), DaysOfMonth = r.GetString(4), DaysOfWeek = r.GetString(5), Hours = r.GetString(6), Minutes = r.GetString(7), BrowserLocale = locale }
        };

        public GatewayPollScheduleCollection GetPollSchedules(Guid gatewayId, string locale)
        {
            var list = new GatewayPollScheduleCollection();
            // The list is ordered by Id.
            list.AddRange(m_Db.Query(PollColumns + " ORDER BY Id", r => Poll(r, locale), "@gw", gatewayId));
            return list;
        }

        /// <summary>Null when the gateway has no range with this key.</summary>
        public GatewayPollSchedule GetPollSchedule(Guid gatewayId, string key, string locale) =>
            m_Db.Query(PollColumns + " AND Id = @id", r => Poll(r, locale), "@gw", gatewayId, "@id", key).FirstOrDefault();

        /// <summary>Adds the range when it has no key yet, otherwise replaces the stored one.</summary>
        public void SetPollSchedule(Guid gatewayId, GatewayPollSchedule p)
        {
            // PollSchedule is read without a null check, so the range must carry a schedule.
            GatewaySchedule s = p.PollSchedule;
            // Null schedule parts are stored as empty strings.
            object[] values = { "@gw", gatewayId, "@id", p.Key, "@ip", p.Address, "@protocol", p.Protocol, "@months", s.Months ?? "", "@days", s.DaysOfMonth ?? "",
                "@weekdays", s.DaysOfWeek ?? "", "@hours", s.Hours ?? "", "@minutes", s.Minutes ?? "" };
            // A null or empty key means a new range. The INSERT leaves Id out of its column list.
            if (string.IsNullOrEmpty(p.Key))
                m_Db.Execute("INSERT INTO PrxGatewayPollSetting (GatewayId, IpAddress, Protocol, SchMonths, DaysOfMonth, DaysOfWeek, SchHours, SchMinutes) " +
                    "VALUES (@gw, @ip, @protocol, @months, @days, @weekdays, @hours, @minutes)", values);
            else
                m_Db.Execute("UPDATE PrxGatewayPollSetting SET IpAddress = @ip, Protocol = @protocol, SchMonths = @months, DaysOfMonth = @days, DaysOfWeek = @weekdays, " +
                    "SchHours = @hours, SchMinutes = @minutes WHERE GatewayId = @gw AND Id = @id", values);
        }

        /// <summary>
        /// Deleting a key the gateway does not have changes nothing.
        /// </summary>
        public void RemovePollSchedule(Guid gatewayId, string key) =>
            m_Db.Execute("DELETE FROM PrxGatewayPollSetting WHERE GatewayId = @gw AND Id = @id", "@gw", gatewayId, "@id", key);
    }
}
