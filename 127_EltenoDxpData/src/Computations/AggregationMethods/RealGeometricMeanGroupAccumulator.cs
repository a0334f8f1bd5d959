/*
 * Computes a geometric mean per group by summing base-10 logarithms of row values and raising 10
 * to their average. SetCursor and Initialize must run before Accumulate, which reads the cursor's
 * current value into the given group. GetResults then yields one value per group: null for a group
 * with no rows or any negative value, and 0 for a group containing a zero.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class RealGeometricMeanGroupAccumulator : IIterativeGroupAccumulator, IGroupAccumulator
	{
		private int[] count;

		private ExpressionCursor<double> cursor;

		private bool[] isError;

		private bool[] isNotNull;

		private bool[] isZero;

		private double[] logSum;

		private int size;

		public IEnumerable<DataValue> GetResults()
		{
			DataValue<double> result = DataValue.Create<double>();
			int i = 0;
			while (i < size)
			{
				if (isError[i])
				{
					result.SetNullValue();
				}
				else if (!isNotNull[i])
				{
					result.SetNullValue();
				}
				else if (isZero[i])
				{
					result.ValidValue = 0.0;
				}
				else
				{
					// Example: values 10 and 1000 give logSum 1 + 3 = 4 over count 2, so the
					// result is 10^2 = 100.
					result.ValidValue = Math.Pow(10.0, logSum[i] / (double)count[i]);
				}
				yield return result;
				i++;
			}
		}

		public void Initialize(int resultCount)
		{
			size = resultCount;
			logSum = new double[resultCount];
			count = new int[resultCount];
			isNotNull = new bool[resultCount];
			isError = new bool[resultCount];
			isZero = new bool[resultCount];
		}

		public void Terminate()
		{
		}

		public void Accumulate(int resultIndex)
		{
			isNotNull[resultIndex] = true;
			if (isError[resultIndex])
			{
				return;
			}
			double value = cursor.CurrentValue;
			if (value < 0.0)
			{
				isError[resultIndex] = true;
			}
			else
			{
				// After a zero, further non-negative values are skipped, but a later negative
				// value still makes the result null.
				if (isZero[resultIndex])
				{
					return;
				}
				if (value == 0.0)
				{
					isZero[resultIndex] = true;
					return;
				}
				logSum[resultIndex] += Math.Log10(cursor.CurrentValue);
				count[resultIndex]++;
			}
		}

		public void SetCursor(IList<IDataRowCompatibleCursor> cursors)
		{
			cursor = cursors[0] as ExpressionCursor<double>;
		}
	}
}
