/*
 * Computes each group's median absolute deviation as a double for int, long, float or double value
 * lists passed whole to Accumulate. The median is interpolated at position (count - 1) / 2, which
 * relies on ascending order. The absolute deviations are then sorted and their median taken the
 * same way. Groups never given values stay null, and a single value gives 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class MedianAbsoluteDeviationGroupAccumulator : ISortedGroupAccumulator
	{
		private bool[] isNotNull;
		private int resultSize;
		private double[] results;

		public IEnumerable<DataValue> GetResults()
		{
			var result = DataValue.Create<double>();
			for (int i = 0; i < resultSize; i++)
			{
				if (!isNotNull[i])
					result.SetNullValue();
				else
					result.ValidValue = results[i];
				yield return result;
			}
		}

		public void Initialize(int resultCount)
		{
			resultSize = resultCount;
			// Arrays are allocated only on the first call; later calls only change resultSize.
			if (results == null)
			{
				results = new double[resultSize];
				isNotNull = new bool[resultSize];
			}
		}

		public void Terminate()
		{ }

		public void Accumulate(int resultIndex, IList values)
		{
			int count = values.Count;
			if (count > 0)
			{
				if (count == 1)
				{
					results[resultIndex] = 0;
					isNotNull[resultIndex] = true;
				}
				else
				{
					int n = count - 1;
					// With an odd count the weight is 0: five values give n = 4 and i = 2, so
					// values[2] is the median. i + 1 stays in range because count is at least 2
					// here.
					int i = (int)(n * 0.5);
					double weight = n * 0.5 - i;
					// median values of original set
					double x1 = UnboxAndCast(values[i]);
					double x2 = UnboxAndCast(values[i + 1]);
					double median = x1 + weight * (x2 - x1);

					var absoluteDeviations = new ChunkedArray<double>(0.0, values.Count);
					// Each branch walks the list at its own element type. A list of any other type
					// leaves every deviation at zero, so the result is 0.
					if (values is IList<int>)
					{
						int j = 0;
						foreach (int originalValue in (IList<int>)values)
						{
							absoluteDeviations[j] = Math.Abs(originalValue - median);
							j++;
						}
					}
					else if (values is IList<double>)
					{
						int j = 0;
						foreach (double originalValue in (IList<double>)values)
						{
							absoluteDeviations[j] = Math.Abs(originalValue - median);
							j++;
						}
					}
					else if (values is IList<long>)
					{
						int j = 0;
						foreach (long originalValue in (IList<long>)values)
						{
							absoluteDeviations[j] = Math.Abs(originalValue - median);
							j++;
						}
					}
					else if (values is IList<float>)
					{
						int j = 0;
						foreach (float originalValue in (IList<float>)values)
						{
							absoluteDeviations[j] = Math.Abs(originalValue - median);
							j++;
						}
					}
					Sorter.Sort(absoluteDeviations);
					x1 = absoluteDeviations[i];
					x2 = absoluteDeviations[i + 1];
					// Same interpolation as for the median, applied to the sorted deviations.
					results[resultIndex] = x1 + weight * (x2 - x1);
					isNotNull[resultIndex] = true;
				}
			}
		}

		/// <summary>
		/// Checks the boxed type in order and widens it to double; any other object yields 0.
		/// </summary>
		private static double UnboxAndCast(Object obj)
		{
			if (obj is double) return (double)obj;
			if (obj is int) return (int)obj;
			if (obj is long) return (long)obj;
			if (obj is float) return (float)obj;
			return 0;
		}
	}
}
