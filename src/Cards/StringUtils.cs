/*
 * String helpers for time display, for reading a date out of JSON text, and for stripping quotes
 * from CSV fields.
 */
using System;
using System.Text.RegularExpressions;

namespace Cards
{
    public static class StringUtils
    {
        /// <summary>
        /// Hours are not padded and fractions are dropped, so 3725.9 seconds gives "1:02:05".
        /// </summary>
        public static string GetTimeText(double seconds)
        {
            int h = (int)seconds / 3600;
            int m = (int)seconds % 3600 / 60;
            int s = (int)seconds % 60;
            return string.Format("{0}:{1}:{2}", h, m > 9 ? m.ToString() : "0" + m.ToString(), s > 9 ? s.ToString() : "0" + s.ToString());
        }

        /// <summary>
        /// Shows the two largest units, so 1 day 5 hours 30 minutes gives "1d 5h"; a negative span
        /// falls through to the seconds form.
        /// </summary>
        public static string GetTimeText(TimeSpan timeSpan)
        {
            if (timeSpan.Days > 0)
            {
                return string.Format("{0}d {1}h", timeSpan.Days, timeSpan.Hours);
            }
            if (timeSpan.Hours > 0)
            {
                return string.Format("{0}h {1}m", timeSpan.Hours, timeSpan.Minutes);
            }
            if (timeSpan.Minutes > 0)
            {
                return string.Format("{0}m {1}s", timeSpan.Minutes, timeSpan.Seconds);
            }
            else
            {
                return string.Format("{0}s", timeSpan.Seconds);
            }
        }

        /// <summary>
        /// The date comes from separate Day, Month and Year fields, and the time from the "dt"
        /// field after its 'T'. Any field that fails to match or parse returns the local
        /// DateTime.Now.
        /// </summary>
        public static DateTime DecerializeJSTime(string time)
        {
            int year = 0;
            int month = 0;
            int day = 0;
            if (!(int.TryParse(Regex.Match(time, "\"Day\":(\\d+)").Groups[1].Value, out day) &&
                int.TryParse(Regex.Match(time, "\"Month\":(\\d+)").Groups[1].Value, out month) &&
                int.TryParse(Regex.Match(time, "\"Year\":(\\d+)").Groups[1].Value, out year)))
            {
                return DateTime.Now;
            }
            string timeString = Regex.Match(time, "\"dt\":\".+T(.+)\\.").Groups[1].Value;
            if (Regex.IsMatch(timeString, "\\d+:\\d+\\d+"))
            {
                string[] parts = timeString.Split(':');
                int hour = 0;
                int minutes = 0;
                int seconds = 0;
                if (parts.Length > 2 &&
                int.TryParse(parts[0], out hour) &&
                int.TryParse(parts[1], out minutes) &&
                int.TryParse(parts[2], out seconds))
                {
                    // Out-of-range values make the constructor throw instead of falling back.
                    return new DateTime(year, month, day, hour, minutes, seconds);
                }
                else
                {
                    return DateTime.Now;
                }
            }
            else
            {
                return DateTime.Now;
            }
        }

        public static string RemoveQuotesFromCsvString(string csvString)
        {
            string[] parts = csvString.Split(',');
            for (int i = 0; i < parts.Length; i++)
            {
                // Removes one pair of surrounding quotes per field, and leaves a field of exactly
                // two quotes as it is.
                if (parts[i].StartsWith("\"") && parts[i].EndsWith("\"") && parts[i].Length > 2)
                {
                    parts[i] = parts[i].Substring(1, parts[i].Length - 2);
                }
            }
            return string.Join(",", parts);
        }
    }
}
