/*
 * Registers a "Percentile" aggregation that takes a Currency column and a Real percentile and
 * returns Currency. It requires the advanced-aggregation license feature and creates
 * PercentileDecimalAggregationAccumulator for the per-group work.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
    [DoNotUseOutsideAssembly]
    internal class PercentileDecimalAggregation : InternalAggregationMethod, IPublicMethod
    {
        public PercentileDecimalAggregation() : base("Percentile", DataType.Currency, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(DataType.Currency, DataType.Real)) { }

        public string Description => Resources.PercentileAggregation_Description;
        public string DisplayName => Resources.PercentileAggregation_DisplayName;

        /// <summary>
        /// The Currency suffix keeps the key apart from the numeric, date-time and TimeSpan
        /// percentile registrations.
        /// </summary>
        internal override string QueryOperatorName => Name + "$" + DataType.Currency;

        /// <summary>
        /// A new accumulator per call; the argument properties go unused.
        /// </summary>
        public override IGroupAccumulator CreateGroupAccumulator(IList<DataColumnProperties> arguments) => new PercentileDecimalAggregationAccumulator();
    }
}
