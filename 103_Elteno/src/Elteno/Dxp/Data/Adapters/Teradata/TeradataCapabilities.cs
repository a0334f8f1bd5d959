/*
 * Describes what the Teradata adapter can do for the tabular data layer: which SQL query features
 * it supports, how its types map, the keywords and quoting rules of its native query language, and
 * which functions and operators expressions may call. The constructor builds the function and
 * operator catalogue through a static helper and hands it to the base class. The other members are
 * overrides that the base class calls to read single capabilities. Type mappings and reserved
 * words sit in static fields shared by every instance, while the query-language and SQL-capability
 * overrides build a new immutable object on each call.
 */
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.Tabular;
using Elteno.Dxp.Data.Adapters.Internals.TypeMapping;

namespace Elteno.Dxp.Data.Adapters.Teradata
{
    /// <summary>
    /// Sealed and internal, so the capability set is fixed here. All behaviour reaches callers
    /// through the protected Core overrides and the registry passed to the base constructor.
    /// </summary>
    internal sealed class TeradataCapabilities : TabularAdapterCapabilities
    {
        /// <summary>
        /// CreateMethodRegistry is static because it runs as a base-constructor argument, before
        /// the base constructor and before any instance state exists. Each new instance therefore
        /// builds its own registry from scratch.
        /// </summary>
        public TeradataCapabilities() : base(CreateMethodRegistry()) { }

        /// <summary>
        /// The adapter type mappings.
        /// </summary>
        public static readonly TypeMappings TypeMappings = TypeMappings.Create<TeradataTypeMappings>();

        // The list of reserved keywords.
        private static readonly IReadOnlyList<string> ReservedWords = LoadReservedWords<TeradataCapabilities>();

        /// <inheritdoc />
        protected override SqlQueryCapabilities GetSqlQueryCapabilitiesCore()
        {
            // Only binning is switched on; every other SQL query capability keeps the default of
            // the mutable builder. AsImmutable freezes the result, so callers cannot change it
            // afterwards.
            var sqlQueryCapabilities = new MutableSqlQueryCapabilities();
            // Matches the binning section at the end of CreateMethodRegistry, which registers
            // binning functions for numeric types.
            sqlQueryCapabilities.SupportsBinning = true;
            return sqlQueryCapabilities.AsImmutable();
        }

        /// <inheritdoc />
        protected override bool? GetSupportsCustomQueriesCore()
        {
            // Returns an explicit true rather than null, so the base class gets a definite answer
            // that custom queries are supported.
            return true;
        }

        /// <inheritdoc />
        protected override bool? GetSupportsCustomQueryValidationCore()
        {
            // Custom queries can be validated. This goes with the custom query support declared
            // above and the query tracker declared further down.
            return true;
        }

        /// <inheritdoc />
        protected override bool? GetSupportsCalculatedColumnsCore()
        {
            // Declares support for calculated columns; the expressions in them can use the
            // functions registered in CreateMethodRegistry.
            return true;
        }

        /// <inheritdoc />
        protected override TypeMappings GetAdapterTypeMappingsCore()
        {
            // Returns the shared static instance, so every call and every adapter instance gets
            // the same mappings object.
            return TypeMappings;
        }

        /// <inheritdoc />
        protected override NativeQueryLanguage GetNativeQueryLanguageCore()
        {
            // A new builder is filled on every call, so the immutable language returned never
            // shares mutable state with earlier calls.
            var nativeQueryLanguage = new MutableNativeQueryLanguage();

            // Copies each reserved word into the language, one keyword per entry, in the order
            // LoadReservedWords returned them. ReservedWords is loaded once, when the type is
            // initialised, and then reused.
            foreach (string keyword in ReservedWords)
            {
                nativeQueryLanguage.Keywords.Add(keyword);
            }

            // Double quotes open and close quoted identifiers, so a name that collides with a
            // reserved word can still be used inside quotes.
            nativeQueryLanguage.IdentifierTokens.Add(new TokenSpecification(startCharacter: '\"', endCharacter: '\"'));
            nativeQueryLanguage.StringLiteralTokens.Add(new TokenSpecification(startCharacter: '\'', endCharacter: '\'')); // ISO SQL:92


            // Freezing the builder last means the keyword and token lists are complete before
            // anyone can read them.
            return nativeQueryLanguage.AsImmutable();
        }

        /// <inheritdoc />
        protected override bool? HasCustomQueryTrackerCore()
        {
            // Reports that the adapter has a tracker for custom queries, alongside the custom
            // query support and validation flags above.
            return true;
        }

        /// <summary>
        /// Builds the catalogue section by section. Each section gets a section name and a
        /// category, and the registrar collects the methods added to it. The first type passed to
        /// UnaryOverloads, BinaryOverloads and Overload reads as the result type. UnaryFunctions
        /// and BinaryFunctions get only argument types.
        /// </summary>
        private static DataAdapterMethodRegistry CreateMethodRegistry()
        {
            // One registrar gathers all sections. Nothing is readable until Build is called at the
            // end.
            var registrar = new DataAdapterMethodRegistrar();

            // This is the only section filed under the Aggregation category. Every later section
            // uses Column.
            DataAdapterMethodRegistrar.SectionRegistrar statisticalFunctions = registrar.Section(
                DataAdapterMethodSections.StatisticalFunctions, DataAdapterMethodCategory.Aggregation);

            // Each description fills the function name into a shared resource template through
            // FormatInvariant, so these entries differ only in the name inserted.
            statisticalFunctions.Method("Sum", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Sum"))
                .UnaryFunctions(DataValueType.Double, DataValueType.Decimal);
            statisticalFunctions.Method("Avg", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Avg"))
                .UnaryFunctions(DataValueType.Double, DataValueType.Decimal);

            // Min and Max take every type except Bool and Binary. With no result type given, the
            // registrar gets only the argument types.
            DataValueType[] comparableTypes = DataValueType.AllTypes.Where(t => t != DataValueType.Bool && t != DataValueType.Binary).ToArray();
            statisticalFunctions.Method("Min", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Min"))
                .UnaryFunctions(comparableTypes);
            statisticalFunctions.Method("Max", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Max"))
                .UnaryFunctions(comparableTypes);
            // Count returns Long for an argument of any type, including Binary. The trailing
            // Overload adds a form with a Long result and no argument types at all.
            statisticalFunctions.Method("Count", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Count"))
                .UnaryOverloads(DataValueType.Long, DataValueType.AllTypes)
                .Overload(DataValueType.Long);

            // The dispersion and shape functions from here to Kurtosis accept any numeric argument
            // and always return Double.
            statisticalFunctions.Method("StdDev_Samp", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "StdDev_Samp"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            statisticalFunctions.Method("StdDev_Pop", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "StdDev_Pop"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            statisticalFunctions.Method("Var_Samp", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Var_Samp"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            statisticalFunctions.Method("Var_Pop", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Var_Pop"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            statisticalFunctions.Method("Skew", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Skew"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            statisticalFunctions.Method("Kurtosis", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Kurtosis"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            // Unlike comparableTypes, this keeps Bool, so UniqueCount accepts Bool columns that
            // Min and Max reject. Only Binary is excluded.
            DataValueType[] countableTypes = DataValueType.AllTypes.Where(t => t != DataValueType.Binary).ToArray();
            // The description shows the SQL form Count(DISTINCT) instead of the registered name
            // UniqueCount.
            statisticalFunctions.Method("UniqueCount", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Count(DISTINCT)"))
                .UnaryOverloads(DataValueType.Long, countableTypes);

            // Covariance, correlation and the regression functions take two numeric arguments and
            // return Double.
            statisticalFunctions.Method("CoVar_Pop", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "CoVar_Pop"))
                .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
            statisticalFunctions.Method("CoVar_Samp", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "CoVar_Samp"))
                .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
            statisticalFunctions.Method("Corr", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Corr"))
                .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
            statisticalFunctions.Method("Regr_AvgX", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Regr_AvgX"))
                .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
            statisticalFunctions.Method("Regr_AvgY", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Regr_AvgY"))
                .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
            // The one exception among the two-argument functions: Regr_Count returns Int, while
            // Count above returns Long.
            statisticalFunctions.Method("Regr_Count", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Regr_Count"))
                .BinaryOverloads(DataValueType.Int, DataValueType.NumericTypes, DataValueType.NumericTypes);
            statisticalFunctions.Method("Regr_Intercept", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Regr_Intercept"))
                .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
            statisticalFunctions.Method("Regr_R2", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Regr_R2"))
                .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
            statisticalFunctions.Method("Regr_Slope", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Regr_Slope"))
                .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
            statisticalFunctions.Method("Regr_SXX", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Regr_SXX"))
                .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
            statisticalFunctions.Method("Regr_SXY", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Regr_SXY"))
                .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
            statisticalFunctions.Method("Regr_SYY", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Regr_SYY"))
                .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);

            // Scalar math functions work per row, so they go in the Column category instead of
            // Aggregation.
            DataAdapterMethodRegistrar.SectionRegistrar mathFunctions = registrar.Section(
                DataAdapterMethodSections.MathFunctions, DataAdapterMethodCategory.Column);

            // Abs is registered with argument types only, unlike the Double-returning
            // UnaryOverloads entries that follow.
            mathFunctions.Method("Abs", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Abs"))
                .UnaryFunctions(DataValueType.NumericTypes);
            // Log, Log10, Ln, Exp and Sqrt each take any numeric argument and return Double.
            mathFunctions.Method("Log", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Log"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            // The description template is filled with the name Log, not Log10.
            mathFunctions.Method("Log10", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Log"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            mathFunctions.Method("Ln", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Ln"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            mathFunctions.Method("Exp", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Exp"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            mathFunctions.Method("Sqrt", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Sqrt"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            // Trigonometric and hyperbolic functions, including their inverses, follow the same
            // numeric-in, Double-out pattern.
            mathFunctions.Method("Sin", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Sin"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            mathFunctions.Method("Cos", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Cos"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            mathFunctions.Method("Tan", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Tan"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            mathFunctions.Method("ASin", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "ASin"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            mathFunctions.Method("ACos", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "ACos"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            mathFunctions.Method("ATan", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "ATan"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            // ATan2 is the only two-argument function in this group; both arguments may be any
            // numeric type.
            mathFunctions.Method("ATan2", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "ATan2"))
                .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
            mathFunctions.Method("Sinh", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Sinh"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            mathFunctions.Method("Cosh", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Cosh"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            mathFunctions.Method("Tanh", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Tanh"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            mathFunctions.Method("ASinh", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "ASinh"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            mathFunctions.Method("ACosh", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "ACosh"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            mathFunctions.Method("ATanh", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "ATanh"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            // NullIfZero and ZeroIfNull are registered with argument types only, like Abs.
            mathFunctions.Method("NullIfZero", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "NullIfZero"))
                .UnaryFunctions(DataValueType.NumericTypes);
            mathFunctions.Method("ZeroIfNull", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "ZeroIfNull"))
                .UnaryFunctions(DataValueType.NumericTypes);
            // Power takes two numeric arguments and returns Double.
            mathFunctions.Method("Power", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Power"))
                .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);


            // The conversion section holds a single entry.
            DataAdapterMethodRegistrar.SectionRegistrar conversionFunctions = registrar.Section(
                DataAdapterMethodSections.ConversionFunctions, DataAdapterMethodCategory.Column);
            // SN has its own description resource instead of the shared template. Its two
            // arguments may be of any type.
            conversionFunctions.Method("SN", description: Properties.Resources.TeradataSNFunctionDescription)
                              .BinaryFunctions(DataValueType.AllTypes);

            // Date and time parts are per-row column functions.
            DataAdapterMethodRegistrar.SectionRegistrar dateTimeFunctions = registrar.Section(
                DataAdapterMethodSections.DateAndTimeFunctions, DataAdapterMethodCategory.Column);

            // All eight date-part functions use the same unformatted description resource, so they
            // show identical text. Each takes any of the time types and returns Int.
            dateTimeFunctions.Method("Year", description: Properties.Resources.TeradataTimeFunctionDescription).UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            dateTimeFunctions.Method("Month", description: Properties.Resources.TeradataTimeFunctionDescription).UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            dateTimeFunctions.Method("Day", description: Properties.Resources.TeradataTimeFunctionDescription).UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            dateTimeFunctions.Method("DayOfMonth", description: Properties.Resources.TeradataTimeFunctionDescription).UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            dateTimeFunctions.Method("Hour", description: Properties.Resources.TeradataTimeFunctionDescription).UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            dateTimeFunctions.Method("Minute", description: Properties.Resources.TeradataTimeFunctionDescription).UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            dateTimeFunctions.Method("Second", description: Properties.Resources.TeradataTimeFunctionDescription).UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            dateTimeFunctions.Method("Quarter", description: Properties.Resources.TeradataTimeFunctionDescription).UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

            // Text functions take String arguments only.
            DataAdapterMethodRegistrar.SectionRegistrar functions = registrar.Section(
                DataAdapterMethodSections.TextFunctions, DataAdapterMethodCategory.Column);

            // Character_Length returns Int for a String argument. Lower, Upper, Soundex and Trim
            // are registered with the String type only.
            functions.Method("Character_Length", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Character_Length"))
                .UnaryOverloads(DataValueType.Int, DataValueType.String);
            functions.Method("Lower", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Lower"))
                .UnaryFunctions(DataValueType.String);
            functions.Method("Upper", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Upper"))
                .UnaryFunctions(DataValueType.String);
            functions.Method("Soundex", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Soundex"))
                .UnaryFunctions(DataValueType.String);
            functions.Method("Trim", description: Localization.FormatInvariant(Properties.Resources.TeradataFunctionDescription, "Trim"))
                .UnaryFunctions(DataValueType.String);

            // Operators get a section of their own, still under the Column category.
            DataAdapterMethodRegistrar.SectionRegistrar operators = registrar.Section(
                DataAdapterMethodSections.Operators, DataAdapterMethodCategory.Column);

            // The shared helper registers the standard arithmetic operators for numeric types with
            // a single description. The methods below add forms the helper does not cover.
            operators.ArithmeticOperators(DataValueType.NumericTypes, Properties.Resources.TeradataOperatorDescription);
            // Modulo has its own description and accepts numeric operands only.
            operators.Method("%", description: Properties.Resources.TeradataModOperatorDescription)
                .BinaryFunctions(DataValueType.NumericTypes);
            // Date subtraction: Date minus Date gives Int; Date minus Int or Decimal gives Date;
            // Date minus Double gives Double. There is no form with the number on the left.
            operators.Method("-", description: Properties.Resources.TeradataOperatorDescription)
                .Overload(DataValueType.Int, DataValueType.Date, DataValueType.Date)
                .Overload(DataValueType.Date, DataValueType.Date, DataValueType.Int)
                .Overload(DataValueType.Date, DataValueType.Date, DataValueType.Decimal)
                .Overload(DataValueType.Double, DataValueType.Date, DataValueType.Double);
            // Addition lists each date form in both operand orders, so Int plus Date and Date plus
            // Int both resolve to Date. A Double operand on either side gives Double.
            operators.Method("+", description: Properties.Resources.TeradataOperatorDescription)
                .Overload(DataValueType.Date, DataValueType.Date, DataValueType.Int)
                .Overload(DataValueType.Date, DataValueType.Date, DataValueType.Decimal)
                .Overload(DataValueType.Double, DataValueType.Date, DataValueType.Double)
                .Overload(DataValueType.Date, DataValueType.Int, DataValueType.Date)
                .Overload(DataValueType.Date, DataValueType.Decimal, DataValueType.Date)
                .Overload(DataValueType.Double, DataValueType.Double, DataValueType.Date);

            // Binning functions go in their own section, which backs the SupportsBinning flag set
            // in GetSqlQueryCapabilitiesCore.
            DataAdapterMethodRegistrar.SectionRegistrar binning = registrar.Section(
                DataAdapterMethodSections.BinningFunctions, DataAdapterMethodCategory.Column);
            binning.BinningFunctions(DataValueType.NumericTypes);
            // Build is called last, after every section has been filled, and its result becomes
            // the registry passed to the base constructor.
            return registrar.Build();
        }
    }
}
