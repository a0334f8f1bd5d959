/*
 * Builds the row-header tree of a cross table from a category mapper's data hierarchy. It adds
 * subtotal nodes at visible levels and, when one axis expression is the column-names level, a
 * layer with one node per measure expression. The constructor runs Traverse once, which calls
 * AddNode depth first to fill parallel arrays, lists and sets indexed by cross node: parent, data
 * hierarchy node (negative values encode measure i as -(i+1)), leaf and subtotal flags, subtotal
 * level and expression index. Public members then read these maps to answer parent, key, label and
 * data value queries, or to build cursors that turn each row's category index into a cross-table
 * leaf position. When neither subtotals nor a column-names level apply, no maps are built and
 * members defer to the category mapper.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;

using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Components
{
    /// <summary>
    /// Maps data hierarchy nodes to row header nodes. This map is derived from a <see cref="CategoryMapper"/> and a set of expanded subtotal nodes.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class CrossTableRowMapper
    {
        /// <summary>
        /// The string used to generate subtotal header text.
        /// </summary>
        internal const string SubtotalCategoryString = "<SUBTOTAL>";

        /// <summary>
        /// The string used to generate grand total header text.
        /// </summary>
        internal const string GrandTotalCategoryString = "<GRAND TOTAL>";

        /// <summary>
        /// The string used for Top Left Header Category
        /// </summary>
        internal const string TopLeftHeaderCategoryString = "<TOPLEFTHEADER>";

        /// <summary>
        /// Hierarchy level at which the per-measure nodes are inserted, or -1 when no axis
        /// expression is the column-names level; see GetColumnNamesLevel.
        /// </summary>
        private readonly int columnNamesLevel;
        private readonly PlotExpressionParsed measureExpressions;
        /// <summary>
        /// Cross nodes that are row-header leaves, subtotal nodes included; their ascending order
        /// defines the leaf positions that BuildCategoryToCrossMap writes into its map.
        /// </summary>
        private readonly IndexSet crossLeafNodes;
        /// <summary>
        /// Cross nodes that AddNode received with a subtotal level above zero.
        /// </summary>
        private readonly IndexSet subTotalNodes;
        /// <summary>
        /// Per cross node, 0 for an ordinary or measure node, or the subtotal level plus one for a
        /// subtotal node; the list index equals the node index because AddNode appends in node
        /// order.
        /// </summary>
        private readonly List<int> rowMapperMap;

        private readonly IndexSet visibleSubtotalLevels;
        /// <summary>
        /// Decides whether a subtotal node is created after (After) or before (Before) the subtree
        /// of the node it totals, which fixes its index and thus its row position.
        /// </summary>
        private readonly CrossTableSubtotalsLayout columnSubtotalsLayout;
        private readonly CategoryMapper categoricalRowMapper;
        /// <summary>
        /// Per cross node, the measure expression index a subtotal node belongs to, or -1 for
        /// ordinary and measure nodes.
        /// </summary>
        private readonly List<int> expressionPartIndexMap;
        /// <summary>
        /// Cross node index of each node's parent, -1 for top-level nodes; AddNode replaces the
        /// array when it grows, so it cannot be readonly.
        /// </summary>
        private int[] parentMap;
        /// <summary>
        /// Data hierarchy node behind each cross node; a negative value -(i+1) marks a measure node
        /// for axis expression i, so -3 stands for expression 2.
        /// </summary>
        private int[] dataHierarchyMap;

        /// <summary>
        /// Number of cross nodes created so far, which is also the next index AddNode hands out.
        /// </summary>
        private int crossNodeCounter;

        /// <summary>
        /// Constructs a new CrossTableRowMapper.
        /// </summary>
        /// <param name="rowMapper">The <see cref="CategoryMapper"/> to use for grouping.</param>
        /// <param name="visibleSubtotals">The subtotal levels to display.</param>
        /// <param name="columnSubtotalsLayout">Position of subtotals in the column hierarchy.</param>
        /// <param name="categoryExpressions">The <see cref="PlotExpressionParsed"/> used by the cross table plot's categories.</param>
        /// <param name="measureExpressions">The <see cref="PlotExpressionParsed"/> used by the cross table plot's measures.</param>
        public CrossTableRowMapper(CategoryMapper rowMapper, IndexSet visibleSubtotals, CrossTableSubtotalsLayout columnSubtotalsLayout, PlotExpressionParsed categoryExpressions, PlotExpressionParsed measureExpressions)
        {
            this.visibleSubtotalLevels = visibleSubtotals;
            this.columnSubtotalsLayout = columnSubtotalsLayout;
            this.categoricalRowMapper = rowMapper;
            this.columnNamesLevel = GetColumnNamesLevel(categoryExpressions);
            this.measureExpressions = measureExpressions;

            // Maps are built only when nodes must be inserted into the hierarchy; otherwise cross
            // nodes are the hierarchy nodes and members pass through to the category mapper.
            if (IsMapped)
            {
                // Without a hierarchy one data node is assumed, so the size estimate still covers
                // one row per measure.
                int dataNodeCount = rowMapper.Hierarchy == null ? 1 : rowMapper.Hierarchy.NodeCount;   // Match node without children
                int expressionCount = measureExpressions.IsEmpty ? 1 : measureExpressions.AxisExpressions.Count;
                // Initial capacity only: 10 hierarchy nodes and 3 measures give 10*3+3 = 33 slots.
                // Since expressionCount is at least 1, the size is at least 1, so the doubling in
                // AddNode always grows the arrays.
                int mapSize = dataNodeCount * expressionCount + expressionCount;   // Max size of map.
                this.parentMap = new int[mapSize];
                this.dataHierarchyMap = new int[mapSize];
                this.crossLeafNodes = new IndexSet(mapSize, false);
                this.subTotalNodes = new IndexSet(mapSize, false);
                this.rowMapperMap = new List<int>(rowMapper.CategoryCount);
                this.expressionPartIndexMap = new List<int>(rowMapper.CategoryCount);
                // Starts at the virtual root (-1), with no parent cross node and no measure layer
                // above it yet.
                Traverse(-1, -1, false);
            }
        }

        /// <summary>
        /// Number of row header nodes.
        /// </summary>
        public int NodeCount
        {
            get
            {
                // Unmapped, cross nodes are the hierarchy nodes themselves, so the hierarchy's
                // count is used, or 0 without a hierarchy.
                if (!IsMapped) return (CategoricalRowMapper.Hierarchy == null ? 0 : CategoricalRowMapper.Hierarchy.NodeCount);
                return crossNodeCounter;
            }
        }

        /// <summary>
        /// <see cref="IndexSet"/> of leaf nodes.
        /// </summary>
        public IndexSet CategoryNodes
        {
            get
            {
                if (!IsMapped) return CategoricalRowMapper.CategoryNodes;
                return crossLeafNodes;
            }
        }

        /// <summary>
        /// Count of leaf level row header nodes.
        /// </summary>
        public int CategoryCount
        {
            get
            {
                if (!IsMapped) return CategoricalRowMapper.CategoryCount;
                return this.crossLeafNodes.Count;
            }
        }

        /// <summary>
        /// Hierarchy level count.
        /// </summary>
        public int LevelCount
        {
            // The inserted measure layer adds one level to the category mapper's levels.
            get { return CategoricalRowMapper.LevelCount + (columnNamesLevel != -1 ? 1 : 0); }
        }

        /// <summary>
        /// Returns the <see cref="CategoryKey"/> of the given hierarchy level, derived from a leaf key.
        /// </summary>
        /// <param name="leafKey">The leaf level <see cref="CategoryKey"/>.</param>
        /// <param name="hierarchyLevel">The hierarchy level.</param>
        /// <returns>The sub key for the given level, or the leaf key itself.</returns>
        public static CategoryKey GetCategoryKeyForLevel(CategoryKey leafKey, int hierarchyLevel)
        {
            // A level equal to the key length is taken as the leaf level. Otherwise the key is cut
            // to level+1 elements, capped at its length: a 3-element key gives its first element
            // at level 0 and the whole key at level 7.
            if (hierarchyLevel == leafKey.Length)
                return leafKey;

            int subKeyLength = Math.Min(hierarchyLevel + 1, leafKey.Length);
            return leafKey.GetSubKey(subKeyLength);
        }

        /// <summary>
        /// Wraps a <see cref="IndexSet"/> of cross table node indices into a list of <see cref="CategoryKey"/>.
        /// </summary>
        /// <param name="leafNodes">The cross table node indices that represent categories.</param>
        /// <returns>An enumeration of representing the <see cref="CategoryKey"/> of the given category indices.</returns>
        public IEnumerable<CategoryKey> GetCategoryKeys(IndexSet leafNodes)
        {
            // First pass marks every leaf and all of its ancestors, so all their values are
            // fetched in one call to GetMapperNodeValues.
            IndexSet allNodes = new IndexSet(leafNodes.Capacity, false);
            foreach (int index in leafNodes)
            {
                int i = index;
                while (i != -1)
                {
                    allNodes[i] = true;
                    i = GetParent(i);
                }
            }
            // This is an iterator method, so both passes and this lookup run only when the caller
            // starts enumerating.
            Dictionary<int, object> nodeValues = GetMapperNodeValues(allNodes);
            foreach (int index in leafNodes)
            {
                ArrayList keyElements = new ArrayList(LevelCount);
                int i = index;
                while (i != -1)
                {
                    // Inserting at the front while walking up gives root-first keys: leaf 'Sales'
                    // under 'East' yields {East, Sales}.
                    keyElements.Insert(0, nodeValues[i]);
                    i = GetParent(i);
                }
                yield return new CategoryKey(keyElements.ToArray());
            }
        }

        /// <summary>
        /// A <see cref="IEnumerable"/> value of <see cref="CrossTableFormattedCategoryKey"/> for each leaf node.
        /// </summary>
        public IEnumerable<CrossTableFormattedCategoryKey> GetFormattedCategoryKeys()
        {
            // Labels are computed once for every node, because each leaf label joins the labels of
            // all its ancestors.
            IndexSet allNodes = new IndexSet(this.NodeCount, true);
            IDictionary<int, string> headerLabels = GetFormattedValues(allNodes);
            // If no labels are produced, the enumeration yields nothing.
            if (headerLabels.Count > 0)
            {
                IndexSet leafNodes = CategoryNodes;
                using (IEnumerator<CategoryKey> categoryKeys = GetCategoryKeys(leafNodes).GetEnumerator())
                {
                    foreach (int leafIndex in leafNodes)
                    {
                        // The keys come from the same leafNodes in the same ascending order, so
                        // the n-th key belongs to the n-th leaf.
                        categoryKeys.MoveNext();
                        CrossTableFormattedCategoryKey formattedKeyElement = new CrossTableFormattedCategoryKey(categoryKeys.Current, GetFormattedCategoryKeyValue(leafIndex, headerLabels));
                        yield return formattedKeyElement;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the parent of the input node.
        /// </summary>
        /// <param name="nodeIndex">The cross node index.</param>
        /// <returns>The cross node index of the parent -- or -1 if the input node has no parent.</returns>
        public int GetParent(int nodeIndex)
        {
            if (!IsMapped)
            {
                if (CategoricalRowMapper.Hierarchy == null)
                    return -1;

                return CategoricalRowMapper.Hierarchy.GetParent(nodeIndex);
            }
            // Top-level cross nodes hold -1 here, because Traverse starts with parent -1.
            return parentMap[nodeIndex];
        }

        /// <summary>
        /// Checks if input node is a subtotal node.
        /// </summary>
        public bool IsSubTotalNode(int crossNode)
        {
            // The set is null when unmapped, so then no node counts as a subtotal.
            if (subTotalNodes == null) return false;
            return subTotalNodes.HasIndex(crossNode);
        }

        /// <summary>
        /// Creates a <see cref="IDataRowCompatibleCursor{T}"/> value to fetch the value categories of all 
        /// rows for the given column and <see cref="ICategoryMapper"/>.
        /// </summary>
        /// <param name="cursorBuilder">The <see cref="DataRowCursorBuilder"/> to use.</param>
        /// <param name="rowMapper">The row <see cref="ICategoryMapper"/> to generate row value categories for.</param>
        /// <param name="colIndex">The column (expression index) to indicate the position of the row expressions within the parent mapper.</param>
        /// <returns>An <see cref="IDataRowCompatibleCursor{T}"/> value that provides the value categories of the given column and row mapper.</returns>        
        public IDataRowCompatibleCursor<int> CreateValueCategoriesCursor(DataRowCursorBuilder cursorBuilder, CategoryMapper rowMapper, int colIndex)
        {
            // Without maps, the mapper's category indices already are row-header leaf indices.
            if (!IsMapped)
                return rowMapper.CreateCategoryIndicesCursor(cursorBuilder);

            IDataRowCompatibleCursor<int> indicesCursor = rowMapper.CreateCategoryIndicesCursor(cursorBuilder);
            // With no measure layer, GetLeafAndExpressionIndex reports expression 0 for every
            // node, so colIndex is forced to 0 to match them all.
            if (columnNamesLevel == -1)
                colIndex = 0;
            // Mapper index 0 selects only the ordinary (non-subtotal) cross leaves.
            int[] categoryToCrossMap = BuildCategoryToCrossMap(colIndex, 0, rowMapper);

            // The delegate reads the current block of indicesCursor, so it relies on that cursor
            // being positioned on the same block that is being filled.
            BlockGetter<int> blockGetter = delegate(int[] values, bool[] valid, int count)
            {
                bool[] obsIndices;

                int[] leafIndexMap = indicesCursor.GetCurrentBlock(out obsIndices);

                for (int i = 0; i < count; i++)
                {
                    // Rows without a category keep -1; all others become the position of their
                    // cross leaf in crossLeafNodes order. Every entry is flagged valid, including
                    // -1.
                    values[i] = (leafIndexMap[i] == -1) ? -1 : categoryToCrossMap[leafIndexMap[i]];
                    valid[i] = true;
                }

            };

            return cursorBuilder.Create(blockGetter);
        }

        /// <summary>
        /// Creates a <see cref="IDataRowCompatibleCursor{T}"/> value to fetch the subtotal categories of all 
        /// rows for the given column and <see cref="ICategoryMapper"/>.
        /// </summary>
        /// <param name="cursorBuilder">The <see cref="DataRowCursorBuilder"/> to use.</param>
        /// <param name="rowMapper">The row <see cref="ICategoryMapper"/> to generate row subtotal categories for.</param>
        /// <param name="colIndex">The index of the column to use.</param>
        /// <param name="totalsLevel">The subtotal level.</param>
        /// <returns>An <see cref="IDataRowCompatibleCursor{T}"/> value that provides the subtotal categories of the given column, subtotal level and row mapper.</returns>  
        public IDataRowCompatibleCursor<int> CreateSubTotalCategoriesCursor(DataRowCursorBuilder cursorBuilder, CategoryMapper rowMapper, int colIndex, int totalsLevel)
        {
            if (!IsMapped)
                return rowMapper.CreateCategoryIndicesCursor(cursorBuilder);

            // Subtotal nodes were added with mapper index level+1, so totalsLevel 0 selects the
            // subtotals of level-0 nodes (mapper index 1).
            int mapperIndex = 1 + totalsLevel;
            IDataRowCompatibleCursor<int> indicesCursor = rowMapper.CreateCategoryIndicesCursor(cursorBuilder);
            if (columnNamesLevel == -1)
                colIndex = 0;
            // Maps each leaf of the subtotal-level rowMapper to the position of its subtotal leaf.
            int[] categoryToCrossMap = BuildCategoryToCrossMap(colIndex, mapperIndex, rowMapper);

            BlockGetter<int> blockGetter = delegate(int[] values, bool[] valid, int count)
            {
                bool[] obsIndices;

                int[] leafIndexMap = indicesCursor.GetCurrentBlock(out obsIndices);

                for (int i = 0; i < count; i++)
                {
                    // Same translation as the value cursor: -1 passes through, and every entry is
                    // flagged valid.
                    values[i] = (leafIndexMap[i] == -1) ? -1 : categoryToCrossMap[leafIndexMap[i]];
                    valid[i] = true;
                }

            };

            return cursorBuilder.Create(blockGetter);
        }

        /// <summary>
        /// Returns the <see cref="CategoricalRowMapper"/> value that is internally by the current instance.
        /// </summary>
        public CategoryMapper CategoricalRowMapper
        {
            get
            {
                return categoricalRowMapper;
            }
        }

        /// <summary>
        /// Returns the position of the column-names expression, shifted by the extra levels that
        /// pruned hierarchy and date-time binned expressions before it, and itself, contribute; -1
        /// if there is none. A pruned hierarchy expression with PruneLevel 2 followed by the
        /// column-names expression gives 1 + 2 = 3.
        /// </summary>
        private static int GetColumnNamesLevel(PlotExpressionParsed expressions)
        {
            int hierarchyLeafCount = 0;
            int i = 0;

            foreach (AxisExpressionParsed expression in expressions.AxisExpressions)
            {
                if (expression.IsSimplePrunedHierarchyLevel)
                {
                    hierarchyLeafCount += expression.PruneLevel;
                }

                if (expression.IsBinByDateTime && expression.BinByDateTimeParameters != null)
                    hierarchyLeafCount += expression.BinByDateTimeParameters.PruneLevel;

                // Leaving here means the prune levels of later expressions are not counted.
                if (expression.IsColumnNamesLevel)
                    break;
                i++;
            }
            // i reaching the count means the loop found no column-names expression.
            return (i == expressions.AxisExpressions.Count ? -1 : i + hierarchyLeafCount);
        }

        private bool IsMapped
        {
            // Mapping is needed when any subtotal level is visible or measure nodes must be
            // inserted.
            get { return (!visibleSubtotalLevels.IsEmpty || columnNamesLevel != -1); }
        }

        /// <summary>
        /// Pairs nodes in ascending index order with values in sequence. The first MoveNext moves
        /// onto the first value before the loop, so values must hold one item per node, in that
        /// order.
        /// </summary>
        private static IDictionary<int, string> CreateDictionary(IndexSet nodes, IEnumerable<string> values)
        {
            Dictionary<int, string> dict = new Dictionary<int, string>(nodes.Count);
            using (IEnumerator<string> ie = values.GetEnumerator())
            {
                ie.MoveNext();
                foreach (int index in nodes)
                {
                    dict.Add(index, ie.Current);
                    ie.MoveNext();
                }
            }
            return dict;
        }

        private string GetFormattedCategoryKeyValue(int leafIndex, IDictionary<int, string> headerLabels)
        {
            StringBuilder sb = new StringBuilder();
            // Walks from leaf to root, prepending each label with a delimiter between labels, so
            // the text reads root first: 'East', delimiter, 'Sales'.
            for (int i = leafIndex; i != -1; i = GetParent(i))
            {
                if (sb.Length > 0)
                    sb.Insert(0, Properties.Resources.LevelDelimiterDisplayString);
                sb.Insert(0, headerLabels[i]);
            }
            return sb.ToString();
        }
        /// <summary>
        /// <see cref="IDictionary{int,string}"/> of formatted headers <see cref="Dictionary{int,string}"/> of cross table node indices.
        /// </summary>
        /// <param name="nodes">The cross table node indices to format.</param>
        /// <returns>A formatted string for each node in the <see cref="IndexSet"/> input.</returns>
        public IDictionary<int, string> GetFormattedValues(IndexSet nodes)
        {
            Dictionary<int, string> headers = new Dictionary<int, string>(nodes.Count);

            // With no hierarchy but with categories, the headers are the measure display names
            // keyed 0..n-1, whatever nodes were asked for.
            if (CategoricalRowMapper.Hierarchy == null && CategoryCount > 0)
            {
                for (int i = 0; i < measureExpressions.AxisExpressions.Count; i++)
                {
                    headers.Add(i, measureExpressions.AxisExpressions[i].GetDisplayName(null, false, false, null));
                }
                return headers;
            }

            if (!IsMapped)
                return CreateDictionary(nodes, GetHierarchyFormattedNodeValues(nodes));

            // Gathers the data hierarchy nodes behind requested cross nodes that are neither
            // measure nor subtotal nodes, so they can all be formatted in one call.
            IndexSet hierarchyNodes = new IndexSet((CategoricalRowMapper.Hierarchy == null ? 0 : CategoricalRowMapper.Hierarchy.NodeCount), false);
            foreach (int index in nodes)
            {
                int hierarchyIndex = dataHierarchyMap[index];
                if (hierarchyIndex >= 0 && !subTotalNodes.HasIndex(index))
                    hierarchyNodes.AddIndex(hierarchyIndex);
            }

            IDictionary<int, string> hierarchyHeaders = null;
            if (hierarchyNodes.Count > 0)
                hierarchyHeaders = CreateDictionary(hierarchyNodes, GetHierarchyFormattedNodeValues(hierarchyNodes));

            foreach (int index in nodes)
            {
                int hierarchyIndex = dataHierarchyMap[index];

                // Negative entries are measure nodes: -1 is expression 0, -2 is expression 1.
                if (hierarchyIndex < 0)
                {
                    headers.Add(index, measureExpressions.AxisExpressions[(-hierarchyIndex) - 1].GetDisplayName(null, false, false, null));
                }
                else if (subTotalNodes.HasIndex(index))
                {
                    string label = Resources.CrossTableSubtotalLabel;
                    // The plain subtotal label gets the measure name only when there is more than
                    // one measure and the measure layer is not the top level.
                    if (columnNamesLevel != -1 && measureExpressions.AxisExpressions.Count > 1 && columnNamesLevel != 0)
                    {
                        int crossIndex = expressionPartIndexMap[index];
                        label = Localization.Format(Resources.CrossTableSubtotalExplicitLabel, measureExpressions.AxisExpressions[crossIndex].GetDisplayName(null, false, false, null));
                    }
                    headers.Add(index, label);
                }
                else
                {
                    // hierarchyHeaders is null only when no ordinary node was requested, and then
                    // no index reaches this branch.
                    if (hierarchyHeaders != null)
                        headers.Add(index, hierarchyHeaders[hierarchyIndex]);
                }
            }
            return headers;
        }

        /// <summary>
        /// Returns null when there is no hierarchy.
        /// </summary>
        private IEnumerable<string> GetHierarchyFormattedNodeValues(IndexSet nodes)
        {
            CxxDataHierarchy hierarchy = CategoricalRowMapper.Hierarchy;
            if (hierarchy != null)
                return hierarchy.GetFormattedNodeValues(nodes);
            return null;
        }

        private Dictionary<int, object> GetMapperNodeValues(IndexSet nodes)
        {
            IndexSet hierarchyNodes;

            // Unmapped, cross node indices are hierarchy node indices and can be used directly.
            if (!IsMapped)
            {
                hierarchyNodes = nodes;
            }
            else
            {
                hierarchyNodes = new IndexSet(nodes.Capacity, false);
                foreach (int index in nodes)
                {
                    int hierarchyIndex = dataHierarchyMap[index];
                    if (hierarchyIndex >= 0)
                        hierarchyNodes[hierarchyIndex] = true;
                }
            }

            Dictionary<int, object> dataValueMap = new Dictionary<int, object>();

            if (CategoricalRowMapper.Hierarchy != null && !hierarchyNodes.IsEmpty)
            {
                // Keys come in ascending order of hierarchyNodes, so index is stepped with
                // GetNextIndex alongside them to key each value.
                IEnumerable<object> nodeValues = CategoricalRowMapper.Hierarchy.GetNodeKeys(hierarchyNodes);
                int index = hierarchyNodes.First;
                foreach (object value in nodeValues)
                {
                    dataValueMap[index] = value;
                    index = hierarchyNodes.GetNextIndex(index);
                }
            }

            Dictionary<int, object> retMap = new Dictionary<int, object>();
            foreach (int index in nodes)
            {
                // A table with no hierarchy and a single category shows one row named after the
                // first measure, or an empty string when there are no measures.
                if (CategoricalRowMapper.Hierarchy == null && CategoryCount == 1)
                {
                    if (!measureExpressions.IsEmpty)
                    {
                        retMap[index] = measureExpressions.AxisExpressions[0].GetDisplayName(null, false, false, null);
                    }
                    else
                    {
                        retMap[index] = String.Empty;
                    }
                }
                else if (!IsMapped)
                {
                    retMap[index] = dataValueMap[index];
                }
                else
                {
                    int hierarchyIndex = dataHierarchyMap[index];

                    if (hierarchyIndex < 0)
                    {
                        retMap[index] = measureExpressions.AxisExpressions[(-hierarchyIndex) - 1].GetDisplayName(null, false, false, null);
                    }
                    else if (subTotalNodes.HasIndex(index))
                    {
                        // Raw keys use the fixed SubtotalCategoryString instead of the localized
                        // label, with the measure name appended under the same condition as in
                        // GetFormattedValues.
                        string label = SubtotalCategoryString;
                        if (columnNamesLevel != -1 && measureExpressions.AxisExpressions.Count > 1 && columnNamesLevel != 0)
                        {
                            int crossIndex = expressionPartIndexMap[index];
                            label += measureExpressions.AxisExpressions[crossIndex].GetDisplayName(null, false, false, null);
                        }
                        retMap[index] = label;
                    }
                    else
                    {
                        retMap[index] = dataValueMap[hierarchyIndex];
                    }
                }

            }
            return retMap;
        }

        /// <summary>
        /// Returns a <see cref="IDictionary{int,DataValue}"/> of <see cref="DataValue"/> mapping for given <see cref="IndexSet"/>.
        /// </summary>
        public IDictionary<int, DataValue> GetDataValues(IndexSet nodes)
        {
            Dictionary<int, DataValue> dataValueMap = new Dictionary<int, DataValue>();
            // Without a hierarchy, no node has a data value.
            if (CategoricalRowMapper.Hierarchy == null)
                return dataValueMap;

            IndexSet hierarchyNodes = nodes;
            if (IsMapped)
            {
                hierarchyNodes = new IndexSet(CategoricalRowMapper.Hierarchy.NodeCount, true);
                foreach (int index in nodes)
                {
                    int hierarchyIndex = dataHierarchyMap[index];
                    if (hierarchyIndex >= 0 && (!subTotalNodes.HasIndex(index)))
                    {
                        hierarchyNodes[hierarchyIndex] = true;
                    }
                }
            }

            // Values arrive in ascending order of hierarchyNodes and are matched to indices by
            // stepping through that set; each one is stored as its Clone().
            using (IEnumerator<DataValue> ie = CategoricalRowMapper.Hierarchy.GetNodeValues(hierarchyNodes).GetEnumerator())
            {
                foreach (int index in hierarchyNodes)
                {
                    ie.MoveNext();
                    dataValueMap[index] = ie.Current.Clone();
                }
            }


            // Rekeys the values from hierarchy index to cross node index; measure and subtotal
            // nodes get no entry.
            if (IsMapped)
            {
                Dictionary<int, DataValue> retMap = new Dictionary<int, DataValue>();
                foreach (int index in nodes)
                {
                    int hierarchyIndex = dataHierarchyMap[index];
                    if (hierarchyIndex >= 0 && (!subTotalNodes.HasIndex(index)))
                    {
                        DataValue dataValue = dataValueMap[hierarchyIndex];
                        retMap[index] = dataValue;
                    }
                }
                dataValueMap = retMap;
            }

            return dataValueMap;
        }

        /// <summary>
        /// For each leaf of rowMapper, stores the position of its cross leaf among crossLeafNodes,
        /// looking only at leaves with mapper index rowMapperIndex and measure expressionIndex.
        /// dataLeafIndex counts every cross leaf, matched or not, so the values are positions in
        /// the full leaf order. Entries never matched stay 0.
        /// </summary>
        private int[] BuildCategoryToCrossMap(int expressionIndex, int rowMapperIndex, CategoryMapper rowMapper)
        {
            int[] map = new int[rowMapper.LeafCount];
            int dataLeafIndex = 0;
            int leafIndex = 0;

            foreach (int index in crossLeafNodes)
            {
                if (rowMapperMap[index] == rowMapperIndex)
                {
                    int axisExpressionIndex;
                    if (rowMapper.Hierarchy != null)
                    {
                        // Non-negative expression parts occur only on subtotal nodes; these are
                        // assigned to rowMapper leaves one after another, in traversal order.
                        axisExpressionIndex = expressionPartIndexMap[index];
                        if (axisExpressionIndex >= 0)
                        {
                            if (axisExpressionIndex == expressionIndex)
                            {
                                int hierarchyIndex = dataHierarchyMap[index];
                                bool hasRows = false;
                                // When nesting with all categories shown, subtotals of hierarchy
                                // nodes with an empty row set take no slot in the sequence.
                                if (CategoricalRowMapper.NestingMode == PlotExpressionNestingMode.Nest && (CategoricalRowMapper.CategoryMode == InternalCategoryMode.ShowAll))
                                {
                                    CxxDataHierarchy hierarchy = CategoricalRowMapper.Hierarchy;
                                    if (hierarchy != null)
                                    {
                                        hasRows = hierarchy.GetRowsForNode(hierarchyIndex).Count == 0;
                                    }
                                }
                                if (!hasRows)
                                {
                                    map[leafIndex] = dataLeafIndex;
                                    leafIndex++;
                                }
                            }
                        }
                        else
                        {
                            int i;
                            // Ordinary leaves are found through their hierarchy leaf, translated
                            // to the rowMapper category, and kept only for the requested measure.
                            this.GetLeafAndExpressionIndex(index, out i, out axisExpressionIndex);
                            int tmp = rowMapper.MapLeafToCategory(i);
                            if (axisExpressionIndex == expressionIndex)
                                map[tmp] = dataLeafIndex;
                        }
                    }
                    else
                    {
                        // Without a hierarchy each leaf is a measure node; its expression is
                        // decoded from the negative entry, so -1 gives 0.
                        axisExpressionIndex = (-dataHierarchyMap[index] - 1);
                        int tmp = rowMapper.MapLeafToCategory(0);
                        if (axisExpressionIndex == expressionIndex)
                            map[tmp] = dataLeafIndex;
                    }
                }
                dataLeafIndex++;
            }

            return map;
        }

        /// <summary>
        /// Finds the data hierarchy node and measure expression a cross node stands for. Without a
        /// measure layer the expression is 0 and the node's own entry is the hierarchy index.
        /// Otherwise it walks up the parents until both are found: a negative entry gives the
        /// expression, and the first non-negative one, nearest the node, gives the hierarchy node.
        /// Data node 7 under measure node -2 gives leaf 7 and expression 1.
        /// </summary>
        private void GetLeafAndExpressionIndex(int nodeIndex, out int hierarchyLeafIndex, out int expressionIndex)
        {
            expressionIndex = -1;
            hierarchyLeafIndex = -1;

            if (columnNamesLevel == -1)
            {
                expressionIndex = 0;
                hierarchyLeafIndex = dataHierarchyMap[nodeIndex];
                return;
            }

            while (hierarchyLeafIndex == -1 || expressionIndex == -1)
            {
                int hierarchyIndex = dataHierarchyMap[nodeIndex];
                if (hierarchyIndex < 0)
                    expressionIndex = -hierarchyIndex - 1;
                else if (hierarchyLeafIndex == -1)
                    hierarchyLeafIndex = hierarchyIndex;

                nodeIndex = this.GetParent(nodeIndex);
            }

        }

        /// <summary>
        /// Depth-first builder of the cross tree below dataHierarchyNode (-1 for the virtual root),
        /// attaching new nodes to parentCrossNode. columnNamesAdded tells whether a measure node is
        /// already an ancestor, so the layer is inserted once per path.
        /// </summary>
        private void Traverse(int dataHierarchyNode, int parentCrossNode, bool columnNamesAdded)
        {
            int newParentCrossNodeIndex;

            CxxDataHierarchy rowHierarchy = categoricalRowMapper.Hierarchy;

            // Inserts the measure layer at the root when columnNamesLevel is 0, or below a data
            // node one level above it. Each measure gets its own copy of the subtree, built by
            // recursing with columnNamesAdded set, so 3 measures triple the nodes underneath.
            if (!columnNamesAdded && ((columnNamesLevel == 0 && dataHierarchyNode == -1) || (rowHierarchy != null && rowHierarchy.GetLevel(dataHierarchyNode) == columnNamesLevel - 1)))
            {
                bool isLeaf = rowHierarchy != null && rowHierarchy.IsLeaf(dataHierarchyNode);
                // A measure node is a leaf when nothing will hang under it: at the root only when
                // there is no hierarchy, elsewhere when the data node is a hierarchy leaf.
                bool leafNode = dataHierarchyNode == -1 ? rowHierarchy == null : isLeaf;

                for (int i = 0; i < measureExpressions.AxisExpressions.Count; i++)
                {
                    newParentCrossNodeIndex = AddNode(-(i + 1), parentCrossNode, leafNode, 0, -1);
                    Traverse(dataHierarchyNode, newParentCrossNodeIndex, true);
                }
                return;
            }

            if (CategoricalRowMapper.Hierarchy != null)
            {
                IndexSet children = null;
                int level = 0;
                // level is the level of the children: 0 for roots, otherwise the parent level plus
                // one. A hierarchy leaf has no children and adds nothing.
                if (dataHierarchyNode == -1)
                {
                    children = categoricalRowMapper.Hierarchy.Roots;
                }
                else if (!categoricalRowMapper.Hierarchy.IsLeaf(dataHierarchyNode))
                {
                    children = categoricalRowMapper.Hierarchy.GetChildren(dataHierarchyNode);
                    level = categoricalRowMapper.Hierarchy.GetLevel(dataHierarchyNode) + 1;
                }

                // No subtotals at the leaf level: with 3 levels, children at level 1 get subtotals
                // when visibleSubtotalLevels[1] is set, and level-2 children never do.
                bool addInternalSubtotals = ((level < CategoricalRowMapper.Hierarchy.LevelCount - 1) && (visibleSubtotalLevels.Capacity > 0) && visibleSubtotalLevels[level]);  // Add if level < leaf and valid capacity and level is visible
                if (children != null)
                {
                    foreach (int child in children)
                    {
                        // Children outside the mapper's filtered nodes are skipped unless all
                        // categories are shown.
                        if (categoricalRowMapper.CategoryMode == InternalCategoryMode.ShowAll || categoricalRowMapper.FilteredNodes.HasIndex(child))
                        {
                            CxxDataHierarchy localCategoricalRowMapperHierarchy = categoricalRowMapper.Hierarchy; // making a local variable to use for null checking
                            bool isLeaf = localCategoricalRowMapperHierarchy != null && localCategoricalRowMapperHierarchy.IsLeaf(child);
                            // A hierarchy leaf becomes a row-header leaf once it is below a
                            // measure node, or when there is no measure layer and subtotals are
                            // on; above the measure layer, the measure nodes become the leaves.
                            bool leafNode = (columnNamesAdded && isLeaf) || (columnNamesLevel == -1 && !visibleSubtotalLevels.IsEmpty && isLeaf);

                            // Leaves that are not categories of the mapper get no row.
                            if (isLeaf && !categoricalRowMapper.CategoryNodes.HasIndex(child))
                                continue;

                            //Add child
                            newParentCrossNodeIndex = AddNode(child, parentCrossNode, leafNode, 0, -1);

                            // After: the child's subtree is built first, so its subtotal gets a
                            // higher index and follows the subtree.
                            if (this.columnSubtotalsLayout == CrossTableSubtotalsLayout.After)
                                this.Traverse(child, newParentCrossNodeIndex, columnNamesAdded);

                            // Add subtotal
                            if (addInternalSubtotals)
                            {
                                // The subtotal is a leaf child of the child's cross node, marked
                                // by mapper index level+1; without a measure layer its expression
                                // index is 0.
                                if (columnNamesLevel == -1)
                                {
                                    AddNode(child, newParentCrossNodeIndex, true, level + 1, 0);
                                }
                                else
                                {
                                    if (!columnNamesAdded)
                                    {
                                        // Still above the measure layer, so one subtotal is added
                                        // for each measure.
                                        for (int i = 0; i < measureExpressions.AxisExpressions.Count; i++)
                                        {
                                            AddNode(child, newParentCrossNodeIndex, true, level + 1, i);
                                        }
                                    }
                                    else
                                    {
                                        int leafIndex;
                                        int expressionIndex;
                                        // Below the measure layer, the subtotal takes the
                                        // expression of its measure ancestor.
                                        this.GetLeafAndExpressionIndex(newParentCrossNodeIndex, out leafIndex, out expressionIndex);
                                        AddNode(child, newParentCrossNodeIndex, true, level + 1, expressionIndex);
                                    }
                                }
                            }

                            // Before: the subtotal gets its index ahead of the subtree it totals.
                            if (this.columnSubtotalsLayout == CrossTableSubtotalsLayout.Before)
                                this.Traverse(child, newParentCrossNodeIndex, columnNamesAdded);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends one cross node and returns its index, recording its parent, data hierarchy node,
        /// leaf flag, subtotal level and expression index. The two lists grow with Add, so their
        /// positions match node indices only because every node is created here, in order.
        /// </summary>
        private int AddNode(int dataHierarchyNode, int parent, bool isLeaf, int rowMapperIndex, int columnIndex)
        {
            int newIndex = crossNodeCounter++;

            // Increase size of maps.
            if (newIndex >= crossLeafNodes.Capacity)
            {
                // Doubles the capacity, so 33 slots become 66 when node 33 is added; the sets and
                // arrays grow together and stay indexable by the same node.
                int newSize = crossLeafNodes.Capacity * 2;
                crossLeafNodes.InsertIndexPositions(crossLeafNodes.Capacity, newSize, false);
                subTotalNodes.InsertIndexPositions(subTotalNodes.Capacity, newSize, false);

                int[] tmp = new int[newSize];
                parentMap.CopyTo(tmp, 0);
                parentMap = tmp;
                tmp = new int[newSize];
                dataHierarchyMap.CopyTo(tmp, 0);
                dataHierarchyMap = tmp;
            }

            if (isLeaf) crossLeafNodes.AddIndex(newIndex);
            parentMap[newIndex] = parent;
            dataHierarchyMap[newIndex] = dataHierarchyNode;
            rowMapperMap.Add(rowMapperIndex);
            expressionPartIndexMap.Add(columnIndex);
            // Any positive mapper index marks the node as a subtotal.
            if (rowMapperIndex > 0) subTotalNodes.AddIndex(newIndex);

            return newIndex;
        }

    }
}
