/*
 * Describes to the host data-access layer what the Teradata Aster adapter can do: which SQL tokens
 * and reserved words its query language has, which query features it supports, how host value
 * types map to database type names, and which functions and operators can be pushed to the
 * database. The reserved-word list is read once from an embedded text resource when the type is
 * first used, and every instance shares it. Each construction builds a new method registry and
 * hands it to the base class. Type mappings are built from the connection class's TypeMappings
 * table. Function descriptions are formatted with the invariant culture.
 */
namespace Elteno.Dxp.Data.Adapters.TeradataAster
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Access;
    using Access.Adapters;
    using Access.Query;
    using Properties;

    internal class TeradataAsterCapabilities : DataAdapterCapabilities
    {
        /// <summary>
        /// One logger for the type, used only while loading the reserved words.
        /// </summary>
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(TeradataAsterCapabilities));

        /// <summary>
        /// Filled by the static initializer before any instance exists. If the resource is missing
        /// or cannot be read, the collection is empty or holds only the lines read before the
        /// failure, and no exception escapes.
        /// </summary>
        private static readonly ICollection<string> ReservedWords = LoadReservedWords();

        /// <summary>
        /// CreateMethodRegistry runs on every construction, so each instance gets its own registry
        /// rather than sharing a static one.
        /// </summary>
        public TeradataAsterCapabilities() : base(CreateMethodRegistry())
        {
        }

        /// <summary>
        /// Each reserved word is copied as a keyword exactly as read, blank or duplicate lines
        /// included, because LoadReservedWords neither trims nor removes duplicates. An empty
        /// ReservedWords still yields a valid language with no keywords.
        /// </summary>
        protected override NativeQueryLanguage GetNativeQueryLanguageCore()
        {
            MutableNativeQueryLanguage nativeLanguage = new MutableNativeQueryLanguage();
            foreach (string keyword in ReservedWords)
            {
                nativeLanguage.Keywords.Add(keyword);
            }
            // Identifiers are opened and closed with a double quote, so a name with spaces is
            // written as "Order Date".
            nativeLanguage.IdentifierTokens.Add(new TokenSpecification('"', '"'));
            // String literals are delimited by single quotes, so a literal is written as 'abc'.
            nativeLanguage.StringLiteralTokens.Add(new TokenSpecification('\'', '\''));
            // Returns a frozen copy, so callers cannot change the keyword or token lists
            // afterwards.
            return nativeLanguage.AsImmutable();
        }

        /// <summary>
        /// A non-null true states that the capability is supported, as opposed to leaving the value
        /// unset.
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
        /// Each DataValueType key in TeradataAsterAdapterConnection.TypeMappings becomes a
        /// collection of external type names, and the first name in its array is the default. For
        /// an array {a, b}, both a and b are candidates and a is chosen by default. An empty array
        /// would make typeCandidates[0] throw ArgumentOutOfRangeException, so every entry needs at
        /// least one name.
        /// </summary>
        protected override DataTypeMapping GetDataTypeMappingCore()
        {
            Dictionary<DataValueType, ExternalTypeInfoCollection> mappings = new Dictionary<DataValueType, ExternalTypeInfoCollection>();
            foreach (KeyValuePair<DataValueType, string[]> mapping in TeradataAsterAdapterConnection.TypeMappings)
            {
                var typeCandidates = mapping.Value.Select(name => new ExternalTypeInfo(name)).ToList();
                mappings.Add(mapping.Key, new ExternalTypeInfoCollection(typeCandidates.AsReadOnly(), typeCandidates[0]));
            }
            return new DataTypeMapping(mappings);
        }

        protected override bool? HasCustomQueryTrackerCore()
        {
            return true;
        }

        /// <summary>
        /// Declares the functions and operators that can be pushed to the database, grouped into
        /// sections, each paired with a method category: Aggregation for statistics and Column for
        /// everything else. Overload calls here take the result type first and then the argument
        /// types. For example, UnaryOverloads(Long, countDataTypeCandidates) gives Count a Long
        /// result for every listed argument type. UnaryFunctions and BinaryFunctions receive only a
        /// type list. Only Sum, Avg, Min, Max and Count pass the trailing true to Method.
        /// </summary>
        private static DataAdapterMethodRegistry CreateMethodRegistry()
        {
            DataAdapterMethodRegistrar registrar = new DataAdapterMethodRegistrar();

            //Aggregated functions
            var generalSection = registrar.Section(DataAdapterMethodSections.StatisticalFunctions, DataAdapterMethodCategory.Aggregation);
            // Sum maps an Int argument to a Long result, and Long, Float and Double arguments to a
            // Double result. So Sum of a Long column is typed as Double, not Long.
            generalSection.Method("Sum", null, FormatInvariant(Resources.AsterFunctionDescription, "Sum"), true)
                .UnaryOverload(DataValueType.Long, DataValueType.Int)
                    .UnaryOverloads(DataValueType.Double, DataValueType.Long, DataValueType.Float, DataValueType.Double);
            // Avg always returns Double, for each of the four numeric argument types.
            generalSection.Method("Avg", null, FormatInvariant(Resources.AsterFunctionDescription, "Avg"), true)
                .UnaryOverloads(DataValueType.Double, DataValueType.Int, DataValueType.Long)
                    .UnaryOverloads(DataValueType.Double, DataValueType.Float, DataValueType.Double);
            // Bool and Binary are removed from all types, so Min and Max cannot be applied to
            // those two types.
            var statisticalDataTypeCandidates = DataValueType.AllTypes
                .Where(t => t != DataValueType.Bool && t != DataValueType.Binary).ToArray();
            generalSection.Method("Min", null, FormatInvariant(Resources.AsterFunctionDescription, "Min"), true)
                .UnaryFunctions(statisticalDataTypeCandidates);
            generalSection.Method("Max", null, FormatInvariant(Resources.AsterFunctionDescription, "Max"), true)
                .UnaryFunctions(statisticalDataTypeCandidates);
            // Only Binary is excluded here, so unlike Min and Max, Count and UniqueCount accept
            // Bool columns.
            var countDataTypeCandidates = DataValueType.AllTypes.Where(t => t != DataValueType.Binary).ToArray();
            // The final Overload(Long) has a result type and no argument types, which adds a
            // zero-argument form of Count alongside the one-argument forms.
            generalSection.Method("Count", null, FormatInvariant(Resources.AsterFunctionDescription, "Count"), true)
                .UnaryOverloads(DataValueType.Long, countDataTypeCandidates)
                    .Overload(DataValueType.Long);
            // The description is formatted with "Count(DISTINCT)" instead of the method name, so
            // it names the SQL construct this method stands for.
            generalSection.Method("UniqueCount", null, FormatInvariant(Resources.AsterFunctionDescription, "Count(DISTINCT)"))
                .UnaryOverloads(DataValueType.Long, countDataTypeCandidates);
            // Each function in the standard-deviation and variance family returns Double for Int,
            // Long, Float and Double arguments.
            generalSection.Method("Stddev", null, FormatInvariant(Resources.AsterFunctionDescription, "Stddev"))
                .UnaryOverloads(DataValueType.Double, DataValueType.Int, DataValueType.Long, DataValueType.Float, DataValueType.Double);
            generalSection.Method("Stddev_Pop", null, FormatInvariant(Resources.AsterFunctionDescription, "Stddev_Pop"))
                .UnaryOverloads(DataValueType.Double, DataValueType.Int, DataValueType.Long, DataValueType.Float, DataValueType.Double);
            generalSection.Method("Stddev_Samp", null, FormatInvariant(Resources.AsterFunctionDescription, "Stddev_Samp"))
                .UnaryOverloads(DataValueType.Double, DataValueType.Int, DataValueType.Long, DataValueType.Float, DataValueType.Double);
            generalSection.Method("Variance", null, FormatInvariant(Resources.AsterFunctionDescription, "Variance"))
                .UnaryOverloads(DataValueType.Double, DataValueType.Int, DataValueType.Long, DataValueType.Float, DataValueType.Double);
            generalSection.Method("Var_Pop", null, FormatInvariant(Resources.AsterFunctionDescription, "Var_Pop"))
                .UnaryOverloads(DataValueType.Double, DataValueType.Int, DataValueType.Long, DataValueType.Float, DataValueType.Double);
            generalSection.Method("Var_Samp", null, FormatInvariant(Resources.AsterFunctionDescription, "Var_Samp"))
                .UnaryOverloads(DataValueType.Double, DataValueType.Int, DataValueType.Long, DataValueType.Float, DataValueType.Double);

            //Math functions
            var mathSection = registrar.Section(DataAdapterMethodSections.MathFunctions, DataAdapterMethodCategory.Column);
            // Abs keeps its argument's numeric type through UnaryFunctions, while most of the
            // other math functions below are declared only for Double.
            mathSection.Method("Abs", null, FormatInvariant(Resources.AsterFunctionDescription, "Abs"))
                .UnaryFunctions(DataValueType.NumericTypes);
            mathSection.Method("Cbrt", null, FormatInvariant(Resources.AsterFunctionDescription, "Cbrt"))
                .UnaryFunction(DataValueType.Double);
            mathSection.Method("Ceil", null, FormatInvariant(Resources.AsterFunctionDescription, "Ceil"))
                .UnaryFunction(DataValueType.Double);
            mathSection.Method("Degrees", null, FormatInvariant(Resources.AsterFunctionDescription, "Degrees"))
                .UnaryFunction(DataValueType.Double);
            mathSection.Method("Exp", null, FormatInvariant(Resources.AsterFunctionDescription, "Exp"))
                .UnaryFunction(DataValueType.Double);
            mathSection.Method("Floor", null, FormatInvariant(Resources.AsterFunctionDescription, "Floor"))
                .UnaryFunction(DataValueType.Double);
            mathSection.Method("Ln", null, FormatInvariant(Resources.AsterFunctionDescription, "Ln"))
                .UnaryFunction(DataValueType.Double);
            // Log gets both a one-argument and a two-argument Double form.
            mathSection.Method("Log", null, FormatInvariant(Resources.AsterFunctionDescription, "Log"))
                .UnaryFunction(DataValueType.Double).BinaryFunction(DataValueType.Double);
            mathSection.Method("Mod", null, FormatInvariant(Resources.AsterFunctionDescription, "Mod"))
                .BinaryFunctions(DataValueType.NumericTypes);
            // Pi has only a zero-argument overload that returns Double.
            mathSection.Method("Pi", null, FormatInvariant(Resources.AsterFunctionDescription, "Pi"))
                .Overload(DataValueType.Double);
            mathSection.Method("Power", null, FormatInvariant(Resources.AsterFunctionDescription, "Power"))
                .BinaryFunctions(DataValueType.Double);
            mathSection.Method("Radians", null, FormatInvariant(Resources.AsterFunctionDescription, "Radians"))
                .UnaryFunction(DataValueType.Double);
            // Round takes a Double with an Int second argument and returns Double, or a single
            // Double. Trunc below declares the same two forms in the reverse order.
            mathSection.Method("Round", null, FormatInvariant(Resources.AsterFunctionDescription, "Round"))
                .BinaryOverload(DataValueType.Double, DataValueType.Double, DataValueType.Int)
                    .UnaryFunction(DataValueType.Double);
            mathSection.Method("Sign", null, FormatInvariant(Resources.AsterFunctionDescription, "Sign"))
                .UnaryFunction(DataValueType.Double);
            mathSection.Method("Sqrt", null, FormatInvariant(Resources.AsterFunctionDescription, "Sqrt"))
                .UnaryFunction(DataValueType.Double);
            mathSection.Method("Trunc", null, FormatInvariant(Resources.AsterFunctionDescription, "Trunc"))
                .UnaryFunction(DataValueType.Double)
                .BinaryOverload(DataValueType.Double, DataValueType.Double, DataValueType.Int);
            // The trigonometric functions accept any numeric type and always return Double. ATan2
            // is the only one of them that takes two arguments.
            mathSection.Method("ACos", null, FormatInvariant(Resources.AsterFunctionDescription, "ACos"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            mathSection.Method("ASin", null, FormatInvariant(Resources.AsterFunctionDescription, "ASin"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            mathSection.Method("ATan", null, FormatInvariant(Resources.AsterFunctionDescription, "ATan"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            mathSection.Method("ATan2", null, FormatInvariant(Resources.AsterFunctionDescription, "ATan2"))
                .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            mathSection.Method("Cos", null, FormatInvariant(Resources.AsterFunctionDescription, "Cos"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            mathSection.Method("Cot", null, FormatInvariant(Resources.AsterFunctionDescription, "Cot"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            mathSection.Method("Sin", null, FormatInvariant(Resources.AsterFunctionDescription, "Sin"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            mathSection.Method("Tan", null, FormatInvariant(Resources.AsterFunctionDescription, "Tan"))
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            //Conversion functions
            var transformSection = registrar.Section(DataAdapterMethodSections.ConversionFunctions, DataAdapterMethodCategory.Column);
            // SN has its own description resource instead of the shared formatted one, and it is
            // registered as a two-argument function over all types.
            transformSection.Method("SN", null, Resources.AsterSNFunctionDescription)
                .BinaryFunctions(DataValueType.AllTypes);

            //Date and time functions
            var dateSection = registrar.Section(DataAdapterMethodSections.DateAndTimeFunctions, DataAdapterMethodCategory.Column);
            // Every date-part function returns Int for any time-typed argument and shares the same
            // unformatted description resource.
            dateSection.Method("Millennium", null, Resources.AsterTimeFunctionDescription)
                .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            dateSection.Method("Century", null, Resources.AsterTimeFunctionDescription)
                .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            dateSection.Method("Decade", null, Resources.AsterTimeFunctionDescription)
                .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            dateSection.Method("Year", null, Resources.AsterTimeFunctionDescription)
                .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            dateSection.Method("Quarter", null, Resources.AsterTimeFunctionDescription)
                .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            dateSection.Method("Month", null, Resources.AsterTimeFunctionDescription)
                .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            dateSection.Method("Week", null, Resources.AsterTimeFunctionDescription)
                .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            dateSection.Method("DayOfWeek", null, Resources.AsterTimeFunctionDescription)
                .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            dateSection.Method("DayOfYear", null, Resources.AsterTimeFunctionDescription)
                .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            dateSection.Method("DayOfMonth", null, Resources.AsterTimeFunctionDescription)
                .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            dateSection.Method("Day", null, Resources.AsterTimeFunctionDescription)
                .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            dateSection.Method("Hour", null, Resources.AsterTimeFunctionDescription)
                .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            dateSection.Method("Minute", null, Resources.AsterTimeFunctionDescription)
                .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            dateSection.Method("Second", null, Resources.AsterTimeFunctionDescription)
                .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            dateSection.Method("MilliSeconds", null, Resources.AsterTimeFunctionDescription)
                .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            dateSection.Method("MicroSeconds", null, Resources.AsterTimeFunctionDescription)
                .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            // Date_Trunc returns a DateTime from a String first argument and a DateTime second
            // argument.
            dateSection.Method("Date_Trunc", null, Resources.AsterTimeFunctionDescription)
                .BinaryOverload(DataValueType.DateTime, DataValueType.String, DataValueType.DateTime);

            //Text functions
            var stringSection = registrar.Section(DataAdapterMethodSections.TextFunctions, DataAdapterMethodCategory.Column);
            // Length-style functions such as Bit_Length, Char_Length, Octet_Length, Ascii and
            // Length map a String to an Int. Lower, Upper, Initcap and Md5 keep the String type.
            stringSection.Method("Bit_Length", null, FormatInvariant(Resources.AsterFunctionDescription, "Bit_Length"))
                .UnaryOverload(DataValueType.Int, DataValueType.String);
            stringSection.Method("Char_Length", null, FormatInvariant(Resources.AsterFunctionDescription, "Char_Length"))
                .UnaryOverload(DataValueType.Int, DataValueType.String);
            stringSection.Method("Lower", null, FormatInvariant(Resources.AsterFunctionDescription, "Lower"))
                .UnaryFunction(DataValueType.String);
            stringSection.Method("Upper", null, FormatInvariant(Resources.AsterFunctionDescription, "Upper"))
                .UnaryFunction(DataValueType.String);
            stringSection.Method("Octet_Length", null, FormatInvariant(Resources.AsterFunctionDescription, "Octet_Length"))
                .UnaryOverload(DataValueType.Int, DataValueType.String);
            stringSection.Method("Ascii", null, FormatInvariant(Resources.AsterFunctionDescription, "Ascii"))
                .UnaryOverload(DataValueType.Int, DataValueType.String);
            // Btrim, Ltrim and Rtrim each accept one or two String arguments.
            stringSection.Method("Btrim", null, FormatInvariant(Resources.AsterFunctionDescription, "Btrim"))
                .UnaryFunction(DataValueType.String).BinaryFunction(DataValueType.String);
            stringSection.Method("Initcap", null, FormatInvariant(Resources.AsterFunctionDescription, "Initcap"))
                .UnaryFunction(DataValueType.String);
            stringSection.Method("Length", null, FormatInvariant(Resources.AsterFunctionDescription, "Length"))
                .UnaryOverload(DataValueType.Int, DataValueType.String);
            // Lpad and Rpad accept a String and an Int length, with an optional String as a third
            // argument.
            stringSection.Method("Lpad", null, FormatInvariant(Resources.AsterFunctionDescription, "Lpad"))
                .BinaryOverload(DataValueType.String, DataValueType.String, DataValueType.Int)
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.String);
            stringSection.Method("Ltrim", null, FormatInvariant(Resources.AsterFunctionDescription, "Ltrim"))
                .UnaryFunction(DataValueType.String).BinaryFunction(DataValueType.String);
            stringSection.Method("Md5", null, FormatInvariant(Resources.AsterFunctionDescription, "Md5"))
                .UnaryFunction(DataValueType.String);
            // Regexp_Replace has two forms, with three or four String arguments, each returning
            // String.
            stringSection.Method("Regexp_Replace", null, FormatInvariant(Resources.AsterFunctionDescription, "Regexp_Replace"))
                .Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String)
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String);
            stringSection.Method("Repeat", null, FormatInvariant(Resources.AsterFunctionDescription, "Repeat"))
                .BinaryOverload(DataValueType.String, DataValueType.String, DataValueType.Int);
            stringSection.Method("Replace", null, FormatInvariant(Resources.AsterFunctionDescription, "Replace"))
                .Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String);
            stringSection.Method("Rpad", null, FormatInvariant(Resources.AsterFunctionDescription, "Rpad"))
                .BinaryOverload(DataValueType.String, DataValueType.String, DataValueType.Int)
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.String);
            stringSection.Method("Rtrim", null, FormatInvariant(Resources.AsterFunctionDescription, "Rtrim"))
                .UnaryFunction(DataValueType.String).BinaryFunction(DataValueType.String);
            stringSection.Method("Split_part", null, FormatInvariant(Resources.AsterFunctionDescription, "Split_part"))
                .Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.Int);
            // Strpos takes two Strings and returns an Int.
            stringSection.Method("Strpos", null, FormatInvariant(Resources.AsterFunctionDescription, "Strpos"))
                .BinaryOverload(DataValueType.Int, DataValueType.String);
            // Substr takes a String and an Int start, with an optional Int as a third argument.
            stringSection.Method("Substr", null, FormatInvariant(Resources.AsterFunctionDescription, "Substr"))
                .Overload(DataValueType.String, DataValueType.String, DataValueType.Int)
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.Int);
            stringSection.Method("Translate", null, FormatInvariant(Resources.AsterFunctionDescription, "Translate"))
                .Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String);

            //Operators
            var operatorSection = registrar.Section(DataAdapterMethodSections.Operators, DataAdapterMethodCategory.Column);
            // Arithmetic operators are registered over all numeric types. "%" is then added
            // separately as a binary function over the same types.
            operatorSection.ArithmeticOperators(DataValueType.NumericTypes, Resources.AsterOperatorDescription);
            operatorSection.Method("%", null, Resources.AsterOperatorDescription).BinaryFunctions(DataValueType.NumericTypes);

            // Build turns everything registered above into the registry that the constructor
            // passes to the base class.
            return registrar.Build();
        }

        /// <summary>
        /// Reads the embedded ReservedWords.txt one line at a time and treats each line, blank ones
        /// included, as one word. It is called from the static field initializer, so it catches
        /// every exception and logs it instead of letting a type-initialization failure reach
        /// callers. A missing resource logs an error and returns an empty list. A read failure
        /// partway returns the lines read so far.
        /// </summary>
        private static ICollection<string> LoadReservedWords()
        {
            System.IO.Stream stream = null;
            var res = new List<string>();
            try
            {
                // This overload looks up the resource name within the namespace of
                // TeradataAsterCapabilities, so the text file must be embedded under that
                // namespace.
                stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(
                        typeof(TeradataAsterCapabilities), "ReservedWords.txt");
                if (stream != null)
                {
                    var words = 0;
                    // Disposing the reader also closes the underlying stream on the normal path.
                    using (var reader = new System.IO.StreamReader(stream))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            // The counter always ends equal to res.Count. It is used only in the
                            // debug message below.
                            ++words;
                            res.Add(line);
                        }
                    }
                    // The check avoids building the format arguments when debug logging is off.
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat("Read {0} reserved words for Teradata Aster", words);
                    }
                }
                else
                {
                    Logger.Error(
                        "Unable to find file 'ReservedWords.txt' containing Teradata Aster reserved words.");
                }
            }
            catch (Exception ex)
            {
                // On the exception path the stream is closed here, because the using block may not
                // have been reached or finished.
                if (stream != null)
                {
                    stream.Close();
                }
                Logger.Error(
                    "Unable to access file 'ReservedWords.txt' containing Teradata Aster reserved words.", ex);
            }
            // Returns the list even when it is empty, so the static field is never null.
            return res;
        }

        /// <summary>
        /// Formats with the invariant culture so that descriptions do not change with the current
        /// thread's culture. For example, a format containing {0} with the argument "Sum" has {0}
        /// replaced by Sum.
        /// </summary>
        private static string FormatInvariant(string format, params object[] args)
        {
            return String.Format(System.Globalization.CultureInfo.InvariantCulture, format, args);
        }
    }
}
