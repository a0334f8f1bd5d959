/*
 * Registers an aggregation named "LOF" over one Currency column with a Currency result, gated by
 * the advanced-aggregation license, with resource-backed display text.
 */
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class DecimalLOFAggregation : InternalAggregationMethod, IPublicMethod
	{
		public DecimalLOFAggregation()
			: base("LOF",
			DataType.Currency,
			LicensedFeatures.AdvancedAggregationMethods,
			CalculationType.Columns(DataType.Currency))
		{ }

		public string Description
		{
			get { return Resources.LOFAggregation_Description; }
		}

		public string DisplayName
		{
			get { return Resources.LOFAggregation_DisplayName; }
		}


		internal override string QueryOperatorName
		{
			// Appends "$" and the result type to the name, so this Currency variant has its own
			// operator name.
			get { return Name + "$" + ResultType; }
		}
	}
}
