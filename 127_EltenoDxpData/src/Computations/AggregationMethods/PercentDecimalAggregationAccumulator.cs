/*
 * Produces, per result, the Currency value that lies a given percent of the way from a group's
 * minimum to its maximum. The values come from other accumulators: Max and Min are bound for
 * argument 0 and First for argument 1, and GetResults walks their outputs together. Initialize and
 * Terminate are empty.
 */
using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
    [DoNotUseOutsideAssembly]
    internal class PercentDecimalAggregationAccumulator : IDependentGroupAccumulator
    {
        /// <summary>
        /// Index 0 is read as Max and index 1 as Min, matching GetDependencies.
        /// </summary>
        private IGroupAccumulator[] minMaxAccumulators;
        private IGroupAccumulator[] percentAccumulators;

        /// <summary>
        /// Only argument 0 goes to the min/max slot; every other index replaces the percent
        /// accumulators.
        /// </summary>
        public void Bind(int argumentIndex, IGroupAccumulator[] accumulators)
        {
            if (argumentIndex == 0)
            {
                minMaxAccumulators = accumulators;
            }
            else
            {
                percentAccumulators = accumulators;
            }
        }

        public IList<string> GetDependencies(int argumentIndex) => argumentIndex == 0 ? new[] { "Max", "Min" } : (IList<string>)new[] { "First" };

        /// <summary>
        /// Ends at the shortest of the three streams. One DataValue object is reused for every
        /// yielded item.
        /// </summary>
        public IEnumerable<DataValue> GetResults()
        {
            using (var percent = percentAccumulators[0].GetResults().GetEnumerator())
            {
                using (var max = minMaxAccumulators[0].GetResults().GetEnumerator())
                {
                    using (var min = minMaxAccumulators[1].GetResults().GetEnumerator())
                    {
                        var result = DataValue.Create<decimal>();

                        // An empty stream on any side yields no results at all.
                        if (!percent.MoveNext() || !max.MoveNext() || !min.MoveNext())
                        {
                            yield break;
                        }

                        var percentValue = (DataValue<double>)percent.Current;
                        var maxValue = (DataValue<decimal>)max.Current;
                        var minValue = (DataValue<decimal>)min.Current;

                        do
                        {
                            // Any null input produces a null result for that position.
                            if (!percentValue.HasValidValue || !maxValue.HasValidValue || !minValue.HasValidValue)
                            {
                                result.SetNullValue();
                            }
                            else
                            {
                                // Example: Min 10, Max 30 and percent 25 give 10 + 25 × 20 / 100 =
                                // 15. Converting a NaN or infinite percent to decimal throws
                                // OverflowException.
                                result.ValidValue = minValue.ValidValue + (decimal)percentValue.ValidValue * (maxValue.ValidValue - minValue.ValidValue) / 100.0m;
                            }

                            yield return result;
                        }
                        while (percent.MoveNext() && max.MoveNext() && min.MoveNext());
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
    }
}
