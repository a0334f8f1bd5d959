namespace Elteno.Dxp.Framework.Commands
{
    /// <summary>
    /// Helper class that adds and removes <see cref="ThreadSafeTransientTransactionContext"/> in a thread-safe manner.
    /// </summary>
    internal class TransientTransactionContextManager
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TransientTransactionContextManager"/> class.
        /// </summary>
        public TransientTransactionContextManager()
        {
            // Starts with an empty array rather than null, so readers can always enumerate it
            // without a check.
            this.ThreadSafeTransientTransactionContexts = new ThreadSafeTransientTransactionContext[0];
        }

        /// <summary>
        /// Adds the specified transient transaction context in a thread-safe manner.
        /// </summary>
        /// <param name="threadSafeTransientTransactionContext">The transient transaction context.</param>
        public void Add(ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext)
        {
            // Add returns a new array that replaces the old one. Readers holding the previous
            // array therefore never see it change, and only writers need the lock.
            lock (this)
            {
                this.ThreadSafeTransientTransactionContexts = ThreadSafeTransientTransactionContext.Add(
                    this.ThreadSafeTransientTransactionContexts, threadSafeTransientTransactionContext);
            }
        }

        /// <summary>
        /// Removes the specified transient transaction context in a thread-safe manner.
        /// </summary>
        /// <param name="threadSafeTransientTransactionContext">The transient transaction context.</param>
        public void Remove(ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext)
        {
            // Swapped under the same lock as Add, so concurrent adds and removes do not lose each
            // other's update.
            lock (this)
            {
                this.ThreadSafeTransientTransactionContexts = ThreadSafeTransientTransactionContext.Remove(
                    this.ThreadSafeTransientTransactionContexts, threadSafeTransientTransactionContext);
            }
        }

        /// <summary>
        /// Gets an array with the <see cref="ThreadSafeTransientTransactionContext"/> added to this 
        /// <see cref="TransientTransactionContextManager"/>.
        /// 
        /// The array is not subject to modification (including modification of its content).
        /// </summary>
        /// <value>The merged transient transaction contexts.</value>
        public ThreadSafeTransientTransactionContext[] ThreadSafeTransientTransactionContexts { get; private set; }
    }
}
