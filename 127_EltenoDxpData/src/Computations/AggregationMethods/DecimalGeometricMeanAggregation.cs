/*
 * Computes the geometric mean of a decimal column for each group by summing base-10 logarithms of
 * the values and raising 10 to their average. The aggregation registers a single instance and
 * returns a new accumulator from each CreateGroupAccumulator call. The accumulator then needs
 * SetCursor and Initialize before any Accumulate call, and GetResults only once accumulation is
 * complete. For each result index it keeps the log sum and the count, plus flags for whether a row
 * was seen, a negative value occurred, or a zero occurred.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	/// <summary>
	/// Internal method used for the geometric mean concept which allows creation of an aggregation
	/// node (in a query tree) for the geometric mean result of a group.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DecimalGeometricMeanAggregation : InternalAggregationMethod, IPublicMethod {
		public DecimalGeometricMeanAggregation()
			: base("GeometricMean", DataType.Currency, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(DataType.Currency)) {
		}

		public string Description => Resources.GeometricMean_Description;

		public string DisplayName => Resources.GeometricMean_DisplayName;

		internal override string QueryOperatorName => Name;

		/// <summary>
		/// Adds the methods in this file into the <paramref name="dataMethods"/>-list.
		/// </summary>
		public static void AddMethods(List<DataMethod> dataMethods)
		{
			dataMethods.Add(new DecimalGeometricMeanAggregation());
		}

		/// <summary>
		/// The argument properties are ignored; every call builds a fresh accumulator with empty
		/// state.
		/// </summary>
		public override IGroupAccumulator CreateGroupAccumulator(IList<DataColumnProperties> arguments)
		{
			return new DecimalGeometricMeanGroupAccumulator();
		}
	}

	[DoNotUseOutsideAssembly]
	internal class DecimalGeometricMeanGroupAccumulator : IIterativeGroupAccumulator
	{
		private int[] count;
		private ExpressionCursor<decimal> cursor;
		private bool[] isError;
		private bool[] isNotNull;
		private bool[] isZero;
		private decimal[] logSum;
		private int size;

		public IEnumerable<DataValue> GetResults()
		{
			// The same DataValue object is yielded for every group with its value overwritten, so
			// each result must be read before the enumeration moves on.
			DataValue<decimal> result = DataValue.Create<decimal>();
			for (int i = 0; i < size; i++)
			{
				// The error flag is checked before the zero flag, so a group holding both a zero
				// and a negative value yields null.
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
					result.ValidValue = 0.0m;
				}
				else
				{
					// count is at least 1 here, because a group that was seen with no error and no
					// zero has added at least one positive value. For example, values 10 and 1000
					// give logs 1 and 3, a sum of 4 and a count of 2, so the result is 10^2 = 100.
					result.ValidValue = (decimal)System.Math.Pow(10.0, (double)(logSum[i] / (decimal)count[i]));
				}

				yield return result;
			}
		}

		/// <summary>
		/// Allocates one slot per result index. Calling this again discards all earlier accumulated
		/// state.
		/// </summary>
		public void Initialize(int resultCount)
		{
			size = resultCount;
			logSum = new decimal[resultCount];
			count = new int[resultCount];
			isNotNull = new bool[resultCount];
			isError = new bool[resultCount];
			isZero = new bool[resultCount];
		}

		public void Terminate()
		{
		}

		/// <summary>
		/// A negative value marks the group as an error even after a zero has been seen. Once a
		/// zero has been seen, later positive values are skipped because the result is already
		/// fixed at 0.
		/// </summary>
		public void Accumulate(int resultIndex)
		{
			isNotNull[resultIndex] = true;
			if (!isError[resultIndex])
			{
				decimal value = cursor.CurrentValue;
				if (value < 0.0m)
				{
					isError[resultIndex] = true;
				}
				else if (!isZero[resultIndex])
				{
					if (value == 0.0m)
					{
						isZero[resultIndex] = true;
					}
					else
					{
						logSum[resultIndex] += (decimal)System.Math.Log10((double)cursor.CurrentValue);
						count[resultIndex]++;
					}
				}
			}
		}

		public void SetCursor(IList<IDataRowCompatibleCursor> cursors)
		{
			// Only the first cursor is used. Accumulate reads it, so this call must come first.
			cursor = cursors[0] as ExpressionCursor<decimal>;
		}
	}
}
