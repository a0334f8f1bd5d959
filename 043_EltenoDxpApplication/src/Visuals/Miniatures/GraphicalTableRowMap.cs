using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Properties;

namespace Elteno.Dxp.Application.Visuals.Miniatures
{
    /// <summary>
    /// A map that describes a list of rows that when combined where the total resulting rows are scrollable
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class GraphicalTableRowMap
    {
        private readonly Lazy<int[]> nodeToRowIndexMap;
        private readonly GraphicalTableRow[] rows;
        private readonly int headerRowCount;

        private GraphicalTableRowMap(GraphicalTableRow[] rows)
        {
            this.rows = rows;
            // Header rows are counted only while they lead the array, so this equals the number of
            // header rows added first by Build (0 or 1).
            headerRowCount = this.rows.TakeWhile(r => r.IsHeaderRow).Count();
            // The node-to-row map is built once, on first use, and shared across threads; rows
            // must not change after construction or it goes stale.
            nodeToRowIndexMap = new Lazy<int[]>(() => BuildNodeToRowIndexMap(this.rows), System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);
        }

        /// <summary>
        /// Gets the number of rows that exist for this row map.
        /// </summary>
        public int Count { get { return rows.Length; } }

        /// <summary>
        /// Gets a map where the index = the node index, and the value = the row where the node values exists. If the node index it not present in the map the return value will be -1.
        /// </summary>
        public int[] NodeToRowMap { get { return nodeToRowIndexMap.Value; } }

        /// <summary>
        /// Gets the rows contained in this row map
        /// </summary>
        public GraphicalTableRow this[int index] { get { return rows[index]; } }

        /// <summary>
        /// Gets the number of graphical rows that are found at the start of the GraphicalTableRowMap that are header rows
        /// </summary>
        public int HeaderRowCount { get { return headerRowCount; } }

        /// <summary>
        /// Creates a new GraphicalTableRow instance based on the column and row values of the work buffer
        /// </summary>
        /// <param name="sortByProviders">Any providers that can act as sorting criteria for the row values. Ordering is important and will be the ordering that the sort is performed in</param>
        /// <param name="graphicalTable">The graphical table used to define the rows to visiblity data</param>
        /// <param name="headerRowHeight">The target visible height for the header row of the table</param>
        /// <param name="sectionHeaderRowHeight">The target visible height for section header row of the table</param>
        /// <param name="valueRowHeight">The target visible height for value row of the table</param>
        /// <returns>A new graphical table row map instance.</returns>
        /// <remarks>
        /// The sorting of the rows always happens within their own "section" for example:
        /// Consider the following list of items:
        /// (Beach Ball, XXX), (Sunscreen, YYY), (Swim Suit, YYY), (Soccer Ball, ZZZ)
        /// When sorted by the vendor (second column) this will result in the following:
        /// (Beach Ball, XXX), (Sunscreen, YYY), (Swim Suit, YYY), (Soccer Ball, ZZZ)
        /// When the sort results in items of the same alpha number the next level of alpha sort is used and so on until 
        /// no more criteria exist.
        /// </remarks>
        public static GraphicalTableRowMap Build(List<KeyValuePair<MiniatureVisualizationCellProducer, TablePlotColumnSortMode>> sortByProviders, GraphicalTable graphicalTable, int headerRowHeight, int sectionHeaderRowHeight, int valueRowHeight)
        {
            var headerRowCount = graphicalTable.ShowHeaderRow ? 1 : 0;
            var comparers = new List<Comparison<HierarchyNodeIndex>>();
            foreach (var kvp in sortByProviders)
            {
                var providerToUse = kvp.Key;
                var sortMode = kvp.Value;
                // A provider can decline to sort by returning null; it is then skipped, and the
                // order of sortByProviders is the priority order of the remaining comparisons.
                var comparisonToAdd = providerToUse.GetComparison(providerToUse.GetCurrentGeneration(), sortMode);
                if (comparisonToAdd != null)
                {
                    comparers.Add(comparisonToAdd);
                }
            }

            Comparison<HierarchyNodeIndex> combinedComparer = null;
            if (comparers.Count > 0)
            {
                // Comparisons are tried in priority order and the first non-zero result wins.
                combinedComparer = delegate(HierarchyNodeIndex a, HierarchyNodeIndex b)
                    {
                        foreach (var comparer in comparers)
                        {
                            int comparisonResult = comparer(a, b);
                            if (comparisonResult != 0) return comparisonResult;
                        }
                        // Falling back to the node index makes the order total, so rows equal on
                        // every criterion keep a stable, repeatable order even though List.Sort is
                        // not stable.
                        return a.Value.CompareTo(b.Value);
                    };
            }

            var rowMap = new List<GraphicalTableRow>();

            for (int i = 0; i < headerRowCount; i++)
                rowMap.Add(GraphicalTableRow.Header(headerRowHeight));

            // Without a top-N limit, int.MaxValue makes the per-section cap unreachable.
            int maxRowsPerSection = graphicalTable.ShowTopNRows ? graphicalTable.TopNRowCount : int.MaxValue;
            var loadedView = graphicalTable.PlotDataModel.View;

            // A top-N of zero shows no value rows at all, only an optional ellipsis row standing
            // for everything hidden.
            if (maxRowsPerSection == 0)
            {
                if (graphicalTable.IndicateHiddenRows)
                {
                    rowMap.Add(GraphicalTableRow.Ellipsis(valueRowHeight));
                }
            }
            else if (loadedView != null)
            {
                var categoryMapper = graphicalTable.RowAxis.Categorical.RowMapper;
                var categoryHierarchy = categoryMapper.Hierarchy;
                // With no row expression or no hierarchy there is a single value row; the loop
                // keeps only the last data row's marking state, and false is used when the view
                // has no rows.
                if (graphicalTable.RowAxis.PlotExpression.IsEmpty || categoryHierarchy == null)
                {
                    // Handle the case where no row projection has been set
                    var markingCB = new DataRowCursorBuilder(loadedView);
                    var markingColumn = markingCB.Create<bool>(loadedView.GetColumn(PlotDataModel.MarkingColumnName));
                    bool isMarked = false;
                    using (var cursor = markingCB.Build())
                    {
                        while (cursor.MoveNext())
                        {
                            isMarked = markingColumn.CurrentValue;
                        }
                    }

                    // In this case there should only be a single row to display a value.
                    rowMap.Add(GraphicalTableRow.Value(new HierarchyNodeIndex(0, 0), string.Empty, valueRowHeight, isMarked));
                }
                else if (!graphicalTable.PlotDataModel.HasErrors)
                {
                    int hierarchyLevelCount = categoryHierarchy.LevelCount;
                    // One level is a flat list with no section headers; two or more levels group
                    // leaves under their parent sections.
                    bool hasHierarchy = hierarchyLevelCount > 1;
                    HierarchyNodeIndex currentSectionNodeIndex = HierarchyNodeIndex.Invalid;
                    List<GraphicalTableRow> currentSection = new List<GraphicalTableRow>();
                    // Get all node states
                    var cb = new DataRowCursorBuilder(loadedView);
                    var markingColumn = cb.Create<bool>(loadedView.GetColumn(PlotDataModel.MarkingColumnName));
                    var axisColumn = loadedView.GetColumn(PlotDataModelNames.GetAxisIndexColumnName(graphicalTable.RowAxis.Name));
                    var axisExpressionColumn = cb.Create<int>(axisColumn);
                    var rowIndexColumn = cb.CreateRowIndex();
                    // Both arrays are indexed by the axis index of the filtered leaf nodes, so
                    // every axis index read from the view must be below this capacity.
                    var indexSet = new IndexSet(categoryMapper.FilteredLeafNodes.Capacity, false);
                    int[] dataRowMap = new int[indexSet.Capacity];
                    // Nodes with no data row keep -1 as their row index.
                    for (int i = 0; i < dataRowMap.Length; i++) { dataRowMap[i] = -1; } //mark all as invalid
                    using (var subsetCursor = cb.Build())
                    {
                        while (subsetCursor.MoveNext())
                        {
                            int axisIndex = axisExpressionColumn.CurrentValue;
                            indexSet[axisIndex] = markingColumn.CurrentValue;
                            dataRowMap[axisIndex] = rowIndexColumn.CurrentValue;
                        }
                    }
                    // Now go back through the existing displayed nodes and build up the rows to be displayed from them.
                    var formattedValues = categoryMapper.GetFormattedNodeValues();
                    // One segment per level above the leaves; with a single level this array is
                    // empty and never used.
                    string[] hierarchySegments = new string[hierarchyLevelCount - 1];
                    foreach (var node in categoryMapper.CategoryNodes)
                    {
                        var rowIndex = dataRowMap[node];
                        var parentNode = new HierarchyNodeIndex(node, rowIndex);

                        if (hasHierarchy)
                        {
                            // We need to always include the row map index for two reason in case the actual row
                            // map index ever changes from the filtered leaf index
                            // and more importantly for lists of indeterminate length the logic here will only add a new section when another node is added not when a node is removed.  
                            // i.e. nodes can be added to the end of a section easily.
                            var parentForSort = categoryHierarchy.GetParent(node);
                            var parentNodeForSort = new HierarchyNodeIndex(parentForSort);
                            // A new section starts whenever the parent changes, so the current
                            // section is flushed (sorted and capped) before its header is written.
                            // On the first node the section is empty and the flush adds nothing.
                            if (parentNodeForSort != currentSectionNodeIndex)
                            {
                                AddSection(rowMap, maxRowsPerSection, currentSection, combinedComparer, graphicalTable.IndicateHiddenRows, valueRowHeight);

                                // Walks from the immediate parent toward the root, filling
                                // segments from the end, so the header reads from top level down
                                // to the parent.
                                for (int nodeIndex = hierarchySegments.Length - 1; nodeIndex >= 0; nodeIndex--)
                                {
                                    hierarchySegments[nodeIndex] = formattedValues[parentForSort];
                                    parentForSort = categoryHierarchy.GetParent(parentForSort);
                                }
                                string sectionHeader = string.Join(Resources.LevelDelimiterDisplayString, hierarchySegments);
                                rowMap.Add(GraphicalTableRow.SectionHeader(parentNodeForSort, sectionHeader, sectionHeaderRowHeight));

                                // Nodes under one parent are expected to arrive next to each
                                // other; a parent that reappears later gets a second header and
                                // section.
                                currentSectionNodeIndex = parentNodeForSort;
                            }
                        }

                        var displayText = formattedValues[node];
                        currentSection.Add(GraphicalTableRow.Value(parentNode, displayText, valueRowHeight, indexSet[node]));
                    }
                    // At the end append any remaining rows to the list
                    AddSection(rowMap, maxRowsPerSection, currentSection, combinedComparer, graphicalTable.IndicateHiddenRows, valueRowHeight);
                }
            }

            // Now that the order of the final positions have been decided, find the start position (offset) of each row
            var finalRowMap = rowMap.ToArray();
            // Offsets are assigned only after the final order is known. Each row starts where the
            // previous one ends, e.g. heights 20, 16, 16 give offsets 0, 20, 36.
            int absolutePosition = 0;
            foreach (var item in finalRowMap)
            {
                item.Offset = absolutePosition;
                absolutePosition += item.Height;
            }

            return new GraphicalTableRowMap(finalRowMap);
        }

        /// <summary>
        /// Sorting happens only inside one section, so section headers stay in place. At most
        /// maxRowsPerSection rows are kept, followed by one ellipsis row if more existed and hidden
        /// rows are indicated. The list is cleared so the caller can reuse it for the next section.
        /// </summary>
        private static void AddSection(List<GraphicalTableRow> rowMap, int maxRowsPerSection, List<GraphicalTableRow> previousSectionContents, Comparison<HierarchyNodeIndex> comparison, bool indicateHiddenRows, int valueRowHeight)
        {
            if (comparison != null)
            {
                previousSectionContents.Sort(delegate(GraphicalTableRow a, GraphicalTableRow b)
                {
                    return comparison(a.NodeIndex, b.NodeIndex);
                });
            }

            int currentRowCount = 0;
            foreach (var item in previousSectionContents)
            {
                // The ellipsis is added only when at least one row is actually cut, never when a
                // section exactly fits the limit.
                if (currentRowCount >= maxRowsPerSection)
                {
                    if (indicateHiddenRows)
                        rowMap.Add(GraphicalTableRow.Ellipsis(valueRowHeight));
                    break;
                }
                rowMap.Add(item);
                currentRowCount++;
            }
            previousSectionContents.Clear();
        }

        private static int[] BuildNodeToRowIndexMap(GraphicalTableRow[] rows)
        {
            int maxNodeIndex = 0;

            // The [0] index is a special entry that only exists when the tree is a flat list
            // since there is no hierarchy there is no real node index that makes sense so it gets
            // cheated to fit on an integer list.
            // When a hierarchy exists the node values will start from 0 + the branching count
            // so in all scenarios the max node index is the maximum value of all rows.
            foreach (var row in rows)
            {
                if (row.IsValueRow && row.NodeIndex.Value > maxNodeIndex)
                    maxNodeIndex = row.NodeIndex.Value;
            }
            // The map is sized to the largest value-row node index plus one, so an empty or
            // value-less row list still gives a one-entry map holding -1.
            int mapSize = 1 + maxNodeIndex;
            var retVal = new int[mapSize];
            for (int i = 0; i < mapSize; i++)
                retVal[i] = -1; // mark all as invalid

            for (int i = 0; i < rows.Length; i++)
            {
                var row = rows[i];
                if (row.IsValueRow)
                    retVal[row.NodeIndex.Value] = i;
            }

            return retVal;
        }

        /// <summary>
        /// Describes a single row within the context of the overall row map.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal sealed class GraphicalTableRow
        {
            private readonly int height;
            private readonly bool isMarked;
            private readonly HierarchyNodeIndex nodeIndex;
            private readonly GraphicalTableRowKind kind;
            private readonly string displayName;
            /// <summary>
            /// Offset is the only mutable field; Build sets it once the row order is final.
            /// </summary>
            private int offset;

            private GraphicalTableRow(GraphicalTableRowKind kind, HierarchyNodeIndex nodeIndex, string displayName, int height, bool isMarked)
            {
                this.kind = kind;
                this.nodeIndex = nodeIndex;
                this.displayName = displayName;
                this.height = height;
                this.isMarked = isMarked;
                offset = 0;
            }

            public string DisplayName { get { return displayName; } }
            public int Height { get { return height; } }
            public bool IsEllipsisRow { get { return Kind == GraphicalTableRowKind.Ellipsis; } }
            public bool IsHeaderRow { get { return Kind == GraphicalTableRowKind.Header; } }
            public bool IsSectionHeaderRow { get { return Kind == GraphicalTableRowKind.SectionHeader; } }
            public bool IsValueRow { get { return Kind == GraphicalTableRowKind.Value; } }
            public GraphicalTableRowKind Kind { get { return kind; } }
            public HierarchyNodeIndex NodeIndex { get { return nodeIndex; } }

            /// <summary>
            /// Gets or sets the offset (in unzoomed virtual coordinates) where the start of this row exists
            /// </summary>
            public int Offset { get { return offset; } set { offset = value; } }

            /// <summary>
            /// Returns true if this row should be considered "marked".
            /// </summary>
            public bool IsMarked { get { return isMarked; } }

            public static GraphicalTableRow Ellipsis(int height)
            {
                return new GraphicalTableRow(GraphicalTableRowKind.Ellipsis, HierarchyNodeIndex.Invalid, string.Empty, height, false);
            }

            public static GraphicalTableRow Header(int height)
            {
                return new GraphicalTableRow(GraphicalTableRowKind.Header, HierarchyNodeIndex.Invalid, string.Empty, height, false);
            }

            public static GraphicalTableRow SectionHeader(HierarchyNodeIndex nodeIndex, string displayName, int height)
            {
                return new GraphicalTableRow(GraphicalTableRowKind.SectionHeader, nodeIndex, displayName, height, false);
            }

            public static GraphicalTableRow Value(HierarchyNodeIndex nodeIndex, string displayName, int height, bool isMarked)
            {
                return new GraphicalTableRow(GraphicalTableRowKind.Value, nodeIndex, displayName, height, isMarked);
            }
        }

        /// <summary>
        /// Describes the different kinds of valid rows
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal enum GraphicalTableRowKind
        {
            /// <summary>
            /// The row contains a value
            /// </summary>
            Value,
            /// <summary>
            /// The row contains headers
            /// </summary>
            Header,
            /// <summary>
            /// The row is a section header when the table is a hierarchy
            /// </summary>
            SectionHeader,
            /// <summary>
            /// The row represents the visual hidden rows in a topnrows sceanrio
            /// </summary>
            Ellipsis
        }
    }
}
