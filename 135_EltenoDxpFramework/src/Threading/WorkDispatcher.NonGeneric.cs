/*
 * Base class for dispatchers that run queued work for a document view on an application thread.
 * The constructor captures the current document view, the application thread and a fresh model
 * Guid. A generation counter marks each model change: OnWorkerModelChanged always advances it,
 * while TickGeneration advances it only when the caller's generation is still current. On either
 * change, queued work is cancelled when AutoCancel is set, and then the subclass hook runs.
 * Subclasses supply the queue, pruning, warehouse, worker factory and disposal.
 */
using Elteno.Dxp.Internal.Diagnostics;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading;
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Threading
{
	/// <summary>
	/// 	<para>
	/// 		This API supports the infrastructure and is not intended to be used directly from your code.
	/// 	</para>
	/// </summary>
	[ApiVersion("2.2.0")]
	[ActionModsApi("2.0", ActionModsApproval.Partial)]
	public abstract class WorkDispatcher : IDisposable
	{
		private static readonly log4net.ILog log = LogManager.GetLogger(typeof(WorkDispatcher));
		private DisposeTracker disposeTracker;
        private readonly ApplicationThread applicationThread;
        /// <summary>
        /// Read and changed only through Interlocked, so generation checks can run from any thread.
        /// </summary>
        private long currentGeneration;
		private int maxQueueSize;
		/// <summary>
		/// Counts Dispose calls; any nonzero value means disposal has started.
		/// </summary>
		private long disposedCount;
        private readonly DocumentView documentView;

		/// <summary>
		/// Creates an instance of WorkDispatcher.
		/// </summary>
		internal WorkDispatcher()
        {
            documentView = DocumentView.Current;
            currentModelGuid = Guid.NewGuid();
            // The application thread of the constructing thread is preferred, and the registered
            // service is the fallback; if neither exists, validation throws.
            applicationThread = ApplicationThread.ApplicationThreadOfCurrentThread ?? AnalysisServices.GetService<ApplicationThread>();
			Robustness.Validate(applicationThread != null, "A work dispatcher must have an application thread.");
			disposeTracker = DisposeTrackerLog<WorkDispatcher>.CreateDisposeTracker();
		}

		#region Destruction

		/// <summary>
		/// 	<para>
		/// 		This API supports the infrastructure and is not intended to be used directly from your code.
		/// 	</para>
		/// </summary>
		[ApiVersion("2.2.0")]
		[ActionModsApi("2.0", ActionModsApproval.Partial)]
		public void Dispose()
		{
			// Only the call that raises the count to 1 disposes; for example, two concurrent calls
			// get 1 and 2, and the second does nothing. Queued work is cancelled before the
			// subclass releases its resources.
			if (Interlocked.Increment(ref disposedCount) == 1)
			{
                TraceLogger.Trace(log, "Disposing WorkDispatcher.");
                CancelAllCore();
				Dispose(disposing: true);
				GC.SuppressFinalize(this);
				DisposeTracker.DisposeAndClear(ref disposeTracker);
			}
		}

        /// <summary>
        /// When true, both model changes and generation ticks cancel all queued work.
        /// </summary>
        [ApiVersion("2.2.0")]
		public bool AutoCancel { [ApiVersion("2.2.0")][ActionModsApi("2.0", ActionModsApproval.Partial)]get; [ApiVersion("2.2.0")][ActionModsApi("2.0", ActionModsApproval.Partial)]set; } = true;

        [ApiVersion("2.2.0")]
		public bool AutoDisposeItems { [ApiVersion("2.2.0")][ActionModsApi("2.0", ActionModsApproval.Partial)]get; [ApiVersion("2.2.0")][ActionModsApi("2.0", ActionModsApproval.Partial)]set; } = true;

        [ApiVersion("2.2.0")]
		public int MaxQueueSize { [ApiVersion("2.2.0")][ActionModsApi("2.0", ActionModsApproval.Partial)]get { return maxQueueSize; } [ApiVersion("2.2.0")][ActionModsApi("2.0", ActionModsApproval.Partial)]set { Robustness.ValidateArgumentRange("MaxQueueSize", 0, int.MaxValue, value); if (maxQueueSize != value) { maxQueueSize = value; PruneQueue(); } } }

        /// <summary>
        /// Turns true as soon as Dispose starts, before its cleanup has finished.
        /// </summary>
        [ApiVersion("2.2.0")]
		public bool IsDisposed { [ApiVersion("2.2.0")][ActionModsApi("2.0", ActionModsApproval.Partial)]get { return Interlocked.Read(ref disposedCount) != 0; } }

        [ApiVersion("2.2.0")]
		[ActionModsApi("2.0", ActionModsApproval.Partial)]
		public void CancelAll()
		{
			CancelAllCore();
		}

        /// <summary>
        /// Cancels all tasks in the queue. 
        /// The implementation must make sure that the queue does not throw any AbortExceptions, 
        /// since it could be called using CancelAll of WorkDispatcher and should not impact the ApplicationThread.
        /// </summary>
        [Protected]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "The AutoCancel setting determines whether this behaviour is valid. There is no need from the work dispatcher to validate it.")]
		[SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "The AutoCancel setting determines whether this behaviour is valid. There is no need from the work dispatcher to validate it.")]
		internal abstract void CancelAllCore();
		#endregion

		#region Rendering thread stuff

		[DoNotUseOutsideAssembly]
		internal long CurrentGeneration { get { return Interlocked.Read(ref currentGeneration); } }

        [DoNotUseOutsideAssembly]
		[Protected]
		internal DocumentView DocumentView
        {
            get { return documentView; }
        }

        [DoNotUseOutsideAssembly]
        internal Guid currentModelGuid;
        [DoNotUseOutsideAssembly]
        internal Guid ModelGuid
        {
			get { return currentModelGuid; }
        }
        
        internal ApplicationThread ApplicationThread
        {
            get { return applicationThread; }
        }

        [Protected]
		internal void IncrementCurrentGeneration() { Interlocked.Increment(ref currentGeneration); }

        #region Methods that are exposed for use of JobSink


        [Protected]
        internal void OnWorkerModelChanged()
        {
            TraceLogger.Trace(log,"OnWorkerModelChanged.");
            // The generation is advanced before cancelling, so work items stamped with the old
            // generation no longer match the current one.
            IncrementCurrentGeneration();
			currentModelGuid = Guid.NewGuid();
			if (AutoCancel)
			{
				CancelAllCore();
			}
			OnWorkerModelChangedCore();
		}

        [DoNotUseOutsideAssembly]
        internal void TickGeneration(long workItemGeneration)
        {
            TraceLogger.Trace(log, "TickGeneration");
            // CompareExchange stores workItemGeneration + 1 only if the current value still equals
            // workItemGeneration, and it returns the old value. Example: current is 5 and an item
            // from generation 5 ticks, so it becomes 6 and the branch runs; a second item from
            // generation 5 then sees 6, and nothing happens.
            if (workItemGeneration == Interlocked.CompareExchange(ref currentGeneration, workItemGeneration + 1, workItemGeneration))
			{
				if (AutoCancel)
				{
					CancelAllCore();
				}
				// Unlike OnWorkerModelChanged, a tick also resets the transient-error timeout and
				// keeps the model Guid.
				ResetTransientErrorsTimeout();
				OnWorkerModelChangedCore();
			}
		}

        /// <summary>
        /// Called by the MaxQueueSize setter after the new limit has been stored.
        /// </summary>
        [Protected]
		internal abstract void PruneQueue();

        [DoNotUseOutsideAssembly]
		internal abstract WorkItemWarehouse Warehouse { get; }


		#endregion Methods that are exposed for use of JobSink


		#endregion Rendering thread stuff

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		/// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		[Protected]
		internal abstract void Dispose(bool disposing);

        /// <summary>
        /// Runs last in both OnWorkerModelChanged and TickGeneration, after any automatic
        /// cancellation.
        /// </summary>
        [Protected]
		internal abstract void OnWorkerModelChangedCore();

		#region Methods that are exposed for use of JobSink

		[DoNotUseOutsideAssembly]
        internal abstract WorkerFactory GetWorkerFactory();

        [Protected]
		internal abstract void ResetTransientErrorsTimeout();
		#endregion Methods that are exposed for use of JobSink
	}
}
