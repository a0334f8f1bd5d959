/*
 * Describes to the data access framework what the MySQL adapter supports: feature flags, the
 * native query language, the mapping from data value types to MySQL type names, and a registry of
 * callable functions and operators. The registry is built by CreateMethodRegistry on each
 * construction and handed to the base class. The reserved words are read once from an embedded
 * resource into a static collection when the type is initialized, and every call to
 * GetNativeQueryLanguageCore reuses them. The MySqlSystem value passed in changes only the tuple
 * support flag.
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
using Elteno.Dxp.Data.Adapters.MySql.Properties;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Framework.ApplicationModel;
using Type = Elteno.Dxp.Data.Access.DataValueType;

namespace Elteno.Dxp.Data.Adapters.MySql
{
	internal sealed class MySqlCapabilities : DataAdapterCapabilities
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof (MySqlCapabilities));

		/// <summary>
		/// Filled during type initialization; if the resource is missing or cannot be read, this
		/// holds whatever was read before the failure (possibly nothing), and the query language
		/// then has fewer or no keywords.
		/// </summary>
		private static readonly ICollection<string> ReservedWords = LoadReservedWords();
		/// <summary>
		/// Read only by GetSqlQueryCapabilitiesCore, to switch off tuple support for MemSql.
		/// </summary>
		private readonly MySqlSystem system;

		/// <summary>
		/// CreateMethodRegistry is static, so it runs before this constructor body and cannot
		/// depend on the system field.
		/// </summary>
		public MySqlCapabilities(MySqlSystem system) :
			base(CreateMethodRegistry())
		{
			this.system = system;
		}

		protected override NativeQueryLanguage GetNativeQueryLanguageCore()
		{
			// Keywords come from the embedded word list, identifiers are quoted with backticks and
			// string literals with single quotes, e.g. `order` is a column name while 'order' is
			// text.
			MutableNativeQueryLanguage result = new MutableNativeQueryLanguage();

			foreach (string reservedWord in ReservedWords)
			{
				result.Keywords.Add(reservedWord);
			}

			result.IdentifierTokens.Add(new TokenSpecification('`', '`'));
			result.StringLiteralTokens.Add(new TokenSpecification('\'', '\''));

			return result.AsImmutable();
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

		protected override SqlQueryCapabilities GetSqlQueryCapabilitiesCore()
		{
			// Tuples are supported for every system except MemSql.
			return new MutableSqlQueryCapabilities
			       {
			       	SupportsTuples = (system != MySqlSystem.MemSql),
			       }.AsImmutable();
		}

		protected override bool? GetSupportsIterativeSchemaLoadingCore()
		{
			return true;
		}

		protected override DataTypeMapping GetDataTypeMappingCore()
		{
			var map = new Dictionary<DataValueType, ExternalTypeInfoCollection>();

			// Each entry maps a data value type to one or more MySQL type names; the first name in
			// the list becomes the default type for that value type.
			foreach (var kvp in MySqlAdapterConnection.TypeMappings)
			{
				var infos = kvp.Value.Select(name => new Access.Query.ExternalTypeInfo(name)).ToList();
				// infos[0] requires at least one name per mapping; an empty list throws
				// ArgumentOutOfRangeException here.
				map.Add(kvp.Key, new ExternalTypeInfoCollection(infos.AsReadOnly(), infos[0]));
			}

			return new DataTypeMapping(map);
		}

		protected override bool? HasCustomQueryTrackerCore()
		{
			return true;
		}

		/// <summary>
		/// Methods are grouped into sections, each tied to a category (Aggregation for statistics,
		/// Column for the rest). In each Overload call the first type is the result and the
		/// remaining types are the arguments in order; UnaryOverloads and BinaryOverloads take a
		/// fixed result type, while UnaryFunctions and BinaryFunctions are given only argument
		/// types.
		/// </summary>
		private static DataAdapterMethodRegistry CreateMethodRegistry()
		{
			// For an overview of the built-in functions in MySQL, see http://dev.mysql.com/doc/refman/5.1/en/functions.html

			var registrar = new DataAdapterMethodRegistrar();

			#region Statistical

			var statistical = registrar.Section(DataAdapterMethodSections.StatisticalFunctions, DataAdapterMethodCategory.Aggregation);

			// Integer inputs sum to Decimal and Float inputs to Double, e.g. Sum over an Int
			// column is registered with a Decimal result.
			statistical.Method("Sum", null, FormatInvariant(Resources.FunctionDescription, "Sum"), true)
				.Overload(Type.Decimal, Type.Long)
				.Overload(Type.Decimal, Type.Int)
				.Overload(Type.Decimal, Type.Decimal)
				.Overload(Type.Double, Type.Double)
				.Overload(Type.Double, Type.Float);

			statistical.Method("Avg", null, FormatInvariant(Resources.FunctionDescription, "Avg"), true)
				.Overload(Type.Double, Type.Float)
				.Overload(Type.Decimal, Type.Decimal)
				.Overload(Type.Double, Type.Double)
				.Overload(Type.Decimal, Type.Long)
				.Overload(Type.Decimal, Type.Int);

			// Min and Max accept every type except Bool and Binary, so dates, times and strings
			// are included along with numbers.
			Type[] unaryNumericDateCategory = Type.AllTypes.Where(t => t != Type.Bool && t != Type.Binary).ToArray();
			statistical.Method("Min", null, FormatInvariant(Resources.FunctionDescription, "Min"), true).UnaryFunctions(unaryNumericDateCategory);
			statistical.Method("Max", null, FormatInvariant(Resources.FunctionDescription, "Max"), true).UnaryFunctions(unaryNumericDateCategory);

			// Unlike Min and Max, the counting functions also accept Bool; only Binary is
			// excluded.
			Type[] aggregationDataTypes = Type.AllTypes.Where(t => t != Type.Binary).ToArray();

			// The extra overload with an empty argument list registers Count with no column
			// argument, returning Int.
			statistical.Method("Count", null, FormatInvariant(Resources.FunctionDescription, "Count"), true)
				.UnaryOverloads(Type.Int, aggregationDataTypes)
				.Overload(Type.Int, Array.Empty<Type>());

			// Shown to users as Count(DISTINCT) in its description, while the registered name is
			// UniqueCount.
			statistical.Method("UniqueCount", null, FormatInvariant(Resources.FunctionDescription, "Count(DISTINCT)"))
				.UnaryOverloads(Type.Int, aggregationDataTypes);

			// The four dispersion functions all return Double for any numeric input.
			statistical.Method("Std", null, FormatInvariant(Resources.FunctionDescription, "Std")).UnaryOverloads(Type.Double, Type.NumericTypes);
			statistical.Method("Stddev_Samp", null, FormatInvariant(Resources.FunctionDescription, "Stddev_Samp")).UnaryOverloads(Type.Double, Type.NumericTypes);
			statistical.Method("Var_Samp", null, FormatInvariant(Resources.FunctionDescription, "Var_Samp")).UnaryOverloads(Type.Double, Type.NumericTypes);
			statistical.Method("Var_Pop", null, FormatInvariant(Resources.FunctionDescription, "Var_Pop")).UnaryOverloads(Type.Double, Type.NumericTypes);

			#endregion

			#region MathFunctions

			var math = registrar.Section(DataAdapterMethodSections.MathFunctions, DataAdapterMethodCategory.Column);

			// Abs, Ceiling and Floor use UnaryFunctions and are given no separate result type,
			// unlike the trigonometric and logarithmic functions, which always return Double.
			math.Method("Abs", null, FormatInvariant(Resources.FunctionDescription, "Abs")).UnaryFunctions(Type.NumericTypes);

			math.Method("ASin", null, FormatInvariant(Resources.FunctionDescription, "ASin")).UnaryOverloads(Type.Double, Type.NumericTypes);
			math.Method("ACos", null, FormatInvariant(Resources.FunctionDescription, "ACos")).UnaryOverloads(Type.Double, Type.NumericTypes);
			math.Method("ATan", null, FormatInvariant(Resources.FunctionDescription, "ATan")).UnaryOverloads(Type.Double, Type.NumericTypes);

			math.Method("Ceiling", null, FormatInvariant(Resources.FunctionDescription, "Ceiling")).UnaryFunctions(Type.NumericTypes);

			math.Method("Cos", null, FormatInvariant(Resources.FunctionDescription, "Cos")).UnaryOverloads(Type.Double, Type.NumericTypes);
			math.Method("Sin", null, FormatInvariant(Resources.FunctionDescription, "Sin")).UnaryOverloads(Type.Double, Type.NumericTypes);
			math.Method("Tan", null, FormatInvariant(Resources.FunctionDescription, "Tan")).UnaryOverloads(Type.Double, Type.NumericTypes);

			math.Method("Cot", null, FormatInvariant(Resources.FunctionDescription, "Cot")).UnaryOverloads(Type.Double, Type.NumericTypes);

			math.Method("Exp", null, FormatInvariant(Resources.FunctionDescription, "Exp")).UnaryOverloads(Type.Double, Type.NumericTypes);

			math.Method("Floor", null, FormatInvariant(Resources.FunctionDescription, "Floor")).UnaryFunctions(Type.NumericTypes);

			math.Method("Log", null, FormatInvariant(Resources.FunctionDescription, "Log")).UnaryOverloads(Type.Double, Type.NumericTypes);
			math.Method("Log10", null, FormatInvariant(Resources.FunctionDescription, "Log10")).UnaryOverloads(Type.Double, Type.NumericTypes);
			math.Method("Log2", null, FormatInvariant(Resources.FunctionDescription, "Log2")).UnaryOverloads(Type.Double, Type.NumericTypes);
			math.Method("Ln", null, FormatInvariant(Resources.FunctionDescription, "Ln")).UnaryOverloads(Type.Double, Type.NumericTypes);

			// Both arguments may be any numeric type, in any combination, and the result is
			// Double.
			math.Method("Power", null, FormatInvariant(Resources.FunctionDescription, "Power")).BinaryOverloads(Type.Double, Type.NumericTypes, Type.NumericTypes);

			math.Method("Sqrt", null, FormatInvariant(Resources.FunctionDescription, "Sqrt")).UnaryOverloads(Type.Double, Type.NumericTypes);

			math.Method("Degrees", null, FormatInvariant(Resources.FunctionDescription, "Degrees")).UnaryOverloads(Type.Float, Type.NumericTypes);

			// Pi takes no arguments and returns Float.
			math.Method("Pi", null, FormatInvariant(Resources.FunctionDescription, "Pi")).Overload(Type.Float, Array.Empty<Type>());

			// Truncate is registered three times, each with one overload taking a value and an Int
			// digit count: Decimal, Double or Int in, same type out.
			math.Method("Truncate", null, FormatInvariant(Resources.FunctionDescription, "Truncate")).Overload(Type.Decimal, Type.Decimal, Type.Int);
			math.Method("Truncate", null, FormatInvariant(Resources.FunctionDescription, "Truncate")).Overload(Type.Double, Type.Double, Type.Int);
			math.Method("Truncate", null, FormatInvariant(Resources.FunctionDescription, "Truncate")).Overload(Type.Int, Type.Int, Type.Int);

			#endregion

			#region ConversionFunctions

			var conversion = registrar.Section(DataAdapterMethodSections.ConversionFunctions, DataAdapterMethodCategory.Column);

			// SN uses its own resource text instead of the generic function description, and takes
			// two arguments of any type.
			conversion.Method("SN", null, Resources.SNFunctionDescription).BinaryFunctions(Type.AllTypes);

			#endregion

			#region DateAndTimeFunctions

			// http://dev.mysql.com/doc/refman/5.1/en/date-and-time-functions.html
			// Datatype documentation: http://dev.mysql.com/doc/refman/5.1/en/date-and-time-type-overview.html#idp142433099392

			var time = registrar.Section(DataAdapterMethodSections.DateAndTimeFunctions, DataAdapterMethodCategory.Column);

			// All date and time extractors share one description and accept any of the time types;
			// DayName alone returns String, the rest return Int.
			time.Method("Year", null, Resources.TimeFunctionDescription).UnaryOverloads(Type.Int, Type.TimeTypes);
			time.Method("Quarter", null, Resources.TimeFunctionDescription).UnaryOverloads(Type.Int, Type.TimeTypes);
			time.Method("Month", null, Resources.TimeFunctionDescription).UnaryOverloads(Type.Int, Type.TimeTypes);
			time.Method("Week", null, Resources.TimeFunctionDescription).UnaryOverloads(Type.Int, Type.TimeTypes);
			time.Method("WeekDay", null, Resources.TimeFunctionDescription).UnaryOverloads(Type.Int, Type.TimeTypes);
			time.Method("WeekOfYear", null, Resources.TimeFunctionDescription).UnaryOverloads(Type.Int, Type.TimeTypes);
			time.Method("Day", null, Resources.TimeFunctionDescription).UnaryOverloads(Type.Int, Type.TimeTypes);
			time.Method("DayOfMonth", null, Resources.TimeFunctionDescription).UnaryOverloads(Type.Int, Type.TimeTypes);
			time.Method("DayOfYear", null, Resources.TimeFunctionDescription).UnaryOverloads(Type.Int, Type.TimeTypes);
			time.Method("DayOfWeek", null, Resources.TimeFunctionDescription).UnaryOverloads(Type.Int, Type.TimeTypes);
			time.Method("DayName", null, Resources.TimeFunctionDescription).UnaryOverloads(Type.String, Type.TimeTypes);
			time.Method("Hour", null, Resources.TimeFunctionDescription).UnaryOverloads(Type.Int, Type.TimeTypes);
			time.Method("Minute", null, Resources.TimeFunctionDescription).UnaryOverloads(Type.Int, Type.TimeTypes);
			time.Method("Second", null, Resources.TimeFunctionDescription).UnaryOverloads(Type.Int, Type.TimeTypes);
			time.Method("Microsecond", null, Resources.TimeFunctionDescription).UnaryOverloads(Type.Int, Type.TimeTypes);

			#endregion DateAndTimeFunctions

			#region TextFunctions
			var text = registrar.Section(DataAdapterMethodSections.TextFunctions, DataAdapterMethodCategory.Column);

			// Concat returns String for two arguments of any type.
			text.Method("Concat", null, FormatInvariant(Resources.FunctionDescription, "Concat")).BinaryOverloads(Type.String, Type.AllTypes);
			text.Method("Instr", null, FormatInvariant(Resources.FunctionDescription, "Instr")).BinaryOverloads(Type.Int, Type.String);
			text.Method("Length", null, FormatInvariant(Resources.FunctionDescription, "Length")).UnaryOverloads(Type.Int, Type.String);
			text.Method("Lower", null, FormatInvariant(Resources.FunctionDescription, "Lower")).UnaryFunctions(Type.String);
			text.Method("LPad", null, FormatInvariant(Resources.FunctionDescription, "LPad")).Overload(Type.String, Type.String, Type.Int, Type.String);
			text.Method("RPad", null, FormatInvariant(Resources.FunctionDescription, "RPad")).Overload(Type.String, Type.String, Type.Int, Type.String);
			text.Method("RTrim", null, FormatInvariant(Resources.FunctionDescription, "RTrim")).UnaryFunctions(Type.String);
			text.Method("Trim", null, FormatInvariant(Resources.FunctionDescription, "Trim")).UnaryFunctions(Type.String);
			text.Method("Upper", null, FormatInvariant(Resources.FunctionDescription, "Upper")).UnaryFunctions(Type.String);
			// LeftString and RightString are the only text methods given a second name, and that
			// name ("Left", "Right") also appears in their descriptions.
			text.Method("LeftString", "Left", FormatInvariant(Resources.FunctionDescription, "Left")).Overload(Type.String, Type.String, Type.Int);
			text.Method("RightString", "Right", FormatInvariant(Resources.FunctionDescription, "Right")).Overload(Type.String, Type.String, Type.Int);
			// Locate returns Int in the database and is registered here with an Int result.
			text.Method("Locate", null, FormatInvariant(Resources.FunctionDescription, "Locate")).Overload(Type.Int, Type.String, Type.String);
			// The three-argument Locate adds an Int start position to the two-string form above.
			text.Method("Locate", null, FormatInvariant(Resources.FunctionDescription, "Locate")).Overload(Type.Int, Type.String, Type.String, Type.Int);
			text.Method("Repeat", null, FormatInvariant(Resources.FunctionDescription, "Repeat")).Overload(Type.String, Type.String, Type.Int);
			text.Method("Space", null, FormatInvariant(Resources.FunctionDescription, "Space")).UnaryOverloads(Type.String, Type.Int);
			text.Method("Replace", null, FormatInvariant(Resources.FunctionDescription, "Replace")).Overload(Type.String, Type.String, Type.String, Type.String);
			// Substring is registered with both a three-argument form (string, start, length) and
			// a two-argument form (string, start).
			text.Method("Substring", null, FormatInvariant(Resources.FunctionDescription, "Substring")).Overload(Type.String,Type.String, Type.Int,Type.Int);
			text.Method("Substring", null, FormatInvariant(Resources.FunctionDescription, "Substring")).Overload(Type.String,Type.String, Type.Int);
			text.Method("Substring_Index", null, FormatInvariant(Resources.FunctionDescription, "Substring_Index")).Overload(Type.String,Type.String, Type.String, Type.Int);
			text.Method("Soundex", null, FormatInvariant(Resources.FunctionDescription, "Soundex")).UnaryFunctions(Type.String);
			text.Method("Reverse", null, FormatInvariant(Resources.FunctionDescription, "Reverse")).UnaryFunctions(Type.String);

			// Format takes a number and a count of decimals, plus an optional locale string, and
			// is registered with a String result type.
			text.Method("Format", null, FormatInvariant(Resources.FunctionDescription, "Format")).Overload(Type.String,Type.Decimal, Type.Int);
			text.Method("Format", null, FormatInvariant(Resources.FunctionDescription, "Format")).Overload(Type.String,Type.Decimal, Type.Int, Type.String);
			// Insert takes the original string, a position, a length and the replacement string,
			// and returns String.
			text.Method("Insert", null, FormatInvariant(Resources.FunctionDescription, "Insert")).Overload(Type.String, Type.String, Type.Int, Type.Int, Type.String);

			#endregion TextFunctions

			#region Operators

			var operators = registrar.Section(DataAdapterMethodSections.Operators, DataAdapterMethodCategory.Column);
			// FormatInvariant is called here with no format arguments, so the resource text still
			// passes through string.Format and must not contain placeholders; the modulo
			// registration below passes the same text directly.
			operators.ArithmeticOperators(Type.NumericTypes, FormatInvariant(Resources.OperatorDescription));

			// Modulo is registered apart from the other arithmetic operators, as a binary function
			// over numeric types.
			operators.Method("%", null, Resources.OperatorDescription).BinaryFunctions(Type.NumericTypes);

			#endregion Operators

			// Build turns all the sections registered above into the registry the base class
			// receives.
			return registrar.Build();
		}

		/// <summary>
		/// Each line of the resource is trimmed and added as one word, so a blank line becomes an
		/// empty string. Errors are logged instead of thrown, because this runs from a static field
		/// initializer and an exception there would make the class unusable.
		/// </summary>
		private static ICollection<string> LoadReservedWords()
		{
			Stream stream = null;
			List<string> words = new List<string>();

			try
			{
				// GetManifestResourceStream returns null when no resource with this name is
				// embedded in the assembly, which is handled by the else branch.
				stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Elteno.Dxp.Data.Adapters.MySql.ReservedWords.txt");

				if (stream != null)
				{
					int fileLineCount = 0;

					// Disposing the reader also closes the underlying stream, so the success path
					// needs no explicit Close.
					using (StreamReader reader = new StreamReader(stream))
						for (string line; (line = reader.ReadLine()) != null; fileLineCount++)
						{
							words.Add(line.Trim());
						}

					// fileLineCount counts lines read, including blank ones, so it equals the
					// number of entries added.
					if (Logger.IsDebugEnabled)
						Logger.DebugFormat("Read {0} reserved words for MySQL", fileLineCount);
				}
				else
				{
					Logger.Error("Unable to find file 'ReservedWords.txt' containing MySQL reserved words.");
				}
			}
			catch (Exception ex)
			{
				// Closes the stream only on failure; the words read before the exception stay in
				// the list and are returned.
				if (stream != null)
					stream.Close();

				Logger.Error("Unable to access file 'ReservedWords.txt' containing MySQL reserved words.", ex);
			}

			return words;
		}

		/// <summary>
		/// Formats with the invariant culture so the description text does not depend on the
		/// current thread culture.
		/// </summary>
		private static string FormatInvariant(string format, params object[] args)
		{
			return string.Format(CultureInfo.InvariantCulture, format, args);
		}
	}
}
