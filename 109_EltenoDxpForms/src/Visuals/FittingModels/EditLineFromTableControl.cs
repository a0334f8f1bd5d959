/*
 * Edits a ReferenceLineFittingModel through a table combo, a column combo and a read-only
 * detail-items text box, writing every choice into the model as soon as it is made. Picking a
 * table refills the column combo and stores the table in the model. Picking a column stores its
 * escaped name as the model expression. The detail-items button edits the model's detail-items
 * expression through a dialog. After each change, validity is recomputed and reported through
 * SettingsValidChanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Forms.Data.Transformations;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.FittingModels
{
    using DataColumn = global::Elteno.Dxp.Data.DataColumn;
    using DataTable = global::Elteno.Dxp.Data.DataTable;
    /// <summary>
    /// Implements a UI that allows the user to edit settings for the ReferenceLineFittingModel
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal partial class EditLineFromTableControl : UserControl, ISettingsControl, IDxpHelpProvider
    {
        public event EventHandler SettingsValidChanged;

        private readonly ReferenceLineFittingModel model;
        private readonly DataManager dataManager;
        private bool settingsValid;

        /// <summary>
        /// Chains to the private constructor first, so the designer controls exist before the table
        /// combo is filled.
        /// </summary>
        public EditLineFromTableControl(ReferenceLineFittingModel model) : this()
        {
            this.model = model;
            // Must be set before InitializeDataTableCombo, because filling the combo enumerates
            // these tables and the selection handlers validate against them.
            this.dataManager = model.Context.GetService<DataManager>();
            InitializeDataTableCombo();
        }

        private EditLineFromTableControl()
        {
            InitializeComponent();

            // Stays false until the first selection triggers UpdateValidityAndErrorProvider, so a
            // control with no tables never reports valid.
            settingsValid = false;
        }

        private void InitializeDataTableCombo()
        {
            dataTableComboBox.BeginUpdate();
            try
            {
                dataTableComboBox.Items.Clear();
                // External tables are never offered. Each time SelectedItem is set in this loop,
                // dataTableComboBox_SelectedIndexChanged runs even inside BeginUpdate.
                foreach (DataTable dataTable in dataManager.Tables.Where(t => !t.IsExternal))
                {
                    dataTableComboBox.Items.Add(dataTable);
                    if (dataTable.Equals(model.DataTableReference))
                    {
                        dataTableComboBox.SelectedItem = dataTable;
                    }
                }

                // Selecting an item raises SelectedIndexChanged, which fills the column combo and
                // writes the table back to the model. If no item matches the model's table, this
                // fallback picks one. With no non-external tables the list is empty and nothing
                // is selected.
                if (dataTableComboBox.SelectedIndex < 0)
                {
                    // The index of data table that must be selected is stored in uint. While deserializing, the DataTableManager tries to resolve the data table reference 
                    // with the index given in model. But it fails sometimes and then default value of the uint is used i.e. the index is '0'. Document might not have data tables 
                    // at index 0. So to check whether current selected data table is resolved, we need to check for the index '1'.
                    if (dataTableComboBox.Items.Count > 1)
                    {
                        dataTableComboBox.SelectedIndex = 1; // Index 0 is the event case
                    }
                    else if (dataTableComboBox.Items.Count > 0)
                    {
                        dataTableComboBox.SelectedIndex = 0;
                    }
                    
                }
            }
            finally
            {
                dataTableComboBox.EndUpdate();
            }

            // Filled after the table selection, so the text box shows the model's detail-items
            // expression as plain column names.
            string detailItemsNames = CurvesPropertyPage.GetUnescapedColumnList(model.DataTableDetailItemsExpression, dataManager);
            detailItemsExpressionTextBox.Text = detailItemsNames;
        }

        private void InitializeColumnsCombo(DataTable dataTable)
        {
            // Read before the items are cleared. The model's column is matched below by exact,
            // case-sensitive name comparison.
            string columnName = model.TableColumnFromExpression;

            columnComboBox.BeginUpdate();
            try
            {
                columnComboBox.Items.Clear();
                // Only add column of the right type (and its inherited types)
                foreach (var column in dataTable.Columns.FindAll(
                            column => column.Properties.DataType.IsNumeric || 
                            column.Properties.DataType.IsTime ||
                            Equals(column.Properties.DataType, DataType.TimeSpan)))
                {
                    columnComboBox.Items.Add(column);
                    if (column.Name.Equals(columnName))
                    {
                        columnComboBox.SelectedItem = column;
                    }
                }
                // If no column matched, the first listed column is selected, and its handler
                // overwrites model.Expression. For example, with columns A (text), B (real) and C
                // (date) and model column "D", the list is [B, C], B is selected and the
                // expression becomes the escaped "B".
                if (columnComboBox.Items.Count > 0)
                {
                    if (columnComboBox.SelectedIndex < 0)
                    {
                        columnComboBox.SelectedIndex = 0;
                    }

                    columnComboBox.Enabled = true;
                }
                else
                {
                    // With no numeric, time or TimeSpan column, the combo is disabled, and
                    // validity below comes out false.
                    columnComboBox.Enabled = false;
                }

                // dataTableComboBox_SelectedIndexChanged runs this again after storing the table.
                // Both runs validate against SelectedTable, so they agree.
                UpdateValidityAndErrorProvider();
            }
            finally
            {
                columnComboBox.EndUpdate();
            }
        }

        /// <summary>
        /// Null when nothing is selected, which happens only when the table list is empty.
        /// </summary>
        private DataTable SelectedTable
        {
            get
            {
                return (DataTable)dataTableComboBox.SelectedItem;
            }
        }

        private DataColumn SelectedColumn
        {
            get
            {
                return (DataColumn)columnComboBox.SelectedItem;
            }
        }

        private void dataTableComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            InitializeColumnsCombo(SelectedTable);
            model.DataTableReference = SelectedTable;

            UpdateValidityAndErrorProvider();
        }

        /// <summary>
        /// Sets the error icon on the detail-items text box, then reports valid only when the
        /// column list is non-empty and every detail-item reference resolves in the selected table.
        /// </summary>
        private void UpdateValidityAndErrorProvider()
        {
            IList<string> invalidReferencePropertyNames;
            bool detailItemReferencesAreValid = CurvesPropertyPage.ValidateDetailItemsExpression(
                model.DataTableDetailItemsExpression,
                SelectedTable,
                dataManager,
                out invalidReferencePropertyNames);

            if (detailItemReferencesAreValid)
            {
                errorProvider.SetError(detailItemsExpressionTextBox, string.Empty);
            }
            else
            {
                string error = CurvesPropertyPage.BuildErrorMessageForDetailItemsExpression(invalidReferencePropertyNames);
                errorProvider.SetError(detailItemsExpressionTextBox, error);
            }

            // A non-empty list means a column is selected, because InitializeColumnsCombo falls
            // back to index 0.
            bool columnIsSelected = columnComboBox.Items.Count > 0;
            SetValidity(columnIsSelected && detailItemReferencesAreValid);
        }

        private void columnComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Escaping lets column names with spaces or other special characters be stored as a
            // single identifier in the model expression.
            model.Expression = ExpressionUtilities.EscapeIdentifier(SelectedColumn.Name);
        }

        private void detailItemsExpressionButton_Click(object sender, EventArgs e)
        {
            // The dialog starts from the model's current detail-items expression.
            var initialExpressions = ColumnExpressionList.CreateWithEmptyAsNoExpressions(
                model.DataTableDetailItemsExpression, dataManager);
            using (var dialog = new SimpleSelectColumnsDialog())
            {
                dialog.Init(
                    SelectedTable,
                    initialExpressions,
                    false,
                    delegate(DataType dataType) { return string.Empty; });
                // On Cancel, the model and text box are left unchanged, but validity is still
                // recomputed below.
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // The chosen columns are serialized back into expression text before being
                    // stored in the model.
                    string newDataTableDetailItemsExpression = dialog.Expressions.PrettyPrint(
                        PrettyPrintContext.DefaultWithComments, null);

                    model.DataTableDetailItemsExpression = newDataTableDetailItemsExpression;
                    string detailItemsNames = CurvesPropertyPage.GetUnescapedColumnList(
                        newDataTableDetailItemsExpression, dataManager);
                    detailItemsExpressionTextBox.Text = detailItemsNames;
                }
            }

            UpdateValidityAndErrorProvider();
        }

        private void EditLineFromTableControl_HelpRequested(object sender,
            System.Windows.Forms.HelpEventArgs hlpevent)
        {
            // Opens the help topic whose id is this control's help keyword, within the help
            // provider's namespace.
            Help.ShowHelp(this, helpProvider.HelpNamespace, HelpNavigator.TopicId, helpProvider.GetHelpKeyword(this));
        }

        public bool SettingsValid
        {
            get { return this.settingsValid; }
        }

        /// <summary>
        /// Raises SettingsValidChanged on every call, even when the value has not changed.
        /// </summary>
        private void SetValidity(bool valid)
        {
            this.settingsValid = valid;
            if (this.SettingsValidChanged != null)
            {
                this.SettingsValidChanged(this, EventArgs.Empty);
            }
        }

        #region ISettingsControl Members

        /// <summary>
        /// Left empty because every edit has already been written into the model by the handlers
        /// above.
        /// </summary>
        public void ApplyChanges()
        {
        }

        #endregion

        /// <summary>
        /// Exposes the same keyword used by the HelpRequested handler.
        /// </summary>
        public string GetHelpKeyword()
        {
            return helpProvider.GetHelpKeyword(this);
        }
    }
}
