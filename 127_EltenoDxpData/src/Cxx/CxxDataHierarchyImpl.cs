/*
 * Exposes a multi-level hierarchy whose shape lives in two tables. The hierarchy table has
 * per-level Level, Label, optional Key and Index columns, and its row count is treated as the leaf
 * count. The rows table holds the same index columns, prefixed with the hierarchy name, and gives
 * every data row its node index at each level. Node indexes are assigned one level after another,
 * so roots come first and leaves last. The node list, level ranges, row-to-node mapping, roots,
 * leaves and column maps are built lazily on first use. Several queries stream the tables through
 * cursors when a cache does not exist yet, rather than forcing it.
 */
namespace Elteno.Dxp.Data.Cxx
{
    using System;
    using Range = Elteno.Dxp.Data.Range;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Data.Collections;
    using Elteno.Dxp.Data.Computations;
    using Elteno.Dxp.Data.Cursors;
    using Elteno.Dxp.Data.Expressions;
    using Elteno.Dxp.Data.Formatters;
    using Elteno.Dxp.Data.Hub;
    using Elteno.Dxp.Framework.ApplicationModel;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Internal.Utilities;

    /// <summary>
    /// All state is fixed at construction except the lazy caches. Clone gives an instance over the
    /// same tables that builds its own caches.
    /// </summary>
    internal sealed class CxxDataHierarchyImpl : CxxDataHierarchy
    {
        /// <summary>
        /// Names of the per-level index columns: Index0 to Index{n-2} for the inner levels and
        /// plain Index for the last level. Three levels therefore give Index0, Index1 and Index.
        /// The rows table holds the same names prefixed with hierarchyName and an underscore.
        /// </summary>
        private readonly List<string> hierarchyIndexColumnName;
        /// <summary>
        /// Prefix used to find this hierarchy's columns in the rows table. Clone keeps it while
        /// Name may change.
        /// </summary>
        private readonly string hierarchyName;
        /// <summary>
        /// Table read through its Level{i}, Label{i}, Key{i}, index, Min and Max columns. Its rows
        /// are treated as leaves in leaf order.
        /// </summary>
        private readonly ViewHandle hierarchyTable;
        /// <summary>
        /// Per-level columns of the hierarchy table. keyColumns reuses the level column object
        /// wherever no Key{i} column exists, and callers check labelColumns entries for null.
        /// </summary>
        private readonly Lazy<List<CxxDataColumn>> levelColumns;
        private readonly Lazy<List<CxxDataColumn>> labelColumns;
        private readonly Lazy<List<CxxDataColumn>> keyColumns;
        /// <summary>
        /// Inclusive node index range of each level, derived from the node list.
        /// </summary>
        private readonly Lazy<List<LevelInfo>> levelInfo;
        private readonly List<string> levelNames;
        /// <summary>
        /// Returned by GetColumnNamesLevel and not otherwise read by this class.
        /// </summary>
        private readonly int columnNamesLevel;
        /// <summary>
        /// One entry per node in node-index order, holding level, parent, child range and the last
        /// hierarchy row the node covers.
        /// </summary>
        private readonly Lazy<ChunkedList<HierarchyNode>> nodes;
        private readonly Lazy<int> rowCount;
        /// <summary>
        /// Taken from the last value of the leaf index column, so reading it does not build the
        /// node list.
        /// </summary>
        private readonly Lazy<int> nodeCount;
        /// <summary>
        /// Outer list has one entry per level; each inner list has one node index per rows-table
        /// row, in row order.
        /// </summary>
        private readonly Lazy<List<ChunkedList<int>>> rowToNodeMapping;
        private readonly Lazy<IndexSet> roots;
        private readonly Lazy<IndexSet> leaves;
        /// <summary>
        /// Data rows whose prefixed index columns link each row to its node at every level.
        /// </summary>
        private readonly ViewHandle rowsTable;
        private readonly string expression;
        private readonly bool isValid;
        private readonly string name;
        private readonly NestingMode nestingMode;
        private readonly GlobalMethodRegistry methodRegistry;
        private readonly DocumentNodeHandle<DataPropertyRegistry> propertyRegistry;
        private readonly CxxSession session;
        /// <summary>
        /// Its registries and session feed most cursor builders created over both tables.
        /// </summary>
        private readonly QualifiedTypeCheckContext originalLevelTableContext;
        private readonly string originalTableName;
        private readonly bool isPartialHierarchy;

        /// <summary>
        /// Uses the same string as display name and column prefix. It takes the property registry,
        /// session and table name from the original level table; the registry is cast to
        /// DataPropertyRegistry.
        /// </summary>
        public CxxDataHierarchyImpl(string name, string expression, ViewHandle rowsTable, ViewHandle hierarchyTable, IDataTable originalLevelTable, List<string> levelNames, int columnNamesLevel, bool isValid, GlobalMethodRegistry globalMethodRegistry, QualifiedTypeCheckContext originalLevelTableContext, bool isPartialHierarchy = false)
            : this(name, name, expression, rowsTable, hierarchyTable, levelNames, columnNamesLevel, isValid, globalMethodRegistry, (DataPropertyRegistry)originalLevelTable.PropertyRegistry, originalLevelTable.CxxSession, originalLevelTableContext, originalLevelTable.Name, isPartialHierarchy)
        {
        }

        /// <summary>
        /// Stores arguments and sets up lazy factories only; no table is read here.
        /// </summary>
        public CxxDataHierarchyImpl(string name, string hierarchyName, string expression, ViewHandle rowsTable, ViewHandle hierarchyTable, List<string> levelNames, int columnNamesLevel, bool isValid, GlobalMethodRegistry methodRegistry, DataPropertyRegistry propertyRegistry, CxxSession session, QualifiedTypeCheckContext originalLevelTableContext, string originalTableName, bool isPartialHierarchy)
        {
            // Both tables are dereferenced by nearly every member, so null is rejected up front.
            // Other arguments are not checked here.
            Robustness.ValidateArgumentNotNull("rowsTable", rowsTable);
            Robustness.ValidateArgumentNotNull("hierarchyTable", hierarchyTable);
            this.hierarchyName = hierarchyName;
            this.rowsTable = rowsTable;
            this.hierarchyTable = hierarchyTable;
            this.levelNames = levelNames;
            this.columnNamesLevel = columnNamesLevel;
            this.hierarchyIndexColumnName = new List<string>(levelNames.Count);
            // The loop stops one short of the level count because the last level's column is added
            // below as plain Index. A single-level hierarchy therefore gets only Index.
            for (int i = 0; i < levelNames.Count - 1; i++)
            {
                this.hierarchyIndexColumnName.Add("Index" + i);
            }

            this.name = name;
            this.expression = expression;
            this.nestingMode = NestingMode.Nested;
            this.isValid = isValid;
            this.methodRegistry = methodRegistry;
            this.propertyRegistry = new DocumentNodeHandle<DataPropertyRegistry>(propertyRegistry);
            this.session = session;
            this.originalLevelTableContext = originalLevelTableContext;
            this.originalTableName = originalTableName;
            this.isPartialHierarchy = isPartialHierarchy;
            // Must follow the loop so the leaf-level name sits at position LevelCount - 1, where
            // leaf lookups read it.
            this.hierarchyIndexColumnName.Add("Index");
            // With PublicationOnly, concurrent first callers may each run a factory, but only one
            // result is published. A factory that throws is not cached, so the next access
            // retries. The factories read one another (roots and leaves consult nodes and level
            // info), so they run in whatever order callers trigger them.
            this.levelColumns = new Lazy<List<CxxDataColumn>>(this.BuildLevelToColumnMap, System.Threading.LazyThreadSafetyMode.PublicationOnly);
            this.labelColumns = new Lazy<List<CxxDataColumn>>(this.BuildLabelToColumnMap, System.Threading.LazyThreadSafetyMode.PublicationOnly);
            this.keyColumns = new Lazy<List<CxxDataColumn>>(this.BuildKeyToColumnMap, System.Threading.LazyThreadSafetyMode.PublicationOnly);
            this.nodes = new Lazy<ChunkedList<HierarchyNode>>(this.BuildNodeList, System.Threading.LazyThreadSafetyMode.PublicationOnly);
            this.levelInfo = new Lazy<List<LevelInfo>>(this.BuildLevelInfo, System.Threading.LazyThreadSafetyMode.PublicationOnly);
            this.rowToNodeMapping = new Lazy<List<ChunkedList<int>>>(this.BuildRowToNodeMapping, System.Threading.LazyThreadSafetyMode.PublicationOnly);
            // Rows-table row count. It sizes the per-level row-to-node lists and the row index
            // sets returned by row queries.
            this.rowCount = new Lazy<int>(this.RowsTable.GetRowCount, System.Threading.LazyThreadSafetyMode.PublicationOnly);
            this.nodeCount = new Lazy<int>(this.GetNodeCount, System.Threading.LazyThreadSafetyMode.PublicationOnly);
            this.roots = new Lazy<IndexSet>(this.BuildRoots, System.Threading.LazyThreadSafetyMode.PublicationOnly);
            this.leaves = new Lazy<IndexSet>(this.BuildLeaves, System.Threading.LazyThreadSafetyMode.PublicationOnly);
        }

        public override bool IsPartialHierarchy
        {
            get { return this.isPartialHierarchy; }
        }

        public override string Expression
        {
            get { return this.expression; }
        }

        public override bool IsValid
        {
            get { return this.isValid; }
        }

        public override string Name
        {
            get { return this.name; }
        }

        /// <summary>
        /// Built on first access; see BuildLeaves for how leaves are found with or without the node
        /// list.
        /// </summary>
        public override IndexSet Leaves
        {
            get { return this.leaves.Value; }
        }

        public override int LevelCount
        {
            get { return this.levelNames.Count; }
        }

        public override int NodeCount
        {
            get { return this.nodeCount.Value; }
        }

        public override IndexSet Roots
        {
            get { return this.roots.Value; }
        }

        public override int RowCount
        {
            get { return this.rowCount.Value; }
        }

        public override CxxTableId HierarchyTableId
        {
            // Identifies the view behind the hierarchy table, not the rows table.
            get { return this.HierarchyTable.ViewResult.ViewId; }
        }

        internal override NestingMode Nesting
        {
            // Always Nested: the constructor sets it and the field is read-only.
            get { return this.nestingMode; }
        }

        internal ViewHandle HierarchyTable
        {
            get { return this.hierarchyTable; }
        }

        private ViewHandle RowsTable
        {
            get { return this.rowsTable; }
        }

        /// <summary>
        /// Joins the values with the level delimiter. The value at position i is formatted with the
        /// level-i formatter, and a null uses that formatter's invalid text. The delimiter starts
        /// empty, so for two values the result is formatted(v0), delimiter, formatted(v1), with
        /// nothing before the first value.
        /// </summary>
        public override string FormatCategoryKey(IList<object> categoryKey)
        {
            StringBuilder nodePathValuesString = new StringBuilder();
            int levelCounter = 0;
            string delimiter = string.Empty;
            foreach (object value in categoryKey)
            {
                nodePathValuesString.Append(delimiter);
                delimiter = Properties.Resources.LevelDelimiterDisplayString;
                IDataFormatter formatter = this.GetLevelFormatter(levelCounter);
                if (value != null)
                {
                    nodePathValuesString.Append(formatter.Format(value));
                }
                else
                {
                    nodePathValuesString.Append(formatter.FormatInvalid(null));
                }

                levelCounter++;
            }

            return nodePathValuesString.ToString();
        }

        /// <summary>
        /// Returns a set sized to NodeCount; an out-of-range index gives an empty set.
        /// BuildNodeList appends a parent's children consecutively, so the range
        /// FirstChildIndex..LastChildIndex is marked directly. A leaf stores -1 for both ends, and
        /// the childIndex &gt;= 0 test ends the loop at once.
        /// </summary>
        public override Elteno.Dxp.Data.IndexSet GetChildren(int nodeIndex)
        {
            IndexSet returnvalue = new IndexSet(this.NodeCount, false);
            if (nodeIndex < 0 || nodeIndex >= this.NodeCount)
            {
                return returnvalue;
            }

            ChunkedList<HierarchyNode> nodeData = this.nodes.Value;

            for (int childIndex = nodeData[nodeIndex].FirstChildIndex; childIndex <= nodeData[nodeIndex].LastChildIndex && childIndex >= 0; childIndex++)
            {
                returnvalue[childIndex] = true;
            }

            return returnvalue;
        }

        /// <summary>
        /// Maps each requested node id to the key values on its path from the root. Ids that are
        /// not CxxHierarchyNodeId are not added to the row filter. Ids with Level -1 map to an
        /// empty path without any lookup. For the rest, RowIndex marks a hierarchy row, the
        /// hierarchy cursor is restricted to those rows, and a depth-first walk records the key
        /// path of every requested id it meets.
        /// </summary>
        public Dictionary<HierarchyNodeId, List<DistinctDataValue>> BuildNodeIdToPathMapping(HashSet<HierarchyNodeId> nodeIds)
        {
            Dictionary<HierarchyNodeId, List<DistinctDataValue>> mapping = new Dictionary<HierarchyNodeId, List<DistinctDataValue>>();
            // An empty request returns before any cursor is built.
            if (nodeIds.Count == 0)
            {
                return mapping;
            }

            // The filter is sized to the hierarchy table because it restricts the hierarchy cursor
            // built below.
            IndexSet rowIndexSet = new IndexSet(this.hierarchyTable.GetRowCount(), false);
            foreach (HierarchyNodeId nodeId in nodeIds)
            {
                CxxHierarchyNodeId cxxNodeId = nodeId as CxxHierarchyNodeId;
                if (cxxNodeId != null)
                {
                    // Level -1 ids get an empty path at once and never reach the table walk.
                    if (cxxNodeId.Level == -1)
                    {
                        mapping.Add(nodeId, new List<DistinctDataValue>());
                    }
                    else
                    {
                        int rowIndex = cxxNodeId.RowIndex;
                        // Row indexes outside the range of hierarchy rows are skipped rather than
                        // raising, so such ids get no entry.
                        if (rowIndex < rowIndexSet.Capacity)
                        {
                            rowIndexSet[rowIndex] = true;
                        }
                    }
                }
            }

            CxxHierarchyCursorBuilder builder = this.CreateHierarchyCursorBuilder();
            // Keys read during the walk become the path entries; invalid keys are stored as null.
            CxxHierarchyNodeCursorBase keyCursor = builder.CreateKeys();
            builder.Where(rowIndexSet);
            using (CxxHierarchyCursor cursor = builder.Build())
            {
                // A fresh empty list acts as the shared path stack for the recursive walk.
                BuildNodeIdToPathMapping(cursor, keyCursor, nodeIds, mapping, new List<DistinctDataValue>());
            }

            return mapping;
        }

        /// <summary>
        /// Finds the hierarchy row of the leaf whose key path equals nodePathValues, comparing
        /// level by level with object.Equals. A path whose length differs from LevelCount returns
        /// -1 before any cursor is built, and a path that matches no leaf also gives -1.
        /// </summary>
        public int GetRowIndexOf(object[] nodePathValues)
        {
            if (this.LevelCount != nodePathValues.Length)
            {
                return -1;
            }

            CxxHierarchyCursorBuilder builder = this.CreateHierarchyCursorBuilder();
            CxxHierarchyNodeCursorBase keyCursor = builder.CreateKeys();
            using (CxxHierarchyCursor cursor = builder.Build())
            {
                return GetRowIndexOf(cursor, keyCursor, nodePathValues);
            }
        }

        /// <summary>
        /// Scans the siblings at the cursor's level and compares each key with the path entry at
        /// the cursor's Level. On the first match it returns the row for a leaf, or moves down and
        /// searches the children. A non-leaf match therefore never falls back to later siblings.
        /// For path {"A","x"} it skips roots until "A", moves down, then scans A's children for
        /// "x". An invalid key compares as null.
        /// </summary>
        private static int GetRowIndexOf(CxxHierarchyCursor cxxHierarchyCursor, CxxHierarchyNodeCursorBase keyCursor, object[] nodePathValues)
        {
            while (cxxHierarchyCursor.MoveNext())
            {
                if (object.Equals(keyCursor.IsCurrentValueValid ? keyCursor.CurrentValueAsObject : null, nodePathValues[cxxHierarchyCursor.Level]))
                {
                    if (cxxHierarchyCursor.IsLeaf())
                    {
                        return cxxHierarchyCursor.CurrentRowIndex;
                    }

                    cxxHierarchyCursor.MoveDown();
                    return GetRowIndexOf(cxxHierarchyCursor, keyCursor, nodePathValues);
                }
            }

            return -1;
        }

        /// <summary>
        /// Reads a single value at the node's LastRow, a hierarchy row the node covers. The label
        /// column is used when the level has one; otherwise the level column value is formatted.
        /// Invalid values get the relevant formatter's invalid text.
        /// </summary>
        public override string GetFormattedNodeValue_POOR_PERFORMANCE(int nodeIndex)
        {
            ChunkedList<HierarchyNode> nodeData = this.nodes.Value;
            int level = nodeData[nodeIndex].LevelNumber;
            int row = nodeData[nodeIndex].LastRow;
            CxxDataColumn labelColumn = this.labelColumns.Value[level];
            if (labelColumn != null)
            {
                // Label columns are read as string values, and the label column's own formatter
                // supplies the invalid text.
                DataValue<string> value = (DataValue<string>)labelColumn.RowValues.GetValue_POOR_PERFORMANCE(row);
                return value.HasValidValue
                    ? value.ValidValue
                    : labelColumn.Properties.Formatter.FormatInvalid(null);
            }

            CxxDataColumn currentLevelColumn = this.levelColumns.Value[level];
            IDataFormatter formatter = currentLevelColumn.Properties.Formatter;
            DataValue value2 = currentLevelColumn.RowValues.GetValue_POOR_PERFORMANCE(row);
            return value2.HasValidValue
                ? formatter.Format(value2.ValidValue)
                : formatter.FormatInvalid(null);
        }

        /// <summary>
        /// Returns a list aligned with nodeIndices: position i holds the text for nodeIndices[i].
        /// Work is grouped by level. For each distinct level, one filtered cursor reads only the
        /// hierarchy rows those nodes end on, and each row's text is written to every position that
        /// asked for it. With formatInvalidValues false, invalid values become null.
        /// </summary>
        public override IList<string> GetFormattedNodeValues(IList<int> nodeIndices, bool formatInvalidValues)
        {
            var nodeCount = nodeIndices.Count;
            IList<string> returnValues = new ChunkedList<string>(nodeCount);
            var nodeData = this.nodes.Value;
            IndexSet levels = new IndexSet(this.levelColumns.Value.Count, false);
            foreach (var nodeIndex in nodeIndices)
            {
                // Null placeholders let positions be filled in any order as rows are read.
                returnValues.Add(null);
                int level = nodeData[nodeIndex].LevelNumber;
                levels[level] = true;
            }

            foreach (var level in levels)
            {
                CxxDataColumn labelColumn = this.labelColumns.Value[level];
                CxxDataColumn currentLevelColumn = this.levelColumns.Value[level];
                IDataFormatter formatter = currentLevelColumn.Properties.Formatter;

                // Several positions can point at one row, for instance when a node index appears
                // twice. With nodeIndices {5, 5}, node 5's row maps to positions [0, 1].
                Dictionary<int, IList<int>> rowToNodeMap = new Dictionary<int, IList<int>>();
                IndexSet rows = new IndexSet(currentLevelColumn.RowValues.Count, false);
                for (var i = 0; i < nodeCount; i++)
                {
                    if (nodeData[nodeIndices[i]].LevelNumber == level)
                    {
                        int row = nodeData[nodeIndices[i]].LastRow;
                        rows[row] = true;
                        if (!rowToNodeMap.ContainsKey(row))
                        {
                            rowToNodeMap.Add(row, new ChunkedList<int>());
                        }

                        rowToNodeMap[row].Add(i);
                    }

                    // Checks for cancellation once per request entry per level, so a large request
                    // can be abandoned part-way.
                    ProgressService.CurrentProgress.CheckCancel();
                }
                // Reads from the label column when present and from the level column otherwise;
                // the cursor context comes from the same column.
                DataRowCursorBuilder cursorBuilder = new DataRowCursorBuilder((labelColumn ?? currentLevelColumn).CursorContext);
                var labelCursor = cursorBuilder.CreateFormatted((labelColumn ?? currentLevelColumn), formatInvalidValues, false);
                cursorBuilder.Where(rows);
                var indexCursor = cursorBuilder.CreateRowIndex();
                using (DataRowCursor2 rowCursor = cursorBuilder.Build())
                {
                    while (rowCursor.MoveNext())
                    {
                        // The filter was built from the same rows used as keys in rowToNodeMap,
                        // and each row's positions all receive its text.
                        foreach (int i in rowToNodeMap[indexCursor.CurrentValue])
                        {
                            if (labelCursor.IsCurrentValueValid)
                            {
                                returnValues[i] = labelCursor.CurrentValue;
                            }
                            else if (formatInvalidValues)
                            {
                                returnValues[i] = formatter.FormatInvalid(null);
                            }
                            else
                            {
                                returnValues[i] = null;
                            }
                        }
                    }
                }
            }

            return returnValues;
        }

        /// <summary>
        /// Yields one text per requested node, grouped by level in ascending order and, within a
        /// level, in hierarchy-row order. BuildNodeList numbers lower levels first and a level's
        /// nodes in row order, and distinct nodes of one level end on distinct rows. The output
        /// therefore follows ascending node index, the order nodeIndices iterates in. Being an
        /// iterator, it reads nothing until enumerated. Invalid values always get the invalid text
        /// here.
        /// </summary>
        public override IEnumerable<string> GetFormattedNodeValues(IndexSet nodeIndices)
        {
            ChunkedList<HierarchyNode> nodeData = this.nodes.Value;
            IndexSet levels = new IndexSet(this.levelColumns.Value.Count, false);
            foreach (var nodeIndex in nodeIndices)
            {
                int level = nodeData[nodeIndex].LevelNumber;
                levels[level] = true;
            }

            foreach (var level in levels)
            {
                CxxDataColumn labelColumn = this.labelColumns.Value[level];
                CxxDataColumn currentLevelColumn = this.levelColumns.Value[level];
                IDataFormatter formatter = currentLevelColumn.Properties.Formatter;
                IndexSet rows = new IndexSet(currentLevelColumn.RowValues.Count, false);
                foreach (var nodeIndex in nodeIndices)
                {
                    if (nodeData[nodeIndex].LevelNumber == level)
                    {
                        rows[nodeData[nodeIndex].LastRow] = true;
                    }
                }

                var cursorBuilder = new DataRowCursorBuilder((labelColumn ?? currentLevelColumn).CursorContext);
                var formattedValueCursor = cursorBuilder.CreateFormatted((labelColumn ?? currentLevelColumn), true, false);
                cursorBuilder.Where(rows);
                using (DataRowCursor2 rowCursor = cursorBuilder.Build())
                {
                    while (rowCursor.MoveNext())
                    {
                        if (formattedValueCursor.IsCurrentValueValid)
                        {
                            yield return formattedValueCursor.CurrentValue;
                        }
                        else
                        {
                            yield return formatter.FormatInvalid(null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same per-level, row-ordered scheme as the IndexSet overload of
        /// GetFormattedNodeValues, but yields the raw DataValue of the level column. Nothing is
        /// read until the result is enumerated.
        /// </summary>
        public override IEnumerable<DataValue> GetNodeValues(IndexSet nodeIndices)
        {
            ChunkedList<HierarchyNode> nodeData = this.nodes.Value;
            IndexSet levels = new IndexSet(this.levelColumns.Value.Count, false);
            foreach (var nodeIndex in nodeIndices)
            {
                int level = nodeData[nodeIndex].LevelNumber;
                levels[level] = true;
            }

            foreach (var level in levels)
            {
                CxxDataColumn currentLevelColumn = this.levelColumns.Value[level];
                IndexSet rows = new IndexSet(currentLevelColumn.RowValues.Count, false);
                foreach (var nodeIndex in nodeIndices)
                {
                    if (nodeData[nodeIndex].LevelNumber == level)
                    {
                        rows[nodeData[nodeIndex].LastRow] = true;
                    }
                }

                var cursorBuilder = new DataRowCursorBuilder(currentLevelColumn.CursorContext);
                cursorBuilder.Where(rows);
                IDataRowCompatibleCursor valueCursor = cursorBuilder.Create(currentLevelColumn);
                using (DataRowCursor2 rowCursor = cursorBuilder.Build())
                {
                    while (rowCursor.MoveNext())
                    {
                        yield return valueCursor.CurrentDataValueDoNotUse;
                    }
                }
            }
        }

        /// <summary>
        /// Reads every level's key at one hierarchy row and leaves null where a key is invalid; the
        /// array has one entry per key column, that is per level.
        /// </summary>
        public override object[] GetHierarchyLevelValuesForHierarchyRowIndex(int hierarchyRowIndex)
        {
            var keyColumns = this.keyColumns.Value;
            int levelCount = keyColumns.Count;
            var returnValue = new object[levelCount];
            for (int level = 0; level < levelCount; level++)
            {
                var value = keyColumns[level].RowValues.GetValue_POOR_PERFORMANCE(hierarchyRowIndex);
                if (value.HasValidValue)
                {
                    returnValue[level] = value.ValidValue;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Retrieves the level of a node at the given index.
        /// </summary>
        /// <param name="nodeIndex">The zero-based index of the node.</param>
        /// <returns>Node level</returns>
        public override int GetLevel(int nodeIndex)
        {
            // Builds the node list on first call. Out-of-range indexes give -1 instead of
            // throwing.
            ChunkedList<HierarchyNode> nodeData = this.nodes.Value;
            if (nodeIndex >= nodeData.Count || nodeIndex < 0)
            {
                return -1;
            }

            return nodeData[nodeIndex].LevelNumber;
        }

        /// <summary>
        /// Gets the datatype of the column at the specified level.
        /// </summary>
        /// <param name="level">The zero-based index of the level.</param>
        /// <returns>The datatype.</returns>
        public override DataType GetLevelDataType(int level)
        {
            return this.levelColumns.Value[level].Properties.DataType;
        }

        /// <summary>
        /// Gets the connection between a hierarchy level and a column or expression.
        /// </summary>
        /// <param name="level">The zero-based index of the level.</param>
        /// <returns>The connection between the hierarchy level and the column or expression.</returns>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if the level index does not correspond with a level.</exception>
        public override ColumnOrigin GetLevelOrigin(int level)
        {
            return this.levelColumns.Value[level].ColumnOrigin;
        }

        /// <summary>
        /// Gets the datatype for the hierarchy level keys.
        /// </summary>
        /// <param name="level">The zero-based index of the level.</param>
        /// <returns>The datatype.</returns>
        public override DataType GetLevelKeyDataType(int level)
        {
            // Uses the key column, which is the level column itself when the hierarchy table has
            // no Key{i}; in that case this equals GetLevelDataType.
            return this.keyColumns.Value[level].Properties.DataType;
        }

        /// <summary>
        /// Gets the formatter for a level.
        /// </summary>
        /// <param name="level">The level for which to retrieve the formatter.</param>
        /// <returns>The formatter.</returns>
        public override IDataFormatter GetLevelFormatter(int level)
        {
            return this.levelColumns.Value[level].Properties.Formatter;
        }

        /// <summary>
        /// Gets the name of a level's underlying column (the one produced by the Expression Language)
        /// </summary>
        /// <param name="level">The level for which to retrieve the column name</param>
        /// <returns>The column name</returns>
        public QualifiedName GetLevelColumnName(int level)
        {
            // The second part of the qualified name is left null.
            return new QualifiedName(this.levelColumns.Value[level].Properties.Name, null);
        }

        /// <summary>
        /// Gets the name of a level key's underlying column (the one produced by the Expression Language)
        /// </summary>
        /// <param name="level">The level for which to retrieve the key column name</param>
        /// <returns>The key column name</returns>
        public QualifiedName GetLevelKeyColumnName(int level)
        {
            return new QualifiedName(this.keyColumns.Value[level].Properties.Name, null);
        }

        /// <summary>
        /// Returns the name of the specified hierarchy level.
        /// </summary>
        /// <param name="level">Level index</param>
        /// <returns>Level name</returns>
        public override string GetLevelName(int level)
        {
            return this.levelNames[level];
        }

        /// <summary>
        /// Returns the level used as the column names on a coordinate axis.
        /// </summary>
        /// <returns>The level index</returns>
        public override int GetColumnNamesLevel()
        {
            return this.columnNamesLevel;
        }

        /// <summary>
        /// Returns the name of the specified hierarchy level, formatted for display.
        /// </summary>
        /// <param name="level"> Level index </param>
        /// <returns> Level name formatted for display </returns>
        public override string GetLevelDisplayName(int level)
        {
            // Display name and level name are the same here.
            return GetLevelName(level);
        }

        /// <summary>
        /// Returns the node at a level for a rows-table row; either argument out of range gives -1.
        /// The first call builds the full row-to-node mapping for every level.
        /// </summary>
        public override int GetNode(int rowIndex, int level)
        {
            if (rowIndex < 0 || rowIndex >= this.RowCount)
            {
                return -1;
            }

            if (level < 0 || level >= this.LevelCount)
            {
                return -1;
            }

            return this.rowToNodeMapping.Value[level][rowIndex];
        }

        /// <summary>
        /// Starts at the node and prepends each ancestor, so node 7 under node 2 under root 0 gives
        /// [v0].[v2].[v7]. Each step reads one value through the slow per-row access.
        /// </summary>
        public override string GetNodePathDO_NOT_USE(int nodeIndex)
        {
            StringBuilder nodePathValuesString = new StringBuilder();
            int nodeCounter = nodeIndex;
            nodePathValuesString.Append("[" + this.GetFormattedNodeValue_POOR_PERFORMANCE(nodeCounter) + "]");
            while (this.HasParent(nodeCounter))
            {
                nodeCounter = this.GetParent(nodeCounter);
                nodePathValuesString.Insert(0, "[" + this.GetFormattedNodeValue_POOR_PERFORMANCE(nodeCounter) + "].");
            }

            return nodePathValuesString.ToString();
        }

        /// <summary>
        /// Takes a leaf node index; GetNodePath converts it to a hierarchy row before reading the
        /// level values.
        /// </summary>
        public override object[] GetNodePathValues(int leafNodeIndex)
        {
            return this.GetNodePath(leafNodeIndex, this.levelColumns.Value);
        }

        /// <summary>
        /// Reads key columns, which are the level columns wherever no Key{i} exists.
        /// </summary>
        public override object[] GetNodePathKeys(int leafNodeIndex)
        {
            return this.GetNodePath(leafNodeIndex, this.keyColumns.Value);
        }

        /// <summary>
        /// Unfiltered: one array per hierarchy row, and so per leaf, in row order.
        /// </summary>
        public override IEnumerable<object[]> GetNodePathValues()
        {
            return this.GetNodePaths(this.levelColumns.Value);
        }

        public override IEnumerable<object[]> GetNodePathKeys()
        {
            return this.GetNodePaths(this.keyColumns.Value);
        }

        public override IEnumerable<object[]> GetNodePathValues(IndexSet leafNodes)
        {
            return this.GetNodePaths(leafNodes, this.levelColumns.Value);
        }

        public override IEnumerable<object[]> GetNodePathKeys(IndexSet leafNodes)
        {
            return this.GetNodePaths(leafNodes, this.keyColumns.Value);
        }

        /// <summary>
        /// Yields, for each selected leaf or for every leaf when no filter applies, the key array
        /// and one display string. The string is the per-level labels joined by the level
        /// delimiter. A label comes from the label column where there is one and from the formatted
        /// level column otherwise.
        /// </summary>
        public override IEnumerable<KeyValuePair<object[], string>> GetNodePathKeysFormatted(IndexSet leafNodeIndexes)
        {
            // Null means no filter; otherwise the set holds hierarchy-row positions, not node
            // indexes.
            IndexSet leafIndexInZeroBasedNumbering = this.GetZeroBasedLeafIndexes(leafNodeIndexes);
            int levelCount = this.keyColumns.Value.Count;

            // The cursor context must list every column a cursor reads: the level column, the key
            // column when it is a different object, and the label column when present. That is up
            // to three per level.
            var cursorColumns = new List<CxxDataColumn>(3 * levelCount);
            var keyColumns = this.keyColumns.Value;
            var levelColumns = this.levelColumns.Value;
            var labelColumns = this.labelColumns.Value;

            for (int i = 0; i < levelCount; ++i)
            {
                cursorColumns.Add(levelColumns[i]);
                // Reference comparison suffices because BuildKeyToColumnMap reuses the level
                // column object when no Key{i} exists, so the same column is not listed twice.
                if (keyColumns[i] != levelColumns[i]) { cursorColumns.Add(keyColumns[i]); }
                if (labelColumns[i] != null) { cursorColumns.Add(labelColumns[i]); }
            }

            var builder = new DataRowCursorBuilder(DataRowCursorBuilderContext.CreateWithInventedTableName(
                this.originalLevelTableContext.PropertyRegistry,
                this.originalLevelTableContext.GlobalMethodRegistry,
                cursorColumns.ToArray()));

            var keyCursors = new List<IDataRowCompatibleCursor>(levelCount);
            var labelCursors = new List<IDataRowCompatibleCursor<string>>(levelCount);
            for (int i = 0; i < levelCount; ++i)
            {
                keyCursors.Add(builder.Create(keyColumns[i]));
                labelCursors.Add(builder.CreateFormatted(labelColumns[i] ?? levelColumns[i], true, false));
            }

            if (leafIndexInZeroBasedNumbering != null)
            {
                builder.Where(leafIndexInZeroBasedNumbering);
            }

            using (DataRowCursor2 rowCursor = builder.Build())
            {
                var path = new List<string>();
                // Invalid labels use the string type's invalid text rather than a level formatter.
                IDataFormatter defaultFormatter = DataType.String.Formatter;
                while (rowCursor.MoveNext())
                {
                    // Each row gets a new keys array because the array is handed to the caller.
                    // The path list is reused because it is joined into a string before the yield.
                    var keys = new object[levelCount];
                    path.Clear();
                    for (int i = 0; i < levelCount; ++i)
                    {
                        if (keyCursors[i].IsCurrentValueValid) { keys[i] = keyCursors[i].CurrentValueAsObject; }
                        path.Add(labelCursors[i].IsCurrentValueValid
                                    ? labelCursors[i].CurrentValue
                                    : defaultFormatter.FormatInvalid(null));
                    }
                    var pathKey = string.Join(Elteno.Dxp.Data.Properties.Resources.LevelDelimiterDisplayString, path);
                    yield return new KeyValuePair<object[], string>(keys, pathKey);
                }
            }
        }

        /// <summary>
        /// Works like GetNodeValues but reads key columns and yields null for invalid keys; it is
        /// lazy in the same way.
        /// </summary>
        public override IEnumerable<object> GetNodeKeys(IndexSet nodes)
        {
            ChunkedList<HierarchyNode> nodeData = this.nodes.Value;
            IndexSet levels = new IndexSet(this.keyColumns.Value.Count, false);
            foreach (var nodeIndex in nodes)
            {
                int level = nodeData[nodeIndex].LevelNumber;
                levels[level] = true;
            }

            foreach (var level in levels)
            {
                CxxDataColumn currentLevelColumn = this.keyColumns.Value[level];
                IndexSet rows = new IndexSet(currentLevelColumn.RowValues.Count, false);
                foreach (var nodeIndex in nodes)
                {
                    if (nodeData[nodeIndex].LevelNumber == level)
                    {
                        rows[nodeData[nodeIndex].LastRow] = true;
                    }
                }

                var cursorBuilder = new DataRowCursorBuilder(currentLevelColumn.CursorContext);
                cursorBuilder.Where(rows);
                IDataRowCompatibleCursor valueCursor = cursorBuilder.Create(currentLevelColumn);
                using (DataRowCursor2 rowCursor = cursorBuilder.Build())
                {
                    while (rowCursor.MoveNext())
                    {
                        yield return valueCursor.IsCurrentValueValid ? valueCursor.CurrentValueAsObject : null;
                    }
                }
            }
        }

        /// <summary>
        /// Unwraps the node's level value and gives null when it is invalid.
        /// </summary>
        public override object GetNodeValue_POOR_PERFORMANCE(int nodeIndex)
        {
            DataValue value = GetNodeDataValue_POOR_PERFORMANCE(nodeIndex);
            return value.HasValidValue ? value.ValidValue : null;
        }

        /// <summary>
        /// Reads the level column at the node's LastRow through per-row access.
        /// </summary>
        public override DataValue GetNodeDataValue_POOR_PERFORMANCE(int nodeIndex)
        {
            ChunkedList<HierarchyNode> nodeData = this.nodes.Value;
            int level = nodeData[nodeIndex].LevelNumber;
            int row = nodeData[nodeIndex].LastRow;
            return this.levelColumns.Value[level].RowValues.GetValue_POOR_PERFORMANCE(row);
        }

        /// <summary>
        /// Given a level index, this function will return the nodes for the level.
        /// </summary>
        /// <param name="levelIndex">Zero-based index of the level in the hierarchy.</param>
        /// <returns>An index set containing the node indexes. If the index is out of bounds, the index set may be empty.</returns>
        public override IndexSet GetNodesForLevel(int levelIndex)
        {
            // Only middle levels get a fresh set from the level ranges. Level 0 and the last level
            // return the cached Roots and Leaves sets, which are marked read-only.
            IndexSet nodes = new IndexSet(this.NodeCount, false);
            if (levelIndex < 0 || levelIndex >= this.LevelCount)
            {
                return nodes; // Panic!
            }
            else if (levelIndex == 0)
            {
                return this.Roots;
            }
            else if (levelIndex == (this.LevelCount - 1))
            {
                return this.Leaves;
            }

            LevelInfo levelToInspect = this.levelInfo.Value[levelIndex];
            // Marks NodeCount consecutive indexes from NodeIndexStart; a level spanning nodes 2..5
            // gives 2, 3, 4, 5.
            nodes.AddIndexes(levelToInspect.NodeIndexStart, levelToInspect.NodeCount);

            return nodes;
        }

        /// <summary>
        /// Given a rowindex, this function will decode the index to the corresponding hierarchy node.
        /// </summary>
        /// <param name="rowIndexes">Index set of rows to decode</param>
        /// <returns>The node indexes for all nodes associated with the rows.</returns>
        public override IndexSet GetNodesForRows(IndexSet rowIndexes)
        {
            // A zero-capacity row set yields an empty set sized to NodeCount; a hierarchy without
            // nodes yields a default IndexSet.
            if (rowIndexes.Capacity == 0)
            {
                return new IndexSet(this.NodeCount, false);
            }

            if (this.NodeCount == 0)
            {
                return new IndexSet();
            }

            IndexSetBuilder resultIndices = new IndexSetBuilder(this.NodeCount);

            // When every row is wanted and the mapping is not cached yet, the rows table is
            // streamed once and every valid index at every level is added. This avoids building
            // the per-row mapping just for this query. Otherwise the cached mapping is used and is
            // built if needed.
            if (rowIndexes.IsFull && !this.rowToNodeMapping.IsValueCreated)
            {
                DataRowCursorBuilder dataRowCursorBuilder = new DataRowCursorBuilder(this.RowsTable.ViewResult, new ResultProperties(), this.originalLevelTableContext.PropertyRegistry, this.originalLevelTableContext.GlobalMethodRegistry, this.originalLevelTableContext.Session);
                List<ExpressionCursor<int>> cursors = new List<ExpressionCursor<int>>(this.hierarchyIndexColumnName.Count);
                foreach (string columnName in this.hierarchyIndexColumnName)
                {
                    CxxDataColumn column = this.RowsTable[this.hierarchyName + "_" + columnName];
                    cursors.Add(dataRowCursorBuilder.Create<int>(column));
                }

                using (var cursor = dataRowCursorBuilder.Build())
                {
                    while (cursor.MoveNext())
                    {
                        // levelNames.Count equals the number of index columns, so i covers every
                        // cursor.
                        for (int i = 0; i < this.levelNames.Count; i++)
                        {
                            var indexCursor = cursors[i];
                            if (indexCursor.IsCurrentValueValid)
                            {
                                resultIndices.AddIndex(indexCursor.CurrentValue);
                            }
                        }
                    }
                }
            }
            else
            {
                // Each selected row adds its node at every level; the result is a set, so rows
                // sharing a node mark it once.
                foreach (ChunkedList<int> rowToNode in this.rowToNodeMapping.Value)
                {
                    foreach (int index in rowIndexes)
                    {
                        resultIndices.AddIndex(rowToNode[index]);
                    }
                }
            }

            return resultIndices.Build();
        }

        /// <summary>
        /// Retrieves the parent of a Hierarchy node.
        /// </summary>
        /// <param name="nodeIndex">The zero-based index of the node to look up.</param>
        /// <returns>The parent node or -1 if the node is out of range.</returns>
        public override int GetParent(int nodeIndex)
        {
            if (nodeIndex < 0 || nodeIndex >= this.NodeCount)
            {
                return -1;
            }

            ChunkedList<HierarchyNode> nodeData = this.nodes.Value;

            // Roots store -1 because BuildNodeList sets ParentIndex from a pointer that is -1
            // while level 0 is built.
            return nodeData[nodeIndex].ParentIndex;
        }

        /// <summary>
        /// Retrieves a set of row indexes corresponding to the specified node index.
        /// </summary>
        /// <param name="nodeIndex">The zero-based index of the node to look up.</param>
        /// <returns>An <see cref="IndexSet"/> containing the row indexes.</returns>
        public override IndexSet GetRowsForNode(int nodeIndex)
        {
            if (nodeIndex < 0 || nodeIndex >= this.NodeCount)
            {
                return new IndexSet(this.RowCount, false); // Panic!
            }

            // Row indexes are positions in the level's row-to-node list, so one full pass over
            // RowCount entries finds every row of the node.
            IndexSetBuilder returnValue = new IndexSetBuilder(this.RowCount);
            int level = this.nodes.Value[nodeIndex].LevelNumber;

            // Get row to node mapping for the corresponding level
            ChunkedList<int> currentRowToNodeMapping = this.rowToNodeMapping.Value[level];

            int index = 0;
            foreach (int n in currentRowToNodeMapping)
            {
                if (n == nodeIndex)
                {
                    returnValue.AddIndex(index);
                }

                index++;
            }

            return returnValue.Build();
        }

        /// <summary>
        /// Collects one leaf's rows-table rows without building the node list or row mapping. When
        /// both caches already exist, it defers to GetRowsForNode. Otherwise it filters the leaf
        /// index column for rows equal to leafNodeIndex.
        /// </summary>
        public override IndexSet GetRowsForLeafNodeWithoutCaching(int leafNodeIndex)
        {
            if (leafNodeIndex < 0 || leafNodeIndex >= this.NodeCount)
            {
                return new IndexSet(this.RowCount, false); // Panic!
            }

            if (this.nodes.IsValueCreated && this.rowToNodeMapping.IsValueCreated)
            {
                return this.GetRowsForNode(leafNodeIndex);
            }

            IndexSetBuilder returnValue = new IndexSetBuilder(this.RowCount);

            // The last entry of hierarchyIndexColumnName is the leaf-level column, found in the
            // rows table under the hierarchy-name prefix.
            string leafNodeIndexColumnName = this.hierarchyIndexColumnName[this.LevelCount - 1];

            CxxDataColumn leafNodeIndexColumn = this.RowsTable[this.hierarchyName + "_" + leafNodeIndexColumnName];

            var context = new QualifiedTypeCheckContext(this.methodRegistry, this.propertyRegistry.Node, this.session);

            // A new GUID gives a table name unique to this query, and the context exposes only the
            // leaf index column under it.
            string invented = Guid.NewGuid().ToString();
            context.AddColumnAsTable(invented, leafNodeIndexColumn);
            // The metadata describes the same one-column table so the cursor builder can resolve
            // it by the invented name.
            var builder = new MetadataBuilder(this.propertyRegistry.Node);
            builder.AddEmpty(invented, leafNodeIndexColumn.TableId)
               .AddExtraColumn(leafNodeIndexColumn.Properties.Name, leafNodeIndexColumn.Properties, leafNodeIndexColumn.Id);

            var cursorBuilder = new DataRowCursorBuilder(context, invented, builder);

            var rowIndexCursor = cursorBuilder.CreateRowIndex();
            cursorBuilder.WhereColumnIs(leafNodeIndexColumn, leafNodeIndex);

            using (var rowCursor = cursorBuilder.Build())
            {
                while (rowCursor.MoveNext())
                {
                    returnValue.AddIndex(rowIndexCursor.CurrentValue);
                }
            }

            return returnValue.Build();
        }

        /// <summary>
        /// Returns one row set per leaf, ordered by leaf node index, with slot = node index minus
        /// the first leaf index. If leaves start at node 4, rows of node 6 go to slot 2. Rows are
        /// added in row order, from the cached mapping when it exists and otherwise by streaming
        /// the leaf index column.
        /// </summary>
        public override IList<IndexSet> GetRowsForLeaves()
        {
            int rowCount = this.RowCount;
            int leafCount = this.Leaves.Count;
            var returnValue = new ChunkedList<IndexSetBuilder>(leafCount);
            for (int i = 0; i < leafCount; ++i)
            {
                returnValue.Add(new IndexSetBuilder(rowCount));
            }

            int level = this.LevelCount - 1;
            int firstLeafNode = this.Leaves.First;

            if (this.rowToNodeMapping.IsValueCreated)
            {
                ChunkedList<int> currentRowToNodeMapping = this.rowToNodeMapping.Value[level];
                int rowIndex = 0;
                foreach (int nodeIndex in currentRowToNodeMapping)
                {
                    returnValue[nodeIndex - firstLeafNode].AddIndex(rowIndex++);
                }
            }
            else
            {
                string leafNodeIndexColumnName = this.hierarchyIndexColumnName[level];
                CxxDataColumn leafNodeIndexColumn = this.RowsTable[this.hierarchyName + "_" + leafNodeIndexColumnName];
                var builder = new DataRowCursorBuilder(leafNodeIndexColumn.CursorContext);
                var leafIndexCursor = builder.Create<int>(leafNodeIndexColumn);

                int rowIndex = 0;
                using (var rowCursor = builder.Build())
                {
                    while (rowCursor.MoveNext())
                    {
                        returnValue[leafIndexCursor.CurrentValue - firstLeafNode].AddIndex(rowIndex++);
                    }
                }
            }

            var finalReturnValue = new ChunkedList<IndexSet>(leafCount);
            foreach (var indexSetBuilder in returnValue)
            {
                finalReturnValue.Add(indexSetBuilder.Build());
            }

            return finalReturnValue;
        }

        /// <summary>
        /// Returns a read-only row set for each selected leaf, keyed by leaf node index; selected
        /// leaves without rows get an empty set. Each row's leaf is tested against the selection,
        /// so unselected leaves cost only that test.
        /// </summary>
        public override Dictionary<int, IndexSet> GetRowsForSelectedLeavesWithoutCaching(IndexSet selectedLeafNodes)
        {
            var values = new Dictionary<int, IndexSetBuilder>();
            int rowCount = this.RowCount;
            foreach (int index in selectedLeafNodes)
            {
                values.Add(index, new IndexSetBuilder(rowCount));
            }

            string leafNodeIndexColumnName = this.hierarchyIndexColumnName[this.LevelCount - 1];
            CxxDataColumn leafNodeIndexColumn = this.RowsTable[this.hierarchyName + "_" + leafNodeIndexColumnName];
            var builder = new DataRowCursorBuilder(leafNodeIndexColumn.CursorContext);
            var leafIndexCursor = builder.Create<int>(leafNodeIndexColumn);
            int rowIndex = 0;
            using (var rowCursor = builder.Build())
            {
                while (rowCursor.MoveNext())
                {
                    if (selectedLeafNodes[leafIndexCursor.CurrentValue])
                    {
                        values[leafIndexCursor.CurrentValue].AddIndex(rowIndex);
                    }

                    // Incremented outside the if so rowIndex keeps matching the rows-table
                    // position for every row.
                    rowIndex++;
                }
            }

            return values.ToDictionary(pair => pair.Key, pair => pair.Value.Build().SetReadOnly());
        }

        /// <summary>
        /// A single-level hierarchy needs one pass over the rows, testing each row's node against
        /// the set. With more levels, each requested node costs a full pass over its level's
        /// mapping, so cost grows with node count times RowCount. Both paths return a read-only
        /// set.
        /// </summary>
        public override IndexSet GetRowsForNodes(IndexSet nodeIndexes)
        {
            var returnValues = new IndexSetBuilder(this.RowCount);
            if (this.LevelCount == 1)
            {
                var currentRowToNodeMapping = this.rowToNodeMapping.Value[0];
                int rowIndex = 0;
                foreach (int n in currentRowToNodeMapping)
                {
                    if (nodeIndexes.Contains(n))
                    {
                        returnValues.AddIndex(rowIndex);
                    }

                    rowIndex++;
                }

                return returnValues.Build().SetReadOnly();
            }

            foreach (int i in nodeIndexes)
            {
                int level = this.nodes.Value[i].LevelNumber;
                var currentRowToNodeMapping = this.rowToNodeMapping.Value[level];
                int rowIndex = 0;
                foreach (int n in currentRowToNodeMapping)
                {
                    if (n == i)
                    {
                        returnValues.AddIndex(rowIndex);
                    }

                    rowIndex++;
                }
            }

            return returnValues.Build().SetReadOnly();
        }

        /// <summary>
        /// Retrieves whether a hierarchy node has a parent.
        /// </summary>
        /// <param name="nodeIndex">The zero-based index of the node to look up.</param>
        /// <returns><code>true</code> if the node has a parent; otherwise <code>false</code>. Returns false if the node index is out of range.</returns>
        public override bool HasParent(int nodeIndex)
        {
            if (nodeIndex < 0 || nodeIndex >= this.NodeCount)
            {
                return false;
            }

            ChunkedList<HierarchyNode> nodeData = this.nodes.Value;
            return nodeData[nodeIndex].ParentIndex != -1;
        }

        /// <summary>
        /// Retrieves whether a hierarchy node is a leaf. That means it does not have any children.
        /// </summary>
        /// <remarks>
        /// If the NodeCount is 0 or the node index is out of range, <code>true</code> is returned.
        /// </remarks>
        /// <param name="nodeIndex">The zero-based index of the node to look up.</param>
        /// <returns><code>true</code> if the node is a leaf; otherwise <code>false</code>.</returns>
        public override bool IsLeaf(int nodeIndex)
        {
            if (nodeIndex < 0 || nodeIndex >= this.NodeCount)
            {
                return true;
            }

            // With one level every node is a leaf, so this returns without touching Leaves.
            if (this.LevelCount == 1)
            {
                return true;
            }

            return this.Leaves[nodeIndex];
        }

        /// <summary>
        /// Returns the other nodes with the same parent: for a root, every other root; otherwise
        /// the parent's other children. With no nodes the result is an empty set.
        /// </summary>
        public override IndexSet Siblings(int nodeIndex)
        {
            IndexSet returnValue = new IndexSet(this.NodeCount, false);
            if (this.NodeCount > 0)
            {
                if (!this.HasParent(nodeIndex))
                {
                    returnValue = this.Roots.AsWritable();

                    // The supplied node is a root, so it is not a sibling.
                    returnValue[nodeIndex] = false;
                }
                else
                {
                    int parent = this.GetParent(nodeIndex);
                    returnValue = this.GetChildren(parent).AsWritable();

                    // The supplied node is a child, so it is not a sibling.
                    returnValue[nodeIndex] = false;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Position of the node's value among its level column's distinct values, found with
        /// IndexOf; an out-of-range node gives -1.
        /// </summary>
        public override int ValueIndex_POOR_PERFORMANCE(int nodeIndex)
        {
            if (nodeIndex < 0 || nodeIndex >= this.NodeCount)
            {
                return -1; // Panic!
            }

            object value = this.GetNodeValue_POOR_PERFORMANCE(nodeIndex);
            int level = this.GetLevel(nodeIndex);
            return this.levelColumns.Value[level].DistinctValues.IndexOf(value);
        }

        /// <summary>
        /// Translates a key into its display value at a level. If the key and level columns share a
        /// name (ignoring case), the key is the value. Otherwise it scans the key column for the
        /// first equal key and returns the level column's value at that row, so key 42 found in row
        /// 3 returns row 3's level value. When no row matches, i passes the last row and the key
        /// itself is returned.
        /// </summary>
        public override object GetValueForKey_POOR_PERFORMANCE(object key, int level)
        {
            var keyColumns = this.keyColumns.Value;
            var levelColumns = this.levelColumns.Value;
            if (keyColumns[level].Properties.Name.Equals(levelColumns[level].Properties.Name, StringComparison.OrdinalIgnoreCase))
            {
                return key;
            }

            var keyColumn = keyColumns[level];
            int i = 0;
            var builder = new DataRowCursorBuilder(keyColumn.CursorContext);
            var keyCursor = builder.Create(keyColumn);
            using (var rowCursor = builder.Build())
            {
                while (rowCursor.MoveNext())
                {
                    // object.Equals on boxed values also compares types, so the key must have the
                    // column's value type to match.
                    if (object.Equals(key, keyCursor.CurrentValueAsObject))
                    {
                        break;
                    }

                    ++i;
                }
            }

            var displayColumn = levelColumns[level];
            return i < displayColumn.InternalRowValues.Count ? displayColumn.InternalRowValues[i] : key;
        }

        /// <summary>
        /// Formats a key for display. At the first row whose key equals it, the label is used, or
        /// the formatted level value when there is no label column; a null label or value gets the
        /// invalid text. If no row matches, the key is formatted with the key column's formatter,
        /// and a null key gets its invalid text.
        /// </summary>
        public override string GetFormattedValueForKey_POOR_PERFORMANCE(object key, int level)
        {
            var keyColumn = this.keyColumns.Value[level];
            int i = 0;
            var builder = new DataRowCursorBuilder(keyColumn.CursorContext);
            var keyCursor = builder.Create(keyColumn);
            using (var rowCursor = builder.Build())
            {
                while (rowCursor.MoveNext())
                {
                    if (object.Equals(key, keyCursor.CurrentValueAsObject))
                    {
                        CxxDataColumn label = this.labelColumns.Value[level];
                        if (label != null)
                        {
                            // InternalRowValues is indexed by the same counter i, so key and label
                            // come from the same hierarchy row.
                            return (string)label.InternalRowValues[i] ?? label.Properties.Formatter.FormatInvalid(null);
                        }

                        CxxDataColumn currentLevelColumn = this.levelColumns.Value[level];
                        IDataFormatter formatter = currentLevelColumn.Properties.Formatter;
                        object value = currentLevelColumn.InternalRowValues[i];
                        return value != null
                            ? formatter.Format(value)
                            : formatter.FormatInvalid(null);
                    }

                    ++i;
                }
            }

            IDataFormatter keyFormatter = keyColumn.Properties.Formatter;
            return key == null
                    ? keyFormatter.FormatInvalid(null)
                    : keyFormatter.Format(key);
        }

        /// <summary>
        /// Shares the tables, level names and registries with this instance but gets fresh lazy
        /// caches, rebuilt on first use; only name and expression change.
        /// </summary>
        internal override CxxDataHierarchy Clone(string name, string expression)
        {
            return new CxxDataHierarchyImpl(name, this.hierarchyName, expression, this.RowsTable, this.HierarchyTable, this.levelNames, this.columnNamesLevel, this.IsValid, this.methodRegistry, this.propertyRegistry.Node, this.session, this.originalLevelTableContext, this.originalTableName, this.isPartialHierarchy);
        }

        /// <summary>
        /// Returns one Range per hierarchy row, in row order, from the Min and Max columns. A row
        /// where either bound is invalid gets an invalid range, so positions stay aligned with rows
        /// and leaves.
        /// </summary>
        internal IList<Range> GetLeafIndexToRangeMapping()
        {
            var builder = new DataRowCursorBuilder(this.hierarchyTable.ViewResult, new ResultProperties(), this.originalLevelTableContext.PropertyRegistry, this.originalLevelTableContext.GlobalMethodRegistry, this.originalLevelTableContext.Session);
            CxxDataColumn min;
            this.hierarchyTable.TryGetColumn("Min", out min);
            CxxDataColumn max;
            this.hierarchyTable.TryGetColumn("Max", out max);
            var minCursor = builder.CreateNumeric(min);
            var maxCursor = builder.CreateNumeric(max);
            var ranges = new ChunkedList<Range>(this.hierarchyTable.GetRowCount());
            using (var rowCursor = builder.Build())
            {
                while (rowCursor.MoveNext())
                {
                    if (minCursor.IsCurrentValueValid && maxCursor.IsCurrentValueValid)
                    {
                        ranges.Add(new Range(minCursor.CurrentValue, maxCursor.CurrentValue));
                    }
                    else
                    {
                        ranges.Add(Range.CreateInvalidRange());
                    }
                }
            }

            return ranges;
        }

        /// <summary>
        /// Succeeds only when the rows table has both the prefixed _Min and _Max columns; otherwise
        /// both outputs are null.
        /// </summary>
        internal bool TryCreateMaxMinCursors(out ExpressionCursorBuilder<double> minCursor, out ExpressionCursorBuilder<double> maxCursor)
        {
            CxxDataColumn min;
            CxxDataColumn max;
            if (this.rowsTable.TryGetColumn(this.hierarchyName + "_Min", out min) && this.rowsTable.TryGetColumn(this.hierarchyName + "_Max", out max))
            {
                minCursor = ExpressionCursorBuilder.CreateNumeric(min);
                maxCursor = ExpressionCursorBuilder.CreateNumeric(max);
                return true;
            }

            minCursor = null;
            maxCursor = null;
            return false;
        }

        /// <summary>
        /// Unions the ranges of every leaf referenced by a valid entry in the rows table's
        /// LeafNodeIndex column, whose prefix has no underscore. Each leaf index is used directly
        /// as a position in the per-hierarchy-row range list. The union starts from InvalidRange,
        /// so with no such column, or no rows, InvalidRange is returned.
        /// </summary>
        internal Range GetActiveContinuousHierarchyNumericRange()
        {
            CxxDataColumn leafNodeIndex;
            if (this.RowsTable.TryGetColumn(this.hierarchyName + "LeafNodeIndex", out leafNodeIndex))
            {
                var builder = new DataRowCursorBuilder(leafNodeIndex.CursorContext);
                var leafNodeIndexCursor = builder.Create<int>(leafNodeIndex);
                Range range = Range.InvalidRange;
                var leafNodeToRange = this.GetLeafIndexToRangeMapping();
                using (var rowCursor = builder.Build())
                {
                    while (rowCursor.MoveNext())
                    {
                        if (leafNodeIndexCursor.IsCurrentValueValid)
                        {
                            var leafIndex = leafNodeIndexCursor.CurrentValue;
                            range = Range.SafeUnion(range, leafNodeToRange[leafIndex]);
                        }
                    }
                }

                return range;
            }

            return Range.InvalidRange;
        }

        internal override CxxDataColumn GetHierarchyLevelColumn(int level)
        {
            return this.levelColumns.Value[level];
        }

        /// <summary>
        /// Hash input is the nesting mode name followed by the hash of each level's axis column in
        /// the rows table, in level order; the hierarchy table itself does not contribute.
        /// </summary>
        internal override void AddToHashValueBuilder(Elteno.Dxp.Data.Collections.HashValueBuilder hashValueBuilder)
        {
            hashValueBuilder.Add(this.Nesting.ToString());
            for (int i = 0; i < this.LevelCount; ++i)
            {
                CxxDataColumn dataColumn = this.RowsTable[Visuals.PlotDataModelNames.GetAxisLevelColumnName(this.hierarchyName, i)];
                hashValueBuilder.Add(dataColumn.GetHashValue());
            }
        }

        internal override void GetHierarchyCursorPreRequisites(out QualifiedTypeCheckContext originalLevelTableContext, out string originalTableName)
        {
            originalLevelTableContext = this.originalLevelTableContext;
            originalTableName = this.originalTableName;
        }

        /// <summary>
        /// Wraps the rows-table axis column's properties and sets Name to the level name.
        /// </summary>
        internal override DataColumnProperties GetHierarchyLevelColumnProperties(int level)
        {
            return new DataColumnProperties(new DataProperties.WrappedPropertyContainer(this.RowsTable[Visuals.PlotDataModelNames.GetAxisLevelColumnName(this.hierarchyName, level)].Properties)) { Name = this.levelNames[level] };
        }

        /// <summary>
        /// Returns the formatter for the continuous hierarchy range.
        /// This method is different from GetLevelFormatter which gets the formatter for the hierarchy level;
        /// this method is meant for use when the hierarchy is used in a continuous manner, and would thus apply
        /// hierarchy values which include the start, but not the end of the formattable range.
        /// </summary>
        /// <returns>
        /// The formatter for the range the continuous hierarchy covers
        /// </returns>
        internal IDataFormatter GetContinuousRangeFormatter()
        {
            // Uses the formatter of the hierarchy table's Min column and returns null when that
            // column is absent.
            CxxDataColumn remoteMinColumn;
            if (this.hierarchyTable.TryGetColumn("Min", out remoteMinColumn))
            {
                return remoteMinColumn.RowValues.Formatter;
            }

            return null;
        }

        /// <summary>
        /// Adds a leaf-index cursor to the caller's builder when the rows table has the
        /// LeafNodeIndex column, whose name has no underscore after the hierarchy name.
        /// </summary>
        internal bool TryCreateLeafNodeIndexCursor(DataRowCursorBuilder cursorBuilder, out ExpressionCursor<int> cursor)
        {
            CxxDataColumn leafNodeIndex;
            if (this.RowsTable.TryGetColumn(this.hierarchyName + "LeafNodeIndex", out leafNodeIndex))
            {
                cursor = cursorBuilder.Create<int>(leafNodeIndex);
                return true;
            }

            cursor = null;
            return false;
        }

        /// <summary>
        /// Prepares a builder over the hierarchy table with one int cursor per level index column,
        /// in level order, together with the level, label and key column maps. Callers add filters
        /// and key cursors before Build.
        /// </summary>
        internal CxxHierarchyCursorBuilder CreateHierarchyCursorBuilder()
        {
            var builder = new DataRowCursorBuilder(this.hierarchyTable.ViewResult, new ResultProperties(), this.originalLevelTableContext.PropertyRegistry, this.originalLevelTableContext.GlobalMethodRegistry, this.originalLevelTableContext.Session);
            var indexCursors = new ExpressionCursor<int>[this.levelNames.Count];
            for (int i = 0; i < this.levelNames.Count; ++i)
            {
                CxxDataColumn index = this.HierarchyTable[this.hierarchyIndexColumnName[i]];
                indexCursors[i] = builder.Create<int>(index);
            }

            return new CxxHierarchyCursorBuilder(this.levelColumns.Value, this.labelColumns.Value, this.keyColumns.Value, builder, indexCursors);
        }

        /// <summary>
        /// Depth-first walk in which path works as a stack. Each node pushes its key, and a
        /// requested node stores a copy, because the list keeps changing afterwards. Children are
        /// visited between MoveDown and MoveUp, and the key is popped before the next sibling. Root
        /// A with child x gives [A] at A and [A, x] at x.
        /// </summary>
        private static void BuildNodeIdToPathMapping(CxxHierarchyCursor cxxHierarchyCursor, CxxHierarchyNodeCursorBase keyCursor, HashSet<HierarchyNodeId> nodeIds, Dictionary<HierarchyNodeId, List<DistinctDataValue>> mapping, List<DistinctDataValue> path)
        {
            while (cxxHierarchyCursor.MoveNext())
            {
                object keyValue = keyCursor.IsCurrentValueValid ? keyCursor.CurrentValueAsObject : null;
                var nodeId = cxxHierarchyCursor.Current;
                bool isLeaf = cxxHierarchyCursor.IsLeaf();
                var currentPath = new DistinctDataValue(keyValue);
                path.Add(currentPath);
                if (nodeIds.Contains(nodeId))
                {
                    mapping[nodeId] = new List<DistinctDataValue>(path);
                }

                if (!isLeaf)
                {
                    cxxHierarchyCursor.MoveDown();
                    BuildNodeIdToPathMapping(cxxHierarchyCursor, keyCursor, nodeIds, mapping, path);
                    cxxHierarchyCursor.MoveUp();
                }

                path.RemoveAt(path.Count - 1);
            }
        }

        /// <summary>
        /// Maps a leaf node index to a hierarchy row and reads each column there. With several
        /// levels, leaf indexes start at the minimum of the leaf index column, so that minimum is
        /// subtracted: leaf indexes 4..9 map to rows 0..5. With one level the index is used as the
        /// row directly.
        /// </summary>
        private object[] GetNodePath(int leafNodeIndex, List<CxxDataColumn> hierarchyLevelColumns)
        {
            int levelCount = hierarchyLevelColumns.Count;
            if (levelCount > 1)
            {
                // Find offset to hierarchy row index
                int offset = (int)this.HierarchyTable[this.hierarchyIndexColumnName[levelCount - 1]].RowValues.GetMinValue().ValidValue;
                leafNodeIndex -= offset;
            }

            var returnValues = new object[levelCount];
            for (int level = 0; level < levelCount; level++)
            {
                // Invalid values leave null in the array.
                DataValue nodeValue = hierarchyLevelColumns[level].RowValues.GetValue_POOR_PERFORMANCE(leafNodeIndex);
                if (nodeValue.HasValidValue)
                {
                    returnValues[level] = nodeValue.ValidValue;
                }
            }

            return returnValues;
        }

        /// <summary>
        /// Reads every row of the given columns and yields one array per row. The DataValueCursor
        /// instances are kept in a list so each row's values are read in column order.
        /// </summary>
        private IEnumerable<object[]> GetNodePaths(List<CxxDataColumn> hierarchyLevelColumns)
        {
            var cursors = new List<DataValueCursor>(hierarchyLevelColumns.Count);
            var cursorBuilder = new DataRowCursorBuilder(DataRowCursorBuilderContext.CreateWithInventedTableName(
                this.originalLevelTableContext.PropertyRegistry,
                this.originalLevelTableContext.GlobalMethodRegistry,
                hierarchyLevelColumns.ToArray())); // Only this variation has the correct, invented, table name.

            foreach (CxxDataColumn column in hierarchyLevelColumns)
            {
                var cursor = DataValueCursor.Create(column);
                cursors.Add(cursor);
                cursorBuilder.Add(cursor);
            }

            int levelCount = hierarchyLevelColumns.Count;
            foreach (CursorRow cursorRow in cursorBuilder.Build())
            {
                var row = new object[levelCount];
                int rowIndex = 0;
                foreach (DataValueCursor cursor in cursors)
                {
                    if (cursor.IsCurrentValueValid)
                    {
                        row[rowIndex] = cursor.CurrentDataValue.ValidValue;
                    }

                    rowIndex++;
                }

                yield return row;
            }
        }

        /// <summary>
        /// Turns leaf node indexes into hierarchy-row positions by subtracting the first leaf
        /// index, so with leaves 4..9 the set {5, 7} becomes {1, 3}. Returns null, meaning no
        /// filter, when leafNodes is null or has as many members as there are leaves.
        /// </summary>
        private IndexSet GetZeroBasedLeafIndexes(IndexSet leafNodes)
        {
            IndexSet leafIndexInZeroBasedNumbering = null;
            if (leafNodes != null && leafNodes.Count != this.Leaves.Count)
            {
                leafIndexInZeroBasedNumbering = new IndexSet(this.Leaves.Count, false);
                int zeroBasedOffset = this.Leaves.First;
                foreach (int leafIndex in leafNodes)
                {
                    leafIndexInZeroBasedNumbering[leafIndex - zeroBasedOffset] = true;
                }
            }
            return leafIndexInZeroBasedNumbering;
        }

        /// <summary>
        /// Restricts the read to the selected leaves' hierarchy rows. Cursors are created in column
        /// order and read back by the same positions through rowCursor.Cursors.
        /// </summary>
        private IEnumerable<object[]> GetNodePaths(IndexSet leafNodes, List<CxxDataColumn> hierarchyLevelColumns)
        {
            IndexSet leafIndexInZeroBasedNumbering = this.GetZeroBasedLeafIndexes(leafNodes);
            int levelCount = hierarchyLevelColumns.Count;
            var cursorBuilder = new DataRowCursorBuilder(DataRowCursorBuilderContext.CreateWithInventedTableName(
                this.originalLevelTableContext.PropertyRegistry,
                this.originalLevelTableContext.GlobalMethodRegistry,
                hierarchyLevelColumns.ToArray())); // Only this variation has the correct name of the table in the context.

            for (int i = 0; i < levelCount; i++)
            {
                var column = hierarchyLevelColumns[i];
                cursorBuilder.Create(column);
            }

            if (leafIndexInZeroBasedNumbering != null)
            {
                cursorBuilder.Where(leafIndexInZeroBasedNumbering);
            }

            using (DataRowCursor2 rowCursor = cursorBuilder.Build())
            {
                while (rowCursor.MoveNext())
                {
                    var nodePath = new object[levelCount];
                    for (int i = 0; i < levelCount; i++)
                    {
                        IDataRowCompatibleCursor cursor = rowCursor.Cursors[i];
                        if (cursor.IsCurrentValueValid)
                        {
                            nodePath[i] = cursor.CurrentValueAsObject;
                        }
                    }

                    yield return nodePath;
                }
            }
        }

        /// <summary>
        /// Splits the node list into per-level ranges. BuildNodeList appends one whole level after
        /// another, so a range closes whenever LevelNumber changes; levels 0,0,1,1,1 give [0..1]
        /// and [2..4]. With no nodes, one empty LevelInfo is added per level so lookups by level
        /// still find an entry.
        /// </summary>
        private List<LevelInfo> BuildLevelInfo()
        {
            var nodeLevelInfo = new List<LevelInfo>(this.LevelCount);
            var nodeData = this.nodes.Value;

            if (nodeData.Count == 0)
            {
                // Edge case
                for (int i = 0, count = this.LevelCount; i < count; ++i)
                {
                    nodeLevelInfo.Add(new LevelInfo());
                }

                return nodeLevelInfo;
            }

            // For the other cases
            int currentLevel = 0;
            int currentNodeCountStartIndex = 0;
            for (int nodeIndex = 0; nodeIndex < nodeData.Count; ++nodeIndex)
            {
                if (nodeData[nodeIndex].LevelNumber != currentLevel)
                {
                    nodeLevelInfo.Add(new LevelInfo(currentNodeCountStartIndex, nodeIndex - 1));
                    currentNodeCountStartIndex = nodeIndex;
                    currentLevel = nodeData[nodeIndex].LevelNumber;
                }
            }

            nodeLevelInfo.Add(new LevelInfo(currentNodeCountStartIndex, nodeData.Count - 1));

            return nodeLevelInfo;
        }

        /// <summary>
        /// Level{i} columns are required and are read with the table indexer without a presence
        /// check.
        /// </summary>
        private List<CxxDataColumn> BuildLevelToColumnMap()
        {
            int levelCount = this.levelNames.Count;
            var access = new List<CxxDataColumn>(levelCount);
            for (int i = 0; i < levelCount; i++)
            {
                string levelColumnName = "Level" + i;
                access.Add(this.HierarchyTable[levelColumnName]);
            }

            return access;
        }

        /// <summary>
        /// Label{i} entries can be null, and callers then fall back to the level column.
        /// </summary>
        private List<CxxDataColumn> BuildLabelToColumnMap()
        {
            int levelCount = this.levelNames.Count;
            var access = new List<CxxDataColumn>(levelCount);
            for (int i = 0; i < levelCount; i++)
            {
                string labelColumnName = "Label" + i;
                access.Add(this.HierarchyTable[labelColumnName]);
            }

            return access;
        }

        /// <summary>
        /// Key{i} is optional. When it is absent, the level column object itself is used, which
        /// reads levelColumns and so builds that map first.
        /// </summary>
        private List<CxxDataColumn> BuildKeyToColumnMap()
        {
            int levelCount = this.levelNames.Count;
            var access = new List<CxxDataColumn>(levelCount);
            for (int i = 0; i < levelCount; i++)
            {
                string keyColumnName = "Key" + i;
                CxxDataColumn keyColumn;
                if (this.HierarchyTable.TryGetColumn(keyColumnName, out keyColumn))
                {
                    access.Add(keyColumn);
                }
                else
                {
                    access.Add(this.levelColumns.Value[i]);
                }
            }

            return access;
        }

        /// <summary>
        /// Builds nodes one level at a time by scanning the hierarchy table in row order. A new
        /// node starts when the level's index value changes, at row 0, or when the row passes the
        /// current parent's LastRow, which also advances the parent pointer. Each node records the
        /// last row it covers, and each parent widens its child range. After each level the pointer
        /// moves forward by one.
        /// </summary>
        private ChunkedList<HierarchyNode> BuildNodeList()
        {
            int hierarchyTableRowCount = this.hierarchyTable.GetRowCount();
            var nodeData = new ChunkedList<HierarchyNode>(hierarchyTableRowCount);

            // Iterate through all hierarchy rows and convert them into nodes.
            int parentNodeIndex = -1;
            // Trace: level 0 rows 0-3 with index values 0,0,1,1 give node 0 (rows 0-1) and node 1
            // (rows 2-3), and the pointer goes from -1 to 0. Level 1 values 2,3,4,5 then give
            // nodes 2 and 3 under node 0, and nodes 4 and 5 under node 1 once row 2 passes node
            // 0's LastRow.
            for (int level = 0; level < this.levelNames.Count; level++)
            {
                CxxDataColumn indexColumn = this.HierarchyTable[this.hierarchyIndexColumnName[level]];
                var builder = new DataRowCursorBuilder(indexColumn.CursorContext);
                var indexCursor = builder.Create<int>(indexColumn);
                var rowIndexCursor = builder.CreateRowIndex();
                using (DataRowCursor2 rowCursor = builder.Build())
                {
                    int lastIndexForThisLevel = -1;
                    while (rowCursor.MoveNext())
                    {
                        // Despite its name this holds the index value read for the level, not a
                        // row number; rowIndexCursor supplies the row.
                        int currentRowIndex = indexCursor.CurrentValue;

                        // A parent covers consecutive rows, so passing its LastRow means the
                        // following nodes belong to the next parent. If parent 0 covers rows 0-1,
                        // the pointer moves to parent 1 at row 2.
                        bool hasMovedToNewParent = parentNodeIndex != -1 && rowIndexCursor.CurrentValue > nodeData[parentNodeIndex].LastRow;

                        if ((currentRowIndex != lastIndexForThisLevel) || (rowIndexCursor.CurrentValue == 0) || hasMovedToNewParent)
                        {
                            if (hasMovedToNewParent)
                            {
                                parentNodeIndex++;
                            }

                            // Child links start at -1 and are filled in while the next level is
                            // built.
                            var node = new HierarchyNode { LevelNumber = level, ParentIndex = parentNodeIndex, FirstChildIndex = -1, LastChildIndex = -1, LastRow = rowIndexCursor.CurrentValue };
                            nodeData.Add(node);
                            lastIndexForThisLevel = currentRowIndex;
                        }
                        else
                        {
                            // Same index value as the previous row, so the row extends the latest
                            // node.
                            var node = nodeData[nodeData.Count - 1];
                            node.LastRow = rowIndexCursor.CurrentValue;
                            nodeData[nodeData.Count - 1] = node;
                        }

                        // Runs for extended nodes too. FirstChildIndex is set once and
                        // LastChildIndex only grows, so repeated updates leave the range
                        // unchanged.
                        if (parentNodeIndex != -1)
                        {
                            var parentNode = nodeData[parentNodeIndex];
                            if (parentNode.FirstChildIndex == -1)
                            {
                                parentNode.FirstChildIndex = nodeData.Count - 1;
                            }

                            parentNode.LastChildIndex = Math.Max(parentNode.LastChildIndex, nodeData.Count - 1);
                            nodeData[parentNodeIndex] = parentNode;
                        }
                    }
                }

                // Move to next parent
                parentNodeIndex++;
            }

            return nodeData;
        }

        /// <summary>
        /// Builds one list per level, each holding the node index of every rows-table row in row
        /// order, read from the prefixed index columns.
        /// </summary>
        private List<ChunkedList<int>> BuildRowToNodeMapping()
        {
            var rowToNodeMapping = new List<ChunkedList<int>>(this.levelNames.Count);
            this.levelNames.ForEach(levelName =>
                {
                    rowToNodeMapping.Add(new ChunkedList<int>(this.RowCount));
                });

            // Cursors are created in hierarchyIndexColumnName order, which is level order, so
            // cursors[i] belongs to level i.
            var dataRowCursorBuilder = new DataRowCursorBuilder(this.RowsTable.ViewResult, new ResultProperties(), this.originalLevelTableContext.PropertyRegistry, this.originalLevelTableContext.GlobalMethodRegistry, this.originalLevelTableContext.Session);
            var cursors = new List<ExpressionCursor<int>>(this.hierarchyIndexColumnName.Count);
            foreach (string columnName in this.hierarchyIndexColumnName)
            {
                CxxDataColumn column = this.RowsTable[this.hierarchyName + "_" + columnName];
                cursors.Add(dataRowCursorBuilder.Create<int>(column));
            }

            using (var cursor = dataRowCursorBuilder.Build())
            {
                while (cursor.MoveNext())
                {
                    for (int i = 0; i < this.levelNames.Count; i++)
                    {
                        rowToNodeMapping[i].Add(cursors[i].CurrentValue);
                    }
                }
            }

            return rowToNodeMapping;
        }

        /// <summary>
        /// Roots are nodes 0..k-1 because level 0 is numbered first. k comes from the level info if
        /// built, otherwise from the leading run of parentless nodes in the node list. Failing
        /// both, it is the first value of the level-1 index column, which is the first node after
        /// the roots: two roots make that value 2.
        /// </summary>
        private IndexSet BuildRoots()
        {
            if (this.LevelCount == 1)
            {
                // With one level every node is both root and leaf.
                return new IndexSet(this.NodeCount, true).SetReadOnly();
            }

            var returnValue = new IndexSet(this.NodeCount, false);
            if (returnValue.Capacity == 0)
            {
                return returnValue.SetReadOnly();
            }

            int rootNodeCount = 0;
            if (this.levelInfo.IsValueCreated)
            {
                rootNodeCount = this.levelInfo.Value[0].NodeCount;
            }
            else if (this.nodes.IsValueCreated)
            {
                var nodeData = this.nodes.Value;
                while (rootNodeCount < this.NodeCount)
                {
                    if (nodeData[rootNodeCount].ParentIndex != -1)
                    {
                        break;
                    }

                    rootNodeCount++;
                }
            }
            else
            {
                rootNodeCount = (int)this.HierarchyTable[this.hierarchyIndexColumnName[1]].InternalRowValues[0];
            }

            returnValue.AddIndexes(0, rootNodeCount);
            return returnValue.SetReadOnly();
        }

        /// <summary>
        /// With the node list built, a leaf is a node without children. Otherwise leaves are the
        /// last leafCount node indexes, where leafCount is the hierarchy table's row count; 10
        /// nodes and 6 rows give leaves 4..9.
        /// </summary>
        private IndexSet BuildLeaves()
        {
            if (this.LevelCount == 1)
            {
                return new IndexSet(this.NodeCount, true).SetReadOnly();
            }

            if (this.nodes.IsValueCreated)
            {
                IndexSet returnValue = new IndexSet(this.NodeCount, false);
                var nodeData = this.nodes.Value;
                for (int nodeIndex = 0; nodeIndex < this.NodeCount; nodeIndex++)
                {
                    returnValue[nodeIndex] = nodeData[nodeIndex].FirstChildIndex == -1;
                }

                return returnValue.SetReadOnly();
            }
            else
            {
                int leafCount = this.hierarchyTable.GetRowCount();
                int nodeCount = this.NodeCount;
                var returnValue = new IndexSet(nodeCount, false);
                if (leafCount > nodeCount)
                {
                    // More hierarchy rows than nodes cannot be placed at the end of the node
                    // range, so this raises instead of building a set.
                    throw new InvalidOperationException(Localization.FormatInvariant("The leaf count {0} should not be larger than capacity {1}.", leafCount, nodeCount));
                }

                returnValue.AddIndexes(nodeCount - leafCount, leafCount);
                return returnValue.SetReadOnly();
            }
        }

        /// <summary>
        /// The last hierarchy row's leaf-level index is the highest node index, so adding one gives
        /// the count: a final value of 9 means 10 nodes. An empty table gives 0. The node list is
        /// not built for this.
        /// </summary>
        private int GetNodeCount()
        {
            int rowCount = this.hierarchyTable.GetRowCount();
            if (rowCount > 0)
            {
                return (int)this.HierarchyTable[this.hierarchyIndexColumnName[this.LevelCount - 1]].InternalRowValues[rowCount - 1] + 1;
            }

            return 0;
        }

        /// <summary>
        /// LastRow is a hierarchy-table row. Child indexes are -1 for a node without children, and
        /// ParentIndex is -1 for a root.
        /// </summary>
        private class HierarchyNode
        {
            public int FirstChildIndex { get; set; }

            public int LastChildIndex { get; set; }

            public int LastRow { get; set; }

            public int LevelNumber { get; set; }

            public int ParentIndex { get; set; }
        }

        /// <summary>
        /// Inclusive node index range for one level.
        /// </summary>
        private class LevelInfo
        {
            /// <summary>
            /// NodeCount counts both ends: start 2 and end 5 give 4.
            /// </summary>
            public LevelInfo(int nodeIndexStart, int nodeIndexEnd)
            {
                this.NodeIndexStart = nodeIndexStart;
                this.NodeIndexEnd = nodeIndexEnd;
                this.NodeCount = this.NodeIndexEnd - this.NodeIndexStart + 1;
            }

            /// <summary>
            /// Construct default instance.
            /// </summary>
            /// <remarks>
            /// This constructor is used for edge case where no nodes have been created for a hierarchy.
            /// </remarks>
            public LevelInfo()
            {
                this.NodeIndexStart = 0;
                this.NodeIndexEnd = 0;
                this.NodeCount = 0;
            }

            public int NodeCount { get; private set; }

            public int NodeIndexStart { get; private set; }

            private int NodeIndexEnd { get; set; }
        }
    }
}
