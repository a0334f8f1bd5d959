/*
 * Registers a Percent aggregation for DateTime, Date and Time columns. Each takes the time column
 * plus a Real percent column and returns the same time type. Every instance builds a
 * PercentDateTimeAggregationAccumulator bound to its own argument type.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class PercentDateTimeAggregation : InternalAggregationMethod, IPublicMethod
	{
		private readonly DataType argumentType;

		internal PercentDateTimeAggregation(DataType inputAndOutput)
			: base("Percent", inputAndOutput, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(inputAndOutput, DataType.Real))
		{
			this.argumentType = inputAndOutput;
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
			// The argument type follows a dollar sign, so each of the three instances sharing the
			// name gets an operator name based on its type.
			get { return Name + "$" + this.argumentType; }
		}

		public static void AddMethods(List<DataMethod> dataMethods)
		{
			dataMethods.Add(new PercentDateTimeAggregation(DataType.DateTime));
			dataMethods.Add(new PercentDateTimeAggregation(DataType.Date));
			dataMethods.Add(new PercentDateTimeAggregation(DataType.Time));
		}

		public override IGroupAccumulator CreateGroupAccumulator(IList<DataColumnProperties> arguments)
		{
			return new PercentDateTimeAggregationAccumulator(this.argumentType);
		}
	}
}
