using System;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Threading;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.WebView
{
	/// <summary>
	/// Renderer for plots.
	/// </summary>
	/// <typeparam name="T">The type of the plot.</typeparam>
	internal sealed class PlotRenderer<T> : Machine where T : TrellisVisualization
	{
		/// <summary>
		/// Render statistics.
		/// </summary>
		private readonly Statistics statistics = new Statistics();

		/// <summary>
		/// Delegate invokes when the rendering of the visualization is completed is responsible of disposing the render result and handle the result.
		/// </summary>
		private readonly Func<DisposeHandle<RenderResult<T>>, Task> handleResult;

		/// <summary>
		/// Delegate actually performing layout and rendering.
		/// </summary>
		private readonly RenderCallback performLayoutAndRenderFunc;

		/// <summary>
		/// Delegate actually performing updates on the data.
		/// </summary>
		private readonly Func<T, object> updateDataAction;

		/// <summary>
		/// Items used by the visuals in the render.
		/// </summary>
		private readonly VisualViewContextPickItems visualViewContextPickItems;

		/// <summary>
		/// Initializes a new instance of the <see cref="PlotRenderer{T}"/> class.
		/// </summary>
		/// <param name="applicationThread">The application thread to use.</param>
		/// <param name="renderTrigger">The trigger to trigger evaluation of the modified properties that triggers a render of the plot.</param>
		/// <param name="invalidationCallback">Action to be invoked when an update has been requested.</param>
		/// <param name="updateDataAction">Action to perform to update the data of the plot.</param>
		/// <param name="performLayoutAndRenderFunc">Function to perform layout and rendering.</param>
		/// <param name="handleResult">Handling of the result.</param>
		public PlotRenderer(ApplicationThread applicationThread, Trigger renderTrigger, Action<bool> invalidationCallback, Func<T, object> updateDataAction, RenderCallback performLayoutAndRenderFunc, Func<DisposeHandle<RenderResult<T>>, Task> handleResult)
			// arbitrary wait time (0.5s) until repeated request for updates.
			// no need to be exact, the main objective is to prevent spinning/continuous updates.
			: base(applicationThread, renderTrigger, invalidationCallback, 500)
		{
			// The same pick-items instance is attached to every render result, so picking state is
			// shared across frames.
			this.visualViewContextPickItems = new VisualViewContextPickItems();
			this.handleResult = handleResult;
			this.updateDataAction = updateDataAction;
			this.performLayoutAndRenderFunc = performLayoutAndRenderFunc;
		}

		/// <summary>
		/// Updates the visualization.
		/// </summary>
		/// <param name="snapshot">The snapshot of the current state of the visualization.</param>
		/// <param name="box">The box containing all the graphical properties of the visualization.</param>
		/// <param name="size">The size of the available area in which to place the legend and axes.</param>
		/// <param name="token">The token.</param>
		/// <param name="scaleFactor">The scaleFactor.</param>
		/// <param name="isStreamingUpdate">Flag that indicates if this is a streaming update.</param>
		public void Update(Snapshot<T> snapshot, Size size, Box box, long token = 0L, float scaleFactor = 1f, bool isStreamingUpdate = false)
		{
			using (Timing.BeginBlock("PlotRenderer.Update"))
			{
				this.UpdateCore(snapshot, size, box, token, scaleFactor, isStreamingUpdate);
			}
		}

		/// <summary>
		/// Decide whether to use a rendering task scheduler or the default scheduler.
		/// </summary>
		/// <param name="snapshot">The snapshot.</param>
		/// <param name="box">The box.</param>
		/// <returns>The task scheduler to use.</returns>
		private TaskScheduler DecideRenderScheduler(Snapshot<T> snapshot, Box box)
		{
			// The scheduler is decided inside ExecuteTask on the snapshot, so the plot state it
			// reads matches the one that will be rendered.
			return this.ExecuteTask(snapshot, plot =>
			{
				// image scaling and GL scheduling isn't a good mix
				var useDefaultScheduler = box.ViewSettings.RenderPurpose != RenderPurpose.Display ||
										  box.IsImageScalingOn() ||
										  plot.PlotDataModel.IsAwaitingStreamingData();

				// Hardware rendering is used only for interactive renders without image scaling
				// and without pending streaming data, and only when the plot prefers it. Every
				// other case uses the default scheduler.
				return useDefaultScheduler ? TaskScheduler.Default : plot.PreferHardwareRendering ? plot.Context.GetService<RenderManager>().RenderScheduler : TaskScheduler.Default;
			},
			true);
		}

		/// <summary>
		/// Rendering.
		/// </summary>
		/// <param name="snapshot">The plot.</param>
		/// <param name="input">Input.</param>
		/// <param name="size">Size.</param>
		/// <param name="plot">Plot.</param>
		/// <param name="box">Box.</param>
		/// <param name="token">Token.</param>
		/// <param name="scaleFactor">Scale factor.</param>
		/// <param name="isStreamingUpdate">If this is a streaming update.</param>
		/// <returns>The result of the rendering.</returns>
		private RenderResult<T> Render(Snapshot<T> snapshot, object input, Size size, T plot, Box box, long token, float scaleFactor, bool isStreamingUpdate)
		{
			try
			{
				// The busy counter is decreased in finally, so a render that throws or is
				// cancelled does not leave it raised.
				CorePerformanceCounters.Visualization.IncreasePlotRenderingsBusyCount();

				using (Timing.BeginBlock("PlotRenderer.Render"))
				{
					return this.performLayoutAndRenderFunc.Invoke(snapshot, input, size, plot, box, token, scaleFactor, isStreamingUpdate);
				}
			}
			finally
			{
				CorePerformanceCounters.Visualization.DecreasePlotRenderingsBusyCount();
			}
		}

		/// <summary>
		/// Update the visualization.
		/// </summary>
		/// <param name="snapshot">The snapshot of the current state of the visualization.</param>
		/// <param name="size">The size of the available area in which to place the legend and axes.</param>
		/// <param name="box">The box containing all the graphical properties of the visualization.</param>
		/// <param name="token">The token.</param>
		/// <param name="scaleFactor">The scaleFactor.</param>
		/// <param name="isStreamingUpdate">Flag that indicates if this is a streaming update.</param>
		private void UpdateCore(Snapshot<T> snapshot, Size size, Box box, long token, float scaleFactor, bool isStreamingUpdate)
		{
			// BeginExecute is paired with DoneContinuation, which runs after handleResult's task
			// finishes.
			this.BeginExecute();
			// The data update runs first and its result becomes the render input. The task is
			// created unstarted so that all continuations are attached before Start.
			var task = new Task<object>(() => this.ExecuteTask(snapshot, this.UpdateData, false));

			task.ContinueWith(
					dataTask =>
					{
						// Get information about what scheduler (if any) to use when rendering
						var scheduler = this.DecideRenderScheduler(snapshot, box);

						// Return a function to be later executed
						Func<RenderResult<T>> func = () =>
							this.ExecuteTask(snapshot, plot => this.Render(snapshot, dataTask.Result, size, plot, box, token, scaleFactor, isStreamingUpdate), true);

						// This flag is recorded for the statistics string that is appended to each
						// frame.
						bool useDefaultScheduler = scheduler == TaskScheduler.Default;
						this.statistics.UsedRenderScheduler = !useDefaultScheduler;

						if (useDefaultScheduler)
						{
							// On the default scheduler the render runs inline in this
							// continuation, which avoids starting a second task.
							return func();
						}

						// Start a new task with the function in a specific render scheduler
						return (Task.Factory.StartNew(func, CancellationToken.None, TaskCreationOptions.AttachedToParent, scheduler)).Result;
					},
					CancellationToken.None,
					TaskContinuationOptions.OnlyOnRanToCompletion,
					TaskScheduler.Default)
				// ... and render (can happen out of band as plot object is no longer accessed, in the case of the text renderer that will not happen)
				.ContinueWith(renderTask =>
				{
					return this.ExecuteTask(() =>
					{
						// A faulted or cancelled render, or a failed data update, which skips the
						// render continuation, gives a null result that is counted as a cancelled
						// frame.
						var renderResult = renderTask.Status == TaskStatus.RanToCompletion
											   ? renderTask.Result
											   : null;

						// The snapshot is disposed here in every case. The result holds its own
						// clone, which the result itself disposes.
						using (snapshot)
						using (var disposableResult = renderResult != null ? DisposeHandle<RenderResult<T>>.Create(renderResult) : null)
						{
							if (renderResult != null)
							{
								renderResult.ViewContext.Items.VisualViewContextPickItems = this.visualViewContextPickItems;
							}

							this.statistics.FrameCount++;
							if (renderResult == null)
							{
								this.statistics.CancelledFrameCount++;
							}
							else
							{
								// Each frame's statistics hold the running totals since this
								// renderer was created, not the figures for that frame alone.
								renderResult.Statistics += this.statistics.ToString();
							}

							// note use of async here, it's important not to block the renderer thread for very long
							// (or trying to avoid that to the extent that reasonable)
							using (Timing.BeginBlock("PlotRenderer.HandleResult"))
							{
								// The handler receives ownership through the dispose handle, which
								// may be null when the frame was cancelled. The using block
								// disposes the handle synchronously after the call, so a handler
								// that keeps the result must take it from the handle first.
								this.handleResult.Invoke(disposableResult).ContinueWith(this.DoneContinuation);
							}
						}

						return true;
					});
				}).ContinueWith(this.ApplicationThread.ExecutionHandle<bool>());

			// Start comes last, so no continuation can miss completion of the data task.
			task.Start();
		}

		/// <summary>
		/// Update the data.
		/// </summary>
		/// <param name="plot">The plot.</param>
		/// <returns>An object containing the result of the data.</returns>
		private object UpdateData(T plot)
		{
			using (Timing.BeginBlock("PlotRenderer.UpdateData"))
			{
				return this.updateDataAction(plot);
			}
		}

		/// <summary>
		/// Statistics for render operations.
		/// </summary>
		private class Statistics
		{
			/// <summary>
			/// Gets or sets the number of times a rendered frame got cancelled.
			/// </summary>
			public int CancelledFrameCount
			{
				get;
				set;
			}

			/// <summary>
			/// Gets or sets the total number of rendered frames.
			/// </summary>
			public int FrameCount
			{
				get;
				set;
			}

			/// <summary>
			/// Gets or sets a value indicating whether the render manager was used as task scheduler for rendering.
			/// </summary>
			public bool UsedRenderScheduler
			{
				get;
				set;
			}

			/// <summary>
			/// Gets a string representing the current state of the statistics.
			/// </summary>
			/// <returns>A string representing the complete set of statistics.</returns>
			public override string ToString()
			{
				var builder = new StringBuilder();
				// Entries are written as "key: value;" with the invariant culture, for example
				// "Frame count: 3;Cancelled frame count: 1;Used render scheduler: No;".
				Action<string, string> add = (key, value) => builder.AppendFormat(CultureInfo.InvariantCulture, "{0}: {1};", key, value);

				add("Frame count", this.FrameCount.ToString(CultureInfo.InvariantCulture));
				add("Cancelled frame count", this.CancelledFrameCount.ToString(CultureInfo.InvariantCulture));
				add("Used render scheduler", this.UsedRenderScheduler ? "Yes" : "No");

				return builder.ToString();
			}
		}

		#region Nested type: Delegates

		/// <summary>
		/// Callback for performing layout and rendering.
		/// </summary>
		/// <param name="snapshot">The snapshot.</param>
		/// <param name="obj">The updated data.</param>
		/// <param name="size">The size to render.</param>
		/// <param name="plot">The plot.</param>
		/// <param name="box">The box.</param>
		/// <param name="token">The caller token.</param>
		/// <param name="scaleFactor">The scale factor.</param>
		/// <param name="isStreamingUpdate">Flag that indicates if this is a streaming update.</param>
		/// <returns>The result of the rendering.</returns>
		public delegate RenderResult<T> RenderCallback(Snapshot<T> snapshot, object obj, Size size, T plot, Box box, long token, float scaleFactor, bool isStreamingUpdate);

		#endregion
	}
}
