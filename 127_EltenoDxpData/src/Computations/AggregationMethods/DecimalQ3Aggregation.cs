/*
 * Defines the Q3 aggregation for Currency columns, which returns Currency and requires the
 * advanced aggregation methods license feature.
 */
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class DecimalQ3Aggregation : InternalAggregationMethod, IPublicMethod
	{
		public DecimalQ3Aggregation()
			: base("Q3", DataType.Currency, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(DataType.Currency))
		{
		}

		public string Description => Resources.Q3Aggregation_Description;

		public string DisplayName => Resources.Q3Method_DisplayName;

		/// <summary>
		/// The constructor sets ResultType to Currency, so the operator name is "Q3", a dollar
		/// sign, then Currency's string form.
		/// </summary>
		internal override string QueryOperatorName => base.Name + "$" + (ResultType?.ToString());
	}
}
