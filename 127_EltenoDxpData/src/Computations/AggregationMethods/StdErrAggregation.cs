/*
 * Defines StdErr aggregations for Real and Currency columns, both of which return Real and require
 * the advanced aggregation license.
 */
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class RealStdErrAggregation : InternalAggregationMethod, IPublicMethod
	{
		public string Description => Resources.StdErrAggregation_Description;

		public string DisplayName => Resources.StdErrAggregation_DisplayName;

		/// <summary>
		/// The Real suffix distinguishes this class from the Currency variant, which shares the
		/// "StdErr" name.
		/// </summary>
		internal override string QueryOperatorName => base.Name + "$" + (DataType.Real?.ToString());

		public RealStdErrAggregation()
			: base("StdErr", DataType.Real, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(DataType.Real))
		{
		}
	}
	[DoNotUseOutsideAssembly]
	internal class DecimalStdErrAggregation : InternalAggregationMethod, IPublicMethod
	{
		public string Description => Resources.StdErrAggregation_Description;

		public string DisplayName => Resources.StdErrAggregation_DisplayName;

		internal override string QueryOperatorName => base.Name + "$" + (DataType.Currency?.ToString());

		/// <summary>
		/// Currency input still yields a Real result, so the suffix comes from the input type
		/// rather than from ResultType.
		/// </summary>
		public DecimalStdErrAggregation()
			: base("StdErr", DataType.Real, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(DataType.Currency))
		{
		}
	}
}
