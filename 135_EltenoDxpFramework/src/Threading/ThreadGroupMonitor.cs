/*
 * Tracks which worker threads are running and tells listeners when work is posted, when threads
 * start working, and when the whole group goes idle. Threads report in through RegisterThread,
 * ThreadStartWork, ThreadGoIdle and UnRegisterThread, and these calls keep a shared running-thread
 * count. The idle handle is signaled only when that count reaches zero and the warehouse holds no
 * work items, and it is reset as soon as the count rises from zero. All shared state is read and
 * changed under lockObject.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Threading
{
	internal class ThreadGroupMonitor
	{
		private const string FailureListenerNotRegistered = "The listener has not been registered to this thread group monitor instance.";
		private readonly Dictionary<int, EventWaitHandle> jobsPostedHandles = new Dictionary<int, EventWaitHandle>();
		private readonly object lockObject = new object();

		private readonly Dictionary<int, ThreadState> threadStatus = new Dictionary<int, ThreadState>();

		private readonly Dictionary<int, EventWaitHandle> workingHandles = new Dictionary<int, EventWaitHandle>();

		private EventWaitHandle idleWaitHandle;
		private long lastIdleTicks;
		private string monitorId = string.Empty;
		private int runningThreadsCount;
		private WorkItemWarehouse wareHouse;

		public WaitHandle IdleHandle { get { return idleWaitHandle; } }
		public long LastIdleTicks { get { return lastIdleTicks; } }

		public string MonitorId
		{
			get { return monitorId; }
			set { monitorId = value; }
		}

		public void RegisterListener(int listenerId, EventWaitHandle jobsPostedHandle, EventWaitHandle workingHandle)
		{
			lock (lockObject)
			{
				if (workingHandles.Count == 0)
				{
					// The idle handle exists only while at least one listener is registered, so it
					// is created by the first one; it starts signaled only if no thread is running
					// at that moment.
					idleWaitHandle = new ManualResetEvent(initialState: runningThreadsCount == 0);
				}

				workingHandles.Add(listenerId, workingHandle);
				jobsPostedHandles.Add(listenerId, jobsPostedHandle);
			}
		}

		public void ThreadGoIdle(int threadId)
		{
			lock (lockObject)
			{
				// An aborted thread keeps its state and does not lower the count; an id that was
				// never registered makes the dictionary indexer throw.
				if (threadStatus[threadId] != ThreadState.Aborted)
				{
					threadStatus[threadId] = ThreadState.Waiting;
					DecreaseRunningThreadCount();
				}
			}
		}

		public void ThreadStartWork(int threadId)
		{
			lock (lockObject)
			{
				// An unseen thread is first added as Waiting so that the check below marks it
				// Running and counts it once; repeated calls while Running leave the count
				// unchanged.
				if (!threadStatus.ContainsKey(threadId))
				{
					threadStatus.Add(threadId, ThreadState.Waiting);
				}
				if (threadStatus[threadId] != ThreadState.Running)
				{
					threadStatus[threadId] = ThreadState.Running;
					IncreaseRunningThreadCount();
				}
			}
		}

		public void WorkItemAdded()
		{
			lock (lockObject)
			{
				foreach (EventWaitHandle handle in jobsPostedHandles.Values)
				{
					handle.Set();
				}
			}
		}

		internal void RegisterThread(int threadId, WorkItemWarehouse workItemWarehouse)
		{
			lock (lockObject)
			{
				// Dictionary.Add throws on a duplicate thread id, and each registration replaces
				// the warehouse used for the idle test.
				threadStatus.Add(threadId, ThreadState.Running);
				wareHouse = workItemWarehouse;
				IncreaseRunningThreadCount();
			}
		}

		internal void ResetWorkingEvent(int listenerId)
		{
			lock (lockObject)
			{
				ConsistencyChecker.Validate(workingHandles.ContainsKey(listenerId), FailureListenerNotRegistered);
				workingHandles[listenerId].Reset();
			}
		}

		internal void UnRegisterListener(int listenerId)
		{
			EventWaitHandle handle = null;
			lock (lockObject)
			{
				ConsistencyChecker.Validate(workingHandles.ContainsKey(listenerId), FailureListenerNotRegistered);

				workingHandles[listenerId].Close();
				workingHandles.Remove(listenerId);

				// The idle handle is detached only when the last listener leaves, and it is closed
				// after the lock is released.
				if (workingHandles.Count == 0)
				{
					handle = idleWaitHandle;
					idleWaitHandle = null;
				}

				jobsPostedHandles.Remove(listenerId);
			}
			if (handle != null)
			{
				handle.Close();
			}
		}

		internal void UnRegisterThread(int threadId)
		{
			lock (lockObject)
			{
				if (threadStatus[threadId] == ThreadState.Running)
				{
					// have to decrease thread count before removing
					DecreaseRunningThreadCount();
				}
				threadStatus.Remove(threadId);
			}
		}

		private void DecreaseRunningThreadCount()
		{
			runningThreadsCount--;

			// With no listener the idle handle is null and nothing is signaled. Example: two
			// threads running, both go idle, the count goes 2→1→0, and the handle is set only if
			// the warehouse is unset or empty.
			if (runningThreadsCount == 0 && idleWaitHandle != null)
			{
				if (wareHouse == null || wareHouse.TotalWorkItemCount == 0)
				{
					lastIdleTicks = DateTime.Now.Ticks;
					idleWaitHandle.Set();
				}
			}
		}

		private void IncreaseRunningThreadCount()
		{
			// The reset happens only on the 0→1 transition, so later increments leave an already
			// non-signaled handle alone.
			if (runningThreadsCount == 0 && idleWaitHandle != null)
			{
				idleWaitHandle.Reset();
			}

			// Every increment signals all working handles; listeners clear their own handle
			// through ResetWorkingEvent.
			foreach (KeyValuePair<int, EventWaitHandle> handle in workingHandles)
			{
				handle.Value.Set();
			}

			runningThreadsCount++;
		}
	}
}
