/*
 * Registers a Currency-result aggregation named "Product" over one Currency column, gated by the
 * advanced-aggregation license feature, with its display text read from resources.
 */
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
    [DoNotUseOutsideAssembly]
    internal class DecimalProductAggregation : InternalAggregationMethod, IPublicMethod
    {
        public DecimalProductAggregation() : base("Product", DataType.Currency, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(DataType.Currency)) { }

        public string Description => Resources.ProductMethod_Description;
        public string DisplayName => Resources.ProductMethod_DisplayName;

        /// <summary>
        /// The operator key is the name, a "$" and the Currency type, which keeps it apart from the
        /// Real product variants.
        /// </summary>
        internal override string QueryOperatorName => Name + "$" + DataType.Currency;
    }
}
