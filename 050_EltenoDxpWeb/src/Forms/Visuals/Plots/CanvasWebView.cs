/*
 * Renders a trellis plot into canvas bitmaps on the server and keeps the browser in step with
 * them. When something changes, RenderingInvalidated raises currentToken, hands a cloned snapshot
 * to the PlotRenderer and sends the client an update script. The renderer calls Render to draw and
 * then OnNewResult, which stores the result in renderResults and either pushes it over the render
 * WebSocket channel or parks it in plotImageResult for a GetPlotImage read that is waiting. Client
 * commands for hovering, marking, zooming, trellis paging, dragging, keys and plot interaction
 * come in through InvokeReadImpl and InvokeModifyImpl. Most of them look up the buffered render
 * result by the token the client names, so picks use the geometry the user actually saw.
 * OnServicesAvailable may run only once and supplies the channels and license manager that pushing
 * and BuildInteractionLayer depend on; the linked-highlight objects exist only for non-static
 * views.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using log4net;
using Newtonsoft.Json;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Labels;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Data;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Visuals.Plots.PlotInteraction;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	
	/// <summary>
	/// Base class for HTML5 canvas visualization web views.
	/// </summary>
	/// <typeparam name="T">Type of the visualization.</typeparam>
	internal abstract class CanvasWebView<T> : VisualContentWebView<T> where T : TrellisVisualization
	{
		/// <summary>
		/// Pick tolerance passed to every snapshot Pick call in this class: hover, click, plot
		/// interaction and single-click marking.
		/// </summary>
		private const int PickDistance = 5;
		/// <summary>
		/// Width kept free at the right edge for the trellis page scrollbar. Render narrows the
		/// bitmap by this amount, and OnNewResult places the scrollbar bounds just right of the
		/// result width.
		/// </summary>
		private const int ScrollbarWidth = 18;
		/// <summary>
		/// Guards plotImageResult and doubles as the monitor that GetPlotImage waits on and
		/// OnNewResult pulses.
		/// </summary>
		private readonly object plotImageResultLock = new object();
		private readonly PlotRenderer<T> renderer;
		/// <summary>
		/// Recent render results, looked up by token (TryGetResult) or as the latest one. Client
		/// commands naming an older token can still be resolved while that result is buffered, and
		/// interactionStart/interactionEnd freeze and thaw an entry.
		/// </summary>
		private readonly RenderResultBuffer<RenderResult<T>> renderResults;
		/// <summary>
		/// Fixed per view, so every scroll-wheel zoom from this view goes to
		/// ExecuteStickyTransaction under the same id.
		/// </summary>
		private readonly Guid scrollWheelStickyGuid = Guid.NewGuid();
		/// <summary>
		/// The three channels stay null until OnServicesAvailable; PushImages checks for null
		/// before using the render channel.
		/// </summary>
		private WebSocketChannel renderChannel;
		private WebSocketChannel highlightChannel;
		private WebSocketChannel detailsChannel;
		/// <summary>
		/// Null for static views and after Dispose. The same holds for highlightRenderer.
		/// </summary>
		private HighlightMachine<T> highlightMachine;
		private HighlightRenderer<T> highlightRenderer;
		private bool isAnalysisHighlightBrushLinkingEnabled;
		/// <summary>
		/// Highest hover request token accepted by GetHighlightImage. A request carrying a lower
		/// token is dropped, and a token of 0 resets the sequence.
		/// </summary>
		private long lastHighlightToken = -1;
		/// <summary>
		/// Snapshot generation last handed to highlightRenderer. Setting it to -1 makes the next
		/// OnHighlightInvalidated send the latest result again, whatever its generation.
		/// </summary>
		private int currentHighlightSnapshotGeneration = -1;
		/// <summary>
		/// Last hover point from the client, read and written under lock(this). OnNewResult uses it
		/// to rebuild hover details on streaming updates; ClearPoint means there is no hover.
		/// </summary>
		private Point lastHighlightPoint = ClearPoint;

		/// <summary>
		/// Initializes a new instance of the <see cref="CanvasWebView{T}"/> class.
		/// </summary>
		protected CanvasWebView(T plot) : base(plot)
		{
			// The one application thread shared by the result buffer, the renderer and both
			// highlight helpers.
			ApplicationThread applicationThread = this.ApplicationThread.GetImpl();

			this.renderResults = new RenderResultBuffer<RenderResult<T>>(applicationThread, 5, 5000);

			// Shared events
			this.EventManager.AddEventHandler(this.OnHighlightTriggerFired, ((Visualization)this.Model).PlotDataModel.HighlightTrigger);

			// Initialize the renderer.
			Trigger valueTrigger = this.IsStatic
				? null
				: Trigger.CreateCompositeTrigger(this.Model.GetRenderTrigger(),
																				 ((Visualization)this.Model).PlotDataModel.ValuesTrigger,
																				 ((Visualization)this.Model).AppearanceTrigger);
			// Static views get a null value trigger. Otherwise render, data-value and appearance
			// changes are combined into one trigger. The callbacks route invalidation to
			// RenderingInvalidated, data preparation to UpdateData, drawing to Render and finished
			// results to OnNewResult.
			this.renderer = new PlotRenderer<T>(applicationThread, valueTrigger,
														s => this.RenderingInvalidated(s),
														snapshotPlot => UpdateData(snapshotPlot),
														this.Render,
														this.OnNewResult);

			if (!this.IsStatic)
			{
				// Draws the brush-linked highlight layer off the UI path and sends each finished
				// layer through OnNewHighlightResult. OnServicesAvailable later switches it on or
				// off.
				this.highlightRenderer = new HighlightRenderer<T>(applicationThread, 
					(snapshotPlot, result, selection) => RenderHighlight(snapshotPlot, result, selection),  
					highlightResult => this.OnNewHighlightResult(highlightResult),
					isStreaming => this.OnHighlightInvalidated(isStreaming));

				// Handles hover points in brush-linked mode. It picks with PickHighlight, sends
				// details with PushDetails and writes the highlight to the model through
				// Highlight.
				this.highlightMachine = new HighlightMachine<T>(applicationThread, (snapshotPlot, result, point) => PickHighlight(snapshotPlot, result, point),
			                                                                  (result, pickInfo) => this.PushDetails(result, pickInfo),
			                                                                  this.Highlight);
			}

			// When scale-label or label images finish later, ImageFactoryImageReady asks the
			// renderer for a streaming re-render so the new images appear.
			this.scaleLabelImageFactoryManager = new ImageFactoryManager();
			this.scaleLabelImageFactoryManager.ImageReady += this.ImageFactoryImageReady;

			// Label manager
			this.labelImageFactoryManager = new ImageFactoryManager();
			this.labelImageFactoryManager.ImageReady += this.ImageFactoryImageReady;

			// Tooltip manager
			this.tooltipImageFactoryManager = new ImageFactoryManager();
			// Tooltip images need no re-render: the client is only told to request its highlight
			// again.
			this.tooltipImageFactoryManager.ImageReady += this.TooltipImageFactoryImageReady;

			// Tooltip renderer settings are applied now and again each time the tooltip trigger
			// fires. ConfigureTooltipImageFactory ignores both while the model is detached.
			this.AddEventHandler(this.ConfigureTooltipImageFactory, ((TrellisVisualization)this.Model).CreateTooltipTrigger());
			this.ConfigureTooltipImageFactory();
		}

		/// <summary>
		/// Gets whether it is allowed to enqueue updates for this view before it has been been initialized.
		/// </summary>
		protected override bool EnqueueUpdatesBeforeInitialization => true;

		/// <summary>
		/// Gets wether images should be transmitted as part of the updates.
		/// </summary>
		protected bool PushImages
		{
			// Images are pushed only when the render channel exists and is enabled, the client has
			// sent Start and the feature toggle is on. Otherwise OnNewResult parks them for the
			// client to fetch with GetPlotImage.
			get
			{
				return this.renderChannel != null && this.renderChannel.Enabled() && 
					this.started && FeatureToggles.UsePlotCanvasWebSockets;
			}
		}

		protected override IReadResult InvokeReadImpl(string method, string args, T snapshotNode, WebView<T>.ReadContext readContext)
		{
			// Methods are matched by exact, case-sensitive name; unknown ones go to the base
			// class.
			if ("Start".Equals(method, StringComparison.Ordinal))
			{
				// A second Start means the client has set up again, so a fresh render is queued on
				// the application thread. The first Start only sets the flag that PushImages
				// depends on.
				if (this.started)
				{
					ApplicationThread.InvokeAsynchronously(this.InvalidateRendering);
				}
				this.started = true;

				Size size = this.Size;

				// Tells the client whether rendering can happen at all. RenderingInvalidated
				// returns early for a width or height below 1.
				bool hasSize = size.Width >= 1 && size.Height >= 1;

				return hasSize.AsReadResult();
			}

			if ("GetHighlightImage".Equals(method, StringComparison.Ordinal))
			{
				if (this.IsStatic)
				{
					return ImageResult.Empty;
				}

				JsonBundle commandArgs = JsonBundle.Deserialize(args);
				Point point = commandArgs.ToPoint();
				// token names the render result the client is showing; highlightToken orders the
				// hover requests themselves.
				long clientToken = commandArgs.GetLong("token");
				long highlightToken = commandArgs.GetLong("highlightToken");
				return this.GetHighlightImage(point, clientToken, highlightToken);
			}

			if ("GetPlotImage".Equals(method, StringComparison.Ordinal))
			{
				JsonBundle commandArgs = JsonBundle.Deserialize(args);
				// How long GetPlotImage may block waiting for a result. The limit applies again on
				// each pass of its loop.
				int timeoutMs = commandArgs.GetInt("timeoutMs");
				return GetPlotImage(timeoutMs);
			}

			return base.InvokeReadImpl(method, args, snapshotNode, readContext);
		}

		
		public void OnServicesAvailable(IServiceProvider serviceProvider)
		{
			// A non-null licenseManager means the method has already run, so a second call throws.
			if (this.licenseManager != null)
			{
				throw ExceptionHelper.InvalidOperation("OnServicesAvailable should only be called once.");
			}

			this.licenseManager = serviceProvider.GetService<LicenseManager>();
			if (this.licenseManager == null)
			{
				throw ExceptionHelper.InvalidOperation("No LicenseManager available.");
			}

			IWebAnalysis webAnalysisService = serviceProvider.GetService<IWebAnalysis>();
			this.renderChannel = webAnalysisService.CreateWebsocketChannel(WebsocketChannelType.PlotRender);
			this.highlightChannel = webAnalysisService.CreateWebsocketChannel(WebsocketChannelType.PlotLinkedHighlight);
			this.detailsChannel = webAnalysisService.CreateWebsocketChannel(WebsocketChannelType.PlotLinkedHighlight);
			// Touch clients on mobile never get the trellis scrollbar (see ShowTrellisScollbar),
			// so Render uses the full width for them.
			this.disableTrellisScrollbar = webAnalysisService.IsMobileTouch;
			this.isInAuthorMode = webAnalysisService.IsInAuthorMode;
			this.isAnalysisHighlightBrushLinkingEnabled = webAnalysisService.IsHighlightBrushLinkingEnabled;

			// The highlight renderer stays disabled unless the analysis allows brush linking and
			// the view is interactive.
			if (this.highlightRenderer != null)
			{
				this.highlightRenderer.Enabled = this.isAnalysisHighlightBrushLinkingEnabled && !this.IsStatic;
			}
		}

		/// <summary>
		/// Picks against the newest buffered result rather than one chosen by token, and returns
		/// null when nothing has been rendered yet. The handle is disposed on leaving the block,
		/// after the pick has run.
		/// </summary>
		public Plot2dPickInfo Pick(PointF point)
		{
			Plot2dPickInfo result = null;
			using (DisposeHandle<RenderResult<T>> resultHandle = this.TryGetLatestResult())
			{
				RenderResult<T> renderResult = resultHandle?.Value;
				if (renderResult == null)
				{
					return null;
				}

				Snapshot<T> snapshot = renderResult.Snapshot;
				Plot2dViewContext viewContext = renderResult.ViewContext;

				RenderContext.Consume(ctx => snapshot.Read(snapshotPlot =>
				{
					 result = snapshotPlot.Pick(viewContext, ctx, point, CanvasWebView<T>.PickDistance);
				}));
			}

			return result;
		}

		/// <summary>
		/// Reconfigures the label image factory.
		/// </summary>
		/// <param name="valueRendererSettings">Settings for value renderers.</param>
		protected void ConfigureLabelImageFactory(IEnumerable<ValueRendererSettings> valueRendererSettings)
		{
			this.labelImageFactoryManager.ConfigureImageFactories(valueRendererSettings, 10000);
		}

		/// <summary>
		/// Reconfigures the label image factory.
		/// </summary>
		/// <param name="valueRendererSettings">Settings for value renderers.</param>
		protected void ConfigureLabelImageFactory(ValueRendererSettings valueRendererSettings)
		{
			this.labelImageFactoryManager.ConfigureImageFactories(new[] { valueRendererSettings }, 10000);
		}

		protected void ConfigureScaleLabelImageFactories(IEnumerable<ValueRendererSettings> rendererSettings)
		{
			this.scaleLabelImageFactoryManager.ConfigureImageFactories(rendererSettings, 20);
		}

		protected override void CreateCssCore(IDictionary<string, string> css, T snapshotNode)
		{
			base.CreateCssCore(css, snapshotNode);
			// Content that spills outside the view's box is clipped instead of showing browser
			// scrollbars.
			css["overflow"] = "hidden";
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		/// <param name="disposing">True if disposing; false if being finalized.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The renderer that feeds OnNewResult is disposed before the buffer that
				// OnNewResult adds to.
				this.renderer.Dispose();

				this.renderResults.Dispose();

				// An image that was parked but never fetched by GetPlotImage is released under the
				// same lock that GetPlotImage takes.
				lock (this.plotImageResultLock)
				{
					if (this.plotImageResult != null)
					{
						this.plotImageResult.Dispose();
						this.plotImageResult = null;
					}
				}

				if (this.highlightMachine != null)
				{
					this.highlightMachine.Dispose();
					this.highlightMachine = null;
				}

				if (this.highlightRenderer != null)
				{
					this.highlightRenderer.Dispose();
					this.highlightRenderer = null;
				}

				// Dispose scale label manager
				if (this.scaleLabelImageFactoryManager != null)
				{
					// Each manager is unsubscribed before it is disposed, so it keeps no reference
					// to this view.
					this.scaleLabelImageFactoryManager.ImageReady -= this.ImageFactoryImageReady;
					this.scaleLabelImageFactoryManager.Dispose();
					this.scaleLabelImageFactoryManager = null;
				}

				// Dispose label manager
				if (this.labelImageFactoryManager != null)
				{
					this.labelImageFactoryManager.ImageReady -= this.ImageFactoryImageReady;
					this.labelImageFactoryManager.Dispose();
					this.labelImageFactoryManager = null;
				}

				// Dispose tooltip manager
				if (this.tooltipImageFactoryManager != null)
				{
					this.tooltipImageFactoryManager.ImageReady -= this.TooltipImageFactoryImageReady;
					this.tooltipImageFactoryManager.Dispose();
					this.tooltipImageFactoryManager = null;
				}
			}

			base.Dispose(disposing);
		}

		protected override string GetContentCore(T snapshotNode)
		{
			// Empty placeholder element. The client's initialize call finds it by this id and
			// builds the canvas inside it.
			return "<div id=\"{0}\"/>".FormatInvariant(this.Id);
		}

		protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, T snapshotNode)
		{
			base.GetInitializationScriptCore(scriptBuilder, snapshotNode);

			// canRightClickDrag is true only for 3D scatter plots. modelDocumentNodeId links the
			// client object to the document node.
			var bundle = new JsonBundle
			{
				["id"] = this.Id,
				["isStatic"] = this.IsStatic,
				["canRightClickDrag"] = this.Model is ScatterPlot3D,
				["modelDocumentNodeId"] = this.Model.DocumentNodeId,
			};
			scriptBuilder.AppendFormat("Elteno.Visuals.CanvasVisualization.initialize({0});", bundle.ToJson());
		}

		protected override void InvokeModifyImpl(string method, string args)
		{
			try
			{
				// A drag in progress gets first claim on every command, so Drag, DragEnd and
				// DragCancel reach it. Then come general commands, then plot interaction, and
				// finally the base class.
				if (HandleModifyDragOperation(method, args)) return;

				if (HandleModify(method, args)) return;

				if (HandlePlotInteraction(method, args)) return;
			}
			catch(Exception ex)
			{
				// The method, its raw arguments and the current render token are logged before
				// rethrowing, because a failure here is usually tied to one client request.
				Logger.Error("Modify failed using:\r\n\tmethod: '{0}'\r\n\targs: '{1}',\r\n\tcurrentToken: {2}".FormatInvariant(method, args, this.currentToken), ex);
				throw;
			}
			base.InvokeModifyImpl(method, args);
		}

		protected override void OnContainerBoxLocked()
		{
			base.OnContainerBoxLocked();
			// RenderingInvalidated does nothing while the box is unlocked, so a render has to be
			// requested again once the box locks.
			this.InvalidateRendering();
		}

		protected override void OnUpdateRequired(bool isStreaming)
		{
			this.renderer.Invalidate(isStreaming);
		}

		/// <summary>
		/// Runs the action only when a latest result exists; otherwise nothing happens. The result
		/// handle is disposed afterwards either way.
		/// </summary>
		protected void TryExecuteOnRenderResult(Action<RenderResult<T>> action)
		{
			using (DisposeHandle<RenderResult<T>> resultHandle = this.TryGetLatestResult())
			{
				RenderResult<T> renderResult = resultHandle?.Value;
				if (renderResult != null)
				{
					action(renderResult);
				}
			}
		}

		private static object UpdateData(T plot)
		{
			// Refreshes the snapshot plot's data for the renderer; the null return carries no
			// data.
			plot.UpdateData();
			return null;
		}

		private void ConfigureTooltipImageFactory()
		{
			// The model cannot supply tooltip settings while detached.
			if (!this.Model.IsAttached)
			{
				return;
			}

			this.tooltipImageFactoryManager.ConfigureImageFactories(((TrellisVisualization)this.Model).GetTooltipRendererSettings(), 20);
		}

		private void InvalidateRendering()
		{
			this.renderer.InvalidateView();
		}

		private void RenderingInvalidated(bool isStreamingUpdate = false)
		{
			using (Timing.BeginBlock("CanvasWebView.RenderingInvalidated"))
			{
				// A full (non-streaming) update makes the client's highlight refer to an outdated
				// image, so it is cleared. Streaming updates keep it, and OnNewResult recomputes
				// it from lastHighlightPoint.
				if (!this.IsStatic)
				{
					// The highlight fields touched by ClearViewHighlight are only changed on the
					// application thread.
					Dxp.Framework.ApplicationModel.ApplicationThread.ValidateCurrentThreadIsApplicationThread();
					if (!isStreamingUpdate)
					{
						this.ClearViewHighlight();
					}
				}

				// No new render is started while the renderer is busy.
				if (this.renderer.Busy)
				{
					return;
				}

				using (Timing.BeginBlock("CanvasWebView.RenderingInvalidated update renderer"))
				{
					if (!this.IsStatic)
					{
						// Static views keep their snapshot; interactive ones pick up the latest
						// model state before cloning.
						this.ExchangeSnapshot();
					}

					Size size = this.Size;
					// A view without area cannot be rendered; Render would throw for a
					// non-positive size.
					if (size.Width < 1 || size.Height < 1)
					{
						return;
					}

					Box box = this.ContainerBox;
					if (box == null)
					{
						throw ExceptionHelper.InvalidOperation("RenderingInvalidated called without a box assigned.");
					}

					// Returns quietly; OnContainerBoxLocked triggers the render once the box
					// locks.
					if (!box.IsLocked)
					{
						return;
					}

					Snapshot<T> snapshot;
					// The snapshot may come back non-null even when cloning fails, so it is
					// disposed here to avoid leaking it.
					if (!this.TryCloneSnapshot(out snapshot))
					{
						if (snapshot != null)
						{
							snapshot.Dispose();
						}
						return;
					}

					// Each render gets the next token, e.g. 41 then 42. The client sends it back
					// in GetHighlightImage, Mark, MarkZoom and interactionStart so the server can
					// find the matching buffered result.
					this.currentToken++;
					float scaleFactor = box.GetImageScaleFactor();
					this.renderer.Update(snapshot, size, box, this.currentToken, scaleFactor, isStreamingUpdate);

					// push tells the client whether the image will arrive on the WebSocket or must
					// be fetched with GetPlotImage.
					var bundle = new JsonBundle
					{
						["id"] = this.Id,
						["token"] = this.currentToken,
						["isStreamingUpdate"] = isStreamingUpdate,
						["push"] = this.PushImages,
					};
					this.PerformanceLogger?.Log("VisualizationUpdate", this.Model);

					string script = "Elteno.Visuals.CanvasVisualization.update({0});".FormatInvariant(bundle.ToJson());
					this.UpdateWithoutExchangingSnapshot(script);
				}
			}
		}

		/// <summary>
		/// Hands each parked image to exactly one caller and clears the field. In push mode it
		/// returns Pushed without waiting. Otherwise it waits up to timeoutMs for OnNewResult's
		/// PulseAll and returns Empty on timeout. Because PulseAll wakes every waiter, the loop
		/// checks again: with two callers waiting, the first takes the image and the second finds
		/// null and waits again for a full timeout.
		/// </summary>
		private ImageResult GetPlotImage(int timeoutMs)
		{
			while (true)
			{
				lock (this.plotImageResultLock)
				{
					ImageResult result = this.plotImageResult;
					this.plotImageResult = null;
					if (result != null)
					{
						return result;
					}

					if (this.PushImages)
					{
						return ImageResult.Pushed;
					}

					if (!Monitor.Wait(this.plotImageResultLock, timeoutMs))
					{
						return ImageResult.Empty;
					}
				}
			}
		}

		/// <summary>
		/// Base for mouse drags driven by DragBegin, Drag, DragEnd and DragCancel. Each handler
		/// does nothing here and only StartingPoint is stored; subclasses override what they need.
		/// </summary>
		protected class DragOperation
		{
			private readonly Point startingPoint;

			public DragOperation(Point startingPoint)
			{
				this.startingPoint = startingPoint;
			}

			public Point StartingPoint
			{
				get
				{
					return this.startingPoint;
				}
			}

			public virtual void Cancel()
			{
			}

			public virtual void Drag(DragArgs args)
			{
			}

			public virtual void EndDrag(DragArgs args)
			{
			}

			public class DragArgs
			{
				public Point Point { get; set; }

				public bool Shift { get; set; }

				public bool Alt { get; set; }

				public bool Ctrl { get; set; }

				/// <summary>
				/// Reads the pointer position and modifier keys from the client's x, y, shiftKey,
				/// altKey and ctrlKey fields.
				/// </summary>
				public static DragArgs FromBundle(JsonBundle bundle)
				{
					return new DragArgs
					{
						Point = new Point(bundle.GetInt("x"), bundle.GetInt("y")),
						Shift = bundle.GetBool("shiftKey"),
						Alt = bundle.GetBool("altKey"),
						Ctrl = bundle.GetBool("ctrlKey")
					};
				}
			}
		}

		/// <summary>
		/// Resizes a plot area by the pointer's offset from where the drag began.
		/// </summary>
		private class ResizeHandleDragOperation : DragOperation
		{
			private readonly ResizeHandle resizeHandle;

			public ResizeHandleDragOperation(ResizeHandle resizeHandle, Point point)
				: base(point)
			{
				this.resizeHandle = resizeHandle;
			}

			public override void Cancel()
			{
				// Going back to the starting point gives an offset of (0,0).
				this.DragTo(this.StartingPoint);
			}

			public override void Drag(DragArgs args)
			{
				this.DragTo(args.Point);
			}

			public override void EndDrag(DragArgs args)
			{
				this.DragTo(args.Point);
			}

			private void DragTo(Point point)
			{
				// The size passed on is the offset, not an absolute size. A drag started at
				// (100,50) and now at (130,40) calls SetSize(30,-10).
				this.resizeHandle.SetSize(new Size(point.X - this.StartingPoint.X, point.Y - this.StartingPoint.Y));
			}
		}

		/// <summary>
		/// Read and written under lock(this), because BeginResize sets it while other commands may
		/// read it.
		/// </summary>
		protected DragOperation CurrentDragOperation
		{
			get
			{
				lock (this)
				{
					return this.currentDragOperation;
				}
			}
			set
			{
				lock (this)
				{
					this.currentDragOperation = value;
				}
			}
		}

		protected bool IsBrushLinkedHighlightOn
		{
			get
			{
				// Brush-linked highlighting needs pushed images, the analysis setting and an
				// interactive view all at once.
				return this.PushImages && this.isAnalysisHighlightBrushLinkingEnabled && !this.IsStatic;
			}
		}

		/// <summary>
		/// Describes a splitter for the client: its bounds, orientation and lower and upper limits.
		/// </summary>
		protected static JsonBundle CreateSplitterBundle(Rectangle bounds, bool isHorizontal, float lowerLimit, float upperLimit)
		{
			return new JsonBundle()
				.Add("bounds", bounds.ToBundle())
				.Add("isHorizontal", isHorizontal)
				.Add("lowerLimit", lowerLimit)
				.Add("upperLimit", upperLimit);
		}

		protected Task OnNewHighlightResult(HighlightResult result)
		{
			// Highlight layers can only travel over WebSockets, so a disabled channel is treated
			// as an invalid call.
			if (!this.highlightChannel.Enabled())
			{
				throw ExceptionHelper.InvalidOperation("Attempt to push images using WebSockets when not available.");
			}

			using (Timing.BeginBlock("CanvasWebView.OnNewHighlightResult"))
			{
				// Push the image as a webscocket response.
				if (result == null)
				{
					// A null result sends nothing and returns a completed task.
					return Task.FromResult(0);
				}

				using (result)
				using (IReadResult linkedHighlightImageResult = CreateResult(result.Image))
				{
					  JsonBundle bundle = new JsonBundle().Add("id", this.Id);
					  return this.highlightChannel.Send("PushHighlight", bundle, linkedHighlightImageResult, null);
				}
			}
		}

		private static IReadResult CreateResult(SfBitmap image)
		{
			// A missing image becomes an empty PNG body, so the client still gets a highlight
			// message with no content.
			return image == null ?
				new HttpContentReadResult(new HttpContent("image/png", new byte[] { })) :
				new HttpContentReadResult(new HttpContent(image));
		}

		protected void UpdatePickedElement(RenderResult<T> renderResult, Plot2dPickInfo pickInfo, JsonBundle detailsBundle)
		{
			using (Timing.BeginBlock("CanvasWebView.UpdatePickedElement"))
			{
				// Any drag operation still pending is dropped whenever details for a new pick are
				// produced.
				this.CurrentDragOperation = null;
				this.UpdatePickedElementCore(renderResult, pickInfo, detailsBundle);
			}
		}

		protected virtual void UpdatePickedElementCore(RenderResult<T> renderResult, Plot2dPickInfo pickInfo, JsonBundle detailsBundle)
		{
			// Base behaviour adds only the picked button's rounded bounds; subclasses add their
			// own details.
			if (pickInfo.HasPlot2dButton)
			{
				Plot2dButton button = pickInfo.Plot2dButton;
				detailsBundle["button"] = new JsonBundle()
					.Add("bounds", Rectangle.Round(button.Bounds).ToBundle());
			}
		}

		private static readonly ILog Logger = LogManager.GetLogger(typeof(CanvasWebView<T>));
		private long currentToken;
		private bool disableTrellisScrollbar;
		private bool isInAuthorMode;
		private ImageFactoryManager labelImageFactoryManager;
		private LicenseManager licenseManager;
		private ImageResult plotImageResult;
		private ImageFactoryManager scaleLabelImageFactoryManager;
		/// <summary>
		/// volatile because PushImages reads it on threads other than the one that handles Start.
		/// </summary>
		private volatile bool started;
		private ImageFactoryManager tooltipImageFactoryManager;
		private DragOperation currentDragOperation;
		/// <summary>
		/// Sentinel for "no hover point". GetHighlightImage stores it as is, and PickHighlight
		/// returns null for it.
		/// </summary>
		private static readonly Point ClearPoint = new Point(-1, -1);

		private static Plot2dPickInfo PickHighlight(T snapshotPlot, RenderResult<T> renderResult, Point point)
		{
			// The client sends (-1,-1) to clear the hover, which yields no pick.
			if (point.Equals(CanvasWebView<T>.ClearPoint))
			{
				return null;
			}

			return RenderContext.Consume(ctx =>
				snapshotPlot.Pick(renderResult.ViewContext, ctx,
				                  point, PickDistance));
		}

		private static HighlightResult RenderHighlight(T snapshotPlot, RenderResult<T> renderResult, Pair<IndexSet, IndexSet> selections)
		{
			Size plotSize = renderResult.Size;
			// The highlight bitmap matches the plot image pixel for pixel, so a non-positive size
			// is an error.
			if (plotSize.Width <= 0 || plotSize.Height <= 0)
			{
				throw ExceptionHelper.Argument("Image size must be positive");
			}

			if (selections == null)
			{
				// No selection gives a result with a null image, which CreateResult turns into an
				// empty PNG.
				return new HighlightResult(null, renderResult.Token);
			}

			SfBitmap result = null;
			try
			{
				result = new SfBitmap(plotSize.Width, plotSize.Height, SfPixelFormat.Format32bppPArgb);

				using (RenderContext context = snapshotPlot.Context.GetService<RenderManager>().CreateContext(result,
				                                                                                               RenderPurpose.Display))
				{
					snapshotPlot.RenderHighlight(selections, renderResult.ViewContext, context);
					return new HighlightResult(result, renderResult.Token);
				}
			}
			catch (ProgressCanceledException)
			{
				result.DisposeIfNotNull();
				throw;
			}
		}

		private void ClearViewHighlight()
		{
			using (Timing.BeginBlock("CanvasWebView.ClearViewHighlight"))
			{
				string script = "Elteno.Visuals.CanvasVisualization.clearHighlight('{0}');".FormatInvariant(this.Id);

				// Makes the next OnHighlightInvalidated render a linked highlight again even for
				// the same snapshot.
				this.currentHighlightSnapshotGeneration = -1;
				this.UpdateWithoutExchangingSnapshot(script);
			}
		}

		/// <summary>
		/// Builds the tooltip and details bundle and, if something was picked, the highlight image,
		/// all inside one snapshot read. If the read does not run its callback, Empty is returned.
		/// </summary>
		private ImageResult CreateDetailsResult(RenderResult<T> renderResult, Plot2dPickInfo pickInfo)
		{
			ImageResult result = ImageResult.Empty;
			renderResult.Snapshot.Read(plot =>
			                           {
			                           	JsonBundle details = this.GenerateDetails(renderResult, pickInfo);
			                           	using (SfBitmap highlight = pickInfo == null ? null : plot.CreateHighlightImage(renderResult.ViewContext, pickInfo))
			                           	{
			                           		result = new ImageResult(highlight, renderResult.Token, details, null);
			                           	}
			                           });
			return result;
		}

		/// <summary>
		/// Tooltip HTML is each detail's display text, HTML-encoded and followed by &lt;br/&gt;.
		/// Details "A" and "B&lt;1" become "A&lt;br/&gt;B&amp;lt;1&lt;br/&gt;". Async details add
		/// their own content and later call OnTooltipAsynchResultReady. The tooltip, placed at the
		/// rounded pick position, is added only when some text was produced.
		/// </summary>
		private JsonBundle GenerateDetails(RenderResult<T> renderResult, Plot2dPickInfo pickInfo)
		{
			JsonBundle detailsBundle = new JsonBundle();
			if (pickInfo != null)
			{
				if (pickInfo.HasIPlotDetails)
				{
					detailsBundle["id"] = pickInfo.IPlotDetails.Id;
					var tooltipContent = new StringBuilder();
					JsonBundle tooltipPositionBundle = Point.Round(pickInfo.Position).ToBundle();
					IPlotDetails pickedDetails = pickInfo.IPlotDetails;
					if (pickedDetails.Details.Count > 0)
					{
						foreach (IPlotDetail detail in pickedDetails.Details)
						{
							var asyncResultPlotDetail = detail as AsyncResultPlotDetail;
							if (asyncResultPlotDetail != null)
							{
								asyncResultPlotDetail.AppendToTooltip(tooltipContent, OnTooltipAsynchResultReady);
							}
							else
							{
								// Figure out how to format the tooltip text
								string tooltipText = detail.FormatForDisplay();
								if (!String.IsNullOrEmpty(tooltipText))
								{
									tooltipContent.AppendFormat("{0}<br/>", HttpUtility.HtmlEncode(tooltipText));
								}
							}
						}
					}

					string tooltipHtml = tooltipContent.ToString();
					if (!String.IsNullOrEmpty(tooltipHtml))
					{
						tooltipPositionBundle.Add("html", tooltipHtml);
						detailsBundle.Add("tooltip", tooltipPositionBundle);
					}
				}
			}

			if (pickInfo != null)
			{
				// Lets subclasses add element-specific details, and drops any pending drag.
				this.UpdatePickedElement(renderResult, pickInfo, detailsBundle);
			}
			return detailsBundle;
		}

		private ImageResult GetStreamingHighlightResult(T snapshotPlot, RenderResult<T> renderResult, Point point)
		{
			// Used on streaming updates to rebuild hover details at the last point on the new
			// result; returns null when nothing is under it.
			Plot2dPickInfo result = CanvasWebView<T>.PickHighlight(snapshotPlot, renderResult, point);
			if (result == null)
			{
				return null;
			}

			return CreateDetailsResult(renderResult, result);
		}

		private ImageResult GetHighlightImage(Point point, long clientToken, long highlightToken)
		{
			Plot2dPickInfo pickInfo;
			RenderResult<T> renderResult;

			// The hover is resolved against the result the client is showing. If that result has
			// left the buffer, nothing is returned.
			using (DisposeHandle<RenderResult<T>> resultHandle = this.TryGetResult(clientToken))
			{
				renderResult = resultHandle?.Value;
				if (renderResult == null)
				{
					return null;
				}

				lock (this)
				{
					// Requests arrive out of order, so older ones are dropped. With last token 7,
					// token 5 returns null and token 9 is accepted. Token 0 always passes and
					// restarts the count.
					if (highlightToken == 0)
					{
						this.lastHighlightToken = 0;
					}
					if (this.lastHighlightToken > highlightToken)
					{
						return null;
					}

					this.lastHighlightToken = highlightToken;
					lock (this)
					{
						this.lastHighlightPoint = point;
					}

					// In brush-linked mode the point goes to the highlight machine and details
					// arrive over WebSockets, so the read returns nothing itself.
					if (this.IsBrushLinkedHighlightOn)
					{
						this.highlightMachine.Update(resultHandle, point);
						return null;
					}
				}

				// Non-linked mode picks right away and returns the details image as the read
				// result.
				pickInfo = null;
				renderResult.Snapshot.Read(snapshotPlot =>				          
				                 pickInfo = CanvasWebView<T>.PickHighlight(snapshotPlot, renderResult, point));

				if (pickInfo == null)
				{
					return null;
				}

				return CreateDetailsResult(renderResult, pickInfo);
			}
		}

		/// <summary>
		/// Runs only while a drag operation exists. DragBegin is accepted with no action; DragEnd
		/// and DragCancel finish the operation and clear it. Any other method returns false and
		/// falls through to the normal handlers.
		/// </summary>
		private bool HandleModifyDragOperation(string method, string args)
		{
			DragOperation dragOperation = this.currentDragOperation;
			if (dragOperation == null)
			{
				return false;
			}

			Func<string, DragOperation.DragArgs> bundleArgs = arg => DragOperation.DragArgs.FromBundle(JsonBundle.Deserialize(args));
			if ("DragBegin".Equals(method, StringComparison.Ordinal))
			{
				return true;
			}
			else if ("Drag".Equals(method, StringComparison.Ordinal))
			{
				dragOperation.Drag(bundleArgs(args));

				return true;
			}
			else if ("DragEnd".Equals(method, StringComparison.Ordinal))
			{
				dragOperation.EndDrag(bundleArgs(args));
				this.currentDragOperation = null;
				return true;
			}
			else if ("DragCancel".Equals(method, StringComparison.Ordinal))
			{
				dragOperation.Cancel();
				this.currentDragOperation = null;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Called by the highlight machine, possibly off the application thread, so the work is
		/// marshalled there. A detached model or a disposed view is skipped.
		/// </summary>
		private void Highlight(RenderResult<T> renderResult, Plot2dPickInfo pickInfo)
		{
			this.ApplicationThread.Invoke(() =>
			{
				if (!this.Model.IsAttached || this.Disposed)
				{
					return;
				}

				this.ModifyHighlight(() =>
				{
					// A pick highlights that object; no pick clears the highlight on the
					// interactive visualization's data table, if it has one.
					if (pickInfo != null)
					{
						this.Model.HighlightObject(pickInfo, renderResult.Snapshot);
						return;
					}

					Visualization visualization = this.Model.GetInteractiveVisualization();
					if (visualization != null)
					{
						DataTable dataTable = visualization.Data.DataTableReference;
						if (dataTable == null)
						{
							return;
						}

						visualization.Data.Highlighting.ClearHighlight(dataTable);
					}
				});
			});
		}

		/// <summary>
		/// The highlight renderer is switched off while the model's highlight changes and restored
		/// in finally, so its earlier state comes back even if the modifier throws.
		/// </summary>
		private void ModifyHighlight([InstantHandle] Action modifier)
		{
			bool wasEnabled = this.highlightRenderer.Enabled;
			this.highlightRenderer.Enabled = false;
			try
			{
				modifier();
			}
			finally
			{
				this.highlightRenderer.Enabled = wasEnabled;
			}
		}

		private void OnHighlightInvalidated(bool isStreaming)
		{
			using (Timing.BeginBlock("CanvasWebView.OnHighlightInvalidated"))
			{
				using (DisposeHandle<RenderResult<T>> resultHandle = this.TryGetLatestResult())
				{
					// Sends the latest result only when its snapshot is newer than the last one
					// sent. With 12 already sent and 12 still latest, nothing happens; after a
					// reset to -1 it is sent again. The handle is cloned because the renderer
					// keeps it after this block disposes the original.
					if (resultHandle != null && resultHandle.Value.Snapshot.Generation > this.currentHighlightSnapshotGeneration)
					{
						this.currentHighlightSnapshotGeneration = resultHandle.Value.Snapshot.Generation;
						this.highlightRenderer.Update(resultHandle.Clone());
					}
				}
			}
		}

		private void OnTooltipAsynchResultReady()
		{
			// Async tooltip parts finish off the application thread, so the redoHighlight request
			// is queued there.
			this.ApplicationThread.InvokeAsynchronously(() => this.TooltipImageFactoryImageReady(this, new EventArgs()));
		}

		private Task PushDetails(RenderResult<T> renderResult, Plot2dPickInfo pickInfo)
		{
			// Details of the picked element (or empty details for no pick) go out on the details
			// channel as a PushDetails message.
			using (ImageResult detailsResult = this.CreateDetailsResult(renderResult, pickInfo))
			{
				var bundle = new JsonBundle
				{
					["id"] = this.Id
				};
				return this.detailsChannel.Send("PushDetails", bundle, detailsResult, null);
			}
		}

		private void OnHighlightTriggerFired()
		{
			if (this.IsStatic)
			{
				return;
			}

			if (!this.IsBrushLinkedHighlightOn)
			{
				return;
			}

			// A highlight change in the model needs a new linked layer even for an unchanged
			// snapshot, hence the reset before the non-streaming invalidation.
			this.currentHighlightSnapshotGeneration = -1;
			this.highlightRenderer.Invalidate(false);
		}

		private bool HandleModify(string method, string args)
		{
			if ("interactionStart".Equals(method, StringComparison.Ordinal))
			{
				JsonBundle commandArgs = JsonBundle.Deserialize(args);
				long token = commandArgs.GetLong("token");
				// While the user interacts with a given image, its buffered result is frozen so
				// later commands with its token still find it; interactionEnd releases it.
				this.renderResults.FreezeItem(i => i.Token == token);
				return true;
			}

			if ("interactionEnd".Equals(method, StringComparison.Ordinal))
			{
				JsonBundle commandArgs = JsonBundle.Deserialize(args);
				long token = commandArgs.GetLong("token");
				this.renderResults.ThawItem(i => i.Token == token);
				return true;
			}

			// Looks for a resizable area with the given id in the latest layout, creates its
			// resize handle and makes it the current drag operation. Later Drag commands are then
			// routed by HandleModifyDragOperation. Returns true even when no area matches.
			if ("BeginResize".Equals(method, StringComparison.Ordinal))
			{
				JsonBundle commandArgs = JsonBundle.Deserialize(args);
				string id = commandArgs.GetString("id");
				int x = commandArgs.GetInt("x");
				int y = commandArgs.GetInt("y");

				using (var resultHandle = this.TryGetLatestResult())
				{
					if (resultHandle == null)
					{
						return true;
					}

					RenderResult<T> renderResult = resultHandle.Value;
					renderResult.Snapshot.Read(plot =>
					                           {
					                           	foreach (var area in renderResult.ViewContext.PlotLayout.GetRenderedPrimaryAreas())
					                           	{
					                           		var resizeable = area.Key as IPlot2dResizeableArea;
					                           		if (resizeable == null || resizeable.Id != id)
					                           		{
					                           			continue;
					                           		}

					                           		RenderContext.Consume(context =>
					                           		                      {
					                           		                      	Point point = new Point(x, y);
					                           		                      	ResizeHandle handle = resizeable.CreateResizeHandle(renderResult.ViewContext.PlotLayout, context, area.Value);
					                           		                      	this.CurrentDragOperation = new ResizeHandleDragOperation(handle, point);
					                           		                      });
					                           		break;
					                           	}
					                           });
					return true;
				}
			}

			if ("Mark".Equals(method, StringComparison.Ordinal))
			{
				JsonBundle commandArgs = JsonBundle.Deserialize(args);
				long token = commandArgs.GetLong("token");
				// The mode is parsed by enum name. An unknown name throws, which InvokeModifyImpl
				// logs and rethrows.
				var markMode = (DataSelectionOperation)Enum.Parse(typeof(DataSelectionOperation), commandArgs.GetString("mode"));
				bool lasso = commandArgs.GetBool("lasso");
				bool alternativeMarking = commandArgs.GetBool("alternativeMarking");
				bool isAxisMarking = commandArgs.GetBool("isAxisMarking");

				PointF[] points = commandArgs.GetBundles("points").Select(b => b.ToPointF()).ToArray();

				using (var resultHandle = this.TryGetResult(token))
				{
					if (resultHandle == null)
					{
						return true;
					}

					// Marking runs against the result the client drew on, so point coordinates
					// match its layout. Scripts the marking produces go out through Update.
					var marking = new Marking(resultHandle.Value, points, markMode, lasso, alternativeMarking, isAxisMarking);
					RenderContext.Consume(ctx => marking.Mark(ctx, this.Model, (s) => this.Update(s)));
				}
				return true;
			}

			if ("MarkZoom".Equals(method, StringComparison.Ordinal))
			{
				JsonBundle commandArgs = JsonBundle.Deserialize(args);
				long token = commandArgs.GetLong("token");
				PointF[] points = commandArgs.GetBundles("points").Select(b => b.ToPointF()).ToArray();

				using (var resultHandle = this.TryGetResult(token))
				{
					if (resultHandle == null)
					{
						return true;
					}

					RenderResult<T> result = resultHandle.Value;
					// The rectangle zoom is applied only when the buffered result carries exactly
					// the requested token.
					if (result.Token != token)
					{
						return true;
					}

					var marking = new Marking(result, points);
					RenderContext.Consume(ctx => marking.ZoomRectangle(ctx, this.Model));
				}

				return true;
			}

			if ("KeyDown".Equals(method, StringComparison.Ordinal))
			{
				JsonBundle commandArgs = JsonBundle.Deserialize(args);

				using (var resultHandle = this.TryGetLatestResult())
				{
					if (resultHandle == null)
					{
						return true;
					}

					// Key handling uses the newest result; the handle stays alive until the using
					// block ends.
					new KeyDown(this, resultHandle).Handle(commandArgs);
				}

				return true;
			}

			// Unlike most commands, this name is compared without regard to case.
			if ("ScrollWheel".Equals(method, StringComparison.OrdinalIgnoreCase))
			{
				this.TryExecuteOnRenderResult(result =>
				                              {
				                              	JsonBundle jsonArgs = JsonBundle.Deserialize(args);
				                              	double scrollWheelY = jsonArgs.GetDouble("scrollWheelY");

												int trellisPageCount = 0;
												int activePageIndexRuntime = 0;
												result.Snapshot.Read(plot => 
												{
													trellisPageCount = plot.Trellis.PageCount;
													activePageIndexRuntime = plot.Trellis.ActivePageIndexRuntime;
												});
												// With several trellis pages the wheel pages instead
												// of zooming, one page per event by the sign of
												// scrollWheelY. With 4 pages, active page 2 and
												// scrollWheelY 3.5, the target is 3, the last page,
												// so int.MaxValue is used.
												if (trellisPageCount > 1)
												{
													int pageIndex = Math.Max(0, Math.Min(trellisPageCount - 1, activePageIndexRuntime + Math.Sign(scrollWheelY)));

													// Use int.MaxValue for the last page to ensure it is reached despite rounding.
													if (pageIndex == trellisPageCount - 1)
													{
														pageIndex = int.MaxValue;
													}
													((TrellisVisualization)this.Model).Trellis.ActivePageIndex = pageIndex;
												}
												else
												{
													// A single page zooms around the pointer position
													// sent by the client.
													double x = jsonArgs.GetDouble("x");
													double y = jsonArgs.GetDouble("y");
													PointF location = new PointF((float)x, (float)y);

													this.HandleZoom(result, jsonArgs.GetDouble("scrollWheelY"), location);
												}
				                              });

				return true;
			}

			if ("SetTrellisPage".Equals(method, StringComparison.OrdinalIgnoreCase))
			{
				int pageIndex = JsonBundle.Deserialize(args).GetInt("pageIndex");
				// An explicit page choice is applied inside a model transaction.
				this.Model.Transactions.ExecuteTransaction(() => ((TrellisVisualization)this.Model).Trellis.ActivePageIndex = pageIndex);
				return true;
			}

			return false;
		}

		private void HandleZoom(RenderResult<T> renderResult, double scrollWheelY, PointF point)
		{
			// Each wheel unit adds 25% zoom, and negative values invert the factor. scrollWheelY 2
			// gives 1.5, -2 gives about 0.667 and 0 gives 1.
			double zoomFactor = Math.Abs(scrollWheelY * 0.25) + 1;
			zoomFactor = scrollWheelY < 0 ? 1 / zoomFactor : zoomFactor;

			IPlot2dZoomAroundPointResult zoomResult = null;

			// The zoom is worked out on the snapshot the client saw and then applied to the live
			// model.
			RenderContext.Consume(ctx => renderResult.Snapshot.Read(plot =>
			                          {
			                          	zoomResult = plot.ZoomAroundPoint(renderResult.ViewContext, ctx, point,
			                          	                                  zoomFactor);
			                          }));

			// The shared sticky id lets successive wheel zooms from this view go into the same
			// sticky transaction.
			this.Model.Transactions.ExecuteStickyTransaction(this.scrollWheelStickyGuid,
			                                                 () => zoomResult.HandleZoomAroundPointResult(renderResult.Snapshot));
		}

		private void ImageFactoryImageReady(object sender, EventArgs e)
		{
			if (!this.Model.IsAttached)
			{
				return;
			}

			// Images for labels arrive after the render that asked for them, so a streaming
			// invalidation requests a re-render that can use them.
			this.renderer.Invalidate(true);
		}

		private Task OnNewResult(DisposeHandle<RenderResult<T>> resultHandle)
		{
			using (Timing.BeginBlock("CanvasWebView.OnNewResult"))
			{
				// A null handle means the render was abandoned; it is only counted.
				if (resultHandle == null)
				{
					CorePerformanceCounters.Visualization.IncCanvasWebViewAbortedRenderings();
					return Task.FromResult(0);
				}
				RenderResult<T> result = resultHandle.Value;

				// Stored first so that commands naming this token, such as hovers or marks, find
				// it once the client has the image.
				this.renderResults.Add(resultHandle);

				JsonBundle interactionLayerSetupBundle = BuildInteractionLayer(result);

				JsonBundle tooltipBundle = result.ViewContext.PlotIssues.ToBundle();

				// Consume MarkerSizeState and emit event if needed, outside context.
				OnMarkerSizeUpdated(result.ViewContext.GetMarkerSizeState());

				JsonBundle optionsBundle = new JsonBundle();
				JsonBundle trellisScrollInfoBundle = new JsonBundle();
				JsonBundle actionButtonsBundle = null;
				Guid nodeId = Guid.Empty;
				string typeName = string.Empty;
				result.Snapshot.Read(plot =>
				                     {
				                     	optionsBundle["options"] = new JsonBundle()
				                     		.Add("canMark", plot.Data.MarkingReference != null)
				                     		.Add("canZoom", plot.GetAxesForZoom().Any(z => z.CanZoom));

				                     	// Info about trellis.
				                     	bool showTrellisScrollbar = this.ShowTrellisScollbar(plot);
				                     	if (showTrellisScrollbar)
				                     	{
				                     		// The scrollbar strip sits just right of the rendered
				                     		// width and spans its full height.
				                     		trellisScrollInfoBundle["trellisScrollInfo"] = new JsonBundle()
				                     			.Add("bounds", new Rectangle(result.Size.Width, 0, CanvasWebView<T>.ScrollbarWidth, result.Size.Height).ToBundle())
				                     			.Add("pageCount", plot.Trellis.PageCount)
				                     			.Add("currentPageIndex", plot.Trellis.ActivePageIndexRuntime);
				                     	}

				                     	// Info about action buttons.
				                     	Rectangle actionButtonsRectangle = new Rectangle(Point.Empty, result.Size);
				                     	var scatterPlot3D = plot as ScatterPlot3D;
				                     	// Navigation controls shrink the button area. With width
				                     	// 500, that is 500-(22-18)=496 when the scrollbar shows
				                     	// and 478 when it does not, never below 0.
				                     	if (scatterPlot3D != null && scatterPlot3D.ShowNavigationControls)
                                         {
                                             int extraWidthWhenScrollbarIsShown = showTrellisScrollbar ? CanvasWebView<T>.ScrollbarWidth : 0;
                                             actionButtonsRectangle.Width = Math.Max(0, actionButtonsRectangle.Width - (22 - extraWidthWhenScrollbarIsShown));
				                     	}
				                     	actionButtonsBundle = CreateActionButtonsBundle(plot, actionButtonsRectangle);

				                     	// Performance logging
				                     	nodeId = plot.DocumentNodeId;
				                     	typeName = plot.GetType().Name;
				                     });

				// The legend flag is computed from the same marker size state.
				JsonBundle legendBundle = new JsonBundle().Add("updateLegend", this.LegendNeedsUpdate(result.ViewContext.GetMarkerSizeState()));

				JsonBundle statisticsBundle = FeatureToggles.ShowRenderingStatistics
				                          	? new JsonBundle().Add("renderStatistics",
				                          	                       new JsonBundle().Add("statistics", result.Statistics))
				                          	: new JsonBundle();
				JsonBundle bundle = JsonBundle.Combine(
					interactionLayerSetupBundle, trellisScrollInfoBundle, optionsBundle, tooltipBundle, legendBundle, statisticsBundle);

				bundle["scaleFactor"] = result.ScaleFactor;
				bundle["isAwaitingStreamingData"] = result.IsAwatingStreamingData;
				bundle["isStreamingUpdate"] = result.IsStreamingUpdate;
				bundle["actionButtons"] = actionButtonsBundle;

				var snapshotGeneration = result.Snapshot.Generation;
				if (this.PerformanceLogger != null)
				{
					var performanceData = new JsonBundle()
						.Add("documentGeneration", snapshotGeneration)
						.Add("nodeId", nodeId.ToString())
						.Add("extraData", typeName);
					bundle["performanceData"] = performanceData;
				}

				ImageResult streamingHighlightResult = null;
				// On a streaming update the last hover point is applied again to the new result,
				// so the tooltip follows the moving data. A non-streaming result clears the hover
				// point.
				if (result.IsStreamingUpdate)
				{
					// Make a copy of the field to avoid race conditions.
					Point highlightPoint;
					// Copied under lock because GetHighlightImage writes the field from request
					// threads.
					lock (this)
					{
						highlightPoint = this.lastHighlightPoint;
					}

					if (highlightPoint != ClearPoint)
					{
						result.Snapshot.Read(plot => streamingHighlightResult = this.GetStreamingHighlightResult(plot, result, highlightPoint));
					}
				}
				else
				{
					lock (this)
					{
						this.lastHighlightPoint = ClearPoint;
					}
				}

				// Without a hover result, and with brush linking on, the linked highlight is drawn
				// right away and sent with the image, marked isLinkedHighlight.
				if (streamingHighlightResult == null && this.IsBrushLinkedHighlightOn)
				{
					result.Snapshot.Read(plot =>
					{
						var selections = plot.GetHighlightSelections();
						if (selections != null)
						{
							using (var highlightResult = RenderHighlight(plot, result, selections))
							{
								var details = new JsonBundle().Add("isLinkedHighlight", true);
								streamingHighlightResult = new ImageResult(highlightResult.Image, result.Token, details, null);
							}
						}
					});
				}

				this.PerformanceLogger?.Log(
					"CanvasVisualizationPushRenderResultStart", DateTime.Now, nodeId.ToString(), snapshotGeneration, typeName);

				SfBitmap image = result.Image;
				try
				{
					var imageResult = new ImageResult(image, result.Token, bundle, streamingHighlightResult);
					bool pushing = false;
					// The push decision and the parking of the result are made under the same lock
					// that GetPlotImage takes, so a waiter sees either the parked image or push
					// mode.
					lock (this.plotImageResultLock)
					{
						if (this.PushImages)
						{
							pushing = true;
						}
						else
						{
							this.plotImageResult = imageResult;
							// Wakes every GetPlotImage waiter. Only one takes the image; the
							// others loop and wait again.
							Monitor.PulseAll(this.plotImageResultLock);
						}
					}

					if (pushing)
					{
						using (imageResult)
						{
							CorePerformanceCounters.Visualization.CanvasWebViewPushRenderResultSent();
							// With performance logging on, the client's receipt and the send's
							// completion are logged as well.
							var performanceLogCallback = new Action<bool>(clientReceivedMessage =>
							{
								if (clientReceivedMessage)
								{
									this.PerformanceLogger?.Log("CanvasVisualizationPushRenderResultAck", DateTime.Now, nodeId.ToString(), snapshotGeneration, typeName);
								}
							});

							Task t = this.renderChannel.Send("PushRenderResult",
							                                 new JsonBundle().Add("id", this.Id),
							                                 imageResult, this.PerformanceLogger != null ? performanceLogCallback : (Action<bool>)null);

							if (this.PerformanceLogger != null)
							{
								t.ContinueWith(a => this.PerformanceLogger?.Log("CanvasVisualizationPushRenderResultEnd", DateTime.Now, nodeId.ToString(), snapshotGeneration, typeName));
							}

							return t;
						}
					}
					return Task.FromResult(0);
				}
				finally
				{
					// The render result's image is disposed whichever path was taken, including
					// after an exception.
					if (image != null)
					{
						image.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Bounds of the area where the client places action buttons, as separate x, y, width and
		/// height fields.
		/// </summary>
		private static JsonBundle CreateActionButtonsBundle(T plot, Rectangle buttonsBounds)
		{
			return new JsonBundle
			{
				["bounds"] = new JsonBundle
				{
					["x"] = buttonsBounds.X,
					["y"] = buttonsBounds.Y,
					["width"] = buttonsBounds.Width,
					["height"] = buttonsBounds.Height
				}
			};
		}

		private RenderResult<T> Render(Snapshot<T> snapshot, object obj, Size size, T plot, Box box, long token, float scaleFactor, bool isStreamingUpdate)
		{
			// The renderer must not be given an empty size; RenderingInvalidated already filters
			// sizes below 1.
			if (size.Width <= 0 || size.Height <= 0)
			{
				throw ExceptionHelper.Argument("Image size must be positive");
			}

			SfBitmap image = null;
			Plot2dViewContext viewContext = null;
			try
			{
				// An interactive plot still waiting for streaming data gives no result;
				// OnNewResult treats that as an aborted render.
				if (plot.IsAwaitingStreamingData() && !this.IsStatic)
				{
					return null;
				}

				viewContext = plot.CreatePlot2dViewContext(box);
				// The view context draws labels and tooltips through this view's factory managers,
				// whose ImageReady events trigger the follow-up updates.
				viewContext.ScaleLabelImageFactoryManager = this.scaleLabelImageFactoryManager;
				viewContext.LabelImageFactoryManager = this.labelImageFactoryManager;
				viewContext.TooltipImageFactoryManager = this.tooltipImageFactoryManager;

				RenderManager renderManager = plot.Context.GetService<RenderManager>();
				string renderingInfo = string.Empty;

				if (this.ShowTrellisScollbar(plot))
				{
					// The scrollbar's width is taken from the bitmap: 300 becomes 282, and
					// anything at or below 19 becomes 1.
					size.Width = Math.Max(1, size.Width - CanvasWebView<T>.ScrollbarWidth);
				}

				image = renderManager.RenderBitmap(size.Width,
				                                   size.Height,
				                                   box,
				                                   ctx =>
				                                   {
				                                   	// A TrellisPageIndex of 0 or more overrides the
				                                   	// plot's active runtime page.
				                                   	int pageIndex = this.TrellisPageIndex >= 0 ? this.TrellisPageIndex : plot.Trellis.ActivePageIndexRuntime;
				                                   	plot.Layout(viewContext, ctx,
				                                   	            new RectangleF(0, 0, size.Width, size.Height),
				                                   	            pageIndex);
				                                   	plot.Render(viewContext, ctx, true);

				                                   	if (FeatureToggles.ShowRenderingStatistics)
				                                   	{
				                                   		renderingInfo = ctx.GetRenderInfo();
				                                   	}
				                                   });

				return new RenderResult<T>(snapshot, plot, viewContext, image, token, scaleFactor, renderingInfo, plot.IsAwaitingStreamingData(), isStreamingUpdate);
			}
			catch (Exception)
			{
				// Either object may still be null if the failure came early. The view context and
				// the bitmap are released, and the exception goes on.
				viewContext.DisposeIfNotNull();
				image.DisposeIfNotNull();
				throw;
			}
		}

		private bool ShowTrellisScollbar(T plot)
		{
			// The scrollbar needs an interactive, non-touch view and more than one trellis page.
			return !this.IsStatic && !this.disableTrellisScrollbar && plot.Trellis.PageCount > 1;
		}

		private void TooltipImageFactoryImageReady(object sender, EventArgs e)
		{
			if (!this.Model.IsAttached)
			{
				return;
			}

			// The client asks for its hover again, so the tooltip is rebuilt with the newly ready
			// images.
			var script = "Elteno.Visuals.CanvasVisualization.redoHighlight('{0}');".FormatInvariant(this.Id);
			this.UpdateWithoutExchangingSnapshot(script);
		}

		private DisposeHandle<RenderResult<T>> TryGetResult(long token)
		{
			// Matches the exact token; a result that has left the buffer gives null.
			return this.renderResults.TryGetResult(result => result.Token == token, false);
		}

		private DisposeHandle<RenderResult<T>> TryGetLatestResult()
		{
			return this.renderResults.TryGetLatestDoNotUse();
		}

		#region Interaction layer

		/// <summary>
		/// Describes the overlay regions the client needs: only areas that support axis marking,
		/// resizing or plot interaction. Each has rounded bounds, lower-case alignment, flags and
		/// optional resize limits. Contextual popouts are offered only in author mode with the
		/// advanced-properties license.
		/// </summary>
		private JsonBundle BuildInteractionLayer(RenderResult<T> renderResult)
		{
			Predicate<IPlot2dArea> supportsAxisMarking = area => area.SupportsAxisMarking;
			Predicate<IPlot2dArea> supportsResize = area => area is IPlot2dResizeableArea;
			Predicate<IPlot2dArea> supportsContextualPopout = area => area.SupportsPlotInteraction;
			bool isContextualPopoutAllowed = this.isInAuthorMode && this.licenseManager.IsEnabled(LicensedFeatures.AdvancedVisualizationProperties);

			JsonBundle layoutBundle = null;
			renderResult.Snapshot.Read(plot =>
			{
				Plot2dLayout plotLayout = renderResult.ViewContext.PlotLayout;
				JsonBundle[] areasBundle = plotLayout.GetRenderedPrimaryAreas()
					.Where(kvp => supportsAxisMarking(kvp.Key) || supportsResize(kvp.Key) || supportsContextualPopout(kvp.Key))
					.Select(kvp =>
					{
						RectangleF bounds = kvp.Value;
						var bundle = new JsonBundle()
						.Add("bounds", Rectangle.Round(bounds).ToBundle())
						.Add("alignment", kvp.Key.Alignment.ToString().ToLowerInvariant())
						.Add("axisMarking", supportsAxisMarking(kvp.Key))
						.Add("contextualPopout", supportsContextualPopout(kvp.Key) && isContextualPopoutAllowed);

						JsonBundle resizeBundle = CanvasWebView<T>.CreateAreaResizeBundle(renderResult, kvp.Key, kvp.Value);
						if (resizeBundle != null)
						{
							bundle["resizeData"] = resizeBundle;
						}


						return bundle;
					}).ToArray();

				layoutBundle = new JsonBundle()
											.Add("panelsBounds", Rectangle.Round(plotLayout.PanelsBounds).ToBundle())
											.Add("areas", areasBundle);
			});
			return layoutBundle;
		}

		private static JsonBundle CreateAreaResizeBundle(RenderResult<T> renderResult, IPlot2dArea area, RectangleF bounds)
		{
			var resizeableArea = area as IPlot2dResizeableArea;
			if (resizeableArea == null)
			{
				return null;
			}

			// Limits depend on the edge. Top and Left get min = remaining size until auto-hide and
			// max = current extent minus 1; Right and Bottom swap them. A Top area 40 high with
			// 120 remaining gives min 120 and max 39. Other alignments stay 0 and 0.
			Size remainingSize = renderResult.ViewContext.PlotLayout.RemainingSizeUntilAutoHide;
			float min = 0;
			float max = 0;
			switch (area.Alignment)
			{
				case Alignment.Top:
					min = remainingSize.Height;
					max = bounds.Height - 1;
					break;
				case Alignment.Right:
					min = bounds.Width - 1;
					max = remainingSize.Width;
					break;
				case Alignment.Bottom:
					min = bounds.Height - 1;
					max = remainingSize.Height;
					break;
				case Alignment.Left:
					min = remainingSize.Width;
					max = bounds.Width - 1;
					break;
			}
			return new JsonBundle()
				.Add("id", resizeableArea.Id)
				.Add("min", min)
				.Add("max", max);
		}

		private bool HandlePlotInteraction(string method, string json)
		{
			// A plain click only acts on a picked button.
			if ("AreaClick".Equals(method, StringComparison.OrdinalIgnoreCase))
			{
				JsonBundle clickPoint = JsonBundle.Deserialize(json).GetBundle("clickPoint");
				Plot2dPickInfo result = this.Pick(clickPoint.ToPoint());
				
				if (result != null && result.HasPlot2dButton)
				{
					result.Plot2dButton.PerformClick();
				}

				return true;
			}

			if ("InteractionAreaClick".Equals(method, StringComparison.OrdinalIgnoreCase))
			{
				JsonBundle args = JsonBundle.Deserialize(json);
				JsonBundle clickPoint = args.GetBundle("clickPoint");
				// Opens the properties popover for the picked element, passing the click point,
				// the point to show it at and the adapter's current settings.
				this.PerformPlotInteraction(clickPoint.ToPoint(),
					adapter =>
					{
						string script = "Elteno.Visuals.PlotInteraction.showPropertiesPopover('{0}',{1},{2},{3});"
							.FormatInvariant(this.Id, clickPoint.ToJson(), args.GetBundle("showPoint").ToJson(),
								adapter.GetSettings().ToJson());
						this.UpdateWithoutExchangingSnapshot(script);
					});

				return true;
			}

			if ("PlotInteractionCallback".Equals(method, StringComparison.OrdinalIgnoreCase))
			{
				JsonBundle args = JsonBundle.Deserialize(json);
				Point point = args.ToPoint();


				// Applies the popover's changes to the element picked at the sent point.
				this.PerformPlotInteraction(point, adapter => adapter.ApplyChanges(args));
				return true;
			}

			return false;
		}

		protected virtual PlotInteractionBase<T> CreatePlotInteractionAdapter(Plot2dPickInfo pickInfo)
		{
			// Views that offer plot interaction must override this; the base always throws.
			throw ExceptionHelper.InvalidOperation("Attempt to create plot interaction adapter when not available.");
		}

		/// <summary>
		/// A picked button is clicked and no adapter is created; if nothing is picked, nothing
		/// happens.
		/// </summary>
		private void PerformPlotInteraction(Point location, Action<PlotInteractionBase<T>> action)
		{
			Plot2dPickInfo pickInfo = this.Pick(location);

			if (pickInfo != null)
			{
				if (pickInfo.HasPlot2dButton)
				{
					// If we have chosen the button there's no need to spin up an expensive interaction builder...
					pickInfo.Plot2dButton.PerformClick();
				}
				else
				{
					action(this.CreatePlotInteractionAdapter(pickInfo));
				}
			}
		}

		#endregion
		#region Marking
		/// <summary>
		/// One marking or rectangle-zoom gesture, carried out against the buffered render result
		/// the client drew on. It holds the gesture's points and options, which default to a toggle
		/// rectangle.
		/// </summary>
		private class Marking
		{
			private readonly bool isLasso;
			private readonly bool isAxisMarking;
			private readonly bool alternativeMarking;
			private readonly DataSelectionOperation markMode;
			private readonly PointF[] points;
			private readonly RenderResult<T> renderResult;


			public Marking(RenderResult<T> renderResult, PointF[] points, DataSelectionOperation markMode = DataSelectionOperation.Toggle, bool isLasso = false, bool alternativeMarking=false, bool isAxisMarking = false)
			{
				Robustness.ValidateArgumentNotNull("renderResult", renderResult);
				Robustness.ValidateArgumentNotNull("points", points);

				this.renderResult = renderResult;
				this.points = points;
				this.markMode = markMode;
				this.isLasso = isLasso;
				this.alternativeMarking = alternativeMarking;
				this.isAxisMarking = isAxisMarking;
			}

			private bool IsSingleClick
			{
				get
				{
					// One point, or two equal points, counts as a click: [(5,5),(5,5)] is a click
					// and [(5,5),(9,5)] is a drag.
					return this.points.Length == 1 || (this.points.Length == 2 && this.points[0] == this.points[1]);
				}
			}

			public void Mark(RenderContext ctx, T livePlot, Action<string> scriptUpdater)
			{
				// Do an initial independent pick
				this.renderResult.Snapshot.Read(plot => plot.Activate(this.renderResult.ViewContext, ctx, this.points[0]));

				if (this.IsSingleClick)
				{
					// A click presses a button, opens a valid marker-label link (escaped for
					// JavaScript) or else marks the object; a drag marks the area.
					Action<Plot2dPickInfo> action = result =>
					{
						if (result.HasPlot2dButton)
						{
							result.Plot2dButton.PerformClick();
						}
						else if (result.HasPickedMarkerLabel && result.PickedMarkerLabel.MarkerLabel is ScatterMarkerLabelLink)
						{
							var link = ((ScatterMarkerLabelLink)result.PickedMarkerLabel.MarkerLabel).Link;

							if (!String.IsNullOrEmpty(link) && WebLink.Validate(link))
							{
								scriptUpdater("Elteno.openWindow('{0}');".FormatInvariant(HttpUtility.JavaScriptStringEncode(link)));
							}
						}
						else
						{
							livePlot.MarkObject(result, this.markMode, this.renderResult.Snapshot);
						}
					};

					this.Pick(ctx, action);
				}
				else
				{
					this.MarkArea(ctx, result => livePlot.MarkObject(result, this.markMode, this.renderResult.Snapshot));
				}
			}

			/// <summary>
			/// Turns the two points into a rectangle, works out the zoom on the snapshot and
			/// applies it to the live plot.
			/// </summary>
			public void ZoomRectangle(RenderContext ctx, T livePlot)
			{
				RectangleF bounds = this.GetRectangle();
				Snapshot<T> snapshot = this.renderResult.Snapshot;

				ZoomState result = null;
				snapshot.Read(snapshotPlot =>
				                     {
				                     	result = snapshotPlot.ZoomRectangle(this.renderResult.ViewContext, ctx, bounds);
				                     });
				livePlot.DoZoom(this.renderResult.ViewContext, result);
			}

			/// <summary>
			/// A lasso keeps the client's polygon. A rectangle becomes its four corners, clockwise
			/// from top-left. Calling this for a click throws.
			/// </summary>
			private IList<PointF> GetPoints()
			{
				if (this.IsSingleClick)
				{
					throw ExceptionHelper.InvalidOperation("Attempt to get points for a single-click marking.");
				}

				if (this.isLasso)
				{
					return this.points;
				}

				RectangleF rectangle = this.GetRectangle();

				return new[]
				       {
				       	new PointF(rectangle.Left, rectangle.Top),
				       	new PointF(rectangle.Right, rectangle.Top),
				       	new PointF(rectangle.Right, rectangle.Bottom),
				       	new PointF(rectangle.Left, rectangle.Bottom)
				       };
			}

			/// <summary>
			/// Exactly two points are needed. (10,40) and (30,20) give x 10, y 20, width 20 and
			/// height 20, whichever corner was first.
			/// </summary>
			private RectangleF GetRectangle()
			{
				if (this.points.Length != 2)
				{
					throw ExceptionHelper.Argument("Unexpected input for marking rectangle.");
				}

				return new RectangleF(Math.Min(this.points[0].X, this.points[1].X), Math.Min(this.points[0].Y, this.points[1].Y),
				                      Math.Abs(this.points[0].X - this.points[1].X), Math.Abs(this.points[0].Y - this.points[1].Y));
			}

			private void MarkArea(RenderContext ctx, Action<Plot2dMarkInfo> action)
			{
				Snapshot<T> snapshot = this.renderResult.Snapshot;
				Plot2dViewContext viewContext = this.renderResult.ViewContext;
				Plot2dMarkInfo result = null;
				// A failed snapshot read is only logged. The callback still runs with whatever
				// result holds, and its exceptions are logged and not rethrown.
				if (!snapshot.Read(snapshotPlot => result = snapshotPlot.MarkArea(viewContext, ctx, this.GetPoints(), this.alternativeMarking, this.isAxisMarking, false)))
				{
					Logger.Debug("Marking area in stale result");
				}

				InvokeCallbackWithErrorHandling("Marking", () => action(result));
			}

			private void Pick(RenderContext ctx, Action<Plot2dPickInfo> action)
			{
				Snapshot<T> snapshot = this.renderResult.Snapshot;
				Plot2dViewContext viewContext = this.renderResult.ViewContext;
				Plot2dPickInfo result = null;
				// Same pattern as MarkArea, using a point pick at the first point.
				if (!snapshot.Read(snapshotPlot => result = snapshotPlot.Pick(viewContext, ctx, this.points[0], PickDistance)))
				{
					Logger.Debug("Picking in stale result");
				}

				InvokeCallbackWithErrorHandling("Pick", () => action(result));
			}

			private static void InvokeCallbackWithErrorHandling(string operation, Action action)
			{
				try
				{
					action();
				}
				catch (Exception ex)
				{
					string msg = operation + " failed.";
					Logger.Error(msg, ex);
				}
			}
		}
		#endregion

		#region KeyDown
		/// <summary>
		/// Handles one key event against the latest render result. The caller owns the handle and
		/// disposes it. Trellis paging is available only when the snapshot has more than one page.
		/// </summary>
		private class KeyDown
		{
			private readonly CanvasWebView<T> webView;
			private readonly DisposeHandle<RenderResult<T>> resultHandle;

			private readonly Scroller scroller;
			private bool altKey;
			private bool ctrlKey;
			private bool noModifiers;
			private bool shiftKey;

			public KeyDown(CanvasWebView<T> webView, DisposeHandle<RenderResult<T>> resultHandle)
			{
				this.webView = webView;
				this.resultHandle = resultHandle;
				int trellisPageCount = 1;
				int activePageIndex = 0;
				resultHandle.Value.Snapshot.Read(plot => 
				{
					trellisPageCount = plot.Trellis.PageCount;
					activePageIndex = plot.Trellis.ActivePageIndexRuntime;
				});
				this.scroller = trellisPageCount > 1 ? new Scroller(webView.Model.Trellis, trellisPageCount, activePageIndex) : null;
			}

			public void Handle(JsonBundle bundle)
			{
				this.ctrlKey = bundle.GetBool("ctrlKey");
				this.altKey = bundle.GetBool("altKey");
				this.shiftKey = bundle.GetBool("shiftKey");
				// Alt counts as a modifier, so Alt with an arrow key matches none of the branches
				// below and does nothing.
				this.noModifiers = !this.ctrlKey && !this.shiftKey && !this.altKey;

				var keyCode = (KeyboardKeys)bundle.GetInt("keyCode");
				switch (keyCode)
				{
						// Trellis paging
					case KeyboardKeys.PageDown:
						// Paging keys do nothing on a plot with a single page.
						if (this.scroller == null) break;
						this.scroller.Scroll(1);
						break;
					case KeyboardKeys.PageUp:
						if (this.scroller == null) break;
						this.scroller.Scroll(-1);
						break;
					case KeyboardKeys.End:
						if (this.scroller == null) break;
						this.scroller.ScrollToEnd();
						break;
					case KeyboardKeys.Home:
						if (this.scroller == null) break;
						this.scroller.ScrollToBeginning();
						break;

						// Highlight
					case KeyboardKeys.Right:
						this.HandleArrowKey(PickDirection.Right);
						break;
					case KeyboardKeys.Down:
						this.HandleArrowKey(PickDirection.Down);
						break;
					case KeyboardKeys.Left:
						this.HandleArrowKey(PickDirection.Left);
						break;
					case KeyboardKeys.Up:
						this.HandleArrowKey(PickDirection.Up);
						break;

						// Markings
					case KeyboardKeys.Space:
						this.HandleSpaceKey();
						break;

					case KeyboardKeys.F1:
						this.webView.OnKeyDown(keyCode, this.shiftKey, this.ctrlKey);
						break;

						// Skip all other keys
					default:
						break;
				}
			}

			/// <summary>
			/// Moves to the next element in that direction. No modifiers replaces the marking and
			/// highlights; Shift adds to the marking; Ctrl only highlights. Shift and Ctrl together
			/// both add and highlight.
			/// </summary>
			private void HandleArrowKey(PickDirection direction)
			{
				PickResult result = this.PickNext(direction);
				if (result == null)
				{
					return;
				}

				if (this.noModifiers)
				{
					this.KeyboardMark(result, DataSelectionOperation.Replace);
					this.webView.Model.HighlightObject(result, this.resultHandle.Value.Snapshot);
				}

				if (this.shiftKey)
				{
					this.KeyboardMark(result, DataSelectionOperation.Add);
				}

				if (this.ctrlKey)
				{
					this.webView.Model.HighlightObject(result, this.resultHandle.Value.Snapshot);
				}
			}

			/// <summary>
			/// Acts on the current element: no modifiers replaces the marking, Ctrl toggles it, and
			/// Shift alone does nothing.
			/// </summary>
			private void HandleSpaceKey()
			{
				PickResult result = this.PickNext(PickDirection.None);
				if (result == null)
				{
					return;
				}

				if (this.noModifiers)
				{
					this.KeyboardMark(result, DataSelectionOperation.Replace);
				}

				if (this.ctrlKey)
				{
					this.KeyboardMark(result, DataSelectionOperation.Toggle);
				}
			}

			private void KeyboardMark(PickResult pickResult, DataSelectionOperation operation)
			{
				this.webView.Model.MarkObject(pickResult, operation, this.resultHandle.Value.Snapshot);
			}

			/// <summary>
			/// Returns null when there is no next element, and the caller then does nothing.
			/// </summary>
			private PickResult PickNext(PickDirection direction)
			{
				RenderResult<T> renderResult = this.resultHandle.Value;
				Snapshot<T> snapshot = renderResult.Snapshot;
				Plot2dViewContext viewContext = renderResult.ViewContext;

				PickResult result = null;
				RenderContext.Consume(ctx => snapshot.Read(plot => result = plot.PickNext(viewContext, ctx, direction)));

				return result;
			}
		}

		/// <summary>
		/// Pages relative to the page recorded when the key event was handled. Every move that
		/// reaches the last page is routed through ScrollToEnd.
		/// </summary>
		private class Scroller
		{
			private readonly Trellis trellis;
			private readonly int pageCount;
			private readonly int activePageIndex;

			public Scroller(Trellis trellis, int pageCount, int activePageIndex)
			{
				this.trellis = trellis;
				this.pageCount = pageCount;
				this.activePageIndex = activePageIndex;
			}

			public void Scroll(int scrollDelta)
			{
				// The target is clamped to 0 to pageCount-1. With 3 pages, active page 1 and +5,
				// it clamps to 2, the last page, so ScrollToEnd runs; active 0 and -1 stays 0.
				int newPageIndex = Math.Max(this.activePageIndex + scrollDelta, 0);
				newPageIndex = Math.Min(newPageIndex, this.pageCount - 1);

				if (newPageIndex == this.pageCount - 1)
				{
					this.ScrollToEnd();
					return;
				}

				this.trellis.ActivePageIndex = newPageIndex;
			}

			public void ScrollToBeginning()
			{
				this.trellis.ActivePageIndex = 0;
			}

			public void ScrollToEnd()
			{
				// int.MaxValue is used for the last page instead of pageCount-1, as in the
				// scroll-wheel handler.
				int lastPageIndex = int.MaxValue;
				this.trellis.ActivePageIndex = lastPageIndex;
			}
		}
		#endregion
	}
}
