/*
 * Computes a linearly interpolated percentile of each group's decimal values, with index 0 as the
 * lowest value and the last index as the highest. Initialize sets the result count, Bind reads one
 * shared percentile from argument 1, and Accumulate fills each result. Terminate guarantees the
 * arrays exist, and GetResults yields decimals or nulls.
 */
using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
    [DoNotUseOutsideAssembly]
    internal class PercentileDecimalAggregationAccumulator : ISortedGroupAccumulator, IDependentGroupAccumulator
    {
        private bool[] isNotNull;
        /// <summary>
        /// A fraction from 0 to 1 applied to every result. It remains 0 if no value was bound.
        /// </summary>
        private double percentile;
        private int resultSize;
        private decimal[] results;

        public void Bind(int argumentIndex, IGroupAccumulator[] accumulators)
        {
            // Reads only the first value of each First stream, and the last accumulator's value
            // wins.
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
            var result = DataValue.Create<decimal>();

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
        /// Allocates empty arrays when no Accumulate call occurred, so every result comes back
        /// null.
        /// </summary>
        public void Terminate()
        {
            if (results == null)
            {
                results = new decimal[resultSize];
                isNotNull = new bool[resultSize];
            }
        }

        /// <summary>
        /// Lazily creates the arrays. Empty input, or a percentile outside 0–1, leaves the result
        /// null.
        /// </summary>
        public void Accumulate(int resultIndex, IList values)
        {
            if (results == null)
            {
                results = new decimal[resultSize];
                isNotNull = new bool[resultSize];
            }

            if (values.Count > 0 && 0 <= percentile && percentile <= 1)
            {
                if (values.Count == 1 || (percentile == 0))
                {
                    // These are unboxing casts, so any element that is not a boxed decimal throws
                    // InvalidCastException.
                    results[resultIndex] = (decimal)values[0];
                    isNotNull[resultIndex] = true;
                }
                else if (percentile == 1)
                {
                    results[resultIndex] = (decimal)values[values.Count - 1];
                    isNotNull[resultIndex] = true;
                }
                else
                {
                    // Example: values [1, 2, 4] and percentile 0.75 give n = 2, n × p = 1.5, f1 =
                    // 1 and r = 0.5, so the result is 2 + 0.5 × (4 − 2) = 3.
                    var n = values.Count - 1;
                    var f1 = (int)(n * percentile);
                    var r = n * (decimal)percentile - f1;
                    var x1 = (decimal)values[f1];
                    var x2 = (decimal)values[f1 + 1];
                    results[resultIndex] = x1 + r * (x2 - x1);
                    isNotNull[resultIndex] = true;
                }
            }
        }
    }
}
