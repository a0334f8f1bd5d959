/*
 * Shows the fit-model data functions of the current document in a details-mode list view: five
 * data columns, five owner-drawn action columns, and a trailing "import" row. PopulateListView
 * rebuilds the list on load, from the Refresh menu item, after an edit, and whenever the Items
 * property of the document's data function collection changes. Action-cell clicks, double-clicks
 * and context menu commands each resolve the clicked or selected row's Tag to a DataFunction. They
 * then call a small per-action method, which checks the license flags captured at construction and
 * hands the request to ExecuteModelOperation. The control also keeps its own sort state, header
 * sort images and the width split between the formula and comment columns.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using log4net;
using Elteno.Dxp.Application.Predictives;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using LicenseManager = Elteno.Dxp.Framework.License.LicenseManager;

namespace Elteno.Dxp.Forms.Data.Predictives {
    /// <summary>
    /// Provides a UI for viewing saved models
    /// </summary>
    [DoNotUseOutsideAssembly]
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable",
        Justification = "Any IDisposable members are disposed in the Dispose method defined in this class.")]
    internal class AnalyticModelsPanelUI : UserControl {
        /// <summary>
        /// Log entries from this control are filed under the PredictiveModelingTool logger name,
        /// not this control's type.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(PredictiveModelingTool));
        /// <summary>
        /// Tag value that marks the trailing import row, so handlers can tell it apart from model
        /// rows, whose Tag is a DataFunction.
        /// </summary>
        internal const string SpecialActionListViewItemTag = "Special";
        /// <summary>
        /// When the space left for the formula and comment columns is not more than the sum of
        /// these two minimums (400), each column falls back to its own minimum instead of half the
        /// space.
        /// </summary>
        private const int MinimumFormulaColumnWidth = 200;
        private const int MinimumCommentColumnWidth = 200;

        private readonly AnalyticModelsPanel panel;
        private readonly Elteno.Dxp.Application.Document document;
        /// <summary>
        /// License flags are read once in the constructor and are not refreshed while the control
        /// lives. This one gates edit, evaluate, export and import; the next one gates predict.
        /// Both also pick enabled or disabled icons and menu states.
        /// </summary>
        private readonly bool isLicensedPredictiveModeling;
        private readonly bool isLicensedInsertPredictedColumn;

        /// <summary>
        /// Owns the subscription that rebuilds the list when the data function collection changes.
        /// Dispose releases it and sets it to null.
        /// </summary>
        private ExternalEventManager eventManager;
        /// <summary>
        /// May be null; ImportModel checks it before reporting an error.
        /// </summary>
        private NotificationService notificationService;

        /// <summary>
        /// -1 means no column is sorted yet, so the first click on any sortable column sorts
        /// ascending.
        /// </summary>
        private int sortColumn = -1;
        /// <summary>
        /// Last list view width the resize handler laid out for. Starts at 0, so the first resize
        /// with a nonzero width always recomputes.
        /// </summary>
        private int panelWidth;

        private IContainer components;
        private ListView analyticModelsListView;
        private ColumnHeader modelNameColumnHeader;
        private ColumnHeader methodColumnHeader;
        private ColumnHeader dataTableColumnHeader;
        private ColumnHeader formulaColumnHeader;
        private ColumnHeader commentColumnHeader;
        private ColumnHeader editActionColumnHeader;
        private ColumnHeader evaluateActionColumnHeader;
        private ColumnHeader predictActionColumnHeader;
        private ColumnHeader exportActionColumnHeader;
        private ColumnHeader deleteActionColumnHeader;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem itemOpenModelPage;
        private ToolStripMenuItem itemEditModel;
        private ToolStripMenuItem itemEvaluateModel;
        private ToolStripMenuItem itemPredictFromModel;
        private ToolStripMenuItem itemExportFromModel;
        private ToolStripMenuItem itemImportModel;
        private ToolStripMenuItem itemDeleteModel;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem itemRefreshList;
        private ImageList imageList1;

        /// <summary>
        /// Chains to the private constructor so the child controls exist before services, license
        /// flags and the change trigger are set up.
        /// </summary>
        public AnalyticModelsPanelUI(AnalyticModelsPanel panel) : this() {
            notificationService = ((DocumentNode)panel).Context.GetService<NotificationService>();

            this.panel = panel;
            eventManager = new ExternalEventManager();

            // the parent's context has a slightly bigger scope in the panel UI
            document = ((DocumentNode)this.panel).Context.GetService<Elteno.Dxp.Application.Document>();

            // The license manager comes from the document's context, so the document must be
            // resolved first.
            LicenseManager licenseManager = ((DocumentNode) document).Context.GetService<LicenseManager>();
            isLicensedInsertPredictedColumn = licenseManager.IsEnabled(LicensedFeatures.InsertPredictedColumn);
            isLicensedPredictiveModeling = licenseManager.IsEnabled(LicensedFeatures.PredictiveModeling);

            // Watches the collection's Items property. When it fires, PopulateListView runs, so
            // changes to the set of data functions rebuild the list without a manual refresh.
            Trigger t1 = Trigger.CreatePropertyTrigger(document.Data.DataFunctions, DataFunctionCollection.PropertyNames.Items);

            eventManager.AddEventHandler(PopulateListView, new []{
                Trigger.CreateCompositeTrigger(t1)
            });
        }

        /// <summary>
        /// Only builds the designer layout; the public constructor supplies the panel, services and
        /// event wiring.
        /// </summary>
        private AnalyticModelsPanelUI() {
            InitializeComponent();
        }

        /// <summary>
        /// The image list and context menu were created with the components container, so disposing
        /// it releases them too. The event manager is set to null so a second Dispose call skips
        /// it.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
                if (eventManager != null) {
                    eventManager.Dispose();
                    eventManager = null;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Fills the cell white, inset by one pixel on each side so grid lines stay visible,
        /// covering the marker letter. It then draws the bitmap 16 pixels wide, centered
        /// horizontally. For bounds X=100, Width=40, the image starts at 100 + (40-16)/2 = 112, one
        /// pixel below the top, and is two pixels shorter than the row.
        /// </summary>
        private static void DrawListViewActionItemBitmap(DrawListViewSubItemEventArgs e, Bitmap bitmapToDraw) {
            // Clear the cell by drawing a white rectangle.
            var cellRect = new Rectangle(e.Bounds.X + 1, e.Bounds.Y + 1, e.Bounds.Width - 2,
                e.Bounds.Height - 2);
            using (var brush = new SolidBrush(Color.White)) {
                e.Graphics.FillRectangle(brush, cellRect);
            }

            // Draw a new image in the cell.
            e.Graphics.DrawImage(bitmapToDraw, e.Bounds.X + (e.Bounds.Width - 16) / 2, e.Bounds.Y + 1, 16, e.Bounds.Height - 2);
        }

        /// <summary>
        /// There are 10 columns, so columnCount - 6 is 4. Indices 5 through 9 are the action
        /// columns and are ignored; indices 0 through 4 are sortable.
        /// </summary>
        private void ListView1_ColumnClick(object sender, ColumnClickEventArgs e) {
            int columnCount = analyticModelsListView.Columns.Count;

            if (e.Column > columnCount - 6) {
                // we don't want to allow clicking on function image columns, which we draw owner drawn
                return;
            }

            // Determine if clicked column is already the column that is being sorted.
            if (e.Column != sortColumn) {
                // Set the sort column to the new column.
                sortColumn = e.Column;
                // Set the sort order to ascending by default.
                analyticModelsListView.Sorting = SortOrder.Ascending;
            } else {
                // Reverse the current sort direction for this column.
                if (analyticModelsListView.Sorting == SortOrder.Ascending) {
                    analyticModelsListView.Sorting = SortOrder.Descending;
                } else {
                    analyticModelsListView.Sorting = SortOrder.Ascending;
                }
            }

            // make sure non active headings are showing the correct sort order image
            for (int i = 0; i < (columnCount - 5); i++) {
                if (i == sortColumn) {
                    switch (analyticModelsListView.Sorting) {
                        case SortOrder.Ascending:
                            analyticModelsListView.Columns[i].ImageKey = "Up";
                            break;
                        case SortOrder.Descending:
                            analyticModelsListView.Columns[i].ImageKey = "Down";
                            break;
                        default:
                            analyticModelsListView.Columns[i].ImageKey = "None";
                            break;
                    }
                } else {
                    analyticModelsListView.Columns[i].ImageKey = "None";
                }
            }

            // Call the sort method to manually sort.
            analyticModelsListView.ListViewItemSorter = new AnalyticModelsPanelListItemComparer(e.Column, analyticModelsListView.Sorting);
            analyticModelsListView.Sort();

        }

        /// <summary>
        /// The list is fully owner-drawn. Action cells hold a marker letter set by
        /// PopulateListView, which is replaced here by an icon, or by its disabled variant when the
        /// matching license flag is off. The delete icon has no disabled variant.
        /// </summary>
        private void ListView1_DrawSubItem(object sender, DrawListViewSubItemEventArgs e) {
            bool usedImage = false;
            int columnCount = analyticModelsListView.Columns.Count;

            // Same index test as ColumnClick: only columns 5 to 9 are checked for marker letters.
            if ((e.ColumnIndex > (columnCount - 6))) {
                if (String.Equals(e.SubItem.Text, "E", StringComparison.Ordinal)) {
                    usedImage = true;
                    DrawListViewActionItemBitmap(e, isLicensedPredictiveModeling
                        ? Properties.Resources.predictives_edit_model
                        : Properties.Resources.predictives_edit_model_disabled);
                } else if (String.Equals(e.SubItem.Text, "V", StringComparison.Ordinal)) {
                    usedImage = true;
                    DrawListViewActionItemBitmap(e, isLicensedPredictiveModeling
                        ? Properties.Resources.predictives_modelsummary_evaluate
                        : Properties.Resources.predictives_modelsummary_evaluate_disabled);
                } else if (String.Equals(e.SubItem.Text, "P", StringComparison.Ordinal)) {
                    usedImage = true;
                    DrawListViewActionItemBitmap(e, isLicensedInsertPredictedColumn
                        ? Properties.Resources.predictives_modelsummary_predict
                        : Properties.Resources.predictives_modelsummary_predict_disabled);
                } else if (String.Equals(e.SubItem.Text, "X", StringComparison.Ordinal)) {
                    usedImage = true;
                    DrawListViewActionItemBitmap(e, isLicensedPredictiveModeling
                        ? Properties.Resources.ExportAnalyticModel
                        : Properties.Resources.ExportAnalyticModel_disabled);
                } else if (String.Equals(e.SubItem.Text, "D", StringComparison.Ordinal)) {
                    usedImage = true;
                    DrawListViewActionItemBitmap(e, Properties.Resources.predictives_trash_can);
                }
            }
            // Data cells and the one-column import row fall back to default drawing.
            if (!usedImage) {
                e.DrawDefault = true;
            }
        }

        /// <summary>
        /// With OwnerDraw on, headers would not be painted unless default drawing is requested
        /// here.
        /// </summary>
        private void ListView1_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e) {
            e.DrawDefault = true;
        }

        /// <summary>
        /// Selects the row under the pointer first, so the context menu handlers that read
        /// SelectedItems[0] act on it. MultiSelect is off, so that is the only selected row.
        /// </summary>
        private void ListView1_MouseDown(object sender, MouseEventArgs e) {
            ListViewHitTestInfo info = analyticModelsListView.HitTest(e.X, e.Y);
            if (info == null) {
                return;
            }
            ListViewItem item = info.Item;
            if (item != null) {
                item.Selected = true;
                ListViewItem.ListViewSubItem subitem = info.SubItem;

                if (subitem != null && e.Button == MouseButtons.Left) {
                    DataFunction model = (item.Tag as DataFunction);
                    // Model rows dispatch on the clicked cell's marker letter. The import row's
                    // Tag is a string, so the cast gives null and the else branch handles it.
                    if (model != null) {
                        if (String.Equals(subitem.Text, "E", StringComparison.Ordinal)) {
                            // Edit Model
                            EditModel(model);
                        }
                        if (String.Equals(subitem.Text, "V", StringComparison.Ordinal)) {
                            // Evaluate Model
                            EvalModel(model);
                        }
                        if (String.Equals(subitem.Text, "P", StringComparison.Ordinal)) {
                            // Predict From Model
                            PredictFromModel(model);
                        }
                        if (String.Equals(subitem.Text, "X", StringComparison.Ordinal)) {
                            // Export Model
                            ExportModel(model);
                        }
                        if (String.Equals(subitem.Text, "D", StringComparison.Ordinal)) {
                            // Delete Model
                            DeleteModel(model);
                        }
                        if (String.Equals(subitem.Text, "I", StringComparison.Ordinal)) {
                            // Import Model
                            ImportModel();
                        }
                    } else {
                        if ((item.Tag as String) == SpecialActionListViewItemTag) {
                            // Import Model
                            ImportModel();
                        }
                    }

                }
                // The context menu is shown only from here and only for model rows, so the Opening
                // handler can assume the selected row's Tag is a DataFunction.
                if (e.Button == MouseButtons.Right) {
                    if ((analyticModelsListView.SelectedItems.Count > 0) && (analyticModelsListView.SelectedItems[0].Tag as String) != SpecialActionListViewItemTag) {
                        contextMenuStrip1.Show(analyticModelsListView, e.Location);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the model page only for model rows whose data function is not an imported model.
        /// The import row has no DataFunction Tag and is ignored.
        /// </summary>
        private void ListView1_MouseDoubleClick(object sender, MouseEventArgs e) {
            ListViewHitTestInfo info = analyticModelsListView.HitTest(e.X, e.Y);
            if (info == null) {
                return;
            }
            ListViewItem item = info.Item;
            if (item != null) {
                item.Selected = true;
                DataFunction model = (item.Tag as DataFunction);
                if (model != null && PredictiveModelingUtilities.IsImportedModelDataFunction(model) == false) {
                    // Open Model Page
                    OpenModelPage(model);
                }
            }
        }

        /// <summary>
        /// "Open Model Page" is re-enabled on every opening and then disabled again for imported
        /// models, so the state from an earlier row does not carry over. Delete and Refresh are
        /// never disabled here.
        /// </summary>
        private void ContextMenuStrip1_Opening(object sender, CancelEventArgs e) {
            contextMenuStrip1.Items["itemOpenModelPage"].Enabled = true;
            if (analyticModelsListView.SelectedItems.Count > 0) {
                ListViewItem item = analyticModelsListView.SelectedItems[0];
                if (item != null) {
                    if (PredictiveModelingUtilities.IsImportedModelDataFunction((DataFunction)item.Tag)) {
                        contextMenuStrip1.Items["itemOpenModelPage"].Enabled = false;
                    }
                }
            }
            contextMenuStrip1.Items["itemEditModel"].Enabled = isLicensedPredictiveModeling;
            contextMenuStrip1.Items["itemEvaluateModel"].Enabled = isLicensedPredictiveModeling;
            contextMenuStrip1.Items["itemPredictFromModel"].Enabled = isLicensedInsertPredictedColumn;
            contextMenuStrip1.Items["itemExportFromModel"].Enabled = isLicensedPredictiveModeling;
            contextMenuStrip1.Items["itemImportModel"].Enabled = isLicensedPredictiveModeling;
        }

        /// <summary>
        /// Menu items are matched by the Name values set in InitializeComponent. Renaming an item
        /// means updating this handler and the Opening handler.
        /// </summary>
        private void ContextMenuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e) {
            if (e.ClickedItem == null) {
                return;
            }
            ((ContextMenuStrip)sender).Close();

            // Stays null when nothing is selected. ExecuteModelOperation then ignores every
            // operation except import.
            DataFunction model = null;

            if (analyticModelsListView.SelectedItems.Count > 0) {
                ListViewItem item = analyticModelsListView.SelectedItems[0];
                if (item != null) {
                    model = (item.Tag as DataFunction);
                }
            }

            if (String.Equals(e.ClickedItem.Name, "itemOpenModelPage", StringComparison.Ordinal)) {
                // Open Model Page
                OpenModelPage(model);
                return;
            }
            if (String.Equals(e.ClickedItem.Name, "itemEditModel", StringComparison.Ordinal)) {
                // Edit Model
                EditModel(model);
                return;
            }
            if (String.Equals(e.ClickedItem.Name, "itemEvaluateModel", StringComparison.Ordinal)) {
                // Evaluate Model
                EvalModel(model);
                return;
            }
            if (String.Equals(e.ClickedItem.Name, "itemPredictFromModel", StringComparison.Ordinal)) {
                // Predict From Model
                PredictFromModel(model);
                return;
            }
            if (String.Equals(e.ClickedItem.Name, "itemExportFromModel", StringComparison.Ordinal)) {
                // Export Model
                ExportModel(model);
                return;
            }
            if (String.Equals(e.ClickedItem.Name, "itemDeleteModel", StringComparison.Ordinal)) {
                // Delete Model
                DeleteModel(model);
                return;
            }
            if (String.Equals(e.ClickedItem.Name, "itemImportModel", StringComparison.Ordinal)) {
                // Import Model
                ImportModel();
                return;
            }
            if (String.Equals(e.ClickedItem.Name, "itemRefreshList", StringComparison.Ordinal)) {
                // Refresh List
                PopulateListView();
            }
        }

        /// <summary>
        /// Gives the formula and comment columns, found by their header Tag, whatever width the
        /// other columns leave. Action headers have no Tag, so they count as fixed. For a
        /// 1000-pixel list with 500 pixels of other columns, the remaining 500 is more than 400, so
        /// each column gets 250. With 300 remaining, each gets its 200 minimum.
        /// </summary>
        private void AnalyticModelsPanelUI_Resize(object sender, EventArgs e) {
            int width = analyticModelsListView.Width;

            // Skips the work when the list width has not changed since the last layout.
            if (panelWidth == width) {
                return;
            }

            int totalUsedWidth = 0;
            int columnCount = analyticModelsListView.Columns.Count;

            for (int i = 0; i < columnCount; i++) {
                ColumnHeader column = analyticModelsListView.Columns[i];
                if (column != null) {
                    string columnTag = column.Tag as string;
                    if (!String.Equals(columnTag, "formulaColumnHeader", StringComparison.Ordinal) && 
                        !String.Equals(columnTag, "commentColumnHeader", StringComparison.Ordinal)) {
                        totalUsedWidth += column.Width;
                    }
                }
            }
            // Now remove the fixed size columns
            int remainingWidth = (width - totalUsedWidth);

            // distribute any remaining space between the formula and comment columns
            for (int i = 0; i < columnCount; i++) {
                ColumnHeader column = analyticModelsListView.Columns[i];
                if (column != null) {
                    string columnTag = column.Tag as string;
                    bool formulaColumn = String.Equals(columnTag, "formulaColumnHeader", StringComparison.Ordinal);
                    bool commentColumn = String.Equals(columnTag, "commentColumnHeader", StringComparison.Ordinal);
                    if (formulaColumn || commentColumn) {
                        if (remainingWidth > (MinimumFormulaColumnWidth + MinimumCommentColumnWidth)) {
                            column.Width = remainingWidth / 2;
                        } else {
                            if (formulaColumn) {
                                column.Width = MinimumFormulaColumnWidth;
                            } else if (commentColumn) {
                                column.Width = MinimumCommentColumnWidth;
                            }
                        }
                    }
                }
            }
            panelWidth = width;
        }

        /// <summary>
        /// First fill of the list once the control is loaded.
        /// </summary>
        private void AnalyticModelsPanelUI_Load(object sender, EventArgs e) {
            PopulateListView();
        }

        /// <summary>
        /// Rebuilds every row from the document's data functions. Header images are reset, but
        /// sortColumn and the Sorting direction are kept, so the next click on the previously
        /// sorted column reverses its old direction.
        /// </summary>
        private void PopulateListView() {
            analyticModelsListView.Items.Clear();

            // reset any columns we were previously sorting by (store column, asc/desc)
            int columnCount = analyticModelsListView.Columns.Count;
            for (int i = 0; i < (columnCount - 5); i++) {
                analyticModelsListView.Columns[i].ImageKey = "None";
            }

            foreach (var dataFunction in this.document.Data.DataFunctions) {
                // Only fit-model data functions are listed, and only those that have a modeling
                // method input value; others are skipped entirely.
                if (PredictiveModelingUtilities.IsFitModelDataFunction(dataFunction)) {
                    var modelItem = new ListViewItem(dataFunction.Name);
                    modelItem.Tag = dataFunction;

                    var modelingMethodValue = PredictiveModelingUtilities.GetInputValueByName(dataFunction, PredictiveModelingInputParameterNames.ModelingMethod);
                    if (modelingMethodValue != null) {
                        ModelingMethod modelingMethod = (ModelingMethod)modelingMethodValue;

                        // Sub-items must follow the column order: name, method, data table,
                        // formula, comment, then the five marker letters.
                        modelItem.SubItems.Add(new ListViewItem.ListViewSubItem(modelItem, modelingMethod.GetLocalizedDescription()));

                        string inDataTableName = null;
                        var dataFunctionInput = PredictiveModelingUtilities.GetInputByName(dataFunction, PredictiveModelingInputParameterNames.InDataTable);
                        if (dataFunctionInput != null) {
                            var dataTable = dataFunctionInput.DataTableReference;
                            if (dataTable != null) {
                                inDataTableName = dataTable.Name;
                            }
                        }
                        // Shows "<unknown>" when the input table is missing or its name is empty.
                        modelItem.SubItems.Add(new ListViewItem.ListViewSubItem(modelItem, !string.IsNullOrEmpty(inDataTableName) ? inDataTableName : "<unknown>"));
                        object val = PredictiveModelingUtilities.GetInputValueByName(dataFunction, PredictiveModelingInputParameterNames.ModelingFormula);
                        modelItem.SubItems.Add(new ListViewItem.ListViewSubItem(modelItem, val as string));
                        val = PredictiveModelingUtilities.GetInputValueByName(dataFunction, PredictiveModelingInputParameterNames.ModelingComment);
                        modelItem.SubItems.Add(new ListViewItem.ListViewSubItem(modelItem, val as string));
                        // The letters E, V, P, X and D are the keys that DrawSubItem and
                        // ListView1_MouseDown match. Changing one means changing it in all three
                        // places.
                        modelItem.SubItems.Add(new ListViewItem.ListViewSubItem(modelItem, "E"));
                        modelItem.SubItems.Add(new ListViewItem.ListViewSubItem(modelItem, "V"));
                        modelItem.SubItems.Add(new ListViewItem.ListViewSubItem(modelItem, "P"));
                        modelItem.SubItems.Add(new ListViewItem.ListViewSubItem(modelItem, "X"));
                        modelItem.SubItems.Add(new ListViewItem.ListViewSubItem(modelItem, "D"));

                        analyticModelsListView.Items.Add(modelItem);
                    }
                }
            }

            // The import row takes its text from the import menu item with access keys stripped.
            // It has only the first column and is added after all model rows.
            var specialImportModelItem = new ListViewItem(itemImportModel.Text.StripAccessKeys());
            specialImportModelItem.Tag = SpecialActionListViewItemTag;
            specialImportModelItem.ForeColor = Color.Blue;
            analyticModelsListView.Items.Add(specialImportModelItem);

            // Forces a repaint so the owner-drawn cells and reset header images show at once.
            analyticModelsListView.Refresh();
        }

        /// <summary>
        /// Import is the only operation allowed without a model. Every other operation with a null
        /// model is dropped. All requests go to the tool as regular-tool operations.
        /// </summary>
        private void ExecuteModelOperation(DataFunction model, ToolOperationMode operationMode, object additionalInfo = null, Action callback = null) {
            if ((model == null) && (operationMode != ToolOperationMode.ImportModel)) {
                return;
            }
            PredictiveModelingTool.InternalExecuteCore(document, model, ModelingType.RegularTool, operationMode, additionalInfo, callback);
        }

        /// <summary>
        /// Not license-gated, unlike the other model actions.
        /// </summary>
        private void OpenModelPage(DataFunction model) {
            ExecuteModelOperation(model, ToolOperationMode.OpenModelPage);
        }

        private void EditModel(DataFunction model) {
            if (isLicensedPredictiveModeling == false)
                return;

            // Passed as the callback so the list is rebuilt through PopulateListView for the edit
            // operation.
            void UpdateListView() => PopulateListView();

            ExecuteModelOperation(model, ToolOperationMode.EditModel, null, UpdateListView);
        }

        private void EvalModel(DataFunction model) {
            if (isLicensedPredictiveModeling == false)
                return;
            ExecuteModelOperation(model, ToolOperationMode.EvalModel);
        }

        private void PredictFromModel(DataFunction model) {
            if (isLicensedInsertPredictedColumn == false)
                return;
            ExecuteModelOperation(model, ToolOperationMode.PredictModel);
        }

        /// <summary>
        /// Offers an .rds save dialog with the model's name plus ".rds" as the suggested file name.
        /// The chosen file name is passed to the export operation as its additional info.
        /// </summary>
        private void ExportModel(DataFunction model) {
            if (isLicensedPredictiveModeling == false)
                return;

            Forms.Framework.Utilities.SaveFileHelper.SaveFileAs(null, Properties.Resources.AnalyticModel_BrowseRDSFileFilter, "rds", null, model.Name + ".rds", true, (parameters) => {
                ExecuteModelOperation(model, ToolOperationMode.ExportModel, parameters.Filename);
            });
        }

        /// <summary>
        /// The load callback ignores an unsuccessful file selection. Otherwise it starts the import
        /// with no model and the chosen file name.
        /// </summary>
        private void ImportModel() {
            if (isLicensedPredictiveModeling == false)
                return;

            try {
                Forms.Framework.Utilities.LoadFileHelper.LoadFile(
                    null,
                    Properties.Resources.AnalyticModel_BrowseRDSFileFilter,
                    null, null, null, (parameters) => {
                        if (!parameters.Success)
                            return;

                        ExecuteModelOperation(null, ToolOperationMode.ImportModel, parameters.Filename);
                    }, this.ParentForm);
            } catch (Exception ex) {
                Logger.Error("Importing Analytic Model failed.", ex.InnerException ?? ex);
                if (notificationService != null) {
                    notificationService.AddErrorNotification(Properties.Resources.ImportModelMessageTitle, ex.InnerException ?? ex);
                }
            }
        }

        /// <summary>
        /// Asks for confirmation before deleting. Right-to-left reading and alignment are used when
        /// the control is right-to-left. "No" (Button2) is the default, so pressing Enter does not
        /// delete. Delete is not license-gated.
        /// </summary>
        private void DeleteModel(DataFunction model) {
            RightToLeft rightToLeft = this.RightToLeft;
            MessageBoxOptions options = rightToLeft == RightToLeft.Yes ? MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign : 0;
            DialogResult answer = MessageBox.Show(Properties.Resources.PredictivesAnalyticModelsPanel_DeleteModel_DialogMessage,
                Properties.Resources.PredictivesAnalyticModelsPanel_DeleteModel_DialogTitle,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2,
                options);
            if (answer == DialogResult.Yes) {
                ExecuteModelOperation(model, ToolOperationMode.DeleteModel);
            }
        }

        /// <summary>
        /// The column order added here fixes the indices the other handlers rely on: 0 to 4 are
        /// data columns, 5 to 9 are action columns. The Tag strings on the data headers are what
        /// the resize handler matches. The image keys "Down", "Up" and "None" are the header sort
        /// images, and the menu item Name values are what the context menu handlers compare.
        /// </summary>
        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AnalyticModelsPanelUI));
            analyticModelsListView = new ListView();
            modelNameColumnHeader = new ColumnHeader();
            methodColumnHeader = new ColumnHeader();
            dataTableColumnHeader = new ColumnHeader();
            formulaColumnHeader = new ColumnHeader();
            commentColumnHeader = new ColumnHeader();
            editActionColumnHeader = new ColumnHeader();
            evaluateActionColumnHeader = new ColumnHeader();
            predictActionColumnHeader = new ColumnHeader();
            exportActionColumnHeader = new ColumnHeader();
            deleteActionColumnHeader = new ColumnHeader();
            imageList1 = new ImageList(components);
            contextMenuStrip1 = new ContextMenuStrip(components);
            itemOpenModelPage = new ToolStripMenuItem();
            itemEditModel = new ToolStripMenuItem();
            itemEvaluateModel = new ToolStripMenuItem();
            itemPredictFromModel = new ToolStripMenuItem();
            itemExportFromModel = new ToolStripMenuItem();
            itemDeleteModel = new ToolStripMenuItem();
            toolStripSeparator1 = new ToolStripSeparator();
            itemRefreshList = new ToolStripMenuItem();
            itemImportModel = new ToolStripMenuItem();
            contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // analyticModelsListView
            // 
            analyticModelsListView.BorderStyle = BorderStyle.None;
            analyticModelsListView.Columns.AddRange(new ColumnHeader[] {
                modelNameColumnHeader,
                methodColumnHeader,
                dataTableColumnHeader,
                formulaColumnHeader,
                commentColumnHeader,
                editActionColumnHeader,
                evaluateActionColumnHeader,
                predictActionColumnHeader,
                exportActionColumnHeader,
                deleteActionColumnHeader});
            resources.ApplyResources(analyticModelsListView, "analyticModelsListView");
            analyticModelsListView.FullRowSelect = true;
            analyticModelsListView.GridLines = true;
            analyticModelsListView.MultiSelect = false;
            analyticModelsListView.Name = "analyticModelsListView";
            analyticModelsListView.OwnerDraw = true;
            analyticModelsListView.ShowItemToolTips = true;
            analyticModelsListView.SmallImageList = imageList1;
            analyticModelsListView.UseCompatibleStateImageBehavior = false;
            analyticModelsListView.View = System.Windows.Forms.View.Details;
            analyticModelsListView.ColumnClick += ListView1_ColumnClick;
            analyticModelsListView.DrawColumnHeader += ListView1_DrawColumnHeader;
            analyticModelsListView.DrawSubItem += ListView1_DrawSubItem;
            analyticModelsListView.MouseDoubleClick += ListView1_MouseDoubleClick;
            analyticModelsListView.MouseDown += ListView1_MouseDown;
            // 
            // modelNameColumnHeader
            // 
            modelNameColumnHeader.Tag = "modelNameColumnHeader";
            resources.ApplyResources(modelNameColumnHeader, "modelNameColumnHeader");
            // 
            // methodColumnHeader
            // 
            methodColumnHeader.Tag = "methodColumnHeader";
            resources.ApplyResources(methodColumnHeader, "methodColumnHeader");
            // 
            // dataTableColumnHeader
            // 
            dataTableColumnHeader.Tag = "dataTableColumnHeader";
            resources.ApplyResources(dataTableColumnHeader, "dataTableColumnHeader");
            // 
            // formulaColumnHeader
            // 
            formulaColumnHeader.Tag = "formulaColumnHeader";
            resources.ApplyResources(formulaColumnHeader, "formulaColumnHeader");
            // 
            // commentColumnHeader
            // 
            commentColumnHeader.Tag = "commentColumnHeader";
            resources.ApplyResources(commentColumnHeader, "commentColumnHeader");
            // 
            // editActionColumnHeader
            // 
            resources.ApplyResources(editActionColumnHeader, "editActionColumnHeader");
            // 
            // evaluateActionColumnHeader
            // 
            resources.ApplyResources(evaluateActionColumnHeader, "evaluateActionColumnHeader");
            // 
            // predictActionColumnHeader
            // 
            resources.ApplyResources(predictActionColumnHeader, "predictActionColumnHeader");
            // 
            // exportActionColumnHeader
            // 
            resources.ApplyResources(exportActionColumnHeader, "exportActionColumnHeader");
            // 
            // deleteActionColumnHeader
            // 
            resources.ApplyResources(deleteActionColumnHeader, "deleteActionColumnHeader");
            // 
            // imageList1
            // 
            imageList1.ImageStream = (ImageListStreamer)resources.GetObject("imageList1.ImageStream");
            imageList1.TransparentColor = Color.Transparent;
            imageList1.Images.SetKeyName(0, "Down");
            imageList1.Images.SetKeyName(1, "Up");
            imageList1.Images.SetKeyName(2, "None");
            // 
            // contextMenuStrip1
            // 
            contextMenuStrip1.Items.AddRange(new ToolStripItem[] {
                itemOpenModelPage,
                itemEditModel,
                itemEvaluateModel,
                itemPredictFromModel,
                itemExportFromModel,
                itemDeleteModel,
                itemImportModel,
                toolStripSeparator1,
                itemRefreshList});
            contextMenuStrip1.Name = "contextMenuStrip1";
            resources.ApplyResources(contextMenuStrip1, "contextMenuStrip1");
            contextMenuStrip1.Opening += ContextMenuStrip1_Opening;
            contextMenuStrip1.ItemClicked += ContextMenuStrip1_ItemClicked;
            // 
            // itemOpenModelPage
            // 
            itemOpenModelPage.Name = "itemOpenModelPage";
            resources.ApplyResources(itemOpenModelPage, "itemOpenModelPage");
            // 
            // itemEditModel
            // 
            itemEditModel.Name = "itemEditModel";
            resources.ApplyResources(itemEditModel, "itemEditModel");
            // 
            // itemEvaluateModel
            // 
            itemEvaluateModel.Name = "itemEvaluateModel";
            resources.ApplyResources(itemEvaluateModel, "itemEvaluateModel");
            // 
            // itemPredictFromModel
            // 
            itemPredictFromModel.Name = "itemPredictFromModel";
            resources.ApplyResources(itemPredictFromModel, "itemPredictFromModel");
            // 
            // itemExportFromModel
            // 
            itemExportFromModel.Name = "itemExportFromModel";
            resources.ApplyResources(itemExportFromModel, "itemExportFromModel");
            // 
            // itemDeleteModel
            // 
            itemDeleteModel.Name = "itemDeleteModel";
            resources.ApplyResources(itemDeleteModel, "itemDeleteModel");
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(toolStripSeparator1, "toolStripSeparator1");
            // 
            // itemRefreshList
            // 
            itemRefreshList.Name = "itemRefreshList";
            resources.ApplyResources(itemRefreshList, "itemRefreshList");
            // 
            // itemImportModel
            // 
            itemImportModel.Name = "itemImportModel";
            resources.ApplyResources(itemImportModel, "itemImportModel");
            // 
            // AnalyticModelsPanelUI
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(analyticModelsListView);
            this.Name = "AnalyticModelsPanelUI";
            this.Load += AnalyticModelsPanelUI_Load;
            this.Resize += AnalyticModelsPanelUI_Resize;
            contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
