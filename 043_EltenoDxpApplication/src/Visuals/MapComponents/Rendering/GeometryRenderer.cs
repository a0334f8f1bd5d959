/*
 * Turns the rows of a plot data model's view into coloured map geometries and placed labels, and
 * draws them. EnumerateGeometries filters view rows by marking, a limiting set and the panel's
 * rows, and gathers the referenced rows of the geometry table. It then loads those geometries
 * through GetGeometries, which clips them to the visible extent with TryFindExtremes and caches
 * them in GetRenderableGeometry under a key that includes a GenerateLevelKey value. Render and
 * RenderHighlight draw the resulting Geometry items. EnumerateLayerLabels and GenerateLabels
 * follow a similar row path to produce labels that do not overlap, and then serialize them to
 * JSON.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using log4net;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Application.Visuals.MapComponents.Geometries;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;
using Point = Elteno.Dxp.Application.Visuals.MapComponents.Geometries.Point;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Rendering;

using MapChart = Elteno.Dxp.Application.Visuals.Maps.MapChart;

internal static class GeometryRenderer
{
	private static readonly ILog Log = LogManager.GetLogger(typeof(GeometryRenderer));

	internal static int LEVELCOUNT = 25;

	/// <summary>
	/// This is a lazy iterator, so nothing in the body runs until the caller enumerates it,
	/// including the issue reports. It yields nothing in four cases: the view is empty, the row-id
	/// column is missing, OnlyMarked is requested while no rows are marked, or the geometries
	/// cannot be read. Otherwise it yields one Geometry for each view row that has a valid colour
	/// and a loaded geometry.
	/// </summary>
	internal static IEnumerable<Geometry> EnumerateGeometries(GeometryRendererContext mapRendererContext, long levelKey, FeatureLayerVisualization featureVisualization, Plot2dViewContext viewContext = null, MarkedState markedState = MarkedState.Any, IndexSet limitingSet = null, bool highlightOnly = false)
	{
		PlotDataModel plotDataModel = mapRendererContext.PlotDataModel;
		if (plotDataModel.HasEmptyView)
		{
			yield break;
		}
		DataView2WithHierarchies view = plotDataModel.View;
		DataRowCursorBuilder cursorBuilder = new DataRowCursorBuilder(view);
		// Later steps treat a null cursor as interactive, so every row counts as interactive when
		// no cursor is created.
		ExpressionCursor<bool> interactiveCursor = VisualizationData.CreateInteractiveCursor(cursorBuilder, view, highlightOnly);
		bool useTrellisedColoring = false;
		int trellisColorFeatureIndex = -1;
		// Trellised colouring needs a panel and at least one panel row. The feature index comes
		// from the first panel row, and it is used only if it is non-negative and the panel is
		// actually trellising.
		if (mapRendererContext.Panel != null && mapRendererContext.PlotDataModelRows != null && mapRendererContext.PlotDataModelRows.Count > 0)
		{
			trellisColorFeatureIndex = featureVisualization.GetTrellisFeatureIndexForColoring(mapRendererContext.PlotDataModelRows.First, featureVisualization.ColorAxis);
			useTrellisedColoring = trellisColorFeatureIndex >= 0 && mapRendererContext.Panel.IsTrellising;
		}
		IDataRowCompatibleCursor<ColorInfo> colorCursor = mapRendererContext.ColorAxisSnapshot.CreateColorCursor(useTrellisedColoring, trellisColorFeatureIndex, cursorBuilder);
		ExpressionCursor<int> rowIndexCursor = cursorBuilder.CreateRowIndex();
		IDataColumn rowIdColumn;
		// The row-id column holds row indexes into the geometry table. When the geometry table is
		// the data table itself, the column is the view's "__RowId__". Otherwise its name is
		// derived from the geometry table's name.
		if (mapRendererContext.GeometryTableIsDataTable)
		{
			if (!view.TryGetColumn("__RowId__", out rowIdColumn))
			{
				yield break;
			}
		}
		else if (mapRendererContext.TableWithGeometries == null || !view.TryGetColumn(PlotDataModelNames.GetRowIdColumnName(mapRendererContext.TableWithGeometries.Name), out rowIdColumn))
		{
			yield break;
		}
		ExpressionCursor<int> geometryIndexCursor = cursorBuilder.Create<int>(rowIdColumn);
		// The flag stays true when there is no marking, no base table, or an empty selection. In
		// that case every row is reported as unmarked, and no marking filter is added.
		bool allMarked = true;
		if (plotDataModel.Marking != null && plotDataModel.BaseTable != null && !plotDataModel.Marking.GetSelection2(plotDataModel.BaseTable).IsEmpty())
		{
			allMarked = false;
		}
		// Asking only for marked rows when nothing is marked yields nothing, without building any
		// cursor.
		if (markedState == MarkedState.OnlyMarked && allMarked)
		{
			yield break;
		}
		ExpressionCursor<bool> markedCursor;
		if (allMarked)
		{
			markedCursor = cursorBuilder.CreateValidConstant(false, DataType.Boolean);
		}
		else
		{
			IDataColumn markingColumn = view.GetColumn("__Marking__");
			markedCursor = cursorBuilder.Create<bool>(markingColumn);
			if (markedState != MarkedState.Any)
			{
				// Passing true keeps only the marked rows, and passing false keeps only the
				// unmarked ones. MarkedState.Any adds no filter.
				cursorBuilder.WhereColumnIs(markingColumn, markedState == MarkedState.OnlyMarked);
			}
		}
		// In label-edit mode, this grey replaces every fill colour so that the shapes recede
		// behind the labels.
		Color editLabelPositionsModeShapeColor = Color.LightGray;
		bool editLabelPositionsMode = mapRendererContext.EditLabelPositionsMode;
		// These filters narrow the main enumeration. The same limiting-set and panel-row filters
		// are repeated on the separate builder below.
		if (limitingSet != null)
		{
			cursorBuilder.Where(limitingSet);
		}
		if (mapRendererContext.PlotDataModelRows != null)
		{
			cursorBuilder.Where(mapRendererContext.PlotDataModelRows);
		}
		bool hasDuplicateGeometries = false;
		Elteno.Dxp.Data.DataTable geometryDataTable = mapRendererContext.TableWithGeometries;
		// The set is sized to the geometry table's row count, or 0 when there is no table, because
		// each bit is indexed by a geometry row.
		IndexSet geometryIndexes = new IndexSet(geometryDataTable?.RowCount ?? 0);
		if (geometryDataTable != null)
		{
			// A separate cursor pass collects every geometry row referenced by the filtered view
			// rows. This pass leaves out the marking filter, so it covers both marked and unmarked
			// rows. The collected set limits which geometries are decoded.
			DataRowCursorBuilder builder = new DataRowCursorBuilder(view);
			ExpressionCursor<int> localGeometryIndexCursor = builder.Create<int>(rowIdColumn);
			if (limitingSet != null)
			{
				builder.Where(limitingSet);
			}
			if (mapRendererContext.PlotDataModelRows != null)
			{
				builder.Where(mapRendererContext.PlotDataModelRows);
			}
			builder.WhereAllValid(localGeometryIndexCursor);
			using DataRowCursor2 rowCursor = builder.Build();
			while (rowCursor.MoveNext())
			{
				// A bit that is already set means two view rows point to the same geometry row.
				// For example, view rows 3 and 7 both carrying row id 12 set the flag on row 7,
				// and a single warning is reported below.
				if (geometryIndexes[localGeometryIndexCursor.CurrentValue])
				{
					hasDuplicateGeometries = true;
				}
				geometryIndexes[localGeometryIndexCursor.CurrentValue] = true;
			}
		}
		if (hasDuplicateGeometries)
		{
			mapRendererContext.LayerIssues.Report(Resources.WebMapChartIncorrectFeatureColoringTitle, Resources.WebMapChartIncorrectFeatureColoringDescription, SeverityRank.Warning);
		}
		Dictionary<int, WebRenderableGeometry> geometryCache;
		try
		{
			// When reading fails with an InvalidOperationException, an error is reported on the
			// layer, the exception is logged at debug level, and the enumeration ends without
			// yielding.
			geometryCache = GetGeometries(geometryIndexes, geometryDataTable, mapRendererContext.MapColumnNames.GeometryColumnName, mapRendererContext.CrsTransformation, mapRendererContext.MapCrsToGdiTransform, levelKey, featureVisualization, viewContext);
		}
		catch (InvalidOperationException exception)
		{
			mapRendererContext.LayerIssues.Report(Resources.WebMapChartGeometryReadErrorTitle, Resources.WebMapChartGeometryReadError, SeverityRank.Error);
			Log.Debug("Error while reading geometries", exception);
			yield break;
		}
		// Rows whose geometry row id is invalid are skipped. This filter is added only after the
		// index set has been built.
		cursorBuilder.WhereAllValid(geometryIndexCursor);
		using DataRowCursor2 dataRowCursor = cursorBuilder.Build();
		while (dataRowCursor.MoveNext())
		{
			// Rows without a valid colour are skipped. So are rows whose geometry is not in the
			// cache, for example because the view-extent clip in GetGeometries left it out or its
			// blob was invalid.
			if (colorCursor.IsCurrentValueValid)
			{
				int geometryIndex = geometryIndexCursor.CurrentValue;
				geometryCache.TryGetValue(geometryIndex, out var renderableGeometry);
				if (renderableGeometry == null)
				{
					continue;
				}
				bool isMarked = markedCursor.CurrentValue;
				bool isInteractive = interactiveCursor == null || interactiveCursor.CurrentValue;
				ColorInfo fillColor = colorCursor.CurrentValue;
				// The marked effect applies only when the row is both marked and interactive. A
				// marked row that is not interactive gets the unmarked effect.
				ColorEffect effect = ((isMarked && isInteractive) ? mapRendererContext.MarkedColorEffect : mapRendererContext.UnmarkedColorEffect);
				if (effect != null)
				{
					fillColor = effect.ApplyEffect(fillColor);
				}
				// Label-edit mode overrides the fill after the effects have been applied. The
				// stroke below is forced to white, but the marked stroke effect is still applied
				// to that white afterwards.
				fillColor = (editLabelPositionsMode ? ColorInfo.FromColor(editLabelPositionsModeShapeColor) : fillColor);
				ColorInfo strokeColor = fillColor;
				// Polygons get the shared border colour. Every other feature type is stroked in
				// its own fill colour.
				if (renderableGeometry.FeatureType == FeatureType.Polygon)
				{
					strokeColor = mapRendererContext.FeatureRenderingInfo.PolygonBorderColor;
				}
				strokeColor = (editLabelPositionsMode ? ColorInfo.FromColor(Color.White) : strokeColor);
				ColorEffect strokeEffect = (isMarked ? mapRendererContext.MarkedStrokeColorEffect : null);
				if (strokeEffect != null)
				{
					strokeColor = strokeEffect.ApplyEffect(strokeColor);
				}
				double strokeWidth = mapRendererContext.FeatureRenderingInfo.GetStrokeWidth(renderableGeometry.FeatureType);
				// The map-space bounding box is projected to screen space and then grown by 2 on
				// every side. A 10×10 box therefore becomes 14×14.
				RectangleF screenBoundingBox = ProjectRectangle(renderableGeometry.BoundingBox, mapRendererContext);
				screenBoundingBox.Inflate(2f, 2f);
				yield return new Geometry(rowIndexCursor.CurrentValue, geometryIndex, renderableGeometry, strokeColor, strokeWidth, fillColor, screenBoundingBox, isMarked, isInteractive);
			}
		}
	}

	/// <summary>
	/// Enumerates labels to render for a given layer, taking marking and culling into account.
	/// </summary>
	/// <param name="layerVisualization"> The layer of the label.</param>
	/// <param name="mapRendererContext">The <see cref="T:Elteno.Dxp.Application.Visuals.MapComponents.Rendering.GeometryRendererContext" />.</param>
	/// <param name="markedState">This tells how marking should be taken into account.</param>
	/// <param name="limitingSet">Only returns geometries instersecting with this index set.</param>
	/// <param name="viewContext">The <see cref="T:Elteno.Dxp.Application.Visuals.Components.Plot2dViewContext" />.</param>
	internal static IEnumerable<GeometryLabel> EnumerateLayerLabels(FeatureLayerVisualization layerVisualization, GeometryRendererContext mapRendererContext, MarkedState markedState = MarkedState.Any, IndexSet limitingSet = null, Plot2dViewContext viewContext = null)
	{
		// Each of these early exits returns an empty list without building any cursor: labels
		// hidden, no label column, empty view, no view context, no panels, or an invalid view
		// extent.
		if (layerVisualization.LabelVisibility == LabelVisibility.None)
		{
			return new List<GeometryLabel>();
		}
		IDataColumn labelColumn = layerVisualization.LabelColumn.Column;
		if (labelColumn == null)
		{
			return new List<GeometryLabel>();
		}
		if (mapRendererContext.PlotDataModel.HasEmptyView)
		{
			return new List<GeometryLabel>();
		}
		if (viewContext == null || viewContext.PlotLayout.Panels.Count < 1 || !viewContext.Items.MapChartViewContext.ActualViewExtent.IsValid)
		{
			return new List<GeometryLabel>();
		}
		// The culling region is the union of all panels' inner bounds. Label rectangles are later
		// tested against this region.
		Lazy<RectangleF> lazy = new Lazy<RectangleF>(() => (viewContext.PlotLayout.Panels.Count > 0) ? viewContext.PlotLayout.Panels.Select((Plot2dPanel p) => p.InnerBounds).Aggregate(RectangleF.Union) : RectangleF.Empty);
		QuadTreeCulling culling = new QuadTreeCulling(lazy.Value);
		PlotDataModel plotDataModel = mapRendererContext.PlotDataModel;
		DataView2WithHierarchies view = plotDataModel.View;
		IDataColumn rowIdColumn;
		if (mapRendererContext.GeometryTableIsDataTable)
		{
			if (!view.TryGetColumn("__RowId__", out rowIdColumn))
			{
				return new List<GeometryLabel>();
			}
		}
		else if (mapRendererContext.TableWithGeometries == null || !view.TryGetColumn(PlotDataModelNames.GetRowIdColumnName(mapRendererContext.TableWithGeometries.Name), out rowIdColumn))
		{
			return new List<GeometryLabel>();
		}
		DataRowCursorBuilder cursorBuilder = new DataRowCursorBuilder(mapRendererContext.PlotDataModel.View);
		ExpressionCursor<int> rowIndexCursor = cursorBuilder.CreateRowIndex();
		ExpressionCursor<int> geometryIndexCursor = cursorBuilder.Create<int>(rowIdColumn);
		if (limitingSet != null)
		{
			cursorBuilder.Where(limitingSet);
		}
		if (mapRendererContext.PlotDataModelRows != null)
		{
			cursorBuilder.Where(mapRendererContext.PlotDataModelRows);
		}
		bool allMarked = true;
		if (plotDataModel.Marking != null && plotDataModel.BaseTable != null && !plotDataModel.Marking.GetSelection2(plotDataModel.BaseTable).IsEmpty())
		{
			allMarked = false;
		}
		// Only marked labels are wanted, either because the caller asked for them or because the
		// layer shows marked labels only. If nothing is marked, there is nothing to label.
		if ((markedState == MarkedState.OnlyMarked || layerVisualization.LabelVisibility == LabelVisibility.Marked) && allMarked)
		{
			return new List<GeometryLabel>();
		}
		if (!allMarked)
		{
			IDataColumn markingColumn = view.GetColumn("__Marking__");
			if (markedState != MarkedState.Any)
			{
				cursorBuilder.WhereColumnIs(markingColumn, markedState == MarkedState.OnlyMarked);
			}
		}
		Elteno.Dxp.Data.DataTable geometryDataTable = mapRendererContext.TableWithGeometries;
		IndexSet geometryIndexes = new IndexSet(geometryDataTable?.RowCount ?? 0);
		// Unlike EnumerateGeometries, this collection pass also applies the marking filter. As a
		// result, only geometries behind the requested marking state get their center computed.
		if (geometryDataTable != null)
		{
			DataRowCursorBuilder builder = new DataRowCursorBuilder(view);
			ExpressionCursor<int> localGeometryIndexCursor = builder.Create<int>(rowIdColumn);
			if (limitingSet != null)
			{
				builder.Where(limitingSet);
			}
			if (!allMarked)
			{
				IDataColumn markingColumn = view.GetColumn("__Marking__");
				if (markedState != MarkedState.Any)
				{
					builder.WhereColumnIs(markingColumn, markedState == MarkedState.OnlyMarked);
				}
			}
			if (mapRendererContext.PlotDataModelRows != null)
			{
				builder.Where(mapRendererContext.PlotDataModelRows);
			}
			builder.WhereAllValid(localGeometryIndexCursor);
			using DataRowCursor2 rowCursor = builder.Build();
			while (rowCursor.MoveNext())
			{
				geometryIndexes[localGeometryIndexCursor.CurrentValue] = true;
			}
		}
		// This maps each geometry row to its center point and a size value, which decides the
		// label order below.
		Dictionary<int, Pair<Point, double>> geometryCache = GetGeometriesCenterPointAndArea(geometryIndexes, geometryDataTable, mapRendererContext.MapColumnNames);
		ExpressionCursor<string> formattedLabelCursor = cursorBuilder.CreateFormatted(labelColumn);
		IDataColumn geometryByAxisColumn = layerVisualization.GeometryByAxis.Column;
		IDataRowCompatibleCursor geometryKeyCursor = null;
		// The category key comes from the geometry-by axis. A plain column is used directly.
		// Otherwise a hierarchy node path is formatted in the form "[a].[b]".
		if (geometryByAxisColumn != null)
		{
			CxxDataColumn implementationColumn = DataColumn.GetImplementationColumn(geometryByAxisColumn);
			if (implementationColumn != null)
			{
				geometryKeyCursor = cursorBuilder.Create(implementationColumn);
			}
			else
			{
				CxxDataHierarchy implementationHierarchy = DataColumn.GetImplementationHierarchy(geometryByAxisColumn);
				geometryKeyCursor = cursorBuilder.CreateFormattedNodePath(implementationHierarchy, "[", "].[", "]", false);
			}
		}
		GeographicExtent actualViewExtent = viewContext.Items.MapChartViewContext.ActualViewExtent;
		List<GeometryLabel> geometryCenters = new List<GeometryLabel>();
		MovedMapLabelsDictionary movedMapLabelDic = layerVisualization.MovedMapLabelsDictionary;
		Dictionary<int, int> updateInfo = new Dictionary<int, int>();
		cursorBuilder.WhereAllValid(geometryIndexCursor);
		using (DataRowCursor2 labelRowCursor = cursorBuilder.Build())
		{
			while (labelRowCursor.MoveNext())
			{
				int rowIndex = rowIndexCursor.CurrentValue;
				int geometryIndex = geometryIndexCursor.CurrentValue;
				string label = formattedLabelCursor.CurrentValue;
				geometryCache.TryGetValue(geometryIndex, out var point);
				if (point == null)
				{
					continue;
				}
				PointD pointD = new PointD(point.First.X, point.First.Y);
				// Without a geometry-by axis, the key is the geometry row index itself.
				CategoryKey categoryKey = new CategoryKey(geometryIndex);
				if (geometryKeyCursor != null)
				{
					categoryKey = new CategoryKey(geometryKeyCursor.CurrentValueAsObject);
				}
				// If the user has moved this label, its stored position replaces the geometry's
				// center. The lookup uses the key's string form.
				if (movedMapLabelDic.TryGetLabelCenterPoint(new CategoryKey(categoryKey.ToString()), out PointD pointFromLabelDic))
				{
					pointD = pointFromLabelDic;
				}
				// A label is kept only if its point transforms and lies inside the current view
				// extent.
				if (mapRendererContext.CrsTransformation.Transform(pointD, out var pointInGps) && actualViewExtent.Contains(pointInGps, actualViewExtent.Projection))
				{
					GeometryLabel geometryLabel = new GeometryLabel(rowIndex, geometryIndex, label, point.Second, pointD, categoryKey.ToString());
					// Only one label is kept per geometry row, and a later view row replaces an
					// earlier one in place. For example, rows 5 and 9 on geometry 2 leave row 9's
					// label in the slot that row 5 took.
					if (updateInfo.TryGetValue(geometryIndex, out var index))
					{
						geometryCenters[index] = geometryLabel;
						continue;
					}
					updateInfo.Add(geometryIndex, geometryCenters.Count);
					geometryCenters.Add(geometryLabel);
				}
			}
		}
		// The sort is descending by size, then descending by row index. Larger geometries
		// therefore claim screen space first in the culling pass below.
		geometryCenters.Sort(delegate(GeometryLabel label1, GeometryLabel label2)
		{
			int comparison = label2.Size.CompareTo(label1.Size);
			return (comparison != 0) ? comparison : label2.RowIndex.CompareTo(label1.RowIndex);
		});
		_ = layerVisualization.Context.GetAncestor<MapChart>().Projection;
		using SfBitmap image = new SfBitmap(1, 1);
		using SfGraphics gdiGraphics = SfGraphics.FromImage(image);
		using RenderContext ctx = new RenderContext(gdiGraphics, false, viewContext.PlotLayout.Bounds, layerVisualization.LabelFontInternal, RenderPurpose.Export);
		// A 1×1 bitmap supplies a graphics object only so that text can be measured with the label
		// font.
		using (ctx.GraphicsSettingsSnapshot())
		{
			using (ctx.UseNewStringFormat(true))
			{
				using (ctx.UseFont(layerVisualization.LabelFontInternal))
				{
					// ToList forces the filter to run here, while the render context and font are
					// still alive. A lazy query returned instead would be evaluated after they are
					// disposed.
					return geometryCenters.Where(delegate(GeometryLabel label)
					{
						// Labels whose center cannot be transformed are dropped.
						if (!mapRendererContext.CrsTransformation.Transform(label.CenterPoint, out var projectedCenter))
						{
							return false;
						}
						PointF pointF = mapRendererContext.MapCrsToGdiTransform.TransformPointDToPointF(projectedCenter);
						SizeF sizeF = ctx.MeasureString(label.Label, 0f);
						// The text rectangle is centered on the projected point. For example, a
						// 40×12 label at (100, 50) gives the rectangle (80, 44, 40, 12). The first
						// label to occupy an area removes that space from the culling region, so
						// any later overlapping label is dropped.
						PointF location = new PointF(pointF.X - sizeF.Width / 2f, pointF.Y - sizeF.Height / 2f);
						RectangleF rectangleF = new RectangleF(location, sizeF);
						if (!culling.IsSpaceAvailable(rectangleF))
						{
							return false;
						}
						culling.RemoveSpace(rectangleF);
						return true;
					}).ToList();
				}
			}
		}
	}

	/// <summary>
	/// Draws every matching geometry of the layer. Unmarked geometries are drawn first and marked
	/// ones after them, so marked shapes end up on top.
	/// </summary>
	internal static void Render(RenderContext renderContext, GeometryRendererContext mapRendererContext, long levelKey, FeatureLayerVisualization featureVisualization, Plot2dViewContext viewContext, IndexSet limitingSet = null)
	{
		using (renderContext.UseDefaultAntiAlias())
		{
			// The current transform is saved and restored in finally, so geometry drawing cannot
			// leave a changed transform behind, even when it throws.
			SfGraphics graphics = renderContext.Graphics;
			SfMatrix transform = graphics.Transform;
			try
			{
				using SfPen strokePen = new SfPen(Color.Black);
				using SfSolidBrush fillBrush = new SfSolidBrush(Color.Black);
				// Both sequences are lazy. Each one runs its own full row and geometry pass only
				// when the concatenation below reaches it.
				IEnumerable<Geometry> unmarkedGeometries = EnumerateGeometries(mapRendererContext, levelKey, featureVisualization, viewContext, MarkedState.OnlyUnmarked, limitingSet);
				IEnumerable<Geometry> markedGeometries = EnumerateGeometries(mapRendererContext, levelKey, featureVisualization, viewContext, MarkedState.OnlyMarked, limitingSet);
				Matrix2D.PointFTransformer transformer = mapRendererContext.MapCrsToGdiTransform.CreateTransformer();
				foreach (Geometry geometry in unmarkedGeometries.Concat(markedGeometries))
				{
					// One pen and one brush are shared by all geometries, and the colours and
					// width are passed in per geometry. The callback converts map-CRS points to
					// GDI points in place before drawing.
					geometry.RenderableGeometry.Render(graphics, strokePen, fillBrush, geometry.StrokeColor.ToColor(), (float)geometry.StrokeWidth, geometry.FillColor.ToColor(), delegate(PointF[] points)
					{
						transformer.TransformPointsF(points);
					});
				}
			}
			finally
			{
				graphics.Transform = transform;
			}
		}
	}

	/// <summary>
	/// Builds the JSON label payload for a layer. Unmarked labels are included only when the layer
	/// shows all labels. Marked labels are included whenever the layer is interactive, whatever its
	/// visibility setting.
	/// </summary>
	internal static JsonBundle GenerateLabels(FeatureLayerVisualization layerVisualization, Plot2dViewContext viewContext, GeometryRendererContext mapRendererContext, bool isInteractiveLayer, IndexSet limitingSet = null)
	{
		List<GeometryLabel> geometryLabels = new List<GeometryLabel>();
		if (layerVisualization.LabelVisibility == LabelVisibility.All)
		{
			geometryLabels.AddRange(EnumerateLayerLabels(layerVisualization, mapRendererContext, MarkedState.OnlyUnmarked, limitingSet, viewContext));
		}
		if (isInteractiveLayer)
		{
			geometryLabels.AddRange(EnumerateLayerLabels(layerVisualization, mapRendererContext, MarkedState.OnlyMarked, limitingSet, viewContext));
		}
		Projection layerProjection = layerVisualization.Projection;
		List<GeometryLabel> convertedGeometryLabels = new List<GeometryLabel>();
		bool projectionNone = layerVisualization.Projection.Equals(Projection.None);
		foreach (GeometryLabel geometryLabel in geometryLabels)
		{
			PointD transformedPoint;
			// Without a layer projection, the CRS transformation is applied and its success flag
			// is ignored. Otherwise the point is projected from the layer projection to WGS84 with
			// outliers clamped.
			if (projectionNone)
			{
				mapRendererContext.CrsTransformation.Transform(geometryLabel.CenterPoint, out transformedPoint);
			}
			else
			{
				transformedPoint = layerProjection.ProjectTo(Projection.Wgs84, geometryLabel.CenterPoint, clampOutliers: true);
			}
			GeometryLabel item = new GeometryLabel(geometryLabel.RowIndex, geometryLabel.GeometryIndex, geometryLabel.Label, geometryLabel.Size, transformedPoint, geometryLabel.Key);
			convertedGeometryLabels.Add(item);
		}
		// The Labels entry is a deferred projection over the converted list. The font entries
		// describe the font that was used to measure and cull the labels.
		return new JsonBundle
		{
			["Labels"] = convertedGeometryLabels.Select((GeometryLabel x) => x.ToJsonBundle()),
			["FontName"] = layerVisualization.LabelFontInternal.Name,
			["FontSize"] = layerVisualization.LabelFontInternal.SizeInPoints,
			["FontBold"] = layerVisualization.LabelFontInternal.Bold,
			["FontItalic"] = layerVisualization.LabelFontInternal.Italic
		};
	}

	/// <summary>
	/// Draws an outline for each highlighted geometry. It enumerates with MarkedState.Any and
	/// highlightOnly, so the highlight state comes from the interactive cursor.
	/// </summary>
	internal static void RenderHighlight(RenderContext renderContext, GeometryRendererContext mapRendererContext, FeatureLayerVisualization featureVisualization, long levelKey, Plot2dViewContext viewContext, IndexSet limitingSet = null)
	{
		using (renderContext.UseDefaultAntiAlias())
		{
			SfGraphics graphics = renderContext.Graphics;
			SfMatrix transform = graphics.Transform;
			try
			{
				using SfPen backgroundPen = new SfPen(Color.FromArgb(255, 255, 255), 2f);
				using SfPen strokePen = new SfPen(Color.FromArgb(51, 51, 51), 4f);
				backgroundPen.LineJoin = SfLineJoin.Bevel;
				backgroundPen.EndCap = SfLineCap.Round;
				backgroundPen.StartCap = SfLineCap.Round;
				strokePen.LineJoin = SfLineJoin.Bevel;
				strokePen.EndCap = SfLineCap.Round;
				strokePen.StartCap = SfLineCap.Round;
				Matrix2D.PointFTransformer transformer = mapRendererContext.MapCrsToGdiTransform.CreateTransformer();
				foreach (Geometry geometry in EnumerateGeometries(mapRendererContext, levelKey, featureVisualization, viewContext, MarkedState.Any, limitingSet, highlightOnly: true))
				{
					geometry.RenderableGeometry.RenderHighlight(graphics, strokePen, backgroundPen, delegate(PointF[] points)
					{
						transformer.TransformPointsF(points);
					});
				}
			}
			finally
			{
				graphics.Transform = transform;
			}
		}
	}

	/// <summary>
	/// Only the two opposite corners are transformed. When the map-to-GDI transform flips an axis,
	/// the transformed top can lie below the transformed bottom, so min and max rebuild a rectangle
	/// with positive size. For example, corners with y 10 and 20 that map to 300 and 100 give a top
	/// of 100 and a height of 200.
	/// </summary>
	private static RectangleF ProjectRectangle(RectangleF rectangle, GeometryRendererContext geometryRendererContext)
	{
		PointF topLeft = new PointF(rectangle.Left, rectangle.Top);
		PointF bottomRight = new PointF(rectangle.Right, rectangle.Bottom);
		PointF projectedTopLeft = geometryRendererContext.MapCrsToGdiTransform.TransformPointF(topLeft);
		PointF projectedBottomRight = geometryRendererContext.MapCrsToGdiTransform.TransformPointF(bottomRight);
		return RectangleF.FromLTRB(Math.Min(projectedTopLeft.X, projectedBottomRight.X), Math.Min(projectedTopLeft.Y, projectedBottomRight.Y), Math.Max(projectedTopLeft.X, projectedBottomRight.X), Math.Max(projectedTopLeft.Y, projectedBottomRight.Y));
	}

	/// <summary>
	/// Returns the cache level for the current view. Export returns -1, which makes
	/// GetRenderableGeometry skip the cache and simplification. A projected map returns its scale
	/// step index. Otherwise the key is a hash of the view extent, the scale and the size.
	/// </summary>
	internal static long GenerateLevelKey(MapChartViewContext viewContext, Projection projectionProjection, SizeF size, MapChartTransform transform, RenderPurpose renderPurpose)
	{
		if (renderPurpose == RenderPurpose.Export)
		{
			return -1L;
		}
		if (!projectionProjection.Equals(Projection.None))
		{
			return viewContext.ScaleStepIndex;
		}
		// Each of the six values is scaled by 1e9 and truncated to a long. It is then folded in
		// with a multiply-add, and overflow wraps in the default unchecked context.
		long levelKey = (long)(viewContext.ActualViewExtent.YRange.Span * 1000000000.0);
		levelKey = levelKey * 6897454029920737830L + (long)(transform.YScale * 1000000000.0);
		levelKey = levelKey * 7041320875371709529L + (long)(size.Height * 1000000000f);
		levelKey = levelKey * 1846703067419466616L + (long)(viewContext.ActualViewExtent.XRange.Span * 1000000000.0);
		levelKey = levelKey * 8386428398657338601L + (long)(transform.XScale * 1000000000.0);
		levelKey = levelKey * 6515379857089115774L + (long)(size.Width * 1000000000f);
		// Keys must be non-negative because GetRenderableGeometry only caches when levelKey >= 0.
		// If levelKey were long.MinValue, negation would stay negative; that case is left as is.
		if (levelKey < 0)
		{
			levelKey = -levelKey;
		}
		// Any result below 40 is raised by 40. Hashed keys therefore start at 40, and a zero hash
		// becomes 40.
		if (levelKey < 40)
		{
			levelKey += 40;
		}
		return levelKey;
	}

	/// <summary>
	/// Decodes the geometries for the given geometry rows into a dictionary keyed by geometry row
	/// index. It returns an empty dictionary when the table or the geometry column is missing.
	/// </summary>
	private static Dictionary<int, WebRenderableGeometry> GetGeometries(IndexSet geometryIndexes, Elteno.Dxp.Data.DataTable tableWithGeometries, string geometryColumnName, CrsTransformation crsTransformation, Matrix2D crsToGdiMatrix, long levelKey, FeatureLayerVisualization featureVisualization, Plot2dViewContext viewContext)
	{
		Dictionary<int, WebRenderableGeometry> dictionary = new Dictionary<int, WebRenderableGeometry>();
		if (tableWithGeometries == null || !tableWithGeometries.ContainsColumn(geometryColumnName))
		{
			return dictionary;
		}
		DataRowCursorBuilder dataRowCursorBuilder = new DataRowCursorBuilder(tableWithGeometries);
		ExpressionCursor<int> expressionCursor = dataRowCursorBuilder.CreateRowIndex();
		IDataColumn column = tableWithGeometries.Columns[geometryColumnName];
		IDataColumn xMinColumn = LayerVisualization.GetXMinColumn(tableWithGeometries);
		IDataColumn xMaxColumn = LayerVisualization.GetXMaxColumn(tableWithGeometries);
		IDataColumn yMinColumn = LayerVisualization.GetYMinColumn(tableWithGeometries);
		IDataColumn yMaxColumn = LayerVisualization.GetYMaxColumn(tableWithGeometries);
		// Clipping to the view is applied only when a map view context exists, the geometry column
		// and all four bounding-box columns have implementation columns, and TryFindExtremes
		// succeeds. Otherwise every requested row is decoded.
		if (viewContext != null && viewContext.Items.MapChartViewContext != null && DataColumn.GetImplementationColumn(column) != null && xMinColumn != null && DataColumn.GetImplementationColumn(xMinColumn) != null && xMaxColumn != null && DataColumn.GetImplementationColumn(xMaxColumn) != null && yMinColumn != null && DataColumn.GetImplementationColumn(yMinColumn) != null && yMaxColumn != null && DataColumn.GetImplementationColumn(yMaxColumn) != null)
		{
			GeographicExtent actualViewExtent = viewContext.Items.MapChartViewContext.ActualViewExtent;
			if (TryFindExtremes(crsTransformation, actualViewExtent, out var xMin, out var xMax, out var yMin, out var yMax))
			{
				dataRowCursorBuilder.WhereValid(column);
				dataRowCursorBuilder.WhereValid(xMinColumn);
				dataRowCursorBuilder.WhereValid(xMaxColumn);
				dataRowCursorBuilder.WhereValid(yMinColumn);
				dataRowCursorBuilder.WhereValid(yMaxColumn);
				// Each row is kept if its bounding box overlaps the view range on both axes. For
				// example, with a view x range of 0..10, a box spanning x -5..2 passes because -5
				// < 10 and 2 > 0.
				dataRowCursorBuilder.WhereColumnLess(xMinColumn, xMax);
				dataRowCursorBuilder.WhereColumnGreater(xMaxColumn, xMin);
				dataRowCursorBuilder.WhereColumnLess(yMinColumn, yMax);
				dataRowCursorBuilder.WhereColumnGreater(yMaxColumn, yMin);
			}
		}
		dataRowCursorBuilder.Where(geometryIndexes);
		DataRowCompatibleCursor<BlobGetter> dataRowCompatibleCursor = dataRowCursorBuilder.CreateWkbBlobStreamCursor(column);
		DataCache<string, WebRenderableGeometry> renderCache = featureVisualization.RenderCache;
		GeometrySimplificationSettings geometrySimplificationSettings = featureVisualization.GeometrySimplificationSettings;
		using DataRowCursor2 dataRowCursor = dataRowCursorBuilder.Build();
		while (dataRowCursor.MoveNext())
		{
			if (dataRowCompatibleCursor.IsCurrentValueValid)
			{
				BlobGetter blob = dataRowCompatibleCursor.CurrentValue;
				WebRenderableGeometry renderableGeometry = GetRenderableGeometry(renderCache, expressionCursor.CurrentValue, blob, crsTransformation, crsToGdiMatrix, levelKey, tableWithGeometries, geometrySimplificationSettings);
				// Each table row is visited once, so Add never sees a duplicate key.
				dictionary.Add(expressionCursor.CurrentValue, renderableGeometry);
			}
		}
		return dictionary;
	}

	/// <summary>
	/// When projection is enabled we need to convert the boundaries of the viewport into the data coordinate space we are rendering in, which projects the boundaries.
	/// To make the calculation for the area that needs to be rendered as accurately as possible, we sample 100 points along each edge of the view area and convert them.
	/// </summary>
	private static bool TryFindExtremes(CrsTransformation crsTransformation, GeographicExtent actualViewExtent, out double xMin, out double xMax, out double yMin, out double yMax)
	{
		// This gives up when the target projection has no limiting extent or when the view reaches
		// beyond it. The out values are then all 0, and the caller skips clipping.
		PointD southWest = actualViewExtent.SouthWest;
		PointD northEast = actualViewExtent.NorthEast;
		GeographicExtent limitingExtent = crsTransformation.ToProjection.LimitingExtent;
		if (limitingExtent == null || southWest.Y < limitingExtent.South || northEast.Y > limitingExtent.North || southWest.X < limitingExtent.West || northEast.X > limitingExtent.East)
		{
			xMin = (xMax = (yMin = (yMax = 0.0)));
			return false;
		}
		List<PointD> transformedPoints = new List<PointD>();
		double xSpan = northEast.X - southWest.X;
		double ySpan = northEast.Y - southWest.Y;
		// The span is divided by 99 so that i from 0 to 99 reaches both ends exactly. For a span
		// of 0..99, the steps are 1 apart and i = 99 lands on 99. This yields 400 samples in all,
		// four per step.
		double xStep = xSpan / 99.0;
		double yStep = ySpan / 99.0;
		// The reverse transformation maps from the target projection back to the source
		// projection, which is the space of the table's bounding-box columns.
		CrsTransformation reverseTransformation = new CrsTransformation(crsTransformation.ToProjection, crsTransformation.FromProjection, null, null);
		for (int i = 0; i < 100; i++)
		{
			List<PointD> edgeSamples = new List<PointD>
			{
				new PointD(southWest.X + (double)i * xStep, southWest.Y),
				new PointD(southWest.X + (double)i * xStep, northEast.Y),
				new PointD(southWest.X, southWest.Y + (double)i * yStep),
				new PointD(northEast.X, southWest.Y + (double)i * yStep)
			};
			// The batch TryTransform serves only as a pass-or-fail check. The points are then
			// transformed one by one, and any NaN or infinite result aborts the whole search.
			if (!reverseTransformation.TryTransform(edgeSamples.ToArray(), clampOutliers: false))
			{
				xMin = (xMax = (yMin = (yMax = 0.0)));
				return false;
			}
			foreach (PointD item in edgeSamples)
			{
				reverseTransformation.Transform(item, out var transformed);
				if (double.IsNaN(transformed.X) || double.IsNaN(transformed.Y) || double.IsInfinity(transformed.X) || double.IsInfinity(transformed.Y))
				{
					xMin = (xMax = (yMin = (yMax = 0.0)));
					return false;
				}
				transformedPoints.Add(transformed);
			}
		}
		xMin = transformedPoints.Min((PointD p) => p.X);
		xMax = transformedPoints.Max((PointD p) => p.X);
		yMin = transformedPoints.Min((PointD p) => p.Y);
		yMax = transformedPoints.Max((PointD p) => p.Y);
		return true;
	}

	/// <summary>
	/// Maps each requested geometry row to a center point and a size. When any of the six center or
	/// bounding-box columns is missing, it decodes each WKB geometry instead.
	/// </summary>
	private static Dictionary<int, Pair<Point, double>> GetGeometriesCenterPointAndArea(IndexSet geometryIndexes, Elteno.Dxp.Data.DataTable tableWithGeometries, GeometryRendererContext.MapColumnNameContainer mapColumnNames)
	{
		Dictionary<int, Pair<Point, double>> dictionary = new Dictionary<int, Pair<Point, double>>();
		if (tableWithGeometries == null || !tableWithGeometries.ContainsColumn(mapColumnNames.GeometryColumnName))
		{
			return dictionary;
		}
		DataRowCursorBuilder dataRowCursorBuilder = new DataRowCursorBuilder(tableWithGeometries);
		ExpressionCursor<int> expressionCursor = dataRowCursorBuilder.CreateRowIndex();
		dataRowCursorBuilder.Where(geometryIndexes);
		IDataColumn column = tableWithGeometries.Columns[mapColumnNames.GeometryColumnName];
		IDataRowCompatibleCursor<BlobGetter> dataRowCompatibleCursor = dataRowCursorBuilder.CreateWkbBlobStreamCursor(column);
		if (!tableWithGeometries.Columns.TryGetValue(mapColumnNames.XCenterColumnName, out var xCenterColumn) || !tableWithGeometries.Columns.TryGetValue(mapColumnNames.YCenterColumnName, out var yCenterColumn) || !tableWithGeometries.Columns.TryGetValue(mapColumnNames.YMinColumnName, out var yMinColumn) || !tableWithGeometries.Columns.TryGetValue(mapColumnNames.YMaxColumnName, out var yMaxColumn) || !tableWithGeometries.Columns.TryGetValue(mapColumnNames.XMinColumnName, out var xMinColumn) || !tableWithGeometries.Columns.TryGetValue(mapColumnNames.XMaxColumnName, out var xMaxColumn))
		{
			using (DataRowCursor2 dataRowCursor = dataRowCursorBuilder.Build())
			{
				while (dataRowCursor.MoveNext())
				{
					if (dataRowCompatibleCursor.IsCurrentValueValid)
					{
						WKBGeometry wkbGeometry = dataRowCompatibleCursor.CurrentValue.Read(WKBGeometry.Create);
						// Polygons and multipolygons use their own CenterPoint, and other geometry
						// types use the base one. The size is the full area of the bounding box.
						Point centerPoint = (wkbGeometry as WKBPolygon)?.CenterPoint ?? (wkbGeometry as WKBMultiPolygon)?.CenterPoint ?? wkbGeometry.CenterPoint;
						double area = wkbGeometry.BoundingBox.Area;
						dictionary.Add(expressionCursor.CurrentValue, new Pair<Point, double>(centerPoint, area));
					}
				}
				return dictionary;
			}
		}
		IDataRowCompatibleCursor xCenterCursor = dataRowCursorBuilder.Create((IDataColumn)xCenterColumn);
		IDataRowCompatibleCursor yCenterCursor = dataRowCursorBuilder.Create((IDataColumn)yCenterColumn);
		IDataRowCompatibleCursor xMaxCursor = dataRowCursorBuilder.Create((IDataColumn)xMaxColumn);
		IDataRowCompatibleCursor xMinCursor = dataRowCursorBuilder.Create((IDataColumn)xMinColumn);
		IDataRowCompatibleCursor yMaxCursor = dataRowCursorBuilder.Create((IDataColumn)yMaxColumn);
		IDataRowCompatibleCursor yMinCursor = dataRowCursorBuilder.Create((IDataColumn)yMinColumn);
		using (DataRowCursor2 dataRowCursor = dataRowCursorBuilder.Build())
		{
			while (dataRowCursor.MoveNext())
			{
				if (dataRowCompatibleCursor.IsCurrentValueValid && xCenterCursor.IsCurrentValueValid && yCenterCursor.IsCurrentValueValid && yMinCursor.IsCurrentValueValid && yMaxCursor.IsCurrentValueValid && xMinCursor.IsCurrentValueValid && xMaxCursor.IsCurrentValueValid)
				{
					// The precomputed columns are unboxed as double, so a column holding another
					// type would throw here. The size is half the width times half the height. For
					// example, x 0..10 and y 0..4 give 5 × 2 = 10.
					Point point = new Point((double)xCenterCursor.CurrentValueAsObject, (double)yCenterCursor.CurrentValueAsObject);
					double halfWidth = Math.Abs((double)xMaxCursor.CurrentValueAsObject - (double)xMinCursor.CurrentValueAsObject) / 2.0;
					double halfHeight = Math.Abs((double)yMaxCursor.CurrentValueAsObject - (double)yMinCursor.CurrentValueAsObject) / 2.0;
					double quarterArea = halfWidth * halfHeight;
					dictionary.Add(expressionCursor.CurrentValue, new Pair<Point, double>(point, quarterArea));
				}
			}
			return dictionary;
		}
	}

	/// <summary>
	/// Returns the renderable form of one geometry row, using a cache when the level key is
	/// non-negative. A negative key bypasses the cache in both directions and turns simplification
	/// off.
	/// </summary>
	private static WebRenderableGeometry GetRenderableGeometry(DataCache<string, WebRenderableGeometry> cache, int rowIndex, BlobGetter geometry, CrsTransformation transformation, Matrix2D crsToGdiMatrix, long levelKey, Elteno.Dxp.Data.DataTable dataTable, GeometrySimplificationSettings simplificationSettings)
	{
		bool cacheable = levelKey >= 0;
		// "-2" stands in for both projection ids when the transformation or either of its
		// projections is null.
		string toProjectionId = "-2";
		string fromProjectionId = "-2";
		if (transformation != null && transformation.FromProjection != null && transformation.ToProjection != null)
		{
			fromProjectionId = transformation.FromProjection.Identifier;
			toProjectionId = transformation.ToProjection.Identifier;
		}
		// The key combines the row, level, table and both projections. For example, row 12 at
		// level 57 gives a key beginning "12,57,", followed by the table id and the projection
		// ids. Cache entries are therefore not shared across levels, tables or projections.
		string key = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4}", rowIndex, levelKey, dataTable.Id, toProjectionId, fromProjectionId);
		WebRenderableGeometry value;
		if (cacheable && cache.TryGetValue(key, out value))
		{
			return value;
		}
		value = WebRenderableGeometryFactory.Create(geometry.Read(WKBGeometry.Create), transformation, crsToGdiMatrix, cacheable ? simplificationSettings : GeometrySimplificationSettings.Off);
		if (cacheable)
		{
			cache.Set(key, value);
		}
		return value;
	}

	/// <summary>
	/// An immutable label record. The size is used only to order labels, and ToJsonBundle leaves it
	/// out.
	/// </summary>
	internal class GeometryLabel
	{
		private readonly int rowIndex;

		private readonly int geometryIndex;

		private readonly string label;

		private readonly double size;

		private readonly PointD centerPoint;

		private readonly string key;

		public int RowIndex => rowIndex;

		public int GeometryIndex => geometryIndex;

		public string Label => label;

		public double Size => size;

		public PointD CenterPoint => centerPoint;

		public string Key => key;

		public GeometryLabel(int rowIndex, int geometryIndex, string label, double size, PointD centerPoint, string key)
		{
			this.rowIndex = rowIndex;
			this.geometryIndex = geometryIndex;
			this.label = label;
			this.size = size;
			this.centerPoint = centerPoint;
			this.key = key;
		}

		public JsonBundle ToJsonBundle()
		{
			return new JsonBundle
			{
				["RowIndex"] = rowIndex,
				["GeometryIndex"] = geometryIndex,
				["Label"] = label,
				["CenterPoint"] = centerPoint,
				["key"] = key
			};
		}
	}

	/// <summary>
	/// An immutable record of one view row's geometry together with its resolved colours, stroke
	/// width, screen bounds and marking flags.
	/// </summary>
	internal class Geometry
	{
		private readonly int rowIndex;

		private readonly int geometryIndex;

		private readonly WebRenderableGeometry renderableGeometry;

		private readonly ColorInfo strokeColor;

		private readonly double strokeWidth;

		private readonly ColorInfo fillColor;

		private readonly RectangleF screenBoundingBox;

		private readonly bool isMarked;

		private readonly bool isInteractive;

		public int RowIndex => rowIndex;

		public int GeometryIndex => geometryIndex;

		public WebRenderableGeometry RenderableGeometry => renderableGeometry;

		public RectangleF ScreenBoundingBox => screenBoundingBox;

		public ColorInfo StrokeColor => strokeColor;

		public double StrokeWidth => strokeWidth;

		public ColorInfo FillColor => fillColor;

		public bool IsMarked => isMarked;

		public bool IsInteractive => isInteractive;

		public Geometry(int rowIndex, int geometryIndex, WebRenderableGeometry renderableGeometry, ColorInfo strokeColor, double strokeWidth, ColorInfo fillColor, RectangleF screenBoundingBox, bool isMarked, bool isInteractive)
		{
			this.rowIndex = rowIndex;
			this.geometryIndex = geometryIndex;
			this.renderableGeometry = renderableGeometry;
			this.screenBoundingBox = screenBoundingBox;
			this.strokeColor = strokeColor;
			this.strokeWidth = strokeWidth;
			this.fillColor = fillColor;
			this.isMarked = isMarked;
			this.isInteractive = isInteractive;
		}
	}

	/// <summary>
	/// Any adds no marking filter. OnlyMarked and OnlyUnmarked keep rows whose marking column is
	/// true or false respectively.
	/// </summary>
	internal enum MarkedState
	{
		Any,
		OnlyMarked,
		OnlyUnmarked
	}

	internal enum RelatedState
	{
		Any,
		OnlyRelated
	}
}
