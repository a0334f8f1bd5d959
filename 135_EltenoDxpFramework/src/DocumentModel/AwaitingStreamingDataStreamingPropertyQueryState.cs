/*
 * Query state used while a streaming query waits for its first data. It holds no streamer handle
 * and no value computer.
 */
using System;

namespace Elteno.Dxp.Framework.DocumentModel
{
    internal sealed class AwaitingStreamingDataStreamingPropertyQueryState<T> : StreamingPropertyQueryState<T>
    {
        public AwaitingStreamingDataStreamingPropertyQueryState()
        {
        }

        public override StreamingPropertyQueryState<T> OnInvalidationTriggerFired(
            bool isStreaming,
            out CloseQueryAction closeQueryAction,
            out StreamingPropertyQueryValue<T> valueComputerToDispose)
        {
            // The close action carries no streamer handle and is marked as user-triggered whether
            // or not the trigger was streaming.
            closeQueryAction = new CloseQueryAction(null, true);

            valueComputerToDispose = null;

            return new StoppingStreamingPropertyQueryState<T>();
        }


        public override StreamingPropertyQueryState<T> DisposeOnApplicationThread(
            out bool disposeStreamerAndNotify,
            out IDisposable streamerHandleToDispose,
            out StreamingPropertyQueryValue<T> valueComputerToDispose)
        {
            // There is nothing to release here, but the caller is still told to dispose the
            // streamer and notify.
            disposeStreamerAndNotify = true;
            streamerHandleToDispose = null;
            valueComputerToDispose = null;
            return new StoppingStreamingPropertyQueryState<T>();
        }
    }

}
