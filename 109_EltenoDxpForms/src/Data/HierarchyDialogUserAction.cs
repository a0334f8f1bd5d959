/*
 * Runs the dialogs that create or edit hierarchy columns in the document's data tables. The menu
 * action opens the insert dialog on the active table, or on the default table when no table is
 * active. All three public entry points build a HierarchyDialog and pass it to
 * PerformDialogOperation with a delegate that applies the dialog's result. PerformDialogOperation
 * shows the dialog again after each expression or naming error, so the user can correct their
 * input. The loop ends on success, on cancellation, or when the dialog is closed without OK.
 */
using Elteno.Dxp.Forms.Framework.Menu;
using System;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Forms.Data.DataProperties;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Exceptions;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data
{
    [DoNotUseOutsideAssembly]
    internal sealed class HierarchyDialogUserAction : UserActionHandlerBase
    {
        /// <summary>
        /// Resolved once in the constructor and used by both the enablement check and the action.
        /// </summary>
        private readonly AnalysisApplication mainApp;

        public HierarchyDialogUserAction(IServiceProvider serviceProvider)
        {
            mainApp = serviceProvider.GetService<AnalysisApplication>();
        }

        protected override bool IsEnabledImpl
        {
            // The action is enabled only when a document is open and has at least one table, so
            // HandleActionImpl can dereference Document and always finds a table to fall back to.
            get { return mainApp.Document != null && mainApp.Document.Data.Tables.Count > 0; }
        }

        protected override void HandleActionImpl(object sender, EventArgs e)
        {
            // Table changes are allowed here because the fallback table may not be the one the
            // user wants.
            ShowInsertHierarchyDialog(mainApp.Document.PageManager.ActiveTable ?? mainApp.Document.Data.Tables.DefaultTableReference, true);
        }

        [DoNotUseOutsideAssembly]
        internal static void ShowInsertHierarchyDialog(DataTable activeTable, bool allowTableChange)
        {
            var manager = activeTable.Context.GetService<DataManager>();

            // The dialog is built lazily inside PerformDialogOperation so that the using block
            // there owns and disposes it. The delegate adds a new column to whichever table the
            // dialog ends on, which can differ from activeTable when table changes are allowed.
            PerformDialogOperation(manager, () => new HierarchyDialog(manager, activeTable, allowTableChange), hierarchyDialog =>
                hierarchyDialog.DataTable.Columns.AddHierarchyColumn(hierarchyDialog.HierarchyName, hierarchyDialog.Expression));
        }

        [DoNotUseOutsideAssembly]
        internal static void ShowInsertHierarchyDialog(DataTable activeTable, bool allowTableChange, System.Collections.Generic.List<Elteno.Dxp.Data.Hierarchies.HierarchyData> parts)
        {
            var manager = activeTable.Context.GetService<DataManager>();

            // Same as the other insert overload, except that the supplied hierarchy parts are
            // passed to the dialog constructor together with a fixed true flag.
            PerformDialogOperation(manager, () => new HierarchyDialog(manager, activeTable, true, allowTableChange, parts), hierarchyDialog =>
                hierarchyDialog.DataTable.Columns.AddHierarchyColumn(hierarchyDialog.HierarchyName, hierarchyDialog.Expression));
        }

        [DoNotUseOutsideAssembly]
        internal static void ShowEditHierarchyDialog(DataColumn hierarchyColumn)
        {
            // Returns null for a column that is not a hierarchy column, which is rejected just
            // below before any dialog is shown.
            var hierarchy = hierarchyColumn.As<HierarchyColumn>();
            if (hierarchy == null)
            {
                throw new InvalidOperationException("Attempt to edit non-hierarchy column.");
            }

            var dataManager = hierarchyColumn.Context.GetService<DataManager>();
            // The table owning the column is found through its context ancestors because the
            // dialog is built around a table.
            var table = hierarchyColumn.Context.GetAncestor<DataTable>();
            // Seeds the dialog with the column's current definition, expressed under the column's
            // present name.
            var expression = hierarchy.HierarchyDefinition.GetHierarchyExpression(hierarchyColumn.Name);

            // Both the new definition and the new name are applied inside one transaction on the
            // data manager, so they are executed as a single unit.
            PerformDialogOperation(dataManager, () => new HierarchyDialog(dataManager, table, false, false, expression), hierarchyDialog =>
                dataManager.Transactions.ExecuteTransaction(() =>
                {
                    hierarchy.HierarchyDefinition = new HierarchyDefinition(hierarchyDialog.Expression);
                    hierarchyColumn.Name = hierarchyDialog.HierarchyName;
                }));
        }

        private static void PerformDialogOperation(DataManager dataManager, System.Func<HierarchyDialog> dialogCreator, Action<HierarchyDialog> operation)
        {
            var progressService = dataManager.Context.GetService<ProgressService>();
            // The same dialog instance is reused on every pass of the loop, so the user's input is
            // kept after an error message.
            using (HierarchyDialog hierarchyDialog = dialogCreator.Invoke())
            {
                // Each OK press makes one attempt. Any other dialog result leaves the loop and
                // disposes the dialog without applying anything.
                while (hierarchyDialog.ShowDialog(MainForm.Current) == System.Windows.Forms.DialogResult.OK)
                {
                    try
                    {
                        try
                        {
                            progressService.ExecuteWithProgress(
                                Resources.CreateHierarchyProgressTitle, Resources.CreateHierarchyProgressDescription,
                                delegate { operation(hierarchyDialog); });
                        }
                        catch (System.Reflection.TargetInvocationException ex)
                        {
                            // The progress service delivers failures of the delegate wrapped in
                            // TargetInvocationException. Rethrowing the inner exception lets the
                            // outer catch clauses match on its real type.
                            throw ex.InnerException;
                        }
                        // Success ends the dialog loop. Exceptions of other types are not caught
                        // here, so they leave this method after the dialog is disposed.
                        return;
                    }
                    catch (CanceledException)
                    {
                        // ignore
                        return;
                    }
                    catch (ExpressionException ex)
                    {
                        // Falls back to a fixed resource text when the exception carries no
                        // user-facing message. The error is then shown and the loop reopens the
                        // dialog.
                        var message = ExceptionHelper.GetUserMessage(ex);
                        if (string.IsNullOrEmpty(message))
                        {
                            // Invariable exception message
                            message = Resources.HierarchyIsNotValid;
                        }

                        MessageBoxUtilities.ShowLocalizedError(hierarchyDialog, message);
                    }
                    catch (NameArgumentException ex)
                    {
                        // Name conflicts are handled like expression errors: the message is shown
                        // and the dialog is reopened for another attempt.
                        var message = ExceptionHelper.GetUserMessage(ex);
                        if (string.IsNullOrEmpty(message))
                        {
                            // Invariable exception message
                            message = Resources.NameIsNotUnique;
                        }

                        MessageBoxUtilities.ShowLocalizedError(hierarchyDialog, message);
                    }
                }
            }
        }
    }
}
