/*
 * Holds the latest value of a stateful property and lets only one thread at a time compute its
 * successor from it. Other callers wait on the monitor, the computation itself runs outside the
 * lock, and all waiters are woken when it ends.
 */
using System.Threading;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    [DoNotUseOutsideAssembly]
    internal class LastValueHolder<T>
    {
        private bool computing;
        private T lastValue;

        public LastValueHolder(T initialValue)
        {
            this.lastValue = initialValue;
            this.computing = false;
        }

        /// <summary>
        /// Copies only the value; a computation running on the other holder does not carry over.
        /// </summary>
        public LastValueHolder(LastValueHolder<T> other)
        {
            this.lastValue = other.lastValue;
            this.computing = false;
        }

        public T ComputeNextValue(StatefulRuntimeProperty<T> statefulRuntimeProperty)
        {
            lock (this)
            {
                while (this.computing)
                {
                    Monitor.Wait(this);
                }

                this.computing = true;
            }

            var failed = true;
            T nextValue = default(T);
            try
            {
                // The computing flag keeps other computations out, so no other thread writes
                // lastValue while this one reads it.
                nextValue = statefulRuntimeProperty.ComputeNextValue(this.lastValue);
                failed = false;
            }
            finally
            {
                lock (this)
                {
                    // On failure the previous value stays, and the exception propagates once
                    // waiters are released.
                    if (!failed)
                    {
                        this.lastValue = nextValue;
                    }

                    this.computing = false;
                    Monitor.PulseAll(this);
                }
            }

            return nextValue;
        }

        public T GetValue()
        {
            lock (this)
            {
                return this.lastValue;
            }
        }
    }
}
