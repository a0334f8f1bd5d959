/*
 * Describes to the data access framework what the SparkSQL adapter supports. The constructor
 * builds a registry of aggregate, math, conversion, text, date/time and operator functions with
 * their typed overloads and hands it to the base class. The other overrides report feature flags,
 * quoting rules and type mappings. The keyword list is read once per process from an embedded text
 * resource into a static field and copied into each native query language description. The type
 * mapping is derived from SparkSqlAdapterConnection.TypeMappings, so the two stay in step
 * automatically.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.SparkSql.Properties;

namespace Elteno.Dxp.Data.Adapters.SparkSql
{
	/// <summary>
	/// Defines the SparkSQL specific capabilities.
	/// </summary>
	internal sealed class SparkSqlCapabilities : DataAdapterCapabilities
	{
		/// <summary>
		/// Static initializers run in textual order, so Logger must stay declared above
		/// ReservedWords; LoadReservedWords logs through it, and moving it below would leave it
		/// null during that load.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(typeof(SparkSqlCapabilities));

		/// <summary>
		/// A collection of all reserved words for SparkSQL
		/// </summary>
		private static readonly ICollection<string> ReservedWords = LoadReservedWords();

		/// <summary>
		/// Initializes a new instance of the <see cref="SparkSqlCapabilities"/> class.
		/// </summary>
		public SparkSqlCapabilities()
			: base(CreateMethodRegistry())
		{
		}

		/// <summary>
		/// Returns the description of identifiers and literal values for the query language used by the target data source.
		/// </summary>
		/// <remarks>
		/// <para>
		/// The default implementation of this method uses a hard coded set of keywords that are common to many data sources.
		/// If the query language used by the target data source is not compatible with the default keywords, override
		/// this method to return the appropriate set of keywords.
		/// </para>
		/// </remarks>
		/// <returns>
		/// An instance of <see cref="NativeQueryLanguage"/>.
		/// </returns>
		protected override NativeQueryLanguage GetNativeQueryLanguageCore()
		{
			// The mutable builder is filled with keywords and token rules, then frozen by
			// AsImmutable before it is returned.
			var nativeQueryLanguage = new MutableNativeQueryLanguage();

			// Every line read from the resource becomes a keyword. If the resource was missing or
			// unreadable, ReservedWords is empty and the returned language carries no keywords at
			// all.
			foreach (var word in ReservedWords)
			{
				nativeQueryLanguage.Keywords.Add(word);
			}

			// Identifiers are delimited by square brackets, so a column named order by would
			// appear as [order by]. String literals use a single quote at both ends, as in 'abc'.
			nativeQueryLanguage.IdentifierTokens.Add(new TokenSpecification('[', ']'));
			nativeQueryLanguage.StringLiteralTokens.Add(new TokenSpecification('\'', '\''));

			return nativeQueryLanguage.AsImmutable();
		}

		/// <summary>
		/// Gets a value indicating whether informer supports native relations for this data source.
		/// </summary>
		protected override bool? GetSupportsNativeRelationsCore()
		{
			// Relations between tables are not taken from SparkSQL metadata; false is reported
			// explicitly rather than null.
			return false;
		}

		/// <summary>
		/// Gets a value indicating whether this data adapter supports iterative loading of the schema.
		/// This affects the availability of calls to <see cref="DataAdapter.GetSchemaTree(SchemaTreeItem)"/>.
		/// </summary>
		protected override bool? GetSupportsIterativeSchemaLoadingCore()
		{
			// Returning true enables schema browsing level by level through GetSchemaTree instead
			// of loading the whole schema at once.
			return true;
		}

		/// <summary>
		/// Gets a value indicating whether data source supports calculated columns.
		/// </summary>
		protected override bool? GetSupportsCalculatedColumnsCore()
		{
			return true;
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="DataConnection"/> supports custom queries.
		/// </summary>
		protected override bool? GetSupportsCustomQueriesCore()
		{
			return true;
		}

		/// <summary>
		/// Gets a value indicating whether custom queries validate all aspects of <see cref="SqlExpression"/>s in <see cref="SqlQueryBuilder"/> instances.
		/// </summary>
		protected override bool? GetSupportsCustomQueryValidationCore()
		{
			return true;
		}

		/// <summary>
		/// Gets a value indicating whether data source allows aggregations in custom columns.
		/// </summary>
		protected override bool? GetSupportsAggregationsInCalculatedColumnsCore()
		{
			// Calculated columns are supported (see the override above), but aggregate functions
			// inside them are reported as not allowed.
			return false;
		}

		/// <summary>
		/// Gets the data valuetype mapping that should apply to a connection to this data source.
		/// </summary>
		/// <seealso cref="SparkSqlAdapterConnection.TypeMappings"/>
		protected override DataTypeMapping GetDataTypeMappingCore()
		{
			// Keyed by data value type; Dictionary.Add throws if TypeMappings yields the same
			// DataValueType twice.
			var mappings = new Dictionary<DataValueType, ExternalTypeInfoCollection>();

			// Each entry of TypeMappings pairs a DataValueType with a list of external type names,
			// and each name is wrapped in an ExternalTypeInfo.
			foreach (var kvp in SparkSqlAdapterConnection.TypeMappings)
			{
				// first item in a value collection is the 'default'
				var typeInfos = kvp.Value.Select(name => new ExternalTypeInfo(name)).ToList();
				// The first name becomes the default type for that value type. For a list of names
				// "a", "b", both are listed and "a" is the default. An empty name list would make
				// typeInfos[0] throw ArgumentOutOfRangeException.
				mappings.Add(kvp.Key, new ExternalTypeInfoCollection(typeInfos.AsReadOnly(), typeInfos[0]));
			}

			return new DataTypeMapping(mappings);
		}

		/// <summary>
		/// Gets a value indicating whether this driver has a custom query tracker.
		/// </summary>
		protected override bool? HasCustomQueryTrackerCore()
		{
			// Reports that a custom query tracker is available for this driver.
			return true;
		}

		/// <summary>
		/// Gets the SQL capabilities.
		/// </summary>
		protected override SqlQueryCapabilities GetSqlQueryCapabilitiesCore()
		{
			// Only SupportsTuples is set; every other SQL capability keeps the builder's default
			// before being frozen.
			return new MutableSqlQueryCapabilities
			{
				SupportsTuples = true
			}.AsImmutable();
		}
				
		/// <summary>
		/// Creates the data adapter method registry supported.
		/// </summary>
		/// <returns></returns>
		private static DataAdapterMethodRegistry CreateMethodRegistry()
		{
			// The registrar gathers sections of methods, and Build at the end turns them into the
			// registry passed to the base constructor. The method is called from the constructor,
			// so every new instance builds its own registry.
			var registry = new DataAdapterMethodRegistrar();
			// valueTypes drops Bool and Binary and is used for Min and Max. anyTypeExceptBinary
			// keeps Bool and is used for Count and UniqueCount.
			var valueTypes = DataValueType.AllTypes.Where(t => t != DataValueType.Bool && t != DataValueType.Binary).ToArray();
			var anyTypeExceptBinary = DataValueType.AllTypes.Where(t => t != DataValueType.Binary).ToArray();

			// Every method added to this section belongs to the statistical functions section with
			// the Aggregation category. Sum and Avg accept any numeric type and return Double.
			var aggregateSection = registry.Section(DataAdapterMethodSections.StatisticalFunctions, DataAdapterMethodCategory.Aggregation);

			// Built-In Aggregate Functions
			aggregateSection.Method("Sum", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Sum"), true)
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes)
				;
			aggregateSection.Method("Avg", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Avg"), true)
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes)
				;

			aggregateSection.Method("Min", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Min"), true)
				.UnaryFunctions(valueTypes);

			aggregateSection.Method("Max", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Max"), true)
				.UnaryFunctions(valueTypes);

			// Count has a one-argument overload for each non-binary type and a zero-argument
			// overload, both returning Long.
			aggregateSection.Method("Count", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Count"), true)
				.UnaryOverloads(DataValueType.Long, anyTypeExceptBinary)
				.Overload(DataValueType.Long);

			// The user-facing name is UniqueCount, but the description is formatted with
			// "Count(DISTINCT)".
			aggregateSection.Method("UniqueCount", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Count(DISTINCT)"))
				.UnaryOverloads(DataValueType.Long, anyTypeExceptBinary);

			aggregateSection.Method("Variance", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Variance"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes)
				;
			aggregateSection.Method("Var_Pop", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Var_Pop"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes)
				;
			aggregateSection.Method("Var_Samp", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Var_Samp"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes)
				;
			aggregateSection.Method("StdDev_Pop", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "StdDev_Pop"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes)
				;
			aggregateSection.Method("StdDev_Samp", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "StdDev_Samp"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes)
				;
			// Covar_pop, Covar_samp and Corr take two numeric arguments, each from the full
			// numeric set, and return Double.
			aggregateSection.Method("Covar_pop", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Covar_pop"))
				.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes)
				;
			aggregateSection.Method("Covar_samp", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Covar_samp"))
				.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes)
				;
			aggregateSection.Method("Corr", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Corr"))
				.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes)
				;
			// Percentile has exactly two signatures: an Int or a Long first argument, a Double
			// second argument, and a Double result.
			aggregateSection.Method("Percentile", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Percentile"))
				.BinaryOverload(DataValueType.Double, DataValueType.Int, DataValueType.Double)
				.BinaryOverload(DataValueType.Double, DataValueType.Long, DataValueType.Double)
				;
			// Bit_And and Bit_Or accept Int or Long input and are registered with an Int result
			// for both.
			aggregateSection.Method("Bit_And", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Bit_And"))
				.UnaryOverloads(DataValueType.Int, DataValueType.Int, DataValueType.Long);
			aggregateSection.Method("Bit_Or", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Bit_Or"))
				.UnaryOverloads(DataValueType.Int, DataValueType.Int, DataValueType.Long);
			// Bool_And and Bool_Or are unary Bool-to-Bool functions, so they sit outside the
			// valueTypes filter that excludes Bool.
			aggregateSection.Method("Bool_And", null, Strings.FormatInvariant(Resources.SparkSqlFunctionDescription, "Bool_And"), true)
				.UnaryFunction(DataValueType.Bool);
			aggregateSection.Method("Bool_Or", null, Strings.FormatInvariant(Resources.SparkSqlFunctionDescription, "Bool_Or"), true)
				.UnaryFunction(DataValueType.Bool);

			// Built-In Functions
			var mathSection = registry.Section(DataAdapterMethodSections.MathFunctions, DataAdapterMethodCategory.Column);

			//Mathemetical Functions
			mathSection.Method("Abs", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Abs"))
				.UnaryOverloads(DataValueType.Double, DataValueType.Double);

			mathSection.Method("ACos", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "ACos"))
				.UnaryOverloads(DataValueType.Double, DataValueType.Double);
			mathSection.Method("ASin", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "ASin"))
				.UnaryOverloads(DataValueType.Double, DataValueType.Double);

			// Bin only accepts Long, whereas Hex also accepts a String argument; both return
			// String.
			mathSection.Method("Bin", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Bin"))
				.UnaryOverload(DataValueType.String, DataValueType.Long);
			mathSection.Method("Hex", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Hex"))
				.UnaryOverload(DataValueType.String, DataValueType.Long)
				.UnaryOverload(DataValueType.String, DataValueType.String);

			// Conv takes the value as Long or String, followed by two Int arguments, and returns
			// String.
			mathSection.Method("Conv", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Conv"))
				.Overload(DataValueType.String, DataValueType.Long, DataValueType.Int, DataValueType.Int)
				.Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.Int);

			// Both spellings, Ceil and Ceiling, are registered with the same Double-to-Long
			// signature, so either name is offered.
			mathSection.Method("Ceil", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Ceil"))
				.UnaryOverloads(DataValueType.Long, DataValueType.Double);
			mathSection.Method("Ceiling", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Ceiling"))
				.UnaryOverloads(DataValueType.Long, DataValueType.Double);

			mathSection.Method("Cos", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Cos"))
				.UnaryOverloads(DataValueType.Double, DataValueType.Double);

			mathSection.Method("Degrees", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Degrees"))
				.UnaryOverloads(DataValueType.Double, DataValueType.Double);

			// E and Pi are zero-argument functions returning Double.
			mathSection.Method("E", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "E"))
				.Overload(DataValueType.Double);

			mathSection.Method("Exp", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Exp"))
				.UnaryOverloads(DataValueType.Double, DataValueType.Double);

			// Floor accepts every numeric type, while Ceil and Ceiling accept only Double; all
			// three return Long.
			mathSection.Method("Floor", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Floor"))
				.UnaryOverloads(DataValueType.Long, DataValueType.NumericTypes);

			mathSection.Method("Ln", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Ln"))
				.UnaryOverloads(DataValueType.Double, DataValueType.Double);
			mathSection.Method("Log", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Log"))
				.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
			mathSection.Method("Log10", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Log10"))
				.UnaryOverloads(DataValueType.Double, DataValueType.Double);
			mathSection.Method("Log2", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Log2"))
				.UnaryOverloads(DataValueType.Double, DataValueType.Double);

			// Negative and Positive are registered separately for Double and Int, each keeping its
			// input type as its result.
			mathSection.Method("Negative", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Negative"))
				.UnaryFunctions(DataValueType.Double)
				.UnaryFunctions(DataValueType.Int);

			mathSection.Method("Pi", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Pi"))
				.Overload(DataValueType.Double);

			mathSection.Method("Radians", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Radians"))
				.UnaryOverloads(DataValueType.Double, DataValueType.Double);

			// Sign maps Double to Double and Decimal to Int.
			mathSection.Method("Sign", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Sign"))
				.UnaryOverloads(DataValueType.Double, DataValueType.Double)
				.UnaryOverloads(DataValueType.Int, DataValueType.Decimal);
			mathSection.Method("Sin", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Sin"))
				.UnaryOverloads(DataValueType.Double, DataValueType.Double);
			mathSection.Method("Sqrt", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Sqrt"))
				.UnaryOverloads(DataValueType.Double, DataValueType.Double);
			mathSection.Method("Tan", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Tan"))
				.UnaryOverloads(DataValueType.Double, DataValueType.Double);
			mathSection.Method("Atan", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Atan"))
				.UnaryOverloads(DataValueType.Double, DataValueType.Double);

			mathSection.Method("Pow", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Pow"))
				.BinaryOverloads(DataValueType.Double, DataValueType.Double, DataValueType.Double);
			mathSection.Method("Power", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Power"))
				.BinaryOverloads(DataValueType.Double, DataValueType.Double, DataValueType.Double);

			// Pmod has an all-Int signature and an all-Double signature; mixed argument types are
			// not registered.
			mathSection.Method("Pmod", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Pmod"))
				.BinaryOverloads(DataValueType.Int, DataValueType.Int, DataValueType.Int)
				.BinaryOverloads(DataValueType.Double, DataValueType.Double, DataValueType.Double);

			mathSection.Method("Positive", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Positive"))
				.UnaryFunctions(DataValueType.Double)
				.UnaryFunctions(DataValueType.Int);

			// Rand can be called with no argument or with one Int argument, returning Double
			// either way.
			mathSection.Method("Rand", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Rand"))
				.Overload(DataValueType.Double)
				.UnaryOverloads(DataValueType.Double, DataValueType.Int);

			// Round takes a Double with an optional Int second argument.
			mathSection.Method("Round", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Round"))
				.BinaryOverload(DataValueType.Double, DataValueType.Double, DataValueType.Int)
				.UnaryOverload(DataValueType.Double, DataValueType.Double);

			// SN uses its own description resource and is registered as a two-argument function
			// over every data value type.
			var conversionSection = registry.Section(DataAdapterMethodSections.ConversionFunctions, DataAdapterMethodCategory.Column);

			//Conversion Functions
			conversionSection.Method("SN", null, FormatInvariant(Resources.SparkSqlSNFunctionDescription, "SN"))
				.BinaryFunctions(DataValueType.AllTypes);

			// Text functions are column functions, and most of them take and return String.
			var textSection = registry.Section(DataAdapterMethodSections.TextFunctions, DataAdapterMethodCategory.Column);

			//String Functions
			textSection.Method("Ascii", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Ascii"))
				.UnaryOverloads(DataValueType.Int, DataValueType.String);

			// Concat is registered for exactly two String arguments; Concat_ws below takes exactly
			// three.
			textSection.Method("Concat", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Concat"))
				.BinaryOverloads(DataValueType.String, DataValueType.String, DataValueType.String);

			textSection.Method("Concat_ws", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Concat_ws"))
				.Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String);

			textSection.Method("Find_in_set", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Find_in_set"))
				.BinaryOverloads(DataValueType.Int, DataValueType.String, DataValueType.String);

			textSection.Method("Get_json_object", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Get_json_object"))
				.BinaryOverloads(DataValueType.String, DataValueType.String, DataValueType.String);

			textSection.Method("Instr", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Instr"))
				.BinaryOverloads(DataValueType.Int, DataValueType.String, DataValueType.String);

			textSection.Method("Length", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Length"))
				.UnaryOverloads(DataValueType.Int, DataValueType.String);

			// Locate takes either two Strings or two Strings followed by an Int.
			textSection.Method("Locate", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Locate"))
				.BinaryOverloads(DataValueType.Int, DataValueType.String, DataValueType.String)
				.Overload(DataValueType.Double, DataValueType.String, DataValueType.String, DataValueType.Int);

			textSection.Method("Lower", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Lower"))
				.UnaryFunctions(DataValueType.String);

			textSection.Method("Lcase", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Lcase"))
				.UnaryFunctions(DataValueType.String);

			textSection.Method("LPad", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "LPad"))
				.Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.String);

			// Parse_url accepts two or three String arguments.
			textSection.Method("Parse_url", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Parse_url"))
				.BinaryOverloads(DataValueType.String, DataValueType.String, DataValueType.String)
				.Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String);

			textSection.Method("RPad", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "RPad"))
				.Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.String);

			textSection.Method("RTrim", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "RTrim"))
				.UnaryFunctions(DataValueType.String);

			textSection.Method("Trim", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Trim"))
				.UnaryFunctions(DataValueType.String);

			textSection.Method("LTrim", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "LTrim"))
				.UnaryFunctions(DataValueType.String);

			// Regexp_extract takes a String, a pattern String and an Int; Regexp_replace takes
			// three Strings.
			textSection.Method("Regexp_extract", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Regexp_extract"))
				.Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.Int);

			textSection.Method("Regexp_replace", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Regexp_replace"))
				.Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String);

			textSection.Method("Repeat", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Repeat"))
				.Overload(DataValueType.String, DataValueType.String, DataValueType.Int);

			textSection.Method("Space", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Space"))
				.UnaryOverloads(DataValueType.String, DataValueType.Int);

			textSection.Method("Reverse", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Reverse"))
				.UnaryFunctions(DataValueType.String);

			textSection.Method("Translate", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Translate"))
				.Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String);

			textSection.Method("Upper", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Upper"))
				.UnaryFunctions(DataValueType.String);

			textSection.Method("Ucase", null, FormatInvariant(Resources.SparkSqlFunctionDescription, "Ucase"))
				.UnaryFunctions(DataValueType.String);

			// Unlike the other sections, these methods use SparkSqlTimeFunctionDescription
			// directly, without formatting, so they all share one description.
			var dataAndTimeSection = registry.Section(DataAdapterMethodSections.DateAndTimeFunctions, DataAdapterMethodCategory.Column);

			//Date and Time
			dataAndTimeSection.Method("Year", null, Resources.SparkSqlTimeFunctionDescription)
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes)
				.UnaryOverload(DataValueType.Int, DataValueType.String);

			// Each date-part function accepts any time type or a String and returns Int.
			dataAndTimeSection.Method("Quarter", null, Resources.SparkSqlTimeFunctionDescription)
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes)
				.UnaryOverload(DataValueType.Int, DataValueType.String);

			dataAndTimeSection.Method("Month", null, Resources.SparkSqlTimeFunctionDescription)
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes)
				.UnaryOverload(DataValueType.Int, DataValueType.String);

			dataAndTimeSection.Method("WeekOfYear", null, Resources.SparkSqlTimeFunctionDescription)
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes)
				.UnaryOverload(DataValueType.Int, DataValueType.String);

			dataAndTimeSection.Method("Week", null, Resources.SparkSqlTimeFunctionDescription)
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes)
				.UnaryOverload(DataValueType.Int, DataValueType.String);

			dataAndTimeSection.Method("DayOfMonth", null, Resources.SparkSqlTimeFunctionDescription)
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes)
				.UnaryOverload(DataValueType.Int, DataValueType.String);

			dataAndTimeSection.Method("Day", null, Resources.SparkSqlTimeFunctionDescription)
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes)
				.UnaryOverload(DataValueType.Int, DataValueType.String);

			dataAndTimeSection.Method("Hour", null, Resources.SparkSqlTimeFunctionDescription)
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes)
				.UnaryOverload(DataValueType.Int, DataValueType.String);

			dataAndTimeSection.Method("Minute", null, Resources.SparkSqlTimeFunctionDescription)
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes)
				.UnaryOverload(DataValueType.Int, DataValueType.String);

			dataAndTimeSection.Method("Second", null, Resources.SparkSqlTimeFunctionDescription)
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes)
				.UnaryOverload(DataValueType.Int, DataValueType.String);

			// DateDiff, Date_Add and Date_sub are registered for String dates only, with no
			// overloads for the time types.
			dataAndTimeSection.Method("DateDiff", null, Resources.SparkSqlTimeFunctionDescription)
				.BinaryOverload(DataValueType.Int, DataValueType.String, DataValueType.String);

			dataAndTimeSection.Method("Date_Add", null, Resources.SparkSqlTimeFunctionDescription)
				.BinaryOverload(DataValueType.String, DataValueType.String, DataValueType.Int);

			dataAndTimeSection.Method("Date_sub", null, Resources.SparkSqlTimeFunctionDescription)
				.BinaryOverload(DataValueType.String, DataValueType.String, DataValueType.Int);

			dataAndTimeSection.Method("To_date", null, Resources.SparkSqlTimeFunctionDescription)
				.UnaryFunctions(DataValueType.String);

			// The single-element list supplies String as the only allowed second-argument type, so
			// each time type is paired with a String and the result is DateTime.
			dataAndTimeSection.Method("From_utc_timestamp", null, Resources.SparkSqlTimeFunctionDescription)
				.BinaryOverloads(DataValueType.DateTime, DataValueType.TimeTypes, new List<DataValueType>() { DataValueType.String });

			dataAndTimeSection.Method("To_utc_timestamp", null, Resources.SparkSqlTimeFunctionDescription)
				.BinaryOverloads(DataValueType.DateTime, DataValueType.TimeTypes, new List<DataValueType>() { DataValueType.String });

			// Operators such as % and / are registered in their own section.
			var operatorSection = registry.Section(DataAdapterMethodSections.Operators, DataAdapterMethodCategory.Column);

			// % accepts each numeric type.
			operatorSection.Method("%").BinaryFunctions(DataValueType.NumericTypes);

			// Ensure that integer division returns doubles
			operatorSection.Method("/").BinaryOverload(DataValueType.Double, DataValueType.Int)
				.BinaryOverload(DataValueType.Double, DataValueType.Long);

			// Adds the general arithmetic operators for the numeric types, alongside the explicit
			// / overloads registered just above.
			operatorSection.ArithmeticOperators(DataValueType.NumericTypes);

			// Freezes everything registered above into the registry handed to the base
			// constructor.
			return registry.Build();
		}

		/// <summary>
		/// Load the collection of all reserved words in SparkSQL
		/// </summary>
		private static ICollection<string> LoadReservedWords()
		{
			// The stream is declared outside the try so the catch block can still close it.
			Stream reservedWordsStream = null;
			var reservedWords = new List<string>();

			try
			{
				// The name must match the embedded resource's full manifest name. A null result
				// means the resource was not embedded and is logged as an error below, leaving the
				// list empty.
				reservedWordsStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Elteno.Dxp.Data.Adapters.SparkSql.ReservedWords.txt");
				if (reservedWordsStream != null)
				{
					var lineCnt = 0;
					// Disposing the reader also closes the underlying resource stream on the
					// normal path.
					using (var streamreader = new StreamReader(reservedWordsStream))
					{
						// Each line is added exactly as read: no trimming, blank lines included
						// and duplicates kept.
						while (streamreader.ReadLine() is string line)
						{
							// On a successful read the counter ends equal to reservedWords.Count;
							// it is used only for the debug message.
							lineCnt++;
							reservedWords.Add(line);
						}
					}

					// The level check skips formatting the debug message when debug logging is
					// off.
					if (Logger.IsDebugEnabled)
					{
						Logger.DebugFormat("Read {0} reserved words for SparkSql", lineCnt);
					}
				}
				else
				{
					Logger.Error("Unable to find file 'ReservedWords.txt' containing SparkSql reserved words.");
				}
			}
			catch (Exception exception)
			{
				// On failure the stream is closed and the error is logged without rethrowing, so
				// words read before the failure stay in the list.
				reservedWordsStream?.Close();
				Logger.Error("Unable to access file 'ReservedWords.txt' containing SparkSql reserved words.", exception);
			}

			// Always returns a list, which is empty if nothing could be read, so ReservedWords is
			// never null.
			return reservedWords;
		}

		/// <summary>
		/// Formats resource templates with the invariant culture. With a template holding {0},
		/// passing "Abs" places Abs at that position, whatever the current UI culture.
		/// </summary>
		private static string FormatInvariant(string format, params object[] args)
		{
			return string.Format(CultureInfo.InvariantCulture, format, args);
		}
	}
}
