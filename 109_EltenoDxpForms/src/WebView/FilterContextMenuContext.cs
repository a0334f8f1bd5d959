/*
 * Builds the object a filter's context menu works with, after first setting which filters in the
 * panel are selected. Create deselects every filter, selects the clicked filter and any filters
 * passed in, then returns a plain context. For checkbox hierarchy filters it returns a subclass
 * that also keeps the clicked node's id from the JSON arguments. That subclass's search-result
 * actions read the filter's current search result and do nothing when there is none. They ask for
 * OK/Cancel confirmation before applying results larger than 1000 entries.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Visuals.Filters;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Forms.WebView
{
    [DoNotUseOutsideAssembly]
    internal class FilterContextMenuContext : IFilterControlContextMenuContext
    {
        private readonly FilterHandle filterHandle;
        private readonly FilterPanel filterPanel;
        private readonly FilterSelectionHelper selectionHelper;

        private FilterContextMenuContext(FilterPanel filterPanel, FilterHandle filterHandle,
            FilterSelectionHelper filterSelectionHelper)
        {
            this.filterPanel = filterPanel;
            this.filterHandle = filterHandle;
            this.selectionHelper = filterSelectionHelper;
        }

        public FilterHandle FilterHandle => filterHandle;

        public FilterPanel FilterPanel => filterPanel;

        public FilterSelectionHelper FilterSelectionHelper => selectionHelper;

        /// <summary>
        /// False as soon as either the filter handle or the panel is no longer attached.
        /// </summary>
        public bool IsAlive => filterHandle.IsAttached && filterPanel.IsAttached;

        public static FilterContextMenuContext Create(FilterPanel filterPanel, FilterHandle filterHandle,
            JsonBundle filterArgs, List<FilterHandle> selectedFilters)
        {
            var filterSelectionHelper = new FilterSelectionHelper(filterPanel);
            // Clearing first means only the clicked filter and the listed ones end up selected,
            // rather than adding to whatever was selected before.
            filterSelectionHelper.DeselectAllFilters();
            filterHandle.Selected = true;

            // selectedFilters must not be null; an empty list leaves just the clicked filter
            // selected.
            if (selectedFilters.Count > 0)
                foreach (var selectedFilter in selectedFilters)
                    selectedFilter.Selected = true;

            // Any filter that is not a CheckBoxHierarchyFilter gets the base context with no node
            // or search-result actions.
            if (!(filterHandle.FilterReference.FilterBase is CheckBoxHierarchyFilter filter))
                return new FilterContextMenuContext(filterPanel, filterHandle, filterSelectionHelper);

            // Kept as a raw bundle and only translated to a path when an action needs it;
            // HasSelectedValue is false when it is null.
            var nodeId = filterArgs.GetBundle("nodeId");
            return new CheckBoxHierarchyFilterContextMenuContext(filterPanel, filterHandle, filterSelectionHelper,
                filter, nodeId);
        }

        /// <summary>
        /// Returns true without prompting when Size is at most 1000, so 1000 entries proceed
        /// silently while 1001 show the localized question and proceed only on OK.
        /// </summary>
        private static bool WarnWhenApplyingLargeSearchResults(System.Windows.Forms.Control parent,
            HierarchyFilterSearchResult searchResult) =>
            searchResult.Size <= 1000 || MessageBoxUtilities.ShowLocalizedQuestionOkCancel(parent,
                Properties.Resources.HierarchyFilter_LargeSearchResultWarning) == System.Windows.Forms.DialogResult.OK;

        private class CheckBoxHierarchyFilterContextMenuContext : FilterContextMenuContext,
            ICheckBoxHierarchyFilterControlContextMenuContext
        {
            private readonly CheckBoxHierarchyFilter filter;
            private readonly JsonBundle nodeId;

            public CheckBoxHierarchyFilterContextMenuContext(FilterPanel filterPanel, FilterHandle filterHandle,
                FilterSelectionHelper filterSelectionHelper, CheckBoxHierarchyFilter filter,
                JsonBundle nodeId) : base(filterPanel, filterHandle, filterSelectionHelper)
            {
                this.filter = filter;
                this.nodeId = nodeId;
            }

            public bool HasSearchResult => filter.HasSearchResult;

            public bool HasSelectedValue => nodeId != null;

            public void DeselectNegatedPath()
            {
                // When the node id cannot be translated to a path, the call does nothing.
                if (filter.TryTranslateToPath(nodeId, out var path))
                    filter.ApplyToNegatedPath(path, true);
            }

            public void DeselectNegatedSearchResult()
            {
                var searchResult = filter.SearchResult;
                // The result is read once so the same object is null-checked, confirmed and
                // applied; a null result skips both the prompt and the action.
                if (searchResult != null && WarnWhenApplyingLargeSearchResults(MainForm.Current, searchResult))
                    filter.DeselectNegatedSearchResultWithProgress(searchResult);
            }

            public void DeselectSearchResult()
            {
                var searchResult = filter.SearchResult;
                if (searchResult != null && WarnWhenApplyingLargeSearchResults(MainForm.Current, searchResult))
                    filter.DeselectSearchResultWithProgress(searchResult);
            }

            public void SelectNegatedSearchResult()
            {
                var searchResult = filter.SearchResult;
                if (searchResult != null && WarnWhenApplyingLargeSearchResults(MainForm.Current, searchResult))
                    filter.SelectNegatedSearchResultWithProgress(searchResult);
            }

            public void SelectSearchResult()
            {
                var searchResult = filter.SearchResult;
                if (searchResult != null && WarnWhenApplyingLargeSearchResults(MainForm.Current, searchResult))
                    filter.SelectSearchResultWithProgress(searchResult);
            }
        }
    }
}
