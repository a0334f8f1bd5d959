using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	/// <summary>
	/// Internal method used for the L95-concept which allows creation of an aggregation node (in a query tree) for the L95 result of a group.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DecimalL95Aggregation : InternalAggregationMethod, IPublicMethod {
		public DecimalL95Aggregation()
			: base("L95", DataType.Real, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(DataType.Currency)) {
		}

		public string Description => Resources.L95Aggregation_Description;

		public string DisplayName => Resources.L95Aggregation_DisplayName;

		internal override string QueryOperatorName => Name + "$" + DataType.Currency;
	}
}
