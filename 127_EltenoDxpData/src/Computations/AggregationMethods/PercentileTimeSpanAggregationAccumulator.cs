/*
 * Computes a percentile of each group's TimeSpan values, interpolating linearly on ticks between
 * neighbouring positions. Initialize sets the result count, Bind on argument 1 reads one
 * percentile shared by all results, and Accumulate fills each slot. Terminate ensures the arrays
 * exist, and GetResults yields TimeSpans or nulls.
 */
using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
    using System.Collections;
    using System.Collections.Generic;

    [DoNotUseOutsideAssembly]
    internal class PercentileTimeSpanAggregationAccumulator : ISortedGroupAccumulator, IDependentGroupAccumulator
    {
        private bool[] isNotNull;
        /// <summary>
        /// A fraction from 0 to 1 used for every result index. It is left at 0 if nothing was
        /// bound.
        /// </summary>
        private double percentile;
        private int resultSize;
        private TimeSpan[] results;

        public void Bind(int argumentIndex, IGroupAccumulator[] accumulators)
        {
            // Takes only the first value of each First stream, so a later accumulator overrides an
            // earlier one.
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
            var result = DataValue.Create<TimeSpan>();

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
        /// If Accumulate never ran, empty arrays are made so GetResults yields resultSize nulls.
        /// </summary>
        public void Terminate()
        {
            if (results == null)
            {
                results = new TimeSpan[resultSize];
                isNotNull = new bool[resultSize];
            }
        }

        /// <summary>
        /// Arrays are created on the first call. Empty input, or a percentile outside 0–1, keeps
        /// the result null.
        /// </summary>
        public void Accumulate(int resultIndex, IList values)
        {
            if (results == null)
            {
                results = new TimeSpan[resultSize];
                isNotNull = new bool[resultSize];
            }

            if (values.Count > 0 && 0 <= percentile && percentile <= 1)
            {
                if (values.Count == 1 || percentile == 0)
                {
                    // These unboxing casts throw InvalidCastException for elements that are not
                    // TimeSpan.
                    results[resultIndex] = (TimeSpan)values[0];
                    isNotNull[resultIndex] = true;
                }
                else if (percentile == 1)
                {
                    results[resultIndex] = (TimeSpan)values[values.Count - 1];
                    isNotNull[resultIndex] = true;
                }
                else
                {
                    // Example: 1 h, 2 h and 4 h with percentile 0.25 give n = 2, f1 = 0 and r =
                    // 0.5, so the result is 1 h + 0.5 × 1 h = 1.5 h. The cast to long truncates
                    // any fractional tick.
                    var n = values.Count - 1;
                    var f1 = (int)(n * percentile);
                    var r = n * (decimal)percentile - f1;
                    var x1 = (decimal)((TimeSpan)values[f1]).Ticks;
                    var x2 = (decimal)((TimeSpan)values[f1 + 1]).Ticks;
                    var ticks = x1 + r * (x2 - x1);
                    results[resultIndex] = new TimeSpan((long)ticks);
                    isNotNull[resultIndex] = true;
                }
            }
        }
    }
}
