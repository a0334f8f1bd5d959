/*
 * Registers the TimeSpan form of "MeanDeviation": one TimeSpan column in and TimeSpan out,
 * licensed as an advanced aggregation. Each grouping is computed by a new
 * TimeSpanMeanDeviationGroupAccumulator.
 */
using System;
using System.Collections.Generic;

using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class TimeSpanMeanDeviationAggregation : InternalAggregationMethod, IPublicMethod
	{
		public TimeSpanMeanDeviationAggregation()
			: base("MeanDeviation",
			DataType.TimeSpan,
			LicensedFeatures.AdvancedAggregationMethods,
			CalculationType.Columns(DataType.TimeSpan))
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
			return new TimeSpanMeanDeviationGroupAccumulator();
		}
	}
}
