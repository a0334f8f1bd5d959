/*
 * Edits the settings of an export-to-file task: whether a data table or a visualization is
 * exported, the writer format, and the target path. When the control is updated or the document
 * changes, the controls are refilled from the model while isLoadingItems is raised. The change
 * handlers this fires then only refresh validation and do not write the values back. User edits go
 * through one handler per control. Each handler first calls UpdatUi to refresh enabled states and
 * error markers, then saves the one changed setting with SaveChangesAndNotify.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Tasks.Tasks;
using Elteno.Dxp.Automation.Tasks.Views.Properties;
using Elteno.Dxp.Automation.Tasks.Views.SubControls;
using Elteno.Dxp.Data.Export;
using Elteno.Dxp.Forms.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Automation.Tasks.Views {
    /// <summary>
    /// Editor control for the task that exports a data table or a visualization to a file.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ExportDataToFileControl : BaseTasksControl {
        /// <summary>
        /// Task settings being edited; read when filling the controls and changed only through
        /// SaveChangesAndNotify.
        /// </summary>
        private readonly ExportDataToFile model;
        /// <summary>
        /// True while FillAndSetValuesFromModel pushes model values into the controls; change
        /// handlers check it so that loading does not save the same values back into the model.
        /// </summary>
        private bool isLoadingItems;
        /// <summary>
        /// Owns the error provider so that Dispose releases it.
        /// </summary>
        private IContainer components;
        private Label exportLabel;
        private DataTableComboBox dataTableComboBox;
        private InformationErrorProvider errorProvider;
        private Label pathLabel;
        private Button browsButton;
        private TextBox pathTextBox;
        private RadioButton dataTableRadioButton;
        private RadioButton visualizationRadioButton;
        private VisualizationComboBox visualizationComboBox;
        private ExportFormatComboBox formatComboBox;
        private Label formatLabel;

        /// <summary>
        /// Create a new instance of the ExportDataToFileControl.
        /// </summary>
        /// <param name="model"></param>
        public ExportDataToFileControl(ExportDataToFile model) : this() {
            this.model = model;
        }

        /// <summary>
        /// Create a new instance of the ExportDataToFileControl.
        /// </summary>
        internal ExportDataToFileControl() {
            InitializeComponent();
        }

        /// <summary>
        /// Updates values in UI
        /// </summary>
        protected override void UpdateControlsCore() {
            base.UpdateControlsCore();
            FillAndSetValuesFromModel();
        }

        /// <summary>
        /// Adds events
        /// </summary>
        protected override void AddEventsCore() {
            base.AddEventsCore();
            // Refills on every document change so the table and visualization lists follow the
            // current document.
            EditingContext.Application.DocumentChanged += OnDocumentChanged;
        }

        /// <summary>
        /// Removes events
        /// </summary>
        protected override void RemoveEventsCore() {
            // The null check keeps removal from failing when no editing context is set.
            if (EditingContext != null)
                EditingContext.Application.DocumentChanged -= OnDocumentChanged;
        }

        private void OnDocumentChanged(object sender, DocumentChangedEventArgs e) {
            FillAndSetValuesFromModel();
        }

        private void FillAndSetValuesFromModel() {
            isLoadingItems = true;

            // Each combo box is filled from the context and given the stored key and display name
            // to select.
            dataTableComboBox.FillAndSet(EditingContext, new DataTableComboBox.ComboBoxItem(new DataTableComboBox.DataTableInfo(model.DataTableId), model.DataTableName));
            visualizationComboBox.FillAndSet(EditingContext, new VisualizationComboBox.ComboBoxItem(model.VisualizationId, model.VisualizationName));
            formatComboBox.FillAndSet(EditingContext, new ExportFormatComboBox.ComboBoxItem(model.ExportFormatName, model.ExportFormatDisplayName));
            // Both radio buttons are set explicitly; each CheckedChanged raised here reaches
            // ExportFromTypeChanged, which does not save while isLoadingItems is true.
            visualizationRadioButton.Checked = model.ExportTableVisualization;
            dataTableRadioButton.Checked = !model.ExportTableVisualization;

            pathTextBox.Text = model.FilePath;

            // Called once after every control holds its model value, because the UpdatUi calls
            // made by change handlers during filling may have seen a half-loaded state.
            UpdatUi();

            isLoadingItems = false;
        }

        /// <summary>
        /// Recomputes enabled states and error markers from the current control values; it never
        /// writes to the model directly, but changing the format selection here raises
        /// FormatComboBoxSelectedIndexChanged, which may save.
        /// </summary>
        private void UpdatUi() {
            #region DataTableCombobox
            dataTableComboBox.Enabled = dataTableRadioButton.Checked;
            errorProvider.SetError(dataTableRadioButton,
                dataTableRadioButton.Checked ? dataTableComboBox.GetErrorProviderText() : null);
            #endregion

            #region VisualizationCombobox
            // allowedAsCsv stays true unless a visualization that is not a table is selected;
            // indexCsv gets the position of the spreadsheet writer only when the selection must be
            // switched to it.
            var allowedAsCsv = true;
            int indexCsv = -1;

            visualizationComboBox.Enabled = visualizationRadioButton.Checked;
            errorProvider.SetError(visualizationRadioButton,
                visualizationRadioButton.Checked ? visualizationComboBox.GetErrorProviderText() : null);

            if (visualizationRadioButton.Checked) {
                // A selected visualization that is not a TablePlotBase gives false here, while no
                // selection or an id not found in the document counts as allowed.
                allowedAsCsv = !visualizationComboBox.IsSelectedOfNonTableType(EditingContext.Application.Document);
                if (!allowedAsCsv) {
                    var selectedId = formatComboBox.SelectedData;
                    // Nothing is searched when the spreadsheet writer is already selected, so
                    // indexCsv stays -1 and the selection is left alone.
                    if (!ExportDataToFile.IsFactoryId(DataWriterTypeIdentifiers.SpreadsheetDataWriter, selectedId)) {
                        for (int i = 0; i < formatComboBox.Items.Count; i++) {
                            var bci = (ExportFormatComboBox.ComboBoxItem) formatComboBox.Items[i];
                            if (ExportDataToFile.IsFactoryId(DataWriterTypeIdentifiers.SpreadsheetDataWriter, bci.Data)) {
                                indexCsv = i;
                                break;
                            }
                        }

                        if (indexCsv < 0) {
                            // Replaces the visualization error set above, since no listed writer
                            // is the spreadsheet writer.
                            errorProvider.SetError(visualizationRadioButton, Elteno.Dxp.Automation.Tasks.Views.Properties.Resources.ExportFormatCsvNotAllowed);
                        }
                    }
                }
            }
            #endregion

            #region Format combobox
            formatComboBox.Enabled = allowedAsCsv;
            if (indexCsv >= 0) {
                // Setting the index raises FormatComboBoxSelectedIndexChanged, which calls UpdatUi
                // again; that call finds the spreadsheet writer selected and leaves the index, so
                // the recursion stops after one level, and outside loading the new format is
                // saved.
                formatComboBox.SelectedIndex = indexCsv;
            }

            // When the format is forced, the format label shows the fixed-format message instead
            // of the combo box's own error.
            errorProvider.SetError(formatLabel,
                !allowedAsCsv ? Automation.Tasks.Properties.Resources.ExportDataToFileOnlyCsvExport : formatComboBox.GetErrorProviderText());
            #endregion

            errorProvider.SetError(pathLabel,
                string.IsNullOrWhiteSpace(pathTextBox.Text) ? Automation.Tasks.Properties.Resources.FilePathNotSelected : null);
        }

        /// <summary>
        /// Both radio buttons use this handler, so one click runs it twice, once for the button
        /// turning off and once for the one turning on; saving visualizationRadioButton.Checked
        /// gives the same value either time.
        /// </summary>
        private void ExportFromTypeChanged(object sender, EventArgs e) {
            UpdatUi();
            if (IsUpdating || isLoadingItems) {
                return;
            }
            SaveChangesAndNotify(model, m => m.ExportTableVisualization = visualizationRadioButton.Checked);
        }

        private void DataTableComboBoxSelectedIndexChanged(object sender, EventArgs e) {
            UpdatUi();
            var table = dataTableComboBox.SelectedItem;

            // Selections without a table are ignored, so the model keeps its last table.
            if (IsUpdating || isLoadingItems || table == null || table.Data == null) {
                return;
            }

            SaveChangesAndNotify(model, m => { m.DataTableId = table.Data.Id; m.DataTableName = table.Name; });
        }

        private void VisualizationComboBoxSelectedIndexChanged(object sender, EventArgs e) {
            UpdatUi();
            var selected = visualizationComboBox.SelectedItem;
            // Guid.Empty is the visualization box's null item, so picking the empty entry changes
            // nothing in the model.
            if (IsUpdating || isLoadingItems || selected == null || selected.Data == Guid.Empty) {
                return;
            }

            SaveChangesAndNotify(model, m => { m.VisualizationId = selected.Data; m.VisualizationName = selected.Name; });
        }

        private void FormatComboBoxSelectedIndexChanged(object sender, EventArgs e) {
            UpdatUi();
            var selected = formatComboBox.SelectedItem;
            if (IsUpdating || isLoadingItems || selected == null || selected.Data == null) {
                return;
            }

            SaveChangesAndNotify(model, m => { m.ExportFormatName = selected.Data; m.ExportFormatDisplayName = selected.Name; });
        }

        private void PathTextBoxTextChanged(object sender, EventArgs e) {
            UpdatUi();

            if (IsUpdating || isLoadingItems) {
                return;
            }

            // Saves on every text change, including text set by the browse dialog.
            SaveChangesAndNotify(model, m => m.FilePath = pathTextBox.Text);
        }

        private void BrowsButtonClick(object sender, EventArgs e) {
            // The default file name is the stored data table name; a stored path replaces it with
            // that path's own folder and file name.
            var file = model.DataTableName;
            string dir = string.Empty;
            if (!string.IsNullOrWhiteSpace(model.FilePath)) {
                dir = Path.GetDirectoryName(model.FilePath);
                file = Path.GetFileName(model.FilePath);
            }

            using (var dialog = new SaveFileDialog()) {
                dialog.Title = Elteno.Dxp.Automation.Tasks.Views.Properties.Resources.FilePathSaveDialogCaption;
                dialog.AddExtension = true;
                dialog.FileName = file;
                if (!string.IsNullOrWhiteSpace(dir)) {
                    dialog.InitialDirectory = dir;
                }

                // The writer is looked up from the currently selected format key; when none is
                // found, the filter allows all files.
                var exportWriter = ExportDataToFile.GetSelectedFactory(EditingContext.Application.GetService<LicensedDataWriterRegistry>(), formatComboBox.SelectedData);
                if (exportWriter != null) {
                    var sfe = exportWriter.SupportedFileExtension;
                    var extBuilder = new StringBuilder();
                    foreach (var ext in sfe.GetExtensions()) {
                        if (extBuilder.Length > 0) {
                            extBuilder.Append(';');
                        }
                        extBuilder.Append("*." + ext);
                    }
                    // For example, a writer with extensions xls and xlsx and description D gives
                    // the filter D (*.xls;*.xlsx)|*.xls;*.xlsx.
                    dialog.Filter = Localization.FormatInvariant("{0} ({1})|{1}", sfe.Description, extBuilder);
                } else {
                    dialog.Filter = "(*.*)|*.*";
                }

                if (dialog.ShowDialog(this) == DialogResult.OK) {
                    // Only an OK result changes the path; writing the text box triggers
                    // PathTextBoxTextChanged, which saves it to the model.
                    pathTextBox.Text = dialog.FileName;
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            // components holds the error provider, so it is released here along with the control.
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            components = new Container();
            var resources = new ComponentResourceManager(typeof(ExportDataToFileControl));
            exportLabel = new Label();
            dataTableComboBox = new DataTableComboBox();
            errorProvider = new InformationErrorProvider(components);
            pathLabel = new Label();
            pathTextBox = new TextBox();
            browsButton = new Button();
            visualizationRadioButton = new RadioButton();
            dataTableRadioButton = new RadioButton();
            visualizationComboBox = new VisualizationComboBox();
            formatLabel = new Label();
            formatComboBox = new ExportFormatComboBox();
            ((ISupportInitialize)errorProvider).BeginInit();
            SuspendLayout();
            //
            // exportLabel
            //
            resources.ApplyResources(exportLabel, "exportLabel");
            exportLabel.Name = "exportLabel";
            //
            // dataTableComboBox
            //
            resources.ApplyResources(dataTableComboBox, "dataTableComboBox");
            dataTableComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            dataTableComboBox.FormattingEnabled = true;
            dataTableComboBox.Name = "dataTableComboBox";
            TooltipControl.SetToolTip(dataTableComboBox, resources.GetString("dataTableComboBox.ToolTip"));
            dataTableComboBox.SelectedIndexChanged += DataTableComboBoxSelectedIndexChanged;
            //
            // errorProvider
            //
            errorProvider.ContainerControl = this;
            //
            // pathLabel
            //
            resources.ApplyResources(pathLabel, "pathLabel");
            pathLabel.Name = "pathLabel";
            //
            // pathTextBox
            //
            resources.ApplyResources(pathTextBox, "pathTextBox");
            pathTextBox.Name = "pathTextBox";
            TooltipControl.SetToolTip(pathTextBox, resources.GetString("pathTextBox.ToolTip"));
            pathTextBox.TextChanged += PathTextBoxTextChanged;
            //
            // browsButton
            //
            resources.ApplyResources(browsButton, "browsButton");
            browsButton.Name = "browsButton";
            browsButton.UseVisualStyleBackColor = true;
            browsButton.Click += BrowsButtonClick;
            //
            // visualizationRadioButton
            //
            resources.ApplyResources(visualizationRadioButton, "visualizationRadioButton");
            visualizationRadioButton.Name = "visualizationRadioButton";
            visualizationRadioButton.TabStop = true;
            TooltipControl.SetToolTip(visualizationRadioButton, resources.GetString("visualizationRadioButton.ToolTip"));
            visualizationRadioButton.UseVisualStyleBackColor = true;
            visualizationRadioButton.CheckedChanged += ExportFromTypeChanged;
            //
            // dataTableRadioButton
            //
            resources.ApplyResources(dataTableRadioButton, "dataTableRadioButton");
            dataTableRadioButton.Name = "dataTableRadioButton";
            dataTableRadioButton.TabStop = true;
            TooltipControl.SetToolTip(dataTableRadioButton, resources.GetString("dataTableRadioButton.ToolTip"));
            dataTableRadioButton.UseVisualStyleBackColor = true;
            dataTableRadioButton.CheckedChanged += ExportFromTypeChanged;
            //
            // visualizationComboBox
            //
            resources.ApplyResources(visualizationComboBox, "visualizationComboBox");
            visualizationComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            visualizationComboBox.FormattingEnabled = true;
            visualizationComboBox.Name = "visualizationComboBox";
            TooltipControl.SetToolTip(visualizationComboBox, resources.GetString("visualizationComboBox.ToolTip"));
            visualizationComboBox.SelectedIndexChanged += VisualizationComboBoxSelectedIndexChanged;
            //
            // formatLabel
            //
            resources.ApplyResources(formatLabel, "formatLabel");
            formatLabel.Name = "formatLabel";
            //
            // formatComboBox
            //
            resources.ApplyResources(formatComboBox, "formatComboBox");
            formatComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            formatComboBox.FormattingEnabled = true;
            formatComboBox.Name = "formatComboBox";
            TooltipControl.SetToolTip(formatComboBox, resources.GetString("formatComboBox.ToolTip"));
            formatComboBox.SelectedIndexChanged += FormatComboBoxSelectedIndexChanged;
            //
            // ExportDataToFileControl
            //
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(dataTableRadioButton);
            Controls.Add(visualizationRadioButton);
            Controls.Add(browsButton);
            Controls.Add(pathTextBox);
            Controls.Add(pathLabel);
            Controls.Add(formatComboBox);
            Controls.Add(visualizationComboBox);
            Controls.Add(formatLabel);
            Controls.Add(dataTableComboBox);
            Controls.Add(exportLabel);
            Name = "ExportDataToFileControl";
            ((ISupportInitialize)errorProvider).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Lists each visual in the document that passes IsVisualExportable and is a Visualization,
        /// keyed by visual id and shown as page title, a dash, and visualization title.
        /// </summary>
        private class VisualizationComboBox : BaseComboBox<Guid> {
            public VisualizationComboBox() : base(
                Resources.VisualizationEmptyItem,
                Resources.NotInCurrentAnalysisSuffix,
                Automation.Tasks.Properties.Resources.VisualizationNotSelected,
                Resources.VisualizationNoneInAnalysis) {
            }

            protected override Guid NullItem {
                get { return Guid.Empty; }
            }

            protected override bool EqualItem(Guid first, Guid second) {
                return first == second;
            }

            protected override List<ComboBoxItem> GetComboBoxItems(TaskEditingContext context) {
                var items = new List<ComboBoxItem>();
                // With no open document the list stays empty.
                if(context.Application.Document != null) { 
                    foreach(var page in context.Application.Document.Pages) {
                        foreach(var visual in page.Visuals.Where(DataFormsUtilities.IsVisualExportable)) {
                            var viz = visual.As<Visualization>();
                            if(viz != null) {
                                items.Add(new ComboBoxItem(visual.Id, page.Title + " - " + viz.Title));
                            }
                        }
                    }
                }
                return items;
            }

            /// <summary>
            /// Returns true only when the selected id is found in the given document and its visual
            /// is not a TablePlotBase; no selection or an unknown id gives false.
            /// </summary>
            public bool IsSelectedOfNonTableType(Elteno.Dxp.Application.Document document) {
                var current = SelectedItem;
                if (current == null) {
                    return false;
                }

                if (!Common.TryGetVisualFromDocument(document, current.Data, out var visual)) {
                    return false;
                }

                var table = visual.As<TablePlotBase>();
                return table==null;
            }
        }

        /// <summary>
        /// Lists the writers from LicensedDataWriterRegistry, keyed by writer type name and shown
        /// as the description plus extension patterns, such as Desc: *.a;*.b.
        /// </summary>
        private class ExportFormatComboBox : BaseComboBox<string> {
            public ExportFormatComboBox() : base(
                Resources.ExportFormatEmptyItem,
                Resources.ExportFormatNoneInApplicationSuffix,
                Automation.Tasks.Properties.Resources.ExportFormatNotSelected,
                Automation.Tasks.Properties.Resources.ExportFormatsNoneInApplication) {
            }

            protected override string NullItem {
                get { return null; }
            }

            protected override bool EqualItem(string first, string second) {
                // Keys match ignoring case, so a stored format name that differs only in letter
                // case still selects its writer.
                return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
            }

            protected override List<ComboBoxItem> GetComboBoxItems(TaskEditingContext context) {
                var items = new List<ComboBoxItem>();
                var registry = context.Application.GetService<LicensedDataWriterRegistry>();
                foreach(var writer in registry.GetOrderDataWriters(false)) {
                    var fileExt = writer.SupportedFileExtension;
                    var extBuilder = new StringBuilder();
                    foreach(var ext in fileExt.GetExtensions()) {
                        if (extBuilder.Length > 0) {
                            extBuilder.Append(';');
                        }
                        extBuilder.Append("*." + ext);
                    }
                    items.Add(new ComboBoxItem(writer.TypeId.Name, fileExt.Description + ": " + extBuilder));
                }
                return items;
            }

            /// <summary>
            /// This box reports no error that depends on the editing context.
            /// </summary>
            protected override string GetContextBasedError(TaskEditingContext context) {
                return null;
            }
        }
    }
}
