/*
 * Query state for a streaming property whose value is fixed; it tracks only whether that value has
 * been assigned yet. Each transition returns a new state object. Assigning yields an assigned
 * static state, and an invalidation while streaming before assignment moves to a busy continuous
 * state. Any other invalidation, or a dispose, moves to the stopping state. A new value arriving
 * on the application thread after assignment throws.
 */
using System;

namespace Elteno.Dxp.Framework.DocumentModel
{
	internal sealed class StaticStreamingPropertyQueryState<T> : StreamingPropertyQueryState<T>
	{
		private readonly bool hasPropertyHasBeenAssigned;

		public StaticStreamingPropertyQueryState(bool hasPropertyHasBeenAssigned)
		{
			this.hasPropertyHasBeenAssigned = hasPropertyHasBeenAssigned;
		}

		public override StreamingPropertyQueryState<T> OnValueAssigned(out bool disposeStreamer, out IDisposable streamerHandleToDispose, out StreamingPropertyQueryValue<T> nextValueComputerToInvoke)
		{
			disposeStreamer = false;
			streamerHandleToDispose = null;
			nextValueComputerToInvoke = null;
			return new StaticStreamingPropertyQueryState<T>(true);
		}

		public override StreamingPropertyQueryState<T> OnInvalidationTriggerFired(bool isStreaming, out CloseQueryAction closeQueryAction, out StreamingPropertyQueryValue<T> valueComputerToDispose)
		{
			if(isStreaming && !hasPropertyHasBeenAssigned)
			{
				closeQueryAction = null;
				valueComputerToDispose = null;
				return new BusyContinuousQueryStreamingPropertyQueryState<T>(null, null, false, true);
			}
			else
			{
				// The query is closed with a CloseQueryAction whose second argument is true only
				// when not streaming, and no value computer is handed back for disposal.
				closeQueryAction = new CloseQueryAction(null, !isStreaming);
				valueComputerToDispose = null;
				return new StoppingStreamingPropertyQueryState<T>();
			}
		}

		public override StreamingPropertyQueryState<T> DisposeOnApplicationThread(out bool disposeStreamerAndNotify, out IDisposable streamerHandleToDispose, out StreamingPropertyQueryValue<T> valueComputerToDispose)
		{
			// Disposal asks the caller to dispose the streamer and notify, with no handle or
			// computer to dispose here.
			disposeStreamerAndNotify = true;
			streamerHandleToDispose = null;
			valueComputerToDispose = null;
			return new StoppingStreamingPropertyQueryState<T>();
		}

		public override void OnNewValueOnApplicationThread(out bool discardValue)
		{
			if (hasPropertyHasBeenAssigned)
			{
				throw new InvalidOperationException();
			}
			discardValue = false;
		}
	}
}
