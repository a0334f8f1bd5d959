/*
 * Registers a "Q1" aggregation over one Currency column with a Currency result, gated by the
 * advanced-aggregation license feature.
 */
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
    [DoNotUseOutsideAssembly]
    internal class DecimalQ1Aggregation : InternalAggregationMethod, IPublicMethod
    {
        public DecimalQ1Aggregation() : base("Q1", DataType.Currency, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(DataType.Currency)) { }

        public string Description => Resources.Q1Aggregation_Description;
        public string DisplayName => Resources.Q1Method_DisplayName;

        /// <summary>
        /// The key ends with ResultType rather than a fixed type name, unlike the Currency Product
        /// and Percent variants.
        /// </summary>
        internal override string QueryOperatorName => Name + "$" + ResultType;
    }
}
