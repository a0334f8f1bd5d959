/*
 * Interpolates a percent point between each group's minimum and maximum, using the results of
 * other accumulators rather than reading rows. GetDependencies asks for Max and Min on the value
 * argument and First on the percent argument. Bind then stores those accumulators, and it must run
 * before GetResults.
 */
using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class PercentAggregationAccumulator : IDependentGroupAccumulator
	{
		private IGroupAccumulator[] minMaxAccumulators;
		private IGroupAccumulator[] percentAccumulators;

		public void Bind(int argumentIndex, IGroupAccumulator[] accumulators)
		{
			if (argumentIndex == 0)
			{
				this.minMaxAccumulators = accumulators;
			}
			else
			{
				this.percentAccumulators = accumulators;
			}
		}

		public IList<string> GetDependencies(int argumentIndex)
		{
			if (argumentIndex == 0)
			{
				// The order matters: GetResults reads index 0 as the maximum and index 1 as the
				// minimum.
				return new string[] { "Max", "Min" };
			}

			return new string[] { "First" };
		}

		public IEnumerable<DataValue> GetResults()
		{
			using (IEnumerator<DataValue> percentEnum = this.percentAccumulators[0].GetResults().GetEnumerator())
			{
				using (IEnumerator<DataValue> maxEnum = this.minMaxAccumulators[0].GetResults().GetEnumerator())
				{
					using (IEnumerator<DataValue> minEnum = this.minMaxAccumulators[1].GetResults().GetEnumerator())
					{
						DataValue<double> resultDataValue = DataValue.Create<double>();
						// Enumeration stops at the shortest of the three sequences. If any of them
						// is empty, nothing is yielded.
						if (percentEnum.MoveNext() && maxEnum.MoveNext() && minEnum.MoveNext())
						{
							DataValue<double> percentValue = (DataValue<double>)percentEnum.Current;
							DataValue maxValue = maxEnum.Current;
							DataValue minValue = minEnum.Current;
							do
							{
								// A null percent, maximum or minimum makes that group's result
								// null.
								if (!percentValue.HasValidValue || !maxValue.HasValidValue || !minValue.HasValidValue)
								{
									resultDataValue.SetNullValue();
								}
								else
								{
									double maxValueDouble = UnboxAndCast(maxValue.ValidValue);
									double minValueDouble = UnboxAndCast(minValue.ValidValue);
									// Example: min 10, max 30 and percent 25 give 10 + 25 * 20 /
									// 100 = 15. A percent of 0 gives the minimum and 100 gives the
									// maximum.
									resultDataValue.ValidValue = minValueDouble + (percentValue.ValidValue * (maxValueDouble - minValueDouble) / 100.0);
								}

								yield return resultDataValue;
							} while (percentEnum.MoveNext() && maxEnum.MoveNext() && minEnum.MoveNext());
						}
					}
				}
			}
		}

		public void Initialize(int resultCount)
		{
		}
		public void Terminate()
		{
		}

		/// <summary>
		/// Handles boxed double, int, long and float values; any other boxed type yields 0.
		/// </summary>
		private static double UnboxAndCast(object obj)
		{
			if (obj is double)
			{
				return (double)obj;
			}
			else if (obj is int)
			{
				return (double)(int)obj;
			}
			else if (obj is long)
			{
				return (double)(long)obj;
			}
			else if (obj is float)
			{
				return (double)(float)obj;
			}
			return 0;
		}
	}
}
