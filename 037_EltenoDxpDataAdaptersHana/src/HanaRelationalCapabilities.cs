/*
 * Describes to the data access layer what the HANA adapter supports: the SQL functions and
 * operators that expressions may use, how identifiers and string literals are quoted, which
 * database type names each value type maps to, and a set of feature flags. The constructor gives
 * the base class a method registry that CreateMethodRegistry fills section by section, pairing
 * each function name with its type overloads and a description. The Core overrides are reached
 * through the base class, and each builds its object from static data. Reserved words come from an
 * embedded text file that is read once, when the type is first used, and every instance shares
 * them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Hana.Properties;
using LogManager = log4net.LogManager;
using ILog = log4net.ILog;

namespace Elteno.Dxp.Data.Adapters.Hana
{
	/// <summary>
	/// Every override returns a constant or builds its answer from static data, so any two
	/// instances report the same capabilities.
	/// </summary>
	internal sealed class HanaRelationalCapabilities : DataAdapterCapabilities
	{
		/// <summary>
		/// Must stay declared above ReservedWords: static field initializers run in textual order,
		/// and LoadReservedWords logs through this field, so moving it below would leave it null
		/// while the words load.
		/// </summary>
		private static readonly log4net.ILog Logger = LogManager.GetLogger(typeof(HanaRelationalCapabilities));

		/// <summary>
		/// Filled once during type initialization and never null. It is empty when the resource is
		/// missing or cannot be opened, and it may hold only the words read before a failure
		/// partway through the file.
		/// </summary>
		private static readonly ICollection<string> ReservedWords = LoadReservedWords();

		/// <summary>
		/// CreateMethodRegistry runs before the base constructor, so every new instance builds the
		/// whole function registry again rather than sharing one.
		/// </summary>
		public HanaRelationalCapabilities()
			: base(CreateMethodRegistry())
		{
		}

		/// <summary>
		/// Builds the query language description from the shared reserved-word list plus fixed
		/// quoting rules, then returns a frozen copy so callers cannot add keywords or tokens
		/// afterwards.
		/// </summary>
		protected override NativeQueryLanguage GetNativeQueryLanguageCore()
		{
			MutableNativeQueryLanguage nativeQueryLanguage = new MutableNativeQueryLanguage();
			// With an empty reserved-word list, for example when the resource was not found, the
			// language declares no keywords, but the quoting rules are still added.
			foreach (string reservedWord in ReservedWords)
			{
				nativeQueryLanguage.Keywords.Add(reservedWord);
			}

			// Identifiers open and close with a double quote and string literals with a single
			// quote. This matches standard SQL quoting, so a quoted name such as "Order" is not
			// read as a keyword.
			nativeQueryLanguage.IdentifierTokens.Add(new TokenSpecification('\"', '\"'));
			nativeQueryLanguage.StringLiteralTokens.Add(new TokenSpecification('\'', '\''));
			return nativeQueryLanguage.AsImmutable();
		}

		/// <summary>
		/// These nullable flags return a definite true rather than null, so the base class gets an
		/// explicit answer for schema loading, custom queries, their validation and calculated
		/// columns.
		/// </summary>
		protected override bool? GetSupportsIterativeSchemaLoadingCore()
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

		protected override bool? GetSupportsCalculatedColumnsCore()
		{
			return true;
		}

		/// <summary>
		/// SupportsBinning goes with the binning functions registered at the end of
		/// CreateMethodRegistry; tuple support is also switched on. All other SQL capabilities keep
		/// the defaults of MutableSqlQueryCapabilities.
		/// </summary>
		protected override SqlQueryCapabilities GetSqlQueryCapabilitiesCore()
		{
			return new MutableSqlQueryCapabilities
				       {
					       SupportsBinning = true,
					       SupportsTuples = true
				       }.AsImmutable();
		}

		/// <summary>
		/// Turns HanaAdapterConnection.TypeMappings, which maps each value type to a list of
		/// database type names, into the DataTypeMapping the base class expects.
		/// </summary>
		protected override DataTypeMapping GetDataTypeMappingCore()
		{
			var externalTypeInfoCollectionLookup = new Dictionary<DataValueType, ExternalTypeInfoCollection>();
			foreach (var entry in HanaAdapterConnection.TypeMappings)
			{
				// Each name in the entry's list becomes an ExternalTypeInfo, in the same order as
				// the list.
				var typeInfos = entry.Value.Select(name => new ExternalTypeInfo(name)).ToList();
				// typeInfos[0] is passed next to the full read-only list, so each entry in
				// TypeMappings needs at least one name. An empty list throws
				// ArgumentOutOfRangeException. Dictionary.Add also throws if the same value type
				// appears twice.
				externalTypeInfoCollectionLookup.Add(entry.Key, new ExternalTypeInfoCollection(typeInfos.AsReadOnly(), typeInfos[0]));
			}

			return new DataTypeMapping(externalTypeInfoCollectionLookup);
		}

		protected override bool? HasCustomQueryTrackerCore()
		{
			return true;
		}

		/// <summary>
		/// Each block opens a section with a section name and a category, then registers methods on
		/// it. Each Method call takes a name, null, a description and, for Sum through Count only,
		/// a trailing true, and is then chained to overload helpers that add its type signatures.
		/// Build runs once, after every section is filled.
		/// </summary>
		private static DataAdapterMethodRegistry CreateMethodRegistry()
		{
			DataAdapterMethodRegistrar methodRegistrar = new DataAdapterMethodRegistrar();

			// ==================================================
			//
			// Aggregations
			//
			// ==================================================
			DataAdapterMethodRegistrar.SectionRegistrar aggregationSection = methodRegistrar.Section(DataAdapterMethodSections.StatisticalFunctions, DataAdapterMethodCategory.Aggregation);
			// Sum and Avg list their type pairs one by one instead of using NumericTypes. Their
			// only difference is Float: Sum pairs Double with Float, while Avg pairs Float with
			// Float.
			aggregationSection.Method("Sum", null, FormatInvariant(Resources.HanaFunctionDescription, "Sum"), true)
			                  .Overload(DataValueType.Long, DataValueType.Long)
			                  .Overload(DataValueType.Decimal, DataValueType.Decimal)
			                  .Overload(DataValueType.Double, DataValueType.Double)
			                  .Overload(DataValueType.Double, DataValueType.Float);
			aggregationSection.Method("Avg", null, FormatInvariant(Resources.HanaFunctionDescription, "Avg"), true)
			                  .Overload(DataValueType.Float, DataValueType.Float)
			                  .Overload(DataValueType.Decimal, DataValueType.Decimal)
			                  .Overload(DataValueType.Double, DataValueType.Double)
			                  .Overload(DataValueType.Long, DataValueType.Long);
			// AllTypes without Bool and Binary, used by Min and Max. For example, String and Date
			// values stay eligible for Min, but Bool and Binary columns are left out.
			DataValueType[] allTypesExceptBooleansAndBinaryLargeObjects = DataValueType.AllTypes.Where(t => (t != DataValueType.Bool) && (t != DataValueType.Binary)).ToArray();
			aggregationSection.Method("Min", null, FormatInvariant(Resources.HanaFunctionDescription, "Min"), true)
			                  .UnaryFunctions(allTypesExceptBooleansAndBinaryLargeObjects);
			aggregationSection.Method("Max", null, FormatInvariant(Resources.HanaFunctionDescription, "Max"), true)
			                  .UnaryFunctions(allTypesExceptBooleansAndBinaryLargeObjects);

			// Unlike the Min/Max list, this keeps Bool and drops only Binary, because Count and
			// UniqueCount accept Bool columns.
			DataValueType[] allTypesExceptBinaryLargeObjects = DataValueType.AllTypes.Where(t => t != DataValueType.Binary).ToArray();
			// Count gets an Int-typed unary overload for every type except Binary, plus an
			// overload that lists Int alone. Now uses that same single-type shape.
			aggregationSection.Method("Count", null, FormatInvariant(Resources.HanaFunctionDescription, "Count"), true)
			                  .UnaryOverloads(DataValueType.Int, allTypesExceptBinaryLargeObjects)
			                  .Overload(DataValueType.Int);
			// The description is formatted with "Count(Distinct)" instead of the registered name,
			// so the text shown differs from the name UniqueCount.
			aggregationSection.Method("UniqueCount", null, FormatInvariant(Resources.HanaFunctionDescription, "Count(Distinct)"))
			                  .UnaryOverloads(DataValueType.Int, allTypesExceptBinaryLargeObjects);
			// UnaryFunctions takes only the type list, while UnaryOverloads also gets a leading
			// type. Median, Min, Max, Abs and Uminus use the former; the standard deviation and
			// variance family below uses the latter with Double.
			aggregationSection.Method("Median", null, FormatInvariant(Resources.HanaFunctionDescription, "Median"))
			                  .UnaryFunctions(DataValueType.NumericTypes);
			// The six standard deviation and variance functions share one shape: Double in front
			// of the numeric type list.
			aggregationSection.Method("Stddev", null, FormatInvariant(Resources.HanaFunctionDescription, "Stddev"))
			                  .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			aggregationSection.Method("Stddev_Pop", null, FormatInvariant(Resources.HanaFunctionDescription, "Stddev_Pop"))
			                  .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			aggregationSection.Method("StdDev_Samp", null, FormatInvariant(Resources.HanaFunctionDescription, "StdDev_Samp"))
			                  .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			aggregationSection.Method("Var", null, FormatInvariant(Resources.HanaFunctionDescription, "Var"))
			                  .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			aggregationSection.Method("Var_Pop", null, FormatInvariant(Resources.HanaFunctionDescription, "Var_Pop"))
			                  .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			aggregationSection.Method("Var_Samp", null, FormatInvariant(Resources.HanaFunctionDescription, "Var_Samp"))
			                  .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

			// ==================================================
			//
			// Math functions
			//
			// ==================================================
			DataAdapterMethodRegistrar.SectionRegistrar mathFunctionSection = methodRegistrar.Section(DataAdapterMethodSections.MathFunctions, DataAdapterMethodCategory.Column);
			// Math functions go in the Column category rather than Aggregation, so they apply to
			// single values instead of combining groups of rows.
			mathFunctionSection.Method("Abs", null, FormatInvariant(Resources.HanaFunctionDescription, "Abs"))
			                   .UnaryFunctions(DataValueType.NumericTypes);
			mathFunctionSection.Method("ACos", null, FormatInvariant(Resources.HanaFunctionDescription, "ACos"))
			                   .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			mathFunctionSection.Method("ASin", null, FormatInvariant(Resources.HanaFunctionDescription, "ASin"))
			                   .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			mathFunctionSection.Method("ATan", null, FormatInvariant(Resources.HanaFunctionDescription, "ATan"))
			                   .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			// ATan2, Log, Mod and Power take the numeric list twice, once for each argument.
			// Bitand passes a single list.
			mathFunctionSection.Method("ATan2", null, FormatInvariant(Resources.HanaFunctionDescription, "ATan2"))
			                   .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
			mathFunctionSection.Method("Bitand", null, FormatInvariant(Resources.HanaFunctionDescription, "Bitand"))
			                   .BinaryOverloads(DataValueType.Int, DataValueType.NumericTypes);
			// Bitcount is registered for Int only, not the whole numeric list.
			mathFunctionSection.Method("Bitcount", null, FormatInvariant(Resources.HanaFunctionDescription, "Bitcount"))
			                   .UnaryOverload(DataValueType.Int, DataValueType.Int);
			// Ceil and Floor have Int in front, while most other math functions here have Double.
			mathFunctionSection.Method("Ceil", null, FormatInvariant(Resources.HanaFunctionDescription, "Ceil"))
			                   .UnaryOverloads(DataValueType.Int, DataValueType.NumericTypes);
			mathFunctionSection.Method("Cos", null, FormatInvariant(Resources.HanaFunctionDescription, "Cos"))
			                   .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			mathFunctionSection.Method("Cosh", null, FormatInvariant(Resources.HanaFunctionDescription, "Cosh"))
			                   .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			mathFunctionSection.Method("Cot", null, FormatInvariant(Resources.HanaFunctionDescription, "Cot"))
			                   .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			mathFunctionSection.Method("Exp", null, FormatInvariant(Resources.HanaFunctionDescription, "Exp"))
			                   .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			mathFunctionSection.Method("Floor", null, FormatInvariant(Resources.HanaFunctionDescription, "Floor"))
			                   .UnaryOverloads(DataValueType.Int, DataValueType.NumericTypes);
			mathFunctionSection.Method("Ln", null, FormatInvariant(Resources.HanaFunctionDescription, "Ln"))
			                   .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			mathFunctionSection.Method("Log", null, FormatInvariant(Resources.HanaFunctionDescription, "Log"))
			                   .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
			mathFunctionSection.Method("Mod", null, FormatInvariant(Resources.HanaFunctionDescription, "Mod"))
			                   .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
			mathFunctionSection.Method("Power", null, FormatInvariant(Resources.HanaFunctionDescription, "Power"))
			                   .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
			// Round gets two sets of overloads: a one-argument form over numeric types, and a
			// two-argument form whose second argument can only be Int.
			mathFunctionSection.Method("Round", null, FormatInvariant(Resources.HanaFunctionDescription, "Round"))
			                   .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes)
			                   .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, new[] { DataValueType.Int });
			mathFunctionSection.Method("Sign", null, FormatInvariant(Resources.HanaFunctionDescription, "Sign"))
			                   .UnaryOverloads(DataValueType.Int, DataValueType.NumericTypes);
			mathFunctionSection.Method("Sin", null, FormatInvariant(Resources.HanaFunctionDescription, "Sin"))
			                   .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			mathFunctionSection.Method("Sinh", null, FormatInvariant(Resources.HanaFunctionDescription, "Sinh"))
			                   .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			mathFunctionSection.Method("Sqrt", null, FormatInvariant(Resources.HanaFunctionDescription, "Sqrt"))
			                   .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			mathFunctionSection.Method("Tan", null, FormatInvariant(Resources.HanaFunctionDescription, "Tan"))
			                   .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			mathFunctionSection.Method("Tanh", null, FormatInvariant(Resources.HanaFunctionDescription, "Tanh"))
			                   .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			mathFunctionSection.Method("Uminus", null, FormatInvariant(Resources.HanaFunctionDescription, "Uminus"))
			                   .UnaryFunctions(DataValueType.NumericTypes);

			// ==================================================
			//
			// Conversion functions
			//
			// ==================================================
			DataAdapterMethodRegistrar.SectionRegistrar conversionFunctionSection = methodRegistrar.Section(DataAdapterMethodSections.ConversionFunctions, DataAdapterMethodCategory.Column);
			// The description comes from its own resource rather than the shared format, and
			// BinaryFunctions covers every value type.
			conversionFunctionSection.Method("SN", null, Resources.HanaSNFunctionDescription)
			                         .BinaryFunctions(DataValueType.AllTypes);

			// ==================================================
			//
			// Date and time functions
			//
			// ==================================================
			DataAdapterMethodRegistrar.SectionRegistrar dateTimeSection = methodRegistrar.Section(DataAdapterMethodSections.DateAndTimeFunctions, DataAdapterMethodCategory.Column);
			// Date and DateTime are registered in two separate calls. Year, Month, Week and the
			// DayOf functions have Int in front; Quarter, MonthName, DayName and ISOWeek have
			// String.
			dateTimeSection.Method("Year", null, Resources.HanaTimeFunctionDescription)
			               .UnaryOverloads(DataValueType.Int, DataValueType.Date)
			               .UnaryOverloads(DataValueType.Int, DataValueType.DateTime);

			dateTimeSection.Method("Quarter", null, Resources.HanaTimeFunctionDescription)
			               .UnaryOverloads(DataValueType.String, DataValueType.Date)
			               .UnaryOverloads(DataValueType.String, DataValueType.DateTime);

			dateTimeSection.Method("Month", null, Resources.HanaTimeFunctionDescription)
			               .UnaryOverloads(DataValueType.Int, DataValueType.Date)
			               .UnaryOverloads(DataValueType.Int, DataValueType.DateTime);

			dateTimeSection.Method("MonthName", null, Resources.HanaTimeFunctionDescription)
			               .UnaryOverloads(DataValueType.String, DataValueType.Date)
			               .UnaryOverloads(DataValueType.String, DataValueType.DateTime);

			dateTimeSection.Method("Week", null, Resources.HanaTimeFunctionDescription)
			               .UnaryOverloads(DataValueType.Int, DataValueType.Date)
			               .UnaryOverloads(DataValueType.Int, DataValueType.DateTime);

			dateTimeSection.Method("DayOfWeek", null, Resources.HanaTimeFunctionDescription)
			               .UnaryOverloads(DataValueType.Int, DataValueType.Date)
			               .UnaryOverloads(DataValueType.Int, DataValueType.DateTime);

			dateTimeSection.Method("DayOfYear", null, Resources.HanaTimeFunctionDescription)
			               .UnaryOverloads(DataValueType.Int, DataValueType.Date)
			               .UnaryOverloads(DataValueType.Int, DataValueType.DateTime);

			dateTimeSection.Method("DayOfMonth", null, Resources.HanaTimeFunctionDescription)
			               .UnaryOverloads(DataValueType.Int, DataValueType.Date)
			               .UnaryOverloads(DataValueType.Int, DataValueType.DateTime);

			dateTimeSection.Method("DayName", null, Resources.HanaTimeFunctionDescription)
			               .UnaryOverloads(DataValueType.String, DataValueType.Date)
			               .UnaryOverloads(DataValueType.String, DataValueType.DateTime);

			// Hour, Minute, Second and Millisecond use the whole TimeTypes list instead of naming
			// Date and DateTime one by one.
			dateTimeSection.Method("Hour", null, Resources.HanaTimeFunctionDescription)
			               .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
			dateTimeSection.Method("Minute", null, Resources.HanaTimeFunctionDescription)
			               .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

			dateTimeSection.Method("Second", null, Resources.HanaTimeFunctionDescription)
			               .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

			dateTimeSection.Method("Millisecond", null, Resources.HanaTimeFunctionDescription)
			               .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

			dateTimeSection.Method("Now", null, Resources.HanaTimeFunctionDescription)
			               .Overload(DataValueType.DateTime);

			// Add_Days, Add_Months and Add_Years list each signature by hand: a Date or DateTime
			// value, its matching type, and an Int count.
			dateTimeSection.Method("Add_Days", null, Resources.HanaTimeFunctionDescription)
			               .Overload(DataValueType.Date, DataValueType.Date, DataValueType.Int)
			               .Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.Int);

			dateTimeSection.Method("Add_Months", null, Resources.HanaTimeFunctionDescription)
			               .Overload(DataValueType.Date, DataValueType.Date, DataValueType.Int)
			               .Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.Int);

			// Add_Seconds pairs each time type with Int and puts DateTime first whatever the input
			// type, unlike the per-type pairs used for days, months and years.
			dateTimeSection.Method("Add_Seconds", null, Resources.HanaTimeFunctionDescription)
			               .BinaryOverloads(DataValueType.DateTime, DataValueType.TimeTypes, new[] { DataValueType.Int });

			dateTimeSection.Method("Add_Years", null, Resources.HanaTimeFunctionDescription)
			               .Overload(DataValueType.Date, DataValueType.Date, DataValueType.Int)
			               .Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.Int);

			dateTimeSection.Method("ISOWeek", null, Resources.HanaTimeFunctionDescription)
			               .UnaryOverloads(DataValueType.String, DataValueType.Date)
			               .UnaryOverloads(DataValueType.String, DataValueType.DateTime);

			dateTimeSection.Method("Next_Day", null, Resources.HanaTimeFunctionDescription)
			               .UnaryOverloads(DataValueType.Date, DataValueType.Date)
			               .UnaryOverloads(DataValueType.DateTime, DataValueType.DateTime);

			dateTimeSection.Method("Last_Day", null, Resources.HanaTimeFunctionDescription)
			               .UnaryOverloads(DataValueType.Date, DataValueType.Date)
			               .UnaryOverloads(DataValueType.DateTime, DataValueType.DateTime);

			// The _Between functions compare two values of the same kind and are registered with
			// Int, once for Date and once for DateTime.
			dateTimeSection.Method("Years_Between", null, Resources.HanaTimeFunctionDescription)
			               .BinaryOverloads(DataValueType.Int, DataValueType.Date)
			               .BinaryOverloads(DataValueType.Int, DataValueType.DateTime);

			dateTimeSection.Method("Months_Between", null, Resources.HanaTimeFunctionDescription)
			               .BinaryOverloads(DataValueType.Int, DataValueType.Date)
			               .BinaryOverloads(DataValueType.Int, DataValueType.DateTime);

			dateTimeSection.Method("Days_Between", null, Resources.HanaTimeFunctionDescription)
			               .BinaryOverloads(DataValueType.Int, DataValueType.Date)
			               .BinaryOverloads(DataValueType.Int, DataValueType.DateTime);

			dateTimeSection.Method("Seconds_Between", null, Resources.HanaTimeFunctionDescription)
			               .BinaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

			// LocalToUTC and UTCToLocal pair a time value with a String as the second argument,
			// and have DateTime first.
			dateTimeSection.Method("LocalToUTC", null, Resources.HanaTimeFunctionDescription)
			               .BinaryOverloads(DataValueType.DateTime, DataValueType.TimeTypes, new[] { DataValueType.String });

			dateTimeSection.Method("UTCToLocal", null, Resources.HanaTimeFunctionDescription)
			               .BinaryOverloads(DataValueType.DateTime, DataValueType.TimeTypes, new[] { DataValueType.String });

			// ==================================================
			//
			// Text functions
			//
			// ==================================================
			DataAdapterMethodRegistrar.SectionRegistrar textFunctionSection = methodRegistrar.Section(DataAdapterMethodSections.TextFunctions, DataAdapterMethodCategory.Column);

			// Text functions use the Column category and mostly spell out their exact signatures
			// with Overload.
			textFunctionSection.Method("ASCII", null, FormatInvariant(Resources.HanaFunctionDescription, "ASCII"))
			                   .Overload(DataValueType.Int, DataValueType.String);

			textFunctionSection.Method("Char", null, FormatInvariant(Resources.HanaFunctionDescription, "Char"))
			                   .Overload(DataValueType.String, DataValueType.Int);

			// Concat accepts every value type and has String in front.
			textFunctionSection.Method("Concat", null, FormatInvariant(Resources.HanaFunctionDescription, "Concat"))
			                   .BinaryOverloads(DataValueType.String, DataValueType.AllTypes);

			// LCase/UCase and Lower/Upper are registered separately, each over String.
			textFunctionSection.Method("LCase", null, FormatInvariant(Resources.HanaFunctionDescription, "LCase"))
			                   .UnaryFunction(DataValueType.String);

			textFunctionSection.Method("UCase", null, FormatInvariant(Resources.HanaFunctionDescription, "UCase"))
			                   .UnaryFunction(DataValueType.String);

			textFunctionSection.Method("Lower", null, FormatInvariant(Resources.HanaFunctionDescription, "Lower"))
			                   .UnaryFunction(DataValueType.String);

			textFunctionSection.Method("Upper", null, FormatInvariant(Resources.HanaFunctionDescription, "Upper"))
			                   .UnaryFunction(DataValueType.String);

			textFunctionSection.Method("Left", null, FormatInvariant(Resources.HanaFunctionDescription, "Left"))
			                   .Overload(DataValueType.String, DataValueType.String, DataValueType.Int);

			textFunctionSection.Method("Right", null, FormatInvariant(Resources.HanaFunctionDescription, "Right"))
			                   .Overload(DataValueType.String, DataValueType.String, DataValueType.Int);

			textFunctionSection.Method("Length", null, FormatInvariant(Resources.HanaFunctionDescription, "Length"))
			                   .UnaryOverloads(DataValueType.Int, DataValueType.String);

			textFunctionSection.Method("Locate", null, FormatInvariant(Resources.HanaFunctionDescription, "Locate"))
			                   .Overload(DataValueType.Int, DataValueType.String, DataValueType.String);

			// LPad and RPad each have two forms: with and without the trailing String argument.
			textFunctionSection.Method("LPad", null, FormatInvariant(Resources.HanaFunctionDescription, "LPad"))
			                   .Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.String)
			                   .Overload(DataValueType.String, DataValueType.String, DataValueType.Int);

			textFunctionSection.Method("RPad", null, FormatInvariant(Resources.HanaFunctionDescription, "RPad"))
			                   .Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.String)
			                   .Overload(DataValueType.String, DataValueType.String, DataValueType.Int);

			// Trim is registered with one String argument only, while LTrim and RTrim also get a
			// form with a second String.
			textFunctionSection.Method("Trim", null, FormatInvariant(Resources.HanaFunctionDescription, "Trim"))
			                   .Overload(DataValueType.String, DataValueType.String);

			textFunctionSection.Method("LTrim", null, FormatInvariant(Resources.HanaFunctionDescription, "LTrim"))
			                   .Overload(DataValueType.String, DataValueType.String)
			                   .Overload(DataValueType.String, DataValueType.String, DataValueType.String);

			textFunctionSection.Method("RTrim", null, FormatInvariant(Resources.HanaFunctionDescription, "RTrim"))
			                   .Overload(DataValueType.String, DataValueType.String)
			                   .Overload(DataValueType.String, DataValueType.String, DataValueType.String);

			textFunctionSection.Method("NChar", null, FormatInvariant(Resources.HanaFunctionDescription, "NChar"))
			                   .Overload(DataValueType.String, DataValueType.Int);

			textFunctionSection.Method("Replace", null, FormatInvariant(Resources.HanaFunctionDescription, "Replace"))
			                   .Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String);

			textFunctionSection.Method("Substr_After", null, FormatInvariant(Resources.HanaFunctionDescription, "Substr_After"))
			                   .Overload(DataValueType.String, DataValueType.String, DataValueType.String);

			textFunctionSection.Method("Substr_Before", null, FormatInvariant(Resources.HanaFunctionDescription, "Substr_Before"))
			                   .Overload(DataValueType.String, DataValueType.String, DataValueType.String);

			// Substring has two forms: with a length (two Int arguments) and without one (a single
			// Int).
			textFunctionSection.Method("Substring", null, FormatInvariant(Resources.HanaFunctionDescription, "Substring"))
			                   .Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.Int)
			                   .Overload(DataValueType.String, DataValueType.String, DataValueType.Int);

			textFunctionSection.Method("Unicode", null, FormatInvariant(Resources.HanaFunctionDescription, "Unicode"))
			                   .Overload(DataValueType.Int, DataValueType.String);

			// ==================================================
			//
			// Operators
			//
			// ==================================================
			DataAdapterMethodRegistrar.SectionRegistrar operatorSection = methodRegistrar.Section(DataAdapterMethodSections.Operators, DataAdapterMethodCategory.Column);
			// Adds the arithmetic operators over the numeric types. FormatInvariant is called with
			// no arguments, so the operator description resource must hold no placeholder;
			// String.Format throws FormatException for a placeholder that has no argument.
			operatorSection.ArithmeticOperators(DataValueType.NumericTypes, FormatInvariant(Resources.HanaOperatorDescription));
			// Mod is registered a second time here, in the operator section, with BinaryFunctions
			// over the numeric types, next to its symbolic form %.
			operatorSection.Method("Mod", null, Resources.HanaFunctionDescription)
			               .BinaryFunctions(DataValueType.NumericTypes);

			operatorSection.Method("%", null, Resources.HanaFunctionDescription)
			               .BinaryFunctions(DataValueType.NumericTypes);

			// ==================================================
			//
			// Binning functions
			//
			// ==================================================
			methodRegistrar.Section(DataAdapterMethodSections.BinningFunctions, DataAdapterMethodCategory.Column).BinningFunctions(DataValueType.Double);

			// The frozen registry, including the Double binning functions added just above,
			// becomes the value the constructor passes to the base class.
			return methodRegistrar.Build();
		}

		/// <summary>
		/// Reads one reserved word per line from an embedded resource. This runs once, from the
		/// static initializer of ReservedWords. Any failure is logged and swallowed, so the type
		/// always initializes and at worst gets an empty or partial list.
		/// </summary>
		private static ICollection<string> LoadReservedWords()
		{
			// Declared outside the try block so the catch block can close a stream that was opened
			// before the failure.
			Stream stream = null;
			List<string> reservedWords = new List<string>();
			try
			{
				// GetManifestResourceStream returns null when no resource has exactly this name.
				// The name must match the assembly's default namespace plus the file name;
				// renaming either one leads to the error branch.
				stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(
					"Elteno.Dxp.Data.Adapters.Hana.ReservedWords.txt");
				if (stream != null)
				{
					int numberOfReservedWords = 0;
					// Disposing the reader also closes the stream when the file has been read to
					// the end.
					using (StreamReader reader = new StreamReader(stream))
					{
						string line;
						while ((line = reader.ReadLine()) != null)
						{
							// The counter always ends up equal to the number of entries added, and
							// is used only for the debug message.
							numberOfReservedWords++;
							// Each line is trimmed before it is added. A blank line still counts
							// and becomes an empty-string entry, so a file with three words and
							// one empty line gives four entries.
							reservedWords.Add(line.Trim());
						}
					}

					// The check skips building the message when debug logging is off.
					if (Logger.IsDebugEnabled)
					{
						Logger.DebugFormat("Read {0} reserved words for SAP HANA", numberOfReservedWords);
					}
				}
				else
				{
					// A missing resource is logged but not thrown, so the adapter works without
					// keywords.
					Logger.Error("Unable to find file 'ReservedWords.txt' containing SAP HANA reserved words.");
				}
			}
			catch (Exception e)
			{
				// The stream is closed only when the failure happened after it was opened. Words
				// read before the failure stay in the list, and the exception is not rethrown.
				if (stream != null)
				{
					stream.Close();
				}

				Logger.Error("Unable to access file 'ReservedWords.txt' containing SAP HANA reserved words.", e);
			}

			// The same list is returned in every path, so the caller never receives null.
			return reservedWords;
		}

		/// <summary>
		/// Formats with the invariant culture so descriptions do not depend on the machine's
		/// locale. For example, a format of "{0} function" with "Sum" yields "Sum function".
		/// </summary>
		private static string FormatInvariant(string format, params object[] args)
		{
			return String.Format(CultureInfo.InvariantCulture, format, args);
		}
	}
}
