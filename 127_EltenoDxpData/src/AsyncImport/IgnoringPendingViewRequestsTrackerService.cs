/*
 * Implements the tracker interface without tracking anything: every member is empty except
 * `TrackDataTask`, which simply runs its function.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Persistence;

namespace Elteno.Dxp.Data.AsyncImport
{
	internal sealed class IgnoringPendingViewRequestsTrackerService : IPendingViewRequestsTrackerService
	{
		public void IncLoadingViewThreadCount()
		{
		}

		public void DecLoadingViewThreadCount()
		{
		}

		/// <summary>
		/// Runs the function on the calling thread and returns its result; the name and row count
		/// are ignored.
		/// </summary>
		public CxxViewResult TrackDataTask(string name, ulong numberOfRows, Func<CxxViewResult> function)
		{
			return function();
		}

		public void AddPendingTask(PendingViewRequestsManager.ViewRequest task)
		{
		}

		public void AddUrgentTask(PendingViewRequestsManager.ViewRequest task, int timeout)
		{
		}

		public void RemoveTasks(IEnumerable<PendingViewRequestsManager.ViewRequest> tasks)
		{
		}

		public void AddLoadingView(LoadingView loadingView)
		{
		}

		public void RemoveLoadingView(LoadingView loadingView)
		{
		}
	}
}
