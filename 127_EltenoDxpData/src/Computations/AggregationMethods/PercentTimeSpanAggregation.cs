/*
 * Registers a "Percent" aggregation that takes a TimeSpan column and a Real percent and returns
 * TimeSpan. It requires the advanced-aggregation license feature and creates
 * PercentTimeSpanAggregationAccumulator for the per-group work.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
    [DoNotUseOutsideAssembly]
    internal class PercentTimeSpanAggregation : InternalAggregationMethod, IPublicMethod
    {
        internal PercentTimeSpanAggregation() : base("Percent", DataType.TimeSpan, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(DataType.TimeSpan, DataType.Real)) { }

        public string Description => Resources.PercentAggregation_Description;
        public string DisplayName => Resources.PercentAggregation_DisplayName;

        /// <summary>
        /// The key names the TimeSpan type, which separates it from the Currency "Percent"
        /// registration.
        /// </summary>
        internal override string QueryOperatorName => Name + "$" + DataType.TimeSpan;

        /// <summary>
        /// A fresh accumulator is returned each time, and the argument properties are ignored.
        /// </summary>
        public override IGroupAccumulator CreateGroupAccumulator(IList<DataColumnProperties> arguments) => new PercentTimeSpanAggregationAccumulator();
    }
}
