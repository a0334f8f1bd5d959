using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	/// <summary>
	/// Internal method used for calculating the covariance, a bivariate statistics used to calculate correlation.
	/// Each row of data must contain two variables, sometimes called x and y, or year and sales, etc. Variables must both be numeric.
	/// For the decimal type.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DecimalCovarianceAggregation : InternalAggregationMethod, IPublicMethod {
		public DecimalCovarianceAggregation()
			: base("Covariance", DataType.Currency, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(DataType.Currency, DataType.Currency)) {
		}

		public string Description => Resources.CovarianceAggregation_Description;

		public string DisplayName => Resources.CovarianceAggregation_DisplayName;

		/// <summary>
		/// Both argument types are encoded in the operator name.
		/// </summary>
		internal override string QueryOperatorName => Name + "$" + DataType.Currency + "$" + DataType.Currency;
	}
}
