/*
 * Defines the L95 aggregation over a single Real column, which returns Real and is available under
 * the advanced aggregation license.
 */
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class RealL95Aggregation : InternalAggregationMethod, IPublicMethod
	{
		public string Description => Resources.L95Aggregation_Description;

		public string DisplayName => Resources.L95Aggregation_DisplayName;

		/// <summary>
		/// The suffix is fixed to Real, matching the single input column type passed to the base
		/// constructor.
		/// </summary>
		internal override string QueryOperatorName => base.Name + "$" + (DataType.Real?.ToString());

		public RealL95Aggregation()
			: base("L95", DataType.Real, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(DataType.Real))
		{
		}
	}
}
