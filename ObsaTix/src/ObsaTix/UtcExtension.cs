/*
 * Converts between Unix-epoch seconds and local time, formatting seconds as a local "dd.MM.yyyy
 * HH:mm:ss" string and turning a DateTime back into seconds.
 */
using System;

namespace ObsaTix
{
    public static class UtcExtension
    {
        public static string UtcToLocalDateString(this long utc)
        {
            DateTimeOffset serverTime = DateTimeOffset.FromUnixTimeSeconds(utc);
            return $"{serverTime.ToLocalTime():dd.MM.yyyy HH:mm:ss}";
        }

        public static string UtcToLocalDateString(this int utc) => ((long)utc).UtcToLocalDateString();

        /// <summary>
        /// Utc-kind values keep a zero offset, and Local or Unspecified ones take the machine's
        /// local offset, before seconds are counted.
        /// </summary>
        public static long ToTimestamp(this DateTime dateTime) => new DateTimeOffset(dateTime).ToUnixTimeSeconds();
    }
}
