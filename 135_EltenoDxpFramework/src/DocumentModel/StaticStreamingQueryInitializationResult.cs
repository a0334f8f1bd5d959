/*
 * Initialization result for a query that yields one fixed value; both entry points wrap that value
 * in a ComputedStreamingPropertyQueryValue. Building the query state rejects any next-value
 * computer. It returns a busy continuous state when the query should close after its first value,
 * and otherwise a static state that is not yet assigned.
 */
using System;

namespace Elteno.Dxp.Framework.DocumentModel
{
	internal class StaticStreamingQueryInitializationResult<T> : StreamingQueryInitializationResult<T>
	{
		private T value;

		public StaticStreamingQueryInitializationResult(T value)
		{
			this.value = value;
		}

		internal override void OnDisposeWhenHandleReturned(out IDisposable streamerHandleToDispose, out StreamingPropertyQueryValue<T> valueComputerToDispose)
		{
			streamerHandleToDispose = null;
			// When disposed as the handle is returned, the value is still handed back wrapped as a
			// computer to dispose, and there is no streamer handle.
			valueComputerToDispose = new ComputedStreamingPropertyQueryValue<T>(value);
		}

		internal override StreamingPropertyQueryState<T> CreateStreamingPropertyQueryState(StreamingPropertyQueryValue<T> nextValueComputer, bool closeQueryWhenFirstValueIsAssigned, out StreamingPropertyQueryValue<T> initialValueComputer, out bool disposeStreamerAndNotify)
		{
			if (nextValueComputer != null)
			{
				throw new InvalidOperationException();
			}
			disposeStreamerAndNotify = false;
			initialValueComputer = new ComputedStreamingPropertyQueryValue<T>(value);
			if (closeQueryWhenFirstValueIsAssigned)
			{
				return new BusyContinuousQueryStreamingPropertyQueryState<T>(null, null, false, true);
			}
			return new StaticStreamingPropertyQueryState<T>(false);
		}
	}
}
