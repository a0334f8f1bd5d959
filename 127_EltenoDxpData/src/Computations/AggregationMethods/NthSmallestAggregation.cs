/*
 * Registers an NthSmallest aggregation for ten numeric, time and string types, each taking the
 * value column and an integer column with n. Group evaluation goes to a
 * NthLargestOrSmallestGroupAccumulator in smallest mode, typed by the data type stored at
 * construction. It mirrors NthLargestAggregation and differs only in that mode flag and its texts.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class NthSmallestAggregation : InternalAggregationMethod, IPublicMethod
	{
		private readonly DataType dataType;

		internal NthSmallestAggregation(DataType dataType) : 
			base("NthSmallest", dataType, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(dataType, DataType.Integer))
		{
			// CreateGroupAccumulator branches on this field and ignores the column properties it
			// is given.
			this.dataType = dataType;
		}

		public string Description
		{
			get { return Elteno.Dxp.Data.Properties.Resources.NthSmallestAggregation_Description; }
		}

		public string DisplayName
		{
			get { return Elteno.Dxp.Data.Properties.Resources.NthSmallestAggregation_DisplayName; }
		}

		internal override string QueryOperatorName
		{
			get { return Name; }
		}

		public static void AddMethods(List<DataMethod> dataMethods)
		{
			dataMethods.Add(new NthSmallestAggregation(DataType.Real));
			dataMethods.Add(new NthSmallestAggregation(DataType.Integer));
			dataMethods.Add(new NthSmallestAggregation(DataType.SingleReal));
			dataMethods.Add(new NthSmallestAggregation(DataType.LongInteger));
			dataMethods.Add(new NthSmallestAggregation(DataType.Currency));
			dataMethods.Add(new NthSmallestAggregation(DataType.TimeSpan));
			dataMethods.Add(new NthSmallestAggregation(DataType.DateTime));
			dataMethods.Add(new NthSmallestAggregation(DataType.Date));
			dataMethods.Add(new NthSmallestAggregation(DataType.Time));
			dataMethods.Add(new NthSmallestAggregation(DataType.String));
		}

		public override IGroupAccumulator CreateGroupAccumulator(IList<DataColumnProperties> arguments)
		{
			if (dataType == DataType.Real)
			{
				// False selects smallest mode, where n = 1 reads the first element of the group's
				// ascending list.
				return new NthLargestOrSmallestGroupAccumulator<double>(false);
			}
			
			if (dataType == DataType.SingleReal)
			{
				return new NthLargestOrSmallestGroupAccumulator<float>(false);
			}
			
			if (dataType == DataType.Integer)
			{
				return new NthLargestOrSmallestGroupAccumulator<int>(false);
			}
			
			if (dataType == DataType.LongInteger)
			{
				return new NthLargestOrSmallestGroupAccumulator<long>(false);
			}
			
			if (dataType == DataType.Currency)
			{
				return new NthLargestOrSmallestGroupAccumulator<decimal>(false);
			}
			
			if (dataType == DataType.TimeSpan)
			{
				return new NthLargestOrSmallestGroupAccumulator<TimeSpan>(false);
			}
			
			// Date, DateTime and Time all reach this branch and store DateTime values; TimeSpan is
			// matched earlier.
			if (dataType.IsTime)
			{
				return new NthLargestOrSmallestGroupAccumulator<DateTime>(false);
			}
			
			if (dataType == DataType.String)
			{
				return new NthLargestOrSmallestGroupAccumulator<string>(false);
			}

			// Booleans and any other unmatched type end here.
			throw new ArgumentException("Illegal type for accumulator for NthSmallestAggregation");
		}
	}
}
