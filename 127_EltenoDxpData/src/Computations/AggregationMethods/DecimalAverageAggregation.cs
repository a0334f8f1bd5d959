using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	/// <summary>
	/// Internal method used for the Average-concept which allows creation of an aggregation node (in a query tree) for the average result of a group.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DecimalAverageAggregation : InternalAggregationMethod, IPublicMethod {
		public DecimalAverageAggregation()
			: base("Avg", DataType.Currency, License.Functions.AlwaysEnabled, CalculationType.Columns(DataType.Currency)) {
		}

		public string Description => Resources.AverageAggregation_Description;

		public string DisplayName => Resources.AverageAggregation_DisplayName;

		internal override string QueryOperatorName => Name + "$" + ResultType;
	}
}
