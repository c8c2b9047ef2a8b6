/*
 * Parses date strings with a fallback value instead of throwing.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text.Json;
using System.Threading;
using static System.Net.Mime.MediaTypeNames;

namespace TerminalManagementsystem
{
    public static class Extensions
    {
        public static DateTime ToDate(this string dateTimeStr, params string[] dateFmt)
        {
            if (dateFmt == null || dateFmt.Length == 0)
            {
                var dateTimeFormat = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat;
                dateFmt = dateTimeFormat.GetAllDateTimePatterns();
            }
            // Patterns come from the current culture but parsing uses the invariant culture. Text
            // that matches no pattern yields DateTime.Now plus five years.
            DateTime parseDate = System.DateTime.TryParseExact(dateTimeStr, dateFmt, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AllowWhiteSpaces, out DateTime result) ? result : DateTime.Now.AddYears(5);
            return parseDate;
        }
    }
}
