using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.WebView
{
	/// <summary>
	/// Defines the running loop that renders highlight and calls FocusPlot.
	/// </summary>
	internal sealed class HighlightRenderer<T> : Machine where T : TrellisVisualization
	{
		private readonly Func<HighlightResult, Task> handleResult;
		private readonly Func<T, RenderResult<T>, Pair<IndexSet, IndexSet>, HighlightResult> performLayoutAndRenderFunc;

		/// <summary>
		/// Enables rendering, defaults to true.
		/// </summary>
		public bool Enabled { get; set; }

		/// <summary>
		/// Handle the render task initiated by Update() and pass the output to handleResult in prefferably another thread.
		/// </summary>
		/// <param name="applicationThread">applicationThread provide the data.</param>
		/// <param name="performLayoutAndRenderFunc">Function to invoke in PlotBackgroundBatch, recepess ambient data and plotLayout, output HighlightRenderResult.</param>
		/// <param name="handleResult">callback in the background thread that handle the result, preferably increase ViewVersion and invalidate view to reset glasspane.</param>
		public HighlightRenderer(ApplicationThread applicationThread,
								 Func<T, RenderResult<T>, Pair<IndexSet, IndexSet>, HighlightResult> performLayoutAndRenderFunc,
								 Func<HighlightResult, Task> handleResult,
								 Action<bool> invalidationCallback) : base(applicationThread, Trigger.NeverTrigger, invalidationCallback, 200)
		{
			this.handleResult = handleResult;
			this.performLayoutAndRenderFunc = performLayoutAndRenderFunc;
			Enabled = true;
		}

		/// <summary>
		/// Skip apply highlight if Enabled is false.
		/// </summary>
		public void Update(DisposeHandle<RenderResult<T>> renderResult)
		{
			// Ownership of the handle passes to this method, so it must be disposed on this early
			// return.
			if(!Enabled)
			{
				renderResult.Dispose(); // Dispose the result if we're not going to generate hightlight.
				return;
			}

			using(Timing.BeginBlock("PlotRenderer.Update"))
				UpdateCore(renderResult);
		}

		private HighlightResult Render(Pair<IndexSet, IndexSet> selections, RenderResult<T> renderResult, T snapshotPlot)
		{
			using(Timing.BeginBlock("PlotRenderer.Render"))
				return performLayoutAndRenderFunc(snapshotPlot, renderResult, selections);
		}

		[SuppressMessage("Microsoft.Usage", "CA2202", Justification = "Known issue - Actually SonarTrack39618")]
		private void UpdateCore(DisposeHandle<RenderResult<T>> renderResultHandle)
		{
			var renderResult = renderResultHandle.Value;
			var snapshot = renderResult.Snapshot;

			BeginExecute();

			var selectionTask = new Task<Pair<IndexSet, IndexSet>>(
				() => ExecuteTask(snapshot, GetHighlightSelection, true));

			// The render step runs only if the selection succeeds; otherwise the last step sees a
			// canceled task and passes a null result to handleResult.
			selectionTask.ContinueWith<HighlightResult>(
				dataTask => ExecuteTask(snapshot, plot => Render(dataTask.Result, renderResult, plot), true),
				TaskContinuationOptions.OnlyOnRanToCompletion)
				.ContinueWith<HighlightResult>(
					task => ExecuteTask(() =>
					{
						var highlightResult = task.Status == TaskStatus.RanToCompletion ? task.Result : null;

						using(renderResultHandle)
						using(Timing.BeginBlock("PlotRenderer.HandleResult"))
						{
							// Finishing the machine waits for the task from handleResult, not just
							// for this step.
							handleResult(highlightResult).ContinueWith(DoneContinuation);
						}

						return highlightResult;
					}));

			selectionTask.Start();
		}

		private static Pair<IndexSet, IndexSet> GetHighlightSelection(T plot)
		{
			using(Timing.BeginBlock("PlotRenderer.GetHighlightSelection"))
				return plot.GetHighlightSelections();
		}
	}

	/// <summary>
	/// Contains result of performLayoutAndRenderFunc of HighlightRenderer.
	/// </summary>
	[Immutable]
	internal sealed class HighlightResult : IDisposable
	{
		/// <summary>
		/// Owns the image; disposing the result disposes it.
		/// </summary>
		public HighlightResult(SfBitmap image, long token)
		{
			Image = image;
			Token = token;
		}

		public SfBitmap Image { get; private set; }


		public long Token { get; }

		/// <summary>
		/// Image is set to null after disposal, so calling Dispose again does nothing.
		/// </summary>
		public void Dispose(bool disposing)
		{
			if(disposing)
			{
				// ReSharper disable once RedundantNameQualifier
				Elteno.Dxp.Internal.DisposeExtensions.DisposeIfNotNull(Image);
				Image = null;
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}
	}
}
