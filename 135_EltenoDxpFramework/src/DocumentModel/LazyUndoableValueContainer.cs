/*
 * Computes a value on first read and caches it, letting only one thread run the computer while
 * others wait. Waiting threads poll every 10 milliseconds and check for cancellation. A failed
 * computation leaves the container uncomputed so a later read tries again; a successful one
 * disposes the computer.
 */
using System;
using System.Runtime.Serialization;
using System.Threading;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Framework.DocumentModel
{
    [Serializable]
    [Immutable]
    [PersistenceVersion(11, 10)]
    internal class LazyUndoableValueContainer<T> : LazyUndoableValueContainerBase
    {
        private bool computed;
        [NonSerialized] private LazyUndoableComputer<T> computer;
        private bool computing;
        private T value;

        public LazyUndoableValueContainer(LazyUndoableComputer<T> computer)
        {
            this.computer = computer;
            this.computed = false;
            this.computing = false;
            this.value = default(T);
        }

        /// <summary>
        /// A deserialized container holds the persisted value and has no computer, so it counts as
        /// computed and never recomputes.
        /// </summary>
        public LazyUndoableValueContainer(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            this.computer = null;
            this.computing = false;
            this.computed = true;
            
            this.value = (T)info.GetValue("Value", typeof(T));
        }

        #region Serialization methods.

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            T currentValue = this.Value; //Force a computation such that we do not save "nothing".
            info.AddValue("Value", currentValue, typeof(T));
        }
        #endregion

        public T Value
        {
            get
            {
                lock (this)
                {
                    while (this.computing)
                    {
                        // A timed wait instead of an unbounded one lets a waiting reader notice
                        // cancellation while another thread computes.
                        Monitor.Wait(this, TimeSpan.FromMilliseconds(10));
                        ProgressService.CurrentProgress.CheckCancel(); // throws
                    }

                    if (this.computed)
                    {
                        return this.value;
                    }

                    this.computing = true;
                }

                var failed = true;
                var computedValue = default(T);
                try
                {
                    // Runs outside the lock, so waiting readers can wake on their timed waits and
                    // check for cancellation.
                    computedValue = this.computer.Compute();
                    failed = false;
                }
                finally
                {
                    // This ensures that a failed computation will not leave this object in a permanently computing state.
                    lock (this)
                    {
                        this.computing = false;
                        // On failure, computed stays false and value falls back to default, so the
                        // next read starts a fresh attempt with the same computer while the
                        // exception continues to the caller.
                        this.computed = failed == false;
                        this.value = computedValue;
                        Monitor.PulseAll(this);
                    }
                }

                // Reached only after success; later reads return the cached value, so the computer
                // is no longer needed.
                this.computer.Dispose();
                this.computer = null;

                return computedValue;
            }
        }

        internal override void Force()
        {
            // Reads Value only for its side effect of computing.
            var x = this.Value;
        }

        internal override bool IsComputed()
        {
            lock (this)
            {
                return this.computed;
            }
        }
    }
}
