/*
 * Edits the settings of a ColumnNamesValueProvider. Assigning ColumnControl copies the provider's
 * include-none flag, search pattern and table into the controls, fills the table list from the
 * context's DataManager, and subscribes to changes of the ancestor PropertyControl's data property
 * so the constraints button follows whether that property is list-valued. Save writes the check
 * box, selected table and search pattern back to the provider. The two buttons open modal dialogs,
 * and constraint edits are applied inside a transaction. ColumnControl must be set before Save or
 * a button click, because both read it directly.
 */
using System;
using System.Windows.Forms;

using Elteno.Dxp.Application.HtmlTextAreaControls;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Data.Transformations.Common;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.HtmlTextAreaSupport
{
    [DoNotUseOutsideAssembly]
    partial class ColumnNamesValueProviderControl : SettingsControl
    {
        /// <summary>
        /// Provider being edited; stays null until ColumnControl is assigned.
        /// </summary>
        ColumnNamesValueProvider columnControl;

        /// <summary>
        /// Holds the subscription to the data-property trigger; it is replaced on each model load
        /// and disposed with the control.
        /// </summary>
        private ExternalEventManager externalEventManager;

        public ColumnNamesValueProviderControl()
        {
            InitializeComponent();
        }

        public ColumnNamesValueProvider ColumnControl
        {
            get { return columnControl; }
            set
            {
                columnControl = value;
                // Each assignment reloads every control from the new provider.
                UpdateFromModel();
            }
        }

        public override void Save()
        {
            base.Save();
            columnControl.IncludeNoneAlternative = includeNoneCheckBox.Checked;
            // The as cast stores null when no table item is selected.
            columnControl.ColumnDataTable = dataTableComboBox.SelectedItem as DataTable;
            columnControl.SearchPattern = columnSelector.SearchPattern;
        }

		protected override void Dispose(bool disposing)
		{
			if (disposing && externalEventManager != null)
			{
				externalEventManager.Dispose();
				externalEventManager = null;
			}
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		void UpdateFromModel()
        {
            includeNoneCheckBox.Checked = columnControl.IncludeNoneAlternative;
            columnSelector.SearchPattern = columnControl.SearchPattern;
            // This reads the selection before the list is rebuilt, so it sees the previous choice.
            // Setting SelectedItem below can raise SelectedIndexChanged, which updates the
            // selector again.
            columnSelector.DataTable = dataTableComboBox.SelectedItem as DataTable;
            dataTableComboBox.Items.Clear();
            DataManager dataManager = columnControl.Context.GetService<DataManager>();
            foreach (DataTable table in dataManager.Tables)
            {
                dataTableComboBox.Items.Add(table);
                // Makes the list show each table's Name property instead of the object's ToString
                // text.
                dataTableComboBox.DisplayMember = "Name";
            }
            // A table stored on the provider takes precedence; otherwise the data manager's
            // default table is preselected.
            if (columnControl.ColumnDataTable != null)
                dataTableComboBox.SelectedItem = columnControl.ColumnDataTable;
            else
                dataTableComboBox.SelectedItem = (dataManager.Tables.DefaultTableReference);

            // With only one table there is nothing to choose, so the whole table row is hidden.
            if (dataTableComboBox.Items.Count == 1)
            {
                dataTableComboBox.Enabled = false;
                dataTablePanel.Visible = false;
            }
            AddPropertyChangedEventHandler();
            SetConstraintsButtonStatus();
        }

        private void AddPropertyChangedEventHandler()
        {
            // Disposing the previous manager means repeated ColumnControl assignments do not leave
            // earlier handlers attached.
            if (externalEventManager != null)
            {
                externalEventManager.Dispose();
            }
            externalEventManager = new ExternalEventManager();

            Trigger trigger = Trigger.CreatePropertyTrigger(
                columnControl.Context.GetAncestor<PropertyControl>(),
                PropertyControl.PropertyNames.DataPropertyReference);

            externalEventManager.AddEventHandler(DataPropertyChanged, trigger);
        }

        private void SetConstraintsButtonStatus()
        {
            // Constraints only apply to list-valued properties. With no data property, the button
            // is hidden.
            bool isListvalued = (columnControl.DataProperty != null && columnControl.DataProperty.Metadata.IsListValued);
            constraintsButton.Visible = isListvalued;
        }

        private void DataPropertyChanged()
        {
            SetConstraintsButtonStatus();
        }

        private void DataTableComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            columnSelector.DataTable = dataTableComboBox.SelectedItem as DataTable;
        }

        private void ConstraintsButton_Click(object sender, EventArgs e)
        {
            var dialog = new SelectionConstraintsDialog();
            var constraints = new SelectionConstraints();
            // Existing constraints are edited in place. A new object is attached only inside the
            // transaction and only if none existed, so cancelling the dialog leaves the provider
            // unchanged.
            if (columnControl.SelectionConstraints != null)
            {
                constraints = columnControl.SelectionConstraints;
            }
            dialog.MinimumSelections = constraints.Minimum;
            dialog.MaximumSelections = constraints.Maximum;
            if (dialog.ShowDialog(MainForm.Current) == DialogResult.OK)
            {
                columnControl.Transactions.ExecuteTransaction(() =>
                {
                    constraints.Minimum = dialog.MinimumSelections;
                    constraints.Maximum = dialog.MaximumSelections;
                    if (columnControl.SelectionConstraints == null)
                    {
                        columnControl.SelectionConstraints = constraints;
                    }
                });
            }
        }

        private void SelectColumnsButton_Click(object sender, EventArgs e)
        {
            // The dialog starts from the current search pattern. On OK the pattern goes only to
            // the selector and reaches the provider when Save runs.
            using (var colSelection = new Elteno.Dxp.Forms.Data.DataProperties.ColumnSelectionDialog(dataTableComboBox.SelectedItem as DataTable))
            {
                colSelection.Initialize(columnSelector.SearchPattern);
                if (colSelection.ShowDialog(MainForm.Current) == DialogResult.OK)
                {
                    columnSelector.SearchPattern = colSelection.SearchPattern;
                    columnSelector.FocusSearchTextBox();
                }
            }
        }
    }
}
