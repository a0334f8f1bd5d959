/*
 * Registers a "Percent" aggregation that takes a Currency column and a Real percent and returns
 * Currency. It is gated by the advanced-aggregation license feature and hands the per-group work
 * to PercentDecimalAggregationAccumulator.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
    [DoNotUseOutsideAssembly]
    internal class PercentDecimalAggregation : InternalAggregationMethod, IPublicMethod
    {
        internal PercentDecimalAggregation() : base("Percent", DataType.Currency, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(DataType.Currency, DataType.Real)) { }

        public string Description => Resources.PercentAggregation_Description;
        public string DisplayName => Resources.PercentAggregation_DisplayName;

        /// <summary>
        /// The key names the Currency type, which keeps it apart from the TimeSpan "Percent"
        /// registration.
        /// </summary>
        internal override string QueryOperatorName => Name + "$" + DataType.Currency;

        /// <summary>
        /// A new accumulator is created on each call, and the argument column properties are not
        /// used.
        /// </summary>
        public override IGroupAccumulator CreateGroupAccumulator(IList<DataColumnProperties> arguments) => new PercentDecimalAggregationAccumulator();
    }
}
