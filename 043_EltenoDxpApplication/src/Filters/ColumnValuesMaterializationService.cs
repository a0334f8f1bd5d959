/*
 * Runs column-value materialization for filters on worker threads and tracks each job in a
 * dictionary keyed by the filter's document node id. A job enters the dictionary with a null
 * progress when it is queued, receives its MonitorableProgress once the worker starts, and is
 * removed when the worker finishes, which pulses any waiter. Cancelling drops jobs that have not
 * started, cancels running ones through their progress, and sets a flag under which new requests
 * report pending without queuing. It can also block until the dictionary is empty. Open clears the
 * flag, but only when no job is left.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using log4net;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Filters
{
	internal sealed class ColumnValuesMaterializationService : IDisposableService
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof (ColumnValuesMaterializationService));
		private readonly ApplicationThread applicationThread;
		/// <summary>
		/// Set by Cancel and cleared by Open. While it is set, IsPendingMaterialization queues
		/// nothing.
		/// </summary>
		private bool cancelled;
		private DisposeTracker disposeTracker;
		/// <summary>
		/// Guarded by locking on the dictionary itself, which is also the monitor that Cancel waits
		/// on. A null value means the job is queued but not yet started.
		/// </summary>
		private readonly Dictionary<Guid, MonitorableProgress> enqueued = new Dictionary<Guid, MonitorableProgress>();

		public ColumnValuesMaterializationService(ApplicationThread applicationThread)
		{
			Robustness.ValidateArgumentNotNull("applicationThread", applicationThread);

			this.applicationThread = applicationThread;
			disposeTracker = DisposeTrackerLog<ColumnValuesMaterializationService>.CreateDisposeTracker();
		}

		/// <summary>
		/// Returns at once when already cancelled or idle. Otherwise it waits for cancellation
		/// inside the current progress if one is running, or under a new progress if not, so the
		/// wait loop has a progress on which to report remaining queries.
		/// </summary>
		public void Cancel(ProgressService progressService)
		{
			Robustness.ValidateArgumentNotNull("progressService", progressService);

			lock (enqueued)
			{
				if (cancelled || enqueued.Count == 0)
				{
					return;
				}
			}
			
			if (progressService.InProgress)
			{
				Cancel(wait: true);
			}
			else
			{
				progressService.ExecuteWithProgress(Resources.Close, Resources.CancelingExternalQueries, () => Cancel(wait: true));
			}
		}

		public void CancelAsync()
		{
			Cancel(wait: false);
		}

		/// <summary>
		/// Disposal cancels queued work and blocks until running jobs have ended.
		/// </summary>
		public void Dispose()
		{
			DisposeTracker.DisposeAndClear(ref disposeTracker);

			Cancel(wait: true);
		}

		/// <summary>
		/// Returns false only when the filter has no materializer. True means the values are being
		/// materialized or will be, or that cancellation is in effect. notValidInLiveCallback runs
		/// later on the worker whenever no snapshot read succeeded.
		/// </summary>
		public bool IsPendingMaterialization(FilterBase filterBase, Action notValidInLiveCallback)
		{
			Robustness.ValidateArgumentNotNull("filterBase", filterBase);
			Robustness.ValidateArgumentNotNull("notValidInLiveCallback", notValidInLiveCallback);

			var materializer = filterBase.GetColumnValuesMaterializer();
			if (materializer == null)
			{
				return false;
			}

			var key = filterBase.DocumentNodeId;
			lock (enqueued)
			{
				if (enqueued.ContainsKey(key))
				{
					return true;
				}
				
				if (cancelled)
				{
					return true;
				}
				// A null entry marks the job as queued, and Cancel can still drop it before the
				// worker claims it.
				enqueued.Add(key, null);
			}

			var filterName = filterBase.NameForLogging;
			var progressService = filterBase.Context.GetService<ProgressService>();
			// The worker reads this snapshot instead of the live node and disposes it when
			// finished.
			var snapshot = Snapshot<FilterBase>.CreateFromSnapshotNode(filterBase);
			applicationThread.ExecuteOnWorkerThread(
				"Materialize Values Thread: {0}".Printf(filterName),
				() =>
				{
					var startTime = DateTime.UtcNow;
					var validInLive = false;

					Log.InfoFormat("Materializing values for filter '{0}' on background thread", filterName);

					try
					{
						using (snapshot)
						{
							progressService.ExecuteWithAsynchronousProgress(filterName, string.Empty, null, () =>
							{
								// If cancel has been called, do not start any materialization
								lock(enqueued)
								{
									// The worker claims the job by storing its progress. If Cancel
									// already removed the key, nothing is materialized.
									if (enqueued.ContainsKey(key))
									{
										enqueued[key] = (MonitorableProgress)ProgressService.CurrentProgress;
									}
									else
									{
										return;
									}
								}

								if (snapshot.Read(materializer))
								{
									validInLive = true;
								}
							});
						}
					}
					catch (ProgressCanceledException)
					{
						Log.Info("Materialization of values for filter '{0}' was cancelled".Printf(filterName));
					}
					catch (Exception ex)
					{
						Log.Error("Failed to materialize values for filter '{0}'".Printf(filterName), ex);
					}
					finally
					{
						// The finally block runs on every outcome, including skipped and cancelled
						// jobs, so the callback fires whenever the read did not succeed. It also
						// always removes the key, which lets a waiting Cancel wake up.
						var time = (DateTime.UtcNow - startTime).TotalSeconds;
						if (!validInLive)
						{
							notValidInLiveCallback();
						}
						Log.Info("Materialization of values for filter '{0}' took {1}s. ValidInLive: {2}.".Printf(filterName, time, validInLive));
						
						lock (enqueued)
						{
							enqueued.Remove(key);
							Monitor.Pulse(enqueued);
						}
					}
				});

			return true;
		}

		/// <summary>
		/// Throws while any job is still tracked, so the service can only be reopened after all
		/// work has drained.
		/// </summary>
		public void Open()
		{
			// Do not allow to open a non-empty service 
			lock (enqueued)
			{
				if (enqueued.Count > 0)
				{
					throw ExceptionHelper.InvalidOperation("Attempt to open a non-empty service.");
				}

				cancelled = false;
			}
		}

		private void Cancel(bool wait)
		{
			lock (enqueued)
			{
				if (cancelled || enqueued.Count == 0)
				{
					return;
				}

				var pendingKeys = new List<Guid>();
				foreach (var pair in enqueued)
				{
					if (pair.Value == null)
					{
						// The real thread has not taken the jobb yet
						pendingKeys.Add(pair.Key);
					}
					else
					{
						pair.Value.Cancel();
					}
				}

				foreach (var key in pendingKeys)
				{
					enqueued.Remove(key);
				}

				cancelled = true;

				// With wait set, loops until every running job has removed itself, reporting the
				// remaining count as a subtask and rechecking at least once a second. Monitor.Wait
				// releases the lock so that workers can finish.
				while (wait && enqueued.Count > 0)
				{
					ProgressService.CurrentProgress.ExecuteSubtask(Resources.RemainingExternalQueries.Printf(enqueued.Count));
					Monitor.Wait(enqueued, 1000);
				}
			}
		}
	}
}
