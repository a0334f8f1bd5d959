/*
 * Describes to the data access framework what the Hortonworks adapter can do. It supplies a query
 * language whose keywords come from an embedded reserved-words resource, fixed yes/no answers to
 * feature questions, a type mapping built from HortonworksAdapterConnection.TypeMappings, and a
 * registry of functions and operators grouped into sections. The reserved words are read once,
 * when the type is first initialized, and held in a static field. The method registry is built
 * inside the constructor's base call, so each new instance builds its own. Each call to the
 * language and mapping overrides builds new objects from that shared data.
 */
namespace Elteno.Dxp.Data.Adapters.Hortonworks
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    using log4net;

    using Elteno.Dxp.Data.Access;
    using Elteno.Dxp.Data.Access.Adapters;
    using Elteno.Dxp.Data.Access.Query;
    using Elteno.Dxp.Data.Adapters.Internals.Common;
    using Elteno.Dxp.Data.Adapters.Hortonworks.Properties;

    /// <summary>
    /// Contains the capabilities available for the Hortonworks adapter.
    /// </summary>
    internal sealed class HortonworksCapabilities : DataAdapterCapabilities
    {
        /// <summary>
        /// Shared logger, used by LoadReservedWords to report how many words were read or why none
        /// could be read.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(HortonworksCapabilities));

        /// <summary>
        /// Must stay below Logger, because static initializers run in textual order and
        /// LoadReservedWords logs through Logger. LoadReservedWords returns an empty list rather
        /// than null on a missing or unreadable resource, so this collection can be empty but is
        /// never null.
        /// </summary>
        private static readonly ICollection<string> ReservedWords = LoadReservedWords();

        /// <summary> Initializes a new instance of the <see cref="HortonworksCapabilities"/> class. </summary>
        public HortonworksCapabilities()
            : base(CreateMethodRegistry())
        {
        }

        /// <summary>Returns native query language.</summary>
        /// <returns>native query language.</returns>
        protected override NativeQueryLanguage GetNativeQueryLanguageCore()
        {
            // A mutable builder is filled first and frozen at the end, so the returned language
            // cannot be changed by callers.
            var language = new MutableNativeQueryLanguage();
            // Every reserved word becomes a keyword of the native language. With an empty
            // reserved-word list, the language has no keywords but still gets its token rules.
            foreach (var word in ReservedWords)
            {
                language.Keywords.Add(word);
            }

            // Identifiers are quoted with square brackets, so a column with a space is written as
            // [order date].
            language.IdentifierTokens.Add(new TokenSpecification('[', ']'));
            // String literals are delimited by single quotes on both sides.
            language.StringLiteralTokens.Add(new TokenSpecification('\'', '\''));
            // Freezes the builder into the language object handed back to the framework.
            return language.AsImmutable();
        }

        /// <summary>Returns supports custom queries.</summary>
        /// <returns>supports custom queries.</returns>
        protected override bool? GetSupportsCustomQueriesCore()
        {
            // Custom queries are allowed, and the nullable result is always a definite answer
            // here, never null.
            return true;
        }

        /// <summary>Returns supports custom query validation.</summary>
        /// <returns>supports custom query validation.</returns>
        protected override bool? GetSupportsCustomQueryValidationCore()
        {
            // Custom queries may also be validated before they run.
            return true;
        }

        /// <summary>Returns supports calculated columns.</summary>
        /// <returns>supports calculated columns.</returns>
        protected override bool? GetSupportsCalculatedColumnsCore()
        {
            // Calculated columns are supported, but see the next override for aggregations inside
            // them.
            return true;
        }

        /// <summary>Returns supports aggregations in calculated columns.</summary>
        /// <returns>supports aggregations in calculated columns.</returns>
        protected override bool? GetSupportsAggregationsInCalculatedColumnsCore()
        {
            // Calculated columns may not contain aggregations, even though the aggregation
            // functions are registered in CreateMethodRegistry.
            return false;
        }

        /// <summary>Returns supports iterative schema loading.</summary>
        /// <returns>supports iterative schema loading.</returns>
        protected override bool? GetSupportsIterativeSchemaLoadingCore()
        {
            // Schema may be loaded step by step rather than all at once.
            return true;
        }

        /// <summary>Returns data type mapping.</summary>
        /// <returns>data type mapping.</returns>
        protected override DataTypeMapping GetDataTypeMappingCore()
        {
            // Maps each framework value type to the external type names it corresponds to, one
            // entry per TypeMappings entry.
            var typeMap =
                new Dictionary<DataValueType, ExternalTypeInfoCollection>();
            // Each entry's value is a sequence of external type names for the entry's key type.
            foreach (var entry in HortonworksAdapterConnection.TypeMappings)
            {
                // Each name is wrapped as an ExternalTypeInfo, keeping the order in which
                // TypeMappings lists them.
                var externalTypes =
                    entry.Value.Select(name => new ExternalTypeInfo(name)).ToList();
                // Dictionary.Add throws if the same key appears twice. The first name in each list
                // becomes the collection's second argument, so every entry needs at least one
                // name, or indexing element zero throws.
                typeMap.Add(
                    entry.Key,
                    new ExternalTypeInfoCollection(
                        externalTypes.AsReadOnly(),
                        externalTypes[0]));
            }

            // The finished dictionary becomes the adapter's data type mapping.
            return new DataTypeMapping(typeMap);
        }

        /// <summary>Returns has custom query tracker.</summary>
        /// <returns>has custom query tracker.</returns>
        protected override bool? HasCustomQueryTrackerCore()
        {
            return true;
        }

        /// <summary>Creates method registry.</summary>
        /// <returns>method registry.</returns>
        private static DataAdapterMethodRegistry CreateMethodRegistry()
        {
            // Collects sections and methods as they are declared and turns them into the registry
            // in the final Build call. Each Section call groups the Method calls made on it under
            // one section and category.
            var registrar = new DataAdapterMethodRegistrar();

            // Statistical functions    
            var allExceptBinaryTypes = DataValueType.AllTypes.Where(t => t != DataValueType.Bool && t != DataValueType.Binary).ToArray();
            // Keeps Bool but drops Binary. The set above drops both Bool and Binary, and it is the
            // one used for Min, Max and Length.
            var allExceptBinary = DataValueType.AllTypes.Where(t => t != DataValueType.Binary).ToArray();
            // Numeric types without Decimal, used for the math functions that do not accept
            // Decimal inputs.
            var notDecimal = DataValueType.NumericTypes.Where(t => t != DataValueType.Decimal).ToArray();
            // Statistical functions go into the Aggregation category, while every later section
            // uses the Column category.
            var stats = registrar.Section(DataAdapterMethodSections.StatisticalFunctions, DataAdapterMethodCategory.Aggregation);

            // Each description is the shared resource template formatted with the function's name.
            // Only Sum, Avg, Min, Max and Count pass true as the fourth argument. In
            // UnaryOverloads the first type is the result, so Sum takes any numeric input and
            // yields Double.
            stats.Method("Sum", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Sum"), true)
                 .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            stats.Method("Avg", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Avg"), true)
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            // UnaryFunctions is given only the input types, with no separate result type. Min and
            // Max cover every type except Bool and Binary.
            stats.Method("Min", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Min"), true)
                .UnaryFunctions(allExceptBinaryTypes);
            stats.Method("Max", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Max"), true)
                .UnaryFunctions(allExceptBinaryTypes);
            
            // Count takes one argument of any type but Binary and returns Long. The extra Overload
            // with only a result type is a form with no arguments, the same pattern Pi and E use
            // below.
            stats.Method("Count", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Count"), true)
                 .UnaryOverloads(DataValueType.Long, allExceptBinary)
                 .Overload(DataValueType.Long);
            // The description is formatted with "Count(DISTINCT)" rather than the method's name,
            // and unlike Count there is no form without arguments.
            stats.Method("UniqueCount", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Count(DISTINCT)"))
                 .UnaryOverloads(DataValueType.Long, allExceptBinary);

            // Variance and its population and sample forms all take one numeric argument and
            // return Double.
            stats.Method("Variance", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Variance")).UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            stats.Method("Var_Pop", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Var_Pop")).UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            stats.Method("Var_Samp", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Var_Samp")).UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            // The population and sample standard deviations follow the same one-argument
            // numeric-to-Double pattern.
            stats.Method("StdDev_Pop", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "StdDev_Pop")).UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            stats.Method("StdDev_Samp", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "StdDev_Samp")).UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            // Covariances take two numeric arguments, drawn from the full numeric list for each
            // position, and return Double.
            stats.Method("Covar_pop", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Covar_pop")).BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);
            stats.Method("Covar_samp", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Covar_samp")).BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);

            // Correlation uses the same two-numeric-argument shape as the covariances.
            stats.Method("Corr", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Corr")).BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes, DataValueType.NumericTypes);

            // Only two explicit forms are registered: an Int or Long first argument with a Double
            // second argument, both returning Double.
            stats.Method("Percentile", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Percentile")).BinaryOverload(DataValueType.Double, DataValueType.Int, DataValueType.Double).BinaryOverload(DataValueType.Double, DataValueType.Long, DataValueType.Double);

            // Math Functions  
            var maths = registrar.Section(DataAdapterMethodSections.MathFunctions, DataAdapterMethodCategory.Column);
            // Abs accepts every numeric type, including Decimal, unlike most math functions below.
            maths.Method("Abs", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Abs"))
                 .UnaryFunctions(DataValueType.NumericTypes);

            // The inverse trigonometric functions take one non-Decimal numeric argument and return
            // Double.
            maths.Method("ASin", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "ASin"))
                 .UnaryOverloads(DataValueType.Double, notDecimal);
            maths.Method("ACos", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "ACos"))
                 .UnaryOverloads(DataValueType.Double, notDecimal);
            maths.Method("ATan", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "ATan"))
                 .UnaryOverloads(DataValueType.Double, notDecimal);

            // Ceil and Ceiling are registered alike, returning Long from a non-Decimal input.
            maths.Method("Ceil", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Ceil"))
                 .UnaryOverloads(DataValueType.Long, notDecimal);
            maths.Method("Ceiling", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Ceiling"))
                 .UnaryOverloads(DataValueType.Long, notDecimal);

            // Cos, Sin and Tan return Double from one non-Decimal argument.
            maths.Method("Cos", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Cos"))
                 .UnaryOverloads(DataValueType.Double, notDecimal);
            maths.Method("Sin", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Sin"))
                 .UnaryOverloads(DataValueType.Double, notDecimal);
            maths.Method("Tan", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Tan"))
                 .UnaryOverloads(DataValueType.Double, notDecimal);

            // Exp takes the non-Decimal list, while Floor below accepts every numeric type,
            // Decimal included, and returns Long.
            maths.Method("Exp", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Exp"))
                 .UnaryOverloads(DataValueType.Double, notDecimal);
            maths.Method("Floor", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Floor"))
                 .UnaryOverloads(DataValueType.Long, DataValueType.NumericTypes);

            // Log is the only logarithm with two arguments, both from the non-Decimal list. Log10,
            // Log2 and Ln take one.
            maths.Method("Log", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Log"))
                 .BinaryOverloads(DataValueType.Double, notDecimal, notDecimal);
            maths.Method("Log10", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Log10"))
                 .UnaryOverloads(DataValueType.Double, notDecimal);
            maths.Method("Log2", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Log2"))
                 .UnaryOverloads(DataValueType.Double, notDecimal);
            maths.Method("Ln", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Ln"))
                 .UnaryOverloads(DataValueType.Double, notDecimal);

            // Pow and Power are registered identically, with two non-Decimal arguments returning
            // Double.
            maths.Method("Pow", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Pow"))
                 .BinaryOverloads(DataValueType.Double, notDecimal, notDecimal);
            maths.Method("Power", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Power"))
                 .BinaryOverloads(DataValueType.Double, notDecimal, notDecimal);

            // Sqrt follows the one-argument non-Decimal-to-Double pattern.
            maths.Method("Sqrt", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Sqrt"))
                 .UnaryOverloads(DataValueType.Double, notDecimal);   

            // Degrees and Radians follow the same one-argument non-Decimal-to-Double pattern.
            maths.Method("Degrees", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Degrees"))
                 .UnaryOverloads(DataValueType.Double, notDecimal);   
            maths.Method("Radians", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Radians"))
                 .UnaryOverloads(DataValueType.Double, notDecimal);      

            // Pi and E take no arguments; the single type given is the Double result.
            maths.Method("Pi", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Pi"))
                 .Overload(DataValueType.Double);   
            maths.Method("E", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "E"))
                 .Overload(DataValueType.Double);   

            // Sign is the one function here whose result type is Float.
            maths.Method("Sign", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Sign"))
                 .UnaryOverloads(DataValueType.Float, notDecimal);        
            // Positive and Negative accept every numeric type through UnaryFunctions.
            maths.Method("Positive", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Positive"))
                 .UnaryFunctions(DataValueType.NumericTypes);
            maths.Method("Negative", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Negative"))
                 .UnaryFunctions(DataValueType.NumericTypes);

            // Pmod is registered through BinaryFunctions for Int and Double.
            maths.Method("Pmod", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Pmod"))
                 .BinaryFunctions(DataValueType.Int, DataValueType.Double);

            // Rand has two forms: no argument, or one Int argument, both returning Double.
            maths.Method("Rand", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Rand"))
                 .Overload(DataValueType.Double).UnaryOverloads(DataValueType.Double, DataValueType.Int);

            // Round with a Double and an Int returns Double, while Round with only a Double
            // returns Long.
            maths.Method("Round", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Round"))
                 .BinaryOverload(DataValueType.Double, DataValueType.Double, DataValueType.Int)
                 .UnaryOverload(DataValueType.Long, DataValueType.Double);

            // Bin turns a Long into a String.
            maths.Method("Bin", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Bin"))
                 .UnaryOverload(DataValueType.String, DataValueType.Long);

            // Conversion Functions
            var conv = registrar.Section(DataAdapterMethodSections.ConversionFunctions, DataAdapterMethodCategory.Column);
            // The only function here whose description uses the SN-specific resource template
            // rather than the shared one. It is registered as a binary function over all types.
            conv.Method("SN", null, Strings.FormatInvariant(Resources.HortonworksSNFunctionDescription, "SN"))
                .BinaryFunctions(DataValueType.AllTypes);

            // Text functions
            var text = registrar.Section(DataAdapterMethodSections.TextFunctions, DataAdapterMethodCategory.Column);
            // Concat accepts two arguments of any type and always returns String.
            text.Method("Concat", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Concat"))
                .BinaryOverloads(DataValueType.String, DataValueType.AllTypes, DataValueType.AllTypes);
            // Instr returns Int from String arguments.
            text.Method("Instr", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Instr"))
                .BinaryOverloads(DataValueType.Int, DataValueType.String);
            // Length accepts any type except Bool and Binary, not only strings, and returns Int.
            text.Method("Length", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Length"))
                .UnaryOverloads(DataValueType.Int, allExceptBinaryTypes);
            text.Method("Lower", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Lower"))
                .UnaryFunctions(DataValueType.String);
            // LPad and RPad take a string, an Int length and a padding string, and return String.
            text.Method("LPad", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "LPad"))
                .Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.String);
            text.Method("RPad", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "RPad"))
                .Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.String);
            text.Method("RTrim", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "RTrim"))
                .UnaryFunctions(DataValueType.String);
            text.Method("Trim", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Trim"))
                .UnaryFunctions(DataValueType.String);
            text.Method("LTrim", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "LTrim"))
                .UnaryFunctions(DataValueType.String);
            text.Method("Upper", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Upper"))
                .UnaryFunctions(DataValueType.String);      
            // Locate takes two strings, optionally followed by an Int, and returns Int.
            text.Method("Locate", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Locate"))
                .Overload(DataValueType.Int, DataValueType.String, DataValueType.String)
                .Overload(DataValueType.Int, DataValueType.String, DataValueType.String, DataValueType.Int);    
            // Repeat takes a string and an Int count and returns String.
            text.Method("Repeat", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Repeat"))
                .Overload(DataValueType.String, DataValueType.String, DataValueType.Int);
            // Space builds a String from one Int argument.
            text.Method("Space", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Space"))
                .UnaryOverloads(DataValueType.String, DataValueType.Int);        
            // Regexp_Replace takes three strings and returns String.
            text.Method("Regexp_Replace", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Regexp_Replace"))
                .Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String);
            // SubStr and SubString each take a string and an Int, with an optional second Int, and
            // return String.
            text.Method("SubStr", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "SubStr"))
                .Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.Int)
                .Overload(DataValueType.String, DataValueType.String, DataValueType.Int);
            text.Method("SubString", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "SubString"))
                .Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.Int)     
                .Overload(DataValueType.String, DataValueType.String, DataValueType.Int); 
            text.Method("Reverse", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Reverse"))
                .UnaryFunctions(DataValueType.String);
            // Format_Number takes a Double or an Int first and an Int second, and returns String.
            text.Method("Format_Number", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Format_Number"))
                .Overload(DataValueType.String, DataValueType.Double, DataValueType.Int)
                .Overload(DataValueType.String, DataValueType.Int, DataValueType.Int);

            // Date and Time functions
            var datetime = registrar.Section(DataAdapterMethodSections.DateAndTimeFunctions, DataAdapterMethodCategory.Column);
            // Each date part function accepts any time type or a String and returns Int. The same
            // pattern repeats for Quarter through Second.
            datetime.Method("Year", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Year"))
                    .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes)
                    .UnaryOverload(DataValueType.Int, DataValueType.String);       
            datetime.Method("Quarter", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Quarter"))
                    .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes)
                    .UnaryOverload(DataValueType.Int, DataValueType.String);

            datetime.Method("Month", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Month"))
                    .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes)
                    .UnaryOverload(DataValueType.Int, DataValueType.String);
            datetime.Method("WeekOfYear", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "WeekOfYear"))
                    .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes)
                    .UnaryOverload(DataValueType.Int, DataValueType.String);
            datetime.Method("Week", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Week"))
                    .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes)
                    .UnaryOverload(DataValueType.Int, DataValueType.String);

            datetime.Method("DayOfMonth", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "DayOfMonth"))
                    .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes)
                    .UnaryOverload(DataValueType.Int, DataValueType.String);
            datetime.Method("Day", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Day"))
                    .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes)
                    .UnaryOverload(DataValueType.Int, DataValueType.String);

            datetime.Method("Hour", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Hour"))
                    .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes)
                    .UnaryOverload(DataValueType.Int, DataValueType.String);
            datetime.Method("Minute", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Minute"))
                    .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes)
                    .UnaryOverload(DataValueType.Int, DataValueType.String);
            datetime.Method("Second", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Second"))
                    .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes)
                    .UnaryOverload(DataValueType.Int, DataValueType.String);

            // DateDiff covers pairs of time types, plus explicit forms mixing DateTime and String
            // on either side, all returning Int.
            datetime.Method("DateDiff", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "DateDiff"))
                    .BinaryOverloads(DataValueType.Int, DataValueType.TimeTypes)
                    .BinaryOverload(DataValueType.Int, DataValueType.DateTime, DataValueType.DateTime)
                    .BinaryOverload(DataValueType.Int, DataValueType.String, DataValueType.DateTime)
                    .BinaryOverload(DataValueType.Int, DataValueType.DateTime, DataValueType.String)
                    .BinaryOverload(DataValueType.Int, DataValueType.String, DataValueType.String);
            // Date_Add takes a DateTime, a Date or a String plus an Int, and returns a String
            // rather than a date type.
            datetime.Method("Date_Add", null, Strings.FormatInvariant(Resources.HortonworksFunctionDescription, "Date_Add"))
                    .BinaryOverload(DataValueType.String, DataValueType.DateTime, DataValueType.Int)
                    .BinaryOverload(DataValueType.String, DataValueType.Date, DataValueType.Int)
                    .BinaryOverload(DataValueType.String, DataValueType.String, DataValueType.Int);

            // Register operators
            var operators = registrar.Section(DataAdapterMethodSections.Operators, DataAdapterMethodCategory.Column);
            // The operators section uses the Column category. The modulo operator is registered as
            // binary across every numeric type.
            operators.Method("%").BinaryFunctions(DataValueType.NumericTypes);
            // Division is declared explicitly to return Double for Int or Long operands.
            operators.Method("/").BinaryOverload(DataValueType.Double, DataValueType.Int).BinaryOverload(DataValueType.Double, DataValueType.Long);
            // The general arithmetic operators for numeric types are added after the explicit
            // modulo and division entries.
            operators.ArithmeticOperators(DataValueType.NumericTypes);

            // Turns everything declared above into the registry passed to the base constructor.
            return registrar.Build();
        }

        /// <summary>
        /// Gets the reserved words for Hortonworks.
        /// </summary>
        /// <returns>a list of reserved words.</returns>
        private static ICollection<string> LoadReservedWords()
        {
            // Declared outside the try so that the catch block can close the stream if reading
            // fails.
            Stream file = null;
            List<string> reservedWords = new List<string>();
            try
            {
                // The resource name must match the assembly's embedded resource name exactly.
                // GetManifestResourceStream returns null when no resource has that name.
                file = Assembly.GetExecutingAssembly().GetManifestResourceStream("Elteno.Dxp.Data.Adapters.Hortonworks.ReservedWords.txt");
                if (file != null)
                {
                    // Counts lines for the debug message, so it always equals the number of
                    // entries added to the list.
                    int count = 0;
                    // Disposing the reader also closes the resource stream on the normal path.
                    using (var reader = new StreamReader(file))
                    {
                        string reservedWord;
                        // Every line is added as read, with no trimming, deduplication or
                        // skipping. A blank line in the middle of the file adds an empty string as
                        // a keyword.
                        while ((reservedWord = reader.ReadLine()) != null)
                        {
                            count++;
                            reservedWords.Add(reservedWord);
                        }
                    }

                    // The check avoids formatting the message when debug logging is off.
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat("Read {0} reserved words for Hortonworks", count);
                    }
                }
                else
                {
                    // A missing resource is logged as an error, and the empty list is still
                    // returned so that type initialization does not fail.
                    Logger.Error("Unable to find file 'ReservedWords.txt' containing Hortonworks reserved words.");
                }
            }
            catch (Exception ex)
            {
                // The stream is closed here if it was opened. Any words added before the failure
                // remain in the list and are returned.
                if (file != null)
                {
                    file.Close();
                }

                // The exception is logged and not rethrown, so the adapter loads with whatever
                // words were read.
                Logger.Error("Unable to access file 'ReservedWords.txt' containing Hortonworks reserved words.", ex);
            }

            // The result is never null: it holds all lines, the lines read before a failure, or
            // nothing.
            return reservedWords;
        }
    }
}
