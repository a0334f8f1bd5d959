/*
 * Runs a per-group accumulation that receives value lists per group and also bound results of
 * other group accumulators. Initialize sizes the slot array. Bind walks the other accumulators'
 * result sequences together and passes each group's values to that group's accumulator, while
 * Accumulate forwards a value list for one group. Either call creates and initializes a group's
 * accumulator on first use, so both feed the same instance. Terminate finishes created
 * accumulators, and GetResults yields one result per slot.
 */
using Elteno.Dxp.Internal;
using System.Collections;
using System.Collections.Generic;
namespace Elteno.Dxp.Data.Computations.Internals
{
    [DoNotUseOutsideAssembly]
    internal class SortedDependentAccumulatorGroupWrapper : ISortedGroupAccumulator, IGroupAccumulator, IDependentGroupAccumulator
    {
        private readonly IList<DataColumnProperties> arguments;

        private readonly AggregationMethod method;

        private IAccumulator[] results;

        public SortedDependentAccumulatorGroupWrapper(AggregationMethod method, IList<DataColumnProperties> arguments)
        {
            this.method = method;
            this.arguments = arguments;
        }

        void IDependentGroupAccumulator.Bind(int argumentIndex, IGroupAccumulator[] accumulators)
        {
            // Reused for every group and overwritten on the next pass, so accumulators must copy
            // values they want to keep.
            DataValue[] dataValueMultiArray = new DataValue[accumulators.Length];
            List<IEnumerator<DataValue>> dataValueEnumerators = new List<IEnumerator<DataValue>>();
            try
            {
                for (int i = 0; i < accumulators.Length; i++)
                {
                    dataValueEnumerators.Add(accumulators[i].GetResults().GetEnumerator());
                }
                int groupIndex = 0;
                // Stops when any sequence runs out, so the shortest sequence sets how many groups
                // are bound. With inputs of 2 and 5 results, only groups 0 and 1 are bound.
                // Sequences must not exceed the slot count from Initialize.
                while (true)
                {
                    for (int j = 0; j < dataValueEnumerators.Count; j++)
                    {
                        if (!dataValueEnumerators[j].MoveNext())
                        {
                            return;
                        }
                        dataValueMultiArray[j] = dataValueEnumerators[j].Current;
                    }
                    IAccumulator accumulator = this.results[groupIndex];
                    if (accumulator == null)
                    {
                        // Accumulators created here may later receive Accumulate, so they must
                        // implement both IDependentAccumulator and ISortedAccumulator.
                        accumulator = this.method.CreateAccumulator(this.arguments);
                        accumulator.Initialize();
                        this.results[groupIndex] = accumulator;
                    }
                    ((IDependentAccumulator)accumulator).Bind(argumentIndex, dataValueMultiArray);
                    groupIndex++;
                }
            }
            finally
            {
                // Disposes every enumerator obtained, both on the early return and when an
                // exception is thrown.
                foreach (IEnumerator<DataValue> dataValueEnumerator in dataValueEnumerators)
                {
                    dataValueEnumerator.Dispose();
                }
            }
        }

        IList<string> IDependentGroupAccumulator.GetDependencies(int argumentIndex)
        {
            // A separate uninitialized accumulator used only to report dependencies; it is not
            // stored.
            IAccumulator accumulator = this.method.CreateAccumulator(this.arguments);
            return ((IDependentAccumulator)accumulator).GetDependencies(argumentIndex);
        }

        public IEnumerable<DataValue> GetResults()
        {
            // The empty result is computed once, as soon as enumeration starts, even when every
            // slot has an accumulator. Because this is an iterator, that happens on the first
            // MoveNext rather than when GetResults is called.
            IAccumulator accumulator = this.method.CreateAccumulator(this.arguments);
            accumulator.Initialize();
            accumulator.Terminate();
            DataValue emptyResult = accumulator.Result;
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
                    yield return emptyResult;
                }
            }
        }

        public void Initialize(int resultCount)
        {
            this.results = new IAccumulator[resultCount];
        }

        public void Terminate()
        {
            // Null slots are skipped; GetResults yields the precomputed empty result for them.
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
            // The slot may already hold an accumulator created by Bind, which then also receives
            // this value list.
            IAccumulator accumulator = this.results[resultIndex];
            if (accumulator == null)
            {
                accumulator = this.method.CreateAccumulator(this.arguments);
                accumulator.Initialize();
                this.results[resultIndex] = accumulator;
            }
            ((ISortedAccumulator)accumulator).Accumulate(values);
        }
    }
}
