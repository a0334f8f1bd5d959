/*
 * Defines the Real Sum family plus Sum, Avg and Median aggregations whose results are not Real.
 * RealSumAggregation is registered once per numeric input type and returns Real, while the
 * Currency and TimeSpan classes each take and return their own type. Sum and Avg are always
 * licensed; the TimeSpan median needs the advanced aggregation license.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class RealSumAggregation : InternalAggregationMethod, IPublicMethod
	{
		private readonly DataType inputType;

		public string Description => Resources.SumAggregation_Description;

		public string DisplayName => Resources.SumAggregation_DisplayName;

		/// <summary>
		/// The input type suffix separates the four Real Sum variants, all of which share
		/// ResultType Real.
		/// </summary>
		internal override string QueryOperatorName => base.Name + "$" + (inputType?.ToString());

		internal RealSumAggregation(DataType inputType)
			: base("Sum", DataType.Real, License.Functions.AlwaysEnabled, CalculationType.Columns(inputType))
		{
			this.inputType = inputType;
		}

		/// <summary>
		/// Integer, LongInteger and SingleReal sums are all reported as Real, not in their input
		/// type.
		/// </summary>
		public static void AddMethods(List<DataMethod> dataMethods)
		{
			dataMethods.Add(new RealSumAggregation(DataType.Real));
			dataMethods.Add(new RealSumAggregation(DataType.Integer));
			dataMethods.Add(new RealSumAggregation(DataType.LongInteger));
			dataMethods.Add(new RealSumAggregation(DataType.SingleReal));
		}
	}
	[DoNotUseOutsideAssembly]
	internal class DecimalSumAggregation : InternalAggregationMethod, IPublicMethod
	{
		public string Description => Resources.SumAggregation_Description;

		public string DisplayName => Resources.SumAggregation_DisplayName;

		/// <summary>
		/// ResultType is Currency, the same as the input type, so suffixing the result type also
		/// names the input.
		/// </summary>
		internal override string QueryOperatorName => base.Name + "$" + (ResultType?.ToString());

		public DecimalSumAggregation()
			: base("Sum", DataType.Currency, License.Functions.AlwaysEnabled, CalculationType.Columns(DataType.Currency))
		{
		}
	}
	[DoNotUseOutsideAssembly]
	internal class TimeSpanSumAggregation : InternalAggregationMethod, IPublicMethod
	{
		public string Description => Resources.SumAggregation_Description;

		public string DisplayName => Resources.SumAggregation_DisplayName;

		/// <summary>
		/// ResultType and input are both TimeSpan here, which gives a name distinct from the
		/// Currency and Real Sum variants.
		/// </summary>
		internal override string QueryOperatorName => base.Name + "$" + (ResultType?.ToString());

		public TimeSpanSumAggregation()
			: base("Sum", DataType.TimeSpan, License.Functions.AlwaysEnabled, CalculationType.Columns(DataType.TimeSpan))
		{
		}
	}
	[DoNotUseOutsideAssembly]
	internal class TimeSpanAverageAggregation : InternalAggregationMethod, IPublicMethod
	{
		public string Description => Resources.AverageAggregation_Description;

		public string DisplayName => Resources.AverageAggregation_DisplayName;

		/// <summary>
		/// The TimeSpan suffix separates this Avg from the Real Avg variants, whose suffix is their
		/// numeric input type.
		/// </summary>
		internal override string QueryOperatorName => base.Name + "$" + (ResultType?.ToString());

		public TimeSpanAverageAggregation()
			: base("Avg", DataType.TimeSpan, License.Functions.AlwaysEnabled, CalculationType.Columns(DataType.TimeSpan))
		{
		}
	}
	[DoNotUseOutsideAssembly]
	internal class TimeSpanMedianAggregation : InternalAggregationMethod, IPublicMethod
	{
		public string Description => Resources.MedianAggregation_Description;

		public string DisplayName => Resources.MedianAggregation_DisplayName;

		internal override string QueryOperatorName => base.Name + "$" + (ResultType?.ToString());

		/// <summary>
		/// Unlike the TimeSpan Sum and Avg, this median is gated by the advanced aggregation
		/// license.
		/// </summary>
		public TimeSpanMedianAggregation()
			: base("Median", DataType.TimeSpan, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(DataType.TimeSpan))
		{
		}
	}
}
