using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Elteno.Dxp.Data.Adapters.OData
{
    /// <summary>
    /// Reads the date form of the OData JSON format, "/Date(milliseconds since 1970)/", with an
    /// optional "+hhmm" or "-hhmm" offset that the value is already in.
    /// </summary>
    internal static class JsonDateParser
    {
        private static readonly Regex DatePattern = new Regex(@"^\\?/Date\((-?\d+)([+-]\d{4})?\)\\?/$", RegexOptions.CultureInvariant);

        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Reads <paramref name="value"/> as an OData JSON date.
        /// </summary>
        /// <param name="value">The text of the value.</param>
        /// <param name="result">The date and time, in UTC when the value has no offset.</param>
        /// <returns>True when the value is in the OData JSON date form.</returns>
        public static bool TryParse(string value, out DateTime result)
        {
            result = default(DateTime);
            if (value == null)
            {
                return false;
            }

            Match match = DatePattern.Match(value.Trim());
            if (!match.Success
                || !long.TryParse(match.Groups[1].Value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long milliseconds))
            {
                return false;
            }

            try
            {
                result = Epoch.AddMilliseconds(milliseconds);
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }

            if (match.Groups[2].Success)
            {
                // The offset tells the zone that the milliseconds count in; the value is kept as
                // local time of that zone.
                result = DateTime.SpecifyKind(result, DateTimeKind.Unspecified);
            }

            return true;
        }
    }
}
