/*
 * Yields, per result, the TimeSpan lying a given percent of the way from a group's minimum to its
 * maximum. The inputs come from dependent accumulators: Max and Min for argument 0 and First for
 * argument 1. Bind stores those accumulators, and GetResults reads their outputs in lockstep.
 * Initialize and Terminate do nothing.
 */
using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
    using System.Collections.Generic;

    [DoNotUseOutsideAssembly]
    internal class PercentTimeSpanAggregationAccumulator : IDependentGroupAccumulator
    {
        /// <summary>
        /// Read as Max at [0] and Min at [1], as listed by GetDependencies.
        /// </summary>
        private IGroupAccumulator[] minMaxAccumulators;
        private IGroupAccumulator[] percentAccumulators;

        /// <summary>
        /// Index 0 sets the min/max pair; any other index sets the percent accumulators.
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
        /// Output length is bounded by the shortest input stream. The single result DataValue is
        /// overwritten before each yield.
        /// </summary>
        public IEnumerable<DataValue> GetResults()
        {
            using (var percent = percentAccumulators[0].GetResults().GetEnumerator())
            {
                using (var max = minMaxAccumulators[0].GetResults().GetEnumerator())
                {
                    using (var min = minMaxAccumulators[1].GetResults().GetEnumerator())
                    {
                        var result = DataValue.Create<TimeSpan>();

                        // If any input stream is empty, the sequence ends immediately with no
                        // results.
                        if (!percent.MoveNext() || !max.MoveNext() || !min.MoveNext())
                        {
                            yield break;
                        }

                        var percentValue = (DataValue<double>)percent.Current;
                        var maxValue = (DataValue<TimeSpan>)max.Current;
                        var minValue = (DataValue<TimeSpan>)min.Current;

                        do
                        {
                            if (!percentValue.HasValidValue || !maxValue.HasValidValue || !minValue.HasValidValue)
                            {
                                result.SetNullValue();
                            }
                            else
                            {
                                // Max ticks are widened to decimal before the subtraction, so a
                                // wide range cannot overflow long. Example: Min 1 h
                                // (36,000,000,000 ticks), Max 3 h and percent 50 give
                                // 72,000,000,000 ticks, which is 2 h.
                                var ticks = minValue.ValidValue.Ticks +
                                    (decimal)percentValue.ValidValue * ((decimal)maxValue.ValidValue.Ticks - minValue.ValidValue.Ticks) / 100.0m;
                                // The cast to long drops any fractional tick. Negative or
                                // above-100 percents can yield values outside the min–max range.
                                result.ValidValue = new TimeSpan((long)ticks);
                            }

                            yield return result;
                        }
                        while (percent.MoveNext() && max.MoveNext() && min.MoveNext());
                    }
                }
            }
        }

        /// <summary>
        /// The result count is not used; nothing is allocated up front.
        /// </summary>
        public void Initialize(int resultCount)
        {
        }
        public void Terminate()
        {
        }
    }
}
