/*
 * Defines the Range aggregation, which returns Real under the advanced aggregation license and is
 * registered for Real, Integer, LongInteger and SingleReal input columns.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class RealRangeAggregation : InternalAggregationMethod, IPublicMethod
	{
		private readonly DataType inputType;

		public string Description => Resources.RangeAggregation_Description;

		public string DisplayName => Resources.RangeAggregation_DisplayName;

		/// <summary>
		/// The input type suffix makes the operator name differ between variants, e.g. one name for
		/// Integer input and another for SingleReal.
		/// </summary>
		internal override string QueryOperatorName => base.Name + "$" + (inputType?.ToString());

		internal RealRangeAggregation(DataType inputType)
			: base("Range", DataType.Real, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(inputType))
		{
			this.inputType = inputType;
		}

		/// <summary>
		/// The result type stays Real whatever the input type, so integer ranges are reported as
		/// Real values.
		/// </summary>
		public static void AddMethods(List<DataMethod> dataMethods)
		{
			dataMethods.Add(new RealRangeAggregation(DataType.Real));
			dataMethods.Add(new RealRangeAggregation(DataType.Integer));
			dataMethods.Add(new RealRangeAggregation(DataType.LongInteger));
			dataMethods.Add(new RealRangeAggregation(DataType.SingleReal));
		}
	}
}
