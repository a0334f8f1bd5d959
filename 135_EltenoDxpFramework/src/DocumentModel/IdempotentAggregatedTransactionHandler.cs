using System;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// Encapsulates an aggregated transaction handle such that you can call methods on it without having to be concerned with whether or not the transaction is already being executed. 
    /// <remarks>
    /// No exceptions will be thrown if you call Begin repeatedly, call Begin after Commit or Rollback, or call Commit or Rollback without calling Begin.
    /// Transactions cannot be nested.  Therefore, with an instance of this class, use Begin carefully, being sure that any code that may end the transaction is in turn wrapped in another instance to prevent situations in which the transaction is ended prematurely.
    /// </remarks>
    internal sealed class IdempotentAggregatedTransactionHandler : IDisposable
    {
        private readonly DocumentNode model;
        /// <summary>
        /// Non-null exactly while a transaction begun here is open; IsTransactionActive and every
        /// guard below read only this field.
        /// </summary>
        private AggregatedTransactionHandle handle;

        public IdempotentAggregatedTransactionHandler(DocumentNode model)
        {
            this.model = model;
        }

        public bool IsTransactionActive
        {
            get
            {
                return (handle != null);
            }
        }

        /// Begins an aggregated transaction if it isn't already active.  If already active, does nothing.  No exception is thrown if the transaction is already active.
        public void Begin()
        {
            if (handle == null)
            {
                // Repeated Begin calls share this one transaction; none opens a nested one.
                handle = model.Transactions.BeginAggregatedTransaction();
            }
        }

        /// Rolls back (cancels) the active transaction if it is active.  If no transaction is active, does nothing.  No exception is thrown if the transaction isn't active.
        public void Rollback()
        {
            if (handle != null)
            {
                handle.Rollback();
                handle = null;
            }
        }

        /// Commits the active transaction if it is active.  If no transaction is active, does nothing.  No exception is thrown if the transaction isn't active.
        public void Commit()
        {
            if (handle != null)
            {
                handle.Commit();
                // Cleared only after Commit returns, so if Commit throws, a later Rollback or
                // Dispose acts on the same handle.
                handle = null;
            }
        }

        /// Rolls back the active transaction if it is active.  If no transaction is active, does nothing.  No exception is thrown if the transaction isn't active.
        public void Dispose()
        {
            // Leaving a using block without Commit discards the pending changes; after Commit or
            // Rollback this does nothing.
            if (handle != null)
            {
                handle.Rollback();
                handle = null;
            }
        }
    }
}
