/*
 * Describes what the HANA data adapter can do: its keywords and quoting rules, its feature flags,
 * its type mapping and the functions and operators that queries may use. The reserved-word list is
 * read once from an embedded resource when the class is first used and is shared by every
 * instance. Each constructor call builds a new method registry, which it hands to the base class.
 * The type mapping is rebuilt from HanaAdapterConnection.TypeMappings on each call, and each
 * entry's first type name is passed alongside the full list.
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

namespace Elteno.Dxp.Data.Adapters.Hana
{
	/// <summary>
	/// The base class's capability getters are overridden to report fixed values or objects built
	/// on demand. The nullable Boolean returns give true for every feature declared here.
	/// </summary>
	internal sealed class HanaLegacyCapabilitiesV0 : DataAdapterCapabilities
	{
		/// <summary>
		/// This must stay declared above ReservedWords, because static initializers run in text
		/// order. LoadReservedWords logs through this field, so a null Logger would throw inside
		/// its catch block and fail the type initializer.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(typeof(HanaLegacyCapabilitiesV0));

		/// <summary>
		/// The words are loaded once per application domain. If the resource is missing or
		/// unreadable, this holds an empty or partial list rather than throwing, and the query
		/// language then has fewer keywords.
		/// </summary>
		private static readonly ICollection<String> ReservedWords = LoadReservedWords();

		/// <summary>
		/// CreateMethodRegistry runs before the base constructor body, so the base class receives a
		/// complete registry and never an empty one.
		/// </summary>
		public HanaLegacyCapabilitiesV0()
			: base(CreateMethodRegistry())
		{
		}

		protected override NativeQueryLanguage GetNativeQueryLanguageCore()
		{
			// The mutable builder is filled first and frozen by AsImmutable at the end, so callers
			// get a query language that cannot be changed. Every reserved word becomes a keyword,
			// so a missing resource leaves the keyword set empty.
			MutableNativeQueryLanguage queryLanguage = new MutableNativeQueryLanguage();
			foreach (string reservedWord in ReservedWords)
				queryLanguage.Keywords.Add(reservedWord);

			// Identifiers are opened and closed by a double quote and string literals by a single
			// quote. Swapping these would make quoted names parse as text values.
			queryLanguage.IdentifierTokens.Add(new TokenSpecification('\"', '\"'));
			queryLanguage.StringLiteralTokens.Add(new TokenSpecification('\'', '\''));
			return queryLanguage.AsImmutable();
		}

		protected override Boolean? GetSupportsIterativeSchemaLoadingCore()
		{
			return true;
		}

		protected override Boolean? GetSupportsCustomQueriesCore()
		{
			return true;
		}

		protected override Boolean? GetSupportsCustomQueryValidationCore()
		{
			return true;
		}

		protected override Boolean? GetSupportsCalculatedColumnsCore()
		{
			return true;
		}

		protected override DataTypeMapping GetDataTypeMappingCore()
		{
			// Each value type maps to a collection of the external type names it accepts.
			Dictionary<DataValueType, ExternalTypeInfoCollection> mapping = new Dictionary<DataValueType, ExternalTypeInfoCollection>();

			foreach (var typeMapping in HanaAdapterConnection.TypeMappings)
			{
				// Each external name is wrapped in an ExternalTypeInfo. The list keeps the source
				// order, so position 0 is the first name listed in TypeMappings.
				List<ExternalTypeInfo> typeInfos = typeMapping.Value.Select(name => new ExternalTypeInfo(name)).ToList();
				// typeInfos[0] throws ArgumentOutOfRangeException if a mapping lists no names, and
				// Dictionary.Add throws if a value type appears twice.
				mapping.Add(typeMapping.Key, new ExternalTypeInfoCollection(typeInfos.AsReadOnly(), typeInfos[0]));
			}

			return new DataTypeMapping(mapping);
		}

		protected override Boolean? HasCustomQueryTrackerCore()
		{
			return true;
		}

		private static DataAdapterMethodRegistry CreateMethodRegistry()
		{
			// Methods are grouped into sections that carry a category: the statistical section
			// counts as aggregation and the rest as column functions. Each Overload call lists the
			// result type first and the parameter types after it, as ASCII shows: it returns Int
			// from a String.
			DataAdapterMethodRegistrar registrar = new DataAdapterMethodRegistrar();

			var statistical = registrar.Section(DataAdapterMethodSections.StatisticalFunctions, DataAdapterMethodCategory.Aggregation);
			// Sum keeps the input type for Long, Decimal and Double, but a Float input gives a
			// Double result.
			statistical.Method("Sum", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Sum"))
				.Overload(DataValueType.Long, DataValueType.Long)
				.Overload(DataValueType.Decimal, DataValueType.Decimal)
				.Overload(DataValueType.Double, DataValueType.Double)
				.Overload(DataValueType.Double, DataValueType.Float);
			// Unlike Sum, Avg returns Float for a Float input.
			statistical.Method("Avg", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Avg"))
				.Overload(DataValueType.Float, DataValueType.Float)
				.Overload(DataValueType.Decimal, DataValueType.Decimal)
				.Overload(DataValueType.Double, DataValueType.Double)
				.Overload(DataValueType.Long, DataValueType.Long);
			// Min and Max accept every type except Bool and Binary. UnaryFunctions names no
			// separate result type, unlike UnaryOverloads, which takes the result type first.
			var comparableStatisticalValueTypes = DataValueType.AllTypes.Where(t => t != DataValueType.Bool && t != DataValueType.Binary).ToArray();
			statistical.Method("Min", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Min"))
				.UnaryFunctions(comparableStatisticalValueTypes);
			statistical.Method("Max", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Max"))
				.UnaryFunctions(comparableStatisticalValueTypes);
			// Count and UniqueCount accept any type but Binary and return Int.
			var valueTypesWithoutBinary = DataValueType.AllTypes.Where(t => t != DataValueType.Binary).ToArray();
			// The extra Overload with only a result type registers Count with no argument, next to
			// the one-argument forms.
			statistical.Method("Count", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Count"))
				.UnaryOverloads(DataValueType.Int, valueTypesWithoutBinary)
				.Overload(DataValueType.Int);
			// The registered name is UniqueCount, but the text "Count(Distinct)" is put into its
			// description.
			statistical.Method("UniqueCount", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Count(Distinct)"))
				.UnaryOverloads(DataValueType.Int, valueTypesWithoutBinary);
			// Stddev and Var return Double for every numeric input.
			statistical.Method("Stddev", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Stddev"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			statistical.Method("Var", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Var"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

			var math = registrar.Section(DataAdapterMethodSections.MathFunctions, DataAdapterMethodCategory.Column);
			// Abs and Uminus use UnaryFunctions over the numeric types, so no fixed result type is
			// named. Ceil, Floor and Sign name Int as the result, and the other unary math
			// functions name Double.
			math.Method("Abs", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Abs"))
				.UnaryFunctions(DataValueType.NumericTypes);
			math.Method("ACos", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "ACos"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			math.Method("ASin", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "ASin"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			math.Method("ATan", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "ATan"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			// Two type lists are given here, one for each argument, so ATan2 accepts any pair of
			// numeric types.
			math.Method("ATan2", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "ATan2"))
				.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
			// Bitand is given a single numeric type list and returns Int.
			math.Method("Bitand", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Bitand"))
				.BinaryOverloads(DataValueType.Int, DataValueType.NumericTypes);
			math.Method("Ceil", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Ceil"))
				.UnaryOverloads(DataValueType.Int, DataValueType.NumericTypes);
			math.Method("Cos", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Cos"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			math.Method("Cosh", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Cosh"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			math.Method("Cot", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Cot"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			math.Method("Exp", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Exp"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			math.Method("Floor", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Floor"))
				.UnaryOverloads(DataValueType.Int, DataValueType.NumericTypes);
			math.Method("Ln", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Ln"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			math.Method("Log", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Log"))
				.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
			math.Method("Mod", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Mod"))
				.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
			math.Method("Power", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Power"))
				.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
			// Round has a one-argument form and a two-argument form whose second argument must be
			// Int. Both forms return Double.
			math.Method("Round", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Round"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes)
				.BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, new[] { DataValueType.Int });
			math.Method("Sign", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Sign"))
				.UnaryOverloads(DataValueType.Int, DataValueType.NumericTypes);
			math.Method("Sin", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Sin"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			math.Method("Sinh", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Sinh"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			math.Method("Sqrt", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Sqrt"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			math.Method("Tan", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Tan"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			math.Method("Tanh", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Tanh"))
				.UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			math.Method("Uminus", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Uminus"))
				.UnaryFunctions(DataValueType.NumericTypes);

			var conversion = registrar.Section(DataAdapterMethodSections.ConversionFunctions, DataAdapterMethodCategory.Column);
			// SN uses its own description resource and is not formatted. It is registered as a
			// binary function over every value type.
			conversion.Method("SN", description: Properties.Resources.HanaSNFunctionDescription)
				.BinaryFunctions(DataValueType.AllTypes);

			var dateTime = registrar.Section(DataAdapterMethodSections.DateAndTimeFunctions, DataAdapterMethodCategory.Column);
			// The date and time functions share one description resource without formatting, so no
			// function name is inserted into it. Most of them accept any of the time types.
			dateTime.Method("Year", description: Properties.Resources.HanaTimeFunctionDescription)
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
			// Quarter returns String and has an optional Int second argument.
			dateTime.Method("Quarter", description: Properties.Resources.HanaTimeFunctionDescription)
				.UnaryOverloads(DataValueType.String, DataValueType.TimeTypes)
				.BinaryOverloads(DataValueType.String, DataValueType.TimeTypes, new[] { DataValueType.Int });
			dateTime.Method("Month", description: Properties.Resources.HanaTimeFunctionDescription)
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
			dateTime.Method("MonthName", description: Properties.Resources.HanaTimeFunctionDescription)
				.UnaryOverloads(DataValueType.String, DataValueType.TimeTypes);
			dateTime.Method("Week", description: Properties.Resources.HanaTimeFunctionDescription)
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
			dateTime.Method("DayOfWeek", description: Properties.Resources.HanaTimeFunctionDescription)
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
			dateTime.Method("DayOfYear", description: Properties.Resources.HanaTimeFunctionDescription)
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
			dateTime.Method("DayOfMonth", description: Properties.Resources.HanaTimeFunctionDescription)
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
			dateTime.Method("DayName", description: Properties.Resources.HanaTimeFunctionDescription)
				.UnaryOverloads(DataValueType.String, DataValueType.TimeTypes);
			dateTime.Method("Hour", description: Properties.Resources.HanaTimeFunctionDescription)
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
			dateTime.Method("Minute", description: Properties.Resources.HanaTimeFunctionDescription)
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
			dateTime.Method("Second", description: Properties.Resources.HanaTimeFunctionDescription)
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
			dateTime.Method("Millisecond", description: Properties.Resources.HanaTimeFunctionDescription)
				.UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
			// Now is registered with a result type and no arguments.
			dateTime.Method("Now", description: Properties.Resources.HanaTimeFunctionDescription)
				.Overload(DataValueType.DateTime);
			dateTime.Method("Add_Days", description: Properties.Resources.HanaTimeFunctionDescription)
				.BinaryOverloads(DataValueType.DateTime, DataValueType.TimeTypes, new[] { DataValueType.Int });
			dateTime.Method("Add_Months", description: Properties.Resources.HanaTimeFunctionDescription)
				.BinaryOverloads(DataValueType.DateTime, DataValueType.TimeTypes, new[] { DataValueType.Int });
			dateTime.Method("Add_Seconds", description: Properties.Resources.HanaTimeFunctionDescription)
				.BinaryOverloads(DataValueType.DateTime, DataValueType.TimeTypes, new[] { DataValueType.Int });
			// Add_Years accepts only a Date first argument, while Add_Days, Add_Months and
			// Add_Seconds accept any time type.
			dateTime.Method("Add_Years", description: Properties.Resources.HanaTimeFunctionDescription)
				.Overload(DataValueType.DateTime, DataValueType.Date, DataValueType.Int);
			dateTime.Method("ISOWeek", description: Properties.Resources.HanaTimeFunctionDescription)
				.UnaryOverloads(DataValueType.String, DataValueType.TimeTypes);
			dateTime.Method("Next_Day", description: Properties.Resources.HanaTimeFunctionDescription)
				.UnaryOverloads(DataValueType.DateTime, DataValueType.TimeTypes);
			dateTime.Method("Last_Day", description: Properties.Resources.HanaTimeFunctionDescription)
				.UnaryOverloads(DataValueType.Date, DataValueType.TimeTypes);
			dateTime.Method("Days_Between", description: Properties.Resources.HanaTimeFunctionDescription)
				.BinaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
			dateTime.Method("Seconds_Between", description: Properties.Resources.HanaTimeFunctionDescription)
				.BinaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
			// LocalToUTC and UTCToLocal take a time value and a String second argument, and return
			// DateTime.
			dateTime.Method("LocalToUTC", description: Properties.Resources.HanaTimeFunctionDescription)
				.BinaryOverloads(DataValueType.DateTime, DataValueType.TimeTypes, new[] { DataValueType.String });
			dateTime.Method("UTCToLocal", description: Properties.Resources.HanaTimeFunctionDescription)
				.BinaryOverloads(DataValueType.DateTime, DataValueType.TimeTypes, new[] { DataValueType.String });

			var text = registrar.Section(DataAdapterMethodSections.TextFunctions, DataAdapterMethodCategory.Column);
			// Text functions use the formatted shared description with their own name inserted.
			text.Method("ASCII", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "ASCII"))
				.Overload(DataValueType.Int, DataValueType.String);
			text.Method("Char", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Char"))
				.Overload(DataValueType.String, DataValueType.Int);
			text.Method("Concat", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Concat"))
				.BinaryOverloads(DataValueType.String, DataValueType.AllTypes);
			// LCase, UCase, Lower and Upper are registered through UnaryFunction on String alone.
			text.Method("LCase", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "LCase"))
				.UnaryFunction(DataValueType.String);
			text.Method("UCase", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "UCase"))
				.UnaryFunction(DataValueType.String);
			text.Method("Lower", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Lower"))
				.UnaryFunction(DataValueType.String);
			text.Method("Upper", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Upper"))
				.UnaryFunction(DataValueType.String);
			text.Method("Left", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Left"))
				.Overload(DataValueType.String, DataValueType.String, DataValueType.Int);
			text.Method("Right", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Right"))
				.Overload(DataValueType.String, DataValueType.String, DataValueType.Int);
			text.Method("Length", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Length"))
				.UnaryOverloads(DataValueType.Int, DataValueType.String);
			text.Method("Locate", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Locate"))
				.Overload(DataValueType.Int, DataValueType.String, DataValueType.String);
			// LPad and RPad have a three-argument form with a String third argument and a
			// two-argument form without it.
			text.Method("LPad", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "LPad"))
				.Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.String)
				.Overload(DataValueType.String, DataValueType.String, DataValueType.Int);
			text.Method("RPad", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "RPad"))
				.Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.String)
				.Overload(DataValueType.String, DataValueType.String, DataValueType.Int);
			// Trim has only a one-argument form, while LTrim and RTrim also accept a second String
			// argument.
			text.Method("Trim", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Trim"))
				.Overload(DataValueType.String, DataValueType.String);
			text.Method("LTrim", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "LTrim"))
				.Overload(DataValueType.String, DataValueType.String)
				.Overload(DataValueType.String, DataValueType.String, DataValueType.String);
			text.Method("RTrim", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "RTrim"))
				.Overload(DataValueType.String, DataValueType.String)
				.Overload(DataValueType.String, DataValueType.String, DataValueType.String);
			text.Method("NChar", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "NChar"))
				.Overload(DataValueType.String, DataValueType.Int);
			text.Method("Replace", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Replace"))
				.Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String);
			text.Method("Substr_After", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Substr_After"))
				.Overload(DataValueType.String, DataValueType.String, DataValueType.String);
			text.Method("Substr_Before", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Substr_Before"))
				.Overload(DataValueType.String, DataValueType.String, DataValueType.String);
			// Substring takes a string, an Int and an optional second Int.
			text.Method("Substring", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Substring"))
				.Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.Int)
				.Overload(DataValueType.String, DataValueType.String, DataValueType.Int);
			text.Method("Unicode", description: FormatInvariant(Properties.Resources.HanaFunctionDescription, "Unicode"))
				.Overload(DataValueType.Int, DataValueType.String);

			var operators = registrar.Section(DataAdapterMethodSections.Operators, DataAdapterMethodCategory.Column);
			// The arithmetic operators cover the numeric types. Their description goes through
			// FormatInvariant with no arguments.
			operators.ArithmeticOperators(DataValueType.NumericTypes, FormatInvariant(Properties.Resources.HanaOperatorDescription));
			// Mod is registered again here as an operator, next to its math-section entry, with
			// the description resource used unformatted.
			operators.Method("Mod", description: Properties.Resources.HanaFunctionDescription)
				.BinaryFunctions(DataValueType.NumericTypes);
			operators.Method("%", description: Properties.Resources.HanaFunctionDescription) // accept modulo as % too
				.BinaryFunctions(DataValueType.NumericTypes);

			// Build fixes everything registered above into the registry passed to the base
			// constructor.
			return registrar.Build();
		}

		private static ICollection<String> LoadReservedWords()
		{
			// The stream stays outside the using block so the catch block can close it when
			// opening or reading fails.
			Stream dataStream = null;
			List<String> reservedWords = new List<String>();

			try
			{
				// The resource name must match the embedded file's full manifest name. Any
				// mismatch returns null and falls into the error branch below.
				dataStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Elteno.Dxp.Data.Adapters.Hana.ReservedWords.txt");

				if (dataStream != null)
				{
					Int32 count = 0;
					// Disposing the reader also closes dataStream on the normal path, so no
					// separate close is needed there.
					using (StreamReader reader = new StreamReader(dataStream))
					{
						String line;
						while ((line = reader.ReadLine()) != null)
						{
							// count equals the number of lines read, blank ones included, so it
							// matches reservedWords.Count.
							count++;
							// Each line is trimmed, and blank lines are still added.
							reservedWords.Add(line.Trim());
						}
					}

					if (Logger.IsDebugEnabled)
						Logger.DebugFormat("Read {0} reserved words for SAP HANA", count);
				}
				else
				{
					// A missing resource is logged but not thrown, and the empty list is returned.
					Logger.Error("Unable to find file 'ReservedWords.txt' containing SAP HANA reserved words.");
				}
			}
			catch (Exception ex)
			{
				// An exception midway leaves the words read so far in the list, and that partial
				// list is returned.
				if (dataStream != null)
					dataStream.Close();
				Logger.Error("Unable to access file 'ReservedWords.txt' containing SAP HANA reserved words.", ex);
			}

			return reservedWords;
		}
		
		private static String FormatInvariant(String format, params object[] args)
		{
			// The invariant culture keeps the output the same on every machine. For example, with
			// args "Sum", each {0} in the resource text becomes Sum.
			return String.Format(CultureInfo.InvariantCulture, format, args);
		}
	}
}
