/*
 * Describes to the shared data access layer what a SAP HANA information views source can do.
 * Static initialization reads reserved words from an embedded text resource, and
 * GetNativeQueryLanguageCore turns them into query-language keywords plus quoting rules. The
 * constructor hands the base class a function registry built by CreateMethodRegistry, with
 * aggregations, conversions, date/time and text functions, and operators, each with typed
 * overloads. The remaining Core overrides return fixed capability answers. The type mapping is
 * derived from HanaAdapterConnection.TypeMappings, and TryGetCorrespondingMethodCore sends every
 * method name to the registered "Default" aggregation.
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
using Elteno.Dxp.Data.Adapters.Hana.Properties;


namespace Elteno.Dxp.Data.Adapters.Hana
{
    /// <summary>
    /// The HANA information views data source capabilities.
    /// </summary>
    internal sealed class HanaInformationViewsCapabilities : DataAdapterCapabilities
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(HanaInformationViewsCapabilities));
        /// <summary>
        /// Static initializers run in textual order, so Logger must stay declared above this field:
        /// LoadReservedWords logs through it, and moving this line first would leave Logger null
        /// while the words load. If loading fails the collection is empty, not null.
        /// </summary>
        private static readonly ICollection<string> ReservedWords = LoadReservedWords();

        /// <summary>
        /// Each new instance builds a fresh registry through CreateMethodRegistry and passes it to
        /// the base constructor.
        /// </summary>
        public HanaInformationViewsCapabilities()
            : base(CreateMethodRegistry())
        {
        }

        protected override NativeQueryLanguage GetNativeQueryLanguageCore()
        {
            // Keywords and tokens are collected on a mutable builder, then frozen by AsImmutable
            // before being returned.
            var language = new MutableNativeQueryLanguage();

            // If the resource could not be read, ReservedWords is empty and the language is
            // returned without keywords. A blank line in the resource would add an empty keyword
            // here.
            foreach (string keyword in ReservedWords)
            {
                language.Keywords.Add(keyword);
            }

            // Identifiers are delimited by double quotes, as in "MyColumn", and string literals by
            // single quotes, as in 'abc'.
            language.IdentifierTokens.Add(new TokenSpecification('"', '"'));
            language.StringLiteralTokens.Add(new TokenSpecification('\'', '\''));

            return language.AsImmutable();
        }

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
        /// Calculated columns are supported above, but this answer says they may not contain
        /// aggregation functions.
        /// </summary>
        protected override bool? GetSupportsAggregationsInCalculatedColumnsCore()
        {
            return false;
        }

        protected override bool? GetSupportsCustomRelationsCore()
        {
            return false;
        }

        /// <summary>
        /// Builds one entry per DataValueType from the adapter's static table of HANA type names.
        /// </summary>
        protected override DataTypeMapping GetDataTypeMappingCore()
        {
            var dataTypes = new Dictionary<DataValueType, ExternalTypeInfoCollection>();

            foreach (KeyValuePair<DataValueType, string[]> typeMapping in HanaAdapterConnection.TypeMappings)
            {
                // Wraps each external type name for the current DataValueType, keeping the table's
                // order.
                List<ExternalTypeInfo> externalTypeInfos = typeMapping.Value.Select(name => new ExternalTypeInfo(name)).ToList();
                // The first name becomes the default for the type: for names A and B, A is the
                // default. Each mapping must list at least one name, or indexing [0] throws
                // ArgumentOutOfRangeException. Dictionary.Add throws if a DataValueType appears
                // twice.
                dataTypes.Add(typeMapping.Key,
                    new ExternalTypeInfoCollection(externalTypeInfos.AsReadOnly(), externalTypeInfos[0]));
            }
            return new DataTypeMapping(dataTypes);
        }

        /// <summary>
        /// Every method name, whatever it is, maps to "Default" and the answer is true. "Default"
        /// is the aggregation registered first in CreateMethodRegistry, whose overloads return
        /// their input type unchanged.
        /// </summary>
        protected override bool? TryGetCorrespondingMethodCore(string methodName, out string correspondingMethodName)
        {
            correspondingMethodName = "Default";
            return true;
        }

        protected override bool? HasCustomQueryTrackerCore()
        {
            return true;
        }

        /// <summary>
        /// Calls go through a registrar: each Section call starts a new section and category, and
        /// the Method calls that follow belong to the most recent section until the next Section
        /// call. As the Sum and Now registrations show, the first type given to Overload is the
        /// result type and any further types are argument types.
        /// </summary>
        private static DataAdapterMethodRegistry CreateMethodRegistry()
        {
            var builder = new DataAdapterMethodRegistrar();

            // Everything up to the next Section call is an aggregation.
            DataAdapterMethodRegistrar.SectionRegistrar section = builder.Section(DataAdapterMethodSections.StatisticalFunctions, DataAdapterMethodCategory.Aggregation);
            // "Default" has one identity overload per listed type (Int to Int, String to String,
            // and so on). Its description says values arrive already aggregated by the cube.
            section.Method("Default", description: "The values in the group are already aggregated according to the cube definition.")
                .Overload(DataValueType.Int, DataValueType.Int)
                .Overload(DataValueType.Double, DataValueType.Double)
                .Overload(DataValueType.Decimal, DataValueType.Decimal)
                .Overload(DataValueType.Date, DataValueType.Date)
                .Overload(DataValueType.Time, DataValueType.Time)
                .Overload(DataValueType.DateTime, DataValueType.DateTime)
                .Overload(DataValueType.TimeSpan, DataValueType.TimeSpan)
                .Overload(DataValueType.Long, DataValueType.Long)
                .Overload(DataValueType.Float, DataValueType.Float)
                .Overload(DataValueType.Bool, DataValueType.Bool)
                .Overload(DataValueType.String, DataValueType.String)
                .Overload(DataValueType.Binary, DataValueType.Binary);
            // Sum widens some inputs: Int sums return Long, and Float sums return Double.
            section.Method("Sum", description: FormatInvariant(Resources.HanaFunctionDescription, "Sum"))
                .Overload(DataValueType.Long, DataValueType.Int)
                .Overload(DataValueType.Long, DataValueType.Long)
                .Overload(DataValueType.Decimal, DataValueType.Decimal)
                .Overload(DataValueType.Double, DataValueType.Double)
                .Overload(DataValueType.Double, DataValueType.Float);
            // Avg returns Double for Int and Long inputs, keeps Float as Float, Decimal as Decimal
            // and Double as Double.
            section.Method("Avg", description: FormatInvariant(Resources.HanaFunctionDescription, "Avg"))
                .Overload(DataValueType.Double, DataValueType.Int)
                .Overload(DataValueType.Double, DataValueType.Long)
                .Overload(DataValueType.Float, DataValueType.Float)
                .Overload(DataValueType.Decimal, DataValueType.Decimal)
                .Overload(DataValueType.Double, DataValueType.Double);

            {
                // Min and Max accept every type except Bool and Binary. The enclosing braces scope
                // inputTypes so the next block can reuse the name.
                DataValueType[] inputTypes = DataValueType.AllTypes.Where(t => !t.Equals(DataValueType.Bool) && !t.Equals(DataValueType.Binary)).ToArray();
                section.Method("Min", description: FormatInvariant(Resources.HanaFunctionDescription, "Min"))
                    .UnaryFunctions(inputTypes);
                section.Method("Max", description: FormatInvariant(Resources.HanaFunctionDescription, "Max"))
                    .UnaryFunctions(inputTypes);
            }

            {
                // Count accepts every type except Binary and always returns Long. The extra
                // Overload(Long) with no argument types registers an argument-less Count.
                DataValueType[] inputTypes = DataValueType.AllTypes.Where(t => !t.Equals(DataValueType.Binary)).ToArray();
                section.Method("Count", description: FormatInvariant(Resources.HanaFunctionDescription, "Count"))
                    .UnaryOverloads(DataValueType.Long, inputTypes)
                    .Overload(DataValueType.Long);
                // UniqueCount shares Count's input types but has no argument-less form. Its
                // description is formatted with "Count(Distinct)" rather than its own name.
                section.Method("UniqueCount", description: FormatInvariant(Resources.HanaFunctionDescription, "Count(Distinct)"))
                    .UnaryOverloads(DataValueType.Long, inputTypes);
            }
            
            // Switches to a column-level category for everything registered from here on.
            section = builder.Section(DataAdapterMethodSections.ConversionFunctions, DataAdapterMethodCategory.Column);
            // SN is registered through BinaryFunctions over all types, with a null second argument
            // and its own description resource.
            section.Method("SN", null, Resources.HanaSNFunctionDescription)
                .BinaryFunctions(DataValueType.AllTypes);

            // Most date functions below get two overloads, one taking Date and one taking
            // DateTime, with the same result type.
            section = builder.Section(DataAdapterMethodSections.DateAndTimeFunctions, DataAdapterMethodCategory.Column);

            section.Method("Year", null, Resources.HanaTimeFunctionDescription)
                   .UnaryOverloads(DataValueType.Int, DataValueType.Date)
                   .UnaryOverloads(DataValueType.Int, DataValueType.DateTime);
            // Quarter, MonthName, DayName and ISOWeek return String, while Year, Month, Week and
            // the day-number functions return Int.
            section.Method("Quarter", null, Resources.HanaTimeFunctionDescription)
                .UnaryOverloads(DataValueType.String, DataValueType.Date)
                .UnaryOverloads(DataValueType.String, DataValueType.DateTime);
            section.Method("Month", null, Resources.HanaTimeFunctionDescription)
                   .UnaryOverloads(DataValueType.Int, DataValueType.Date)
                   .UnaryOverloads(DataValueType.Int, DataValueType.DateTime);
            section.Method("MonthName", null, Resources.HanaTimeFunctionDescription)
                   .UnaryOverloads(DataValueType.String, DataValueType.Date)
                   .UnaryOverloads(DataValueType.String, DataValueType.DateTime);
            section.Method("Week", null, Resources.HanaTimeFunctionDescription)
                   .UnaryOverloads(DataValueType.Int, DataValueType.Date)
                   .UnaryOverloads(DataValueType.Int, DataValueType.DateTime);
            section.Method("DayOfWeek", null, Resources.HanaTimeFunctionDescription)
                   .UnaryOverloads(DataValueType.Int, DataValueType.Date)
                   .UnaryOverloads(DataValueType.Int, DataValueType.DateTime);
            section.Method("DayOfYear", null, Resources.HanaTimeFunctionDescription)
                .UnaryOverloads(DataValueType.Int, DataValueType.Date)
                .UnaryOverloads(DataValueType.Int, DataValueType.DateTime);
            section.Method("DayOfMonth", null, Resources.HanaTimeFunctionDescription)
                .UnaryOverloads(DataValueType.Int, DataValueType.Date)
                .UnaryOverloads(DataValueType.Int, DataValueType.DateTime);
            section.Method("DayName", null, Resources.HanaTimeFunctionDescription)
                .UnaryOverloads(DataValueType.String, DataValueType.Date)
                .UnaryOverloads(DataValueType.String, DataValueType.DateTime);
            // Hour, Minute, Second and Millisecond take any member of DataValueType.TimeTypes and
            // return Int.
            section.Method("Hour", null, Resources.HanaTimeFunctionDescription)
                   .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            section.Method("Minute", null, Resources.HanaTimeFunctionDescription)
                   .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            section.Method("Second", null, Resources.HanaTimeFunctionDescription)
                   .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            section.Method("Millisecond", null, Resources.HanaTimeFunctionDescription)
                   .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            // Now takes no arguments and returns DateTime.
            section.Method("Now", null, Resources.HanaTimeFunctionDescription)
                   .Overload(DataValueType.DateTime);
            // Add_Days, Add_Months and Add_Years keep the input's type: a Date plus an Int gives a
            // Date, and a DateTime plus an Int gives a DateTime.
            section.Method("Add_Days", null, Resources.HanaTimeFunctionDescription)
                   .Overload(DataValueType.Date, DataValueType.Date, DataValueType.Int)
                   .Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.Int);
            section.Method("Add_Months", null, Resources.HanaTimeFunctionDescription)
                   .Overload(DataValueType.Date, DataValueType.Date, DataValueType.Int)
                   .Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.Int);
            // Add_Seconds always returns DateTime, pairing each of the TimeTypes with an Int
            // second argument.
            section.Method("Add_Seconds", null, Resources.HanaTimeFunctionDescription)
                   .BinaryOverloads(DataValueType.DateTime, DataValueType.TimeTypes, new[] { DataValueType.Int });
            section.Method("Add_Years", null, Resources.HanaTimeFunctionDescription)
                   .Overload(DataValueType.Date, DataValueType.Date, DataValueType.Int)
                   .Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.Int);
            section.Method("ISOWeek", null, Resources.HanaTimeFunctionDescription)
                .UnaryOverloads(DataValueType.String, DataValueType.Date)
                .UnaryOverloads(DataValueType.String, DataValueType.DateTime);
            section.Method("Next_Day", null, Resources.HanaTimeFunctionDescription)
                .UnaryOverloads(DataValueType.Date, DataValueType.Date)
                .UnaryOverloads(DataValueType.DateTime, DataValueType.DateTime);
            section.Method("Last_Day", null, Resources.HanaTimeFunctionDescription)
                .UnaryOverloads(DataValueType.Date, DataValueType.Date)
                .UnaryOverloads(DataValueType.DateTime, DataValueType.DateTime);
            // The *_Between functions take two arguments of one type and return Int.
            section.Method("Years_Between", null, Resources.HanaTimeFunctionDescription)
                .BinaryOverloads(DataValueType.Int, DataValueType.Date)
                .BinaryOverloads(DataValueType.Int, DataValueType.DateTime);
            section.Method("Months_Between", null, Resources.HanaTimeFunctionDescription)
                .BinaryOverloads(DataValueType.Int, DataValueType.Date)
                .BinaryOverloads(DataValueType.Int, DataValueType.DateTime);
            section.Method("Days_Between", null, Resources.HanaTimeFunctionDescription)
                .BinaryOverloads(DataValueType.Int, DataValueType.Date)
                .BinaryOverloads(DataValueType.Int, DataValueType.DateTime);
            section.Method("Seconds_Between", null, Resources.HanaTimeFunctionDescription)
                .BinaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            // LocalToUTC and UTCToLocal pair each of the TimeTypes with a String second argument
            // and return DateTime.
            section.Method("LocalToUTC", null, Resources.HanaTimeFunctionDescription)
                .BinaryOverloads(DataValueType.DateTime, DataValueType.TimeTypes, new[] { DataValueType.String });
            section.Method("UTCToLocal", null, Resources.HanaTimeFunctionDescription)
                .BinaryOverloads(DataValueType.DateTime, DataValueType.TimeTypes, new[] { DataValueType.String });

            // Text functions take their descriptions from the shared resource, with the function
            // name filled in by FormatInvariant.
            section = builder.Section(DataAdapterMethodSections.TextFunctions, DataAdapterMethodCategory.Column);
            section.Method("ASCII", description: FormatInvariant(Resources.HanaFunctionDescription, "ASCII"))
                   .Overload(DataValueType.Int, DataValueType.String);
            section.Method("Char", description: FormatInvariant(Resources.HanaFunctionDescription, "Char"))
                   .Overload(DataValueType.String, DataValueType.Int);
            // Concat returns String for argument types drawn from all types.
            section.Method("Concat", description: FormatInvariant(Resources.HanaFunctionDescription, "Concat"))
                   .BinaryOverloads(DataValueType.String, DataValueType.AllTypes);
            section.Method("LCase", description: FormatInvariant(Resources.HanaFunctionDescription, "LCase"))
                   .UnaryFunction(DataValueType.String);
            section.Method("UCase", description: FormatInvariant(Resources.HanaFunctionDescription, "UCase"))
                   .UnaryFunction(DataValueType.String);
            section.Method("Lower", description: FormatInvariant(Resources.HanaFunctionDescription, "Lower"))
                   .UnaryFunction(DataValueType.String);
            section.Method("Upper", description: FormatInvariant(Resources.HanaFunctionDescription, "Upper"))
                   .UnaryFunction(DataValueType.String);
            section.Method("Left", description: FormatInvariant(Resources.HanaFunctionDescription, "Left"))
                   .Overload(DataValueType.String, DataValueType.String, DataValueType.Int);
            section.Method("Right", description: FormatInvariant(Resources.HanaFunctionDescription, "Right"))
                   .Overload(DataValueType.String, DataValueType.String, DataValueType.Int);
            section.Method("Length", description: FormatInvariant(Resources.HanaFunctionDescription, "Length"))
                   .UnaryOverloads(DataValueType.Int, DataValueType.String);
            section.Method("Locate", description: FormatInvariant(Resources.HanaFunctionDescription, "Locate"))
                   .Overload(DataValueType.Int, DataValueType.String, DataValueType.String);
            // LPad and RPad have two overloads, with and without a trailing String argument after
            // the Int.
            section.Method("LPad", description: FormatInvariant(Resources.HanaFunctionDescription, "LPad"))
                   .Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.String)
                   .Overload(DataValueType.String, DataValueType.String, DataValueType.Int);
            section.Method("RPad", description: FormatInvariant(Resources.HanaFunctionDescription, "RPad"))
                   .Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.String)
                   .Overload(DataValueType.String, DataValueType.String, DataValueType.Int);
            section.Method("Trim", description: FormatInvariant(Resources.HanaFunctionDescription, "Trim"))
                   .Overload(DataValueType.String, DataValueType.String);
            // LTrim and RTrim accept one or two String arguments, while Trim accepts only one.
            section.Method("LTrim", description: FormatInvariant(Resources.HanaFunctionDescription, "LTrim"))
                   .Overload(DataValueType.String, DataValueType.String)
                   .Overload(DataValueType.String, DataValueType.String, DataValueType.String);
            section.Method("RTrim", description: FormatInvariant(Resources.HanaFunctionDescription, "RTrim"))
                   .Overload(DataValueType.String, DataValueType.String)
                   .Overload(DataValueType.String, DataValueType.String, DataValueType.String);
            section.Method("NChar", description: FormatInvariant(Resources.HanaFunctionDescription, "NChar"))
                   .Overload(DataValueType.String, DataValueType.Int);
            section.Method("Replace", description: FormatInvariant(Resources.HanaFunctionDescription, "Replace"))
                   .Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String);
            section.Method("Substr_After", description: FormatInvariant(Resources.HanaFunctionDescription, "Substr_After"))
                   .Overload(DataValueType.String, DataValueType.String, DataValueType.String);
            section.Method("Substr_Before", description: FormatInvariant(Resources.HanaFunctionDescription, "Substr_Before"))
            .Overload(DataValueType.String, DataValueType.String, DataValueType.String);
            // Substring is registered with either one or two Int arguments after the String.
            section.Method("Substring", description: FormatInvariant(Resources.HanaFunctionDescription, "Substring"))
            .Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.Int)
            .Overload(DataValueType.String, DataValueType.String, DataValueType.Int);
            section.Method("Unicode", description: FormatInvariant(Resources.HanaFunctionDescription, "Unicode"))
                   .Overload(DataValueType.Int, DataValueType.String);

            // The remaining registrations are operators on numeric types.
            section = builder.Section(DataAdapterMethodSections.Operators, DataAdapterMethodCategory.Column);
            // FormatInvariant is called with no arguments here, so the operator description
            // resource must not contain placeholders such as {0}; otherwise string.Format throws
            // FormatException while the registry is built.
            section.ArithmeticOperators(DataValueType.NumericTypes, FormatInvariant(Resources.HanaOperatorDescription));
            // Mod and % have identical registrations. Unlike the other functions, they get the
            // function description resource unformatted, so no name is substituted into it.
            section.Method("Mod", description: Resources.HanaFunctionDescription)
                   .BinaryFunctions(DataValueType.NumericTypes);
            section.Method("%", description: Resources.HanaFunctionDescription)
                   .BinaryFunctions(DataValueType.NumericTypes);

            // Build finalizes the registry that the constructor passes to the base class.
            return builder.Build();
        }

        /// <summary>
        /// Reads the embedded resource line by line and adds each trimmed line as one reserved
        /// word. If the resource is missing it logs an error and returns an empty list. Any
        /// exception is logged and caught, and the words read before the failure are still
        /// returned, so type initialization never fails here.
        /// </summary>
        private static ICollection<string> LoadReservedWords()
        {
            Stream resourceStream = null;

            var result = new List<string>();

            try
            {
                // The manifest name must match the assembly's default namespace plus the file name
                // exactly; otherwise the call returns null and the else branch runs.
                resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Elteno.Dxp.Data.Adapters.Hana.ReservedWords.txt");
                if (resourceStream != null)
                {
                    // Counts the lines read for the debug message; at the end it equals
                    // result.Count.
                    int count = 0;

                    // Disposing the StreamReader also closes resourceStream, so the happy path
                    // needs no explicit Close.
                    using (var reader = new StreamReader(resourceStream))
                    {
                        string line;

                        while ((line = reader.ReadLine()) != null)
                        {
                            ++count;
                            result.Add(line.Trim());
                        }
                    }

                    // Checking IsDebugEnabled first avoids building the message when debug logging
                    // is off.
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat("Read {0} reserved words for SAP HANA", count);
                    }
                }
                else
                {
                    Logger.Error("Unable to find file 'ReservedWords.txt' containing SAP HANA reserved words.");
                }
            }
            catch (Exception ex)
            {
                // Closes the stream when an exception left it open, for example one thrown while
                // reading lines.
                if (resourceStream != null)
                {
                    resourceStream.Close();
                }

                Logger.Error("Unable to access file 'ReservedWords.txt' containing SAP HANA reserved words.", ex);
            }

            // Returns a full list, a partial list or an empty list, depending on how far reading
            // got.
            return result;
        }

        /// <summary>
        /// Formats with the invariant culture, so descriptions do not depend on the current
        /// thread's culture. For example, FormatInvariant(Resources.HanaFunctionDescription, "Sum")
        /// substitutes "Sum" for the resource's placeholder.
        /// </summary>
        private static string FormatInvariant(string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }
    }
}
