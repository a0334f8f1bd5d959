/*
 * Computes the mean absolute deviation of double values per group from a mean that is already
 * known. Bind copies each group's count and average from the "Count" and "Avg" accumulators it
 * depends on. Accumulate adds the absolute difference between the average and the current value
 * per row, and Terminate divides each sum by its count. Initialize runs first, Bind and SetCursor
 * before Accumulate, and Terminate before GetResults. Values 2, 4, 9 have average 5, deviations 3,
 * 1, 4 and a result of 8/3.
 */
using System;
using System.Collections.Generic;

using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class MeanDeviationGroupAccumulator : IDependentGroupAccumulator, IIterativeGroupAccumulator
	{
		private double[] average;
		private int[] count;
		private ExpressionCursor<double> cursor;
		private bool[] isNotNull;
		private double[] result;
		private int size;
	private static readonly IList<string> dependencies = new[] { "Count", "Avg" };

	public void Bind(int argumentIndex, IGroupAccumulator[] accumulators)
		{
			int i = 0;
			foreach (DataValue dataValue in accumulators[0].GetResults())
			{
				// Grows count, average and isNotNull when the Count accumulator yields more values
				// than were allocated.
				if (i >= count.Length)
				{
					int newSize = AggregationMethod.GetSuggestedResizeSize(count.Length);
					Array.Resize(ref count, newSize);
					Array.Resize(ref average, newSize);
					Array.Resize(ref isNotNull, newSize);
				}
				isNotNull[i] = dataValue.HasValidValue;
				count[i] = (int)dataValue.ValidValue;
				i++;
			}
			i = 0;
			foreach (DataValue dataValue in accumulators[1].GetResults())
			{
				// A group stays non-null only when both its count and its average are valid.
				isNotNull[i] &= dataValue.HasValidValue;
				if (dataValue.HasValidValue)
					average[i] = (double)dataValue.ValidValue;
				i++;
			}
		}

		public IList<string> GetDependencies(int argumentIndex)
		{
			return dependencies;
		}

		public IEnumerable<DataValue> GetResults()
		{
	// One DataValue object is reused and changed for every yielded item, so each item must be read
	// before the enumeration moves on.
	var result = DataValue.Create<double>();
			for (int i = 0; i < size; i++)
			{
				if (!isNotNull[i])
					result.SetNullValue();
				else
					result.ValidValue = this.result[i];
				yield return result;
			}
		}

		public void Initialize(int resultCount)
		{
			size = resultCount;
			result = new double[resultCount];
			average = new double[resultCount];
			count = new int[resultCount];
			isNotNull = new bool[resultCount];
		}

		public void Terminate()
		{
			for (int i = 0; i < size; i++)
			{
				if (isNotNull[i])
					result[i] /= count[i];
			}
		}

		public void Accumulate(int resultIndex)
		{
			if (isNotNull[resultIndex])
				result[resultIndex] += Math.Abs(average[resultIndex] - cursor.CurrentValue);
		}

		public void SetCursor(IList<IDataRowCompatibleCursor> cursors)
		{
			cursor = cursors[0] as ExpressionCursor<double>;
		}
	}
}
