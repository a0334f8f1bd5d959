/*
 * Computes a per-group sample standard deviation of TimeSpan values in ticks, using decimals and a
 * per-group scale factor to avoid overflow. Initialize sizes the arrays, Bind copies each group's
 * Count and Avg results, Accumulate adds the current row's squared deviation, Terminate turns each
 * sum into a deviation, and GetResults yields it. A group gives null if its count or average is
 * null, it has fewer than two rows, or its result exceeds Int64 ticks.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class TimeSpanStdDevGroupAccumulator : IDependentGroupAccumulator, IGroupAccumulator, IIterativeGroupAccumulator
	{
		/// <summary>
		/// This is the largest stored deviation, 10^13 ticks, before the group is rescaled by a
		/// power of ten.
		/// </summary>
		private static readonly decimal MaxValue = new decimal(10000000000000L);

		/// <summary>
		/// Ceiling for a group's running sum of squares; once it is exceeded, Accumulate shrinks
		/// the sum and grows the factor.
		/// </summary>
		private static readonly decimal MaxSum = new decimal(-402653184, -1613725636, 54210108, isNegative: false, 0);

		/// <summary>
		/// Bind reads the accumulators in this order: index 0 as Count and index 1 as Avg.
		/// </summary>
		private static readonly IList<string> dependencies = new string[2] { "Count", "Avg" };

		private decimal[] average;

		private int[] count;

		private ExpressionCursor<TimeSpan> cursor;

		private decimal[] factor;

		private bool[] isNotNull;

		private decimal[] result;

		private int size;

		public void Bind(int argumentIndex, IGroupAccumulator[] accumulators)
		{
			int index = 0;
			// Grows the arrays when Count yields more groups than Initialize allocated, then
			// resets every factor to one.
			foreach (DataValue countValue in accumulators[0].GetResults())
			{
				if (index >= count.Length)
				{
					int suggestedResizeSize = AggregationMethod.GetSuggestedResizeSize(count.Length);
					Array.Resize(ref count, suggestedResizeSize);
					Array.Resize(ref average, suggestedResizeSize);
					Array.Resize(ref isNotNull, suggestedResizeSize);
					Array.Resize(ref factor, suggestedResizeSize);
					for (int i = 0; i < suggestedResizeSize; i++)
					{
						factor[i] = decimal.One;
					}
				}
				isNotNull[index] = countValue.HasValidValue;
				count[index] = (int)countValue.ValidValue;
				index++;
			}
			index = 0;
			foreach (DataValue averageValue in accumulators[1].GetResults())
			{
				isNotNull[index] = isNotNull[index] && averageValue.HasValidValue;
				if (averageValue.HasValidValue)
				{
					average[index] = ((TimeSpan)averageValue.ValidValue).Ticks;
				}
				index++;
			}
		}

		public IList<string> GetDependencies(int argumentIndex)
		{
			return dependencies;
		}

		public IEnumerable<DataValue> GetResults()
		{
			DataValue<TimeSpan> result = DataValue.Create<TimeSpan>();
			int i = 0;
			while (i < size)
			{
				if (!isNotNull[i])
				{
					result.SetNullValue();
				}
				else
				{
					try
					{
						result.ValidValue = new TimeSpan(Convert.ToInt64(this.result[i]));
					}
					catch (OverflowException)
					{
						result.SetNullValue();
					}
				}
				yield return result;
				i++;
			}
		}

		public void Initialize(int resultCount)
		{
			size = resultCount;
			result = new decimal[resultCount];
			average = new decimal[resultCount];
			count = new int[resultCount];
			isNotNull = new bool[resultCount];
			factor = new decimal[resultCount];
			for (int i = 0; i < resultCount; i++)
			{
				factor[i] = decimal.One;
			}
		}

		public void Terminate()
		{
			for (int i = 0; i < size; i++)
			{
				if (isNotNull[i])
				{
					if (count[i] <= 1)
					{
						isNotNull[i] = false;
					}
					else
					{
						// Example: ticks 10, 20 and 30 with average 20 and factor 1 give a sum of
						// 200; dividing by 2 gives 100, whose square root is 10 ticks.
						result[i] = factor[i] * (decimal)Math.Sqrt((double)(result[i] / (decimal)(count[i] - 1)));
					}
				}
			}
		}

		void IIterativeGroupAccumulator.Accumulate(int resultIndex)
		{
			try
			{
				if (!isNotNull[resultIndex])
				{
					return;
				}
				// Deviations are stored divided by the group's factor, so result holds the sum of
				// squares in units of the factor squared.
				decimal deviation = ((decimal)cursor.CurrentValue.Ticks - average[resultIndex]) / factor[resultIndex];
				if (deviation < decimal.Zero)
				{
					deviation = -deviation;
				}
				if (deviation > MaxValue)
				{
					// Example: a deviation of 5×10^14 gives a ratio of 50 and log10 ≈ 1.7,
					// truncated to 1, plus one, so scale is 100; earlier squares are divided by
					// 10,000 and the factor grows a hundredfold.
					decimal scale = (decimal)Math.Pow(10.0, (int)Math.Log10((double)(deviation / MaxValue)) + 1);
					result[resultIndex] /= scale * scale;
					deviation /= scale;
					factor[resultIndex] *= scale;
				}
				result[resultIndex] += deviation * deviation;
				if (result[resultIndex] > MaxSum)
				{
					factor[resultIndex] *= 10m;
					result[resultIndex] /= 100m;
				}
			}
			catch (OverflowException)
			{
			}
		}

		void IIterativeGroupAccumulator.SetCursor(IList<IDataRowCompatibleCursor> cursors)
		{
			cursor = (cursors[0] as ExpressionCursor<TimeSpan>);
		}
	}
}
