/*
 * Computes each group's median absolute deviation of decimal values from the whole value list
 * passed to Accumulate. It interpolates the median at position (count - 1) / 2, which relies on
 * the list being in ascending order. It then sorts the absolute deviations and takes their median
 * the same way. Groups never given values stay null.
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
	internal class MedianAbsoluteDeviationDecimalGroupAccumulator : ISortedGroupAccumulator
	{
		private bool[] isNotNull;
		private int resultSize;
		private decimal[] results;
		public IEnumerable<DataValue> GetResults()
		{
			var result = DataValue.Create<decimal>();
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
				results = new decimal[resultSize];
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
					// A single value deviates from itself by zero.
					results[resultIndex] = 0;
					isNotNull[resultIndex] = true;
				}
				else
				{
					int n = count - 1;
					// For four values n = 3, i = 1 and weight = 0.5. Values 1, 2, 4, 10 give
					// median 3 and deviations sorted to 1, 1, 2, 7, for a result of 1.5.
					int i = (int)(n * 0.5);
					decimal weight = n * (decimal)0.5 - i;
					// median values of original set
					decimal x1 = (decimal)values[i];
					decimal x2 = (decimal)values[i + 1];
					decimal median = x1 + weight * (x2 - x1);
					var absoluteDeviations = new ChunkedArray<decimal>(decimal.Zero, values.Count);
					int j = 0;
					foreach (decimal originalValue in (IList<decimal>)values)
					{
						absoluteDeviations[j] = Math.Abs(originalValue - median);
						j++;
					}
					Sorter.Sort(absoluteDeviations);
					x1 = absoluteDeviations[i];
					x2 = absoluteDeviations[i + 1];
					results[resultIndex] = x1 + weight * (x2 - x1);
					isNotNull[resultIndex] = true;
				}
			}
		}
	}
}
