/*
 * Describes what the BigQuery data adapter can do, as seen by the tabular adapter base class. One
 * static type mapping table is shared by every instance. A case-insensitive set of
 * geography-producing function names backs a public lookup. Each constructor call runs
 * CreateMethodRegistry, which opens one section registrar per function group (aggregates, math,
 * text, conversion, date and time, geography, utility), registers every function name with its
 * typed overloads, and builds the registry passed to the base constructor. The Core overrides
 * supply the query-language tokens, the SQL limits and the feature flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.BigQuery.Properties;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.Tabular;
using Elteno.Dxp.Data.Adapters.Internals.TypeMapping;

namespace Elteno.Dxp.Data.Adapters.BigQuery
{
	/// <summary>
	/// Sealed capabilities class. Aside from the inherited base members, the only public surface is
	/// the static TypeMappings field and CheckFunctionReturnsGeography.
	/// </summary>
	internal sealed class BigQueryCapabilities : TabularAdapterCapabilities
	{
		/// <summary>
		/// Created once when the type is first used. GetAdapterTypeMappingsCore returns this same
		/// instance, so every adapter instance shares one mapping table.
		/// </summary>
		public static readonly TypeMappings TypeMappings = TypeMappings.Create<BigQueryTypeMappings>();

		/// <summary>
		/// Every new instance runs the full set of registrations again and gets its own registry.
		/// CreateMethodRegistry reads only static members, and static initialization finishes
		/// before any instance constructor runs.
		/// </summary>
		public BigQueryCapabilities()
			: base(CreateMethodRegistry())
		{
		}
		/// <summary>
		/// Upper-case names of the functions registered below whose Binary result holds a geography
		/// value. ST_UNION_AGG sits in the Aggregation section and the rest in the Column section.
		/// OrdinalIgnoreCase lets "st_geogpoint" and "ST_GeogPoint" match the same entry.
		/// </summary>
		private static readonly HashSet<string> GeoFunctionsReturningGeography =
			new HashSet<string>(StringComparer.OrdinalIgnoreCase)
			{
				"ST_GEOGPOINT"			,
				"ST_MAKELINE"			,
				"ST_MAKEPOLYGON"		,
				"ST_GEOGFROMGEOJSON"	,
				"ST_GEOGFROMTEXT"		,
				"ST_GEOGFROMWKB"		,
				"ST_BOUNDARY"			,
				"ST_CENTROID"			,
				"ST_CLOSESTPOINT"		,
				"ST_DIFFERENCE"			,
				"ST_INTERSECTION"		,
				"ST_SNAPTOGRID"			,
				"ST_UNION"				,
				"ST_UNION_AGG"
			};
		/// <summary>
		/// The five numeric types, in a fixed order. Because this is an iterator, each access
		/// yields a fresh sequence, and callers such as the Avg setup can filter it with LINQ
		/// without changing anything shared.
		/// </summary>
		private static IEnumerable<DataValueType> SupportedNumericTypes
		{
			get
			{
				yield return DataValueType.Decimal;
				yield return DataValueType.Double;
				yield return DataValueType.Long;
				yield return DataValueType.Int;
				yield return DataValueType.Float;
			}
		}

		/// <summary>
		/// The twelve scalar types the adapter registers functions over. It holds the five numeric
		/// types plus Binary, Bool, Date, DateTime, String, Time and TimeSpan. Each access starts a
		/// new enumeration.
		/// </summary>
		private static IEnumerable<DataValueType> AllSupportedTypes
		{
			get
			{
				yield return DataValueType.Binary;
				yield return DataValueType.Bool;
				yield return DataValueType.Date;
				yield return DataValueType.DateTime;
				yield return DataValueType.Decimal;
				yield return DataValueType.Double;
				yield return DataValueType.Long;
				yield return DataValueType.String;
				yield return DataValueType.Time;
				yield return DataValueType.TimeSpan;
				yield return DataValueType.Int;
				yield return DataValueType.Float;
			}
		}

		/// <summary>
		/// Looks up a function name in the geography set, ignoring case. For example, "ST_Centroid"
		/// returns true. "ST_AsBinary" also returns Binary but is not in the set, so it returns
		/// false, and so does any non-geography name such as "Upper".
		/// </summary>
		public static bool CheckFunctionReturnsGeography(string functionName)
		{
			return GeoFunctionsReturningGeography.Contains(functionName);
		}

		/// <summary>
		/// Builds the tokenizer description from scratch on each call. It copies every reserved
		/// word into Keywords, then freezes the mutable builder with AsImmutable so callers cannot
		/// change it.
		/// </summary>
		protected override NativeQueryLanguage GetNativeQueryLanguageCore()
		{
			var result = new MutableNativeQueryLanguage();

			foreach (var word in ReservedWords)
			{
				result.Keywords.Add(word);
			}

			// Both bracket pairs and double quotes are recorded as identifier delimiters, so
			// [name] and "name" are both read as identifiers.
			result.IdentifierTokens.Add(new TokenSpecification('[', ']'));
			result.IdentifierTokens.Add(new TokenSpecification('"', '"'));
			// Only single quotes delimit string literals. A double-quoted token is an identifier,
			// not text.
			result.StringLiteralTokens.Add(new TokenSpecification('\'', '\''));

			return result.AsImmutable();
		}

		/// <summary>
		/// Loaded once, using this type as the generic argument to LoadReservedWords. Static
		/// initializers run in the order they appear in the text, so this field is set before the
		/// type can be used, even though it is declared below the method that reads it.
		/// </summary>
		private static readonly IReadOnlyList<string> ReservedWords = LoadReservedWords<BigQueryCapabilities>();

		/// <summary>
		/// The split and substring names set here, "Split" and "Substring", are the same names
		/// registered in the text section with string.Empty as their format. Tuples are enabled,
		/// and both marking-size limits are 50000.
		/// </summary>
		protected override SqlQueryCapabilities GetSqlQueryCapabilitiesCore()
		{
			var result = new MutableSqlQueryCapabilities
			{
				SplitMethodName = "Split",
				SubstringMethodName = "Substring",
				SupportsTuples = true,
				MaximumMarkingInQuerySize = 50000,
				MaximumMarkingWhereClauseSize = 50000
			};

			return result.AsImmutable();
		}

		protected override bool? GetSupportsCalculatedColumnsCore()
		{
			return true;
		}

		protected override bool? GetSupportsCustomQueriesCore()
		{
			return true;
		}

		protected override bool? GetSupportsCustomQueryValidationCore()
		{
			return true;
		}

		/// <summary>
		/// Reports that this adapter has no native relations. Calculated columns, custom queries
		/// and custom query validation are all reported as supported above.
		/// </summary>
		protected override bool? GetSupportsNativeRelationsCore()
		{
			return false;
		}

		/// <summary>
		/// Returns the shared static mapping table rather than a copy.
		/// </summary>
		protected override TypeMappings GetAdapterTypeMappingsCore()
		{
			return TypeMappings;
		}

		/// <summary>
		/// One registrar collects every section. Each section is wrapped in a
		/// SectionMethodRegistrar, so names registered through the wrapper get the shared
		/// description format with the upper-case name, unless a specific format is passed. The
		/// order of sections and methods here is the order they reach the registrar before Build.
		/// </summary>
		private static DataAdapterMethodRegistry CreateMethodRegistry()
		{
			var registrar = new DataAdapterMethodRegistrar();

			// Statistical functions are registered in the Aggregation category. The true flag
			// given to some methods below lets them accept DISTINCT.
			var methodList = new SectionMethodRegistrar(registrar.Section(DataAdapterMethodSections.StatisticalFunctions, DataAdapterMethodCategory.Aggregation));

			// Ref: https://developers.google.com/bigquery/docs/reference/standard-sql/aggregate_functions
			var supportedTypesForAvgExceptDecimal = SupportedNumericTypes.Except(new DataValueType[] { DataValueType.Decimal });

			// Avg registers a Decimal form plus Double-returning forms for the numeric types left
			// after removing Decimal, which are Double, Long, Int and Float. DISTINCT is allowed.
			methodList.Method("Avg", true)
				.UnaryFunction(DataValueType.Decimal)
				.UnaryOverloads(DataValueType.Double, supportedTypesForAvgExceptDecimal);

			// Count gets twelve one-argument forms returning Long, one per supported type, plus a
			// form with only the Long result type and no arguments.
			methodList.Method("Count", true)
					.UnaryOverloads(DataValueType.Long, AllSupportedTypes)
					.Overload(DataValueType.Long);

			methodList.Method("CountIf")
				.UnaryOverload(DataValueType.Long, DataValueType.Bool);

			methodList.Method("Logical_And")
					.UnaryOverload(DataValueType.Bool, DataValueType.Bool);

			methodList.Method("Logical_Or")
				.UnaryOverload(DataValueType.Bool, DataValueType.Bool);

			methodList.Method("Max")
					.UnaryFunctions(AllSupportedTypes);

			methodList.Method("Min")
					.UnaryFunctions(AllSupportedTypes);

			// String_Agg allows DISTINCT and has a String form and a Binary form.
			methodList.Method("String_Agg", true)
				.UnaryFunction(DataValueType.String)
				.UnaryFunction(DataValueType.Binary);

			methodList.Method("Sum", true)
				.UnaryFunctions(SupportedNumericTypes);

			// Unlike Count, Approx_Count_Distinct is registered without the DISTINCT flag and has
			// no argument-free form. It returns Long for each of the twelve types.
			methodList.Method("Approx_Count_Distinct")
					.UnaryOverloads(DataValueType.Long, AllSupportedTypes);

			methodList.Method("Corr")
					.BinaryFunction(DataValueType.Double);

			methodList.Method("Covar_Pop")
					.BinaryFunction(DataValueType.Double);

			methodList.Method("Covar_Samp")
					.BinaryFunction(DataValueType.Double);

			methodList.Method("Stddev_Pop", true)
					.UnaryFunction(DataValueType.Double);

			methodList.Method("Stddev_Samp", true)
					.UnaryFunction(DataValueType.Double);

			methodList.Method("Stddev", true)
					.UnaryFunction(DataValueType.Double);

			methodList.Method("Var_Pop", true)
					.UnaryFunction(DataValueType.Double);

			methodList.Method("Var_Samp", true)
					.UnaryFunction(DataValueType.Double);

			methodList.Method("Variance", true)
					.UnaryFunction(DataValueType.Double);

			// Ref: https://cloud.google.com/bigquery/docs/reference/standard-sql/mathematical_functions
			var mathSection = registrar.Section(DataAdapterMethodSections.MathFunctions, DataAdapterMethodCategory.Column);
			// Arithmetic operators are added on the raw section for the five numeric types before
			// the wrapper is created. The function overloads that follow go through the wrapper.
			mathSection.ArithmeticOperators(SupportedNumericTypes);
			var math = new SectionMethodRegistrar(mathSection);

			math.Method("Abs")
					.UnaryFunctions(SupportedNumericTypes);

			math.Method("Sign")
					.UnaryFunctions(SupportedNumericTypes);

			// Is_Inf and Is_NaN take only Double, so an Int or Decimal argument matches no
			// overload registered here.
			math.Method("Is_Inf")
					.UnaryOverload(DataValueType.Bool, DataValueType.Double);

			math.Method("Is_NaN")
					.UnaryOverload(DataValueType.Bool, DataValueType.Double);

			// Rand is given only its Double result type, so it takes no arguments.
			math.Method("Rand")
					.Overload(DataValueType.Double);

			math.Method("Sqrt")
					.UnaryFunction(DataValueType.Double);

			math.Method("Pow")
					.BinaryFunction(DataValueType.Double)
					.BinaryFunction(DataValueType.Decimal);

			math.Method("Power")
					.BinaryFunction(DataValueType.Double)
					.BinaryFunction(DataValueType.Decimal);

			math.Method("Exp")
					.UnaryFunction(DataValueType.Double);

			math.Method("Ln")
					.UnaryFunction(DataValueType.Double);

			// Log has a one-argument form and a two-argument form, both Double.
			math.Method("Log")
					.UnaryFunction(DataValueType.Double)
					.BinaryFunction(DataValueType.Double);

			math.Method("Log10")
					.UnaryFunction(DataValueType.Double);

			// Each of the twelve passes adds one overload to Greatest and one to Least, so each
			// ends with twelve. In every overload, the first argument and the variable-count tail
			// share that pass's type, so one call uses a single type throughout.
			foreach (var leastSupportedType in AllSupportedTypes)
			{
				math.Method("Greatest")
					.Overload(leastSupportedType, new[] { leastSupportedType.AsArgument(), ArgumentType.VariableCount(leastSupportedType) });

				math.Method("Least")
					.Overload(leastSupportedType, new[] { leastSupportedType.AsArgument(), ArgumentType.VariableCount(leastSupportedType) });
			}

			math.Method("IEEE_Divide")
					.BinaryFunction(DataValueType.Double);

			// Div and Mod are registered for Long and Decimal only, not Double. Double division is
			// covered by IEEE_Divide and Safe_Divide.
			math.Method("Div")
					.BinaryFunction(DataValueType.Long)
					.BinaryFunction(DataValueType.Decimal);

			math.Method("Safe_Divide")
					.BinaryFunction(DataValueType.Double)
					.BinaryFunction(DataValueType.Decimal);

			math.Method("Mod")
					.BinaryFunction(DataValueType.Long)
					.BinaryFunction(DataValueType.Decimal);

			// Round and Trunc each get four forms: a one-argument Double or Decimal form, and a
			// two-argument form that adds a Long after the value and keeps the value's type as the
			// result.
			math.Method("Round")
					.UnaryFunction(DataValueType.Double)
					.BinaryOverload(DataValueType.Double, DataValueType.Double, DataValueType.Long)
					.UnaryFunction(DataValueType.Decimal)
					.BinaryOverload(DataValueType.Decimal, DataValueType.Decimal, DataValueType.Long);

			math.Method("Trunc")
					.UnaryFunction(DataValueType.Double)
					.BinaryOverload(DataValueType.Double, DataValueType.Double, DataValueType.Long)
					.UnaryFunction(DataValueType.Decimal)
					.BinaryOverload(DataValueType.Decimal, DataValueType.Decimal, DataValueType.Long);

			math.Method("Ceil")
					.UnaryFunction(DataValueType.Double)
					.UnaryFunction(DataValueType.Decimal);

			math.Method("Ceiling")
					.UnaryFunction(DataValueType.Double)
					.UnaryFunction(DataValueType.Decimal);

			math.Method("Floor")
					.UnaryFunction(DataValueType.Double)
					.UnaryFunction(DataValueType.Decimal);

			math.Method("Cos")
					.UnaryFunction(DataValueType.Double);

			math.Method("CosH")
					.UnaryFunction(DataValueType.Double);

			math.Method("ACos")
					.UnaryFunction(DataValueType.Double);

			math.Method("ACosH")
					.UnaryFunction(DataValueType.Double);

			math.Method("Sin")
					.UnaryFunction(DataValueType.Double);

			math.Method("SinH")
					.UnaryFunction(DataValueType.Double);

			math.Method("ASin")
					.UnaryFunction(DataValueType.Double);

			math.Method("ASinH")
					.UnaryFunction(DataValueType.Double);

			math.Method("Tan")
					.UnaryFunction(DataValueType.Double);

			math.Method("TanH")
					.UnaryFunction(DataValueType.Double);

			math.Method("ATan")
					.UnaryFunction(DataValueType.Double);

			math.Method("ATanH")
					.UnaryFunction(DataValueType.Double);

			math.Method("ATan2")
					.BinaryFunction(DataValueType.Double);

			// Ref: https://developers.google.com/bigquery/docs/reference/standard-sql/string_functions
			var text = new SectionMethodRegistrar(registrar.Section(DataAdapterMethodSections.TextFunctions, DataAdapterMethodCategory.Column));

			text.Method("Byte_Length")
					.UnaryOverload(DataValueType.Long, DataValueType.String)
					.UnaryOverload(DataValueType.Long, DataValueType.Binary);

			text.Method("Char_Length")
					.UnaryOverload(DataValueType.Long, DataValueType.String);

			text.Method("Character_Length")
					.UnaryOverload(DataValueType.Long, DataValueType.String);

			text.Method("Length")
					.UnaryOverload(DataValueType.Long, DataValueType.String)
					.UnaryOverload(DataValueType.Long, DataValueType.Binary);

			// Len passes string.Empty in place of the shared description format, and it takes only
			// String, while Length also accepts Binary.
			text.Method("Len", string.Empty)
					.UnaryOverload(DataValueType.Long, DataValueType.String);

			// The Concat builder is kept in a variable so the loop can add one overload per type.
			// Strings concatenate with strings and bytes with bytes, each taking one argument of
			// that type followed by a variable-count tail of the same type.
			var concat = text.Method("Concat");

			foreach (var type in new[] { DataValueType.String, DataValueType.Binary })
			{
				concat.Overload(type, new[] { type.AsArgument(), ArgumentType.VariableCount(type) });
			}

			// LPad, and RPad below, have a pad form with an explicit pad value (four types listed)
			// and one without (three types listed), for String and for Binary. The pad value has
			// the same type as the input.
			text.Method("LPad")
					.Overload(DataValueType.String, DataValueType.String, DataValueType.Long)
					.Overload(DataValueType.String, DataValueType.String, DataValueType.Long, DataValueType.String)
					.Overload(DataValueType.Binary, DataValueType.Binary, DataValueType.Long)
					.Overload(DataValueType.Binary, DataValueType.Binary, DataValueType.Long, DataValueType.Binary);

			text.Method("LTrim")
					.UnaryFunction(DataValueType.String)
					.BinaryFunction(DataValueType.String)
					.BinaryFunction(DataValueType.Binary);

			text.Method("RPad")
					.Overload(DataValueType.String, DataValueType.String, DataValueType.Long)
					.Overload(DataValueType.String, DataValueType.String, DataValueType.Long, DataValueType.String)
					.Overload(DataValueType.Binary, DataValueType.Binary, DataValueType.Long)
					.Overload(DataValueType.Binary, DataValueType.Binary, DataValueType.Long, DataValueType.Binary);

			text.Method("RTrim")
				.UnaryFunction(DataValueType.String)
				.BinaryFunction(DataValueType.String)
				.BinaryFunction(DataValueType.Binary);

			text.Method("Trim")
					.UnaryFunction(DataValueType.String)
					.BinaryFunction(DataValueType.String)
					.BinaryFunction(DataValueType.Binary);

			text.Method("Upper")
					.UnaryFunction(DataValueType.String)
					.UnaryFunction(DataValueType.Binary);

			text.Method("Lower")
					.UnaryFunction(DataValueType.String)
					.UnaryFunction(DataValueType.Binary);

			text.Method("Normalize")
					.UnaryFunction(DataValueType.String);

			text.Method("Normalize_And_CaseFold")
					.UnaryFunction(DataValueType.String);

			text.Method("Regexp_Contains")
					.BinaryOverload(DataValueType.Bool, DataValueType.String)
					.BinaryOverload(DataValueType.Bool, DataValueType.Binary);

			text.Method("Regexp_Extract")
					.BinaryFunction(DataValueType.String)
					.BinaryFunction(DataValueType.Binary);

			text.Method("Regexp_Replace")
					.Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String)
					.Overload(DataValueType.Binary, DataValueType.Binary, DataValueType.Binary, DataValueType.Binary);

			text.Method("Replace")
					.Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String)
					.Overload(DataValueType.Binary, DataValueType.Binary, DataValueType.Binary, DataValueType.Binary);

			text.Method("Repeat")
					.Overload(DataValueType.String, DataValueType.String, DataValueType.Long)
					.Overload(DataValueType.Binary, DataValueType.Binary, DataValueType.Long);

			text.Method("Reverse")
					.UnaryFunction(DataValueType.String)
					.UnaryFunction(DataValueType.Binary);

			text.Method("Safe_Convert_Bytes_To_String")
					.UnaryOverload(DataValueType.String, DataValueType.Binary);

			text.Method("Starts_With")
					.BinaryOverload(DataValueType.Bool, DataValueType.String)
					.BinaryOverload(DataValueType.Bool, DataValueType.Binary);

			text.Method("Ends_With")
					.BinaryOverload(DataValueType.Bool, DataValueType.String)
					.BinaryOverload(DataValueType.Bool, DataValueType.Binary);

			text.Method("StrPos")
					.BinaryOverload(DataValueType.Long, DataValueType.String)
					.BinaryOverload(DataValueType.Long, DataValueType.Binary);

			text.Method("SubStr")
					.Overload(DataValueType.String, DataValueType.String, DataValueType.Long)
					.Overload(DataValueType.String, DataValueType.String, DataValueType.Long, DataValueType.Long)
					.Overload(DataValueType.Binary, DataValueType.Binary, DataValueType.Long)
					.Overload(DataValueType.Binary, DataValueType.Binary, DataValueType.Long, DataValueType.Long);

			// Substring and Split use string.Empty for the format, and they are the names set as
			// SubstringMethodName and SplitMethodName in GetSqlQueryCapabilitiesCore. Each has
			// exactly one four-type overload, unlike SubStr above.
			text.Method("Substring", string.Empty)
					.Overload(DataValueType.String, DataValueType.String, DataValueType.Long, DataValueType.Long);
			text.Method("Split", string.Empty)
					.Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.Long);

			var conversion = registrar.Section(DataAdapterMethodSections.ConversionFunctions, DataAdapterMethodCategory.Column);
			// SN is registered on the raw section, not through the wrapper. It takes a null
			// argument where the wrapper passes null too, and its description comes straight from
			// a resource instead of being formatted with the upper-case name. It gets twelve
			// two-argument forms, one per supported type.
			conversion.Method("SN", null, Resources.SNFunctionDescription)
					.BinaryFunctions(AllSupportedTypes);

			// Ref: https://cloud.google.com/bigquery/docs/reference/standard-sql/conversion_functions
			var convert = new SectionMethodRegistrar(conversion);

			// The To_ functions turn Binary into String, and the From_ functions below go the
			// other way.
			convert.Method("To_Base32")
					.UnaryOverload(DataValueType.String, DataValueType.Binary);

			convert.Method("To_Base64")
					.UnaryOverload(DataValueType.String, DataValueType.Binary);

			convert.Method("To_Hex")
					.UnaryOverload(DataValueType.String, DataValueType.Binary);

			convert.Method("From_Base32")
					.UnaryOverload(DataValueType.Binary, DataValueType.String);

			convert.Method("From_Base64")
					.UnaryOverload(DataValueType.Binary, DataValueType.String);

			convert.Method("From_Hex")
					.UnaryOverload(DataValueType.Binary, DataValueType.String);

			// String converts DateTime to String, with an optional second String argument.
			convert.Method("String")
					.UnaryOverload(DataValueType.String, DataValueType.DateTime)
					.BinaryOverload(DataValueType.String, DataValueType.DateTime, DataValueType.String);

			// Timestamp accepts String, Date or DateTime input, each with an optional second
			// String argument, and always returns DateTime. That gives six overloads.
			convert.Method("Timestamp")
					.UnaryOverload(DataValueType.DateTime, DataValueType.String)
					.BinaryOverload(DataValueType.DateTime, DataValueType.String, DataValueType.String)
					.UnaryOverload(DataValueType.DateTime, DataValueType.Date)
					.BinaryOverload(DataValueType.DateTime, DataValueType.Date, DataValueType.String)
					.UnaryOverload(DataValueType.DateTime, DataValueType.DateTime)
					.BinaryOverload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.String);

			// Ref: https://cloud.google.com/bigquery/docs/reference/standard-sql/timestamp_functions
			var timestamp = new SectionMethodRegistrar(registrar.Section(DataAdapterMethodSections.DateAndTimeFunctions, DataAdapterMethodCategory.Column));

			/* Time Functions */

			timestamp.Method("Time")
				.Overload(DataValueType.Time, DataValueType.Long, DataValueType.Long, DataValueType.Long)
				.Overload(DataValueType.Time, DataValueType.DateTime)
				.Overload(DataValueType.Time, DataValueType.DateTime, DataValueType.String);

			// The add, sub, diff and trunc functions in this section each pass their own resource
			// format instead of the shared one. Their trailing String argument is the same in
			// every overload of this family.
			timestamp.Method("Time_Add", Resources.BigQueryTimeAddFunctionFormat)
				.Overload(DataValueType.Time, DataValueType.Time, DataValueType.Long, DataValueType.String);

			timestamp.Method("Time_Sub", Resources.BigQueryTimeSubFunctionFormat)
				.Overload(DataValueType.Time, DataValueType.Time, DataValueType.Long, DataValueType.String);

			timestamp.Method("Time_Diff", Resources.BigQueryTimeDiffFunctionFormat)
				.Overload(DataValueType.Long, DataValueType.Time, DataValueType.Time, DataValueType.String);

			timestamp.Method("Time_Trunc", Resources.BigQueryTimeTruncFunctionFormat)
				.Overload(DataValueType.Time, DataValueType.Time, DataValueType.String);

			timestamp.Method("Format_Time")
				.Overload(DataValueType.String, DataValueType.String, DataValueType.Time);

			timestamp.Method("Parse_Time")
				.Overload(DataValueType.Time, DataValueType.String, DataValueType.String);

			/* Timestamp Functions */

			timestamp.Method("Timestamp_Add", Resources.BigQueryTimestampAddFunctionFormat)
				.Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.Long, DataValueType.String);

			timestamp.Method("Timestamp_Sub", Resources.BigQueryTimestampSubFunctionFormat)
				.Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.Long, DataValueType.String);

			timestamp.Method("Timestamp_Diff", Resources.BigQueryTimestampDiffFunctionFormat)
				.Overload(DataValueType.Long, DataValueType.DateTime, DataValueType.DateTime, DataValueType.String);

			// Timestamp_Trunc adds a second form with an extra trailing String, while Date_Trunc
			// and Time_Trunc take only one.
			timestamp.Method("Timestamp_Trunc", Resources.BigQueryTimestampTruncFunctionFormat)
				.Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.String)
				.Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.String, DataValueType.String);

			timestamp.Method("Format_Timestamp")
				.Overload(DataValueType.String, DataValueType.String, DataValueType.DateTime)
				.Overload(DataValueType.String, DataValueType.String, DataValueType.DateTime, DataValueType.String);

			timestamp.Method("Parse_Timestamp")
				.Overload(DataValueType.DateTime, DataValueType.String, DataValueType.String)
				.Overload(DataValueType.DateTime, DataValueType.String, DataValueType.String, DataValueType.String);

			timestamp.Method("Timestamp_Seconds")
				.Overload(DataValueType.DateTime, DataValueType.Long);

			timestamp.Method("Timestamp_Millis")
				.Overload(DataValueType.DateTime, DataValueType.Long);

			timestamp.Method("Timestamp_Micros")
				.Overload(DataValueType.DateTime, DataValueType.Long);

			timestamp.Method("Unix_Seconds")
				.Overload(DataValueType.Long, DataValueType.DateTime);

			timestamp.Method("Unix_Millis")
				.Overload(DataValueType.Long, DataValueType.DateTime);

			timestamp.Method("Unix_Micros")
				.Overload(DataValueType.Long, DataValueType.DateTime);

			/* Date Functions */

			timestamp.Method("Date")
				.Overload(DataValueType.Date, DataValueType.Long, DataValueType.Long, DataValueType.Long)
				.Overload(DataValueType.Date, DataValueType.DateTime)
				.Overload(DataValueType.Date, DataValueType.DateTime, DataValueType.String);

			timestamp.Method("Date_Add", Resources.BigQueryDateAddFunctionFormat)
				.Overload(DataValueType.Date, DataValueType.Date, DataValueType.Long, DataValueType.String);

			timestamp.Method("Date_Sub", Resources.BigQueryDateSubFunctionFormat)
				.Overload(DataValueType.Date, DataValueType.Date, DataValueType.Long, DataValueType.String);

			timestamp.Method("Date_Diff", Resources.BigQueryDateDiffFunctionFormat)
				.Overload(DataValueType.Long, DataValueType.Date, DataValueType.Date, DataValueType.String);

			timestamp.Method("Date_Trunc", Resources.BigQueryDateTruncFunctionFormat)
				.Overload(DataValueType.Date, DataValueType.Date, DataValueType.String);

			timestamp.Method("Date_From_Unix_Date")
				.Overload(DataValueType.Date, DataValueType.Long);

			timestamp.Method("Format_Date")
				.Overload(DataValueType.String, DataValueType.String, DataValueType.Date);

			timestamp.Method("Parse_Date")
				.Overload(DataValueType.Date, DataValueType.String, DataValueType.String);

			timestamp.Method("Unix_Date")
				.Overload(DataValueType.Long, DataValueType.Date);

			/* Datetime Functions */

			timestamp.Method("DateTime")
				.Overload(DataValueType.DateTime, DataValueType.Long, DataValueType.Long, DataValueType.Long, DataValueType.Long, DataValueType.Long, DataValueType.Long)
				.Overload(DataValueType.DateTime, DataValueType.Date, DataValueType.Time)
				.Overload(DataValueType.DateTime, DataValueType.DateTime)
				.Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.String);

			timestamp.Method("DateTime_Add", Resources.BigQueryDateTimeAddFunctionFormat)
				.Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.Long, DataValueType.String);

			timestamp.Method("DateTime_Sub", Resources.BigQueryDateTimeSubFunctionFormat)
				.Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.Long, DataValueType.String);

			timestamp.Method("DateTime_Diff", Resources.BigQueryDateTimeDiffFunctionFormat)
				.Overload(DataValueType.Long, DataValueType.DateTime, DataValueType.DateTime, DataValueType.String);

			timestamp.Method("DateTime_Trunc", Resources.BigQueryDateTimeDiffFunctionFormat)
				.Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.String);

			timestamp.Method("Format_DateTime")
				.Overload(DataValueType.String, DataValueType.String, DataValueType.DateTime);

			timestamp.Method("Parse_DateTime")
				.Overload(DataValueType.DateTime, DataValueType.String, DataValueType.String);

			/* Extract Functions */

			timestamp.Method("Extract", Resources.BigQueryExtractFunctionDescription)
				.Overload(DataValueType.Long, DataValueType.String, DataValueType.Time)
				.Overload(DataValueType.Long, DataValueType.String, DataValueType.Date)
				.Overload(DataValueType.Long, DataValueType.String, DataValueType.DateTime)
				.Overload(DataValueType.Long, DataValueType.String, DataValueType.DateTime, DataValueType.String);

			// Keeps whatever DataValueType.TimeTypes holds, minus Time, for the date-part
			// functions. ToList evaluates the Except once, so all eight methods below share one
			// list instead of re-running it.
			var dateTimeTypes = DataValueType.TimeTypes.Except(new DataValueType[] { DataValueType.Time }).ToList();

			// Each date-part function returns Long, with one overload per type in dateTimeTypes.
			timestamp.Method("Year")
				.UnaryOverloads(DataValueType.Long, dateTimeTypes);

			timestamp.Method("Quarter")
				.UnaryOverloads(DataValueType.Long, dateTimeTypes);

			timestamp.Method("Month")
				.UnaryOverloads(DataValueType.Long, dateTimeTypes);

			timestamp.Method("Week")
				.UnaryOverloads(DataValueType.Long, dateTimeTypes);

			timestamp.Method("Day")
				.UnaryOverloads(DataValueType.Long, dateTimeTypes);

			timestamp.Method("DayOfMonth")
				.UnaryOverloads(DataValueType.Long, dateTimeTypes);

			timestamp.Method("DayOfYear")
				.UnaryOverloads(DataValueType.Long, dateTimeTypes);

			timestamp.Method("DayOfWeek")
				.UnaryOverloads(DataValueType.Long, dateTimeTypes);

			// The clock-part list is TimeTypes minus Date, so Hour, Minute, Second and Millisecond
			// accept Time but not Date.
			var datetime = DataValueType.TimeTypes.Except(new DataValueType[] { DataValueType.Date }).ToList();

			timestamp.Method("Hour")
				.UnaryOverloads(DataValueType.Long, datetime);

			timestamp.Method("Minute")
				.UnaryOverloads(DataValueType.Long, datetime);

			timestamp.Method("Second")
				.UnaryOverloads(DataValueType.Long, datetime);

			timestamp.Method("Millisecond")
				.UnaryOverloads(DataValueType.Long, datetime);

			// BinByDateTime uses string.Empty for the format. It has three overloads, one for each
			// of Time, Date and DateTime, each followed by a String and an Int (not Long)
			// argument, and all returning String.
			timestamp.Method("BinByDateTime", string.Empty)
				.Overload(DataValueType.String, DataValueType.Time, DataValueType.String, DataValueType.Int)
				.Overload(DataValueType.String, DataValueType.Date, DataValueType.String, DataValueType.Int)
				.Overload(DataValueType.String, DataValueType.DateTime, DataValueType.String, DataValueType.Int);

			// ST_Union_Agg is kept in a separate registrar under the same section name. It shares
			// the Aggregation category of the statistical aggregates, while the other geography
			// functions are Column functions.
			var geographyFunctions = new SectionMethodRegistrar(registrar.Section(Resources.SectionGeographyFunctions, DataAdapterMethodCategory.Aggregation));

			geographyFunctions.Method("ST_Union_Agg")
				.UnaryFunction(DataValueType.Binary);

			// The second registrar for the same geography section, in the Column category.
			// Geography values are passed and returned as Binary throughout, so results of this
			// type are only marked as geography by name, through CheckFunctionReturnsGeography.
			var geoSection = new SectionMethodRegistrar(registrar.Section(Resources.SectionGeographyFunctions, DataAdapterMethodCategory.Column));
			geoSection.Method("ST_AsGeoJSON")
				.UnaryOverload(DataValueType.String, DataValueType.Binary);

			geoSection.Method("ST_AsText")
				.UnaryOverload(DataValueType.String, DataValueType.Binary);

			geoSection.Method("ST_AsBinary")
				.UnaryFunction(DataValueType.Binary);

			geoSection.Method("ST_X")
				.UnaryOverload(DataValueType.Double, DataValueType.Binary);

			geoSection.Method("ST_Y")
				.UnaryOverload(DataValueType.Double, DataValueType.Binary);

			geoSection.Method("ST_Contains")
				.BinaryOverload(DataValueType.Bool, DataValueType.Binary);

			geoSection.Method("ST_CoveredBy")
				.BinaryOverload(DataValueType.Bool, DataValueType.Binary);

			geoSection.Method("ST_Covers")
				.BinaryOverload(DataValueType.Bool, DataValueType.Binary);

			// ST_DWithin takes two geographies and a Double distance, with an optional trailing
			// Bool.
			geoSection.Method("ST_DWithin")
				.Overload(DataValueType.Bool, DataValueType.Binary, DataValueType.Binary, DataValueType.Double)
				.Overload(DataValueType.Bool, DataValueType.Binary, DataValueType.Binary, DataValueType.Double, DataValueType.Bool);

			geoSection.Method("ST_Equals")
				.BinaryOverload(DataValueType.Bool, DataValueType.Binary);

			geoSection.Method("ST_Intersects")
				.BinaryOverload(DataValueType.Bool, DataValueType.Binary);

			// ST_IntersectsBox takes one geography and four Double values.
			geoSection.Method("ST_IntersectsBox")
				.Overload(DataValueType.Bool, DataValueType.Binary, DataValueType.Double, DataValueType.Double, DataValueType.Double, DataValueType.Double);

			geoSection.Method("ST_Touches")
				.BinaryOverload(DataValueType.Bool, DataValueType.Binary);

			geoSection.Method("ST_Within")
				.BinaryOverload(DataValueType.Bool, DataValueType.Binary);

			geoSection.Method("ST_IsEmpty")
				.UnaryOverload(DataValueType.Bool, DataValueType.Binary);

			geoSection.Method("ST_IsCollection")
				.UnaryOverload(DataValueType.Bool, DataValueType.Binary);

			geoSection.Method("ST_Dimension")
				.UnaryOverload(DataValueType.Long, DataValueType.Binary);

			geoSection.Method("ST_NumPoints")
				.UnaryOverload(DataValueType.Long, DataValueType.Binary);

			// The measure functions (ST_Area, ST_Length, ST_Perimeter) take an optional trailing
			// Bool after the geography. The two-geography ones (ST_Distance, ST_MaxDistance) take
			// it after both geographies.
			geoSection.Method("ST_Area")
				.UnaryOverload(DataValueType.Double, DataValueType.Binary)
				.BinaryOverload(DataValueType.Double, DataValueType.Binary, DataValueType.Bool);

			geoSection.Method("ST_Distance")
				.BinaryOverload(DataValueType.Double, DataValueType.Binary)
				.Overload(DataValueType.Double, DataValueType.Binary, DataValueType.Binary, DataValueType.Bool);

			geoSection.Method("ST_Length")
				.UnaryOverload(DataValueType.Double, DataValueType.Binary)
				.BinaryOverload(DataValueType.Double, DataValueType.Binary, DataValueType.Bool);

			geoSection.Method("ST_MaxDistance")
				.BinaryOverload(DataValueType.Double, DataValueType.Binary)
				.Overload(DataValueType.Double, DataValueType.Binary, DataValueType.Binary, DataValueType.Bool);

			geoSection.Method("ST_Perimeter")
				.UnaryOverload(DataValueType.Double, DataValueType.Binary)
				.BinaryOverload(DataValueType.Double, DataValueType.Binary, DataValueType.Bool);

			geoSection.Method("ST_Disjoint")
				.BinaryOverload(DataValueType.Bool, DataValueType.Binary);

			// ST_GeogPoint builds a geography (Binary) from two Doubles. It is the first
			// geometry-building function that is also listed in GeoFunctionsReturningGeography.
			geoSection.Method("ST_GeogPoint")
				.BinaryOverload(DataValueType.Binary, DataValueType.Double);

			geoSection.Method("ST_MakeLine")
				.BinaryFunction(DataValueType.Binary);

			geoSection.Method("ST_MakePolygon")
				.UnaryFunction(DataValueType.Binary);

			geoSection.Method("ST_GeogFromGeoJSON")
				.UnaryOverload(DataValueType.Binary, DataValueType.String);

			// ST_GeogFromText accepts String, with an optional Bool second argument. Both forms
			// return Binary.
			geoSection.Method("ST_GeogFromText")
				.UnaryOverload(DataValueType.Binary, DataValueType.String)
				.BinaryOverload(DataValueType.Binary, DataValueType.String, DataValueType.Bool);

			geoSection.Method("ST_GeogFromWKB")
				.UnaryFunction(DataValueType.Binary);

			geoSection.Method("ST_Boundary")
				.UnaryFunction(DataValueType.Binary);

			geoSection.Method("ST_Centroid")
				.UnaryFunction(DataValueType.Binary);

			geoSection.Method("ST_ClosestPoint")
				.BinaryFunction(DataValueType.Binary)
				.Overload(DataValueType.Binary, DataValueType.Binary, DataValueType.Binary, DataValueType.Bool);

			geoSection.Method("ST_Difference")
				.BinaryFunction(DataValueType.Binary);

			geoSection.Method("ST_Intersection")
				.BinaryFunction(DataValueType.Binary);

			geoSection.Method("ST_SnapToGrid")
				.BinaryOverload(DataValueType.Binary, DataValueType.Binary, DataValueType.Double);

			geoSection.Method("ST_Union")
				.BinaryFunction(DataValueType.Binary);

			// Utility functions are placed in their own Column section, named from a resource.
			var utilitySection = new SectionMethodRegistrar(registrar.Section(Resources.SectionUtilityFunctions, DataAdapterMethodCategory.Column));
			utilitySection.Method("Bit_Count")
				.UnaryOverload(DataValueType.Long, DataValueType.Binary);

			utilitySection.Method("Farm_Fingerprint")
				.UnaryOverload(DataValueType.Long, DataValueType.String)
				.UnaryOverload(DataValueType.Long, DataValueType.Binary);

			// Each hash (MD5, SHA1, SHA256 and SHA512) accepts String or Binary and returns
			// Binary.
			utilitySection.Method("MD5")
				.UnaryOverload(DataValueType.Binary, DataValueType.String)
				.UnaryFunction(DataValueType.Binary);

			utilitySection.Method("SHA1")
				.UnaryOverload(DataValueType.Binary, DataValueType.String)
				.UnaryFunction(DataValueType.Binary);

			utilitySection.Method("SHA256")
				.UnaryOverload(DataValueType.Binary, DataValueType.String)
				.UnaryFunction(DataValueType.Binary);

			utilitySection.Method("SHA512")
				.UnaryOverload(DataValueType.Binary, DataValueType.String)
				.UnaryFunction(DataValueType.Binary);

			utilitySection.Method("JSON_Extract")
				.BinaryFunction(DataValueType.String);

			utilitySection.Method("JSON_Extract_Scalar")
				.BinaryFunction(DataValueType.String);

			// To_JSON_String gets twelve forms, one per supported type, all returning String.
			utilitySection.Method("To_JSON_String")
				.UnaryOverloads(DataValueType.String, AllSupportedTypes);

			utilitySection.Method("Generate_UUID")
				.Overload(DataValueType.String);

			// Build turns everything registered above into the registry returned to the
			// constructor.
			return registrar.Build();
		}
		/// <summary>
		/// Thin wrapper over one section registrar that fills in the description for each method.
		/// It holds no state beyond the wrapped registrar, so several wrappers over different
		/// sections can be used side by side.
		/// </summary>
		private class SectionMethodRegistrar
		{
			/// <summary>
			/// Every Method call is forwarded here. Two wrappers built on different section
			/// registrars, such as the two geography ones, never share this field.
			/// </summary>
			private readonly DataAdapterMethodRegistrar.SectionRegistrar registrar;

			public SectionMethodRegistrar(DataAdapterMethodRegistrar.SectionRegistrar registrar)
			{
				this.registrar = registrar;
			}

			/// <summary>
			/// Uses the shared resource format, which most methods in this file get. The
			/// supportsDistinct flag defaults to false.
			/// </summary>
			public DataAdapterMethodRegistrar.MethodOverloadsRegistrar Method(string methodName, bool supportsDistinct = false)
			{
				return Method(methodName, Resources.BigQueryFunctionDescriptionFormat, supportsDistinct);
			}

			public DataAdapterMethodRegistrar.MethodOverloadsRegistrar Method(string methodName, string methodDescriptionFormat, bool supportsDistinct = false)
			{
				// The format is applied to the name in upper case (invariant culture), so "Avg" is
				// formatted as "AVG". The registered method name itself keeps the casing given by
				// the caller.
				return registrar.Method(methodName, null, Localization.Format(methodDescriptionFormat, methodName.ToUpperInvariant()), supportsDistinct);
			}
		}
	}
}
