/*
 * Opens modal dialogs for a filter panel: one for a filter column's value formatting, and others
 * for applying an organization, organizing filters and editing filter properties. The three panel
 * dialogs follow one pattern: an aggregated transaction begins before the dialog is shown, is
 * rolled back on Cancel and is committed on any other result. Those dialogs go through
 * ShowAndDisposeDialog, which parents them to MainForm.Current and disposes them before returning
 * the result. FormatValues uses no transaction and writes the chosen formatter straight to the
 * column's properties, only when the user presses OK.
 */
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Forms;
using Elteno.Dxp.Forms.Data.Formatter;
using System.Diagnostics;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Visuals.Filters {
    [Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
    internal static class FilterPanelControl {

        /// <summary>
        /// Reassigned on each ShowProperties call that finds a filtering scheme, and it keeps
        /// referring to that dialog after ShowAndDisposeDialog has disposed it.
        /// </summary>
        private static FilterPropertiesDialog propDlg;

        /// <summary>
        /// Displays formatting dialog.
        /// </summary>
        /// <param name="context">Context is expected to be a <see cref="Elteno.Dxp.Application.Filters.FilterHandle"/>.</param>
        internal static void FormatValues(Control parentControl, object context) {
            // These asserts run only in debug builds; in a release build a context that is not a
            // FilterHandle fails the null check below, so nothing happens.
            Debug.Assert(context is FilterHandle);
            Debug.Assert(((FilterHandle) context).IsValid);

            FilterHandle filterHandle = context as FilterHandle;
            if (filterHandle != null) {
                Elteno.Dxp.Data.DataTable table = filterHandle.FilterReference.FilterCollection.DataTableReference;
                string columnName = filterHandle.FilterReference.Name;

                Elteno.Dxp.Data.DataColumn column;
                // If the filter's name matches no column in its data table, no dialog is shown.
                if (table.Columns.TryGetValue(columnName, out column)) {
                    using (FormattingDialog dialog = new FormattingDialog(column)) {
                        // Any result other than OK leaves the formatter unchanged, and the using
                        // block disposes the dialog in every case.
                        if (dialog.ShowDialog(parentControl) == DialogResult.OK) {
                            column.Properties.Formatter = dialog.Formatter;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows ApplyOrganizationDialog for a Filter Panel.
        /// </summary>
        /// <param name="filterPanel">Filter Panel to show Organization dialog for.</param>
        internal static void ShowApplyOrganization(FilterPanel filterPanel) {
            if (null != filterPanel) {
                ApplyOrganizationDialog dialog = new ApplyOrganizationDialog(filterPanel);

                // The transaction starts before the dialog opens so every edit made while it is
                // open forms one unit that Cancel can undo as a whole.
                AggregatedTransactionHandle aggregatedTransaction = filterPanel.BeginAggregatedTransaction("ApplyFilterOrganization");
                // The dialog is already disposed when this result is compared, so no code after
                // this call may read from it.
                if (FilterPanelControl.ShowAndDisposeDialog(dialog) == DialogResult.Cancel) {
                    aggregatedTransaction.OldRollback();
                    return;
                }
                aggregatedTransaction.OldCommit();
            }
        }

        /// <summary>
        /// Shows OrganizeFiltersDialog for a Filter Panel.
        /// </summary>
        /// <param name="filterPanel">Filter Panel to show Organization dialog for.</param>
        internal static void ShowOrganize(FilterPanel filterPanel) {
            if (null != filterPanel) {
                string pageName = string.Empty;

                // The title of the nearest Page ancestor is used, and a panel with no such
                // ancestor gives the dialog an empty page name.
                Elteno.Dxp.Application.Page parentPage = filterPanel.Context.GetAncestor<Elteno.Dxp.Application.Page>();
                if (null != parentPage) {
                    pageName = parentPage.Title;
                }

                OrganizeFiltersDialog dialog = new OrganizeFiltersDialog(filterPanel, pageName);

                AggregatedTransactionHandle aggregatedTransaction 
                    = filterPanel.BeginAggregatedTransaction(Elteno.Dxp.Forms.Properties.Resources.ShowPropertiesDisplayName);
                if (FilterPanelControl.ShowAndDisposeDialog(dialog) == DialogResult.Cancel) {
                    aggregatedTransaction.OldRollback();
                    return;
                }
                aggregatedTransaction.OldCommit();
            }
        }

        /// <summary>
        /// Shows FilterPropertiesDialog for the FilterPanel.
        /// </summary>
        /// <param name="filterPanel">Filter Panel to show Properties dialog for.</param>
        internal static void ShowProperties(FilterPanel filterPanel, string filterPanelViewId = null) {
            // There is no null check on filterPanel here, so callers must pass a non-null panel; a
            // panel with no filtering scheme shows nothing.
            FilteringScheme scheme = filterPanel.FilteringSchemeReference;
            if (null != scheme) {
                propDlg = new Elteno.Dxp.Forms.Visuals.Filters.FilterPropertiesDialog(scheme, filterPanelViewId);
                // Hierarchy filters are included so their columns are preselected too.
                propDlg.SelectColumns(filterPanel.SelectedColumns(includeHierarchies: true));
    
                // This transaction is begun on the filtering scheme, not on the panel as in the
                // other two dialogs.
                AggregatedTransactionHandle aggregatedTransaction 
                    = scheme.BeginAggregatedTransaction(Elteno.Dxp.Forms.Properties.Resources.ShowPropertiesDisplayName);
                if (FilterPanelControl.ShowAndDisposeDialog(propDlg) == DialogResult.Cancel) {
                    aggregatedTransaction.OldRollback();
                    return;
                }
                aggregatedTransaction.OldCommit();
            }
        }

        /// <summary>
        /// Shows and disposes the dialog
        /// </summary>
        /// <param name="dialog">the form to dialog, this form is disposed</param>
        /// <returns>DialogResult</returns>
        private static DialogResult ShowAndDisposeDialog(Form dialog)
        {
            // The owner is always MainForm.Current, not a caller's control as in FormatValues.
            DialogResult result = dialog.ShowDialog(MainForm.Current);
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here
            // after its result has been read.
            dialog.Dispose();
            return result;
        }
    }
}
