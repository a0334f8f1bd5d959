/*
 * Static helpers for user commands that act on a Document's active page, table, marking and
 * filtering: resetting filters and markings, marking filtered rows, unmarking, inverting or
 * deleting marked rows, adding pages and inserting visuals. The filter-to-marked and
 * filter-to-unmarked feature keeps a tags column whose first two tag values mean "in" and "out".
 * It retags rows from the current marking inside one document transaction, adjusts any check box
 * filter on that column and renames the column with a time stamp. GetRows supplies the marked
 * rows, giving null when there is no table and an empty selection when there is no marking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application {
    internal static class UserActions {
        /// <summary>
        /// A new array is built on each access. Order matters: index 0 is the filter value, index 1
        /// its inverse, and index 2 an empty tag, the layout TryGetFilterToColumn checks for.
        /// </summary>
        private static IList<string> FilterToTagValues => new[] {
            Application.Properties.Resources.LatestMarkedRowsToFilterYes,
            Application.Properties.Resources.LatestMarkedRowsToFilterNo,
            string.Empty
        };

        internal static void ResetAllFilters(Document document) {
            var filteringScheme = GetFilteringScheme(document);
            if (filteringScheme == null) return;

            filteringScheme.ResetAllFilters();
            // Notify if any filters couldn't be reset.
            if (filteringScheme.SelectMany(fc => fc).Any(f => !f.CanBeReset))
                FilterPanel.NotifyResetIgnored(filteringScheme.Context);
        }

        internal static void ResetAllMarkings(Document document) {
            foreach (var marking in document.Data.Markings) {
                marking.ResetSelections();
            }
        }

        internal static void MarkFilteredRows(Document document) {
            var table = document.ActiveDataTableReference;
            var filtering = document.ActiveFilteringSelectionReference;
            var marking = document.ActiveMarkingSelectionReference;

            if (filtering == null || marking == null) return;

            // The table reference is not checked for null here; only the filtering and marking are
            // required.
            var combinedFiltering = filtering.GetSelection2(table);
            
            // When the active visual is a Visualization, only rows that pass the filtering and
            // also lie in that visualization's full selection become marked.
            if (document.ActiveVisualReference?.InternalContent is Visualization visualization) combinedFiltering = combinedFiltering.And(visualization.GetFullSelection());

            marking.SetSelection(combinedFiltering, table, DataSelectionOperation.Replace);
        }

        internal static void MarkedRowsUnmark(Document document) {
            var marking = document.ActiveMarkingSelectionReference;
            var table = document.ActiveDataTableReference;

            if (marking == null || table == null)
                return;

            marking.ClearMarking(table);
        }

        internal static void MarkedRowsInvert(Document document) {
            var marking = document.ActiveMarkingSelectionReference;
            var table = document.ActiveDataTableReference;

            // GetRows runs before the marking check, so a missing marking first yields an empty
            // selection and the next check then exits.
            var selection = GetRows(table, marking);

            if (selection == null || marking == null)
                return;

            selection = selection.Not();
            marking.SetSelection(selection, table, DataSelectionOperation.Replace);
        }

        internal static void MarkedRowsDelete(Document document) {
            var activeMarking = document.ActiveMarkingSelectionReference;
            var activeTable = document.ActiveDataTableReference;

            var selection = GetRows(activeTable, activeMarking);

            if (selection == null || activeMarking == null)
                return;

            // Removing rows and resetting the marking share one table transaction, so the marking
            // never refers to rows that are already gone.
            activeTable.Transactions.ExecuteTransaction(delegate {
                activeTable.RemoveRows(selection);
                activeMarking.ResetSelection(activeTable);
            });
        }

        internal static void FilterToRows(Document document, bool filterToMarked) {
            var activeTable = document.ActiveDataTableReference;
            var marking = document.ActiveMarkingSelectionReference;

            var markedRows = GetRows(activeTable, marking);
            // Nothing happens without an active table, because GetRows then returns null.
            if (markedRows == null || !markedRows.IsValid)
                return;

            document.Transactions.ExecuteTransaction(delegate {
                // An existing column with the matching Origin property is reused; only if none
                // qualifies is a new one added.
                if (!TryGetFilterToColumn(activeTable, filterToMarked, out var column)) {
                    column = CreateFilterToColumn(activeTable, filterToMarked);
                }

                var oldFilteredName = column.Name;

                // The filter is looked up by the column name before any rename, because the name
                // may change at the end of this transaction.
                var checkBoxFilter = FindCheckBoxFilter(GetFilteringScheme(document), activeTable, oldFilteredName);

                // Ensure that we have the correct values in our tags column
                var tagsColumn = column.As<TagsColumn>();
                var filterValue = tagsColumn.TagValues[0];
                var inversedFilterValue = tagsColumn.TagValues[1];

                // Make sure it has the correct selection. Cannot say that it 
                // simply reevaluates the stored query
                if (filterToMarked) {
                    // Marked rows get the filter value and all other rows the inverse; the inverse
                    // step is skipped when every row is marked, since its complement would be
                    // empty.
                    tagsColumn.Tag(filterValue, markedRows);
                    if (!markedRows.IsFull()) {
                        tagsColumn.Tag(inversedFilterValue, markedRows.Not());
                    }
                }
                else {
                    // Found by comparing each check box value's string with the filter value and
                    // testing whether that value is checked.
                    var alreadyChecked = false;
                    if (checkBoxFilter != null)
                        foreach (var value in checkBoxFilter.Values) {
                            if (value.ToString() == filterValue && checkBoxFilter.IsChecked(value)) {
                                alreadyChecked = true;
                            }
                        }

                    // With the filter value checked, the tags are rebuilt from the current marking
                    // alone, as in the marked case.
                    if (alreadyChecked) {
                        tagsColumn.Tag(filterValue, markedRows);
                        if (!markedRows.IsFull())
                            tagsColumn.Tag(inversedFilterValue, markedRows.Not());
                    }
                    else {
                        // Despite its name, this selects rows already tagged with the filter
                        // value, so tags build up over calls: rows 1 and 2 tagged earlier plus row
                        // 3 marked now gives {1, 2, 3}, and all other rows get the inverse.
                        var notSelected = Selection.CreateFromQuery(Localization.FormatInvariant("{0} = \"{1}\"",
                            column.NameEscapedForExpression, filterValue), activeTable);
                        var selected = notSelected.Or(markedRows);
                        var unselected = selected.Not();
                        tagsColumn.Tag(filterValue, selected);
                        if (!unselected.IsEmpty())
                            tagsColumn.Tag(inversedFilterValue, unselected);
                    }
                }

                // Uncheck old unmarked value in check box so that nothing becomes unselected
                if (checkBoxFilter != null)
                    foreach (var value in checkBoxFilter.Values) {
                        // Filtering to marked unchecks the inverse value, leaving the marked rows
                        // visible; filtering to unmarked unchecks the filter value, leaving the
                        // rows tagged with the inverse.
                        if (value.ToString() == (filterToMarked
                                ? inversedFilterValue
                                : filterValue)) {
                            checkBoxFilter.Uncheck(value);
                        }
                    }

                // Rename the column if needed
                var newFilteredName = GenerateFilterToColumnName(activeTable, filterToMarked, column);
                // The new name carries the current time; the column is renamed only when that name
                // differs from the old one.
                if (!newFilteredName.EqualsOrdinal(oldFilteredName))
                    column.Name = newFilteredName;
            });
        }

        /// <summary>
        /// The returned text is stored in the column's Origin property and tells the two kinds of
        /// filter-to column apart.
        /// </summary>
        private static string FilterToColumnOrigin(bool filterToMarked) =>
            !filterToMarked
                ? Application.Properties.Resources.FilterToUnmarkedRows
                : Application.Properties.Resources.FilterToMarkedRows;

        private static bool TryGetFilterToColumn(DataTable activeTable, bool filterToMarked,
            out DataColumn dataColumn) {
            dataColumn = null;
            var origin = FilterToColumnOrigin(filterToMarked);
            var columns = activeTable.Columns;
            foreach (var dc in columns) {
                string colOrigin;
                if (dc.Properties.ColumnType != DataColumnType.Tags)
                    continue;
                // Tags columns without an Origin property are ignored.
                if (!dc.Properties.TryGetProperty("Origin", out colOrigin)) continue;
                if (!colOrigin.EqualsOrdinal(origin)) continue;
                var tc = dc.As<TagsColumn>();
                // A candidate needs exactly three tag values with the first two non-empty,
                // matching the layout of FilterToTagValues; otherwise the search goes on.
                if (tc.TagValues.Count != 3 || string.IsNullOrEmpty(tc.TagValues[0]) ||
                    string.IsNullOrEmpty(tc.TagValues[1]))
                    continue;
                dataColumn = dc;
                return true;
            }

            return false;
        }

        private static DataColumn CreateFilterToColumn(DataTable activeTable, bool filterToMarked) {
            var columnName = GenerateFilterToColumnName(activeTable, filterToMarked, null);
            activeTable.Columns.AddTagsColumn(columnName, FilterToTagValues);
            // The column is fetched back by name after being added, then given the Origin and
            // ColumnType properties so later searches can find it.
            var dataColumn = activeTable.Columns[columnName];

            var origin = FilterToColumnOrigin(filterToMarked);
            dataColumn.Properties.SetProperty("Origin", origin);
            dataColumn.Properties.SetProperty("ColumnType", DataColumnType.Tags);
            return dataColumn;
        }

        internal static void AddNewPage(Document document, bool addAfterSelectedPage) {
            AddNewPage(document, document.Pages.ActivePage, addAfterSelectedPage);
        }

        internal static void AddNewPage(Document document, Page sourcePage, bool addAfterSourcePage) {
            document.Transactions.ExecuteTransaction(delegate {
                var pages = document.Pages;
                // When addAfterSourcePage is set, the new page is moved to the index just after
                // the source page; with the source at index 1, the target index is 2.
                var page = pages.AddNewAutoConfigured(sourcePage);
                if (sourcePage != null) {
                    if (addAfterSourcePage)
                        pages.Move(pages.IndexOf(page), pages.IndexOf(sourcePage) + 1);

                    // Mimic the style of the page we create from
                    page.FilterPanel.ApplyOrganizationFrom(sourcePage.FilterPanel);
                }
            });
        }

        internal static Visual InsertNewVisual(Document document, TypeIdentifier typeId, string actionLogOrigin = null) {
            var page = document.PageManager.ActivePage;
            Visual visual = null;

            // Creating a missing page and adding the visual happen in one transaction, so both
            // belong to one action.
            document.Transactions.ExecuteTransaction(delegate {
                // If we don't have a page, create one 
                if (page == null)
                    page = document.Pages.AddNewAutoConfigured();

                using (Timing.BeginBlock("Add and configure Plot")) {
                    visual = page.Visuals.AddNew(typeId);
                    visual.AutoConfigure();
                }
            });

            // Logging runs only when a caller gives an origin, and only after the transaction has
            // finished.
            if (actionLogOrigin != null)
                AnalysisApplication.LogAction(AnalysisAction.CreateVisualization, true, visual.TypeId.Name,
                    visual.Title, actionLogOrigin);

            return visual;
        }

        internal static FilteringScheme GetFilteringScheme(Document document) {
            var filterPanel = GetFilterPanel(document);
            return filterPanel?.FilteringSchemeReference;
        }

        internal static FilterPanel GetFilterPanel(Document document) {
            // Returns null when there is no document or no active page, and GetFilteringScheme
            // passes that null on.
            return document == null || document.PageManager.ActivePage == null
                ? null
                : document.PageManager.ActivePage.FilterPanel;
        }

        private static Selection GetRows(DataTable table, DataSelection selection) {
            if (table == null)
                return null;
            // A missing marking counts as no marked rows rather than as a failure.
            return selection != null ? selection.GetSelection2(table) : Selection.CreateEmpty();
        }

        private static string GenerateFilterToColumnName(DataTable activeTable, bool filterToMarked,
            DataColumn existingColumn) {
            // The localized text is combined with the current time as a long time string and then
            // trimmed.
            var columnName = filterToMarked
                ? Localization.Format(Application.Properties.Resources.MarkedAt, DateTime.Now.ToLongTimeString())
                : Localization.Format(Application.Properties.Resources.UnmarkedAt, DateTime.Now.ToLongTimeString());
            columnName = columnName.Trim();
            // If the generated name equals the existing column's own name, it is kept, since
            // CreateUniqueName would treat that name as taken by the column itself and change it.
            if (existingColumn != null && columnName == existingColumn.Name)
                return columnName;
            return activeTable.Columns.CreateUniqueName(columnName);
        }

        /// <summary>
        /// Returns the first filter on the table whose data column has the given name, cast to
        /// CheckBoxFilter; without a scheme or a matching filter the result is null.
        /// </summary>
        private static CheckBoxFilter FindCheckBoxFilter(FilteringScheme filteringScheme, DataTable activeTable,
            string filterToColumnName) {
            CheckBoxFilter checkBoxFilter = null;
            if (filteringScheme != null)
                foreach (var filter in filteringScheme[activeTable]) {
                    var columnFilter = filter.As<ColumnFilter>();
                    if (columnFilter == null || columnFilter.DataColumnReference.Name != filterToColumnName)
                        continue;
                    checkBoxFilter = filter.As<CheckBoxFilter>();
                    break;
                }

            return checkBoxFilter;
        }
    }
}
