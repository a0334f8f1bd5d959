using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// Transaction handle for aggregated transactions.
    /// </summary>
    [ApiVersion("2.0")]
    [ActionModsApi("2.0", ActionModsApproval.ApiApproved, ActionModCapability.Clientside, "IDisposable is not exposed in the API", false)]
    public sealed class AggregatedTransactionHandle : IDisposable
    {
        private AggregatedTransactionHandleImpl handleImpl;
        private readonly IDisposable innerDisposable;
        private DisposeTracker disposeTracker;

        /// <summary>
        /// innerDisposable is disposed last by Dispose, after any rollback.
        /// </summary>
        internal AggregatedTransactionHandle(AggregatedTransactionHandleImpl handleImpl, IDisposable innerDisposable = null)
        {
            this.handleImpl = handleImpl;
            this.innerDisposable = innerDisposable;
        }

        /// <summary>
        /// Synchronously commits the aggregated transaction. (This method is synchronous and may block for extended
        /// periods of time.)
        /// </summary>
        [ApiVersion("2.0")]
        [ActionModsApi("2.0", ActionModsApproval.ApiApproved, ActionModCapability.Clientside, "IDisposable is not exposed in the API", false)]
        public void Commit()
        {
            // Commit and Rollback throw once the transaction is closed. OldCommit and OldRollback
            // instead do nothing.
            ValidateIsOpen();
            try
            {
                handleImpl.Commit();
            }
            finally
            {
                // Cleared even if Commit throws. A failed commit cannot be retried, and a later
                // Dispose will not roll it back.
                handleImpl = null;
            }
        }

        /// <summary>
        /// Synchronously rolls back the aggregated transaction. (This method is synchronous and may block for extended
        /// periods of time.)
        /// </summary>
        [ApiVersion("2.0")]
        [ActionModsApi("2.0", ActionModsApproval.ApiApproved, ActionModCapability.Clientside, "IDisposable is not exposed in the API", false)]
        public void Rollback()
        {
            ValidateIsOpen();
            try
            {
                handleImpl.Rollback();
            }
            finally
            {
                // Cleared even if Rollback throws, so Dispose will not attempt a second rollback.
                handleImpl = null;
            }
        }

        /// <summary>
        /// Implementation of IDisposable.Dispose. Rolls back the transaction if it hasn't been committed yet.
        /// Will not return until the rollback has completed.
        /// </summary>
        [ApiVersion("2.0")]
        [ActionModsApi("2.0", ActionModsApproval.ApiApproved, ActionModCapability.Clientside, "IDisposable is not exposed in the API", false)]
        public void Dispose()
        {
            // Order: release the tracker, roll back if still open, then dispose the inner
            // disposable. The inner disposable is only reached if the rollback does not throw.
            if (disposeTracker != null)
            {
                DisposeTracker.DisposeAndClear(ref disposeTracker);
            }

            if (handleImpl != null)
            {
                try
                {
                    handleImpl.Rollback();
                }
                finally
                {
                    handleImpl = null;
                }
            }
            if (innerDisposable != null)
            {
                innerDisposable.Dispose();
            }
        }

        /// <summary>
        /// Only valid while open: handleImpl is null after Commit, Rollback or Dispose.
        /// </summary>
        internal void IncludeTransaction(Executor executor)
        {
            handleImpl.IncludeTransaction(executor);
        }

        private void ValidateIsOpen()
        {
            if (handleImpl == null)
            {
                throw new InvalidOperationException("This aggregated transaction is not open. A Commit or Rollback operation has been made.");
            }
        }

        /// <summary>
        /// Tolerant variant: silently does nothing if the transaction is already closed.
        /// </summary>
        internal void OldCommit()
        {
            if (handleImpl != null)
            {
                try
                {
                    handleImpl.Commit();
                }
                finally
                {
                    handleImpl = null;
                }
            }
        }

        internal void OldRollback()
        {
            if (handleImpl != null)
            {
                try
                {
                    handleImpl.Rollback();
                }
                finally
                {
                    handleImpl = null;
                }
            }
        }

        /// <summary>
        /// Returns the internal handle. Should only be used from within Elteno.Dxp.Framework.dll
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal AggregatedTransactionHandleImpl HandleImpl
        {
            // Null once the transaction has been committed, rolled back or disposed.
            get
            {
                return handleImpl;
            }
        }
    }
}
