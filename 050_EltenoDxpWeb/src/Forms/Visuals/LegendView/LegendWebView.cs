/*
 * Describes a visualization's legend to the browser as JSON, and later answers image, pick,
 * highlight, mark and authoring requests against the state it described. Each GetLegend read takes
 * a new token, snapshots the legend and stores a LegendResult in renderBuffer. That result holds
 * the snapshot, the container box and a map from numeric ids to category keys. Later requests send
 * the token back and are resolved through TryGetResult, so they read the stored snapshot instead
 * of the live model. Triggers wired in InitializeTriggers send an update script to the client, and
 * one child AxisTrayWebView per legend axis is kept in step with the visualization.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;

using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Visuals.LegendView {
	[DoNotUseOutsideAssembly]
	internal class LegendWebView : NestingWebView<Legend> {
		/// <summary>
		/// Holds one LegendResult per GetLegend call, looked up by token; it is disposed together
		/// with this view.
		/// </summary>
		private readonly RenderResultBuffer<LegendResult> renderBuffer;
		/// <summary>
		/// Keyed by the DocumentNodeId of each legend axis or expression column; the dictionary
		/// itself is the lock object for every read and write of it.
		/// </summary>
		private readonly Dictionary<Guid, AxisTrayWebView> axisTrayWebViews = new Dictionary<Guid, AxisTrayWebView>();
		private readonly object markerSizeStateLock = new object();
		private readonly object tokenLock = new object();
		private bool isInAuthorMode;
		private MarkerSizeState markerSizeState;
		/// <summary>
		/// Incremented under tokenLock once per GetLegend read; it starts at 0, so the first token
		/// handed out is 1.
		/// </summary>
		private long token;

		public LegendWebView(Legend legend) : base(legend) {
			token = 0;
			renderBuffer = new RenderResultBuffer<LegendResult>(ApplicationThread.GetImpl());
		}

		/// <summary>
		/// Setting the flag pushes it to every tray held at that moment; trays created later copy
		/// it in UpdateAxisTrayWebViews.
		/// </summary>
		public bool IsInAuthorMode {
			get { return isInAuthorMode; }
			set {
				isInAuthorMode = value;
				lock (axisTrayWebViews) {
					foreach (var axisTrayWebView in axisTrayWebViews.Values) {
						axisTrayWebView.IsInAuthorMode = value;
					}
				}
			}
		}
		/// <summary>
		/// Never returns null: when nothing has been set the getter falls back to
		/// MarkerSizeState.Empty, and the setter rejects null.
		/// </summary>
		public MarkerSizeState MarkerSizeState {
			get {
				lock (markerSizeStateLock) {
					return markerSizeState ?? MarkerSizeState.Empty;
				}
			}
			set {
				Robustness.ValidateArgumentNotNull("value", value);
				lock (markerSizeStateLock) {
					markerSizeState = value;
				}
			}
		}

		/// <summary>
		/// Chooses between the horizontal and vertical code paths in the init script, in GetLegend
		/// and in OnRenderTrigger.
		/// </summary>
		public Orientation LegendOrientation {
			get;
			set;
		}

		/// <summary>
		/// Items come from the visualization above the given legend, so a snapshot node yields
		/// snapshot items and Model yields live items; the current MarkerSizeState is always
		/// applied.
		/// </summary>
		public IEnumerable<LegendItem> GetLegendItems(Legend legend) {
			return legend.Context.GetAncestor<Visualization>().GetLegendItems(MarkerSizeState);
		}

		protected override void CreateCssCore(IDictionary<string, string> css, Legend snapshotNode) {
			base.CreateCssCore(css, snapshotNode);

			// FontInfo is nullable; the font is written over the base CSS only when one is set.
			var fontInfo = snapshotNode.FontInfo;
			if (fontInfo != null) {
				fontInfo.Value.ApplyToCssMap(css);
			}
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				renderBuffer.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Image keys have the form "itemGuid,token", so "abc,7" splits into two parts and token 7
		/// selects the stored result. A key that does not split into exactly two parts or does not
		/// parse falls through to the base handler.
		/// </summary>
		protected override ImageData GetImageDataCore(Legend snapshotNode, string key) {
			var keys = key.Split(',');
			long lookupToken;
			if (keys.Length == 2 && long.TryParse(keys[1], out lookupToken)) {
				var requestHandled = false;
				// The result handle is released when the block ends, and the rendered image is
				// disposed in the finally block once ImageData has been created from it.
				using (var result = TryGetResult(lookupToken)) {
					SfImage image = null;
					try {
						if (result != null) {
							// The item is looked up and drawn inside the snapshot, using the box
							// stored with the result, so the image matches what GetLegend
							// described for that token.
							result.Value.Snapshot.Read(reqSnapshotNode => {
								LegendItem item;
								if (TryGetLegendItem(keys[0], reqSnapshotNode, out item)) {
									requestHandled = true;
									IRenderLegendItem renderer = item;
									var viewContext = CreateLegendViewContext(renderer);
									// requestHandled is already true at this point, so a missing
									// view context returns null instead of falling through to the
									// base handler.
									if (viewContext == null) {
										return;
									}
									image = RenderLegendItem(reqSnapshotNode, renderer, viewContext, result.Value.Box);
								}
							});
						}

						// When the token is unknown or the item is not found, control reaches the
						// base handler below.
						if (requestHandled) {
							return image != null ? ImageData.Create(image) : null;
						}
					} finally {
						if (image != null) {
							image.Dispose();
						}
					}
				}
			}
			return base.GetImageDataCore(snapshotNode, key);
		}

		protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, Legend snapshotNode) {
			base.GetInitializationScriptCore(scriptBuilder, snapshotNode);

			var visualization = snapshotNode.GetAncestor<Visualization>();

			var id = Id;
			// Dock and content alignment are always read from HorizontalLegend, even when this
			// legend is vertical.
			var isHorizontal = LegendOrientation == Orientation.Horizontal;
			var dock = visualization.HorizontalLegend.Dock.ToString();
			var contentAlignment = visualization.HorizontalLegend.ContentAlignment.ToString();

			// Only a horizontal legend drawn inside a container whose purpose is not Legend gets a
			// top or bottom class. For example, a horizontal legend docked Top in a content area
			// yields ["sfc-horizontal", "sfpc-top"].
			var isContentArea = ContainerBox != null && ContainerBox.ViewSettings.RenderPurpose != RenderPurpose.Legend;
			var isHorizontalTop = visualization.HorizontalLegend.Dock == HorizontalLegendDock.Top;
			var markClasses = new List<string> { "sfc-" + (isHorizontal ? "horizontal" : "vertical") };
			if (isContentArea && isHorizontal) {
				markClasses.Add("sfpc-" + (isHorizontalTop ? "top" : "bottom"));
			}

			// Invariant culture keeps the number formatting the same on every server locale; the
			// booleans and class list go through the JSON serializer, and the other values are
			// placed inside single quotes.
			scriptBuilder.AppendFormat(CultureInfo.InvariantCulture, "Elteno.Visuals.Legend.initialize('{0}', {1}, '{2}', '{3}', {4});", id, JsonSerializer.Serialize(isHorizontal), dock,
				contentAlignment, JsonSerializer.Serialize(markClasses.ToArray()));
		}

		/// <summary>
		/// A font change only invalidates the view and does not send the update script that the
		/// render trigger sends.
		/// </summary>
		protected virtual Trigger GetInvalidateTrigger() {
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(Model, Legend.PropertyNames.Font)
			);
		}

		/// <summary>
		/// Combines every change that alters legend content: the visualization's own render
		/// trigger, the values-per-item limit, visibility and title flags of legend items, the
		/// style sheet, data table changes, the marking list and names, and the data function list.
		/// </summary>
		protected virtual Trigger GetRenderTrigger() {
			var visualization = Model.Context.GetAncestor<Visualization>();
			var dataManager = visualization.Context.GetService<DataManager>();
			var manager = visualization.Context.GetService<Elteno.Dxp.Framework.Styles.StyleManager>();

			return Trigger.CreateCompositeTrigger(
				visualization.GetRenderTrigger(),
				Trigger.CreatePropertyTrigger(Model, Legend.PropertyNames.MaxValuesPerLegendItem),
				Trigger.CreateSubTreeTrigger(visualization, typeof (LegendItem), LegendItem.PropertyNames.ShowTitle, LegendItem.PropertyNames.HasContent, LegendItem.PropertyNames.Visible),
				Trigger.CreatePropertyTrigger(manager, Dxp.Framework.Styles.StyleManager.PropertyNames.StyleSheet),
				Elteno.Dxp.Application.DataTableChangeHandler.GetRenderTrigger(visualization),
				Trigger.CreatePropertyTrigger(dataManager.Markings, DataMarkingSelectionCollection.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(dataManager.Markings, typeof (DataMarkingSelection), DataSelection.PropertyNames.Name),
				Trigger.CreatePropertyTrigger(dataManager.DataFunctions, Dxp.Data.DataFunctions.DataFunctionCollection.PropertyNames.Items)
			);
		}

		/// <summary>
		/// Wires both triggers and the axis tray watcher, then calls UpdateAxisTrayWebViews once so
		/// the trays exist before the first change arrives.
		/// </summary>
		protected void InitializeTriggers() {
			var visualization = Model.Context.GetAncestor<Visualization>();

			var renderTrigger = GetRenderTrigger();
			var invalidateTrigger = GetInvalidateTrigger();
			AddEventHandler(OnRenderTrigger, renderTrigger);
			AddEventHandler(Invalidate, invalidateTrigger);
			EventManager.AddEventHandler(UpdateAxisTrayWebViews, visualization.GetLegendAxisTraysChangedTrigger());
			UpdateAxisTrayWebViews();
		}

		/// <summary>
		/// Dispatches by exact, case-sensitive method name. Color, Series, SetShape and Set3DShape
		/// run only in author mode; otherwise they and any unknown method go to the base handler.
		/// </summary>
		protected override void InvokeModifyImpl(string method, string args) {
			var webAnalysis = this.GetService<IWebAnalysis>();
			var isHighlight = "Highlight".Equals(method, StringComparison.Ordinal);
			if ("ChangeDataTable".Equals(method, StringComparison.Ordinal)) {
				// args carry the legend item id and, under "value", the name of the table to
				// switch to; the change happens only when the selector is available and the name
				// is known.
				UpdateInVisualization<LegendDataTableItem>(args, (visualization, a) => {
					var dataTableChangeHandler = new Elteno.Dxp.Application.DataTableChangeHandler(visualization);
					DataTable table;
					if (dataTableChangeHandler.IsChangeSelectorAvailable && dataTableChangeHandler.Tables.TryGetValue(a.GetString("value"), out table)) {
						dataTableChangeHandler.ChangeDataTable(table);
					}
				});
			} else if ("ChangeMarking".Equals(method, StringComparison.Ordinal)) {
				// A value that names a marking sets it; a value equal to the localized None text
				// clears the reference; any other value changes nothing.
				UpdateInVisualization<LegendMarkingItem>(args, (visualization, dl) => {
					DataMarkingSelection markingReference;
					if (visualization.Context.GetService<DataManager>().Markings.TryGetValue(dl.GetString("value"), out markingReference)) {
						visualization.Data.MarkingReference = markingReference;
					} else if (dl.GetString("value").Equals(WebControlResources.DataTableTray_None, StringComparison.Ordinal)) {
						visualization.Data.MarkingReference = null;
					}
				});
			} else if (isHighlight || "Mark".Equals(method, StringComparison.Ordinal)) {
				//Extract target.
				var jsonargs = JsonBundle.Deserialize(args);
				// The token names the GetLegend result the client is acting on; when that result
				// is no longer in the buffer, the request is ignored.
				var token = jsonargs.GetLong("token");

				using (var result = TryGetResult(token)) {
					if (result == null) {
						return;
					}

					//Find corresponding visualization
					Guid legendId;
					jsonargs.TryGetGuid("legendId", out legendId);
					// The live visualization is resolved first and must have a view; the target
					// rows themselves are resolved from the snapshot below.
					var visualization = Model.GetAncestor<Visualization>().GetVisualizationFromLegend(legendId);
					if (visualization == null || visualization.PlotDataModel.View == null) {
						return;
					}

					//Find marker
					var operation = DataSelectionOperation.Replace;
					Snapshot<Visualization> snapshot = null;
					PickResult pickResult = null;

					// Resolving inside the stored snapshot keeps the category key and row indices
					// consistent with the legend the client was shown.
					result.Value.Snapshot.Read(legend => {
						var snapshotViz = legend.GetAncestor<Visualization>().GetVisualizationFromLegend(legendId);
						if (snapshotViz == null || snapshotViz.Data.DataTableReference == null) {
							return;
						}

						var lookupKey = jsonargs.GetLong("key");
						// The numeric key is one of the ids recorded for this token during
						// Populate; an unknown id ends the request with no effect.
						if (!result.Value.IdToCategoryKey.ContainsKey(lookupKey)) {
							return;
						}
						var key = result.Value.IdToCategoryKey[lookupKey];

						var index = jsonargs.GetInt("index");
						var role = jsonargs.GetString("role");

						// The role string marks the "other" bucket or the empty category, which
						// GetViewIndexSetForSubItem treats separately from ordinary values.
						var isOther = role == "other";
						var isEmpty = role == "empty";

						Guid coloringId;
						jsonargs.TryGetGuid("coloringid", out coloringId);
						var indexSet = LegendAxisItem.GetViewIndexSetForSubItem(snapshotViz, coloringId, jsonargs.GetString("axisname"), isOther, index, key, isEmpty);
						if (indexSet == null) {
							return;
						}

						var view = snapshotViz.PlotDataModel.InnerView ?? snapshotViz.PlotDataModel.View;
						var marker = new Marker(view, indexSet, RectangleF.Empty, null);
						// Highlight always builds a pick, while Mark builds one only when the
						// snapshot visualization has a marking reference.
						if (isHighlight) {
							snapshot = Snapshot<Visualization>.CreateFromSnapshotNode(snapshotViz);
							pickResult = new PickResult(marker);
						} else if (snapshotViz.Data.MarkingReference != null) {
							snapshot = Snapshot<Visualization>.CreateFromSnapshotNode(snapshotViz);
							// Toggling subtracts when any row in the set is already marked and
							// adds otherwise; for example, rows 3 and 5 with only 5 marked are
							// subtracted. Without toggle, Replace stays in effect.
							if (jsonargs.GetBool("toggle")) {
								operation = view.IsAnyMarked(indexSet) ? DataSelectionOperation.Subtract : DataSelectionOperation.Add;
							}
							pickResult = new PickResult(marker);
						}
					});

					// The pick uses the snapshot built above, which is disposed after the call.
					// When a highlight finds no target, the live table's highlight is cleared
					// instead.
					if (pickResult != null) {
						using (snapshot) {
							if (isHighlight) {
								visualization.HighlightObject(pickResult, snapshot);
							} else {
								visualization.MarkObject(pickResult, operation, snapshot);
							}
						}
					} else if (isHighlight && visualization.Data.DataTableReference != null) {
						visualization.Data.Highlighting.ClearHighlight(visualization.Data.DataTableReference);
					}
				}
			} else if ("ClearMarking".Equals(method, StringComparison.Ordinal)) {
				// Clear markings by clicking into the bounds of the Legend.
				var visualization = Model.Context.GetAncestor<Visualization>();
				if (visualization == null) {
					return;
				}
				// Marking is cleared on the interactive visualization returned here, not
				// necessarily on the legend's own ancestor.
				visualization = visualization.GetInteractiveVisualization();
				if (visualization == null || visualization.Data.MarkingReference == null || visualization.Data.DataTableReference == null) {
					return;
				}
				visualization.Data.MarkingReference.ClearMarking(visualization.Data.DataTableReference);
			} else if ("ClearHighlight".Equals(method, StringComparison.Ordinal)) {
				// Clear highlight by clicking into the bounds of the Legend.
				var visualization = Model.Context.GetAncestor<Visualization>();
				// Clearing the highlight requires both a marking reference and a data table
				// reference to be set.
				if (visualization == null || visualization.Data.MarkingReference == null || visualization.Data.DataTableReference == null) {
					return;
				}
				visualization.Data.Highlighting.ClearHighlight(visualization.Data.DataTableReference);
			} else if ("Color".Equals(method, StringComparison.Ordinal) && webAnalysis.IsInAuthorMode) {
				var bundle = JsonBundle.Deserialize(args);
				var token = bundle.GetLong("token");
				CategoryKey key;
				using (var result = TryGetResult(token)) {
					if (result == null) {
						return;
					}
					// The token only translates the client's numeric key into a category key; the
					// handle is released before the coloring is changed.
					key = result.Value.IdToCategoryKey[bundle.GetLong("key")];
				}

				Guid legendItemId;
				bundle.TryGetGuid("legenditemid", out legendItemId);
				Guid coloringId;
				bundle.TryGetGuid("coloringid", out coloringId);
				Guid ruleId;
				bundle.TryGetGuid("ruleid", out ruleId);
				Guid detailId;
				bundle.TryGetGuid("detailid", out detailId);
				var isEmpty = bundle.GetBool("isempty");
				// Parses an HTML color string such as "#FF0000" or a named color.
				var color = System.Drawing.ColorTranslator.FromHtml(bundle.GetString("color"));

				OnSetColor(legendItemId, coloringId, ruleId, detailId, isEmpty, key, color);
			} else if ("Series".Equals(method, StringComparison.Ordinal) && webAnalysis.IsInAuthorMode) {
				var bundle = JsonBundle.Deserialize(args);
				var token = bundle.GetLong("token");
				CategoryKey key;
				using (var result = TryGetResult(token)) {
					if (result == null) {
						return;
					}
					key = result.Value.IdToCategoryKey[bundle.GetLong("key")];
				}
				// The series type is parsed by its enum name, case-sensitively.
				var seriesType = (CombinationChartSeriesType) Enum.Parse(typeof (CombinationChartSeriesType), bundle.GetString("seriestype"));

				var indexedCombinationChartSeriesType = Model.Context.GetAncestor<Visualization>().Context.GetService<IndexedCombinationChartSeriesType>();

				// Assigns only when the stored type differs from the requested one, so a repeated
				// request makes no assignment.
				if (key != null && indexedCombinationChartSeriesType != null && indexedCombinationChartSeriesType[key] != seriesType) {
					indexedCombinationChartSeriesType[key] = seriesType;
				}
			} else if ("SetShape".Equals(method, StringComparison.Ordinal) && webAnalysis.IsInAuthorMode) {
				var bundle = JsonBundle.Deserialize(args);
				var token = bundle.GetLong("token");
				CategoryKey key;
				using (var result = TryGetResult(token)) {
					if (result == null) {
						return;
					}

					key = result.Value.IdToCategoryKey[bundle.GetLong("key")];
				}
				// The client sends the shape as an integer string, parsed with the invariant
				// culture and cast to MarkerType.
				var shapeType = (MarkerType) Convert.ToInt32(bundle.GetString("shapeid"), Internal.Utilities.Localization.InvariantCulture);

				var items = GetLegendItems(Model);
				var legendItemId = new Guid(bundle.GetString("legenditemid"));

				// An item of another type becomes null here, which leaves axis null and skips the
				// change.
				var selectedItem = items.FirstOrDefault(item => item.DocumentNodeId == legendItemId) as LegendMarkerShapeItem;

				ShapeAxis axis = null;
				if (selectedItem != null) {
					axis = (ShapeAxis) selectedItem.Axis;
				}

				if (axis != null && key != null) {
					var markerShape = new MarkerShape(shapeType);
					axis.ShapeMap[key] = markerShape;
					// Choosing a shape for the empty category also makes it the axis default
					// shape.
					if (key.IsEmpty) {
						axis.DefaultShape = markerShape;
					}
				}
			} else if ("Set3DShape".Equals(method, StringComparison.Ordinal) && webAnalysis.IsInAuthorMode) {
				var bundle = JsonBundle.Deserialize(args);
				var token = bundle.GetLong("token");
				CategoryKey key;
				using (var result = TryGetResult(token)) {
					if (result == null) {
						return;
					}

					key = result.Value.IdToCategoryKey[bundle.GetLong("key")];
				}
				// Same flow as SetShape, but for 3D shapes on a ShapeAxis3D.
				var shapeType = (Shape3DType) Convert.ToInt32(bundle.GetString("shapeid"), Internal.Utilities.Localization.InvariantCulture);

				var items = GetLegendItems(Model);
				var legendItemId = new Guid(bundle.GetString("legenditemid"));

				var selectedItem = items.FirstOrDefault(item => item.DocumentNodeId == legendItemId) as LegendShape3DItem;

				ShapeAxis3D axis = null;
				if (selectedItem != null) {
					axis = (ShapeAxis3D) selectedItem.Axis;
				}

				if (axis != null && key != null) {
					var shape3D = new Shape3D(shapeType);
					axis.ShapeMap[key] = shape3D;
					if (key.IsEmpty) {
						axis.DefaultShape = shape3D;
					}
				}
			} else {
				base.InvokeModifyImpl(method, args);
			}
		}

		protected override IReadResult InvokeReadImpl(string method, string args, Legend snapshotNode, ReadContext readContext) {
			// Outside a static view, the read is cancelled once it is no longer valid for the live
			// document.
			readContext.CancelOnNotValidInLive = !IsStatic;

			if ("GetLegend".Equals(method, StringComparison.Ordinal)) {
				var visualization = snapshotNode.GetAncestor<Visualization>();
				if (PerformanceLogger != null) {
					PerformanceLogger.Log("GetLegendStart", visualization);
				}
				var legendInfo = new JsonBundle();
				legendInfo["isHorizontal"] = LegendOrientation == Orientation.Horizontal;
				
				if (LegendOrientation == Orientation.Horizontal) {
					legendInfo["contentAlignment"] = visualization.HorizontalLegend.ContentAlignment.ToString();
					legendInfo["rowHeight"] = HorizontalLegendWebView.GetRowHeight(ContainerBox);
				}

				// While streaming data is pending, a static view reports the flag with no items,
				// and a live view returns no result.
				if (visualization.IsAwaitingStreamingData()) {
					if (IsStatic) {
						legendInfo["isAwaitingStreamingData"] = true;
						return legendInfo.AsReadResult();
					}

					return null;
				}

				var resultList = new List<JsonBundle>();
				legendInfo["items"] = resultList;
				legendInfo["scrollbarEnabled"] = ContainerBox == null || ContainerBox.ViewSettings.RenderPurpose == RenderPurpose.Legend;

				long tokenLookup;
				// Each GetLegend gets a fresh token under tokenLock, so two concurrent reads never
				// share one.
				lock (tokenLock) {
					tokenLookup = ++token;
				}
				legendInfo["token"] = tokenLookup;
				var itemParts = new List<LegendItemPart>();
				// Only visible items are kept, and only those whose part has content; in
				// horizontal orientation, items that cannot be horizontal are skipped as well.
				foreach (var item in GetLegendItems(snapshotNode).Where(item => item.Visible)) {
					var itemBox = new VerticalSequenceContainerBox(ContainmentModel.LegendItem, ContainerBox);
					var itemPart = LegendItemPart.Create(itemBox, item, LegendOrientation, () => IsInAuthorMode);
					if (itemPart != null && itemPart.HasContent) {
						if (LegendOrientation != Orientation.Horizontal || item.CanBeHorizontal) {
							var axisTrayWebView = GetAxisTrayWebView(item.DocumentNodeId);
							if (axisTrayWebView != null) {
								// Points the item's axis tray at the new item box so the tray lays
								// out inside this legend item.
								axisTrayWebView.LiveContainerBox = itemBox;
							}
							itemPart.ImageUrlGenerator = ImageUrlGenerator;
							itemPart.GetAxisTrayWebView = GetAxisTrayWebView;
							itemParts.Add(itemPart);
						}
					}
				}

				// The builder starts from the latest stored id map, or an empty one when the
				// buffer holds no result yet.
				var previousIdToCategoryKey = new Dictionary<long, CategoryKey>();
				using (var result = renderBuffer.TryGetLatestDoNotUse()) {
					if (result?.Value?.IdToCategoryKey != null) {
						previousIdToCategoryKey = result.Value.IdToCategoryKey;
					}
				}
				var categoryKeyDictBuilder = new CategoryKeyDictionaryBuilder(previousIdToCategoryKey);
				var idx = 0;
				foreach (var itemPart in itemParts) {
					var itemBox = (Box)itemPart.Box;
					// Pseudo classes come from each part's position among the kept parts; for
					// example, the first of three parts gets index 0 with count 3.
					itemBox.AddPseudoClasses(PseudoClasses.ForSequenceElement(idx++, itemParts.Count));
					itemBox.AssignPseudoClassesInSubtree();
					var resultItem = new JsonBundle();
					var renderer = itemPart.Item;
					var viewContext = CreateLegendViewContext(renderer);
					// Populate writes the item JSON, tags it with the token and records each
					// category key it emits through StoreCategoryKey; Mark, Color and the other
					// calls read these ids back later.
					itemPart.Populate(resultItem, tokenLookup, categoryKeyDictBuilder.StoreCategoryKey, viewContext);
					if (itemPart.RenderImage) {
						//Create a bitmap so we can get the size of it.
						resultItem["ImageSize"] = MeasureLegendItemImage(snapshotNode, renderer, viewContext, ContainerBox).ToBundle();
					}

					resultList.Add(resultItem);
				}

				// Runs after every item box is assigned, so each tray locks the box set during
				// this pass.
				lock(axisTrayWebViews) {
					foreach(var axisTray in axisTrayWebViews.Values) {
						axisTray.LockContainerBox();
					}
				}

				// The stored result pairs the snapshot, token, container box and built id map; the
				// using blocks here release only this method's own handles once the result has
				// been added.
				using (var snapshot = Snapshot<Legend>.CreateFromSnapshotNode(snapshotNode)) {
					using (var renderResult = DisposeHandle<LegendResult>.Create(new LegendResult(snapshot, tokenLookup, ContainerBox, categoryKeyDictBuilder.Build()))) {
						renderBuffer.Add(renderResult);
					}
				}

				if (PerformanceLogger != null) {
					PerformanceLogger.Log("GetLegendEnd", visualization);
				}

				return legendInfo.AsReadResult();
			} else if ("Pick".Equals(method, StringComparison.Ordinal)) {
				// Pick expects token, item id and x, y coordinates inside the item's image.
				var bundle = JsonBundle.Deserialize(args);

				using (var resultHandle = TryGetResult(bundle.GetLong("token"))) {
					if (resultHandle == null) {
						return null;
					}
					var snapshot = resultHandle.Value.Snapshot;

					IPlotDetails details = null;
					snapshot.Read(node => {
						details = Pick(node, resultHandle.Value.Box, bundle.GetString("id"), bundle.GetInt("x"), bundle.GetInt("y"));
					});
					if (details == null) {
						return null;
					}
					// Each detail becomes a display string, and the client receives an array of
					// them.
					var markCommand = details.Details.Select(d => d.FormatForDisplay()).ToArray();
					return markCommand.AsReadResult();
				}
			} else if ("Get3DShapes".Equals(method, StringComparison.Ordinal)) {
				var result = new JsonBundle();
				var shappes =
					Shapes3D.CreateListOfAllShapes().Select(Get3DShapeBundle).ToList();
				result.Add("palette", shappes);
				return result.AsReadResult();
			} else if ("GetShapes".Equals(method, StringComparison.Ordinal)) {
				var result = new JsonBundle();
				result.Add("palette", new List<JsonBundle>(MarkerShapePalette.Default.Shapes.ToList().Select(LegendShapeUtilities.GetMarkerBundle)));
				return result.AsReadResult();
			}
			return base.InvokeReadImpl(method, args, snapshotNode, readContext);
		}

		/// <summary>
		/// Both streaming and non-streaming updates follow the same path as a render trigger.
		/// </summary>
		protected override void OnUpdateRequired(bool isStreaming) {
			OnRenderTrigger(isStreaming);
		}

		/// <summary>
		/// The id is the shape type's integer value and the image path is built from its name, so a
		/// type named X maps to "Images/Legend/Shapes3D/X.svg".
		/// </summary>
		private static JsonBundle Get3DShapeBundle(Shape3D shape) {
			return new JsonBundle {
				{"color", "rgb(255,255,255)" },
				{"id", (int)shape.Type },
				{"image", "Images/Legend/Shapes3D/"+ shape.Type + ".svg" }
			};
		}

		private static Size MeasureLegendItemImage(Legend legend, IRenderLegendItem renderer, LegendViewContext viewContext, Box legendBox) {
			var itemBox = new Box(ContainmentModel.LegendItem, legendBox);
			// Available width is the legend width minus the padding, border and margin of both
			// boxes; for example, 200 - 10 - 6 gives 184. Below 1 the size is empty.
			var innerWidth = legend.Width - legendBox.GetPaddingBorderMargin().Width - itemBox.GetPaddingBorderMargin().Width;
			if (innerWidth < 1) {
				return Size.Empty;
			}
			var itemImageSize = Size.Empty;
			// A 1x1 bitmap is rendered only to obtain a Graphics for measuring; height 0 leaves
			// the height for the renderer to choose, and the bitmap is disposed right away.
			using (legend.GetService<RenderManager>().RenderBitmap(1, 1, legendBox, ctx => {
				itemImageSize = renderer.GetPreferredSize(viewContext, ctx.Graphics, itemBox, new Size(innerWidth, 0), RenderPurpose.Display);
			})) {

			}

			return itemImageSize;
		}

		/// <summary>
		/// Returns null when measurement gives a zero width or height; otherwise the caller owns
		/// the returned image and disposes it.
		/// </summary>
		private static SfImage RenderLegendItem(Legend legend, IRenderLegendItem renderer, LegendViewContext viewContext, Box legendBox) {
			var size = MeasureLegendItemImage(legend, renderer, viewContext, legendBox);

			if (size.Width < 1 || size.Height < 1) {
				return null;
			}
			var itemBox = new Box(ContainmentModel.LegendItem, legendBox);
			return legend.GetService<RenderManager>().RenderBitmap(size.Width, size.Height, itemBox, ctx => {
				itemBox.DrawBackground(ctx.Graphics, new RectangleF(0, 0, size.Width, size.Height));
				renderer.Render(viewContext, ctx.Graphics, new Rectangle(Point.Empty, size), itemBox, RenderPurpose.Display);
			});
		}
		/// <summary>
		/// Titles are turned off in every view context made here, so measured and rendered images
		/// omit item titles.
		/// </summary>
		private LegendViewContext CreateLegendViewContext(IRenderLegendItem renderer) {
			var viewContext = renderer.CreateLegendViewContext(MarkerSizeState);
			viewContext.ShowTitles = false;
			return viewContext;
		}

		private AxisTrayWebView GetAxisTrayWebView(Guid documentNodeId) {
			AxisTrayWebView webView;
			lock (axisTrayWebViews) {
				axisTrayWebViews.TryGetValue(documentNodeId, out webView);
			}
			return webView;
		}

		/// <summary>
		/// A non-streaming change first cancels pending reads. The update script is sent only when
		/// Model is visible with vertical orientation, or when the horizontal legend is visible
		/// with horizontal orientation.
		/// </summary>
		private void OnRenderTrigger(bool isStreaming) {
			if (!isStreaming) {
				CancelAllReadOperations();
			}

			if (!Model.IsAttached) {
				return;
			}
			var visualization = Model.GetAncestor<Visualization>();
			var doRenderHorizontal = Model.Visible && LegendOrientation == Orientation.Vertical;
			var doRenderVertical = visualization.HorizontalLegend.Visible && LegendOrientation == Orientation.Horizontal;
			if (doRenderHorizontal || doRenderVertical) {
				Update("Elteno.Visuals.Legend.update('{0}', {1});", Id, isStreaming ? "true" : "false");
			}
		}

		/// <summary>
		/// Only color items and combination chart series items carry colorings; for any other item,
		/// or none, nothing changes.
		/// </summary>
		private void OnSetColor(Guid legendItemId, Guid coloringId, Guid ruleId, Guid detailsId, bool isEmpty, CategoryKey key, Color color) {
			var items = GetLegendItems(Model);
			var item = items.FirstOrDefault(i => i.DocumentNodeId == legendItemId);

			List<Pair<Coloring, RuleResultKey>> colorings;
			var combinationItem = item as LegendCombinationChartSeriesItem;
			var colorItem = item as LegendColorItem;
			if (colorItem != null) {
				colorings = colorItem.GetColorings();
			} else if (combinationItem != null) {
				colorings = combinationItem.GetColorings();
			} else {
				return;
			}

			SetColor(colorings, coloringId, ruleId, detailsId, isEmpty, key, color);
		}

		private IPlotDetails Pick(Legend snapshotNode, Box box, string guid, int x, int y) {
			LegendItem item;
			return Pick(snapshotNode, box, guid, x, y, out item);
		}

		/// <summary>
		/// The item is rendered before picking, and the image is disposed afterwards; the pick
		/// itself reads the view context that rendering filled in.
		/// </summary>
		private IPlotDetails Pick(Legend snapshotNode, Box box, string guid, int x, int y, out LegendItem item) {
			if (TryGetLegendItem(guid, snapshotNode, out item)) {
				IRenderLegendItem renderer = item;
				var viewContext = CreateLegendViewContext(renderer);
				if (viewContext != null) {
					using (RenderLegendItem(snapshotNode, renderer, viewContext, box)) {
						var location = new Point(x, y);
						var result = (IPlotDetails) viewContext.Pick(location);
						return result;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Only the first coloring with the given id is changed. With an empty rule id, the empty
		/// or default color is set. Otherwise the matching rule is set by kind: a categorical rule
		/// for the key, a continuous rule's breakpoint with detailId, or a conditional rule's
		/// single color.
		/// </summary>
		internal static void SetColor(List<Pair<Coloring, RuleResultKey>> colorings, Guid coloringId, Guid ruleId, Guid detailId, bool isEmpty, CategoryKey key, Color color) {
			foreach (var pair in colorings) {
				var coloring = pair.First;
				if (coloring.Id.Equals(coloringId)) {
					if (ruleId.Equals(Guid.Empty)) {
						if (isEmpty) {
							coloring.EmptyColor = color;
						} else {
							coloring.DefaultColor = color;
						}
					} else {
						var rule = coloring.FirstOrDefault(r => r.DocumentNodeId.Equals(ruleId));
						if (rule == null) {
							// When no rule matches the id, the method returns at once without
							// checking any later coloring.
							return;
						}
						var categoricalColorRule = rule as CategoricalColorRule;
						var continuousColorRule = rule as ContinuousColorRule;
						var conditionalRule = rule as ConditionalColorRule;
						if (categoricalColorRule != null) {
							categoricalColorRule[key] = color;
						} else if (continuousColorRule != null) {
							var breakpoint = continuousColorRule.Breakpoints.FirstOrDefault(b => b.DocumentNodeId.Equals(detailId));
							if (breakpoint != null) {
								breakpoint.Color = color;
							}
						} else if (conditionalRule != null) {
							conditionalRule.Color = color;
						}
					}
					return;
				}
			}
		}

		/// <summary>
		/// Re-renders only when a visible size item exists, since only size items depend on size
		/// state.
		/// </summary>
		internal void UpdateSizeDependentLegend() {
			if (GetLegendItems(Model).Any(item => item.Visible && item is LegendSizeItem)) {
				OnRenderTrigger(false);
			}
		}

		/// <summary>
		/// Returns false when the string is not a Guid or no item of the given legend has that id.
		/// </summary>
		private bool TryGetLegendItem(string guid, Legend legend, out LegendItem legendItem) {
			Guid itemGuid;
			if (Guid.TryParse(guid, out itemGuid)) {
				foreach (var item in GetLegendItems(legend)) {
					if (itemGuid.Equals(item.DocumentNodeId)) {
						legendItem = item;
						return true;
					}
				}
			}
			legendItem = null;
			return false;
		}

		private DisposeHandle<LegendResult> TryGetResult(long token) {
			return renderBuffer.TryGetResult(r => r.Token == token, false);
		}

		/// <summary>
		/// Brings the trays in line with the visualization's legend axes: trays for axes that are
		/// gone are removed, detached and disposed, and new axes get a tray that is attached and
		/// given the current author mode.
		/// </summary>
		private void UpdateAxisTrayWebViews() {
			var visualization = Model.Context.GetAncestor<Visualization>();
			lock (axisTrayWebViews) {
				var currentAxes = visualization.GetLegendAxes().Cast<DocumentNode>().ToArray();
				var newAxes = currentAxes.Where(a => !axisTrayWebViews.ContainsKey(a.DocumentNodeId)).ToList();

				// Expression columns of color items are appended to the new axes on every call,
				// without the ContainsKey check applied to legend axes.
				foreach (LegendColorItem colorItem in Model.Items.OfType<LegendColorItem>()) {
					newAxes.AddRange(colorItem.GetExpressionColumns());
				}

				// A tray is removed when its key matches none of the current legend axes; keys for
				// expression columns are not among those axes.
				foreach (var kvp in axisTrayWebViews.Where(kvp => currentAxes.All(a => a.DocumentNodeId != kvp.Key)).ToArray()) {
					axisTrayWebViews.Remove(kvp.Key);
					RemoveChild(kvp.Value);
					kvp.Value.Dispose();
				}

				foreach (var newAxis in newAxes) {
					var axisTray = AddChild(new AxisTrayWebView(newAxis));
					axisTray.AttachEventHandlers();
					axisTray.IsInAuthorMode = IsInAuthorMode;
					axisTrayWebViews.Add(newAxis.DocumentNodeId, axisTray);
				}
			}
		}

		/// <summary>
		/// Parses itemId from args and runs func on the item's visualization only when the id
		/// parses, matches a live item of type T and that item has a visualization.
		/// </summary>
		private void UpdateInVisualization<T>(string args, Action<Visualization, JsonBundle> func) where T : LegendItem {
			Guid itemId;
			var jsonArgs = JsonBundle.Deserialize(args);
			if (!Guid.TryParse(jsonArgs.GetString("itemId"), out itemId)) {
				return;
			}
			var item = GetLegendItems(Model).FirstOrDefault(li => li.DocumentNodeId == itemId);
			if (item == null) {
				return;
			}
			var axisItem = item as T;
			if (axisItem == null) {
				return;
			}
			var visualization = axisItem.Context.GetAncestor<Visualization>();
			if (visualization != null) {
				func(visualization, jsonArgs);
			}
		}

		/// <summary>
		/// Render result stored per token: the base keeps the legend snapshot and token, and this
		/// class adds the container box used for measuring and the id-to-category-key map used to
		/// decode client requests.
		/// </summary>
		internal class LegendResult : RenderResultBase<Legend> {
			private readonly Box box;
			private readonly Dictionary<long, CategoryKey> idToCategoryKey;

			public LegendResult(Snapshot<Legend> snapshot, long currentToken, Box box,
				Dictionary<long, CategoryKey> idToCategoryKey)
				: base(snapshot, currentToken) {
				this.box = box;
				this.idToCategoryKey = idToCategoryKey;
			}

			public Box Box {
				get { return box; }
			}

			public Dictionary<long, CategoryKey> IdToCategoryKey {
				get { return idToCategoryKey; }
			}
		}
	}
}
