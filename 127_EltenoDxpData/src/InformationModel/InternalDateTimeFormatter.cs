using System;
using System.Globalization;

using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.InformationModel
{
    /// <summary>
    /// Datetime formatter for internal use
    /// </summary>
    [DoNotUseOutsideAssembly]
    [NotPersisted]
    internal sealed class InternalDateTimeFormatter : DataFormatterBase
    {
        /// <summary>
        /// Internal so that only this assembly can create instances.
        /// </summary>
        internal  InternalDateTimeFormatter()
            : base()
        {
            // Just exist so that we get the right accessibility
        }

        /// <summary>
        /// Format the DateTime into an internal representation
        /// </summary>
        /// <param name="o">the DateTime</param>
        /// <returns>a string matching yyyy-MM-dd HH:mm:ss[.fff]</returns>
        public override string Format(object o)
        {
            var date = System.Convert.ToDateTime(o, CultureInfo.InvariantCulture);
            // Milliseconds are written only when non-zero. Example: 2020-01-02 03:04:05.120 gives
            // "2020-01-02 03:04:05.120", while a value with zero milliseconds gives "2020-01-02
            // 03:04:05". Ticks below one millisecond are dropped.
            var formatString = date.Millisecond > 0 ? "yyyy\\-MM\\-dd HH\\:mm\\:ss\\.fff" : "yyyy\\-MM\\-dd HH\\:mm\\:ss";
            return date.ToString(formatString, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses an internal representation matching yyyy-MM-dd HH:mm:ss[.fff] into a DateTime.
        /// </summary>
        /// <param name="s">string to parse</param>
        /// <returns>a DateTime object</returns>
        public override object Parse(string s)
        {
            // A dot selects the millisecond form, which needs exactly three digits. ParseExact
            // throws FormatException for any other layout.
            var formatString = s.IndexOf(".", StringComparison.Ordinal) < 0 ? "yyyy\\-MM\\-dd HH\\:mm\\:ss" : "yyyy\\-MM\\-dd HH\\:mm\\:ss\\.fff";
            return DateTime.ParseExact(s, formatString, CultureInfo.InvariantCulture);
        }
    }
}
