/*
 * Computes the mean absolute deviation of decimal values per group from a mean that is already
 * known. Bind copies each group's count and average from the "Count" and "Avg" accumulators it
 * depends on. Accumulate adds the absolute difference between the average and the current value
 * for each row, and Terminate divides each sum by its count. Initialize must run first, Bind and
 * SetCursor before any Accumulate, and Terminate before GetResults. Values 1, 3, 5 have average 3
 * and deviations summing to 4, giving 4/3.
 */
using System;
using System.Collections.Generic;

using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class DecimalMeanDeviationGroupAccumulator : IDependentGroupAccumulator, IIterativeGroupAccumulator
	{
		private decimal[] average;
		private int[] count;
		private ExpressionCursor<decimal> cursor;
		private bool[] isNotNull;
		private decimal[] result;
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
					average[i] = (decimal)dataValue.ValidValue;
				i++;
			}
		}

		public IList<string> GetDependencies(int argumentIndex)
		{
			return dependencies;
		}

		public IEnumerable<DataValue> GetResults()
		{
	var result = DataValue.Create<decimal>();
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
			result = new decimal[resultCount];
			average = new decimal[resultCount];
			count = new int[resultCount];
			isNotNull = new bool[resultCount];
		}

		public void Terminate()
		{
			for (int i = 0; i < size; i++)
			{
				// Null groups are skipped, so their sums are never divided.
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
			cursor = cursors[0] as ExpressionCursor<decimal>;
		}
	}
}
