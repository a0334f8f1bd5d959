/*
 * Describes the composite adapter's query dialect and function catalogue to the tabular
 * capabilities base. It supplies a native query language made of reserved keywords, double-quoted
 * identifiers and single-quoted string literals. It sets the flags for custom queries, their
 * validation, calculated columns and a custom query tracker, and returns one static type-mapping
 * set. It also builds a method registry of aggregate, math, text, conversion, date-time and
 * operator signatures. The registry is built by a static method and handed to the base
 * constructor, while the reserved words and type mappings live in static fields shared by all
 * instances.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Composite.Properties;
using Elteno.Dxp.Data.Adapters.Internals.Tabular;
using System.Linq;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Internals.TypeMapping;

namespace Elteno.Dxp.Data.Adapters.Composite
{
	/// <summary>
	/// Adapter properties and capabilties for the Composite Data Adapter
	/// </summary>
	internal sealed class CompositeCapabilities : TabularAdapterCapabilities
	{
		/// <summary>
		/// Each new instance builds a fresh registry through CreateMethodRegistry, because the
		/// result is not cached anywhere in this class.
		/// </summary>
		public CompositeCapabilities()
			: base(CreateMethodRegistry())
		{
		}

		/// <summary>
		/// Builds a new mutable language on every call and fills it from the static ReservedWords
		/// list, so the keyword set always matches that list.
		/// </summary>
		protected override NativeQueryLanguage GetNativeQueryLanguageCore()
		{
			var language = new MutableNativeQueryLanguage();
			// Every reserved word becomes a keyword, so a column that shares a name with one, such
			// as Sum, has to be written with the identifier delimiters below.
			foreach (var reservedWord in ReservedWords)
				language.Keywords.Add(reservedWord);
			// Identifiers open and close with a double quote, so a column named Order Date is
			// written "Order Date".
			language.IdentifierTokens.Add(new TokenSpecification('\"', '\"'));
			// String literals use single quotes on both sides, which keeps them apart from the
			// double-quoted identifiers above.
			language.StringLiteralTokens.Add(new TokenSpecification('\'', '\''));

			// Returns the immutable form rather than the builder that was filled above.
			return language.AsImmutable();
		}

		/// <summary>
		/// Custom queries, their validation and calculated columns are all reported as supported
		/// with an explicit true.
		/// </summary>
		protected override bool? GetSupportsCustomQueriesCore()
		{
			return true;
		}

		protected override bool? GetSupportsCustomQueryValidationCore()
		{
			return true;
		}

		protected override bool? GetSupportsCalculatedColumnsCore()
		{
			return true;
		}

		/// <summary>
		/// Built once from CompositeTypeMappings and public, so other code can read the same
		/// mapping set that GetAdapterTypeMappingsCore returns.
		/// </summary>
		public static readonly TypeMappings TypeMappings = TypeMappings.Create<CompositeTypeMappings>();
		/// <summary>
		/// Loaded once for this type and reused on each call to GetNativeQueryLanguageCore.
		/// </summary>
		private static readonly IReadOnlyList<string> ReservedWords = LoadReservedWords<CompositeCapabilities>();

		/// <summary>
		/// Hands back the shared static instance instead of creating new mappings on each call.
		/// </summary>
		protected override TypeMappings GetAdapterTypeMappingsCore()
		{
			return TypeMappings;
		}

		/// <summary>
		/// Reports the custom query tracker as present with an explicit true.
		/// </summary>
		protected override bool? HasCustomQueryTrackerCore()
		{
			return true;
		}

		/// <summary>
		/// Registers every function in its own section, and each section pairs a heading with a
		/// category: Aggregation for the statistical functions and Column for all the others. In
		/// these calls the first type given to the overload helpers is the result type and the rest
		/// are argument types. Most descriptions fill a shared resource template with the function
		/// name.
		/// </summary>
		private static DataAdapterMethodRegistry CreateMethodRegistry()
		{
			var registry = new DataAdapterMethodRegistrar();

			// Sum, Avg, Min, Max, Count and the variance and standard-deviation functions pass
			// true as the fourth argument, while Median, UniqueCount, Corr and the covariance
			// functions leave it out. A new aggregate should follow whichever group it matches.
			var aggregates = registry.Section(DataAdapterMethodSections.StatisticalFunctions, DataAdapterMethodCategory.Aggregation);
			// Int and Long inputs both give a Long result, while Decimal, Float and Double keep
			// their own type.
			aggregates.Method("Sum", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Sum"), true)
				.UnaryOverloads(DataValueType.Long, DataValueType.Int, DataValueType.Long)
				.UnaryFunctions(DataValueType.Decimal, DataValueType.Float, DataValueType.Double);
			// Int, Long and Float inputs give a Float result, while Decimal and Double keep their
			// own type.
			aggregates.Method("Avg", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Avg"), true)
				.UnaryOverloads(DataValueType.Float, DataValueType.Int, DataValueType.Long, DataValueType.Float)
				.UnaryFunctions(DataValueType.Decimal, DataValueType.Double);
			// Every type except Binary is allowed, and the list is turned into an array so the
			// filter runs once and both Min and Max reuse the same array.
			var minMaxTypes = DataValueType.AllTypes.Where(t => t != DataValueType.Binary).ToArray();
			aggregates.Method("Min", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Min"), true)
				.UnaryFunctions(minMaxTypes);
			aggregates.Method("Max", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Max"), true)
				.UnaryFunctions(minMaxTypes);
			aggregates.Method("Median", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Median"))
				.UnaryFunctions(DataValueType.NumericTypes);
			// Registers a one-argument form over any type and a form with no arguments, and both
			// return Long.
			aggregates.Method("Count", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Count"), true)
				.UnaryOverloads(DataValueType.Long, DataValueType.AllTypes)
				.Overload(DataValueType.Long);
			// The description inserts "Count(DISTINCT)" rather than the method's own name
			// UniqueCount.
			aggregates.Method("UniqueCount", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Count(DISTINCT)"))
				.UnaryOverloads(DataValueType.Long, DataValueType.AllTypes);
			// Each variance and standard-deviation variant returns Double for any numeric input.
			aggregates.Method("Variance", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Variance"), true)
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			aggregates.Method("Var_Pop", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Var_Pop"), true)
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			aggregates.Method("Var_Samp", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Var_Samp"), true)
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			aggregates.Method("StdDev", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "StdDev"), true)
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			aggregates.Method("StdDev_Pop", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "StdDev_Pop"), true)
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			aggregates.Method("StdDev_Samp", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "StdDev_Samp"), true)
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			// Corr and the two covariance functions take a numeric type on each side, with every
			// pairing of the two lists registered, and return Double.
			aggregates.Method("Corr", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Corr"))
				.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
			aggregates.Method("CoVar_Pop", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "CoVar_Pop"))
				.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
			aggregates.Method("CoVar_Samp", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "CoVar_Samp"))
				.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);

			// Most math functions return Float for any numeric input, with the exceptions noted
			// below.
			var digit = registry.Section(DataAdapterMethodSections.MathFunctions, DataAdapterMethodCategory.Column);
			digit.Method("Abs", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Abs"))
				.UnaryFunctions(DataValueType.NumericTypes);
			digit.Method("ACos", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "ACos"))
				.UnaryOverloads(DataValueType.Float, DataValueType.NumericTypes);
			digit.Method("ASin", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "ASin"))
				.UnaryOverloads(DataValueType.Float, DataValueType.NumericTypes);
			digit.Method("ATan", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "ATan"))
				.UnaryOverloads(DataValueType.Float, DataValueType.NumericTypes);
			digit.Method("Cbrt", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Cbrt"))
				.UnaryOverloads(DataValueType.Float, DataValueType.NumericTypes);
			// Ceiling and Floor return Int, unlike the trigonometric functions, which return
			// Float.
			digit.Method("Ceiling", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Ceiling"))
				.UnaryOverloads(DataValueType.Int, DataValueType.NumericTypes);
			digit.Method("Cos", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Cos"))
				.UnaryOverloads(DataValueType.Float, DataValueType.NumericTypes);
			digit.Method("Cot", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Cot"))
				.UnaryOverloads(DataValueType.Float, DataValueType.NumericTypes);
			digit.Method("Degrees", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Degrees"))
				.UnaryOverloads(DataValueType.Float, DataValueType.NumericTypes);
			digit.Method("Exp", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Exp"))
				.UnaryOverloads(DataValueType.Float, DataValueType.NumericTypes);
			digit.Method("Floor", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Floor"))
				.UnaryOverloads(DataValueType.Int, DataValueType.NumericTypes);
			// Ln returns Double, while Log returns Float.
			digit.Method("Ln", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Ln"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			digit.Method("Log", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Log"))
				.UnaryOverloads(DataValueType.Float, DataValueType.NumericTypes);
			// Pi, Rand and Random give only a result type, so they take no arguments.
			digit.Method("Pi", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Pi"))
				.Overload(DataValueType.Float);
			digit.Method("Power", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Power"))
				.BinaryOverloads(DataValueType.Float, DataValueType.NumericTypes, DataValueType.NumericTypes);
			digit.Method("Radians", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Radians"))
				.UnaryOverloads(DataValueType.Float, DataValueType.NumericTypes);
			digit.Method("Rand", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Rand"))
				.Overload(DataValueType.Float);
			digit.Method("Random", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Random"))
				.Overload(DataValueType.Float);
			// The first argument may be any numeric type, the second only Int or Long, and the
			// result is Double.
			digit.Method("Round", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Round"))
				.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, new[] { DataValueType.Int, DataValueType.Long });
			digit.Method("Sin", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Sin"))
				.UnaryOverloads(DataValueType.Float, DataValueType.NumericTypes);
			digit.Method("Sqrt", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Sqrt"))
				.UnaryOverloads(DataValueType.Float, DataValueType.NumericTypes);
			digit.Method("Tan", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Tan"))
				.UnaryOverloads(DataValueType.Float, DataValueType.NumericTypes);

			var textfunctions = registry.Section(DataAdapterMethodSections.TextFunctions, DataAdapterMethodCategory.Column);
			// Accepts any type on either side and always returns String.
			textfunctions.Method("Concat", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Concat"))
				.BinaryOverloads(DataValueType.String, DataValueType.AllTypes, DataValueType.AllTypes);
			// Dle_Dst and Le_Dst use the singular BinaryOverload with a String argument type and
			// an Int result.
			textfunctions.Method("Dle_Dst", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Dle_Dst"))
				.BinaryOverload(DataValueType.Int, DataValueType.String);
			// InitCap uses the singular UnaryFunction, while Lower, Upper and the trim functions
			// use the plural form with the same single type.
			textfunctions.Method("InitCap", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "InitCap"))
				.UnaryFunction(DataValueType.String);
			textfunctions.Method("Instr", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Instr"))
				.BinaryOverloads(DataValueType.Int, DataValueType.String);
			textfunctions.Method("Length", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Length"))
				.UnaryOverloads(DataValueType.Int, DataValueType.String);
			textfunctions.Method("Le_Dst", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Le_Dst"))
				.BinaryOverload(DataValueType.Int, DataValueType.String);
			textfunctions.Method("Lower", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Lower"))
				.UnaryFunctions(DataValueType.String);
			// LPad and RPad each have two signatures: a String and an Int length, or the same with
			// a trailing String argument added.
			textfunctions.Method("LPad", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "LPad"))
				.Overload(DataValueType.String, DataValueType.String, DataValueType.Int)
				.Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.String);
			textfunctions.Method("RPad", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "RPad"))
				.Overload(DataValueType.String, DataValueType.String, DataValueType.Int)
				.Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.String);
			textfunctions.Method("RTrim", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "RTrim"))
				.UnaryFunctions(DataValueType.String);
			textfunctions.Method("Trim", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Trim"))
				.UnaryFunctions(DataValueType.String);
			textfunctions.Method("Upper", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Upper"))
				.UnaryFunctions(DataValueType.String);
			textfunctions.Method("Space", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Space"))
				.UnaryOverloads(DataValueType.String, DataValueType.Int);
			// Replace takes exactly three String arguments.
			textfunctions.Method("Replace", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Replace"))
				.Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String);
			// Substring is registered only with both Int arguments, so a call with a start
			// position alone matches no signature.
			textfunctions.Method("Substring", null, Strings.FormatInvariant(Resources.CompositeFunctionDescription, "Substring"))
				.Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.Int);

			var conversions = registry.Section(DataAdapterMethodSections.ConversionFunctions, DataAdapterMethodCategory.Column);
			// SN takes its description from its own resource rather than the shared template, and
			// is registered for every type as a binary function.
			conversions.Method("SN", null, Resources.CompositeSNFunctionDescription)
				.BinaryFunctions(DataValueType.AllTypes);

			// All date and time functions share one description resource, with no function name
			// inserted.
			var tfunctions = registry.Section(DataAdapterMethodSections.DateAndTimeFunctions, DataAdapterMethodCategory.Column);
			tfunctions.Method("Year", null, Resources.CompositeTimeFunctionDescription)
				.UnaryOverloads(DataValueType.Int, DataValueType.Date, DataValueType.DateTime);
			tfunctions.Method("Quarter", null, Resources.CompositeTimeFunctionDescription)
				.UnaryOverloads(DataValueType.Int, DataValueType.Date, DataValueType.DateTime);
			tfunctions.Method("Month", null, Resources.CompositeTimeFunctionDescription)
				.UnaryOverloads(DataValueType.Int, DataValueType.Date, DataValueType.DateTime);
			// Day also accepts TimeSpan, which Year, Quarter and Month do not.
			tfunctions.Method("Day", null, Resources.CompositeTimeFunctionDescription)
				.UnaryOverloads(DataValueType.Int, DataValueType.Date, DataValueType.DateTime, DataValueType.TimeSpan);
			tfunctions.Method("DayName", null, Resources.CompositeTimeFunctionDescription)
				.UnaryOverloads(DataValueType.String, DataValueType.Date, DataValueType.DateTime);
			tfunctions.Method("DayOfMonth", null, Resources.CompositeTimeFunctionDescription)
				.UnaryOverloads(DataValueType.Int, DataValueType.Date, DataValueType.DateTime);
			// Hour, Minute, Second and MilliSecond accept Time, DateTime and TimeSpan but not
			// Date.
			tfunctions.Method("Hour", null, Resources.CompositeTimeFunctionDescription)
				.UnaryOverloads(DataValueType.Int, DataValueType.Time, DataValueType.DateTime, DataValueType.TimeSpan);
			tfunctions.Method("Minute", null, Resources.CompositeTimeFunctionDescription)
				.UnaryOverloads(DataValueType.Int, DataValueType.Time, DataValueType.DateTime, DataValueType.TimeSpan);
			tfunctions.Method("Second", null, Resources.CompositeTimeFunctionDescription)
				.UnaryOverloads(DataValueType.Int, DataValueType.Time, DataValueType.DateTime, DataValueType.TimeSpan);
			tfunctions.Method("MilliSecond", null, Resources.CompositeTimeFunctionDescription)
				.UnaryOverloads(DataValueType.Int, DataValueType.Time, DataValueType.DateTime, DataValueType.TimeSpan);
			// Each side may be Date, DateTime or TimeSpan in any combination, and the result is
			// Double. Months_Between below drops TimeSpan.
			tfunctions.Method("Days_Between", null, Resources.CompositeTimeFunctionDescription)
				.BinaryOverloads(DataValueType.Double, new[] { DataValueType.Date, DataValueType.DateTime, DataValueType.TimeSpan }, new[] { DataValueType.Date, DataValueType.DateTime, DataValueType.TimeSpan });
			tfunctions.Method("Months_Between", null, Resources.CompositeTimeFunctionDescription)
				.BinaryOverloads(DataValueType.Double, new[] { DataValueType.Date, DataValueType.DateTime }, new[] { DataValueType.Date, DataValueType.DateTime });

			var operators = registry.Section(DataAdapterMethodSections.Operators, DataAdapterMethodCategory.Column);
			// The helper registers the standard arithmetic operators over numeric types, and
			// modulo is added separately below.
			operators.ArithmeticOperators(DataValueType.NumericTypes, Resources.CompositeOperatorDescription);
			operators.Method("%", null, Resources.CompositeOperatorDescription)
				.BinaryFunctions(DataValueType.NumericTypes);
			// Adds date arithmetic on top of numeric addition: a numeric value plus a Date is
			// registered in both orders and returns Date, and DateTime is handled the same way.
			operators.Method("+", null, Resources.CompositeOperatorDescription)
				.BinaryOverloads(DataValueType.Date, DataValueType.NumericTypes, new[] { DataValueType.Date })
				.BinaryOverloads(DataValueType.Date, DataValueType.Date, DataValueType.NumericTypes)
				.BinaryOverloads(DataValueType.DateTime, DataValueType.NumericTypes, new[] { DataValueType.DateTime })
				.BinaryOverloads(DataValueType.DateTime, DataValueType.DateTime, DataValueType.NumericTypes);

			// The built registry is what the constructor passes to the base class.
			return registry.Build();
		}
	}
}
