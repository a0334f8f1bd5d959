/*
 * Lets the user pick up to three sort columns for a table plot, each ascending or descending, and
 * writes each choice straight into the plot's SortInfos collection. A refresh runs on construction
 * and whenever the sort items, sort modes or data table reference change. It rebuilds the sortable
 * column names, refills the three comboboxes so a later box never offers a column chosen in an
 * earlier one, selects each box and radio pair from SortInfos, and enables only the levels that
 * can be used. The combobox and radio handlers work the other way: they trim SortInfos at the
 * changed level and then append or update the entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
    [System.ComponentModel.DesignTimeVisible(false)]
    [DoNotUseOutsideAssemblyAttribute]
    internal class TableSortOrderPropertyPage : PropertyPage
    {
        /// <summary>
        /// Names offered in every combobox, rebuilt on each refresh by UpdateAvailableColumns;
        /// empty when there is no data table or the table aggregates implicitly.
        /// </summary>
        private List<string> columns;
        /// <summary>
        /// True while UpdateSelectionContents refills the comboboxes, so that index changes caused
        /// by clearing and re-adding items are not written back into SortInfos.
        /// </summary>
        private bool isUpdatingComboboxes;
        private TablePlotBase tablePlot;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ComboBox SortByColumn3;
        private System.Windows.Forms.ComboBox SortByColumn2;
        private System.Windows.Forms.RadioButton Descending3;
        private System.Windows.Forms.RadioButton Ascending3;
        private System.Windows.Forms.RadioButton Descending2;
        private System.Windows.Forms.RadioButton Ascending2;
        private System.Windows.Forms.RadioButton Descending1;
        private System.Windows.Forms.RadioButton Ascending1;
        private System.Windows.Forms.ComboBox SortByColumn1;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel3;

        /// <summary>
        /// Constructs a TableSortOrderPropertyPage
        /// </summary>
        /// <param name="plot">The TablePlot used in the dialog</param>
        /// <param name="topicId">The help topic used in the dialog</param>
        public TableSortOrderPropertyPage(TablePlotBase plot, string topicId)
            : base(topicId)
        {
            // The controls must exist before the UpdateControls call at the end of this
            // constructor, which sets their items and selection.
            InitializeComponent();

            Robustness.ValidateArgumentNotNull("plot", plot);

            this.tablePlot = plot;

            // Listen to changes affecting the sort order.
            this.EventManager.AddEventHandler(this.UpdateControls,
                Trigger.CreateCompositeTrigger(
                    Trigger.CreatePropertyTrigger(this.tablePlot.SortInfos,
                        TableSortInfoCollection.PropertyNames.Items,
                        TableSortInfoCollection.PropertyNames.SortModes),
                    Trigger.CreatePropertyTrigger(this.tablePlot.Data,
                        VisualizationData.PropertyNames.DataTableReference)));

            // Gives the page its starting state from the plot's current sort order; later
            // refreshes come from the trigger registered above.
            this.UpdateControls();
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                // Drops the page's references to the plot and the column list once it is disposed.
                this.tablePlot = null;
                this.columns = null;
            }

            base.Dispose(disposing);
        }

        /// <inheritdoc/>
        protected override void OnUpdateControls()
        {
            // The order matters: the column list feeds the combobox items, and UpdateSortOrder can
            // only find a column by name with FindStringExact once those items are present.
            this.UpdateAvailableColumns();
            this.UpdateSelectionContents();
            this.UpdateSortOrder();

            // Each level is usable only after the previous level holds a column. For example, with
            // one sort column, box 1, its radios and box 2 are enabled, while radios 2 and box 3
            // and its radios stay disabled. With no data table, everything is disabled.
            int sortColumnCount = this.tablePlot.SortInfos.Count;
            bool hasData = (this.tablePlot.Data.DataTableReference != null);

            this.SortByColumn1.Enabled = hasData;
            this.Ascending1.Enabled = hasData && sortColumnCount >= 1;
            this.Descending1.Enabled = hasData && sortColumnCount >= 1;
            this.SortByColumn2.Enabled = hasData && sortColumnCount >= 1;
            this.Ascending2.Enabled = hasData && sortColumnCount >= 2;
            this.Descending2.Enabled = hasData && sortColumnCount >= 2;
            this.SortByColumn3.Enabled = hasData && sortColumnCount >= 2;
            this.Ascending3.Enabled = hasData && sortColumnCount >= 3;
            this.Descending3.Enabled = hasData && sortColumnCount >= 3;
        }
        
        /// <summary>
        /// Fills a combobox with the None entry, then with the column names not in exceptColumns
        /// when addAllColumns is true; with false the box holds only None. BeginUpdate and
        /// EndUpdate batch the redraw.
        /// </summary>
        private static void SetComboboxContents(ComboBox comboBox, List<string> columns, IEnumerable<string> exceptColumns, bool addAllColumns)
        {
            Set<string> exceptColumnsSet = new Set<string>(exceptColumns);

            comboBox.BeginUpdate();

            comboBox.Items.Clear();

            // None always sits at index 0, which is why every handler treats SelectedIndex > 0 as
            // a real column.
            comboBox.Items.Add(Resources.NoneString);

            if (addAllColumns)
            {
                foreach (string column in columns)
                {
                    if (!exceptColumnsSet.Contains(column))
                    {
                        comboBox.Items.Add(column);
                    }
                }
            }

            comboBox.EndUpdate();
        }

        private static void SetSortColumnControls(TableSortInfo sortColumn, ComboBox comboBox, RadioButton radioAscending, RadioButton radioDescending)
        {
            // FindStringExact returns -1 when the name is not among the items, and setting that
            // index leaves the box with no selection.
            int comboboxIndex = comboBox.FindStringExact(sortColumn.DataColumn.Name);

            comboBox.SelectedIndex = comboboxIndex;
            // If the sort mode is neither Ascending nor Descending, both radios end up unchecked.
            radioAscending.Checked = (sortColumn.SortMode == TablePlotColumnSortMode.Ascending);
            radioDescending.Checked = (sortColumn.SortMode == TablePlotColumnSortMode.Descending);
        }

        /// <summary>
        /// Only the Ascending radios have handlers. Because each pair shares a panel, checking
        /// Descending unchecks Ascending and raises this event too, so one handler covers both
        /// directions.
        /// </summary>
        private void Ascending1CheckedChanged(object sender, EventArgs e)
        {
            if (this.IsUpdating)
            {
                return;
            }

            // The mode is written only when a real column is selected, so SortInfos holds an entry
            // at index 0.
            if (this.SortByColumn1.SelectedIndex > 0)
            {
                this.tablePlot.SortInfos[0].SortMode = Ascending1.Checked ? TablePlotColumnSortMode.Ascending : TablePlotColumnSortMode.Descending;
            }
        }

        private void Ascending2CheckedChanged(object sender, EventArgs e)
        {
            if (this.IsUpdating)
            {
                return;
            }

            if (this.SortByColumn2.SelectedIndex > 0)
            {
                this.tablePlot.SortInfos[1].SortMode = Ascending2.Checked ? TablePlotColumnSortMode.Ascending : TablePlotColumnSortMode.Descending;
            }
        }

        private void Ascending3CheckedChanged(object sender, EventArgs e)
        {
            if (this.IsUpdating)
            {
                return;
            }

            if (this.SortByColumn3.SelectedIndex > 0)
            {
                this.tablePlot.SortInfos[2].SortMode = Ascending3.Checked ? TablePlotColumnSortMode.Ascending : TablePlotColumnSortMode.Descending;
            }
        }

        /// <summary>
        /// Removes every sort entry at position index and beyond, walking backwards so the
        /// remaining indices do not shift. For example, with count 3 and index 1 it removes [2],
        /// then [1], leaving only [0].
        /// </summary>
        private void RemoveColumnsFromIndex(int index)
        {
            for (int i = this.tablePlot.SortInfos.Count - 1; i >= index; i--)
            {
                this.tablePlot.SortInfos.Remove(this.tablePlot.SortInfos[i]);
            }
        }

        /// <summary>
        /// Choosing a column in the first box replaces the whole sort order with that single
        /// column, using the current radio direction; choosing None clears all levels.
        /// </summary>
        private void SortByColumn1SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.IsUpdating || this.isUpdatingComboboxes)
            {
                return;
            }

            if (this.SortByColumn1.SelectedIndex > 0)
            {
                string columnName = this.SortByColumn1.SelectedItem.ToString();
                
                this.RemoveColumnsFromIndex(0);

                if (this.tablePlot.Data.DataTableReference != null)
                {
                    // The name comes from the combobox items, which UpdateAvailableColumns filled
                    // from the plot's table columns.
                    DataColumn dataColumn = this.tablePlot.Data.DataTableReference.Columns[columnName];
                    this.tablePlot.SortInfos.Add(dataColumn, this.Ascending1.Checked ? TablePlotColumnSortMode.Ascending : TablePlotColumnSortMode.Descending);
                }
            }
            else
            {
                if (this.tablePlot.SortInfos.Count > 0)
                {
                    this.tablePlot.SortInfos.Clear();
                }
            }
        }

        /// <summary>
        /// Keeps the first level, drops level 2 and beyond, then appends the new column, which
        /// lands at index 1 because box 2 only lists columns once one sort entry exists.
        /// </summary>
        private void SortByColumn2SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.IsUpdating || this.isUpdatingComboboxes)
            {
                return;
            }

            if (this.SortByColumn2.SelectedIndex > 0)
            {
                string columnName = this.SortByColumn2.SelectedItem.ToString();
                
                this.RemoveColumnsFromIndex(1);

                if (this.tablePlot.Data.DataTableReference != null)
                {
                    DataColumn dataColumn = this.tablePlot.Data.DataTableReference.Columns[columnName];
                    this.tablePlot.SortInfos.Add(dataColumn, this.Ascending2.Checked ? TablePlotColumnSortMode.Ascending : TablePlotColumnSortMode.Descending);
                }
            }
            else
            {
                // Choosing None here also discards level 3, since a third level cannot stand
                // without a second.
                this.RemoveColumnsFromIndex(1);
            }
        }

        /// <summary>
        /// Same pattern for the third level: entries from index 2 on are replaced by the selection,
        /// or removed when None is chosen.
        /// </summary>
        private void SortByColumn3SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.IsUpdating || this.isUpdatingComboboxes)
            {
                return;
            }

            if (this.SortByColumn3.SelectedIndex > 0)
            {
                string columnName = this.SortByColumn3.SelectedItem.ToString();

                this.RemoveColumnsFromIndex(2);

                if (this.tablePlot.Data.DataTableReference != null)
                {
                    DataColumn dataColumn = this.tablePlot.Data.DataTableReference.Columns[columnName];
                    this.tablePlot.SortInfos.Add(dataColumn, this.Ascending3.Checked ? TablePlotColumnSortMode.Ascending : TablePlotColumnSortMode.Descending);
                }
            }
            else
            {
                this.RemoveColumnsFromIndex(2);
            }
        }

        /// <summary>
        /// Collects the names of the plot's table columns that can be sorted on, in plot column
        /// order.
        /// </summary>
        private void UpdateAvailableColumns()
        {
            // The capacity of Count + 1 only presizes the list; it holds at most one name per
            // table column.
            this.columns = new List<string>(this.tablePlot.TableColumns.Count + 1);

            // Some data sources with dynamic values (such as OLAP or DALDATRO cubes) doesn't allow
            // explicit sorting as such sorting yield unexpected results.
            if ((this.tablePlot.Data.DataTableReference != null) &&
                !this.tablePlot.Data.DataTableReference.Capabilites.PerformsImplicitAggregation)
            {
                foreach (TableColumn plotColumn in this.tablePlot.TableColumns)
                {
                    // Plot columns without a backing data column are skipped, as are binary ones
                    // below.
                    if (plotColumn.DataColumn != null)
                    {
                        DataType columnType = plotColumn.DataColumn.DataType;

                        // Binary columns are excluded.
                        if (columnType != DataType.Binary)
                        {
                            this.columns.Add(plotColumn.Name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refills the three comboboxes so that each box excludes the columns already used by
        /// earlier levels. For example, with columns A, B and C and SortInfos [B], box 1 lists
        /// None, A, B, C; box 2 lists None, A, C; and box 3 lists only None.
        /// </summary>
        private void UpdateSelectionContents()
        {
            // The previous flag value is saved and restored in finally, so a nested call does not
            // clear it early and an exception cannot leave it stuck at true.
            bool wasUpdating = this.isUpdatingComboboxes;
            this.isUpdatingComboboxes = true;

            try
            {
                // Grows with one name per populated earlier level, and is passed to each later box
                // as its except-list.
                List<string> unselectableNames = new List<string>(2);

                // Make sure that the first combobox always contains all columns.
                SetComboboxContents(SortByColumn1, this.columns, unselectableNames, true);

                // Determine whether or not other comboboxes should contain columns.
                bool setOtherContents = (this.tablePlot.SortInfos.Count >= 1);

                if (setOtherContents)
                {
                    unselectableNames.Add(this.tablePlot.SortInfos[0].DataColumn.Name);
                }

                // Box 2 gets columns only when level 1 exists; otherwise it offers just None.
                SetComboboxContents(SortByColumn2, this.columns, unselectableNames, setOtherContents);

                setOtherContents = (this.tablePlot.SortInfos.Count >= 2);

                if (setOtherContents)
                {
                    unselectableNames.Add(this.tablePlot.SortInfos[1].DataColumn.Name);
                }

                // By now the list may hold the names of the first two sort columns, so box 3
                // excludes both.
                SetComboboxContents(SortByColumn3, this.columns, unselectableNames, setOtherContents);
            }
            finally
            {
                this.isUpdatingComboboxes = wasUpdating;
            }
        }

        /// <summary>
        /// Selects each combobox and radio pair from SortInfos; levels beyond the collection's
        /// count are set to None at index 0. Only the first three entries are shown.
        /// </summary>
        private void UpdateSortOrder()
        {
            if (this.tablePlot.SortInfos.Count == 0)
            {
                this.SortByColumn1.SelectedIndex = 0;
                this.SortByColumn2.SelectedIndex = 0;
                this.SortByColumn3.SelectedIndex = 0;
            }
            else
            {
                if (this.tablePlot.SortInfos.Count == 1)
                {
                    SetSortColumnControls(this.tablePlot.SortInfos[0], this.SortByColumn1, this.Ascending1, this.Descending1);
                    this.SortByColumn2.SelectedIndex = 0;
                    this.SortByColumn3.SelectedIndex = 0;
                }
                else
                {
                    if (this.tablePlot.SortInfos.Count == 2)
                    {
                        SetSortColumnControls(this.tablePlot.SortInfos[0], this.SortByColumn1, this.Ascending1, this.Descending1);
                        SetSortColumnControls(this.tablePlot.SortInfos[1], this.SortByColumn2, this.Ascending2, this.Descending2);
                        this.SortByColumn3.SelectedIndex = 0;
                    }
                    else
                    {
                        if (this.tablePlot.SortInfos.Count >= 3)
                        {
                            SetSortColumnControls(this.tablePlot.SortInfos[0], this.SortByColumn1, this.Ascending1, this.Descending1);
                            SetSortColumnControls(this.tablePlot.SortInfos[1], this.SortByColumn2, this.Ascending2, this.Descending2);
                            SetSortColumnControls(this.tablePlot.SortInfos[2], this.SortByColumn3, this.Ascending3, this.Descending3);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the controls and applies the localized layout from the resource file. The
        /// Ascending radios start checked, so a newly added sort level defaults to ascending.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TableSortOrderPropertyPage));
            this.SortByColumn3 = new System.Windows.Forms.ComboBox();
            this.SortByColumn2 = new System.Windows.Forms.ComboBox();
            this.Descending3 = new System.Windows.Forms.RadioButton();
            this.Ascending3 = new System.Windows.Forms.RadioButton();
            this.Descending2 = new System.Windows.Forms.RadioButton();
            this.Ascending2 = new System.Windows.Forms.RadioButton();
            this.Descending1 = new System.Windows.Forms.RadioButton();
            this.Ascending1 = new System.Windows.Forms.RadioButton();
            this.SortByColumn1 = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // SortByColumn3
            // 
            resources.ApplyResources(this.SortByColumn3, "SortByColumn3");
            this.SortByColumn3.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.SortByColumn3.FormattingEnabled = true;
            this.SortByColumn3.Name = "SortByColumn3";
            this.SortByColumn3.SelectedIndexChanged += new System.EventHandler(this.SortByColumn3SelectedIndexChanged);
            // 
            // SortByColumn2
            // 
            resources.ApplyResources(this.SortByColumn2, "SortByColumn2");
            this.SortByColumn2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.SortByColumn2.FormattingEnabled = true;
            this.SortByColumn2.Name = "SortByColumn2";
            this.SortByColumn2.SelectedIndexChanged += new System.EventHandler(this.SortByColumn2SelectedIndexChanged);
            // 
            // Descending3
            // 
            resources.ApplyResources(this.Descending3, "Descending3");
            this.Descending3.Name = "Descending3";
            this.Descending3.UseVisualStyleBackColor = true;
            // 
            // Ascending3
            // 
            resources.ApplyResources(this.Ascending3, "Ascending3");
            this.Ascending3.Checked = true;
            this.Ascending3.Name = "Ascending3";
            this.Ascending3.TabStop = true;
            this.Ascending3.UseVisualStyleBackColor = true;
            this.Ascending3.CheckedChanged += new System.EventHandler(this.Ascending3CheckedChanged);
            // 
            // Descending2
            // 
            resources.ApplyResources(this.Descending2, "Descending2");
            this.Descending2.Name = "Descending2";
            this.Descending2.UseVisualStyleBackColor = true;
            // 
            // Ascending2
            // 
            resources.ApplyResources(this.Ascending2, "Ascending2");
            this.Ascending2.Checked = true;
            this.Ascending2.Name = "Ascending2";
            this.Ascending2.TabStop = true;
            this.Ascending2.UseVisualStyleBackColor = true;
            this.Ascending2.CheckedChanged += new System.EventHandler(this.Ascending2CheckedChanged);
            // 
            // Descending1
            // 
            resources.ApplyResources(this.Descending1, "Descending1");
            this.Descending1.Name = "Descending1";
            this.Descending1.UseVisualStyleBackColor = true;
            // 
            // Ascending1
            // 
            resources.ApplyResources(this.Ascending1, "Ascending1");
            this.Ascending1.Checked = true;
            this.Ascending1.Name = "Ascending1";
            this.Ascending1.TabStop = true;
            this.Ascending1.UseVisualStyleBackColor = true;
            this.Ascending1.CheckedChanged += new System.EventHandler(this.Ascending1CheckedChanged);
            // 
            // SortByColumn1
            // 
            resources.ApplyResources(this.SortByColumn1, "SortByColumn1");
            this.SortByColumn1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.SortByColumn1.FormattingEnabled = true;
            this.SortByColumn1.Name = "SortByColumn1";
            this.SortByColumn1.SelectedIndexChanged += new System.EventHandler(this.SortByColumn1SelectedIndexChanged);
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.Ascending1);
            this.panel1.Controls.Add(this.Descending1);
            this.panel1.Name = "panel1";
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Controls.Add(this.Descending2);
            this.panel2.Controls.Add(this.Ascending2);
            this.panel2.Name = "panel2";
            // 
            // panel3
            // 
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Controls.Add(this.Descending3);
            this.panel3.Controls.Add(this.Ascending3);
            this.panel3.Name = "panel3";
            // 
            // TableSortOrderPropertyPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.SortByColumn3);
            this.Controls.Add(this.SortByColumn2);
            this.Controls.Add(this.SortByColumn1);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Name = "TableSortOrderPropertyPage";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
