/*
 * Registers a "Percentile" aggregation that takes a TimeSpan column and a Real percentile and
 * returns TimeSpan. It requires the advanced-aggregation license feature and delegates the work to
 * PercentileTimeSpanAggregationAccumulator.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
    [DoNotUseOutsideAssembly]
    internal class PercentileTimeSpanAggregation : InternalAggregationMethod, IPublicMethod
    {
        public PercentileTimeSpanAggregation() : base("Percentile", DataType.TimeSpan, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(DataType.TimeSpan, DataType.Real)) { }

        public string Description => Resources.PercentileAggregation_Description;
        public string DisplayName => Resources.PercentileAggregation_DisplayName;

        /// <summary>
        /// The TimeSpan suffix keeps the key apart from the other percentile registrations.
        /// </summary>
        internal override string QueryOperatorName => Name + "$" + DataType.TimeSpan;

        /// <summary>
        /// A new accumulator per call; the argument properties are ignored.
        /// </summary>
        public override IGroupAccumulator CreateGroupAccumulator(IList<DataColumnProperties> arguments) => new PercentileTimeSpanAggregationAccumulator();
    }
}
