using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	/// <summary>
	/// Internal method used for the Median-concept which allows creation of an aggregation node (in a query tree) for the Median result of a group.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DecimalMedianAggregation : InternalAggregationMethod, IPublicMethod {
		public DecimalMedianAggregation()
			: base("Median", DataType.Currency, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(DataType.Currency)) {
		}

		public string Description => Resources.MedianAggregation_Description;

		public string DisplayName => Resources.MedianAggregation_DisplayName;

		internal override string QueryOperatorName => Name + "$" + ResultType;
	}
}
