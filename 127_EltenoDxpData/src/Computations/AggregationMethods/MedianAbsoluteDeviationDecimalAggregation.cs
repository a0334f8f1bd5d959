/*
 * Registers the Currency form of "MedianAbsoluteDeviation": one Currency column in and Currency
 * out, licensed as an advanced aggregation and computed by
 * MedianAbsoluteDeviationDecimalGroupAccumulator.
 */
using System.Collections.Generic;

using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class MedianAbsoluteDeviationDecimalAggregation : InternalAggregationMethod, IPublicMethod
	{
		public MedianAbsoluteDeviationDecimalAggregation()
			: base("MedianAbsoluteDeviation",
			DataType.Currency,
			LicensedFeatures.AdvancedAggregationMethods,
			CalculationType.Columns(DataType.Currency))
		{ }

		public string Description
		{
			get { return Resources.MedianAbsoluteDeviationAggregation_Description; }
		}

		public string DisplayName
		{
			get { return Resources.MedianAbsoluteDeviationAggregation_DisplayName; }
		}

		/// <summary>
		/// Appends Currency so this name differs from the numeric variants that share the base
		/// name.
		/// </summary>
		internal override string QueryOperatorName => Name + "$" + DataType.Currency;

		public override IGroupAccumulator CreateGroupAccumulator(IList<DataColumnProperties> arguments)
		{
			// Each call returns a new accumulator; the arguments are not used.
			return new MedianAbsoluteDeviationDecimalGroupAccumulator();
		}
	}
}
