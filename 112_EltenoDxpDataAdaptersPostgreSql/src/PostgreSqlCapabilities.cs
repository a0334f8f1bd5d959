/*
 * Builds the catalogue of SQL functions that a PostgreSqlAdapter reports as supported, adding
 * PostgreSQL-specific statistical, math, text and date/time functions on top of those the base
 * registrar already declares. The capabilities constructor creates a registrar for the adapter,
 * calls Build on it, and passes the result with the adapter to the base capabilities class. Each
 * Register override runs its base implementation first and then declares its extra functions. Each
 * declaration gives a function name, a second argument that is null except for LeftStr and
 * RightStr, a description built from a resource template and the function name, and one or more
 * typed signatures.
 */
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.PostgreSql.Properties;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;

namespace Elteno.Dxp.Data.Adapters.PostgreSql
{
    /// <summary>
    /// Represents the capabilities of an <see cref="PostgreSqlAdapter"/>.
    /// </summary>
    internal class PostgreSqlCapabilities : PostgreSqlBaseCapabilities
    {
        /// <summary>
        /// The registrar is created and built inline in the base-constructor argument list, so the
        /// function catalogue is complete before the base class runs. Only the value returned by
        /// Build is passed on, not the registrar object.
        /// </summary>
        public PostgreSqlCapabilities(PostgreSqlAdapter adapter)
            : base(adapter, new PostgreSqlMethodRegistrar(adapter).Build())
        {
        }

        /// <summary>
        /// Private to this class, so these PostgreSQL additions are reached only through the
        /// capabilities constructor. Each override extends one section of the catalogue, and the
        /// base registrar decides when each section is visited.
        /// </summary>
        private class PostgreSqlMethodRegistrar : PostgreSqlBaseMethodRegistrar
        {
            /// <summary>
            /// Accepts the wider PostgreSqlBaseAdapter type, although the only caller shown passes
            /// a PostgreSqlAdapter.
            /// </summary>
            public PostgreSqlMethodRegistrar(PostgreSqlBaseAdapter adapter)
                : base(adapter)
            {
            }

            /// <summary>
            /// Calls the base method before adding anything, so the section holds the base
            /// statistical functions plus those below. Moving or dropping that call would change
            /// which functions the section contains.
            /// </summary>
            protected override void RegisterStatisticalFunctions(DataAdapterMethodRegistrar.SectionRegistrar section)
            {
                base.RegisterStatisticalFunctions(section);

                // In every declaration here the first type passed to an overload call is the
                // result type. For example, Corr returns Double for any pairing of the numeric
                // types in its two arguments. Regr_count is the one two-argument function here
                // that returns Long instead.
                section.Method("Corr", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Corr"))
                    .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);

                section.Method("Covar_pop", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Covar_pop"))
                    .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);

                section.Method("Covar_samp", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Covar_samp"))
                    .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);

                section.Method("Regr_avgx", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Regr_avgx"))
                    .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);

                section.Method("Regr_avgy", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Regr_avgy"))
                    .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);

                // Unlike the other regression functions, this is declared with a Long result, so
                // callers get an integer count rather than a Double.
                section.Method("Regr_count", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Regr_count"))
                    .BinaryOverloads(DataValueType.Long, DataValueType.NumericTypes, DataValueType.NumericTypes);

                section.Method("Regr_intercept", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Regr_intercept"))
                    .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);

                section.Method("Regr_r2", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Regr_r2"))
                    .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);

                section.Method("Regr_slope", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Regr_slope"))
                    .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);

                section.Method("Regr_sxx", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Regr_sxx"))
                    .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);

                section.Method("Regr_sxy", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Regr_sxy"))
                    .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);

                section.Method("Regr_syy", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Regr_syy"))
                    .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);

                // Two overload calls chain on the same method. The first gives a Double result for
                // Long and Double arguments. The second gives a Decimal result for a Decimal
                // argument. The standard deviation and variance functions below repeat this exact
                // pair.
                section.Method("Stddev", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Stddev"))
                    .UnaryOverloads(DataValueType.Double, DataValueType.Long, DataValueType.Double)
                    .UnaryOverloads(DataValueType.Decimal, DataValueType.Decimal);

                section.Method("Stddev_pop", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Stddev_pop"))
                    .UnaryOverloads(DataValueType.Double, DataValueType.Long, DataValueType.Double)
                    .UnaryOverloads(DataValueType.Decimal, DataValueType.Decimal);

                section.Method("Stddev_samp", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Stddev_samp"))
                    .UnaryOverloads(DataValueType.Double, DataValueType.Long, DataValueType.Double)
                    .UnaryOverloads(DataValueType.Decimal, DataValueType.Decimal);

                section.Method("Variance", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Variance"))
                    .UnaryOverloads(DataValueType.Double, DataValueType.Long, DataValueType.Double)
                    .UnaryOverloads(DataValueType.Decimal, DataValueType.Decimal);

                section.Method("Var_pop", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Var_pop"))
                    .UnaryOverloads(DataValueType.Double, DataValueType.Long, DataValueType.Double)
                    .UnaryOverloads(DataValueType.Decimal, DataValueType.Decimal);

                section.Method("Var_samp", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Var_samp"))
                    .UnaryOverloads(DataValueType.Double, DataValueType.Long, DataValueType.Double)
                    .UnaryOverloads(DataValueType.Decimal, DataValueType.Decimal);
            }

            /// <summary>
            /// Like the statistical section, the base math functions are registered first.
            /// Everything after that line is added to the same section.
            /// </summary>
            protected override void RegisterMathFunctions(DataAdapterMethodRegistrar.SectionRegistrar section)
            {
                base.RegisterMathFunctions(section);

                // Cbrt takes any numeric type and always reports a Double result, unlike Ceil and
                // similar functions that keep Decimal as Decimal.
                section.Method("Cbrt", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Cbrt"))
                    .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

                // Ceil and Ceiling are declared as two separate entries with identical signatures,
                // so each name resolves on its own.
                section.Method("Ceil", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Ceil"))
                    .UnaryOverloads(DataValueType.Double, DataValueType.Long, DataValueType.Double)
                    .UnaryOverloads(DataValueType.Decimal, DataValueType.Decimal);

                section.Method("Ceiling", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Ceiling"))
                    .UnaryOverloads(DataValueType.Double, DataValueType.Long, DataValueType.Double)
                    .UnaryOverloads(DataValueType.Decimal, DataValueType.Decimal);

                // Div reports a Decimal result for any pair of numeric arguments, including two
                // Long values.
                section.Method("Div", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Div"))
                    .BinaryOverloads(DataValueType.Decimal, DataValueType.NumericTypes, DataValueType.NumericTypes);

                section.Method("Exp", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Exp"))
                    .UnaryOverloads(DataValueType.Double, DataValueType.Long, DataValueType.Double)
                    .UnaryOverloads(DataValueType.Decimal, DataValueType.Decimal);

                section.Method("Floor", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Floor"))
                    .UnaryOverloads(DataValueType.Double, DataValueType.Long, DataValueType.Double)
                    .UnaryOverloads(DataValueType.Decimal, DataValueType.Decimal);

                section.Method("Ln", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Ln"))
                    .UnaryOverloads(DataValueType.Double, DataValueType.Long, DataValueType.Double)
                    .UnaryOverloads(DataValueType.Decimal, DataValueType.Decimal);

                // Log chains three calls on one method. It gets the same one-argument pair as
                // Ceil, plus a two-argument form that returns Decimal for any numeric pairing.
                section.Method("Log", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Log"))
                    .UnaryOverloads(DataValueType.Double, DataValueType.Long, DataValueType.Double)
                    .UnaryOverloads(DataValueType.Decimal, DataValueType.Decimal)
                    .BinaryOverloads(DataValueType.Decimal, DataValueType.NumericTypes, DataValueType.NumericTypes);

                // BinaryFunction is given a single type per call, unlike the overload calls, which
                // list a result type and argument types. This adds one Power signature each for
                // Double, Long and Decimal.
                section.Method("Power", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Power"))
                    .BinaryFunction(DataValueType.Double)
                    .BinaryFunction(DataValueType.Long)
                    .BinaryFunction(DataValueType.Decimal);

                // The two-argument Round form is declared only with a Decimal first argument and
                // an Int second argument, and it returns Decimal.
                section.Method("Round", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Round"))
                    .UnaryOverloads(DataValueType.Double, DataValueType.Long, DataValueType.Double)
                    .UnaryOverloads(DataValueType.Decimal, DataValueType.Decimal)
                    .BinaryOverload(DataValueType.Decimal, DataValueType.Decimal, DataValueType.Int);

                section.Method("Sign", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Sign"))
                    .UnaryOverloads(DataValueType.Double, DataValueType.Long, DataValueType.Double)
                    .UnaryOverloads(DataValueType.Decimal, DataValueType.Decimal);

                section.Method("Sqrt", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Sqrt"))
                    .UnaryOverloads(DataValueType.Double, DataValueType.Long, DataValueType.Double)
                    .UnaryOverloads(DataValueType.Decimal, DataValueType.Decimal);

                // Scale takes any numeric type and is declared with a Double result.
                section.Method("Scale", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Scale"))
                    .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

                section.Method("ATan", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "ATan"))
                    .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

                // ATan2 and ATan2d pass a single numeric type list to BinaryOverloads, whereas
                // Corr and Div pass NumericTypes twice.
                section.Method("ATan2", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "ATan2"))
                    .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

                section.Method("ATan2d", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "ATan2d"))
                    .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

                // This and the six degree-based trigonometric functions below build their
                // description from the adapter's ResourceFunctionDescription, not from this
                // assembly's PostgreSqlFunctionDescription. Editing that resource therefore leaves
                // these seven descriptions unchanged.
                section.Method("Sind", null, Strings.FormatInvariant(Adapter.ResourceFunctionDescription, "Sind"))
                    .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

                section.Method("Cosd", null, Strings.FormatInvariant(Adapter.ResourceFunctionDescription, "Cosd"))
                    .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

                section.Method("Tand", null, Strings.FormatInvariant(Adapter.ResourceFunctionDescription, "Tand"))
                    .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

                section.Method("Cotd", null, Strings.FormatInvariant(Adapter.ResourceFunctionDescription, "Cotd"))
                    .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

                section.Method("Asind", null, Strings.FormatInvariant(Adapter.ResourceFunctionDescription, "Asind"))
                    .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

                section.Method("Acosd", null, Strings.FormatInvariant(Adapter.ResourceFunctionDescription, "Acosd"))
                    .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

                section.Method("Atand", null, Strings.FormatInvariant(Adapter.ResourceFunctionDescription, "Atand"))
                    .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            }

            /// <summary>
            /// The base text functions are registered first, then the PostgreSQL-specific ones
            /// below.
            /// </summary>
            protected override void RegisterTextFunctions(DataAdapterMethodRegistrar.SectionRegistrar section)
            {
                base.RegisterTextFunctions(section);

                // Uses the singular UnaryOverload, giving Ascii exactly one signature: a String
                // argument and an Int result.
                section.Method("Ascii", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Ascii"))
                    .UnaryOverload(DataValueType.Int, DataValueType.String);

                // Bit_length, Char_length and Octet_length all report an Int result for a String
                // argument.
                section.Method("Bit_length", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Bit_length"))
                    .UnaryOverloads(DataValueType.Int, DataValueType.String);

                section.Method("Char_length", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Char_length"))
                    .UnaryOverloads(DataValueType.Int, DataValueType.String);

                section.Method("Octet_length", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Octet_length"))
                    .UnaryOverloads(DataValueType.Int, DataValueType.String);

                // UnaryFunction is given one type, String, for Reverse.
                section.Method("Reverse", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Reverse"))
                    .UnaryFunction(DataValueType.String);

                // Chaining UnaryFunction and BinaryFunction gives Btrim both a one-argument and a
                // two-argument String form. To_ascii below uses the same pair.
                section.Method("Btrim", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Btrim"))
                    .UnaryFunction(DataValueType.String).BinaryFunction(DataValueType.String);

                // Chr is the inverse pairing of Ascii: an Int argument and a String result.
                section.Method("Chr", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Chr"))
                    .UnaryOverloads(DataValueType.String, DataValueType.Int);

                // Here the second argument is a string, "Left", instead of null, and the
                // description is formatted with "Left" rather than the registered name LeftStr.
                // RightStr follows the same pattern with "Right".
                section.Method("LeftStr", "Left", Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Left"))
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.Int);

                section.Method("RightStr", "Right", Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Right"))
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.Int);

                section.Method("To_ascii", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "To_ascii"))
                        .UnaryFunction(DataValueType.String).BinaryFunction(DataValueType.String);

                // To_hex accepts a Long argument and returns a String.
                section.Method("To_hex", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "To_hex"))
                    .UnaryOverloads(DataValueType.String, DataValueType.Long);

                // Overload lists the result type followed by every argument type. Substr therefore
                // gets a two-argument form (String, Int) and a three-argument form (String, Int,
                // Int), both returning String.
                section.Method("Substr", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Substr"))
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.Int)
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.Int);

                // Translate takes three String arguments and returns a String.
                section.Method("Translate", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Translate"))
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String);

                // Convert is declared with a Binary result from three String arguments.
                section.Method("Convert", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Convert"))
                    .Overload(DataValueType.Binary, DataValueType.String, DataValueType.String, DataValueType.String);

                // Convert_From uses BinaryFunction with String. Convert_To uses BinaryOverload
                // with only a Binary result type and a String type, so the two are declared in
                // different ways.
                section.Method("Convert_From", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Convert_From"))
                    .BinaryFunction(DataValueType.String);

                section.Method("Convert_To", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Convert_To"))
                    .BinaryOverload(DataValueType.Binary, DataValueType.String);
            }

            /// <summary>
            /// The base date and time functions are registered first. Only Millennium is added
            /// here.
            /// </summary>
            protected override void RegisterDateAndTimeFunctions(DataAdapterMethodRegistrar.SectionRegistrar section)
            {
                base.RegisterDateAndTimeFunctions(section);

                // Millennium reports an Int result for any of the time types covered by TimeTypes.
                section.Method("Millennium", null, Strings.FormatInvariant(Resources.PostgreSqlFunctionDescription, "Millennium"))
                    .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            }
        }
    }
}
