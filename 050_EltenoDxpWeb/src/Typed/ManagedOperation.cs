using System.Threading;

namespace Elteno.Dxp.Web.Typed
{
	internal sealed partial class TypedWebViewHandler
	{
		/// <summary>
		/// Takes care of serializing operations based on the generation. The implementation of this class
		/// is similar to a binary mutex with priorities, in that the mutex is obtained before taking any action,
		/// but if a new action comes in with a higher priority while it was waiting to get the mutex,
		/// the latter updates the priority of itself when it gets to the mutex, and then performs the action.
		/// Like a mutex with priorities, if a request comes in while a process has the mutex, it will cancel that
		/// process, wait and take the mutex as soon as the other process is done. Also the same
		/// rule applies as in mutexes with priorities: if a low priority request comes in while the mutex is taken
		/// by another process, it will not be executed. Without the latest rule, we would
		/// end up with processes acting on old data at a later point in time, and while providing old generations as well.
		/// </summary>
		sealed class ManagedOperation
		{
			/// <summary>
			/// Serializes operations that share a key and lets only the newest generation run.
			/// </summary>
			Operation currentOperation;
			bool isRunning;
			int? latestStartedGeneration;

			public Operation Start(int generation)
			{
				lock (this)
				{
					Operation operation = null;
					// A newer or equal generation cancels the running operation and waits; an
					// older one stops waiting and is refused below.
					while (isRunning && generation >= latestStartedGeneration)
					{
						CancelRequiresLock();
						// Wait releases the lock, so the dispose callback can take it and pulse.
						_ = Monitor.Wait(this);
					}

					// Comparing with a null latest generation is false, so the first call always
					// proceeds.
					if (generation < latestStartedGeneration)
					{
						return null;
					}

					isRunning = true;
					latestStartedGeneration = generation;
					// Disposal clears the running state and wakes every waiter to check its
					// generation again.
					operation = currentOperation = new Operation(onDisposed: () =>
					{
						lock (this)
						{
							currentOperation = null;
							isRunning = false;
							Monitor.PulseAll(this);
						}
					});
					return operation;
				}
			}

			public void Cancel()
			{
				lock (this)
				{
					CancelRequiresLock();
				}
			}

			private void CancelRequiresLock()
			{
				// Does nothing when no operation is running.
				currentOperation?.Cancel();
			}
		}
	}
}
