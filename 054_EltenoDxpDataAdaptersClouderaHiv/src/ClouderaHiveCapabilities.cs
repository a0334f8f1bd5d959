namespace Elteno.Dxp.Data.Adapters.ClouderaHive
{
    using System.Collections.Generic;
    using System.Linq;

    using Elteno.Dxp.Data.Access;
    using Elteno.Dxp.Data.Access.Adapters;
    using Elteno.Dxp.Data.Access.Query;
    using Elteno.Dxp.Data.Adapters.ClouderaHive.Properties;
    using Elteno.Dxp.Data.Adapters.Internals.Common;

    /// <summary>
    /// Contains the capabilities available for the Cloudera Hive adapter: HiveQL custom queries,
    /// the type mapping of <see cref="ClouderaHiveAdapterConnection.TypeMappings"/>, and the
    /// functions that <see cref="ClouderaHiveQueryFormatter"/> writes in HiveQL.
    /// </summary>
    internal sealed class ClouderaHiveCapabilities : DataAdapterCapabilities
    {
        /// <summary>Initializes a new instance of the <see cref="ClouderaHiveCapabilities"/> class.</summary>
        public ClouderaHiveCapabilities()
            : base(CreateMethodRegistry())
        {
        }

        /// <summary>Returns the native query language: HiveQL, with identifiers quoted by back ticks.</summary>
        protected override NativeQueryLanguage GetNativeQueryLanguageCore()
        {
            var language = new MutableNativeQueryLanguage();
            language.IdentifierTokens.Add(new TokenSpecification('`', '`'));
            language.StringLiteralTokens.Add(new TokenSpecification('\'', '\''));
            return language.AsImmutable();
        }

        /// <summary>Custom queries are supported.</summary>
        protected override bool? GetSupportsCustomQueriesCore()
        {
            return true;
        }

        /// <summary>Custom queries can be validated.</summary>
        protected override bool? GetSupportsCustomQueryValidationCore()
        {
            return true;
        }

        /// <summary>Calculated columns are supported.</summary>
        protected override bool? GetSupportsCalculatedColumnsCore()
        {
            return true;
        }

        /// <summary>Calculated columns may not contain aggregations.</summary>
        protected override bool? GetSupportsAggregationsInCalculatedColumnsCore()
        {
            return false;
        }

        /// <summary>Returns the data type mapping; the first external type of each value type is its default.</summary>
        protected override DataTypeMapping GetDataTypeMappingCore()
        {
            var typeMap = new Dictionary<DataValueType, ExternalTypeInfoCollection>();
            foreach (var entry in ClouderaHiveAdapterConnection.TypeMappings)
            {
                var externalTypes = entry.Value.Select(name => new ExternalTypeInfo(name)).ToList();
                typeMap.Add(entry.Key, new ExternalTypeInfoCollection(externalTypes.AsReadOnly(), externalTypes[0]));
            }

            return new DataTypeMapping(typeMap);
        }

        /// <summary>Creates the registry of the functions and operators that queries may use.</summary>
        private static DataAdapterMethodRegistry CreateMethodRegistry()
        {
            var registrar = new DataAdapterMethodRegistrar();
            var valueTypes = DataValueType.AllTypes.Where(t => t != DataValueType.Binary).ToArray();

            // Statistical functions; Avg, First and Last are rewritten by the query formatter.
            var statistics = registrar.Section(DataAdapterMethodSections.StatisticalFunctions, DataAdapterMethodCategory.Aggregation);
            statistics.Method("Sum", null, Strings.FormatInvariant(Resources.ClouderaHiveFunctionDescription, "Sum"), true)
                .UnaryOverloads(DataValueType.Long, DataValueType.Long, DataValueType.Int)
                .UnaryOverloads(DataValueType.Double, DataValueType.Double, DataValueType.Float)
                .UnaryOverload(DataValueType.Decimal, DataValueType.Decimal);
            statistics.Method("Avg", null, Strings.FormatInvariant(Resources.ClouderaHiveFunctionDescription, "Avg"), true)
                .UnaryOverloads(DataValueType.Double, DataValueType.NumericTypes);
            statistics.Method("Min", null, Strings.FormatInvariant(Resources.ClouderaHiveFunctionDescription, "Min"), true)
                .UnaryFunctions(valueTypes);
            statistics.Method("Max", null, Strings.FormatInvariant(Resources.ClouderaHiveFunctionDescription, "Max"), true)
                .UnaryFunctions(valueTypes);
            statistics.Method("First", null, Strings.FormatInvariant(Resources.ClouderaHiveFunctionDescription, "Min"))
                .UnaryFunctions(valueTypes);
            statistics.Method("Last", null, Strings.FormatInvariant(Resources.ClouderaHiveFunctionDescription, "Max"))
                .UnaryFunctions(valueTypes);
            statistics.Method("Count", null, Strings.FormatInvariant(Resources.ClouderaHiveFunctionDescription, "Count"), true)
                .UnaryOverloads(DataValueType.Long, valueTypes)
                .Overload(DataValueType.Long);
            statistics.Method("UniqueCount", null, Strings.FormatInvariant(Resources.ClouderaHiveFunctionDescription, "Count(DISTINCT)"))
                .UnaryOverloads(DataValueType.Long, valueTypes);

            // SN (null substitution) is written as Coalesce.
            var conversion = registrar.Section(DataAdapterMethodSections.ConversionFunctions, DataAdapterMethodCategory.Column);
            foreach (var type in valueTypes)
            {
                conversion.Method("SN", null, Resources.ClouderaHiveSNFunctionDescription).Overload(type, type, type);
            }

            // Date parts; Week is written as WeekOfYear and Quarter is worked out from the month.
            var dateAndTime = registrar.Section(DataAdapterMethodSections.DateAndTimeFunctions, DataAdapterMethodCategory.Column);
            foreach (var name in new[] { "Year", "Quarter", "Month", "Week", "Day", "Hour", "Minute", "Second" })
            {
                dateAndTime.Method(name, null, Resources.ClouderaHiveTimeFunctionDescription)
                    .UnaryOverloads(DataValueType.Int, DataValueType.DateTime);
            }

            var operators = registrar.Section(DataAdapterMethodSections.Operators, DataAdapterMethodCategory.Column);
            operators.ArithmeticOperators(DataValueType.NumericTypes, Resources.ClouderaHiveFunctionDescription);

            return registrar.Build();
        }
    }
}
