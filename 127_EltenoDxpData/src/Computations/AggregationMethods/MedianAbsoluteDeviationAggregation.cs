/*
 * Registers "MedianAbsoluteDeviation" for Real, Integer, LongInteger and SingleReal input columns,
 * each returning Real and licensed as an advanced aggregation. Every instance creates a
 * MedianAbsoluteDeviationGroupAccumulator, which reads the group's values at whichever of these
 * element types it receives.
 */
using System.Collections.Generic;

using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class MedianAbsoluteDeviationAggregation : InternalAggregationMethod, IPublicMethod
	{
		private readonly DataType inputType;

		internal MedianAbsoluteDeviationAggregation(DataType inputType)
			: base("MedianAbsoluteDeviation",
			DataType.Real,
			LicensedFeatures.AdvancedAggregationMethods,
			CalculationType.Columns(inputType))
		{
			this.inputType = inputType;
		}

		public string Description
		{
			get { return Resources.MedianAbsoluteDeviationAggregation_Description; }
		}

		public string DisplayName
		{
			get { return Resources.MedianAbsoluteDeviationAggregation_DisplayName; }
		}

		/// <summary>
		/// Appends the input type, because all four instances share the name and the result type.
		/// </summary>
		internal override string QueryOperatorName => Name + "$" + inputType;

		public static void AddMethods(List<DataMethod> dataMethods)
		{
			dataMethods.Add(new MedianAbsoluteDeviationAggregation(DataType.Real));
			dataMethods.Add(new MedianAbsoluteDeviationAggregation(DataType.Integer));
			dataMethods.Add(new MedianAbsoluteDeviationAggregation(DataType.LongInteger));
			dataMethods.Add(new MedianAbsoluteDeviationAggregation(DataType.SingleReal));
		}

		public override IGroupAccumulator CreateGroupAccumulator(IList<DataColumnProperties> arguments)
		{
			// One accumulator class serves all four input types; the arguments are not inspected.
			return new MedianAbsoluteDeviationGroupAccumulator();
		}
	}
}
