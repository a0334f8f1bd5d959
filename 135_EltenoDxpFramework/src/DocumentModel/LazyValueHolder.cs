using System.Runtime.Serialization;
using System.Threading;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel {
    [DoNotUseOutsideAssembly]
    internal class LazyValueHolder<T> {
        private const string ComputedSerializationKey = "Computed";
        private const string ValueSerializationKey = "Value";

        private bool computed;
        private bool computing;
        private T value;

        public LazyValueHolder() {
            computing = false;
            computed = false;
            value = default(T);
        }

        /// <summary>
        /// Copies only a finished value; an unfinished computation in the source is not carried
        /// over, so the copy computes again.
        /// </summary>
        public LazyValueHolder(LazyValueHolder<T> other) {
            computing = false;
            computed = other.TryGetValue(out value);
        }

        /// <summary>
        /// Deserializes the state of a value holder from persistent storage.
        /// </summary>
        /// <param name="info">Serialization info</param>
        public void Deserialize(SerializationInfo info) {
            computing = false;
            computed = info.GetBoolean(ComputedSerializationKey);
            value = (T) info.GetValue(ValueSerializationKey, typeof(T));
        }

        /// <summary>
        /// At most one thread computes at a time. Others wait on this monitor and reuse the stored
        /// value, or retry if the computation threw.
        /// </summary>
        public T GetValue(LazyValue<T> lazyValue) {
            lock (this) {
                while (computing) { // wait until on-going value computation is complete
                    Monitor.Wait(this);
                }

                // return value computed by another thread while waiting
                if(computed) {
                    return value;
                }

                computing = true; // start computing value and make new computation on-going
            }

            // the computation itself is performed without holding the lock

            bool cancelled = true;
            // Stays false until ComputeValue returns, so an exception leaves the holder uncomputed
            // and the next reader tries again.
            T lazyValueResult = default(T);
            try {
                lazyValueResult = lazyValue.ComputeValue();
                cancelled = false;
            } finally {
                lock (this) {
                    if (!cancelled) { // if value computation succeeded, store the value
                        value = lazyValueResult;
                        computed = true; // declare value available to waiting and later reader threads
                    }
                    computing = false;
                    // PulseAll rather than Pulse: every waiter must wake, re-check computed, and
                    // either return the value or start its own attempt.
                    Monitor.PulseAll(this); // notify whether with real value or not
                }
            }
            // On failure the exception propagates and this line is not reached.
            return lazyValueResult;
        }

        public void Serialize(SerializationInfo info) {
            lock (this) {
                info.AddValue(ComputedSerializationKey, computed);
                info.AddValue(ValueSerializationKey, (object)value, typeof(T));
            }
        }

        private bool TryGetValue(out T value) {
            lock (this) {
                value = this.value;
                return computed;
            }
        }
    }
}
