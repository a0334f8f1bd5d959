/*
 * Pairs a search text box with a virtual list box that shows named items filtered by the typed
 * text. Invalidate loads the full set into both the list and a SearchProvider. Each SearchChanged
 * replaces the list contents with the provider's filtered values and clears the selection.
 * filteredValues is shared by the list's item callback and every selection handler, so list
 * indices are positions in it, and Invalidate must run before keys or clicks are handled. A left
 * click, or Enter in the list or the text box, sets SelectedItem and raises SelectedItemChanged,
 * while Up and Down move between the text box and the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Collections;

namespace Elteno.Dxp.Forms.Visuals
{
    /// 
    /// A SearchableVirtualListBox is a listbox with a search box. As the user types in the search box the listbox automatically
    /// filters the items accordingly.
    /// 
    [DoNotUseOutsideAssembly]
    sealed class SearchableVirtualListBox : UserControl
    {
        /// 
        /// This event is fired when the selected item has changed.
        /// 
        public event EventHandler SelectedItemChanged;

        /// <summary>
        /// Created on the search text box and added to components, so it is disposed with the
        /// control.
        /// </summary>
        readonly SearchProvider<INamable> searchProvider;
        /// <summary>
        /// Current list contents: list row i shows item i. It is null until Invalidate runs.
        /// </summary>
        List<INamable> filteredValues;
        /// <summary>
        /// The last item chosen by click or Enter, not just the one highlighted.
        /// </summary>
        INamable selectedItem;

        private IContainer components;
        private TextBox searchTextBox;
        private ToolTip toolTip;
        private VirtualListBox searchListBox;

        /// 
        /// Constructs a searchable virtual listbox.
        /// 
        public SearchableVirtualListBox()
        {
            InitializeComponent();
            
            searchProvider = new SearchProvider<INamable>(searchTextBox);
            components.Add(searchProvider);
            searchProvider.SearchChanged += SearchProviderSearchChanged;

            ControlColorSet colorSet = new ControlColorSet();
            colorSet.BackgroundColor = System.Drawing.Color.White;
            colorSet.HeaderBackgroundColor = System.Drawing.Color.White;
            // White list with a light blue selection background. Selected text keeps the normal
            // text colour.
            colorSet.SelectedBackgroundColor = System.Drawing.Color.FromArgb(211, 232, 246);
            colorSet.TextColor = System.Drawing.SystemColors.ControlText;
            colorSet.SelectedTextColor = colorSet.TextColor;
            colorSet.FrameColor = System.Drawing.Color.White;
            SetColors(colorSet);

            // The list keeps no items. It asks for each row's text through ProvideVirtualItem.
            searchListBox.ProvideVirtualItem += SearchListBoxProvideVirtualItem;
            searchListBox.AllowMultiSelection = false;
            searchListBox.MouseButtonPressed += SearchListBoxMouseButtonPressed;
            searchListBox.KeyDownEvent += SearchListBoxKeyDownEvent;
            searchListBox.MouseMove += SearchListBoxMouseMove;

            searchTextBox.KeyDown += SearchTextBoxKeyDown;
        }

        /// 
        /// Gets the item that is currently selected.
        /// 
        public INamable SelectedItem
        {
            get { return selectedItem; }
        }

        /// 
        /// Sets the color of the list.
        /// 
        /// The colors to set.
        public void SetColors(ControlColorSet colorSet)
        {
            searchListBox.SetColors(colorSet);
        }

        /// 
        /// Marks all items in the list for painting and updates the search provider with items 
        /// for the search and index lists.
        /// 
        public void Invalidate(IEnumerable<INamable> items)
        {
            // Copies the sequence, so later changes to the caller's collection do not shift
            // indices. The list size and the provider both get this same list.
            filteredValues = new List<INamable>(items);
            searchListBox.VirtualListSize = filteredValues.Count;
            searchProvider.SetValues(filteredValues);
        }

        /// 
        /// Selects the item at the given index and scrolls it into view.
        /// 
        /// 
        /// Note that searchListBox virtual indices are offset by two, as the first two indices are considered to be header rows.
        /// 
        public void SelectIndex(int index)
        {
            // Only the scroll call uses the header offset. The selection uses the plain item
            // index.
            searchListBox.EnsureVisible(index + 2);
            searchListBox.SelectedIndex = index;
        }

        private void SearchListBoxProvideVirtualItem(object sender, VirtualListBoxProviderVirtualItemEventArgs e)
        {
            // e.Index is used directly as a position in filteredValues.
            e.Text = filteredValues[e.Index].Name;
        }
        private void SearchListBoxMouseButtonPressed(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && searchListBox.SelectedIndex >= 0)
            {
                selectedItem = filteredValues[searchListBox.SelectedIndex];
                if (SelectedItemChanged != null)
                {
                    // Handlers of this event always get null instead of EventArgs.Empty.
                    SelectedItemChanged(this, null);
                }
            }
        }


        private void SearchListBoxKeyDownEvent(object sender, KeyEventArgs e)
        {
            // Up on the first row gives focus back to the text box, so the user can keep typing.
            if (e.KeyCode == Keys.Up && searchListBox.SelectedIndex == 0)
            {
                searchTextBox.Focus();
            }
            else if (e.KeyCode == Keys.Return && searchListBox.SelectedIndex >= 0)
            {
                selectedItem = filteredValues[searchListBox.SelectedIndex];
                if (SelectedItemChanged != null)
                {
                    SelectedItemChanged(this, null);
                }
            }
        }

        /// <summary>
        /// Handles the KeyDown event of the searchTextBox control
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
        private void SearchTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            // With 3 items: Down with no selection picks row 0. Down from row 2 does nothing,
            // because 2 is not below maxIndex 2. Up works only from row 1 or higher. Focus moves
            // to the list only when the index changes.
            if ((e.KeyCode == Keys.Down || e.KeyCode == Keys.Up) && searchTextBox.Focused)
            {                   
                // Check empty list.
                if (filteredValues.Count == 0)
                {
                    return;
                }
                int currentIndex = searchListBox.SelectedIndex;
                int maxIndex = filteredValues.Count - 1;
                if (e.KeyCode == Keys.Down)
                {
                    if (currentIndex < 0)
                    {
                        searchListBox.SelectedIndex = 0;
                        searchListBox.Focus();
                    }
                    else if (currentIndex < maxIndex)
                    {
                        searchListBox.SelectedIndex = currentIndex + 1;
                        searchListBox.Focus();
                    }
                }
                else if (e.KeyCode == Keys.Up && currentIndex > 0)
                {
                    searchListBox.SelectedIndex = currentIndex - 1;
                    searchListBox.Focus();
                }
            }

            // Direction keys not up or down for search box. Enter for both search box and list box.
            if (e.KeyCode == Keys.Return && searchListBox.SelectedIndex >= 0)
            {
                selectedItem = filteredValues[searchListBox.SelectedIndex];
                if (SelectedItemChanged != null)
                {
                    SelectedItemChanged(this, null);
                }
            }
        }

        /// <summary>
        /// The tooltip shows the selected item's name, not the row under the pointer, and is empty
        /// when nothing is selected.
        /// </summary>
        private void SearchListBoxMouseMove(object sender, MouseEventArgs e)
        {
            string tooltip = string.Empty;
            if (searchListBox.SelectedIndex >= 0)
            {
                tooltip = filteredValues[searchListBox.SelectedIndex].Name;
            }
            searchListBox.SetToolTip(toolTip, tooltip);
        }
        private void SearchProviderSearchChanged(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // A copy of the filtered values becomes the new contents, and resetting the
                // selection to -1 stops an old index from being used against the new list.
                filteredValues = new List<INamable>(searchProvider.GetFilteredValues());
                searchListBox.VirtualListSize = filteredValues.Count;
                searchListBox.SelectedIndex = -1;
            }
            finally
            {
                // The wait cursor is reset to the control's own cursor even when rebuilding the
                // list fails.
                Cursor.Current = Cursor;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                // components holds the tooltip and the search provider, so both are released here.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SearchableVirtualListBox));
            searchTextBox = new TextBox();
            toolTip = new ToolTip(components);
            searchListBox = new VirtualListBox();
            SuspendLayout();

            resources.ApplyResources(searchTextBox, "searchTextBox");
            searchTextBox.Name = "searchTextBox";

            searchListBox.AccessibleRole = AccessibleRole.ListItem;
            searchListBox.AllowMultiSelection = false;
            searchListBox.BottomMargin = 0;
            resources.ApplyResources(searchListBox, "searchListBox");
            searchListBox.DrawMarkingBorder = false;
            searchListBox.DrawMarkingOnlyWhenFocused = false;
            searchListBox.DrawMarkingOnTextOnly = false;
            searchListBox.DrawTopLine = false;
            searchListBox.LeftMargin = 0;
            searchListBox.MarkAtMouseMove = true;
            searchListBox.MarkAtRightMouseButtonDown = false;
            searchListBox.MultiSelectMode = false;
            searchListBox.Name = "searchListBox";
            searchListBox.RightMargin = 0;
            searchListBox.ScrollBarEnabled = true;
            searchListBox.SelectedIndex = -1;
            searchListBox.SelectedIndices = (IndexSet)resources.GetObject("searchListBox.SelectedIndices");
            searchListBox.TopIndex = 0;
            searchListBox.TopMargin = 2;
            searchListBox.VirtualListSize = 0;

            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(searchListBox);
            Controls.Add(searchTextBox);
            Name = "SearchableVirtualListBox";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
