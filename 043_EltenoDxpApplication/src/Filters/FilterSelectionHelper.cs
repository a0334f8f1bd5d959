/*
 * Applies the filter panel's selection rules for single select, toggle select and range select,
 * running each change inside the panel's invisible transactions. The field singleSelectFilter is
 * the range anchor and is shared by the methods. SelectSingle sets it, while DeselectAllFilters
 * and Clear reset it. SelectRange reads it and then restores it after re-selecting. Range
 * selection numbers every item in one flattened order: a table group, then each of its items, then
 * the filter handles of any subgroup item. IndexOfFilterInGroup and SelectFiltersBetween must walk
 * that order identically, or the indexes will point at different items.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Application.Filters
{
    internal sealed class FilterSelectionHelper
    {
        private FilterPanel filterPanel;

        /// <summary>
        /// Anchor for range selection. Null means there is no anchor, and SelectRange then falls
        /// back to single selection.
        /// </summary>
        private FilterGroupItem singleSelectFilter;

        public FilterSelectionHelper(FilterPanel filterPanel)
        {
            this.filterPanel = filterPanel;
        }

        /// <summary>
        /// Drops the anchor without changing what is currently selected.
        /// </summary>
        public void Clear()
        {
            singleSelectFilter = null;
        }

        public void DeselectAllFilters()
        {
            filterPanel.Transactions.ExecuteInvisibleTransaction(
                delegate
                {
                    // ListGroups yields each table group and then its subgroups, so this clears
                    // the groups and the handles at both levels.
                    foreach (FilterGroup group in ListGroups())
                    {
                        group.Selected = false;
                        foreach (FilterHandle filterHandle in group.FilterHandles)
                        {
                            filterHandle.Selected = false;
                        }
                    }

                    // The anchor is reset here, so any caller that wants an anchor must set it
                    // after this call, as SelectSingle does.
                    singleSelectFilter = null;
                });
        }

        public void SelectSingle(FilterGroupItem filter)
        {
            Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("filter", filter);

            filterPanel.Transactions.ExecuteInvisibleTransaction(
                delegate
                {
                    // The order matters: deselecting clears the anchor, so the anchor is assigned
                    // only after the new item is selected.
                    DeselectAllFilters();
                    filter.Selected = true;
                    singleSelectFilter = filter;
                });
        }

        public void SelectMultiple(FilterGroupItem filter)
        {
            Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("filter", filter);

            filterPanel.Transactions.ExecuteInvisibleTransaction(
                delegate
                {
                    // Toggles the item without touching the anchor, so a later range still starts
                    // from the last single-selected item.
                    filter.Selected = !filter.Selected;
                });
        }

        public void SelectRange(FilterGroupItem endFilter)
        {
            Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("endFilter", endFilter);

            filterPanel.Transactions.ExecuteInvisibleTransaction(
                delegate
                {
                    // With no anchor, the click acts as a single select, which also makes
                    // endFilter the anchor for the next range.
                    if (singleSelectFilter == null)
                    {
                        SelectSingle(endFilter);
                        return;
                    }

                    // Both positions use the flattened numbering. For example, take table group T
                    // at 0, its subgroup item S at 1, S's handles h1 at 2 and h2 at 3, and T's
                    // next item at 4. An anchor on h1 and an end on that next item select indexes
                    // 2 through 4.
                    int lastIndex = IndexOfFilterInGroup(singleSelectFilter);
                    int endIndex = IndexOfFilterInGroup(endFilter);

                    // SelectFiltersBetween calls DeselectAllFilters, which nulls the anchor. The
                    // anchor is saved here and put back afterwards, so repeated range clicks keep
                    // extending from the same item.
                    FilterGroupItem tmp = singleSelectFilter;

                    // Passes the smaller index first, because SelectFiltersBetween treats its
                    // arguments as an inclusive lower and upper bound.
                    if (lastIndex < endIndex)
                    {
                        SelectFiltersBetween(lastIndex, endIndex);
                    }
                    else
                    {
                        SelectFiltersBetween(endIndex, lastIndex);
                    }
 
                    singleSelectFilter = tmp;
                });
        }

        /// <summary>
        /// Goes one level deep: it yields each table group, then that table group's subgroups.
        /// </summary>
        private IEnumerable<FilterGroup> ListGroups()
        {
            foreach (TableGroup group in filterPanel.TableGroups)
            {
                yield return group;

                foreach (FilterGroup subGroup in group.SubGroups)
                {
                    yield return subGroup;
                }
            }
        }

        /// <summary>
        /// Returns the item's position in the flattened order shared with SelectFiltersBetween, or
        /// -1 when the item is not found in any table group.
        /// </summary>
        private int IndexOfFilterInGroup(FilterGroupItem filter)
        {
            int index = 0;
            foreach (TableGroup group in filterPanel.TableGroups)
            {
                if (group == filter)
                {
                    return index;
                }

                index++;
                foreach (FilterGroupItem child in group.Items)
                {
                    // The subgroup's own slot is numbered before its handles, which follow it
                    // directly.
                    FilterSubGroup subGroup = child as FilterSubGroup;
                    if (child == filter)
                    {
                        return index;
                    }

                    index++;
                    if (subGroup != null)
                    {
                        foreach (FilterGroupItem filterGroupItem in subGroup.FilterHandles)
                        {
                            if (filterGroupItem == filter)
                            {
                                return index;
                            }
                            index++;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Clears everything first and then selects each item whose flattened index lies within the
        /// inclusive range. Filter handles are selected only if they match the current search
        /// criteria. Other items, such as subgroups, are selected whenever they fall within the
        /// range.
        /// </summary>
        private void SelectFiltersBetween(int startIndex, int endIndex)
        {
            filterPanel.Transactions.ExecuteInvisibleTransaction(
                delegate
                {
                    DeselectAllFilters();

                    int i = 0;
                    foreach (TableGroup group in filterPanel.TableGroups)
                    {
                        if (i >= startIndex && i <= endIndex)
                        {
                            group.Selected = true;
                        }

                        i++;
                        foreach (FilterGroupItem child in group.Items)
                        {
                            FilterSubGroup subGroup = child as FilterSubGroup;
                            FilterHandle filterHandle = child as FilterHandle;

                            if (i >= startIndex && i <= endIndex)
                            {
                                if (filterHandle != null)
                                {
                                    if (filterHandle.MatchesSearchCriteria)
                                    {
                                        filterHandle.Selected = true;
                                    }
                                }
                                else
                                {
                                    child.Selected = true;
                                }
                            }

                            i++;
                            if (subGroup != null)
                            {
                                foreach (FilterHandle childFilter in subGroup.FilterHandles)
                                {
                                    if (i >= startIndex && i <= endIndex)
                                    {
                                        if (childFilter.MatchesSearchCriteria)
                                        {
                                            childFilter.Selected = true;
                                        }
                                    }
                                    // The counter advances whether or not the handle matched, so
                                    // the numbering stays aligned with IndexOfFilterInGroup.
                                    i++;
                                }
                            }
                        }
                    }
                });
        }
    }
}
