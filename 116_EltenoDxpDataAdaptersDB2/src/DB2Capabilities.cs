/*
 * Tells the adapter framework what DB2 can do: which functions and operators queries may use, how
 * quoted identifiers and literals are written, and how Elteno value types map to DB2 column types.
 * The constructor passes a registry from CreateMethodRegistry to the base class, so each instance
 * builds its own registry of sections, method names and typed overloads. The protected Core
 * overrides answer the remaining capability questions one by one. The native query language reads
 * the static reserved-word list, which is loaded once when the type is initialised. The type
 * mapping is rebuilt on each call from DB2AdapterConnection.TypeMappings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.DB2.Properties;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Formats.Stdf;

namespace Elteno.Dxp.Data.Adapters.DB2
{
	/// <summary>
	/// This class defines the data adapter capabilities, such as supported functions
	/// and the mapping of DB2 data types to the Elteno types.
	/// </summary>
	internal sealed class DB2Capabilities : DataAdapterCapabilities
	{
		/// <summary>
		/// A collection of all DB2 reserved words.
		/// </summary>
		private static readonly ICollection<string> ReservedWords =
			LoadReservedWords();

		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
		public DB2Capabilities() : base(CreateMethodRegistry())
		{
		}
        
        /// <summary>
        /// Builds the language description in three steps: keywords, then token delimiters, then
        /// freezing. Every reserved word becomes a keyword. Because ReservedWords has already been
        /// split, filtered and de-duplicated, no empty or repeated keyword is added here.
        /// </summary>
        protected override NativeQueryLanguage GetNativeQueryLanguageCore()
        {
            // The mutable builder is used only inside this method; callers receive the immutable
            // copy returned at the end.
            var language = new MutableNativeQueryLanguage();

            // Add keywords
            foreach (string keyword in ReservedWords)
                language.Keywords.Add(keyword);

            // Add tokens
            language.IdentifierTokens.Add(new TokenSpecification('"', '"'));
            // Identifiers are wrapped in double quotes and string literals in single quotes. Each
            // TokenSpecification names its opening and closing character, so a literal such as
            // 'abc' opens and closes on the same quote character.
            language.StringLiteralTokens.Add(new TokenSpecification('\'', '\''));

            // Freezing the builder means later changes to the keyword or token lists cannot reach
            // callers through the returned object.
            return language.AsImmutable();
        }
        
        /// <summary>
        /// Returns a definite true rather than null. The three overrides that follow do the same
        /// for their own capability.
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
        /// Builds a new dictionary on every call by walking DB2AdapterConnection.TypeMappings. Each
        /// entry pairs an Elteno DataValueType with the DB2 type names listed for it.
        /// </summary>
        protected override DataTypeMapping GetDataTypeMappingCore()
        {
            // Use the type mapping as defined in DB2AdapterConnection.
            var dataTypeMapping =
                new Dictionary<DataValueType, ExternalTypeInfoCollection>();
            foreach (var item in DB2AdapterConnection.TypeMappings)
            {
                // Every DB2 type name listed for a Elteno type is offered as an external type,
                // in the order TypeMappings gives.
                var externalTypes =
                    item.Value.Select(name => new ExternalTypeInfo(name))
                        .ToList();

                // The first external type name in each mapping becomes the default for that
                // Elteno type, so an empty name list throws here. Dictionary.Add also throws if
                // the same DataValueType appears twice.
                dataTypeMapping.Add(item.Key,
                    new ExternalTypeInfoCollection(externalTypes.AsReadOnly(), externalTypes[0]));
            }

            // The finished dictionary is handed to DataTypeMapping. Adding or reordering a DB2
            // type name therefore needs a change only in DB2AdapterConnection.TypeMappings, not
            // here.
            return new DataTypeMapping(dataTypeMapping);
        }
        
        /// <summary>
        /// Like the other Core overrides above, this answers with a definite true instead of
        /// leaving the capability undetermined.
        /// </summary>
        protected override bool? HasCustomQueryTrackerCore()
        {
            return true;
        }

		/// <summary>
		/// Create and populate a data adapter method registry with support for methods
		/// from IBM DB2 for Linux, UNIX and Windows (SQL).
		/// </summary>
        private static DataAdapterMethodRegistry CreateMethodRegistry()
        {
            // The registrar gathers sections, methods and overloads; nothing becomes usable until
            // Build runs at the end. The usual chain is Section, then Method(name, second
            // argument, description, optional flag), then one or more overload calls, each
            // returning the method so they can be chained.
            var registrar = new DataAdapterMethodRegistrar();

            // types1 is every value type except Binary. It is used only for Concat, so any
            // non-binary value, Bool included, can be concatenated on either side.
            var types1 = DataValueType.AllTypes.Where(t => t != DataValueType.Binary).ToList();
            // types2 also drops Bool. It feeds the unary Min/Max aggregates and the binary Min/Max
            // functions.
            var types2 = DataValueType.AllTypes.Where(t => t != DataValueType.Bool && t != DataValueType.Binary).ToList();
            // String is added to several argument lists below, so the same functions accept text
            // input as well as typed date, time or numeric values.
            var baseTypes = new [] { DataValueType.String };
            
			// numericBase is every numeric type plus String. It is used only for the first
			// argument of Round.
			var numericBase = DataValueType.NumericTypes.Concat(baseTypes).ToList();
			var dateTypes = new[] { DataValueType.Date, DataValueType.DateTime };
			// timeAndDateBase holds Date, DateTime and String. Most date-part functions (Day,
			// Month, Year and so on) take it, while Hour, Minute and Second take timeBase.
			var timeAndDateBase = dateTypes.Concat(baseTypes).ToList();
			var timeBase = DataValueType.TimeTypes.Concat(baseTypes).ToList();
            // floatingPoint lists Decimal, Double and Float. Mod and Power use it for both
            // operands of their Double-returning overloads.
            var floatingPoint = new[] {DataValueType.Decimal, DataValueType.Double, DataValueType.Float};

			#region  Statistical Functions

			// This is the only section created with category value 0; every other section below
			// passes 1.
			var statistics = registrar.Section(DataAdapterMethodSections.StatisticalFunctions,
			                                  (DataAdapterMethodCategory) 0);
            
            // In these calls the first type is the result and the remaining types are accepted
            // inputs. For Avg, that gives Long for Long or Int input, Decimal for Decimal, and
            // Double for Double or Float, so the result keeps the width of its input family.
            statistics.Method("Avg", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Avg"), true)
                      .UnaryOverloads(DataValueType.Long, DataValueType.Long, DataValueType.Int)
                      .UnaryOverload(DataValueType.Decimal, DataValueType.Decimal)
                      .UnaryOverloads(DataValueType.Double, DataValueType.Double, DataValueType.Float);

            // Count accepts one argument of any type, and the trailing Overload with no parameter
            // types adds an argument-free form; both return Long.
            statistics.Method("Count", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Count"), true)
                      .UnaryOverloads(DataValueType.Long, DataValueType.AllTypes)
                      .Overload(DataValueType.Long);

            // UniqueCount is an Elteno name. Its description names the DB2 form Count(DISTINCT)
            // rather than a function of the same name.
            statistics.Method("UniqueCount", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Count(DISTINCT)"))
                      .UnaryOverloads(DataValueType.Long, DataValueType.AllTypes);

            // Count_Big mirrors Count, with both the one-argument and argument-free forms, but
            // returns Decimal instead of Long.
            statistics.Method("Count_Big", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Count_Big"), true)
                      .UnaryOverloads(DataValueType.Decimal, DataValueType.AllTypes)
                      .Overload(DataValueType.Decimal);

            // Min and Max appear here as one-argument aggregates and again in the math section as
            // two-argument functions. Both arities exist under the same names, and both use
            // types2, so Bool and Binary are excluded.
            statistics.Method("Min", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Min"), true).UnaryFunctions(types2);

            statistics.Method("Max", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Max"), true).UnaryFunctions(types2);

            // Stddev and Variance return Double for every numeric input type.
            statistics.Method("Stddev", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Stddev"))
                      .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
    
            // Sum uses the same three result groups as Avg: Long for Long/Int, Decimal for
            // Decimal, Double for Double/Float.
            statistics.Method("Sum", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Sum"), true)
                      .UnaryOverloads(DataValueType.Long, DataValueType.Long, DataValueType.Int)
                      .UnaryOverload(DataValueType.Decimal, DataValueType.Decimal)
                      .UnaryOverloads(DataValueType.Double, DataValueType.Double, DataValueType.Float);

            statistics.Method("Variance", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Variance"), true)
                      .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
			#endregion

			#region Math Functions

			// The math section also holds the trigonometric functions registered further down,
			// since those calls reuse this same section variable.
			var math = registrar.Section(DataAdapterMethodSections.MathFunctions, (DataAdapterMethodCategory)1);

			// UnaryFunctions registers each numeric type as both input and result, so Abs of an
			// Int stays Int. Ceiling, Floor and Sign follow the same pattern.
			math.Method("Abs", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Abs"))
			    .UnaryFunctions(DataValueType.NumericTypes);

            math.Method("Ceiling", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Ceiling"))
                .UnaryFunctions(DataValueType.NumericTypes);

			// Degrees, Exp, Ln, Log10 and Sqrt accept any numeric type and always return Double.
			math.Method("Degrees", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Degrees"))
			    .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

			math.Method("Exp", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Exp"))
			    .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

			math.Method("Floor", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Floor"))
			    .UnaryFunctions(DataValueType.NumericTypes);

			math.Method("Ln", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Ln"))
			    .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

			math.Method("Log10", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Log10"))
			    .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

			// This is the two-argument form of Max, separate from the one-argument aggregate in
			// the statistics section.
			math.Method("Max", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Max"))
			    .BinaryFunctions(types2);

			math.Method("Min", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Min"))
			    .BinaryFunctions(types2);

			// Mod has three result families: Int for two Int operands, a Long family, and Double
			// for any pairing drawn from floatingPoint. Power below repeats the same shape.
			math.Method("Mod", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Mod"))
			    .BinaryOverload(DataValueType.Int, DataValueType.Int, DataValueType.Int)
			    .BinaryOverloads(DataValueType.Long, DataValueType.Long, DataValueType.Long, DataValueType.Int)
			    .BinaryOverloads(DataValueType.Double, floatingPoint, floatingPoint);

			math.Method("Power", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Power"))
                .BinaryOverload(DataValueType.Int, DataValueType.Int, DataValueType.Int)
			    .BinaryOverloads(DataValueType.Long, DataValueType.Long, DataValueType.Long, DataValueType.Int)
			    .BinaryOverloads(DataValueType.Double, floatingPoint, floatingPoint);
            
			// Radians keeps a Decimal-to-Decimal overload alongside the Double-returning overloads
			// for all numeric types.
			math.Method("Radians", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Radians"))
			    .UnaryFunction(DataValueType.Decimal)
			    .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

			// Round has three forms: one argument from numericBase returning Decimal, two
			// arguments adding an Int, and a time-type value with a String argument returning
			// DateTime.
			math.Method("Round", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Round"))
			    .UnaryOverloads(DataValueType.Decimal, numericBase)
			    .BinaryOverloads(DataValueType.Decimal, numericBase, new[] { DataValueType.Int })
			    .BinaryOverloads(DataValueType.DateTime, DataValueType.TimeTypes, new[] { DataValueType.String });

			math.Method("Sign", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Sign"))
			    .UnaryFunctions(DataValueType.NumericTypes);
			
			math.Method("Sqrt", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Sqrt"))
			    .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            // Trunc keeps the numeric type for one or two numeric arguments. For Time, Date and
            // DateTime it takes a String second argument and returns the same type it was given.
            math.Method("Trunc", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Trunc"))
                .UnaryFunctions(DataValueType.NumericTypes)
                .BinaryFunctions(DataValueType.NumericTypes)
                .Overload(DataValueType.Time, DataValueType.Time, DataValueType.String)
                .Overload(DataValueType.Date, DataValueType.Date, DataValueType.String)
                .Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.String);

			#endregion

			#region Trigonometric Functions

            // The trigonometric functions are added to the math section; every overload here
            // returns Double for numeric input.
            math.Method("ACos", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "ACos"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            math.Method("ASin", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "ASin"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            
            // ATan, ATan2 and ATanH each register both a one-argument and a two-argument numeric
            // form.
            math.Method("ATan", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "ATan"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes)
                .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);

            math.Method("ATan2", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "ATan2"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes)
                .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);

            math.Method("ATanH", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "ATanH"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes)
                .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);

            math.Method("Cos", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Cos"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            math.Method("CosH", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "CosH"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            math.Method("Cot", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Cot"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            math.Method("Sin", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Sin"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            math.Method("SinH", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "SinH"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            math.Method("Tan", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Tan"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            math.Method("TanH", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "TanH"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            #endregion

            #region Conversion Functions

            // The conversion section holds one method, whose description comes from its own
            // resource string rather than the shared DB2FunctionDescription template.
            var conversions = registrar.Section(DataAdapterMethodSections.ConversionFunctions, (DataAdapterMethodCategory)1);

			// SN is registered through BinaryFunctions over every value type, including Bool and
			// Binary.
			conversions.Method("SN", null, Resources.DB2SNFunctionDescription)
			           .BinaryFunctions(DataValueType.AllTypes);
			#endregion

			#region Date & Time Functions

			var datetime = registrar.Section(DataAdapterMethodSections.DateAndTimeFunctions, (DataAdapterMethodCategory)1);

			// Each date-part function returns Int, except DayName and MonthName, which return
			// String. All take a date value or a String.
			datetime.Method("Day", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Day"))
			        .UnaryOverloads(DataValueType.Int, timeAndDateBase);
            
			datetime.Method("DayName", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "DayName"))
			        .UnaryOverloads(DataValueType.String, timeAndDateBase);
            
			// DayOfWeek is narrower than its neighbours: it accepts only DateTime or String, not
			// Date.
			datetime.Method("DayOfWeek", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "DayOfWeek"))
			        .UnaryOverloads(DataValueType.Int, DataValueType.DateTime, DataValueType.String);

			datetime.Method("DayOfYear", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "DayOfYear"))
			        .UnaryOverloads(DataValueType.Int, timeAndDateBase);

			// Hour, Minute and Second use timeBase (time types plus String) instead of
			// timeAndDateBase.
			datetime.Method("Hour", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Hour"))
			        .UnaryOverloads(DataValueType.Int, timeBase);

			datetime.Method("Microsecond", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Microsecond"))
			        .UnaryOverloads(DataValueType.Int, timeAndDateBase);

			datetime.Method("Minute", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Minute"))
			        .UnaryOverloads(DataValueType.Int, timeBase);

			datetime.Method("Month", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Month"))
			        .UnaryOverloads(DataValueType.Int, timeAndDateBase);

			datetime.Method("MonthName", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "MonthName"))
			        .UnaryOverloads(DataValueType.String, timeAndDateBase);

			// Months_Between takes two values, each Date or DateTime, and returns Decimal.
			datetime.Method("Months_Between", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Month_Between"))
			        .BinaryOverloads(DataValueType.Decimal, dateTypes, dateTypes);

			// Next_Day pairs a Date or DateTime with a String argument and returns DateTime.
			datetime.Method("Next_Day", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Next_Day"))
			        .BinaryOverloads(DataValueType.DateTime, dateTypes, baseTypes);

			datetime.Method("Quarter", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Quarter"))
			        .UnaryOverloads(DataValueType.Int, timeAndDateBase);

			datetime.Method("Second", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Second"))
			        .UnaryOverloads(DataValueType.Int, timeBase);

			datetime.Method("Week", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Week"))
			        .UnaryOverloads(DataValueType.Int, timeAndDateBase);

			datetime.Method("Year", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Year"))
			        .UnaryOverloads(DataValueType.Int, timeAndDateBase);

			// abbreviations from EltenoQL:
           
			datetime.Method("DayOfMonth", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Day"))
			        .UnaryOverloads(DataValueType.Int, timeAndDateBase);

			// SecondOfDay is described with the DB2 name Midnight_seconds and accepts time types
			// or String, returning Int.
			datetime.Method("SecondOfDay", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Midnight_seconds"))
			        .UnaryOverloads(DataValueType.Int, timeBase);

			// WeekOfMonth is the one method here given string.Empty as its description instead of
			// a formatted resource. It accepts only Date or DateTime, not String.
			datetime.Method("WeekOfMonth", null, string.Empty).UnaryOverloads(DataValueType.Int, dateTypes);

			// WeekOfYear reuses the Week description and argument types, as DayOfMonth does for
			// Day above.
			datetime.Method("WeekOfYear", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Week"))
			        .UnaryOverloads(DataValueType.Int, timeAndDateBase);
			#endregion

			#region Alphabetical Functions

			var strings = registrar.Section(DataAdapterMethodSections.TextFunctions, (DataAdapterMethodCategory)1);

			strings.Method("Ascii", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Ascii"))
			       .UnaryOverload(DataValueType.Int, DataValueType.String);

			strings.Method("Concat", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Concat"))
			       .BinaryOverloads(DataValueType.String, types1, types1);

			strings.Method("Initcap", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Initcap"))
			       .UnaryFunctions(DataValueType.String);

			// Insert takes a source string, two Int arguments and a replacement string, in that
			// order, and returns String.
			strings.Method("Insert", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Insert"))
			       .Overload(DataValueType.String,
			                  DataValueType.String, DataValueType.Int, DataValueType.Int, DataValueType.String);

			// Instr has three overloads, with four, three or two arguments; the trailing Int
			// arguments are optional and all forms return Long.
			strings.Method("Instr", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Instr"))
			       .Overload(DataValueType.Long,
			                  DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.Int)
			       .Overload(DataValueType.Long,
			                  DataValueType.String, DataValueType.String, DataValueType.Int)
			       .Overload(DataValueType.Long,
			                 DataValueType.String, DataValueType.String);

            strings.Method("LCase", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "LCase"))
                   .UnaryFunction(DataValueType.String);

			// LeftStr and RightStr are the only methods given a non-null second argument, "Left"
			// and "Right", which match the DB2 names used in their descriptions.
			strings.Method("LeftStr", "Left", Strings.FormatInvariant(Resources.DB2FunctionDescription, "Left"))
			       .Overload(DataValueType.String, DataValueType.String, DataValueType.Int);

			strings.Method("Length", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Length"))
			       .UnaryOverload(DataValueType.Int, DataValueType.String);

			// Locate returns Long with either two strings or two strings plus an Int, whereas
			// PosStr below returns Int and takes exactly two strings.
			strings.Method("Locate", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Locate"))
			       .Overload(DataValueType.Long,
			                  DataValueType.String, DataValueType.String, DataValueType.Int)
			       .Overload(DataValueType.Long,
			                 DataValueType.String, DataValueType.String);

			strings.Method("Lower", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Lower"))
			       .UnaryFunction(DataValueType.String);

			// LPad and RPad accept either a pad String after the Int length or no pad argument;
			// both return String.
			strings.Method("LPad", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "LPad"))
			       .Overload(DataValueType.String,
			                  DataValueType.String, DataValueType.Int, DataValueType.String)
			       .Overload(DataValueType.String,
			                 DataValueType.String, DataValueType.Int);

			// LTrim and RTrim accept one or two String arguments, while Trim is registered with
			// one only.
			strings.Method("LTrim", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "LTrim"))
			       .UnaryFunction(DataValueType.String)
			       .BinaryFunction(DataValueType.String);

			strings.Method("PosStr", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "PosStr"))
			       .BinaryOverload(DataValueType.Int, DataValueType.String, DataValueType.String);

			strings.Method("Repeat", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Repeat"))
			       .BinaryOverload(DataValueType.String, DataValueType.String, DataValueType.Int);

            strings.Method("Replace", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Replace"))
                   .Overload(DataValueType.String,
                             DataValueType.String, DataValueType.String, DataValueType.String);

			strings.Method("RightStr", "Right", Strings.FormatInvariant(Resources.DB2FunctionDescription, "Right"))
			       .BinaryOverload(DataValueType.String, DataValueType.String, DataValueType.Int);

			strings.Method("RPad", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "RPad"))
			       .Overload(DataValueType.String,
			                  DataValueType.String, DataValueType.Int, DataValueType.String)
                   .Overload(DataValueType.String,
			                 DataValueType.String, DataValueType.Int);

		    strings.Method("RTrim", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "RTrim"))
		           .UnaryFunction(DataValueType.String)
		           .BinaryFunction(DataValueType.String);
            
			strings.Method("Soundex", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Soundex"))
		           .UnaryFunction(DataValueType.String);

			// Space takes an Int and returns String, the reverse of Length, which takes a String
			// and returns Int.
			strings.Method("Space", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Space"))
			       .UnaryOverload(DataValueType.String, DataValueType.Int);

			// Substr takes a start position and an optional length, each as Int.
			strings.Method("Substr", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Substr"))
			       .Overload(DataValueType.String,
			                  DataValueType.String, DataValueType.Int)
			       .Overload(DataValueType.String,
			                 DataValueType.String, DataValueType.Int, DataValueType.Int);

			strings.Method("Trim", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Trim"))
			       .UnaryFunction(DataValueType.String);

			strings.Method("UCase", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "UCase"))
			       .UnaryFunction(DataValueType.String);

			strings.Method("Upper", null, Strings.FormatInvariant(Resources.DB2FunctionDescription, "Upper"))
			       .UnaryFunction(DataValueType.String);
			#endregion

			#region Operators

			// Operators get their own section; only arithmetic operators are registered, and only
			// over numeric types.
			var operators = registrar.Section(DataAdapterMethodSections.Operators,
			                                   (DataAdapterMethodCategory) 1);

			// The operator description is run through FormatInvariant with no format arguments,
			// unlike the function descriptions above, which pass the DB2 name.
			operators.ArithmeticOperators(DataValueType.NumericTypes, Strings.FormatInvariant(Resources.DB2OperatorDescription));

			#endregion

			// build and return
			return registrar.Build();
		}

		/// <summary>
		/// Loads DB2 reserved words.
		/// </summary>
		/// <returns>A reserved word collection.</returns>
		private static ICollection<string> LoadReservedWords()
		{
			// The resource text is split on carriage returns, line feeds and spaces, so one word
			// per line and several words per line both work. A CRLF break yields an empty piece
			// between the two characters; for example "ADD\r\nALL ALTER" splits into "ADD", "",
			// "ALL" and "ALTER", and the length filter leaves three words. Distinct then drops
			// exact repeats using the default case-sensitive string comparison. This runs during
			// type initialisation, so an exception here surfaces as a TypeInitializationException
			// on first use of the class.
			return DB2Adapter.LoadResource("ReservedWords.txt")
                .Split(new[] { '\r', '\n', ' ' })
				.Where(m => m.Length > 0)
				.Distinct()
				.ToList();
		}
    }
}
