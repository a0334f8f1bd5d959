/*
 * Registers the Var aggregation twice: a real version over real columns and a currency version
 * over currency columns. Each returns its input type.
 */
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class RealVarianceAggregation : InternalAggregationMethod, IPublicMethod
	{
		public RealVarianceAggregation()
			: base(
				"Var",
				DataType.Real,
				LicensedFeatures.AdvancedAggregationMethods,
				CalculationType.Columns(DataType.Real))
		{
		}

		public string Description => Properties.Resources.VarianceAggregation_Description;

		public string DisplayName => Properties.Resources.VarianceAggregation_DisplayName;

		internal override string QueryOperatorName
		{
			// Both variants return the bare name Var with no type suffix, so their query operator
			// names are identical and do not show the input type.
			get { return Name; }
		}
	}

	[DoNotUseOutsideAssembly]
	internal class DecimalVarianceAggregation : InternalAggregationMethod, IPublicMethod
	{
		public DecimalVarianceAggregation()
			: base(
				"Var",
				DataType.Currency,
				LicensedFeatures.AdvancedAggregationMethods,
				CalculationType.Columns(DataType.Currency))
		{
		}

		public string Description => Properties.Resources.VarianceAggregation_Description;

		public string DisplayName => Properties.Resources.VarianceAggregation_DisplayName;

		internal override string QueryOperatorName
		{
			get { return Name; }
		}
	}
}
