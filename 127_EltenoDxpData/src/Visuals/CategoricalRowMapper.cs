/*
 * Translates between rows of a data table, the leaf nodes of a CxxDataHierarchy and the zero-based
 * category positions that a categorical axis shows. The constructor works out which nodes and
 * leaves survive the row filter and, unless every category is shown, builds leafToCategory;
 * categoryToLeaf is its inverse, which mapping methods rebuild lazily whenever they find it null.
 * SetSortOrder, ClearSortOrder and SetGaps replace leafToCategory and drop the cached inverse.
 * SetGaps also adds extra gap categories after the leaves of each node at one hierarchy level. The
 * cursor builders and formatting methods read these tables to turn per-row leaf indices into axis
 * positions and labels. Without a valid hierarchy, all filtered rows count as one leaf at index 0.
 */
using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using static Elteno.Dxp.Internal.Utilities.Robustness;
using System;

namespace Elteno.Dxp.Data.Visuals {
    /// <summary>
    /// Maps between leaf nodes (discrete values) and rows (indexes in the data table).
    /// </summary>
    /// <remarks>
    /// This class provides methods for converting leaf values and counts into row indexes and counts.
    /// </remarks>
    internal sealed class CategoricalRowMapper : CategoryMapper {
        /// <summary>
        /// Null when the caller passed null or a hierarchy whose IsValid is false; every member
        /// then takes its single-leaf path instead.
        /// </summary>
        private readonly CxxDataHierarchy hierarchy;
        /// <summary>
        /// Per-row data columns; when categoryIndices is null the numeric and category cursors
        /// collapse to the constant 0, and when leafIndices is null the leaf cursor does the same.
        /// </summary>
        private readonly CxxDataColumn categoryIndices;
        private readonly CxxDataColumn leafIndices;
        private readonly PlotExpressionNestingMode nestingMode;
        private readonly InternalCategoryMode categoryMode;
        /// <summary>
        /// Null means no row filter; in that case every node and leaf counts as filtered in.
        /// </summary>
        private readonly IndexSet filteredRows;
        /// <summary>
        /// leafNodes holds every leaf; filteredNodes holds the leaves and ancestors reached by
        /// filtered rows; filteredLeafNodes is their intersection, possibly widened by the
        /// constructor.
        /// </summary>
        private readonly IndexSet leafNodes;
        private readonly IndexSet filteredNodes;
        private readonly IndexSet filteredLeafNodes;
        private readonly int leafOffset; // The index of the first leaf value.

        /// <summary>
        /// Null means the identity mapping (category = leaf - leafOffset); otherwise a slot holds
        /// -1 for a leaf that gets no category.
        /// </summary>
        private ChunkedArray<int> leafToCategory; // Maps the leaf index to the sorted position.
        private ChunkedArray<int> categoryToLeaf; // Maps the sorted position back to a leaf index.
        /// <summary>
        /// Lazily defaulted by the NumericRange getter and rewritten by SetGaps so that it follows
        /// the new category numbering.
        /// </summary>
        private Range numericRange;
        private bool sorted;
        /// <summary>
        /// Set only by SetSortOrder; TryCreateTransformedNumericCursor reads these three fields to
        /// build the rank expression when sorted is true.
        /// </summary>
        private ContinuousRowMapper sortByMapper;
        private SortOrder sortOrder;
        private ExpressionCursorBuilder<bool> optionalSortRowsLimiter;
        /// <summary>
        /// Node index of the first node at the gap level; slot i of the gap tables belongs to node
        /// i + firstGapParentOffset, and -1 marks the single root gap made by SetGaps(-1, ...).
        /// </summary>
        private int firstGapParentOffset;
        private ChunkedArray<int> lastLeafPriorToGap; // Given a parent offset, find the last prior gap of that size
        private ChunkedArray<int> gapParentNodeToGapCategory; // Given a parent offset, find the gap category it maps to.
        /// <summary>
        /// Number of gap categories that passed the filter; it is added to CategoryCount, so it
        /// must be current before anything is sized by CategoryCount.
        /// </summary>
        private int extraGapCategories;
        /// <summary>
        /// Label returned by GetFormattedNodeValues for the root gap node (-1).
        /// </summary>
        private string rootLevelName;
        /// <summary>
        /// The gap level passed to SetGaps plus one.
        /// </summary>
        private int gapLevel;

        /// <summary>
        /// Same as the main constructor, without extending the filtered range.
        /// </summary>
        public CategoricalRowMapper(CxxDataHierarchy hierarchy, CxxDataColumn categoryIndices, CxxDataColumn leafIndices, PlotExpressionNestingMode nestingMode, InternalCategoryMode categoryMode, IndexSet filteredRows)
            : this(hierarchy, categoryIndices, leafIndices, nestingMode, categoryMode, filteredRows, null) {
        }

        /// <param name="extendFilteredRange">Will set also nearest top rows if they are previous of filtered rows range,
        /// value can be non-zero as well which would refer to 2nd nearest row etc. This is done only for filtered rows, for which there is no
        /// nearest leaf (when filtered rows would show only leafs). Otherwise this parameter is the same as
        /// in CategoricalColumnMapper (used when showing only filtered field values).</param>
        public CategoricalRowMapper(CxxDataHierarchy hierarchy, CxxDataColumn categoryIndices, CxxDataColumn leafIndices, PlotExpressionNestingMode nestingMode, InternalCategoryMode categoryMode, IndexSet filteredRows, int? extendFilteredRange) {
            // Fills the node sets in a fixed order: filtered nodes, then filtered leaves, then the
            // optional range extension, then ShowFilteredRange widening. Only after that are
            // leafOffset and the leaf-to-category table derived from the result.
            using (Timing.BeginBlock("CategoricalRowMapper.ctor")) {
                // Treating an invalid hierarchy as null means every later null check also covers
                // the invalid case.
                if (hierarchy != null && !hierarchy.IsValid) {
                    hierarchy = null;
                }
                sortByMapper = null;
                sortOrder = SortOrder.Ascending;

                this.hierarchy = hierarchy;
                this.categoryIndices = categoryIndices;
                this.leafIndices = leafIndices;
                this.nestingMode = nestingMode;
                this.categoryMode = categoryMode;
                this.filteredRows = filteredRows;

                //previous values from last column/row in the counter table will be passed in filteredRows, then
                // it does not matters which category mode will be, filtered leaf nodes can be only 1 and filteredNodes 
                // will be all nodes of the hierarchy
                if (hierarchy == null) {
                    // A one-slot set with its only index set acts as a single leaf 0 that stands
                    // for all filtered rows.
                    leafNodes = new IndexSet(1, true).SetReadOnly();
                    filteredNodes = leafNodes;
                    filteredLeafNodes = leafNodes;
                } else {
                    // Create an IndexSet of all leaf indices.
                    leafNodes = hierarchy.Leaves.AsReadOnly();

                    if (filteredRows == null) {
                        // Use the complete IndexSet.
                        filteredLeafNodes = leafNodes;
                        // Every node index is set, because without a row filter all nodes are
                        // active.
                        filteredNodes = new IndexSet(hierarchy.NodeCount, true).SetReadOnly();
                    } else {
                        // Find the leaf nodes that is associated with the filtered rows.
                        filteredNodes = hierarchy.GetNodesForRows(filteredRows).AsWritable();

                        // Remove the gap category indices since they do not represent real leaf nodes.
                        filteredLeafNodes = IndexSet.And(filteredNodes, hierarchy.Leaves);

                        // The sets are rebuilt as writable copies so that extra leaves and their
                        // ancestors can be added before they are frozen again.
                        if (extendFilteredRange.HasValue) {
                            filteredNodes = filteredNodes.AsWritable();
                            filteredLeafNodes = IndexSet.And(filteredNodes, hierarchy.Leaves);

                            if (!filteredLeafNodes.IsEmpty) { // To prevent extending in case when top filtered row is on first intersection (all rows are active)
                                var lastFilteredLeaf = filteredLeafNodes.Last;
                                // Adds the next extendFilteredRange node indexes after the last
                                // filtered leaf. Example: last leaf 12 and a value of 2 add 13 and
                                // 14, as long as they are below NodeCount.
                                for (var i = 1; i <= extendFilteredRange.Value; i++) {
                                    if (lastFilteredLeaf + i < hierarchy.NodeCount) {
                                        filteredLeafNodes.AddIndex(lastFilteredLeaf + i);

                                        filteredNodes.AddIndex(lastFilteredLeaf + i);
                                        var pnode = lastFilteredLeaf + i;
                                        // Walks up from the added node until GetParent returns a
                                        // negative value, so each ancestor of the added leaf is
                                        // marked as a filtered node too.
                                        while (true) {
                                            pnode = hierarchy.GetParent(pnode);
                                            if (pnode < 0)
                                                break;
                                            filteredNodes.AddIndex(pnode);
                                        }
                                    }
                                }
                            }
                        }

                        // Freezing here keeps the exposed FilteredNodes and FilteredLeafNodes from
                        // being changed by callers.
                        filteredNodes.SetReadOnly();
                        filteredLeafNodes.SetReadOnly();

                        // In ShowFilteredRange, every leaf between the first and last filtered
                        // leaf is shown, including unfiltered ones in between.
                        if (categoryMode == InternalCategoryMode.ShowFilteredRange && filteredNodes.Count > 0) {
                            var filteredLeafRanges = new IndexSet(filteredLeafNodes.Capacity);
                            // Fills the whole span from First to Last. Example: filtered leaves
                            // {5, 8} give {5, 6, 7, 8}.
                            filteredLeafRanges.AddIndexes(filteredLeafNodes.First, filteredLeafNodes.Last - filteredLeafNodes.First + 1);

                            var activeNodes = filteredLeafRanges.Clone();

                            var capacity = filteredLeafNodes.Capacity;
                            var parentNode = -1;
                            var lastParentNode = -1;
                            // Scans from the highest index down, adding the parent of each active
                            // node. When a parent's index is below its child's, the same loop
                            // later reaches that parent and adds its parent as well. parentNode
                            // carries over from earlier iterations, so inactive indexes only
                            // repeat an already added parent.
                            for (var i = capacity - 1; i >= 0; i--) {
                                if (activeNodes[i]) {
                                    parentNode = hierarchy.GetParent(i);
                                }

                                if (parentNode != lastParentNode && parentNode >= 0) {
                                    activeNodes.AddIndex(parentNode);
                                    lastParentNode = parentNode;
                                }

                            }

                            filteredNodes = activeNodes.SetReadOnly();
                            filteredLeafNodes = filteredLeafRanges.SetReadOnly();
                        }
                    }

                    // leafOffset turns leaf node indexes into zero-based slots of leafToCategory;
                    // it is -1 when the hierarchy has no leaves.
                    if (hierarchy.Leaves.Count > 0) {
                        // Store the index of the first leaf in the hierarchy.
                        leafOffset = hierarchy.Leaves.First;
                    } else {
                        leafOffset = -1;
                    }

                    // In ShowAll mode leafToCategory stays null and the identity mapping is used.
                    if (categoryMode != InternalCategoryMode.ShowAll) {
                        // Sets up a lookup from the leaf index to the category index.
                        leafToCategory = BuildLeafToCategoryMap();
                    }
                }
            }
        }

        /// <summary>
        /// Copies references only, so the clone shares the table instances. This is safe only
        /// because the mutating methods put new tables in the fields instead of writing into the
        /// shared ones.
        /// </summary>
        private CategoricalRowMapper(CategoricalRowMapper rowMapper) {
            hierarchy = rowMapper.hierarchy;
            categoryIndices = rowMapper.categoryIndices;
            leafIndices = rowMapper.leafIndices;
            nestingMode = rowMapper.nestingMode;
            categoryMode = rowMapper.categoryMode;
            filteredRows = rowMapper.filteredRows;
            leafNodes = rowMapper.leafNodes;
            filteredNodes = rowMapper.filteredNodes;
            filteredLeafNodes = rowMapper.filteredLeafNodes;
            sorted = rowMapper.sorted;
            leafOffset = rowMapper.leafOffset;
            leafToCategory = rowMapper.leafToCategory;
            categoryToLeaf = rowMapper.categoryToLeaf;
            numericRange = rowMapper.numericRange;
            sortByMapper = rowMapper.sortByMapper;
            sortOrder = rowMapper.sortOrder;
            optionalSortRowsLimiter = rowMapper.optionalSortRowsLimiter;
            lastLeafPriorToGap = rowMapper.lastLeafPriorToGap;
            extraGapCategories = rowMapper.extraGapCategories;
            rootLevelName = rowMapper.rootLevelName;
            gapParentNodeToGapCategory = rowMapper.gapParentNodeToGapCategory;
            firstGapParentOffset = rowMapper.firstGapParentOffset;
            gapLevel = rowMapper.gapLevel;
        }

        /// <summary>
        /// True if the leafs are sorted otherwise false.
        /// </summary>
        public override bool IsSorted {
            get { return sorted; }
        }

        /// <summary>
        /// True if this mapper has no hierarchy.
        /// </summary>
        public override bool IsEmpty {
            get { return hierarchy == null; }
        }

        /// <summary>
        /// True once SetGaps has run to completion.
        /// </summary>
        public bool IncludesGaps {
            get { return gapParentNodeToGapCategory != null; }
        }

        /// <summary>
        /// The hierarchy of this mapper.
        /// </summary>
        public override CxxDataHierarchy Hierarchy {
            get { return hierarchy; }
        }

        public CxxDataColumn CategoryIndices {
            get { return categoryIndices; }
        }

        public CxxDataColumn LeafIndices {
            get { return leafIndices; }
        }

        public override PlotExpressionNestingMode NestingMode {
            get { return nestingMode; }
        }

        public override InternalCategoryMode CategoryMode {
            get { return categoryMode; }
        }

        public override IndexSet LeafNodes {
            get { return leafNodes; }
        }

        public override IndexSet FilteredLeafNodes {
            get { return filteredLeafNodes; }
        }

        public override int LevelCount {
            get { return hierarchy != null ? hierarchy.LevelCount : 0; }
        }

        public override IndexSet FilteredNodes {
            get { return filteredNodes; }
        }

        public override IndexSet CategoryNodes {
            // The leaves that become categories: the filtered leaves, unless every leaf is shown.
            get { return CategoryMode != InternalCategoryMode.ShowAll ? FilteredLeafNodes : LeafNodes; }
        }


        /// <summary>
        /// The leaf that represents the smallest leaf value.
        /// </summary>
        public override int FirstLeaf {
            // Stays at the field default of 0 when there is no hierarchy.
            get {
                // The leaf is not sorted, so leafOffset is always the first leaf.
                return leafOffset;
            }
        }

        /// <summary>
        /// The number of leaves in the hierarchy.
        /// </summary>
        public override int LeafCount {
            get { return LeafNodes.Count; }
        }

        /// <summary>
        /// The number of categories in the hierarchy.
        /// </summary>
        public override int CategoryCount {
            // Example: 4 category leaves and 2 gap categories give 6 categories.
            get { return CategoryNodes.Count + extraGapCategories; }
        }

        /// <summary>
        /// The range of candidate indexes that can be used for numeric transformations.
        /// </summary>
        public override Range NumericRange {
            get {
                // An invalid range is replaced with the full span 0..CategoryCount-1; for 5
                // categories that is 0..4.
                if (!numericRange.IsValidRange) {
                    numericRange = new Range(0, CategoryCount - 1);
                }
                return numericRange;
            }
            set { numericRange = value; }
        }

        /// <summary>
        /// Returns a range that contains the leaf indexes used in the filtered data.
        /// </summary>
        public override Range ActiveCategoryRange {
            get {
                var leaves = FilteredLeafNodes;
                // With no filtered leaves there is no active range.
                if (filteredLeafNodes.Count == 0) {
                    return Range.InvalidRange;
                }
                // After sorting, category order no longer follows leaf order, so every filtered
                // leaf is mapped and the minimum and maximum are taken. Example: mapped categories
                // 3, 1, 4 give 1..4.
                if (sorted) {
                    // Since this is sorted I don't know if the indexes we get from the hierarchy is also sorted
                    var minInt = -1;
                    var maxInt = -1;
                    foreach (var node in filteredLeafNodes) {
                        var leafToCategory = MapLeafToCategory(node);
                        if (minInt == -1) {
                            minInt = leafToCategory;
                            maxInt = leafToCategory;
                        } else if (leafToCategory < minInt) {
                            minInt = leafToCategory;
                        } else if (leafToCategory > maxInt) {
                            maxInt = leafToCategory;
                        }
                    }
                    return new Range(minInt, maxInt);
                }

                // Unsorted, categories rise with leaf index, so the first and last filtered leaves
                // bound the range.
                var min = MapLeafToCategory(leaves.First);
                var max = MapLeafToCategory(filteredLeafNodes.Last);
                return new Range(min, max);
            }
        }
        /// <summary>
        /// Gets the root level name
        /// </summary>
        public string RootLevelName {
            get { return rootLevelName; }
        }
        /// <summary>
        /// Gets the gap level
        /// </summary>
        public int GapLevel {
            get { return gapLevel; }
        }

        public override CategoryMapper Clone() {
            return new CategoricalRowMapper(this);
        }

        /// <summary>
        /// Returns to leaf order. In every mode except ShowAll the table is rebuilt from the filter
        /// and any gap tables; in ShowAll it stays null, so the identity mapping applies.
        /// </summary>
        public override void ClearSortOrder() {
            sorted = false;
            leafToCategory = null;
            categoryToLeaf = null;
            if (categoryMode != InternalCategoryMode.ShowAll) {
                // Sets up a lookup from the leaf index to the category index.
                leafToCategory = BuildLeafToCategoryMap();
            }
        }

        /// <summary>
        /// Inserts a gap category after the leaves of each node at the given level. Level -1 adds a
        /// single gap after all leaves, represented by node -1. rootLevelName is stored before any
        /// early return, and the hierarchy must be a CxxDataHierarchyImpl because a hierarchy
        /// cursor is needed to find the gaps.
        /// </summary>
        public void SetGaps(int level, string rootLevelName) {
            this.rootLevelName = rootLevelName;
            var cxxHierarchy = Hierarchy as CxxDataHierarchyImpl;
            if (cxxHierarchy == null) {
                throw new NotSupportedException("Gaps are only supported in CategoricalRowMappers with a CxxDataHierarchyImpl.");
            }
            var hierarchyNodeCount = Hierarchy.NodeCount;
            // An empty hierarchy gets no gap tables, so IncludesGaps stays false.
            if (hierarchyNodeCount < 1) {
                return;
            }

            int firstFilteredIndex = 0;
            var lastFilteredIndex = -1;

            var canFindFilteredRange = CategoryCount > 0;
            // The current numeric range ends are saved as leaf indexes, so they can be mapped back
            // after the categories are renumbered below.
            if (numericRange.IsValidRange && canFindFilteredRange) {
                firstFilteredIndex = MapCategoryToLeaf((int)numericRange.Low);
                lastFilteredIndex = MapCategoryToLeaf((int)numericRange.High);
            }
            // Need to add 1 since the hierarchy level (i.e. 0, 1, 2) is 0-indexed.
            gapLevel = level + 1;

            firstGapParentOffset = -1;
            lastLeafPriorToGap = null;
            // One gap slot whose last prior leaf is the highest node index; no leaf exceeds it, so
            // BuildLeafToCategoryMap assigns this gap in its trailing loop after all leaves.
            if (level == -1) {
                lastLeafPriorToGap = new ChunkedArray<int>(0, 1);
                lastLeafPriorToGap[0] = hierarchyNodeCount-1;
            } else {
                // The walk fills lastLeafPriorToGap with the last leaf under each node at the
                // level, and sets firstGapParentOffset to the first such node.
                var cursorBuilder = cxxHierarchy.CreateHierarchyCursorBuilder();
                int invalidIndexCount = 0;
                int foundGaps = 0;
                using (var cursor = cursorBuilder.Build())
                {
                    FindLeafNodesPriorToEachGap(level, cursor, ref firstGapParentOffset, ref invalidIndexCount, ref lastLeafPriorToGap, ref foundGaps);
                }
            }
            // A fresh table, not a write into the old one, so clones that share the previous table
            // are unaffected.
            gapParentNodeToGapCategory = new ChunkedArray<int>(0, lastLeafPriorToGap.Count);

            var foundCategories = 0;
            // Counts the gaps that will receive a category, using the same conditions that
            // BuildLeafToCategoryMap applies. The root gap (node -1) counts when anything at all
            // is filtered.
            for (int i = 0; i < lastLeafPriorToGap.Count && canFindFilteredRange; i++) {
                if ((i + firstGapParentOffset) >= 0) {
                    if (categoryMode == InternalCategoryMode.ShowAll || filteredNodes[i + firstGapParentOffset]) {
                        foundCategories++;
                    }
                } else if (categoryMode == InternalCategoryMode.ShowAll || !filteredNodes.IsEmpty) {
                    foundCategories++;
                }
            }
            extraGapCategories = foundCategories;

            // Update the lookup tables
            leafToCategory = BuildLeafToCategoryMap();
            // Cleared because the inverse depends on the new numbering and the new CategoryCount;
            // MapCategoryToLeaf rebuilds it on demand.
            categoryToLeaf = null;

            // Maps the saved end leaves to their new categories. If the category just after the
            // high end is a gap, the range grows to include it. Example: leaves A, B under P1 and
            // C under P2 become A=0, B=1, gap P1=2, C=3, gap P2=4, so a range over A..B becomes
            // 0..2.
            if (numericRange.IsValidRange && canFindFilteredRange) {
                // Update NumericRange
                var highIndex = MapLeafToCategory(lastFilteredIndex);
                var lowIndex = MapLeafToCategory(firstFilteredIndex);
                var newRange = new Range(lowIndex, highIndex);
                if (!IsLeafNode(MapCategoryToLeaf(highIndex+1))) {
                    newRange = new Range(lowIndex, highIndex+1);
                }
                
                numericRange = newRange;
            }
        }

        /// <summary>
        /// sortOrderIndices lists the current categories in their new order; a null array just
        /// clears the sort.
        /// </summary>
        public override void SetSortOrder(int[] sortOrderIndices, ContinuousRowMapper mapperToSortBy, SortOrder sortOrder, ExpressionCursorBuilder<bool> optionalSortRowsLimiter) {
            if (sortOrderIndices == null) {
                ClearSortOrder();
                return;
            }
            this.sortByMapper = mapperToSortBy;
            this.sortOrder = sortOrder;
            this.optionalSortRowsLimiter = optionalSortRowsLimiter;

            // Validate that the sortOrderIndices contains valid unique indices.
            ValidateSortOrder(sortOrderIndices);

            sorted = true;

            // Remap the indexes in leafToCategory
            var newLeafToCategory = BuildLeafToCategoryMap();
            // The base table is rebuilt unsorted, so sort orders never compound, and it is
            // inverted to find which leaf owns each current category.
            var currentCategoryToLeaf = BuildCategoryToLeafMap(newLeafToCategory);
            // Position i in the array becomes the new category of that leaf. Example: {2, 0, 1}
            // gives the leaf of category 2 the value 0, the leaf of category 0 the value 1 and the
            // leaf of category 1 the value 2.
            for (var i = 0; i < sortOrderIndices.Length; i++) {
                var rowIndex = sortOrderIndices[i];
                var leafIndex = currentCategoryToLeaf[rowIndex];
                newLeafToCategory[leafIndex - leafOffset] = i;
            }

            // Replace the lookup tables with new ones so it stays read-only
            leafToCategory = newLeafToCategory;
            // The inverse no longer matches the new table, so it is dropped and rebuilt on demand.
            categoryToLeaf = null;
        }

        public override int MapRowToLeaf(int rowIndex) {
            if (hierarchy == null) {
                return 0;
            }
            // A row's node at the deepest level is its leaf.
            return hierarchy.GetNode(rowIndex, hierarchy.LevelCount - 1);
        }

        public override IndexSet MapLeafToRows(int leafIndex) {
            if (hierarchy == null) {
                if (filteredRows == null) {
                    throw new InvalidOperationException("No data rows available.");
                }

                return filteredRows.Clone();
            }

            return hierarchy.GetRowsForNode(leafIndex);
        }

        /// <returns>
        /// The rows that belongs to each category. May not use the same IndexSet instance multiple times.
        /// </returns>
        public override IList<IndexSet> GetCategoryRows() {
            // Returns one IndexSet per category in category order. Without a hierarchy, the only
            // category holds a copy of the filtered rows.
            if (hierarchy == null && filteredRows == null) {
                throw new InvalidOperationException("No data rows available.");
            }

            var sparseCategoryRows = new List<IndexSet>();

            if (hierarchy == null) { //for last value title row in the counter table when aggregation is filtered field values
                sparseCategoryRows.Add(filteredRows.Clone());
                return sparseCategoryRows;
            }
            var categories = CategoryCount;

            bool allCategoriesQualified = false;
            // Also caches the inverse table as a side effect; with no leafToCategory at all,
            // category c is simply leaf c + leafOffset.
            if (categoryToLeaf == null) {
                if (leafToCategory == null) {
                    allCategoriesQualified = true;
                } else {
                    categoryToLeaf = BuildCategoryToLeafMap(leafToCategory);
                }
            }
            // Holds one row set per leaf, in leaf order starting at the first leaf.
            var denseCategoryRows = hierarchy.GetRowsForLeaves();

            // No need to materialize the list of rows for each category into a full list
            // since we have the dense equivalent
            if (allCategoriesQualified && leafOffset == 0 && denseCategoryRows.Count == CategoryCount) {
                return denseCategoryRows;
            }
            // Gap categories map to a non-leaf node (or -1) and get an empty set; real leaves
            // reuse the dense set for their position relative to the first leaf.
            for (var cat = 0; cat < categories; cat++) {
                var leaf = allCategoriesQualified ? cat + leafOffset : categoryToLeaf[cat];
                if (!IsLeafNode(leaf)) {
                    // Gap categories have no rows of their own.
                    sparseCategoryRows.Add(new IndexSet(denseCategoryRows.Count > 0 ? denseCategoryRows[0].Capacity : 0, false));
                    continue;
                }

                // Move the index from leaf node space to leaf node space relative to the total result 
                // from hierarchy.GetRowsForLeaves.
                sparseCategoryRows.Add(denseCategoryRows[leaf - hierarchy.Leaves.First]);
            }
            return sparseCategoryRows;
        }

        /// <summary>
        /// Gap parent nodes, including -1 for the root gap, are looked up in the gap table first;
        /// any other node goes through leafToCategory, where -1 means the leaf has no category.
        /// </summary>
        public override int MapLeafToCategory(int leafIndex) {
            ValidateLeafOrGapParentIndex(leafIndex);
            if (gapParentNodeToGapCategory != null && firstGapParentOffset <= leafIndex && leafIndex < (firstGapParentOffset + gapParentNodeToGapCategory.Count)) {
                return gapParentNodeToGapCategory[leafIndex - firstGapParentOffset];
            } else {
                if (leafToCategory == null) {
                    return leafIndex - leafOffset;
                }
                return leafToCategory[leafIndex - leafOffset];
            }
        }

        /// <summary>
        /// Lazily inverts leafToCategory; a result that is not a leaf node is a gap parent, or -1
        /// for the root gap.
        /// </summary>
        public override int MapCategoryToLeaf(int categoryIndex) {
            ValidateCategoryIndex(categoryIndex);
            if (categoryToLeaf == null) {
                if (leafToCategory == null) {
                    return categoryIndex + leafOffset;
                }
                categoryToLeaf = BuildCategoryToLeafMap(leafToCategory);
            }
            return categoryToLeaf[categoryIndex];
        }

        /// <summary>
        /// Column properties and origins of the hierarchy levels, root level first, taken from the
        /// path of the first leaf.
        /// </summary>
        public override Tuple<ImmutableList<DataColumnProperties>, ImmutableList<ColumnOrigin>> GetLeafProperties() {
            if (hierarchy == null) {
                return new Tuple<ImmutableList<DataColumnProperties>, ImmutableList<ColumnOrigin>>(ImmutableList<DataColumnProperties>.Empty, ImmutableList<ColumnOrigin>.Empty);
            }

            var origins = new ImmutableListBuilder<ColumnOrigin>(Array.Empty<ColumnOrigin>());
            var levelPropertiesReversed = new List<DataColumnProperties>();
            var originsReversed = new List<ColumnOrigin>();

            // The walk runs leaf to root, so both lists are collected in reverse and flipped
            // below.
            if (hierarchy.Leaves.Count > 0) {
                //to find the group columns, we follow the leaf and go upwards to the 
                //root of the data table hierarchy and collect all those grouping columns
                var node = hierarchy.Leaves.First;
                while (node >= 0) {
                    var level = hierarchy.GetLevel(node);
                    levelPropertiesReversed.Add(hierarchy.GetHierarchyLevelColumnProperties(level));
                    originsReversed.Add(hierarchy.GetLevelOrigin(level));
                    node = hierarchy.GetParent(node);
                }
            }

            //this whole section is calculating the resulted columns in correct order
            var levelProperties = new ImmutableListBuilder<DataColumnProperties>(levelPropertiesReversed.Count);
            for (int i = levelPropertiesReversed.Count - 1; i >= 0; i--) {
                levelProperties.Add(levelPropertiesReversed[i]);
                origins.Add(originsReversed[i]);
            }

            return new Tuple<ImmutableList<DataColumnProperties>, ImmutableList<ColumnOrigin>>(levelProperties.Build(), origins.Build());
        }

        /// <summary>
        /// Raw values along the leaf's path; an empty array without a hierarchy.
        /// </summary>
        public override object[] GetLeafValues(int leafIndex) {
            ValidateLeafIndex(leafIndex);
            if (hierarchy == null) {
                return Array.Empty<object>();
            }
            return hierarchy.GetNodePathValues(leafIndex);
        }

        public override string[] GetFormattedLeafValues(int leafIndex) {
            ValidateLeafIndex(leafIndex);
            if (hierarchy == null) {
                return Array.Empty<string>();
            }
            // Collects the leaf and then its ancestors, so the list runs leaf first. Example: leaf
            // 7 with parent 2 and root 0 gives [7, 2, 0], and the reversal below returns the
            // labels in order 0, 2, 7.
            var indices = new List<int>();
            var index = leafIndex;
            while (index >= 0) {
                indices.Add(index);
                index = hierarchy.GetParent(index);
            }

            var nodeFormattedValues = hierarchy.GetFormattedNodeValues(indices, true);
            var formatted = new string[nodeFormattedValues.Count];
            var i = nodeFormattedValues.Count;
            for (var x = 0; x < nodeFormattedValues.Count; x++) {
                formatted[x] = nodeFormattedValues[--i];
            }
            return formatted; // Need to return the values in the proper order for this leaf
        }

        /// <summary>
        /// Formats the union of all path nodes in one batch instead of once per leaf. Without a
        /// hierarchy, a single empty array is returned whatever the input count.
        /// </summary>
        public override IList<string[]> GetFormattedLeafValues(IList<int> leafIndexes) {
            if (hierarchy == null) {
                return new List<string[]> { Array.Empty<string>() };
            }
            // Shared ancestors are added once, since the set ignores duplicates.
            var allFormattingIndexes = new IndexSetBuilder(hierarchy.NodeCount);
            foreach (var leafIndex in leafIndexes) {
                ValidateLeafIndex(leafIndex);

                var index = leafIndex;
                while (index >= 0) {
                    allFormattingIndexes.AddIndex(index);
                    index = hierarchy.GetParent(index);
                }
            }

            var collectedIndexes = allFormattingIndexes.Build();
            // Maps a node index to its position in the batch, which follows the set's enumeration
            // order; -1 marks nodes that are not in the batch.
            var collectedIndexesLookup = new ChunkedArray<int>(-1, collectedIndexes.Capacity);
            var i = 0;
            foreach (var foundIndex in collectedIndexes) {
                collectedIndexesLookup[foundIndex] = i++;
            }

            var properIndexOrdering = collectedIndexes;

            var properOrderFormattings =
                hierarchy.GetFormattedNodeValues(new ChunkedList<int>(properIndexOrdering), true);
            var result = new ChunkedList<string[]>();
            foreach (var leafIndex in leafIndexes) {
                // Each result holds LevelCount labels and is filled from the end, so the leaf
                // label lands last and the root label first.
                var leafPathFormattings = new string[hierarchy.LevelCount];
                int level = leafPathFormattings.Length;
                var index = leafIndex;
                while (index >= 0) {
                    leafPathFormattings[--level] = properOrderFormattings[collectedIndexesLookup[index]];
                    index = hierarchy.GetParent(index);
                }
                result.Add(leafPathFormattings);
            }
            return result;
        }

        /// <summary>
        /// With gaps present, -1 entries stand for the root gap and are shown as rootLevelName;
        /// without gaps the call goes straight to the base implementation.
        /// </summary>
        public override IList<string> GetFormattedNodeValues(IList<int> nodeIndecies, bool formatInvalidValues) {
            if (gapParentNodeToGapCategory != null) {
                var originalValueIndeces = new List<int>();
                var collectedIndices = 0;
                var lastSeenValidIndex = -1;
                foreach (var nodeIdx in nodeIndecies) {
                    // Positions of -1 are recorded, along with the position of the last valid node
                    // anywhere in the list.
                    if (nodeIdx == -1) {
                        originalValueIndeces.Add(collectedIndices);
                    } else {
                        lastSeenValidIndex = collectedIndices;
                    }
                    collectedIndices++;
                }
                if (originalValueIndeces.Count > 0) {
                    // We have one or more gaps, so set those to valid values
                    if (nodeIndecies.Count > originalValueIndeces.Count) {
                        foreach (var invalidIndex in originalValueIndeces) {
                            // Each -1 is temporarily replaced in the caller's list with the last
                            // valid node so the base call gets only real nodes, and those labels
                            // are then overwritten with rootLevelName.
                            nodeIndecies[invalidIndex] = nodeIndecies[lastSeenValidIndex];
                        }
                        var callResult = base.GetFormattedNodeValues(nodeIndecies, formatInvalidValues);
                        foreach (var invalidIndex in originalValueIndeces) {
                            callResult[invalidIndex] = rootLevelName;
                        }
                        return callResult;
                    } else {
                        // This is a horribly specialized case where ONLY a gap is included
                        var allRootValues = new ChunkedList<string>(nodeIndecies.Count);
                        foreach (var invalidIndex in originalValueIndeces) {
                            allRootValues.Add(rootLevelName);
                        }
                        return allRootValues;
                    }
                }
            }
            return base.GetFormattedNodeValues(nodeIndecies, formatInvalidValues);
        }

        /// <summary>
        /// -1 is the root gap marker and is never a leaf, so it is checked before indexing the set.
        /// </summary>
        public override bool IsLeafNode(int nodeIndex) {
            return nodeIndex != -1 && leafNodes[nodeIndex];
        }

        /// <summary>
        /// Outside ShowAll, children that no filtered row reaches are left out.
        /// </summary>
        public override IndexSet GetCategoryNodeChildren(int nodeIndex) {
            if (hierarchy == null) {
                return new IndexSet(leafNodes.Capacity, false);
            }
            var result = CategoryMode != InternalCategoryMode.ShowAll ? IndexSet.And(hierarchy.GetChildren(nodeIndex), filteredNodes) : hierarchy.GetChildren(nodeIndex);
            return result;
        }


        public override IEnumerable<object[]> GetFilteredLeafNodeValues() {
            var leafIndexes = FilteredLeafNodes;
            if (hierarchy == null) {
                var empty = Array.Empty<object>();
                for (var i = 0; i < leafIndexes.Count; i++) {
                    yield return empty;
                }
            } else {
                foreach (var leafRowValue in hierarchy.GetNodePathValues(leafIndexes)) {
                    yield return leafRowValue;
                }
            }
        }

        /// <summary>
        /// Builds a per-row numeric axis position; this method always returns true.
        /// </summary>
        public override bool TryCreateTransformedNumericCursor(out ExpressionCursorBuilder<double> transformedCursor) {
            if (categoryIndices == null) {
                transformedCursor = ExpressionCursorBuilder.ValidConstant(0.0, DataType.Real);
                return true;
            }

            // Sorted case: the sort-by value is summed per category, with rows rejected by the
            // optional limiter made invalid. The sums are ranked in sortOrder, and the rank is
            // shifted down by one.
            if (IsSorted) {
                ExpressionCursorBuilder<int> categoryIndicesCursorBuilder = ExpressionCursorBuilder.Column<int>(categoryIndices);

                ExpressionCursorBuilder<double> sortByTransformCursorBuilder;
                sortByMapper.TryCreateTransformedNumericCursor(out sortByTransformCursorBuilder);

                var sumOverSortOrder = new ImmutableListBuilder<ExpressionCursorBuilder>(Array.Empty<ExpressionCursorBuilder>());
                sumOverSortOrder.Add(categoryIndicesCursorBuilder);
                var sortRankCursor = ExpressionCursorBuilder.InternalBarSorting(
                    ExpressionCursorBuilder.SumOver(optionalSortRowsLimiter != null ? ExpressionCursorBuilder.If(optionalSortRowsLimiter, sortByTransformCursorBuilder, ExpressionCursorBuilder.InvalidConstant<double>(DataType.Real)) : sortByTransformCursorBuilder, sumOverSortOrder.Build()), 
                    sortOrder, categoryIndicesCursorBuilder, true);
                // We return a number interpretable as a rank for this category
                transformedCursor = ExpressionCursorBuilder.Cast<double>(ExpressionCursorBuilder.Minus(sortRankCursor, ExpressionCursorBuilder.ValidConstant(1, DataType.Integer)), DataType.Real);
            } else if (gapParentNodeToGapCategory != null && extraGapCategories > 1) {
                // The raw category column has no gap slots, so each value is shifted by the number
                // of gaps that come before it.
                var catCursorBuilder = ExpressionCursorBuilder.Column<int>(categoryIndices);
                var gaps = 0;
                var conditions = new List<ExpressionCursorBuilder<bool>>();
                var outcomes = new List<ExpressionCursorBuilder<int>>();
                ExpressionCursorBuilder<int> defaultOutcome = null;
                // Every active gap except the last adds a condition "below its position minus
                // earlier gaps", and the last gap provides the default. Example: gaps at 2 and 4
                // give raw 0..1 unchanged and raw 2 becomes 3.
                foreach (var catMapped in gapParentNodeToGapCategory) {
                    if (catMapped != -1) {
                        if (gaps < extraGapCategories - 1) {
                            conditions.Add(ExpressionCursorBuilder.LessThan(catCursorBuilder, ExpressionCursorBuilder.ValidConstant(catMapped - gaps, DataType.Integer)));
                            outcomes.Add(ExpressionCursorBuilder.Plus(catCursorBuilder, ExpressionCursorBuilder.ValidConstant(gaps, DataType.Integer)));
                        } else {
                            defaultOutcome = ExpressionCursorBuilder.Plus(catCursorBuilder, ExpressionCursorBuilder.ValidConstant(gaps, DataType.Integer));
                        }
                        gaps++;
                    }
                }
                transformedCursor = ExpressionCursorBuilder.Cast<double>(ExpressionCursorBuilder.Case(conditions, outcomes, defaultOutcome), DataType.Real);
            } else {
                transformedCursor = ExpressionCursorBuilder.CreateNumeric(categoryIndices);
            }
            return true;
        }


        public override bool TryCreateTransformedNumericRangeCursor(out ExpressionCursorBuilder<double> minCursor, out ExpressionCursorBuilder<double> maxCursor) {
            ExpressionCursorBuilder<double> transformedCursorBuilder;
            if (!TryCreateTransformedNumericCursor(out transformedCursorBuilder)) {
                minCursor = null;
                maxCursor = null;
                return false;
            }

            // Each category spans half a unit on either side of its position; category 3 covers
            // 2.5 to 3.5.
            minCursor = ExpressionCursorBuilder.Minus(transformedCursorBuilder, ExpressionCursorBuilder.ValidConstant(0.5, DataType.Real));
            maxCursor = ExpressionCursorBuilder.Plus(transformedCursorBuilder, ExpressionCursorBuilder.ValidConstant(0.5, DataType.Real));
            return true;
        }

        public override IDataRowCompatibleCursor<int> CreateCategoryIndicesCursor(DataRowCursorBuilder cursorBuilder) {
            if (categoryIndices == null) {
                return cursorBuilder.CreateValidConstant(0, DataType.Integer);
            }

            // When a table exists, categories come from the leaf column instead of the raw
            // category column, so sorting, filtering and gaps are applied.
            if (leafToCategory != null) { //means we need to remap the leaf indices
                var leafCursor = cursorBuilder.Create<int>(leafIndices);
                // Each valid leaf value is used directly as the index into leafToCategory, and
                // invalid rows stay invalid. The lambda reads the field at every block, so a later
                // change to the table changes what this cursor yields.
                var minimalCursor = new BlockGetter<int>((values, valid, count) => {
                    bool[] validBuffer;
                    var leaves = leafCursor.GetCurrentBlock(out validBuffer);

                    for (var i = 0; i < count; i++) {
                        if (validBuffer[i]) {
                            values[i] = leafToCategory[leaves[i]];
                            valid[i] = true;
                        } else {
                            valid[i] = false;
                        }
                    }
                });
                return cursorBuilder.Create<int>(minimalCursor);

            }
            return cursorBuilder.Create<int>(categoryIndices);
        }


        public override ExpressionCursor<int> CreateLeafIndicesCursor(DataRowCursorBuilder cursorBuilder) {
            if (leafIndices == null) {
                return cursorBuilder.CreateValidConstant(0, DataType.Integer);
            }
            return cursorBuilder.Create<int>(leafIndices);
        }

        /// <summary>
        /// Succeeds only when the key has exactly one part per hierarchy level; otherwise value is
        /// empty and the result is false.
        /// </summary>
        public override bool TryFormatCategory(ICategoryKey key, out string value) {
            ValidateArgumentNotNull("key", key);
            if (hierarchy == null || key.Parts.Count != hierarchy.LevelCount) {
                value = string.Empty;
                return false;
            }

            value = hierarchy.FormatCategoryKey(key.Parts);
            return true;
        }

        private static void ValidateSortOrder(int[] sortOrder) {
        }

        /// <summary>
        /// Depth-first walk with the cursor. lastSeenLeaf carries across siblings, so after the
        /// subtree of a node at the target level it holds that subtree's last leaf, which is then
        /// written into the next gap slot.
        /// </summary>
        private void FindLeafNodesPriorToEachGap(int level, CxxHierarchyCursor cursor, ref int firstGapParentOffset, ref int lastSeenLeaf, ref ChunkedArray<int> gapParentNodeToLeaf, ref int foundGaps) {
            while (cursor.MoveNext()) {
                int nodeLevel = cursor.Level;
                var isLeaf = cursor.IsLeaf();
                var currentNodeIndex = cursor.CurrentNodeIndex;
                if (!isLeaf) { // Its a node, so recurse down
                    // On the first non-leaf node at the level, the table is sized to the level's
                    // node count and its index becomes the offset for all slots.
                    if (nodeLevel == level && gapParentNodeToLeaf == null) {
                        var gapParentCount = Hierarchy.GetNodesForLevel(nodeLevel).Count;
                        gapParentNodeToLeaf = new ChunkedArray<int>(0, gapParentCount);
                        firstGapParentOffset = currentNodeIndex;
                    }
                    cursor.MoveDown();
                    FindLeafNodesPriorToEachGap(level, cursor, ref firstGapParentOffset, ref lastSeenLeaf, ref gapParentNodeToLeaf, ref foundGaps);
                    cursor.MoveUp();
                    // Recorded after MoveUp, once the whole subtree of this node has been walked.
                    if (nodeLevel == level) {
                        gapParentNodeToLeaf[foundGaps++] = lastSeenLeaf;
                    }
                } else { // Leaf node
                    lastSeenLeaf = currentNodeIndex;
                }
            }
        }

        /// <summary>
        /// Numbers leaves, and any gap slots, in leaf order, skipping whatever fails the filter.
        /// Filtered-out leaves get -1 and filtered-out gaps get -1 in gapParentNodeToGapCategory,
        /// which this method fills in place.
        /// </summary>
        private ChunkedArray<int> BuildLeafToCategoryMap() {
            // Creates the leafIndexToCategoryIndex lookup table.
            var leafCount = LeafCount;
            var newLeafToCategory = new ChunkedArray<int>(0, leafCount);
            if (leafCount < 1) {
                return newLeafToCategory;
            }

            var hasFilteredGaps = gapParentNodeToGapCategory != null;
            var showAll = categoryMode == InternalCategoryMode.ShowAll;
            if (!showAll || hasFilteredGaps) {
                var category = 0;
                var leafParentNodeIdx = 0;
                if (hierarchy == null) {
                    newLeafToCategory[0] = 0;
                    category = 1;

                } else {
                    // Assigns all leaves (and maybe some gaps) to a category.
                    foreach (var index in hierarchy.Leaves) {
                        // A gap is placed when the first leaf past its parent's last leaf appears,
                        // so its category comes after all of that parent's leaves.
                        if (hasFilteredGaps && index > lastLeafPriorToGap[leafParentNodeIdx]) {
                            gapParentNodeToGapCategory[leafParentNodeIdx] = (showAll || filteredNodes[leafParentNodeIdx+firstGapParentOffset]) ? category++ : -1;
                            leafParentNodeIdx++;
                        }
                        // The slot is the leaf index minus leafOffset.
                        newLeafToCategory[index - leafOffset] = (filteredLeafNodes.HasIndex(index) || showAll) ? category++ : -1;
                    }
                }

                if (hasFilteredGaps) {
                    // There may be tailing gaps left in the categories for datatables with few rows
                    for (; leafParentNodeIdx < gapParentNodeToGapCategory.Count; leafParentNodeIdx++) {
                        // Gaps not yet placed, such as the last parent's or the root gap, get
                        // categories after the last leaf. The root gap (offset -1) counts when
                        // anything is filtered.
                        gapParentNodeToGapCategory[leafParentNodeIdx] = (showAll || (firstGapParentOffset != -1 && filteredNodes[leafParentNodeIdx + firstGapParentOffset]) || (firstGapParentOffset == -1 && !filteredNodes.IsEmpty)) ? category++ : -1;
                    }
                }
            } else {
                // With no filter and no gaps, categories equal leaf slots.
                for (var i = 0; i < leafCount; i++) {
                    newLeafToCategory[i] = i;
                }
            }

            return newLeafToCategory;
        }

        /// <summary>
        /// The result is sized by CategoryCount, so extraGapCategories must already be set. Leaves
        /// with category -1 are skipped.
        /// </summary>
        private ChunkedArray<int> BuildCategoryToLeafMap(ChunkedArray<int> leafToCategory) {
            // Inverts the leafIndexToCategoryIndex lookup table.
            var newCategoryToLeaf = new ChunkedArray<int>(0, CategoryCount);
            for (var i = 0; i < leafToCategory.Count; i++) {
                var category = leafToCategory[i];
                if (category >= 0) {
                    newCategoryToLeaf[category] = i + leafOffset;
                }
            }
            // Gap categories map back to their parent node index, or to -1 for the root gap.
            if (gapParentNodeToGapCategory != null) {
                for (var i = 0; i < gapParentNodeToGapCategory.Count; i++) {
                    var category = gapParentNodeToGapCategory[i];
                    if (category >= 0) {
                        newCategoryToLeaf[category] = i + firstGapParentOffset;
                    }
                }
            }
            return newCategoryToLeaf;
        }

        /// <summary>
        /// Valid leaf indexes run from leafOffset to the leaf set's capacity minus one.
        /// </summary>
        private void ValidateLeafIndex(int leafIndex) {
            if (leafIndex < leafOffset || leafIndex >= leafNodes.Capacity) {
                ValidateArgumentRangeAfterContractBlock("leafIndex", leafOffset, leafNodes.Capacity-1, leafIndex);
            }
        }
        /// <summary>
        /// Indexes inside the gap parent window, including -1 for the root gap, skip the leaf range
        /// check.
        /// </summary>
        void ValidateLeafOrGapParentIndex(int leafIndex) {
            if (gapParentNodeToGapCategory == null || firstGapParentOffset > leafIndex || leafIndex >= (firstGapParentOffset + gapParentNodeToGapCategory.Count)) {
                ValidateLeafIndex(leafIndex);
            }
        }

        /// <summary>
        /// Valid categories run from 0 to CategoryCount - 1, gap categories included.
        /// </summary>
        private void ValidateCategoryIndex(int categoryIndex) {
            if (categoryIndex < 0 || categoryIndex >= CategoryCount) {
                ValidateArgumentIndexAfterContractBlock("categoryIndex", CategoryCount, categoryIndex);
            }
        }
    }
}
