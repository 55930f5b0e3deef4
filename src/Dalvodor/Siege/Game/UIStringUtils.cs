/*
 * Formats time spans as localized countdown text and elapsed times as localized "ago" text. It
 * picks a translation key from the largest unit that applies and passes the numbers through
 * string.Format.
 */
using I2.Loc;
using System;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class UIStringUtils : MonoBehaviour
    {
        private const int SECOND = 1;
        private const int MINUTE = 60;
        private const int HOUR = 3600;
        private const int DAY = 86400;
        private const int MONTH = 2592000;

        /// <summary>
        /// Shows the largest unit that is at least one, plus the next smaller unit unless
        /// displayDualValues is false, or that unit is zero and displayZeroValues is false.
        /// Example: 1 day 0 hours with the defaults gives CountdownDays with 1, while 1 day 5 hours
        /// gives CountdownDaysHours with 1 and 5.
        /// </summary>
        public static string TimeStringForSeconds(TimeSpan timeSpan, bool displayZeroValues = false, bool displayDualValues = true)
        {
            int days = timeSpan.Days;
            int hours = timeSpan.Hours;
            int minutes = timeSpan.Minutes;
            int seconds = timeSpan.Seconds;

            string str = string.Empty;

            // Negative spans return a fixed placeholder instead of a countdown.
            if (timeSpan.TotalSeconds < 0.0)
                return "--";

            if (timeSpan.TotalDays >= 1.0)
            {
                if ((hours == 0 && !displayZeroValues) || !displayDualValues)
                    str = string.Format(ScriptLocalization.Get("CountdownDays"), (days));
                else
                    str = string.Format(ScriptLocalization.Get("CountdownDaysHours"), days, hours);
            }
            else if (timeSpan.TotalHours >= 1.0)
            {
                if ((minutes == 0 && !displayZeroValues) || !displayDualValues)
                    str = string.Format(ScriptLocalization.Get("CountdownHours"), hours);
                else
                    str = string.Format(ScriptLocalization.Get("CountdownHoursMinutes"), hours, minutes);
            }
            else if (timeSpan.TotalMinutes >= 1.0)
            {
                if ((seconds == 0 && !displayZeroValues) || !displayDualValues)
                    str = string.Format(ScriptLocalization.Get("countdownMinutes"), minutes);
                else
                    str = string.Format(ScriptLocalization.Get("CountdownMinutesSeconds"), minutes, seconds);
            }
            else
            {
                // Under a minute, only seconds are shown, whatever the flags.
                str = string.Format(ScriptLocalization.Get("CountdownSeconds"), seconds);
            }
            return str;
        }

        /// <summary>
        /// Measures back from GameMaster's client UTC time and returns empty when there is no
        /// GameMaster or when myTime lies in the future.
        /// </summary>
        public static string TimeAgo(DateTime myTime)
        {
            if (GameMaster.instance == null)
                return string.Empty;

            var diffInSeconds = GameMaster.instance.ClientTimeUTC() - myTime;
            if (diffInSeconds.TotalSeconds < 0)
                return string.Empty;

            double temporaryTimeInSeconds = Math.Abs(diffInSeconds.TotalSeconds);

            if (temporaryTimeInSeconds < 60)
                return string.Format(ScriptLocalization.Get("SecondsAgo"), diffInSeconds.Seconds);
            if (temporaryTimeInSeconds < 120)
                return string.Format(ScriptLocalization.Get("MinutesAgo"), 1);
            if (temporaryTimeInSeconds < 3600)
                return string.Format(ScriptLocalization.Get("MinutesSecondsAgo"), diffInSeconds.Minutes, diffInSeconds.Seconds);
            // Below two days the hours are total hours, so 30 hours reads as 30 hours rather than
            // 1 day 6 hours.
            if (temporaryTimeInSeconds < 172800)
                return string.Format(ScriptLocalization.Get("HoursMinutesAgo"), (int)diffInSeconds.TotalHours, diffInSeconds.Minutes);
            if (temporaryTimeInSeconds < 2592000)
                return string.Format(ScriptLocalization.Get("DaysAgo"), diffInSeconds.Days);

            // From thirty days on, whole days are divided by thirty and floored: 45 days gives 1
            // and the singular text, and 75 days gives 2.
            var inMonths = Convert.ToInt32(Math.Floor(diffInSeconds.Days / 30.0));
            return inMonths <= 1 ? ScriptLocalization.Get("MonthAgo") : string.Format(ScriptLocalization.Get("MonthsAgo"), inMonths);
        }
    }
}
