/*
 * Computes the mean absolute deviation of TimeSpan values per group, working in ticks. Bind copies
 * each group's count and average from the "Count" and "Avg" accumulators it depends on, keeping
 * the average as ticks. Accumulate adds the absolute tick difference into a decimal sum, Terminate
 * divides by count, and GetResults turns the quotient back into a TimeSpan. Initialize runs first,
 * Bind and SetCursor before Accumulate, and Terminate before GetResults.
 */
using System;
using System.Collections.Generic;

using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class TimeSpanMeanDeviationGroupAccumulator : IDependentGroupAccumulator, IIterativeGroupAccumulator
	{
		private long[] average;
		private int[] count;
		private ExpressionCursor<TimeSpan> cursor;
		private bool[] isNotNull;
		private decimal[] result;
		private int size;
	private static readonly IList<string> dependencies = new[] { "Count", "Avg" };

	public void Bind(int argumentIndex, IGroupAccumulator[] accumulators)
		{
			int i = 0;
			foreach (DataValue dataValue in accumulators[0].GetResults())
			{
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
					average[i] = ((TimeSpan)dataValue.ValidValue).Ticks;
				i++;
			}
		}

		public IList<string> GetDependencies(int argumentIndex)
		{
			return dependencies;
		}

		public IEnumerable<DataValue> GetResults()
		{
	var result = DataValue.Create<TimeSpan>();
			for (int i = 0; i < size; i++)
			{
				if (!isNotNull[i])
					result.SetNullValue();
				else
					result.ValidValue = new TimeSpan((long)this.result[i]);
				yield return result;
			}
		}

		public void Initialize(int resultCount)
		{
			size = resultCount;
			result = new decimal[resultCount];
			average = new long[resultCount];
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
				result[resultIndex] += Math.Abs((decimal)average[resultIndex] - cursor.CurrentValue.Ticks);
		}

		public void SetCursor(IList<IDataRowCompatibleCursor> cursors)
		{
			cursor = cursors[0] as ExpressionCursor<TimeSpan>;
		}
	}
}
