using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	/// <summary>
	/// Internal method used for the IQR-concept which allows creation of an aggregation node (in a query tree) for the IQR result of a group.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DecimalIQRAggregation : InternalAggregationMethod, IPublicMethod {
		public DecimalIQRAggregation()
			: base("IQR", DataType.Currency, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(DataType.Currency)) {
		}

		public string Description => Resources.IQRAggregation_Description;

		public string DisplayName => Resources.IQRAggregation_DisplayName;

		internal override string QueryOperatorName => Name + "$" + ResultType;
	}
}
