/*
 * Computes a trimmed mean per group. The aggregation registers Real, Integer, LongInteger and
 * SingleReal variants whose second argument is the trim percentage. Its accumulator drops a share
 * of values from both ends of each group's list and averages the rest. Bind takes the percentage
 * from a First dependency on argument 1 before Accumulate receives each group's values; GetResults
 * then yields one value per group, null where nothing was accumulated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class TrimmedMeanAccumulator : ISortedGroupAccumulator, IGroupAccumulator, IDependentGroupAccumulator
	{
		private bool[] isNotNull;

		private int resultSize;

		private double[] results;

		private double trim;

		/// <summary>
		/// Only argument 1 has a dependency. Each accumulator's first value is read as a
		/// percentage, so 20 becomes trim 0.2, and a later accumulator overwrites an earlier one.
		/// </summary>
		public void Bind(int argumentIndex, IGroupAccumulator[] accumulators)
		{
			if (argumentIndex != 1)
			{
				return;
			}
			foreach (IGroupAccumulator groupAccumulator in accumulators)
			{
				using IEnumerator<DataValue> enumerator = groupAccumulator.GetResults().GetEnumerator();
				if (enumerator.MoveNext())
				{
					trim = (double)enumerator.Current.ValidValue / 100.0;
				}
			}
		}

		public IList<string> GetDependencies(int argumentIndex)
		{
			if (argumentIndex == 1)
			{
				return new string[1] { "First" };
			}
			return Array.Empty<string>();
		}

		public IEnumerable<DataValue> GetResults()
		{
			DataValue<double> result = DataValue.Create<double>();
			int i = 0;
			while (i < resultSize)
			{
				if (!isNotNull[i])
				{
					result.SetNullValue();
				}
				else
				{
					result.ValidValue = results[i];
				}
				yield return result;
				i++;
			}
		}

		/// <summary>
		/// The arrays are created on the first call only; later calls change resultSize alone.
		/// </summary>
		public void Initialize(int resultCount)
		{
			resultSize = resultCount;
			if (results == null)
			{
				results = new double[resultSize];
				isNotNull = new bool[resultSize];
			}
		}

		public void Terminate()
		{
		}

		public void Accumulate(int resultIndex, IList values)
		{
			// An empty list, or a trim outside [0, 1), leaves the group null.
			if (values.Count <= 0 || !(0.0 <= trim) || !(trim < 1.0))
			{
				return;
			}
			if (values.Count == 1)
			{
				results[resultIndex] = UnboxAndCast(values[0]);
				isNotNull[resultIndex] = true;
				return;
			}
			// Example: 10 values at trim 0.2 give start 1 and end 9, so the 8 middle values are
			// averaged.
			int start = (int)((double)values.Count * trim / 2.0);
			int end = values.Count - start;
			if (start > end)
			{
				return;
			}
			double sum = 0.0;
			// Only int, double, long and float lists are summed; any other list type leaves sum at
			// zero.
			if (values is IList<int> intValues)
			{
				for (int i = start; i < end; i++)
				{
					sum += (double)intValues[i];
				}
			}
			else if (values is IList<double> doubleValues)
			{
				for (int i = start; i < end; i++)
				{
					sum += doubleValues[i];
				}
			}
			else if (values is IList<long> longValues)
			{
				for (int i = start; i < end; i++)
				{
					sum += (double)longValues[i];
				}
			}
			else if (values is IList<float> floatValues)
			{
				for (int i = start; i < end; i++)
				{
					sum += (double)floatValues[i];
				}
			}
			results[resultIndex] = sum / (double)(end - start);
			isNotNull[resultIndex] = true;
		}

		/// <summary>
		/// Boxed values of any other type become 0.0.
		/// </summary>
		private static double UnboxAndCast(object obj)
		{
			if (obj is double)
			{
				return (double)obj;
			}
			if (obj is int)
			{
				return (int)obj;
			}
			if (obj is long)
			{
				return (long)obj;
			}
			if (obj is float)
			{
				return (float)obj;
			}
			return 0.0;
		}
	}
	[DoNotUseOutsideAssembly]
	internal class TrimmedMeanAggregation : InternalAggregationMethod, IPublicMethod
	{
		private readonly DataType firstArgumentType;

		public string Description => Resources.TrimmedMeanAggregation_Description;

		public string DisplayName => Resources.TrimmedMeanAggregation_DisplayName;

		internal override string QueryOperatorName => base.Name + "$" + (firstArgumentType?.ToString());

		/// <summary>
		/// The second column, always Real, carries the trim percentage that Bind reads.
		/// </summary>
		private TrimmedMeanAggregation(DataType firstArgumentType)
			: base("TrimmedMean", DataType.Real, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(firstArgumentType, DataType.Real))
		{
			this.firstArgumentType = firstArgumentType;
		}

		public static void AddMethods(List<DataMethod> dataMethods)
		{
			dataMethods.Add(new TrimmedMeanAggregation(DataType.Real));
			dataMethods.Add(new TrimmedMeanAggregation(DataType.Integer));
			dataMethods.Add(new TrimmedMeanAggregation(DataType.LongInteger));
			dataMethods.Add(new TrimmedMeanAggregation(DataType.SingleReal));
		}

		public override IGroupAccumulator CreateGroupAccumulator(IList<DataColumnProperties> arguments)
		{
			return new TrimmedMeanAccumulator();
		}
	}
}
