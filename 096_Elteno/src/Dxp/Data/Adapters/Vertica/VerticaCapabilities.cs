/*
 * Describes, for the tabular adapter layer, what the database behind this adapter can read and
 * evaluate. Two static fields are filled once, when the type is first used: the shared type
 * mappings and a deduplicated reserved-word list loaded from an embedded text resource. The
 * constructor hands the base class a method registry built by CreateMethodRegistry. That registry
 * groups the database's native aggregates, math, text, conversion, date/time functions and
 * operators into sections, each with typed overloads. The overridden Core methods report fixed
 * answers: tuple support, custom queries, calculated columns, query validation, a query tracker,
 * and a query language whose keywords are the reserved words.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Adapters.Internals.TypeMapping;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.Tabular;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Vertica.Properties;

namespace Elteno.Dxp.Data.Adapters.Vertica
{
	// Inside the namespace, as the global namespace Common (Common.Logging) would clash with it outside.
	using Common = Elteno.Dxp.Data.Adapters.Internals.Common;

	/// <summary>
	/// An object containing <see cref="TabularAdapter"/> database reading capabilities.
	/// </summary>
	internal sealed class VerticaCapabilities : TabularAdapterCapabilities
	{
		/// <summary>
		/// The type mappings when reading from the database.
		/// </summary>
		public static readonly TypeMappings TypeMappings = TypeMappings.Create<VerticaTypeMappings>();

		/// <summary>
		/// A list of reserved words, read from a resource where they are
		/// separated by carriage returns, line feeds and spaces.
		/// </summary>
		private static readonly ICollection<string> ReservedWords = LoadReservedWords();

		/// <summary>
		/// Runs once, from the ReservedWords static initializer, so an exception here (for example,
		/// a missing resource) surfaces as a TypeInitializationException the first time the class
		/// is touched, not at the call site.
		/// </summary>
		private static ICollection<string> LoadReservedWords()
		{
			// Splitting on each separator character on its own leaves empty strings wherever two
			// separators sit side by side: "AND\r\nAS" splits into "AND", "", "AS", because "\r\n"
			// counts as two separators.
			IEnumerable<string> stringList = VerticaAdapter.LoadResource("ReservedWords.txt").Split(new char[] { '\r', '\n', ' ' });
			// Dropping zero-length entries removes the blanks from the split; Distinct then
			// removes repeats, so "AND AS AND" becomes the two-item list AND, AS. Distinct uses
			// default string equality, which is case-sensitive, so "and" and "AND" would both be
			// kept.
			return stringList.Where(m => m.Length > 0).Distinct().ToList();
		}

		/// <summary>
		/// Constructs an instance of type VerticaCapabilities.
		/// </summary>
		public VerticaCapabilities() : base(CreateMethodRegistry())
		{
		}

		/// <summary>
		/// Gets the capabilities that affect query construction and execution, such as whether variables and tuples are supported.
		/// </summary>
		/// <returns>The SQL query capabilities.</returns>
		protected override SqlQueryCapabilities GetSqlQueryCapabilitiesCore()
		{
			// Only SupportsTuples is set explicitly; every other query capability keeps whatever
			// value MutableSqlQueryCapabilities starts with. The mutable builder is converted with
			// AsImmutable so callers receive the read-only type.
			return new MutableSqlQueryCapabilities() { SupportsTuples = true }.AsImmutable();
		}

		/// <summary>
		/// Gets an object describing the native query language.
		/// </summary>
		/// <returns>The native query language.</returns>
		protected override NativeQueryLanguage GetNativeQueryLanguageCore()
		{
			// A new language description is built on every call; nothing in this class caches it.
			MutableNativeQueryLanguage nativeQueryLanguage = new MutableNativeQueryLanguage();

			// ReservedWords is already free of duplicates and blanks, so this loop adds each
			// keyword exactly once, in resource order.
			foreach (var word in ReservedWords)
			{
				nativeQueryLanguage.Keywords.Add(word);
			}

			// Identifiers are declared as enclosed in square brackets, for example [order], so a
			// reserved word can still be used as a column or table name.
			TokenSpecification identifierDelimiter = new TokenSpecification('[', ']');
			nativeQueryLanguage.IdentifierTokens.Add(identifierDelimiter);

			// String literals open and close with a single quote, for example 'abc'.
			TokenSpecification stringDelimiter = new TokenSpecification('\'', '\'');
			nativeQueryLanguage.StringLiteralTokens.Add(stringDelimiter);

			return nativeQueryLanguage.AsImmutable();
		}

		/// <summary>
		/// Returns whether the adapter supports custom queries or not.
		/// </summary>
		/// <returns>Whether the adapter supports custom queries or not.</returns>
		protected override bool? GetSupportsCustomQueriesCore()
		{
			// Returns a constant; the nullable return type allows an unknown answer, but this
			// adapter never reports null.
			return true;
		}

		/// <summary>
		/// Returns whether the adapter supports calculated columns or not.
		/// </summary>
		/// <returns>Whether the adapter supports calculated column or not.</returns>
		protected override bool? GetSupportsCalculatedColumnsCore()
		{
			return true;
		}

		/// <summary>
		/// Returns whether the adapter supports custom query validation or not.
		/// </summary>
		/// <returns>Whether the adapter supports custom query validation or not.</returns>
		protected override bool? GetSupportsCustomQueryValidationCore()
		{
			return true;
		}

        /// <summary>
        /// Reports true unconditionally, like the other capability flags here; unlike them, it
        /// carries no summary of its own.
        /// </summary>
        protected override bool? HasCustomQueryTrackerCore()
        {
            return true;
        }

        /// <summary>
        /// Gets an immutable collection of objects describing all type the database can map to and from.
        /// </summary>
        /// <returns>
		/// An immutable collection of <see cref="TypeMappings"/>.
		/// </returns>
		protected override TypeMappings GetAdapterTypeMappingsCore()
		{
			// Returns the single static TypeMappings instance, so every VerticaCapabilities object
			// shares the same mappings object rather than building its own.
			return TypeMappings;
		}

		/// <summary>
		/// Must be static because it runs inside the constructor's base(...) call, before the
		/// instance exists. Each constructor call builds a fresh registrar and registry.
		/// Throughout, the first type passed to an overload call is the result type and any
		/// remaining types are argument types. Pi, for example, passes one type, Float, and so
		/// takes no arguments.
		/// </summary>
		private static DataAdapterMethodRegistry CreateMethodRegistry()
		{
            // Construct a method registry containing metadata about all native types and methods supported by the database.
            DataAdapterMethodRegistrar registrar = new DataAdapterMethodRegistrar();

			// Only this first section uses the Aggregation category; every later section registers
			// its methods under the Column category.
			var statFuncs = registrar.Section(DataAdapterMethodSections.StatisticalFunctions, DataAdapterMethodCategory.Aggregation);
			// Sum and Avg keep the input type for Long, Decimal and Double; a Float input is added
			// as a separate overload that returns Double.
			statFuncs.Method("Sum", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Sum"), true)   .UnaryFunctions(DataValueType.Long, DataValueType.Decimal, DataValueType.Double).UnaryOverload(DataValueType.Double, DataValueType.Float);
			statFuncs.Method("Avg", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Avg"), true)   .UnaryFunctions(DataValueType.Long, DataValueType.Decimal, DataValueType.Double).UnaryOverload(DataValueType.Double, DataValueType.Float);
			// Min and Max accept every value type except Bool and Binary and, through
			// UnaryFunctions, use the same type for argument and result.
			statFuncs.Method("Min", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Min"), true)   .UnaryFunctions(DataValueType.AllTypes.Where(t => t != DataValueType.Bool && t != DataValueType.Binary).ToArray());
			statFuncs.Method("Max", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Max"), true)   .UnaryFunctions(DataValueType.AllTypes.Where(t => t != DataValueType.Bool && t != DataValueType.Binary).ToArray());
			// Each non-Binary type maps to a Long result, and the trailing Overload(Long) adds a
			// zero-argument form of Count.
			statFuncs.Method("Count", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Count"), true)			.UnaryOverloads(DataValueType.Long, DataValueType.AllTypes.Where(t => t != DataValueType.Binary).ToArray()).Overload(DataValueType.Long);
			// The description text is formatted with "Count(DISTINCT)" rather than the registered
			// name, so the displayed help names the database form instead of UniqueCount.
			statFuncs.Method("UniqueCount", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Count(DISTINCT)"))		.UnaryOverloads(DataValueType.Long, DataValueType.AllTypes.Where(t => t != DataValueType.Binary).ToArray());

			// The variance and standard deviation family all map any numeric argument to a Double
			// result.
			statFuncs.Method("Variance", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Variance"), true)		.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			statFuncs.Method("Var_Pop", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Var_Pop"))			.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			statFuncs.Method("Var_Samp", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Var_Samp"))		.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			statFuncs.Method("StdDev", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "StdDev"), true)			.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			statFuncs.Method("StdDev_Pop", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "StdDev_Pop"))		.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			statFuncs.Method("StdDev_Samp", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "StdDev_Samp"))		.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

			// The correlation, covariance and regression functions each take two numeric arguments
			// and return Double. Regr_Count is registered the same way, so its result is declared
			// as Double too.
			statFuncs.Method("Corr", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Corr"))			.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
			statFuncs.Method("CoVar_Pop", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "CoVar_Pop"))		.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
			statFuncs.Method("CoVar_Samp", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "CoVar_Samp"))		.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
			statFuncs.Method("Regr_AvgX", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Regr_AvgX"))		.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
			statFuncs.Method("Regr_AvgY", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Regr_AvgY"))		.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
			statFuncs.Method("Regr_Count", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Regr_Count"))		.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
			statFuncs.Method("Regr_Intercept", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Regr_Intercept"))  .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
			statFuncs.Method("Regr_R2", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Regr_R2"))			.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
			statFuncs.Method("Regr_Slope", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Regr_Slope"))		.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
			statFuncs.Method("Regr_SXX", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Regr_SXX"))		.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
			statFuncs.Method("Regr_SXY", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Regr_SXY"))		.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
			statFuncs.Method("Regr_SYY", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Regr_SYY"))		.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);

			// The math functions operate per row and are registered under the Column category.
			var MathesSec = registrar.Section(DataAdapterMethodSections.MathFunctions, DataAdapterMethodCategory.Column);
			// Abs uses UnaryFunctions, so the result type follows the numeric input type; most
			// other math functions here return one fixed type whatever the input.
			MathesSec.Method("Abs", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Abs"))			.UnaryFunctions(DataValueType.NumericTypes);
			// The trigonometric, exponential and logarithmic functions, and Sqrt, Power, Degrees
			// and Radians, declare a Float result for any numeric input.
			MathesSec.Method("ACos", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "ACos"))		.UnaryOverloads(DataValueType.Float, DataValueType.NumericTypes);
			MathesSec.Method("ASin", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "ASin"))		.UnaryOverloads(DataValueType.Float, DataValueType.NumericTypes);
			MathesSec.Method("ATan", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "ATan"))		.UnaryOverloads(DataValueType.Float, DataValueType.NumericTypes);
			MathesSec.Method("ATan2", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "ATan2"))		.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
			MathesSec.Method("Cbrt", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Cbrt"))		.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			// Ceiling and Floor, like Sign and Mod further down, declare an Int result for every
			// numeric input.
			MathesSec.Method("Ceiling", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Ceiling"))		.UnaryOverloads(DataValueType.Int, DataValueType.NumericTypes);
			MathesSec.Method("Cos", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Cos"))			.UnaryOverloads(DataValueType.Float, DataValueType.NumericTypes);
            MathesSec.Method("Cot", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Cot"))            .UnaryOverloads(DataValueType.Float, DataValueType.NumericTypes);
            MathesSec.Method("Degrees", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Degrees"))     .UnaryOverloads(DataValueType.Float, DataValueType.NumericTypes);
            // Distance is registered with four and with five Double arguments, both returning
            // Float; DistanceV on the next line has only the four-argument form and returns
            // Double.
            MathesSec.Method("Distance", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Distance"))     .Overload(DataValueType.Float, DataValueType.Double,DataValueType.Double,DataValueType.Double,DataValueType.Double)
                                            .Overload(DataValueType.Float, DataValueType.Double,DataValueType.Double,DataValueType.Double,DataValueType.Double,DataValueType.Double);
            MathesSec.Method("DistanceV", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "DistanceV"))    .Overload(DataValueType.Double, DataValueType.Double,DataValueType.Double,DataValueType.Double,DataValueType.Double);
            MathesSec.Method("Exp", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Exp"))         .UnaryOverloads(DataValueType.Float, DataValueType.NumericTypes);
            MathesSec.Method("Floor", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Floor"))       .UnaryOverloads(DataValueType.Int, DataValueType.NumericTypes);
            MathesSec.Method("Ln", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Ln"))          .UnaryOverloads(DataValueType.Float, DataValueType.NumericTypes);
            // Log has both a two-argument form and a one-argument form, both returning Float.
            MathesSec.Method("Log", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Log"))         .BinaryOverloads(DataValueType.Float, DataValueType.NumericTypes, DataValueType.NumericTypes)
                                            .UnaryOverloads(DataValueType.Float,DataValueType.NumericTypes);
            MathesSec.Method("Mod", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Mod"))         .BinaryOverloads(DataValueType.Int, DataValueType.NumericTypes, DataValueType.NumericTypes);
            // Pi and Random take no arguments and return Float.
            MathesSec.Method("Pi", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Pi"))          .Overload(DataValueType.Float);
            MathesSec.Method("Power", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Power"))       .BinaryOverloads(DataValueType.Float, DataValueType.NumericTypes, DataValueType.NumericTypes);
            // Besides the usual one-argument numeric form, Radians gets a three-Double overload,
            // also returning Float.
            MathesSec.Method("Radians", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Radians"))     .UnaryOverloads(DataValueType.Float, DataValueType.NumericTypes).Overload(DataValueType.Float, DataValueType.Double, DataValueType.Double, DataValueType.Double);
            MathesSec.Method("Random", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Random"))      .Overload(DataValueType.Float);
            // RandomInt is registered with a single Int argument and an Int result.
            MathesSec.Method("RandomInt", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "RandomInt"))   .UnaryOverloads(DataValueType.Int, DataValueType.Int);
            // Round accepts one numeric argument or two, and returns Float either way.
            MathesSec.Method("Round", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Round"))       .UnaryOverloads(DataValueType.Float, DataValueType.NumericTypes).BinaryOverloads(DataValueType.Float, DataValueType.NumericTypes, DataValueType.NumericTypes);
            MathesSec.Method("Sign", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Sign"))        .UnaryOverloads(DataValueType.Int, DataValueType.NumericTypes);
            MathesSec.Method("Sin", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Sin"))         .UnaryOverloads(DataValueType.Float, DataValueType.NumericTypes);
            MathesSec.Method("Sqrt", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Sqrt"))        .UnaryOverloads(DataValueType.Float, DataValueType.NumericTypes);
            MathesSec.Method("Tan", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Tan"))         .UnaryOverloads(DataValueType.Float, DataValueType.NumericTypes);
            MathesSec.Method("Trunc", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Trunc"))       .UnaryOverloads(DataValueType.Float, DataValueType.NumericTypes);

			// String functions are registered under the Column category, each with explicit
			// argument counts.
			var TexSec = registrar.Section(DataAdapterMethodSections.TextFunctions, DataAdapterMethodCategory.Column);
			// Concat accepts any pair of value types, so a number and a date can be concatenated;
			// the result is always String.
			TexSec.Method("Concat", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Concat"))		.BinaryOverloads( DataValueType.String, DataValueType.AllTypes, DataValueType.AllTypes);
			// Instr takes two, three or four arguments: two strings, then up to two optional Int
			// arguments. Every form returns Int.
			TexSec.Method("Instr", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Instr"))		.BinaryOverloads( DataValueType.Int, DataValueType.String, DataValueType.String)
										.Overload( DataValueType.Int, DataValueType.String, DataValueType.String, DataValueType.Int)
										.Overload( DataValueType.Int, DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.Int);
			TexSec.Method("Length", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Length"))		.UnaryOverloads( DataValueType.Int, DataValueType.String);
			TexSec.Method("Lower", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Lower"))		.UnaryFunctions( DataValueType.String);
			// LPad takes a string and an Int, plus an optional fourth String argument; RPad below
			// is registered the same way.
			TexSec.Method("LPad", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "LPad"))		.Overload(DataValueType.String, DataValueType.String, DataValueType.Int)
										.Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.String);
			// LTrim and RTrim each have a one-string form and a two-string form; Trim below is
			// registered with only the one-string form.
			TexSec.Method("LTrim", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "LTrim"))		.UnaryFunctions( DataValueType.String)
										.BinaryOverloads( DataValueType.String,DataValueType.String, DataValueType.String);
			TexSec.Method("RPad", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "RPad"))		.Overload(DataValueType.String, DataValueType.String, DataValueType.Int)
										.Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.String);
			TexSec.Method("RTrim", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "RTrim"))		.UnaryFunctions( DataValueType.String)
										.BinaryOverloads(DataValueType.String, DataValueType.String, DataValueType.String);
			TexSec.Method("Trim", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Trim"))		.UnaryFunctions( DataValueType.String);
			TexSec.Method("Upper", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Upper"))		.UnaryFunctions( DataValueType.String);
			// MakeUTF8 and SN use their own description resources instead of the shared template
			// formatted with the function name.
			TexSec.Method("MakeUTF8", null, Resources.VerticaMakeUTF8FunctionDescription)	.UnaryFunctions( DataValueType.String)
										.BinaryOverload( DataValueType.String, DataValueType.String);

			// The conversion section holds a single entry, SN, registered through BinaryFunctions
			// over all value types.
			var Convesec = registrar.Section(DataAdapterMethodSections.ConversionFunctions, DataAdapterMethodCategory.Column);
			Convesec.Method("SN", null, Resources.VerticaSNFunctionDescription)		.BinaryFunctions(DataValueType.AllTypes);

			// Every date/time part function returns Int. Year through DayOfWeek accept Date or
			// DateTime, while Hour through Microsecond accept Time or DateTime.
			var DatesSec = registrar.Section(DataAdapterMethodSections.DateAndTimeFunctions, DataAdapterMethodCategory.Column);
			DatesSec.Method("Year", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Year"))			.UnaryOverloads(DataValueType.Int, DataValueType.Date, DataValueType.DateTime);
			DatesSec.Method("Quarter", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Quarter"))		.UnaryOverloads(DataValueType.Int, DataValueType.Date, DataValueType.DateTime);
			DatesSec.Method("Month", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Month"))		.UnaryOverloads(DataValueType.Int, DataValueType.Date, DataValueType.DateTime);
			DatesSec.Method("Week", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Week"))			.UnaryOverloads(DataValueType.Int, DataValueType.Date, DataValueType.DateTime);
			DatesSec.Method("Day", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Day"))			.UnaryOverloads( DataValueType.Int, DataValueType.Date, DataValueType.DateTime);
			DatesSec.Method("DayOfMonth", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "DayOfMonth"))	.UnaryOverloads( DataValueType.Int, DataValueType.Date, DataValueType.DateTime);
			DatesSec.Method("DayOfYear", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "DayOfYear"))	.UnaryOverloads( DataValueType.Int, DataValueType.Date, DataValueType.DateTime);
			DatesSec.Method("DayOfWeek", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "DayOfWeek"))	.UnaryOverloads( DataValueType.Int, DataValueType.Date, DataValueType.DateTime);
			DatesSec.Method("Hour", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Hour"))			.UnaryOverloads( DataValueType.Int, DataValueType.Time, DataValueType.DateTime);
			DatesSec.Method("Minute", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Minute"))		.UnaryOverloads( DataValueType.Int, DataValueType.Time, DataValueType.DateTime);
			DatesSec.Method("Second", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Second"))		.UnaryOverloads( DataValueType.Int, DataValueType.Time, DataValueType.DateTime);
			DatesSec.Method("Microsecond", null, Common.Strings.FormatInvariant(Resources.VerticaFunctionDescription, "Microsecond"))	.UnaryOverloads( DataValueType.Int, DataValueType.Time, DataValueType.DateTime);

			// Operators are registered like functions. The operator symbol is the method name, and
			// every operator shares one description resource.
			var OpsSec = registrar.Section(DataAdapterMethodSections.Operators, DataAdapterMethodCategory.Column);
			// ArithmeticOperators covers the numeric types; % is then added separately as a
			// two-argument operator over the same types.
			OpsSec.ArithmeticOperators(DataValueType.NumericTypes);
			OpsSec.Method("%", null, Resources.VerticaOperatorDescription).BinaryFunctions(DataValueType.NumericTypes);
			// Subtraction supports DateTime minus TimeSpan and DateTime minus Double, both
			// yielding DateTime, and TimeSpan minus TimeSpan yielding TimeSpan. No
			// DateTime-minus-DateTime overload is declared.
			OpsSec.Method("-", null, Resources.VerticaOperatorDescription).Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.TimeSpan)
								.Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.Double)
								.Overload(DataValueType.TimeSpan, DataValueType.TimeSpan, DataValueType.TimeSpan);
			// Addition lists both operand orders for mixed operands: DateTime+Double and
			// Double+DateTime, DateTime+TimeSpan and TimeSpan+DateTime. Either order therefore
			// resolves to a DateTime result.
			OpsSec.Method("+", null, Resources.VerticaOperatorDescription).Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.Double)
								.Overload(DataValueType.DateTime, DataValueType.TimeSpan, DataValueType.DateTime)
								.Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.TimeSpan)
								.Overload(DataValueType.TimeSpan, DataValueType.TimeSpan, DataValueType.TimeSpan)
								.Overload(DataValueType.DateTime, DataValueType.Double, DataValueType.DateTime);
			// Multiplication is declared both ways between TimeSpan and Double, so 2.0 * interval
			// and interval * 2.0 both yield TimeSpan.
			OpsSec.Method("*", null, Resources.VerticaOperatorDescription).Overload(DataValueType.TimeSpan, DataValueType.TimeSpan, DataValueType.Double)
								.Overload(DataValueType.TimeSpan, DataValueType.Double, DataValueType.TimeSpan);
			// Division is declared only as TimeSpan divided by Double; a Double divided by a
			// TimeSpan has no overload.
			OpsSec.Method("/", null, Resources.VerticaOperatorDescription).Overload(DataValueType.TimeSpan, DataValueType.TimeSpan, DataValueType.Double);
            // The built registry is what the constructor passes to the TabularAdapterCapabilities
            // base.
            return registrar.Build();
		}
	}
}
