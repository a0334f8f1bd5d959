/*
 * Registers the Real form of "MeanDeviation": one Real column in and Real out, licensed as an
 * advanced aggregation. Each grouping is computed by a new MeanDeviationGroupAccumulator.
 */
using System.Collections.Generic;

using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class MeanDeviationAggregation : InternalAggregationMethod, IPublicMethod
	{
		public MeanDeviationAggregation()
			: base("MeanDeviation",
			DataType.Real,
			LicensedFeatures.AdvancedAggregationMethods,
			CalculationType.Columns(DataType.Real))
		{ }

		public string Description
		{
			get { return Resources.MeanDeviationAggregation_Description; }
		}

		public string DisplayName
		{
			get { return Resources.MeanDeviationAggregation_DisplayName; }
		}

		/// <summary>
		/// Uses the bare name with no type suffix.
		/// </summary>
		internal override string QueryOperatorName => Name;

		public override IGroupAccumulator CreateGroupAccumulator(IList<DataColumnProperties> arguments)
		{
			// The arguments are not inspected; every call returns a new accumulator with its own
			// state.
			return new MeanDeviationGroupAccumulator();
		}
	}
}
