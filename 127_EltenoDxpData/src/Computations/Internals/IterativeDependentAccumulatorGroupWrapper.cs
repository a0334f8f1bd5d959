/*
 * Runs a per-group accumulation that receives both row values from cursors and bound results of
 * other group accumulators, feeding both into one accumulator per group. After Initialize sizes
 * the slot array, Bind walks the other accumulators' result sequences in step and passes each
 * group's values to that group's accumulator. Accumulate passes the current cursor values for one
 * group, and SetCursor must come before it. Whichever call reaches a group first creates and
 * initializes its accumulator. Terminate finishes created accumulators, and GetResults yields one
 * value per slot, using an empty accumulator's result for groups never reached.
 */
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Internal;
using System;
using System.Collections.Generic;
namespace Elteno.Dxp.Data.Computations.Internals
{
    [DoNotUseOutsideAssembly]
    internal class IterativeDependentAccumulatorGroupWrapper : IIterativeGroupAccumulator, IGroupAccumulator, IDependentGroupAccumulator
    {
        private readonly IList<DataColumnProperties> arguments;

        private readonly AggregationMethod method;

        private IList<IDataRowCompatibleCursor> cursors;

        /// <summary>
        /// Shared by Bind and Accumulate, so a group's accumulator receives both bound values and
        /// row values. Null until Initialize.
        /// </summary>
        private IAccumulator[] results;

        public IterativeDependentAccumulatorGroupWrapper(AggregationMethod method, IList<DataColumnProperties> arguments)
        {
            this.method = method;
            this.arguments = arguments;
        }

        void IDependentGroupAccumulator.Bind(int argumentIndex, IGroupAccumulator[] accumulators)
        {
            // Reused for every group and overwritten on the next pass; an accumulator that keeps
            // the array sees later groups' values.
            DataValue[] dataValueMultiArray = new DataValue[accumulators.Length];
            List<IEnumerator<DataValue>> dataValueEnumerators = new List<IEnumerator<DataValue>>();
            try
            {
                for (int i = 0; i < accumulators.Length; i++)
                {
                    dataValueEnumerators.Add(accumulators[i].GetResults().GetEnumerator());
                }
                int groupIndex = 0;
                // All sequences advance together, and the first to run out ends the method. With
                // inputs of 4 and 4 results, groups 0 to 3 are bound. Each sequence must fit
                // within the slot count from Initialize, since groupIndex indexes results
                // directly.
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
                        // The same instance may later get Accumulate calls, so created
                        // accumulators must implement both IDependentAccumulator and
                        // IIterativeAccumulator for the casts to succeed.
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
                // Disposes every enumerator obtained so far, on the early return and on
                // exceptions.
                foreach (IEnumerator<DataValue> dataValueEnumerator in dataValueEnumerators)
                {
                    dataValueEnumerator.Dispose();
                }
            }
        }

        IList<string> IDependentGroupAccumulator.GetDependencies(int argumentIndex)
        {
            // Built only to ask for the argument's dependencies; it is never initialized or
            // stored.
            IAccumulator accumulator = this.method.CreateAccumulator(this.arguments);
            return ((IDependentAccumulator)accumulator).GetDependencies(argumentIndex);
        }

        public IEnumerable<DataValue> GetResults()
        {
            // Created at most once per enumeration, and only when a null slot is met; it is an
            // accumulator's result with no input.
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
            // Only accumulators created by Bind or Accumulate are terminated; null slots get the
            // empty result in GetResults.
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
            // A new array each call, one entry per cursor in list order.
            DataValue[] dataValueMultiArray = new DataValue[this.cursors.Count];
            int cursorIndex = 0;
            foreach (IDataRowCompatibleCursor cursor in this.cursors)
            {
                dataValueMultiArray[cursorIndex++] = cursor.CurrentDataValueDoNotUse;
            }
            // The slot may already hold an accumulator created by Bind, in which case the row
            // values are added to it.
            IAccumulator accumulator = this.results[resultIndex];
            if (accumulator == null)
            {
                accumulator = this.method.CreateAccumulator(this.arguments);
                accumulator.Initialize();
                this.results[resultIndex] = accumulator;
            }
            ((IIterativeAccumulator)accumulator).Accumulate(dataValueMultiArray);
        }

        void IIterativeGroupAccumulator.SetCursor(IList<IDataRowCompatibleCursor> cursors)
        {
            // Must be called before Accumulate, which dereferences this list.
            this.cursors = cursors;
        }
    }
}
