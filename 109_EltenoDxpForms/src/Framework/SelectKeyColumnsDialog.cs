using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Application.Visuals.SelectColumns;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;
using HelpNavigator = System.Windows.Forms.HelpNavigator;
using Help = System.Windows.Forms.Help;

namespace Elteno.Dxp.Forms.Framework
{
    internal partial class SelectKeyColumnsDialog : Form
    {
        /// <summary>
        /// Holds the complement of a column subset: the columns the select control should hide when
        /// this filter is chosen, plus the name shown in the combo box.
        /// </summary>
        private class ColumnFilter
        {
            private readonly string name;
            private readonly List<DataTableItem> excludedItems;

            public ColumnFilter(DataTable dataTable, HashSet<DataColumn> includedColumns, string name)
            {
                this.name = name;

                this.excludedItems = new List<DataTableItem>();

                // Columns not in includedColumns become excluded items, so an empty set hides
                // every column of the table.
                foreach (var col in dataTable.Columns.Where(c => !includedColumns.Contains(c)))
                {
                    this.excludedItems.Add(new DataColumnDataTableItem(dataTable, col, new QualifiedName(col.Name, dataTable.Name), null));
                }
            }

            public string Name
            {
                get { return this.name; }
            }

            public IList<DataTableItem> ExcludedColumns
            {
                get { return this.excludedItems; }
            }

            public override string ToString()
            {
                return this.name;
            }
        }

        private DataTable dataTable;
        private IList<DataColumn> selectedColumns;
        private bool hasUnitializedRecommededColumns;
        private int previousLimitationIndex;
        private bool openedFromReplaceValueContext;

        /// <summary>
        /// Creates a new instance of dialog for selecting key columns.
        /// Intended to be used at design-time only.
        /// </summary>
        public SelectKeyColumnsDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Creates a new instance of dialog for selecting key columns.
        /// </summary>
        /// <param name="dataTable">The data table for which to show a list of columns.</param>
        /// <param name="preselectedColumns">The columns that should be preselected.</param>
        public SelectKeyColumnsDialog(DataTable dataTable, IList<DataColumn> preselectedColumns)
            : this()
        {
            this.Configure(dataTable, preselectedColumns);
        }

        /// <summary>
        /// Creates a new instance of dialog for selecting key columns. This constructor needs to be used when the menu item leading to this window is opened from context
        /// of replace value in Columns and rows tab.
        /// </summary>
        /// <param name="dataTable">The data table for which to show a list of columns.</param>
        /// <param name="preselectedColumns">The columns that should be preselected.</param>
        /// <param name="openedFromReplaceValueContext">True if this window was opened from the replace value context.</param>
        public SelectKeyColumnsDialog(DataTable dataTable, IList<DataColumn> preselectedColumns, bool openedFromReplaceValueContext)
            : this()
        {
            this.openedFromReplaceValueContext = openedFromReplaceValueContext;
            Configure(dataTable, preselectedColumns);
            // Set after Configure. If this changes Checked, the CheckedChanged handler runs
            // Configure again with the conversion-excluding column lists and keeps the current
            // selection. The box is disabled so that this context keeps the exclusion.
            excludeColumnsWithColumnConversionsCheckbox.Checked = openedFromReplaceValueContext;
            excludeColumnsWithColumnConversionsCheckbox.Enabled = !openedFromReplaceValueContext;
        }
        /// <summary>
        /// The data table that is to be configured.
        /// </summary>
        public DataTable DataTable
        {
            get
            {
                return this.dataTable;
            }
        }

        /// <summary>
        /// The selected columns.
        /// </summary>
        public IList<DataColumn> SelectedColumns
        {
            get
            {
                return this.selectedColumns;
            }
        }

        /// <summary>
        /// Keeps candidates that have no invalid rows and whose values are all unique. This scans
        /// every value of each candidate, which is why large tables defer it.
        /// </summary>
        private static HashSet<DataColumn> FindRecommendedColumns(ICollection<DataColumn> candidateColumns)
        {
            var finalColumns = new HashSet<DataColumn>();
            ProgressService.CurrentProgress.ExecuteSubtask(Resources.PrimaryKeysFindingRecommendedColumnsProgressDescription, candidateColumns.Count, Resources.ExaminingColumn, delegate
            {
                foreach (var column in candidateColumns)
                {
                    if (column.InternalRowValues.HasNoInvalidRows && column.InternalRowValues.AllValuesAreUnique())
                    {
                        finalColumns.Add(column);
                    }

                    // One step per examined column, matching the candidateColumns.Count total
                    // given to the subtask.
                    ProgressService.CurrentProgress.TryReportProgress();
                }
            });

            return finalColumns;
        }

        /// <summary>
        /// Configure this modal dialog to select key columns for a given data table.
        /// </summary>
        /// <param name="dataTable">The data table for which to show a list of columns.</param>
        /// <param name="selectedColumns">The selected columns or empty list if no primary key is selected.</param>
        /// <param name="selectedFilterName">The name of the filter to be selected, or null for choosing a filter automatically.</param>
        public void Configure(DataTable dataTable, IList<DataColumn> selectedColumns, string selectedFilterName = null)
        {
            Robustness.ValidateArgumentNotNull("dataTable", dataTable);

            this.dataTable = dataTable;
            // Columns outside the allowed set are dropped from the preselection, and duplicates
            // collapse through the hash sets.
            HashSet<DataColumn> possibleColumns = new HashSet<DataColumn>(PrimaryKeyColumns.FindAllPossibleColumns(dataTable, excludeColumnsWithColumnConversionsCheckbox.Checked));
            var selectedAndAllowed = possibleColumns.Intersect(new HashSet<DataColumn>(selectedColumns)).ToList();
            this.selectedColumns = selectedAndAllowed;

            // Configure runs again when the checkbox changes, so the filters are rebuilt from
            // scratch. Clearing leaves no selected item, which the selection handler ignores.
            this.columnLimitationCombobox.Items.Clear();

            this.ConfigureSelectColumnsControl(dataTable, selectedAndAllowed);

            HashSet<DataColumn> appropriateColumns = new HashSet<DataColumn>(PrimaryKeyColumns.FindAppropriateDataTypeColumns(dataTable, excludeColumnsWithColumnConversionsCheckbox.Checked));


            // Weighs the column count by the row count. For example, 10 columns with 10,000,000
            // rows gives 10 * (0.001 + 0.5) = 5.01, which is above 2, so the scan is deferred. 10
            // columns with 1,000,000 rows gives 0.51, so it is scanned now. With no rows it takes
            // more than 2,000 columns.
            bool tableHasManyRows = appropriateColumns.Count * (0.001 + 0.5 * this.dataTable.RowCount / 10000000.0) > 2;

            bool hasUniqueColumns = false;
            if (tableHasManyRows)
            {
                /* Normally we'd like to present recommended columns, but for tables with many columns we use lazy approach,
                   unlike elsewhere in application, so at this stage we don't have any recommended columns. Instead, we'll
                   calculate them when the user opens the combo box */
                columnLimitationCombobox.Items.Add(new ColumnFilter(dataTable, new HashSet<DataColumn>(), Resources.LinkedDataFilterColumnsWithUniqueValues));
                // The placeholder built from an empty set hides all columns until the selection
                // handler replaces it at index 0.
                hasUniqueColumns = true;
            }
            else
            {
                var recommendedColumns = FindRecommendedColumns(appropriateColumns);
                if (recommendedColumns.Count > 0)
                {
                    hasUniqueColumns = true;
                    columnLimitationCombobox.Items.Add(new ColumnFilter(dataTable, recommendedColumns, Resources.LinkedDataFilterColumnsWithUniqueValues));
                }
            }

            // The item order is fixed: the optional unique filter, then appropriate types, then
            // all columns. The index choices below rely on this order.
            columnLimitationCombobox.Items.Add(new ColumnFilter(dataTable, appropriateColumns, Resources.LinkedDataFilterAppropriateDataTypes));
            columnLimitationCombobox.Items.Add(new ColumnFilter(dataTable, possibleColumns, Resources.LinkedDataFilterAllColumns));

            int indexOfNameSearchedFilter = -1;
            if (selectedFilterName != null)
            {
                for (int i = 0; i < columnLimitationCombobox.Items.Count; i++)
                {
                    if (string.Equals(((ColumnFilter)columnLimitationCombobox.Items[i]).Name, selectedFilterName))
                    {
                        indexOfNameSearchedFilter = i;
                        break;
                    }
                }
            }

            if (indexOfNameSearchedFilter > 0)
            {
                columnLimitationCombobox.SelectedIndex = indexOfNameSearchedFilter;
            }
            else if (hasUniqueColumns && !tableHasManyRows)
            {
                columnLimitationCombobox.SelectedIndex = 0;  //when table has few columns, lazy approach is not used and recommended set is always there, so select first element (unique)
            }
            else if (appropriateColumns.Count > 0)
            {
                // When the scan is deferred, hasUniqueColumns is true and index 1 selects
                // appropriate types, so opening the dialog does not start the scan.
                columnLimitationCombobox.SelectedIndex = hasUniqueColumns ? 1 : 0;    //if any recommended, take them (if they are even there) in other case just all appropriate
            }
            else
            {
                columnLimitationCombobox.SelectedIndex = !hasUniqueColumns ? 1 : 2;  //if any recommended, take them (if they are even there), if not -> all possible
            }

            this.hasUnitializedRecommededColumns = tableHasManyRows;
            this.ValidateSelection();
        }

        private void ConfigureSelectColumnsControl(DataTable dataTable, IList<DataColumn> preselectedColumns)
        {
            this.selectColumnsControl.Init(dataTable, GetAxisExpressionsFromColumns(preselectedColumns));
        }

        private static PlotExpressionParsed GetAxisExpressionsFromColumns(IList<DataColumn> columns)
        {
            PlotExpressionParsed expressions = PlotExpressionParsed.EmptyContinuous;
            foreach (DataColumn column in columns)
            {
                expressions = expressions.Add(PlotExpressionParsed.ColumnContinuous(column.QualifiedName));
            }

            return expressions;
        }

        private IList<DataColumn> GetColumnsFromAxisExpressions(PlotExpressionParsed expressions)
        {
            List<DataColumn> columns = new List<DataColumn>();
            foreach (QualifiedName columnName in expressions.ColumnNamesQualified)
            {
                DataColumn column;
                // Only the unqualified name is matched against this table; names that are not
                // found are skipped.
                if (this.dataTable.Columns.TryGetValue(columnName.Name, out column))
                {
                    columns.Add(column);
                }
            }

            return columns;
        }

        private void ValidateSelection()
        {
            IList<DataColumn> columns = GetColumnsFromAxisExpressions(this.selectColumnsControl.Expressions);
            // In the replace-value context at least one column is required. Otherwise an existing
            // primary key also enables OK with nothing selected.
            okButton.Enabled = openedFromReplaceValueContext ? columns.Count > 0 : this.DataTable.PrimaryKey.Count > 0 || columns.Count > 0;
        }

        /// <summary>
        /// Overridden by derived classes to perform additional processing during the form loading.
        /// </summary>
        /// <param name="e">Event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            // Ensure that no child control has duplicate or missing access keys.
            AccessKeyHelper.HandleDuplicateAndMissingAccessKeysExceptSpecified(this);

            // Call base class implementation, which will also raise the Load event.
            base.OnLoad(e);
        }

        private void helpButton_Click(object sender, EventArgs e)
        {
            // Open the context-sensitive help for this particular dialog.
            Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // Get the selected columns.
            IList<DataColumn> columns = GetColumnsFromAxisExpressions(this.selectColumnsControl.Expressions);

            // An empty selection on a table that already has a primary key is accepted without
            // validation, and SelectedColumns then becomes empty.
            bool isValidPrimaryKey = this.DataTable.PrimaryKey.Count > 0 && columns.Count == 0;
            if (!isValidPrimaryKey)
            {
                ProgressService progressService = this.dataTable.Context.GetService<ProgressService>();

                // Cancelling the progress throws CanceledException. The OK button's DialogResult
                // would otherwise close the dialog, so it is reset to None.
                try
                {
                    progressService.ExecuteWithProgress(this.Text, Resources.ValidatingPrimaryKeyProgressDescription, delegate
                    {
                        isValidPrimaryKey = PrimaryKeyColumns.IsValidPrimaryKey(this.dataTable, columns);
                    });
                }
                catch (CanceledException)
                {
                    // Cancel the DialogResult OK.
                    this.DialogResult = DialogResult.None;
                    return;
                }
            }

            if (!isValidPrimaryKey)
            {
                MessageBoxUtilities.ShowLocalizedError(this, Resources.InvalidPrimaryKey);

                // Cancel the DialogResult OK.
                this.DialogResult = DialogResult.None;
                return;
            }

            // Store the selected columns.
            this.selectedColumns = GetColumnsFromAxisExpressions(this.selectColumnsControl.Expressions);

            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void columnLimitationCombobox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox combo = sender as ComboBox;
            if (combo == null || combo.SelectedItem == null)
            {
                return;
            }

            ColumnFilter filter = combo.SelectedItem as ColumnFilter;

            if (filter == null)
            {
                return;
            }

            // Recommended columns are computed only on the first selection of index 0 after a
            // deferred Configure.
            if (this.hasUnitializedRecommededColumns && combo.SelectedIndex == 0)
            {
                ProgressService progressService = this.dataTable.Context.GetService<ProgressService>();
                HashSet<DataColumn> recommendedColumns = null;
                try
                {
                    progressService.ExecuteWithProgress(this.Text, Resources.PrimaryKeysFindingRecommendedColumnsProgressDescription, delegate
                    {
                        List<DataColumn> appropriateColumns = new List<DataColumn>(PrimaryKeyColumns.FindAppropriateDataTypeColumns(this.dataTable, excludeColumnsWithColumnConversionsCheckbox.Checked));
                        recommendedColumns = FindRecommendedColumns(appropriateColumns);
                    });
                }
                catch (CanceledException)
                {
                    // The handler is detached while the previous index is restored, so the restore
                    // does not re-enter and start the scan again.
                    this.columnLimitationCombobox.SelectedIndexChanged -= this.columnLimitationCombobox_SelectedIndexChanged;
                    this.columnLimitationCombobox.SelectedIndex = this.previousLimitationIndex;
                    this.columnLimitationCombobox.SelectedIndexChanged += this.columnLimitationCombobox_SelectedIndexChanged;
                    return;
                }

                filter = new ColumnFilter(this.dataTable, recommendedColumns, Resources.LinkedDataFilterColumnsWithUniqueValues);
                // Cleared before the item is replaced, so later selections of index 0 reuse the
                // stored filter.
                this.hasUnitializedRecommededColumns = false;
                combo.Items[0] = filter;

            }

            this.selectColumnsControl.SetPersistentFilter(filter.ExcludedColumns);
            // Recorded only after a filter has been applied, so a cancelled scan returns to the
            // last applied one.
            this.previousLimitationIndex = combo.SelectedIndex;
        }

        private void selectColumnsControl_ExpressionsChanged(object sender, EventArgs e)
        {
            this.ValidateSelection();
        }

        private void excludeColumnsWithColumnConversionsCheckboxCheckedChanged(object sender, EventArgs e)
        {
            var selectedColumns = GetColumnsFromAxisExpressions(selectColumnsControl.Expressions);
            // Re-running Configure with the current selection and filter name keeps both where
            // still allowed. Selected columns that the new setting rules out are dropped.
            var filterName = ((ColumnFilter)columnLimitationCombobox.SelectedItem).Name;
            Configure(dataTable, selectedColumns, filterName);
        }
    }
}
