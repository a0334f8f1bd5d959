/*
 * Registers "Percentile" aggregations whose result type equals the input type, one each for
 * DateTime, Date and Time columns, taking a Real percentile as the second argument. Each is gated
 * by the advanced-aggregation license feature. The stored type feeds both the operator key and the
 * accumulator, which truncates Date results to the day.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
    [DoNotUseOutsideAssembly]
    internal class PercentileDateTimeAggregation : InternalAggregationMethod, IPublicMethod
    {
        /// <summary>
        /// Used for the operator key and passed on to the accumulator.
        /// </summary>
        private readonly DataType argumentType;

        internal PercentileDateTimeAggregation(DataType inputAndOutput) : base("Percentile", inputAndOutput, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(inputAndOutput, DataType.Real))
        {
            this.argumentType = inputAndOutput;
        }

        public string Description => Resources.PercentileAggregation_Description;
        public string DisplayName => Resources.PercentileAggregation_DisplayName;

        internal override string QueryOperatorName => Name + "$" + argumentType;

        /// <summary>
        /// Adds the DateTime, Date and Time variants.
        /// </summary>
        public static void AddMethods(List<DataMethod> dataMethods)
        {
            dataMethods.Add(new PercentileDateTimeAggregation(DataType.DateTime));
            dataMethods.Add(new PercentileDateTimeAggregation(DataType.Date));
            dataMethods.Add(new PercentileDateTimeAggregation(DataType.Time));
        }

        /// <summary>
        /// Passing argumentType lets the accumulator strip the time of day for Date columns.
        /// </summary>
        public override IGroupAccumulator CreateGroupAccumulator(IList<DataColumnProperties> arguments) => new PercentileDateTimeAggregationAccumulator(argumentType);
    }
}
