/*
 * Tracks work on loading views. It keeps a count of threads that are loading views and wraps named
 * data tasks around a function that produces a CxxViewResult. It also holds pending view requests
 * and urgent view requests, the urgent ones carrying a timeout, and keeps the set of loading
 * views.
 */
using System;
using System.Collections.Generic;

using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.JetBrainsAnnotations;

namespace Elteno.Dxp.Data.AsyncImport
{
	internal interface IPendingViewRequestsTrackerService
	{
		/// <summary>
		/// Increment and decrement adjust one shared count, so each increment needs a matching
		/// decrement or the count drifts.
		/// </summary>
		void IncLoadingViewThreadCount();
		void DecLoadingViewThreadCount();
		/// <summary>
		/// InstantHandle means the function runs during this call and is not stored; its result is
		/// returned along with the task's name and row count.
		/// </summary>
		CxxViewResult TrackDataTask(string name, ulong numberOfRows, [InstantHandle] Func<CxxViewResult> function);
		void AddPendingTask(PendingViewRequestsManager.ViewRequest task);
		void AddUrgentTask(PendingViewRequestsManager.ViewRequest task, int timeout);
		void RemoveTasks(IEnumerable<PendingViewRequestsManager.ViewRequest> tasks);

		void AddLoadingView(LoadingView loadingView);

		void RemoveLoadingView(LoadingView loadingView);
	}
}
