/*
 * Carries out data-panel actions in the Windows Forms client by opening dialogs owned by the main
 * form. Each dialog-opening call is passed to the supplied performAsynchronousUiOperation delegate
 * rather than shown inline. Calculated columns, column deletion and display-value settings are
 * edited here, while the actual deletion, hiding and reloading are delegated to base-class or
 * DataFormsUtilities methods. A single modeless display-values dialog is kept in a field, replaced
 * on each request and centred over the main form by LocatedAtMainform.
 */
using Elteno.Dxp.Forms.Menu;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Forms.Data;
using Elteno.Dxp.Forms.Data.Ncfe;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Web;
using Elteno.Dxp.Web.Forms.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using System;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Framework.Utilities;
using System.Drawing;
using Elteno.Dxp.Data;
using Elteno.Dxp.Json;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Application.Visuals;

namespace Elteno.Dxp.Forms.WebView
{
    internal class FormsDataUserActionsImpl : DataUserActionsWebView
    {
        private readonly MainForm mainForm;
        private readonly Action<Action> performAsynchronousUiOperation;
        /// <summary>
        /// Holds at most one display-values dialog; it is null until the first request.
        /// </summary>
        private EditDisplayValuesSettingsDialog editDisplayValuesSettingsDialog;

        public FormsDataUserActionsImpl(DataManager dataManager, MainForm mainForm, Action<Action> performAsynchronousUiOperation, AddDataEngine addDataEngine)
            : base(dataManager, addDataEngine)
        {
            this.mainForm = mainForm;
            this.performAsynchronousUiOperation = performAsynchronousUiOperation;
        }

        /// <summary>
        /// Bin-by-specific-values columns get the dedicated binning dialog. Every other column,
        /// including a calculated column whose expression does not match that form or uses
        /// preprocessor entities, gets the general calculated-column dialog.
        /// </summary>
        protected override void EditCalculatedColumn(DataTable table, DataColumn column)
        {
            performAsynchronousUiOperation.Invoke(() =>
                {
                    if (column.Properties.ColumnType == DataColumnType.Calculated)
                    {
                        var expressions = ColumnExpressionParsed.Create(column.Properties.Expression, table);
                        ColumnExpressionParsed columnExpressionParsed;
                        Dictionary<string, List<string>> binByValuesParameters;
                        string cherryPickNulls;
                        if (!expressions.IsPreprocessorEntitiesUsed &&
                            expressions.TryGetBinByValuesParameters(
                                out columnExpressionParsed, out binByValuesParameters, out cherryPickNulls))
                        {
                            // Bin names and their values are unescaped from string literals so the
                            // dialog works with plain text. An empty cherryPickNulls means there
                            // is no null category and is passed as null.
                            var unescapedBinByValuesParameters =
                                binByValuesParameters.ToDictionary(kvp => ExpressionUtilities.UnescapeStringLiteral(kvp.Key),
                                    kvp => kvp.Value.Select(ExpressionUtilities.UnescapeStringLiteral).ToList());
                            using (
                                var editCherryPickingSettingsDialog =
                                    new EditCherryBinningDialog(
                                        unescapedBinByValuesParameters, table, columnExpressionParsed.FirstColumnName,
                                        string.IsNullOrEmpty(cherryPickNulls)
                                            ? null
                                            : ExpressionUtilities.UnescapeStringLiteral(cherryPickNulls)))
                            {
                                // Cancelling leaves the expression unchanged; on OK the expression
                                // is rebuilt from the dialog's null category and the unescaped
                                // bins.
                                if (editCherryPickingSettingsDialog.ShowDialog(mainForm) != DialogResult.OK) return;
                                column.As<CalculatedColumn>().Expression = GroupMarkedModel.CreateBinBySpecificValuesExpression(
                                      editCherryPickingSettingsDialog.NullCategory,
                                      columnExpressionParsed.FirstColumnName, unescapedBinByValuesParameters, true);
                            }
                            // Returns so the general dialog is not also shown after the binning
                            // dialog.
                            return;
                        }
                    }
                    var model = new CalculatedColumnModel(table, column.Name);
                    model.ShowDialog(Model, mainForm);
                });
        }

        protected override void AddCalculatedColumnCore(DataTable table, bool allowTableChange)
        {
            performAsynchronousUiOperation.Invoke(() =>
            {
                var model = new CalculatedColumnModel(table, allowTableChange);
                model.ShowDialog(Model, mainForm);
            });
        }

        /// <summary>
        /// When calculated columns depend on the columns being deleted, the user can cancel, hide
        /// the columns instead, or go on to delete. Otherwise a warning confirmation must be
        /// answered OK before anything is deleted.
        /// </summary>
        protected override void HandleDeleteColumns(JsonBundle args, IList<DataColumn> columns, bool isAnyCalculatedColumnDependentOnColumns, string deleteText)
        {
            performAsynchronousUiOperation.Invoke(() =>
            {
                if (isAnyCalculatedColumnDependentOnColumns)
                {
                    using (var dialog = new HideDataColumnDialog())
                    {
                        // Any result other than Cancel or Hide falls through to the deletion
                        // below.
                        if (dialog.ShowDialog(mainForm) == DialogResult.Cancel) return;
                        if (dialog.Result == HideDataColumnDialog.HideResult.Hide)
                        {
                            HideColumnsImpl(columns);
                            return;
                        }
                    }
                }
                else
                {
                    if (MessageBox.Show(mainForm, deleteText, Resources.DataProperties_DeleteCaption, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxUtilities.GetMessageBoxOptions(mainForm)) != DialogResult.OK) return;
                }
                DeleteColumnsImpl(columns);
            });
        }

        /// <summary>
        /// The dialog is shown modelessly, so the previous instance is closed and disposed first to
        /// keep only one open.
        /// </summary>
        protected override void EditDisplayValuesSettingsCore(DataColumn column)
        {
            performAsynchronousUiOperation.Invoke(() =>
            {
                editDisplayValuesSettingsDialog?.Close();
                editDisplayValuesSettingsDialog?.Dispose();
                editDisplayValuesSettingsDialog = new EditDisplayValuesSettingsDialog(column);
                LocatedAtMainform(mainForm, editDisplayValuesSettingsDialog);
                editDisplayValuesSettingsDialog.Show(mainForm);
            });
        }

        /// <summary>
        /// Centres form t over mainForm and clamps it so it never starts left of or above the main
        /// form's desktop location. It then switches to manual positioning so that Location is
        /// honoured. Example: with a main form at Left 100 and Width 800, a t of Width 1000 gives
        /// (800 - 1000) / 2 + 100 = 0, which is raised to DesktopLocation.X.
        /// </summary>
        internal static void LocatedAtMainform(Form mainForm, Form t)
        {
            int left = (mainForm.Width - t.Width) / 2 + mainForm.Left;
            if (left < mainForm.DesktopLocation.X)
            {
                left = mainForm.DesktopLocation.X;
            }

            int top = (mainForm.Height - t.Height) / 2 + mainForm.Top;
            if (top < mainForm.DesktopLocation.Y)
            {
                top = mainForm.DesktopLocation.Y;
            }

            t.StartPosition = FormStartPosition.Manual;
            t.Location = new Point(left, top);
        }

        protected override DataFunctionInputWebView CreateFxTuningPopout(DataFunctionInputPromptModel promptModel)
        {
            return new FormsDataFunctionInputWebView(promptModel);
        }

        protected override void ReloadDataCore(IEnumerable<DataTable> dataTables, bool refreshStoredSources)
        {
            var settings = Model.Context.GetService<DataOptimizationSettings>();
            // The reload implementation is chosen from the document's legacy-reload and
            // asynchronous-reload settings.
            var impl = DataFormsUtilities.GetReloadImpl(settings.UseLegacyReload, settings.ReloadDataAsynchronously);

            // The predicate ignores its table argument and returns refreshStoredSources for every
            // table in dataTables.
            DataFormsUtilities.ReloadData(Model, dataTables, impl, dt => refreshStoredSources);
        }
    }
}
