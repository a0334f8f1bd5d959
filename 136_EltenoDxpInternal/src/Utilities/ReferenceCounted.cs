/*
 * Shares one disposable value among several holders. The count starts at 1 for the creator, each
 * extra holder adds one, and each release subtracts one. The release that brings the count to zero
 * disposes the value and clears it.
 */
using System;

namespace Elteno.Dxp.Internal.Utilities
{
    using System.Threading;
    using log4net;

    /// <summary>
     /// Represents a reference counter
     /// </summary>
     /// <typeparam name="T">The type of object to reference count.</typeparam>
    internal class ReferenceCounted<T> where T : IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ReferenceCounted<T>));
        
        /// <summary>
         /// The contained value
         /// </summary>
        private T value;

        /// <summary>
         /// The counted references
         /// </summary>
        private long counter;

        public ReferenceCounted(T value)
        {
            counter = 1;
            this.value = value;
            // Publishes the count and value before the instance is handed to other threads.
            Thread.MemoryBarrier();
        }

        public T Value
        {
            get
            {
                return value;
            }
        }

        public void IncreaseReferenceCount()
        {
            // A result of 1 or less means the count was already 0 or below, so the value had been
            // released. The increase is logged but still counted.
            if (Interlocked.Increment(ref counter) <= 1)
            {
                log.ErrorFormat(
                    "Attempt to increase the reference count of an object that should not have any references at {0}",
                    Environment.StackTrace);
            }
        }

        public bool DecreaseReferenceCount()
        {
            var newCounter = Interlocked.Decrement(ref counter);
            if (newCounter < 0)
            {
                log.ErrorFormat(
                    "Attempt to decrease the reference count of an object that should not have any references at {0}",
                    Environment.StackTrace);
            }

            // Only the caller whose decrement lands exactly on zero disposes. For example, 2
            // becomes 1 and nothing happens, then 1 becomes 0 and the value is disposed.
            if (newCounter == 0)
            {
                value.Dispose();
                // After disposal, Value returns the default of T.
                value = default(T);
            }

            return newCounter == 0;
        }
    }
}
