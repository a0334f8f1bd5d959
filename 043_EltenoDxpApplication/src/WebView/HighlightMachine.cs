using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Threading.Tasks;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.WebView
{
	/// <summary>
	/// Defines the running loop that processes pick opertions.
	/// </summary>
	internal sealed class HighlightMachine<T> : Machine where T : TrellisVisualization
	{
		private readonly Action<RenderResult<T>, Plot2dPickInfo> handleResult;
		private readonly Func<T, RenderResult<T>, Point, Plot2dPickInfo> pickCallback;
		private readonly Func<RenderResult<T>, Plot2dPickInfo, Task> tooltipCallback;
		private readonly ApplicationThreadAsyncInvocator applicationThreadInvocator;
		private bool disposed;
		private Point pendingPickPoint;
		private DisposeHandle<RenderResult<T>> pendingRenderResult;

		public HighlightMachine(ApplicationThread applicationThread, Func<T, RenderResult<T>, Point, Plot2dPickInfo> pickCallback,
			Func<RenderResult<T>, Plot2dPickInfo, Task> tooltipCallback, Action<RenderResult<T>, Plot2dPickInfo> handleResult) : base(applicationThread,
			Trigger.NeverTrigger, _ => { } /*No invalidation callback since we don't need an additional round before pick has finished*/, 200)
		{
			this.pickCallback = pickCallback;
			this.tooltipCallback = tooltipCallback;
			this.handleResult = handleResult;

			applicationThreadInvocator = new ApplicationThreadAsyncInvocator();
		}

		/// <summary>
		/// Only the latest point and render result are kept; a newer call replaces the pending
		/// pair, and the handle it replaces is disposed after the lock is released. The caller
		/// keeps ownership of the handle passed in, because a clone is stored.
		/// </summary>
		public void Update(DisposeHandle<RenderResult<T>> renderResultHandle, Point point)
		{
			using(var disposables = new Disposables())
			{
				lock(this)
				{
					// After disposal nothing is queued, so no clone is made and nothing can leak.
					if(disposed)
					{
						// Already disposed, do nothing
						return;
					}

					if(pendingRenderResult != null)
					{
						// Clean up any old handle that we don't need anymore
						disposables.Add(pendingRenderResult);
					}

					pendingPickPoint = point;
					pendingRenderResult = renderResultHandle.Clone();
				}
			}

			using(Timing.BeginBlock("HighlightMachine.Update")) 
			{
				// InvokeOnce merges repeated calls under one key, so a burst of mouse moves causes
				// at most one invalidation while one is pending.
				applicationThreadInvocator.InvokeOnce("InvalidateHighlight", () => 
				{
					if(IsDisposed)
						return;
					Invalidate(false);
				});
			}
		}

		protected override void OnInvalidated(bool isStreaming)
		{
			base.OnInvalidated(isStreaming);
			Update();
		}

		[SuppressMessage("Microsoft.Usage", "CA2202", Justification = "Known issue - Actually SonarTrack39618")]
		private void Update()
		{
			Point pickPoint;
			DisposeHandle<RenderResult<T>> renderResultHandle;

			lock(this)
			{
				pickPoint = pendingPickPoint;
				renderResultHandle = pendingRenderResult;
				pendingPickPoint = Point.Empty;
				pendingRenderResult = null;
			}

			// Nothing pending means an earlier pass already took the work.
			if(renderResultHandle == null)
			{
				return;
			}

			BeginExecute();

			var renderResult = renderResultHandle.Value;
			var snapshot = renderResult.Snapshot;

			var pickTask = new Task<Plot2dPickInfo>(
				() => ExecuteTask(snapshot, plot =>
				{
					using(Timing.BeginBlock("HighlightMachine.Pick"))
						return pickCallback(plot, renderResult, pickPoint);
				}, true));

			// Assigned after the tooltip continuation is built; this works only because the
			// tooltip step cannot run before pickTask.Start below, by which time highlightTask is
			// set.
			Task<bool> highlightTask = null;
			// Begin continuation to update tooltip.
			var tooltipTask = pickTask.ContinueWith<Plot2dPickInfo>(
				task => ExecuteTask(() =>
				{
					// A faulted or canceled pick goes on with null pick info, so the tooltip and
					// result steps still run and the handle is still disposed.
					Plot2dPickInfo pickInfo = task.Status == TaskStatus.RanToCompletion ? task.Result : null;
					using(Timing.BeginBlock("HighlightMachine.Tooltip"))
					{
						var nextTask = tooltipCallback(renderResult, pickInfo);
						Task.WhenAll(nextTask, highlightTask).ContinueWith(DoneContinuation);
					}

					return pickInfo;
				}));

			// Begin continuation to update highlight
			highlightTask = tooltipTask.ContinueWith(
				task => ExecuteTask(() =>
				{
					// Takes a null result if the tooltip step did not complete.
					Plot2dPickInfo pickInfo = task.Status == TaskStatus.RanToCompletion ? task.Result : null;

					using(Timing.BeginBlock("HighlightMachine.HandleResult"))
					using(renderResultHandle)
					{
						handleResult(renderResult, pickInfo);
					}

					// The cleanup of renderResultHandle happens on the application thread since none of the Snapshot is available off the
					// application thread.
					return true;
				}));
			// Wait for processing to finish in order to give the thread back to background thread
			highlightTask.ContinueWith(ApplicationThread.ExecutionHandle<bool>());

			// Start computation
			pickTask.Start();
		}

		/// <summary>
		/// Disposes a pending handle that was never picked up, so its render result is released.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Always dispose to give the thread a change to exit (and dispose the dispatcher)
			if(disposing)
			{
				using(var disposables = new Disposables())
				{
					lock(this)
					{
						if(pendingRenderResult != null)
						{
							// Clean up any new pending result
							disposables.Add(pendingRenderResult);
							pendingRenderResult = null;
							disposed = true;
						}
					}
				}
			}

			base.Dispose(disposing);
		}
	}
}
