/*
 * Builds the capabilities object for an ODBC-based data adapter. It switches on TOP clauses,
 * custom queries and custom query validation, then fills the builder's method registrar with SQL
 * functions before calling Build. The functions fall into five sections: date and time, math,
 * text, conversion and aggregation. Each Register method opens one section with a category and a
 * default call formatter, then adds named methods with typed overloads. Most names go through the
 * AddMethod helper. LikeAny brings its own formatter, and the aggregation section uses a
 * set-function formatter with the Aggregation category.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Odbc;
using Elteno.Dxp.Data.Adapters.Odbc.Properties;

namespace Elteno.Dxp.Data.Adapters.Snowflake
{
    /// <summary>
    /// Holds no state, so Create builds a fresh capabilities object on each call.
    /// </summary>
    internal static class SnowflakeAdapterCapabilities
    {
        /// <summary>
        /// Returns the built capabilities with the TOP clause, custom query flags and every
        /// function registered below.
        /// </summary>
        public static OdbcDataAdapterCapabilities Create()
        {
            // The nested object initializers set properties on the builder's existing Capabilities
            // and SqlQueryCapabilities objects rather than replacing them.
            var builder = new CapabilitiesBuilder
            {
                Capabilities =
                {
                    SqlQueryCapabilities =
                    {
                        SupportsTopClause = true
                    },
                    SupportsCustomQueries = true,
                    SupportsCustomQueryValidation = true
                }
            };
            // Registration goes onto the same builder whose Capabilities were just configured, and
            // it happens before Build is called.
            RegisterFunctions(builder.Capabilities.OdbcMethodRegistrar);

            // Build is the last step, so any further registration must be added above this line.
            return builder.Build();
        }

        /// <summary>
        /// Runs each category registration once, against the one registrar passed in.
        /// </summary>
        private static void RegisterFunctions(OdbcDataAdapterMethodRegistrar registrar)
        {
            RegisterDateTimeFunctions(registrar);
            RegisterMathFunctions(registrar);
            RegisterStringFunctions(registrar);
            RegisterConversionFunctions(registrar);
            RegisterAggregationFunctions(registrar);
        }

        //See https://docs.snowflake.com/en/sql-reference/functions-date-time
        private static void RegisterDateTimeFunctions(OdbcDataAdapterMethodRegistrar registrar)
        {
            // Every method added through sectionRegistrar lands in the date and time section as a
            // Column-category method, formatted with the SQL-92 call formatter unless a method
            // supplies its own.
            var sectionRegistrar = registrar.Section(DataAdapterMethodSections.DateAndTimeFunctions,
                DataAdapterMethodCategory.Column, FunctionCallFormatter.Sql92);

            // In each Overload call the leading type is the result and the rest are argument
            // types; here three Int arguments produce a Date.
            AddMethod(sectionRegistrar, "Date_From_Parts")
                .Overload(DataValueType.Date, DataValueType.Int, DataValueType.Int, DataValueType.Int);

            // Two arities are registered, three Int arguments or four, and both return Time.
            AddMethod(sectionRegistrar, "Time_From_Parts")
                .Overload(DataValueType.Time, DataValueType.Int, DataValueType.Int, DataValueType.Int)
                .Overload(DataValueType.Time, DataValueType.Int, DataValueType.Int, DataValueType.Int, DataValueType.Int);

            // Four overloads cover six Int parts, seven Int parts, seven Int parts plus a String,
            // and a Date combined with a Time, all returning DateTime.
            AddMethod(sectionRegistrar, "Timestamp_From_Parts")
                .Overload(DataValueType.DateTime,
                    DataValueType.Int, DataValueType.Int, DataValueType.Int, DataValueType.Int, DataValueType.Int, DataValueType.Int)
                .Overload(DataValueType.DateTime,
                    DataValueType.Int, DataValueType.Int, DataValueType.Int, DataValueType.Int, DataValueType.Int, DataValueType.Int, DataValueType.Int)
                .Overload(DataValueType.DateTime,
                    DataValueType.Int, DataValueType.Int, DataValueType.Int, DataValueType.Int, DataValueType.Int, DataValueType.Int, DataValueType.Int, DataValueType.String)
                .Overload(DataValueType.DateTime,
                    DataValueType.Date, DataValueType.Time);

            // A String selector comes first, followed by a Date, DateTime or Time value, and the
            // result is always Int.
            AddMethod(sectionRegistrar, "Date_Part")
                .Overload(DataValueType.Int, DataValueType.String, DataValueType.Date)
                .Overload(DataValueType.Int, DataValueType.String, DataValueType.DateTime)
                .Overload(DataValueType.Int, DataValueType.String, DataValueType.Time);

            // Takes a Date or DateTime, with an optional trailing String; the result is a Date in
            // every case.
            AddMethod(sectionRegistrar, "Last_Day")
                .Overload(DataValueType.Date, DataValueType.Date)
                .Overload(DataValueType.Date, DataValueType.DateTime)
                .Overload(DataValueType.Date, DataValueType.Date, DataValueType.String)
                .Overload(DataValueType.Date, DataValueType.DateTime, DataValueType.String);

            AddMethod(sectionRegistrar, "MonthName")
                .Overload(DataValueType.String, DataValueType.Date)
                .Overload(DataValueType.String, DataValueType.DateTime);

            AddMethod(sectionRegistrar, "Next_Day")
                .Overload(DataValueType.Date, DataValueType.Date, DataValueType.String)
                .Overload(DataValueType.Date, DataValueType.DateTime, DataValueType.String);

            AddMethod(sectionRegistrar, "Previous_Day")
                .Overload(DataValueType.Date, DataValueType.Date, DataValueType.String)
                .Overload(DataValueType.Date, DataValueType.DateTime, DataValueType.String);

            // The result type follows the input, so a Date argument gives a Date and a DateTime
            // argument gives a DateTime.
            AddMethod(sectionRegistrar, "Add_Months")
                .Overload(DataValueType.Date, DataValueType.Date, DataValueType.Int)
                .Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.Int);

            // The String comes first and the Int amount second, and the result type matches the
            // third argument's type.
            AddMethod(sectionRegistrar, "DateAdd")
                .Overload(DataValueType.Time, DataValueType.String, DataValueType.Int, DataValueType.Time)
                .Overload(DataValueType.Date, DataValueType.String, DataValueType.Int, DataValueType.Date)
                .Overload(DataValueType.DateTime, DataValueType.String, DataValueType.Int, DataValueType.DateTime);

            // Both compared values share one type among Date, Time or DateTime, and the result is
            // an Int.
            AddMethod(sectionRegistrar, "DateDiff")
                .Overload(DataValueType.Int, DataValueType.String, DataValueType.Date, DataValueType.Date)
                .Overload(DataValueType.Int, DataValueType.String, DataValueType.Time, DataValueType.Time)
                .Overload(DataValueType.Int, DataValueType.String, DataValueType.DateTime, DataValueType.DateTime);

            AddMethod(sectionRegistrar, "Date_Trunc")
                .Overload(DataValueType.Date, DataValueType.String, DataValueType.Date)
                .Overload(DataValueType.Time, DataValueType.String, DataValueType.Time)
                .Overload(DataValueType.DateTime, DataValueType.String, DataValueType.DateTime);

            // Date and DateTime each get a four-argument form and a five-argument form with an
            // extra trailing String.
            AddMethod(sectionRegistrar, "Time_Slice")
                .Overload(DataValueType.Date, DataValueType.Date, DataValueType.Int, DataValueType.String)
                .Overload(DataValueType.Date, DataValueType.Date, DataValueType.Int, DataValueType.String,
                    DataValueType.String)
                .Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.Int, DataValueType.String)
                .Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.Int, DataValueType.String,
                    DataValueType.String);

            // Every argument is a String, three in one overload and two in the other, and both
            // return DateTime.
            AddMethod(sectionRegistrar, "Convert_Timezone")
                .Overload(DataValueType.DateTime, DataValueType.String, DataValueType.String, DataValueType.String)
                .Overload(DataValueType.DateTime, DataValueType.String, DataValueType.String);
        }

        //See https://docs.snowflake.com/en/sql-reference/functions-math
        private static void RegisterMathFunctions(OdbcDataAdapterMethodRegistrar registrar)
        {
            // Math functions share the Column category and the SQL-92 formatter, just as the date
            // section does.
            var sectionRegistrar = registrar.Section(DataAdapterMethodSections.MathFunctions,
                DataAdapterMethodCategory.Column, FunctionCallFormatter.Sql92);

            // The loop gives nine functions the same five numeric overloads, Int, Long, Float,
            // Double and Decimal, each returning Double, for 45 overloads in total.
            foreach (var methodName in new[] { "Cbrt", "Square", "Ln", "Acosh", "Asinh", "Atanh", "Cosh", "Sinh", "Tanh" })
            {
                AddMethod(sectionRegistrar, methodName)
                    .Overload(DataValueType.Double, DataValueType.Int)
                    .Overload(DataValueType.Double, DataValueType.Long)
                    .Overload(DataValueType.Double, DataValueType.Float)
                    .Overload(DataValueType.Double, DataValueType.Double)
                    .Overload(DataValueType.Double, DataValueType.Decimal);
            }

            // Only the integer types are accepted, and the result is Decimal.
            AddMethod(sectionRegistrar, "Factorial")
                .Overload(DataValueType.Decimal, DataValueType.Int)
                .Overload(DataValueType.Decimal, DataValueType.Long);

            // The four arguments are either all Float or all Double, and both overloads return
            // Double.
            AddMethod(sectionRegistrar, "Haversine")
                .Overload(DataValueType.Double, DataValueType.Float, DataValueType.Float, DataValueType.Float, DataValueType.Float)
                .Overload(DataValueType.Double, DataValueType.Double, DataValueType.Double, DataValueType.Double, DataValueType.Double);
        }
        
        /// <summary>
        /// Unlike the other Register methods, this one carries no reference comment; it registers
        /// text functions in the TextFunctions section.
        /// </summary>
        private static void RegisterStringFunctions(OdbcDataAdapterMethodRegistrar registrar)
        {
            var sectionRegistrar = registrar.Section(DataAdapterMethodSections.TextFunctions,
                DataAdapterMethodCategory.Column, FunctionCallFormatter.Sql92);

            AddMethod(sectionRegistrar, "Contains")
                .Overload(DataValueType.Bool, DataValueType.String, DataValueType.String);

            AddMethod(sectionRegistrar, "ILike")
                .Overload(DataValueType.Bool, DataValueType.String, DataValueType.String)
                .Overload(DataValueType.Bool, DataValueType.String, DataValueType.String, DataValueType.String);

            // LikeAny bypasses AddMethod so it can pass a LikeAnyFunctionCallFormatter in place of
            // the section's SQL-92 formatter. Its single variable-argument overload returns Bool
            // over String arguments.
            sectionRegistrar.Method("LikeAny", "LikeAny",
                    string.Format(CultureInfo.InvariantCulture, Resources.OdbcSqlFunctionDescription, "LikeAny"),
                    new LikeAnyFunctionCallFormatter())
                .VariableNumberOfArgumentsOverload(DataValueType.Bool, DataValueType.String, DataValueType.String);

            AddMethod(sectionRegistrar, "RLike")
                .Overload(DataValueType.Bool, DataValueType.String, DataValueType.String)
                .Overload(DataValueType.Bool, DataValueType.String, DataValueType.String, DataValueType.String);

            // The overloads grow one argument at a time: two Strings, then an Int, then a trailing
            // String.
            AddMethod(sectionRegistrar, "RegExp_Count")
                .Overload(DataValueType.Int, DataValueType.String, DataValueType.String)
                .Overload(DataValueType.Int, DataValueType.String, DataValueType.String, DataValueType.Int)
                .Overload(DataValueType.Int, DataValueType.String, DataValueType.String, DataValueType.Int,
                    DataValueType.String);

            // Five arities run from two Strings up to two Strings, three Ints and a String, and
            // all return Int.
            AddMethod(sectionRegistrar, "RegExp_Instr")
                .Overload(DataValueType.Int, DataValueType.String, DataValueType.String)
                .Overload(DataValueType.Int, DataValueType.String, DataValueType.String, DataValueType.Int)
                .Overload(DataValueType.Int, DataValueType.String, DataValueType.String, DataValueType.Int,
                    DataValueType.Int)
                .Overload(DataValueType.Int, DataValueType.String, DataValueType.String, DataValueType.Int,
                    DataValueType.Int, DataValueType.Int)
                .Overload(DataValueType.Int, DataValueType.String, DataValueType.String, DataValueType.Int,
                    DataValueType.Int, DataValueType.Int, DataValueType.String);

            // This follows the same growing pattern, starting from two Strings and ending with
            // three Strings, two Ints and a String.
            AddMethod(sectionRegistrar, "RegExp_Replace")
                .Overload(DataValueType.String, DataValueType.String, DataValueType.String)
                .Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String)
                .Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String,
                    DataValueType.Int)
                .Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String,
                    DataValueType.Int, DataValueType.Int)
                .Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String,
                    DataValueType.Int, DataValueType.Int, DataValueType.String);

            AddMethod(sectionRegistrar, "RegExp_Substr")
                .Overload(DataValueType.String, DataValueType.String, DataValueType.String)
                .Overload(DataValueType.String, DataValueType.String, DataValueType.String)
                .Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.Int)
                .Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.Int,
                    DataValueType.Int)
                .Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.Int,
                    DataValueType.Int, DataValueType.String);

            AddMethod(sectionRegistrar, "EditDistance")
                .Overload(DataValueType.Int, DataValueType.String, DataValueType.String);

            AddMethod(sectionRegistrar, "EndsWith")
                .Overload(DataValueType.Bool, DataValueType.String, DataValueType.String);

            AddMethod(sectionRegistrar, "StartsWith")
                .Overload(DataValueType.Bool, DataValueType.String, DataValueType.String);

            // The second String argument is optional.
            AddMethod(sectionRegistrar, "Trim")
                .Overload(DataValueType.String, DataValueType.String)
                .Overload(DataValueType.String, DataValueType.String, DataValueType.String);

            AddMethod(sectionRegistrar, "InitCap")
                .Overload(DataValueType.String, DataValueType.String)
                .Overload(DataValueType.String, DataValueType.String, DataValueType.String);

            AddMethod(sectionRegistrar, "CharIndex")
                .Overload(DataValueType.Int, DataValueType.String, DataValueType.String)
                .Overload(DataValueType.Int, DataValueType.String, DataValueType.String, DataValueType.Int);

            // Takes a String and a start Int, with an optional length Int.
            AddMethod(sectionRegistrar, "Substr")
                .Overload(DataValueType.String, DataValueType.String, DataValueType.Int)
                .Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.Int);
        }

        //See https://docs.snowflake.com/en/sql-reference/functions-conversion
        private static void RegisterConversionFunctions(OdbcDataAdapterMethodRegistrar registrar)
        {
            // Conversion functions also use the Column category with the SQL-92 formatter.
            var sectionRegistrar = registrar.Section(DataAdapterMethodSections.ConversionFunctions,
                DataAdapterMethodCategory.Column, FunctionCallFormatter.Sql92);

            // Seventeen overloads turn Bool, numeric, Date, Time and DateTime values into String.
            // Every type except Bool also gets a form with a trailing format String.
            AddMethod(sectionRegistrar, "To_Char")
                .Overload(DataValueType.String, DataValueType.Bool)
                .Overload(DataValueType.String, DataValueType.Int)
                .Overload(DataValueType.String, DataValueType.Long)
                .Overload(DataValueType.String, DataValueType.Float)
                .Overload(DataValueType.String, DataValueType.Double)
                .Overload(DataValueType.String, DataValueType.Decimal)
                .Overload(DataValueType.String, DataValueType.Int, DataValueType.String)
                .Overload(DataValueType.String, DataValueType.Long, DataValueType.String)
                .Overload(DataValueType.String, DataValueType.Float, DataValueType.String)
                .Overload(DataValueType.String, DataValueType.Double, DataValueType.String)
                .Overload(DataValueType.String, DataValueType.Decimal, DataValueType.String)
                .Overload(DataValueType.String, DataValueType.Date)
                .Overload(DataValueType.String, DataValueType.Time)
                .Overload(DataValueType.String, DataValueType.DateTime)
                .Overload(DataValueType.String, DataValueType.Date, DataValueType.String)
                .Overload(DataValueType.String, DataValueType.Time, DataValueType.String)
                .Overload(DataValueType.String, DataValueType.DateTime, DataValueType.String);

            // The Try_ functions from here on each take a String; Try_To_Number alone also accepts
            // extra format and Int arguments.
            AddMethod(sectionRegistrar, "Try_To_Double")
                .Overload(DataValueType.Double, DataValueType.String);

            AddMethod(sectionRegistrar, "Try_To_Boolean")
                .Overload(DataValueType.Bool, DataValueType.String);

            // Four arities: the String alone, then a format String, then up to two Int arguments.
            AddMethod(sectionRegistrar, "Try_To_Number")
                .Overload(DataValueType.Decimal, DataValueType.String)
                .Overload(DataValueType.Decimal, DataValueType.String, DataValueType.String)
                .Overload(DataValueType.Decimal, DataValueType.String, DataValueType.String, DataValueType.Int)
                .Overload(DataValueType.Decimal, DataValueType.String, DataValueType.String, DataValueType.Int,
                    DataValueType.Int);

            AddMethod(sectionRegistrar, "Try_To_Date")
                .Overload(DataValueType.Date, DataValueType.String);

            AddMethod(sectionRegistrar, "Try_To_Time")
                .Overload(DataValueType.Time, DataValueType.String);

            AddMethod(sectionRegistrar, "Try_To_Timestamp")
                .Overload(DataValueType.DateTime, DataValueType.String);
        }

        //See https://docs.snowflake.com/en/sql-reference/functions-aggregation
        private static void RegisterAggregationFunctions(OdbcDataAdapterMethodRegistrar registrar)
        {
            // Aggregations register under StatisticalFunctions with the Aggregation category and a
            // fresh Sql92SetFunctionsCallFormatter in place of the column formatter.
            var sectionRegistrar = registrar.Section(DataAdapterMethodSections.StatisticalFunctions,
                DataAdapterMethodCategory.Aggregation, new Sql92SetFunctionsCallFormatter());

            // Calls Method directly with the same name and description arguments that AddMethod
            // would build. It takes one String and returns one String.
            sectionRegistrar.Method("Listagg", "Listagg",
                    string.Format(CultureInfo.InvariantCulture, Resources.OdbcSqlFunctionDescription, "Listagg"))
                .Overload(DataValueType.String, DataValueType.String);

            // Nine statistical functions, including Median, share five numeric overloads that each
            // return Double.
            foreach (var methodName in new[] { "Stddev", "Stddev_Pop", "Stddev_Samp", "Var_Pop", "Variance_Pop", "Var_Samp", 
                         "Variance_Samp", "Variance", "Median" })
            {
                // The arguments match AddMethod's exactly; each call is written out against this
                // section's registrar.
                sectionRegistrar.Method(methodName, methodName,
                        string.Format(CultureInfo.InvariantCulture, Resources.OdbcSqlFunctionDescription, methodName))
                    .Overload(DataValueType.Double, DataValueType.Int)
                    .Overload(DataValueType.Double, DataValueType.Long)
                    .Overload(DataValueType.Double, DataValueType.Float)
                    .Overload(DataValueType.Double, DataValueType.Double)
                    .Overload(DataValueType.Double, DataValueType.Decimal);
            }
        }

        /// <summary>
        /// Shared helper for the column sections. It passes the name twice and builds a description
        /// from the name, returning the overload registrar so the caller can chain Overload calls.
        /// </summary>
        private static OdbcDataAdapterMethodRegistrar.MethodOverloadRegistrar<IFunctionCallFormatter> AddMethod(
            OdbcDataAdapterMethodRegistrar.FunctionSectionRegistrar sectionRegistrar, string methodName)
        {
            // The name is inserted into the OdbcSqlFunctionDescription resource format with
            // invariant culture, so the description text does not depend on the thread's culture.
            return sectionRegistrar.Method(methodName, methodName,
                string.Format(CultureInfo.InvariantCulture, Resources.OdbcSqlFunctionDescription, methodName));
        }

        //Formats LIKE ANY with the first parameter before the keyword and the patterns in parentheses,
        //such as "value LIKE ANY (pattern1, pattern2)".
        internal class LikeAnyFunctionCallFormatter : IFunctionCallFormatter
        {
            /// <summary>
            /// Always writes the call and returns true. With parameters [col, 'a%', 'b%'] the
            /// output is col LIKE ANY ('a%', 'b%').
            /// </summary>
            public bool TryFormat(SqlFunctionCall value, IQueryFormatAppender appender)
            {
                // Parameter zero is the value being tested; the first pattern is at index one and
                // any further patterns follow it.
                IList<SqlExpression> parameters = value.Parameters;
                // The tested value is written before the keyword rather than inside the
                // parentheses, so it needs no separator.
                appender.Append(parameters[0]);
                appender.Append(" LIKE ANY (");
                // The first pattern is written without a leading comma, which keeps the comma
                // logic in the loop simple.
                appender.Append(parameters[1]);
                // Skip(2) starts at the second pattern. With only two parameters the loop does not
                // run, giving col LIKE ANY ('a%').
                foreach (var parameter in parameters.Skip(2))
                {
                    // Each additional pattern is preceded by a comma and a space.
                    appender.Append(", ");
                    appender.Append(parameter);
                }
                // Closes the list opened by the literal that was appended earlier.
                appender.Append(")");
                // Nothing here ever returns false, so this formatter never declines a LikeAny call
                // once it is chosen.
                return true;
            }
        }
    }
}
