/*
 * Represents a continuous streaming property query that holds a streamer handle but has no value
 * computation running. Each transition returns a new immutable state. Out parameters tell the
 * caller what it must run, dispose or close.
 */
namespace Elteno.Dxp.Framework.DocumentModel
{
	using System;

	internal sealed class IdleContinuousStreamingPropertyQueryState<T>
		:StreamingPropertyQueryState<T>
	{
		private readonly IDisposable streamerHandle;
		private readonly Boolean queryHasProducedValueAndAssignedProperty;
		private readonly Boolean closeQueryWhenFirstValueIsAssigned;

		public IdleContinuousStreamingPropertyQueryState( IDisposable streamerHandle, Boolean queryHasProducedValueAndAssignedProperty, Boolean closeQueryWhenFirstValueIsAssigned )
		{
			// Asking to close on the first assigned value is not allowed once a value has already
			// been assigned; that combination throws.
			if( closeQueryWhenFirstValueIsAssigned )
			{
				if( queryHasProducedValueAndAssignedProperty )
				{
					throw new InvalidOperationException();
				}
			}
			this.streamerHandle = streamerHandle;
			this.queryHasProducedValueAndAssignedProperty = queryHasProducedValueAndAssignedProperty;
			this.closeQueryWhenFirstValueIsAssigned = closeQueryWhenFirstValueIsAssigned;
		}

		public override StreamingPropertyQueryState<T> OnNewValue( StreamingPropertyQueryValue<T> valueComputer, out StreamingPropertyQueryValue<T> valueComputerToDispose, out StreamingPropertyQueryValue<T> valueComputerToRun )
		{
			valueComputerToRun = valueComputer;
			valueComputerToDispose = null;
			// The new value computer is handed back to be run. The busy state carries over the
			// handle and both flags.
			return new BusyContinuousQueryStreamingPropertyQueryState<T>( this.streamerHandle, null, this.queryHasProducedValueAndAssignedProperty, this.closeQueryWhenFirstValueIsAssigned );
		}

		public override StreamingPropertyQueryState<T> OnInvalidationTriggerFired( Boolean isStreaming, out CloseQueryAction closeQueryAction, out StreamingPropertyQueryValue<T> valueComputerToDispose )
		{
			valueComputerToDispose = null;
			// Example: a streaming invalidation before any value was assigned keeps the query
			// idle, with closeQueryWhenFirstValueIsAssigned set to true. The constructor check
			// allows this because the assigned flag is false in this branch. Any other
			// invalidation moves to stopping and passes !isStreaming to CloseQueryAction.
			if( isStreaming && !this.queryHasProducedValueAndAssignedProperty )
			{
				//If a value produced by a streamer is discarded because the invalidation cannot be trusted, the streaming query is prevented from being trashed.
				closeQueryAction = null;
				return new IdleContinuousStreamingPropertyQueryState<T>( this.streamerHandle, this.queryHasProducedValueAndAssignedProperty, true );
			}
			else
			{
				closeQueryAction = new CloseQueryAction( this.streamerHandle, !isStreaming );
				return new StoppingStreamingPropertyQueryState<T>();
			}
		}

		public override StreamingPropertyQueryState<T> DisposeOnApplicationThread( out Boolean disposeStreamerAndNotify, out IDisposable streamerHandleToDispose, out StreamingPropertyQueryValue<T> valueComputerToDispose )
		{
			// The caller receives the streamer handle to dispose; there is no value computer in
			// this state to dispose.
			disposeStreamerAndNotify = true;
			streamerHandleToDispose = this.streamerHandle;
			valueComputerToDispose = null;
			return new StoppingStreamingPropertyQueryState<T>();
		}
	}
}
