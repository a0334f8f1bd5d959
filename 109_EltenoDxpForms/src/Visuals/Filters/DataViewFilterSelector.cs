using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Forms.Visuals.Filters
{
    /// <summary>
    /// A user control showing a list of filters that the user can select, and also a search box for free text searching the available filters.
    /// </summary>
    internal class DataViewFilterSelector : UserControl
    {
        /// <summary>
        /// Raised when the selection changes in the list of available filters.
        /// </summary>
        public event EventHandler<EventArgs> SelectionChanged;

        /// <summary>
        /// False while the search box shows the grey prompt text instead of user input, so the
        /// prompt itself is never used as a search pattern.
        /// </summary>
        private bool textSearchBoxContainsUserData = false;

        /// <summary>
        /// Initializes a new instance of the DataViewFilterSelector class.
        /// </summary>
        public DataViewFilterSelector()
        {
            InitializeComponent();

            // Scales the row height with the font so rows don't clip text at high DPI; for
            // example, a height of 13 gives Ceiling(15.99) = 16 pixels.
            this.dataGridView.RowTemplate.Height = (int)Math.Ceiling(this.CurrentAutoScaleDimensions.Height * 1.23);

            // make sure that the search delay is not too short
            this.searchTimer.Interval = Math.Max(100, SystemInformation.MenuShowDelay);            

            // Field initializers have already run here, so searchPattern is empty and the prompt
            // is shown unless the box already has focus.
            this.SetSearchText(this.searchTextBox.ContainsFocus);
        }

        /// <summary>
        /// Gets or sets the FilterCollection to show to the user.
        /// </summary>
        public FilterCollection FilterCollection
        {
            get { return this.filterCollection; }
            set
            {
                this.filterCollection = value;

                if (this.filterCollection != null)
                {
                    this.UpdateGrid();
                }
            }
        }
        private FilterCollection filterCollection;

        /// <summary>
        /// Gets if there is a selection active in the list of available filters.
        /// </summary>
        public bool HasSelection { get { return this.dataGridView.SelectedRows.Count > 0; } }

        /// <summary>
        /// Gets the list of selected filters.
        /// </summary>
        /// <returns>A read only collection of filters.</returns>
        public IList<Filter> GetSelection()
        {
            List<Filter> filters = new List<Filter>();
            foreach (DataGridViewRow row in this.dataGridView.SelectedRows)
            {
                if (row.Tag != null)
                {
                    filters.Add((Filter)row.Tag);
                }
            }

            // Reversed so the returned order is the opposite of the order in which SelectedRows
            // yields the rows.
            filters.Reverse();
            return filters.AsReadOnly();
        }

        /// <summary>
        /// Marks the corresponding filters of the specified filter names in the list of available filters.
        /// </summary>
        /// <param name="names">A Set of filter names.</param>
        /// <param name="autoScroll">A value indicating whether list should automatically scroll to show marked filters.</param>
        public void MarkFilters(Set<string> names, bool autoScroll)
        {
            int firstMatch = -1;
            foreach (DataGridViewRow row in this.dataGridView.Rows)
            {
                // Every row's Tag must be a Filter; UpdateGrid sets one on each row it adds.
                if (names.Contains(((Filter)row.Tag).Name))
                {
                    if (firstMatch == -1)
                    {
                        firstMatch = row.Index;
                    }

                    row.Selected = true;
                }
                else
                {
                    row.Selected = false;
                }
            }

            // Scrolling happens only when at least one name matched.
            if (!(firstMatch == -1) & autoScroll)
            {
                this.dataGridView.FirstDisplayedScrollingRowIndex = firstMatch;
            }
        }

        /// <summary>
        /// Selects the corresponding filter in the list of available filters.
        /// </summary>
        /// <param name="filter">The filter that should be selected in the list.</param>
        public void SelectItem(Filter filter)
        {
            foreach (DataGridViewRow row in this.dataGridView.Rows)
            {
                // Rows are matched by reference. If nothing matches, or the filter is null, the
                // current cell is left as it is.
                if ((Filter)row.Tag == filter)
                {
                    this.dataGridView.CurrentCell = row.Cells[0];
                    break;
                }
            }
        }

        /// <summary>
        /// Updates the list of available filters to display.
        /// </summary>
        public void UpdateGrid()
        {
            if (this.filterCollection == null) return;

            this.dataGridView.SuspendLayout();
            try
            {
                Filter selectedFilter = null;
                // The current filter is remembered before the rows are cleared, so it can be
                // selected again if it still matches the search.
                if (this.dataGridView.CurrentRow != null)
                {
                    selectedFilter = (Filter)this.dataGridView.CurrentRow.Tag;
                }

                this.dataGridView.Rows.Clear();
                // An ArgumentException from an invalid search pattern is caught below. The grid is
                // then left cleared or only partly filled, and SelectionChanged is still raised.
                List<Filter> foundFilters = new List<Filter>(SearchableCollection.FindAll(this.searchPattern, this.filterCollection));
                foreach (var filter in foundFilters)
                {
                    var columnFilter = filter.As<ColumnFilter>();
                    var hierarchyFilter = filter.As<HierarchyFilter>();

                    int rowIndex = this.dataGridView.Rows.Add();

                    this.dataGridView.Rows[rowIndex].Tag = filter;
                    this.dataGridView.Rows[rowIndex].Cells[0].Value = filter.Name;
                    // Each filter's model type must have a registered add-in; otherwise the lookup
                    // returns null and DisplayName throws.
                    this.dataGridView.Rows[rowIndex].Cells[1].Value = LookupFilterAddIn(filter.FilterBase.GetType()).DisplayName;

                    // Hierarchy filters are checked first and get a fixed type name. Column
                    // filters show the data type of their column. Any other filter leaves the cell
                    // empty.
                    if (hierarchyFilter != null)
                    {
                        this.dataGridView.Rows[rowIndex].Cells[2].Value = Elteno.Dxp.Forms.Properties.Resources.HierarchyTypeName;
                    }
                    else if (columnFilter != null)
                    {
                        this.dataGridView.Rows[rowIndex].Cells[2].Value = columnFilter.DataColumnReference.Properties.DataType.Name;
                    }
                }

                // When nothing was current, the first match is selected. If there are no matches,
                // SelectItem gets null and selects nothing.
                if (selectedFilter == null)
                {
                    using (var enumerator = foundFilters.GetEnumerator())
                    {
                        if (enumerator.MoveNext())
                        {
                            selectedFilter = enumerator.Current;
                        }
                    }
                }

                this.SelectItem(selectedFilter);
            }
            catch (ArgumentException)
            {
                // Invalid search string.
            }
            // This is outside the try so that layout also resumes after a caught
            // ArgumentException.
            this.dataGridView.ResumeLayout();

            this.OnSelectionChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Perform a search using the specified search pattern, marking the corresponding filters in the list of available filters.
        /// </summary>
        /// <param name="pattern">The search pattern to use.</param>
        private void DoInteractiveSearch(string pattern)
        {
            try
            {
                // Skips the grid rebuild when the text has not changed, for example after focus
                // changes rewrite the same text.
                if (this.oldPattern == pattern)
                    return;

                Cursor.Current = Cursors.WaitCursor;
                this.searchPattern = pattern;
                this.UpdateGrid();
                // This is set only after UpdateGrid returns, so a pattern whose update threw is
                // tried again next time.
                this.oldPattern = pattern;
            }
            finally
            {
                // Always restores the control's own cursor, even when the search returns early.
                Cursor.Current = this.Cursor;
            }
        }

        /// <summary>
        /// Gets the FilterAddIn corresponding to the specified type of filter.
        /// </summary>
        /// <param name="modelType">The type of filter to lookup.</param>
        /// <returns>The corresponding FilterAddIn.</returns>
        private IFilterAddIn LookupFilterAddIn(Type modelType)
        {
            Robustness.ValidateArgumentNotNull("modelType", modelType);

            // The registry list is copied on every call, once per row added in UpdateGrid.
            FilterRegistry registry = this.filterCollection.Context.GetService<FilterRegistry>();
            var list = new List<IFilterAddIn>();
            list.AddRange(registry.Filters);

            return list.Find(delegate(IFilterAddIn addin)
            {
                return addin.ModelType == modelType;
            });
        }

        /// <summary>
        /// Raise the SelectionChanged event.
        /// </summary>
        /// <param name="e">Event argument.</param>
        private void OnSelectionChanged(EventArgs e)
        {
            EventHandler<EventArgs> handler = SelectionChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Updates the grid according to the current search text.
        /// </summary>
        private void RetrieveSearchText()
        {
            // While the prompt is shown, the TextChanged and timer ticks caused by setting the
            // prompt text start no search.
            if (this.textSearchBoxContainsUserData)
            {
                this.DoInteractiveSearch(this.searchTextBox.Text);
            }
        }

        /// <summary>
        /// Updates the text in the search text box according to the current search text.
        /// </summary>
        /// <param name="hasFocus">A value indicating whether the search box has focus or not.</param>
        private void SetSearchText(bool hasFocus)
        {
            // The prompt is shown only when there is no pattern and the box has no focus.
            // Otherwise the box holds the pattern itself. Setting Text raises TextChanged and
            // restarts the timer, but the tick that follows finds either the prompt flag or an
            // unchanged pattern.
            if (this.searchPattern.Length == 0 && !hasFocus)
            {
                this.textSearchBoxContainsUserData = false;
                this.searchTextBox.Text = Elteno.Dxp.Forms.Properties.Resources.TypeToSearchFiltersText;
                this.searchTextBox.ForeColor = GlobalColors.Frame.ToColor();
            }
            else
            {
                this.textSearchBoxContainsUserData = true;
                this.searchTextBox.Text = this.searchPattern;
                this.searchTextBox.ForeColor = Color.Black;
            }
        }

        #region Event handlers

        private void dataGridView_Click(object sender, EventArgs e)
        {
            this.OnSelectionChanged(e);
        }        

        private void dataGridView_KeyUp(object sender, KeyEventArgs e)
        {
            // Keyboard navigation and Return report a selection change on key release, in addition
            // to the grid's own SelectionChanged.
            if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Up || e.KeyCode == Keys.Return)
            {
                this.OnSelectionChanged(e);
            }
        }

        private void dataGridView_SelectionChanged(object sender, EventArgs e)
        {
            this.OnSelectionChanged(e);
        }

        private void searchTextBox_Enter(object sender, EventArgs e)
        {
            SetSearchText(true);
        }

        private void searchTextBox_Leave(object sender, EventArgs e)
        {
            SetSearchText(false);
        }       

        private void searchTextBox_TextChanged(object sender, EventArgs e)
        {
            // Restart the search timer so that the search runs once typing pauses.
            this.searchTimer.Stop();
            this.searchTimer.Start();
            this.searchTimer.Enabled = true;
        }

        private void searchTimer_Tick(object sender, EventArgs e)
        {
            // This is a one-shot timer: it is stopped before the search so that a slow UpdateGrid
            // can't cause a second tick to run.
            this.searchTimer.Stop();
            this.searchTimer.Enabled = false;
            this.RetrieveSearchText();
        }

        #endregion


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private string oldPattern = string.Empty;
        private string searchPattern = "";
        private IContainer components;
        private Timer searchTimer;
        private TableLayoutPanel tableLayoutPanel;
        private TextBox searchTextBox;
        private DataGridView dataGridView;
        private DataGridViewTextBoxColumn filterColumn;
        private DataGridViewTextBoxColumn filterTypeColumn;
        private DataGridViewTextBoxColumn dataTypeColumn;

        #region Windows Forms Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataViewFilterSelector));
            this.searchTimer = new System.Windows.Forms.Timer(this.components);
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.searchTextBox = new System.Windows.Forms.TextBox();
            this.dataGridView = new System.Windows.Forms.DataGridView();
            this.filterColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.filterTypeColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataTypeColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // searchTimer
            // 
            this.searchTimer.Tick += new System.EventHandler(this.searchTimer_Tick);
            // 
            // tableLayoutPanel 
            //
            resources.ApplyResources(this.tableLayoutPanel, "tableLayoutPanel");
            this.tableLayoutPanel.Controls.Add(this.searchTextBox, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.dataGridView, 0, 1);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            // 
            // searchTextBox 
            // 
            resources.ApplyResources(this.searchTextBox, "searchTextBox");
            this.searchTextBox.Name = "searchTextBox";
            this.searchTextBox.Enter += new System.EventHandler(this.searchTextBox_Enter);
            this.searchTextBox.Leave += new System.EventHandler(this.searchTextBox_Leave);
            this.searchTextBox.TextChanged += new System.EventHandler(this.searchTextBox_TextChanged);
            // 
            // dataGridView 
            // 
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.AllowUserToDeleteRows = false;
            this.dataGridView.AllowUserToResizeRows = false;
            resources.ApplyResources(this.dataGridView, "dataGridView");
            this.dataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dataGridView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.dataGridView.CausesValidation = false;
            this.dataGridView.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.dataGridView.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView.Columns.AddRange(new DataGridViewColumn[] {
            this.filterColumn,
            this.filterTypeColumn,
            this.dataTypeColumn});
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.ReadOnly = true;
            this.dataGridView.RowHeadersVisible = false;
            this.dataGridView.RowTemplate.Height = 16;
            this.dataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView.StandardTab = true;
            this.dataGridView.KeyUp += new System.Windows.Forms.KeyEventHandler(this.dataGridView_KeyUp);
            this.dataGridView.SelectionChanged += new System.EventHandler(this.dataGridView_SelectionChanged);
            this.dataGridView.Click += new System.EventHandler(this.dataGridView_Click);
            // 
            // filterColumn 
            // 
            resources.ApplyResources(this.filterColumn, "filterColumn");
            this.filterColumn.Name = "filterColumn";
            this.filterColumn.ReadOnly = true;
            // 
            // filterTypeColumn
            // 
            resources.ApplyResources(this.filterTypeColumn, "filterTypeColumn");
            this.filterTypeColumn.Name = "filterTypeColumn";
            this.filterTypeColumn.ReadOnly = true;
            // 
            // dataTypeColumn 
            // 
            resources.ApplyResources(this.dataTypeColumn, "dataTypeColumn");
            this.dataTypeColumn.Name = "dataTypeColumn";
            this.dataTypeColumn.ReadOnly = true;
            // 
            // DataViewFilterSelector 
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel);
            this.MinimumSize = new System.Drawing.Size(110, 97);
            this.Name = "DataViewFilterSelector";
            this.tableLayoutPanel.ResumeLayout(false);
            this.tableLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
