using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.FittingModels;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// A box-plot visualization.
    /// </summary>
    public sealed partial class BoxPlot : TrellisVisualization,
        IFittingModelHost,
        IColorRuleVisualization,
        IColorAxis,
        IXyAxes
    {
        #region Internal or private methods
        /// <summary>
        /// Calculates a value from a view while filtering on the given row indexes.
        /// </summary>
        /// <param name="dataManager">The data manager.</param>
        /// <param name="cxxSession">The session.</param>
        /// <param name="view">The view.</param>
        /// <param name="expression">The expression.</param>
        /// <param name="rowIndexes">The row indexes.</param>
        /// <returns>An object containing the calculated value.</returns>
        private static object CalculateValueFromView(DataManager dataManager, CxxSession cxxSession, DataView2 view, string expression, IndexSet rowIndexes)
        {
            // The row set is sent to the session as a boolean column on the view, so the query
            // below can filter on it by name.
            CxxColumnId columnId = CxxDataTransfer.TransferIndexSet(view.GetCxxViewResult().ViewId, rowIndexes, cxxSession);
            string viewName = view.GetName();
            // The filter column is qualified with the view name so it resolves alongside the
            // view's own columns.
            QualifiedName qualifiedFilterName = new QualifiedName(columnId.LowLevelRepresentation, viewName);

            ColumnExpressionParsed expressionFromString = ColumnExpressionParsed.Create(expression, dataManager);
            // The expression is qualified with the view name before it goes into the SELECT,
            // matching the qualified FROM and WHERE parts.
            expressionFromString = expressionFromString.QualifyNames(viewName);
            QueryExpressionParsed queryExpressionUnchecked = QueryExpressionParsed.Create(Localization.FormatInvariant("SELECT {0} FROM {1} WHERE {2}",
                expressionFromString,
                ExpressionUtilities.EscapeIdentifier(viewName),
                ExpressionUtilities.EscapeQualifiedName(qualifiedFilterName)));
            GlobalMethodRegistry globalMethodRegistry = dataManager.Context.GetService<GlobalMethodRegistry>();
            IDataPropertyRegistry dataPropertyRegistry = dataManager.Context.GetService<IDataPropertyRegistry>();

            QualifiedTypeCheckContext typeCheckContext = new QualifiedTypeCheckContext(globalMethodRegistry, dataPropertyRegistry, cxxSession);
            typeCheckContext.Add(view);
            // The filter column must be declared to the type checker as well as to the metadata
            // builder below. Otherwise the WHERE part fails type checking.
            typeCheckContext.AddAdditionalColumn(qualifiedFilterName, DataType.Boolean.DefaultProperties, ColumnOrigin.IndexSet);

            object result = null;
            try
            {
                // Type checking may throw an ExpressionException. In that case the method returns
                // null instead of a value.
                QueryExpressionTypeChecked queryTypecheckedExpression = queryExpressionUnchecked.CreateTypecheckedExpression(typeCheckContext, viewName);
                using (CxxQueryExecutionContext queryExecContext =
                   new CxxQueryExecutionContext(cxxSession))
                {
                    MetadataBuilder localContextProvider = new MetadataBuilder(dataPropertyRegistry);
                    localContextProvider.Add(view)
                       .AddExtraColumn(qualifiedFilterName.Name, DataType.Boolean.DefaultProperties, columnId);
                    CxxSelectStatement lowLevelQuery = 
                        queryTypecheckedExpression.CreateLowLevelQuery(cxxSession, localContextProvider.Build(), queryExecContext);
                    // The query is expected to yield one row with one column, such as an aggregate
                    // over the filtered rows.
                    result = CxxQueryExecutorUtilities.CalculateSingleRowOneColumn(cxxSession, lowLevelQuery, queryExecContext);
                }
            }
            catch (ExpressionException)
            {
            }

            return result;
        }

        /// <summary>
        /// Gets the base table <see cref="IndexSet"/> of the rows in the view that match a where clause.
        /// </summary>
        /// <param name="nodeContext">The node context.</param>
        /// <param name="view">The view to use in the calculation.</param>
        /// <param name="whereStatement">The where clause.</param>
        /// <returns>An <see cref="IndexSet"/> of rows in the base table of the view.</returns>
        private static IndexSet GetBaseTableIndexSetFromViewStatement(INodeContext nodeContext, DataView2WithHierarchies view, string whereStatement)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");
            // Selecting __RowId__ lets the result be read as row positions in the root table, not
            // in the view.
            sb.Append("__RowId__");
            sb.Append(" FROM ");
            Utilities.AppendIdentifier(sb, ((DataView2)view).Name);
            sb.Append(" WHERE ");
            sb.Append(whereStatement);
            string stmt = sb.ToString();

            GlobalMethodRegistry globalMethodRegistry = nodeContext.GetService<GlobalMethodRegistry>();
            IDataPropertyRegistry dataPropertyRegistry = nodeContext.GetService<IDataPropertyRegistry>();
            CxxSession cxxSession = nodeContext.GetService<CxxSession>();

            QualifiedTypeCheckContext typeCheckContext = new QualifiedTypeCheckContext(globalMethodRegistry, dataPropertyRegistry, cxxSession);
            typeCheckContext.Add((DataView2)view);
            QueryExpressionTypeChecked query = QueryExpressionParsed.Create(stmt)
                .QualifyNames(((DataView2)view).Name)
                .CreateTypecheckedExpression(typeCheckContext, ((DataView2)view).Name);

            using (CxxQueryExecutionContext queryExecutionContext = new CxxQueryExecutionContext(cxxSession))
            {
                MetadataBuilder localContextProvider = new MetadataBuilder(dataPropertyRegistry);
                localContextProvider.Add((DataView2)view);

                CxxSelectStatement lowLevelQuery = query.CreateLowLevelQuery(cxxSession, localContextProvider.Build(), queryExecutionContext);
                DataTable table = ((DataView2)view).GetRootTable();
                // The root table's row count bounds the resulting index set, because the row ids
                // refer to that table.
                return CxxQueryExecutorUtilities.CalculateIndexSet(cxxSession, lowLevelQuery, table.RowCount, queryExecutionContext);
            }
        }

        /// <summary>
        /// Adds the default reference lines, that is the average line on the Y axis.
        /// </summary>
        private void AddDefaultReferenceLines()
        {
            FittingModels.AddDefaultAverageLine(yAxis);
        }

        /// <summary>
        /// Returns the actual marker size in the plot in device coordinates for box-plot marks.
        /// This is based on the number of x-categories and the available size of the panel.
        /// </summary>
        /// <param name="xMapper">The category mapper on the X-axis.</param>
        /// <param name="panelSize">The size of the panel.</param>
        /// <returns>The calculated size.</returns>
        private float GetMarkerSize(CategoryMapper xMapper, SizeF panelSize)
        {
            // Without a category mapper there is no layout to size against, so the size is zero.
            if (xMapper == null)
                return 0;
            int categoryCount = xMapper.CategoryCount;
            // A count of zero is treated as one so the division below never divides by zero.
            if (categoryCount == 0)
                categoryCount = 1;
            float min = Math.Min(panelSize.Width, panelSize.Height);
            // The marker size is MarkerSize percent of the smaller panel side, shared across the
            // categories and never below 5. For example, MarkerSize 20 on a 400x300 panel with 3
            // categories gives 20 * 300 / 300 = 20.
            return Math.Max(MarkerSize * min / (categoryCount * 100), 5);
        }

        /// <summary>
        /// Creates a valid rectangle given two endpoints, even if x2 is less than x1 or y2 is greater than y1.
        /// </summary>
        /// <param name="x1">X coordinate of first point.</param>
        /// <param name="x2">X coordinate of second point, may be less than first point.</param>
        /// <param name="y1">Y coordinate of first point.</param>
        /// <param name="y2">Y coordinate of second point, may be less than first point.</param>
        /// <returns>Returns a valid rectangle with non-negative width and height.</returns>
        private static RectangleF CreateValidRectangle(float x1, float x2, float y1, float y2)
        {
            // Any NaN coordinate yields an empty rectangle, which CreateUnionRectangle then
            // ignores rather than spreading NaN into the union.
            if (float.IsNaN(x1) || float.IsNaN(x2) || float.IsNaN(y1) || float.IsNaN(y2))
            {
                return RectangleF.Empty;
            }

            // Taking the minimum and the absolute difference gives a non-negative width and height
            // whichever order the endpoints come in.
            return new RectangleF(Math.Min(x1, x2), Math.Min(y1, y2), Math.Abs(x1 - x2), Math.Abs(y1 - y2));
        }

        /// <summary>
        /// Merges two rectangles with possibly non-intersecting areas.
        /// </summary>
        /// <param name="first">First rectangle.</param>
        /// <param name="second">Second rectangle.</param>
        /// <returns>The union of the two rectangles.</returns>
        private static RectangleF CreateUnionRectangle(RectangleF first, RectangleF second)
        {
            // An empty rectangle does not count toward the union. Without this check, the union
            // would always stretch to include its origin.
            if (first.IsEmpty)
            {
                return second;
            }
            else if (second.IsEmpty)
            {
                return first;
            }

            float left = Math.Min(first.Left, second.Left);
            float top = Math.Min(first.Top, second.Top);
            float right = Math.Max(first.Right, second.Right);
            float bottom = Math.Max(first.Bottom, second.Bottom);

            return new RectangleF(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// Gets a trigger that is fired when something changes that should cause re-calculation of the box-plot table.
        /// </summary>
        /// <returns>A trigger to indicate recalculation of the box-plot table is necessary.</returns>
        private Trigger GetMeasureTrigger()
        {
            // A change to any of these (the measures list, the reference points list, a reference
            // point's visibility or method, or the confidence-interval flag) changes which
            // statistics the aggregated table must hold.
            Trigger measureTrigger = Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(Table.Measures, DocumentNodeListBase<string>.PropertyNames.Items),
                Trigger.CreatePropertyTrigger(ReferencePoints, DocumentNodeListBase<BoxPlotReferencePoint>.PropertyNames.Items),
                Trigger.CreateSubTreeTrigger(ReferencePoints, typeof(BoxPlotReferencePoint),
                    BoxPlotReferencePoint.PropertyNames.Visible,
                    BoxPlotReferencePoint.PropertyNames.MethodName),
                Trigger.CreatePropertyTrigger(this, PropertyNames.Show95PercentConfidenceInterval));
            return measureTrigger;
        }

        /// <summary>
        /// Method to build panel layout based on the current state of the plot.
        /// </summary>
        /// <param name="panel">The panel</param>
        /// <returns>A valid layout</returns>
        private PanelLayout BuildPanelLayout(Plot2dPanel panel)
        {
            DataView2 view = BoxPlotAggregatedView;
            PanelLayout layout = new PanelLayout(this, panel, view);
            ImmutableList<string> boxDataConfig = BoxDataConfiguration;
            DataView2WithHierarchies plotDataModelView = PlotDataModel.View;

            // No use in creating a panel unless original view is set, we have a proper box data config and there are no layout errors occurred in the panel.
            if (view == null || plotDataModelView == null || boxDataConfig == null || panel.Rows.IsEmpty || panel.ViewContext.PlotIssues.HasLayoutErrors)
            {
                return layout;
            }

            using (Timing.BeginBlock("BoxPlot.BuildPanelLayout"))
            {
                // Iterate over the rows of the aggregated view.
                DataRowCursorBuilder rowCursorBuilder = new DataRowCursorBuilder(view);

                ExpressionCursor<int> rowIndexCursor = rowCursorBuilder.CreateRowIndex();

                Dictionary<string, ExpressionCursor<double>> boxDataConfigCursors = new Dictionary<string,ExpressionCursor<double>>(boxDataConfig.Count);
                foreach (string boxDataConfigName in boxDataConfig)
                {
                    IDataColumn boxDataConfigColumn = view.GetColumn(boxDataConfigName);
                    boxDataConfigCursors.Add(boxDataConfigName,rowCursorBuilder.CreateNumeric(boxDataConfigColumn));
                }

                // X_Index cursor is used to find the position of a given box (in the hierarchical x-axis)
                ExpressionCursor<int> xIndexCursor = null;
                IDataColumn unpivotIdColumn;
                // Without an X index column every row maps to leaf 0, so the view is expected to
                // hold a single box per panel.
                if (view.TryGetColumn(PlotDataModelNames.GetAxisIndexColumnName("X"), out unpivotIdColumn))
                {
                    xIndexCursor = rowCursorBuilder.Create<int>(unpivotIdColumn);
                }

                // The first Y axis expression, qualified with the root table.
                DataTable plotDataModelRootTable = plotDataModelView.GetRootTable();
                // Only the first Y axis expression is taken here. When the view is unpivoted, each
                // row replaces it with its own category's expression below.
                AxisExpressionParsed yAxisExpressionNonQualified = YAxis.PlotExpression.QualifyNames(plotDataModelRootTable.Name).AxisExpressions[0];
                
                // The unpivot categories for each yAxis expression.
                IDictionary<string, AxisExpressionParsed> unpivotCategoriesMap = DataConfiguration.UnpivotCategoriesMap;

                // The unpivot column might not exist.
                ExpressionCursor<string> unpivotIdCursor = null;
                IDataColumn unpivotCategoryColumn;
                // The unpivot id column is present only when several Y expressions are unpivoted
                // into one column.
                if (view.TryGetColumn("__UnpivotId__", out unpivotCategoryColumn))
                {
                    unpivotIdCursor = rowCursorBuilder.Create<string>(unpivotCategoryColumn);
                }

                // Support for marking statistics.
                IDataColumn markingColumn;
                ExpressionCursor<bool> markingCursor = null;
                if (view.TryGetColumn("__Marking__", out markingColumn))
                {
                    markingCursor = rowCursorBuilder.Create<bool>(markingColumn);
                }

                // Cursor telling whether a row is interactive.
                ExpressionCursor<bool> interactiveCursor = VisualizationData.CreateInteractiveCursor(rowCursorBuilder, view, false);
                
                Func<DataRowCursorBuilder, ExpressionCursorBuilder<bool>> trellisFilterFunc = null;
                // A trellis index of -1 means the panel is not trellised. Otherwise both this
                // builder and the X row mapper are limited to the panel's rows.
                if (panel.TrellisFeatureIndex != -1)
                {
                    ColumnOrigin panelColumnOrigin;
                    string panelPredicateColumnExpression = panel.GetPanelWhereClause(view,out panelColumnOrigin);
                    ColumnExpressionParsed panelPredicateColumnParsed = ColumnExpressionParsed.Create(panelPredicateColumnExpression, view);
                    rowCursorBuilder.Where(panelPredicateColumnParsed);
                    // The sorted X mapper gets the same panel predicate, so category order and
                    // positions match the rows iterated here.
                    trellisFilterFunc = delegate(DataRowCursorBuilder builder)
                    {
                        builder.Where(panelPredicateColumnParsed);
                        return ExpressionCursorBuilder.FromExpression<bool>(panelPredicateColumnParsed, panelColumnOrigin);
                    };
                }

                int[] xDeviceIndexMap;
                CategoricalRowMapper xCategoryMapper = GetSortedXRowMapper(trellisFilterFunc, out xDeviceIndexMap);

                // Prepare device mappers
                DeviceMapper yDeviceMapper = panel.YDeviceMapper;
                INumericRowMapper horizontalRowMapper = yAxis.Context.GetService<IDataAxis>().RowMapper;
                CategoricalRangeDeviceMapper xDeviceMapper = new CategoricalRangeDeviceMapper(xCategoryMapper, panel.XDeviceMapper);

                // Update layout.
                layout.SetDeviceMappers(xCategoryMapper, xDeviceMapper, horizontalRowMapper);

                // Compute jitter table.
                layout.CreateJitterTable(xJitter.Value);

                bool useRelativeScale = UseRelativeScale;
                ColorInfo defaultBoxColor = ColorInfo.FromColor(ColorAxis.Coloring.DefaultColor).MultiplyTransparency(Transparency);

                // Build boxes.
                using (DataRowCursor2 cursor = rowCursorBuilder.Build())
                {
                    while (cursor.MoveNext())
                    {
                        // BuildMeasures.
                        Dictionary<string, double?> measureNameToValueMap = new Dictionary<string, double?>();
                        foreach (string boxDataConfigName in boxDataConfig)
                        {
                            ExpressionCursor<double> boxDataConfigCursor = boxDataConfigCursors[boxDataConfigName];
                            if (boxDataConfigCursor.IsCurrentValueValid)
                            {
                                measureNameToValueMap[boxDataConfigName] = boxDataConfigCursor.CurrentValue;
                            }
                            else
                            {
                                // An invalid cursor value is stored as null, so that measure has
                                // no value rather than a value of zero.
                                measureNameToValueMap[boxDataConfigName] = null;
                            }
                        }
                        BoxMeasures boxMeasures = new BoxMeasures(measureNameToValueMap);

                        // Find the x node.
                        int view2RowIndex = xIndexCursor != null ? xIndexCursor.CurrentValue : 0;

                        // Gather row count info
                        RowCountInfo rowCountInfo = new RowCountInfo();
                        // Each box gets its own outlier lists, one per marker area. The second
                        // pass fills them.
                        List<BoxAreaDefinition> markerAreaDefinitions = new List<BoxAreaDefinition>(BoxAreaDefinition.MarkerAreas);
                        Dictionary<BoxAreaDefinition, IList<Outlier>> outliers = new Dictionary<BoxAreaDefinition, IList<Outlier>>(markerAreaDefinitions.Count);

                        markerAreaDefinitions.ForEach(delegate(BoxAreaDefinition area) {                            
                            outliers.Add(area, new ChunkedList<Outlier>());
                        });
                        
                        DeviceMapper boxYDeviceMapper = yDeviceMapper;
                        // Relative scale stretches the box's own full range over the panel instead
                        // of the shared Y range, and applies only when the box has at least one
                        // row; with a count of zero the lower and upper measures are not used.
                        if (useRelativeScale && (int)boxMeasures.GetMeasureValue("Count") > 0)
                        {
                            double lowerNumeric = boxMeasures.GetMeasureValue(BoxAreaDefinition.Full.LowerMeasure);
                            double upperNumeric = boxMeasures.GetMeasureValue(BoxAreaDefinition.Full.UpperMeasure);
                            double range = Math.Abs(upperNumeric - lowerNumeric);
                            // The panel's numeric range is taken as fractions of the box's own
                            // range. For example, with a box range of 10 to 20, Low = 0.1 and High
                            // = 0.9 give a local range of 11 to 19.
                            lowerNumeric = lowerNumeric + boxYDeviceMapper.NumericRange.Low * range;
                            upperNumeric = upperNumeric - (1 - boxYDeviceMapper.NumericRange.High) * range;
                            Range numericLocal = new Range(lowerNumeric, upperNumeric);
                            boxYDeviceMapper = new DeviceMapper(numericLocal, boxYDeviceMapper.DeviceRange);
                        }

                        // Map rows to boxes.
                        int xVisualizationIndex = xIndexCursor != null ? xCategoryMapper.MapLeafToCategory(view2RowIndex) : 0;
                        RangeF xDeviceRangeLocal = xDeviceMapper.MapCategoryToDeviceRange(xVisualizationIndex);
                        // The device range can run in either direction depending on the axis, so
                        // it is normalized before the width and midpoint are used.
                        xDeviceRangeLocal.MakePositive();
                        bool isMarked = (markingCursor != null && markingCursor.CurrentValue);
                        // When there is no interactive cursor, every box counts as interactive.
                        bool interactive = (interactiveCursor == null || interactiveCursor.CurrentValue);

                        // The fang width is one twelfth of the category's device width, scaled by
                        // BoxWidth as a percentage. For example, a 120-pixel category at BoxWidth
                        // 50 gives 10 * 0.5 = 5 pixels.
                        float dragonFangWidth = (xDeviceRangeLocal.Width/12) * BoxWidth / 100f;
                        // The whisker span is ten fang widths centred on the category midpoint, so
                        // at BoxWidth 100 it covers 10/12 of the category width.
                        RangeF dragonFangWhiskerWidth = new RangeF(xDeviceRangeLocal.Midpoint - 5*dragonFangWidth, xDeviceRangeLocal.Midpoint + 5*dragonFangWidth);
                        Histogram histogram = new Histogram(new AreaRange(boxMeasures, BoxAreaDefinition.BoxAndWhiskers).DataRange, boxYDeviceMapper, dragonFangWhiskerWidth);

                        AxisExpressionParsed yAxisExpressionNonQualifiedFinal = yAxisExpressionNonQualified;
                        string unpivotCategory = null;
                        if (unpivotIdCursor != null)
                        {
                            // Check if it's pivotted.
                            unpivotCategory = unpivotIdCursor.CurrentValue;
                            // The unpivot category must be a key in UnpivotCategoriesMap.
                            // Otherwise the dictionary lookup throws.
                            yAxisExpressionNonQualifiedFinal = unpivotCategoriesMap[unpivotCategory].QualifyNames(plotDataModelRootTable.Name);
                        }

                        // Remove aliases.
                        yAxisExpressionNonQualifiedFinal = yAxisExpressionNonQualifiedFinal.WithoutAlias();

                        int originalRowIndex = rowIndexCursor.CurrentValue;
                        BoxElement box = new BoxElement(
                            layout,
                            boxMeasures,
                            rowCountInfo,
                            outliers,
                            originalRowIndex, // row index
                            xVisualizationIndex, // The x category index.
                            view2RowIndex, // ...and the hierarchy leaf that it represents.
                            defaultBoxColor,
                            boxYDeviceMapper,
                            dragonFangWhiskerWidth,
                            histogram,
                            isMarked,
                            interactive,
                            yAxisExpressionNonQualifiedFinal,
                            unpivotCategory);

                        layout.AddBox(box);
                    }
                }

                // Build outliers and histograms.
                BuildOutliersAndHistogramAndRowCountInfo(panel, layout);
            }
            return layout;
        }

        /// <summary>
        /// Helper function to build outliers and histograms as well as row count info.
        /// </summary>
        /// <param name="panel">The panel to use.</param>
        /// <param name="layout">The layout to use.</param>
        private void BuildOutliersAndHistogramAndRowCountInfo(Plot2dPanel panel, PanelLayout layout)
        {
            using (Timing.BeginBlock("BoxPlot.BuildOutliersAndHistogramAndRowCountInfo"))
            {
                // Build x-index map for faster lookup of boxes.
                Dictionary<int, BoxElement> xIndexMap = new Dictionary<int, BoxElement>();
                foreach (BoxElement box in layout.Boxes)
                {
                    // Each X leaf must map to at most one box in this panel, or Add throws on the
                    // duplicate key.
                    xIndexMap.Add(box.XHierarchyLeafIndex, box);
                }
                
                DataView2WithHierarchies view = PlotDataModel.View;
                bool showDistribution = ShowDistribution;
                float markerSize = layout.MarkerSize;
                List<BoxAreaDefinition> areaDefinitions = new List<BoxAreaDefinition>(BoxAreaDefinition.NonCompositeAreas);

                // Local map containing pre-calculated areas per x index.
                Dictionary<int, List<AreaRange>> hierarchyLeafToAreaList = new Dictionary<int, List<AreaRange>>();

                ExpressionCursor<int> rowIndexCursor;
                ExpressionCursor<int> xIndexCursor;
                ExpressionCursor<double> yCursor;
                ExpressionCursor<bool> markedCursor;

                // Iterate the rows of the plot data model view.
                DataRowCursorBuilder rowCursorBuilder = BuildMarkerCursor(panel, out rowIndexCursor, out xIndexCursor, out yCursor, out markedCursor);

                // Create color cursor.
                IDataRowCompatibleCursor<ColorInfo> colorCursor = ColorAxis.Column != null ? colorAxis.CreateColorCursor(panel.IsTrellising, panel.TrellisFeatureIndex, rowCursorBuilder) : null;

                // Section 1. Iterate over cursor.
                using (DataRowCursor2 cursor = rowCursorBuilder.Build())
                {
                    while (cursor.MoveNext())
                    {
                        List<AreaRange> nonCompositeAreaRanges;

                        int xIndex = xIndexCursor != null ? xIndexCursor.CurrentValue : 0;
                        // Every marker row's X leaf must have a box from BuildPanelLayout. A leaf
                        // with no box throws here.
                        BoxElement box = xIndexMap[xIndex];
                        bool isMarked = markedCursor.CurrentValue;

                        // Generate local area ranges if not found in local map.
                        if (!hierarchyLeafToAreaList.TryGetValue(xIndex, out nonCompositeAreaRanges))
                        {
                            nonCompositeAreaRanges = new List<AreaRange>(areaDefinitions.Count);
                            areaDefinitions.ForEach(delegate(BoxAreaDefinition a)
                            {
                                nonCompositeAreaRanges.Add(new AreaRange(box.Measures, a));
                            });
                            hierarchyLeafToAreaList.Add(xIndex, nonCompositeAreaRanges);
                        }

                        // Set the box color from the color cursor, if any.
                        if (colorCursor != null)
                        {
                            // With several rows per box, the color of the last row iterated is the
                            // one the box keeps.
                            box.Color = colorCursor.CurrentValue;
                        }

                        // Find the area the y-value falls in and count the row there.
                        if (yCursor.IsCurrentValueValid)
                        {
                            double yValue = yCursor.CurrentValue;
                            AreaRange areaRange = null;

                            // Find the first area that contains the y-value.
                            foreach (AreaRange range in nonCompositeAreaRanges)
                            {
                                if (range.Contains(yValue))
                                {
                                    areaRange = range;
                                    break;
                                }
                            }

                            // A value outside every area is not counted at all.
                            if (areaRange != null)
                            {
                                BoxAreaDefinition definition = areaRange.Definition;
                                if (definition.ContainsMarkers)
                                {
                                    // The row index from the original view
                                    int originalRowIndex = rowIndexCursor.CurrentValue;

                                    Outlier outlier = new Outlier(yValue, isMarked, originalRowIndex, view);

                                    // Map the outlier to device coordinates.
                                    float x, y;

                                    // Outliers are placed at the box's X midpoint and mapped with
                                    // the box's own Y mapper, which may be the relative-scale
                                    // mapper.
                                    layout.MapMarkerToDevice(outlier, box.XDeviceRangeBox.Midpoint, box.YDeviceMapper, out x, out y);
                                    outlier.MapToDevice(x, y, markerSize);
                                    
                                    // Add outliers to map.
                                    box.RawOutliers[definition].Add(outlier);
                                }
                                else if (showDistribution && box.Histogram.IsValid)
                                {
                                    // No marker --> add to histogram instead if enabled
                                    box.Histogram.AddValue(yValue);
                                }
                                // Every row that falls in an area is counted, whether it became an
                                // outlier, went into the histogram, or neither.
                                box.RowCountInfo.Increment(definition, isMarked);
                            }
                        }
                    }
                }

                // Section 2: Update all boxes, set composite row count info based on non-composite areas.
                foreach (BoxElement box in layout.Boxes)
                {
                    // Composite area counts are derived from the finished non-composite counts, so
                    // this must run after the whole cursor pass.
                    BoxAreaDefinition.SetRowCountInfoForCompositeAreas(box.RowCountInfo);
                }
            }
        }

        /// <summary>
        /// Builds the cursor over the plot data model rows used for markers, limited to the panel's trellis feature.
        /// </summary>
        /// <param name="panel">The panel to use.</param>
        /// <param name="rowIndexCursor">The row index cursor.</param>
        /// <param name="xIndexCursor">The x index cursor.</param>
        /// <param name="yCursor">The y cursor.</param>
        /// <param name="markedCursor">The marked cursor.</param>
        /// <returns>The data row cursor builder.</returns>
        private DataRowCursorBuilder BuildMarkerCursor(Plot2dPanel panel, out ExpressionCursor<int> rowIndexCursor, out ExpressionCursor<int> xIndexCursor, out ExpressionCursor<double> yCursor, out ExpressionCursor<bool> markedCursor)
        {
            DataView2WithHierarchies plotDataModelView = PlotDataModel.View;

            IDataColumn xIndexColumn;
            // The X index column is optional. When it is missing, every row maps to X leaf 0.
            plotDataModelView.TryGetColumn("X_Index", out xIndexColumn);

            // The Y and marking columns are required. GetColumn is used for them, unlike the
            // optional X index column.
            IDataColumn yColumn = plotDataModelView.GetColumn("Y");

            IDataColumn markingColumn = plotDataModelView.GetColumn("__Marking__");

            DataRowCursorBuilder builder = new DataRowCursorBuilder(plotDataModelView);

            // Setup filter
            List<string> whereParts = new List<string>();

            // Trellis
            int trellisFeatureIndex = panel.TrellisFeatureIndex;
            IDataColumn featureMapColumn;
            // The trellis filter is applied only when the feature map column exists. Otherwise
            // every plot data row is iterated for this panel.
            if (trellisFeatureIndex != -1 && plotDataModelView.TryGetColumn("Feature_TRELLIS_FEATURE_MAP", out featureMapColumn))
            {
                string qualifiedName = ExpressionUtilities.EscapeQualifiedName(featureMapColumn.Properties.Name, plotDataModelView.GetName());
                whereParts.Add(Localization.FormatInvariant("{0} = {1}", qualifiedName, trellisFeatureIndex));
            }

            if (whereParts.Count > 0)
            {
                // Wrap everything in parentheses.
                ColumnExpressionParsed whereParsed = ColumnExpressionParsed.Create(
                    "(" + string.Join(") AND (", whereParts) + ")", PreprocessorContext.Empty);
                builder.Where(whereParsed);
            }

            rowIndexCursor = builder.CreateRowIndex();
            yCursor = builder.CreateNumeric(yColumn);
            markedCursor = builder.Create<bool>(markingColumn);
            // The cursors must be created before the builder is built. The caller then builds from
            // the returned builder.
            xIndexCursor = xIndexColumn != null ? builder.Create<int>(xIndexColumn) : null;
            return builder;
        }

        /// <summary>
        /// Initialize runtime properties.
        /// </summary>
        private void InitRuntimeProperties()
        {
            // Changes to BoxDataConfiguration are relayed through
            // BoxDataConfigurationTriggerDeclarer.
            this.CreateEventRelay(PropertyNames.BoxDataConfiguration, BoxDataConfigurationTriggerDeclarer);
        }

        /// <summary>
        /// Determines if the color axis expressions only contains values that are also present in the X and Trellis axes.
        /// This includes any expressions that are a part of the plot expression in question.
        /// </summary>
        /// <returns>True if the criteria above is true.</returns>
        private bool IsColorAxisExpressionsInXAxisOrTrellisAxes()
        {
            List<PlotExpressionParsed> axesExpressions = new List<PlotExpressionParsed>() { XAxis.PlotExpression };
            // The rows/columns trellis mode uses the page, row and column axes. Every other mode
            // uses the single panel axis.
            if (Trellis.TrellisMode == TrellisMode.RowsColumns)
            {
                axesExpressions.Add(Trellis.PageAxis.PlotExpression);
                axesExpressions.Add(Trellis.RowAxis.PlotExpression);
                axesExpressions.Add(Trellis.ColumnAxis.PlotExpression);
            }
            else
            {
                axesExpressions.Add(Trellis.PanelAxis.PlotExpression);
            }

            DataTable dataViewDataTable = Context.GetService<VisualizationData>().DataTableReference;
            PlotExpressionParsed colorExpression = ColorAxis.PlotExpression;

            // Use qualified names if the data table is still referenced.
            if (dataViewDataTable != null)
            {
                colorExpression = colorExpression.QualifyNames(dataViewDataTable.Name);
                for (int i = 0; i < axesExpressions.Count; i++)
                {
                    axesExpressions[i] = axesExpressions[i].QualifyNames(dataViewDataTable.Name);
                }
            }

            // Make sure all individual axis expressions that create the color axis is also on one of the other axes.
            foreach (AxisExpressionParsed colorAxisExpression in colorExpression.AxisExpressions)
            {
                bool axisFound = false;
                foreach (PlotExpressionParsed axesExpression in axesExpressions)
                {
                    foreach (AxisExpressionParsed otherAxisExpression in axesExpression.AxisExpressions)
                    {
                        if (colorAxisExpression.IsEqualTo(otherAxisExpression, false, false))
                        {
                            axisFound = true;
                            break;
                        }
                    }
                    if (axisFound)
                    {
                        break;
                    }
                }
                if (!axisFound)
                {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Sets a pick result from a picked item.
        /// </summary>
        private void SetPickResult(Plot2dViewContext viewContext, PickedItem pickedItem, Plot2dPickInfo pickInfo)
        {
            // An outlier pick gives a marker for that single scatter row. Any other pick gives a
            // marker for the whole box area.
            if (pickedItem.Outlier != null)
            {
                Marker marker = pickedItem.Element.GeneratePickMarkerForOutlier(viewContext, pickedItem.Outlier.ScatterViewRowIndex, pickInfo.Position);
                pickInfo.SetResult(marker);
            }
            else
            {
                BoxAreaPickMarker marker = pickedItem.Element.GeneratePickMarker(this, viewContext, pickedItem.BoxAreaDefinition, BaseSelectionsOnScatterPlotView, PlotDataModel.View);
                pickInfo.SetResult(marker);
            }

            // Only interactive elements become the current picked item. Non-interactive ones still
            // get a pick result.
            if (pickedItem.Element.Interactive)
            {
                viewContext.Items.VisualViewContextPickItems.CurrentPickedItem = pickedItem;
            }
        }
        #endregion
    }
}
