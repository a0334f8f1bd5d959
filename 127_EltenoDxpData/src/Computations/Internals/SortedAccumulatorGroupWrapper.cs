/*
 * Runs a per-group accumulation fed with ready-made value lists. After Initialize sizes the slot
 * array, Accumulate forwards the given list unchanged to the accumulator of that group, creating
 * and initializing it on first use. Terminate finishes the created accumulators. GetResults yields
 * one result per slot, substituting an empty accumulator's result for groups that received
 * nothing.
 */
using Elteno.Dxp.Internal;
using System;
using System.Collections;
using System.Collections.Generic;
namespace Elteno.Dxp.Data.Computations.Internals
{
    [DoNotUseOutsideAssembly]
    internal class SortedAccumulatorGroupWrapper : ISortedGroupAccumulator, IGroupAccumulator
    {
        private readonly IList<DataColumnProperties> arguments;

        private readonly AggregationMethod method;

        /// <summary>
        /// One accumulator per group index; null entries mark groups never accumulated.
        /// </summary>
        private IAccumulator[] results;

        public SortedAccumulatorGroupWrapper(AggregationMethod method, IList<DataColumnProperties> arguments)
        {
            this.method = method;
            this.arguments = arguments;
        }

        public IEnumerable<DataValue> GetResults()
        {
            Lazy<DataValue> emptyResult = new Lazy<DataValue>(() =>
            {
                IAccumulator accumulator = this.method.CreateAccumulator(this.arguments);
                accumulator.Initialize();
                accumulator.Terminate();
                return accumulator.Result;
            });
            // Reads the results field on each step rather than a local copy, so a call to
            // Initialize during enumeration switches to the new array.
            for (int i = 0; i < (int)this.results.Length; i++)
            {
                IAccumulator accumulator = this.results[i];
                if (accumulator != null)
                {
                    yield return accumulator.Result;
                }
                else
                {
                    yield return emptyResult.Value;
                }
            }
        }

        public void Initialize(int resultCount)
        {
            this.results = new IAccumulator[resultCount];
        }

        public void Terminate()
        {
            IAccumulator[] accumulatorArray = this.results;
            for (int i = 0; i < (int)accumulatorArray.Length; i++)
            {
                IAccumulator accumulator = accumulatorArray[i];
                if (accumulator != null)
                {
                    accumulator.Terminate();
                }
            }
        }

        void ISortedGroupAccumulator.Accumulate(int resultIndex, IList values)
        {
            IAccumulator accumulator = this.results[resultIndex];
            if (accumulator == null)
            {
                // The created accumulator must implement ISortedAccumulator for the cast below. A
                // second call for the same group reuses it and adds the new list to it.
                accumulator = this.method.CreateAccumulator(this.arguments);
                accumulator.Initialize();
                this.results[resultIndex] = accumulator;
            }
            ((ISortedAccumulator)accumulator).Accumulate(values);
        }
    }
}
