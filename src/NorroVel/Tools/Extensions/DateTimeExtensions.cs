using System;
using System.Globalization;

namespace NorroVel.Tools.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Seconds since 1970-01-01 UTC, returned in local time.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(this long unixTimeStamp)
        {
            return DateTime.UnixEpoch.AddSeconds(unixTimeStamp).ToLocalTime();
        }

        /// <summary>
        /// Midnight of the week's first day, as the current culture counts weeks (Sunday for the
        /// invariant culture, Monday for ru-RU).
        /// </summary>
        public static DateTime FirstDayOfWeek(this DateTime dateTime)
        {
            DayOfWeek firstDay = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            int daysSinceFirstDay = ((int)dateTime.DayOfWeek - (int)firstDay + 7) % 7;

            return dateTime.Date.AddDays(-daysSinceFirstDay);
        }
    }
}
