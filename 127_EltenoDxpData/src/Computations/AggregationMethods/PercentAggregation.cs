/*
 * Registers a Percent aggregation over Real, Integer, LongInteger and SingleReal columns. Each
 * returns a Real computed by PercentAggregationAccumulator from the value column and a Real
 * percent column.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class PercentAggregation : InternalAggregationMethod, IPublicMethod
	{
		private readonly DataType firstArgumentType;

		internal PercentAggregation(DataType firstArgumentType)
			: base("Percent", DataType.Real, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(firstArgumentType, DataType.Real))
		{
			this.firstArgumentType = firstArgumentType;
		}

		public string Description
		{
			get { return Elteno.Dxp.Data.Properties.Resources.PercentAggregation_Description; }
		}

		public string DisplayName
		{
			get { return Elteno.Dxp.Data.Properties.Resources.PercentAggregation_DisplayName; }
		}

		internal override string QueryOperatorName
		{
			// Appends the first argument's type after a dollar sign, so the operator name of each
			// instance sharing the name depends on its input type.
			get { return Name + "$" + this.firstArgumentType; }
		}

		public static void AddMethods(List<DataMethod> dataMethods)
		{
			dataMethods.Add(new PercentAggregation(DataType.Real));
			dataMethods.Add(new PercentAggregation(DataType.Integer));
			dataMethods.Add(new PercentAggregation(DataType.LongInteger));
			dataMethods.Add(new PercentAggregation(DataType.SingleReal));
		}

		public override IGroupAccumulator CreateGroupAccumulator(IList<DataColumnProperties> arguments)
		{
			// One accumulator class serves all four input types, because it converts the boxed min
			// and max to double itself.
			return new PercentAggregationAccumulator();
		}
	}
}
