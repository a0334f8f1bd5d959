/*
 * Registers "Q1" aggregations that take one numeric column and return Real, gated by the
 * advanced-aggregation license feature. AddMethods adds a variant for each of four input types,
 * and each operator key carries the input type so the registrations stay distinct.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
    [DoNotUseOutsideAssembly]
    internal class RealQ1Aggregation : InternalAggregationMethod, IPublicMethod
    {
        /// <summary>
        /// Kept only for the operator key.
        /// </summary>
        private readonly DataType inputType;

        internal RealQ1Aggregation(DataType inputType) : base("Q1", DataType.Real, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(inputType))
        {
            this.inputType = inputType;
        }

        public string Description => Resources.Q1Aggregation_Description;
        public string DisplayName => Resources.Q1Method_DisplayName;

        /// <summary>
        /// Uses the input type rather than the Real result type, so each variant gets its own key.
        /// </summary>
        internal override string QueryOperatorName => Name + "$" + inputType;

        /// <summary>
        /// Adds the Real, Integer, LongInteger and SingleReal variants.
        /// </summary>
        public static void AddMethods(List<DataMethod> dataMethods)
        {
            dataMethods.Add(new RealQ1Aggregation(DataType.Real));
            dataMethods.Add(new RealQ1Aggregation(DataType.Integer));
            dataMethods.Add(new RealQ1Aggregation(DataType.LongInteger));
            dataMethods.Add(new RealQ1Aggregation(DataType.SingleReal));
        }
    }
}
