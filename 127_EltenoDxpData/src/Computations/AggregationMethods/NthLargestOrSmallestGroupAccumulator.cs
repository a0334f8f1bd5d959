/*
 * Picks the nth smallest or nth largest value per group from the value lists passed to Accumulate,
 * treating each list as sorted ascending. The value of n comes from a "First" accumulator on the
 * second argument through Bind, which must run before Accumulate. Terminate makes sure the result
 * arrays exist, so a group that was never accumulated yields null.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class NthLargestOrSmallestGroupAccumulator<T> : ISortedGroupAccumulator, IDependentGroupAccumulator
	{									
		private readonly bool calculateLargest;
		private bool[] isNotNull;
		private int nthIndex;
		private int resultSize;
		private T[] results;

		public NthLargestOrSmallestGroupAccumulator(bool calculateLargest)
		{
			this.calculateLargest = calculateLargest;
		}

		public void Bind(int argumentIndex, IGroupAccumulator[] accumulators)
		{
			// Only the second argument supplies n. When there are several accumulators, the last
			// one read wins.
			if (argumentIndex == 1)
			{
				foreach (IGroupAccumulator acc in accumulators)
				{
					using (IEnumerator<DataValue> enumerator = acc.GetResults().GetEnumerator())
					{
						if (enumerator.MoveNext())
						{
							// just expecting 1 value
							nthIndex = (int)enumerator.Current.ValidValue;
						}
					}
				}

			}
		}

		public IList<string> GetDependencies(int argumentIndex)
		{
			if (argumentIndex == 1)
			{
				return new string[] { "First" };
			}

			return Array.Empty<string>();
		}

		public IEnumerable<DataValue> GetResults()
		{
			DataValue<T> resultDataValue = DataValue.Create<T>();
			
			for (int i = 0; i < resultSize; i++)
			{
				if (!isNotNull[i])
				{
					resultDataValue.SetNullValue();
				}
				else
				{
					resultDataValue.ValidValue = results[i];
				}
				
				yield return resultDataValue;
			}
		}

		public void Initialize(int resultCount)
		{
			this.resultSize = resultCount;
		}

		public void Terminate()
		{
			if (results == null)
			{
				results = new T[resultSize];
				isNotNull = new bool[resultSize];
			}
		}

		public void Accumulate(int resultIndex, IList values)
		{
			// With n zero or negative, nothing is stored and every group stays null.
			if (nthIndex <= 0)
			{
				return;
			}

			if (results == null)
			{
				results = new T[resultSize];
				isNotNull = new bool[resultSize];
			}

			int index = nthIndex - 1;

			if (index < 0)
			{
				return;
			}

			if (values.Count > 0)
			{
				// An n past the end of the list clamps to the last position, which largest mode
				// then maps to index 0. Example with [3, 5, 9]: n = 2 gives 5 in both modes, while
				// n = 5 gives 9 for smallest and 3 for largest.
				if (nthIndex > values.Count)
				{
					index = values.Count - 1;
				}

				// Mirrors the index from the top end, so n = 1 picks the last and largest element.
				if (calculateLargest)
				{
					index = values.Count - 1 - index;
				}

				results[resultIndex] = (T) values[index];
				isNotNull[resultIndex] = true;
			}
		}
	}
}
