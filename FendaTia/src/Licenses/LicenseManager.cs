using System;
using System.Globalization;

namespace FendaTia.Licenses
{
    public class LicenseManager
    {
        /// <summary>
        /// The cloud sends its times in UTC as "yyyy-MM-dd HH:mm[:ss]"; the result is the same
        /// moment in local time as "yyyy-MM-dd HH:mm", the form JSONLicense parses. Text in
        /// another form is returned as it came.
        /// </summary>
        public static string convertToLocalTime(string utcTime)
        {
            DateTime utc;
            if (!DateTime.TryParseExact(utcTime, new string[] { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm" }, CultureInfo.InvariantCulture,
                                        DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out utc))
            {
                return utcTime;
            }
            return utc.ToLocalTime().ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
        }
    }
}
