/*
 * Terminal query state: every transition returns another stopping state and reports nothing to
 * close or dispose. The one exception is an arriving value computer, which is handed back for
 * disposal and never run. New values on the application thread are discarded, and disposal does
 * not ask for the streamer to be disposed or notified.
 */
using System;

namespace Elteno.Dxp.Framework.DocumentModel
{
	internal sealed class StoppingStreamingPropertyQueryState<T> : StreamingPropertyQueryState<T>
	{
		public StoppingStreamingPropertyQueryState()
		{
		}

		public override StreamingPropertyQueryState<T> OnNewValue(StreamingPropertyQueryValue<T> valueComputer, out StreamingPropertyQueryValue<T> valueComputerToDispose, out StreamingPropertyQueryValue<T> valueComputerToRun)
		{
			valueComputerToDispose = valueComputer;
			valueComputerToRun = null;
			return new StoppingStreamingPropertyQueryState<T>();
		}

		public override StreamingPropertyQueryState<T> OnInvalidationTriggerFired(bool isStreaming, out CloseQueryAction closeQueryAction, out StreamingPropertyQueryValue<T> valueComputerToDispose)
		{
			closeQueryAction = null;
			valueComputerToDispose = null;
			return new StoppingStreamingPropertyQueryState<T>();
		}

		public override StreamingPropertyQueryState<T> DisposeOnApplicationThread(out bool disposeStreamerAndNotify, out IDisposable streamerHandleToDispose, out StreamingPropertyQueryValue<T> valueComputerToDispose)
		{
			disposeStreamerAndNotify = false;
			streamerHandleToDispose = null;
			valueComputerToDispose = null;
			return new StoppingStreamingPropertyQueryState<T>();
		}

		public override void OnNewValueOnApplicationThread(out bool discardValue)
		{
			discardValue = true;
		}
	}
}
