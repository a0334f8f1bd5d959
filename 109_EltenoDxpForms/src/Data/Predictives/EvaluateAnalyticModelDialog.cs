using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Predictives;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Services;
using StringResources = Elteno.Dxp.Forms.Properties.Resources;

namespace Elteno.Dxp.Forms.Data.Predictives
{
    /// <summary>
    /// This is a detail dialog for analytics that use a predictive model.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class EvaluateAnalyticModelDialog  : PromptControl
    {
        /// <summary>
        /// The document instance.
        /// </summary>
        private readonly Document document;

        /// <summary>
        /// The prompt model used to update the values in this dialog, and to pull values out of when the user clicks OK.
        /// </summary>
        private readonly EvaluateAnalyticModelPromptModel promptModel;
        
        /// <summary>
        /// The name of the original response column in the original modeling data table (if available).
        /// </summary>
        private readonly string modelResponseColumnName;

        /// <summary>
        /// The list of original predictor column names in the original modeling data table (if available).
        /// </summary>
        private readonly string[] arrayPredictorColumnNames;

        /// <summary>
        /// Flag indicating if the dialog is initializing or not.
        /// </summary>
        private bool isInitializingDialog = true;

        private IContainer components;
        private DataGridView matchPredictorColumnsDataGridView;
        private ComboBox dataTableComboBox;
        private Label selectedDataTableLabel;
        private Label selectedModelLabel;
        private TextBox selectedModelTextBox;
        private Button modelCommentHelpButton;
        private Label modelResponseColumnLabel;
        private TextBox matchResponseColumnTextBox;
        private ComboBox responseColumnComboBox;
        private Label matchPredictorColumnsLabel;
        private ErrorProvider errorProvider1;
        private HelpProvider helpProvider1;
        private DataGridViewTextBoxColumn columnModelInputFields;
        private DataGridViewComboBoxColumn columnTableColumns;
        private Label matchResponseColumnLabel;

        /// <summary>
        /// Initializes a new instance of the EvaluateAnalyticModelDialog class.
        /// </summary>
        public EvaluateAnalyticModelDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the EvaluateAnalyticModelDialog class.
        /// </summary>
        /// <param name="thePromptModel">The prompt model.</param>
        public EvaluateAnalyticModelDialog(EvaluateAnalyticModelPromptModel thePromptModel) : this()
        {
            this.promptModel = thePromptModel;
            this.document = this.promptModel.Document;
            this.Title = StringResources.PredictiveEvaluateAnalyticDialog_Title;
            this.TopicId = GetDialogHelpContext();
            // A name already stored on the prompt model wins, and the model is asked only when it
            // is null. UpdateSettings stores an empty string rather than null, so after one OK an
            // empty stored response name is kept and the model is not queried again.
            this.modelResponseColumnName = thePromptModel.OriginalResponseColumnName ?? this.GetModelResponseColumnName();
            // The predictor names may end up null when the prompt model holds none and there is no
            // model. PopulateDataGridView then leaves the grid empty, and validation fails on zero
            // rows.
            this.arrayPredictorColumnNames = thePromptModel.OriginalPredictorColumnNames ?? this.GetPredictorColumnNames();
        }

        /// <summary>
        /// Runs when the user clicks the OK button.  Returns false if validation fails, which will prevent the dialog from closing, and true if the dialog should close.  All settings for the analytic should be saved at this point.
        /// </summary>
        /// <returns>False if the dialog should not close, true if the dialog should close.</returns>
        public override bool Ok()
        {
            // This relies on IsValid as the last event handler or Load left it. Ok does not
            // revalidate, so each change handler must keep IsValid current.
            if (!this.IsValid)
            {
                return false;
            }

            this.UpdateSettings(this.promptModel);
            return true;
        }

        /// <summary>
        /// Verifies the specified matched predictor column.
        /// A column may not be empty and not NONE.
        /// </summary>
        /// <param name="matchedPredictorColumnName">Name of the matched predictor column.</param>
        /// <returns>Whether the specified matched predictor column is valid or not.</returns>
        private static bool CheckMatchedPredictorColumnName(string matchedPredictorColumnName)
        {
            // The placeholder is matched by exact ordinal text against the resource string, so a
            // column that happens to carry that text counts as unselected.
            return (!string.IsNullOrEmpty(matchedPredictorColumnName) &&
                    !string.Equals(matchedPredictorColumnName, StringResources.PredictiveEvaluateAnalyticDialog_PredictorColumn_SelectColumn, StringComparison.Ordinal));
        }

        /// <summary>
        /// Gets the help context for the dialog.
        /// </summary>
        /// <returns>Help context for this dialog.</returns>
        private static string GetDialogHelpContext()
        {
            return "315007";
        }

        /// <summary>
        /// Updates the settings on the prompt model to reflect what the user selected in the UI.
        /// </summary>
        /// <param name="promptModel">The prompt model to drive.</param>
        private void UpdateSettings(EvaluateAnalyticModelPromptModel promptModel)
        {
            if (promptModel == null)
            {
                return;
            }

            promptModel.OriginalResponseColumnName = this.modelResponseColumnName;
            if (promptModel.OriginalResponseColumnName == null)
            {
                // Empty rather than null, so whatever reads the prompt model never sees a null
                // name here.
                promptModel.OriginalResponseColumnName = string.Empty;
            }

            // This may be null when neither the prompt model nor the model supplied names.
            promptModel.OriginalPredictorColumnNames = this.arrayPredictorColumnNames;

            promptModel.MatchedDataTableName = this.dataTableComboBox.SelectedItem as string;
            if (promptModel.MatchedDataTableName == null)
            {
                promptModel.MatchedDataTableName = string.Empty;
            }

            promptModel.MatchedResponseColumnName = this.responseColumnComboBox.SelectedItem as string;
            if (promptModel.MatchedResponseColumnName == null)
            {
                promptModel.MatchedResponseColumnName = string.Empty;
            }

            int rowCount = this.matchPredictorColumnsDataGridView.Rows.Count;
            string[] matchedPredictorColumnNames = new string[rowCount];
            for (int i = 0; i < rowCount; i++)
            {
                // Column 1 is the combo column. Unmatched rows hold the blank first entry, and a
                // value that is not a string becomes null.
                matchedPredictorColumnNames[i] = this.matchPredictorColumnsDataGridView.Rows[i].Cells[1].Value as string;
            }

            promptModel.MatchedPredictorColumnNames = matchedPredictorColumnNames;
        }

        /// <summary>
        /// Displays an error on one control (if there is not one already), and resize the control to accommodate the error provider icon.
        /// </summary>
        /// <param name="control">The control on which to show the error.</param>
        /// <param name="errorMessage">The error message to show when hovering over the error icon.</param>
        private void SetErrorForControl(Control control, string errorMessage)
        {
            if (string.IsNullOrEmpty(this.errorProvider1.GetError(control)))
            {
                this.errorProvider1.SetError(control, errorMessage);
                // The width is narrowed only when the control had no error yet, so repeated errors
                // do not keep shrinking it. ClearErrorForControl widens it by the same icon width.
                control.Width -= this.errorProvider1.Icon.Width;
            }
            else
            {
                // The control already shows an error, so only the message is replaced and the
                // width stays as it is.
                this.errorProvider1.SetError(control, errorMessage);
            }
        }

        /// <summary>
        /// Clears an error being displayed on a control, and resizes back to the original size.
        /// </summary>
        /// <param name="control">The control showing an error.</param>
        private void ClearErrorForControl(Control control)
        {
            if (!string.IsNullOrEmpty(this.errorProvider1.GetError(control)))
            {
                this.errorProvider1.SetError(control, string.Empty);
                // The guard on an existing error means the width is restored once per shown error
                // and never grows past its designed size.
                control.Width += this.errorProvider1.Icon.Width;
            }
        }

        /// <summary>
        /// Validates the matched data table combo box.
        /// </summary>
        /// <param name="showErrors">if set to <c>true</c> to show that there are errors.</param>
        private void ValidateMatchedDataTableComboBox(bool showErrors)
        {
            // With no selection, SelectedItem is null and the as-cast yields null, so the choice
            // is invalid.
            bool valid = string.IsNullOrEmpty(this.dataTableComboBox.SelectedItem as string) == false;

            if (valid == false)
            {
                if (showErrors)
                {
                    this.SetErrorForControl(this.dataTableComboBox, StringResources.PredictiveEvaluateAnalyticDialog_DataTable_ComboBox_ValidationError_Empty);
                }
            }
            else
            {
                this.ClearErrorForControl(this.dataTableComboBox);
            }

            // Each validator can only lower IsValid, never raise it. The caller must reset it to
            // true first, as ValidateControls and LastColumnComboSelectionChanged do.
            this.IsValid = this.IsValid && valid;
        }

        /// <summary>
        /// Validates the matched response column combo box. 
        /// </summary>
        /// <param name="showErrors">if set to <c>true</c> to show that there are errors.</param>
        private void ValidateMatchedResponseColumnComboBox(bool showErrors)
        {
            bool valid = string.IsNullOrEmpty(this.responseColumnComboBox.SelectedItem as string) == false;

            if (valid == false)
            {
                if (showErrors)
                {
                    this.SetErrorForControl(this.responseColumnComboBox, StringResources.PredictiveEvaluateAnalyticDialog_ResponseColumn_ComboBox_ValidationError_Empty);
                }
            }
            else
            {
                this.ClearErrorForControl(this.responseColumnComboBox);
            }

            this.IsValid = this.IsValid && valid;
        }

        /// <summary>
        /// Validates the matched predictor columns. 
        /// </summary>
        /// <param name="selectedPredictorColumn">The selected predictor column.</param>
        /// <param name="selectedRowIndex">The selected grid row index.</param>
        /// <param name="showErrors">if set to <c>true</c> to show errors.</param>
        private void ValidateMatchedPredictorColumns(string selectedPredictorColumn, int selectedRowIndex, bool showErrors)
        {
            // Each mapped column must be valid
            bool valid = true;
            
            // Checking for Null and "None" 
            int rowCount = this.matchPredictorColumnsDataGridView.Rows.Count;
            for (int i = 0; i < rowCount; i++)
            {
                if (i == selectedRowIndex)
                {
                    // While the editing combo is still open, the cell Value may not hold the new
                    // pick yet. The edited row is therefore checked against the text passed in
                    // from the editing control.
                    valid &= CheckMatchedPredictorColumnName(selectedPredictorColumn);
                }
                else
                {
                    string matchedPredictorColumn = this.matchPredictorColumnsDataGridView.Rows[i].Cells[1].Value as string;
                    valid &= CheckMatchedPredictorColumnName(matchedPredictorColumn);
                }
            }

            if (!valid)
            {
                if (showErrors)
                {
                    this.SetErrorForControl(this.matchPredictorColumnsDataGridView, StringResources.PredictiveEvaluateAnalyticDialog_PredictorColumnList_ValidationError_Invalid);
                }
            }
            else
            {
                this.ClearErrorForControl(this.matchPredictorColumnsDataGridView);
            }

            this.IsValid = this.IsValid && valid;
        }

        /// <summary>
        /// Validates the matched predictor columns. This method is used when validating all controls.
        /// </summary>
        /// <param name="showErrors">if set to <c>true</c> to show errors.</param>
        private void ValidateMatchedPredictorColumns(bool showErrors)
        {
            // Each mapped column must be valid
            bool valid = true;

            // Checking for Null and "None" 
            int rowCount = this.matchPredictorColumnsDataGridView.Rows.Count;
            // Zero rows is invalid. This happens when no table is selected or the model has no
            // predictor names, so OK cannot succeed without at least one mapped predictor.
            if (rowCount <= 0)
            {
                valid = false;
            }
            else
            {
                for (int i = 0; i < rowCount; i++)
                {
                    string matchedPredictorColumn = this.matchPredictorColumnsDataGridView.Rows[i].Cells[1].Value as string;
                    valid &= CheckMatchedPredictorColumnName(matchedPredictorColumn);
                }
            }
            
            if (!valid)
            {
                if (showErrors)
                {
                    this.SetErrorForControl(this.matchPredictorColumnsDataGridView, StringResources.PredictiveEvaluateAnalyticDialog_PredictorColumnList_ValidationError_Invalid);
                }
            }
            else
            {
                this.ClearErrorForControl(this.matchPredictorColumnsDataGridView);
            }

            this.IsValid = this.IsValid && valid;
        }

        /// <summary>
        /// Validates the settings in all of the controls.
        /// </summary>
        /// <param name="showErrors">if set to <c>true</c> to show errors.</param>        
        private void ValidateControls(bool showErrors = false)
        {
            // Reset first, because the three validators below only AND their result into IsValid.
            this.IsValid = true;
            this.ValidateMatchedDataTableComboBox(showErrors);
            this.ValidateMatchedResponseColumnComboBox(showErrors);
            // The order only affects which errors are shown. All three run every time, so every
            // faulty control gets flagged, not just the first.
            this.ValidateMatchedPredictorColumns(showErrors);
        }

        /// <summary>
        /// Populates the data table list with a subset (or all) of the names of the table's in the current document.
        /// </summary>
        private void PopulateDataTableList()
        {
            this.dataTableComboBox.Items.Clear();

            // The combo gets only the names this helper returns, which may be a subset of the
            // document's tables.
            IEnumerable<string> tableNames = PredictiveModelingUtilities.GetDataTableNamesForDropList(this.document);

            foreach (string name in tableNames)
            {
                this.dataTableComboBox.Items.Add(name);
            }
        }

        /// <summary>
        /// Gets the selected data table.
        /// </summary>
        /// <returns>The selected data table instance or Null if no table is selected now.</returns>
        private DataTable GetSelectedDataTable()
        {
            DataTable table = null;
            
            string tableName = this.dataTableComboBox.SelectedItem as string;
            if (!string.IsNullOrEmpty(tableName))
            {
                // The name comes from the combo list built from this document, so the lookup uses
                // the same table set.
                table = this.document.Data.Tables[tableName];
            }

            return table;
        }

        /// <summary>
        /// Gets the name of the response column from the model.
        /// </summary>
        /// <returns>The name of the response column.</returns>
        private string GetModelResponseColumnName()
        {
            string modelResponseColumnName = null;
            if (this.promptModel.Model != null)
            {
                // This gives null when there is no model, and the response text box then stays
                // empty.
                modelResponseColumnName = PredictiveModelingUtilities.GetModelResponseColumnName(this.promptModel.Model);
            }

            return modelResponseColumnName;
        }

        /// <summary>
        /// Gets the name of the predictor columns from the model.
        /// </summary>
        /// <returns>The array of predictor column names.</returns>
        private string[] GetPredictorColumnNames()
        {
            string[] predictorColumnNames = null;

            if (this.promptModel.Model != null)
            {
                predictorColumnNames = PredictiveModelingUtilities.GetModelPredictorColumnNames(this.promptModel.Model);
            }

            return predictorColumnNames;
        }

        /// <summary>
        /// Populates the response column list.
        /// </summary>
        /// <param name="table">The table.</param>
        private void PopulateResponseColumnList(DataTable table)
        {
            bool isClassification = false;
            if (this.promptModel != null && this.promptModel.Model != null)
            {
                // A modeling method stored under another type would make this cast throw.
                ModelingMethod modelingMethod = (ModelingMethod)PredictiveModelingUtilities.GetInputValueByName(this.promptModel.Model, PredictiveModelingInputParameterNames.ModelingMethod);
                // Only Logistic and ClassificationTree count as classification, and that flag shapes
                // which columns the response list offers.
                isClassification = modelingMethod == ModelingMethod.LogisticRegression || modelingMethod == ModelingMethod.ClassificationTree;
            }

            PredictivesUISupport.PopulateColumnDropList(this.responseColumnComboBox, table, isClassification, true, true, false);
            
            // Select matched response column equal to the stored name (if it is available)
            bool haveSelected = false;
            // This text box is filled in Load only after the first table selection. During that
            // first call it is still empty, which is why Load picks the response column again
            // afterwards.
            string matchedResponseColumnName = this.matchResponseColumnTextBox.Text.Trim();
            if (!string.IsNullOrEmpty(matchedResponseColumnName))
            {
                int index = this.responseColumnComboBox.FindStringExact(matchedResponseColumnName);
                // FindStringExact returns -1 when no item matches, and the placeholder is then
                // shown instead.
                if (index >= 0)
                {
                    haveSelected = true;
                    this.responseColumnComboBox.SelectedIndex = index;
                }
            }

            if (!haveSelected)
            {
                this.responseColumnComboBox.Text = StringResources.PredictiveEvaluateAnalyticDialog_ResponseColumn_SelectColumn;
            }

            // The grid is rebuilt on every table change, so earlier predictor picks are discarded
            // and re-matched by name.
            this.PopulateDataGridView();            
        }

        /// <summary>
        /// Populates the data grid view.
        /// </summary>
        private void PopulateDataGridView()
        {
            // clear all grid cells
            this.matchPredictorColumnsDataGridView.Rows.Clear();

            // select a table
            DataTable table = this.GetSelectedDataTable();
            // With no table, the grid stays cleared and validation reports zero rows.
            if (table == null)
            {
                return;
            }

            // Sanity
            string[] modelPredictorColumnNames = this.arrayPredictorColumnNames;            
            if (modelPredictorColumnNames == null)
            {
                return;
            }

            int matchedColumnsCount = modelPredictorColumnNames.Length;
            // An empty predictor array leaves the grid empty, the same as a null array.
            if (matchedColumnsCount <= 0)
            {
                return;
            }

            // add rows to the grid
            this.matchPredictorColumnsDataGridView.Rows.Add(matchedColumnsCount);

            // Fill in the input variable names.
            for (int i = 0; i < matchedColumnsCount; i++)
            {
                this.matchPredictorColumnsDataGridView.Rows[i].Cells[0].Value = modelPredictorColumnNames[i];
            }

            // Set up combo box data source
            DataGridViewComboBoxColumn aColumn = (DataGridViewComboBoxColumn)this.matchPredictorColumnsDataGridView.Columns[1];
            // This list is built differently from the response list (its first flag is false), so
            // the predictor choices may differ from the response choices.
            string[] tableNames = PredictivesUISupport.GetColumnDropListNames(table, false, true, true, false);
            string[] ddlItems = new string[tableNames.Length + 1];
            int matchedColumnsIndex = 1;
            // A blank first entry gives unmatched rows a value that exists in the DataSource, and
            // CheckMatchedPredictorColumnName rejects it. For example, table columns {A, B} give
            // the list {"", A, B}.
            ddlItems[0] = string.Empty;
            foreach (string name in tableNames)
            {
                ddlItems[matchedColumnsIndex] = name;
                matchedColumnsIndex++;
            }

            // Every row shares one DataSource, so each row offers the same column list.
            aColumn.DataSource = ddlItems;
            
            // Select matched table column equal to the model input field name (if it is available)
            for (int i = 0; i < matchedColumnsCount; i++)
            {
                // The blank entry is the default when no table column has the model's name.
                string matchedValue = ddlItems[0];
                string modelInputField = modelPredictorColumnNames[i];
                foreach (string name in ddlItems)
                {
                    // Ordinal comparison is case sensitive, so "Age" does not auto-match "age",
                    // and the row is left blank.
                    if (string.Equals(name, modelInputField, StringComparison.Ordinal))
                    {
                        matchedValue = name;
                        break;
                    }
                }

                this.matchPredictorColumnsDataGridView.Rows[i].Cells[1].Value = matchedValue;                
            }
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the dataTableComboBox control. Shows the columns of the selected table in the grid. This version does not switch the modeling method.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void DataTableComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            DataTable table = this.GetSelectedDataTable();
            if (table != null)
            {
                this.PopulateResponseColumnList(table);
            }

            // During Load, validation runs with errors hidden, so the user does not see flags
            // before touching anything.
            this.ValidateControls(!this.isInitializingDialog);
        }

        /// <summary>
        /// Handles the CellValueChanged event of the matchPredictorColumnsDataGridView control. Detects the end of edit and unsubscribe the event handler.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DataGridViewCellEventArgs"/> instance containing the event data.</param>
        private void MatchedPredictorColumnsDataGridViewCellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Unsubscribe the event handler.
            DataGridView editedDataGridView = (DataGridView)sender;
            if (editedDataGridView != null)
            {
                var comboBox = editedDataGridView.EditingControl as ComboBox;
                if (comboBox != null)
                {
                    // This detaches the handler added in EditingControlShowing once the value
                    // commits. Without it, the reused editing control would collect one extra
                    // subscription per edit and validate repeatedly.
                    comboBox.SelectedIndexChanged -= this.LastColumnComboSelectionChanged;
                }
            }
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the lastColumnCombo control. Validates the settings.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void LastColumnComboSelectionChanged(object sender, EventArgs e)
        {
            // LastColumnCombo is a ComboBoxEditingControl
            DataGridViewComboBoxEditingControl column = (DataGridViewComboBoxEditingControl)sender;

            if (column != null)
            {
                // Validate the latest data selection
                this.IsValid = true;
                this.ValidateMatchedDataTableComboBox(true);
                this.ValidateMatchedResponseColumnComboBox(true);
                // This uses the combo's pending text rather than the cell value, which may not be
                // committed yet.
                string selectedPredictorColumn = column.EditingControlFormattedValue.ToString(); 
                this.ValidateMatchedPredictorColumns(selectedPredictorColumn, this.matchPredictorColumnsDataGridView.CurrentCell.RowIndex, true);
            }
        }

        /// <summary>
        /// Handles the EditingControlShowing event of the matchPredictorColumnsDataGridView control. Add the event handler for value changing events of the combox box used in the grid.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DataGridViewEditingControlShowingEventArgs"/> instance containing the event data.</param>
        private void MatchPredictorColumnsDataGridViewEditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            // Only column 1 is a combo column. Column 0 is read-only and holds the model input
            // names.
            if (this.matchPredictorColumnsDataGridView.CurrentCell.ColumnIndex == 1 && e.Control is ComboBox)
            {
                (e.Control as ComboBox).SelectedIndexChanged += new EventHandler(this.LastColumnComboSelectionChanged);
            }            
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the responseColumnComboBox control. Validates the settings.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ResponseColumnComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            this.ValidateControls(!this.isInitializingDialog);
        }

        /// <summary>
        /// Handles the Load event of the EvaluateAnalyticModelDialog control. Load predictive model data to the dialog, validate controls and complete the dialog initialization (no validation, no linking)
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void EvaluateAnalyticModelDialog_Load(object sender, EventArgs e)
        {
            // Populate the name of model from main model window.
            if (this.promptModel.Model != null)
            {
                this.selectedModelTextBox.Text = this.promptModel.Model.Name;
            }

            // Populate the selected data table combo list with the list of data tables
            this.PopulateDataTableList();

            // Select the matching data table, or else the active data table, or else the first available data table.
            // 1) Prior matched data table, 
            // 2) Active data table of active page, 
            // 3) First available data table name
            if (!string.IsNullOrEmpty(this.promptModel.MatchedDataTableName))
            {
                int index = this.dataTableComboBox.FindStringExact(this.promptModel.MatchedDataTableName);
                if (index >= 0)
                {
                    // A stored table that no longer exists leaves nothing selected. There is no
                    // fallback to the active or first table in that branch, so the table check
                    // fails.
                    this.dataTableComboBox.SelectedIndex = index;
                }
            }
            else
            {
                if (this.document.ActiveDataTableReference != null)
                {
                    int index = this.dataTableComboBox.FindStringExact(this.document.ActiveDataTableReference.Name);
                    if (index >= 0)
                    {
                        this.dataTableComboBox.SelectedIndex = index;
                    }
                }

                // If the active table is absent from the list, the first table is used. With no
                // tables, nothing is selected.
                if (this.dataTableComboBox.SelectedIndex < 0 && this.dataTableComboBox.Items.Count > 0)
                {
                    this.dataTableComboBox.SelectedIndex = 0;
                }
            }
      
            // Populate original response column from the model
            if (!string.IsNullOrEmpty(this.modelResponseColumnName))
            {
                // This runs after the table selection above has already filled the response list,
                // so the response column is chosen again below.
                this.matchResponseColumnTextBox.Text = this.modelResponseColumnName;
            }

            // Select matched response column equal to the stored name (if it is available)            
            // or else select the matched response column equal to the original response column name from the model.
            bool haveSelected = false;
            // A stored matched response name is preferred over the model's original name.
            if (!string.IsNullOrEmpty(this.promptModel.MatchedResponseColumnName))
            {
                int index = this.responseColumnComboBox.FindStringExact(this.promptModel.MatchedResponseColumnName);
                if (index >= 0)
                {
                    haveSelected = true;
                    this.responseColumnComboBox.SelectedIndex = index;
                }
            }

            if (!haveSelected && !string.IsNullOrEmpty(this.modelResponseColumnName))
            {
                int index = this.responseColumnComboBox.FindStringExact(this.modelResponseColumnName);
                if (index >= 0)
                {
                    this.responseColumnComboBox.SelectedIndex = index;
                }
            }

            // Populate the data grid view with the known original predictor columns
            this.PopulateDataGridView();
            
            // The flag is cleared before validating, so later change handlers show errors. The
            // call below still hides them because showErrors defaults to false.
            this.isInitializingDialog = false;

            // Validate setting already set in the dialog
            this.ValidateControls();
        }

        /// <summary>
        /// Handles the Click event of the modelCommentHelpButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ModelCommentHelpButton_Click(object sender, EventArgs e)
        {
            if (this.promptModel.Model == null)
            {
                return;
            }
            
            // This may be null when the model has no comment, and the form is then shown with a
            // null message.
            string modelingComment = PredictiveModelingUtilities.GetInputValueByName(this.promptModel.Model, PredictiveModelingInputParameterNames.ModelingComment) as string;

            new ModelCommentForm
            {
                Message = modelingComment
            }.DisplayModal();
        }
        /// <summary>
        /// Clean-up any resources being used.
        /// </summary>
        /// <param name="disposing">
        /// True to indicate the managed resources should be disposed; otherwise, false.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The error provider is owned by components, so it is disposed here together with it.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// This method is required for Windows Forms designer support.
        ///     Do not change the method contents inside the source code editor. The Forms designer might
        ///     not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(EvaluateAnalyticModelDialog));
            this.matchPredictorColumnsDataGridView = new DataGridView();
            this.columnModelInputFields = new DataGridViewTextBoxColumn();
            this.columnTableColumns = new DataGridViewComboBoxColumn();
            this.dataTableComboBox = new ComboBox();
            this.selectedDataTableLabel = new Label();
            this.selectedModelLabel = new Label();
            this.selectedModelTextBox = new TextBox();
            this.modelCommentHelpButton = new Button();
            this.modelResponseColumnLabel = new Label();
            this.matchResponseColumnTextBox = new TextBox();
            this.responseColumnComboBox = new ComboBox();
            this.matchPredictorColumnsLabel = new Label();
            this.errorProvider1 = new ErrorProvider(this.components);
            this.helpProvider1 = new HelpProvider();
            this.matchResponseColumnLabel = new Label();
            ((ISupportInitialize)(this.matchPredictorColumnsDataGridView)).BeginInit();
            ((ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // matchPredictorColumnsDataGridView
            // 
            this.matchPredictorColumnsDataGridView.AllowUserToAddRows = false;
            this.matchPredictorColumnsDataGridView.AllowUserToDeleteRows = false;
            this.matchPredictorColumnsDataGridView.AllowUserToResizeColumns = false;
            this.matchPredictorColumnsDataGridView.AllowUserToResizeRows = false;
            this.matchPredictorColumnsDataGridView.BackgroundColor = SystemColors.Window;
            this.matchPredictorColumnsDataGridView.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = SystemColors.Control;
            dataGridViewCellStyle1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = DataGridViewTriState.False;
            this.matchPredictorColumnsDataGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.matchPredictorColumnsDataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.matchPredictorColumnsDataGridView.Columns.AddRange(new DataGridViewColumn[] {
            this.columnModelInputFields,
            this.columnTableColumns});
            this.matchPredictorColumnsDataGridView.EditMode = DataGridViewEditMode.EditOnEnter;
            resources.ApplyResources(this.matchPredictorColumnsDataGridView, "matchPredictorColumnsDataGridView");
            this.matchPredictorColumnsDataGridView.MultiSelect = false;
            this.matchPredictorColumnsDataGridView.Name = "matchPredictorColumnsDataGridView";
            this.matchPredictorColumnsDataGridView.RowHeadersVisible = false;
            this.matchPredictorColumnsDataGridView.RowTemplate.Resizable = DataGridViewTriState.False;
            this.matchPredictorColumnsDataGridView.ShowCellErrors = false;
            this.matchPredictorColumnsDataGridView.ShowRowErrors = false;
            this.matchPredictorColumnsDataGridView.StandardTab = true;
            this.matchPredictorColumnsDataGridView.CellValueChanged += new DataGridViewCellEventHandler(this.MatchedPredictorColumnsDataGridViewCellValueChanged);
            this.matchPredictorColumnsDataGridView.EditingControlShowing += new DataGridViewEditingControlShowingEventHandler(this.MatchPredictorColumnsDataGridViewEditingControlShowing);
            // 
            // columnModelInputFields
            // 
            this.columnModelInputFields.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.columnModelInputFields.DividerWidth = 2;
            this.columnModelInputFields.FillWeight = 50F;
            resources.ApplyResources(this.columnModelInputFields, "columnModelInputFields");
            this.columnModelInputFields.Name = "columnModelInputFields";
            this.columnModelInputFields.ReadOnly = true;
            this.columnModelInputFields.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // columnTableColumns
            // 
            this.columnTableColumns.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.columnTableColumns.DisplayStyle = DataGridViewComboBoxDisplayStyle.ComboBox;
            this.columnTableColumns.DividerWidth = 2;
            this.columnTableColumns.FillWeight = 50F;
            resources.ApplyResources(this.columnTableColumns, "columnTableColumns");
            this.columnTableColumns.Name = "columnTableColumns";
            // 
            // dataTableComboBox
            // 
            this.dataTableComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.dataTableComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.dataTableComboBox, "dataTableComboBox");
            this.dataTableComboBox.Name = "dataTableComboBox";
            this.dataTableComboBox.SelectedIndexChanged += new EventHandler(this.DataTableComboBox_SelectedIndexChanged);
            // 
            // selectedDataTableLabel
            // 
            resources.ApplyResources(this.selectedDataTableLabel, "selectedDataTableLabel");
            this.selectedDataTableLabel.Name = "selectedDataTableLabel";
            // 
            // selectedModelLabel
            // 
            resources.ApplyResources(this.selectedModelLabel, "selectedModelLabel");
            this.selectedModelLabel.Name = "selectedModelLabel";
            // 
            // selectedModelTextBox
            // 
            resources.ApplyResources(this.selectedModelTextBox, "selectedModelTextBox");
            this.selectedModelTextBox.Name = "selectedModelTextBox";
            this.selectedModelTextBox.ReadOnly = true;
            // 
            // modelCommentHelpButton
            // 
            this.modelCommentHelpButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.predictives_dialog_help_button;
            resources.ApplyResources(this.modelCommentHelpButton, "modelCommentHelpButton");
            this.modelCommentHelpButton.Name = "modelCommentHelpButton";
            this.modelCommentHelpButton.UseVisualStyleBackColor = true;
            this.modelCommentHelpButton.Click += new EventHandler(this.ModelCommentHelpButton_Click);
            // 
            // modelResponseColumnLabel
            // 
            resources.ApplyResources(this.modelResponseColumnLabel, "modelResponseColumnLabel");
            this.modelResponseColumnLabel.Name = "modelResponseColumnLabel";
            // 
            // matchResponseColumnTextBox
            // 
            resources.ApplyResources(this.matchResponseColumnTextBox, "matchResponseColumnTextBox");
            this.matchResponseColumnTextBox.Name = "matchResponseColumnTextBox";
            this.matchResponseColumnTextBox.ReadOnly = true;
            // 
            // responseColumnComboBox
            // 
            this.responseColumnComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.responseColumnComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.responseColumnComboBox, "responseColumnComboBox");
            this.responseColumnComboBox.Name = "responseColumnComboBox";
            this.responseColumnComboBox.SelectedIndexChanged += new EventHandler(this.ResponseColumnComboBoxSelectedIndexChanged);
            // 
            // matchPredictorColumnsLabel
            // 
            resources.ApplyResources(this.matchPredictorColumnsLabel, "matchPredictorColumnsLabel");
            this.matchPredictorColumnsLabel.Name = "matchPredictorColumnsLabel";
            // 
            // errorProvider1
            // 
            this.errorProvider1.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            this.errorProvider1.ContainerControl = this;
            // 
            // helpProvider1
            // 
            resources.ApplyResources(this.helpProvider1, "helpProvider1");
            // 
            // matchResponseColumnLabel
            // 
            resources.ApplyResources(this.matchResponseColumnLabel, "matchResponseColumnLabel");
            this.matchResponseColumnLabel.Name = "matchResponseColumnLabel";
            this.helpProvider1.SetShowHelp(this.matchResponseColumnLabel, ((bool)(resources.GetObject("matchResponseColumnLabel.ShowHelp"))));
            // 
            // EvaluateAnalyticModelDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.matchPredictorColumnsLabel);
            this.Controls.Add(this.responseColumnComboBox);
            this.Controls.Add(this.modelCommentHelpButton);
            this.Controls.Add(this.matchResponseColumnTextBox);
            this.Controls.Add(this.selectedModelTextBox);
            this.Controls.Add(this.matchResponseColumnLabel);
            this.Controls.Add(this.modelResponseColumnLabel);
            this.Controls.Add(this.selectedModelLabel);
            this.Controls.Add(this.dataTableComboBox);
            this.Controls.Add(this.selectedDataTableLabel);
            this.Controls.Add(this.matchPredictorColumnsDataGridView);
            this.MinimumSize = new Size(560, 485);
            this.Name = "EvaluateAnalyticModelDialog";
            this.Load += new EventHandler(this.EvaluateAnalyticModelDialog_Load);
            ((ISupportInitialize)(this.matchPredictorColumnsDataGridView)).EndInit();
            ((ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
