/*
 * Turns date strings written in the /Date(milliseconds) style into UTC DateTime values.
 */
using System.Text.RegularExpressions;

namespace MktProApi.Lib
{
    public static class DataHelper
    {
        public static DateTime ParseCustomDate(string value)
        {
            // Only the digits right after "/Date(" are captured, so "/Date(1000+0530)/" gives 1000
            // ms and the offset is ignored. Text without the pattern throws.
            var match = Regex.Match(value, @"\/Date\((\d+)");
            if (!match.Success)
                throw new FormatException("Invalid date format");

            long ms = long.Parse(match.Groups[1].Value);
            return DateTimeOffset.FromUnixTimeMilliseconds(ms).UtcDateTime;
        }
    }
}
