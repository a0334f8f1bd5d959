/*
 * Tracks a streaming property query while its streamer handle has not yet come back. Each event
 * returns a new state object and uses out parameters to tell the caller which value computers and
 * handles to run or dispose. At most one pending value computer is held. A
 * close-when-handle-returned mode marks a query that must stop as soon as the handle arrives.
 */
using System;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
	internal sealed class InitializingStreamingPropertyQueryState<T> : StreamingPropertyQueryState<T>
	{
		private readonly StreamingPropertyQueryValue<T> nextValueComputer;
		private readonly bool closeQueryWhenFirstValueIsAssigned;
		private readonly bool closeQueryWhenHandleReturned;

		public InitializingStreamingPropertyQueryState(StreamingPropertyQueryValue<T> nextValueComputer, bool closeQueryWhenFirstValueIsAssigned, bool closeQueryWhenHandleReturned)
		{
			// A query already set to close must not hold a pending computer, so every transition
			// into that mode passes null here.
			if (closeQueryWhenHandleReturned
				&& nextValueComputer != null)
			{
				throw new InvalidOperationException();
			}

			this.nextValueComputer = nextValueComputer;
			this.closeQueryWhenFirstValueIsAssigned = closeQueryWhenFirstValueIsAssigned;
			this.closeQueryWhenHandleReturned = closeQueryWhenHandleReturned;
		}

		public override StreamingPropertyQueryState<T> OnHandleReturned(StreamingQueryInitializationResult<T> queryResult,
			bool invalid,
			bool isQueryInvalidatedByStreaming,
			out StreamingPropertyQueryValue<T> valueComputerToRun,
			out bool disposeStreamerAndNotify,
			out IDisposable streamerHandleToDispose,
			out StreamingPropertyQueryValue<T> valueComputerToDispose)
		{
			// The query stops when something other than streaming invalidated it, or when closing
			// was requested earlier. The query result then hands over its handle and computer for
			// disposal.
			if ((invalid && !isQueryInvalidatedByStreaming)
				|| closeQueryWhenHandleReturned)
			{
				valueComputerToRun = null;
				disposeStreamerAndNotify = true;
				queryResult.OnDisposeWhenHandleReturned(out streamerHandleToDispose, out valueComputerToDispose);

				return new StoppingStreamingPropertyQueryState<T>();
			}
			else
			{
				streamerHandleToDispose = null;
				valueComputerToDispose = null;

				// Otherwise the pending computer is passed on. An invalidation caused by streaming
				// also makes the query close once the first value is assigned.
				return queryResult.CreateStreamingPropertyQueryState(nextValueComputer, closeQueryWhenFirstValueIsAssigned || isQueryInvalidatedByStreaming, out valueComputerToRun, out disposeStreamerAndNotify);
			}
		}

		public override StreamingPropertyQueryState<T> OnNewValue(StreamingPropertyQueryValue<T> valueComputer,
			out StreamingPropertyQueryValue<T> valueComputerToDispose,
			out StreamingPropertyQueryValue<T> valueComputerToRun)
		{
			valueComputerToRun = null;
			// Only the latest computer is kept. In closing mode the incoming one is disposed at
			// once; otherwise the one held before is disposed and replaced.
			if (closeQueryWhenHandleReturned)
			{
				valueComputerToDispose = valueComputer;

				return new InitializingStreamingPropertyQueryState<T>(null, closeQueryWhenFirstValueIsAssigned, true);
			}

			valueComputerToDispose = nextValueComputer;

			return new InitializingStreamingPropertyQueryState<T>(valueComputer, closeQueryWhenFirstValueIsAssigned, closeQueryWhenHandleReturned);
		}

		public override StreamingPropertyQueryState<T> OnInvalidationTriggerFired(bool isStreaming,
			out CloseQueryAction closeQueryAction,
			out StreamingPropertyQueryValue<T> valueComputerToDispose)
		{
			closeQueryAction = null;

			// A non-streaming invalidation, or any invalidation while already closing, drops the
			// pending computer and switches to closing mode. A streaming invalidation keeps the
			// computer but closes the query after the first value.
			if (!isStreaming
				|| closeQueryWhenHandleReturned)
			{
				valueComputerToDispose = nextValueComputer;

				return new InitializingStreamingPropertyQueryState<T>(null, closeQueryWhenFirstValueIsAssigned, true);
			}

			valueComputerToDispose = null;

			return new InitializingStreamingPropertyQueryState<T>(nextValueComputer, true, false);
		}

		public override StreamingPropertyQueryState<T> DisposeOnApplicationThread(out bool disposeStreamerAndNotify, out IDisposable streamerHandleToDispose, out StreamingPropertyQueryValue<T> valueComputerToDispose)
		{
			disposeStreamerAndNotify = false;
			streamerHandleToDispose = null;
			// No streamer exists yet, so only the pending computer is released, and the query
			// waits in closing mode for the handle.
			valueComputerToDispose = nextValueComputer;

			return new InitializingStreamingPropertyQueryState<T>(null, closeQueryWhenFirstValueIsAssigned, true);
		}

		public override StreamingPropertyQueryState<T> OnInitialSnapshotFailed(out bool disposeStreamerAndNotify)
		{
			// If closing was already requested, the streamer is disposed and the query stops;
			// otherwise it moves to the failed-snapshot state without notifying.
			if (closeQueryWhenHandleReturned)
			{
				disposeStreamerAndNotify = true;

				return new StoppingStreamingPropertyQueryState<T>();
			}
			else
			{
				disposeStreamerAndNotify = false;

				return new SnapshotFailedStreamingPropertyQueryState<T>();
			}
		}
	}
}
