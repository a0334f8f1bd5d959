/*
 * Describes the Oracle adapter's abilities to the shared data-access layer through the
 * DataAdapterCapabilities overrides: SQL query features, the tokens and keywords of its native
 * query language, several feature flags, the mapping from DataValueType to Oracle type names, and
 * a registry of functions and operators usable in expressions. The method registry is built by
 * CreateMethodRegistry and handed to the base constructor, so each new instance builds a fresh
 * registry. Reserved words are read once per process from an embedded text resource into a static
 * list, then copied into every native query language object. Type names come from
 * OracleAdapterConnection.TypeMappings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Oracle.Properties;

namespace Elteno.Dxp.Data.Adapters.Oracle
{
	/// <summary>
	/// Adapter-specific capability set; sealed, so behaviour is changed only by editing these
	/// overrides.
	/// </summary>
	sealed class OracleCapabilities : DataAdapterCapabilities
	{
		/// <summary>
		/// Largest marking IN list the query layer is told to emit; internal so other adapter code
		/// can share the same bound.
		/// </summary>
		internal const int MaximumInQuerySize = 1000;
		/// <summary>
		/// Declared before ReservedWords on purpose: static initializers run in text order, and
		/// LoadReservedWords logs through this field, so swapping the two would leave Logger null
		/// during loading and turn the error handling into a NullReferenceException inside the type
		/// initializer.
		/// </summary>
		static readonly ILog Logger = LogManager.GetLogger(typeof(OracleCapabilities));
		/// <summary>
		/// Filled once by LoadReservedWords; if the resource is missing or unreadable this is an
		/// empty or partial list rather than an exception.
		/// </summary>
		private static readonly ICollection<string> ReservedWords = LoadReservedWords();

		/// <summary>
		/// CreateMethodRegistry runs before the base constructor body, so the registry must be
		/// built from static members only.
		/// </summary>
		public OracleCapabilities()
			: base(CreateMethodRegistry())
		{
		}

		/// <summary>
		/// Filled through the mutable form and frozen with AsImmutable, so callers get a snapshot
		/// they cannot change.
		/// </summary>
		protected override SqlQueryCapabilities GetSqlQueryCapabilitiesCore()
		{
			return new MutableSqlQueryCapabilities()
			{
				SplitMethodName = "Split",
				SubstringMethodName = "Substring",
				SupportsBinning = true,
				SupportsTuples = true,
				MaximumMarkingInQuerySize = MaximumInQuerySize,
			}.AsImmutable();
		}

		/// <summary>
		/// Builds the token rules: every reserved word becomes a keyword, double quotes delimit
		/// identifiers and single quotes delimit string literals.
		/// </summary>
		protected override NativeQueryLanguage GetNativeQueryLanguageCore()
		{
			MutableNativeQueryLanguage language = new MutableNativeQueryLanguage();
			// If the resource could not be loaded this loop adds nothing and the language has no
			// keywords, which affects only keyword recognition, not quoting.
			foreach (string reservedWord in ReservedWords)
			{
				language.Keywords.Add(reservedWord);
			}
			// Opening and closing characters are both a double quote, e.g. "My Column".
			language.IdentifierTokens.Add(new TokenSpecification('\"', '\"'));
			// String literals open and close with a single quote, e.g. 'abc'.
			language.StringLiteralTokens.Add(new TokenSpecification('\'', '\''));
			return language.AsImmutable();
		}

		/// <summary>
		/// Each of these flag overrides returns a fixed true rather than null, so the nullable
		/// result always carries an explicit answer for this adapter.
		/// </summary>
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

		protected override bool? GetSupportsIterativeSchemaLoadingCore()
		{
			return true;
		}

		/// <summary>
		/// Turns each DataValueType's list of Oracle type names into an ExternalTypeInfoCollection
		/// whose first name is the default, e.g. a key mapped to names A and B yields the
		/// collection [A, B] with A as default.
		/// </summary>
		protected override DataTypeMapping GetDataTypeMappingCore()
		{
			Dictionary<DataValueType, ExternalTypeInfoCollection> mappings = new Dictionary<DataValueType, ExternalTypeInfoCollection>();
			foreach (var map in OracleAdapterConnection.TypeMappings)
			{
				// ToList materialises the names once so the same instances serve both as the
				// collection contents and as its default entry.
				var typeInfo = map.Value.Select(name => new ExternalTypeInfo(name)).ToList();
				// typeInfo[0] throws ArgumentOutOfRangeException if a key maps to no names, and
				// Dictionary.Add throws if the same DataValueType appears twice, so TypeMappings
				// must keep one non-empty entry per key.
				mappings.Add(map.Key, new ExternalTypeInfoCollection(typeInfo.AsReadOnly(), typeInfo[0]));
			}
			return new DataTypeMapping(mappings);
		}

		protected override bool? HasCustomQueryTrackerCore()
		{
			return true;
		}

		/// <summary>
		/// Registers functions section by section; each Method call takes a name, null, and a
		/// description, and the chained call declares its signatures. Functions described with
		/// OracleFunctionDescription get their display name substituted in through FormatInvariant.
		/// </summary>
		private static DataAdapterMethodRegistry CreateMethodRegistry()
		{
			DataAdapterMethodRegistrar registrar = new DataAdapterMethodRegistrar();

			// Functions in this section are registered with the Aggregation category, unlike every
			// later section, which uses Column.
			DataAdapterMethodRegistrar.SectionRegistrar statisticalSection = registrar.Section(DataAdapterMethodSections.StatisticalFunctions, DataAdapterMethodCategory.Aggregation);
			// UnaryFunctions receives only argument types, while UnaryOverloads further down
			// receives a fixed result type first.
			statisticalSection.Method("Sum", null, FormatInvariant(Resources.OracleFunctionDescription, "Sum"))
				.UnaryFunctions(DataValueType.Long, DataValueType.Decimal, DataValueType.Double);
			statisticalSection.Method("Avg", null, FormatInvariant(Resources.OracleFunctionDescription, "Avg"))
				.UnaryFunctions(DataValueType.Decimal, DataValueType.Double);
			// Min and Max accept every type except Bool and Binary.
			DataValueType[] minMaxTypes = DataValueType.AllTypes.Where(t => t != DataValueType.Bool && t != DataValueType.Binary).ToArray();
			statisticalSection.Method("Min", null, FormatInvariant(Resources.OracleFunctionDescription, "Min"))
				.UnaryFunctions(minMaxTypes);
			statisticalSection.Method("Max", null, FormatInvariant(Resources.OracleFunctionDescription, "Max"))
				.UnaryFunctions(minMaxTypes);
			statisticalSection.Method("Median", null, FormatInvariant(Resources.OracleFunctionDescription, "Median")).UnaryFunctions(DataValueType.NumericTypes);
			// The variance and standard deviation family all take one numeric argument with a
			// Double result.
			statisticalSection.Method("Variance", null, FormatInvariant(Resources.OracleFunctionDescription, "Variance"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			statisticalSection.Method("Var_Pop", null, FormatInvariant(Resources.OracleFunctionDescription, "Var_Pop"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			statisticalSection.Method("Var_Samp", null, FormatInvariant(Resources.OracleFunctionDescription, "Var_Samp"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			statisticalSection.Method("StdDev", null, FormatInvariant(Resources.OracleFunctionDescription, "StdDev"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			statisticalSection.Method("StdDev_Pop", null, FormatInvariant(Resources.OracleFunctionDescription, "StdDev_Pop"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			statisticalSection.Method("StdDev_Samp", null, FormatInvariant(Resources.OracleFunctionDescription, "StdDev_Samp"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			// Registered as UniqueConcatenate but described with the text LISTAGG(DISTINCT), and
			// only for String arguments.
			statisticalSection.Method("UniqueConcatenate", null, FormatInvariant(Resources.OracleFunctionDescription, "LISTAGG(DISTINCT)"))
				.UnaryFunctions(DataValueType.String);

            // Only Binary is excluded here, so unlike Min and Max, Bool values can be counted.
            DataValueType[] coutableTypes = DataValueType.AllTypes.Where(t => t != DataValueType.Binary).ToArray();
            // The trailing Overload(Long) has a result type and no argument types, giving Count a
            // zero-argument form alongside the one-argument forms.
            statisticalSection.Method("Count", null, FormatInvariant(Resources.OracleFunctionDescription, "Count"))
				.UnaryOverloads(DataValueType.Long, coutableTypes)
				.Overload(DataValueType.Long);
			// Described as Count(DISTINCT); it has no zero-argument form, unlike Count.
			statisticalSection.Method("UniqueCount", null, FormatInvariant(Resources.OracleFunctionDescription, "Count(DISTINCT)"))
				.UnaryOverloads(DataValueType.Long, coutableTypes);
			// From here on the two-argument statistical functions all take two numeric arguments
			// and return Double, Regr_Count included.
			statisticalSection.Method("Corr", null, FormatInvariant(Resources.OracleFunctionDescription, "Corr"))
				.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
			statisticalSection.Method("CoVar_Pop", null, FormatInvariant(Resources.OracleFunctionDescription, "CoVar_Pop"))
				.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
			statisticalSection.Method("CoVar_Samp", null, FormatInvariant(Resources.OracleFunctionDescription, "CoVar_Samp"))
				.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
			statisticalSection.Method("Regr_AvgX", null, FormatInvariant(Resources.OracleFunctionDescription, "Regr_AvgX"))
				.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
			statisticalSection.Method("Regr_AvgY", null, FormatInvariant(Resources.OracleFunctionDescription, "Regr_AvgY"))
				.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
			statisticalSection.Method("Regr_Count", null, FormatInvariant(Resources.OracleFunctionDescription, "Regr_Count"))
				.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
			statisticalSection.Method("Regr_Intercept", null, FormatInvariant(Resources.OracleFunctionDescription, "Regr_Intercept"))
				.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
			statisticalSection.Method("Regr_R2", null, FormatInvariant(Resources.OracleFunctionDescription, "Regr_R2"))
				.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
			statisticalSection.Method("Regr_Slope", null, FormatInvariant(Resources.OracleFunctionDescription, "Regr_Slope"))
				.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
			statisticalSection.Method("Regr_SXX", null, FormatInvariant(Resources.OracleFunctionDescription, "Regr_SXX"))
				.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
			statisticalSection.Method("Regr_SXY", null, FormatInvariant(Resources.OracleFunctionDescription, "Regr_SXY"))
				.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
			statisticalSection.Method("Regr_SYY", null, FormatInvariant(Resources.OracleFunctionDescription, "Regr_SYY"))
				.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);

			// Column-category math functions; most return Double for any numeric input.
			DataAdapterMethodRegistrar.SectionRegistrar mathSection = registrar.Section(DataAdapterMethodSections.MathFunctions, DataAdapterMethodCategory.Column);
			// Abs uses UnaryFunctions, so no fixed Double result is declared for it, unlike the
			// trigonometric entries.
			mathSection.Method("Abs", null, FormatInvariant(Resources.OracleFunctionDescription, "Abs"))
				.UnaryFunctions(DataValueType.NumericTypes);
			mathSection.Method("ACos", null, FormatInvariant(Resources.OracleFunctionDescription, "ACos"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			mathSection.Method("ASin", null, FormatInvariant(Resources.OracleFunctionDescription, "ASin"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			mathSection.Method("ATan", null, FormatInvariant(Resources.OracleFunctionDescription, "ATan"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			mathSection.Method("ATan2", null, FormatInvariant(Resources.OracleFunctionDescription, "ATan2"))
				.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
			// Ceil and Floor declare an Int result rather than Double.
			mathSection.Method("Ceil", null, FormatInvariant(Resources.OracleFunctionDescription, "Ceil"))
				.UnaryOverloads(DataValueType.Int, DataValueType.NumericTypes);
			mathSection.Method("Cos", null, FormatInvariant(Resources.OracleFunctionDescription, "Cos"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			mathSection.Method("Cosh", null, FormatInvariant(Resources.OracleFunctionDescription, "Cosh"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			mathSection.Method("Exp", null, FormatInvariant(Resources.OracleFunctionDescription, "Exp"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			mathSection.Method("Floor", null, FormatInvariant(Resources.OracleFunctionDescription, "Floor"))
				.UnaryOverloads(DataValueType.Int, DataValueType.NumericTypes);
			mathSection.Method("Ln", null, FormatInvariant(Resources.OracleFunctionDescription, "Ln"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			// Log's first argument is declared as Int and only its second as any numeric type.
			mathSection.Method("Log", null, FormatInvariant(Resources.OracleFunctionDescription, "Log"))
				.BinaryOverloads(DataValueType.Double, DataValueType.Int, DataValueType.NumericTypes);
			mathSection.Method("Power", null, FormatInvariant(Resources.OracleFunctionDescription, "Power"))
				.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
			mathSection.Method("Sin", null, FormatInvariant(Resources.OracleFunctionDescription, "Sin"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			mathSection.Method("Sinh", null, FormatInvariant(Resources.OracleFunctionDescription, "Sinh"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			mathSection.Method("Sqrt", null, FormatInvariant(Resources.OracleFunctionDescription, "Sqrt"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			mathSection.Method("Tan", null, FormatInvariant(Resources.OracleFunctionDescription, "Tan"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			mathSection.Method("Tanh", null, FormatInvariant(Resources.OracleFunctionDescription, "Tanh"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

			DataAdapterMethodRegistrar.SectionRegistrar conversionSection = registrar.Section(DataAdapterMethodSections.ConversionFunctions, DataAdapterMethodCategory.Column);
			// The only conversion entry; it uses its own description resource instead of the
			// shared formatted one and is registered over all types.
			conversionSection.Method("SN", null, Resources.OracleSNFunctionDescription).BinaryFunctions(DataValueType.AllTypes);

			DataAdapterMethodRegistrar.SectionRegistrar dateTimeSection = registrar.Section(DataAdapterMethodSections.DateAndTimeFunctions, DataAdapterMethodCategory.Column);
			// Every date and time part below shares one description resource and maps any time
			// type to an Int.
			dateTimeSection.Method("Year", null, Resources.OracleTimeFunctionDescription)
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
			dateTimeSection.Method("Quarter", null, Resources.OracleTimeFunctionDescription).UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
			dateTimeSection.Method("Month", null, Resources.OracleTimeFunctionDescription).UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
			dateTimeSection.Method("Week", null, Resources.OracleTimeFunctionDescription).UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
			dateTimeSection.Method("WeekOfMonth", null, Resources.OracleTimeFunctionDescription).UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
			dateTimeSection.Method("Day", null, Resources.OracleTimeFunctionDescription).UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
			dateTimeSection.Method("DayOfMonth", null, Resources.OracleTimeFunctionDescription).UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
			dateTimeSection.Method("DayOfWeek", null, Resources.OracleTimeFunctionDescription).UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
			dateTimeSection.Method("DayOfYear", null, Resources.OracleTimeFunctionDescription).UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
			dateTimeSection.Method("Hour", null, Resources.OracleTimeFunctionDescription).UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
			dateTimeSection.Method("Minute", null, Resources.OracleTimeFunctionDescription).UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
			dateTimeSection.Method("Second", null, Resources.OracleTimeFunctionDescription).UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

			DataAdapterMethodRegistrar.SectionRegistrar textSection = registrar.Section(DataAdapterMethodSections.TextFunctions, DataAdapterMethodCategory.Column);
			// Instr is given only an Int result and String, with no second argument list as the
			// numeric binary entries have.
			textSection.Method("Instr", null, FormatInvariant(Resources.OracleFunctionDescription, "Instr"))
						.BinaryOverloads(DataValueType.Int, DataValueType.String);
			textSection.Method("Length", null, FormatInvariant(Resources.OracleFunctionDescription, "Length"))
						.UnaryOverloads(DataValueType.Int, DataValueType.String);
			textSection.Method("Lower", null, FormatInvariant(Resources.OracleFunctionDescription, "Lower"))
						.UnaryFunctions(DataValueType.String);
			textSection.Method("LTrim", null, FormatInvariant(Resources.OracleFunctionDescription, "LTrim"))
						.UnaryFunctions(DataValueType.String);
			textSection.Method("RTrim", null, FormatInvariant(Resources.OracleFunctionDescription, "RTrim"))
						.UnaryFunctions(DataValueType.String);
			textSection.Method("Soundex", null, FormatInvariant(Resources.OracleFunctionDescription, "Soundex"))
						.UnaryFunctions(DataValueType.String);
			textSection.Method("Trim", null, FormatInvariant(Resources.OracleFunctionDescription, "Trim"))
						.UnaryFunctions(DataValueType.String);
			textSection.Method("Upper", null, FormatInvariant(Resources.OracleFunctionDescription, "Upper"))
						.UnaryFunctions(DataValueType.String);
			// Substr has two explicit overloads: a string with one Int argument, or with two Int
			// arguments, both returning String.
			textSection.Method("Substr", null, FormatInvariant(Resources.OracleFunctionDescription, "Substr"))
						.Overload(DataValueType.String, DataValueType.String, DataValueType.Int)
						.Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.Int);

			DataAdapterMethodRegistrar.SectionRegistrar opSection = registrar.Section(DataAdapterMethodSections.Operators, DataAdapterMethodCategory.Column);
			// Standard arithmetic operators are registered for numeric types in one call, then MOD
			// and % are added separately as binary numeric functions.
			opSection.ArithmeticOperators(DataValueType.NumericTypes, Resources.OracleOperatorDescription);
			opSection.Method("MOD", null, Resources.OracleModOperatorDescription)
				.BinaryFunctions(DataValueType.NumericTypes);
			opSection.Method("%", null, Resources.OracleOperatorDescription)
				.BinaryFunctions(DataValueType.NumericTypes);
			// Overloads list the result type first, then the left and right operands; e.g. Date -
			// Date gives Double, DateTime - Date gives TimeSpan, and Date - Double gives Date.
			opSection.Method("-", null, Resources.OracleOperatorDescription)
					.Overload(DataValueType.Double, DataValueType.Date, DataValueType.Date)
					.Overload(DataValueType.TimeSpan, DataValueType.Date, DataValueType.DateTime)
					.Overload(DataValueType.Date, DataValueType.Date, DataValueType.TimeSpan)
					.Overload(DataValueType.Date, DataValueType.Date, DataValueType.Double)
					.Overload(DataValueType.TimeSpan, DataValueType.DateTime, DataValueType.Date)
					.Overload(DataValueType.TimeSpan, DataValueType.DateTime, DataValueType.DateTime)
					.Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.TimeSpan)
					.Overload(DataValueType.Date, DataValueType.DateTime, DataValueType.Double)
					.Overload(DataValueType.TimeSpan, DataValueType.TimeSpan, DataValueType.TimeSpan);
			// Addition also lists swapped operand orders, e.g. TimeSpan + Date and Double + Date
			// both give Date, which subtraction does not need.
			opSection.Method("+", null, Resources.OracleOperatorDescription)
					.Overload(DataValueType.Date, DataValueType.Date, DataValueType.TimeSpan)
					.Overload(DataValueType.Date, DataValueType.Date, DataValueType.Double)
					.Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.TimeSpan)
					.Overload(DataValueType.Date, DataValueType.DateTime, DataValueType.Double)
					.Overload(DataValueType.Date, DataValueType.TimeSpan, DataValueType.Date)
					.Overload(DataValueType.DateTime, DataValueType.TimeSpan, DataValueType.DateTime)
					.Overload(DataValueType.TimeSpan, DataValueType.TimeSpan, DataValueType.TimeSpan)
					.Overload(DataValueType.Date, DataValueType.Double, DataValueType.Date)
					.Overload(DataValueType.Date, DataValueType.Double, DataValueType.DateTime);
			// A TimeSpan can be scaled by a Double on either side, but division is registered only
			// as TimeSpan / Double.
			opSection.Method("*", null, Resources.OracleOperatorDescription)
					.Overload(DataValueType.TimeSpan, DataValueType.TimeSpan, DataValueType.Double)
					.Overload(DataValueType.TimeSpan, DataValueType.Double, DataValueType.TimeSpan);
			opSection.Method("/", null, Resources.OracleOperatorDescription)
					.Overload(DataValueType.TimeSpan, DataValueType.TimeSpan, DataValueType.Double);

			DataAdapterMethodRegistrar.SectionRegistrar binningSection = registrar.Section(DataAdapterMethodSections.BinningFunctions, DataAdapterMethodCategory.Column);
			// Binning functions are registered for Double only.
			binningSection.BinningFunctions(DataValueType.Double);

			// Build freezes everything registered above into the registry passed to the base
			// constructor.
			return registrar.Build();
		}

		/// <summary>
		/// Reads the embedded word list one line per word, keeping lines exactly as read, blank
		/// ones included. Errors are logged and swallowed, so the caller always gets a list: empty
		/// if the resource is missing, partial if reading fails midway.
		/// </summary>
		private static ICollection<string> LoadReservedWords()
		{
			Stream wordFile = null;
			List<string> list = new List<string>();
			try
			{
				// GetManifestResourceStream returns null when no resource has this exact name,
				// which is handled by the else branch below.
				wordFile = Assembly.GetExecutingAssembly().GetManifestResourceStream(@"Elteno.Dxp.Data.Adapters.Oracle.ReservedWords.txt");
				if (wordFile != null)
				{
					string currentWord;
					int reservedWordsCount = 0;
					// Disposing the reader also closes the underlying stream on the normal path.
					using (var r = new StreamReader(wordFile))
					{
						while ((currentWord = r.ReadLine()) != null)
						{
							// This counter always ends equal to list.Count; it is used only in the
							// debug message.
							reservedWordsCount++;
							list.Add(currentWord);
						}
					}
					// The IsDebugEnabled check skips formatting the message when debug logging is
					// off.
					if (Logger.IsDebugEnabled)
						Logger.DebugFormat("Read {0} reserved words for Oracle", reservedWordsCount);
				}
				else
				{
					Logger.Error("Unable to find file 'ReservedWords.txt' containing Oracle reserved words.");
				}
			}
			catch (Exception ex)
			{
				// Closes the stream when the failure happens outside the using block; closing it
				// again after the reader has disposed it is harmless.
				if (wordFile != null)
				{
					wordFile.Close();
				}
				// Words added before the failure stay in the list and are still returned below.
				Logger.Error("Unable to access file 'ReservedWords.txt' containing Oracle reserved words.", ex);
			}
			return list;
		}

		/// <summary>
		/// Uses the invariant culture so a description is formatted the same whatever the current
		/// thread culture is.
		/// </summary>
		private static string FormatInvariant(string format, params object[] args)
		{
			return string.Format(CultureInfo.InvariantCulture, format, args);
		}
	}
}
