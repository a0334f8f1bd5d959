/*
 * Serves a map chart to a web client, handling three kinds of request: read calls return JSON for
 * the chart, each panel and its widgets; image requests return rendered panel PNGs, highlight
 * overlays or fetched WMS images; modify calls turn client events into model changes such as zoom,
 * pan, layer visibility and marking mode. Most requests carry a render generation, which is used
 * to fetch the matching render result; the view context's SyncRoot is held while panels, layout
 * and the map view context are read. Image URLs are comma-separated keys whose first token selects
 * the handler in GetImageDataCore, so the code that writes keys and the code that parses them must
 * agree on token order. The geocoding search text, the layer list scroll index and the attribution
 * toggle persist between calls and are echoed back in widget data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Text;
using System.Threading;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Maps;
using MapChart = Elteno.Dxp.Application.Visuals.Maps.MapChart;
using ImageLayer = Elteno.Dxp.Application.Visuals.Maps.ImageLayer;
using MapChartLayer = Elteno.Dxp.Application.Visuals.Maps.MapChartLayer;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Application.Visuals.MapComponents.Rendering;
using Elteno.Dxp.Application.Visuals.MapComponents.Util;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView.Json;
using Elteno.Dxp.Data;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;
using Elteno.Dxp.Services.Http;
using log4net;

namespace Elteno.Dxp.Application.WebView.Plots
{
	/// <summary>
	/// The overrides plug into MapChartWebViewBase. GenerateViewContextCore builds the map view
	/// context, GenerateReadTrellisCore and ReadPanelDataCore fill the JSON the client reads, and
	/// GetImageDataCore answers image URLs. InvokeReadImpl and InvokeModifyImpl dispatch named
	/// client calls and fall back to the base for anything they do not handle.
	/// </summary>
	internal sealed class MapChartWebView : MapChartWebViewBase, IOffscreenRenderableWebView
	{
		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof (MapChartWebView));
		/// <summary>
		/// Key passed to every sticky marker-size transaction started by this view. It is created
		/// once in the constructor, so all wheel and key steps from one view share it, while
		/// another view gets its own.
		/// </summary>
		private readonly Guid markerSizeStickyGuid;

		/// <summary>
		/// Read once from the preferences in the constructor, so an existing view does not see
		/// later preference changes. It is sent to the client as "metric", "imperial", or
		/// "nauticalMiles" for any other value.
		/// </summary>
		private readonly DistanceUnits distanceUnits;

		/// <summary>
		/// Address passed to the geocoding search on every SearchAroundGeocode read; like
		/// distanceUnits, it is fixed at construction.
		/// </summary>
		private readonly string mapServiceUrl;

		/// <summary>
		/// Scroll position of the client's layer list. The InteractiveChanged and VisibilityChanged
		/// calls set it, and ReadLayerHandlerWidgetData sends it back so a re-rendered list keeps
		/// its position.
		/// </summary>
		private int layerHandlerScrollIndex;

		/// <summary>
		/// Text last searched or, after a result is picked, that result's label.
		/// ReadSearchAroundWidgetData echoes it so the search box keeps its content across
		/// refreshes.
		/// </summary>
		private string? geocodingSearchText;

		/// <summary>
		/// Whether the client has the attribution widget expanded. It is set by
		/// AttributionStateChanged and used for the attribution "expanded" flag and in panel data.
		/// </summary>
		private bool attributionState;

		/// <summary>
		/// Image key prefixes. Highlight keys are
		/// "prefix,panelIndex,highlightGeneration,generation"; data image keys are
		/// "prefix,panelIndex,layerId,generation"; WMS keys start "prefix,layerId".
		/// GetImageDataCore splits on commas and compares the first token to these constants.
		/// </summary>
		private const string HighlightPlotPrefixKey = "HighlightPlotImage";
		private const string ImagePlotPrefixKey = "DataPlotImage";
		private const string WmsImagePlotPrefixKey = "WmsPlotImage";

		public MapChartWebView(Elteno.Dxp.Application.Visuals.Maps.MapChart mapChart)
			: base(mapChart)
		{
			InternalPreferenceManager internalPreferenceManager = mapChart.Context.GetService<InternalPreferenceManager>();
			distanceUnits = internalPreferenceManager.GetPreference<MapChartPreferences>().DistanceUnits;
			mapServiceUrl = mapChart.Context.GetService<DefaultMapServiceUriService>().DefaultMapServiceListUri;

			ImageUrlGeneratorFactory = this.ImageUrlGeneratorFactory;

			// Any change to the render trigger, the plot data values or the appearance calls
			// OnUpdateRequired. The handler is registered as thread safe, so it may run off the
			// application thread.
			EventManager.AddThreadSafeStreamingEventHandler(OnUpdateRequired, this.Model.GetRenderTrigger(), this.Model.PlotDataModel.ValuesTrigger, this.Model.AppearanceTrigger);
			markerSizeStickyGuid = Guid.NewGuid();

			// Configures tooltip image factories from the model's current tooltip renderer
			// settings. The method is public, so it can be called again later.
			ConfigureTooltipImageFactory();
		}

		/// <summary>
		/// Changes the interactive layer's marker size by step and clamps the result to 0..100. It
		/// returns false when there is no interactive layer or that layer is not a marker layer,
		/// which lets OnKeyDown fall back to zooming.
		/// </summary>
		internal bool HandleMarkerSize(float step)
		{
			MapChartDataLayer interactiveLayer = Model.InteractiveLayerReference;
			if (interactiveLayer == null)
			{
				return false;
			}
			MarkerLayerVisualization? mapChartLayerVisualization = (interactiveLayer.As<MarkerLayerVisualization>());
			if (mapChartLayerVisualization is not null)
			{
				float currentSize = mapChartLayerVisualization.MarkerSize;
				float newSize = currentSize + step;
				// Example: a size of 99.5 with a step of 1 gives 100.5, which is clamped to 100; a
				// size of 0.2 with a step of -0.5 gives 0.
				newSize = Math.Max(0, newSize);
				newSize = Math.Min(100, newSize);

				// Every step passes the same markerSizeStickyGuid to ExecuteStickyTransaction, so
				// repeated wheel or key steps from this view all use one transaction key.
				mapChartLayerVisualization.Transactions.ExecuteStickyTransaction(markerSizeStickyGuid, () =>
				{
					mapChartLayerVisualization.MarkerSize = newSize;
				});
				return true;
			}

			return false;
		}

		public event EventHandler<JsonPoint>? RightClick;

		public event Action<JsonPoint, string>? LayerHandlerRightClick;

		/// <summary>
		/// Turns a point in view pixels into map coordinates, returned in WGS84 when the chart is
		/// projected. It returns PointD.Empty when there is no rendered view context, the point
		/// hits no panel, or the latitude falls outside the world extent. coordinatesOutOfBounds is
		/// invoked when the longitude had to be wrapped.
		/// </summary>
		public PointD GetMapCoordinatesFromPoint(PointD point, Action? coordinatesOutOfBounds = null)
		{
			PointD mapCoordinates = PointD.Empty;

			using var renderResult = GetLatestRenderedResult();
			var viewContext = renderResult?.Value.ViewContext;

			if (viewContext != null)
			{
				lock (viewContext.SyncRoot)
				{
					// Picks the first panel whose outer bounds contain the point; a point between
					// or outside all panels leaves the result Empty.
					var panel = viewContext.PlotLayout.Panels.FirstOrDefault(x => x.OuterBounds.Contains(new PointF((float)point.X, (float)point.Y)));
					if (panel != null)
					{
						// Need to translate to panel coordinates
						int xWithMargin = Convert.ToInt32(point.X - panel.OuterBounds.Left + 1, CultureInfo.InvariantCulture);
						int yWithMargin = Convert.ToInt32(point.Y - panel.OuterBounds.Top + 1, CultureInfo.InvariantCulture);

						// Example: point (105, 60) in a panel whose outer bounds start at (100,
						// 50) becomes (6, 11). Convert.ToInt32 rounds half values to even.
						point = new PointD(xWithMargin, yWithMargin);

						if (viewContext.Items.MapChartViewContext != null)
						{
							// The transform is cloned before Invert, so the view context's own
							// map-to-GDI matrix keeps its direction for later renders.
							Matrix2D matrix = viewContext.Items.MapChartViewContext.MapCrsToGdiTransform.Clone();
							matrix.Invert();
							mapCoordinates = matrix.TransformPointD(point);

							// With Projection.None the inverted transform's CRS coordinates are
							// returned as they are, with no range checks.
							if (viewContext.Items.MapChartViewContext.ActualViewExtent.Projection != Projection.None)
							{
								mapCoordinates = viewContext.Items.MapChartViewContext.ActualViewExtent.Projection.ProjectTo(Projection.Wgs84, mapCoordinates, true);

								// Special case for wraparound
								if (mapCoordinates.X < GeographicExtent.WorldLoLa.West || mapCoordinates.X > GeographicExtent.WorldLoLa.East)
								{
									// Longitude left the world extent, for example after panning
									// across the date line; it is wrapped back into range and the
									// caller is told.
									mapCoordinates = PreparePointForCoordinateUnwrapping(mapCoordinates);
									coordinatesOutOfBounds?.Invoke();
								}
								// Check validity of coordinates
								else if (mapCoordinates.X < GeographicExtent.WorldLoLa.West || mapCoordinates.X > GeographicExtent.WorldLoLa.East || mapCoordinates.Y > GeographicExtent.WorldLoLa.North || mapCoordinates.Y < GeographicExtent.WorldLoLa.South)
								{
									// Only latitude can be out of range here, since an
									// out-of-range longitude took the branch above; such points
									// yield Empty.
									mapCoordinates = PointD.Empty;
								}
							}
						}
					}
				}
			}
			return mapCoordinates;
		}

		/// <summary>
		/// Wraps an out-of-range longitude into [-East, East]. With E as East, X = E + 10 gives (2E
		/// + 10) % 2E - E = 10 - E. X = -E - 10 gives (-10 % 2E) + E = E - 10, because the C# %
		/// operator keeps the sign of the dividend. The caller only passes X values beyond the
		/// extent, so X is never zero and sign is always 1 or -1.
		/// </summary>
		private static PointD PreparePointForCoordinateUnwrapping(PointD point)
		{
			double east = GeographicExtent.WorldLoLa.East;
			double sign = Math.Abs(point.X) / point.X;

			point.X = (point.X + east) % (2 * east) - east * sign;

			return point;
		}

		/// <summary>
		/// Toggles edit mode on currentImageLayer while keeping at most one image layer in edit
		/// mode: any other layer already editing is cancelled first. Every element of imageLayers
		/// is cast to ImageLayer in the search, so the list is expected to hold only image layers.
		/// </summary>
		public void ChangeEditModeState(List<MapChartLayer> imageLayers, ImageLayer currentImageLayer)
		{
			ImageLayer editImageLayer = imageLayers.FirstOrDefault(l => !l.Equals(currentImageLayer) && ((ImageLayer)l).EditMode) as ImageLayer;
			if (editImageLayer != null)
			{
				editImageLayer.CancelEditMode();
			}
			currentImageLayer.EditMode = !currentImageLayer.EditMode;

			// Cancel edit out of edit label position mode plot
			if (currentImageLayer.EditMode)
			{
				// Image edit mode and label-position edit mode are exclusive: entering image edit
				// mode switches off label editing on every feature layer that has it on.
				var labelPositionLayer = this.Model.FeatureLayerVisualizations.Where((item) => item.EditLabelPositionsMode);
				foreach (var layer in labelPositionLayer)
				{
					layer.EditLabelPositionsMode = false;
				}
			}
		}

		public void ConfigureTooltipImageFactory()
		{
			TooltipImageFactoryManager.ConfigureImageFactories(this.Model.GetTooltipRendererSettings(), 20);
		}

		/// <summary>
		/// Public entry that starts a fresh ReadContext. The MapChart argument is only forwarded to
		/// base calls; the handlers below read from the render result's snapshot instead.
		/// </summary>
		public IReadResult InvokeRead(string method, string args, MapChart snapshotNode)
		{
			return InvokeReadImpl(method, args, snapshotNode, new ReadContext());
		}

		protected override IReadResult? InvokeReadImpl(string method, string args, MapChart doNotUse, ReadContext readContext)
		{
			JsonBundle? objArgs = null;
			// The generation is -1 when no args are given and 0 when the args omit it;
			// GetRenderResult then selects the render result that answers the call.
			long requestedGeneration = -1;
			if (!string.IsNullOrEmpty(args))
			{
				objArgs = JsonBundle.Deserialize(args);
				requestedGeneration = objArgs.GetLong("generation", 0);
			}

			using var renderResult = base.GetRenderResult(requestedGeneration);
			var viewContext = renderResult?.Value.ViewContext;

			// Without a rendered view context none of the map-specific calls can be answered, so
			// everything falls through to the base.
			if (viewContext == null)
			{
				return base.InvokeReadImpl(method, args, doNotUse, readContext);
			}

			if (method == "SearchAroundGeocode")
			{
				// Runs a geocoding search against mapServiceUrl and returns the result array. The
				// text is stored first, so the search widget shows it even if the request fails.
				string? searchText = JsonBundle.Deserialize(args)["searchText"].ToString();
				this.geocodingSearchText = searchText;
				GeocodingServiceResult[]? result = null;
				try
				{
					result = GeocodingServiceJsonRest.GeocodeSearchText(this.geocodingSearchText, mapServiceUrl);
				}
				catch (WebException ex)
				{
					// Network-level failures (name resolution, connect, closed connection,
					// timeout) return "error". Any other WebException returns "nolocation" when
					// its message contains "(400) Bad Request", and "error" otherwise.
					switch(ex.Status)
					{
						case WebExceptionStatus.NameResolutionFailure:
						case WebExceptionStatus.ConnectFailure:
						case WebExceptionStatus.ConnectionClosed:
						case WebExceptionStatus.Timeout:
							return "error".AsReadResult();
					}

					// Not a very robust approach, but best we can do given the returned information
					return (ex.Message.ContainsOrdinal("(400) Bad Request") ? "nolocation" : "error").AsReadResult();
				}

				// A search that returns no array is also reported as "error"; the client gets one
				// of the strings "error" or "nolocation", or the results.
				if (result == null)
				{
					return "error".AsReadResult();
				}

				return result.AsReadResult();
			}

			// Reads the label layout for label-position editing through a progress-reporting
			// snapshot read. The result is null when the requested panel is not found in the view
			// context.
			if (method == "MapChartReadLabelsForEditMode")
			{
				JsonBundle? labelsBundle = null;
				SnapshotReadWithProgress(method, readContext, renderResult.Value.Snapshot, mapChart =>
				{
						labelsBundle = ReadMapChartLabelsForEditMode(viewContext, mapChart, objArgs, requestedGeneration);
				}, isStreaming => { });
				return labelsBundle?.AsReadResult();
			}

			// Copies the layer's WMS issues into the plot issues, then still lets the base handle
			// the call.
			if (method == "ReportWmsError")
			{
				renderResult.Value.Snapshot.Read(mapChart =>
				{
					ReportWmsError(viewContext, mapChart, objArgs);
				});
				return base.InvokeReadImpl(method, args, doNotUse, readContext);
			}

			// Drops the stored WMS issues for the layer, then still lets the base handle the call.
			if (method == "ClearWmsErrors")
			{
				renderResult.Value.Snapshot.Read(mapChart =>
				{
					ClearWmsError(viewContext, objArgs);
				});
				return base.InvokeReadImpl(method, args, doNotUse, readContext);
			}

			// Returns the image layer's interaction settings for resizing. The layer is looked up
			// by its document node id among image layers, and the result is null when no args were
			// sent.
			if(method == "ResizeImageLayer")
			{
				JsonBundle? interactionSettings = null;
				SnapshotReadWithProgress(method, readContext, renderResult.Value.Snapshot, mapChart =>
				{
					if (objArgs is not null)
					{
						Guid layerId = Guid.Parse(objArgs.GetString("layerId", null));
						MapChartLayer? layer = mapChart.Layers.First(x => x.DocumentNodeId.Equals(layerId) && x is ImageLayer);
						interactionSettings = (layer as ImageLayer)?.GetInteractionSettings();
					}
				}, isStreaming => { });
				return interactionSettings?.AsReadResult();
			}
			else
			{
				return base.InvokeReadImpl(method, args, doNotUse, readContext);
			}
		}

		/// <summary>
		/// Builds the client script that swaps in highlight images. Each panel gets a highlight URL
		/// keyed by its panel index, the highlight generation and the render generation;
		/// GetHighlightImage parses that key back.
		/// </summary>
		protected override string? GenerateHighlightUpdateScriptCore(MapChart snapshot, Plot2dViewContext viewContext, long generation, int highlightGeneration, bool hasHighlight)
		{
			StringBuilder sb = new StringBuilder();

			List<JsonBundle> panels = new List<JsonBundle>();
			foreach (var panel in viewContext.PlotLayout.Panels)
			{
				// Example key: "HighlightPlotImage,0,5,12" is panel index 0, highlight generation
				// 5 and render generation 12 (the panel index comes from CreatePanelIndex).
				string args = Localization.FormatInvariant("{0},{1},{2},{3}", HighlightPlotPrefixKey,
					CreatePanelIndex(panel.TrellisLeafNodes),
					highlightGeneration,
					generation);

				panels.Add(new JsonBundle {
					["url"] = ImageUrlGenerator.Invoke(args).ToString(),
					["panelIndex"] = CreatePanelIndex(panel.TrellisLeafNodes)
				});
			}

			var root = new JsonBundle
			{
				["panels"] = panels,
				["hasHighlight"] = hasHighlight
			};
			// The script calls the client's updateHighlight with this view's Id, the generation
			// and the panels/hasHighlight JSON.
			sb.Append(Localization.FormatInvariant("Elteno.Visuals.MapChartVisualization.updateHighlight('{0}', {1}, {2});", Id, generation, root.ToJson()));
			return sb.ToString();
		}

		/// <summary>
		/// Marks the view for clearing and returns false when there is no map view context, no
		/// panel, or any plot message; otherwise it fills data through ReadMapChartData and returns
		/// true.
		/// </summary>
		protected override bool GenerateReadTrellisCore(MapChart snapshot, Plot2dViewContext viewContext, long generation, JsonBundle data)
		{
			bool clearView = viewContext.Items.MapChartViewContext == null || viewContext.PlotLayout.Panels.Count == 0 || viewContext.PlotIssues.PlotMessages.Count > 0;

			data["clearView"] = clearView;

			if (clearView)
			{
				return false;
			}
			ReadMapChartData(viewContext, snapshot, data);
			return true;
		}

		protected override void ReadPanelDataCore(Plot2dViewContext viewContextToGetBoundsFrom, long generation, MapChart snapshot, string panelIndex, JsonBundle data)
		{
			data["mapChartPanelData"] = ReadMapChartPanelData(viewContextToGetBoundsFrom, generation, snapshot, panelIndex);
		}

		/// <summary>
		/// Builds the map view context from the first panel's outer bounds only; with no panels the
		/// existing context is left in place.
		/// </summary>
		protected override void GenerateViewContextCore(MapChart mapChartSnapshot, Plot2dViewContext viewContext)
		{
			IList<Plot2dPanel> panels = viewContext.PlotLayout.Panels;
			if (panels.Count <= 0)
			{
				return;
			}
			RectangleF plotOuterBounds = panels.First().OuterBounds;
			var layer = mapChartSnapshot.CreateMapChartViewContext(plotOuterBounds);
			// The previous map view context's render cache is disposed before it is replaced, so
			// each rebuild releases the old cache.
			viewContext.Items.MapChartViewContext?.RenderCache?.Dispose();
			viewContext.Items.MapChartViewContext = layer;
		}

		/// <summary>
		/// Highlight follows the interactive layer: the trigger watches InteractiveLayerReference
		/// and, when that changes, listens to the new layer's highlight trigger. With no
		/// interactive layer it never fires.
		/// </summary>
		protected override Trigger GetHighlightTriggerCore()
		{
			return Trigger.CreateMutablePropertyTrigger(Model, Elteno.Dxp.Application.Visuals.Maps.MapChart.PropertyNames.InteractiveLayerReference, new ReferenceTriggerDeclarer<MapChartDataLayer>((MapChartDataLayer layer) =>
			{
				return layer == null ? Trigger.NeverTrigger : layer.Visualization.Data.HighlightTrigger;
			}));
		}

		/// <summary>
		/// Dispatches an image key on its first comma-separated token to the highlight, data-plot
		/// or WMS handler; keys with any other prefix go to the base.
		/// </summary>
		protected override ImageData? GetImageDataCore(MapChart doNotUse, string key)
		{
			string[] keys = key.Split(',');

			if (keys[0].EqualsOrdinal(HighlightPlotPrefixKey))
			{
				return GetHighlightImage(keys);
			}
			if (keys[0].EqualsOrdinal(ImagePlotPrefixKey))
			{
				return GetPlotImage(keys);
			}
			if (keys[0].EqualsOrdinal(WmsImagePlotPrefixKey))
			{
				return GetWmsImage(doNotUse, keys);
			}

			return base.GetImageDataCore(doNotUse, key);
		}

		/// <summary>
		/// Renders the highlight overlay for one panel. It returns null when the render generation
		/// cannot be parsed, no render result exists for it, the highlight object is missing, the
		/// view has zero size, the generation is no longer valid, or the panel index is not found.
		/// </summary>
		private ImageData? GetHighlightImage(string[] keys)
		{
			Robustness.Validate(keys.Length >= 4, Localization.FormatInvariant("Key length is incorrect."));

			long generation;
			if (!long.TryParse(keys[3], out generation))
			{
				return null;
			}

			ImageData? imageResult = null;
			TryReadResult(generation, (MapChart snapshotMapChart, Plot2dViewContext viewContext) =>
			{
				// keys[2] is the highlight generation written by GenerateHighlightUpdateScriptCore
				// or ReadMapChartPanelData (-1 for the initial URL); GetHighlightObject resolves
				// it to the highlighted row sets.
				int indexForSelect = int.Parse(keys[2], CultureInfo.InvariantCulture);
				Pair<IndexSet, IndexSet>? highlightObject = GetHighlightObject(indexForSelect);
				if (highlightObject == null)
				{
					return;
				}

				string panelIndex = keys[1];
				Size size = this.Size;
				Rectangle outerBounds = new Rectangle(Point.Empty, size);
				// A view with zero width or height has nothing to draw into, so no image is
				// produced.
				if (outerBounds.Width <= 0 || outerBounds.Height <= 0)
				{
					return;
				}
				if (!ValidGeneration(generation) || viewContext.PlotLayout.Panels == null)
				{
					return;
				}
				Plot2dPanel? panel;
				if (TryFindPanel(viewContext.PlotLayout.Panels, panelIndex, out panel))
				{
					using var highlightImage = RenderPanelHighlight(snapshotMapChart, viewContext, panel, highlightObject);
					imageResult = ImageData.Create(highlightImage, false);
				}
			});

			return imageResult;
		}

		/// <summary>
		/// Renders one layer of one panel to a PNG for a key written by ReadMapChartPanelData:
		/// keys[1] is the panel index, keys[2] the layer id and keys[3] the render generation. It
		/// returns null when there is no view context for that generation, the view has zero size,
		/// or rendering was cancelled.
		/// </summary>
		private ImageData? GetPlotImage(string[] keys)
		{
			Robustness.Validate(keys.Length >= 4, Localization.FormatInvariant("Key length is incorrect."));
			long generation = Convert.ToInt32(keys[3], CultureInfo.InvariantCulture);

			using var renderResult = GetRenderResult(generation);
			var viewContext = renderResult?.Value.ViewContext;
			if(viewContext == null)
			{
				return null;
			}

			var panelIndex = keys[1];
			var layerId = Guid.Parse(keys[2]);
			Size size = this.Size;
			Rectangle bounds = new Rectangle(Point.Empty, size);
			if (bounds.Width <= 0 || bounds.Height <= 0)
			{
				return null;
			}
			ImageData? mapCharDataResult = null;
			bool streaming = true;

			void invokeReadInner(MapChart currentSnapshot)
			{
				Elteno.Dxp.Framework.ApplicationModel.Progress curProgress = Elteno.Dxp.Framework.ApplicationModel.ProgressService.CurrentProgress; // We must set this ourselves because this code runs on a different thread which does not have the progress initialized
				// Rendering can be cancelled: never while IsStatic is true; otherwise when the
				// read is not streaming or CheckCancelGeneration(generation) returns true.
				Elteno.Dxp.Framework.ApplicationModel.ProgressService.CurrentProgress = new CancellationDelegateProgress("Rendering",
					"Rendering...", () => !IsStatic && (!streaming || CheckCancelGeneration(generation)),
					Elteno.Dxp.Framework.ApplicationModel.ProgressService.CurrentProgress, false); // We must still cancel when cancelled

				try
				{
					lock (viewContext.SyncRoot)
					{
						// No image is rendered for a cancelled generation, a layout without
						// panels, or a layout that carries plot messages.
						if (CheckCancelGeneration(generation) ||
							viewContext.PlotLayout.Panels == null ||
							viewContext.PlotLayout.PlotMessages.Count > 0)
						{
							return;
						}

						Plot2dPanel? panel;
						if (MapChartWebViewBase.TryFindPanel(viewContext.PlotLayout.Panels, panelIndex, out panel))
						{
							// Use same logic as in drawing rectangle around panel
							int panelWidth = Convert.ToInt32(panel.OuterBounds.Width - 1);
							// One pixel is taken off each side to match the panel frame; for
							// example, a 300 x 200 panel renders a 299 x 199 PNG.
							int panelHeight = Convert.ToInt32(panel.OuterBounds.Height - 1);

							void render(RenderContext ctx)
							{
								// The layer is looked up inside the render callback, on the
								// snapshot being read, so it matches the layer id in the key.
								var layer = currentSnapshot.Layers.First(l => l.DocumentNodeId.Equals(layerId));
								currentSnapshot.OnRenderPanelForSetOfLayers(viewContext, ctx, panel, layer, ContainerBox);
							}

							var renderManager = currentSnapshot.Context.GetService<RenderManager>();
							// The PNG is produced under cancellation handling; when a
							// CanceledException still escapes, it is caught below and
							// mapCharDataResult stays null.
							mapCharDataResult = ImageData.CreateWithCancellationHandling(() => renderManager.RenderPngStream(panelWidth, panelHeight, ContainerBox, render), false);
						}
					}
				}
				catch (CanceledException)
				{
					// Do nothing
				}
				finally
				{
					// The thread's previous progress is restored whether rendering finished, was
					// cancelled or threw.
					Elteno.Dxp.Framework.ApplicationModel.ProgressService.CurrentProgress = curProgress;
				}
			}

			// Starts true and is cleared if the snapshot read calls handleInvokeReadInLive, which
			// also records whether it was streaming.
			bool validInLive = true;
			void handleInvokeReadInLive(bool isStreaming)
			{
				streaming = isStreaming;
				validInLive = false;
			}
			// If handleInvokeReadInLive is called, an update is scheduled below with the recorded
			// streaming flag.
			renderResult.Value.Snapshot.Read(invokeReadInner, handleInvokeReadInLive);

			if(!validInLive)
			{
				this.ScheduleUpdate(streaming);
			}
			return mapCharDataResult;
		}

		/// <summary>
		/// Runs executor against the render result's snapshot and view context for a generation;
		/// when no render result exists, it does nothing.
		/// </summary>
		private void TryReadResult(long generation, Action<MapChart, Plot2dViewContext> executor)
		{
			using var renderResult = GetRenderResult(generation);
			if(renderResult == null)
			{
				return;
			}

			renderResult.Value.Snapshot.Read((MapChart mapChart) =>
			{
				executor(mapChart, renderResult.Value.ViewContext);
			});
		}

		/// <summary>
		/// keys[1] is the WMS layer id and keys[2] the URL-encoded request part that is appended to
		/// the layer's service address.
		/// </summary>
		private static ImageData? GetWmsImage(MapChart mapChart, string[] keys)
		{
			Robustness.Validate(keys.Length >= 2, Localization.FormatInvariant("Key length is incorrect."));

			Guid layerId = Guid.Parse(keys[1]);
			string url = keys[2];
			return GetWmsImage(mapChart, layerId, url);
		}

		/// <summary>
		/// Fetches one WMS image for a layer. It returns null when the layer id does not match a
		/// WMS layer, the response has no stream, an XML response contains a
		/// ServiceExceptionReport, or the request throws a WebException.
		/// </summary>
		private static ImageData? GetWmsImage(MapChart snapshotNode, Guid layerId, string url)
		{
			// This is the WMS Layer read from layer id
			var wmsLayer = snapshotNode.Layers.FirstOrDefault(l => l is WmsLayer && l.DocumentNodeId == layerId) as WmsLayer;

			// Error if not correct layer and guid
			if(wmsLayer == null)
			{
				return null;
			}

			// This is the WMS Image given the URL		
			Uri.TryCreate(string.Format(CultureInfo.InvariantCulture, "{0}?{1}", (wmsLayer.ServiceBaseRawUri.ContainsOrdinal("?") ? wmsLayer.ServiceBaseRawUri.Split('?')[0] : wmsLayer.ServiceBaseRawUri), Elteno.Dxp.Framework.Utilities.WebLink.DecodeUrl(url)), UriKind.Absolute, out Uri? wmsUri);

			// The request URI is the layer's ServiceBaseRawUri with any query string cut off at
			// the first '?', followed by '?' and the decoded request part from the key.
			try
			{
				// A single attempt with a 15-second timeout; the request may be served from cache
				// when a cached copy is available.
				using var response = EltenoRequest.ExecuteNonEltenoServerRequestWithoutRetry(TimeSpan.FromSeconds(15), wmsUri, request =>
				{
					request.CachePolicy = new RequestCachePolicy(RequestCacheLevel.CacheIfAvailable);
					// Basic authentication is added only when both user name and password are
					// non-empty; the pair "user:password" is ASCII-encoded and Base64-encoded.
					if (!string.IsNullOrEmpty(wmsLayer.ServiceUsername) && !string.IsNullOrEmpty(wmsLayer.ServicePassword))
					{
						string authInfo = Convert.ToBase64String(Encoding.ASCII.GetBytes(wmsLayer.ServiceUsername + ":" + wmsLayer.ServicePassword));
						request.Headers.Add("Authorization", "Basic " + authInfo);
					}
				});

				using var responseStream = response.GetResponseStream()!;

				if (responseStream == null)
				{
					return null;
				}
				var byteStream = new ChunkedMemoryStream();
				responseStream.CopyTo(byteStream);
				// WMS servers can answer errors with an XML service exception instead of an image.
				// For XML content types the buffered body is scanned line by line, and any line
				// containing "ServiceExceptionReport" makes the result null.
				if (response.ContentType.ToUpperInvariant().ContainsOrdinal("XML"))
				{
					byteStream.Position = 0;
					// leaveOpen is true so that disposing the reader does not close byteStream,
					// which is still returned below.
					using var lineReader = new StreamReader(byteStream, Encoding.UTF8, true, 1024, true);
					while (!lineReader.EndOfStream)
					{
						string? nextLine = lineReader.ReadLine();
						if (!string.IsNullOrWhiteSpace(nextLine) && nextLine.ContainsOrdinal("ServiceExceptionReport"))
						{
							Logger.Warn("Found a ServiceExceptionReport for Content-Type=" + response.ContentType + ", return null");
							return null;
						}
					}
				}

				// Rewinds after the copy or the XML scan so ImageData reads the whole body from
				// the start.
				byteStream.Position = 0;
				return ImageData.Create(byteStream, true);
			}
			catch (WebException ex)
			{
				// The failing path is logged only at debug level, and the caller receives null.
				if (Logger.IsDebugEnabled)
				{
					Logger.Debug("Failed to load WMS image from url \"" + wmsUri.AbsolutePath + "\".", ex);
				}
				return null; // Intentionally swallow web exceptions as they're typically caused by a non-existent resource. Caller must handle null image response.
			}
		}

		/// <summary>
		/// Applies a named client action to the model. The args are parsed up front, the base sees
		/// every call first, and key-down calls handled by HandleKeyDown stop here. Unknown method
		/// names fall through the switch with no effect.
		/// </summary>
		protected override void InvokeModifyImpl(string method, string args)
		{
			JsonBundle objArgs = JsonBundle.Deserialize(args);

			base.InvokeModifyImpl(method, args);

			if (HandleKeyDown(method, args))
			{
				return;
			}

			switch (method)
			{
				case "SearchAroundGeocodingResult":
					// A missing or non-object geocodingResult is ignored. Otherwise its label
					// becomes the search text and the view is moved to the result's box.
					JsonBundle? geocodingResult = objArgs["geocodingResult"] as JsonBundle; 
					if (geocodingResult == null)
					{
						return;
					}
					this.geocodingSearchText = geocodingResult.GetString("label", null);
					// The result's north/east and south/west corners are given in EPSG:4326 and
					// projected into the model's projection before the extent is built.
					Projection wgs84 = new Projection("EPSG:4326");
					PointD northEast = wgs84.ProjectTo(Model.Projection, new PointD(geocodingResult.GetDouble("north", 0), geocodingResult.GetDouble("east", 0)), true);
					PointD southWest = wgs84.ProjectTo(Model.Projection, new PointD(geocodingResult.GetDouble("south", 0), geocodingResult.GetDouble("west", 0)), true);
					GeographicExtent extent = GeographicExtent.Create(Model.Projection, northEast, southWest);
					Navigation.SetMapChartViewExtent(Model, extent);
					break;
				case "Reset":
					Model.ResetViewExtent();
					break;
				case "Invalidate":
					// Triggers the same update path as the model triggers registered in the
					// constructor, with the streaming flag false.
					OnUpdateRequired(false);
					break;
				case "InteractiveChanged":
					// The interactive layer becomes the data layer with the given id, or null when
					// no data layer has that id; the list scroll position is kept for the next
					// read.
					Model.InteractiveLayerReference = Model.DataLayers.FirstOrDefault(x => x.DocumentNodeId.Equals(Guid.Parse(objArgs.GetString("layerId", null))));
					layerHandlerScrollIndex = objArgs.GetInt("scrollIndex", 0);
					break;
				case "VisibilityChanged":
					// Enables or disables the layer with the given id from the client's checkbox
					// and keeps the list scroll position.
					MapChartLayer? layer = Model.Layers.First(x => x.DocumentNodeId.Equals(Guid.Parse(objArgs.GetString("layerId", null))));
					if (layer is not null)
					{
						layer.Enabled = Convert.ToBoolean(objArgs.GetBool("isChecked", false), CultureInfo.InvariantCulture);
						layerHandlerScrollIndex = objArgs.GetInt("scrollIndex", 0);
					}
					break;
				case "SetLayerHandlerShowHide":
					Model.LayerHandlerState = (objArgs.GetBool("isExpanded", false) ? LayerHandlerState.Expanded : LayerHandlerState.Collapsed);
					break;
				case "SetPanAsDefaultMode":
					Model.InteractionMode = (objArgs.GetBool("panNavigationMode", false) ? InteractionMode.Panning : InteractionMode.Default);
					break;
				case "SetMarkingMode":
					// The client sends 0 for rectangle and 1 for lasso; 2 or any other value
					// selects circle.
					int markingMode = objArgs.GetInt("markingMode", 0);

					if (markingMode == 0)
					{
						Model.MarkingMode = MarkingMode.Rectangle;
					}
					else if (markingMode == 1)
					{
						Model.MarkingMode = MarkingMode.Lasso;
					}
					else
					{
						Model.MarkingMode = MarkingMode.Circle;
					}
					break;
				case "ShowContextMenu":
					HandleShowContextMenu(objArgs);
					break;
				case "ShowLayerHandlerContextMenu":
					HandleShowLayerHandlerContextMenu(objArgs);
					break;
				case "ShowLayerContextMenu":
					HandleShowLayerContextMenu(objArgs);
					break;
				case "ScrollMarkerSize":
					HandleScrollMarkerSize(objArgs);
					break;
				case "ZoomIn":
					// The zoom buttons zoom one step from the model's ViewExtent, not from the
					// rendered actual extent used by the generation-bound actions below.
					Navigation.ZoomMapChartViewExtent(Model, Model.ViewExtent, 1);
					break;
				case "ZoomOut":
					Navigation.ZoomMapChartViewExtent(Model, Model.ViewExtent, -1);
					break;
				case "ScrollZoom":
				case "LabelPositionChanged":
				case "ZoomTo":
				case "HandleInteractiveLayer":
				case "SetCenter":
					// These actions depend on the rendered layout, so the render result of the
					// sent generation is fetched and its SyncRoot held. When no view context
					// exists for that generation the action is skipped.
					long generation = objArgs.GetLong("generation", 0);
					TrySetEditGeneration(objArgs);
					using (var renderResult = this.GetRenderResult(generation))
					{
						var viewContext = renderResult?.Value.ViewContext;
						if (viewContext != null)
						{
							lock (viewContext.SyncRoot)
							{
								switch (method)
								{
									case "ZoomTo":
										HandleZoomToLevel(viewContext, objArgs);
										break;
									case "ScrollZoom":
										HandleZoomToPoint(viewContext, objArgs);
										break;
									case "HandleInteractiveLayer":
										HandleInteractiveLayerVisibility(viewContext.Items.MapChartViewContext);
										break;
									case "SetCenter":
										HandleSetCenter(viewContext, objArgs);
										break;
									case "LabelPositionChanged":
										HandleLabelReposition(viewContext, objArgs);
										break;
								}
							}
						}
					}
					break;
				case "AttributionStateChanged":
					attributionState = objArgs.GetBool("attributionState", false);
					break;
				case "SetImageExtent":
					TrySetEditGeneration(objArgs);

					// Sets an image layer's extent from the corners the client dragged. Nothing
					// changes when the layer is not found or either projected corner is invalid.
					ImageLayer imageLayer = (ImageLayer)Model.Layers.FirstOrDefault(x => x.DocumentNodeId.Equals(Guid.Parse(objArgs.GetString("layerId", null))));
					if (imageLayer is null)
					{	
						break;
					}

					var newXMin = objArgs.GetDouble("xMin", 0);
					var newXMax = objArgs.GetDouble("xMax", 0);
					var newYMin = objArgs.GetDouble("yMin", 0);
					var newYMax = objArgs.GetDouble("yMax", 0);
					// Corners arrive in the model's projection and are reprojected into the image
					// layer's own projection before the extent is built.
					var southWestPoint = Model.Projection.ProjectTo(imageLayer.Projection, new PointD(newXMin, newYMin), true);
					var northEastPoint = Model.Projection.ProjectTo(imageLayer.Projection, new PointD(newXMax, newYMax), true);

					if(!southWestPoint.IsValid || !northEastPoint.IsValid)
					{
						break;
					}

					try
					{
						// The extent is set in one transaction under a progress dialog; if the
						// user cancels, the extent is left as it was.
						Model.Context.GetService<ProgressService>().ExecuteWithProgress(Properties.Resources.ImageLayerExtentSettingsProgressTitle, Properties.Resources.ImageLayerExtentSettingsProgressDescription,() =>
						{
							imageLayer.Transactions.ExecuteTransaction(() =>
							{
								var newExtent = GeographicExtent.Create(imageLayer.Projection, northEastPoint, southWestPoint);
								imageLayer.SetExtent(newExtent);
							});
						});
					}
					catch(CanceledException)
					{
						// Do nothing
					}
					break;
				case "ReportImageError":
					// Flags the image layer as having an edit-mode issue; a missing layer is
					// ignored.
					ImageLayer imageLayerReportEditMode = (ImageLayer)Model.Layers.FirstOrDefault(x => x.DocumentNodeId.Equals(Guid.Parse(objArgs.GetString("layerId", null))));
					if (imageLayerReportEditMode is null)
					{
						break;
					}
					imageLayerReportEditMode.HasEditModeIssue = true;
					break;
				case "ClearImageError":
					// Clears the image layer's edit-mode issue flag; a missing layer is ignored.
					ImageLayer imageLayerClearEditMode = (ImageLayer)Model.Layers.FirstOrDefault(x => x.DocumentNodeId.Equals(Guid.Parse(objArgs.GetString("layerId", null))));
					if (imageLayerClearEditMode is not null)
					{
						imageLayerClearEditMode.HasEditModeIssue = false;
					}
					break;
			}
		}

		/// <summary>
		/// Keeps an interactive layer that is visible at the current scale step. Otherwise it
		/// switches to the last enabled data layer visible at that step, and leaves the reference
		/// alone when none is.
		/// </summary>
		private void HandleInteractiveLayerVisibility(MapChartViewContext viewContext)
		{
			if (viewContext == null)
			{
				return;
			}
			int scaleStepIndex = Model.ScaleSteps.CalculateScaleStepIndex(viewContext.DeviceSize.Size, Model.ViewExtent, Model.MinScaleIndex, Model.MaxScaleIndex);
			if (Model.InteractiveLayerReference != null && Model.InteractiveLayerReference.IsVisibleAt(scaleStepIndex))
			{
				return;
			}
			// "Last" follows Model.Layers order; the layer handler lists layers reversed, so this
			// is the first eligible entry shown there.
			MapChartDataLayer? newLayer = Model.Layers.LastOrDefault(l => l is MapChartDataLayer && l.Enabled && l.IsVisibleAt(scaleStepIndex)) as MapChartDataLayer;
			if (newLayer != null && !newLayer.Equals(Model.InteractiveLayerReference))
			{
				Model.InteractiveLayerReference = newLayer;
			}
		}

		/// <summary>
		/// Moves one label of a feature layer to a client position. The position is converted into
		/// the layer's coordinates and stored under the label's category key; unknown layers,
		/// non-feature layers and unknown panels are ignored.
		/// </summary>
		private void HandleLabelReposition(Plot2dViewContext viewContext, JsonBundle args)
		{
			// Label Edit Positions
			TrySetEditGeneration(args);

			var layerId = Guid.Parse(args.GetString("layerId", null));
			CategoryKey key = new CategoryKey(args.GetString("key", null));
			var labelX = double.Parse(args.GetString("x", null), CultureInfo.InvariantCulture);
			var labelY = double.Parse(args.GetString("y", null), CultureInfo.InvariantCulture);

			var mapLayer = Model.Layers.FirstOrDefault(l => l.DocumentNodeId.Equals(layerId)) as MapChartDataLayer;
			if (mapLayer == null)
			{
				return;
			}

			var visualization = mapLayer.Visualization as FeatureLayerVisualization;
			if (visualization == null)
			{
				return;
			}
			var panelIndex = args.GetString("panelIndex", null);

			Plot2dPanel? panel;
			if (!TryFindPanel(viewContext.PlotLayout.Panels, panelIndex, out panel))
			{
				return;
			}
			PointD newMapPosition = new PointD(labelX, labelY);

			// Projected layers get positions in WGS84 from the client; layers without a projection
			// get view coordinates, which are mapped back through the layer's CRS transformation
			// for this panel.
			if (!visualization.Projection.Equals(Projection.None))
			{
				//Assume wgs84 as it is rendered in lat long
				newMapPosition = Projection.Wgs84.ProjectTo(visualization.Projection, newMapPosition, true);
			}
			else
			{
				var rc = viewContext.Items.GetMapChartLayerViewContext(mapLayer, panel);
				newMapPosition = rc.CrsTransformation.InvertedTransform(newMapPosition);
			}

			visualization.MovedMapLabelsDictionary.UpdateLabel(key, new Elteno.Dxp.Application.Visuals.MapComponents.Geometries.Point(newMapPosition.X, newMapPosition.Y));
		}

		/// <summary>
		/// Wheel steps change marker size in half units: a delta of 3 becomes a step of 1.5, and a
		/// delta of -1 a step of -0.5.
		/// </summary>
		private void HandleScrollMarkerSize(JsonBundle args)
		{
			// Marker Size
			var deltaStep = args.GetInt("delta", 0);
			TrySetEditGeneration(args);
			ModifyAndEnsureUpdateImpl(() =>
			{
				this.HandleMarkerSize(deltaStep / 2f);
			});
		}

		/// <summary>
		/// Pans the map so the client's point becomes the new center. The client sends WGS84
		/// coordinates for projected charts and fractions of the view extent for unprojected ones.
		/// </summary>
		private void HandleSetCenter(Plot2dViewContext viewContext, JsonBundle arguments)
		{
			bool useInvisibleTransaction;
			Robustness.Validate(arguments.Count() >= 2, Localization.FormatInvariant("Incorrect argument length for setting new center."));
			TrySetEditGeneration(arguments);

			var x = arguments.GetDouble("x", 0);
			var y = arguments.GetDouble("y", 0);
			// When the flag is absent from the arguments it keeps its default of false.
			arguments.TryGet("useInvisibleTransaction", out useInvisibleTransaction);

			PointD newCenter = new PointD(x, y);
			if (!this.Model.Projection.Equals(Projection.None))
			{
				newCenter = Projection.Wgs84.ProjectTo(Model.Projection, newCenter, true);
			}
			else
			{
				// Example: an extent with X range 0..100 has span 100 and midpoint 50, so x = 0.1
				// gives 100 * 0.1 + 50 = 60.
				GeographicExtent extent = viewContext.Items.MapChartViewContext.ActualViewExtent;
				double newX = extent.XRange.Span * newCenter.X + extent.XRange.Midpoint;
				double newY = extent.YRange.Span * newCenter.Y + extent.YRange.Midpoint;

				newCenter = new PointD(newX, newY);
			}

			ModifyAndEnsureUpdate(() =>
			{
				Navigation.DragMapChartViewExtent(Model, newCenter, useInvisibleTransaction);
			});
		}

		/// <summary>
		/// Raises RightClick at the client position rounded to whole pixels; with no subscriber the
		/// call does nothing.
		/// </summary>
		private void HandleShowContextMenu(JsonBundle args)
		{
			if (RightClick != null)
			{
				var x = args.GetDouble("x", 0);
				var y = args.GetDouble("y", 0);
				var point = new JsonPoint((int)Math.Round(x), (int)Math.Round(y));
			
				RightClick(this, point);
			}
		}

		/// <summary>
		/// Raises LayerHandlerRightClick with the rounded position and the layer id string from the
		/// client.
		/// </summary>
		private void HandleShowLayerHandlerContextMenu(JsonBundle args)
		{
			if (LayerHandlerRightClick != null)
			{
				var x = args.GetDouble("x", 0);
				var y = args.GetDouble("y", 0);
				var point = new JsonPoint((int)Math.Round(x), (int)Math.Round(y));
				var layerId = args.GetString("layerId", null);

				LayerHandlerRightClick(point, layerId);
			}
		}

		/// <summary>
		/// A layer context menu request raises the same RightClick event as ShowContextMenu, not
		/// LayerHandlerRightClick.
		/// </summary>
		private void HandleShowLayerContextMenu(JsonBundle args)
		{
			if (RightClick != null)
			{
				var x = args.GetDouble("x", 0);
				var y = args.GetDouble("y", 0);
				var point = new JsonPoint((int)Math.Round(x), (int)Math.Round(y));

				RightClick(this, point);
			}
		}

		/// <summary>
		/// Zooms by the difference between the requested and current scale step; for example, zoom
		/// 12 at step 9 zooms in 3 steps. Unprojected charts treat the current step as 10, so the
		/// client's level is taken relative to that.
		/// </summary>
		private void HandleZoomToLevel(Plot2dViewContext viewContext, JsonBundle args)
		{
			int zoom = args.GetInt("zoom", 0);
			int currentZoom = viewContext.Items.MapChartViewContext.ScaleStepIndex;
			if (Model.Projection.Equals(Projection.None))
			{
				currentZoom = 10;
			}
			var diff = zoom - currentZoom;
			ModifyAndEnsureUpdate(() =>
			{
				Navigation.ZoomMapChartViewExtent(Model, viewContext.Items.MapChartViewContext.ActualViewExtent, diff);

			});
		}

		/// <summary>
		/// Zooms by a step count around the map point under the client's pixel position, using the
		/// same panel hit test and margin as GetMapCoordinatesFromPoint but staying in CRS
		/// coordinates. A point outside all panels does nothing.
		/// </summary>
		private void HandleZoomToPoint(Plot2dViewContext viewContext, JsonBundle args)
		{
			var x = args.GetDouble("x", 0);
			var y = args.GetDouble("y", 0);
			PointD position = new PointD(x, y);
			// The zoom value is truncated toward zero, so 2.7 becomes 2 and -1.5 becomes -1.
			int zoomStep = (int)args.GetDouble("zoom", 0);

			ModifyAndEnsureUpdate(() =>
			{
				var panel = viewContext.PlotLayout.Panels.FirstOrDefault(x => x.OuterBounds.Contains(new PointF((float)position.X, (float)position.Y)));
				if (panel != null)
				{
					// Need to translate to panel coordinates
					int xWithMargin = Convert.ToInt32(position.X - panel.OuterBounds.Left + 1, CultureInfo.InvariantCulture);
					int yWithMargin = Convert.ToInt32(position.Y - panel.OuterBounds.Top + 1, CultureInfo.InvariantCulture);

					position = new PointD(xWithMargin, yWithMargin);

					if (viewContext.Items.MapChartViewContext != null)
					{
						Matrix2D matrix = viewContext.Items.MapChartViewContext.MapCrsToGdiTransform.Clone();
						matrix.Invert();
						PointD mapCoordinates = matrix.TransformPointD(position);
						Navigation.ZoomMapChartViewExtentTo(Model, viewContext.Items.MapChartViewContext.ActualViewExtent, zoomStep, mapCoordinates);
					}
				}

			});
		}

		/// <summary>
		/// Builds the layer list widget data: state, localized texts, colors resolved from the
		/// widget's styling, a top offset from the page layout, and one entry per layer.
		/// </summary>
		private JsonBundle ReadLayerHandlerWidgetData(Plot2dViewContext viewContext, MapChart snapshotNode)
		{
			JsonBundle data = new JsonBundle();
			data["expandLayerHandler"] = (snapshotNode.LayerHandlerState != LayerHandlerState.Collapsed);
			data["layerHandlerScrollIndex"] = layerHandlerScrollIndex;
			data["maxHeight"] = this.Size.Height;
			data["layerControlToRight"] = false;
			data["showLayersTooltip"] = Properties.Resources.WebMapChartWebViewLayersHandlerShowLayers;
			data["hideLayersTooltip"] = Properties.Resources.WebMapChartWebViewLayersHandlerHideLayers;
			data["nameTitle"] = Properties.Resources.WebMapChartWebViewLayersDisplayName;

			// Read Layer Names Colors from Styling
			data["helpInteractive"] = Properties.Resources.WebMapChartLayerHandlerChangeInteractiveLayerAltText;
			data["helpVisibility"] = Properties.Resources.WebMapChartLayerHandlerChangeVisibilityAltText;

			var layerHandlerWidgetStyle = Box.CreatePath(ContainmentModel.LayerHandlerWidget, snapshotNode);
			
			data["backgroundColor"] = layerHandlerWidgetStyle.BackgroundColor.ToCssColor();
			data["layerTextColor"] = layerHandlerWidgetStyle.Color.ToCssColor();
			//hover
			layerHandlerWidgetStyle.AddPseudoClass("hover");
			data["layerHoverBackgroundColor"] = layerHandlerWidgetStyle.BackgroundColor.ToCssColor();
			layerHandlerWidgetStyle.ClearPseudoClasses();
			// Expand / Collapse Title
			layerHandlerWidgetStyle.AddPseudoClass("section-header");
			data["headerBackgroundColor"] = layerHandlerWidgetStyle.BackgroundColor.ToCssColor();
			data["headerColor"] = layerHandlerWidgetStyle.Color.ToCssColor();
			layerHandlerWidgetStyle.ClearPseudoClasses();
			// Expand / Collapse Icon
			layerHandlerWidgetStyle.AddClass("icon");
			data["iconBackgroundColorDefault"] = layerHandlerWidgetStyle.Color.ToCssColor();
			//hover
			layerHandlerWidgetStyle.AddPseudoClass("hover");
			data["iconBackgroundColorHover"] = layerHandlerWidgetStyle.Color.ToCssColor();
			layerHandlerWidgetStyle.ClearPseudoClasses();
			layerHandlerWidgetStyle.AddClass("icon");
			//active
			layerHandlerWidgetStyle.AddPseudoClass("active");
			data["iconBackgroundColorActive"] = layerHandlerWidgetStyle.Color.ToCssColor();
			layerHandlerWidgetStyle.ClearPseudoClasses();

			// Read CheckBox from styling
			var checkboxStyle = Box.CreatePath(ContainmentModel.CheckBox[ContainmentModel.LayerHandlerWidget], snapshotNode);
			data["checkboxColor"] = checkboxStyle.Color.ToCssColor();
			data["checkboxBackgroundColor"] = checkboxStyle.BackgroundImage != null ? checkboxStyle.BackgroundImage.ToHtmlCss() : string.Empty;
			data["checkboxBorderColor"] = checkboxStyle.BorderBottomColor.ToCssColor();

			// Layout and map view context belong to the render result and are read under its
			// SyncRoot.
			lock (viewContext.SyncRoot)
			{
				// Offset to match stylng and make layerHandler look good
				if (viewContext.PlotLayout != null && viewContext.PlotLayout.Sizes != null)
				{
					Plot2dLayout.PageLayout layout = viewContext.PlotLayout.Sizes;
					// The widget sits below the top page margin plus every top-aligned page and
					// panel-area span.
					data["offsetTop"] = layout.PageMargins.Top + layout.GetSumOfAllPageSpans(Alignment.Top) + layout.GetTotalPanelAreaSpans(Alignment.Top);
				}
				MapChartViewContext? mapChartViewContext = viewContext.Items.MapChartViewContext;

				var bundles = new List<JsonBundle>();
				// Layers are listed in reverse model order. "visible" reflects visibility at the
				// current scale step, and is forced true when the chart auto-zooms.
				foreach (MapChartLayer layer in snapshotNode.Layers.Reverse())
				{
					bool containedInLayer = mapChartViewContext != null && layer.IsVisibleAt(mapChartViewContext.ScaleStepIndex);

					JsonBundle bundle = new JsonBundle();
					bundle["allowInteractive"] = layer is MapChartDataLayer;
					bundle["isInteractive"] = snapshotNode.InteractiveLayerReference != null ? layer.Equals(snapshotNode.InteractiveLayerReference) : false;
					bundle["id"] = layer.DocumentNodeId;
					bundle["enable"] = layer.Enabled;
					bundle["visible"] = containedInLayer || snapshotNode.AutoZoom;
					bundle["name"] = layer.Title;
					bundle["imageUrl"] = MapChartLayerTypeIdentifiers.GetLayerType(layer).GetImageUrlFromLayer();
					bundle["tooltip"] = MapChartLayerTypeIdentifiers.GetLayerType(layer).GetTooltipFromLayer();
					bundle["attribution"] = (layer as TileLayer)?.Copyright;
					bundles.Add(bundle);
				}
				data["layers"] = bundles;
			}
			return data;
		}

		/// <summary>
		/// Fills the chart-level JSON read by the client: interaction switches, page and
		/// marker-size scrollers, zoom limits, each widget's data when that widget is shown, the
		/// marking tool colors and the distance units.
		/// </summary>
		private void ReadMapChartData(Plot2dViewContext viewContext, MapChart snapshotNode, JsonBundle data)
		{
			var interactiveVisualization = snapshotNode.InteractiveLayerVisualization;
			var markerVis = interactiveVisualization as MarkerLayerVisualization;

			data["enableMarking"] = interactiveVisualization != null && interactiveVisualization.Data.MarkingReference != null;
			data["allowInteraction"] = true;

			data["showLayerHandler"] = snapshotNode.ShowLayerHandler;
			data["showNavigationControls"] = snapshotNode.ShowNavigationControls;
			data["showNavigationMode"] = snapshotNode.ShowInteractionMode;
			data["showSearchAroundWidget"] = snapshotNode.ShowSearchField;

			data["layerControlToRight"] = false;

			data["pageScroll"] = new JsonBundle {
				["current"] = snapshotNode.Trellis.ActivePageIndexRuntime,
				["min"] = 0,
				["max"] = snapshotNode.Trellis.PageCount - 1
			};

			data["showScrollOverlay"] = snapshotNode.ShowInteractionOverlay;
			// The marker-size scroller works in half units, so a marker size of 50 reads 100 and
			// the full range 0..100 maps to 0..200. Without a marker layer it reads current -1 and
			// max 0.
			data["markerSizeScroll"] = new JsonBundle
			{
				["current"] = markerVis != null ? markerVis.MarkerSize * 2 : -1,
				["min"] = 0,
				["max"] = markerVis != null ? 200 : 0
			};

			var labelLayer = snapshotNode.InteractiveLayerVisualization as FeatureLayerVisualization;
			data["editLabelPositionsMode"] = labelLayer != null && labelLayer.EditLabelPositionsMode;
			data["panNavigationMode"] = snapshotNode.InteractionMode == InteractionMode.Panning;
			data["markingMode"] = snapshotNode.MarkingMode;

			if (viewContext.Items.MapChartViewContext != null)
			{
				int scaleIndex = viewContext.Items.MapChartViewContext.ScaleStepIndex;
				// Unprojected charts have a zoom range of 0..0; projected ones use the model's
				// limits, defaulting to 0 and 18 when unset.
				int minIndex = snapshotNode.Projection.Equals(Projection.None) ? 0 : snapshotNode.MinScaleIndex.GetValueOrDefault();
				int maxIndex = snapshotNode.Projection.Equals(Projection.None) ? 0 : snapshotNode.MaxScaleIndex.GetValueOrDefault(18);
				data["zoomScroll"] = new JsonBundle {
					["current"] = scaleIndex,
					["min"] = minIndex,
					["max"] = maxIndex
				};
				// Above step 1 the buttons follow the limits: step 5 with 0..18 enables both, and
				// step 18 only zoom out. At step 0 or 1, Navigation.CanZoomMapChartViewExtent
				// decides.
				data["enableZoomIn"] = (scaleIndex > 1 ? scaleIndex < maxIndex : Navigation.CanZoomMapChartViewExtent(snapshotNode, viewContext.Items.MapChartViewContext.ActualViewExtent, 1));
				data["enableZoomOut"] = (scaleIndex > 1 ? scaleIndex > minIndex : Navigation.CanZoomMapChartViewExtent(snapshotNode, viewContext.Items.MapChartViewContext.ActualViewExtent, -1));
			}
			
			if (snapshotNode.ShowNavigationControls || snapshotNode.ShowInteractionMode)
			{
				data["NavigationWidgetData"] = ReadNavigationWidgetData(viewContext, snapshotNode);
			}
			if (snapshotNode.ShowLayerHandler)
			{
				data["LayerHandlerWidgetData"] = ReadLayerHandlerWidgetData(viewContext, snapshotNode);
			}
			if (snapshotNode.ShowSearchField)
			{
				data["SearchAroundWidgetData"] = ReadSearchAroundWidgetData(viewContext, snapshotNode);
			}
			// Attribution data is always sent, unlike the other widgets, which depend on their
			// Show flags.
			data["AttributionWidgetData"] = ReadAttributionWidgetData(viewContext, snapshotNode);

			data["isTrellis"] = viewContext.PlotLayout.Panels.Count > 1;

			Box markingStyle = Box.CreatePath(ContainmentModel.MarkingTool, snapshotNode);
			JsonBundle markingStyleData = new JsonBundle();
			markingStyleData["color"] = markingStyle.Color.ToCssRgba();
			markingStyleData["backgroundColor"] = markingStyle.BackgroundColor.ToCssRgba();
			markingStyleData["borderColor"] = markingStyle.BorderBottomColor.ToCssRgba();
			data["markingStyle"] = markingStyleData;

			// Any unit other than metric or imperial is sent as "nauticalMiles".
			data["distanceUnits"] = (distanceUnits == DistanceUnits.Metric ? "metric" : (distanceUnits == DistanceUnits.Imperial ? "imperial" : "nauticalMiles"));
		}

		/// <summary>
		/// Returns the labels of one panel for label-position editing, or null when the panel index
		/// is not found. Unprojected charts also get the view extent corners and a useNoneCrs flag.
		/// </summary>
		private static JsonBundle? ReadMapChartLabelsForEditMode(Plot2dViewContext viewContext, MapChart snapshotNode, JsonBundle objArgs, long generation)
		{
			string panelIndex = objArgs.GetString("panelIndex", null);

			lock (viewContext.SyncRoot)
			{
				Plot2dPanel? panel;
				if (snapshotNode == null || !MapChartWebViewBase.TryFindPanel(viewContext.PlotLayout.Panels, panelIndex, out panel))
				{
					return null;
				}

				JsonBundle labelBundle = new JsonBundle();
				var layers = snapshotNode.GeneratePanelLayerLabelsForEditMode(viewContext, panel);
				labelBundle["layers"] = layers;

				if (snapshotNode.Projection.Equals(Projection.None))
				{
					GeographicExtent extent = viewContext.Items.MapChartViewContext.ActualViewExtent;

					labelBundle["useNoneCrs"] = true;
					labelBundle["boundsLow"] = extent.SouthWest;
					labelBundle["boundsHigh"] = extent.NorthEast;
				}

				return labelBundle;
			}
		}

		/// <summary>
		/// Builds one panel's JSON: layer definitions with image URLs, label presence, scale
		/// settings for the bottom-left panel, attribution for the last visible panel, projection
		/// data, center and zoom, and widget colors. Projected charts with no valid actual extent
		/// get an empty bundle.
		/// </summary>
		private JsonBundle ReadMapChartPanelData(Plot2dViewContext viewContext, long generation, MapChart snapshotNode, string panelIndex)
		{
			JsonBundle data;

			lock (viewContext.SyncRoot)
			{
				
				MapChartViewContext? mapChartViewContext = viewContext.Items.MapChartViewContext;

				if (snapshotNode == null)
				{
					return new JsonBundle();
				}

				int scaleStepIndex = mapChartViewContext == null ? -1 : mapChartViewContext.ScaleStepIndex;

				// Builds each layer's image URL. Data layers get a generation-bound DataPlotImage
				// key; WMS layers get "WmsPlotImage,layerId" with no generation.
				Func<string, string> imageUriCreator = layerId =>
				{
					var layerLookup = snapshotNode.Layers.FirstOrDefault(l => l.DocumentNodeId.ToString() == layerId);

					string id = ImagePlotPrefixKey;
					string args = Localization.FormatInvariant("{0},{1},{2},{3}", id, panelIndex, layerId, generation);
					if (layerLookup is WmsLayer)
					{
						// Will get new WMS image only when zooming to new accepted level. Data image plots instead using WmsPlotImage
						args = Localization.FormatInvariant("{0},{1}", WmsImagePlotPrefixKey, layerId);
					}
					return ImageUrlGenerator.Invoke(args).ToString();
				};

				data = snapshotNode.RenderPanelWebViewDefinition(imageUriCreator, scaleStepIndex, viewContext);
				// True when at least one feature layer is enabled, valid, projectable into the
				// chart's projection, visible at this scale step (or the chart auto-zooms), and
				// has a valid label column with labels shown.
				data["containsLabels"] = snapshotNode.FeatureLayerVisualizations.Any(x => x.DataLayer.Enabled && x.IsValid && x.Projection.CanProjectTo(snapshotNode.Projection) && (x.DataLayer.IsVisibleAt(scaleStepIndex) || snapshotNode.AutoZoom) && x.LabelColumn.IsValid && x.LabelVisibility != LabelVisibility.None);

				Plot2dPanel? panel;
				if (MapChartWebViewBase.TryFindPanel(viewContext.PlotLayout.Panels, panelIndex, out panel))
				{
					if (viewContext.PlotLayout != null)
					{
						// Probes a point half a panel in from the layout's left and bottom edges;
						// only the panel found there shows the scale bar. Example: a 200 x 150
						// panel in a layout 600 high gives (100, 525).
						int x = (int)(panel.OuterBounds.Width / 2);
						int y = (int)(viewContext.PlotLayout.Bounds.Height - (panel.OuterBounds.Height / 2));

						Plot2dPanel? bottomLeft = viewContext.PlotLayout.PanelFromPoint(new Point(x, y));
						if (panel.Equals(bottomLeft))
						{
							// The scale bar is shown only for Web Mercator charts with ShowScale
							// on.
							data["showScale"] = snapshotNode.ShowScale && snapshotNode.Projection.Equals(Projection.WebMercator);

							var scaleFont = snapshotNode.ScaleFontInternal;
							data["scaleFontName"] = scaleFont.Name;
							data["scaleFontSize"] = scaleFont.SizeInPoints;
							data["scaleFontBold"] = scaleFont.Bold;
							data["scaleFontItalic"] = scaleFont.Italic;

							data["kmLabel"] = Properties.Resources.MapScaleKilometerUnit;
							data["mLabel"] = Properties.Resources.MapScaleMeterUnit;
							data["miLabel"] = Properties.Resources.MapScaleMileUnit;
							data["ftLabel"] = Properties.Resources.MapScaleFootUnit;
							data["nmLabel"] = Properties.Resources.MapScaleNauticalMilesUnit;
							data["distanceUnits"] = (distanceUnits == DistanceUnits.Metric ? "metric" : (distanceUnits == DistanceUnits.Imperial ? "imperial" : "nauticalMiles"));
						}

						// Attribution is flagged only on the last visible panel.
						Plot2dPanel? rightTop = viewContext.PlotLayout.VisiblePanels.LastOrDefault();
						if (panel.Equals(rightTop))
						{
							data["showAttribution"] = true;
						}
					}

					//read initial highlight, so highlight can be removed
					string args = Localization.FormatInvariant("{0},{1},{2},{3}", HighlightPlotPrefixKey, panelIndex, -1, generation);
					// The initial highlight URL uses highlight generation -1, so the panel starts
					// with a highlight image the client can later replace or remove.
					data["highlightUrl"] = ImageUrlGenerator.Invoke(args).ToString();
				}

				data["noneCrs"] = snapshotNode.Projection.Equals(Projection.None);
				// Unprojected charts report Web Mercator's identifier, with Web Mercator's scale
				// steps in place of the model's.
				data["epsg"] = snapshotNode.Projection == Projection.None ? Projection.WebMercator.Identifier : snapshotNode.Projection.Identifier;
				data["proj4def"] = snapshotNode.Projection == Projection.None ? Projection.WebMercator.Identifier : snapshotNode.Projection.Proj4Definition;
				IEnumerable<double> wgs84Steps = new ScaleStepCollection(Projection.WebMercator).Scales;
				data["scaleSteps"] = snapshotNode.Projection == Projection.None ? wgs84Steps : snapshotNode.ScaleSteps.Scales;

				Box renderContext = ContainerBox;
				// SVG is used only for export renders with the SVG feature toggle on; forExport
				// alone reflects the export purpose.
				data["useSVG"] = (FeatureToggles.EnableMapChartSvgExport && renderContext != null && renderContext.ViewSettings.RenderPurpose == RenderPurpose.Export);
				data["forExport"] = (renderContext != null && renderContext.ViewSettings.RenderPurpose == RenderPurpose.Export);
				data["attributionState"] = attributionState;

				if (!snapshotNode.Projection.Equals(Projection.None))
				{
					// A projected chart with no valid actual extent cannot compute a center, so
					// everything built so far is discarded and an empty bundle is returned.
					if (!(mapChartViewContext?.ActualViewExtent.IsValid ?? false))
					{
						return new JsonBundle();
					}
					// The center is sent in WGS84, the same form HandleSetCenter expects back.
					PointD center = snapshotNode.Projection.ProjectTo(Projection.Wgs84, mapChartViewContext.ActualViewExtent.Center, true);
					data["center"] = new JsonBundle().Add("x", center.X).Add("y", center.Y);
					data["zoomLevel"] = mapChartViewContext.ScaleStepIndex;
					data["minLevel"] = snapshotNode.MinScaleIndex.GetValueOrDefault();
					data["maxLevel"] = snapshotNode.MaxScaleIndex.GetValueOrDefault(18);
				}

				var featureLayer = snapshotNode.InteractiveLayerVisualization as FeatureLayerVisualization;
				data["editLabelMode"] = featureLayer != null && featureLayer.EditLabelPositionsMode;

				var layerHandlerWidgetStyle = Box.CreatePath(ContainmentModel.NavigationWidget, snapshotNode);
				JsonBundle colors = new JsonBundle();

				colors["backgroundColor"] = layerHandlerWidgetStyle.BackgroundColor.ToCssColor();
				colors["defaultColor"] = layerHandlerWidgetStyle.Color.ToCssColor();
				colors["borderColor"] = layerHandlerWidgetStyle.BorderBottomColor.ToCssColor();

				//hover
				layerHandlerWidgetStyle.AddPseudoClass("hover");
				colors["hoverBackgroundColor"] = layerHandlerWidgetStyle.BackgroundColor.ToCssColor();

				data["colors"] = colors;
			}
			return data;
		}

		/// <summary>
		/// Builds the search widget data: the current search text, localized labels and messages, a
		/// position offset taken from the page layout, and colors for the default, hover, active
		/// and disabled states.
		/// </summary>
		private JsonBundle ReadSearchAroundWidgetData(Plot2dViewContext viewContext, MapChart snapshotNode)
		{
			JsonBundle data = new JsonBundle();

			data["enabled"] = true;
			data["searchText"] = this.geocodingSearchText;

			JsonBundle resources = new JsonBundle();
			resources["countryLabel"] = Properties.Resources.WebMapChartWebViewSearchFeatureCountry;
			resources["regionLabel"] = Properties.Resources.WebMapChartWebViewSearchFeatureRegion;
			resources["cityLabel"] = Properties.Resources.WebMapChartWebViewSearchFeatureCity;
			resources["neighborhoodLabel"] = Properties.Resources.WebMapChartWebViewSearchFeatureNeighborhood;
			resources["airportLabel"] = Properties.Resources.WebMapChartWebViewSearchFeatureAirport;
			resources["monumentLabel"] = Properties.Resources.WebMapChartWebViewSearchFeatureMonument;
			resources["businessLabel"] = Properties.Resources.WebMapChartWebViewSearchFeatureBusiness;
			resources["stationLabel"] = Properties.Resources.WebMapChartWebViewSearchFeatureStation;
			resources["searchPrompt"] = Properties.Resources.WebMapChartWebViewSearchPrompt;
			resources["noResult"] = Properties.Resources.WebMapChartWebViewSearchNoResult;
			resources["serverError"] = Properties.Resources.WebMapChartWebViewSearchServerError;
			resources["showSearch"] = Properties.Resources.WebMapChartWebViewShowSearch;
			resources["hideSearch"] = Properties.Resources.WebMapChartWebViewHideSearch;
			resources["clearSearch"] = Properties.Resources.WebMapChartWebViewClearSearch;

			data["resources"] = resources;
			
			lock (viewContext.SyncRoot)
			{
				// Offset to match stylng and make the widget show properly
				if (viewContext.PlotLayout != null && viewContext.PlotLayout.Sizes != null)
				{
					Plot2dLayout.PageLayout layout = viewContext.PlotLayout.Sizes;
					data["offsetTop"] = layout.PageMargins.Top + layout.GetSumOfAllPageSpans(Alignment.Top) + layout.GetTotalPanelAreaSpans(Alignment.Top);
					data["offsetLeft"] = layout.TrellisPanelsSize.Width;
				}

				Box searchWidgetStyle = Box.CreatePath(ContainmentModel.SearchAroundWidget, snapshotNode);
				data["backgroundColor"] = searchWidgetStyle.BackgroundColor.ToCssColor();
				data["defaultColor"] = searchWidgetStyle.Color.ToCssColor();
				data["borderColor"] = searchWidgetStyle.BorderBottomColor.ToCssColor();
				searchWidgetStyle.AddPseudoClass("hover");
				data["hoverBackgroundColor"] = searchWidgetStyle.BackgroundColor.ToCssColor();

				searchWidgetStyle.ClearPseudoClasses();
				searchWidgetStyle.AddClass("icon");
				data["iconBackgroundColorDefault"] = searchWidgetStyle.Color.ToCssColor();
				searchWidgetStyle.AddPseudoClass("hover");
				data["iconBackgroundColorHover"] = searchWidgetStyle.Color.ToCssColor();
				searchWidgetStyle.ClearPseudoClasses();
				searchWidgetStyle.AddPseudoClass("active");
				data["iconBackgroundColorActive"] = searchWidgetStyle.Color.ToCssColor();
				searchWidgetStyle.ClearPseudoClasses();
				searchWidgetStyle.AddPseudoClass("disabled");
				data["iconBackgroundColorDisabled"] = searchWidgetStyle.Color.ToCssColor();
				searchWidgetStyle.ClearPseudoClasses();
				
				searchWidgetStyle.ClearClasses();
			}
			return data;
		}

		/// <summary>
		/// Builds the zoom and interaction-mode widget data. The limits follow ReadMapChartData:
		/// 0..0 when unprojected, otherwise the model's limits, defaulting to 0 and 18.
		/// </summary>
		private JsonBundle ReadNavigationWidgetData(Plot2dViewContext viewContext, MapChart snapshotNode)
		{
			JsonBundle data = new JsonBundle();
			int minScaleIndex = snapshotNode.Projection.Equals(Projection.None) ? 0 : snapshotNode.MinScaleIndex.GetValueOrDefault();
			int maxScaleIndex = snapshotNode.Projection.Equals(Projection.None) ? 0 : snapshotNode.MaxScaleIndex.GetValueOrDefault(18);
			lock (viewContext.SyncRoot)
			{
				MapChartViewContext? mapChartViewContext = viewContext.Items.MapChartViewContext;

				if (mapChartViewContext != null)
				{
					int scaleStepIndex = mapChartViewContext.ScaleStepIndex;
					data["enableZoomIn"] = (scaleStepIndex > 1 ? scaleStepIndex < maxScaleIndex : Navigation.CanZoomMapChartViewExtent(snapshotNode, viewContext.Items.MapChartViewContext.ActualViewExtent, 1));
					data["enableZoomOut"] = (scaleStepIndex > 1 ? scaleStepIndex > minScaleIndex : Navigation.CanZoomMapChartViewExtent(snapshotNode, mapChartViewContext.ActualViewExtent, -1));
				}
				var extent = snapshotNode.ExtentForResetViewExtent;
				// Reset is enabled when the reset extent exists and can be applied, and always
				// when no map view context exists yet.
				data["enableReset"] = (extent != null && Navigation.CanSetMapChartViewExtent(snapshotNode, extent)) || mapChartViewContext == null;

				data["minLevel"] = minScaleIndex;
				data["maxLevel"] = maxScaleIndex;

				// Reads -1 for unprojected charts or when no map view context exists.
				int currentZoomLevel = -1;
				if (mapChartViewContext != null && !snapshotNode.Projection.Equals(Projection.None))
				{
					currentZoomLevel = mapChartViewContext.ScaleStepIndex;
				}
				data["currentZoomLevel"] = currentZoomLevel;
				data["navigationControlToRight"] = true;
				data["maxHeight"] = this.Size.Height;
				data["panNavigationMode"] = snapshotNode.InteractionMode == InteractionMode.Panning;
				data["markingMode"] = snapshotNode.MarkingMode;
				data["showNavigationControls"] = snapshotNode.ShowNavigationControls;
				data["showNavigationMode"] = snapshotNode.ShowInteractionMode;

				data["allowInteraction"] = true;
				data["zoomInTooltip"] = Properties.Resources.WebMapChartWebViewZoomIn;
				data["zoomOutTooltip"] = Properties.Resources.WebMapChartWebViewZoomOut;
				data["resetTooltip"] = Properties.Resources.WebMapChartWebViewReset;
				data["panningModeTooltip"] = Properties.Resources.WebMapChartWebViewPanningMode;
				data["markingModeTooltip"] = Properties.Resources.WebMapChartWebViewMarkingMode;
				data["rectangleTooltip"] = Properties.Resources.WebMapChartWebViewMarkingRectangle;
				data["lassoTooltip"] = Properties.Resources.WebMapChartWebViewMarkingLasso;
				data["circleTooltip"] = Properties.Resources.WebMapChartWebViewMarkingCircle;

				if (viewContext.PlotLayout != null && viewContext.PlotLayout.Sizes != null)
				{
					Plot2dLayout.PageLayout layout = viewContext.PlotLayout.Sizes;
					data["offsetTop"] = layout.PageMargins.Top + layout.GetSumOfAllPageSpans(Alignment.Top) + layout.GetTotalPanelAreaSpans(Alignment.Top);
					data["offsetLeft"] = layout.TrellisPanelsSize.Width;
				}

				Box navWidgetStyle = Box.CreatePath(ContainmentModel.NavigationWidget, snapshotNode);
				data["backgroundColor"] = navWidgetStyle.BackgroundColor.ToCssColor();
				navWidgetStyle.AddClass("icon");
				data["iconBackgroundColorDefault"] = navWidgetStyle.Color.ToCssColor();
				navWidgetStyle.AddPseudoClass("hover");
				data["iconBackgroundColorHover"] = navWidgetStyle.Color.ToCssColor();
				navWidgetStyle.ClearPseudoClasses();
				navWidgetStyle.AddPseudoClass("active");
				data["iconBackgroundColorActive"] = navWidgetStyle.Color.ToCssColor();
				navWidgetStyle.ClearPseudoClasses();
				navWidgetStyle.AddPseudoClass("disabled");
				data["iconBackgroundColorDisabled"] = navWidgetStyle.Color.ToCssColor();
				navWidgetStyle.ClearPseudoClasses();
				navWidgetStyle.ClearClasses();
			}
			return data;
		}

		private JsonBundle ReadAttributionWidgetData(Plot2dViewContext viewContext, MapChart snapshotNode)
		{
			JsonBundle data = new JsonBundle();

			lock (viewContext.SyncRoot)
			{
				data["separator"] = " | ";
				data["prefix"] = "";
				data["offset"] = new int[] { 4, 4 };
				data["fontSize"] = 8;
				data["fontFamily"] = "Roboto";
				data["opacity"] = 0.5;
				// && binds tighter than ||, so the widget is expanded for export renders or when
				// the client has expanded it.
				data["expanded"] = ContainerBox != null && ContainerBox.ViewSettings.RenderPurpose == RenderPurpose.Export || attributionState;
				data["forExport"] = ContainerBox != null && ContainerBox.ViewSettings.RenderPurpose == RenderPurpose.Export;
				data["tooltip"] = "Copyright";

				if (viewContext.PlotLayout != null && viewContext.PlotLayout.Sizes != null)
				{
					data["offsetLeft"] = viewContext.PlotLayout.Sizes.TrellisPanelsSize.Width;
				}

				Box widgetStyle = Box.CreatePath(ContainmentModel.NavigationWidget, snapshotNode);
				var colors = new JsonBundle { ["backgroundColor"] = widgetStyle.BackgroundColor.ToCssColor(), ["defaultColor"] = widgetStyle.Color.ToCssColor(), ["borderColor"] = widgetStyle.BorderBottomColor.ToCssColor() };
				//hover
				widgetStyle.AddPseudoClass("hover");
				colors["hoverBackgroundColor"] = widgetStyle.BackgroundColor.ToCssColor();
				data["colors"] = colors;

				IList<JsonBundle> copyrightText = new List<JsonBundle>();

				MapChartLayer? standardTileLayer = snapshotNode.Layers.FirstOrDefault(l => l is StandardTileLayer && l.Enabled);

				if(standardTileLayer != null)
				{
					JsonBundle bundle = new JsonBundle { 
						["text"] = (standardTileLayer as StandardTileLayer)?.Copyright,
						["url"] = (standardTileLayer as StandardTileLayer)?.CopyrightLink,
						["vectorText"] = (standardTileLayer as StandardTileLayer)?.CopyrightForPrinting
					};
					copyrightText.Add(bundle);
				}

				foreach (var layer in snapshotNode.Layers)
				{
					if(layer is TmsLayer && layer.Enabled)
					{
						JsonBundle bundle = new JsonBundle
						{
							["text"] = (layer as TmsLayer).CopyrightText,
							["url"] = (layer as TmsLayer).CopyrightLink
						};
						copyrightText.Add(bundle);
					}
				}
				data["attributions"] = copyrightText;
			}
			return data;
		}

		/// <summary>
		/// After the base resize, unprojected charts clear every feature layer's render cache;
		/// projected charts keep theirs.
		/// </summary>
		protected override void OnResize()
		{
			base.OnResize();

			if(this.Model.Projection.Equals(Projection.None))
			{
				foreach (var featureLayerVisualization in Model.FeatureLayerVisualizations)
				{
					featureLayerVisualization.RenderCache.Clear();
				}
			}
		}

		/// <summary>
		/// Plus and minus zoom one step, or with Shift change marker size by 0.5 when a marker
		/// layer is interactive. Arrow keys and Space move picking. Home, End, PageUp and PageDown
		/// change trellis pages only when there is more than one page. All other keys go to the
		/// base.
		/// </summary>
		protected override void OnKeyDown(KeyboardKeys keyCode, bool shiftKey, bool ctrlKey)
		{
			if(keyCode.Equals(KeyboardKeys.Add) || keyCode.Equals(KeyboardKeys.Subtract))
			{
				// Shift changes the marker size instead of zooming. Without a marker layer to
				// resize, the key zooms as it does without shift.
				if(shiftKey && HandleMarkerSize(keyCode.Equals(KeyboardKeys.Add) ? 0.5f : -0.5f))
				{
					return;
				}

				long generation = this.GetCurrentViewContextGeneration();

				// Zooming uses the rendered extent only when the latest render result matches the
				// current view context generation; otherwise the key press is ignored.
				using var renderResult = this.GetLatestRenderResult(generation, out bool generationMatches);
				var viewContext = renderResult?.Value.ViewContext;
				if (viewContext != null && generationMatches)
				{
					Navigation.ZoomMapChartViewExtent(Model, viewContext.Items.MapChartViewContext.ActualViewExtent, keyCode.Equals(KeyboardKeys.Add) ? 1 : -1);
				}
			}
			else if(keyCode.Equals(KeyboardKeys.Up) || keyCode.Equals(KeyboardKeys.Down) || keyCode.Equals(KeyboardKeys.Left) || keyCode.Equals(KeyboardKeys.Right) || keyCode.Equals(KeyboardKeys.Space))
			{
				PickDirection direction;
				switch(keyCode)
				{
					case KeyboardKeys.Right:
						direction = PickDirection.Right;
						break;
					case KeyboardKeys.Down:
						direction = PickDirection.Down;
						break;
					case KeyboardKeys.Left:
						direction = PickDirection.Left;
						break;
					case KeyboardKeys.Up:
						direction = PickDirection.Up;
						break;
					case KeyboardKeys.Space:
						direction = PickDirection.None;
						break;
					default:
						direction = PickDirection.Up;
						break;
				}

				// PickNext runs with data-view evaluation on the application thread suppressed for
				// its duration.
				using (new DataViewEvaluationOnApplicationThreadSuppression())
				{
					PickNext(direction, shiftKey, ctrlKey);
				}
			}
			else if (keyCode.Equals(KeyboardKeys.Home) && Model.Trellis.PageCount > 1)
			{
				Model.Trellis.ActivePageIndex = 0;
			}
			else if (keyCode.Equals(KeyboardKeys.End) && Model.Trellis.PageCount > 1)
			{
				Model.Trellis.ActivePageIndex = Model.Trellis.PageCount - 1;
			}
			else if (keyCode.Equals(KeyboardKeys.PageUp) && Model.Trellis.PageCount > 1)
			{
				// Page moves are clamped: PageUp on page 0 stays on 0, and PageDown on the last
				// page stays there.
				Model.Trellis.ActivePageIndex = Math.Max(0, Model.Trellis.ActivePageIndex - 1);
			}
			else if (keyCode.Equals(KeyboardKeys.PageDown) && Model.Trellis.PageCount > 1)
			{
				Model.Trellis.ActivePageIndex = Math.Min(Model.Trellis.PageCount - 1, Model.Trellis.ActivePageIndex + 1);
			}
			else
			{
				base.OnKeyDown(keyCode, shiftKey, ctrlKey);
			}
		}

		/// <summary>
		/// Collects a WMS layer's get-map issues into a per-layer collection kept in
		/// TemporaryWmsErrors, copies them into the view context's plot issues, then reports the
		/// plot issues. A missing layer id, view context or WMS layer makes it a no-op.
		/// </summary>
		private void ReportWmsError(Plot2dViewContext? viewContext, MapChart snapshotNode, JsonBundle objArgs)
		{
			string layerIdStr = objArgs.GetString("layerId", null);
			if (layerIdStr == null || viewContext == null)
			{
				return;
			}

			Guid layerDocumentNodeId = Guid.Parse(layerIdStr);
			var layer = snapshotNode.Layers.FirstOrDefault(l => l.DocumentNodeId.Equals(layerDocumentNodeId)) as WmsLayer;
			if (layer == null)
			{
				return;
			}

			lock (viewContext.SyncRoot)
			{

				// GetOrAdd reuses the layer's existing collection, so repeated reports for one
				// layer go into the same collection until ClearWmsError removes it.
				VisualizationIssueCollection reportsCollection = TemporaryWmsErrors.GetOrAdd(layerDocumentNodeId, (Guid x) => { return new VisualizationIssueCollection(); });
				layer.ReportGetMapIssues(viewContext, reportsCollection);

				if (reportsCollection != null)
				{
					viewContext.PlotIssues.CopyReportsFrom(reportsCollection);
				}
			}

			// Reporting happens after the lock is released.
			ReportPlotIssues(viewContext);
		}

		/// <summary>
		/// Removes the layer's stored WMS issue collection; issues already copied into a view
		/// context's plot issues are not touched here.
		/// </summary>
		private void ClearWmsError(Plot2dViewContext viewContext, JsonBundle objArgs)
		{
			string layerIdStr = objArgs.GetString("layerId", null);
			if (layerIdStr == null)
			{
				return;
			}

			Guid layerDocumentNodeId = Guid.Parse(layerIdStr);
			VisualizationIssueCollection reportsCollection;
			TemporaryWmsErrors.TryRemove(layerDocumentNodeId, out reportsCollection);
		}
	}
}
