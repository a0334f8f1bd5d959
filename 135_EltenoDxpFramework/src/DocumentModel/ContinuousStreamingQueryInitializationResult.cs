/*
 * Keeps the handle of a continuous streaming query and chooses the first query state from it. That
 * state is busy when a value computer is waiting and idle otherwise. Both states receive the same
 * handle, so the query stays tied to it across later states.
 */
using System;

namespace Elteno.Dxp.Framework.DocumentModel
{
    internal class ContinuousStreamingQueryInitializationResult<T> : StreamingQueryInitializationResult<T>
    {
        private readonly IDisposable streamingQueryHandle;

        public ContinuousStreamingQueryInitializationResult(IDisposable streamingQueryHandle)
        {
            this.streamingQueryHandle = streamingQueryHandle;
        }

        internal override void OnDisposeWhenHandleReturned(out IDisposable streamerHandleToDispose,
            out StreamingPropertyQueryValue<T> valueComputerToDispose)
        {
            // Don't dispose the streamerHandle, it is preserved to be used on transition to the idle state.
            streamerHandleToDispose = this.streamingQueryHandle;
            // The value computer will be transferred to the busy state, so don't dispose it.
            valueComputerToDispose = null;
        }

        internal override StreamingPropertyQueryState<T> CreateStreamingPropertyQueryState(
            StreamingPropertyQueryValue<T> nextValueComputer, bool closeQueryWhenFirstValueIsAssigned,
            out StreamingPropertyQueryValue<T> initialValueComputer, out bool disposeStreamerAndNotify)
        {
            // The pending computer is always returned as the initial one, and
            // disposeStreamerAndNotify is false on both paths.
            initialValueComputer = nextValueComputer;
            disposeStreamerAndNotify = false;
            if (nextValueComputer != null)
            {
                // When a computer is present, the query starts busy; the computer is handed back
                // through initialValueComputer instead of being stored in the state.
                return new BusyContinuousQueryStreamingPropertyQueryState<T>(this.streamingQueryHandle,
                    null, false,
                    closeQueryWhenFirstValueIsAssigned);
            }

            return new IdleContinuousStreamingPropertyQueryState<T>(this.streamingQueryHandle, false,
                closeQueryWhenFirstValueIsAssigned);
        }
    }
}
