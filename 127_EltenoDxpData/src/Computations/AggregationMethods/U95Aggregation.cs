/*
 * Registers two U95 aggregations that both produce a real result, one over real columns and one
 * over currency columns.
 */
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class RealU95Aggregation : InternalAggregationMethod, IPublicMethod
	{
		public RealU95Aggregation()
			: base(
				"U95",
				DataType.Real,
				LicensedFeatures.AdvancedAggregationMethods,
				CalculationType.Columns(DataType.Real))
		{
		}

		public string Description => Properties.Resources.U95Aggregation_Description;

		public string DisplayName => Properties.Resources.U95Aggregation_DisplayName;

		/// <summary>
		/// Both U95 variants share the name and the real output type, so the type suffix is what
		/// keeps their operator names apart.
		/// </summary>
		internal override string QueryOperatorName
		{
			get { return Name + "$" + DataType.Real; }
		}
	}

	[DoNotUseOutsideAssembly]
	internal class DecimalU95Aggregation : InternalAggregationMethod, IPublicMethod
	{
		/// <summary>
		/// Takes currency input yet declares a real result.
		/// </summary>
		public DecimalU95Aggregation()
			: base(
				"U95",
				DataType.Real,
				LicensedFeatures.AdvancedAggregationMethods,
				CalculationType.Columns(DataType.Currency))
		{
		}

		public string Description => Properties.Resources.U95Aggregation_Description;

		public string DisplayName => Properties.Resources.U95Aggregation_DisplayName;

		internal override string QueryOperatorName
		{
			get { return Name + "$" + DataType.Currency; }
		}
	}
}
