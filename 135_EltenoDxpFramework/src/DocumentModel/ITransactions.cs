using System;

using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.JetBrainsAnnotations;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// A class that implements this interface contains a Commandhistory object with
    /// various methods to execute transactions.
    /// </summary>
    [ApiVersion("2.0")]
    public interface ITransactions
    {
        /// <summary>
        /// Initializes a new aggregated transaction if no active aggregated transactions already exist.
        /// Otherwise an exception is thrown.
        /// </summary>
        /// <remarks>
        /// This method must be followed by a call to <see cref="AggregatedTransactionHandle.Commit()"/> or
        /// <see cref="AggregatedTransactionHandle.Rollback()"/>.
        /// <para />
        /// Nested calls to this method are not allowed, but nested calls to other transaction-encapsulating
        /// methods are allowed and will simply result in executing the specified code from the outermost
        /// transaction.
        /// <para />
        /// It is possible, on the command history, to switch the current aggregated transaction via a
        /// <see cref="ISuspendResumeTransaction"/> object.
        /// </remarks>
        /// <returns> An <see cref="AggregatedTransactionHandle"/> object. Note that the object used to begin
        /// aggregated transactions must also be used to commit or rollback the same aggregated transactions.
        /// </returns>
        /// <since>2.0</since>
        [ApiVersion("2.0")]
        AggregatedTransactionHandle BeginAggregatedTransaction();

        /// <summary>
        /// Executes the code represented by the <see cref="Executor"/> inside an aggregated transaction
        /// that does not send any events that binds to the document nodes. If, however, during the aggregated
        /// transaction, a <see cref="InternalEventHandler"/> is updating a property that will raise an external
        /// event, the external event will be raised.
        /// <para />
        /// <note>
        /// If the aggregated transaction is rollbacked (from outside the <see cref="Executor"/>) by a command card
        /// that is not the one that this method is called from, the executor will not be executed at all, i.e.
        /// none of its changes will be applied to the document.
        /// </note>
        /// </summary>
        /// <since>2.0</since>
        [ApiVersion("2.0")]
        void ExecuteInvisibleTransaction([InstantHandle] Executor executor);

        /// <summary>
        /// Executes the action inside an invisible transaction.
        /// </summary>
        [EltenoInternal]
        void ExecuteInvisibleTransaction2([InstantHandle] Action action);

        /// <summary>
        /// Starts and ends a sticky transaction.
        /// <para />
        /// <note>
        /// This method will return immediately and not execute the executor if invoked while another
        /// sticky transaction with the same GUID is on-going.
        /// </note>
        /// </summary>
        /// <since>2.0</since>
        [ApiVersion("2.0")]
        void ExecuteStickyTransaction(Guid guid, [InstantHandle] Executor executor);

        /// <summary>
        /// Executes the action inside a sticky transaction.
        /// </summary>
        [EltenoInternal]
        void ExecuteStickyTransaction2(Guid guid, [InstantHandle] Action action);

        /// <summary>
        /// Starts and ends a normal transaction. One outer transaction encloses several transactions that can be invoked
        /// in the current scope without complicated handling of starting and ending transactions.
        ///
        /// For example, invoking this method within a UNDOABLE command's ExecuteImpl automatically ends the current
        /// transaction cleanly when ExecuteImpl ends, and when an exception occurs within ExecuteImpl the current
        /// transaction is cleanly rolled back.
        /// </summary>
        /// <since>2.0</since>
        [ApiVersion("2.0")]
        void ExecuteTransaction([InstantHandle] Executor executor);

        /// <summary>
        /// Executes the action inside a normal transaction.
        /// </summary>
        [EltenoInternal]
        void ExecuteTransaction2([InstantHandle] Action action);
    }
}
