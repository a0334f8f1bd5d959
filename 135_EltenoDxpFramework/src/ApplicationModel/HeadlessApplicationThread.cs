using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	/// <summary>
	/// Represents a virtual thread that is associated with the application model
	/// and that has no GUI functionality.
	/// </summary>
	[SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Invoked dynamically.")]
	internal sealed class HeadlessApplicationThread : HeadlessApplicationThreadBase
	{
    /// <summary>
    /// Pushes work to the worker thread history queue (if one is available), and in that case the <paramref name="threadPriority"/> is disregarded.
    /// </summary>
    /// <inheritdoc />
		internal override void ExecuteOnWorkerThreadCore(string threadName, WorkerThreadExecutor workerThreadExecutor, ThreadPriority threadPriority)
		{
			// Off the application thread a real worker thread is started, and thread priority
			// applies.
			if (!this.IsCurrentThreadApplicationThread)
			{
				base.ExecuteOnWorkerThreadCore(threadName, workerThreadExecutor, threadPriority);
				return; // Normal case; just execute a new thread.
			}

			var documentManager = AnalysisServices.GetService<IDocumentManager>();
			if (documentManager is null)
			{
				// Runs synchronously on the application thread when no document manager is
				// available.
				workerThreadExecutor(); // We have no way to get access to the document sequencer; normally this is the case when we are in a non-DXP host or in a unit test.
				return; // No document manager so there is no sequencer document to return to.
			}

			// Work is deferred until the command history is idle instead of running on another
			// thread.
			documentManager.GetCommandHistory().ExecuteWhenIdle(workerThreadExecutor);
		}
  }
}
