/*
 * Describes to the platform what the Netezza adapter can do: feature flags, SQL-generation limits,
 * a query grammar, database type names, and a catalog of callable database functions and
 * operators. The constructor builds the function catalog once per instance through
 * CreateMethodRegistry and hands it to the base class, while the protected Core overrides each
 * return their piece on demand. Reserved words are read from a text resource embedded in the
 * assembly only once, when the type is first initialised, and are copied into a fresh grammar
 * object every time GetNativeQueryLanguageCore runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Netezza.Properties;
using log4net;


namespace Elteno.Dxp.Data.Adapters.Netezza
{
	/// <summary>
	/// Capabilities implementation for the Elteno's IBM Netezza Data Adapter/>.
	/// </summary>
	internal sealed class NetezzaCapabilities : DataAdapterCapabilities
	{
		/// <summary>
		/// Static initialisers run in textual order, so Logger must stay declared above
		/// ReservedWords; LoadReservedWords logs while ReservedWords is being initialised and would
		/// find Logger still null if the two lines were swapped.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(typeof(NetezzaCapabilities));
		/// <summary>
		/// Filled once per type initialisation and never refreshed; if the resource is missing or
		/// unreadable, this holds an empty or partial list and the grammar simply gets fewer
		/// keywords rather than the adapter failing.
		/// </summary>
		private static readonly ICollection< string > ReservedWords = LoadReservedWords();

		/// <summary>Creates a new instance of the <c>NetezzaCapabilities</c>-class.</summary>

        public NetezzaCapabilities() :
			base(CreateMethodRegistry())
		{}


        /// <summary>Gets a value indicating whether the database supports custom data queries.</summary>

        protected override bool? GetSupportsCustomQueriesCore()
        {
            // The nullable return allows an "unknown" answer, but this adapter always answers
            // true.
            return true;
        }


        /// <summary>Gets a value indicating whether the database supports custom query validation.</summary>

        protected override bool? GetSupportsCustomQueryValidationCore()
        {
            // Unconditionally true, like the other flag overrides in this class.
            return true;
        }


        /// <summary>Gets a value indicating whether the database supports calculated columns.</summary>

        protected override bool? GetSupportsCalculatedColumnsCore()
        {
            // Unconditionally true; nothing here depends on the connection or server.
            return true;
        }

        /// <summary>Gets the capabilities for SQL query generation by the Elteno platform.</summary>

        protected override SqlQueryCapabilities GetSqlQueryCapabilitiesCore()
		{

            // The mutable builder is filled and then frozen with AsImmutable, so each call
            // produces a new immutable capabilities object.
            MutableSqlQueryCapabilities capabilities = new MutableSqlQueryCapabilities();

            // Binning is switched on here, and binning functions for numeric types are registered
            // at the end of CreateMethodRegistry.
            capabilities.SupportsBinning = true;
            // Fixed limits set directly on the builder; nothing in this class computes or adjusts
            // them.
            capabilities.MaximumMarkingWhereClauseSize = 10;
            capabilities.MaximumMarkingInQuerySize = 15000;

            return capabilities.AsImmutable();
		}


        /// <summary>Gets the SQL grammar for the database.</summary>

        protected override NativeQueryLanguage GetNativeQueryLanguageCore()
		{
            // A new grammar builder is created per call; the shared ReservedWords collection is
            // only read here and is never modified.
            var language = new MutableNativeQueryLanguage();
            foreach (string reservedWord in ReservedWords)
            {
                // Each line of the resource becomes a keyword exactly as read, with no trimming or
                // case change, so a blank line in the file is added as an empty keyword.
                language.Keywords.Add(reservedWord);
            }
            // Identifiers are delimited by double quotes on both sides, e.g. "My Column", and
            // string literals by single quotes, e.g. 'abc'.
            language.IdentifierTokens.Add(new TokenSpecification('\"', '\"'));
            language.StringLiteralTokens.Add(new TokenSpecification('\'', '\''));

            return language.AsImmutable();
		}

        /// <summary>Gets the type mappings that are registered with the adapter.</summary>

        protected override DataTypeMapping GetDataTypeMappingCore()
        {
            // Converts the connection's table of DataValueType to native type-name arrays into the
            // platform's mapping type.
            Dictionary<DataValueType, ExternalTypeInfoCollection> typeInfos = new Dictionary<DataValueType, ExternalTypeInfoCollection>();
            foreach (KeyValuePair<DataValueType, string[]> kvp in NetezzaAdapterConnection.TypeMappings)
            {
                // Every native name in the array becomes an ExternalTypeInfo, preserving the
                // array's order.
                List<Elteno.Dxp.Data.Access.Query.ExternalTypeInfo> typeInfoList = kvp.Value.Select(name => new Elteno.Dxp.Data.Access.Query.ExternalTypeInfo(name)).ToList();
                // The first name in each array is also passed separately as the second constructor
                // argument. An empty name array would make typeInfoList[0] throw
                // ArgumentOutOfRangeException, and a repeated key would make Dictionary.Add throw
                // ArgumentException.
                typeInfos.Add(kvp.Key, new ExternalTypeInfoCollection(typeInfoList.AsReadOnly(), typeInfoList[0]));
            }
           
            return new DataTypeMapping(typeInfos);
        }


        /// <summary>Gets a value indicating whether the database supports custom data query trackers.</summary>

        protected override bool? HasCustomQueryTrackerCore()
        {
            // Always true; like the other flags, it does not vary with the connection.
            return true;
        }


        /// <summary>
        /// Builds the catalog of functions and operators exposed for this database. Each
        /// registrar.Section call returns a section registrar, and every Method call that follows
        /// lands in the section most recently assigned to sectionRegistrar, so moving a block
        /// across a Section line moves it into a different section. Judging from the zero-argument
        /// Pi overload, the first type passed to Overload or the *Overloads helpers is the return
        /// type and the remaining types are the parameters.
        /// </summary>
        private static DataAdapterMethodRegistry CreateMethodRegistry()
        {
            var registrar = new DataAdapterMethodRegistrar();
            // Aggregations go under StatisticalFunctions with the Aggregation category; the later
            // sections use the Column category.
            DataAdapterMethodRegistrar.SectionRegistrar sectionRegistrar = registrar.Section(DataAdapterMethodSections.StatisticalFunctions, DataAdapterMethodCategory.Aggregation);
            // Sum gets same-type forms for Long, Double and Decimal, plus an extra form in which a
            // Float argument yields a Double.
            sectionRegistrar.Method("Sum", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Sum"), true)
                .UnaryFunctions(DataValueType.Long, DataValueType.Double, DataValueType.Decimal)
                .Overload(DataValueType.Double, DataValueType.Float);
            // Avg is listed form by form: Int, Double, Long and Decimal each return their own
            // type, and Float returns Double, mirroring the Float case of Sum.
            sectionRegistrar.Method("Avg", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Avg"), true)
                .Overload(DataValueType.Int, DataValueType.Int)
                .Overload(DataValueType.Double, DataValueType.Double)
                .Overload(DataValueType.Long, DataValueType.Long)
                .Overload(DataValueType.Decimal, DataValueType.Decimal)
                .Overload(DataValueType.Double, DataValueType.Float);

            DataValueType[] valueTypes = DataValueType.AllTypes.Where(t => !t.Equals(DataValueType.Bool) && !t.Equals(DataValueType.Binary)).ToArray(); // Netezza does not support CAST of binary values.
            // Min and Max accept every type in valueTypes, which excludes Bool as well as Binary.
            sectionRegistrar.Method("Min", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Min"), true).
                UnaryFunctions(valueTypes);
            sectionRegistrar.Method("Max", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Max"), true).
                UnaryFunctions(valueTypes);
            // Count takes one argument of any type, Bool and Binary included, and returns Long.
            // The chained Overload with an empty parameter array adds a zero-argument form that
            // also returns Long.
            sectionRegistrar.Method("Count", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Count"), true).
                UnaryOverloads(DataValueType.Long, DataValueType.AllTypes).Overload(DataValueType.Long, Array.Empty<DataValueType>());

            // These statistical functions all declare Double as the result for any numeric input,
            // e.g. Median over an Int column is typed Double.
            sectionRegistrar.Method("Median", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Median")).
                UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            sectionRegistrar.Method("Stddev", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Stddev")).
                               UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            sectionRegistrar.Method("Stddev_pop", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Stddev_pop")).
                               UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            sectionRegistrar.Method("Stddev_samp", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Stddev_samp")).
                               UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            sectionRegistrar.Method("Variance", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Variance")).
                               UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            sectionRegistrar.Method("Var_pop", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Var_pop")).
                               UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            sectionRegistrar.Method("Var_samp", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Var_samp")).
                               UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);


            // Math functions: most trigonometric and logarithmic ones declare a Double result for
            // any numeric input, while Abs, Ceil, Floor, Round, Trunc and Sign are registered
            // through UnaryFunctions, which takes only the argument types with no separate return
            // type.
            sectionRegistrar = registrar.Section(DataAdapterMethodSections.MathFunctions, DataAdapterMethodCategory.Column);
			sectionRegistrar.Method("Abs", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Abs")).
				UnaryFunctions(DataValueType.NumericTypes);

            sectionRegistrar.Method("ASin", null, FormatInvariant(Resources.NetezzaFunctionDescription, "ASin")).
                UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            sectionRegistrar.Method("ACos", null, FormatInvariant(Resources.NetezzaFunctionDescription, "ACos")).
                UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            sectionRegistrar.Method("ATan", null, FormatInvariant(Resources.NetezzaFunctionDescription, "ATan")).
                UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            // ATan2 takes any pair of numeric types, e.g. (Int, Decimal), and declares a Double
            // result.
            sectionRegistrar.Method("ATan2", null, FormatInvariant(Resources.NetezzaFunctionDescription, "ATan2")).
                BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);


            sectionRegistrar.Method("Cos", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Cos")).
                UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            sectionRegistrar.Method("Sin", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Sin")).
                UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            sectionRegistrar.Method("Tan", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Tan")).
                UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            sectionRegistrar.Method("Cot", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Cot")).
                   UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            sectionRegistrar.Method("Exp", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Exp")).
                UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            sectionRegistrar.Method("Ceil", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Ceil")).
                UnaryFunctions(DataValueType.NumericTypes);

            sectionRegistrar.Method("Floor", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Floor")).
                UnaryFunctions(DataValueType.NumericTypes);

            sectionRegistrar.Method("Round", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Round")).
                UnaryFunctions(DataValueType.NumericTypes);

            // Method is called again for each numeric type to add a two-argument Round whose first
            // argument and result share a type and whose second argument is an Int; for Decimal
            // this gives (Decimal, Int) returning Decimal.
            foreach (DataValueType t in DataValueType.NumericTypes)
            {
                sectionRegistrar.Method("Round", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Round")).
                                   BinaryOverloads(t, t, DataValueType.Int);
            }

            sectionRegistrar.Method("Trunc", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Trunc")).
                UnaryFunctions(DataValueType.NumericTypes);

            // Same per-type pattern as Round: for each numeric type t, Trunc gains a form (t, Int)
            // returning t.
            foreach (DataValueType t in DataValueType.NumericTypes)
            {
                sectionRegistrar.Method("Trunc", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Trunc")).
                                   BinaryOverloads(t, t, DataValueType.Int);
            }

            sectionRegistrar.Method("Ln", null, FormatInvariant(Resources.NetezzaFunctionDescription, "ln")).
               UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            sectionRegistrar.Method("Log", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Log")).
                UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            // Like ATan2, Pow accepts any combination of two numeric types and declares a Double
            // result.
            sectionRegistrar.Method("Pow", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Pow")).
                BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);

            sectionRegistrar.Method("Sign", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Sign")).
                UnaryFunctions(DataValueType.NumericTypes);

            sectionRegistrar.Method("Sqrt", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Sqrt")).
                UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            // Pi takes no arguments, which is why its parameter list is an empty array.
            sectionRegistrar.Method("Pi", null, FormatInvariant(Resources.NetezzaFunctionDescription, "pi")).
                Overload(DataValueType.Double, Array.Empty<DataValueType>());

            sectionRegistrar.Method("Degrees", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Degrees")).
                UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            sectionRegistrar.Method("Radians", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Radians")).
                UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);


            // To_char formats a Date or a DateTime using a String pattern and returns a String; no
            // numeric forms are registered.
            sectionRegistrar = registrar.Section(DataAdapterMethodSections.ConversionFunctions, DataAdapterMethodCategory.Column);
            sectionRegistrar.Method("To_char", null, FormatInvariant(Resources.NetezzaFunctionDescription, "To_char")).
               Overload(DataValueType.String, DataValueType.Date, DataValueType.String).
               Overload(DataValueType.String, DataValueType.DateTime, DataValueType.String);

            // SN uses its own description resource directly, without FormatInvariant, and is
            // registered through BinaryFunctions over every data type.
            sectionRegistrar.Method("SN", null, Resources.NetezzaSNFunctionDescription).
                BinaryFunctions(DataValueType.AllTypes);


            sectionRegistrar = registrar.Section(DataAdapterMethodSections.DateAndTimeFunctions, DataAdapterMethodCategory.Column);
            // Each date part accepts any of the time types and returns Int. All twelve share one
            // unformatted description text, so they show the same description.
            sectionRegistrar.Method("Year", null, Resources.NetezzaTimeFunctionDescription).
                UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            sectionRegistrar.Method("Quarter", null, Resources.NetezzaTimeFunctionDescription).
                UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            sectionRegistrar.Method("Month", null, Resources.NetezzaTimeFunctionDescription).
                UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            sectionRegistrar.Method("Week", null, Resources.NetezzaTimeFunctionDescription).
                UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            sectionRegistrar.Method("Day", null, Resources.NetezzaTimeFunctionDescription).
                UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            sectionRegistrar.Method("DayOfMonth", null, Resources.NetezzaTimeFunctionDescription).
                UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            sectionRegistrar.Method("DayOfYear", null, Resources.NetezzaTimeFunctionDescription).
                UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            sectionRegistrar.Method("DayOfWeek", null, Resources.NetezzaTimeFunctionDescription).
                UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            sectionRegistrar.Method("Hour", null, Resources.NetezzaTimeFunctionDescription).
                UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            sectionRegistrar.Method("Minute", null, Resources.NetezzaTimeFunctionDescription).
                UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            sectionRegistrar.Method("Second", null, Resources.NetezzaTimeFunctionDescription).
                UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            sectionRegistrar.Method("Millisecond", null, Resources.NetezzaTimeFunctionDescription).
                UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);


            // Add_months is registered only for Date input (Date, Int) returning Date; no DateTime
            // form exists.
            sectionRegistrar.Method("Add_months", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Add_months")).
                Overload(DataValueType.Date, DataValueType.Date, DataValueType.Int);


            sectionRegistrar = registrar.Section(DataAdapterMethodSections.TextFunctions, DataAdapterMethodCategory.Column);
            sectionRegistrar.Method("Ascii", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Ascii")).
               UnaryOverloads(DataValueType.Int, DataValueType.String);
            sectionRegistrar.Method("Unicode", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Unicode")).
               UnaryOverloads(DataValueType.Int, DataValueType.String);
            // BTrim gets a one-argument form here and a two-string form returning String on the
            // next call.
            sectionRegistrar.Method("BTrim", null, FormatInvariant(Resources.NetezzaFunctionDescription, "BTrim")).
               UnaryFunctions(DataValueType.String);
			sectionRegistrar.Method("BTrim", null, FormatInvariant(Resources.NetezzaFunctionDescription, "BTrim")).
			   BinaryOverloads(DataValueType.String,DataValueType.String,DataValueType.String);
            sectionRegistrar.Method("Chr", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Chr")).
                UnaryOverloads(DataValueType.String, DataValueType.NumericTypes);
            sectionRegistrar.Method("Initcap", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Initcap")).
                UnaryFunctions(DataValueType.String);
            // Instr accepts two, three or four arguments: two Strings, optionally followed by one
            // or two Ints, and always returns Int.
            sectionRegistrar.Method("Instr", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Instr")).
                Overload(DataValueType.Int, DataValueType.String, DataValueType.String).
                Overload(DataValueType.Int, DataValueType.String, DataValueType.String, DataValueType.Int).
                Overload(DataValueType.Int, DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.Int);
            // LPad and RPad each have a two-argument form (String, Int) and a three-argument form
            // that adds a String as the third argument.
            sectionRegistrar.Method("LPad", null, FormatInvariant(Resources.NetezzaFunctionDescription, "LPad")).
                Overload(DataValueType.String, DataValueType.String, DataValueType.Int).
                Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.String);
            sectionRegistrar.Method("RPad", null, FormatInvariant(Resources.NetezzaFunctionDescription, "RPad")).
                Overload(DataValueType.String, DataValueType.String, DataValueType.Int).
                Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.String);

            sectionRegistrar.Method("Repeat", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Repeat")).
              BinaryOverload(DataValueType.String, DataValueType.String, DataValueType.Int);
            sectionRegistrar.Method("Strpos", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Strpos")).
                   BinaryOverload(DataValueType.Int, DataValueType.String, DataValueType.String);
            // Substr is registered only in its three-argument form (String, Int, Int); a
            // two-argument call has no matching overload.
            sectionRegistrar.Method("Substr", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Substr")).
                Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.Int);
            sectionRegistrar.Method("Translate", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Translate")).
                Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String);
            sectionRegistrar.Method("Unicodes", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Unicodes")).
                Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.String);
            sectionRegistrar.Method("Unichr", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Unichar")).
               UnaryOverloads(DataValueType.String, DataValueType.NumericTypes);
           

            // Length returns Long, not Int, for a String argument.
            sectionRegistrar.Method("Length", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Length")).
                UnaryOverloads(DataValueType.Long, DataValueType.String);
            sectionRegistrar.Method("Lower", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Lower")).
                UnaryFunctions(DataValueType.String);
            sectionRegistrar.Method("Upper", null, FormatInvariant(Resources.NetezzaFunctionDescription, "Upper")).
                UnaryFunctions(DataValueType.String);
            // UnaryFunctions and Overload are chained on the same method, giving LTrim and RTrim
            // both a one-String form and a two-String form.
            sectionRegistrar.Method("LTrim", null, FormatInvariant(Resources.NetezzaFunctionDescription, "LTrim")).
                UnaryFunctions(DataValueType.String).
                Overload(DataValueType.String, DataValueType.String, DataValueType.String); 
            sectionRegistrar.Method("RTrim", null, FormatInvariant(Resources.NetezzaFunctionDescription, "RTrim")).
                UnaryFunctions(DataValueType.String).
                Overload(DataValueType.String, DataValueType.String, DataValueType.String);


            // Arithmetic operators come from a registrar helper over the numeric types. The modulo
            // operator % is added separately as a two-argument numeric function with the same
            // operator description.
            sectionRegistrar = registrar.Section(DataAdapterMethodSections.Operators, DataAdapterMethodCategory.Column);
			sectionRegistrar.ArithmeticOperators(DataValueType.NumericTypes, Resources.NetezzaOperatorDescription);
			sectionRegistrar.Method("%", null, Resources.NetezzaOperatorDescription).
				BinaryFunctions(DataValueType.NumericTypes);

            // TextFunctions is requested a second time, after the Operators section, so the le_dst
            // and dle_dst registrations go into the text section rather than among the operators.
            sectionRegistrar = registrar.Section(DataAdapterMethodSections.TextFunctions, DataAdapterMethodCategory.Column);
            // Both take two Strings and return Int.
            sectionRegistrar.Method("le_dst", null, FormatInvariant(Resources.NetezzaFunctionDescription, "le_dst")).
                BinaryOverload(DataValueType.Int, DataValueType.String, DataValueType.String);
            
            sectionRegistrar.Method("dle_dst", null, FormatInvariant(Resources.NetezzaFunctionDescription, "dle_dst")).
                BinaryOverload(DataValueType.Int, DataValueType.String, DataValueType.String);

            // Binning functions for numeric types are registered through the registrar's own
            // helper rather than one by one.
            sectionRegistrar = registrar.Section(DataAdapterMethodSections.BinningFunctions, DataAdapterMethodCategory.Column);
            sectionRegistrar.BinningFunctions(DataValueType.NumericTypes);

            // Build freezes everything registered above into the registry that the constructor
            // passes to the base class.
            return registrar.Build();
        }

        /// <summary>
        /// Uses InvariantCulture so the description template is formatted the same way regardless
        /// of the current thread culture; args supplies the function names, e.g. "Sum".
        /// </summary>
        private static string FormatInvariant(string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>
        /// Reads the embedded text resource one line at a time, one reserved word per line. It
        /// never throws: a missing resource or any exception is logged, and whatever was collected
        /// up to that point is returned.
        /// </summary>
        private static ICollection< string > LoadReservedWords()
        {
            Stream stream = null;
            var ret = new List<string>();
            try
            {
                // GetManifestResourceStream returns null when no resource with this exact name is
                // embedded in the assembly, which the next check handles.
                stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Elteno.Dxp.Data.Adapters.Netezza.ReservedWords.txt");
                if (stream != null)
                {
                    int count = 0;
                    // Disposing the StreamReader also closes the underlying stream, so the success
                    // path needs no separate Close.
                    using (var sr = new StreamReader(stream))
                    {
                        var line = sr.ReadLine();
                        while (line != null)
                        {
                            // count tracks the same number as ret.Count and is used only in the
                            // debug message below.
                            count++;
                            ret.Add(line);
                            line = sr.ReadLine();
                        }
                    }

                    // The IsDebugEnabled check skips building the formatted message when debug
                    // logging is turned off.
                    if (Logger.IsDebugEnabled)
                        Logger.DebugFormat("Read {0} reserved words for IBM Netezza", count);
                }
                else
                {
                    // Reached only when the resource is absent; the method still returns the empty
                    // list, so the grammar will have no keywords.
                    Logger.Error("Unable to find file 'ReservedWords.txt' containing IBM Netezza reserved words.");
                }
            }
            catch (Exception e)
            {
                // Closes the stream if the failure occurred before the using block had taken
                // ownership of it or while reading; ret keeps any lines already added.
                if (stream != null)
                    stream.Close();

                Logger.Error("Unable to access file 'ReservedWords.txt' containing IBM Netezza reserved words.", e);
            }
            // Returns a List that is exposed only as an ICollection; the method never returns
            // null.
            return ret;
        }
	}
}
