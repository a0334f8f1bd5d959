using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Visuals
{
    /// <summary>
    /// Base for category axes: maps between hierarchy nodes, leaves, categories and rows, and
    /// exposes the numeric range the categories occupy.
    /// </summary>
    internal abstract class CategoryMapper : INumericRowMapper, ICategoricalRowMapper
    {
        public abstract Range ActiveCategoryRange { get; }
        public abstract int CategoryCount { get; }
        public abstract InternalCategoryMode CategoryMode { get; }
        public abstract IndexSet CategoryNodes { get; }
        public abstract IndexSet FilteredLeafNodes { get; }
        public abstract IndexSet FilteredNodes { get; }
        public abstract int FirstLeaf { get; }
        public abstract CxxDataHierarchy Hierarchy { get; }
        public abstract bool IsEmpty { get; }
        public abstract bool IsSorted { get; }
        public abstract int LeafCount { get; }
        public abstract IndexSet LeafNodes { get; }
        public abstract int LevelCount { get; }
        public abstract PlotExpressionNestingMode NestingMode { get; }
        public abstract Range NumericRange { get; set; }

        public abstract CategoryMapper Clone();
        public abstract IndexSet GetCategoryNodeChildren(int nodeIndex);
        public abstract string[] GetFormattedLeafValues(int leafIndex);
        public abstract IList<string[]> GetFormattedLeafValues(System.Collections.Generic.IList<int> leafIndexes);

        public abstract Tuple<ImmutableList<DataColumnProperties>, ImmutableList<ColumnOrigin>> GetLeafProperties();
        public abstract object[] GetLeafValues(int leafIndex);
        public abstract bool IsLeafNode(int nodeIndex);
        public abstract int MapCategoryToLeaf(int categoryIndex);
        public abstract int MapLeafToCategory(int leafIndex);
        public abstract IndexSet MapLeafToRows(int leafIndex);
        public abstract int MapRowToLeaf(int rowIndex);
        public abstract void SetSortOrder(int[] sortOrderIndices, ContinuousRowMapper mapperToSortBy, SortOrder sortOrder, ExpressionCursorBuilder<bool> optionalSortRowsLimiter);
        public abstract void ClearSortOrder();
        public abstract bool TryFormatCategory(ICategoryKey key, out string value);

        /// <summary>
        /// The filtered and visible leaf nodes are returned in an enumeration. The values are in a collection format rather than a tabular format.
        /// </summary>
        public abstract IEnumerable<object[]> GetFilteredLeafNodeValues();

        /// <summary>
        /// Returns a list of the rows that in each category.
        /// Does not consider or modify the filter state.
        /// </summary>
        public abstract IList<IndexSet> GetCategoryRows();

        public abstract bool TryCreateTransformedNumericCursor(out ExpressionCursorBuilder<double> transformedCursor);

        public abstract bool TryCreateTransformedNumericRangeCursor(out ExpressionCursorBuilder<double> minCursor, out ExpressionCursorBuilder<double> maxCursor);

        public abstract IDataRowCompatibleCursor<int> CreateCategoryIndicesCursor(DataRowCursorBuilder cursorBuilder);

        public abstract ExpressionCursor<int> CreateLeafIndicesCursor(DataRowCursorBuilder cursorBuilder);

        /// <summary>
        /// The keys of the category nodes are returned in an enumeration.
        /// The values are exposed in a collection format rather than a tabular format.
        /// </summary>
        public IEnumerable<object[]> GetCategoriesKeySet()
        {
            // No hierarchy means no categories, so an empty sequence is returned rather than
            // throwing.
            if (this.Hierarchy == null)
                return Array.Empty<object[]>();

            // Sorting reorders categories, so node path keys taken from the unsorted hierarchy
            // would not line up with the sorted order.
            if (this.IsSorted)
                throw new NotSupportedException("GetCategoriesKeySet is not suported for sorted mapper.");

            return this.Hierarchy.GetNodePathKeys(this.CategoryNodes);
        }

        /// <summary>
        /// Nodes for the filtered categories.
        /// Does not consider or modify the filter state.
        /// </summary>
        /// <returns>A dictionary with keys being hierarchy node indices and values the formatted node values.</returns>
        public Dictionary<int, string> GetFormattedNodeValues()
        {
            Dictionary<int, string> filteredCategoryFormattedValues = new Dictionary<int, string>();
            var hierarchy = this.Hierarchy;
            if (hierarchy != null)
            {
                // The hierarchy do not have values for most of the internal nodes, we need the best matching parent value for these
                IndexSet formatAlsoAncestors = this.CategoryNodes;
                // Work on a copy so the ancestors added below do not change the category node set
                // returned by the property.
                IndexSet findFormattedIndices = formatAlsoAncestors.Clone();
                foreach (var i in formatAlsoAncestors)
                {
                    int index = i;
                    // Walk up until GetParent returns a negative index, marking every ancestor so
                    // internal nodes get a formatted value to inherit.
                    while ((index = hierarchy.GetParent(index)) >= 0)
                        findFormattedIndices[index] = true;
                }

                // The enumerator is assumed to yield exactly one value per set index, in the same
                // ascending order the loop below visits them.
                using (var formattedValuesEnum = hierarchy.GetFormattedNodeValues(findFormattedIndices).GetEnumerator())
                {
                    foreach (var index in findFormattedIndices)
                    {
                        // MoveNext's result is not checked, so a shorter sequence would silently
                        // pair later indices with the last value read.
                        formattedValuesEnum.MoveNext();
                        filteredCategoryFormattedValues[index] = formattedValuesEnum.Current;
                    }
                }
            }
            return filteredCategoryFormattedValues;
        }

        /// <summary>
        /// Converts the indices into formatted values 
        /// </summary>
        /// <param name="nodeIndecies">The indices to format</param>
        /// <param name="formatInvalidValues">When formatInvalidValues is <c>true</c>, invalid categories (those with the invalid key) will be formatted as such. If <c>false</c>, the invalid category will be formatted using the column formatter.</param>
        /// <returns>A list with formatted values</returns>
        public virtual IList<string> GetFormattedNodeValues(IList<int> nodeIndecies, bool formatInvalidValues)
        {
            // Throws if the hierarchy is null, unlike the parameterless overload above, which
            // returns an empty dictionary.
            return Hierarchy.GetFormattedNodeValues(nodeIndecies, formatInvalidValues);
        }
    }
}
