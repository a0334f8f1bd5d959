/*
 * Result of starting a streamer, consumed by the query's states. One method builds the state to
 * enter together with its initial value computer; the other yields the streamer handle and value
 * computer to release when the query is dropped.
 */
using System;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// Represents the computed metadata associated with a streaming function.
    /// </summary>
    internal abstract class StreamingQueryInitializationResult<T>
    {
        internal abstract StreamingPropertyQueryState<T> CreateStreamingPropertyQueryState(StreamingPropertyQueryValue<T> nextValueComputer, bool closeQueryWhenFirstValueIsAssigned, out StreamingPropertyQueryValue<T> initialValueComputer, out bool disposeStreamerAndNotify);

        internal abstract void OnDisposeWhenHandleReturned(out IDisposable streamerHandleToDispose, out StreamingPropertyQueryValue<T> valueComputerToDispose);
    }
}
