/*
 * Lays heat map cells out on the panel's pixel grid, then draws them and answers hovering, marking
 * and keyboard stepping against that grid. The layout is either reused from earlier layout data or
 * built by BuildLayout. BuildLayout sizes two pixel lookup tables from the device ranges, creates
 * one layout column per x slot and one layout row per y slot, and streams the plot view through
 * cursors to fill rows with colors, marks and plot-view row indices. Pick, Mark and PickNext turn
 * a screen coordinate minus the panel offset into a table index. FillHeatMapRows also fills the
 * shared context maps from plot-view row to layout row and column range, which RenderHighlight and
 * GetMarkedLayoutObjects read back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.HeatMapComponents
{
    /// <summary>
    /// The row and column lists and the two pixel tables are one unit: every value in
    /// pixelToHeatMapRowIndex is an index into rows, and every value in pixelToHeatMapColumnIndex
    /// is an index into layoutColumns, with -1 where no slot covers the pixel.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class HeatMapLayout
    {
        /// <summary>
        /// Width in pixels of the bars RenderRow draws on both outer edges of a marked row when the
        /// layout is not tall-skinny; each bar is centred on the edge, so about half of it falls
        /// outside the row.
        /// </summary>
        private const int MarkingIndicationWidth = 6;
        /// <summary>
        /// Upper bound on tooltip detail lines in Pick; reading stops once it is reached, and an
        /// ellipsis plus a "showing n of total" line is added.
        /// </summary>
        private const int MaxHeatMapDetailsRows = 12;
        /// <summary>
        /// Marked cell outlines are drawn only when the smallest cell is strictly larger than this
        /// many pixels in both width and height.
        /// </summary>
        private const int MarkedOutlineMinCellSize = 3;
        private readonly HeatMap heatmap;
        private readonly RenderContext renderContext;
        private readonly HeatMapPlotLayoutContext plotLayoutContext;
        private readonly Plot2dPanel panel;
        /// <summary>
        /// One entry per device pixel across the x range, indexed by x minus the floored low end of
        /// the range; holds a layout column index, or -1 for an uncovered pixel.
        /// </summary>
        private IList<int> pixelToHeatMapColumnIndex;
        /// <summary>
        /// Same as the column table but for y, giving a layout row index per pixel or -1.
        /// </summary>
        private IList<int> pixelToHeatMapRowIndex;
        /// <summary>
        /// Layout rows in y-slot order; each row covers the full plot width and holds the colors of
        /// all its cells.
        /// </summary>
        private IList<HeatMapLayoutData.NonNullWrapper<HeatMapLayoutRow>> rows;
        /// <summary>
        /// Layout columns in x-slot order; each column covers the full plot height and collects the
        /// plot-view rows that land in it.
        /// </summary>
        private IList<HeatMapLayoutData.NonNullWrapper<HeatMapLayoutColumn>> layoutColumns;

        /// <summary>
        /// Builds a fresh layout from the plot data by passing no layout data to the full
        /// constructor.
        /// </summary>
        public HeatMapLayout(HeatMap heatmap, RenderContext renderContext, HeatMapPlotLayoutContext plotLayoutContext, Plot2dPanel panel)
            : this(heatmap, renderContext, plotLayoutContext, panel, null)
        {
        }

        /// <summary>
        /// With layout data, the four tables are taken as given and the cursor pass over the data
        /// is skipped, so the shared context maps are not filled by this instance; without it,
        /// BuildLayout reads the data.
        /// </summary>
        public HeatMapLayout(HeatMap heatmap, RenderContext renderContext, HeatMapPlotLayoutContext plotLayoutContext, Plot2dPanel panel, HeatMapLayoutData layoutData)
        {
            this.heatmap = heatmap;
            this.renderContext = renderContext;
            this.plotLayoutContext = plotLayoutContext;
            this.panel = panel;

            if (layoutData != null)
            {
                this.rows = layoutData.Rows;
                this.layoutColumns = layoutData.Columns;
                this.pixelToHeatMapRowIndex = layoutData.PixelToHeatMapRowIndex;
                this.pixelToHeatMapColumnIndex = layoutData.PixelToHeatMapColumnIndex;
            }
            else
            {
                // Sizes the tables, creates the slots and fills them from the plot view.
                this.BuildLayout();
            }
        }

        internal Plot2dPanel Panel
        {
            get { return this.panel;
            }
        }

        internal HeatMapPlotLayoutContext HeatMapPlotLayoutContext
        {
            get { return this.plotLayoutContext;
            }
        }

        /// <summary>
        /// Packages the tables so that passing the result to the five-argument constructor
        /// recreates this layout without reading the data again.
        /// </summary>
        public HeatMapLayoutData GetLayoutData()
        {
            return new HeatMapLayoutData(this.rows, this.layoutColumns, this.pixelToHeatMapRowIndex, this.pixelToHeatMapColumnIndex);
        }

        /// <summary>
        /// Fills every cell of every row, then, in a second pass, outlines marked cells. The second
        /// pass runs after all fills so that no neighbouring fill covers an outline.
        /// </summary>
        public void Render()
        {
            using (Timing.BeginBlock("HeatMapLayout.Render"))
            {
                // Cells are filled edge to edge on whole-pixel boundaries; with anti-aliasing off,
                // shared edges are drawn without blended seams.
                this.renderContext.AntiAlias = false;
                // Starts at float.MaxValue so the first row's sizes always win the Math.Min; with
                // no rows it stays at MaxValue.
                var minCellSize = new SizeF(float.MaxValue, float.MaxValue);
                // Render
                foreach (var nonNullRow in this.rows)
                {
                    var row = nonNullRow.Value;
                    this.RenderRow(row);
                    var rowArea = row.GetRectangle();
                    minCellSize.Height = Math.Min(minCellSize.Height, rowArea.Height);
                    // Cell width is the row width split evenly over its cells, for example 300
                    // pixels over 60 columns gives 5. Float division by a zero ColumnCount gives
                    // infinity, which never lowers the minimum.
                    minCellSize.Width = Math.Min(minCellSize.Width, rowArea.Width / (float)row.ColumnCount);
                }

                var containerBox = this.panel.ViewContext.ContainerBox;
                // Outlines need tall-skinny mode, a marked outline effect and cells larger than
                // MarkedOutlineMinCellSize in both directions: a 4 by 4 cell qualifies, a 3 by 10
                // cell does not.
                if (this.plotLayoutContext.TallSkinny && this.heatmap.GetMarkedOutlineColorEffect(containerBox) != null && minCellSize.Height > MarkedOutlineMinCellSize && minCellSize.Width > MarkedOutlineMinCellSize)
                {
                    var effect = this.heatmap.GetMarkedOutlineColorEffect(containerBox);
                    foreach (var row in this.rows)
                    {
                        this.RenderCellOutlines(row.Value, effect);
                    }
                }
            }
        }

        /// <summary>
        /// Draws a box around the cell block where highlighted plot-view rows meet. It is drawn
        /// only when their layout rows form one unbroken run and their layout columns form one
        /// unbroken run.
        /// </summary>
        public void RenderHighlight(Plot2dViewContext viewContext, IndexSet highlightedRows)
        {
            // An empty map means FillHeatMapRows recorded no plot-view rows, so there is nothing
            // to look up.
            if (this.plotLayoutContext.PlotviewrowToHeatMapRowIndex.Count == 0)
            {
                return;
            }
            //if it is highlighted, draw the highlight of a cell over the highlight of the row and of the column
            if (heatmap.MeasureAxis.PlotExpression.AxisExpressions.Count > 1 && this.plotLayoutContext.TallSkinny && ((CategoryMapper)this.Panel.XRowMapper).IsSorted)
            {
                return;
            }

            using (Timing.BeginBlock("HeatMapLayout.RenderHighlight"))
            {
                // Row flags are sized to the layout row count; column flags are sized to the x
                // numeric range width, the number of x slots.
                var highlightedHeatMapLayoutRows = new IndexSet(this.rows.Count);
                var highlightedHeatMapLayoutColumns = new IndexSet((int)this.Panel.XDeviceMapper.NumericRange.Width);
                foreach (var highlightedRow in highlightedRows)
                {
                    // Negative map values mean the plot-view row has no layout row and are
                    // skipped.
                    var rowIndex = this.plotLayoutContext.PlotviewrowToHeatMapRowIndex[highlightedRow];
                    if (rowIndex >= 0)
                    {
                        highlightedHeatMapLayoutRows[rowIndex] = true;
                    }

                    // One plot-view row can cover several layout columns, one per measure. Every
                    // column from first to last is flagged; for example, first 4 and last 6 flags
                    // 4, 5 and 6.
                    var columnIndex1 = this.plotLayoutContext.PlotviewrowToHeatMapColumnIndexFirst[highlightedRow];
                    var columnIndex2 = this.plotLayoutContext.PlotviewrowToHeatMapColumnIndexLast[highlightedRow];
                    if (columnIndex1 >= 0 && columnIndex2 >= 0)
                    {
                        for (var i = columnIndex1; i <= columnIndex2; i++)
                        {
                            highlightedHeatMapLayoutColumns[i] = true;
                        }
                    }
                }

                int firstHeatMapLayoutHighlightedRow;
                int lastHeatMapLayoutHighlightedRow;
                // Each call returns false, with both outputs -1, if the flagged set is empty or
                // has a gap.
                var oneDimensionalHighlightingRows = GetHighlightedHeatMapLayoutObjects(highlightedHeatMapLayoutRows, out firstHeatMapLayoutHighlightedRow, out lastHeatMapLayoutHighlightedRow);
                int firstHeatMapLayoutHighlightedColumn;
                int lastHeatMapLayoutHighlightedColumn;
                var oneDimensionalHighlightingColumns = GetHighlightedHeatMapLayoutObjects(highlightedHeatMapLayoutColumns, out firstHeatMapLayoutHighlightedColumn, out lastHeatMapLayoutHighlightedColumn);

                // Example: rows 2 to 3 and columns 5 to 7 give a box around a block of six cells.
                // Any gap in either set means nothing is drawn.
                if (oneDimensionalHighlightingRows && oneDimensionalHighlightingColumns)
                {
                    var rectangle1 = this.rows[firstHeatMapLayoutHighlightedRow].Value.GetRectangle();
                    var rectangle2 = this.rows[lastHeatMapLayoutHighlightedRow].Value.GetRectangle();
                    // Spans from the top-left of the first rectangle to the bottom-right of the
                    // last one.
                    var rectRow = new RectangleF(rectangle1.Left, rectangle1.Top, rectangle2.Right - rectangle1.Left, rectangle2.Bottom - rectangle1.Top);

                    var rectangle3 = this.layoutColumns[firstHeatMapLayoutHighlightedColumn].Value.GetRectangle();
                    var rectangle4 = this.layoutColumns[lastHeatMapLayoutHighlightedColumn].Value.GetRectangle();
                    var rectCol = new RectangleF(rectangle3.Left, rectangle3.Top, rectangle4.Right - rectangle3.Left, rectangle4.Bottom - rectangle3.Top);

                    // Row rectangles span the full width and column rectangles the full height, so
                    // their intersection is exactly the highlighted cell block.
                    rectRow.Intersect(rectCol);
                    // Grows the block by 2 pixels on each side, then trims 1 from width and
                    // height; a 10 by 10 block at (20,20) becomes 13 by 13 at (18,18), so the
                    // outline sits just outside the cells.
                    rectRow.Inflate(2, 2);
                    rectRow.Width -= 1;
                    rectRow.Height -= 1;

                    // The clip is another 2 pixels larger so the strokes are not cut off at the
                    // clip edge.
                    var clipRect = rectRow;
                    clipRect.Inflate(2, 2);
                    using (this.renderContext.UseClip(clipRect))
                    {
                        // Draws a double line: an inner stroke one pixel in, in half-transparent
                        // secondary color, and an outer stroke in the box color.
                        var innerRect = rectRow;
                        innerRect.Inflate(-1, -1);
                        var box = viewContext.ContainerBox;
                        var tran = box.SecondaryColor.MultiplyTransparency(0.5);
                        this.renderContext.DrawRectangle(tran, innerRect);
                        this.renderContext.DrawRectangle(box.Color, rectRow);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the hovered pixel to one cell and builds a tooltip marker from the plot-view
        /// rows in both its layout row and its layout column.
        /// </summary>
        public void Pick(Plot2dViewContext viewContext, Plot2dPickInfo pickInfo)
        {
            using (Timing.BeginBlock("HeatMapLayout.Pick"))
            {
                int rowIndex;
                int columnIndex;
                using (Timing.BeginBlock("HeatMapLayout.PickRowAndColumn"))
                {
                    // Each lookup returns -1 for a pixel outside its table or not covered by any
                    // slot; either miss ends the pick with no result.
                    rowIndex = this.PickRow(pickInfo);
                    columnIndex = this.PickColumn(pickInfo);
                }

                if (rowIndex < 0 || columnIndex < 0)
                {
                    return;
                }

                var row = this.rows[rowIndex].Value;
                var column = this.layoutColumns[columnIndex].Value;
                // The cell's data is the set of plot-view rows found in both its layout row and
                // its layout column.
                var intersection = IndexSet.And(row.PlotViewRows, column.PlotViewRows);
                var rect = row.GetRectangle();
                rect.Intersect(column.GetRectangle());
                // If the row or column is not interactive, the marker gets an empty active set of
                // the same capacity, but the tooltip is still built from the full intersection.
                var activeObjects = !(row.Interactive && column.Interactive) ? new IndexSet(intersection.Capacity) : intersection;
                var id = this.heatmap.PlotDataModel.GetTupleId(rowIndex);
                var marker = new Marker(
                    this.heatmap.PlotDataModel.View,
                    activeObjects,
                    rect,
                    id);
                var builder = new DataRowCursorBuilder(this.heatmap.PlotDataModel.View);
                // Restricts every cursor created on this builder to the cell's rows, including the
                // detail and measure cursors below.
                builder.Where(intersection);
                DetailsRetriever measureCellRetriever = null;
                var columnMeasureIndex = column.ColumnMeasureIndex;
                // A measure line is added only when the column carries a measure index, the
                // measure axis type-checks and the cell has data.
                if (columnMeasureIndex >= 0 && heatmap.MeasureAxis.PlotExpressionTypeChecked.IsValid && !intersection.IsEmpty)
                {
                    // Add measure value detail
                    var columnDisplayName = heatmap.MeasureAxis.PlotExpression.AxisExpressions[columnMeasureIndex].GetDisplayName(null, false, false, null);
                    var measureColumnName = PlotDataModelNames.GetMeasureColumnNameByIndex(columnMeasureIndex);
                    IDataColumn measureColumn;
                    // With the measure column present, each call formats the current row's value;
                    // without it, only the measure's display name is shown.
                    if (this.heatmap.PlotDataModel.View.TryGetColumn(measureColumnName, out measureColumn))
                    {
                        var valueCursor = builder.CreateFormatted(measureColumn);
                        // The lambda reads valueCursor.CurrentValue when it is invoked, not when
                        // it is created, so it must be called while the row cursor sits on a row.
                        measureCellRetriever = new DetailsRetriever(() => new TextPlotDetail(columnDisplayName, valueCursor.CurrentValue));
                    }
                    else
                    {
                        measureCellRetriever = new DetailsRetriever(() => new TextPlotDetail(columnDisplayName));
                    }
                }

                // The generators are built on the same builder, so their values follow the cursor
                // built below.
                var detailGenerators = new List<DetailsRetriever>(this.heatmap.GetDetails().GetDetailGenerators(builder));
                var detailsCursor = new DetailsCursor(detailGenerators);
                detailsCursor.ViewContext = viewContext;
                var measureCellDetailsList = new List<IPlotDetail>();
                var rowCount = 0;
                if (builder.IsValid)
                {
                    using (var cursor = builder.Build())
                    {
                        // Holds the last text seen per generator slot. A detail is added only when
                        // its text differs from the previous row's, so three rows sharing a
                        // category add that category once.
                        var prevDetailLines = new string[detailGenerators.Count];
                        // Stops at the end of the data or once MaxHeatMapDetailsRows details are
                        // collected; rowCount tracks how many rows were read.
                        while (cursor.MoveNext() && marker.Details.Count < MaxHeatMapDetailsRows)
                        {
                            rowCount++;
                            var details = new List<IPlotDetail>(detailsCursor.GetCurrentPlotDetails());
                            for (var i = 0; i < details.Count; i++)
                            {
                                var plotDetail = details[i];
                                var currDetailLine = plotDetail.FormatForDisplay();
                                if (prevDetailLines[i] != currDetailLine)
                                {
                                    prevDetailLines[i] = currDetailLine;
                                    marker.Details.Add(plotDetail);
                                }
                            }

                            // The measure value is taken now, while the cursor is on this row, and
                            // appended after all other details.
                            if (measureCellRetriever != null)
                            {
                                // Collect the cell measure for later. Always add it last in tooltip.
                                measureCellDetailsList.Add(measureCellRetriever.NullaryRetriever());
                            }
                        }
                    }
                }

                // When not every row was read (for example, 5 of 40 because the cap was hit, or 0
                // because the builder was invalid), the collected measure values are dropped and a
                // count line is shown instead.
                if (rowCount < intersection.Count)
                {
                    marker.Details.Add(new TextPlotDetail("..."));
                    marker.Details.Add(new TextPlotDetail(Localization.Format(Resources.HeatMapTooltipShowingNofTotalRows, rowCount, intersection.Count)));
                }
                else
                {
                    //Add cell measures last.
                    foreach (var plotDetail in measureCellDetailsList)
                    {
                        // Measure values are added until the cap is reached; at that point a
                        // single ellipsis ends the list.
                        if (marker.Details.Count >= MaxHeatMapDetailsRows)
                        {
                            marker.Details.Add(new TextPlotDetail("..."));
                            break;
                        }

                        marker.Details.Add(plotDetail);
                    }
                }

                // The finished marker is handed back through the pick info.
                pickInfo.SetResult(marker);
            }
        }

        /// <summary>
        /// Converts the marking gesture's box into a range of layout rows and columns, then marks
        /// either through selections or by plot-view index sets.
        /// </summary>
        public void Mark(Plot2dMarkInfo markInfo)
        {
            // With no pixel rows the lookups below have no data, so nothing is marked.
            if (this.pixelToHeatMapRowIndex.Count == 0)
            {
                return;
            }

            // Uses the same floored low end of each device range as BuildLayout, so subtracting it
            // turns a screen coordinate into a table index: with the range 40 to 440, x = 45 gives
            // index 5.
            var plotDmOffsetY = (int)Math.Floor(Math.Min(this.Panel.YDeviceMapper.DeviceRange.Low, this.Panel.YDeviceMapper.DeviceRange.High));
            var plotDmOffsetx = (int)Math.Floor(Math.Min(this.Panel.XDeviceMapper.DeviceRange.Low, this.Panel.XDeviceMapper.DeviceRange.High));
            // Normalises the box so left is at most right and top is at most bottom, even when it
            // was dragged backwards.
            var left = (int)Math.Min(markInfo.BoundingBox.Left, markInfo.BoundingBox.Right);
            var right = (int)Math.Max(markInfo.BoundingBox.Left, markInfo.BoundingBox.Right);
            var top = (int)Math.Min(markInfo.BoundingBox.Top, markInfo.BoundingBox.Bottom);
            var bottom = (int)Math.Max(markInfo.BoundingBox.Top, markInfo.BoundingBox.Bottom);

            var relativeLeft = left - plotDmOffsetx;
            var relativeRight = right - plotDmOffsetx;
            var relativeTop = top - plotDmOffsetY;
            var relativeBottom = bottom - plotDmOffsetY;

            // A box edge outside the table maps to -1.
            var column1 = relativeLeft < 0 || relativeLeft >= this.pixelToHeatMapColumnIndex.Count ? -1 : this.pixelToHeatMapColumnIndex[relativeLeft];
            var column2 = relativeRight < 0 || relativeRight >= this.pixelToHeatMapColumnIndex.Count ? -1 : this.pixelToHeatMapColumnIndex[relativeRight];
            // Clamps to the plot: a box starting left of the plot but ending inside starts at the
            // first column; one starting inside but running past the right end ends at the last
            // column. For example, with 400 pixels, relativeLeft -10 and relativeRight 50 marks
            // from the column at pixel 0.
            if (relativeLeft < 0 && column2 >= 0)
            {
                // Set the first column when the left part of marking outside we mark from start
                column1 = this.pixelToHeatMapColumnIndex[0];
            }
            else if (column1 >= 0 && relativeRight >= this.pixelToHeatMapColumnIndex.Count)
            {
                // Set the last column when the right part of marking outside we mark to end
                column2 = this.pixelToHeatMapColumnIndex[this.pixelToHeatMapColumnIndex.Count - 1];
            }
            else if (relativeLeft < 0 && relativeRight >= this.pixelToHeatMapColumnIndex.Count)
            {
                column1 = this.pixelToHeatMapColumnIndex[0];
                column2 = this.pixelToHeatMapColumnIndex[this.pixelToHeatMapColumnIndex.Count - 1];
            }

            // Rows are clamped the same way as columns, with top and bottom in place of left and
            // right.
            var row1 = relativeTop < 0 || relativeTop >= this.pixelToHeatMapRowIndex.Count ? -1 : this.pixelToHeatMapRowIndex[relativeTop];
            var row2 = relativeBottom < 0 || relativeBottom >= this.pixelToHeatMapRowIndex.Count ? -1 : this.pixelToHeatMapRowIndex[relativeBottom];
            if (relativeTop < 0 && row2 >= 0)
            {
                // Set the first row when the top part of marking outside we mark from start
                row1 = this.pixelToHeatMapRowIndex[0];
            }
            else if (row1 >= 0 && relativeBottom >= this.pixelToHeatMapRowIndex.Count)
            {
                // Set the last row when the bottom part of marking outside we mark to end
                row2 = this.pixelToHeatMapRowIndex[this.pixelToHeatMapRowIndex.Count - 1];
            }
            else if (relativeTop < 0 && relativeBottom >= this.pixelToHeatMapRowIndex.Count)
            {
                row1 = this.pixelToHeatMapRowIndex[0];
                row2 = this.pixelToHeatMapRowIndex[this.pixelToHeatMapRowIndex.Count - 1];
            }

            // The box lies wholly outside the plot on an axis, or an edge lands on an uncovered
            // pixel, so nothing is marked.
            if (row1 < 0 || row2 < 0 || column1 < 0 || column2 < 0)
            {
                return;
            }

            // Rectangle marking collects rows from every interactive column touching the box and
            // from every interactive row touching the box. Only plot-view rows in both sets are
            // kept.
            if (markInfo.IsRectangleMarking)
            {
                var columnMarkedRows = new IndexSet(markInfo.ImmutableMarkedRows.Capacity);
                for (var i = column1; i <= column2; i++)
                {
                    var column = this.layoutColumns[i].Value;
                    RectangleF rect = column.GetRectangle();
                    if (rect.IntersectsWith(markInfo.BoundingBox) && column.Interactive)
                    {
                        columnMarkedRows.Or(column.PlotViewRows);
                    }
                }

                var rowMarkedRows = new IndexSet(markInfo.ImmutableMarkedRows.Capacity);
                for (var i = row1; i <= row2; i++)
                {
                    var row = this.rows[i].Value;
                    RectangleF rect = row.GetRectangle();
                    if (rect.IntersectsWith(markInfo.BoundingBox) && row.Interactive)
                    {
                        rowMarkedRows.Or(row.PlotViewRows);
                    }
                }

                // A plot-view row survives only if its layout row and one of its layout columns
                // both meet the box.
                var markedRows = rowMarkedRows.And(columnMarkedRows);
                if (markedRows.IsEmpty)
                {
                    return;
                }

                var config = this.heatmap.DataConfiguration;
                // Marks through category selections when there is a base table selection or marked
                // items are excluded, no rule filters, and index-set marking is not forced.
                // Otherwise the rows are unioned into the marking directly.
                if ((markInfo.HasBaseTableSelection || !markInfo.IncludesMarkedItems) && 
                    !config.RuleDefinitionConfiguration.RuleDefinitions.Any(d => d.IsFilterRule) && 
                    !config.ForceIndexSetMarking)
                {
                    var isEmptySelected = false;
                    var dataView = this.heatmap.PlotDataModel.View;
                    foreach (var plotDataSelectionConfiguration in config.SelectionConfigurations)
                    {
                        // Non-interactive selection configurations add no selection.
                        if (!plotDataSelectionConfiguration.Interactive)
                        {
                            continue;
                        }

                        // Works out which of the marked rows this configuration selects.
                        var selectionRows = plotDataSelectionConfiguration.GetSelectionRows(dataView, markedRows);
                        Selection selection;
                        if (!selectionRows.IsEmpty)
                        {
                            // The method CreateWhereClauseConjunctionOfCategoricalAxes may return an invalid Selection if any of the axis filtering predicates is invalid, e.g. a hierarchical value selector on a column that has been renamed. In that case,
                            // we provide information about the failing predicates through the selection using markInfo.AddToBaseTableSelection(<Selection>) to be able to inform the user about exactly what goes wrong in the tool tip when marking
                            selection = dataView.CreateWhereClauseConjunctionOfCategoricalAxes(selectionRows, config, this.heatmap.Data.GetFilteredRows(), out isEmptySelected);
                            if (!selection.IsValid)
                            {
                                // An invalid selection is reported as null along with the marked
                                // rows, and marking stops without handling the remaining
                                // configurations.
                                markInfo.AddToBaseTableSelection(null, isEmptySelected, markedRows);
                                return;
                            }
                        }
                        else 
                        {
                            // An empty row set still produces an empty selection, which goes
                            // through AddFiltering like any other.
                            selection = Selection.CreateEmpty();
                        }
                        //else, adding filtering regardless of mixing categories and measures on x/z-axes
                        //Note that we must use "==>" & not "-->". For the selection filters we must set the filter on the x/z-axes that are currently 
                        //shown on the viz, which may be a subset of the total number of hierarchies defined on the axes.
                        string unsupportedExpression;
                        // Adds this configuration's axis filtering to the selection before it
                        // joins the base table selection.
                        selection = this.heatmap.AddFiltering(selection, plotDataSelectionConfiguration, out unsupportedExpression);
                        markInfo.AddToBaseTableSelection(selection, isEmptySelected, markedRows);
                    }
                }
                else
                {
                    // Marks the collected plot-view rows directly as an index set.
                    markInfo.Union(markedRows);
                }
            }
            else
            {
                // Other marking shapes test each non-empty, interactive cell inside the column and
                // row range against the marking polygon in markInfo.Bounds.
                for (var i = column1; i <= column2; i++)
                {
                    var column = this.layoutColumns[i].Value;
                    if (!column.Interactive)
                    {
                        continue;
                    }

                    for (var j = row1; j <= row2; j++)
                    {
                        var row = this.rows[j].Value;
                        if (!row.IsEmptyCell(i) && row.Interactive)
                        {
                            var rect = column.GetRectangle();
                            rect.Intersect(row.GetRectangle());
                            // The cell rectangle is the overlap of its column and row rectangles;
                            // a cell is marked if that rectangle meets the polygon.
                            if (PolygonCalculations.Intersects(rect, markInfo.Bounds))
                            {
                                var markedRows = IndexSet.And(column.PlotViewRows, row.PlotViewRows);
                                markInfo.Union(markedRows);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the marking one cell step in the given direction and returns the new plot-view
        /// rows, wrapping around at the edges and skipping non-interactive and empty targets.
        /// Returns null when there is nothing to move.
        /// </summary>
        public IndexSet PickNext(PickDirection pickDirection)
        {
            IndexSet markedLayoutRows;
            IndexSet markedLayoutColumns;
            this.GetMarkedLayoutObjects(out markedLayoutRows, out markedLayoutColumns);
            // Nothing marked, or no direction, gives null.
            if (markedLayoutColumns == null || markedLayoutRows == null || markedLayoutColumns.IsEmpty || markedLayoutRows.IsEmpty || pickDirection == PickDirection.None)
            {
                return null;
            }

            IndexSet newRows = null;
            IndexSet newColumns = null;
            IndexSet newRowColInterSection = null;
            var i = 0;
            // Caps how many candidates are tried, so the search cannot wrap around forever.
            var iMax = pickDirection == PickDirection.Down || pickDirection == PickDirection.None ? markedLayoutRows.Capacity : markedLayoutColumns.Capacity;
            while (i < iMax)
            {
                switch (pickDirection)
                {
                    case PickDirection.Up:
                        // Tries the row i+1 places above the first marked row, wrapping to the
                        // bottom: with 10 rows, first marked row 0 and i = 0, up is -1 and nextUp
                        // is 9.
                        int up = markedLayoutRows.First - i - 1;
                        int nextUp = up < 0 ? rows.Count + up : up;
                        if (nextUp >= 0)
                        {
                            // Non-interactive targets are passed over by moving one step further.
                            if (!rows[nextUp].Value.Interactive)
                            {
                                i++;
                                continue;
                            }

                            // New plot-view rows are the target row's rows intersected (below)
                            // with the union of the marked columns' rows, so the column span is
                            // kept.
                            newRows = rows[nextUp].Value.PlotViewRows;
                            newColumns = new IndexSet(newRows.Capacity);
                            foreach (var index in markedLayoutColumns)
                            {
                                var rowsOfColumn = layoutColumns[index].Value.PlotViewRows;
                                newColumns.Or(rowsOfColumn);
                            }
                        }
                        break;

                    case PickDirection.Right:
                        // Tries the column i+1 places right of the last marked column, wrapping to
                        // the start: with 8 columns, last marked 7 and i = 0, right is 8 and
                        // nextColumnRight is 0.
                        var right = markedLayoutColumns.Last + i + 1;
                        var nextColumnRight = right > layoutColumns.Count - 1 ? right - layoutColumns.Count : right;
                        if (nextColumnRight < this.layoutColumns.Count)
                        {
                            if (!this.layoutColumns[nextColumnRight].Value.Interactive)
                            {
                                i++;
                                continue;
                            }

                            // New plot-view rows are the target column's rows intersected with the
                            // union of the currently marked rows, so the row span is kept.
                            newColumns = layoutColumns[nextColumnRight].Value.PlotViewRows;
                            newRows = new IndexSet(newColumns.Capacity);
                            foreach (var index in markedLayoutRows)
                            {
                                newRows.Or(rows[index].Value.PlotViewRows);
                            }
                        }
                        break;

                    case PickDirection.Down:
                        // Tries the row i+1 places below the last marked row, wrapping back to the
                        // top.
                        var down = markedLayoutRows.Last + i + 1;
                        var nextDown = down >= rows.Count ? down - rows.Count : down;
                        if (nextDown < this.rows.Count)
                        {
                            if (!rows[nextDown].Value.Interactive)
                            {
                                i++;
                                continue;
                            }

                            newRows = rows[nextDown].Value.PlotViewRows;
                            newColumns = new IndexSet(newRows.Capacity);
                            foreach (var index in markedLayoutColumns)
                            {
                                newColumns.Or(layoutColumns[index].Value.PlotViewRows);
                            }
                        }
                        break;

                    case PickDirection.Left:
                        // Tries the column i+1 places left of the first marked column, wrapping to
                        // the last column.
                        var left = markedLayoutColumns.First - i - 1;
                        var nextColumnLeft = left < 0 ? layoutColumns.Count + left : left;
                        if (nextColumnLeft >= 0)
                        {
                            if (!layoutColumns[nextColumnLeft].Value.Interactive)
                            {
                                i++;
                                continue;
                            }

                            newColumns = layoutColumns[nextColumnLeft].Value.PlotViewRows;
                            newRows = new IndexSet(newColumns.Capacity);
                            foreach (var index in markedLayoutRows)
                            {
                                newRows.Or(rows[index].Value.PlotViewRows);
                            }
                        }
                        break;
                }

                // No candidate was ever set, so there is no move.
                if (newRows == null)
                {
                    return null;
                }

                // A target whose intersection is empty has no data in the kept span; the loop then
                // tries the next one further out.
                newRowColInterSection = IndexSet.And(newRows, newColumns);
                if (!newRowColInterSection.IsEmpty)
                {
                    break;
                }
                i++;
            }

            // Returns the first non-empty intersection found, or the last (empty) one if every
            // candidate was empty.
            return newRowColInterSection;
        }

        /// <summary>
        /// Allocates a list with the given capacity for the layout tables.
        /// </summary>
        private static IList<T> CreateList<T>(int capacity) where T : struct
        {
            return new Elteno.Dxp.Data.Collections.CacheableChunkedList<T>(capacity);
        }

        /// <summary>
        /// Returns true only if the set is non-empty and every index from First to Last is set, and
        /// then outputs those bounds: {3,4,5} gives true with 3 and 5, while {3,5} gives false and
        /// -1 for both.
        /// </summary>
        private static bool GetHighlightedHeatMapLayoutObjects(
        IndexSet highlightedHeatMapLayoutObjects,
        out int firstHeatMapLayoutHighlightedObject,
        out int lastHeatMapLayoutHighlightedObject)
        {
            // Both outputs are -1 on every false return.
            firstHeatMapLayoutHighlightedObject = -1;
            lastHeatMapLayoutHighlightedObject = -1;
            if (highlightedHeatMapLayoutObjects.IsEmpty)
            {
                return false;
            }
            for (int i = highlightedHeatMapLayoutObjects.First; i <= highlightedHeatMapLayoutObjects.Last; i++)
            {
                if (!highlightedHeatMapLayoutObjects[i])
                {
                    return false;
                }
            }
            firstHeatMapLayoutHighlightedObject = highlightedHeatMapLayoutObjects.First;
            lastHeatMapLayoutHighlightedObject = highlightedHeatMapLayoutObjects.Last;
            return true;
        }


        /// <summary>
        /// Sizes each pixel table to the rounded-up device width (400.4 pixels gives 401 entries)
        /// and fills it with -1 before CreateLayoutFromPlotData writes slot indices.
        /// </summary>
        private void BuildLayout()
        {
            using (Timing.BeginBlock("HeatMapLayout.BuildLayout"))
            {
                var widthX = (int)Math.Ceiling(Math.Abs(this.Panel.XDeviceMapper.DeviceRange.Width));
                this.layoutColumns = CreateList<HeatMapLayoutData.NonNullWrapper<HeatMapLayoutColumn>>(widthX);
                this.pixelToHeatMapColumnIndex = CreateList<int>(widthX);
                for (var i = 0; i < widthX; i++)
                {
                    // -1 marks a pixel no slot claims; every lookup treats a negative value as a
                    // miss.
                    this.pixelToHeatMapColumnIndex.Add(-1);
                }

                var widthY = (int)Math.Ceiling(Math.Abs(this.Panel.YDeviceMapper.DeviceRange.Width));
                this.rows = CreateList<HeatMapLayoutData.NonNullWrapper<HeatMapLayoutRow>>(widthY);
                this.pixelToHeatMapRowIndex = CreateList<int>(widthY);
                for (var i = 0; i < widthY; i++)
                {
                    this.pixelToHeatMapRowIndex.Add(-1);
                }

                this.CreateLayoutFromPlotData();
            }
        }

        /// <summary>
        /// Divides the device ranges into equal slots, creates a layout column per x slot and a
        /// layout row per y slot, records which slot owns each pixel, then fills the rows from the
        /// data.
        /// </summary>
        private void CreateLayoutFromPlotData()
        {
            using (Timing.BeginBlock("HeatMapLayout.CreateLayoutFromPlotData"))
            {
                var dataView = this.heatmap.PlotDataModel.View;
                // The view's row count sets the capacity of each row's and each column's plot-view
                // index set.
                var count = dataView.GetRowCount();
                var cursorBuilder = new DataRowCursorBuilder(dataView);
                IDataRowCompatibleCursor<Framework.Styles.ColorInfo>[] colorCursors;
                IDataRowCompatibleCursor<int> xCursor;
                IDataRowCompatibleCursor<int> yCursor;
                ExpressionCursor<bool> markedCursor;
                // All cursors come from one builder, so they advance together with the row cursor
                // it builds at the end.
                this.CreateCursors(this.panel, dataView, cursorBuilder, out colorCursors, out xCursor, out yCursor, out markedCursor);

                var offsetX = (int)Math.Floor(Math.Min(this.Panel.XDeviceMapper.DeviceRange.Low, this.Panel.XDeviceMapper.DeviceRange.High));
                var offsetY = (int)Math.Floor(Math.Min(this.Panel.YDeviceMapper.DeviceRange.Low, this.Panel.YDeviceMapper.DeviceRange.High));
                // These widths are truncated, not rounded up, so they can be one pixel short of
                // the table length.
                var fullWidthX = (int)Math.Abs(this.Panel.XDeviceMapper.DeviceRange.Width);
                var fullWidthY = (int)Math.Abs(this.Panel.YDeviceMapper.DeviceRange.Width);

                // There are never more slots than pixels: 500 categories over 400 pixels give 400
                // slots.
                var yNumericRangeWidth = (int)this.Panel.YDeviceMapper.NumericRange.Width;
                if (yNumericRangeWidth > fullWidthY)
                {
                    yNumericRangeWidth = fullWidthY;
                }
                var xNumericRangeWidth = (int)this.Panel.XDeviceMapper.NumericRange.Width;
                if (xNumericRangeWidth > fullWidthX)
                {
                    xNumericRangeWidth = fullWidthX;
                }

                // Pixels per slot; for example, 400 pixels over 7 slots gives about 57.14.
                var stepX = xNumericRangeWidth == 0 ? 0 : fullWidthX / (float)xNumericRangeWidth;
                var stepY = fullWidthY / (float)yNumericRangeWidth;

                for (var i = 0; i < xNumericRangeWidth; i++)
                {
                    // Both edges come from the same rounded formula, so neighbouring columns share
                    // an edge with no gap. With step 57.14 and offset 40, slot 2 spans 154 to 211,
                    // a width of 57.
                    var x0 = (int)Math.Round(stepX * i + offsetX);
                    var x1 = (int)Math.Round(stepX * (i + 1) + offsetX);
                    var width = x1 - x0;
                    //round stepX*(i+1) and stepX*i and then calculate the width. Should always be int.
                    var area = new Rectangle(x0, offsetY, width, fullWidthY);
                    this.layoutColumns.Add(new HeatMapLayoutData.NonNullWrapper<HeatMapLayoutColumn>(new HeatMapLayoutColumn(count, area)));
                    // The loop includes x1, so the shared edge pixel is written twice and ends up
                    // owned by the next slot.
                    for (var j = x0; j <= x1; j++)
                    {
                        var layoutIndex = j - offsetX;
                        if (layoutIndex >= 0 && layoutIndex < this.pixelToHeatMapColumnIndex.Count)
                        {
                            this.pixelToHeatMapColumnIndex[layoutIndex] = i;
                        }
                    }
                }

                var containerBox = this.panel.ViewContext.ContainerBox;
                // Each row receives the unmarked and marked effects for its own coloring.
                var unmarkedEffect = this.heatmap.GetUnmarkedColorEffect(containerBox);
                var markedEffect = this.heatmap.MarkedColorEffect;
                var isTallSkinny = this.plotLayoutContext.TallSkinny;
                // Rows are sliced the same way as columns, using stepY and offsetY.
                for (var i = 0; i < yNumericRangeWidth; i++)
                {
                    var y0 = (int)Math.Round(stepY * i + offsetY);
                    var y1 = (int)Math.Round(stepY * (i + 1) + offsetY);
                    var height = y1 - y0;
                    var area = new Rectangle(offsetX, y0, fullWidthX, height);
                    var row = new HeatMapLayoutRow(xNumericRangeWidth, count, area, unmarkedEffect, markedEffect, isTallSkinny);
                    this.rows.Add(new HeatMapLayoutData.NonNullWrapper<HeatMapLayoutRow>(row));
                    for (var j = y0; j <= y1; j++)
                    {
                        var layoutIndex = j - offsetY;
                        if (layoutIndex >= 0 && layoutIndex < this.pixelToHeatMapRowIndex.Count)
                        {
                            this.pixelToHeatMapRowIndex[layoutIndex] = i;
                        }
                    }
                }

                var hasMarkingPerformanceColumn = dataView.TryGetColumn(this.heatmap.XAxis.Name + "LeafNodeIndex", out var _);

                // Reads a leaf node index per data row when the column exists; otherwise a
                // constant 0 makes every row start at the mapper's first leaf.
                ExpressionCursor<int> markingPerformanceCursor;
                if (hasMarkingPerformanceColumn)
                {
                    // If the axis mapper has a marking performance column, create a cursor for reading it
                    markingPerformanceCursor = cursorBuilder.Create<int>(dataView.GetColumn("XLeafNodeIndex"));
                }
                else
                {
                    markingPerformanceCursor = cursorBuilder.CreateValidConstant<int>(0, DataType.Integer);
                }
                // Restricts the row cursor to the rows belonging to this panel.
                cursorBuilder.Where(this.panel.Rows);
                // FillHeatMapRows treats a null interactive cursor as meaning every row is
                // interactive.
                var interactiveCursor = VisualizationData.CreateInteractiveCursor(cursorBuilder, dataView);
                // Gives the plot-view row index of each data row, the key into the context maps
                // and the layout index sets.
                var builderRowId = cursorBuilder.CreateRowIndex();

                // With an invalid builder, no rows are filled and the layout keeps its empty
                // slots.
                if (cursorBuilder.IsValid)
                {
                    using (var rowCursor = cursorBuilder.Build())
                    {
                        this.FillHeatMapRows(rowCursor, xCursor, yCursor, builderRowId, colorCursors, markedCursor, interactiveCursor, markingPerformanceCursor);
                    }
                }
            }
        }

        /// <summary>
        /// For each data row, finds its layout row from y and its layout columns from the leaf
        /// positions of each measure, and records indices, marking, interactivity and cell colors.
        /// It also writes the context maps from plot-view row to layout row and column range.
        /// </summary>
        private void FillHeatMapRows(
            DataRowCursor2 rowCursor,
            IDataRowCompatibleCursor<int> xCursor,
            IDataRowCompatibleCursor<int> yCursor,
            ExpressionCursor<int> rowIdCursor,
            IDataRowCompatibleCursor<Framework.Styles.ColorInfo>[] colorCursors,
            ExpressionCursor<bool> markedCursor,
            ExpressionCursor<bool> interactiveCursor,
            ExpressionCursor<int> xLeafNodeIndexCursor)
        {
            using (Timing.BeginBlock("HeatMapLayout.FillHeatMapRows"))
            {
                var offsetX = (int)Math.Floor(Math.Min(this.Panel.XDeviceMapper.DeviceRange.Low, this.Panel.XDeviceMapper.DeviceRange.High));
                var offsetY = (int)Math.Floor(Math.Min(this.Panel.YDeviceMapper.DeviceRange.Low, this.Panel.YDeviceMapper.DeviceRange.High));

                var xAxisCategoryMapper = this.panel.XRowMapper as CategoryMapper;

                var xMapper = this.panel.XDeviceMapper;
                var yMapper = this.panel.YDeviceMapper;
                var measureCount = this.heatmap.MeasureAxis.PlotExpression.AxisExpressions.Count;
                var isTallSkinny = this.plotLayoutContext.TallSkinny;
                while (rowCursor.MoveNext())
                {
                    // Rows with no valid category index on either axis are skipped.
                    if (!yCursor.IsCurrentValueValid || !xCursor.IsCurrentValueValid)
                    {
                        continue;
                    }

                    // Maps the y category to a device pixel, floors it and removes the offset:
                    // 123.7 with offset 40 gives table index 83.
                    var rawY = (int)Math.Floor(yMapper.MapToRawDevice(yCursor.CurrentValue)) - offsetY;

                    if (rawY < 0 || rawY >= this.pixelToHeatMapRowIndex.Count)
                    {
                        continue;
                    }

                    var rowIndex = this.pixelToHeatMapRowIndex[rawY];
                    if (rowIndex < 0)
                    {
                        continue;
                    }

                    var plotviewRowIndex = rowIdCursor.CurrentValue;
                    // Stored in the shared context so RenderHighlight and GetMarkedLayoutObjects
                    // can find this row's layout row later.
                    this.plotLayoutContext.PlotviewrowToHeatMapRowIndex[plotviewRowIndex] = rowIndex;
                    // Each x leaf node owns measureCount consecutive leaves, one per measure. With
                    // first leaf 0, leaf index 3 and 2 measures, the leaves are 6 and 7. A zero
                    // measure count uses stride 1, and the loop then runs zero times.
                    var leafStart = xAxisCategoryMapper.FirstLeaf + xLeafNodeIndexCursor.CurrentValue * (measureCount == 0 ? 1 : measureCount);

                    // MaxValue stays in place when no measure lands on a column, which the check
                    // after the loop detects.
                    var firstHeatMapLayoutColumnForPlotViewRow = int.MaxValue;
                    var lastHeatMapLayoutColumnForPlotViewRow = 0;

                    var heatMapLayoutRow = this.rows[rowIndex].Value;
                    heatMapLayoutRow.AddIndex(plotviewRowIndex);
                    // Mark interaction
                    heatMapLayoutRow.Interactive |= interactiveCursor == null || interactiveCursor.CurrentValue;
                    // Marks the whole row; in tall-skinny mode, individual cells are also marked
                    // below.
                    if (markedCursor.CurrentValue)
                    {
                        heatMapLayoutRow.SetRowMarked();
                    }

                    for (var measureIndex = 0; measureIndex < measureCount; measureIndex++)
                    {
                        // Maps each measure's leaf to its category and then to a device pixel,
                        // just as y was mapped.
                        var x = xAxisCategoryMapper.MapLeafToCategory(leafStart + measureIndex);
                        var rawX = (int)Math.Floor(xMapper.MapToRawDevice(x)) - offsetX;
                        if (rawX < 0 || rawX >= this.pixelToHeatMapColumnIndex.Count)
                        {
                            continue;
                        }

                        var columnIndex = this.pixelToHeatMapColumnIndex[rawX];
                        var heatmapLayoutColumn = this.layoutColumns[columnIndex].Value;
                        heatmapLayoutColumn.AddIndex(plotviewRowIndex);
                        // Each write overwrites the last, so a column keeps the measure index of
                        // the last data row mapped to it; Pick uses it to name the measure.
                        heatmapLayoutColumn.ColumnMeasureIndex = measureIndex;
                        heatmapLayoutColumn.Interactive = heatmapLayoutColumn.Interactive || interactiveCursor == null || interactiveCursor.CurrentValue;

                        firstHeatMapLayoutColumnForPlotViewRow = Math.Min(firstHeatMapLayoutColumnForPlotViewRow, columnIndex);
                        lastHeatMapLayoutColumnForPlotViewRow = Math.Max(lastHeatMapLayoutColumnForPlotViewRow, columnIndex);

                        var colorCursor = colorCursors[measureIndex];
                        if (isTallSkinny && markedCursor.CurrentValue)
                        {
                            heatMapLayoutRow.SetColumnMarked(columnIndex);
                        }
                        // A measure with no color cursor leaves its cell transparent.
                        var color = colorCursor != null ? colorCursor.CurrentValue : Framework.Styles.ColorInfo.Transparent;
                        heatMapLayoutRow.AddColor(columnIndex, color);
                    }

                    // A data row that reached no column leaves its first and last column entries
                    // unchanged.
                    if (firstHeatMapLayoutColumnForPlotViewRow == int.MaxValue)
                    {
                        continue;
                    }
                    this.plotLayoutContext.PlotviewrowToHeatMapColumnIndexFirst[plotviewRowIndex] = firstHeatMapLayoutColumnForPlotViewRow;
                    this.plotLayoutContext.PlotviewrowToHeatMapColumnIndexLast[plotviewRowIndex] = lastHeatMapLayoutColumnForPlotViewRow;
                }
            }
        }

        /// <summary>
        /// Creates the marking cursor, the x and y category index cursors, and one color cursor
        /// slot per measure on the shared builder.
        /// </summary>
        private void CreateCursors(
          Plot2dPanel panel,
          DataView2 view,
          DataRowCursorBuilder cursorBuilder,
          out IDataRowCompatibleCursor<Framework.Styles.ColorInfo>[] colorCursors,
          out IDataRowCompatibleCursor<int> xCursor,
          out IDataRowCompatibleCursor<int> yCursor,
          out ExpressionCursor<bool> markedCursor)
        {
            using (Timing.BeginBlock("HeatMapLayout.CreateCursors"))
            {
                markedCursor = cursorBuilder.Create<bool>(view.GetColumn(PlotDataModel.MarkingColumnName));
                xCursor = ((ICategoricalRowMapper)panel.XRowMapper).CreateCategoryIndicesCursor(cursorBuilder);
                yCursor = ((ICategoricalRowMapper)panel.YRowMapper).CreateCategoryIndicesCursor(cursorBuilder);
                var measureCount = this.heatmap.MeasureAxis.PlotExpression.AxisExpressions.Count; // Assuming that there is at least one measure 
                // Slots stay null when a measure has no coloring, or when the early return below
                // skips coloring entirely.
                colorCursors = new IDataRowCompatibleCursor<Framework.Styles.ColorInfo>[measureCount];
                var configuration = this.heatmap.DataConfiguration;
                var xAxisConfiguration = configuration.GetAxisConfiguration(this.heatmap.XAxis.Name);
                var yAxisConfiguration = configuration.GetAxisConfiguration(this.heatmap.YAxis.Name);
                PlotDataAxisConfiguration colorCategoryAxisConfiguration;
                int colorCategoryLevelIndex;
                ColoringCollection.GetColorCategoryInfo(this.heatmap.ColorCategory, xAxisConfiguration, yAxisConfiguration, out colorCategoryAxisConfiguration, out colorCategoryLevelIndex);
                // A trellised panel with a negative feature index gets no color cursors, so all
                // its cells are transparent.
                if (panel.IsTrellising && panel.TrellisFeatureIndex < 0)
                    return;
                // When coloring by category, one cursor combines the category level column with
                // the first measure column and fills slot 0 only, so the other measures' slots
                // stay null.
                if (colorCategoryAxisConfiguration != null && !colorCategoryAxisConfiguration.IsEmpty)
                {
                    // Color by categories
                    var measureColumn = this.heatmap.PlotDataModel.View.GetColumn(PlotDataModelNames.GetMeasureColumnNameByIndex(0));
                    var levelColumnName = PlotDataModelNames.GetAxisLevelColumnName(colorCategoryAxisConfiguration.Name, colorCategoryLevelIndex);
                    var levelColumn = this.heatmap.PlotDataModel.View.GetColumn(levelColumnName);
                    var colorCursor = this.heatmap.Colorings.CreateColorCursorForColorByCategories(levelColumn, measureColumn, panel.IsTrellising, panel.TrellisFeatureIndex, cursorBuilder);
                    colorCursors[0] = colorCursor;
                }
                else
                {
                    // No color by categories
                    for (var i = 0; i < measureCount; i++)
                    {
                        // Each measure's coloring is looked up by its display name; with no
                        // coloring found, the null-conditional leaves the slot null.
                        var measureName = this.heatmap.MeasureAxis.PlotExpression.AxisExpressions[i].GetDisplayName(null, false, false, null);
                        var coloring = this.heatmap.Colorings.GetColoringForCategory(new CategoryKey(measureName));
                        var colorCursor = coloring?.CreateTabularColorCursor(measureName, i, panel.IsTrellising, panel.TrellisFeatureIndex, cursorBuilder);

                        colorCursors[i] = colorCursor;
                    }
                }
            }
        }

        /// <summary>
        /// Collects the layout rows and the layout column ranges of the heat map's marked plot-view
        /// rows, the same way RenderHighlight collects highlighted ones.
        /// </summary>
        private void GetMarkedLayoutObjects(out IndexSet markedHeatMapLayoutRows, out IndexSet markedHeatMapLayoutColumns)
        {
            markedHeatMapLayoutRows = new IndexSet(this.rows.Count);
            var count = (int)this.Panel.XDeviceMapper.NumericRange.Width;
            markedHeatMapLayoutColumns = new IndexSet(count);
            foreach (var markedRow in this.heatmap.GetMarkedRows_DoNotUseForNewCode())
            {
                var rowIndex = this.plotLayoutContext.PlotviewrowToHeatMapRowIndex[markedRow];
                if (rowIndex >= 0)
                {
                    markedHeatMapLayoutRows[rowIndex] = true;
                }

                var locolumnIndex = this.plotLayoutContext.PlotviewrowToHeatMapColumnIndexFirst[markedRow];
                var hicolumnIndex = this.plotLayoutContext.PlotviewrowToHeatMapColumnIndexLast[markedRow];
                if (locolumnIndex >= 0 && hicolumnIndex >= 0)
                {
                    for (var i = locolumnIndex; i <= hicolumnIndex; i++)
                    {
                        markedHeatMapLayoutColumns[i] = true;
                    }
                }
            }
        }

        /// <summary>
        /// Outlines each marked cell using the same equal cell widths as RenderRow; the stroke
        /// color is the outline effect applied to that cell's fill color.
        /// </summary>
        private void RenderCellOutlines(HeatMapLayoutRow row, ColorEffect effect)
        {
            var columns = row.ColumnCount;
            RectangleF outer = row.GetRectangle();
            var cellWidth = outer.Width / columns;
            var cellRect = new RectangleF(outer.X, outer.Y, cellWidth, outer.Height);
            for (var i = 0; i < columns; i++)
            {
                if (row.IsColumnMarked(i))
                {
                    this.renderContext.DrawRectangle(effect.ApplyEffect(row.GetColor(i)), cellRect);
                }
                cellRect.X += cellWidth;
            }
        }

        /// <summary>
        /// Fills the row's cells left to right as equal shares of the row width (400 pixels over 8
        /// cells gives 50 each), then, for a marked row outside tall-skinny mode, draws marker bars
        /// on both outer edges.
        /// </summary>
        private void RenderRow(HeatMapLayoutRow row)
        {
            var columns = row.ColumnCount;
            RectangleF outer = row.GetRectangle();
            var cellWidth = outer.Width / columns;
            var rect = new RectangleF(outer.X, outer.Y, cellWidth, outer.Height);
            for (var i = 0; i < columns; i++)
            {
                this.renderContext.FillRectangle(row.GetColor(i), rect);
                rect.X += cellWidth;
            }

            // Each bar is a white strip with a marked-color strip one pixel narrower on top. The
            // uncovered white pixel faces the cells on both sides.
            if (row.IsMarked && !this.plotLayoutContext.TallSkinny)
            {
                var leftRect = outer;
                leftRect.Width = MarkingIndicationWidth;
                // Centres the bar on the left edge: with outer.X at 40 and width 6, the bar starts
                // at 37.
                leftRect.X -= leftRect.Width / 2;
                leftRect.X = (int)leftRect.X; //anti aliasing will not start
                this.renderContext.FillRectangle(Framework.Styles.ColorInfo.White, leftRect);
                leftRect.Width -= 1;
                this.renderContext.FillRectangle(this.heatmap.MarkedColor, leftRect);
                leftRect.Width += 1;
                // Centres the bar on the right edge the same way and truncates to a whole pixel.
                leftRect.X = outer.Right - leftRect.Width / 2;
                leftRect.X = (int)leftRect.X; //anti aliasing will not start
                this.renderContext.FillRectangle(Framework.Styles.ColorInfo.White, leftRect);
                leftRect.Width -= 1;

                // Shifting the narrower colored strip right by one leaves the white pixel on the
                // bar's left, the side facing the cells.
                leftRect.X += 1;
                this.renderContext.FillRectangle(this.heatmap.MarkedColor, leftRect);
            }
        }

        /// <summary>
        /// Returns the layout row under the pointer's y, or -1 outside the table or on an uncovered
        /// pixel, using the same floored offset as BuildLayout.
        /// </summary>
        private int PickRow(Plot2dPickInfo pickInfo)
        {
            var plotDmOffsetY = (int)Math.Floor(Math.Min(this.Panel.YDeviceMapper.DeviceRange.Low, this.Panel.YDeviceMapper.DeviceRange.High));
            var relativeTop = (int)Math.Floor(pickInfo.Position.Y) - plotDmOffsetY;
            if (relativeTop < 0 || relativeTop >= this.pixelToHeatMapRowIndex.Count)
            {
                return -1;
            }

            return this.pixelToHeatMapRowIndex[relativeTop];
        }

        /// <summary>
        /// Returns the layout column under the pointer's x, or -1 outside the table or on an
        /// uncovered pixel.
        /// </summary>
        private int PickColumn(Plot2dPickInfo pickInfo)
        {
            var plotDmOffsetx = (int)Math.Floor(Math.Min(this.Panel.XDeviceMapper.DeviceRange.Low, this.Panel.XDeviceMapper.DeviceRange.High));
            var relativeLeft = (int)Math.Floor(pickInfo.Position.X) - plotDmOffsetx;
            if (relativeLeft < 0 || relativeLeft >= this.pixelToHeatMapColumnIndex.Count)
            {
                return -1;
            }

            return this.pixelToHeatMapColumnIndex[relativeLeft];
        }
    }
}
