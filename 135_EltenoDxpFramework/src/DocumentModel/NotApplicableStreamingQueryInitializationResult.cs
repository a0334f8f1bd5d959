using System;

namespace Elteno.Dxp.Framework.DocumentModel {
	/// <summary>
	/// The intialization of the streamer failed leaving the state in a not applicable position, this means 
	/// that the evaluation of will close the query (since the result it is yielding is of no use).
	/// </summary>
	internal class NotApplicableStreamingQueryInitializationResult<T> : StreamingQueryInitializationResult<T> {
		
		public NotApplicableStreamingQueryInitializationResult() { }

		/// <summary>
		/// Initialization failed, so there is no streamer handle or value computer to give back for
		/// disposal.
		/// </summary>
		override internal void OnDisposeWhenHandleReturned(out IDisposable streamerHandleToDispose, out StreamingPropertyQueryValue<T> valueComputerToDispose) {
			//no work
			streamerHandleToDispose = null;
			valueComputerToDispose = null;
		}

		internal override StreamingPropertyQueryState<T> CreateStreamingPropertyQueryState(StreamingPropertyQueryValue<T> nextValueComputer, bool closeQueryWhenFirstValueIsAssigned, out StreamingPropertyQueryValue<T> initialValueComputer, out bool disposeStreamerAndNotify) {
			// A failed initialization produces no values, so receiving a next value computer
			// breaks this class's contract.
			if(nextValueComputer != null) { throw new InvalidOperationException(); }

			initialValueComputer = null;
			// If the query was to close on its first value, it closes at once, since no value will
			// arrive; otherwise it stays in the not applicable state until invalidated.
			if(closeQueryWhenFirstValueIsAssigned) {
				disposeStreamerAndNotify = true;
				return new StoppingStreamingPropertyQueryState<T>();
			} else {
				disposeStreamerAndNotify = false;
				return new NotApplicableStreamingPropertyQueryState<T>();
			}
		}
	}
}
