/*
 * Describes what the Impala adapter can do. It provides a function and operator registry, a native
 * query language whose keywords come from an embedded text resource, a type mapping built from the
 * statically imported TypeMappings table, and a set of fixed feature flags. The registry is
 * rebuilt for every new instance, because CreateMethodRegistry runs as the base constructor
 * argument. The reserved words are read only once, during static initialization, so every instance
 * and every GetNativeQueryLanguageCore call shares the same list. Failures while loading that
 * resource are logged rather than thrown, which leaves the keyword list empty or partial.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Impala.Properties;
using static Elteno.Dxp.Data.Adapters.Impala.ImpalaAdapterConnection;

namespace Elteno.Dxp.Data.Adapters.Impala
{
    /// <summary>
    /// Cloudera Impala provider capabilities
    /// </summary>
    internal sealed class ImpalaCapabilities : DataAdapterCapabilities
    {
        #region Constructors

        /// <summary>
        /// The constructor of the <see cref="ImpalaCapabilities"/> class.
        /// </summary>
        public ImpalaCapabilities()
            : base(CreateMethodRegistry())
        {
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Gets the native query language.
        /// </summary>
        /// <returns>Native query language.</returns>
        protected override NativeQueryLanguage GetNativeQueryLanguageCore()
        {
            // A mutable builder collects keywords and token pairs, and AsImmutable turns it into
            // the returned specification. Nothing is cached, so every call builds a fresh
            // specification from the shared ReservedWords list. Identifiers are delimited by
            // square brackets and string literals by single quotes on both sides.
            MutableNativeQueryLanguage language = new MutableNativeQueryLanguage();

            // Keywords
            foreach (string keyword in ReservedWords)
            {
                // Each word is added exactly as it was read from the resource, with no trimming or
                // case change, so a blank or padded line in the file also becomes a keyword. If
                // the resource could not be loaded, ReservedWords is empty and the language
                // carries no keywords, but the identifier and string literal tokens are still set.
                language.Keywords.Add(keyword);
            }

            // Identifier tokens
            language.IdentifierTokens.Add(new TokenSpecification('[', ']'));

            // String literal tokens
            language.StringLiteralTokens.Add(new TokenSpecification('\'', '\''));

            // Return an immutable instance of the native query language specification
            return language.AsImmutable();
        }

        /// <summary>
        /// Gets a value indicating whether the adapter supports calculated columns.
        /// </summary>
        /// <returns>true if the adapter supports calculated columns, false otherwise.</returns>
        protected override bool? GetSupportsCalculatedColumnsCore()
        {
            // Fixed answer that is not probed from the server. The return type is nullable, but
            // this override never returns null.
            return true;
        }

        /// <summary>
        /// Gets a value indicating whether the adapter supports custom queries/SQL.
        /// </summary>
        /// <returns>true if the adapter supports custom queries, false otherwise.</returns>
        protected override bool? GetSupportsCustomQueriesCore()
        {
            // Always true, so custom SQL is reported as supported regardless of connection or
            // server.
            return true;
        }

        /// <summary>
        /// Gets a value indicating whether the adapter supports custom query validation.
        /// </summary>
        /// <returns>true if the adapter supports custom query validation, false otherwise.</returns>
        protected override bool? GetSupportsCustomQueryValidationCore()
        {
            // Always true; like the other flags here, it does not depend on any instance state.
            return true;
        }

        /// <summary>
        /// Gets a value indicating whether the adapter supports aggregations in calculated columns.
        /// </summary>
        /// <returns>true if the adapter supports aggregations in calculated columns, false otherwise.</returns>
        protected override bool? GetSupportsAggregationsInCalculatedColumnsCore()
        {
            // Always answers false, even though the registry built below still contains Sum, Avg,
            // Min, Max, Count and UniqueCount as aggregations.
            return false;
        }

        /// <summary>
        /// Gets the data type mapping.
        /// </summary>
        /// <returns>Data type mapping.</returns>
        protected override DataTypeMapping GetDataTypeMappingCore()
        {
            // TypeMappings comes in through the static using of ImpalaAdapterConnection. Each of
            // its entries pairs one DataValueType key with a sequence of names, and each name
            // becomes an ExternalTypeInfo.
            var mapping = new Dictionary<DataValueType, ExternalTypeInfoCollection>();
            // The dictionary is rebuilt on every call. Dictionary.Add throws ArgumentException if
            // the same DataValueType key appears twice in TypeMappings, and that exception leaves
            // this method.
            foreach (var itemMapping in TypeMappings)
            {
                // ToList materializes the names once, so the same ExternalTypeInfo objects appear
                // both in the read-only list and as the element singled out on the next line.
                var externalTypesInfo = itemMapping.Value.Select(name => new ExternalTypeInfo(name)).ToList();
                // The first name of each entry is passed as the second constructor argument, so
                // the order of names inside an entry matters: for names [x, y], x is the one
                // passed separately. An entry with no names makes externalTypesInfo[0] throw
                // ArgumentOutOfRangeException, which escapes this method.
                mapping.Add(itemMapping.Key, new ExternalTypeInfoCollection(externalTypesInfo.AsReadOnly(), externalTypesInfo[0]));
            }

            // The completed map is handed to DataTypeMapping; the local dictionary is not kept or
            // reused after this.
            return new DataTypeMapping(mapping);
        }

        /// <summary>
        /// Gets a value indicating whether the adapter supports a custom SQL query tracker.
        /// </summary>
        /// <returns>true if the adapter supports a custom SQL query tracker, false otherwise.</returns>
        protected override bool? HasCustomQueryTrackerCore()
        {
            // Always true, like the other fixed capability flags in this class.
            return true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Creates a data adapter method registry containing methods supported by the Impala provider.
        /// </summary>
        /// <returns>Data adapter method registry.</returns>
        private static DataAdapterMethodRegistry CreateMethodRegistry()
        {
            // The registrar accumulates sections, methods and overloads through fluent calls, and
            // it produces the registry only in Build at the end, so every registration must come
            // before that call. In the overloads below, the first DataValueType is read as the
            // result and the rest as arguments. For example, Ceil's UnaryOverload(Int, Double)
            // means Ceil of a Double yields an Int, and a lone Overload(Long) means no arguments
            // and a Long result.
            var registrar = new DataAdapterMethodRegistrar();

            // Filtered from AllTypes rather than NumericTypes, so it holds every listed type
            // except Bool and Binary. Min and Max accept this set.
            var numericExceptBinaryTypes = DataValueType.AllTypes.Where(t =>
                t != DataValueType.Bool &&
                t != DataValueType.Binary).ToArray();
            // Excludes only Binary, so unlike the list above it keeps Bool; Count and UniqueCount
            // accept this wider set. The aggregations share the statistical functions section. Sum
            // maps Long and Int inputs to Long and maps Double, Float and Decimal inputs to
            // Double. Avg returns Double for every numeric type. Count also gets a zero-argument
            // overload that returns Long. UniqueCount is registered under that name, but its
            // description inserts Count(DISTINCT).
            var numericAndDateExceptBinaryTypes = DataValueType.AllTypes.Where(t =>
                t != DataValueType.Binary).ToArray();

            // Aggregations
            string MethodsSection = DataAdapterMethodSections.StatisticalFunctions;

            // Sum
            registrar.Section(MethodsSection, DataAdapterMethodCategory.Aggregation)
                .Method("Sum", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Sum"), true)
                .Overload(DataValueType.Long, DataValueType.Long)
                .Overload(DataValueType.Long, DataValueType.Int)
                .Overload(DataValueType.Double, DataValueType.Double)
                .Overload(DataValueType.Double, DataValueType.Float)
                .Overload(DataValueType.Double, DataValueType.Decimal);

            // Avg
            registrar.Section(MethodsSection, DataAdapterMethodCategory.Aggregation)
                .Method("Avg", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Avg"), true)
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);

            // Min
            registrar.Section(MethodsSection, DataAdapterMethodCategory.Aggregation)
                .Method("Min", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Min"), true)
                .UnaryFunctions(numericExceptBinaryTypes);

            // Max
            registrar.Section(MethodsSection, DataAdapterMethodCategory.Aggregation)
                .Method("Max", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Max"), true)
                .UnaryFunctions(numericExceptBinaryTypes);

            // Count
            registrar.Section(MethodsSection, DataAdapterMethodCategory.Aggregation)
                .Method("Count", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Count"), true)
                .UnaryOverloads(DataValueType.Long, numericAndDateExceptBinaryTypes)
                .Overload(DataValueType.Long);

            // UniqueCount
            registrar.Section(MethodsSection, DataAdapterMethodCategory.Aggregation)
                .Method("UniqueCount", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Count(DISTINCT)"))
                .UnaryOverloads(DataValueType.Long, numericAndDateExceptBinaryTypes);


            // Math functions
            {
                // Each math function gets its own Section call with the Column category. Its
                // description is ImpalaFunctionDescription formatted with the function name under
                // the invariant culture, so the text does not vary with the thread culture.
                string section = DataAdapterMethodSections.MathFunctions;

                // Abs is registered across every numeric type, whereas the trigonometric functions
                // that follow accept Double only.
                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Abs", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Abs"))
                    .UnaryFunctions(DataValueType.NumericTypes);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("ACos", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "ACos"))
                    .UnaryFunctions(DataValueType.Double);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("ASin", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "ASin"))
                    .UnaryFunctions(DataValueType.Double);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("ATan", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "ATan"))
                    .UnaryFunctions(DataValueType.Double);

                // Bin takes a single Long argument and returns a String.
                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Bin", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Bin"))
                    .UnaryOverload(DataValueType.String, DataValueType.Long);

                // Ceil has two overloads: a Double argument yields Int, while a Decimal argument
                // stays Decimal.
                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Ceil", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Ceil"))
                    .UnaryOverload(DataValueType.Int, DataValueType.Double)
                    .UnaryOverload(DataValueType.Decimal, DataValueType.Decimal);

                // Ceiling is registered as a separate method with exactly the same pair of
                // overloads as Ceil.
                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Ceiling", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Ceiling"))
                    .UnaryOverload(DataValueType.Int, DataValueType.Double)
                    .UnaryOverload(DataValueType.Decimal, DataValueType.Decimal);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Cos", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Cos"))
                    .UnaryFunctions(DataValueType.Double);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Degrees", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Degrees"))
                    .UnaryFunctions(DataValueType.Double);

                // E takes no arguments and returns Double, as do Pi and the zero-argument Rand
                // overload further down.
                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("E", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "E"))
                    .Overload(DataValueType.Double);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Exp", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Exp"))
                    .UnaryFunctions(DataValueType.Double);

                // Floor registers only the Double to Int overload; unlike Ceil and Ceiling, it has
                // no Decimal overload.
                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Floor", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Floor"))
                    .UnaryOverload(DataValueType.Int, DataValueType.Double);

                // Hex returns String for either a String or a Long argument.
                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Hex", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Hex"))
                    .UnaryOverloads(DataValueType.String, DataValueType.String, DataValueType.Long);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Ln", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Ln"))
                    .UnaryFunctions(DataValueType.Double);

                // Log is registered as a binary function over Double, so it takes two Double
                // arguments.
                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Log", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Log"))
                    .BinaryFunction(DataValueType.Double);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Log10", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Log10"))
                    .UnaryFunctions(DataValueType.Double);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Log2", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Log2"))
                    .UnaryFunctions(DataValueType.Double);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Negative", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Negative"))
                    .UnaryFunctions(DataValueType.NumericTypes);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Pi", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Pi"))
                    .Overload(DataValueType.Double);

                // Pmod has two binary forms, one over Double and one over Int.
                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Pmod", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Pmod"))
                    .BinaryFunction(DataValueType.Double)
                    .BinaryFunction(DataValueType.Int);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Positive", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Positive"))
                    .UnaryFunctions(DataValueType.NumericTypes);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Pow", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Pow"))
                    .BinaryFunction(DataValueType.Double);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Power", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Power"))
                    .BinaryFunction(DataValueType.Double);

                // Registered as Quotient over two Int arguments, while its description inserts the
                // lowercase name quotient.
                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Quotient", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "quotient"))
                    .BinaryFunction(DataValueType.Int);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Radians", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Radians"))
                    .UnaryFunction(DataValueType.Double);

                // Rand accepts either no argument or a single Int argument, and both forms return
                // Double.
                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Rand", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Rand"))
                    .Overload(DataValueType.Double)
                    .UnaryOverload(DataValueType.Double, DataValueType.Int);

                // With an Int second argument, a Double or Decimal value returns Double; with a
                // single argument, a Double or Decimal value returns Long. For example, a Decimal
                // column rounded with an Int precision matches the second overload and yields
                // Double.
                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Round", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Round"))
                    .BinaryOverload(DataValueType.Double, DataValueType.Double, DataValueType.Int)
                    .BinaryOverload(DataValueType.Double, DataValueType.Decimal, DataValueType.Int)
                    .UnaryOverload(DataValueType.Long, DataValueType.Double)
                    .UnaryOverload(DataValueType.Long, DataValueType.Decimal);

                // Sign takes a Double and returns an Int.
                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Sign", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Sign"))
                    .UnaryOverload(DataValueType.Int, DataValueType.Double);

                // Sin is written as an explicit Double to Double overload, unlike the
                // UnaryFunctions form used by Cos and Tan.
                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Sin", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Sin"))
                    .UnaryOverload(DataValueType.Double, DataValueType.Double);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Sqrt", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Sqrt"))
                    .UnaryFunction(DataValueType.Double);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Tan", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Tan"))
                    .UnaryFunction(DataValueType.Double);

                // Registered as UnHex, while its description inserts the name Unhex.
                registrar.Section(section, DataAdapterMethodCategory.Column)
                         .Method("UnHex", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Unhex"))
                         .UnaryFunction(DataValueType.String);
            }

            // Conversion functions
            {
                // The conversion section holds a single entry.
                string section = DataAdapterMethodSections.ConversionFunctions;

                // SN uses ImpalaSNFunctionDescription rather than the shared template. Its type
                // list applies the same filter as numericAndDateExceptBinaryTypes, written inline,
                // so it covers every type but Binary, including Bool.
                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("SN", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaSNFunctionDescription, "SN"))
                    .BinaryFunctions(DataValueType.AllTypes.Where(n => n != DataValueType.Binary).ToArray());
            }

            // Text functions
            {
                // Text functions, each in the Column category with the shared description
                // template.
                string section = DataAdapterMethodSections.TextFunctions;

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Ascii", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Ascii"))
                    .UnaryOverload(DataValueType.Int, DataValueType.String);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Concat", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Concat"))
                    .BinaryFunction(DataValueType.String);

                // Concat_ws has a two-String form plus an overload that takes three String
                // arguments and returns a String.
                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Concat_ws", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Concat_ws"))
                    .BinaryFunction(DataValueType.String)
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String);

                // Instr takes two Strings and returns an Int.
                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Instr", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Instr"))
                    .BinaryOverload(DataValueType.Int, DataValueType.String, DataValueType.String);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Length", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Length"))
                    .UnaryOverload(DataValueType.Int, DataValueType.String);

                // Locate takes two Strings, optionally followed by an Int third argument, and
                // returns an Int in both forms.
                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Locate", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Locate"))
                    .BinaryOverload(DataValueType.Int, DataValueType.String, DataValueType.String)
                    .Overload(DataValueType.Int, DataValueType.String, DataValueType.String, DataValueType.Int);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Lower", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Lower"))
                    .UnaryFunctions(DataValueType.String);

                // Registered as LCase, while its description inserts the lowercase name lcase.
                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("LCase", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "lcase"))
                    .UnaryFunction(DataValueType.String);

                // LPad takes a String, an Int and a String and returns a String; RPad below is
                // registered with the same signature.
                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("LPad", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "LPad"))
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.String);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("LTrim", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "LTrim"))
                    .UnaryFunctions(DataValueType.String);

                // Regexp_extract takes two Strings and an Int and returns a String, whereas
                // Regexp_replace takes three Strings.
                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Regexp_extract", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Regexp_extract"))
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.Int);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Regexp_replace", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Regexp_replace"))
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Repeat", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Repeat"))
                    .BinaryOverload(DataValueType.String, DataValueType.String, DataValueType.Int);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Reverse", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Reverse"))
                    .UnaryFunction(DataValueType.String);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("RPad", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "RPad"))
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.String);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("RTrim", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "RTrim"))
                    .UnaryFunctions(DataValueType.String);

                // Space takes an Int and returns a String.
                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Space", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Space"))
                    .UnaryOverloads(DataValueType.String, DataValueType.Int);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Trim", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Trim"))
                    .UnaryFunctions(DataValueType.String);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Upper", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Upper"))
                    .UnaryFunctions(DataValueType.String);

                // Registered as UCase, while its description inserts the name Ucase.
                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("UCase", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Ucase"))
                    .UnaryFunctions(DataValueType.String);

                // Substr takes a String with one or two Int arguments; Substring below repeats
                // both overloads under its own name.
                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Substr", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Substr"))
                    .BinaryOverload(DataValueType.String, DataValueType.String, DataValueType.Int)
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.Int);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Substring", null, string.Format(CultureInfo.InvariantCulture, Resources.ImpalaFunctionDescription, "Substring"))
                    .BinaryOverload(DataValueType.String, DataValueType.String, DataValueType.Int)
                    .Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.Int);
            }

            // Date and time functions
            {
                // Every date and time function uses ImpalaTimeFunctionDescription as it stands,
                // with no name inserted, so all of them share one description text.
                string section = DataAdapterMethodSections.DateAndTimeFunctions;

                // Date_add accepts a DateTime or a String first and an Int or a TimeSpan second,
                // and every one of its four combinations returns DateTime. Date_sub is registered
                // with the same four overloads.
                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Date_add", null, Resources.ImpalaTimeFunctionDescription)
                    .BinaryOverload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.Int)
                    .BinaryOverload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.TimeSpan)
                    .BinaryOverload(DataValueType.DateTime, DataValueType.String, DataValueType.Int)
                    .BinaryOverload(DataValueType.DateTime, DataValueType.String, DataValueType.TimeSpan);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Date_sub", null, Resources.ImpalaTimeFunctionDescription)
                    .BinaryOverload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.Int)
                    .BinaryOverload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.TimeSpan)
                    .BinaryOverload(DataValueType.DateTime, DataValueType.String, DataValueType.Int)
                    .BinaryOverload(DataValueType.DateTime, DataValueType.String, DataValueType.TimeSpan);

                // Datediff always returns Int. It accepts two Strings, two time types, or a String
                // paired with a time type in either order. The new[] wrappers turn the single
                // String type into the list that each argument position of BinaryOverloads takes
                // here.
                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Datediff", null, Resources.ImpalaTimeFunctionDescription)
                    .BinaryOverload(DataValueType.Int, DataValueType.String, DataValueType.String)
                    .BinaryOverloads(DataValueType.Int, DataValueType.TimeTypes, DataValueType.TimeTypes)
                    .BinaryOverloads(DataValueType.Int, new[] { DataValueType.String }, DataValueType.TimeTypes)
                    .BinaryOverloads(DataValueType.Int, DataValueType.TimeTypes, new[] { DataValueType.String });

                // Day takes a String or any member of TimeTypes and returns an Int. The same
                // pattern is repeated for Dayofmonth, Dayofweek, Dayofyear, Hour, Minute, Month,
                // Second, WeekOfYear, Year and Quarter.
                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Day", null, Resources.ImpalaTimeFunctionDescription)
                    .UnaryOverload(DataValueType.Int, DataValueType.String)
                    .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Dayofmonth", null, Resources.ImpalaTimeFunctionDescription)
                    .UnaryOverload(DataValueType.Int, DataValueType.String)
                    .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Dayofweek", null, Resources.ImpalaTimeFunctionDescription)
                    .UnaryOverload(DataValueType.Int, DataValueType.String)
                    .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

                // Dayname returns the day's name as String for both String and DateTime input.
                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Dayname", null, Resources.ImpalaTimeFunctionDescription)
                    .UnaryOverload(DataValueType.String, DataValueType.String)
                    .UnaryOverload(DataValueType.String, DataValueType.DateTime);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Dayofyear", null, Resources.ImpalaTimeFunctionDescription)
                    .UnaryOverload(DataValueType.Int, DataValueType.String)
                    .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

                // From_utc_timestamp takes a DateTime and a String and returns a DateTime;
                // To_utc_timestamp below has the same signature.
                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("From_utc_timestamp", null, Resources.ImpalaTimeFunctionDescription)
                    .BinaryOverload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.String);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Hour", null, Resources.ImpalaTimeFunctionDescription)
                    .UnaryOverload(DataValueType.Int, DataValueType.String)
                    .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                        .Method("Minute", null, Resources.ImpalaTimeFunctionDescription)
                        .UnaryOverload(DataValueType.Int, DataValueType.String)
                        .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                         .Method("Month", null, Resources.ImpalaTimeFunctionDescription)
                         .UnaryOverload(DataValueType.Int, DataValueType.String)
                         .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

                // Now takes no arguments and returns DateTime.
                registrar.Section(section, DataAdapterMethodCategory.Column)
                         .Method("Now", null, Resources.ImpalaTimeFunctionDescription)
                         .Overload(DataValueType.DateTime);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Second", null, Resources.ImpalaTimeFunctionDescription)
                    .UnaryOverload(DataValueType.Int, DataValueType.String)
                    .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

                // To_date takes a DateTime argument and returns a String.
                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("To_date", null, Resources.ImpalaTimeFunctionDescription)
                    .UnaryOverload(DataValueType.String, DataValueType.DateTime);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("To_utc_timestamp", null, Resources.ImpalaTimeFunctionDescription)
                    .BinaryOverload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.String);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("WeekOfYear", null, Resources.ImpalaTimeFunctionDescription)
                    .UnaryOverload(DataValueType.Int, DataValueType.String)
                    .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Year", null, Resources.ImpalaTimeFunctionDescription)
                    .UnaryOverload(DataValueType.Int, DataValueType.String)
                    .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("Quarter", null, Resources.ImpalaTimeFunctionDescription)
                    .UnaryOverload(DataValueType.Int, DataValueType.String)
                    .UnaryOverloads(DataValueType.Int, DataValueType.TimeTypes);
            }

            // Operators
            {
                // The operators are registered by symbol alone, with no null or description
                // arguments.
                string section = DataAdapterMethodSections.Operators;

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("%")
                    .BinaryFunctions(DataValueType.NumericTypes);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("+")
                    .BinaryFunctions(DataValueType.NumericTypes);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("-")
                    .BinaryFunctions(DataValueType.NumericTypes);

                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("*")
                    .BinaryFunctions(DataValueType.NumericTypes);

                // Unlike the other four operators, division is registered with Double as the
                // result for its numeric operand types.
                registrar.Section(section, DataAdapterMethodCategory.Column)
                    .Method("/")
                .BinaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            }

            // Build turns everything registered above into the registry passed to the base
            // constructor; registrations made after this call would not be included.
            return registrar.Build();
        }

        /// <summary>
        /// Loads the resource with reserved words for Impala provider.
        /// </summary>
        /// <returns>Collection of reserved words.</returns>
        private static ICollection<string> LoadReservedWords()
        {
            // Declared outside the try block so that the catch block can close the stream if
            // reading fails part-way.
            Stream reservedWordsStream = null;
            // Created before the try block so that the method always returns a list. The list is
            // empty when the resource is missing and partial when reading stops with an exception.
            List<string> words = new List<string>();
            try
            {
                // GetManifestResourceStream returns null rather than throwing when no resource has
                // this exact, case-sensitive name. Renaming or moving ReservedWords.txt therefore
                // ends in the error branch below.
                reservedWordsStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Elteno.Dxp.Data.Adapters.Impala.ReservedWords.txt");
                if (reservedWordsStream != null)
                {
                    // The count always equals words.Count after the loop; it exists only for the
                    // debug message.
                    int count = 0;
                    // Disposing the reader also disposes the underlying stream on the normal path.
                    using (var reader = new StreamReader(reservedWordsStream))
                    {
                        string line;
                        // ReadLine returns null only at the end of the stream, so empty lines in
                        // the file are still counted and added.
                        while ((line = reader.ReadLine()) != null)
                        {
                            count++;
                            words.Add(line);
                        }
                    }

                    // The IsDebugEnabled check skips building the formatted message when debug
                    // logging is off.
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat("Read {0} reserved words for Impala", count);
                    }
                }
                else
                {
                    // A missing resource is logged as an error and not thrown, and the method then
                    // returns the empty list.
                    Logger.Error("Unable to find file 'ReservedWords.txt' containing Impala reserved words.");
                }
            }
            catch (Exception ex)
            {
                // The stream can still be null here if the exception came before it was assigned,
                // which is why the null-conditional call is used.
                reservedWordsStream?.Close();
                Logger.Error("Unable to access file 'ReservedWords.txt' containing Impala reserved words.", ex);
            }

            // The list is returned as ICollection, and the caller keeps it as ReservedWords for
            // the life of the type.
            return words;
        }

        /// <summary>
        /// Performs an invariant formatting of the value using the standard formatting function.
        /// </summary>
        /// <param name="format">Format string.</param>
        /// <param name="args">One or more objects to format.</param>
        /// <returns>Formatted text.</returns>
        private static string FormatInvariant(string format, params object[] args)
        {
            // Formats with the invariant culture, so numbers and dates in the output do not depend
            // on the current thread culture. The inline string.Format calls in
            // CreateMethodRegistry do the same.
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        #endregion

        #region Private Variables

        /// <summary>
        /// Static field initializers run in textual order, so Logger is assigned before the next
        /// line calls LoadReservedWords, which logs through it. If this field came after
        /// ReservedWords, Logger would still be null during that call.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ImpalaCapabilities));
        /// <summary>
        /// Loaded once, when the type is initialized, and shared by every instance and every call
        /// to GetNativeQueryLanguageCore.
        /// </summary>
        private static readonly ICollection<string> ReservedWords = LoadReservedWords();

        #endregion
    }
}
