/*
 * Registers "Percentile" aggregations that take a numeric column and a Real percentile and always
 * return Real. AddMethods adds one registration for each of four input types, and the input type
 * becomes part of each operator key so the variants stay distinct. All four variants share
 * PercentileAggregationAccumulator.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
    [DoNotUseOutsideAssembly]
    internal class PercentileAggregation : InternalAggregationMethod, IPublicMethod
    {
        /// <summary>
        /// Kept only for building QueryOperatorName.
        /// </summary>
        private readonly DataType firstArgumentType;

        internal PercentileAggregation(DataType firstArgumentType) : base("Percentile", DataType.Real, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(firstArgumentType, DataType.Real))
        {
            this.firstArgumentType = firstArgumentType;
        }

        public string Description => Resources.PercentileAggregation_Description;
        public string DisplayName => Resources.PercentileAggregation_DisplayName;

        internal override string QueryOperatorName => Name + "$" + firstArgumentType;

        /// <summary>
        /// Adds four registrations, for Real, Integer, LongInteger and SingleReal inputs.
        /// </summary>
        public static void AddMethods(List<DataMethod> dataMethods)
        {
            dataMethods.Add(new PercentileAggregation(DataType.Real));
            dataMethods.Add(new PercentileAggregation(DataType.Integer));
            dataMethods.Add(new PercentileAggregation(DataType.LongInteger));
            dataMethods.Add(new PercentileAggregation(DataType.SingleReal));
        }

        /// <summary>
        /// One accumulator class serves all four input types because its UnboxAndCast helper turns
        /// each boxed numeric into double.
        /// </summary>
        public override IGroupAccumulator CreateGroupAccumulator(IList<DataColumnProperties> arguments) => new PercentileAggregationAccumulator();
    }
}
