/*
 * Collects actions by key and runs them as one batch on the application thread that created the
 * object. Repeated requests for a key between runs make the most recently given action for that
 * key run once.
 */
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	internal class ApplicationThreadAsyncInvocator
	{
		public ApplicationThreadAsyncInvocator()
		{
			// The constructor must run on an application thread; that thread is captured and used
			// for every later invocation.
			this.applicationThread = ApplicationThread.ApplicationThreadOfCurrentThread;
			if (this.applicationThread == null)
			{
				throw new InvalidOperationException("Application thread settings have not been applied");
			}
		}

		public void InvokeOnce(string key, Action action)
		{
			Internal.Utilities.Robustness.ValidateArgumentNotNull("key", key);
			Internal.Utilities.Robustness.ValidateArgumentNotNull("action", action);
			lock (this.lockObject)
			{
				this.actions[key] = action;
				// Each call queues its own OnInvoke, and only the OnInvoke that brings the count
				// back to zero runs the batch. For example, InvokeOnce("a", x1), InvokeOnce("a",
				// x2) and InvokeOnce("b", y) give a count of 3. The first two runs leave 2 and
				// then 1, and the third runs x2 and y once each.
				this.invocationCount++;
			}
			this.applicationThread.InvokeAsynchronously(new ApplicationInvocation(this.OnInvoke));
		}

		private void OnInvoke()
		{
			Dictionary<string, Action> dictionary = null;
			lock (this.lockObject)
			{
				this.invocationCount--;
				if (this.invocationCount == 0)
				{
					dictionary = this.actions;
					// The dictionary is swapped inside the lock and the actions run outside it, so
					// calls made while the batch runs go into the fresh dictionary.
					this.actions = new Dictionary<string, Action>();
				}
			}
			if (dictionary != null)
			{
				foreach (Action action in dictionary.Values)
				{
					action.Invoke();
				}
			}
		}

		private readonly ApplicationThread applicationThread;

		private int invocationCount;

		private readonly object lockObject = new object();

		private Dictionary<string, Action> actions = new Dictionary<string, Action>();
	}
}
