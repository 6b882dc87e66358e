/*
 * Checks how GatewaySchedule turns its text fields into a schedule type and the values the console
 * shows. The fields are days of week, hours, minutes, days of month and months. It also checks how
 * GatewayPollSchedule classifies a poll address by its form and protocol. The helper fills all
 * five schedule fields and fixes the locale at en-US for every case.
 */
using Proxy.Common.Enums;
using Proxy.Entity.Web;
using Xunit;

namespace ProxyEntity.Tests
{
    public class ScheduleTests
    {
        /// <summary>
        /// Days of month and months default to empty strings, meaning none are given.
        /// </summary>
        private static GatewaySchedule Schedule(string daysOfWeek, string hours, string minutes, string daysOfMonth = "", string months = "")
        {
            return new GatewaySchedule { DaysOfWeek = daysOfWeek, Hours = hours, Minutes = minutes, DaysOfMonth = daysOfMonth, Months = months, BrowserLocale = "en-US" };
        }

        [Fact]
        public void OneHourOnWeekdaysIsOnceDaily()
        {
            // "2,4" ticks Monday and Wednesday but not Sunday, so day 2 is Monday. TimeOfDay
            // zero-pads the hour, giving 9 and 5 as "09:05".
            var schedule = Schedule("2,4", "9", "5");

            Assert.Equal(ScheduleType.OnceDaily, schedule.TaskScheduleType);
            Assert.True(schedule.Monday && schedule.Wednesday && !schedule.Sunday);
            Assert.Equal("09:05", schedule.TimeOfDay);
        }

        [Fact]
        public void DayNamesTickTheirDaysInAnyCase()
        {
            // Day names are accepted in mixed case alongside the numeric form.
            var schedule = Schedule("mon,WED", "9", "5");

            Assert.True(schedule.Monday && schedule.Wednesday && !schedule.Sunday);
        }

        [Fact]
        public void SeveralHoursWithNoDaysArePeriodic()
        {
            // No days and four evenly spaced hours make the schedule Periodic. With 0, 6, 12 and
            // 18, the interval is 6 hours and both counts are 4, the number of hours listed.
            var schedule = Schedule("", "0,6,12,18", "30");

            Assert.Equal(ScheduleType.Periodic, schedule.TaskScheduleType);
            Assert.Equal(6, schedule.RepeatInterval);
            Assert.Equal(4, schedule.RepeatCount);
            Assert.Equal(4, schedule.MaxRepeatCount);
        }

        [Fact]
        public void DaysOfMonthMakeItAdvanced()
        {
            // Giving days of month makes the schedule Advanced, and RepeatCount is then null,
            // since it is not periodic.
            var schedule = Schedule("", "3", "0", "1,15", "jan");

            Assert.Equal(ScheduleType.Advanced, schedule.TaskScheduleType);
            Assert.Null(schedule.RepeatCount);
        }

        [Fact]
        public void ValidatorsReturnTheFirstBadEntry()
        {
            var schedule = Schedule("", "3", "0");
            string err;

            // Names and numbers up to 7 are valid day entries. For "mon,xyz,8", the first bad
            // entry, "xyz", is reported even though 8 is also out of range.
            Assert.True(schedule.IsValidWeekDay("Mon,7", out err));
            Assert.False(schedule.IsValidWeekDay("mon,xyz,8", out err));
            Assert.Equal("xyz", err);
            // Months run up to 12, so "13" is the entry reported.
            Assert.False(schedule.IsValidMonth("12,13", out err));
            Assert.Equal("13", err);
        }

        [Theory]
        [InlineData("FF05::1", "IP", PollingNetworkType.BRDIPV6SL)]
        [InlineData("FF02::1", "IP", PollingNetworkType.BRDIPV6LL)]
        [InlineData("fe80::1", "IP", PollingNetworkType.IPV6SGL)]
        [InlineData("10.0.0.1(20)", "TCP", PollingNetworkType.SCNIPV4)]
        [InlineData("10.0.0.255", "IP", PollingNetworkType.BRDIPV4)]
        [InlineData("", "TCP", PollingNetworkType.SCNIPV4)]
        public void PollScheduleKindFollowsItsAddress(string address, string protocol, PollingNetworkType expected)
        {
            var poll = new GatewayPollSchedule { Address = address, Protocol = protocol };

            Assert.Equal(expected, poll.PollingNetworkType);
        }
    }
}
