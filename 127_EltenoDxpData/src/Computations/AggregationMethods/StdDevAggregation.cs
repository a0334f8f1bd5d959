/*
 * Defines three StdDev aggregations keyed by input type: Currency and Real inputs produce Real
 * results, while TimeSpan input produces a TimeSpan result. Only the TimeSpan variant supplies its
 * own accumulator, which depends on group counts and averages. All three share one description and
 * display name and require the advanced aggregation license.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class DecimalStdDevAggregation : InternalAggregationMethod, IPublicMethod
	{
		public string Description => Resources.StdDevAggregation_Description;

		public string DisplayName => Resources.StdDevAggregation_DisplayName;

		/// <summary>
		/// The suffix is the input type, Currency, not the Real result type, and this keeps the
		/// name apart from the Real variant's.
		/// </summary>
		internal override string QueryOperatorName => base.Name + "$" + (DataType.Currency?.ToString());

		public DecimalStdDevAggregation()
			: base("StdDev", DataType.Real, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(DataType.Currency))
		{
		}
	}
	[DoNotUseOutsideAssembly]
	internal class RealStdDevAggregation : InternalAggregationMethod, IPublicMethod
	{
		public string Description => Resources.StdDevAggregation_Description;

		public string DisplayName => Resources.StdDevAggregation_DisplayName;

		internal override string QueryOperatorName => base.Name + "$" + (DataType.Real?.ToString());

		public RealStdDevAggregation()
			: base("StdDev", DataType.Real, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(DataType.Real))
		{
		}
	}
	[DoNotUseOutsideAssembly]
	internal class TimeSpanStdDevAggregation : InternalAggregationMethod, IPublicMethod
	{
		public string Description => Resources.StdDevAggregation_Description;

		public string DisplayName => Resources.StdDevAggregation_DisplayName;

		internal override string QueryOperatorName => base.Name + "$" + (DataType.TimeSpan?.ToString());

		public TimeSpanStdDevAggregation()
			: base("StdDev", DataType.TimeSpan, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(DataType.TimeSpan))
		{
		}

		/// <summary>
		/// The arguments are ignored; a new accumulator per call keeps each aggregation's group
		/// state separate.
		/// </summary>
		public override IGroupAccumulator CreateGroupAccumulator(IList<DataColumnProperties> arguments)
		{
			return new TimeSpanStdDevGroupAccumulator();
		}
	}
}
