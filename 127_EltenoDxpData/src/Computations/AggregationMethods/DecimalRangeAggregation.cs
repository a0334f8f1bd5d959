using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Licenses;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	/// <summary>
	/// Internal method used for the Range-concept which allows creation of an aggregation node (in a query tree) for the range result of a group.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DecimalRangeAggregation : InternalAggregationMethod, IPublicMethod {
		public DecimalRangeAggregation()
			: base("Range", DataType.Currency, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(DataType.Currency)) {
		}

		public string Description => Resources.RangeAggregation_Description;

		public string DisplayName => Resources.RangeAggregation_DisplayName;

		internal override string QueryOperatorName => Name + "$" + DataType.Currency;
	}
}
