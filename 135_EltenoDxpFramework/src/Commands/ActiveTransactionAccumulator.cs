using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Commands
{
    /// <summary>
    /// Keeps track of the active commands in a transaction. Can be started and stopped.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ActiveTransactionAccumulator
    {
        /// <summary>
        /// True while any enclosing transaction is hiding; commands are pushed with this flag.
        /// </summary>
        private bool hiding;

        private Stack<TransactionAccumulator> internalTransactionAcummulators;
        private bool isExecutingCommand;

        /// <summary>
        /// Is this transaction open or closed? An open transaction can have commands added, and can be closed.
        /// A closed transaction cannot have commands added, and cannot be closed again
        /// </summary>
        private bool open;

        private TransactionAccumulator transactionAcummulator;

        /// <summary>
        /// Returns the number of commands in this transaction and all internal transactions.
        /// </summary>
        public int CommandCount
        {
            get
            {
                int commandCount = 0;
                if (transactionAcummulator != null)
                {
                    commandCount += transactionAcummulator.CommandCount;
                }

                if (internalTransactionAcummulators != null)
                {
                    foreach (TransactionAccumulator acc in internalTransactionAcummulators)
                    {
                        commandCount += acc.CommandCount;
                    }
                }

                return commandCount;
            }
        }

        /// <summary>
        /// Is the transaction hiding or not
        /// </summary>
        public bool Hiding => hiding;

        /// <summary>
        /// Indicates whether this transaction is still open.
        /// </summary>
        public bool IsOpen => open;

        /// <summary>
        /// Close the transaction, and return the accumulated transaction
        /// </summary>
        public Transaction Close()
        {
            // Closing requires every internal transaction to be committed or popped first.
            ValidateOpen();

            if (internalTransactionAcummulators.Count != 0)
            {
                throw new InvalidOperationException("Attempt to close the active transaction accumulator when there are internal transaction accumulators.");
            }

            Transaction result = transactionAcummulator.Close();

            // Nulled so that any further use without a new Open fails.
            transactionAcummulator = null;
            internalTransactionAcummulators = null;

            open = false;
            hiding = false;

            return result;
        }

        /// <summary>
        /// Execute a command within this transaction
        /// </summary>
        public void Execute(UndoableCommandBase command)
        {
            ValidateOpen();

            // Guards against a command executing another command through this accumulator.
            if (isExecutingCommand)
            {
                throw ExceptionHelper.InvalidOperation("Attempt to execute a command while a command is already executing.");
            }

            isExecutingCommand = true;
            try
            {
                // The command is recorded only if Execute returns normally; a throwing command is
                // not pushed.
                command.Execute();
            }
            finally
            {
                isExecutingCommand = false;
            }

            // Commands go to the innermost open internal transaction, falling back to the outer
            // one.
            if (internalTransactionAcummulators.Count > 0)
            {
                internalTransactionAcummulators.Peek().Push(command, hiding);
            }
            else
            {
                transactionAcummulator.Push(command, hiding);
            }
        }

        /// <summary>
        /// Open the transaction.
        /// </summary>
        public void Open(bool hiding)
        {
            // Opening discards any previous state, including unclosed internal transactions.
            internalTransactionAcummulators = new Stack<TransactionAccumulator>();
            transactionAcummulator = new TransactionAccumulator();
            open = true;
            this.hiding = hiding;
            isExecutingCommand = false;
        }

        internal void BeginInternalTransaction()
        {
            ValidateOpen();
            internalTransactionAcummulators.Push(new TransactionAccumulator());
        }

        /// <summary>
        /// Called by UndoRedoManager, when beginning a new transaction. Stores old values and updates hiding variable.
        /// </summary>
        /// <param name="visible">Whether or not the new transaction is a visible transaction.</param>
        /// <returns>Returns whether or not the parent transaction was a hiding transaction.</returns>
        internal bool BeginTransaction(bool visible)
        {
            ValidateOpen();

            bool oldHiding = hiding;
            // Hiding is sticky: once a parent hides, nested transactions hide too, whatever their
            // own visibility.
            hiding = hiding || !visible;
            return oldHiding;
        }

        internal void CommitInternalTransaction()
        {
            // The closed inner transaction is folded into its parent, or into the outer
            // transaction when it was the last one.
            Transaction result = internalTransactionAcummulators.Pop().Close();
            if (internalTransactionAcummulators.Count > 0)
            {
                internalTransactionAcummulators.Peek().AddTransaction(result);
            }
            else
            {
                transactionAcummulator.AddTransaction(result);
            }
        }

        /// <summary>
        /// Called by UndoRedoManager when a transaction ends. Sets the hiding field back to its previous value.
        /// </summary>
        /// <param name="oldHiding">Whether or not parent transaction was a hiding trasaction.</param>
        internal void EndTransaction(bool oldHiding)
        {
            hiding = oldHiding;
        }

        /// <summary>
        /// Unlike commit, the closed transaction is returned to the caller instead of being added
        /// to a parent.
        /// </summary>
        internal Transaction PopInternalTransaction()
        {
            return internalTransactionAcummulators.Pop().Close();
        }

        private void ValidateOpen()
        {
            if (!open)
            {
                throw ExceptionHelper.InvalidOperation("Cannot operate on a closed transaction accumulator");
            }
        }
    }
}
