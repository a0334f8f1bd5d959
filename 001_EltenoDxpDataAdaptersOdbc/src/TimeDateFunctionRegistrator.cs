/*
 * Registers SQL date and time functions with an ODBC method registrar, but only those whose flag
 * is set in the TimeDateFunctions value supplied at construction. The public RegisterMethods opens
 * one date-and-time section in the column category, bound to the chosen call formatter. It hands
 * that section to a static helper that adds each enabled function in turn. Every function is added
 * under the same string as key and name, with a description built from a shared resource format
 * string, followed by one or more typed overloads. EXTRACT is split into six methods, one per
 * field, each carrying its own formatter that writes the field into the call.
 */
using System.Globalization;
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Odbc;
using Elteno.Dxp.Data.Access.Odbc.Info;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Odbc.Properties;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    internal class TimeDateFunctionRegistrator : IOdbcMethodRegistrator
    {
        /// <summary>
        /// Set of enabled functions. Only flags present here lead to registrations, so a value with
        /// no flags set registers nothing, although the section is still requested from the
        /// registrar.
        /// </summary>
        private readonly TimeDateFunctions timeDateFunctions;
        private readonly IFunctionCallFormatter formatter;

        public TimeDateFunctionRegistrator(TimeDateFunctions timeDateFunctions, IFunctionCallFormatter formatter)
        {
            this.timeDateFunctions = timeDateFunctions;
            // A null formatter falls back to a new default ODBC call formatter, so the section
            // always receives one. The EXTRACT methods still pass their own formatter per method.
            this.formatter = formatter ?? new FunctionCallFormatter.OdbcFunctionCallFormatter();
        }

        /// <summary>
        /// Requests the date-and-time section for column methods, using this instance's formatter.
        /// It then passes that section, with the stored flags, to the static overload that adds the
        /// functions.
        /// </summary>
        public void RegisterMethods(OdbcDataAdapterMethodRegistrar registrar)
        {
            RegisterMethods(
                this.timeDateFunctions,
                registrar.Section(
                    DataAdapterMethodSections.DateAndTimeFunctions,
                    DataAdapterMethodCategory.Column,
                    this.formatter));
        }

        /// <summary>
        /// Fills the resource description template with the function key using the invariant
        /// culture, so the text does not depend on the current thread's culture settings.
        /// </summary>
        private static string FormatInvariant(string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>
        /// Each flag is checked independently with HasFlag, so any combination works. Functions are
        /// always added in the order of these blocks, whatever order the flags were combined in.
        /// </summary>
        private static void RegisterMethods(TimeDateFunctions functions, OdbcDataAdapterMethodRegistrar.FunctionSectionRegistrar section)
        {
            if (functions.HasFlag(TimeDateFunctions.CurrentDate))
            {
                section.Method(
                    "CURRENT_DATE",
                    "CURRENT_DATE",
                    FormatInvariant(Resources.OdbcSqlFunctionDescription, "CURRENT_DATE"))
                    .Overload(DataValueType.Date);
            }

            // CURRENT_TIME gets a second overload that adds an Int to the plain Time one.
            // CURRENT_TIMESTAMP below follows the same pattern with DateTime.
            if (functions.HasFlag(TimeDateFunctions.CurrentTime))
            {
                section.Method(
                    "CURRENT_TIME",
                    "CURRENT_TIME",
                    FormatInvariant(Resources.OdbcSqlFunctionDescription, "CURRENT_TIME"))
                    .Overload(DataValueType.Time)
                    .Overload(DataValueType.Time, DataValueType.Int);
            }

            if (functions.HasFlag(TimeDateFunctions.CurrentTimestamp))
            {
                section.Method(
                    "CURRENT_TIMESTAMP",
                    "CURRENT_TIMESTAMP",
                    FormatInvariant(Resources.OdbcSqlFunctionDescription, "CURRENT_TIMESTAMP"))
                    .Overload(DataValueType.DateTime)
                    .Overload(DataValueType.DateTime, DataValueType.Int);
            }

            if (functions.HasFlag(TimeDateFunctions.Curdate))
            {
                section.Method(
                    "CURDATE",
                    "CURDATE",
                    FormatInvariant(Resources.OdbcSqlFunctionDescription, "CURDATE"))
                    .Overload(DataValueType.Date);
            }

            if (functions.HasFlag(TimeDateFunctions.Curtime))
            {
                section.Method(
                    "CURTIME",
                    "CURTIME",
                    FormatInvariant(Resources.OdbcSqlFunctionDescription, "CURTIME"))
                    .Overload(DataValueType.Time);
            }

            // DAYNAME and the functions after it register overloads that share the first type and
            // differ in the second, here Date and DateTime.
            if (functions.HasFlag(TimeDateFunctions.Dayname))
            {
                section.Method(
                    "DAYNAME",
                    "DAYNAME",
                    FormatInvariant(Resources.OdbcSqlFunctionDescription, "DAYNAME"))
                    .Overload(DataValueType.String, DataValueType.Date)
                    .Overload(DataValueType.String, DataValueType.DateTime);
            }

            if (functions.HasFlag(TimeDateFunctions.DayOfMonth))
            {
                section.Method(
                    "DAYOFMONTH",
                    "DAYOFMONTH",
                    FormatInvariant(Resources.OdbcSqlFunctionDescription, "DAYOFMONTH"))
                    .Overload(DataValueType.Int, DataValueType.Date)
                    .Overload(DataValueType.Int, DataValueType.DateTime);
            }

            if (functions.HasFlag(TimeDateFunctions.DayOfWeek))
            {
                section.Method(
                    "DAYOFWEEK",
                    "DAYOFWEEK",
                    FormatInvariant(Resources.OdbcSqlFunctionDescription, "DAYOFWEEK"))
                    .Overload(DataValueType.Int, DataValueType.Date)
                    .Overload(DataValueType.Int, DataValueType.DateTime);
            }

            if (functions.HasFlag(TimeDateFunctions.DayOfYear))
            {
                section.Method(
                    "DAYOFYEAR",
                    "DAYOFYEAR",
                    FormatInvariant(Resources.OdbcSqlFunctionDescription, "DAYOFYEAR"))
                    .Overload(DataValueType.Int, DataValueType.Date)
                    .Overload(DataValueType.Int, DataValueType.DateTime);
            }

            // One flag registers six methods, EXTRACT_YEAR through EXTRACT_SECOND. Each gets two
            // overloads, one with DateTime and one with TimeSpan, plus a fresh
            // CustomFormatterExtract.
            if (functions.HasFlag(TimeDateFunctions.Extract))
            {
                var names = new[] { "YEAR", "MONTH", "DAY", "HOUR", "MINUTE", "SECOND" };

                foreach (var name in names)
                {
                    // The key must keep its underscore, because the nested formatter splits on it.
                    // The text before the underscore becomes the function name and the text after
                    // it becomes the field.
                    var key = $"EXTRACT_{name}";
                    section.Method(
                        key,
                        key,
                        FormatInvariant(Resources.OdbcSqlFunctionDescription, key),
                        new CustomFormatterExtract())
                        .Overload(DataValueType.Int, DataValueType.DateTime)
                        .Overload(DataValueType.Int, DataValueType.TimeSpan);
                }
            }

            // HOUR, MINUTE and SECOND pair DateTime with Time, while MONTH, QUARTER, WEEK and YEAR
            // pair DateTime with Date.
            if (functions.HasFlag(TimeDateFunctions.Hour))
            {
                section.Method(
                    "HOUR",
                    "HOUR",
                    FormatInvariant(Resources.OdbcSqlFunctionDescription, "HOUR"))
                    .Overload(DataValueType.Int, DataValueType.DateTime)
                    .Overload(DataValueType.Int, DataValueType.Time);
            }

            if (functions.HasFlag(TimeDateFunctions.Minute))
            {
                section.Method(
                    "MINUTE",
                    "MINUTE",
                    FormatInvariant(Resources.OdbcSqlFunctionDescription, "MINUTE"))
                    .Overload(DataValueType.Int, DataValueType.DateTime)
                    .Overload(DataValueType.Int, DataValueType.Time);
            }

            if (functions.HasFlag(TimeDateFunctions.Month))
            {
                section.Method(
                    "MONTH",
                    "MONTH",
                    FormatInvariant(Resources.OdbcSqlFunctionDescription, "MONTH"))
                    .Overload(DataValueType.Int, DataValueType.DateTime)
                    .Overload(DataValueType.Int, DataValueType.Date);
            }

            if (functions.HasFlag(TimeDateFunctions.Quarter))
            {
                section.Method(
                    "QUARTER",
                    "QUARTER",
                    FormatInvariant(Resources.OdbcSqlFunctionDescription, "QUARTER"))
                    .Overload(DataValueType.Int, DataValueType.DateTime)
                    .Overload(DataValueType.Int, DataValueType.Date);
            }

            if (functions.HasFlag(TimeDateFunctions.Second))
            {
                section.Method(
                    "SECOND",
                    "SECOND",
                    FormatInvariant(Resources.OdbcSqlFunctionDescription, "SECOND"))
                    .Overload(DataValueType.Int, DataValueType.DateTime)
                    .Overload(DataValueType.Int, DataValueType.Time);
            }

            if (functions.HasFlag(TimeDateFunctions.Week))
            {
                section.Method(
                    "WEEK",
                    "WEEK",
                    FormatInvariant(Resources.OdbcSqlFunctionDescription, "WEEK"))
                    .Overload(DataValueType.Int, DataValueType.DateTime)
                    .Overload(DataValueType.Int, DataValueType.Date);
            }

            if (functions.HasFlag(TimeDateFunctions.Year))
            {
                section.Method(
                    "YEAR",
                    "YEAR",
                    FormatInvariant(Resources.OdbcSqlFunctionDescription, "YEAR"))
                    .Overload(DataValueType.Int, DataValueType.DateTime)
                    .Overload(DataValueType.Int, DataValueType.Date);
            }
        }

        /// <summary>
        /// Formatter for the EXTRACT_ methods that derives both the written function name and the
        /// field keyword from the registered method name.
        /// </summary>
        private class CustomFormatterExtract : FunctionCallFormatter.OdbcFunctionCallFormatter
        {
            protected override void FormatName(SqlFunctionCall value, IQueryFormatAppender appender)
            {
                // Writes only the part before the first underscore, so EXTRACT_MONTH is written as
                // EXTRACT.
                appender.Append(value.Name.Split('_').First());
            }

            protected override void FormatSeparator(SqlFunctionCall value, IQueryFormatAppender appender)
            {
                // Index 1 is the text after the first underscore, MONTH for EXTRACT_MONTH. A name
                // without an underscore would throw IndexOutOfRangeException here, and a name with
                // a second underscore would lose everything after it.
                var condition = value.Name.Split('_')[1];
                // Opens the argument list with the field keyword first. For "EXTRACT_MONTH"
                // applied to one argument x, the call is written as EXTRACT(MONTH FROM x), assuming the
                // base formatter writes the arguments and the closing parenthesis.
                appender.Append("(");
                appender.Append(condition);
                appender.Append(" FROM ");
            }
        }
    }
}
