/*
 * Computes, per result, the date-time that lies a given percent of the way from a group's minimum
 * to its maximum. The work is delegated: GetDependencies asks for Max and Min accumulators on
 * argument 0 and a First accumulator on argument 1. Bind stores those accumulators, and GetResults
 * reads their result streams in lockstep. Initialize and Terminate do nothing, so all of the
 * computation happens lazily while GetResults is enumerated.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
    [DoNotUseOutsideAssembly]
    internal class PercentDateTimeAggregationAccumulator : IDependentGroupAccumulator
    {
        /// <summary>
        /// When this is DataType.Date, each interpolated value is cut down to its calendar day.
        /// </summary>
        private readonly DataType actualType;

        /// <summary>
        /// Read as Max at [0] and Min at [1], the order GetDependencies lists them in.
        /// </summary>
        private IGroupAccumulator[] minMaxAccumulators;
        private IGroupAccumulator[] percentAccumulators;

        public PercentDateTimeAggregationAccumulator(DataType actualType) => this.actualType = actualType;

        /// <summary>
        /// Any argumentIndex other than 0 is taken as the percent argument.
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
        /// Stops as soon as any of the three streams runs out, so the output is never longer than
        /// the shortest stream. The same DataValue instance is mutated and yielded each time, so
        /// callers must read a value before advancing.
        /// </summary>
        public IEnumerable<DataValue> GetResults()
        {
            using (var percent = percentAccumulators[0].GetResults().GetEnumerator())
            {
                using (var max = minMaxAccumulators[0].GetResults().GetEnumerator())
                {
                    using (var min = minMaxAccumulators[1].GetResults().GetEnumerator())
                    {
                        var result = DataValue.Create<DateTime>();

                        // If any stream is empty, nothing is yielded. Because of short-circuiting,
                        // streams to the right of the empty one are never advanced.
                        if (!percent.MoveNext() || !max.MoveNext() || !min.MoveNext())
                        {
                            yield break;
                        }

                        // These casts throw InvalidCastException if a dependency yields values of
                        // another element type.
                        var percentValue = (DataValue<double>)percent.Current;
                        var maxValue = (DataValue<DateTime>)max.Current;
                        var minValue = (DataValue<DateTime>)min.Current;

                        do
                        {
                            // A null in any of the three inputs makes this result null rather than
                            // an error.
                            if (!percentValue.HasValidValue || !maxValue.HasValidValue || !minValue.HasValidValue)
                            {
                                result.SetNullValue();
                            }
                            else
                            {
                                // Worked in decimal. Example: Min at 1000 ticks, Max at 3000 ticks
                                // and percent 25 give 1000 + 25 × 2000 / 100 = 1500 ticks.
                                // Percents outside 0–100 extrapolate past the range.
                                var ticks = minValue.ValidValue.Ticks +
                                    (decimal)percentValue.ValidValue * (maxValue.ValidValue.Ticks - minValue.ValidValue.Ticks) / 100.0m;

                                // The cast truncates any fractional tick. The DateTime constructor
                                // throws if the ticks fall outside the valid DateTime range.
                                var time = new DateTime((long)ticks);
                                if (actualType == DataType.Date)
                                {
                                    // Drops the time of day and keeps only year, month and day.
                                    time = new DateTime(time.Year, time.Month, time.Day);
                                }

                                result.ValidValue = time;
                            }

                            yield return result;
                        }
                        while (percent.MoveNext() && max.MoveNext() && min.MoveNext());
                    }
                }
            }
        }

        /// <summary>
        /// Nothing is prepared per result, so resultCount is ignored.
        /// </summary>
        public void Initialize(int resultCount)
        {
        }
        public void Terminate()
        {
        }
    }
}
