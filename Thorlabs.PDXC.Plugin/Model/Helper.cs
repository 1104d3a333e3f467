/*
 * Gives the milliseconds from the 1970 epoch, taken in local time, to a DateTime.
 */
using System;

namespace Thorlabs.PDXC.Plugin.Model
{
    public static class Helper
    {
        public static long ConvertDateTimeToLong(DateTime dt)
        {
            DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            TimeSpan ts = dt.Subtract(startTime);
            long result = ts.Ticks;
            // Cutting four digits divides the ticks by 10,000: 123456789 ticks gives 12345 ms.
            result = long.Parse(result.ToString().Substring(0, result.ToString().Length - 4));
            return result;
        }
    }
}
