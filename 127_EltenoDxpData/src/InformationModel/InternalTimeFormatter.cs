using System;
using System.Globalization;

using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.InformationModel
{
    /// <summary>
    /// Time formatter for internal use
    /// </summary>
    [DoNotUseOutsideAssembly]
    [NotPersisted]
    internal  sealed class InternalTimeFormatter : DataFormatterBase
    {
        /// <summary>
        /// Ticks of the OLE automation base date, 1899-12-30, which parsed times are placed on.
        /// </summary>
        private static readonly long timeOffset = new DateTime(1899, 12, 30, 0, 0, 0, 0, DateTimeKind.Utc).Ticks;

        internal  InternalTimeFormatter()
            : base()
        {
            // Just exist so that we get the right accessibility
        }
        /// <summary>
        /// Formats the time into an internal representation
        /// </summary>
        /// <param name="o">the DateTime</param>
        /// <returns>a string matching HH:mm:ss[.fff]</returns>
        public override string Format(object o)
        {
            // Only the time of day is written; the date part of the value is ignored.
            var date = System.Convert.ToDateTime(o, CultureInfo.InvariantCulture);
            var formatString = date.Millisecond > 0 ? "HH\\:mm\\:ss\\.fff" : "HH\\:mm\\:ss";
            return date.ToString(formatString, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses the string and converts it into a DateTime on the OLE automation base date.
        /// </summary>
        /// <param name="s">string to parse</param>
        /// <returns>a DateTime object</returns>
        public override object Parse(string s)
        {
            // NoCurrentDateDefault makes the parsed time land on 0001-01-01, so its ticks are the
            // time of day alone. Adding the offset moves it to the base date, so "13:30:00"
            // becomes 1899-12-30 13:30:00.
            var formatString = s.IndexOf(".", StringComparison.Ordinal) < 0 ? "HH\\:mm\\:ss" : "HH\\:mm\\:ss\\.fff";
            return new DateTime(DateTime.ParseExact(s, formatString, CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault).Ticks + timeOffset);
        }
    }
}
