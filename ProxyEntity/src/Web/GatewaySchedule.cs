/*
 * Holds a gateway task schedule as comma-separated month, day-of-month, weekday, hour and minute
 * strings, and derives display values from them. TaskScheduleType sorts the fields into once
 * daily, periodic or advanced and caches that answer. DisplaySchedule, the weekday flags,
 * TimeDisplay and the repeat getters read the fields through lazily parsed sets. Those sets are
 * cached on first use, so ClearParsedValues must run after the string fields change and before
 * they are read again. The validators check user-entered month and weekday lists against fixed
 * accepted tokens.
 */
namespace Proxy.Entity.Web
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Proxy.Common.Enums;
    using Proxy.Common.Resources;

    public class GatewaySchedule : BrineLioBase
    {
        /// <summary>
        /// Undefined doubles as "not yet computed": the getter replaces it with
        /// ComputeScheduleType's result, and assigning Undefined forces a fresh computation on the
        /// next read.
        /// </summary>
        private ScheduleType _scheduleType = ScheduleType.Undefined;

        /// <summary>
        /// Parse caches, filled by the Parsed properties on first read and reset only by
        /// ClearParsedValues. Null means not yet parsed.
        /// </summary>
        private HashSet<string> _months = null;
        private HashSet<int> _days = null;
        private HashSet<string> _weekdays = null;
        private HashSet<int> _hours = null;

        /// <summary>
        /// Accepted month tokens, all lower case, because IsValidMonth lowers each entry before the
        /// lookup.
        /// </summary>
        private HashSet<string> _monthsList = new HashSet<string>(new string[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "11", "12", "jan", "feb", "mar", "apr", "may", "jun", "jul", "aug", "sep", "oct", "nov", "dec" });
        /// <summary>
        /// Accepted weekday tokens, the numbers 1 to 7 or three-letter names, matched after
        /// lowering in the same way as the month list.
        /// </summary>
        private HashSet<string> _weekDaysList = new HashSet<string>(new string[] { "1", "2", "3", "4", "5", "6", "7", "sun", "mon", "tue", "wed", "thu", "fri", "sat" });

        public bool Editable { get; set; }

        /// <summary>
        /// Gets or sets schedule type
        /// </summary>
        public ScheduleType TaskScheduleType
        {
            get
            {
                if (this._scheduleType == ScheduleType.Undefined)
                {
                    this._scheduleType = this.ComputeScheduleType();
                }

                return this._scheduleType;
            }

            set
            {
                this._scheduleType = value;
            }
        }

        public string BrowserLocale { get; set; }

        public string DisplaySchedule
        {
            get
            {
                Localize localize = LocalizeManager.Localize;

                // Advanced schedules use the day-of-month format when DaysOfMonth has any text and
                // the day-of-week format otherwise. Both formats are filled with the raw field
                // strings, not the parsed values.
                if (ScheduleType.Advanced == this.TaskScheduleType)
                {
                    if (!string.IsNullOrEmpty(this.DaysOfMonth))
                    {
                        return string.Format(localize.LocalizeString(@"IDS_FMT_ADVANCED_SCHEDULE_DAY_OF_MONTH", this.BrowserLocale), this.Months, this.DaysOfMonth, this.Hours, this.Minutes);
                    }

                    return string.Format(localize.LocalizeString(@"IDS_FMT_ADVANCED_SCHEDULE_DAY_OF_WEEK", this.BrowserLocale), this.Months, this.DaysOfWeek, this.Hours, this.Minutes);
                }
                else if (ScheduleType.Periodic == this.TaskScheduleType)
                {
                    return string.Format(localize.LocalizeString(@"IDS_FMT_PERIODIC_SCHEDULE", this.BrowserLocale), this.RepeatCount, this.TimeDisplay, this.RepeatInterval);
                }

                // Any other type, whether once daily or assigned explicitly, lists the selected
                // weekdays. When all seven are selected, the list collapses to the localized daily
                // word.
                if (this.Sunday && this.Monday && this.Tuesday && this.Wednesday && this.Thursday && this.Friday && this.Saturday)
                {
                    return string.Format(localize.LocalizeString(@"IDS_FMT_ONCE_SCHEDULE", this.BrowserLocale), localize.LocalizeString(@"IDS_FMT_DAILY", this.BrowserLocale), this.TimeDisplay);
                }

                // Each selected day adds its localized short name and a comma, in
                // Sunday-to-Saturday order, and the trailing comma is trimmed. Example: DaysOfWeek
                // "2,4" yields the Monday and Wednesday names joined by one comma; no selected day
                // yields an empty list.
                StringBuilder days = new StringBuilder();
                days.Append(this.Sunday ? localize.LocalizeString(@"IDS_SUN", this.BrowserLocale) + "," : string.Empty);
                days.Append(this.Monday ? localize.LocalizeString(@"IDS_MON", this.BrowserLocale) + "," : string.Empty);
                days.Append(this.Tuesday ? localize.LocalizeString(@"IDS_TUE", this.BrowserLocale) + "," : string.Empty);
                days.Append(this.Wednesday ? localize.LocalizeString(@"IDS_WED", this.BrowserLocale) + "," : string.Empty);
                days.Append(this.Thursday ? localize.LocalizeString(@"IDS_THU", this.BrowserLocale) + "," : string.Empty);
                days.Append(this.Friday ? localize.LocalizeString(@"IDS_FRI", this.BrowserLocale) + "," : string.Empty);
                days.Append(this.Saturday ? localize.LocalizeString(@"IDS_SAT", this.BrowserLocale) + "," : string.Empty);

                return string.Format(localize.LocalizeString(@"IDS_FMT_ONCE_SCHEDULE", this.BrowserLocale), days.ToString().TrimEnd(new char[] { ',' }), this.TimeDisplay);
            }
        }

        /// <summary>
        /// GetHashCode of an enum gives the hash of its underlying value, which for an int-based
        /// enum is the number itself. These getters therefore expose the schedule types' numbers as
        /// integers.
        /// </summary>
        public int ScheduleOnceDailyValue { get { return ScheduleType.OnceDaily.GetHashCode(); } }
        public int SchedulePeriodicValue { get { return ScheduleType.Periodic.GetHashCode(); } }
        public int ScheduleAdvancedValue { get { return ScheduleType.Advanced.GetHashCode(); } }

        public bool OnceDailySchedule { get { return ScheduleType.OnceDaily == this.TaskScheduleType; } }

        public bool PeriodicSchedule { get { return ScheduleType.Periodic == this.TaskScheduleType; } }

        public bool AdvancedSchedule { get { return ScheduleType.Advanced == this.TaskScheduleType; } }

        /// <summary>
        /// Gets or sets Days of Month
        /// </summary>
        public string DaysOfMonth { get; set; }

        /// <summary>
        /// Gets or sets the day(s) of the week to run
        /// </summary>
        public string DaysOfWeek { get; set; }

        /// <summary>
        /// Gets or sets the hour(s) of the day to run
        /// </summary>
        public string Hours { get; set; }

        /// <summary>
        /// Gets or sets the minute(s) of the hour to run
        /// </summary>
        public string Minutes { get; set; }

        /// <summary>
        /// Gets or sets months.
        /// </summary>
        public string Months { get; set; }

        /// <summary>
        /// Names match in any case, as IsValidWeekDay accepts them. Day 1 is Sunday.
        /// </summary>
        public bool Sunday { get { return this.ParsedDaysOfWeek.Contains("1") || this.ParsedDaysOfWeek.Contains("Sun"); } }

        public bool Monday { get { return this.ParsedDaysOfWeek.Contains("2") || this.ParsedDaysOfWeek.Contains("Mon"); } }

        public bool Tuesday { get { return this.ParsedDaysOfWeek.Contains("3") || this.ParsedDaysOfWeek.Contains("Tue"); } }

        public bool Wednesday { get { return this.ParsedDaysOfWeek.Contains("4") || this.ParsedDaysOfWeek.Contains("Wed"); } }

        public bool Thursday { get { return this.ParsedDaysOfWeek.Contains("5") || this.ParsedDaysOfWeek.Contains("Thu"); } }

        public bool Friday { get { return this.ParsedDaysOfWeek.Contains("6") || this.ParsedDaysOfWeek.Contains("Fri"); } }

        public bool Saturday { get { return this.ParsedDaysOfWeek.Contains("7") || this.ParsedDaysOfWeek.Contains("Sat"); } }

        /// <summary>
        /// Gets the time of day value
        /// </summary>
        public string TimeOfDay
        {
            get
            {
                // Uses only the first entry of Hours and of Minutes and pads each to two digits.
                // Example: Hours "9,21" and Minutes "5" give "09:05". A non-numeric first entry
                // throws FormatException.
                if (!string.IsNullOrEmpty(this.Hours.Trim()) && !string.IsNullOrEmpty(this.Minutes.Trim()))
                {
                    string hour = int.Parse(this.Hours.Split(new char[] { ',' })[0]) >= 10 ? this.Hours.Split(new char[] { ',' })[0] : "0" + this.Hours.Split(new char[] { ',' })[0];
                    string tod = hour + ":" + (Int32.Parse(this.Minutes.Split(new char[] { ',' })[0]) < 10 ? "0" + int.Parse(this.Minutes.Split(new char[] { ',' })[0]).ToString() : this.Minutes.Split(new char[] { ',' })[0]);
                    return tod;
                }

                return "00:00:";
            }
        }

        public string TimeDisplay
        {
            get
            {
                try
                {
                    // For a locale other than en-US, the time is parsed and formatted with that
                    // culture's short time pattern; en-US uses the standard "t" format of the
                    // current culture. A null or unknown locale, or a time that won't parse, ends
                    // in the catch and shows the raw TimeOfDay text.
                    if (!this.BrowserLocale.Equals("en-US"))
                    {
                        DateTime fullForm = DateTime.Parse(this.TimeOfDay);
                        return fullForm.ToString(new System.Globalization.CultureInfo(this.BrowserLocale).DateTimeFormat.ShortTimePattern);
                    }

                    return DateTime.Parse(this.TimeOfDay).ToString("t");
                }
                catch (Exception)
                {
                    return this.TimeOfDay;
                }
            }
        }

        public int? RepeatInterval
        {
            get
            {
                // Takes the gap between the first two hours the set enumerates and then stops;
                // fewer than two hours gives null. Example: Hours "0,6,12,18" gives 6.
                int? repeatInterval = null;

                int previous = -1;

                if (this.ParsedHours.Count > 1)
                {
                    foreach (int value in this.ParsedHours)
                    {
                        if (previous == -1)
                        {
                            previous = value;
                        }
                        else
                        {
                            repeatInterval = value - previous;
                            break;
                        }
                    }
                }

                return repeatInterval;
            }
        }

        public int? RepeatCount
        {
            get
            {
                // A repeat count exists only when weekdays, days of month and months are all
                // blank. It is the number of distinct hours, so "6,6,12" counts 2, and no hours
                // gives null.
                if (string.IsNullOrEmpty(this.DaysOfWeek.Trim()) && string.IsNullOrEmpty(this.DaysOfMonth.Trim()) && string.IsNullOrEmpty(this.Months.Trim()))
                {
                    return this.ParsedHours.Count == 0 ? null as int? : this.ParsedHours.Count;
                }

                return null;
            }
        }

        public int MaxRepeatCount
        {
            get
            {
                // 24 is divided by the interval in integer arithmetic before the cast, so
                // Math.Round sees a whole number. Example: interval 6 gives 4, interval 5 also
                // gives 4, and an interval above 24 gives 0, which falls back to 1.
                if (!this.RepeatInterval.HasValue)
                {
                    return 1;
                }
                else if ((int)Math.Round((double)(24 / this.RepeatInterval.GetValueOrDefault())) != 0)
                {
                    return (int)Math.Round((double)(24 / this.RepeatInterval.GetValueOrDefault()));
                }
                else
                {
                    return 1;
                }
            }
        }

        /// <summary>
        /// Resets only the parse caches, not the cached schedule type. Call it after changing the
        /// string fields so that the weekday flags and repeat getters reparse them.
        /// </summary>
        public void ClearParsedValues()
        {
            this._months = null;
            this._days = null;
            this._weekdays = null;
            this._hours = null;
        }

        /// <summary>
        /// Computes the schedule type from the days, months, hours and minutes
        /// </summary>
        /// <returns>schedule type</returns>
        private ScheduleType ComputeScheduleType()
        {
            // The tests below call Trim on each field they reach, so those fields must be
            // non-null.
            ScheduleType scheduleType = ScheduleType.Advanced;

            // Once daily needs weekdays, no days of month or months, and exactly one hour and one
            // minute, with no comma in either. Example: weekdays "2,4", hour "9", minute "30".
            if (!string.IsNullOrEmpty(this.DaysOfWeek.Trim()) && this.DaysOfWeek.Length >= 1 && string.IsNullOrEmpty(this.DaysOfMonth.Trim()) && string.IsNullOrEmpty(this.Months.Trim()) && !string.IsNullOrEmpty(this.Hours.Trim()) && (this.Hours.IndexOf(",") == -1) && !string.IsNullOrEmpty(this.Minutes.Trim()) && (this.Minutes.IndexOf(",") == -1))
            {
                scheduleType = ScheduleType.OnceDaily;
            }
            else if ((string.IsNullOrEmpty(this.DaysOfWeek.Trim()) && string.IsNullOrEmpty(this.DaysOfMonth.Trim()) && string.IsNullOrEmpty(this.Months.Trim()) && !string.IsNullOrEmpty(this.Hours.Trim()) && (this.Hours.IndexOf(",") != -1) && !string.IsNullOrEmpty(this.Minutes.Trim()) && (this.Minutes.IndexOf(",") == -1)))
            {
                // Periodic needs no weekdays, days of month or months, several hours and a single
                // minute. Anything else, such as several minutes or any month, is advanced.
                // Example: hours "0,6,12,18" with minute "0".
                scheduleType = ScheduleType.Periodic;
            }
            else
            {
                scheduleType = ScheduleType.Advanced;
            }

            return scheduleType;
        }

        #region Useful Properties

        private HashSet<string> ParsedMonths
        {
            get
            {
                if (this._months == null)
                {
                    this._months = new HashSet<string>();

                    // Entries are stored untrimmed and case-sensitive; a blank field gives an
                    // empty set.
                    if (!string.IsNullOrEmpty(this.Months.Trim()))
                    {
                        foreach (string month in this.Months.Split(new char[] { ',' }))
                        {
                            this._months.Add(month);
                        }
                    }
                }

                return this._months;
            }
        }

        private HashSet<string> ParsedDays
        {
            get
            {
                if (this._days == null)
                {
                    // Each entry goes through int.Parse, so a non-numeric entry throws
                    // FormatException and "05" becomes 5. The getter returns a fresh string set on
                    // each read, which holds "5" for that example.
                    this._days = new HashSet<int>();

                    if (!string.IsNullOrEmpty(this.DaysOfMonth.Trim()))
                    {
                        foreach (string day in this.DaysOfMonth.Split(new char[] { ',' }))
                        {
                            this._days.Add(int.Parse(day));
                        }
                    }
                }

                return new HashSet<string>(this._days.Select(d => d.ToString()));
            }
        }

        private HashSet<string> ParsedDaysOfWeek
        {
            get
            {
                if (this._weekdays == null)
                {
                    // Entries are not trimmed, so in "1, 2" the second entry is " 2" and no
                    // weekday getter matches it.
                    this._weekdays = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                    if (!string.IsNullOrEmpty(this.DaysOfWeek.Trim()))
                    {
                        foreach (string day in this.DaysOfWeek.Split(new char[] { ',' }))
                        {
                            this._weekdays.Add(day);
                        }
                    }
                }

                return this._weekdays;
            }
        }

        private HashSet<int> ParsedHours
        {
            get
            {
                if (this._hours == null)
                {
                    this._hours = new HashSet<int>();

                    if (!string.IsNullOrEmpty(this.Hours.Trim()))
                    {
                        foreach (string hour in this.Hours.Split(new char[] { ',' }))
                        {
                            // int.Parse accepts surrounding spaces but throws FormatException on
                            // non-numeric text. Duplicate hours collapse into one entry.
                            this._hours.Add(int.Parse(hour));
                        }
                    }
                }

                return this._hours;
            }
        }

        #endregion Useful Properties

        #region Validation methods

        /// <summary>
        /// Indicates if specified list of weekdays is valid or not
        /// </summary>
        /// <param name="weekDays">string of week days</param>
        /// <param name="err">string error containing incorrect week day</param>
        /// <returns>returns bool value</returns>
        public bool IsValidWeekDay(string weekDays, out string err)
        {
            err = string.Empty;
            // Entries are lowered but not trimmed, so " mon" fails. An empty input splits into one
            // empty entry and fails with an empty err. Example: "1,Mon,x" returns false with err
            // "x".
            foreach (string day in weekDays.Split(new char[] { ',' }))
            {
                if (!this._weekDaysList.Contains(day.ToLower()))
                {
                    err = day;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Indicates if specified list of months is valid or not
        /// </summary>
        /// <param name="months">string of months</param>
        /// <param name="err">string error containing incorrect month</param>
        /// <returns>bool value</returns>
        public bool IsValidMonth(string months, out string err)
        {
            err = string.Empty;
            // Checks entries left to right and reports only the first bad one. Example:
            // "jan,13,feb" returns false with err "13".
            foreach (string value in months.Split(new char[] { ',' }))
            {
                if (!this._monthsList.Contains(value.ToLower()))
                {
                    err = value;
                    return false;
                }
            }

            return true;
        }

        #endregion Validation methods
    }
}
