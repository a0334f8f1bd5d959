/*
 * Lets the user choose new data types and formatters for columns of a change-data-type
 * transformation and shows a preview of the result. Pending choices live in a dictionary keyed by
 * input column name. Each edit clears the transformation, rebuilds its cast replacements from that
 * dictionary, re-runs the transformation view, and refreshes the sample value and preview grid.
 * The constructor seeds the dictionary from columns whose current output type or formatter differs
 * from the input, so changes made earlier show up again. Event handlers are detached while code
 * sets controls itself, so that setting them does not start another update.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Forms.Data.Formatter;
using Elteno.Dxp.Forms.Data.Transformations.Common;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView.Plots;

namespace Elteno.Dxp.Forms.Data.Transformations
{
    /// <summary>
    /// Dialog for changing the data type and formatting of columns in a transformation.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ChangeDataTypeDialog : Form
    {
        /// <summary>
        /// Pending changes: input column name mapped to the chosen type and formatter. A column has
        /// an entry only while it differs from its input or the user has set it. UpdateAfterChange
        /// turns these entries into the transformation's replacements.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, Elteno.Dxp.Internal.Utilities.Collections.Pair<Elteno.Dxp.Data.DataType, Elteno.Dxp.Data.Formatters.IDataFormatter>> columnNameToDataTypeAndFormatter;

        /// <summary>
        /// The preview grid control
        /// </summary>
        private readonly ReaderPreviewGridControl previewControl;

        /// <summary>
        /// the prompt model that provides the transformation view
        /// </summary>
        private readonly TransformationPromptModel<ChangeDataTypeTransformation> promptModel;

        /// <summary>
        /// The session.
        /// </summary>
        private readonly CxxSession session;
        
        /// <summary>
        /// Reference to the global method registry.
        /// </summary>
        private readonly GlobalMethodRegistry globalMethodRegistry;
        
        /// <summary>
        /// Data property registry.
        /// </summary>
        private readonly IDataPropertyRegistry propertyRegistry;
        
        /// <summary>
        /// Licensed method registry.
        /// </summary>
        private readonly LicensedMethodRegistry licensedMethodRegistry;
        
        /// <summary>
        /// The name map
        /// </summary>
        private readonly Dictionary<string, int> nameMap;
        
        /// <summary>
        /// The input meta
        /// </summary>
        private readonly CxxViewResult inputMeta;

        /// <summary>
        /// Creates a new ChangeDataTypeDialog.
        /// </summary>
        public ChangeDataTypeDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new dialog with the given prompt model
        /// </summary>
        /// <param name="promptModel"></param>
        public ChangeDataTypeDialog(TransformationPromptModel<ChangeDataTypeTransformation> promptModel)
            : this()
        {
            // The services below are fetched from the import context and passed on to every
            // LoadingViewTable this dialog builds.
            this.promptModel = promptModel;
            var importContext = promptModel.ImportContext;

            this.globalMethodRegistry = importContext.GetService<GlobalMethodRegistry>();
            this.propertyRegistry = importContext.GetService<IDataPropertyRegistry>();
            this.session = importContext.GetService<CxxSession>();
            this.licensedMethodRegistry = importContext.GetService<LicensedMethodRegistry>();

            columnNameToDataTypeAndFormatter = new System.Collections.Generic.Dictionary<string, Elteno.Dxp.Internal.Utilities.Collections.Pair<Elteno.Dxp.Data.DataType, Elteno.Dxp.Data.Formatters.IDataFormatter>>();

            var promptService = promptModel.ImportContext.PromptService;

            inputMeta = promptModel.InputMeta;
            // Output metadata of the transformation as it stands now. Comparing it with the input
            // shows which columns already carry changes.
            var dataMeta = AsyncExecutor.Execute(promptService, promptModel.TransformationView.GetMetadata);

            this.nameMap = new System.Collections.Generic.Dictionary<string, int>();
            int i = 0;
            // Pairs output and input columns by position, so both lists must have the same order
            // and length. Add throws if two input columns share a name.
            foreach (var column in dataMeta.Columns)
            {
                var inputColumn = inputMeta.Columns[i];
                // A column counts as changed if either its type or its formatter differs. Example:
                // input Integer with the default formatter, output Real, gives an entry with Real
                // and the output formatter.
                if (!inputColumn.DataType.Equals(column.DataType) || !inputColumn.Properties.Formatter.Equals(column.Properties.Formatter))
                {
                    columnNameToDataTypeAndFormatter.Add(column.Properties.Name,
                        new Pair<Elteno.Dxp.Data.DataType, Elteno.Dxp.Data.Formatters.IDataFormatter>(column.DataType, column.Properties.Formatter));
                }
                nameMap.Add(inputColumn.Properties.Name, i);
                i++;
            }

            // Set up combo box with data types
            dataTypeComboBox.Items.Add(Resources.ChangeDataTypeDialogNoChange);
            // Index 0 is the no-change item, and only simple types follow it.
            // OnDataTypeSelectionChanged and resetAllButton_Click rely on that order.
            foreach (DataType type in DataType.AvailableDataTypesInDisplayOrder)
            {
                if (type.IsSimple)
                {
                    dataTypeComboBox.Items.Add(type.Name);
                }
            }

            // Set up column selector
            simpleColumnSelector.AddItemGetter(new Pair<string, ItemGetter>(Resources.ChangeDataTypeDialog_NewDataTypeHeader, c =>
            {
                Pair<DataType, IDataFormatter> details;
                // Extra selector column that shows the pending type name, or an empty string for
                // columns with no pending change.
                return columnNameToDataTypeAndFormatter.TryGetValue(c.Properties.Name, out details) ? details.First.Name : string.Empty;
            } ));
            // The selector lists input columns, so selected names are input names and match the
            // keys of nameMap and the pending dictionary.
            var dataTable = new LoadingViewTable(this.promptModel.TransformationView.Input, this.inputMeta, this.globalMethodRegistry, this.propertyRegistry, this.licensedMethodRegistry, this.session, this.promptModel.ImportContext.PromptService);
            simpleColumnSelector.DataTable = dataTable;

            // If the combo handler were already attached here, it would call UpdateAfterChange
            // before previewControl is assigned below.
            dataTypeComboBox.SelectedIndex = 0;

            // Set up preview grid control
            ReaderPreviewGridView previewGridView = new ReaderPreviewGridView(CxxViewResultTableCellMap.CreateValues(
                AsyncExecutor.Execute(promptService,
                    t =>
                        this.promptModel.TransformationView.GetAtLeastFirstNRowsView(t, 100,
                            LoadingViewRequestOptions.None)), new TableCellMapStyling(), false), importContext, 100, false, false);

            // Initial preview of the first 100 rows of the transformation view as loaded.
            previewControl = new ReaderPreviewGridControl(previewGridView)
            {
                Dock = DockStyle.Fill
            };
            samplePanel.Controls.Add(previewControl);
            UpdateButtons();

            // event handlers must be assigned after everything else has been initialized
            simpleColumnSelector.ColumnSelectionChanged += simpleColumnSelector_ColumnSelectionChanged;
            dataTypeComboBox.SelectedIndexChanged += dataTypeComboBox_SelectedIndexChanged;
        }

        /// <summary>
        /// Adds one replacement that casts every named column to newDataType, with
        /// ExpressionTransformation.ColumnNameSymbol in place of the column. For a type named Real
        /// the expression is "Cast(" + symbol + " as Real)". Every name must be in nameMap.
        /// </summary>
        private void ChangeDataType(List<string> columnNames, DataType newDataType, IDataFormatter formatter)
        {
            var columnSignatures = columnNames.Select(name =>
            {
                var column = inputMeta.Columns[nameMap[name]];
                return new DataColumnSignature(column);
            }).ToList();

            var expressionTransformation = promptModel.Transformation.ExpressionTransformation;
            expressionTransformation.ColumnReplacements.Add(
                "Cast(" + ExpressionTransformation.ColumnNameSymbol + " as " + newDataType.Name + ")",
                new ColumnSelection(columnSignatures),
                formatter);
        }

        /// <summary>
        /// Rebuilds the transformation from the pending dictionary, then shows the sample value
        /// and, if updatePreview is set, the preview grid. With an empty dictionary it only clears
        /// the changes and returns, so neither the sample box nor the preview is touched.
        /// </summary>
        private void UpdateAfterChange(bool updatePreview)
        {
            // Replacements are rebuilt from scratch each time. Without this clear, entries from
            // earlier calls would pile up.
            promptModel.Transformation.ClearChanges();
            if (columnNameToDataTypeAndFormatter.Count == 0)
            {
                return;
            }
            List<string> currentNames = new List<string>();
            IDataFormatter currentFormatter = null;
            DataType currentDataType = null;
            // Neighbouring entries in enumeration order that share the same type and the same
            // formatter reference go into one replacement. Example: A(Integer,f1), B(Integer,f1),
            // C(Real,f2) gives two calls, [A,B] as Integer and [C] as Real. Each switch to a new
            // pair flushes the batch built so far.
            foreach (var pair in columnNameToDataTypeAndFormatter)
            {
                string columnName = pair.Key;
                DataType dataType = pair.Value.First;
                IDataFormatter formatter = pair.Value.Second;
                if (currentFormatter == null)
                {
                    currentNames.Add(columnName);
                    currentDataType = dataType;
                    currentFormatter = formatter;
                }
                else
                {
                    // Formatters are compared by reference with ==, not with Equals, unlike in the
                    // constructor.
                    if (currentFormatter == formatter && currentDataType == dataType)
                    {
                        currentNames.Add(columnName);
                    }
                    else
                    {
                        ChangeDataType(currentNames, currentDataType, currentFormatter);
                        currentNames.Clear();
                        currentNames.Add(columnName);
                        currentDataType = dataType;
                        currentFormatter = formatter;
                    }
                }
            }
            // Flushes the last batch, which the loop never sends itself.
            ChangeDataType(currentNames, currentDataType, currentFormatter);

            // Drops the cached view results so that the rows fetched below reflect the rebuilt
            // replacements.
            promptModel.TransformationView.Reset();
            CxxViewResult outputMeta = AsyncExecutor.Execute(this.promptModel.ImportContext.PromptService,
                t => this.promptModel.TransformationView.GetAtLeastFirstNRowsView(t, updatePreview ? 100UL : 1UL, LoadingViewRequestOptions.None).Result);

            using (Timing.BeginBlock("UpdateSample"))
            {
                IList<string> columnSelection = simpleColumnSelector.GetColumnSelection();
                sampleValueTextBox.Text = string.Empty;
                if (columnSelection.Count > 0)
                {
                    // Only the first selected column feeds the sample box.
                    string col = columnSelection[0];
                    var outputColumn = outputMeta.Columns[nameMap[col]];
                    IDataFormatter formatter = outputColumn.DataType.Formatter;
                    Pair<DataType, IDataFormatter> typeFormatter;
                    if (columnNameToDataTypeAndFormatter.TryGetValue(col, out typeFormatter))
                    {
                        // Use the formatter defined in the dialog rather than the column's
                        // formatter. The column may not have been updated yet since the user
                        // selects format before OK.
                        formatter = typeFormatter.Second;
                    }

                    // The cursor has to be created from the builder before Build runs. The loop
                    // breaks after the first row, so the box shows only row one, and stays empty
                    // if there are no rows.
                    var rowCursorBuilder = new DataRowCursorBuilder(outputColumn.CursorContext);
                    IDataRowCompatibleCursor rowCursor = rowCursorBuilder.Create(outputColumn);
                    foreach (CursorRow row in rowCursorBuilder.Build())
                    {
                        sampleValueTextBox.Text = formatter.Format(rowCursor.CurrentValueAsObject);
                        break;
                    }
                }
            }
            if (updatePreview)
            {
                using (Timing.BeginBlock("ChangeDataTypeDialog.UpdatePreview"))
                {
                    // Redraws the grid from the same result that gave the sample value.
                    previewControl.UpdateCellMap(CxxViewResultTableCellMap.CreateValues(outputMeta, new TableCellMapStyling(), false));
                }
            }
        }

        private void dataTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            OnDataTypeSelectionChanged();
        }

        /// <summary>
        /// Applies the combo's choice to every selected column, then rebuilds the transformation
        /// and refreshes the column list.
        /// </summary>
        private void OnDataTypeSelectionChanged()
        {
            using (Timing.BeginBlock("ChangeDataTypeDialog.OnDataTypeSelectionChanged"))
            {
                string dataTypeName = (string)dataTypeComboBox.SelectedItem;
                // The no-change item drops the selected columns' pending entries, which brings
                // back their input type and formatter.
                if (dataTypeName.Equals(Resources.ChangeDataTypeDialogNoChange))
                {
                    foreach (string columnName in simpleColumnSelector.GetColumnSelection())
                    {
                        columnNameToDataTypeAndFormatter.Remove(columnName);
                    }
                }
                else
                {
                    var dataType = DataType.FromName(dataTypeName);
                    foreach (string columnName in simpleColumnSelector.GetColumnSelection())
                    {
                        // Choosing a type resets the formatter to that type's default, so a custom
                        // format set earlier through the formatting dialog is lost.
                        columnNameToDataTypeAndFormatter[columnName] = new Pair<DataType, IDataFormatter>(dataType, dataType.Formatter);
                    }
                }
                UpdateAfterChange(true);

                // It's a bit heavy-handed to refresh the whole list after every keyboard activity.
                // The list mostly needs to be refreshed after applying formatting.
                var selectedIndices = simpleColumnSelector.GetSelectedIndexes();
                // Refreshing and reselecting would raise ColumnSelectionChanged, which would run
                // UpdateAfterChange a second time and reset the combo. The handler is detached for
                // those two steps.
                simpleColumnSelector.ColumnSelectionChanged -= simpleColumnSelector_ColumnSelectionChanged;
                simpleColumnSelector.RefreshColumnList();
                simpleColumnSelector.SetSelectedIndexes(selectedIndices);
                simpleColumnSelector.ColumnSelectionChanged += simpleColumnSelector_ColumnSelectionChanged;
                UpdateButtons();
            }
        }

        private void UpdateButtons()
        {
            // OK and Reset All are enabled only while at least one pending change exists.
            okButton.Enabled = resetAllButton.Enabled = (columnNameToDataTypeAndFormatter.Count > 0);
        }

        /// <summary>
        /// Clears all pending changes, then brings the combo back to no change.
        /// </summary>
        private void resetAllButton_Click(object sender, EventArgs e)
        {
            columnNameToDataTypeAndFormatter.Clear();
            // Setting SelectedIndex to the value it already has raises no SelectedIndexChanged, so
            // the update is called directly. Either way OnDataTypeSelectionChanged runs with an
            // empty dictionary and clears the transformation.
            if (dataTypeComboBox.SelectedIndex == 0)
            {
                OnDataTypeSelectionChanged();
            }
            else
            {
                dataTypeComboBox.SelectedIndex = 0;
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opens the formatting dialog for the selected columns, seeded with the first column's
        /// pending or input type and formatter. This needs at least one selection, and the
        /// selection handler enables the button only then.
        /// </summary>
        private void formattingButton_Click(object sender, EventArgs e)
        {
            IList<string> columnSelection = simpleColumnSelector.GetColumnSelection();
            Pair<DataType, IDataFormatter> details = GetDataTypeAndFormatter(columnSelection[0]);

            // We must create a data table because the FormattingDialog works with the data table that is currently in the data function pane.
            PromptService promptService = promptModel.ImportContext.PromptService;
            // This table is built on the transformation view and its output metadata, unlike the
            // selector's table, which is built on the input.
            using (FormattingDialog dialog = new FormattingDialog(
                new LoadingViewTable(promptModel.TransformationView,
                    AsyncExecutor.Execute(promptService, promptModel.TransformationView.GetMetadata), globalMethodRegistry, propertyRegistry, licensedMethodRegistry, session, promptService),
                details.First,
                details.Second))
            {
                dialog.DatePartFormattingEnabled = true;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // The dialog has updated the formatter on the column, we now have to make the same update on our value in columnNameToDataTypeAndFormatter.
                    foreach (string col in columnSelection)
                    {
                        if (columnNameToDataTypeAndFormatter.ContainsKey(col))
                        {
                            columnNameToDataTypeAndFormatter[col] = new Pair<DataType, IDataFormatter>(columnNameToDataTypeAndFormatter[col].First, dialog.Formatter);
                        }
                        else
                        {
                            // A column without a pending entry keeps its input type and takes only
                            // the new formatter, so it becomes a pending change anyway.
                            columnNameToDataTypeAndFormatter.Add(col, new Pair<DataType, IDataFormatter>(inputMeta.Columns[nameMap[col]].DataType, dialog.Formatter));
                        }
                    }
                    UpdateAfterChange(true);
                    simpleColumnSelector.Refresh();
                    UpdateButtons();
                }
            }
        }

        /// <summary>
        /// Returns the pending type and formatter if there is one, and otherwise the input column's
        /// own. The name must be in nameMap.
        /// </summary>
        private Pair<DataType, IDataFormatter> GetDataTypeAndFormatter(string columnName)
        {
            if (columnNameToDataTypeAndFormatter.ContainsKey(columnName))
            {
                return columnNameToDataTypeAndFormatter[columnName];
            }
            else
            {
                ImmutableDataColumnProperties properties = inputMeta.Columns[nameMap[columnName]].Properties;
                return new Pair<DataType, IDataFormatter>(properties.DataType, properties.Formatter);
            }
        }
        /// <summary>
        /// Syncs the combo and formatting button with the selection, then refreshes the sample
        /// value without redrawing the preview grid.
        /// </summary>
        private void simpleColumnSelector_ColumnSelectionChanged(object sender, EventArgs e)
        {
            IList<string> columns = simpleColumnSelector.GetColumnSelection();
            DataType commonType = null;

            // find out if the selected columns have a common type
            foreach (string colName in columns)
            {
                DataType type = GetDataTypeAndFormatter(colName).First;
                if (commonType == null)
                {
                    commonType = type;
                }
                else if (!commonType.Equals(type))
                {
                    formattingButton.Enabled = false;
                    // The combo is set to no change while its handler is detached, so showing that
                    // item does not clear the selected columns' pending entries. In this branch
                    // the combo's Enabled state and the sample box are left as they were.
                    dataTypeComboBox.SelectedIndexChanged -= dataTypeComboBox_SelectedIndexChanged;
                    dataTypeComboBox.SelectedItem = Resources.ChangeDataTypeDialogNoChange; // different types: no selection
                    dataTypeComboBox.SelectedIndexChanged += dataTypeComboBox_SelectedIndexChanged;
                    return;
                }
            }

            // update UI to reflect common type (or no common type)
            formattingButton.Enabled = columns.Count > 0 && commonType.IsSimple;
            dataTypeComboBox.Enabled = formattingButton.Enabled;
            dataTypeComboBox.SelectedIndexChanged -= dataTypeComboBox_SelectedIndexChanged;
            // The combo shows a type name only when the first selected column has a pending entry.
            // Otherwise it shows no change, even if all columns share an input type.
            dataTypeComboBox.SelectedItem = (columns.Count == 0 || !columnNameToDataTypeAndFormatter.ContainsKey(columns[0])) ?
                Resources.ChangeDataTypeDialogNoChange :
                commonType.Name;
            dataTypeComboBox.SelectedIndexChanged += dataTypeComboBox_SelectedIndexChanged;

            UpdateAfterChange(false);
        }

        private void helpButton_Click(object sender, EventArgs e)
        {
            // Opens help with the namespace, navigator and keyword set on helpProvider for this
            // form in InitializeComponent.
            Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Multi-selection column list. Its names drive every pending-change lookup in this dialog.
        /// </summary>
        private SimpleColumnSelector simpleColumnSelector;
        private Label newDataTypeLabel;
        /// <summary>
        /// Drop-down list of the no-change item followed by simple type names. SelectedItem is a
        /// string compared against those names.
        /// </summary>
        private ComboBox dataTypeComboBox;
        private Label sampleValueLabel;
        private TextBox sampleValueTextBox;
        private Label sampleLabel;
        private Label availableColumnsLabel;
        private Panel samplePanel;
        private Button helpButton;
        private Button cancelButton;
        private Button okButton;
        private Button resetAllButton;
        private Button formattingButton;
        private DxpHelpProvider helpProvider;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes designer components only when called from Dispose, not from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ChangeDataTypeDialog));
            this.newDataTypeLabel = new Label();
            this.dataTypeComboBox = new ComboBox();
            this.sampleValueLabel = new Label();
            this.sampleValueTextBox = new TextBox();
            this.sampleLabel = new Label();
            this.availableColumnsLabel = new Label();
            this.samplePanel = new Panel();
            this.helpButton = new Button();
            this.cancelButton = new Button();
            this.okButton = new Button();
            this.resetAllButton = new Button();
            this.formattingButton = new Button();
            this.simpleColumnSelector = new SimpleColumnSelector();
            this.helpProvider = new DxpHelpProvider();
            this.SuspendLayout();
            // 
            // newDataTypeLabel
            // 
            resources.ApplyResources(this.newDataTypeLabel, "newDataTypeLabel");
            this.newDataTypeLabel.Name = "newDataTypeLabel";
            // 
            // dataTypeComboBox
            // 
            this.dataTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.dataTypeComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.dataTypeComboBox, "dataTypeComboBox");
            this.dataTypeComboBox.Name = "dataTypeComboBox";
            // 
            // sampleValueLabel
            // 
            resources.ApplyResources(this.sampleValueLabel, "sampleValueLabel");
            this.sampleValueLabel.Name = "sampleValueLabel";
            // 
            // sampleValueTextBox
            // 
            resources.ApplyResources(this.sampleValueTextBox, "sampleValueTextBox");
            this.sampleValueTextBox.Name = "sampleValueTextBox";
            this.sampleValueTextBox.ReadOnly = true;
            // 
            // sampleLabel
            // 
            resources.ApplyResources(this.sampleLabel, "sampleLabel");
            this.sampleLabel.Name = "sampleLabel";
            // 
            // availableColumnsLabel
            // 
            resources.ApplyResources(this.availableColumnsLabel, "availableColumnsLabel");
            this.availableColumnsLabel.Name = "availableColumnsLabel";
            // 
            // samplePanel
            // 
            this.samplePanel.BorderStyle = BorderStyle.Fixed3D;
            resources.ApplyResources(this.samplePanel, "samplePanel");
            this.samplePanel.Name = "samplePanel";
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new EventHandler(this.helpButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = DialogResult.Cancel;
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            this.okButton.DialogResult = DialogResult.OK;
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new EventHandler(this.okButton_Click);
            // 
            // resetAllButton
            // 
            resources.ApplyResources(this.resetAllButton, "resetAllButton");
            this.resetAllButton.Name = "resetAllButton";
            this.resetAllButton.UseVisualStyleBackColor = true;
            this.resetAllButton.Click += new EventHandler(this.resetAllButton_Click);
            // 
            // formattingButton
            // 
            resources.ApplyResources(this.formattingButton, "formattingButton");
            this.formattingButton.Name = "formattingButton";
            this.formattingButton.UseVisualStyleBackColor = true;
            this.formattingButton.Click += new EventHandler(this.formattingButton_Click);
            // 
            // simpleColumnSelector
            // 
            this.simpleColumnSelector.AllowExpression = false;
            this.simpleColumnSelector.AllowNoneSelection = false;
            this.simpleColumnSelector.ColumnIncludePredicate = null;
            this.simpleColumnSelector.DataTable = null;
            this.simpleColumnSelector.Expression = null;
            this.simpleColumnSelector.HideSelection = false;
            this.simpleColumnSelector.IncludeHierarchies = false;
            resources.ApplyResources(this.simpleColumnSelector, "simpleColumnSelector");
            this.simpleColumnSelector.MultiSelection = true;
            this.simpleColumnSelector.Name = "simpleColumnSelector";
            this.simpleColumnSelector.SelectWithMouseOver = false;
            this.simpleColumnSelector.ShowDataType = true;
            this.simpleColumnSelector.SwitchTab = null;
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // ChangeDataTypeDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.formattingButton);
            this.Controls.Add(this.resetAllButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.samplePanel);
            this.Controls.Add(this.availableColumnsLabel);
            this.Controls.Add(this.sampleLabel);
            this.Controls.Add(this.sampleValueTextBox);
            this.Controls.Add(this.sampleValueLabel);
            this.Controls.Add(this.dataTypeComboBox);
            this.Controls.Add(this.newDataTypeLabel);
            this.Controls.Add(this.simpleColumnSelector);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChangeDataTypeDialog";
            this.helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
