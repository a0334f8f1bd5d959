using System;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// A transaction handle.
    /// </summary>
    internal class TransactionHandle : IDisposable
    {
        // True iff the TransactionHandle is disposed.
        private bool isDisposed;

        // True iff the transaction is flagged for commit
        private bool isFlaggedForCommit;

        // The Command history that the TransactionHandle works on.
        private CommandHistory commandHistory;

        /// <summary>
        /// Creates a dummy TransactionHandle that does nothing.
        /// </summary>
        /// <returns>Dummy TransactionHandle.</returns>
        internal static TransactionHandle CreateDummyHandle()
        {
            // The dummy has no CommandHistory, so disposing it only marks it disposed.
            return new TransactionHandle();
        }

        /// <summary>
        /// Dummy constructor.
        /// This and default constructors are kept private to ensure that derived classes
        /// cannot make use of parameterless calls to base constructors.
        /// </summary>
        private TransactionHandle()
        {
            this.commandHistory = null;
            this.isFlaggedForCommit = false;
            this.isDisposed = false;
        }

        /// <summary>
        /// Creates a TransactionHandle
        /// </summary>
        /// <param name="commandHistory">CommandHistory instance that the TransactionHandle will
        ///                              work on.</param>
        protected TransactionHandle(CommandHistory commandHistory)
        {
            // The transaction is opened on the history immediately, so every constructed handle
            // must be disposed to close it.
            this.commandHistory = commandHistory;
            this.isFlaggedForCommit = false;
            this.isDisposed = false;
            this.commandHistory.OpenTransaction(this);
        }

        protected CommandHistory CommandHistory
        {
            get { return commandHistory; }
        }


        /// <summary>
        /// Flags the transaction for commit.
        /// </summary>
        internal void FlagForCommit()
        {
            isFlaggedForCommit = true;
        }

        /// <summary>
        /// Performs the actual commit. This is the default implementation which does nothing. 
        ///
        /// Override this method in derived classes if anything needs to be done upon commit.
        /// </summary>
        protected virtual void PerformCommit()
        {
            // None for the base class
        }

        /// <summary>
        /// Performs the actual rollback. This is the default implementation which does nothing. 
        ///
        /// Override this method in derived classes if anything needs to be done upon rollback.
        /// </summary>
        protected virtual void PerformRollback()
        {
            // None for the base class
        }

        /// <summary>
        /// From IDisposable
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// From IDisposable, the actual Dispose(bool).
        /// </summary>
        /// <param name="disposing">From IDisposable, true if called from Dispose().</param>
        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                // Disposing twice throws rather than being ignored, because a second close would
                // unbalance the history.
                throw ExceptionHelper.InvalidOperation("Attempt to dispose TransactionHandle twice.");
            }
            isDisposed = true;
            if (commandHistory != null)
            {
                // The transaction is closed on the history before PerformCommit or PerformRollback
                // runs.
                commandHistory.CloseTransaction(this);
                if (isFlaggedForCommit)
                {
                    PerformCommit();
                }
                else
                {
                    PerformRollback();
                }
            }
        }
    }
}
