/*
 * Registers an NthLargest aggregation for ten numeric, time and string types. Each takes the value
 * column plus an integer column that holds n. Evaluation goes through a
 * NthLargestOrSmallestGroupAccumulator created in largest mode, whose element type follows the
 * data type given at construction.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class NthLargestAggregation : InternalAggregationMethod, IPublicMethod
	{
		private readonly DataType dataType;

		internal NthLargestAggregation(DataType dataType)
			: base(
				"NthLargest", dataType, LicensedFeatures.AdvancedAggregationMethods,
				CalculationType.Columns(dataType, DataType.Integer))
		{
			// Kept because CreateGroupAccumulator chooses the element type from this field rather
			// than from the arguments it receives.
			this.dataType = dataType;
		}

		public string Description
		{
			get { return Elteno.Dxp.Data.Properties.Resources.NthLargestAggregation_Description; }
		}

		public string DisplayName
		{
			get { return Elteno.Dxp.Data.Properties.Resources.NthLargestAggregation_DisplayName; }
		}

		internal override string QueryOperatorName
		{
			get { return Name; }
		}

		public static void AddMethods(List<DataMethod> dataMethods)
		{
			dataMethods.Add(new NthLargestAggregation(DataType.Real));
			dataMethods.Add(new NthLargestAggregation(DataType.Integer));
			dataMethods.Add(new NthLargestAggregation(DataType.SingleReal));
			dataMethods.Add(new NthLargestAggregation(DataType.LongInteger));
			dataMethods.Add(new NthLargestAggregation(DataType.Currency));
			dataMethods.Add(new NthLargestAggregation(DataType.TimeSpan));
			// DateTime, Date and Time each get their own instance, but all three share DateTime
			// storage in the accumulator.
			dataMethods.Add(new NthLargestAggregation(DataType.DateTime));
			dataMethods.Add(new NthLargestAggregation(DataType.Date));
			dataMethods.Add(new NthLargestAggregation(DataType.Time));
			dataMethods.Add(new NthLargestAggregation(DataType.String));
		}

		public override IGroupAccumulator CreateGroupAccumulator(IList<DataColumnProperties> arguments)
		{
			if (dataType == DataType.Real)
			{
				return new NthLargestOrSmallestGroupAccumulator<double>(true);
			}
			
			// The checks run in order. TimeSpan is tested before the IsTime branch, which then
			// covers the remaining time types.
			if (dataType == DataType.SingleReal)
			{
				return new NthLargestOrSmallestGroupAccumulator<float>(true);
			}
			
			if (dataType == DataType.Integer)
			{
				return new NthLargestOrSmallestGroupAccumulator<int>(true);
			}
			
			if (dataType == DataType.LongInteger)
			{
				return new NthLargestOrSmallestGroupAccumulator<long>(true);
			}
			
			if (dataType == DataType.Currency)
			{
				return new NthLargestOrSmallestGroupAccumulator<decimal>(true);
			}
			
			if (dataType == DataType.TimeSpan)
			{
				return new NthLargestOrSmallestGroupAccumulator<TimeSpan>(true);
			}
			
			if (dataType.IsTime)
			{
				return new NthLargestOrSmallestGroupAccumulator<DateTime>(true);
			}
			
			if (dataType == DataType.String)
			{
				return new NthLargestOrSmallestGroupAccumulator<string>(true);
			}

			// Any data type not matched above, such as Boolean, throws here.
			throw new ArgumentException("Illegal type for accumulator for NthLargestAggregation");
		}
	}
}
