/*
 * Describes what the SQL Server adapter supports and hands each part to the
 * DataAdapterCapabilities base: the query syntax, the type mapping, the names of its split and
 * substring functions, a fixed set of support flags, and a registry of callable functions. The
 * registry is built by CreateMethodRegistry and passed to the base constructor, so it is rebuilt
 * for each new instance. The syntax override reads the static ReservedWords set, which is loaded
 * once from an embedded text resource. The static fields are initialized in the order they are
 * written, so Logger exists before LoadReservedWords runs and can log.
 */
namespace Elteno.Dxp.Data.Adapters.SqlServer
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using Elteno.Dxp.Data.Access;
    using Elteno.Dxp.Data.Access.Adapters;
    using Elteno.Dxp.Data.Access.Query;
    using Elteno.Dxp.Data.Adapters.SqlServer.Properties;

    /// <summary>
    /// Class for connection-specific SqlServer capabilities
    /// </summary>
    internal sealed class SqlServerCapabilities : DataAdapterCapabilities
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SqlServerCapabilities"/> class.
        /// </summary>
        public SqlServerCapabilities() : base(CreateMethodRegistry())
        {
        }

        /// <inheritdoc/>
        protected override NativeQueryLanguage GetNativeQueryLanguageCore()
        {
            // The mutable builder collects keywords and quote tokens, and the immutable copy is
            // made only after all of them are added.
            var queryLanguage = new MutableNativeQueryLanguage();

            // Adding every keyword in the set of reserved words will cause them all to be quoted
            // whenever they would occur as an identifier
            foreach (var reservedWord in ReservedWords)
            {
                // If the resource was missing or unreadable, ReservedWords is empty and this loop
                // adds no keywords, but the quote tokens below are still registered.
                queryLanguage.Keywords.Add(reservedWord);
            }

            // Square brackets and double quotes are both registered as identifier delimiters, so
            // either form is recognised as a quoted identifier.
            queryLanguage.IdentifierTokens.Add(new TokenSpecification('[', ']'));
            queryLanguage.IdentifierTokens.Add(new TokenSpecification('\"', '\"'));
            // Single quotes mark string literals, which keeps them apart from the double-quoted
            // identifiers registered just above.
            queryLanguage.StringLiteralTokens.Add(new TokenSpecification('\'', '\''));
            // AsImmutable is called after every Add, so nothing added to queryLanguage after this
            // point would reach the returned language.
            return queryLanguage.AsImmutable();
        }

        /// <inheritdoc/>
        protected override DataTypeMapping GetDataTypeMappingCore()
        {
            // Each data value type maps to a collection of SQL Server type names, and one of those
            // names is picked as the default.
            Dictionary<DataValueType, ExternalTypeInfoCollection> dic = new Dictionary<DataValueType, ExternalTypeInfoCollection>();
            // The source table lives on the connection class, so the capabilities and the
            // connection work from the same type names.
            foreach (KeyValuePair<DataValueType, string[]> pair in SqlServerAdapterConnection.TypeMappings)
            {
                // Each name string becomes one ExternalTypeInfo, and the order of the source array
                // is kept.
                var xternalTypeInfos = pair.Value.Select(name => new ExternalTypeInfo(name)).ToList();
                // The first name is the default, so each entry needs at least one name or indexing
                // [0] throws; Dictionary.Add throws if the same DataValueType appears twice. For a
                // key with the names [a, b], the collection holds both and a is the default.
                dic.Add(pair.Key, new ExternalTypeInfoCollection(xternalTypeInfos.AsReadOnly(), xternalTypeInfos[0]));
            }
            return new DataTypeMapping(dic);
        }

        /// <inheritdoc/>
        protected override SqlQueryCapabilities GetSqlQueryCapabilitiesCore()
        {
            // These two names must match the "Split" and "Substring" methods registered in the
            // text section of CreateMethodRegistry; renaming one side without the other breaks the
            // link.
            return new MutableSqlQueryCapabilities()
            {
                SplitMethodName = "Split",
                SubstringMethodName = "Substring",
            }.AsImmutable();
        }

        /// <inheritdoc/>
        protected override bool? GetSupportsCalculatedColumnsCore()
        {
            // The return type is nullable, but this adapter gives a definite true for this
            // capability and for the four below.
            return true;
        }

        /// <inheritdoc/>
        protected override bool? GetSupportsCustomQueriesCore()
        {
            return true;
        }

        /// <inheritdoc />
        protected override bool? GetSupportsCustomQueryValidationCore()
        {
            return true;
        }

        /// <inheritdoc/>
        protected override bool? GetSupportsIterativeSchemaLoadingCore()
        {
            return true;
        }

        /// <inheritdoc />
        protected override bool? HasCustomQueryTrackerCore()
        {
            return true;
        }

        #region Methods

        /// <summary>
        /// Formats the string using the invariant culture.
        /// </summary>
        /// <param name="format">The format string.</param>
        /// <param name="args">The arguments.</param>
        /// <returns>The formatted string.</returns>
        private static string FormatInvariant(string format, params object[] args)
        {
            // Uses the invariant culture so the text does not change with the current thread
            // culture; callers pass the SQL function name as the single argument for the resource
            // template.
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>
        /// Returns a collection of all reserved words in Microsoft SQL Server
        /// </summary>
        /// <returns>The reserved words.</returns>
        private static ICollection<string> LoadReservedWords()
        {
            // The stream is declared outside the try so the catch block can still reach it and
            // close it after a failure.
            Stream stream = null;
            // The list is created before the try, so the method always returns a list, even if the
            // resource is missing or reading fails.
            List<string> reservedWords = new List<string>();
            try
            {
                // The resource name must match the embedded name exactly, namespace prefix
                // included; GetManifestResourceStream returns null rather than throwing when no
                // resource has that name.
                stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Elteno.Dxp.Data.Adapters.SqlServer.ReservedWords.txt");
                if (stream != null)
                {
                    int count = 0;
                    // Disposing the StreamReader also closes the stream underneath, so the success
                    // path needs no explicit stream.Close.
                    using (StreamReader streamReader = new StreamReader(stream))
                    {
                        string reservedWord;
                        // Each line is added exactly as read, with no trimming and no skipping, so
                        // a file of three lines gives count 3 and three entries.
                        while ((reservedWord = streamReader.ReadLine()) != null)
                        {
                            count++;
                            reservedWords.Add(reservedWord);
                        }
                    }

                    // The check skips building the debug message when debug logging is turned off.
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat("Read {0} reserved words for SQL Server", count);
                    }
                }
                else
                {
                    // A missing resource is logged but not thrown, so construction continues with
                    // an empty set of reserved words.
                    Logger.Error("Unable to find file 'ReservedWords.txt' containing SQL Server reserved words.");
                }
            }
            catch (Exception exception)
            {
                // The stream is closed here only on failure; on success the using block has
                // already closed it.
                if (stream != null)
                {
                    stream.Close();
                }

                // The exception is swallowed after logging, and any words read before the failure
                // stay in the list that is returned.
                Logger.Error("Unable to access file 'ReservedWords.txt' containing SQL Server reserved words.", exception);
            }

            return reservedWords;
        }

        /// <summary>
        /// Creates the method registry.
        /// </summary>
        /// <returns>The method registry.</returns>
        private static DataAdapterMethodRegistry CreateMethodRegistry()
        {
            // Sections are opened on this registrar one after another, and Build at the end
            // creates the registry from everything registered so far.
            DataAdapterMethodRegistrar registrar = new DataAdapterMethodRegistrar();

            // Statistical
            DataAdapterMethodRegistrar.SectionRegistrar statistics = registrar.Section(
                DataAdapterMethodSections.StatisticalFunctions, DataAdapterMethodCategory.Aggregation);

            // The Aggregation section entries pass a trailing true flag, except UniqueCount, which
            // leaves it out.
            statistics.Method("Sum", null, FormatInvariant(Resources.SQLServerFunctionDescription, "Sum"), true).
                Overload(DataValueType.Long, DataValueType.Long).
                Overload(DataValueType.Decimal, DataValueType.Decimal).
                Overload(DataValueType.Double, DataValueType.Double).
                Overload(DataValueType.Double, DataValueType.Float);

            // Avg uses the same four type pairings as Sum, including the one that lists Double
            // with Float.
            statistics.Method("Avg", null, FormatInvariant(Resources.SQLServerFunctionDescription, "Avg"), true).
                Overload(DataValueType.Long, DataValueType.Long).
                Overload(DataValueType.Decimal, DataValueType.Decimal).
                Overload(DataValueType.Double, DataValueType.Double).
                Overload(DataValueType.Double, DataValueType.Float);

            // Min and Max accept every data value type except Bool and Binary; the filtered array
            // is shared by both registrations.
            DataValueType[] minMaxTypes = DataValueType.AllTypes.
                Where(t => t != DataValueType.Bool && t != DataValueType.Binary).
                ToArray();
            statistics.Method("Min", null, FormatInvariant(Resources.SQLServerFunctionDescription, "Min"), true).
                UnaryFunctions(minMaxTypes);
            statistics.Method("Max", null, FormatInvariant(Resources.SQLServerFunctionDescription, "Max"), true).
                UnaryFunctions(minMaxTypes);

            // Besides one overload per type, Count gets an overload listing only Int, the form
            // that takes no column argument.
            statistics.Method("Count", null, FormatInvariant(Resources.SQLServerFunctionDescription, "Count"), true).
                UnaryOverloads(DataValueType.Int, DataValueType.AllTypes).
                Overload(DataValueType.Int);

            // The description is formatted with "Count(DISTINCT)" instead of the method's own
            // name, so the text shown names the SQL form.
            statistics.Method("UniqueCount", null, FormatInvariant(Resources.SQLServerFunctionDescription, "Count(DISTINCT)")).
                UnaryOverloads(DataValueType.Int, DataValueType.AllTypes);

            // Count_Big mirrors Count but lists Long where Count lists Int, both for each type and
            // for the overload with no column.
            statistics.Method("Count_Big", null, FormatInvariant(Resources.SQLServerFunctionDescription, "Count_Big"), true).
                UnaryOverloads(DataValueType.Long, DataValueType.AllTypes).
                Overload(DataValueType.Long);

            // The four variance and deviation methods are all registered with Double against
            // NumericTypes.
            statistics.Method("Stdev", null, FormatInvariant(Resources.SQLServerFunctionDescription, "Stdev"), true).
                UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            statistics.Method("StdevP", null, FormatInvariant(Resources.SQLServerFunctionDescription, "StdevP"), true).
                UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            statistics.Method("Var", null, FormatInvariant(Resources.SQLServerFunctionDescription, "Var"), true).
                UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            statistics.Method("VarP", null, FormatInvariant(Resources.SQLServerFunctionDescription, "VarP"), true).
                UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            // Math
            DataAdapterMethodRegistrar.SectionRegistrar math = registrar.Section(
                DataAdapterMethodSections.MathFunctions, DataAdapterMethodCategory.Column);

            // Abs, Ceiling and Floor use UnaryFunctions over NumericTypes, while the trigonometric
            // and logarithmic methods use UnaryOverloads with Double.
            math.Method("Abs", null, FormatInvariant(Resources.SQLServerFunctionDescription, "Abs")).
                UnaryFunctions(DataValueType.NumericTypes);

            math.Method("ASin", null, FormatInvariant(Resources.SQLServerFunctionDescription, "ASin")).
                UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            math.Method("ACos", null, FormatInvariant(Resources.SQLServerFunctionDescription, "ACos")).
                UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            math.Method("ATan", null, FormatInvariant(Resources.SQLServerFunctionDescription, "ATan")).
                UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            // Atn2 and Power take two numeric arguments, each drawn from NumericTypes, and
            // register Double with them.
            math.Method("Atn2", null, FormatInvariant(Resources.SQLServerFunctionDescription, "Atn2")).
                BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);

            math.Method("Ceiling", null, FormatInvariant(Resources.SQLServerFunctionDescription, "Ceiling")).
            UnaryFunctions(DataValueType.NumericTypes);

            math.Method("Cos", null, FormatInvariant(Resources.SQLServerFunctionDescription, "Cos")).
                UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            math.Method("Sin", null, FormatInvariant(Resources.SQLServerFunctionDescription, "Sin")).
                UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            math.Method("Tan", null, FormatInvariant(Resources.SQLServerFunctionDescription, "Tan")).
                UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            math.Method("Cot", null, FormatInvariant(Resources.SQLServerFunctionDescription, "Cot")).
                UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            math.Method("Exp", null, FormatInvariant(Resources.SQLServerFunctionDescription, "Exp")).
                UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            math.Method("Floor", null, FormatInvariant(Resources.SQLServerFunctionDescription, "Floor")).
                UnaryFunctions(DataValueType.NumericTypes);

            math.Method("Log", null, FormatInvariant(Resources.SQLServerFunctionDescription, "Log")).
                UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            math.Method("Log10", null, FormatInvariant(Resources.SQLServerFunctionDescription, "Log10")).
                UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            math.Method("Power", null, FormatInvariant(Resources.SQLServerFunctionDescription, "Power")).
                BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);

            math.Method("Sqrt", null, FormatInvariant(Resources.SQLServerFunctionDescription, "Sqrt")).
                UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            math.Method("Square", null, FormatInvariant(Resources.SQLServerFunctionDescription, "Square")).
                UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            // Conversion
            DataAdapterMethodRegistrar.SectionRegistrar conversion = registrar.Section(
                DataAdapterMethodSections.ConversionFunctions, DataAdapterMethodCategory.Column);

            // SN takes its description straight from its own resource rather than from the shared
            // formatted template, and is registered with BinaryFunctions over every type.
            conversion.Method("SN", null, Resources.SQLServerSNFunctionDescription).
                BinaryFunctions(DataValueType.AllTypes);

            // Date and time
            DataAdapterMethodRegistrar.SectionRegistrar dateAndTime = registrar.Section(
                DataAdapterMethodSections.DateAndTimeFunctions, DataAdapterMethodCategory.Column);

            // All date and time methods share one unformatted description resource and register
            // Int against TimeTypes.
            dateAndTime.Method("Year", null, Resources.SQLServerTimeFunctionDescription).
                UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

            dateAndTime.Method("Quarter", null, Resources.SQLServerTimeFunctionDescription).
                UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

            dateAndTime.Method("Month", null, Resources.SQLServerTimeFunctionDescription).
                UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

            dateAndTime.Method("Week", null, Resources.SQLServerTimeFunctionDescription).
                UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

            dateAndTime.Method("Day", null, Resources.SQLServerTimeFunctionDescription).
                UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

            dateAndTime.Method("DayOfMonth", null, Resources.SQLServerTimeFunctionDescription).
                UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

            dateAndTime.Method("DayOfYear", null, Resources.SQLServerTimeFunctionDescription).
                UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

            dateAndTime.Method("DayOfWeek", null, Resources.SQLServerTimeFunctionDescription).
                UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

            dateAndTime.Method("Hour", null, Resources.SQLServerTimeFunctionDescription).
                UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

            dateAndTime.Method("Minute", null, Resources.SQLServerTimeFunctionDescription).
                UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

            dateAndTime.Method("Second", null, Resources.SQLServerTimeFunctionDescription).
                UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

            dateAndTime.Method("Millisecond", null, Resources.SQLServerTimeFunctionDescription).
                UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

            // Text
            DataAdapterMethodRegistrar.SectionRegistrar text = registrar.Section(
                DataAdapterMethodSections.TextFunctions, DataAdapterMethodCategory.Column);

            // Len registers Long against String, while the other single-string methods use
            // UnaryFunctions over String.
            text.Method("Len", null, FormatInvariant(Resources.SQLServerFunctionDescription, "Len")).
                UnaryOverloads(DataValueType.Long, DataValueType.String);

            text.Method("Lower", null, FormatInvariant(Resources.SQLServerFunctionDescription, "Lower")).
                UnaryFunctions(DataValueType.String);

            text.Method("Upper", null, FormatInvariant(Resources.SQLServerFunctionDescription, "Upper")).
                UnaryFunctions(DataValueType.String);

            text.Method("LTrim", null, FormatInvariant(Resources.SQLServerFunctionDescription, "LTrim")).
                UnaryFunctions(DataValueType.String);
            
            text.Method("RTrim", null, FormatInvariant(Resources.SQLServerFunctionDescription, "RTrim")).
                UnaryFunctions(DataValueType.String);

            text.Method("Soundex", null, FormatInvariant(Resources.SQLServerFunctionDescription, "Soundex")).
                UnaryFunctions(DataValueType.String);

            text.Method("Reverse", null, FormatInvariant(Resources.SQLServerFunctionDescription, "Reverse")).
                UnaryFunctions(DataValueType.String);

            // This name is the SplitMethodName returned by GetSqlQueryCapabilitiesCore, so the two
            // must stay in step.
            text.Method("Split", null, Resources.SQLServerSplitFunctionDescription).
                Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.Int);

            // This name is the SubstringMethodName returned by GetSqlQueryCapabilitiesCore; its
            // overload lists String, String, Long, Long.
            text.Method("Substring", null, FormatInvariant(Resources.SQLServerFunctionDescription, "Substring")).
                Overload(DataValueType.String, DataValueType.String, DataValueType.Long, DataValueType.Long);

            // CharIndex has three forms: two string arguments, the same with an Int, and a form
            // using Long in both the result and last position.
            text.Method("CharIndex", null, FormatInvariant(Resources.SQLServerFunctionDescription, "CharIndex")).
                Overload(DataValueType.Int, DataValueType.String, DataValueType.String).
                Overload(DataValueType.Int, DataValueType.String, DataValueType.String, DataValueType.Int).
                Overload(DataValueType.Long, DataValueType.String, DataValueType.String, DataValueType.Long);

            // Operators
            DataAdapterMethodRegistrar.SectionRegistrar operators = registrar.Section(
                DataAdapterMethodSections.Operators, DataAdapterMethodCategory.Column);

            // The standard arithmetic operators are registered over NumericTypes in one call, all
            // sharing the operator description.
            operators.ArithmeticOperators(DataValueType.NumericTypes, Resources.SQLServerOperatorDescription);

            // Modulus handled as method to have access to two parameters
            operators.Method("%", null, Resources.SQLServerOperatorDescription).
                BinaryFunctions(DataValueType.NumericTypes);
            // The registry built here goes to the base constructor, so anything registered after
            // this point would not take effect.
            return registrar.Build();
        }

        #endregion

        #region Fields

        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(SqlServerCapabilities));

        /// <summary>
        /// The reserved words.
        /// </summary>
        private static readonly ICollection<string> ReservedWords = LoadReservedWords();
        #endregion
    }
}
