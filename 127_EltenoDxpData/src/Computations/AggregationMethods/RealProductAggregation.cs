/*
 * Registers "Product" aggregations that take one numeric column and always return Real. Each is
 * gated by the advanced-aggregation license feature. AddMethods adds a variant for each of four
 * input types, and each variant's operator key carries its input type so the variants do not
 * collide.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
    [DoNotUseOutsideAssembly]
    internal class RealProductAggregation : InternalAggregationMethod, IPublicMethod
    {
        /// <summary>
        /// Used only to form QueryOperatorName.
        /// </summary>
        private readonly DataType inputType;

        internal RealProductAggregation(DataType inputType) : base("Product", DataType.Real, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(inputType))
        {
            this.inputType = inputType;
        }

        public string Description => Resources.ProductMethod_Description;
        public string DisplayName => Resources.ProductMethod_DisplayName;

        /// <summary>
        /// Example: the Integer variant's key is "Product", a "$" and the Integer type.
        /// </summary>
        internal override string QueryOperatorName => Name + "$" + inputType;

        /// <summary>
        /// Adds the Real, Integer, LongInteger and SingleReal variants.
        /// </summary>
        public static void AddMethods(List<DataMethod> dataMethods)
        {
            dataMethods.Add(new RealProductAggregation(DataType.Real));
            dataMethods.Add(new RealProductAggregation(DataType.Integer));
            dataMethods.Add(new RealProductAggregation(DataType.LongInteger));
            dataMethods.Add(new RealProductAggregation(DataType.SingleReal));
        }
    }
}
