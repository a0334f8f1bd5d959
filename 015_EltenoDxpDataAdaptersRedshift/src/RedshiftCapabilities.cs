/*
 * Declares which query features and server functions the Redshift adapter offers on top of the
 * PostgreSQL base. The constructor builds a nested method registrar and passes its result to the
 * base capabilities, while GetSqlQueryCapabilitiesCore adjusts the base query capabilities and
 * returns a frozen copy. The registrar runs the base registration and then adds an aggregation
 * section and a spatial section. Each per-section override except the math one calls its base
 * method before appending Redshift functions and custom ones. Entries are declared by calling
 * section.Method with a name, an optional alias and a description, then chaining overloads whose
 * first type reads as the result and the rest as arguments.
 */
using System;
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using RedshiftStrings = Elteno.Dxp.Data.Adapters.Redshift.Properties.Resources;

namespace Elteno.Dxp.Data.Adapters.Redshift
{
    /// <summary>
    /// Capabilities of the Redshift adapter.
    /// </summary>
    internal sealed class RedshiftCapabilities : PostgreSqlBase.PostgreSqlBaseCapabilities
	{
	    /// <summary>
	    /// Constructs a new instance of the <see cref="RedshiftCapabilities"/> class.
	    /// </summary>
	    public RedshiftCapabilities(RedshiftAdapter adapter)
            : base(adapter, new RedshiftMethodRegistrar(adapter).Build())
        {
	    }

        /// <summary>
        /// Starts from the query capabilities the PostgreSQL base reports and assigns only four of
        /// them, so any base value not named below reaches callers unchanged. Nothing in this
        /// override stores the result, so each call builds a new object from a fresh base result. A
        /// new Redshift flag or limit belongs between the AsMutable and AsImmutable calls, since
        /// only the writable form is assigned to here.
        /// </summary>
        protected override SqlQueryCapabilities GetSqlQueryCapabilitiesCore()
        {
            // The base result is converted to its writable form so the property setters below can
            // run. Because the assignments come after the base call, the four values set here
            // replace whatever the base chose for them. A base limit is overwritten, not combined,
            // so 10000 and 3000 are the values callers see whether the base reported larger or
            // smaller ones.
            var sqlQueryCapabilities = base.GetSqlQueryCapabilitiesCore().AsMutable();

            // Binning is switched on regardless of the base value. The registrar's
            // RegisterBinningFunctions override further down adds BinByDateTime and
            // BinBySubstring, so the flag and the extra binning signatures both live in this
            // class.
            sqlQueryCapabilities.SupportsBinning = true;
            // Tuple support is likewise forced to true whatever the base reported. Unlike binning,
            // no registration in this class is tied to tuples, so this flag is the only
            // tuple-related setting made here.
            sqlQueryCapabilities.SupportsTuples = true;

            // https://docs.aws.amazon.com/redshift/latest/dg/c_redshift-sql.html#c_redshift-sql-expression-limits
            sqlQueryCapabilities.MaximumMarkingInQuerySize = 10000;
            // https://docs.aws.amazon.com/redshift/latest/dg/r_WHERE_synopsis.html
            sqlQueryCapabilities.MaximumMarkingWhereClauseSize = 3000;

            // AsImmutable turns the adjusted object back into the read-only form the method
            // returns. Callers receive the base values plus the two flags and the two marking
            // limits assigned above, so any further adjustment has to be made before this call.
            return sqlQueryCapabilities.AsImmutable();
        }

        /// <summary>
        /// Holds the Redshift function catalog as overrides of the PostgreSQL base registrar's
        /// hooks. Each RedshiftCapabilities constructor creates one instance and passes its Build
        /// result as an argument to the base constructor. C# evaluates base-constructor arguments
        /// first, so the whole catalog is assembled before the base capabilities constructor body
        /// runs. Within RegisterMethodsCore the base sections are registered first and the
        /// aggregation and spatial sections follow.
        /// </summary>
        private class RedshiftMethodRegistrar : PostgreSqlBase.PostgreSqlBaseMethodRegistrar
		{
            /// <summary>
            /// The parameter is typed as the base adapter, so the RedshiftAdapter handed over by
            /// the outer constructor must be implicitly convertible to PostgreSqlBaseAdapter. The
            /// constructor stores nothing itself and only forwards the adapter to the base
            /// registrar.
            /// </summary>
            public RedshiftMethodRegistrar(PostgreSqlBase.PostgreSqlBaseAdapter adapter) : base (adapter) { }

            /// <inheritdoc />
            protected override void RegisterMethodsCore(DataAdapterMethodRegistrar methodRegistrar)
            {
                // Running the base first puts every section it creates ahead of the two sections
                // added below. The two static helpers receive the section registrars that
                // methodRegistrar.Section returns, with their titles taken from the Redshift
                // resource strings, and they add entries only to the section they are given.
                base.RegisterMethodsCore(methodRegistrar);

                // Register additional functions
                RegisterAggregationFunctions(methodRegistrar.Section(RedshiftStrings.Section_AggregationFunctions, DataAdapterMethodCategory.Aggregation));
                // The aggregation section gets the Aggregation category and the spatial
                // section, whose functions work on single column values, the Column category.
                RegisterSpatialFunctions(methodRegistrar.Section(RedshiftStrings.Section_SpatialFunctions, DataAdapterMethodCategory.Column));
            }

            /// <inheritdoc />
            protected override void RegisterStatisticalFunctions(DataAdapterMethodRegistrar.SectionRegistrar section)
            {
                // Calling the base first keeps the PostgreSQL statistical entries, and the
                // Redshift entries below are then added through the same section registrar. The
                // additions fall into four groups: the two percentile names, Median, the deviation
                // and variance names, and three two-argument Double functions for covariance and
                // correlation. That last group takes its descriptions from custom-function
                // resources instead of the shared formatted text.
                base.RegisterStatisticalFunctions(section);

                // Functions from Amazon Redshift
                #region Redshift functions

                // https://docs.aws.amazon.com/redshift/latest/dg/r_Aggregate_Functions.html
                foreach (var name in new[]
                {
                    // https://docs.aws.amazon.com/redshift/latest/dg/r_Approximate_Percentile_Disc.html
                    "Approximate_Percentile_Disc",
                    // https://docs.aws.amazon.com/redshift/latest/dg/r_Percentile_Cont.html
                    "Percentile_Cont"
                })
                {
                    // Each of the two percentile names gets one method whose description is the
                    // shared Redshift text formatted with that name. The first chained call passes
                    // Double, an array holding only Double, and NumericTypes to BinaryOverloads.
                    // The two single overloads then take a Double first argument with a Date or
                    // DateTime second one and give that same date type back. For example,
                    // Percentile_Cont called with a Double and a DateTime resolves to the DateTime
                    // form.
                    section.Method(name, null,
                                   Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, name))
                        .BinaryOverloads(DataValueType.Double, new[] { DataValueType.Double }, DataValueType.NumericTypes)
                        .BinaryOverload(DataValueType.Date, DataValueType.Double, DataValueType.Date)
                        .BinaryOverload(DataValueType.DateTime, DataValueType.Double, DataValueType.DateTime);
                }

                // https://docs.aws.amazon.com/redshift/latest/dg/r_MEDIAN.html
                section.Method("Median", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Median"))
                    .UnaryOverloads(DataValueType.Decimal, DataValueType.Int, DataValueType.Long)
                    .UnaryOverloads(DataValueType.Double, DataValueType.Float, DataValueType.Double)
                    .UnaryOverloads(DataValueType.Date, DataValueType.Date)
                    .UnaryOverloads(DataValueType.DateTime, DataValueType.DateTime)
                    .UnaryFunction(DataValueType.Decimal);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_STDDEV_SAMP_function.html
                // https://docs.aws.amazon.com/redshift/latest/dg/r_STDDEV_POP_function.html
                // https://docs.aws.amazon.com/redshift/latest/dg/r_VAR_POP.html
                // https://docs.aws.amazon.com/redshift/latest/dg/r_VAR_SAMP.html
                foreach (var name in new[]
                {
                    "Stddev_pop", "Stddev_samp", "Var_pop", "Var_samp"
                })
                {
                    // The four deviation and variance names share one shape: Long and Double
                    // inputs map to Double, and Decimal maps to Decimal. They pass true as the
                    // fourth argument to section.Method, as do ListAgg, the bit and bool
                    // aggregates and ApproximateCount. Median, the percentile names, the
                    // covariance and correlation entries and CountIf omit it.
                    section.Method(name, null,
                                   Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, name), true)
                        .UnaryOverloads(DataValueType.Double, DataValueType.Long, DataValueType.Double)
                        .UnaryOverloads(DataValueType.Decimal, DataValueType.Decimal);
                }

                // https://docs.aws.amazon.com/redshift/latest/dg/r_COVAR_POP.html
                // This is a custom function to SQL servers
                section.Method("Covar_pop", null, RedshiftStrings.CustomFunctionCovarPop)
                    .BinaryFunction(DataValueType.Double);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_COVAR_SAMP.html
                // This is a custom function to SQL servers
                section.Method("Covar_samp", null, RedshiftStrings.CustomFunctionCovarSamp)
                    .BinaryFunction(DataValueType.Double);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_CORR.html
                // This is a custom function to SQL servers
                section.Method("Corr", null, RedshiftStrings.CustomFunctionCorr)
                    .BinaryFunction(DataValueType.Double);
                #endregion
            }

            /// <inheritdoc />
            protected override void RegisterMathFunctions(DataAdapterMethodRegistrar.SectionRegistrar section)
            {
                // https://docs.aws.amazon.com/redshift/latest/dg/c_Math_functions.html
                // Functions from Amazon Redshift
                #region Redshift functions

                // https://docs.aws.amazon.com/redshift/latest/dg/r_ABS.html
                section.Method("Abs", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Abs"))
                    .UnaryFunctions(DataValueType.NumericTypes);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_ACOS.html
                section.Method("ACos", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "ACos"))
                    .UnaryFunction(DataValueType.Double);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_ASIN.html
                section.Method("ASin", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "ASin"))
                    .UnaryFunction(DataValueType.Double);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_ATAN.html
                section.Method("ATan", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "ATan"))
                    .UnaryFunction(DataValueType.Double);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_ATAN2.html
                section.Method("ATan2", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "ATan2"))
                    .BinaryFunctions(DataValueType.Double);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_CBRT.html
                section.Method("Cbrt", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Cbrt"))
                    .UnaryFunction(DataValueType.Double);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_CEILING_FLOOR.html
                section.Method("Ceil", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Ceil"))
                    .UnaryOverload(DataValueType.Int, DataValueType.Double);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_CEILING_FLOOR.html
                section.Method("Ceiling", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Ceiling"))
                    .UnaryOverload(DataValueType.Int, DataValueType.Double);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_CHECKSUM.html
                section.Method("Checksum", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Checksum"))
                    .UnaryOverloads(DataValueType.Int, DataValueType.String, DataValueType.Int, DataValueType.Decimal);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_COS.html
                section.Method("Cos", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Cos"))
                    .UnaryFunction(DataValueType.Double);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_COT.html
                section.Method("Cot", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Cot"))
                    .UnaryFunction(DataValueType.Double);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_DEGREES.html
                section.Method("Degrees", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Degrees"))
                    .UnaryFunction(DataValueType.Double);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_DEXP.html
                section.Method("DExp", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "DExp"))
                    .UnaryFunction(DataValueType.Double);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_DLOG1.html
                section.Method("DLog1", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "DLog1"))
                    .UnaryFunctions(DataValueType.Long, DataValueType.Double, DataValueType.Int, DataValueType.Float);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_DLOG10.html
                section.Method("DLog10", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "DLog10"))
                    .UnaryFunction(DataValueType.Double);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_EXP.html
                section.Method("Exp", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Exp"))
                    .UnaryOverloads(DataValueType.Double, DataValueType.Int, DataValueType.Decimal, DataValueType.Double);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_CEILING_FLOOR.html
                section.Method("Floor", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Floor"))
                    .UnaryOverload(DataValueType.Int, DataValueType.Double);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_LN.html
                section.Method("Ln", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Ln"))
                    .UnaryFunctions(DataValueType.Long, DataValueType.Double, DataValueType.Int, DataValueType.Float);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_LOG.html
                section.Method("Log", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Log"))
                    .UnaryFunction(DataValueType.Double);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_MOD_function.html
                section.Method("Mod", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Mod"))
                    .BinaryFunctions(DataValueType.Int, DataValueType.Long, DataValueType.Decimal);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_PI.html
                section.Method("Pi", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Pi"))
                    .Overload(DataValueType.Double);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_POWER.html
                section.Method("Power", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Power"))
                    .BinaryOverloads(DataValueType.Double, DataValueType.Int, DataValueType.Decimal, DataValueType.Double,
                                     DataValueType.Float);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_RADIANS.html
                section.Method("Radians", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Radians"))
                    .UnaryFunction(DataValueType.Double);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_RANDOM.html
                section.Method("Random", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Random"))
                    .Overload(DataValueType.Double);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_ROUND.html
                section.Method("Round", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Round"))
                    .UnaryFunctions(DataValueType.Int, DataValueType.Decimal, DataValueType.Float)
                    .BinaryFunctions(DataValueType.Int, DataValueType.Decimal, DataValueType.Float);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_SIN.html
                section.Method("Sin", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Sin"))
                    .UnaryFunction(DataValueType.Double);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_SIGN.html
                section.Method("Sign", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Sign"))
                    .UnaryOverloads(DataValueType.Int, DataValueType.NumericTypes);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_SQRT.html
                section.Method("Sqrt", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Sqrt"))
                    .UnaryOverloads(DataValueType.Double, DataValueType.Int, DataValueType.Long, DataValueType.Float,
                                    DataValueType.Double);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_TAN.html
                section.Method("Tan", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Tan"))
                    .UnaryFunction(DataValueType.Double);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_TO_HEX.html
                section.Method("To_Hex", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "To_Hex"))
                    .UnaryOverloads(DataValueType.String, DataValueType.Int, DataValueType.Long);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_TRUNC.html
                section.Method("Trunc", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Trunc"))
                    .UnaryFunctions(DataValueType.Int, DataValueType.Long, DataValueType.Float, DataValueType.Double,
                                    DataValueType.Decimal)
                    .BinaryOverload(DataValueType.Int, DataValueType.Int, DataValueType.Int)
                    .BinaryOverload(DataValueType.Long, DataValueType.Long, DataValueType.Int)
                    .BinaryOverload(DataValueType.Float, DataValueType.Float, DataValueType.Int)
                    .BinaryOverload(DataValueType.Double, DataValueType.Double, DataValueType.Int)
                    .BinaryOverload(DataValueType.Decimal, DataValueType.Decimal, DataValueType.Int)
                    .UnaryOverloads(DataValueType.Date, DataValueType.DateTime);

                // https://docs.aws.amazon.com/redshift/latest/dg/hash-functions.html
                section.Method("Fnv_Hash", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Fnv_Hash"))
                    .BinaryOverloads(DataValueType.Long, DataValueType.AllTypes, new[] { DataValueType.Long })
                    .UnaryOverloads(DataValueType.Long, DataValueType.AllTypes);

                // https://docs.aws.amazon.com/redshift/latest/dg/SHA.html
                section.Method("SHA", null,
                               Strings.FormatInvariant(RedshiftStrings.SynonymFunctionDescription, "SHA1"))
                    .UnaryFunction(DataValueType.String);

                // https://docs.aws.amazon.com/redshift/latest/dg/SHA1.html
                section.Method("SHA1", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "SHA1"))
                    .UnaryFunction(DataValueType.String);

                // https://docs.aws.amazon.com/redshift/latest/dg/SHA2.html
                section.Method("SHA2", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "SHA2"))
                    .BinaryOverload(DataValueType.String, DataValueType.String, DataValueType.Int);

                #endregion

                // Custom function missing from Amazon Redshift
                #region Custom functions

                // https://www.ibm.com/support/knowledgecenter/en/SSEPGG_10.5.0/com.ibm.db2.luw.sql.ref.doc/doc/r0000867.html
                section.Method("ACosH", null, RedshiftStrings.CustomFunctionACosH).UnaryFunction(DataValueType.Double);
                // The hyperbolic entries, like the other named custom definitions in this region,
                // take their description straight from a dedicated resource string instead of
                // formatting RedshiftFunctionDescription with the name. Their text is therefore
                // whatever those resources hold and is not tied to the method name. Each of the
                // six takes one Double and yields Double.
                section.Method("ASinH", null, RedshiftStrings.CustomFunctionASinH).UnaryFunction(DataValueType.Double);
                section.Method("ATanH", null, RedshiftStrings.CustomFunctionATanH).UnaryFunction(DataValueType.Double);
                // CosH, SinH and TanH complete the six hyperbolic entries, each with its own
                // description resource and the same one-Double shape, so a further one follows
                // this exact one-line pattern.
                section.Method("CosH", null, RedshiftStrings.CustomFunctionCosH).UnaryFunction(DataValueType.Double);
                section.Method("SinH", null, RedshiftStrings.CustomFunctionSinH).UnaryFunction(DataValueType.Double);
                section.Method("TanH", null, RedshiftStrings.CustomFunctionTanH).UnaryFunction(DataValueType.Double);

                // Is_Inf lists only a Double argument with a Bool result. No Float, Decimal or
                // integer forms are chained, unlike Div below, which spans NumericTypes.
                section.Method("Is_Inf", null, RedshiftStrings.CustomFunctionIsInf)
                    .UnaryOverloads(DataValueType.Bool, DataValueType.Double);
                // Is_NaN has the same single Double-to-Bool form as Is_Inf, with its own custom
                // description resource.
                section.Method("Is_NaN", null, RedshiftStrings.CustomFunctionIsNaN)
                    .UnaryOverloads(DataValueType.Bool, DataValueType.Double);

                // Missing core math functions
                section.Method("Bit_Count", null, RedshiftStrings.CustomFunctionBitCount)
                    .UnaryOverloads(DataValueType.Int, DataValueType.Int);
                // Div yields Int for the argument types in NumericTypes. Safe_Divide and
                // IEEE_Divide, which come next, yield Double for the same set. Changing the Int
                // here changes the declared result for the whole NumericTypes set at once, not for
                // a single type.
                section.Method("Div", null, RedshiftStrings.CustomFunctionDiv)
                    .BinaryOverloads(DataValueType.Int, DataValueType.NumericTypes);
                // Safe_Divide declares a Double result over NumericTypes, which keeps fractional
                // results that Div's Int result would not carry.
                section.Method("Safe_Divide", null, RedshiftStrings.CustomFunctionSafeDivide)
                    .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
                // IEEE_Divide is kept as its own entry with its own description resource, although
                // its chained overloads equal Safe_Divide's, so only the name and that resource
                // tell the two apart here.
                section.Method("IEEE_Divide", null, RedshiftStrings.CustomFunctionIeeeDivide)
                    .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

                // Greatest and Least with one up to ten arguments of the same type
                // https://docs.aws.amazon.com/redshift/latest/dg/UDF-creating-a-scalar-udf.html
                foreach (var type in DataValueType.AllTypes)
                {
                    // Greatest and Least take between one and ten arguments of a single type and
                    // return that type. For each type in AllTypes the loop runs i from 1 to 10, so
                    // each name gets ten overloads per type. With Int and i = 3 the call becomes
                    // Overload(Int, [Int, Int, Int]). Mixed-type argument lists are not declared,
                    // and more than ten arguments have no overload, so the upper bound of this
                    // loop sets the maximum arity.
                    for (var i = 1; i <= 10; i++)
                    {
                        // Enumerable.Repeat yields i copies of the current type, and ToArray
                        // materialises them into a new array on every pass. The same array
                        // instance is then handed to both the Greatest call and the Least call.
                        var overload = Enumerable.Repeat(type, i).ToArray();
                        // Greatest is named without alias or description. section.Method is called
                        // again on each of the ten passes for every type, rather than being kept
                        // as one builder in a local the way ListAgg is.
                        section.Method("Greatest").Overload(type, overload);
                        // Least receives the identical signature right after Greatest, so the two
                        // functions end up with overload sets of the same length and shape for
                        // every type.
                        section.Method("Least").Overload(type, overload);
                    }
                }

                // Missing core math functions
                section.Method("From_Hex", null, RedshiftStrings.CustomFunctionFromHex)
                    .UnaryOverload(DataValueType.Long, DataValueType.String);
                #endregion
            }

            /// <inheritdoc />
            protected override void RegisterTextFunctions(DataAdapterMethodRegistrar.SectionRegistrar section)
            {
                // Text functions start from the PostgreSQL list through the base call. The
                // Redshift entries follow, including the regular expression and JSON helpers, and
                // the custom string predicates come last.
                base.RegisterTextFunctions(section);

                // https://docs.aws.amazon.com/redshift/latest/dg/String_functions_header.html
                // Functions from Amazon Redshift
                #region Redshift functions

                // https://docs.aws.amazon.com/redshift/latest/dg/r_CHAR_LENGTH_function.html
                section.Method("Char_length", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Char_length"))
                    .UnaryOverloads(DataValueType.Int, DataValueType.String);

                // https://www.ibm.com/support/knowledgecenter/SSCRJT_6.0.0/com.ibm.swg.im.bigsql.ref.doc/doc/bsql_bpchartxtcmp.html
                section.Method("Btrim", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Btrim"))
                    .UnaryFunction(DataValueType.String)
                    .BinaryFunction(DataValueType.String);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_CHR.html
                section.Method("Chr", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Chr"))
                    .UnaryOverloads(DataValueType.String, DataValueType.Int);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_LEFT_function.html
                section.Method("LeftStr", "Left",
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Left"))
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.Int);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_RIGHT.html
                section.Method("RightStr", "Right",
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Right"))
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.Int);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_REVERSE.html
                section.Method("Reverse", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Reverse"))
                    .UnaryFunction(DataValueType.String);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_TRANSLATE.html
                section.Method("Translate", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Translate"))
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_BPCHARCMP.html
                // Need another function name to enable method registration in DataAdapterMethodRegistrar
                // i.e. the default string comparison operator
                section.Method("BpCharCmp", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "BpCharCmp"))
                    .BinaryOverload(DataValueType.Int, DataValueType.String, DataValueType.String);
                // Bttext_Pattern_Cmp is declared with the same Int result and two String arguments
                // as BpCharCmp. It uses the synonym description formatted with BpCharCmp, so the
                // catalog points users of this name to that entry.
                section.Method("Bttext_Pattern_Cmp", null,
                               Strings.FormatInvariant(RedshiftStrings.SynonymFunctionDescription, "BpCharCmp"))
                    .BinaryOverload(DataValueType.Int, DataValueType.String, DataValueType.String);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_CHARINDEX.html
                section.Method("CharIndex", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "CharIndex"))
                    .BinaryOverload(DataValueType.Int, DataValueType.String, DataValueType.String);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_CRC32.html
                section.Method("CRC32", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "CRC32"))
                    .UnaryFunction(DataValueType.String);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_LPAD.html
                section.Method("LPAD", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "LPAD"))
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.String)
                    .BinaryOverload(DataValueType.String, DataValueType.String, DataValueType.Int);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_RPAD.html
                section.Method("RPAD", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "RPAD"))
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.String)
                    .BinaryOverload(DataValueType.String, DataValueType.String, DataValueType.Int);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_OCTET_LENGTH.html
                section.Method("Octet_Length", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Octet_Length"))
                    .UnaryOverloads(DataValueType.Int, DataValueType.String);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_POSITION.html
                section.Method("Position", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Position"))
                    .BinaryOverload(DataValueType.Int, DataValueType.String, DataValueType.String);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_QUOTE_IDENT.html
                section.Method("Quote_Ident", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Quote_Ident"))
                    .UnaryFunction(DataValueType.String);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_QUOTE_LITERAL.html
                section.Method("Quote_Literal", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Quote_Literal"))
                    .UnaryFunction(DataValueType.String);

                // https://docs.aws.amazon.com/redshift/latest/dg/REGEXP_COUNT.html
                section.Method("Regexp_Count", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Regexp_Count"))
                    .Overload(DataValueType.Int, DataValueType.String, DataValueType.String,
                              DataValueType.Int)
                    .BinaryOverload(DataValueType.Int, DataValueType.String, DataValueType.String);

                // https://docs.aws.amazon.com/redshift/latest/dg/REGEXP_INSTR.html
                section.Method("Regexp_Instr", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Regexp_Instr"))
                    .Overload(DataValueType.Int, DataValueType.String, DataValueType.String,
                              DataValueType.Int, DataValueType.Int, DataValueType.Int, DataValueType.String)
                    .Overload(DataValueType.Int, DataValueType.String, DataValueType.String,
                              DataValueType.Int, DataValueType.Int, DataValueType.Int)
                    .Overload(DataValueType.Int, DataValueType.String, DataValueType.String,
                              DataValueType.Int, DataValueType.Int)
                    .Overload(DataValueType.Int, DataValueType.String, DataValueType.String,
                              DataValueType.Int)
                    .BinaryOverload(DataValueType.Int, DataValueType.String, DataValueType.String);

                // https://docs.aws.amazon.com/redshift/latest/dg/REGEXP_REPLACE.html
                section.Method("Regexp_Replace", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Regexp_Replace"))
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.String,
                              DataValueType.String, DataValueType.Int)
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.String,
                              DataValueType.String)
                    .BinaryOverload(DataValueType.String, DataValueType.String, DataValueType.String);

                // https://docs.aws.amazon.com/redshift/latest/dg/REGEXP_SUBSTR.html
                section.Method("Regexp_Substr", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Regexp_Substr"))
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.String,
                              DataValueType.Int, DataValueType.Int, DataValueType.String,
                              DataValueType.String, DataValueType.String)
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.String,
                              DataValueType.Int, DataValueType.Int, DataValueType.String,
                              DataValueType.String)
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.String,
                              DataValueType.Int, DataValueType.Int, DataValueType.String)
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.String,
                              DataValueType.Int, DataValueType.Int)
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.String,
                              DataValueType.Int)
                    .BinaryFunction(DataValueType.String);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_REPEAT.html
                section.Method("Replicate", null,
                               Strings.FormatInvariant(RedshiftStrings.SynonymFunctionDescription, "Repeat"))
                    .BinaryOverload(DataValueType.String, DataValueType.String, DataValueType.Int);

                // https://docs.aws.amazon.com/redshift/latest/dg/SPLIT_PART.html
                section.Method("Split_Part", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Split_Part"))
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.String,
                              DataValueType.Int);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_STRTOL.html
                section.Method("Strtol", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Strtol"))
                    .BinaryOverload(DataValueType.Long, DataValueType.String, DataValueType.Int);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_SUBSTRING.html
                section.Method("Substring", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Substring"))
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.Int);

                // https://docs.aws.amazon.com/redshift/latest/dg/IS_VALID_JSON.html
                section.Method("Is_Valid_JSON", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Is_Valid_JSON"))
                    .UnaryOverload(DataValueType.Bool, DataValueType.String);

                // https://docs.aws.amazon.com/redshift/latest/dg/IS_VALID_JSON_ARRAY.html
                section.Method("Is_Valid_JSON_Array", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Is_Valid_JSON_Array"))
                    .UnaryOverload(DataValueType.Bool, DataValueType.String);

                // https://docs.aws.amazon.com/redshift/latest/dg/JSON_ARRAY_LENGTH.html
                section.Method("JSON_Array_Length", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "JSON_Array_Length"))
                    .BinaryOverload(DataValueType.Int, DataValueType.String, DataValueType.Bool)
                    .UnaryOverload(DataValueType.Int, DataValueType.String);

                // https://docs.aws.amazon.com/redshift/latest/dg/JSON_EXTRACT_ARRAY_ELEMENT_TEXT.html
                section.Method("JSON_Extract_Array_Element_Text", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "JSON_Extract_Array_Element_Text"))
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.Bool)
                    .BinaryOverload(DataValueType.String, DataValueType.String, DataValueType.Int);

                // https://docs.aws.amazon.com/redshift/latest/dg/JSON_EXTRACT_PATH_TEXT.html
                section.Method("JSON_Extract_Path_Text", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "JSON_Extract_Path_Text"))
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.Bool)
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.Bool)
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.Bool)
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.Bool)
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.Bool)
                    .BinaryFunction(DataValueType.String);
                #endregion

                // Custom function missing from Amazon Redshift
                #region Custom functions
                section.Method("Ends_With", null, RedshiftStrings.CustomFunctionEndsWith)
                    .BinaryOverload(DataValueType.Bool, DataValueType.String);
                // Starts_With copies Ends_With's registration shape: a Bool result with String
                // passed as the single argument type, plus its own custom description.
                // Regexp_Contains below spells out both String arguments explicitly instead.
                section.Method("Starts_With", null, RedshiftStrings.CustomFunctionStartsWith)
                    .BinaryOverload(DataValueType.Bool, DataValueType.String);

                // Missing core string functions

                // https://cloud.google.com/bigquery/docs/reference/standard-sql/string_functions#regexp_contains
                section.Method("Regexp_Contains", null, RedshiftStrings.CustomFunctionRegexpContains)
                    .BinaryOverload(DataValueType.Bool, DataValueType.String, DataValueType.String);
                #endregion
            }

            /// <inheritdoc />
            protected override void RegisterDateAndTimeFunctions(DataAdapterMethodRegistrar.SectionRegistrar section)
            {
                // Date functions extend the base list. Trunc appears again near the end of this
                // section with a DateTime argument and a Date result, the same pairing that closes
                // the math section's Trunc chain.
                base.RegisterDateAndTimeFunctions(section);

                // https://docs.aws.amazon.com/redshift/latest/dg/Date_functions_header.html
                // Functions from Amazon Redshift
                #region Redshift functions

                // https://docs.aws.amazon.com/redshift/latest/dg/r_CENTURY_EPOCH_function.html
                section.Method("Millennium", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Millennium"))
                    .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_MAKE_DATE.html
                section.Method("Date", null, RedshiftStrings.CustomFunctionDate)
                    .Overload(DataValueType.Date, DataValueType.Int, DataValueType.Int, DataValueType.Int);

                // https://cloud.google.com/bigquery/docs/reference/standard-sql/date_functions#date_from_unix_date
                section.Method("Date_From_Unix_Date", null, RedshiftStrings.CustomFunctionDateFromUnixDate)
                    .Overload(DataValueType.Date, DataValueType.Int);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_ADD_MONTHS.html
                section.Method("Add_Months", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Add_Months"))
                    .BinaryOverload(DataValueType.DateTime, DataValueType.Date, DataValueType.Int)
                    .BinaryOverload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.Int);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_CONVERT_TIMEZONE.html
                section.Method("AtTimeZone", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "AtTimeZone"))
                    .BinaryOverload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.String);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_CONVERT_TIMEZONE.html
                section.Method("Convert_Timezone", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Convert_Timezone"))
                    .Overload(DataValueType.DateTime, DataValueType.String, DataValueType.String, DataValueType.DateTime)
                    .Overload(DataValueType.DateTime, DataValueType.String, DataValueType.String, DataValueType.String)
                    .BinaryOverload(DataValueType.DateTime, DataValueType.String, DataValueType.DateTime)
                    .BinaryOverload(DataValueType.DateTime, DataValueType.String, DataValueType.String);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_DATEADD_function.html
                var dateTimePartsAndLiteralsDescription = RedshiftStrings.RedshiftFunctionDescription + Environment.NewLine + Environment.NewLine + RedshiftStrings.RedshiftDatepartLiteralDescription;
                // The description here is the shared Redshift text followed by a blank line and
                // the datepart literal text. The two are joined before formatting, so the method
                // name is inserted into the combined string in one FormatInvariant call.
                // Environment.NewLine makes the separator the platform's line ending. DateAdd,
                // DateDiff, Date_Part, Date_Trunc and Extract reuse this text. DateAdd takes a
                // String, an Int and either a Date or a DateTime, and returns DateTime in both
                // forms.
                section.Method("DateAdd", null,
                               Strings.FormatInvariant(dateTimePartsAndLiteralsDescription, "DateAdd"))
                    .Overload(DataValueType.DateTime, DataValueType.String, DataValueType.Int, DataValueType.Date)
                    .Overload(DataValueType.DateTime, DataValueType.String, DataValueType.Int, DataValueType.DateTime);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_DATEDIFF_function.html
                section.Method("DateDiff", null,
                               Strings.FormatInvariant(dateTimePartsAndLiteralsDescription, "DateDiff"))
                    .Overload(DataValueType.Long, DataValueType.String, DataValueType.Date, DataValueType.DateTime)
                    .Overload(DataValueType.Long, DataValueType.String, DataValueType.DateTime, DataValueType.DateTime);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_DATE_CMP.html
                section.Method("Date_Cmp", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Date_Cmp"))
                    .BinaryOverload(DataValueType.Int, DataValueType.Date, DataValueType.Date);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_DATE_CMP_TIMESTAMP.html
                section.Method("Date_Cmp_Timestamp", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Date_Cmp_Timestamp"))
                    .BinaryOverload(DataValueType.Int, DataValueType.Date, DataValueType.DateTime);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_DATE_PART_YEAR.html
                section.Method("Date_Part_Year", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Date_Part_Year"))
                    .UnaryOverload(DataValueType.Int, DataValueType.Date);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_DATE_PART_function.html
                section.Method("Date_Part", null,
                               Strings.FormatInvariant(dateTimePartsAndLiteralsDescription, "Date_Part"))
                    .BinaryOverload(DataValueType.Double, DataValueType.String, DataValueType.Date)
                    .BinaryOverload(DataValueType.Double, DataValueType.String, DataValueType.DateTime);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_DATE_TRUNC.html
                section.Method("Date_Trunc", null,
                               Strings.FormatInvariant(dateTimePartsAndLiteralsDescription, "Date_Trunc"))
                    .BinaryOverload(DataValueType.DateTime, DataValueType.String, DataValueType.DateTime);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_EXTRACT_function.html
                section.Method("Extract", null,
                               Strings.FormatInvariant(dateTimePartsAndLiteralsDescription, "Extract"))
                    .BinaryOverload(DataValueType.Int, DataValueType.String, DataValueType.DateTime);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_INTERVAL_CMP.html
                section.Method("Interval_Cmp", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Interval_Cmp"))
                    .BinaryOverload(DataValueType.Int, DataValueType.String, DataValueType.String);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_LAST_DAY.html
                section.Method("Last_Day", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Last_Day"))
                    .UnaryOverloads(DataValueType.Date, DataValueType.Date, DataValueType.DateTime);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_MONTHS_BETWEEN_function.html
                section.Method("Months_Between", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Months_Between"))
                    .BinaryOverloads(DataValueType.Double, DataValueType.TimeTypes, DataValueType.TimeTypes);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_NEXT_DAY.html
                section.Method("Next_Day", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Next_Day"))
                    .BinaryOverload(DataValueType.Date, DataValueType.Date, DataValueType.String)
                    .BinaryOverload(DataValueType.Date, DataValueType.DateTime, DataValueType.String);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_TIMESTAMP_CMP.html
                section.Method("Timestamp_Cmp", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Timestamp_Cmp"))
                    .BinaryOverload(DataValueType.Int, DataValueType.DateTime, DataValueType.DateTime);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_TIMESTAMP_CMP.html
                section.Method("Timestamp_Cmp_Date", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Timestamp_Cmp_Date"))
                    .BinaryOverload(DataValueType.Int, DataValueType.DateTime, DataValueType.Date);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_TIMEZONE.html
                section.Method("Timezone", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Timezone"))
                    .BinaryOverload(DataValueType.DateTime, DataValueType.String, DataValueType.DateTime);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_TO_TIMESTAMP.html
                section.Method("To_Timestamp", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "To_Timestamp"))
                    .BinaryOverload(DataValueType.DateTime, DataValueType.String, DataValueType.String);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_TRUNC_date.html
                section.Method("Trunc", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Trunc"))
                    .UnaryOverload(DataValueType.Date, DataValueType.DateTime);
                #endregion

                // Custom functions:
                // https://cloud.google.com/bigquery/docs/reference/standard-sql/date_functions
                #region Custom functions

                // https://cloud.google.com/bigquery/docs/reference/standard-sql/timestamp_functions#timestamp_micros
                section.Method("Timestamp_Micros", null, RedshiftStrings.CustomFunctionTimestampMicros)
                    .UnaryOverload(DataValueType.DateTime, DataValueType.Long);

                // https://cloud.google.com/bigquery/docs/reference/standard-sql/timestamp_functions#timestamp_millis
                section.Method("Timestamp_Millis", null, RedshiftStrings.CustomFunctionTimestampMillis)
                    .UnaryOverload(DataValueType.DateTime, DataValueType.Long);

                // https://cloud.google.com/bigquery/docs/reference/standard-sql/timestamp_functions#timestamp_seconds
                section.Method("Timestamp_Seconds", null, RedshiftStrings.CustomFunctionTimestampSeconds)
                    .UnaryOverload(DataValueType.DateTime, DataValueType.Long);

                // https://cloud.google.com/bigquery/docs/reference/standard-sql/timestamp_functions#timestamp_trunc
                section.Method("Timestamp_Trunc", null, RedshiftStrings.CustomFunctionTimestampTrunc)
                    .BinaryOverload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.String);

                // https://cloud.google.com/bigquery/docs/reference/standard-sql/date_functions#unix_date
                section.Method("Unix_Date", null, RedshiftStrings.CustomFunctionUnixDate)
                    .UnaryOverload(DataValueType.Long, DataValueType.DateTime);

                // https://cloud.google.com/bigquery/docs/reference/standard-sql/timestamp_functions#unix_micros
                section.Method("Unix_Micros", null, RedshiftStrings.CustomFunctionUnixMicros)
                    .UnaryOverload(DataValueType.Long, DataValueType.DateTime);

                // https://cloud.google.com/bigquery/docs/reference/standard-sql/timestamp_functions#unix_millis
                section.Method("Unix_Millis", null, RedshiftStrings.CustomFunctionUnixMillis)
                    .UnaryOverload(DataValueType.Long, DataValueType.DateTime);

                // https://cloud.google.com/bigquery/docs/reference/standard-sql/timestamp_functions#unix_seconds
                section.Method("Unix_Seconds", null, RedshiftStrings.CustomFunctionUnixSeconds)
                    .UnaryOverload(DataValueType.Long, DataValueType.DateTime);
                #endregion
            }

            /// <inheritdoc />
            protected override void RegisterConversionFunctions(DataAdapterMethodRegistrar.SectionRegistrar section)
            {
                // Conversion functions keep the base entries and add To_Date, To_Char and
                // To_Number. To_Char pairs a DateTime with a String in one form, and through
                // BinaryOverloads pairs each NumericTypes type with an array holding String for
                // the rest, all returning String.
                base.RegisterConversionFunctions(section);

                // https://docs.aws.amazon.com/redshift/latest/dg/Conversion_Functions.html
                // Functions from Amazon Redshift
                #region Redshift functions

                // https://docs.aws.amazon.com/redshift/latest/dg/r_TO_DATE_function.html
                section.Method("To_Date", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "To_Date"))
                    .BinaryOverload(DataValueType.Date, DataValueType.String, DataValueType.String);

                // https://docs.aws.amazon.com/redshift/latest/dg/r_TO_CHAR.html
                section.Method("To_Char", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "To_Char"))
                    .BinaryOverload(DataValueType.String, DataValueType.DateTime, DataValueType.String)
                    .BinaryOverloads(DataValueType.String, DataValueType.NumericTypes, new[] { DataValueType.String });

                // https://docs.aws.amazon.com/redshift/latest/dg/r_TO_NUMBER.html
                section.Method("To_Number", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "To_Number"))
                    .BinaryOverload(DataValueType.Double, DataValueType.String, DataValueType.String);

                #endregion
            }

            /// <inheritdoc />
            protected override void RegisterBinningFunctions(DataAdapterMethodRegistrar.SectionRegistrar section)
            {
                // The base binning methods are registered first, then the two Redshift forms
                // below. These have no alias or description, unlike most entries in this
                // registrar.
                base.RegisterBinningFunctions(section);

                // One BinByDateTime overload is declared for each type in TimeTypes, so adding a
                // type to that set widens this method without touching the loop.
                foreach (var dataValueType in DataValueType.TimeTypes)
                {
                    // Each overload returns String and takes the time value, a String and an Int.
                    // For a time type T the call reads Overload(String, T, String, Int).
                    section.Method("BinByDateTime")
                        .Overload(DataValueType.String, dataValueType, DataValueType.String, DataValueType.Int);
                }

                // BinBySubstring is declared once, outside the loop, with a String and an Int
                // giving a String, because its signature does not vary by time type.
                section.Method("BinBySubstring")
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.Int);
            }

            /// <summary>
            /// Fills the aggregation section created in RegisterMethodsCore. It is static and uses
            /// only the section passed in. ListAgg's builder is held in a local so the nested loops
            /// can keep chaining overloads onto it. The bitwise, boolean and custom counting
            /// aggregates follow.
            /// </summary>
            private static void RegisterAggregationFunctions(DataAdapterMethodRegistrar.SectionRegistrar section)
            {
                // https://docs.aws.amazon.com/redshift/latest/dg/r_LISTAGG.html
                var listAggMethod = section.Method("ListAgg", null,
                                                   Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "ListAgg"), true);

                // For each value type, the outer loop adds every four-argument form plus a shorter
                // two-argument and one-argument form. With N types in AllTypes that is N × N
                // four-argument overloads and 2 × N shorter ones. If AllTypes held 3 types,
                // ListAgg would carry 9 + 6 = 15 overloads, so growing AllTypes grows this method
                // quadratically.
                foreach (var dataValueType in DataValueType.AllTypes)
                {
                    // The inner loop varies only the fourth argument's type and keeps the value
                    // type and the String second argument fixed, so any type is accepted in that
                    // last position.
                    foreach (var inner in DataValueType.AllTypes)
                    {
                        // Each call adds a form that returns String from the value, a String and
                        // the inner type. It is chained onto the same ListAgg builder rather than
                        // starting a new section.Method call.
                        listAggMethod.Overload(DataValueType.String, dataValueType, DataValueType.String, inner);
                    }

                    // Allow skipping overflow indicator
                    listAggMethod.BinaryOverload(DataValueType.String, dataValueType, DataValueType.String)
                                 .UnaryOverload(DataValueType.String, dataValueType);
                }

                // https://docs.aws.amazon.com/redshift/latest/dg/r_Bit_Aggregate_Functions.html
                section.Method("Bit_And", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Bit_And"), true)
                    .UnaryOverloads(DataValueType.Int, DataValueType.Int, DataValueType.Long);
                // Bit_Or mirrors Bit_And: Int and Long inputs under an Int first type, with the
                // true flag passed to section.Method.
                section.Method("Bit_Or", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Bit_Or"), true)
                    .UnaryOverloads(DataValueType.Int, DataValueType.Int, DataValueType.Long);
                // Bool_And is a single-type Bool function. It passes the same true flag as the
                // other aggregates in this helper, all of which do except CountIf.
                section.Method("Bool_And", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Bool_And"), true)
                    .UnaryFunction(DataValueType.Bool);
                // Bool_Or has the same shape as Bool_And; only the name and the formatted
                // description differ.
                section.Method("Bool_Or", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "Bool_Or"), true)
                    .UnaryFunction(DataValueType.Bool);

                // Custom function missing from Redshift
                // https://cloud.google.com/bigquery/docs/reference/standard-sql/aggregate_functions

                // https://cloud.google.com/bigquery/docs/reference/standard-sql/aggregate_functions#approx_count_distinct
                section.Method("ApproximateCount", null, RedshiftStrings.CustomFunctionApproximateCount, true)
                    .UnaryOverloads(DataValueType.Long, DataValueType.AllTypes)
                    .Overload(DataValueType.Long);

                // https://cloud.google.com/bigquery/docs/reference/standard-sql/aggregate_functions#countif
                section.Method("CountIf", null, RedshiftStrings.CustomFunctionCountIf)
                    .UnaryOverload(DataValueType.Long, DataValueType.Bool);
            }

            /// <summary>
            /// Fills the spatial section created in RegisterMethodsCore. Geometry values are
            /// represented as DataValueType.Binary: ST_GeomFromText takes a String, optionally with
            /// an Int, and yields Binary; measures yield Double or Int; predicates take two Binary
            /// values and yield Bool. The grouped loops at the end declare several names with one
            /// shared shape per loop, formatting the shared Redshift description with each name.
            /// </summary>
            private static void RegisterSpatialFunctions(DataAdapterMethodRegistrar.SectionRegistrar section)
            {
                // https://docs.aws.amazon.com/redshift/latest/dg/GEOMETRYTYPE_signature_binary.html
                section.Method("GeometryType", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "GeometryType"))
                    .UnaryOverload(DataValueType.String, DataValueType.Binary);

                // https://docs.aws.amazon.com/redshift/latest/dg/ST_AddPoint.html
                section.Method("ST_AddPoint", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "ST_AddPoint"))
                    .Overload(DataValueType.Binary, DataValueType.Binary, DataValueType.Binary, DataValueType.Int)
                    .BinaryFunction(DataValueType.Binary);

                // https://docs.aws.amazon.com/redshift/latest/dg/ST_AsBinary.html
                section.Method("ST_AsBinary", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "ST_AsBinary"))
                    .UnaryOverload(DataValueType.String, DataValueType.Binary);

                // https://docs.aws.amazon.com/redshift/latest/dg/ST_AsEWKB.html
                section.Method("ST_AsEWKB", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "ST_AsEWKB"))
                    .UnaryOverload(DataValueType.String, DataValueType.Binary);

                // https://docs.aws.amazon.com/redshift/latest/dg/ST_AsEWKT.html
                section.Method("ST_AsEWKT", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "ST_AsEWKT"))
                    .BinaryOverload(DataValueType.String, DataValueType.Binary, DataValueType.Int)
                    .UnaryOverload(DataValueType.String, DataValueType.Binary);

                // https://docs.aws.amazon.com/redshift/latest/dg/ST_AsGeoJSON.html
                section.Method("ST_AsGeoJSON", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "ST_AsGeoJSON"))
                    .BinaryOverload(DataValueType.String, DataValueType.Binary, DataValueType.Int)
                    .UnaryOverload(DataValueType.String, DataValueType.Binary);

                // https://docs.aws.amazon.com/redshift/latest/dg/ST_AsText-leader-node.html
                // https://docs.aws.amazon.com/redshift/latest/dg/ST_AsText-geography.html
                section.Method("ST_AsText", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "ST_AsText"))
                    .BinaryOverload(DataValueType.String, DataValueType.Binary, DataValueType.Int)
                    .UnaryOverload(DataValueType.String, DataValueType.Binary);

                // https://docs.aws.amazon.com/redshift/latest/dg/ST_Azimuth.html
                section.Method("ST_Azimuth", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "ST_Azimuth"))
                    .BinaryOverload(DataValueType.Double, DataValueType.Binary, DataValueType.Binary);

                // https://docs.aws.amazon.com/redshift/latest/dg/ST_Distance.html
                section.Method("ST_Distance", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "ST_Distance"))
                    .BinaryOverload(DataValueType.Double, DataValueType.Binary, DataValueType.Binary);

                // https://docs.aws.amazon.com/redshift/latest/dg/ST_DistanceSphere.html
                section.Method("ST_DistanceSphere", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "ST_DistanceSphere"))
                    .Overload(DataValueType.Double, DataValueType.Binary, DataValueType.Binary, DataValueType.Double)
                    .BinaryOverload(DataValueType.Double, DataValueType.Binary, DataValueType.Binary);

                // https://docs.aws.amazon.com/redshift/latest/dg/ST_DWithin.html
                section.Method("ST_DWithin", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "ST_DWithin"))
                    .Overload(DataValueType.Bool, DataValueType.Binary, DataValueType.Binary, DataValueType.Double);

                // https://docs.aws.amazon.com/redshift/latest/dg/ST_EndPoint.html
                section.Method("ST_EndPoint", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "ST_EndPoint"))
                    .UnaryFunction(DataValueType.Binary);

                // https://docs.aws.amazon.com/redshift/latest/dg/ST_Envelope.html
                section.Method("ST_Envelope", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "ST_Envelope"))
                    .UnaryFunction(DataValueType.Binary);

                // https://docs.aws.amazon.com/redshift/latest/dg/ST_GeometryType.html
                section.Method("ST_GeometryType", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "ST_GeometryType"))
                    .UnaryOverload(DataValueType.String, DataValueType.Binary);

                // https://docs.aws.amazon.com/redshift/latest/dg/ST_GeomFromEWKB.html
                section.Method("ST_GeomFromEWKB", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "ST_GeomFromEWKB"))
                    .UnaryOverload(DataValueType.Binary, DataValueType.String);

                // https://docs.aws.amazon.com/redshift/latest/dg/ST_GeomFromText.html
                section.Method("ST_GeomFromText", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "ST_GeomFromText"))
                    .BinaryOverload(DataValueType.Binary, DataValueType.String, DataValueType.Int)
                    .UnaryOverload(DataValueType.Binary, DataValueType.String);

                // https://docs.aws.amazon.com/redshift/latest/dg/ST_GeomFromWKB.html
                section.Method("ST_GeomFromWKB", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "ST_GeomFromWKB"))
                    .BinaryOverload(DataValueType.Binary, DataValueType.String, DataValueType.Int)
                    .UnaryOverload(DataValueType.Binary, DataValueType.String);

                // https://docs.aws.amazon.com/redshift/latest/dg/ST_LineFromMultiPoint.html
                section.Method("ST_LineFromMultiPoint", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "ST_LineFromMultiPoint"))
                    .UnaryFunction(DataValueType.Binary);

                // https://docs.aws.amazon.com/redshift/latest/dg/ST_MakeLine.html
                section.Method("ST_MakeLine", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "ST_MakeLine"))
                    .BinaryFunction(DataValueType.Binary);

                // https://docs.aws.amazon.com/redshift/latest/dg/ST_MakePoint.html
                section.Method("ST_MakePoint", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "ST_MakePoint"))
                    .BinaryOverload(DataValueType.Binary, DataValueType.Double, DataValueType.Double);

                // https://docs.aws.amazon.com/redshift/latest/dg/ST_MakePolygon-geometry-closed.html
                section.Method("ST_MakePolygon", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "ST_MakePolygon"))
                    .UnaryFunction(DataValueType.Binary)
                    .BinaryFunction(DataValueType.Binary);

                // https://docs.aws.amazon.com/redshift/latest/dg/ST_Point.html
                section.Method("ST_Point", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "ST_Point"))
                    .BinaryOverload(DataValueType.Binary, DataValueType.Double, DataValueType.Double);

                // https://docs.aws.amazon.com/redshift/latest/dg/ST_StartPoint.html
                section.Method("ST_StartPoint", null,
                               Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, "ST_StartPoint"))
                    .UnaryFunction(DataValueType.Binary);

                // https://docs.aws.amazon.com/redshift/latest/dg/ST_Area-signature-1.html
                // https://docs.aws.amazon.com/redshift/latest/dg/ST_Area-signature-2.html
                // https://docs.aws.amazon.com/redshift/latest/dg/ST_Length.html
                // https://docs.aws.amazon.com/redshift/latest/dg/ST_Length2D.html
                // https://docs.aws.amazon.com/redshift/latest/dg/ST_Perimeter-geography.html
                // https://docs.aws.amazon.com/redshift/latest/dg/ST_Perimeter-geometry.html
                // https://docs.aws.amazon.com/redshift/latest/dg/ST_X.html
                // https://docs.aws.amazon.com/redshift/latest/dg/ST_XMax.html
                // https://docs.aws.amazon.com/redshift/latest/dg/ST_XMin.html
                // https://docs.aws.amazon.com/redshift/latest/dg/ST_Y.html
                // https://docs.aws.amazon.com/redshift/latest/dg/ST_YMax.html
                // https://docs.aws.amazon.com/redshift/latest/dg/ST_YMin.html
                foreach (var name in new[]
                {
                    "ST_Area", "ST_Length", "ST_Length2D",
                    "ST_Perimeter", "ST_Perimeter2D",
                    "ST_X", "ST_XMax", "ST_XMin",
                    "ST_Y", "ST_YMax", "ST_YMin"
                })
                {
                    // Each of the eleven names in this list takes one Binary geometry and yields
                    // Double, so adding a name to the array declares it with that shape.
                    section.Method(name, null, Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, name))
                        .UnaryOverload(DataValueType.Double, DataValueType.Binary);
                }

                // https://docs.aws.amazon.com/redshift/latest/dg/ST_GeometryN.html
                // https://docs.aws.amazon.com/redshift/latest/dg/ST_PointN.html
                // https://docs.aws.amazon.com/redshift/latest/dg/ST_Polygon.html
                // https://docs.aws.amazon.com/redshift/latest/dg/ST_RemovePoint.html
                // https://docs.aws.amazon.com/redshift/latest/dg/ST_SetSRID.html
                foreach (var name in new[]
                {
                    "ST_GeometryN", "ST_PointN", "ST_Polygon", "ST_RemovePoint", "ST_SetSRID"
                })
                {
                    // These five names take a Binary geometry and an Int and yield Binary, so each
                    // gets exactly one two-argument form and no one-argument form.
                    section.Method(name, null, Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, name))
                        .BinaryOverload(DataValueType.Binary, DataValueType.Binary, DataValueType.Int);
                }

                // https://docs.aws.amazon.com/redshift/latest/dg/ST_Dimension-leader-node.html
                // https://docs.aws.amazon.com/redshift/latest/dg/ST_Dimension-geography.html
                // https://docs.aws.amazon.com/redshift/latest/dg/ST_MemSize.html
                // https://docs.aws.amazon.com/redshift/latest/dg/ST_NPoints.html
                // https://docs.aws.amazon.com/redshift/latest/dg/ST_NRings.html
                // https://docs.aws.amazon.com/redshift/latest/dg/ST_NumGeometries.html
                // https://docs.aws.amazon.com/redshift/latest/dg/ST_NumInteriorRings.html
                // https://docs.aws.amazon.com/redshift/latest/dg/ST_NumPoints.html
                // https://docs.aws.amazon.com/redshift/latest/dg/ST_SRID.html
                foreach (var name in new[]
                {
                    "ST_Dimension", "ST_MemSize", "ST_NPoints", "ST_NRings",
                    "ST_NumGeometries", "ST_NumInteriorRings", "ST_NumPoints",
                    "ST_SRID"
                })
                {
                    // These eight names each read one Binary value and yield Int. None of them
                    // gets a second optional argument, unlike ST_AsText above.
                    section.Method(name, null, Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, name))
                        .UnaryOverload(DataValueType.Int, DataValueType.Binary);
                }

                // https://docs.aws.amazon.com/redshift/latest/dg/ST_Contains.html
                // https://docs.aws.amazon.com/redshift/latest/dg/ST_CoveredBy.html
                // https://docs.aws.amazon.com/redshift/latest/dg/ST_Covers.html
                // https://docs.aws.amazon.com/redshift/latest/dg/ST_Disjoint.html
                // https://docs.aws.amazon.com/redshift/latest/dg/ST_Equals.html
                // https://docs.aws.amazon.com/redshift/latest/dg/ST_Touches.html
                // https://docs.aws.amazon.com/redshift/latest/dg/ST_Within.html
                // https://docs.aws.amazon.com/redshift/latest/dg/ST_Intersects.html
                foreach (var name in new[]
                {
                    "ST_Contains", "ST_CoveredBy", "ST_Covers",
                    "ST_Disjoint", "ST_Equals", "ST_Touches",
                    "ST_Within", "ST_Intersects"
                })
                {
                    // These eight relationship tests take two Binary geometries and yield Bool,
                    // each declared with a single BinaryOverload.
                    section.Method(name, null, Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, name))
                        .BinaryOverload(DataValueType.Bool, DataValueType.Binary, DataValueType.Binary);
                }

                // https://docs.aws.amazon.com/redshift/latest/dg/ST_IsClosed.html
                // https://docs.aws.amazon.com/redshift/latest/dg/ST_IsCollection.html
                // https://docs.aws.amazon.com/redshift/latest/dg/ST_IsEmpty.html
                foreach (var name in new[]
                {
                    "ST_IsClosed", "ST_IsCollection", "ST_IsEmpty"
                })
                {
                    // The last three names each take one Binary geometry and yield Bool, closing
                    // the spatial section.
                    section.Method(name, null, Strings.FormatInvariant(RedshiftStrings.RedshiftFunctionDescription, name))
                        .UnaryOverload(DataValueType.Bool, DataValueType.Binary);
                }
            }
        }
	}
}
