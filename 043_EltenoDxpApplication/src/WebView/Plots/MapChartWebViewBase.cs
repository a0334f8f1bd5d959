using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using log4net;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Labels;
using Elteno.Dxp.Application.Visuals.Maps;
using MapChart = Elteno.Dxp.Application.Visuals.Maps.MapChart;
using ImageLayer = Elteno.Dxp.Application.Visuals.Maps.ImageLayer;
using MapChartLayer = Elteno.Dxp.Application.Visuals.Maps.MapChartLayer;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView.Json;
using Elteno.Dxp.Data;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Framework.Threading;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.WebView.Plots
{
	/// <summary>
	/// Used for web rendering of Map Charts.
	/// </summary>
	internal abstract class MapChartWebViewBase : VisualContentWebView<MapChart>
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(MapChartWebViewBase));

		private const string ImageFrameKey = "ImageFrame";
		private const string ToolTipImage = "ToolTipImage";
		private const int ScrollbarWidth = 18;

		private readonly IJobSink<Pair<IndexSet, IndexSet>> highlightSink;
		private readonly object clientGenerationLock = new object();
		private readonly Disposables disposables = new Disposables();
		private readonly HighlightManager<Pair<IndexSet, IndexSet>> highlightManager = new HighlightManager<Pair<IndexSet, IndexSet>>();
		private readonly Dictionary<string, WebImagePlotDetail> nameToImage = new Dictionary<string, WebImagePlotDetail>();

		private long latestEditGeneration;
		private long clientGeneration = -1;
		private long currentEditGeneration;
		private long lastNonStreamingGeneration = -1;

		private int? hintRowIndex;
		private readonly RenderResultBuffer<MapChartRenderResult> renderResults;

		private ImageFactoryManager tooltipImageFactoryManager;

		/// <summary>
		/// Triggered when the webview is ready for picking and highlighting after plot issues are updated.
		/// </summary>
		public event EventHandler<EventArgs<VisualizationIssueCollection>> OnReadyForPickAndMark;

		/// <summary>
		/// Call super constructor
		/// </summary>
		/// <param name="plot">Plot this webview is used with.</param>
		protected MapChartWebViewBase(MapChart plot)
			: base(plot)
		{
			tooltipImageFactoryManager = new ImageFactoryManager();
			var self = this;
			ImageUrlGeneratorFactory = self.ImageUrlGeneratorFactory;
			highlightSink = JobSinkFactory.CreateDataSink(Model, Model.GetRenderTrigger(), CreateHighlightObject, () => { });
			EventManager.AddEventHandler(OnModelHighlightChanged, GetHighlightTrigger());

			var isJs = ApplicationThread.GetImpl();
			renderResults = new RenderResultBuffer<MapChartRenderResult>(isJs, 5, 5000);

			TemporaryWmsErrors = new ConcurrentDictionary<Guid, VisualizationIssueCollection>();
		}

		/// <summary>
		/// Gets the ImageFactoryManager for this webview.
		/// </summary>
		public ImageFactoryManager TooltipImageFactoryManager
		{
			get { return tooltipImageFactoryManager; }
		}

		/// <summary>
		/// Determines if this web MapChart is being viewed with a professional browser or the Web Player lite client.
		/// </summary>
		public bool WebPlayer { get; set; }

		/// <summary>
		/// Gets a dictionary keeping track of the WMS errors that are not yet bound to a currentsnapshot.
		/// </summary>
		internal ConcurrentDictionary<Guid, VisualizationIssueCollection> TemporaryWmsErrors { get; }

		/// <summary>
		/// Enable/disable the trellis scorllbar. Only intended to be used by Elteno.Web.
		/// </summary>
		public void SetTrellisScrollbarDisabled(bool trellisScrollbarDisabled)
		{
			disableTrellisScrollbar = trellisScrollbarDisabled;
		}

		/// <summary>
		/// Generate the trellis read data for the given snapshot and view context.
		/// </summary>
		/// <returns>True if panel data should be read.</returns>
		protected abstract bool GenerateReadTrellisCore(MapChart snapshot, Plot2dViewContext viewContext, long generation, JsonBundle data);

		/// <summary>
		/// Invoke a read of the current visualization.
		/// May throw an OperationCanceledException.
		/// </summary>
		/// <param name="method">the method to invoke.</param>
		/// <param name="args">the arguments to pass to that method, as a serialized JSON object.</param>
		/// <param name="doNotUse">The MapChart instance to read data from.</param>
		/// <param name="readContext">The context.</param>
		/// <returns>A descriptor of the read operation. May be null.</returns>
		protected override IReadResult InvokeReadImpl(string method, string args, MapChart doNotUse, ReadContext readContext)
		{
			var argsBundle = JsonBundle.Deserialize(args);
			var generation = argsBundle.GetLong("generation");

			if ("ReadTrellisData".Equals(method, StringComparison.OrdinalIgnoreCase))
			{
				if (!TryCloneSnapshot(out var snapshot))
					return null;
				using (snapshot)
				{
					MapChartRenderResult renderResult;
					bool hasHadNonStreamingUpdate;
					long clientGen;
					long editGeneration;
					lock (clientGenerationLock)
					{
						// A later non-streaming update marks this read as outdated, so the client
						// is told the data is still streaming and waits for the final update.
						hasHadNonStreamingUpdate = lastNonStreamingGeneration > generation;
						clientGen = clientGeneration;
						editGeneration = currentEditGeneration;
						// The render result is created under the lock so its client and edit
						// generations match the values sent back in the bundle.
						renderResult = new MapChartRenderResult(snapshot, clientGen, editGeneration);
					}

					using (var handle = DisposeHandle.Create(renderResult))
					{
						// The result is added to the buffer before reading, so later calls that
						// name this generation can find it while the read is still running.
						renderResults.Add(handle);
						var progress = "{0} Read: {1}".Printf(GetType().Name, method);
						var context = new ReadContext { CancelOnNotValidInLive = IsStatic == false };

						JsonBundle bundle = null;
						SnapshotReadWithProgress(progress, context, snapshot, mapChart =>
						{
							bundle = ReadTrellisData(renderResult, mapChart);
							bundle["generation"] = clientGen;
							bundle["editGeneration"] = editGeneration;
							bundle["isStreaming"] = !hasHadNonStreamingUpdate;
						}, isStreaming =>
						{
							ScheduleUpdate(isStreaming);
							// When a live document changes in a non-streaming way during the read,
							// the bundle is dropped and a fresh update has been scheduled, so
							// stale layout is never sent to an interactive client.
							if (!isStreaming && IsStatic == false)
								bundle = null;
						});

						return bundle?.AsReadResult();
					}
				}
			}

			// The handle pins the render result of the generation the client asked for, which may
			// be older than the current generation.
			using (var handle = GetRenderResult(generation)) // Bind to a specific generation which may be different from the current generation.
			{
				var validViewContext = handle?.Value.ViewContext;
				if (method == "RenderComplete")
				{
					if (handle != null && validViewContext != null)
					{
						var readyForPickAndMark = argsBundle.GetBool("interactionReady");
						handle.Value.ReadyForPickAndMark = readyForPickAndMark;

						var snapshotGeneration = handle.Value.Snapshot.Generation;
						SnapshotReadWithProgress("RenderComplete", readContext, handle.Value.Snapshot, mapChart =>
						{
							PerformanceLogger?.Log("VisualizationRendered", argsBundle.GetDateTime("timeStamp"), mapChart.DocumentNodeId.ToString(), snapshotGeneration, mapChart.GetType().Name);
							var wmsLayers = mapChart.Layers.OfType<WmsLayer>().ToList();
							wmsLayers.ForEach(x =>
							{
								if (x.Enabled)
								{
									lock (validViewContext.SyncRoot)
									{
										if (TemporaryWmsErrors.TryGetValue(x.DocumentNodeId, out var temporaryWmsErrors))
										{
											validViewContext.PlotIssues.CopyReportsFrom(temporaryWmsErrors);
										}
									}
								}
							});

							// Errors for WMS layers that are no longer enabled in this snapshot
							// are dropped, so they are not copied into later view contexts.
							foreach (var temporaryWmsError in TemporaryWmsErrors)
							{
								if (!mapChart.Layers.OfType<WmsLayer>().ToList().Exists(x => x.Enabled && x.DocumentNodeId.Equals(temporaryWmsError.Key)))
								{
									TemporaryWmsErrors.TryRemove(temporaryWmsError.Key, out var unused);
								}
							}

							ReportPlotIssues(validViewContext);
						}, isStreaming => { });
					}
				}
				if (method == "GetHighlight")
				{
					if (handle != null && validViewContext != null)
					{
						JsonBundle result = null;
						SnapshotReadWithProgress("GetHighlight", readContext, handle.Value.Snapshot, mapChart =>
						{
							var highlightObject = mapChart.GetHighlightSelections();
							// A highlight is only rendered when either index set has entries; null
							// sets count as empty.
							if ((highlightObject?.First?.Count ?? highlightObject?.Second?.Count ?? 0) > 0)
							{
								var panels = new List<JsonBundle>();
								var anyHighlight = false;
								foreach (var panel in validViewContext.PlotLayout.Panels)
								{
									using (var highlightImage = RenderPanelHighlight(mapChart, validViewContext, panel, highlightObject))
									{
										// A panel with nothing highlighted returns a null image
										// and is still listed, with hasImage set to false.
										anyHighlight |= highlightImage != null;
										var bundle = new JsonBundle
										{
											["panelIndex"] = CreatePanelIndex(panel.TrellisLeafNodes),
											["hasImage"] = highlightImage != null
										};
										panels.Add(bundle);
										if (highlightImage != null)
										{
											using (var stream = highlightImage.UnsafeGetPngBytesAsStream())
											{
												bundle["base64"] = Convert.ToBase64String(stream.ToArray());
											}
										}
									}
								}
								result = new JsonBundle { ["panels"] = panels, ["hasHighlight"] = anyHighlight };
							}
						}, isStreaming => { });
						return result?.AsReadResult();
					}
				}
				if (method == "GetTooltip")
				{
					if (handle != null && validViewContext != null)
					{
						// Client coordinates come as doubles and are rounded to the nearest pixel,
						// for example 10.6 becomes 11.
						var point = new Point((int)Math.Round(argsBundle.GetDouble("x", 0)), (int)Math.Round(argsBundle.GetDouble("y", 0)));
						ImageResult result = null;
						SnapshotReadWithProgress("GetTooltip", readContext, handle.Value.Snapshot, mapChart =>
						{
							if (mapChart.GetInteractiveVisualization() == null)
							{
								return;
							}

							var panel = validViewContext.PlotLayout.PanelFromPoint(point);
							if (panel == null)
							{
								// Outside any panel, a trellis or axis label under the point may
								// still provide a tooltip; it carries no highlight image.
								var label = validViewContext.PlotLayout.LabelFromPoint(point);
								if (label == null)
								{
									return;
								}

								var labelText = WebView<MapChart>.EncodeTooltip(label.Label);
								var detailsBundle = CreateDetailsBundle(generation, label.Id, labelText, true, String.Empty);
								result = new ImageResult(null, generation, detailsBundle);
							}
							else
							{
								RenderContext.Consume(ctx =>
								{
									var plot2DPickInfo = Pick(validViewContext, ctx, point, 1f, mapChart);
									if (plot2DPickInfo == null)
									{
										return;
									}

									var identifier = plot2DPickInfo.HasIPlotDetails
										? plot2DPickInfo.IPlotDetails.Id
										: String.Empty;
									var tooltip = GenerateTooltip(generation, plot2DPickInfo);

									SfBitmap highlightMask = null;
									var highlightObject = mapChart.GetHighlightIndexSets(plot2DPickInfo);
									// A highlight mask is only rendered when the picked item
									// affects at least one index set.
									if (highlightObject.First.Count > 0 || highlightObject.Second.Count > 0)
									{
										highlightMask = RenderPanelHighlight(mapChart, validViewContext, panel, highlightObject);
									}

									using (highlightMask)
									{
										var detailsBundle = CreateDetailsBundle(generation, identifier, tooltip, highlightMask != null, CreatePanelIndex(panel.TrellisLeafNodes));
										result = new ImageResult(highlightMask, generation, detailsBundle);
									}
								});
							}
						}, isStreaming => { });
						// The hover location is also applied as a highlight on the live document,
						// after the tooltip has been built.
						OnHighlight(handle.Value, point);
						return result;
					}
				}
			}

			// Methods not handled here fall through to the base view.
			return base.InvokeReadImpl(method, args, doNotUse, readContext);
		}

		/// <summary>
		/// Creates a trellis read result data bundle containing details required by the generic web plot clients.
		/// </summary>
		/// <param name="generation">The rendering generation.</param>
		/// <param name="identifier">The identifier from the plot detail entry.</param>
		/// <param name="tooltip">The tooltip for the plot detail entry.</param>
		/// <param name="hasHighlight">True if the plot detail entry has highlight image data.</param>
		/// <param name="panelIndex">The panel's "TrellisLeafNodes" index.</param>
		internal static JsonBundle CreateDetailsBundle(long generation, string identifier, string tooltip, bool hasHighlight, string panelIndex)
		{
			return new JsonBundle()
				.Add("generation", generation)
				.Add("markerId", identifier)
				.Add("tooltip", tooltip)
				.Add("hasHighlight", hasHighlight)
				.Add("panelIndex", panelIndex);
		}

		/// <summary>
		/// Gets the current render/exchange generation that should be used by the current web player client when reading rendering info.
		/// </summary>
		internal long GetCurrentViewContextGeneration()
		{
			lock (clientGenerationLock)
			{
				// The lock keeps this read ordered with the generation and edit generation changes
				// made under the same lock.
				return Interlocked.Read(ref clientGeneration);
			}
		}

		/// <summary>
		/// Pick next data point on the canvas to to highlight it.
		/// </summary>
		/// <param name="direction">The direction to highlight.</param>
		/// <param name="shift">If shift key was pressed.</param>
		/// <param name="control">If control key was pressed.</param>
		internal void PickNext(PickDirection direction, bool shift, bool control)
		{
			Plot2dViewContext viewContext;
			PickResult result = null;
			var generation = Interlocked.Read(ref clientGeneration);
			using (var renderResult = GetLatestRenderResult(generation, out var readyForPickAndMark))
			{
				viewContext = renderResult?.Value.ViewContext;
				// Keyboard picking only runs once the client has reported that the latest render
				// of this generation is ready for interaction.
				if (viewContext == null || !readyForPickAndMark)
					return;

				RenderContext.Consume(ctx =>
				{
					renderResult.Value.Snapshot.Read(plot =>
					{
						result = plot.PickNext(viewContext, ctx, direction);
					});
				});

				if (result != null)
				{
					// Shift adds to the marking, control only highlights, and no modifier replaces
					// the marking and highlights the object.
					if (shift)
						MarkPlotObject(result, DataSelectionOperation.Add);
					else if (control)
						HighlightPlotObject(result);
					else
					{
						MarkPlotObject(result, DataSelectionOperation.Replace);
						HighlightPlotObject(result);
					}

					// The pick row is kept so the next layout starts keyboard navigation from the
					// same row.
					hintRowIndex = viewContext.Items.VisualViewContextPickItems.CurrentRowIndex;
				}
			}
		}

		/// <summary>
		/// Create a panel index from its trellis leaf node indices.
		/// </summary>
		/// <param name="trellisLeafNodes">The leaf node indices (as in the trellis plot's "TrellisLeafNodes" property).</param>
		protected static string CreatePanelIndex(int[] trellisLeafNodes)
		{
			// The index is made of the first two leaf node indices, for example leaf nodes {2, 3}
			// give "2-3"; TryFindPanel parses the same format.
			return String.Format(CultureInfo.InvariantCulture, "{0}-{1}", trellisLeafNodes[0], trellisLeafNodes[1]);
		}

		/// <summary>
		/// Find the panel for a given panel index.
		/// </summary>
		/// <param name="panels">The panels to search.</param>
		/// <param name="panelIndex">The panel index.</param>
		/// <param name="panel">The desired panel.</param>
		protected static bool TryFindPanel(IEnumerable<Plot2dPanel> panels, string panelIndex, out Plot2dPanel panel)
		{
			// The index must contain a '-'; a string without one leaves a single part and fails
			// when the second part is read.
			var indices = panelIndex.Split('-');
			if (!int.TryParse(indices[0], out var leafNode0))
			{
				panel = null;
				return false;
			}

			if (!int.TryParse(indices[1], out var leafNode1))
			{
				panel = null;
				return false;
			}

			panel = panels.FirstOrDefault(x => x.TrellisLeafNodes[0].Equals(leafNode0) && x.TrellisLeafNodes[1].Equals(leafNode1));
			return panel != null;
		}

		/// <summary>
		/// Report all plot issues if event is subscribed.
		/// </summary>
		/// <param name="viewContext">View context with plot issues.</param>
		protected void ReportPlotIssues(VisualViewContext viewContext)
		{
			var plotIssues = viewContext.PlotIssues;
			// The event is raised on the application thread and skipped once the view has been
			// disposed.
			ApplicationThread.InvokeAsynchronously(new ApplicationInvocation(() =>
			{
				if (Disposed)
					return;

				OnReadyForPickAndMark?.Invoke(this, new EventArgs<VisualizationIssueCollection>(plotIssues));
			}));
		}

		private static Pair<IndexSet, IndexSet> CreateHighlightObject(MapChart snapshotNode)
		{
			return snapshotNode.GetHighlightSelections();
		}

		/// <summary>
		/// Dispose method
		/// </summary>
		/// <param name="disposing">Dispose normally</param>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				disposables.Dispose();
				renderResults.Dispose();

				if (tooltipImageFactoryManager != null)
				{
					tooltipImageFactoryManager.Dispose();
					tooltipImageFactoryManager = null;
				}
				highlightSink.Dispose();
			}
		}

		/// <summary>
		/// Generate update script for markings.
		/// </summary>
		protected virtual string GenerateHighlightUpdateScriptCore(MapChart snapshot, Plot2dViewContext viewContext, long generation,
			int highlightGeneration, bool hasHighlight)
		{
			return null;
		}

		/// <summary>
		/// Generate the built in viewcontent part of the view context
		/// </summary>
		protected virtual void GenerateViewContextCore(MapChart snapshot, Plot2dViewContext viewContext)
		{
		}

		/// <summary>
		/// Get the highlight object. Requested highlight generation used in rare cases where a highlight object from an older render should be returned
		/// </summary>
		protected Pair<IndexSet, IndexSet> GetHighlightObject(int requestedHighlightGeneration)
		{
			highlightManager.TryGetHighlight(requestedHighlightGeneration, out var highlightResult);
			return highlightResult;
		}

		/// <summary>
		/// Gets the highlight trigger for this content type.
		/// </summary>
		/// <returns>A trigger.</returns>
		protected virtual Trigger GetHighlightTriggerCore()
		{
			return Model.Data.HighlightTrigger;
		}

		/// <summary>
		/// Checks if a command is on an outdated generation and should be ignored.
		/// If this method returns true the command should be ignored.
		/// </summary>
		/// <param name="generation">generation the request for <see cref="GetImageDataCore"/> came from</param>
		/// <returns>an indication if the command generation is outdated or not</returns>
		protected bool CheckCancelGeneration(long generation)
		{
			lock (clientGenerationLock)
			{
				// Only requests older than the last non-streaming update are cancelled; streaming
				// updates never outdate a request.
				return generation < lastNonStreamingGeneration;
			}
		}

		/// <summary>
		/// Gets the image data for the frame image or for a tooltip image.
		/// </summary>
		/// <param name="doNotUse">The MapChart instance.</param>
		/// <param name="key">The image key.</param>
		/// <returns>The image data, or null if not available.</returns>
		protected override ImageData GetImageDataCore(MapChart doNotUse, string key)
		{
			var keyParts = key.Split(',');
			// Frame keys look like "ImageFrame,<generation>", as built in ReadTrellisData.
			if (ImageFrameKey.EqualsOrdinal(keyParts[0]))
			{
				if (!long.TryParse(keyParts[1], out var frameGeneration))
					return null;

				using (var renderResult = GetRenderResult(frameGeneration))
				{
					var viewContext = renderResult?.Value.ViewContext;
					if (viewContext == null)
						return null;

					var bounds = Rectangle.Truncate(viewContext.PlotLayout.Bounds);
					// An empty or inverted layout yields no image rather than a zero-sized bitmap.
					if (bounds.Width <= 0 || bounds.Height <= 0)
						return null;

					ImageData result = null;
					var streaming = true;
					var validInLive = true;
					renderResult.Value.Snapshot.Read(currentSnapshot =>
					{
						// A frame image is only produced when trellising or when plot messages
						// exist; otherwise no frame image is returned.
						if (!currentSnapshot.Trellis.IsTrellising && viewContext.PlotLayout.PlotMessages.Count == 0)
							return;

						Action<RenderContext> renderFrame = ctx =>
						{
							ctx.Graphics.Clear(Color.Transparent);
							currentSnapshot.RenderFrame(viewContext, ctx);
						};
						var renderManager = currentSnapshot.Context.GetService<RenderManager>();
						result = ImageData.Create(renderManager.RenderPngStream(bounds.Width, bounds.Height, ContainerBox, renderFrame), false);
					}, isStreaming =>
					{
						streaming = isStreaming;
						validInLive = false;
					});

					// If the document changed while rendering, a new update is scheduled; the
					// image is still returned.
					if (!validInLive)
						ScheduleUpdate(streaming);

					return result;
				}
			}

			if (!String.IsNullOrEmpty(key) && key.ContainsOrdinal(ToolTipImage))
			{
				// Tooltip keys end with the generation followed by ')', as built in
				// GenerateTooltip; images from any other generation are refused.
				if (!long.TryParse(keyParts.Last().ReplaceOrdinal(")", String.Empty), out var tooltipGeneration) || !ValidGeneration(tooltipGeneration))
					return null;

				if (nameToImage.TryGetValue(key, out var webImagePlotDetail))
				{
					using (var image = webImagePlotDetail.GenerateImage())
					{
						if (image != null)
							return ImageData.Create(image, false);
					}
				}

				return null;
			}

			return base.GetImageDataCore(doNotUse, key);
		}

		/// <summary>
		/// Initializes the MapChart with values from the current plot.
		/// </summary>
		/// <param name="scriptBuilder">The builder that the script should be appended to.</param>
		/// <param name="snapshotNode">The snapshot to take properties from.</param>
		protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, MapChart snapshotNode)
		{
			base.GetInitializationScriptCore(scriptBuilder, snapshotNode);

			scriptBuilder.AppendFormat("Elteno.Visuals.TrellisVisualization.initialize('{0}');", Id);
			if (IsStatic)
			{
				long clientGen, editGeneration;
				lock (clientGenerationLock)
				{
					// A static view produces its first update script at once with a new client
					// generation and the latest edit generation.
					clientGen = Interlocked.Increment(ref clientGeneration);
					editGeneration = currentEditGeneration = latestEditGeneration;
				}
				var updateScript = CreateUpdateScript(clientGen, editGeneration, false);
				scriptBuilder.Append(updateScript);
			}
		}

		/// <summary>
		/// The current edit generation.
		/// </summary>
		protected void TrySetEditGeneration(JsonBundle arguments)
		{
			if (arguments.TryGet("editGeneration", out long editGeneration))
			{
				SetEditGeneration(editGeneration);
			}
		}

		/// <summary>
		/// Sets the latest edit generation.
		/// </summary>
		protected void SetEditGeneration(long editGeneration)
		{
			lock (clientGenerationLock)
			{
				latestEditGeneration = editGeneration;
			}
		}

		/// <summary>
		/// Set a flag that signals that the one or more properties or collections has been
		/// modified. The flag should then be checked by all code that operate on that flag to determine
		/// if the current visualization is edited not edited.
		/// </summary>
		/// <param name="action">Action to perform in transaction before OnUpdateRequired is called.</param>
		protected void ModifyAndEnsureUpdate(Executor action)
		{
			ModifyAndEnsureUpdateImpl(() => Model.Transactions.ExecuteTransaction(action));
		}

		/// <summary>
		/// Set a flag that signals that the one or more properties or collections has been
		/// modified and call OnUpdateRequired to update if it is not called in the code.
		/// the flag should then be checked by all code that operate on that flag to determine
		/// if the current visualization is edited not edited.
		/// </summary>
		protected void ModifyAndEnsureUpdateImpl(Action action)
		{
			// The flag is reset before the action so only an OnUpdateRequired triggered by this
			// action is detected; otherwise an update is forced afterwards.
			onUpdateRequiredCalled = false;
			action();
			if (!onUpdateRequiredCalled)
			{
				OnUpdateRequired(false);
			}
		}

		/// <summary>
		/// Modify a web visualization. This method is invoked via JSON from the web content.
		/// May throw an OperationCanceledException.
		/// </summary>
		/// <param name="method">the method to invoke. This method for specific visualizations should be interpreted as an order to include in an undo queue organized by generation.</param>
		/// <param name="args">the arguments to pass to that method, as a serialized JSON object. This argument object should be parsed for a "generation" integer.</param>
		protected override void InvokeModifyImpl(string method, string args)
		{
			var objArgs = JsonBundle.Deserialize(args);
			// The base view handles the method first; the cases below run after it.
			base.InvokeModifyImpl(method, args);
			switch (method)
			{
				case "freeze":
				{
					var generation = objArgs.GetLong("generation");
					// Freezing keeps the render result of this generation in the buffer.
					renderResults.FreezeItem(i => i.Generation == generation);
					break;
				}
				case "SetTrellisPage":
					{
						TrySetEditGeneration(objArgs);
						var pageIndex = objArgs.GetInt("pageIndex");
						ModifyAndEnsureUpdate(() =>
						{
							Model.Trellis.ActivePageIndex = pageIndex;
						});

						break;
					}

				case "ClearHighlight":
					ClearHighlight();
					break;

				case "Update":
					// The client reports whether it is the professional browser; any other client
					// is treated as the Web Player.
					WebPlayer = !objArgs.GetBool("isProfessional");

					// need to schedule update because the client may need to content area in case it has changed
					ScheduleUpdate();
					break;

				case "MarkReplace":
				case "MarkToggle":
				case "MarkZoom":
					{
						var generation = objArgs.GetLong("generation");
						TrySetEditGeneration(objArgs);
						ModifyAndEnsureUpdateImpl(() =>
						{
							using (var renderResult = GetRenderResult(generation))
							{
								var viewContext = renderResult?.Value.ViewContext;
								if (viewContext == null)
									return;

								switch (method)
								{
									case "MarkReplace":
									case "MarkToggle":
										{
											var markMode = method == "MarkReplace" ? DataSelectionOperation.Replace : DataSelectionOperation.Toggle;
											bool alternativeMarkMode = objArgs.GetBool("AltMode"), alongAxisMarking = objArgs.GetBool("AlongAxisMarking");

											// Points arrive either as one flat list of point
											// objects or as a list of polygons; the polygon form
											// goes to the complex marking path.
											var points = objArgs.GetBundles("Points")?.Select(b => b.ToPointF()).ToArray();
											if (points != null)
											{
												OnMark(renderResult.Value.Snapshot, viewContext, points, markMode, alongAxisMarking, alternativeMarkMode);
											}
											else
											{
												var arrays = objArgs.GetObjects("Points");
												if (arrays != null)
												{
													var arrayPoints = new List<PointF[]>();
													foreach (var points1 in arrays)
													{
														// Each polygon is put back into the arguments and
														// deserialized separately so the same Marking type
														// can read it.
														objArgs["Points"] = points1;
														var marking = JsonSerializer.Deserialize<Marking>(objArgs.ToJson());
														arrayPoints.Add(marking.Points.Select(p => new PointF(p.x, p.y)).ToArray());
													}

													OnMarkComplexRadius(renderResult.Value.Snapshot, viewContext, arrayPoints.ToArray(), markMode, alongAxisMarking, alternativeMarkMode);
												}
											}

											break;
										}
									case "MarkZoom":
										{
											OnMarkZoom(viewContext, args);
											break;
										}
								}
							}
						});
						break;
					}
			}
		}

		private void ModifyHighlight([InstantHandle] Action modifier)
		{
			// The previous value is restored rather than cleared so nested calls keep the flag set
			// until the outermost call ends.
			var previous = isModifyingHighlight;
			isModifyingHighlight = true;
			try
			{
				modifier();
			}
			finally
			{
				isModifyingHighlight = previous;
			}
		}

		/// <summary>
		/// On highlight
		/// </summary>
		/// <param name="renderResult">MapChart render result</param>
		/// <param name="highlightLocation">highlight location</param>
		protected void OnHighlight(MapChartRenderResult renderResult, Point highlightLocation)
		{
			Plot2dPickInfo pickInfo = null;
			renderResult.Snapshot.Read(snapshotMapChart =>
			{
				RenderContext.Consume(ctx =>
				{
					pickInfo = Pick(renderResult.ViewContext, ctx, highlightLocation, 1f, snapshotMapChart);
				});
			});
			var generation = renderResult.Generation;
			ApplicationThread.InvokeAsynchronously(new ApplicationInvocation(() =>
			{
				// The live change is applied on the application thread, and only while the render
				// result for that generation is still buffered.
				using (var latestRenderResult = renderResults.TryGetResult(r => r.Generation == generation, false))
				{
					if (latestRenderResult != null)
					{
						var snapshot = latestRenderResult.Value.Snapshot;
						ComputeOnSnapshotApplyOnLive(snapshot, mapChart => { }, (interactiveLayer, interactiveLayerSnapshot) =>
						{
							if (interactiveLayer != null)
							{
								ModifyHighlight(() =>
								{
									if (pickInfo != null)
									{
										interactiveLayer.HighlightObject(pickInfo, interactiveLayerSnapshot);
									}
									else
									{
										// Hovering over nothing clears the highlight of the
										// interactive layer's data table.
										var dataTable = interactiveLayer.Data.DataTableReference;
										if (dataTable != null)
										{
											interactiveLayer.Data.Highlighting.ClearHighlight(dataTable);
										}
									}
								});
							}
						});
					}
				}
			}));
		}

		/// <summary>
		/// On resize requested.
		/// </summary>
		protected override void OnResize()
		{
			base.OnResize();
			Update();
		}

		/// <summary>
		/// A new snapshot has been seen.
		/// </summary>
		protected override void OnSnapshotExchanged()
		{
			base.OnSnapshotExchanged();

			lock (clientGenerationLock)
			{
				// Every snapshot exchange starts a new client generation and adopts the latest
				// edit generation the client reported.
				Interlocked.Increment(ref clientGeneration);
				currentEditGeneration = latestEditGeneration;
			}
		}

		/// <summary>
		/// Generate the tooltip (roll over text) for the MapChart.
		/// </summary>
		/// <param name="generation">Current generation id. Used to keep track of newly generated images tooltips.</param>
		/// <param name="pickInfo">MapChart rollover item information.</param>
		/// <returns>HTML text to show in the MapChart tooltip</returns>
		protected string GenerateTooltip(long generation, Plot2dPickInfo pickInfo)
		{
			var builder = new StringBuilder();
			if (pickInfo != null && pickInfo.HasIPlotDetails)
			{
				var details = pickInfo.IPlotDetails;
				if (details.Details.Count > 0)
				{
					foreach (var detail in details.Details)
					{
						var formattedTooltip = detail.FormatForDisplay();
						if (detail is WebImagePlotDetail)
						{
							var webImagePlotDetail = (WebImagePlotDetail)detail;
							var src = Localization.FormatInvariant("{0}({1},{2})", ToolTipImage, webImagePlotDetail.Id, generation);
							// The image is remembered under its source key so a later image
							// request for the same key can render it.
							nameToImage[src] = webImagePlotDetail;
							var url = ImageUrlGenerator(src);

							if (!String.IsNullOrEmpty(formattedTooltip))
							{
								builder.AppendFormat("{0}<br/>", EncodeTooltip(formattedTooltip));
							}

							builder.AppendFormat("<img src=\"{0}\" alt=\"Rendering image...\"/><br/>", url);
						}
						else
						{
							builder.AppendFormat("{0}<br/>", EncodeTooltip(formattedTooltip));
						}
					}
				}
			}

			return builder.ToString();
		}

		/// <summary>
		/// Triggered when the update behavior has changed or when large changes have been made to the visualization.
		/// </summary>
		/// <param name="isStreaming">True when the result has not reached its final stage yet.</param>
		protected override void OnUpdateRequired(bool isStreaming)
		{
			// Set before the early return, so ModifyAndEnsureUpdateImpl does not call this again
			// when the view is hidden or detached.
			onUpdateRequiredCalled = true;
			// we can't schedule the rendering for before the control is visible
			if (Size.Width <= 0 || Size.Height <= 0 || !Model.IsAttached)
			{
				return;
			}

			// we operate on the "virtual package", the snapshot nodes
			ExchangeSnapshot();
			long clientGen, editGeneration;
			lock (clientGenerationLock)
			{
				clientGen = clientGeneration;
				editGeneration = currentEditGeneration;
				if (isStreaming == false)
				{
					// Recording a non-streaming generation makes reads and commands from older
					// generations outdated.
					lastNonStreamingGeneration = clientGen;
				}
			}

			var updateScript = CreateUpdateScript(clientGen, editGeneration, isStreaming);
			UpdateWithoutExchangingSnapshot(updateScript);
		}

		/// <summary>
		/// Check if the requested generation is valid.
		/// </summary>
		/// <param name="requestedGeneration"></param>
		/// <returns></returns>
		protected bool ValidGeneration(long requestedGeneration)
		{
			return requestedGeneration == Interlocked.Read(ref clientGeneration);
		}

		/// <summary>
		/// Tries to get a render result for an old render generation which could still be used for pick and mark.
		/// </summary>
		protected DisposeHandle<MapChartRenderResult> GetLatestRenderResult(long requestedGeneration, out bool readyForPickAndMark)
		{
			readyForPickAndMark = false;
			using (var result = renderResults.TryGetLatestDoNotUse())
			{
				// Only the newest buffered result is accepted; an older matching generation is not
				// searched for.
				if (result == null || result.Value.Generation != requestedGeneration || result.Value.ViewContext == null)
				{
					return null;
				}

				readyForPickAndMark = result.Value.ReadyForPickAndMark;
				return result.Clone();
			}
		}

		/// <summary>
		/// Tries to get a render result for rendered plotarea.
		/// </summary>
		protected DisposeHandle<MapChartRenderResult> GetLatestRenderedResult()
		{
			return renderResults.TryGetResult(r => r.ReadyForPickAndMark, true);
		}

		/// <summary>
		/// Get the render result for the requested generation.
		/// </summary>
		internal DisposeHandle<MapChartRenderResult> GetRenderResult(long requestedGeneration)
		{
			using (var result = renderResults.TryGetResult(r => r.Generation == requestedGeneration, false))
			{
				if (result == null || result.Value.ViewContext == null)
				{
					return null;
				}

				return result.Clone();
			}
		}

		private static Plot2dPickInfo Pick(Plot2dViewContext viewContext, RenderContext ctx, PointF point, float pickDistance, MapChart snapshot)
		{
			return snapshot.Pick(viewContext, ctx, point, pickDistance, true);
		}

		private DisposeHandle<MapChartRenderResult> TryGetCurrentRenderResult(long generation)
		{
			using (var result = renderResults.TryGetLatestDoNotUse())
			{
				if (result != null && result.Value.Generation == generation)
				{
					return result.Clone();
				}
			}

			return null;
		}

		/// <summary>
		/// Holds the snapshot and the view context of one rendering generation.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class MapChartRenderResult : RenderResultBase<MapChart>
		{
			public MapChartRenderResult(Snapshot<MapChart> snapshot, long generation, long editGeneration)
				: base(snapshot, 0)
			{
				this.Generation = generation;
				this.EditGeneration = editGeneration;
			}

			public long Generation { get; }
			public long EditGeneration { get; }
			public bool ReadyForPickAndMark { get; set; }
			public Plot2dViewContext ViewContext { get; set; }
			public string HighlightScript { get; set; }

			public override void Dispose(bool disposing)
			{
				if (disposing)
				{
					ViewContext.DisposeIfNotNull();
					this.ViewContext = null;
				}

				base.Dispose(disposing);
			}
		}

		private bool ShowTrellisScollbar(MapChart model)
		{
			// The scrollbar is only shown in an interactive view with more than one trellis page
			// that has not been disabled.
			return IsStatic == false && disableTrellisScrollbar == false && model.Trellis.PageCount > 1;
		}

		private bool onUpdateRequiredCalled;
		private bool isModifyingHighlight;
		private bool disableTrellisScrollbar;

		private void ClearHighlight()
		{
			var interactiveVisualization = Model.GetInteractiveVisualization();
			if (interactiveVisualization != null)
			{
				var dataTable = interactiveVisualization.Data.DataTableReference;
				if (dataTable == null)
					return;

				interactiveVisualization.Data.Highlighting.ClearHighlight(dataTable);
			}
		}

		private Trigger GetHighlightTrigger()
		{
			return GetHighlightTriggerCore();
		}

		private void HandleHighlightResult(ResultContainer<Pair<IndexSet, IndexSet>> container)
		{
			// Cancelled results are disposed at once; a result may also be cancelled before it
			// runs on the application thread.
			if (container.IsCanceled)
			{
				container.Dispose();
				return;
			}

			container.InvokeAsynchronouslyOnApplicationThread(disposables, () =>
			{
				using (container)
				{
					if (container.IsCanceled)
						return;

					long generation;
					lock (clientGenerationLock)
					{
						generation = Interlocked.Read(ref clientGeneration);
					}

					using (var renderResult = TryGetCurrentRenderResult(generation))
					{
						var renderResultValue = renderResult?.Value;
						var viewContext = renderResultValue?.ViewContext;
						// Highlight scripts are only produced for the current generation once its
						// layout has panels.
						if (viewContext?.PlotLayout == null || !viewContext.PlotLayout.Panels.Any())
							return;

						var highlightObject = container.Result;
						// Each stored highlight gets a generation that the client can ask for
						// later through GetHighlightObject.
						var highlightGeneration = highlightManager.SetHighlight(highlightObject);
						string script = null;
						renderResultValue.Snapshot.Read(mapChart =>
						{
							script = GenerateHighlightUpdateScriptCore(mapChart, viewContext, renderResultValue.Generation, highlightGeneration,
								!highlightObject?.First?.IsEmpty ?? false);
						});
						UpdateWithoutExchangingSnapshot(script);
					}
				}
			});
		}

		private void HighlightPlotObject(PickResult result)
		{
			((ILayeredVisualization)Model).HighlightObject(result);
		}

		private void MarkPlotObject(PickResult markable, DataSelectionOperation operation)
		{
			((ILayeredVisualization)Model).MarkObject(markable, operation);
		}

		private void OnMark(
			Snapshot<MapChart> snapshot,
			Plot2dViewContext viewContext,
			PointF[] points,
			DataSelectionOperation markMode,
			bool alongAxisMarking, bool alternativeMarkMode
		)
		{
			var singleClick = false;
			// Fewer than two points, or a rectangle whose first two corners coincide, counts as a
			// click rather than an area mark.
			if (points.Length < 2)
			{
				singleClick = true;
			}
			else if (points.Length == 4)
			{
				singleClick = points[0].X == points[1].X && points[0].Y == points[1].Y;
			}

			RenderContext.Consume(ctx =>
			{
				var location = points[0];
				// The click location activates the chart before any pick or mark is done.
				snapshot.Read(mapChart => mapChart.Activate(viewContext, ctx, location));
				if (singleClick)
				{
					Plot2dPickInfo result = null;
					// Picking uses a tolerance of 5, wider than the 1 used for tooltips, to make
					// clicking easier.
					ComputeOnSnapshotApplyOnLive(snapshot, mapChart => result = mapChart.Pick(viewContext, ctx, location, 5, true),
						(interactiveLayer, interactiveLayerSnapshot) =>
						{
							if (result == null)
								return;

							if (result.HasPlot2dButton)
							{
								result.Plot2dButton.PerformClick();
							}
							else if (result.HasPickedMarkerLabel)
							{
								if (result.PickedMarkerLabel.MarkerLabel is ScatterMarkerLabelLink markerLabel)
								{
									var link = markerLabel.Link;
									// Only non-empty links that pass validation are opened; the
									// Web Player opens them in the browser, other clients on the
									// server.
									if (String.IsNullOrEmpty(link) == false && WebLink.Validate(link))
									{
										if (WebPlayer)
										{
											// The link is JavaScript-encoded before it is placed
											// inside the quoted script string.
											UpdateWithoutExchangingSnapshot(String.Format(CultureInfo.InvariantCulture, "window.open('{0}', null);", HttpUtility.JavaScriptStringEncode(link)));
											Update();
										}
										else
										{
											try
											{
												WebLink.Open(link);
											}
											catch (Win32Exception exception)
											{
												Logger.Warn(Localization.FormatInvariant("Failed to open link '{0}'", link), exception);
											}
										}
									}
								}
								else
								{
									interactiveLayer?.MarkObject(result, markMode, interactiveLayerSnapshot);
								}
							}
							else
							{
								interactiveLayer?.MarkObject(result, markMode, interactiveLayerSnapshot);
							}
						});
				}
				else
				{
					Plot2dMarkInfo result = null;

					ComputeOnSnapshotApplyOnLive(snapshot,
						mapChart => result = mapChart.MarkArea(viewContext, ctx, points, alternativeMarkMode, alongAxisMarking, true),
						(interactiveLayer, interactiveLayerSnapshot) => { interactiveLayer?.MarkObject(result, markMode, interactiveLayerSnapshot); });
				}
			});
		}

		private static void ComputeOnSnapshotApplyOnLive(Snapshot<MapChart> snapshot, Action<MapChart> compute, Action<LayerVisualization, Snapshot<LayerVisualization>> apply)
		{
			// Computation runs on the snapshot, while the change is applied to the attached live
			// layer with a snapshot of the interactive layer.
			Snapshot<LayerVisualization> layerSnapshot = null;
			DocumentNodeHandle<LayerVisualization> handle = null;

			snapshot.Read(mapChart =>
			{
				compute(mapChart);
				if (mapChart.InteractiveLayerVisualization != null)
				{
					handle = new DocumentNodeHandle<LayerVisualization>(mapChart.InteractiveLayerVisualization);
					layerSnapshot = Snapshot<LayerVisualization>.CreateFromSnapshotNode(mapChart.InteractiveLayerVisualization);
				}
			});

			using (layerSnapshot)
			{
				// The live node is null when the chart has no interactive layer or the layer is no
				// longer attached; apply callbacks must handle that.
				apply(handle?.AttachedLiveNode, layerSnapshot);
			}
		}

		private static void OnMarkComplexRadius(Snapshot<MapChart> snapshot, Plot2dViewContext viewContext, PointF[][] polygons, DataSelectionOperation markMode, bool alongAxisMarking, bool alternativeMarkMode)
		{
			RenderContext.Consume(ctx =>
			{
				Plot2dMarkInfo result = null;

				ComputeOnSnapshotApplyOnLive(snapshot,
					mapChart => result = mapChart.MarkComplexArea(viewContext, ctx, polygons, alternativeMarkMode, alongAxisMarking),
					(interactiveLayer, interactiveLayerSnapshot) => { interactiveLayer?.MarkObject(result, markMode, interactiveLayerSnapshot); });
			});
		}

		private void OnMarkZoom(Plot2dViewContext viewContext, string arguments)
		{
			if (!Model.CanZoom)
				return;
			var marking = JsonSerializer.Deserialize<Marking>(arguments);

			Point point1, point2;
			if (marking.Points.Length == 0)
			{
				// An empty point list is an error, while one to three points are ignored.
				throw ExceptionHelper.Argument("Invalid zoom boundaries.");
			}

			if (marking.Points.Length < 4)
				return;

			if (marking.Points.Length == 4)
			{
				// With four corners, the first and third are taken as opposite corners of the
				// rectangle.
				point1 = new Point(marking.Points[0].x, marking.Points[0].y);
				point2 = new Point(marking.Points[2].x, marking.Points[2].y);
			}
			else
			{
				// Other point counts are reduced to their bounding box.
				point1 = new Point(marking.Points.Min(p => p.x), marking.Points.Min(p => p.y));
				point2 = new Point(marking.Points.Max(p => p.x), marking.Points.Max(p => p.y));
			}

			if (marking.Points[0].x == marking.Points[1].x && marking.Points[0].y == marking.Points[1].y)
			{
				return; // dummy rectangle
			}

			// The size uses absolute differences so a rectangle drawn in any direction has a
			// positive size, for example corners (50,40) and (10,10) give 40 by 30 at (10,10).
			var size = new Size(Math.Abs(point2.X - point1.X), Math.Abs(point2.Y - point1.Y));
			var zoomRectangle = new Rectangle(new Point(Math.Min(point1.X, point2.X), Math.Min(point1.Y, point2.Y)), size);

			RenderContext.Consume(ctx =>
			{
				var zoomState = Model.ZoomRectangle(viewContext, ctx, zoomRectangle);
				Model.DoZoom(viewContext, zoomState);
			});
		}

		private JsonBundle ReadTrellisData(MapChartRenderResult renderResult, MapChart snapshot)
		{
			if (snapshot == null || Size.Height == 0 || Size.Width == 0)
				return new JsonBundle();

			var imageGen = renderResult.Generation;
			var editGeneration = renderResult.EditGeneration;
			snapshot.LogRendering();

			// these variables are used for rendering, generation ensures that reads are valid, and the graphics context
			// is set up with the correct size
			var source = Localization.FormatInvariant("{0},{1}", ImageFrameKey, imageGen);
			var imageSource = ImageUrlGenerator(source);


			var data = new JsonBundle
			{
				["editGeneration"] = editGeneration,
				["isAwaitingStreamingData"] = snapshot.IsAwaitingStreamingData(),
				["isStatic"] = IsStatic
			};
			var panels = new List<JsonBundle>();

			var size = Size;
			if (ShowTrellisScollbar(snapshot))
			{
				// Space for the scrollbar is taken from the width, keeping at least 1 pixel, for
				// example 300 becomes 282.
				size.Width = Math.Max(1, size.Width - ScrollbarWidth);
			}

			var bounds = new Rectangle(Point.Empty, size);
			data["bounds"] = bounds.ToBundle();
			data["clearView"] = false;

			if (ContainerBox != null)
			{
				data["backgroundColor"] = ContainerBox.GetBackgroundColorInHierarchy().ToCssColor();
			}
			else
			{
				data["backgroundColor"] = "#ffffff";
			}

			var backgroundBox = ContainerBox;
			if (backgroundBox == null)
			{
				var styleSheet = snapshot.Context.GetService<StyleManager>().StyleSheet;
				backgroundBox = Box.CreatePath(ContainmentModel.VisualContent, styleSheet);
				// A box built here is locked before use in the view context.
				backgroundBox.Lock();
			}

			var newViewContext = snapshot.CreatePlot2dViewContext(backgroundBox);
			try
			{
				newViewContext.CreateWebImagePlotDetailImages = true;
				newViewContext.TooltipImageFactoryManager = tooltipImageFactoryManager;
				RenderContext.Consume(ctx =>
				{
					ctx.Graphics.Clear(Color.Transparent);
					// A page index set on the view overrides the chart's runtime active page.
					var pageIndex = TrellisPageIndex >= 0 ? TrellisPageIndex : snapshot.Trellis.ActivePageIndexRuntime;

					if (ShowTrellisScollbar(snapshot))
					{
						var bundle = new JsonBundle
						{
							["bounds"] = new Rectangle(size.Width, 0, ScrollbarWidth, size.Height).ToBundle(),
							["pageCount"] = snapshot.Trellis.PageCount,
							["currentPageIndex"] = pageIndex
						};

						data["trellisScrollInfo"] = bundle;
					}

					snapshot.Layout(newViewContext, ctx, bounds, pageIndex, true);
				});

				GenerateViewContextCore(snapshot, newViewContext);

				if (GenerateReadTrellisCore(snapshot, newViewContext, imageGen, data))
				{
					foreach (var plotPanel in newViewContext.PlotLayout.Panels)
					{
						var panel = new JsonBundle();
						panel["parentId"] = Id;
						var panelIndex = CreatePanelIndex(plotPanel.TrellisLeafNodes);
						panel["panelIndex"] = panelIndex;
						//Inflate the boundsarea with the width of the outer border of the panel which is 1.0 on every side)
						var rectangle = new RectangleF(plotPanel.OuterBounds.X + 1f, plotPanel.OuterBounds.Y + 1f, plotPanel.OuterBounds.Width - 1f,
							plotPanel.OuterBounds.Height - 1f);
						panel["bounds"] = Rectangle.Round(rectangle).ToBundle();

						ReadPanelDataCore(newViewContext, imageGen, snapshot, panelIndex, panel);

						panels.Add(panel);
					}
				}

				// The saved pick row carries keyboard navigation over into the new view context.
				newViewContext.Items.VisualViewContextPickItems.CurrentRowIndex = hintRowIndex;

				// update the legend last, so that there will be no updates of the legend while states of plot objects is changed (e.g. in OnMarkerSizeUpdated)
				var markerSizeState = newViewContext.GetMarkerSizeState(newViewContext.Items.MapChartViewContext?.ScaleStepIndex ?? -1);
				// The legend is updated last so legend updates do not happen while plot object
				// states change.
				if (markerSizeState.AnyMarkerSizeRangeSet)
				{
					OnMarkerSizeUpdated(markerSizeState);
				}

				data["updateLegend"] = LegendNeedsUpdate(markerSizeState);

				data["url"] = imageSource.ToString();
				data["panels"] = panels;
				data["imageSize"] = size.ToBundle();
				data["hasHighlight"] = snapshot.GetHighlightSelections() != null;
				// Ownership of the view context passes to the render result; clearing the local
				// keeps finally from disposing it.
				renderResult.ViewContext = newViewContext;
				newViewContext = null;
			}
			finally
			{
				// Only reached with a non-null value when the code above failed before the
				// handover.
				newViewContext?.Dispose();
			}

			return data;
		}

		/// <summary>
		/// Read info for a single panel.
		/// </summary>
		/// <param name="viewContextToGetBoundsFrom">The view context to get axis bounds information from.</param>
		/// <param name="generation">Rendering generation.</param>
		/// <param name="snapshot">The snapshot to read.</param>
		/// <param name="panelIndex">The panel index.</param>
		/// <param name="data">The bundle to add panel info to.</param>
		protected virtual void ReadPanelDataCore(Plot2dViewContext viewContextToGetBoundsFrom, long generation, MapChart snapshot, string panelIndex, JsonBundle data)
		{
		}


		private string CreateUpdateScript(long clientGeneration, long editGeneration, bool isStreaming)
		{
			PerformanceLogger?.Log("VisualizationUpdate", Model);
			// The generations are written with the invariant culture so the script numbers are
			// always plain digits.
			return String.Format(CultureInfo.InvariantCulture, "Elteno.Visuals.TrellisVisualization.update('{0}', {1}, {2}, {3});", Id, clientGeneration, editGeneration, isStreaming ? "true" : "false");
		}

		private void Update()
		{
			if (!Model.IsAttached)
				return;
			ScheduleUpdate();
		}

		private void OnModelHighlightChanged()
		{
			// The Web Player does not get pushed highlight scripts, and changes made by this
			// view's own highlighting are not pushed back.
			if (WebPlayer || isModifyingHighlight)
				return;
			// Pending highlight jobs are cancelled so only the newest highlight reaches the
			// client.
			highlightSink.CancelAll();
			highlightSink.Enqueue(new ResultHandler<Pair<IndexSet, IndexSet>>(HandleHighlightResult));
		}

		/// <summary>
		/// Render an image displaying highlighted objects in given panel.
		/// </summary>
		/// <param name="snapshotPlot">The snapshot plot with markings.</param>
		/// <param name="viewContext">The view context.</param>
		/// <param name="panel">The panel.</param>
		/// <param name="highlight">The highlight to draw.</param>
		/// <returns>Bitmap or null if nothing is highlighted. Caller is responsible to dispose the bitmap.</returns>
		protected static SfBitmap RenderPanelHighlight(MapChart snapshotPlot, Plot2dViewContext viewContext, Plot2dPanel panel, Pair<IndexSet, IndexSet> highlight)
		{
			// The mask is one pixel smaller than the panel's outer bounds to match the panel
			// bounds sent to the client.
			var w = Convert.ToInt32(panel.OuterBounds.Width - 1);
			var h = Convert.ToInt32(panel.OuterBounds.Height - 1);
			lock (viewContext.SyncRoot)
			{
				var bitmap = new SfBitmap(w, h, SfPixelFormat.Format32bppArgb);
				{
					using (var ctx = snapshotPlot.Context.GetService<RenderManager>().CreateContext(bitmap, RenderPurpose.Display))
					{
						if (snapshotPlot.GetInteractiveVisualization() == null)
						{
							return null;
						}

						var indexSetCategory = highlight.First;
						var indexSetValue = highlight.Second;
						var origin = panel.OuterBounds.Location;
						// The panel is drawn at the origin of the bitmap and then moved back, so
						// the shared view context keeps its layout.
						panel.MoveDrawArea(new PointF(0, 0));
						if (indexSetCategory != null && indexSetCategory.IsEmpty == false)
						{
							snapshotPlot.OnRenderPanelHighlight(viewContext, ctx, panel, indexSetCategory, indexSetValue);
						}

						panel.MoveDrawArea(origin);
					}
				}
				// The caller owns the returned bitmap and must dispose it.
				return bitmap;
			}
		}

		/// <summary>
		/// Reads from the snapshot within a progress that allows cancel.
		/// </summary>
		/// <param name="progressTitle">Title of progress.</param>
		/// <param name="context">The read context.</param>
		/// <param name="snapshot">The snapshot to read from.</param>
		/// <param name="reader">Callback that reads snapshot.</param>
		/// <param name="onNotValidInLive">
		/// Callback that gets a bool that is true if the read is not streaming and therefore could be aborted.
		/// The callback is only invoked if the read was not valid in live.
		/// </param>
		protected static void SnapshotReadWithProgress(string progressTitle, WebView<MapChart>.ReadContext context, Snapshot<MapChart> snapshot, Action<MapChart> reader, Action<bool> onNotValidInLive)
		{
			// The previous progress is restored in finally, so nested reads keep the caller's
			// progress.
			var previousProgress = ProgressService.CurrentProgress;
			var progress = new MonitorableProgress(progressTitle, String.Empty);

			var isValidInLive = true;
			var isStreaming = true;

			try
			{
				ProgressService.CurrentProgress = progress;
				snapshot.Read(reader, streaming =>
				{
					isValidInLive = false;
					if (streaming == false)
					{
						isStreaming = false;
						if (context.CancelOnNotValidInLive)
						{
							// A non-streaming change cancels the read only when the context asks
							// for it; the cancel surfaces as ProgressCanceledException.
							progress.Cancel();
						}
					}
				});
			}
			catch (ProgressCanceledException)
			{
				// A cancelled read is treated as not valid in live and not streaming.
				isValidInLive = false;
				isStreaming = false;
			}
			finally
			{
				ProgressService.CurrentProgress = previousProgress;
			}

			if (!isValidInLive)
			{
				onNotValidInLive(isStreaming);
			}
		}
	}
}
