/*
 * Registers an aggregation named "LAV" that takes one Currency column and returns Currency. It is
 * gated by the advanced-aggregation license and supplies resource-backed display text and a query
 * operator name.
 */
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class DecimalLAVAggregation : InternalAggregationMethod, IPublicMethod
	{
		public DecimalLAVAggregation()
			: base("LAV",
			DataType.Currency,
			LicensedFeatures.AdvancedAggregationMethods,
			CalculationType.Columns(DataType.Currency))
		{ }

		public override bool Abstraction
		{
			get { return false; }
		}

		public string Description
		{
			get { return Resources.LAVAggregation_Description; }
		}

		public string DisplayName
		{
			get { return Resources.LAVAggregation_DisplayName; }
		}


		internal override string QueryOperatorName
		{
			// Yields "LAV$" followed by the result type's string form.
			get { return Name + "$" + ResultType; }
		}
	}
}
