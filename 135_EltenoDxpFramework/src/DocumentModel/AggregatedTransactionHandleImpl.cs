using Elteno.Dxp.Framework.Commands;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// Forwards commit, rollback and inclusion of executors to the CommandHistory, which identifies
    /// the aggregated transaction by this instance.
    /// </summary>
    internal class AggregatedTransactionHandleImpl
    {
        // The Command history that the TransactionHandle works on.
        private readonly CommandHistory commandHistory;
        // A string used when DisplayName is called on transactions created with the TransactionHandle.
        private readonly string displayName;

        /// <summary>
        /// Creates a TransactionHandle
        /// </summary>
        /// <param name="commandHistory">CommandHistory instance that the TransactionHandle will
        ///                              work on.</param>
        /// <param name="displayName">A string that is used when DisplayName is called
        ///                           on transactions created with the TransactionHandle.</param>
        public AggregatedTransactionHandleImpl(CommandHistory commandHistory, string displayName)
        {
            this.commandHistory = commandHistory;
            this.displayName = displayName;
        }

        /// <summary>
        /// Get the display name of the transaction.
        /// </summary>
        /// <returns>The display name of the transaction.</returns>
        public string DisplayName
        {
            get
            {
                return displayName;
            }
        }

        protected CommandHistory CommandHistory
        {
            get { return commandHistory; }
        }

        public void IncludeTransaction(Executor executor)
        {
            CommandHistory.IncludeTransactionInAggregatedTransaction(this, executor);
        }

        public virtual void Commit()
        {
            CommandHistory.CommitAggregatedTransaction(this);
        }

        public virtual void Rollback()
        {
            CommandHistory.RollbackAggregatedTransaction(this);
        }
    }
}
