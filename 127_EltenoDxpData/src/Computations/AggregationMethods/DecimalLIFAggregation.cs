/*
 * Registers an aggregation named "LIF" over one Currency column with a Currency result, gated by
 * the advanced-aggregation license, with resource-backed display text.
 */
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class DecimalLIFAggregation : InternalAggregationMethod, IPublicMethod
	{
		public DecimalLIFAggregation()
			: base("LIF",
			DataType.Currency,
			LicensedFeatures.AdvancedAggregationMethods,
			CalculationType.Columns(DataType.Currency))
		{ }

		public string Description
		{
			get { return Resources.LIFAggregation_Description; }
		}

		public string DisplayName
		{
			get { return Resources.LIFAggregation_DisplayName; }
		}


		internal override string QueryOperatorName
		{
			// Appends "$" and the result type to the name, so this Currency variant has its own
			// operator name.
			get { return Name + "$" + ResultType; }
		}
	}
}
