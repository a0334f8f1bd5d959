using System;
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.MapComponents.Geometries;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Point = Elteno.Dxp.Application.Visuals.MapComponents.Geometries.Point;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Rendering {
	/// <summary>
	/// Handles all aspects of rendering maps.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class MapRenderer {
		private readonly IList<MapLayer> layers;
		private readonly MapLayout mapLayout;


		private readonly Plot2dPanel panel;
		private readonly ColorEffect unmarkedEffect;
		private readonly ColorEffect markedEffect;
		private readonly ColorEffect markedOutlineEffect;

		/// <summary>
		/// Creates a new <see cref="MapRenderer"/> instance.
		/// </summary>
		/// <param name="mapLayout">The <see cref="MapLayout"/> instance for which the rendering should be performed.</param>
		/// <param name="layers">The map layers that should be rendered.</param>
		/// <param name="panel">The <see cref="Plot2dPanel"/> instance that the rendering should be performed upon. Is allowed to be null.</param>
		/// <param name="unmarkedEffect">The color effect to apply to unmarked geometries. Is allowed to be null.</param>
		/// <param name="markedEffect">The color effect to apply to marked geometries. Is allowed to be null.</param>
		/// <param name="markedOutlineEffect">The color effect to apply to the outline of marked geometries (in case they have no border). Is allowed to be null.</param>
		public MapRenderer(MapLayout mapLayout, IList<MapLayer> layers, Plot2dPanel panel, ColorEffect unmarkedEffect, ColorEffect markedEffect, ColorEffect markedOutlineEffect) {
			Robustness.ValidateArgumentNotNull("mapLayout", mapLayout);
			Robustness.ValidateArgumentNotNull("layers", layers);
			this.mapLayout = mapLayout;
			this.layers = layers;
			this.panel = panel;
			this.unmarkedEffect = unmarkedEffect;
			this.markedEffect = markedEffect;
			this.markedOutlineEffect = markedOutlineEffect;
		}

		/// <summary>
		/// Called at regular intervals to render a map to a rendering context.
		/// </summary>
		/// <param name="viewContext">The <see cref="MapChart.MapChartViewContext"/> instance that the rendering should be performed upon.</param>
		/// <param name="renderContext">The <see cref="RenderContext"/> to which to render.</param>
		/// <param name="mapRows">The rows that should be drawn.</param>
		public void Render(Plot2dViewContext viewContext, RenderContext renderContext, IndexSet mapRows, bool drawOnlySetIndices, bool drawMarkedGeometries, bool editLabelPositionsMode) {
			MapChart.MapChartViewContext mapChartViewContext = (MapChart.MapChartViewContext)viewContext;

			using (renderContext.UseDefaultAntiAlias()) {
				SfGraphics graphics = renderContext.Graphics;
				SfMatrix transformBackup = graphics.Transform;

				try {
					graphics.TranslateTransform((float)mapLayout.XTranslate, (float)mapLayout.YTranslate);
					// Transforms compose so a geo point is first shifted by the world translation,
					// then scaled, then moved by the pixel offset. The negative Y scale flips the
					// Y axis so that larger geo Y values are drawn higher on screen.
					graphics.ScaleTransform((float)mapLayout.Scale, -(float)mapLayout.Scale);
					graphics.TranslateTransform((float)mapLayout.XWorldTranslate, (float)mapLayout.YWorldTranslate);
					foreach (MapLayer layer in layers) {
						RenderLayer(mapChartViewContext, layer, graphics, mapRows, drawOnlySetIndices, drawMarkedGeometries, renderContext.RenderPurpose, editLabelPositionsMode);
					}
				} finally {
					// Restored in finally so later drawing on the shared graphics object is not
					// left in map space, even if a layer throws.
					graphics.Transform = transformBackup;
				}
			}
		}

		/// <summary>
		/// Renders the geometries corresponding to the highlighted data.
		/// </summary>
		/// <param name="renderContext">The context to which to render.</param>
		/// <param name="highlight">The set of data that should be highlighted.</param>
		public void RenderHighlight(RenderContext renderContext, IndexSet highlight) {
			using (renderContext.UseDefaultAntiAlias()) {
				SfGraphics graphics = renderContext.Graphics;
				SfMatrix transformBackup = graphics.Transform;

				try {
					graphics.TranslateTransform((float)mapLayout.XTranslate, (float)mapLayout.YTranslate);
					// Same transform chain as Render, so highlights line up exactly with the
					// shapes drawn there.
					graphics.ScaleTransform((float)mapLayout.Scale, -(float)mapLayout.Scale);
					graphics.TranslateTransform((float)mapLayout.XWorldTranslate, (float)mapLayout.YWorldTranslate);
					foreach (MapLayer layer in layers) {
						RenderLayerHighlight(layer, graphics, highlight, renderContext.RenderPurpose);
					}
				} finally {
					graphics.Transform = transformBackup;
				}
			}
		}

		/// <summary>
		/// Renders the labels of the specified map layer.
		/// </summary>
		/// <param name="viewContext">The view context associated with the panel in question.</param>
		/// <param name="ctx">The context to which to render.</param>
		/// <param name="mapRows">The set of map rows that are rendered</param>
		internal void RenderLabels(Plot2dViewContext viewContext, RenderContext ctx, IndexSet mapRows) {
			MapChart.MapChartViewContext mapChartViewContext = (MapChart.MapChartViewContext)viewContext;
			foreach (MapLayer layer in layers) {
				RenderLayerLabels(layer, mapChartViewContext, ctx, mapRows);
			}
		}

		/// <summary>
		/// Returns the <see cref="DataSelection"/> to use when taking selection into account for the specified layer.
		/// </summary>
		/// <param name="layer">The layer to get the data selection for.</param>
		/// <returns>The <see cref="DataSelection"/> to use when taking selection into account.</returns>
		[DoNotUseOutsideAssembly]
		internal static DataSelection GetSelection(MapLayer layer) {
			DataSelection selection;
			Page ancestorPage = layer.Context.GetAncestor<Page>();
			if (ancestorPage != null && ancestorPage.ActiveFilteringSelectionReference != null) {
				selection = ancestorPage.ActiveFilteringSelectionReference;
			} else {
				selection = layer.Context.GetService<DataManager>().Filterings.DefaultFilteringReference;
			}
			return selection;
		}

		/// <summary>
		/// Computes the LOD level for the renderings.
		/// </summary>
		/// <param name="mapBoundingBox">The bounding box covering all features in all visible layers.</param>
		/// <param name="renderPurpose">The purpose of the rendering.</param>
		/// <returns>The LOD level.</returns>
		private int ComputeLevelOfDetail(BoundingBox mapBoundingBox, RenderPurpose renderPurpose) {
			if (renderPurpose == RenderPurpose.Export) {
				// Export uses one level beyond the loop's range, the same value the loop gives
				// when no cached level is large enough.
				return MapLayer.LEVELCOUNT + 1;
			}
			// Find out the 2D geo occupied by the visible area
			BoundingBox visibleMapExtents = mapLayout.ViewBoundingBox.X.Width < mapBoundingBox.X.Width || mapLayout.ViewBoundingBox.Y.Width < mapBoundingBox.Y.Width ? mapLayout.ViewBoundingBox : mapBoundingBox;

			// Find out how many pixels that would correspond to
			Size mapSizeInPixels = new Size((int)(mapBoundingBox.X.Width / visibleMapExtents.X.Width * mapLayout.Size.Width), (int)(mapBoundingBox.Y.Width / visibleMapExtents.Y.Width * mapLayout.Size.Height));
			int longestSizeInPixels = Math.Max(mapSizeInPixels.Width, mapSizeInPixels.Height);

			// Find it level of detail that gives us cached polygons that are nice to handle
			int levelOfDetail = 0;
			// This finds the first power of two larger than the pixel size. For example, 3200 px
			// gives level 12, since 2^12 is 4096. If no level is large enough, the loop ends at
			// LEVELCOUNT + 1.
			for (; levelOfDetail <= MapLayer.LEVELCOUNT; levelOfDetail++) {
				if ((int)Math.Pow(2, levelOfDetail) > longestSizeInPixels) {
					break;
				}
			}

			// don't go with level less than 6 because otherwise it's possible to see line segment if objects are big
			return Math.Max(6, levelOfDetail);
		}

		/// <summary>
		/// Return the view indexes associated with the panel's trellis feature index.
		/// </summary>
		/// <param name="layer">The <see cref="MapLayer"/> instance for which the MapToViewIndexes should be gotten.</param>
		/// <returns>A list with Map-to-View indexes.</returns>
		private ChunkedList<int> GetViewIndexesForPanel(MapLayer layer) {
			// null means this layer has no map-to-view mapping for any panel.
			if (layer.MapToViewIndexes.Count == 0) {
				return null;
			}
			return layer.MapToViewIndexes[layer.GetInteractiveMapTrellisFeatureOrZero(panel)].List;
		}

		/// <summary>
		/// Renders a single map layer.
		/// </summary>
		/// <param name="mapChartViewContext">The <see cref="MapChart.MapChartViewContext"/> instance to use in the rendering.</param>
		/// <param name="layer">The map layer to render.</param>
		/// <param name="graphics">The graphics object to render to.</param>
		/// <param name="mapRowsToDraw">The rows to render</param>
		/// <param name="drawOnlySetIndices">If true, indices not in <paramref name="mapRowsToDraw"/> will not be drawn.</param>
		/// <param name="drawMarkedGeometries">True if marked geometries should be drawn; otherwise false.</param>
		/// <param name="renderPurpose">The purpose of the rendering, as specified in <see cref="RenderPurpose"/>.</param>
		/// <param name="editLabelPositionsMode">Indicates if currently making movements to a map label position.</param>
		private void RenderLayer(MapChart.MapChartViewContext mapChartViewContext, MapLayer layer, SfGraphics graphics, IndexSet mapRowsToDraw, bool drawOnlySetIndices, bool drawMarkedGeometries, RenderPurpose renderPurpose, bool editLabelPositionsMode) {
			// A layer missing its table, its geometry or any bounds column has nothing to cull or
			// draw, so it is skipped.
			if (layer.DataTable == null || layer.GeometryColumn == null || layer.GeometryXMinColumn == null || layer.GeometryXMaxColumn == null || layer.GeometryYMinColumn == null || layer.GeometryYMaxColumn == null) {
				return;
			}

			BoundingBox mapBoundingBox = new BoundingBox(layer.XRange, layer.YRange);
			ChunkedList<int> viewRowIndexes = GetViewIndexesForPanel(layer);

			int levelOfDetail = ComputeLevelOfDetail(mapBoundingBox, renderPurpose);

			using (Timing.BeginBlock("MapRenderer.RenderLayer")) {
				ChunkedList<ColorInfo> viewRowsColor = new ChunkedList<ColorInfo>();
				// Indexed by view row, so its capacity matches the panel's row capacity.
				IndexSet viewRowsMarking = new IndexSet(this.panel.Rows.Capacity, false);
				GetViewRowToColorAndMarkedness(layer, viewRowsMarking, viewRowsColor);

				using (SfPen pen = new SfPen(Color.Black)) {
					using (SfSolidBrush brush = new SfSolidBrush(Color.Black)) {
						using (DisposableCollection objectsToDispose = new DisposableCollection()) {
							DataSelection selection = GetSelection(layer);
							DataMarkingSelection mapDataMarkingSelection = layer.Context.GetAncestor<Visualization>().Data.MarkingReference;

							// Filter by marked if in trellising and there is a marking at all.
							// NOTE: the mapDataMarkingSelection is checked against null even if it should always be ok with the current design. This is still done to be on the safe side in case something should happen somewhere in the data/plot-code that causes it to be out of sync.
							if (drawMarkedGeometries && mapDataMarkingSelection != null) {
								// Keeps only marking that belongs to this panel's rows, so a
								// trellis panel does not show marking from other panels.
								viewRowsMarking.And(this.panel.Rows);
							} else {
								viewRowsMarking.Clear();
							}

							// Marking is known per view row, but drawing iterates map rows, so it
							// is converted here.
							IndexSet markedRows = MapDataModel.ConvertViewRowsToMapRows(viewRowsMarking, layer, layer.MapAndViewIndexes.MapRows.List, layer.MapAndViewIndexes.ViewRows.List); // find the marked rows in maprowspace

							// This is the complement of markedRows, so every map row is drawn in
							// exactly one of the two passes.
							IndexSet unmarkedRows = IndexSet.Not(markedRows);

							// Unmarked rows come first so marked shapes are painted over them and
							// are not hidden by overlapping unmarked neighbours.
							foreach (IndexSet mapRowsWantedV in new IndexSet[] { unmarkedRows, markedRows }) {
								DataRowCursorBuilder dataRowsBuilder = new DataRowCursorBuilder(layer.DataTable);

								ExpressionCursor<BinaryLargeObject> geometryExp = dataRowsBuilder.Create<BinaryLargeObject>(layer.GeometryColumn);
								DataCache<int, RenderableGeometry> renderCache = layer.RenderCache;
								// The border width is given in pixels and divided by the scale so
								// the stroke keeps a constant screen width. For example, 2 px at
								// scale 4 becomes 0.5 geo units.
								float borderWidthAfterScaling = (float)(mapLayout.BorderWidth / mapLayout.Scale);

								Color borderColor = mapLayout.BorderColor;
								Color empty = Color.LightGray; // Thing which is rendered during geometry editing, which is the mode that renders shapes as empty.
								ExpressionCursor<int> mapRowIndexesExp;

								dataRowsBuilder.Where(mapRowsWantedV);
								dataRowsBuilder.Where(selection, layer.DataTable, objectsToDispose);
								dataRowsBuilder.WhereValid(layer.GeometryColumn);
								dataRowsBuilder.WhereValid(layer.GeometryXMinColumn);
								dataRowsBuilder.WhereValid(layer.GeometryXMaxColumn);
								dataRowsBuilder.WhereValid(layer.GeometryYMinColumn);
								dataRowsBuilder.WhereValid(layer.GeometryYMaxColumn);
								// These four tests keep only shapes whose bounding box overlaps
								// the view, so off-screen shapes are never decoded or drawn.
								dataRowsBuilder.WhereColumnLess(layer.GeometryXMinColumn, mapLayout.ViewBoundingBox.X.High);
								dataRowsBuilder.WhereColumnGreater(layer.GeometryXMaxColumn, mapLayout.ViewBoundingBox.X.Low);
								dataRowsBuilder.WhereColumnLess(layer.GeometryYMinColumn, mapLayout.ViewBoundingBox.Y.High);
								dataRowsBuilder.WhereColumnGreater(layer.GeometryYMaxColumn, mapLayout.ViewBoundingBox.Y.Low);
								mapRowIndexesExp = dataRowsBuilder.CreateRowIndex();

								using (DataRowCursor2 rows = dataRowsBuilder.Build()) {
									using (Timing.BeginBlock("MapRenderer.RenderLayer.RenderGeometries")) {
										while (rows.MoveNext()) {
											int currentDataRowIndex = mapRowIndexesExp.CurrentValue;
											if (!drawOnlySetIndices || mapRowsToDraw[currentDataRowIndex]) {
												RenderableGeometry geometry = MapLayer.GetRenderableGeometry(renderCache, currentDataRowIndex, geometryExp, mapBoundingBox, levelOfDetail);
												// A missing mapping list gives -1 for every row, so
												// the shape is drawn in EmptyColor.
												int mapToViewIndex = viewRowIndexes == null || viewRowIndexes.Count == 0 ? -1 : viewRowIndexes[currentDataRowIndex];
												// A view index of 0 or more takes the data colour.
												// -2 gives a fixed light grey. Any other negative
												// value gives EmptyColor.
												Color renderingColor = (mapToViewIndex >= 0 ? viewRowsColor[mapToViewIndex].ToColor() : (mapToViewIndex == -2) ? Color.FromArgb(235, 235, 235) : mapLayout.EmptyColor);
												Color currentBorderColor = editLabelPositionsMode ? Color.White : borderColor;

												bool renderingColorMarked = markedRows[currentDataRowIndex];
												if (drawMarkedGeometries) {
													// outline effect kicks in here
													if (geometry is RenderablePolyLineGeometry || geometry is RenderableMultiPointGeometry) {
														currentBorderColor = renderingColorMarked ? this.markedEffect?.ApplyEffect(currentBorderColor) ?? currentBorderColor : this.unmarkedEffect?.ApplyEffect(currentBorderColor) ?? currentBorderColor;
													} else {
														// Marked polygons change their border only when an
														// outline effect is set. Otherwise they keep the
														// normal border colour.
														currentBorderColor = renderingColorMarked ? this.markedOutlineEffect?.ApplyEffect(renderingColor) ?? currentBorderColor : currentBorderColor;
													}
													renderingColor = renderingColorMarked ? this.markedEffect?.ApplyEffect(renderingColor) ?? renderingColor : this.unmarkedEffect?.ApplyEffect(renderingColor) ?? renderingColor;
												}
												// Used in Editing mode when you'd like shapes to be rendered as empty with a white border
												renderingColor = editLabelPositionsMode ? empty : renderingColor;

												geometry.Render(graphics, pen, brush, currentBorderColor, borderWidthAfterScaling, renderingColor);
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		private void GetViewRowToColorAndMarkedness(MapLayer layer, IndexSet markedViewIndices, ChunkedList<ColorInfo> viewRowToColor) {
			// Every view index is pre-filled with EmptyColor, so rows the cursor below skips still
			// have a valid entry.
			for (int i = 0; i < panel.Rows.Capacity; i++) {
				viewRowToColor.Add(ColorInfo.FromColor(mapLayout.EmptyColor));
			}

			PlotDataModel dataModel = layer.Context.GetService<PlotDataModel>();
			if (dataModel == null || dataModel.View == null) {
				return;
			}

			DataRowCursorBuilder drBuilder = new DataRowCursorBuilder(dataModel.View);

			ExpressionCursor<bool> markedExpr = drBuilder.Create<bool>(dataModel.View.GetColumn(PlotDataModel.MarkingColumnName));

			IDataRowCompatibleCursor<ColorInfo> colorExpr = mapLayout.FeatureLayer == null ? ColorCursors.CreateFixedColorCursor(ColorInfo.FromColor(mapLayout.ShapeColor), drBuilder, 0.0) : mapLayout.FeatureLayer.ColorAxis.CreateColorCursor(this.panel.IsTrellising, this.panel.TrellisFeatureIndex, drBuilder);

			drBuilder.Where(panel.Rows);

			ExpressionCursor<int> rowIndexExpr = drBuilder.CreateRowIndex();

			using (DataRowCursor2 rows = drBuilder.Build()) {
				while (rows.MoveNext()) {
					// Rows whose colour cannot be computed fall back to ShapeColor rather than
					// EmptyColor.
					ColorInfo colorToAdd = colorExpr.IsCurrentValueValid ? colorExpr.CurrentValue : ColorInfo.FromColor(mapLayout.ShapeColor);
					viewRowToColor[rowIndexExpr.CurrentValue] = colorToAdd;
					markedViewIndices[rowIndexExpr.CurrentValue] = markedExpr.CurrentValue;
				}
			}
		}

		private void RenderLayerHighlight(MapLayer layer, SfGraphics graphics, IndexSet highlight, RenderPurpose renderPurpose) {
			// The same precondition as RenderLayer, since the bounds columns are read below for
			// culling.
			if (layer.DataTable == null || layer.GeometryColumn == null || layer.GeometryXMinColumn == null || layer.GeometryXMaxColumn == null || layer.GeometryYMinColumn == null || layer.GeometryYMaxColumn == null) {
				return;
			}

			BoundingBox mapBoundingBox = new BoundingBox(layer.XRange, layer.YRange);

			int levelOfDetail = ComputeLevelOfDetail(mapBoundingBox, renderPurpose);

			// The pen widths are divided by the scale so they are fixed in screen pixels. The
			// white pen is 2 px and the dark pen 4 px.
			float borderWidthAfterScaling = (float)(1.0 / mapLayout.Scale);
			using (SfPen highlightPen = new SfPen(Color.FromArgb(255, 255, 255), borderWidthAfterScaling * 2)) {
				using (SfPen extHighlightPen = new SfPen(Color.FromArgb(51, 51, 51), borderWidthAfterScaling * 4)) {
					highlightPen.LineJoin = SfLineJoin.Round;
					highlightPen.EndCap = highlightPen.StartCap = SfLineCap.Round;
					extHighlightPen.LineJoin = SfLineJoin.Round;
					extHighlightPen.EndCap = extHighlightPen.StartCap = SfLineCap.Round;
					DataRowCursorBuilder dataRowBuilder = new DataRowCursorBuilder(layer.DataTable);

					ExpressionCursor<BinaryLargeObject> geometryExp = dataRowBuilder.Create<BinaryLargeObject>(layer.GeometryColumn);
					ExpressionCursor<double> geoMinXexp = dataRowBuilder.Create<double>(layer.GeometryXMinColumn);
					ExpressionCursor<double> geoMaxXexp = dataRowBuilder.Create<double>(layer.GeometryXMaxColumn);
					ExpressionCursor<double> geoMinYexp = dataRowBuilder.Create<double>(layer.GeometryYMinColumn);
					ExpressionCursor<double> geoMaxYexp = dataRowBuilder.Create<double>(layer.GeometryYMaxColumn);

					DataSelection selection = GetSelection(layer);
					// Only highlighted rows that also pass the active filtering are drawn.
					dataRowBuilder.Where(IndexSet.And(selection.GetSelection(layer.DataTable).AsIndexSet(), highlight));

					ExpressionCursor<int> mapRowIndexesExp = dataRowBuilder.CreateRowIndex();

					using (DataRowCursor2 rows = dataRowBuilder.Build()) {
						while (rows.MoveNext()) {
							// This is used to cull data outside "window". Intentionally not using CullingHelpers.
							if (mapLayout.ViewBoundingBox.X.Low < geoMaxXexp.CurrentValue && mapLayout.ViewBoundingBox.X.High > geoMinXexp.CurrentValue && mapLayout.ViewBoundingBox.Y.Low < geoMaxYexp.CurrentValue && mapLayout.ViewBoundingBox.Y.High > geoMinYexp.CurrentValue) {
								RenderableGeometry geometry = MapLayer.GetRenderableGeometry(layer.RenderCache, mapRowIndexesExp.CurrentValue, geometryExp, mapBoundingBox, levelOfDetail);
								geometry.RenderHighlight(graphics, extHighlightPen, highlightPen);
							}
						}
					}
				}
			}
		}

		private void RenderLayerLabels(MapLayer layer, MapChart.MapChartViewContext mapChartViewContext, RenderContext ctx, IndexSet mapRows) {
			if (layer.LabelVisibility == LabelVisibility.None) {
				return;
			}

			// Labels are skipped when one map row maps to several view rows, since a single label
			// could not stand for all of them.
			if (layer.IsOneToManyMapping(panel)) {
				return;
			}

			// if the chart is attached to data table that has nothing to with rows in Map table, then nothing to do
			MapChart chart = layer.Context.GetAncestor<MapChart>();
			// Without a relation, only a chart bound to the layer's own table can match view rows
			// to map rows.
			if (chart.Data.DataTableReference != layer.DataTable && layer.DataRelation == null) {
				return;
			}

			IDataColumn labelColumn = layer.LabelColumn.Column;

			if (labelColumn == null) {
				return;
			}

			// draw the rows with marking and selection criteria (which are universal to the map chart; i.e. not filtering)
			IndexSet mapRowsToDraw = IndexSet.And(MapDataModel.ConvertViewRowsToMapRows(panel.Rows, layer, layer.MapAndViewIndexes.MapRows.List, layer.MapAndViewIndexes.ViewRows.List), mapRows);
			DataSelection selection = GetSelection(layer);
			mapRowsToDraw.And(selection.GetSelection(layer.DataTable).AsIndexSet());

			if (layer.LabelVisibility == LabelVisibility.Marked) {
				// Filter by marked if in trellising and there is a marking at all.
				IndexSet viewMarking = IndexSet.And(chart.GetMarkedRows_DoNotUseForNewCode(), this.panel.Rows);
				IndexSet markedRows = MapDataModel.ConvertViewRowsToMapRows(viewMarking, layer, layer.MapAndViewIndexes.MapRows.List, layer.MapAndViewIndexes.ViewRows.List); // find the marked rows in maprowspace
				mapRowsToDraw.And(markedRows);
			}

			if (mapRowsToDraw.IsEmpty) {
				return;
			}

			// Get the enclosing bounding box center columns
			if (layer.DataTable == null || !layer.GetCenterColumns(out DataColumn xCenterColumn, out DataColumn yCenterColumn)) {
				return;
			}

			// get the geoIdColumn so that we can get the associated data row
			DataColumn geoIdColumn = layer.GetMapColumn();

			using (Timing.BeginBlock("MapRenderer.RenderLayerLabels")) {
				List<Pair<int, double>> indexAndAreaPairs = new List<Pair<int, double>>();

				Dictionary<int, Point> foundIndexesAndCenters = new Dictionary<int, Point>();
				Dictionary<int, object> lookupIdValues = new Dictionary<int, object>(); //GeoLookupId

				// Indexed by view row of the label column, not by map row.
				IndexSet visibleLabels = new IndexSet(labelColumn.RowValues.Count, false);

				IList<int> viewIndexesForPanel = GetViewIndexesForPanel(layer);

				RectangleF labelRenderingBounds = RectangleF.FromLTRB((float)mapLayout.ViewBoundingBox.X.Low, (float)mapLayout.ViewBoundingBox.Y.Low, (float)mapLayout.ViewBoundingBox.X.High, (float)mapLayout.ViewBoundingBox.Y.High);

				using (Timing.BeginBlock("MapRenderer.RenderLayerLabels.SortByShapeSize")) {
					DataRowCursorBuilder dataRowBuilder = new DataRowCursorBuilder(layer.DataTable);

					ExpressionCursor<double> xMinExp = dataRowBuilder.Create<double>(layer.GeometryXMinColumn);
					ExpressionCursor<double> yMinExp = dataRowBuilder.Create<double>(layer.GeometryYMinColumn);
					ExpressionCursor<double> xMaxExp = dataRowBuilder.Create<double>(layer.GeometryXMaxColumn);
					ExpressionCursor<double> yMaxExp = dataRowBuilder.Create<double>(layer.GeometryYMaxColumn);

					ExpressionCursor<double> centerXExp = dataRowBuilder.Create<double>(xCenterColumn);
					ExpressionCursor<double> centerYExp = dataRowBuilder.Create<double>(yCenterColumn);
					IDataRowCompatibleCursor geoLookupIdExp = geoIdColumn == null ? null : dataRowBuilder.Create(geoIdColumn);

					dataRowBuilder.Where(mapRowsToDraw);
					dataRowBuilder.WhereAllValid(xMinExp, xMaxExp, yMinExp, yMaxExp, centerXExp, centerYExp);

					ExpressionCursor<int> mapRowIndexesExp = dataRowBuilder.CreateRowIndex();

					using (DataRowCursor2 rows = dataRowBuilder.Build()) {
						while (rows.MoveNext()) {
							// This is used to cull data outside "window". Intentionally not using CullingHelpers.
							if (xMinExp.CurrentValue <= labelRenderingBounds.Right && xMaxExp.CurrentValue >= labelRenderingBounds.Left && yMinExp.CurrentValue <= labelRenderingBounds.Bottom && yMaxExp.CurrentValue >= labelRenderingBounds.Top) {
								int mapRowIndex = mapRowIndexesExp.CurrentValue;
								int datarowIndex = viewIndexesForPanel[mapRowIndex];

								// A negative index means the map row has no view row, so it gets
								// no label.
								if (datarowIndex >= 0) {
									visibleLabels[datarowIndex] = true;
									// Half-widths are multiplied, so the score is a quarter of the
									// box area. For example, a 10 by 4 box scores 5 * 2 = 10. Only
									// the ordering matters.
									double lengthX = Math.Abs(xMaxExp.CurrentValue - xMinExp.CurrentValue) / 2.0f;
									double lengthY = Math.Abs(yMaxExp.CurrentValue - yMinExp.CurrentValue) / 2.0f;
									double areaScore = lengthX * lengthY;
									indexAndAreaPairs.Add(new Pair<int, double>(mapRowIndex, areaScore));
									foundIndexesAndCenters[mapRowIndex] = new Point(centerXExp.CurrentValue, centerYExp.CurrentValue);
									if (geoIdColumn != null) {
										lookupIdValues[mapRowIndex] = geoLookupIdExp.CurrentValueAsObject;
									}
								}
							}
						}
					}

					// No shape in view has a view row, so there is nothing to label.
					if (visibleLabels.Count == 0) {
						return;
					}

					// Sorted largest first so big shapes claim label space before small ones.
					indexAndAreaPairs.Sort(new ShapeAreaComparer());
				}

				Dictionary<int, string> formattedLabels = new Dictionary<int, string>();
				DataRowCursorBuilder formattedLabelBuilder = new DataRowCursorBuilder(layer.LabelColumn.View);
				ExpressionCursor<string> labelExp = formattedLabelBuilder.CreateFormatted(labelColumn);
				formattedLabelBuilder.Where(visibleLabels);
				// viewIndex is advanced in step with the cursor. This relies on the cursor
				// visiting visibleLabels in ascending order.
				int viewIndex = visibleLabels.First;
				using (DataRowCursor2 rows = formattedLabelBuilder.Build()) {
					while (rows.MoveNext()) {
						if (labelExp.IsCurrentValueValid) {
							formattedLabels[viewIndex] = labelExp.CurrentValue;
						}
						viewIndex = visibleLabels.GetNextIndex(viewIndex);
					}
				}

				QuadTreeCulling culling = new QuadTreeCulling(mapLayout.ViewBounds);
				MovedMapLabelsDictionary movedLabels = layer.MovedMapLabelsDictionary;
				using (Timing.BeginBlock("MapRenderer.RenderLayerLabels.RenderLoop")) {
					using (ctx.GraphicsSettingsSnapshot()) {
						using (ctx.UseNewStringFormat(true)) {
							using (ctx.UseFont(layer.LabelFont)) {
								IndexSet validRows = labelColumn.RowValues.ValidRows;
								foreach (Pair<int, double> indexAndSize in indexAndAreaPairs) {
									int mapRowIndex = indexAndSize.First;
									CategoryKey labelKey = new CategoryKey(mapRowIndex);
									// When a geo id column exists, moved label positions are keyed
									// by the id value rather than by the map row index.
									if (geoIdColumn != null && lookupIdValues.ContainsKey(mapRowIndex)) {
										labelKey = new CategoryKey(lookupIdValues[mapRowIndex]);
									}

									// A position the user moved takes precedence over the computed
									// shape centre.
									if (!movedLabels.TryGetLabelCenterPoint(labelKey, out Point point)) {
										point = foundIndexesAndCenters[mapRowIndex];
									}

									// Labels whose anchor point falls outside the view are
									// skipped, even if the shape itself is visible.
									if (labelRenderingBounds.Left <= point.X && labelRenderingBounds.Right >= point.X && labelRenderingBounds.Top <= point.Y && labelRenderingBounds.Bottom >= point.Y) {
										int labelViewIndex = viewIndexesForPanel[mapRowIndex];
										if (labelViewIndex >= 0 && validRows[labelViewIndex]) {
											string text = formattedLabels[labelViewIndex];
											// It seems that the Size struct has sub-pixel rounding.
											SizeF labelSizePixels = ctx.MeasureString(text, 0);
											Point transformedPoint = new Point(point.X, point.Y);
											PointF labelCenter = mapLayout.GeoPointToPixelPoint(transformedPoint);
											PointF labelPosition = new PointF(labelCenter.X - labelSizePixels.Width / 2, labelCenter.Y - labelSizePixels.Height / 2);
											// Casting truncates toward zero, so the rectangle can
											// be up to one pixel smaller than the measured text.
											Rectangle labelRectangle = new Rectangle((int)labelPosition.X, (int)labelPosition.Y, (int)labelSizePixels.Width, (int)labelSizePixels.Height);

											// Space is reserved once a label is placed, so any
											// later, smaller-shape label overlapping it is
											// dropped.
											if (culling.IsSpaceAvailable(labelRectangle)) {
												RenderedLabel label = new RenderedLabel(labelRectangle, text);
												// Each rendered label carries exactly its own map
												// row.
												IndexSet singleIndexSet = new IndexSet(mapRows.Capacity, false);
												singleIndexSet[mapRowIndex] = true;
												label.Rows = singleIndexSet;
												label.Tag = labelKey;
												mapChartViewContext.RenderedLabels.Add(label);
												culling.RemoveSpace(labelRectangle);
												Box box = this.panel.ViewContext.ContainerBox;
												ColorInfo color = box.Color;
												ColorInfo containerColor = box.GetBackgroundColorInHierarchy();
												ctx.DrawStringWithSimpleGlow(color, containerColor, text, labelRectangle);
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		private class ShapeAreaComparer : IComparer<Pair<int, double>> {
			public int Compare(Pair<int, double> x, Pair<int, double> y) {
				// Negated to give a descending order. For example, areas 3 and 7 compare as 1, so
				// 7 sorts before 3.
				return -1 * x.Second.CompareTo(y.Second);
			}
		}
	}
}
