/*
 * Runs a per-group accumulation fed row by row from a shared list of cursors. SetCursor stores the
 * cursor list. Each Accumulate call then copies every cursor's current value into a new array and
 * passes it to the accumulator of the given group, creating and initializing that accumulator the
 * first time the group is hit. Initialize must run before Accumulate to size the slot array.
 * Terminate finishes the created accumulators, and GetResults yields one result per slot, using an
 * empty accumulator's result for groups that received no rows.
 */
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Internal;
using System;
using System.Collections.Generic;
namespace Elteno.Dxp.Data.Computations.Internals
{
    [DoNotUseOutsideAssembly]
    internal class IterativeAccumulatorGroupWrapper : IIterativeGroupAccumulator, IGroupAccumulator
    {
        private readonly IList<DataColumnProperties> arguments;

        private readonly AggregationMethod method;

        /// <summary>
        /// Stored by SetCursor and read on every Accumulate; values come from whatever row each
        /// cursor is on at the time of the call.
        /// </summary>
        private IList<IDataRowCompatibleCursor> cursors;

        /// <summary>
        /// One accumulator per group index, null until that group's first Accumulate; the array is
        /// null until Initialize.
        /// </summary>
        private IAccumulator[] results;

        public IterativeAccumulatorGroupWrapper(AggregationMethod method, IList<DataColumnProperties> arguments)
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
            IAccumulator[] accumulatorArray = this.results;
            for (int i = 0; i < (int)accumulatorArray.Length; i++)
            {
                IAccumulator accumulator1 = accumulatorArray[i];
                if (accumulator1 != null)
                {
                    yield return accumulator1.Result;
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

        void IIterativeGroupAccumulator.Accumulate(int resultIndex)
        {
            // A new array per call, in cursor-list order. With two cursors, index 0 holds the
            // first cursor's current value and index 1 the second's.
            DataValue[] dataValueMultiArray = new DataValue[this.cursors.Count];
            int cursorIndex = 0;
            foreach (IDataRowCompatibleCursor cursor in this.cursors)
            {
                dataValueMultiArray[cursorIndex++] = cursor.CurrentDataValueDoNotUse;
            }
            IAccumulator accumulator = this.results[resultIndex];
            if (accumulator == null)
            {
                // The accumulator must implement IIterativeAccumulator for the cast below. Later
                // calls for the same index reuse it, so all rows of a group reach one accumulator.
                accumulator = this.method.CreateAccumulator(this.arguments);
                accumulator.Initialize();
                this.results[resultIndex] = accumulator;
            }
            ((IIterativeAccumulator)accumulator).Accumulate(dataValueMultiArray);
        }

        void IIterativeGroupAccumulator.SetCursor(IList<IDataRowCompatibleCursor> cursors)
        {
            // Keeps a reference to the caller's list, so later changes to that list affect which
            // cursors Accumulate reads.
            this.cursors = cursors;
        }
    }
}
