/*
 * State of a continuous streaming query while a value computation is in progress. It holds the
 * streamer handle, at most one pending value computer, a flag for whether a value has already been
 * produced and assigned, and a flag for whether the query should close once its first value is
 * assigned. Each event returns a new immutable state plus out values. These tell the caller which
 * computers to run or dispose and whether to release the streamer, and the caller must act on
 * them.
 */
using System;

namespace Elteno.Dxp.Framework.DocumentModel
{
    internal sealed class BusyContinuousQueryStreamingPropertyQueryState<T> : StreamingPropertyQueryState<T>
    {
        private readonly IDisposable streamerHandle;
        private readonly StreamingPropertyQueryValue<T> nextValueComputer;
        private readonly bool queryHasProducedValueAndAssignedProperty;
        private readonly bool closeQueryWhenFirstValueIsAssigned;

        public BusyContinuousQueryStreamingPropertyQueryState(
            IDisposable streamerHandle,
            StreamingPropertyQueryValue<T> nextValueComputer,
            bool queryHasProducedValueAndAssignedProperty,
            bool closeQueryWhenFirstValueIsAssigned)
        {
            // In close-at-first-value mode the state may not have produced a value yet and may not
            // hold a pending computer. Breaking either rule throws.
            if (closeQueryWhenFirstValueIsAssigned)
            {
                if (queryHasProducedValueAndAssignedProperty)
                {
                    throw new InvalidOperationException();
                }
                if (nextValueComputer != null)
                {
                    throw new InvalidOperationException();
                }
            }
            this.streamerHandle = streamerHandle;
            this.nextValueComputer = nextValueComputer;
            this.queryHasProducedValueAndAssignedProperty = queryHasProducedValueAndAssignedProperty;
            this.closeQueryWhenFirstValueIsAssigned = closeQueryWhenFirstValueIsAssigned;
        }

        public override StreamingPropertyQueryState<T> OnNewValue(
            StreamingPropertyQueryValue<T> valueComputer,
            out StreamingPropertyQueryValue<T> valueComputerToDispose,
            out StreamingPropertyQueryValue<T> valueComputerToRun)
        {
            // In close-at-first-value mode incoming values are not queued. The new computer is
            // handed back for disposal and the state stays the same.
            if(closeQueryWhenFirstValueIsAssigned)
            {
                valueComputerToDispose = valueComputer;
                valueComputerToRun = null;

                var newState = new BusyContinuousQueryStreamingPropertyQueryState<T>(streamerHandle, null, false, true);

                return newState;
            }
            else
            {
                // Only the latest value is kept. If computers A and then B arrive while busy, A is
                // pending after the first call and is handed back for disposal when B replaces it.
                valueComputerToDispose = nextValueComputer;
                valueComputerToRun = null;

                return new BusyContinuousQueryStreamingPropertyQueryState<T>(streamerHandle, valueComputer, queryHasProducedValueAndAssignedProperty, false);
            }
        }

        public override StreamingPropertyQueryState<T> OnValueAssigned(
            out bool disposeStreamer,
            out IDisposable streamerHandleToDispose,
            out StreamingPropertyQueryValue<T> nextValueComputerToInvoke)
        {
            // Assigning the first value ends a query in close mode and releases its streamer
            // handle.
            if(closeQueryWhenFirstValueIsAssigned)
            {
                disposeStreamer = true;
                streamerHandleToDispose = streamerHandle;

                nextValueComputerToInvoke = null;

                return new StoppingStreamingPropertyQueryState<T>();
            }
            else
            {
                disposeStreamer = false;
                streamerHandleToDispose = null;

                nextValueComputerToInvoke = nextValueComputer;
                // A pending computer runs next and the state stays busy with the produced flag
                // set. With none pending, the query becomes idle.
                if (nextValueComputerToInvoke != null)
                {
                    return new BusyContinuousQueryStreamingPropertyQueryState<T>(streamerHandle, null, true, false);
                }
                else
                {
                    return new IdleContinuousStreamingPropertyQueryState<T>(streamerHandle, true, false);
                }
            }
        }

        public override StreamingPropertyQueryState<T> OnInvalidationTriggerFired(
            bool isStreaming,
            out CloseQueryAction closeQueryAction,
            out StreamingPropertyQueryValue<T> valueComputerToDispose)
        {
            // Any pending computer is discarded on every invalidation.
            valueComputerToDispose = nextValueComputer;

            if (isStreaming && !queryHasProducedValueAndAssignedProperty)
            {
                // If this streaming query hasn't been able to produce its first value yet, newly triggered
                // queries should still wait for the first value that's submitted to this streaming property.
                closeQueryAction = null;

                var newState = new BusyContinuousQueryStreamingPropertyQueryState<T>(streamerHandle, null, false, true);

                return newState;
            }

            // All other invalidations stop the query and hand over the streamer handle. The close
            // counts as user-triggered only when the trigger was not streaming.
            closeQueryAction = new CloseQueryAction(streamerHandle, !isStreaming);

            return new StoppingStreamingPropertyQueryState<T>();
        }

        public override StreamingPropertyQueryState<T> DisposeOnApplicationThread(
            out bool disposeStreamerAndNotify,
            out IDisposable streamerHandleToDispose,
            out StreamingPropertyQueryValue<T> valueComputerToDispose)
        {
            disposeStreamerAndNotify = true;
            streamerHandleToDispose = streamerHandle;
            valueComputerToDispose = nextValueComputer;
            return new StoppingStreamingPropertyQueryState<T>();
        }

        /// <summary>
        /// Values arriving on the application thread are never discarded in this state.
        /// </summary>
        public override void OnNewValueOnApplicationThread(out bool discardValue)
        {
            discardValue = false;
        }
    }
}
