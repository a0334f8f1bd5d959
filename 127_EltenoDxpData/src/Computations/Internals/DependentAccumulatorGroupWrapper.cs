/*
 * Collects per-group results for an aggregation whose arguments are bound from the results of
 * other group accumulators. Initialize sizes an array with one slot per group. Bind walks the
 * other accumulators' result sequences in step and hands each group's values to that group's
 * accumulator. Terminate finishes the accumulators that exist, and GetResults yields one value per
 * slot. A slot's accumulator is created from the AggregationMethod only when its group first
 * receives values, and a slot never reached reports the result of a fresh, empty accumulator.
 */
using Elteno.Dxp.Internal;
using System;
using System.Collections.Generic;
namespace Elteno.Dxp.Data.Computations.Internals
{
    [DoNotUseOutsideAssembly]
    internal class DependentAccumulatorGroupWrapper : IDependentGroupAccumulator, IGroupAccumulator
    {
        private readonly IList<DataColumnProperties> arguments;

        private readonly AggregationMethod method;

        /// <summary>
        /// One accumulator per group, left null until that group is first bound. The array itself
        /// is null until Initialize runs, so every other member needs Initialize first.
        /// </summary>
        private IAccumulator[] results;

        public DependentAccumulatorGroupWrapper(AggregationMethod method, IList<DataColumnProperties> arguments)
        {
            this.method = method;
            this.arguments = arguments;
        }

        void IDependentGroupAccumulator.Bind(int argumentIndex, IGroupAccumulator[] accumulators)
        {
            // One buffer reused for every group and overwritten on the next pass, so an
            // accumulator that keeps the array itself, rather than its values, will see later
            // groups' values.
            DataValue[] dataValueMultiArray = new DataValue[accumulators.Length];
            List<IEnumerator<DataValue>> dataValueEnumerators = new List<IEnumerator<DataValue>>();
            try
            {
                for (int i = 0; i < accumulators.Length; i++)
                {
                    dataValueEnumerators.Add(accumulators[i].GetResults().GetEnumerator());
                }
                int groupIndex = 0;
                // Advances all sequences together, and the first one to run out ends the method,
                // so the shortest sequence sets how many groups are bound. With inputs of 3 and 2
                // results, only groups 0 and 1 are bound. No sequence may be longer than the slot
                // count from Initialize, because groupIndex indexes results directly.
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
                        // The created accumulator must implement IDependentAccumulator, or the
                        // cast below throws InvalidCastException.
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
                // Runs on the early return and on exceptions, disposing every enumerator obtained
                // so far.
                foreach (IEnumerator<DataValue> dataValueEnumerator in dataValueEnumerators)
                {
                    dataValueEnumerator.Dispose();
                }
            }
        }

        IList<string> IDependentGroupAccumulator.GetDependencies(int argumentIndex)
        {
            // A throwaway accumulator, never initialized, is built only to ask which dependencies
            // the argument has.
            IAccumulator accumulator = this.method.CreateAccumulator(this.arguments);
            return ((IDependentAccumulator)accumulator).GetDependencies(argumentIndex);
        }

        public IEnumerable<DataValue> GetResults()
        {
            // Computed at most once per enumeration, and only if some slot is still null. It is
            // the result of an accumulator initialized and terminated with no input.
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
            // Null slots are skipped; GetResults supplies their empty result instead.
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
    }
}
