/*
 * Computes a percentile of each group's date-time values, with linear interpolation on ticks
 * between neighbouring positions. Initialize sets the result count, and Bind on argument 1 reads a
 * single percentile that then applies to every result index. Accumulate computes each result,
 * Terminate ensures the arrays exist, and GetResults yields each value or a null.
 */
using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
    using System.Collections;
    using System.Collections.Generic;

    [DoNotUseOutsideAssembly]
    internal class PercentileDateTimeAggregationAccumulator : ISortedGroupAccumulator, IDependentGroupAccumulator
    {
        /// <summary>
        /// When this is DataType.Date, interpolated values are reduced to their day.
        /// </summary>
        private readonly DataType actualType;
        private bool[] isNotNull;
        /// <summary>
        /// One fraction from 0 to 1 shared by all result indexes. It stays 0 if Bind never reads a
        /// value.
        /// </summary>
        private double percentile;
        private int resultSize;
        private DateTime[] results;

        public PercentileDateTimeAggregationAccumulator(DataType actualType) => this.actualType = actualType;

        public void Bind(int argumentIndex, IGroupAccumulator[] accumulators)
        {
            // Only the first value of each First stream is read, and a later accumulator
            // overwrites an earlier one.
            if (argumentIndex == 1)
            {
                foreach (var accumulator in accumulators)
                {
                    using (var enumerator = accumulator.GetResults().GetEnumerator())
                    {
                        if (enumerator.MoveNext())
                        {
                            percentile = (double)enumerator.Current.ValidValue / 100D;
                        }
                    }
                }
            }
        }

        public IList<string> GetDependencies(int argumentIndex) => argumentIndex == 1 ? new[] { "First" } : new string[] { };

        public IEnumerable<DataValue> GetResults()
        {
            var result = DataValue.Create<DateTime>();

            for (var i = 0; i < resultSize; i++)
            {
                if (!isNotNull[i])
                {
                    result.SetNullValue();
                }
                else
                {
                    result.ValidValue = results[i];
                }

                yield return result;
            }
        }

        public void Initialize(int resultCount) => resultSize = resultCount;

        /// <summary>
        /// Creates the arrays if Accumulate never ran, so GetResults yields resultSize nulls.
        /// </summary>
        public void Terminate()
        {
            if (results == null)
            {
                results = new DateTime[resultSize];
                isNotNull = new bool[resultSize];
            }
        }

        /// <summary>
        /// Arrays are allocated on first use. An empty list or a percentile outside 0–1 leaves this
        /// result null.
        /// </summary>
        public void Accumulate(int resultIndex, IList values)
        {
            if (results == null)
            {
                results = new DateTime[resultSize];
                isNotNull = new bool[resultSize];
            }

            if (values.Count > 0 && 0 <= percentile && percentile <= 1)
            {
                // These endpoint values are returned as they are, without Date truncation.
                if (values.Count == 1 || (percentile == 0))
                {
                    results[resultIndex] = (DateTime)values[0];
                    isNotNull[resultIndex] = true;
                }
                else if (percentile == 1)
                {
                    results[resultIndex] = (DateTime)values[values.Count - 1];
                    isNotNull[resultIndex] = true;
                }
                else
                {
                    // f1 is computed in double, while the fraction r and the tick arithmetic use
                    // decimal. Example: ticks [0, 100, 200] and percentile 0.25 give n = 2, f1 = 0
                    // and r = 0.5, so the result is 0 + 0.5 × 100 = 50 ticks.
                    var n = values.Count - 1;
                    var f1 = (int)(n * percentile);
                    var r = n * (decimal)percentile - f1;
                    var x1 = (decimal)((DateTime)values[f1]).Ticks;
                    var x2 = (decimal)((DateTime)values[f1 + 1]).Ticks;
                    var ticks = x1 + r * (x2 - x1);
                    var time = new DateTime((long)ticks);

                    // Only the interpolated branch truncates; it keeps year, month and day.
                    if (actualType == DataType.Date)
                    {
                        time = new DateTime(time.Year, time.Month, time.Day);
                    }

                    results[resultIndex] = time;
                    isNotNull[resultIndex] = true;
                }
            }
        }
    }
}
