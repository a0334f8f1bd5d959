/*
 * Computes a linearly interpolated percentile for each result index over the group's values,
 * treating index 0 as the lowest value and the last index as the highest. Initialize fixes the
 * result count. Bind on argument 1 then loads one percentile per result from the First
 * accumulators. Accumulate fills the results array, Terminate makes sure the arrays exist, and
 * GetResults reports each result as a Real or as null.
 */
using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
    [DoNotUseOutsideAssembly]
    internal class PercentileAggregationAccumulator : ISortedGroupAccumulator, IDependentGroupAccumulator
    {
        /// <summary>
        /// A slot stays false, and so reports null, unless Accumulate found a non-empty list and an
        /// in-range percentile for it.
        /// </summary>
        private bool[] isNotNull;
        /// <summary>
        /// Fractions from 0 to 1, one per result index, obtained by dividing the bound percent
        /// values by 100.
        /// </summary>
        private double[] percentiles;
        private int resultSize;
        private double[] results;

        public void Bind(int argumentIndex, IGroupAccumulator[] accumulators)
        {
            // Must run after Initialize because the array is sized from resultSize. More First
            // values than resultSize throw IndexOutOfRangeException.
            if (argumentIndex == 1)
            {
                percentiles = new double[resultSize];

                var index = 0;
                foreach (var accumulator in accumulators)
                {
                    using (var enumerator = accumulator.GetResults().GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            percentiles[index++] = (double)enumerator.Current.ValidValue / 100D;
                        }
                    }
                }
            }
        }

        public IList<string> GetDependencies(int argumentIndex) => argumentIndex == 1 ? new[] { "First" } : new string[] { };

        public IEnumerable<DataValue> GetResults()
        {
            var result = DataValue.Create<double>();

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
        /// Allocates the arrays if no Accumulate call happened, so GetResults can still yield
        /// resultSize nulls.
        /// </summary>
        public void Terminate()
        {
            if (results == null)
            {
                results = new double[resultSize];
                isNotNull = new bool[resultSize];
            }
        }

        /// <summary>
        /// Allocates the arrays lazily on the first call. A percentile outside 0–1 (0–100 percent),
        /// or an empty list, leaves the result null.
        /// </summary>
        public void Accumulate(int resultIndex, IList values)
        {
            if (results == null)
            {
                results = new double[resultSize];
                isNotNull = new bool[resultSize];
            }
            var p = percentiles[resultIndex];

            if (values.Count > 0 && 0 <= p && p <= 1)
            {
                // A single value is every percentile of itself, and p = 0 takes the lowest value.
                if (values.Count == 1 || (p == 0))
                {
                    results[resultIndex] = UnboxAndCast(values[0]);
                    isNotNull[resultIndex] = true;
                }
                else if (p == 1)
                {
                    results[resultIndex] = UnboxAndCast(values[values.Count - 1]);
                    isNotNull[resultIndex] = true;
                }
                else
                {
                    // Example: values [10, 20, 30, 40] and p 0.5 give n = 3, n × p = 1.5, f1 = 1
                    // and r = 0.5, so the result is 20 + 0.5 × 10 = 25. f1 is the floor of n × p,
                    // which stays below n while n × p is below n.
                    var n = values.Count - 1;
                    var f1 = (int)(n * p);
                    var r = n * p - f1;
                    var x1 = UnboxAndCast(values[f1]);
                    var x2 = UnboxAndCast(values[f1 + 1]);
                    results[resultIndex] = x1 + r * (x2 - x1);
                    isNotNull[resultIndex] = true;
                }
            }
        }

        /// <summary>
        /// Unboxes double, int, long and float. Any other boxed type counts as 0.
        /// </summary>
        private static double UnboxAndCast(object obj) => obj switch
        {
            double unboxed => unboxed,
            int unboxed => unboxed,
            long unboxed => unboxed,
            float unboxed => unboxed,
            _ => 0,
        };
    }
}
