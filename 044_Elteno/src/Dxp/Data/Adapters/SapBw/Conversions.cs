using System;
using System.Globalization;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
    /// <summary>
    /// Converts SAP BW data.
    /// </summary>
    internal static class Conversions
    {
        /// <summary>
        /// Attempt conversion of date string where different formats are tested.
        /// </summary>
        /// <param name="dateString">String containing a date.</param>
        /// <param name="result">The resulting date or minimum date/time if failed.</param>
        /// <param name="matchedFormat">The date format string that made conversion possible.</param>
        /// <returns>Whether the conversion succeeded.</returns>
        internal static bool TryConvertDate(string dateString, out DateTime result, out string matchedFormat)
        {
            // Date formats. The order is important since matching must be performed in the correct order.
            string[] dateFormats = { "dd.MM.yyyy", "dd/MM/yyyy", "dd-MM-yyyy", "yyyy.MM.dd", "yyyy/MM/dd", "yyyy-MM-dd" };
            // The first layout that matches wins, so "01.02.2020" is read as day 1, month 2.
            foreach (string dateFormat in dateFormats)
            {
                // Separators and digits must match exactly; parsing uses the invariant culture.
                if (DateTime.TryParseExact(dateString, dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                {
                    matchedFormat = dateFormat;
                    return true;
                }
            }
            result = DateTime.MinValue;
            matchedFormat = string.Empty;
            return false;
        }
    }
}
