using System;

namespace Elteno.Dxp.Framework.DocumentModel {
	/// <summary>
	/// Once a streaming query is no longer applicable to be initialized, this state often represents the state. The disposing 
	/// threads will close any streaming queries to fire the invalidation trigger forcing a re-evaluation to happen.
	/// </summary>
	internal sealed class NotApplicableStreamingPropertyQueryState<T> : StreamingPropertyQueryState<T> {

		public NotApplicableStreamingPropertyQueryState() { }

		/// <summary>
		/// While still streaming it stays not applicable; otherwise it asks for the query to be
		/// closed again and moves to stopping.
		/// </summary>
		public override StreamingPropertyQueryState<T> OnInvalidationTriggerFired(bool isStreaming, out CloseQueryAction closeQueryAction, out StreamingPropertyQueryValue<T> valueComputerToDispose) {
			if(isStreaming) {
				closeQueryAction = null;
				valueComputerToDispose = null;
				return new NotApplicableStreamingPropertyQueryState<T>();
			} else {
				// Try to dispose the query again
				closeQueryAction = new CloseQueryAction(null, true);
				valueComputerToDispose = null;
				return new StoppingStreamingPropertyQueryState<T>();
			}
		}

		// Nothing to dispose since they should all be disposed in the state just preceding this one.
		public override StreamingPropertyQueryState<T> DisposeOnApplicationThread(out bool disposeStreamerAndNotify, out IDisposable streamerHandleToDispose, out StreamingPropertyQueryValue<T> valueComputerToDispose) {
			// No handle or value computer is handed out, yet the caller is still told to dispose
			// the streamer and notify, leading to the stopping state.
			disposeStreamerAndNotify = true;
			streamerHandleToDispose = null;
			valueComputerToDispose = null;
			return new StoppingStreamingPropertyQueryState<T>();
		}
	}
}
