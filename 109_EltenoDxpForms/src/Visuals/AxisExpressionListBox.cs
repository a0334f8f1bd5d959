using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.WebView.Plots;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using AggregationMenuSettings = Elteno.Dxp.Data.Computations.AggregationMenuSettings;

namespace Elteno.Dxp.Forms.Visuals
{
    /// <summary>
    /// Allows selecting an axis expression with an editable list box that lets the user select between columns, recently used expressions and function examples
    /// </summary>
    /// <remarks>This class is internal to DAPI and its interface may change at any time, without pre-notification.
    /// Please do not use this class directly since that may lead to instability.</remarks>
    [DoNotUseOutsideAssembly]
    internal sealed class AxisExpressionListBox : UserControl
    {
        /// <summary>
        /// Raised when the <see cref="DataTable"/> has been changed.
        /// </summary>
        public event EventHandler DataTableChanged;

        private readonly Action<AxisExpressionParsed> changeExpressionsCallback;
        private readonly AxisExpressionListBoxController controller;
        private bool searchTextBoxContainsUserData;
        private bool updating;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private TextBox searchTextBox;
        private Timer searchTimer;
        private VirtualListBox searchListBox;
        private ContextMenuStrip contextMenuStrip;
        private ToolTip toolTip;

        /// <summary>
        /// Creates a new <see cref="AxisExpressionListBox"/> using the specified expression adapter. Will use the expression adapter to determine which columns to show and 
        /// call the provided callback when the user chooses an expression.
        /// </summary>
        public AxisExpressionListBox(IExpressionAdapter expressionAdapter, Action<AxisExpressionParsed> changeExpressionsCallback) : this()
        {
            Robustness.ValidateArgumentNotNull("expressionAdapter", expressionAdapter);
            Robustness.ValidateArgumentNotNull("changeExpressionsCallback", changeExpressionsCallback);

            // The preference manager is assumed to be available as a service; both preference
            // objects are passed on to the controller.
            var preferenceManager = expressionAdapter.GetService<PreferenceManager>();
            var recentlyUsedExpressionsSettings = preferenceManager.GetPreference<RecentlyUsedExpressionsSettings>();
            var aggregationMenuSettings = preferenceManager.GetPreference<AggregationMenuSettings>();

            controller = new AxisExpressionListBoxController(expressionAdapter, recentlyUsedExpressionsSettings, aggregationMenuSettings);
            this.changeExpressionsCallback = changeExpressionsCallback;
        }

        /// <summary>
        /// Only used by the design time to make it possible to render the component.
        /// </summary>
        public AxisExpressionListBox()
        {
            InitializeComponent();

            var colorSet = new ControlColorSet { BackgroundColor = Color.White, HeaderBackgroundColor = Color.White, SelectedBackgroundColor = Color.FromArgb(211, 232, 246), TextColor = SystemColors.ControlText, SelectedTextColor = SystemColors.ControlText, FrameColor = Color.White };
            // Searching waits at least 100 ms after typing stops, or the system menu delay when
            // that is longer.
            searchTimer.Interval = Math.Max(100, SystemInformation.MenuShowDelay);
            searchListBox.ProvideVirtualItem += SearchListBoxProvideVirtualItem;
            searchListBox.MouseButtonPressed += SearchListBoxMouseButtonPressed;
            searchListBox.MouseMove += SearchListBoxMouseMove;
            searchListBox.KeyDownEvent += SearchListBoxKeyDownEvent;
            searchListBox.MouseDoubleClick += SearchListBoxOnMouseDoubleClick;
            searchListBox.AllowMultiSelection = false;
            searchListBox.SetColors(colorSet);

            // Wheel messages reaching this control are forwarded so that they scroll the list
            // rather than the text box.
            MouseWheel += (sender, args) =>
            {
                // We need to handle this ourselves since otherwise the scrolling will only scroll the textbox
                searchListBox.SendMouseWheel(sender, args);
            };
        }

        /// <summary>
        /// The <see cref="Elteno.Dxp.Data.DataTable"/> for the columns that the user can select from.
        /// </summary>
        public DataTable DataTable
        {
            get { return controller.DataTable; }
        }

        /// <summary>
        /// Returns the selected column.
        /// </summary>
        public QualifiedName SelectedColumn
        {
            get
            {
                var columnItem = GetSelectedItem() as AxisExpressionListBoxController.ColumnItem;
                return columnItem == null ? (QualifiedName) null : columnItem.QualifiedName;
            }
        }

        private bool HasSelection
        {
            get { return searchListBox.SelectedIndex != -1; }
        }


        /// <summary>
        /// Returns calculations that are equal to the specified expression.
        /// </summary>
        /// <param name="expression">The expression to compare with.</param>
        public IEnumerable<AxisExpressionListBoxController.ListItem> GetCalculations(AxisExpressionParsed expression)
        {
            return controller.GetCalculations(expression);
        }

        /// <summary>
        /// Returns the first element that matches the given predicate.
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        public AxisExpressionListBoxController.ListItem GetMatchingCalculation(AxisExpressionParsed expression)
        {
            return controller.GetMatchingCalculation(expression);
        }

        /// <summary>
        /// Determines whether <see cref="AxisExpressionListBox"/> can display a matching calculation for a given expression.
        /// </summary>
        public bool HasCalculations(AxisExpressionParsed expression)
        {
            return controller.HasCalculations(expression);
        }

        /// <summary>
        /// Updates the content based on the new data table and an optimal selected expression.
        /// </summary>
        /// <param name="table">The new datatable to use for the content.</param>
        /// <param name="expression">The current expression that should be selected.</param>
        /// <param name="displayColumns">If true, the list of columns should be displayed. Otherwise, the 
        /// expression adapter is asked if the columns should be shown or not.</param>
        public void Invalidate(DataTable table, AxisExpressionParsed expression, bool displayColumns)
        {
            Robustness.ValidateArgumentNotNull("table", table);

            // While the flag is set, PerformSearch returns immediately, so text or focus events
            // raised by the refresh cannot start a search in the middle of it.
            updating = true;

            controller.Invalidate(table, expression, displayColumns);

            OnDataTableChanged();
            RefreshColumnList();

            // A value of -1 from the controller means no item matches the expression, and the
            // selection stays cleared by RefreshColumnList.
            var index = controller.GetSelectedIndex();
            if (index > -1)
            {
                searchListBox.SelectedIndex = index;
                searchListBox.EnsureVisible(index);
            }

            updating = false;
        }

        /// <summary>
        /// Clears the search textbox
        /// </summary>
        public void SearchTextBoxClear()
        {
            searchTextBox.Clear();
        }

        private void ContextMenuStripItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            var axisExpressionParsed = e.ClickedItem.Tag as AxisExpressionParsed;
            if (axisExpressionParsed != null)
            {
                changeExpressionsCallback.Invoke(axisExpressionParsed);
            }
        }

        private AxisExpressionListBoxController.ListItem GetSelectedItem()
        {
            AxisExpressionListBoxController.ListItem item;
            return controller.TryGetItemAtIndex(searchListBox.SelectedIndex, out item) ? item : null;
        }

        private bool OnChangeExpression()
        {
            var previewExpression = GetSelectedItem();
            if (previewExpression == null)
            {
                return false;
            }

            if (previewExpression.Expression != null)
            {
                changeExpressionsCallback.Invoke(previewExpression.Expression);
                return true;
            }

            return false;
        }

        private void OnDataTableChanged()
        {
            // Copying the delegate first stops a handler removed between the null check and the
            // call from causing a NullReferenceException.
            var temp = DataTableChanged;
            if (temp != null)
            {
                temp(this, EventArgs.Empty);
            }
        }

        private void PerformSearch()
        {
            if (updating)
            {
                return;
            }

            // Searches run only after the user has entered or typed in the text box; this guards
            // against calls from Leave or the timer when the box was not edited.
            if (!searchTextBoxContainsUserData)
            {
                // This is only to protect against cases when the search behaviour is accessed by other code so that it attempts to 
                // search when it shouldn't, e.g. if a border is clicked. onleave is not invoked in this case since the search textbox
                // is disabled (but cursor moves to the border). I'm not sure it is a bug in WinForms though. No repro case for it currently.
                return;
            }

            var searchText = searchTextBox.Text;

            // Changes that differ only in letter case leave the current results and selection as
            // they are.
            if (searchText.Equals(controller.SearchPattern, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            controller.SearchPattern = searchText;

            try
            {
                Cursor.Current = Cursors.WaitCursor;
                RefreshColumnList();

                // After a refresh that yields at least one row, the first row is selected so that
                // Return and Down have something to act on.
                if (!HasSelection && searchListBox.VirtualListSize > 0)
                {
                    searchListBox.SelectedIndex = 0;
                }
            }
            finally
            {
                // The wait cursor is replaced by this control's own cursor even when the refresh
                // throws.
                Cursor.Current = Cursor;
            }
        }

        private void RefreshColumnList()
        {
            // The selection is cleared before resizing so it can never refer to an index beyond
            // the new VirtualListSize.
            searchListBox.SelectedIndex = -1;
            searchListBox.VirtualListSize = controller.RefreshColumnList();
            searchListBox.Invalidate();
        }

        private void SearchListBoxKeyDownEvent(object sender, KeyEventArgs e)
        {
            // Pressing Up on the first row hands focus back to the text box and restores the text
            // that produced the current results.
            if (e.KeyCode == Keys.Up && searchListBox.SelectedIndex == 0)
            {
                searchListBox.SelectedIndex = -1;
                searchTextBox.Text = controller.SearchPattern;
                searchTextBox.Focus();
            }
            else if (e.KeyCode == Keys.Return)
            {
                ShowContextMenu(true);
            }
            else if (e.KeyCode == Keys.Right)
            {
                // Right opens the item's submenu when it has one; otherwise focus moves back to
                // the text box.
                if (!ShowContextMenu(false))
                {
                    searchTextBox.Focus();
                    searchTextBox.ScrollToCaret();
                }
            }
            else if (e.KeyCode == Keys.Left)
            {
                searchTextBox.Focus();
            }
        }

        private void SearchListBoxMouseButtonPressed(object sender, MouseEventArgs e)
        {
            // Double click event immediately follows.
            if (e.Button == MouseButtons.Left)
            {
                ShowContextMenu(true);
            }
        }

        private void SearchListBoxMouseMove(object sender, MouseEventArgs e)
        {
            // An empty text is passed when the pointer is not over an item, which clears a stale
            // tooltip.
            var toolTipText = string.Empty;

            AxisExpressionListBoxController.ListItem listItem;

            if (controller.TryGetItemAtIndex(searchListBox.GetIndexAtCursor(), out listItem))
            {
                toolTipText = listItem.GetToolTipText();
            }
            
            searchListBox.SetToolTip(toolTip, toolTipText);
        }

        private void SearchListBoxOnMouseDoubleClick(object sender, MouseEventArgs mouseEventArgs)
        {
            if (HasSelection)
            {
                OnMouseDoubleClick(mouseEventArgs);
            }
        }

        private void SearchListBoxProvideVirtualItem(object sender, VirtualListBoxProviderVirtualItemEventArgs e)
        {
            AxisExpressionListBoxController.ListItem item;
            if (!controller.TryGetItemAtIndex(e.Index, out item))
            {
                e.Text = string.Empty;
                return;
            }

            // Four spaces indent ordinary items beneath their section headers.
            e.Text = (item.IsSectionHeader ? string.Empty : "    ") + item.GetDisplayName();
            e.IsBoldWithCheckMark = item.Matches(controller.AlreadySelectedExpression);
            e.IsSectionHeader = item.IsSectionHeader;
            e.DrawRightArrow = item.DrawRightArrow;
        }

        private void SearchTextBoxEnter(object sender, EventArgs e)
        {
            searchTextBoxContainsUserData = true;
        }

        private void SearchTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Down && searchTextBox.Focused)
            {
                PerformSearch();

                // The flag is cleared before focus moves, since the Leave that follows would
                // otherwise rerun PerformSearch and overwrite the results just shown.
                searchTextBoxContainsUserData = false;

                // Set focus after we set the searchTextBoxContainsUserData bool to false since
                // when the search popup closes it does OnLeave and then invokes the PerformSearch that would
                // overwrite the search results again.
                searchListBox.Focus();

                if (searchListBox.SelectedIndex < 0)
                {
                    searchListBox.SelectedIndex = 0;
                }

                e.Handled = true;
            }
            else
            {
                // Any key other than Down counts as user input, so later searches from Leave or
                // the timer are allowed.
                searchTextBoxContainsUserData = true;

                if (e.KeyCode == Keys.Return)
                {
                    PerformSearch();
                    OnChangeExpression();
                    e.Handled = true;
                }
            }
        }

        private void SearchTextBoxLeave(object sender, EventArgs e)
        {
            PerformSearch();
        }

        private void SearchTextBoxTextChanged(object sender, EventArgs e)
        {
            searchTimer.Stop();
            // Clearing the box searches right away instead of waiting for the timer, so the full
            // list returns without delay.
            if (String.IsNullOrEmpty(searchTextBox.Text))
            {
                searchTimer.Enabled = false;
                PerformSearch();
            }
            else
            {
                // Stopping and restarting the timer restarts the delay, so typing quickly produces
                // only one search after the last key.
                searchTimer.Start();
                searchTimer.Enabled = true;
            }
        }

        private void SearchTimerTick(object sender, EventArgs e)
        {
            // The timer fires once per edit; it is restarted only by the next text change.
            searchTimer.Stop();
            searchTimer.Enabled = false;
            PerformSearch();
        }

        private bool ShowContextMenu(bool alwaysSelect)
        {
            var previewExpression = GetSelectedItem();
            if (previewExpression == null)
            {
                return false;
            }

            // Items that have context-menu entries always open the menu; selecting them directly
            // is not possible.
            var menuItems = previewExpression.GetContextMenuItems(controller.AlreadySelectedExpression).ToArray();

            if (menuItems.Length > 0)
            {
                contextMenuStrip.SuspendLayout();
                contextMenuStrip.Items.Clear();

                foreach (var contextMenuItem in menuItems)
                {
                    if (contextMenuItem.IsSeparator)
                    {
                        contextMenuStrip.Items.Add(new ToolStripSeparator());
                    }
                    else
                    {
                        var item = new ToolStripMenuItem(contextMenuItem.DisplayName)
                        {
                            Tag = contextMenuItem.Expression,
                            Checked = contextMenuItem.Checked
                        };

                        contextMenuStrip.Items.Add(item);
                    }
                }

                contextMenuStrip.ResumeLayout();

                // The menu opens at the selected row's vertical position, against the right edge
                // just left of the scroll bar.
                var point = new Point(searchListBox.Width - searchListBox.GetScrollBarOffset(), searchListBox.GetYPositionForIndex(searchListBox.SelectedIndex));
                contextMenuStrip.Show(searchListBox, point, ToolStripDropDownDirection.Right);
                
                return true;
            }
            
            // Without menu entries, the item's expression is applied only when alwaysSelect is
            // true, as on Return or a click.
            return alwaysSelect && OnChangeExpression();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required designer method.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(AxisExpressionListBox));
            this.searchTextBox = new TextBox();
            this.searchTimer = new Timer(this.components);
            this.contextMenuStrip = new ContextMenuStrip(this.components);
            this.toolTip = new ToolTip(this.components);
            this.searchListBox = new VirtualListBox();
            this.SuspendLayout();
            // 
            // searchTextBox
            // 
            resources.ApplyResources(this.searchTextBox, "searchTextBox");
            this.searchTextBox.Name = "searchTextBox";
            this.searchTextBox.TextChanged += new EventHandler(this.SearchTextBoxTextChanged);
            this.searchTextBox.Enter += new EventHandler(this.SearchTextBoxEnter);
            this.searchTextBox.KeyDown += new KeyEventHandler(this.SearchTextBoxKeyDown);
            this.searchTextBox.Leave += new EventHandler(this.SearchTextBoxLeave);
            // 
            // searchTimer
            // 
            this.searchTimer.Tick += new EventHandler(this.SearchTimerTick);
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Name = "contextMenuStrip";
            resources.ApplyResources(this.contextMenuStrip, "contextMenuStrip");
            this.contextMenuStrip.ItemClicked += new ToolStripItemClickedEventHandler(this.ContextMenuStripItemClicked);
            // 
            // searchListBox
            // 
            this.searchListBox.AccessibleRole = AccessibleRole.ListItem;
            this.searchListBox.AllowMultiSelection = false;
            resources.ApplyResources(this.searchListBox, "searchListBox");
            this.searchListBox.LeftMargin = 0;
            this.searchListBox.MultiSelectMode = false;
            this.searchListBox.Name = "searchListBox";
            this.searchListBox.RightMargin = 0;
            this.searchListBox.SelectedIndex = -1;
            this.searchListBox.SelectedIndices = (IndexSet)resources.GetObject("searchListBox.SelectedIndices");
            this.searchListBox.TopIndex = 0;
            this.searchListBox.VirtualListSize = 0;
            // 
            // AxisExpressionListBox
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.searchListBox);
            this.Controls.Add(this.searchTextBox);
            this.MinimumSize = new Size(50, 50);
            this.Name = "AxisExpressionListBox";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
