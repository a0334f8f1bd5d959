/*
 * Turns a bitmask of supported numeric functions into registrations on an ODBC method registrar.
 * The public RegisterMethods asks the registrar for a math-functions section in the column
 * category with ODBC call formatting. It then passes that section and the stored mask to a static
 * helper. The helper tests each flag on its own and, for every set bit, registers the function
 * under the same name twice with a culture-invariant description, chaining the type signatures it
 * accepts. The mask is fixed at construction, so every call to RegisterMethods passes the same
 * mask.
 */
using System;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    using Elteno.Dxp.Data.Access;
    using Elteno.Dxp.Data.Access.Adapters;
    using Elteno.Dxp.Data.Access.Odbc.Info;

    /// <summary>
    /// Registers ODBC-specific numeric functions for the <see cref="OdbcDataAdapter"/>.
    /// </summary>
    internal class OdbcNumericFunctionsRegistrator : IOdbcMethodRegistrator
    {
        /// <summary>
        /// This mask is set only in the constructor. Only the flags set in it decide which
        /// functions get registered.
        /// </summary>
        private readonly NumericFunctions functions;

        /// <summary>
        /// Initializes a new instance of the <see cref="OdbcNumericFunctionsRegistrator"/> class.
        /// </summary>
        /// <param name="functions">
        /// An integer containing numeric functions as an integer bitmask. The bitmask can be created
        /// through bitwise OR operations using the <see cref="NumericFunctions"/> enum. 
        /// </param>
        public OdbcNumericFunctionsRegistrator(NumericFunctions functions)
        {
            this.functions = functions;
        }

        /// <inheritdoc />
        public void RegisterMethods(OdbcDataAdapterMethodRegistrar registrar)
        {
            // The section is requested even when the mask has none of the tested flags set; in
            // that case the helper adds no methods to it. Every function below goes into this one
            // section, so they all share its math-functions grouping, column category and ODBC
            // call formatter.
            RegisterMethods(this.functions, registrar.Section(DataAdapterMethodSections.MathFunctions, DataAdapterMethodCategory.Column, FunctionCallFormatter.Odbc));
        }

        /// <summary>
        /// Formats with the invariant culture, so the description text does not change with the
        /// current thread culture. Every call in this class passes a single argument, the function
        /// name, into the resource format string.
        /// </summary>
        internal static string FormatInvariant(string format, params object[] args)
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>
        /// Each if block is independent, so any combination of flags works, and methods are added
        /// in the order the blocks appear. Method receives the name twice and a description, and
        /// each chained call adds one signature to that method. A function whose flag is clear is
        /// never registered.
        /// </summary>
        private static void RegisterMethods(NumericFunctions functions, OdbcDataAdapterMethodRegistrar.FunctionSectionRegistrar sectionRegistrar)
        {
            // Unlike DEGREES and RADIANS below, no separate result type is passed here:
            // UnaryFunctions receives only the set of numeric types.
            if (functions.HasFlag(NumericFunctions.Abs))
            {
                sectionRegistrar.Method("ABS", "ABS", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "ABS"))
                    .UnaryFunctions(DataValueType.NumericTypes);
            }

            // This is not documented in
            // https://docs.microsoft.com/en-us/sql/odbc/reference/appendixes/numeric-functions?view=sql-server-2017 
            // But it seems to be supported
            if (functions.HasFlag(NumericFunctions.Sign))
            {
                sectionRegistrar.Method("SIGN", "SIGN", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "SIGN"))
                    .UnaryFunctions(DataValueType.NumericTypes);
            }

            if (functions.HasFlag(NumericFunctions.Floor))
            {
                sectionRegistrar.Method("FLOOR", "FLOOR", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "FLOOR"))
                    .UnaryFunctions(DataValueType.NumericTypes);
            }

            if (functions.HasFlag(NumericFunctions.Ceiling))
            {
                sectionRegistrar.Method("CEILING", "CEILING", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "CEILING"))
                    .UnaryFunctions(DataValueType.NumericTypes);
            }

            // The trigonometric, exponential, logarithmic and square-root functions each get one
            // Float signature. In each Overload call the first type reads as the result and the
            // rest as arguments, as PI's empty argument list shows, so ACOS maps Float to Float.
            if (functions.HasFlag(NumericFunctions.Acos))
            {
                sectionRegistrar.Method("ACOS", "ACOS", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "ACOS"))
                    .Overload(DataValueType.Float, DataValueType.Float);
            }

            if (functions.HasFlag(NumericFunctions.Asin))
            {
                sectionRegistrar.Method("ASIN", "ASIN", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "ASIN"))
                       .Overload(DataValueType.Float, DataValueType.Float);
            }

            if (functions.HasFlag(NumericFunctions.Atan))
            {
                sectionRegistrar.Method("ATAN", "ATAN", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "ATAN"))
                    .Overload(DataValueType.Float, DataValueType.Float);
            }

            // ATAN2 is the only two-argument Float function here. Its signature lists the Float
            // result followed by two Float arguments.
            if (functions.HasFlag(NumericFunctions.Atan2))
            {
                sectionRegistrar.Method("ATAN2", "ATAN2", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "ATAN2"))
                    .Overload(DataValueType.Float, DataValueType.Float, DataValueType.Float);
            }

            if (functions.HasFlag(NumericFunctions.Cos))
            {
                sectionRegistrar.Method("COS", "COS", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "COS"))
                    .Overload(DataValueType.Float, DataValueType.Float);
            }

            if (functions.HasFlag(NumericFunctions.Cot))
            {
                sectionRegistrar.Method("COT", "COT", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "COT"))
                    .Overload(DataValueType.Float, DataValueType.Float);
            }

            if (functions.HasFlag(NumericFunctions.Degrees))
            {
                // DEGREES accepts every type in NumericTypes as its argument, but unlike ABS it is
                // given an explicit Float result type.
                sectionRegistrar.Method("DEGREES", "DEGREES", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "DEGREES"))
                    .UnaryOverloads(DataValueType.Float, DataValueType.NumericTypes);
            }

            if (functions.HasFlag(NumericFunctions.Exp))
            {
                sectionRegistrar.Method("EXP", "EXP", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "EXP"))
                    .Overload(DataValueType.Float, DataValueType.Float);
            }

            if (functions.HasFlag(NumericFunctions.Log))
            {
                sectionRegistrar.Method("LOG", "LOG", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "LOG"))
                    .Overload(DataValueType.Float, DataValueType.Float);
            }

            if (functions.HasFlag(NumericFunctions.Log10))
            {
                sectionRegistrar.Method("LOG10", "LOG10", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "LOG10"))
                    .Overload(DataValueType.Float, DataValueType.Float);
            }

            // MOD is registered only for integer types: Int with Int gives Int, and Long with Long
            // gives Long. No overload mixes Int and Long.
            if (functions.HasFlag(NumericFunctions.Mod))
            {
                sectionRegistrar.Method("MOD", "MOD", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "MOD"))
                    .BinaryOverload(DataValueType.Int, DataValueType.Int, DataValueType.Int)
                    .BinaryOverload(DataValueType.Long, DataValueType.Long, DataValueType.Long);
            }

            if (functions.HasFlag(NumericFunctions.Pi))
            {
                // An empty argument array registers a call with no arguments that yields Float.
                // Array.Empty reuses a shared zero-length array instead of allocating a new one.
                sectionRegistrar.Method("PI", "PI", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "PI"))
                    .Overload(DataValueType.Float, Array.Empty<DataValueType>());
            }

            if (functions.HasFlag(NumericFunctions.Power))
            {
                // Every POWER overload yields Float whatever the base type, and the second
                // argument is always Int. For example, an Int base with an Int exponent still
                // resolves to Float.
                sectionRegistrar.Method("POWER", "POWER", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "POWER"))
                    .BinaryOverload(DataValueType.Float, DataValueType.Float, DataValueType.Int)
                    .BinaryOverload(DataValueType.Float, DataValueType.Decimal, DataValueType.Int)
                    .BinaryOverload(DataValueType.Float, DataValueType.Double, DataValueType.Int)
                    .BinaryOverload(DataValueType.Float, DataValueType.Int, DataValueType.Int)
                    .BinaryOverload(DataValueType.Float, DataValueType.Long, DataValueType.Int);
            }

            if (functions.HasFlag(NumericFunctions.Radians))
            {
                sectionRegistrar.Method("RADIANS", "RADIANS", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "RADIANS"))
                    .UnaryOverloads(DataValueType.Float, DataValueType.NumericTypes);
            }

            if (functions.HasFlag(NumericFunctions.Rand))
            {
                // RAND gets two signatures, one with no arguments and one with a single Int
                // argument, and both return Float.
                sectionRegistrar.Method("RAND", "RAND", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "RAND"))
                    .Overload(DataValueType.Float, Array.Empty<DataValueType>())
                    .Overload(DataValueType.Float, DataValueType.Int);
            }

            if (functions.HasFlag(NumericFunctions.Round))
            {
                // Unlike POWER, each ROUND overload returns the same type as its first argument.
                // For example, Decimal with Int yields Decimal.
                sectionRegistrar.Method("ROUND", "ROUND", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "ROUND"))
                    .BinaryOverload(DataValueType.Float, DataValueType.Float, DataValueType.Int)
                    .BinaryOverload(DataValueType.Decimal, DataValueType.Decimal, DataValueType.Int)
                    .BinaryOverload(DataValueType.Double, DataValueType.Double, DataValueType.Int)
                    .BinaryOverload(DataValueType.Int, DataValueType.Int, DataValueType.Int)
                    .BinaryOverload(DataValueType.Long, DataValueType.Long, DataValueType.Int);
            }

            if (functions.HasFlag(NumericFunctions.Sin))
            {
                sectionRegistrar.Method("SIN", "SIN", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "SIN"))
                    .Overload(DataValueType.Float, DataValueType.Float);
            }

            if (functions.HasFlag(NumericFunctions.Sqrt))
            {
                sectionRegistrar.Method("SQRT", "SQRT", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "SQRT"))
                    .Overload(DataValueType.Float, DataValueType.Float);
            }

            if (functions.HasFlag(NumericFunctions.Tan))
            {
                sectionRegistrar.Method("TAN", "TAN", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "TAN"))
                    .Overload(DataValueType.Float, DataValueType.Float);
            }

            if (functions.HasFlag(NumericFunctions.Truncate))
            {
                // TRUNCATE uses the same five signatures as ROUND: each returns the first
                // argument's type and takes an Int second argument.
                sectionRegistrar.Method("TRUNCATE", "TRUNCATE", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "TRUNCATE"))
                    .BinaryOverload(DataValueType.Float, DataValueType.Float, DataValueType.Int)
                    .BinaryOverload(DataValueType.Decimal, DataValueType.Decimal, DataValueType.Int)
                    .BinaryOverload(DataValueType.Double, DataValueType.Double, DataValueType.Int)
                    .BinaryOverload(DataValueType.Int, DataValueType.Int, DataValueType.Int)
                    .BinaryOverload(DataValueType.Long, DataValueType.Long, DataValueType.Int);
            }
        }
    }
}
