/*
 * Registers "Q3" aggregations that take one numeric column and return Real, gated by the
 * advanced-aggregation license feature. AddMethods adds one variant for each of four input types,
 * and each operator key carries its input type so the variants do not clash.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
    [DoNotUseOutsideAssembly]
    internal class RealQ3Aggregation : InternalAggregationMethod, IPublicMethod
    {
        /// <summary>
        /// Used only to build the operator key.
        /// </summary>
        private readonly DataType inputType;

        internal RealQ3Aggregation(DataType inputType) : base("Q3", DataType.Real, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(inputType))
        {
            this.inputType = inputType;
        }

        public string Description => Resources.Q3Aggregation_Description;
        public string DisplayName => Resources.Q3Method_DisplayName;

        /// <summary>
        /// Keyed on the input type, not the shared Real result type, so the four variants differ.
        /// </summary>
        internal override string QueryOperatorName => Name + "$" + inputType;

        /// <summary>
        /// Adds the Real, Integer, LongInteger and SingleReal variants.
        /// </summary>
        public static void AddMethods(List<DataMethod> dataMethods)
        {
            dataMethods.Add(new RealQ3Aggregation(DataType.Real));
            dataMethods.Add(new RealQ3Aggregation(DataType.Integer));
            dataMethods.Add(new RealQ3Aggregation(DataType.LongInteger));
            dataMethods.Add(new RealQ3Aggregation(DataType.SingleReal));
        }
    }
}
