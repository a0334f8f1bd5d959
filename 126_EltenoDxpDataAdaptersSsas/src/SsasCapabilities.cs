/*
 * Declares what the SSAS adapter can push to the cube. Its method registry has one Default
 * aggregation per value type, UniqueConcatenate, arithmetic operators and text functions. It also
 * sets fixed flags for aggregation, prompting, on-demand loading, import and null filtering. The
 * positive filtering threshold comes from application settings and is read once when the type is
 * initialized.
 */
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Mdolap;
using Elteno.Dxp.Data.Adapters.Ssas.Properties;

namespace Elteno.Dxp.Data.Adapters.Ssas
{
    /// <summary>
    /// Adapter capabilities for an SSAS adapter.
    /// </summary>
    internal sealed class SsasCapabilities : DataAdapterCapabilities
    {
        /// <summary>
        /// The max number of items to use when we should do positive filtering.
        /// </summary>
        private static readonly double PositiveFilteringQueryThreshold = Settings.Default.PositiveFilteringQueryThreshold;

        public SsasCapabilities()
            : base(CreateMethodRegistry())
        {
        }

        /// <summary>
        /// Every requested method name maps to Default and reports success, so each aggregation is
        /// routed to the Default method registered below.
        /// </summary>
        protected override bool? TryGetCorrespondingMethodCore(string methodName, out string correspondingMethodName)
        {
            correspondingMethodName = "Default";
            return true;
        }

        protected override bool? GetPerformsImplicitAggregationCore() => true;

        /// <summary>
        /// Prompting and on-demand loading are reported as unsupported, while import is supported.
        /// </summary>
        protected override bool? GetSupportsPromptingCore() => false;

        protected override bool? GetSupportsOnDemandCore() => false;

        protected override bool? GetSupportsImportCore() => true;

        /// <summary>
        /// Null values are not included in filters.
        /// </summary>
        protected override bool? GetIncludeNullValuesInFilterCore() => false;

        protected override SqlQueryCapabilities GetSqlQueryCapabilitiesCore()
        {
            // Of these SQL features only KeyOf is reported as supported; TOP clauses and text
            // matching are not.
            return new MutableSqlQueryCapabilities()
                {
                    SupportsKeyOfMethod = true,
                    SupportsTopClause = false,
                    SupportsMatchTextFunction = false
                }
                .AsImmutable();
        }

        protected override double? GetPositiveFilteringThresholdCore() => PositiveFilteringQueryThreshold;

        /// <summary>
        /// Reveals if the adapter uses its own query tracker or not
        /// </summary>
        /// <returns>
        /// A value of <see langword="true"/> if the query tracker has been customized, otherwise; <see langword="false"/>
        /// </returns>
        protected override bool? HasCustomQueryTrackerCore()
        {
            return true;
        }

        private static DataAdapterMethodRegistry CreateMethodRegistry()
        {
            var r = new DataAdapterMethodRegistrar();

            var aggregationSection = r.Section(Mdolap.Properties.Resources.Section_AggregationMethods, DataAdapterMethodCategory.Aggregation);
            // For each listed value type, Default returns the same type it takes. String is not
            // among them, so strings get UniqueConcatenate instead.
            aggregationSection
                .Method("Default", displayName: null, description: Mdolap.Properties.Resources.SectionMethod_Default_Description)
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
                .Overload(DataValueType.Binary, DataValueType.Binary);

            aggregationSection
                .Method("UniqueConcatenate")
                .UnaryFunctions(DataValueType.String);

            // Arithmetic operators cover the numeric types, and + is also registered for String.
            var operatorSection = r.Section(DataAdapterMethodSections.Operators, DataAdapterMethodCategory.Column);
            operatorSection.ArithmeticOperators(DataValueType.NumericTypes);
            operatorSection.Method("+").BinaryFunctions(DataValueType.String);

            // Text Functions
            var textFunctionsSection = r.Section(DataAdapterMethodSections.TextFunctions, DataAdapterMethodCategory.Column);
            // KeyOf takes and returns a string, which matches SupportsKeyOfMethod in the SQL
            // capabilities.
            textFunctionsSection.Method("KeyOf").UnaryFunction(DataValueType.String);

            // The built registry is what the base constructor receives.
            return r.Build();
        }
    }
}
