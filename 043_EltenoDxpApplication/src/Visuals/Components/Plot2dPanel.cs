using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Application.Visuals.MapComponents.Rendering;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.Visuals.Labels;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components
{
    using MapChart = Elteno.Dxp.Application.Visuals.Maps.MapChart;

    /// <summary>
    /// Draw area of a panel.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class Plot2dPanel
    {
        private DrawArea drawArea;
        private IndexSet rows;
        private INumericRowMapper xRowMapper;
        private INumericRowMapper yRowMapper;

        private DeviceMapper xDeviceMapper;
        private DeviceMapper yDeviceMapper;

        private IMapLayer mapLayer;

        private readonly int[] trellisLeafNodes = new int[3];
        private readonly DataValue[][] trellisValues = new DataValue[3][];
        private readonly DataValue[][] trellisKeys = new DataValue[3][];
        private readonly IDictionary<string, object> customProperties = new Dictionary<string, object>();
        private bool isTrellising;
        private Feature trellisFeature;
        private string[] panelHeaderRows;
        private object customData;
        private IDictionary<IPlot2dPanelArea, Plot2dPanelDrawArea> panelAreas;
        private LabelPlacementBitmap labelPlacementBitmap;
        private ContinuousRowMapper[] yRowMappers;
        private DeviceMapper[] yDeviceMappers;
        private FeatureMap yFeatureMap;
        private readonly Plot2dViewContext viewContext;

        /// <summary>
        /// Creates a new panel draw area.
        /// </summary>
        /// <param name="drawArea">Draw area.</param>
        /// <param name="viewContext">View context.</param>
        internal Plot2dPanel(DrawArea drawArea, Plot2dViewContext viewContext)
            : this(drawArea, viewContext, 0, 0, 1, 1) {
        }

        /// <summary>
        /// Creates a new panel draw area.
        /// </summary>
        /// <param name="drawArea">Draw area.</param>
        /// <param name="viewContext">View context.</param>
        /// <param name="panelIndex">The Panel index, leaf index, in the database.</param>
        /// <param name="panelCount">The Panel count.</param>
        /// <param name="columnCount">The Panel column count.</param>
        /// <param name="rowCount">The Panel row count.</param>
        internal Plot2dPanel(DrawArea drawArea, Plot2dViewContext viewContext, int panelIndex, int panelCount, int columnCount, int rowCount)
        {
            // Only the draw area is checked for null. A null view context is accepted, and the
            // culling and map-layer paths test for it before use.
            Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("drawArea", drawArea);

            this.drawArea = drawArea;
            this.viewContext = viewContext;
            // Grid position is row-major: with 3 columns, panel index 7 lands in row 2, column 1.
            // A column count of zero throws DivideByZeroException here, so callers must pass at
            // least one column.
            rowIndex = panelIndex / columnCount;
            columnIndex = panelIndex % columnCount;
            this.rowCount = rowCount;
            this.columnCount = columnCount;
            this.panelCount = panelCount;
            isTrellising = false;
            trellisFeature = null;
        }

        private readonly int rowIndex;
        private readonly int columnIndex;
        private readonly int rowCount;
        private readonly int columnCount;
        private readonly int panelCount;

        /// <summary>
        /// Gets or sets the cosmetic properties of this panel.
        /// </summary>
        public Box Box {
            get {
                return box;
            }
            set {
                box = value;
                // Pseudo classes are added each time a box is assigned, based on the panel's grid
                // position, which is fixed at construction.
                box.AddPseudoClasses(EnumeratePseudoClasses());
            }
        }

        /// <summary>
        /// Gets the Visual component context of this panel.
        /// </summary>
        public Plot2dViewContext ViewContext {
            get {
                return viewContext;
            }
        }

        private Box box;

        /// <summary>
        /// Gets the label placement bitmap for this panel.
        /// </summary>
        public LabelPlacementBitmap LabelPlacementBitmap {
            get {
                if (labelPlacementBitmap == null) {
                    // The bitmap is created once, from the outer bounds at first access.
                    labelPlacementBitmap = new LabelPlacementBitmap(drawArea.OuterBounds);
                }
                return labelPlacementBitmap;
            }
        }

        /// <summary>
        /// Gets or sets the custom data of this panel.
        /// </summary>
        public object CustomData {
            get { return customData; }
            set { customData = value; }
        }

        /// <summary>
        /// Gets the custom properties of this panel.
        /// </summary>
        public IDictionary<string, object> CustomProperties {
            get { return customProperties; }
        }

        /// <summary>
        /// Gets the string content of the visible panel header.
        /// </summary>
        public string PanelHeader {
            get {
                // Panel header rows must be set first; if they are null, string.Join throws.
                return string.Join(Environment.NewLine, panelHeaderRows);
            }
        }

        /// <summary>
        /// Gets the panel header rows of this panel.
        /// </summary>
        public string[] PanelHeaderRows {
            get { return panelHeaderRows; }
            set { panelHeaderRows = value; }
        }

        /// <summary>
        /// Gets currently set inner bounds of this panel.
        /// </summary>
        public System.Drawing.RectangleF InnerBounds {
            get { return this.drawArea.InnerBounds; }
        }

        /// <summary>
        /// Gets currently set outer bounds of this panel.
        /// </summary>
        public System.Drawing.RectangleF OuterBounds {
            get { return this.drawArea.OuterBounds; }
        }

        /// <summary>
        /// Gets or sets the dictionary holding the panel areas of this panel.
        /// </summary>
        internal IDictionary<IPlot2dPanelArea, Plot2dPanelDrawArea> PanelAreas {
            get {
                return panelAreas;
            }
            set {
                panelAreas = value;
            }
        }

        /// <summary>
        /// Gets or sets the collection of row indexes of data rows that are rendered in this panel. 
        /// </summary>
        public IndexSet Rows {
            get { return this.rows; }
            set { this.rows = value == null ? null : value.AsReadOnly(); }
        }

        /// <summary>
        /// Gets the selection (marked) rows of this panel draw area.
        /// </summary>
        public IndexSet GetRowsAsSelection(DataView2 dataTable) {
            // The panel rows must span exactly the rows of the table, so the indexes refer to the
            // same rows. A null Rows throws here.
            if (dataTable.GetRowCount() != this.Rows.Capacity) {
                throw ExceptionHelper.InvalidOperation("Invalid row capacity.");
            }

            return this.Rows;
        }

        /// <summary>
        /// Gets currently set margins of this panel.
        /// </summary>
        internal MarginsF Margins {
            get { return drawArea.Margins; }
        }

        internal DeviceMapper XDeviceMapper {
            get { return this.xDeviceMapper; }
        }
        internal INumericRowMapper XRowMapper {
            get { return this.xRowMapper; }
        }

        internal DeviceMapper YDeviceMapper {
            get { return this.yDeviceMapper; }
        }
        internal DeviceMapper[] YDeviceMappers {
            get { return this.yDeviceMappers; }
        }
        internal INumericRowMapper YRowMapper {
            get { return this.yRowMapper; }
        }

        internal ContinuousRowMapper[] YRowMappers {
            get { return this.yRowMappers; }
        }

        internal FeatureMap YFeatureMap {
            get { return this.yFeatureMap; }
        }

        internal IMapLayer MapLayer {
            get { return mapLayer; }
            set { this.mapLayer = value; }
        }

        internal int[] TrellisLeafNodes {
            get { return trellisLeafNodes; }
        }

        internal DataValue[][] TrellisValues {
            get { return trellisValues; }
        }

        internal DataValue[][] TrellisKeys {
            get { return trellisKeys; }
        }

        internal bool IsTrellising {
            get { return isTrellising; }
            set { isTrellising = value; }
        }

        internal int TrellisFeatureIndex {
            get { return trellisFeature == null ? -1 : trellisFeature.Index; }
        }

        internal Feature TrellisFeature {
            get { return trellisFeature; }
            set { trellisFeature = value; }
        }

        internal bool IsLeftmostTrellisPanel {
            get { return this.columnIndex == 0; }
        }

        internal bool IsLastTrellisPanel {
            // This is true when the panel's row-major position plus one equals the panel count.
            // For example, with 3 columns and 7 panels, row 2, column 0 is last.
            get { return (this.rowIndex * this.columnCount + this.columnIndex + 1) == this.panelCount; }
        }

        internal bool IsBottommostTrellisPanel {
            get {
                // This is the row index of the final panel. For example, 7 panels in 3 columns end
                // in row 2, even when later cells of that row are empty.
                int n = (this.panelCount - 1) / this.columnCount;
                return this.rowIndex == n;
            }
        }

        private bool isTransposed;

        internal bool IsTransposed {
            get { return this.isTransposed; }
            set { this.isTransposed = value; }
        }

        internal static void Transpose(ref PointF point) {
            float t = point.X;
            point.X = point.Y;
            point.Y = t;
        }

        internal static void Transpose(PointF[] points) {
            int r = points.Length;
            for (int i = 0; i < r; i++) {
                Transpose(ref (points[i]));
            }
        }

        internal static void Transpose(ref System.Drawing.RectangleF rect) {
            float i = rect.X;
            rect.X = rect.Y;
            rect.Y = i;
            float w = rect.Width;
            rect.Width = rect.Height;
            rect.Height = w;
        }

        internal System.Drawing.RectangleF TransposedInnerBounds {
            get {
                System.Drawing.RectangleF r = this.InnerBounds;
                Transpose(ref r);
                return r;
            }
        }
        internal System.Drawing.RectangleF TransposedOuterBounds {
            get {
                System.Drawing.RectangleF r = this.OuterBounds;
                Transpose(ref r);
                return r;
            }
        }

        /// <summary>
        /// Gives a list of Boxable element pseudo classes that may apply to this instance.
        /// </summary>
        /// <returns>A list of Boxable element pseudo classes.</returns>
        public IEnumerable<string> EnumeratePseudoClasses() {
            if (this.rowIndex == 0) {
                yield return "first-row";
            }
            if (this.rowIndex == (this.rowCount - 1)) {
                yield return "last-row";
            }
            // Row and column numbering in these class names starts at one, so index 0 is reported
            // as odd.
            if ((this.rowIndex % 2) == 0) {
                yield return "odd-row";
            } else {
                yield return "even-row";
            }
            if (this.IsLeftmostTrellisPanel) {
                yield return "first-column";
            }
            if (this.IsLastColumn) {
                yield return "last-column";
            }
            if ((this.columnIndex % 2) == 0) {
                yield return "odd-column";
            } else {
                yield return "even-column";
            }
            if (this.IsLastTrellisPanel) {
                yield return "last";
            }
        }

        /// <summary>
        /// Gets whether this panel is in the last column of its trellis grid.
        /// </summary>
        public bool IsLastColumn {
            get {
                return this.columnIndex == (this.columnCount - 1);
            }
        }

        /// <summary>
        /// Gets whether this panel is the first panel of its trellis grid.
        /// </summary>
        public bool IsFirstPanel {
            get { return this.columnIndex == 0 && this.rowIndex == 0; }
        }

        /// <summary>
        /// Calculates a set of culled (marked) rows of the data table, when limited to the drawable rectangle of the panel.
        /// </summary>
        /// <param name="cullRectangle">The limits</param>
        /// <param name="view">The data view.</param>
        /// <param name="dataLayer">The map chart data layer</param>
        /// <returns>A set of the culled rows.</returns>
        public IndexSet CullMarkers(RectangleF cullRectangle, DataView2 view, MapChartDataLayer dataLayer = null)
        {
            using (Elteno.Dxp.Internal.Utilities.Timing.BeginBlock("Plot2DPanel.CullMarkers")) {
                var whereClause = new DataRowCursorBuilder(view);

                var mapLayerVisualization = dataLayer == null ? null : (dataLayer.Visualization as MarkerLayerVisualization);
                var layerContext = (viewContext != null && mapLayerVisualization != null) ? viewContext.Items.GetMapChartLayerViewContext(dataLayer, this) as MarkerLayerViewContext : null;

                // The coordinate cursor is created before the row index cursor and before any
                // Where clause. Both cursors are attached to the same builder, and their current
                // values are read for every row the built cursor visits.
                var buildCoordinate = Plot2dPanelCursor.CreateCursor(this, false, whereClause, layerContext, view, mapLayerVisualization?.ScatterLayer);

                var rowIndexCursor = whereClause.CreateRowIndex();

                //Filter off non-panel rows
                var panelRows = this.GetPanelRows(mapLayerVisualization);

                // Restricting to the panel's rows must happen before the cursor is built, so rows
                // from other trellis panels or filtered-out rows are never visited.
                whereClause.Where(panelRows);

                // Range limits are added as Where clauses on the same builder, so the data layer
                // can skip rows outside the rectangle before coordinates are tested.
                LimitCoordinateRanges(whereClause, view, cullRectangle, dataLayer, viewContext);

                // The result is sized to the capacity of the panel row set, so its indexes line up
                // with the row space of the view being culled.
                IndexSetBuilder resultBuilder = new IndexSetBuilder(panelRows.Capacity);
                using (DataRowCursor2 cursor = whereClause.Build()) {
                    while (cursor.MoveNext()) {
                        // Rows are kept only when the cursor produced a valid coordinate and that
                        // point lies inside the rectangle. The range limits added earlier only
                        // narrow the scan; this test is the one that decides.
                        if (buildCoordinate.IsCurrentValueValid && cullRectangle.Contains(buildCoordinate.CurrentValue.First, buildCoordinate.CurrentValue.Second)) {
                            resultBuilder.AddIndex(rowIndexCursor.CurrentValue);
                        }
                    }
                }

                return resultBuilder.Build();
            }
        }

        /// <summary>
        /// Gets the row indices of this panel considering filtering and trellising.
        /// </summary>
        /// <returns>Rows that are relevant for this panel.</returns>
        internal IndexSet GetPanelRows(Elteno.Dxp.Application.Visuals.Maps.LayerVisualization layerVisualization) {
            if (layerVisualization != null) {
                var mapChart = layerVisualization.Context.GetAncestor<MapChart>();
                var dataLayer = layerVisualization.Context.GetAncestor<MapChartDataLayer>();

                // The layer that drives trellising uses the panel's own row set. Its row capacity
                // must match the layer view's row count, or GetRowsAsSelection throws.
                if (dataLayer.Equals(mapChart.TrellisLayerReference)) {
                    return GetRowsAsSelection(layerVisualization.PlotDataModel.View);
                }

                if (dataLayer.Visualization.TrellisingFollowsMainLayer) {
                    return dataLayer.Visualization.GetTrellisRows(this);
                }
                // Any other layer is not split by panel, so every row of its view is selected. A
                // missing view gives an empty set.
                return new IndexSet(layerVisualization.PlotDataModel.View == null ? 0 : layerVisualization.PlotDataModel.View.GetRowCount(), true);
            } else {
                // Without a layer visualization, the panel's read-only row set is returned as is,
                // and it may be null if Rows was never set.
                return this.Rows;
            }
        }

        /// <summary>
        /// Limits the coordinate search range.
        /// </summary>
        /// <param name="cursorBuilder">The query builder.</param>
        /// <param name="view">The Data view.</param>
        /// <param name="limitingPanelRectangle">The panel to get limits from.</param>
        internal void LimitCoordinateRanges(DataRowCursorBuilder cursorBuilder, DataView2 view, RectangleF limitingPanelRectangle, MapChartDataLayer dataLayer, VisualViewContext viewContext = null) {
            if (dataLayer != null && viewContext != null) {
                var panelContext = viewContext.Items.GetMapChartLayerViewContext(dataLayer, this);
                if (panelContext == null) {
                    // When no layer context exists for this panel, no limits are added. The
                    // point-in-rectangle test in CullMarkers still applies to every row.
                    return;
                }

                var crsTransformation = panelContext.CrsTransformation;
                var columns = this.GetXAndYColumns(view, panelContext);

                if (columns.Item1 != null && columns.Item2 != null) {
                    //Marker layers CAN render X or Y or both using an internal data column that is not part of the data model, if this needs casting the limiting may produce inconsistencies like the default ???1234 that is shown when SBDF can't cast data values.
                    if (!view.ContainsColumn(columns.Item1.Properties.Name) || !view.ContainsColumn(columns.Item2.Properties.Name)) {
                        // Limiting is skipped when either column is not in the view, because the
                        // cursor can only filter on columns that the view holds.
                        return;
                    }

                    // Hierarchy columns are not range-filtered; no limits are added for them.
                    if (view.ContainsHierarchy(columns.Item1.Properties.Name) || view.ContainsHierarchy(columns.Item2.Properties.Name)) {
                        return;
                    }                    

                    if (crsTransformation.FromProjection != Projection.None) {
                            // Limits are added only when there is no projection or when the
                            // transform is Wgs84 to WebMercator. Every other transformation
                            // returns here without limits.
                            if (crsTransformation.FromProjection != Projection.Wgs84 || crsTransformation.ToProjection != Projection.WebMercator) {
                                //Only the map charts three currently supported projections are culled as the supported transformations are linear. It's possible to hardcode some known projections but its probably more error prone to let a large number of values be rendered and avoid complex projection conversions.
                                return;
                            }
                    }

                    // The rectangle corners are mapped back into data space through the inverted
                    // transform, and the ranges are added there.
                    LimitTransformedXAndYRange(cursorBuilder, limitingPanelRectangle, columns, crsTransformation);
                }
            } else {
                LimitNumericXYRange(cursorBuilder, view, limitingPanelRectangle);
            }
        }

        private static void LimitTransformedXAndYRange(DataRowCursorBuilder rowCursorBuilder, RectangleF screenRectangle, Tuple<IDataColumn, IDataColumn> columns, CrsTransformation crsTransformation) {
            var location = crsTransformation.InvertedTransform(new PointD(screenRectangle.Location.X, screenRectangle.Location.Y));
            // The top-left and bottom-right corners give the X and Y ranges. On screen, Y grows
            // downward, so the two Y values may come out reversed; the range helper orders them.
            var right = crsTransformation.InvertedTransform(new PointD(screenRectangle.Right, screenRectangle.Bottom));
                        
            if (columns.Item1 != null) {
                AddWhereClauseForLinearNumericRange(rowCursorBuilder, columns.Item1, location.X, right.X);
            }

            if (columns.Item2 != null) {
                AddWhereClauseForLinearNumericRange(rowCursorBuilder, columns.Item2, location.Y, right.Y);
            }
        }

        /// <summary>
        /// Gets the X and Y columns for the layer being rendered.
        /// </summary>
        /// <param name="view">The hosting a filtered row selection.</param>
        /// <param name="panelContext">The hosting X and Y mappings.</param>
        /// <returns>A tuple containing references to the X and Y columns.</returns>
        internal Tuple<IDataColumn, IDataColumn> GetXAndYColumns(DataView2 view, MapChartLayerViewContext panelContext) {
            IDataColumn xColumn = null, yColumn = null;

            if (panelContext != null && panelContext.UseGeocoding) {
                // Geocoded layers read positions from the generated longitude and latitude
                // columns. Either one may be missing, and it then stays null.
                view.TryGetColumn("__Longitude__", out xColumn);
                view.TryGetColumn("__Latitude__", out yColumn);
            } else {
                // Only continuous mappers expose a data column. A categorical axis leaves that
                // side null, and the caller then adds no limits.
                var xMapper = xRowMapper as ContinuousRowMapper;
                var yMapper = yRowMapper as ContinuousRowMapper;
                
                if (xMapper != null) { xColumn = xMapper.DataColumn; }
                if (yMapper != null) { yColumn = yMapper.DataColumn; }
            }

            return new Tuple<IDataColumn, IDataColumn>(xColumn, yColumn);
        }

        /// <summary>
        /// Limit the search area off the cursor to the selected panel.
        /// </summary>
        /// <param name="rowCursorBuilder">The query builder.</param>
        /// <param name="view">The data view.</param>
        [DoNotUseOutsideAssembly]
        internal void LimitNumericXYRange(DataRowCursorBuilder rowCursorBuilder, DataView2 view, RectangleF rectangle) {
            IDataColumn column;

            var xMapper = xRowMapper as ContinuousRowMapper;
            var yMapper = yRowMapper as ContinuousRowMapper;

            // No limits are added on a map layer, on a degenerate range, or when the mapper has a
            // transformer, because device-to-data mapping is treated as linear only without one.
            if (this.MapLayer == null && xDeviceMapper != null && !xDeviceMapper.IsDegenerateNumericRange) {
                if (xMapper != null && xMapper.Transformer == null && view.TryGetColumn(xMapper.DataColumn.Properties.Name, out column) && column.Properties.DataType.IsNumeric) {
                    // The X range spans the rectangle's width. For example, X 10 and width 50 give
                    // device range 10 to 60, which is mapped back to data values.
                    AddWhereClauseForLinearNumericRange(rowCursorBuilder, column, this.XDeviceMapper, rectangle.X, rectangle.Width);
                }
            }

            if (this.MapLayer == null && yDeviceMapper != null && !yDeviceMapper.IsDegenerateNumericRange) {
                if (yMapper != null && yMapper.Transformer == null && view.TryGetColumn(yMapper.DataColumn.Properties.Name, out column) && column.Properties.DataType.IsNumeric) {
                    // Y uses the rectangle's Y and height the same way. The helper orders the two
                    // ends, so an inverted Y axis still gives a valid range.
                    AddWhereClauseForLinearNumericRange(rowCursorBuilder, column, this.YDeviceMapper, rectangle.Y, rectangle.Height);
                }
            }
        }

        internal string GetPanelWhereClause(DataView2 view, out ColumnOrigin origin) {
            // A panel that is not trellised matches every row, so the constant True is returned
            // with a constant Boolean origin.
            if (!this.IsTrellising) {
                origin = ColumnOrigin.ValidConstant(DataType.Boolean, true);
                return "True";
            }

            StringBuilder sb = new StringBuilder();
            // Each call appends one "(view.column = value)" term, joined with AND. The qualified
            // name is escaped so that view names with special characters still parse.
            Action<string, int> predicateBuilder = (columnName, value) => {
                if (sb.Length > 0) {
                    sb.Append(" AND ");
                }

                sb.Append("(");

                var columnNameWithView = ExpressionUtilities.EscapeQualifiedName(new QualifiedName(columnName, view.Name));

                sb.Append(columnNameWithView);
                sb.Append(" = ");
                sb.Append(value);
                sb.Append(")");
            };

            ImmutableListBuilder<ColumnOrigin> sourceColumns = new ImmutableListBuilder<ColumnOrigin>();
            IDataColumn column;
            // A single panel index column identifies the panel on its own. Its term is returned at
            // once, and any column, row or page index columns are ignored.
            if (view.TryGetColumn("Panels_Index", out column)) {
                predicateBuilder("Panels_Index", this.TrellisLeafNodes[0]);
                // Index columns are assumed to be cached columns. Any other column type makes this
                // cast throw InvalidCastException.
                origin = ColumnOrigin.Indirect(OriginCalculationType.Plot2DPanelWhere, ((CachedDataColumn)column).ImplementationColumn.ColumnOrigin);
                return sb.ToString();
            }

            if (view.TryGetColumn("Columns_Index", out column)) {
                // Leaf node slots are fixed: 0 is the column, or the panel when a panel index
                // column is used; 1 is the row; and 2 is the page.
                predicateBuilder("Columns_Index", this.TrellisLeafNodes[0]);
                sourceColumns.Add(((CachedDataColumn)column).ImplementationColumn.ColumnOrigin);
            }

            if (view.TryGetColumn("Rows_Index", out column)) {
                predicateBuilder("Rows_Index", this.TrellisLeafNodes[1]);
                sourceColumns.Add(((CachedDataColumn)column).ImplementationColumn.ColumnOrigin);
            }

            if (view.TryGetColumn("Pages_Index", out column)) {
                predicateBuilder("Pages_Index", this.TrellisLeafNodes[2]);
                sourceColumns.Add(((CachedDataColumn)column).ImplementationColumn.ColumnOrigin);
            }

            string result = sb.ToString();
            // When trellising is set but the view has no index columns, no terms were built, so
            // the expression falls back to True.
            if (string.IsNullOrEmpty(result)) {
                origin = ColumnOrigin.ValidConstant(DataType.Boolean, true);
                return "True";
            }

            // The origin combines the origins of every index column used, so the expression is
            // tied to all of its source columns.
            origin = ColumnOrigin.Indirect(OriginCalculationType.Plot2DPanelWhere, ColumnOrigin.Combine(sourceColumns.Build()));
            return result;
        }

        /// <summary>
        /// Init this panel, to be called after mapping is assigned to it.
        /// </summary>
        internal void Init() {
            if (this.mapLayer != null) {
                this.mapLayer.Init(this.viewContext);
            }
        }

        /// <summary>
        /// Sets the X axis mapping used by this panel.
        /// </summary>
        /// <param name="xRowMapper">The X row mapper.</param>
        /// <param name="xDeviceMapper">The X device mapper.</param>
        internal void SetXMapping(INumericRowMapper xRowMapper, DeviceMapper xDeviceMapper) {
            this.xRowMapper = xRowMapper;
            this.xDeviceMapper = xDeviceMapper;
        }

        /// <summary>
        /// Sets the Y axis mapping used by this panel.
        /// </summary>
        /// <param name="yRowMapper">The Y row mapper.</param>
        /// <param name="yDeviceMapper">The Y device mapper.</param>
        internal void SetYMapping(INumericRowMapper yRowMapper, DeviceMapper yDeviceMapper) {
            this.yRowMapper = yRowMapper;
            this.yDeviceMapper = yDeviceMapper;
        }

        /// <summary>
        /// Sets the Y axis mappings used by this panel.
        /// </summary>
        /// <param name="yRowMappers">The Y row mapper.</param>
        /// <param name="yDeviceMappers">The Y device mapper.</param>
        internal void SetYMappings(FeatureMap featureMap, ContinuousRowMapper[] yRowMappers, DeviceMapper[] yDeviceMappers) {
            // Each Y feature needs exactly one row mapper and one device mapper at the same
            // position. Length mismatches throw before any field changes, so a failed call leaves
            // the previous mappings in place.
            if (yRowMappers.Length != featureMap.FeatureCount) {
                throw ExceptionHelper.Argument("Arrays and features must be equal in length.");
            }
            if (yDeviceMappers.Length != featureMap.FeatureCount) {
                throw ExceptionHelper.Argument("Arrays and features must be equal in length.");
            }
           
            this.yFeatureMap = featureMap;
            this.yRowMappers = yRowMappers;
            this.yDeviceMappers = yDeviceMappers;
        }
        
        /// <summary>
        /// This overload replaces the single Y mapping and feature map. It does not clear the
        /// per-feature arrays set by the other overload.
        /// </summary>
        internal void SetYMappings(FeatureMap featureMap, INumericRowMapper yRowMapper, DeviceMapper yDeviceMapper) {           
            this.yFeatureMap = featureMap;
            this.yRowMapper = yRowMapper;
            this.yDeviceMapper = yDeviceMapper;
        }

        private static void AddWhereClauseForLinearNumericRange(DataRowCursorBuilder rowCursorBuilder, IDataColumn column, double value1, double value2) {
            // Columns without an implementation column cannot be filtered by the cursor, so no
            // range is added.
            if (DataColumn.GetImplementationColumn(column) == null) {
                return;
            }

            double value1d = value1;
            double value2d = value2;

            // The bounds are ordered so inverted axes and corners in either order still give a
            // valid range.
            if (value1d > value2d) {
                Swap(ref value1d, ref value2d);
            }

            // Integer bounds are widened to whole numbers, for example 2.3 to 7.6 becomes 2 to 8,
            // so no row inside the range is lost. A bound outside the Int32 range is skipped,
            // which leaves that side open rather than overflowing the cast.
            if (Object.ReferenceEquals(column.Properties.DataType, DataType.Integer)) {
                double floored = Math.Floor(value1d);
                if (floored > Int32.MinValue && floored < Int32.MaxValue) {
                    rowCursorBuilder.WhereColumnGreaterOrEqual<int>(column, (int)Math.Floor(value1d));
                }

                double ceiled = Math.Ceiling(value2d);
                if (ceiled > Int32.MinValue && ceiled < Int32.MaxValue) {
                    rowCursorBuilder.WhereColumnLessOrEqual<int>(column, (int)Math.Ceiling(value2d));
                }
            }
            else if (Object.ReferenceEquals(column.Properties.DataType, DataType.Real)) {
                // Infinite ends are left open rather than compared. Types other than Integer and
                // Real get no limit.
                if (!Double.IsNegativeInfinity(value1d)) {
                    rowCursorBuilder.WhereColumnGreaterOrEqual<double>(column, value1d);
                }
                if (!Double.IsPositiveInfinity(value2d)) {
                    rowCursorBuilder.WhereColumnLessOrEqual<double>(column, value2d);
                }
            }
        }

        private static void AddWhereClauseForLinearNumericRange(DataRowCursorBuilder rowCursorBuilder, IDataColumn column, DeviceMapper deviceMapper, float coordinateStart, float coordinateWidth) {
            double value1d = deviceMapper.MapFromDevice(coordinateStart);
            // The far edge is start plus width, both in device units. Each edge is mapped back
            // separately, which is correct only for a linear mapping.
            double value2d = deviceMapper.MapFromDevice(coordinateStart + coordinateWidth);
            
            AddWhereClauseForLinearNumericRange(rowCursorBuilder, column, value1d, value2d);
        }
        
        private static void Swap<T>(ref T a, ref T b) {
            T temp = a;
            a = b;
            b = temp;
        }

        /// <summary>
        /// Moves the panel drawarea to the new point.
        /// </summary>
        /// <param name="newPoint">The new point.</param>
        internal void MoveDrawArea(PointF newPoint) {
            var outerBounds = new RectangleF(newPoint, this.OuterBounds.Size);
            // The inner bounds keep their offset from the outer corner. For example, outer at
            // (0,0) and inner at (5,8), moved to (100,50), put the inner corner at (105,58).
            var innerBounds = new RectangleF(newPoint.X + this.InnerBounds.X - this.OuterBounds.X, newPoint.Y + this.InnerBounds.Y - this.OuterBounds.Y, this.InnerBounds.Width, this.InnerBounds.Height);

            // A new draw area replaces the old one, and the cached label placement bitmap keeps
            // its earlier bounds.
            this.drawArea = new DrawArea(outerBounds, innerBounds);
        }
    }
}
