/*
 * Initialization result for a query that has no value computer yet. It has nothing to release and
 * starts in either an awaiting or a stopping state.
 */
using System;

namespace Elteno.Dxp.Framework.DocumentModel
{
    internal class AwaitingStreamingDataStreamingQueryInitializationResult<T> : StreamingQueryInitializationResult<T>
    {
        public AwaitingStreamingDataStreamingQueryInitializationResult() : base()
        {
        }

        internal override void OnDisposeWhenHandleReturned(out IDisposable streamerHandleToDispose, out StreamingPropertyQueryValue<T> valueComputerToDispose)
        {
            streamerHandleToDispose = null;
            valueComputerToDispose = null;
        }

        internal override StreamingPropertyQueryState<T> CreateStreamingPropertyQueryState(StreamingPropertyQueryValue<T> nextValueComputer, bool closeQueryWhenFirstValueIsAssigned, out StreamingPropertyQueryValue<T> initialValueComputer, out bool disposeStreamerAndNotify)
        {
            // This result does not accept a pending value computer, and passing one throws.
            if (nextValueComputer != null)
            {
                throw new InvalidOperationException();
            }
            initialValueComputer = null;

            // When the query should close at its first value, it stops at once and tells the
            // caller to dispose the streamer and notify. Otherwise it waits for streaming data.
            if (closeQueryWhenFirstValueIsAssigned)
            {
                disposeStreamerAndNotify = true;

                return new StoppingStreamingPropertyQueryState<T>();
            }
            else
            {
                disposeStreamerAndNotify = false;

                return new AwaitingStreamingDataStreamingPropertyQueryState<T>();
            }
        }
    }
}
