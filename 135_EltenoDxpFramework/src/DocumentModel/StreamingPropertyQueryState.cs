/*
 * Base of the query's state machine. Each transition method returns the state to move to and
 * reports, through out parameters, the work the caller must do outside its lock, such as which
 * value computer to run or discard and whether to close the streamer. By default every transition
 * throws, so a concrete state overrides only the events it accepts and any other event surfaces as
 * an illegal transition.
 */
using System;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// A state pattern class representing a class holding values computed periodically,
    /// which is either initializing, updated by the streaming part or sleeping.
    /// </summary>
    internal abstract class StreamingPropertyQueryState<T>
    {
        /// <summary>
        /// Returns the exception rather than throwing it, so the defaults read throw
        /// this.IllegalStateTransition(...). For OnNewValue in a state displayed as X, the message
        /// is "Attempt to perform the operation OnNewValue on a streaming property in state X."
        /// </summary>
        private Exception IllegalStateTransition(string operation)
        {
            string stateDisplay = this.GetStateDisplayString();
            return new System.InvalidOperationException("Attempt to perform the operation " + operation + " on a streaming property in state " + stateDisplay + ".");
        }

        /// <summary>
        /// Defaults to the runtime type name; a state can override it to add its own details to the
        /// error message.
        /// </summary>
        protected virtual string GetStateDisplayString()
        {
            return this.GetType().Name;
        }

        public virtual StreamingPropertyQueryState<T> OnNewValue(StreamingPropertyQueryValue<T> valueComputer, out StreamingPropertyQueryValue<T> valueComputerToDispose, out StreamingPropertyQueryValue<T> valueComputerToRun)
        {
            throw this.IllegalStateTransition("OnNewValue");
        }
        public virtual StreamingPropertyQueryState<T> OnHandleReturned(StreamingQueryInitializationResult<T> queryResult, bool invalid, bool isQueryInvalidatedByStreaming, out StreamingPropertyQueryValue<T> valueComputerToRun, out bool disposeStreamerAndNotify,
            out IDisposable streamerHandleToDispose, out StreamingPropertyQueryValue<T> valueComputerToDispose)
        {
            throw this.IllegalStateTransition("OnHandleReturned");
        }
        public virtual StreamingPropertyQueryState<T> OnValueAssigned(out bool disposeStreamer, out IDisposable streamerHandleToDispose, out StreamingPropertyQueryValue<T> nextValueComputerToInvoke)
        {
            throw this.IllegalStateTransition("OnValueAssigned");
        }
        public virtual StreamingPropertyQueryState<T> OnInvalidationTriggerFired(bool isStreaming, out CloseQueryAction closeQueryAction,
            out StreamingPropertyQueryValue<T> valueComputerToDispose)
        {
            throw this.IllegalStateTransition("OnInvalidationTriggerFired");
        }
        public virtual StreamingPropertyQueryState<T> DisposeOnApplicationThread(out bool disposeStreamerAndNotify, out IDisposable streamerHandleToDispose, out StreamingPropertyQueryValue<T> valueComputerToDispose)
        {
            throw this.IllegalStateTransition("DisposeOnApplicationThread");
        }
        public virtual StreamingPropertyQueryState<T> OnInitialSnapshotFailed(out bool disposeStreamerAndNotify)
        {
            throw this.IllegalStateTransition("OnInitialSnapshotFailed");
        }
        /// <summary>
        /// The only transition that returns no new state. It just reports whether a value that
        /// reached the application thread should be dropped.
        /// </summary>
        public virtual void OnNewValueOnApplicationThread(out bool discardValue)
        {
            throw this.IllegalStateTransition("OnNewValueOnApplicationThread");
        }
    }
}
