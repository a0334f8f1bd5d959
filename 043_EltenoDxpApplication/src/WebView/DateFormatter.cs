using System;
using System.Globalization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.WebView
{
    /// <summary>
    /// Provides methods for parsing and formatting dates in the data panel.
    /// </summary>
    internal static class DateFormatter
    {
        /// <summary>
        /// Formats a UTC date in milliseconds since the epoch.
        /// </summary>
        /// <param name="ms">The number of milliseconds since 1970-01-01T00:00:00Z.</param>
        /// <returns>The date and time formatted as a string.</returns>
        public static string FormatDate(double ms)
        {
            var formatter = CreateLocalizedUtcFormatter();
            // The DateTime has Unspecified kind. For example, ms = 86400000 gives 1970-01-02
            // 00:00.
            return formatter.Format(new DateTime(1970, 1, 1).AddMilliseconds(ms));
        }

        /// <summary>
        /// Parses a JSON date.
        /// </summary>
        /// <param name="json">A JSON object holding a date and an optional format.</param>
        /// <param name="result">The parsed date, or the current UTC time when parsing fails.</param>
        /// <returns><c>true</c> if the date could be parsed; otherwise <c>false</c>.</returns>
        public static bool TryParseJson(string json, out DateTime result)
        {
            // The optional "format" key overrides the localized format, and the "date" key holds
            // the text to parse.
            if (JsonBundle.TryDeserialize(json, out var jsonBundle))
            {
                var formatter = CreateLocalizedUtcFormatter();
                var format = jsonBundle.GetString("format");
                if (!string.IsNullOrEmpty(format))
                {
                    formatter.FormatString = format;
                }

                if (formatter.TryParse(jsonBundle.GetString("date"), out var date))
                {
                    result = (DateTime)date;
                    return true;
                }
            }

            // When parsing fails, result is set to the current UTC time, not to default(DateTime).
            result = DateTime.UtcNow;
            return false;
        }

        private static DateTimeFormatter CreateLocalizedUtcFormatter()
        {
            var formatter = (DateTimeFormatter)DataType.DateTime.CreateLocalizedFormatter();
            // Text with no zone is read as UTC, and the parsed value is converted to UTC.
            formatter.DateTimeStyles |= DateTimeStyles.AssumeUniversal;
            formatter.DateTimeStyles |= DateTimeStyles.AdjustToUniversal;
            return formatter;
        }
    }
}
