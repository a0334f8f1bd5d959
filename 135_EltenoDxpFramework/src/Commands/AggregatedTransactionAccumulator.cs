using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Commands
{
    /// <summary>
    /// Keeps track of an aggregated transaction. It has a stack of transaction accumulators. Each time Open() is called 
    /// a new accumulator will be pushed to the top of the stack and when Close() is called the accumulator at the top 
    /// will be poped from the stack and returned.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class AggregatedTransactionAccumulator
    {
        /// <summary>
        /// This stack consist of the transaction accumulators that are added to the aggregrated transaction.
        /// </summary>
        private Stack<TransactionAccumulator> transactionStack;

        /// <summary>
        /// An aggregated transaction accumulator is in charge of accumulate transactions. You can Open a new accumulator and add
        /// transactions and when you Close it, an accumulated transaction is returned.
        /// </summary>
        internal AggregatedTransactionAccumulator()
        {
            transactionStack = new Stack<TransactionAccumulator>();
        }

        /// <summary>
        /// Forces all accumulated transactions into the undo stack of the UndoRedoManager. This is a one-way action 
        /// that cannot be undone.
        /// </summary>
        internal void ForceAggregatedTransactionToUndoStack(UndoRedoManager undoRedoManager)
        {
            // Stack enumeration runs from the top, so it is reversed to force the oldest
            // accumulator first.
            foreach (TransactionAccumulator accumulator in transactionStack.Reverse())
            {
                accumulator.ForceTransactionsToUndoStack(undoRedoManager);
            }
        }

        /// <summary>
        /// Add a transaction to the transaction accumulator currently at the top of reference stack. 
        /// If the reference stack is empty throw an invalid operation exception.
        /// </summary>
        internal void AddTransaction(Transaction transaction)
        {
            // Peek throws InvalidOperationException on an empty stack, so Open must come first.
            transactionStack.Peek().AddTransaction(transaction);
        }

        /// <summary>
        /// Push a new transaction accumulator on the reference stack.
        /// </summary>
        internal void Open()
        {
            var accumulator = new TransactionAccumulator();
            transactionStack.Push(accumulator);
        }

        /// <summary>
        /// Pops the transaction accumulator at the top of reference stack and close it. Notice that all transactions
        /// that were added to the poped transaction accumulator are merged together into one single transaction,
        /// also named the aggregated transaction.
        /// </summary>
        /// <returns>The aggregated transaction.</returns>
        internal Transaction Close()
        {
            // Pop throws on an empty stack, so every Close needs a matching Open.
            return transactionStack.Pop().Close();
        }
    }
}
