/*
 * Shows a search box above a virtual list of items grouped under category headers; picking an item
 * runs its action and closes the parent form. Typing restarts a timer, and the tick (or Down,
 * Return or leaving the box) calls PerformSearch, which proceeds only for user-typed text that
 * differs from the last pattern. RefreshItemListAndSearch filters the initial items, shows them at
 * once through UpdateList, then, if a search delegate and an ApplicationThread exist and the text
 * is not blank, runs the delegate on a worker thread and appends its results back on the UI
 * thread. The `items` list is the single index space that painting, selection, clicks and tooltips
 * all read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Import
{
	[DoNotUseOutsideAssembly]
	sealed class AddDataListBox : UserControl
	{
		/// <summary>
		/// Unfiltered set that every search filters from.
		/// </summary>
		private readonly List<AddDataListBoxItem> initialItems = new List<AddDataListBoxItem>();
		/// <summary>
		/// Extra search run off the UI thread; null when built with the parameterless constructor.
		/// </summary>
		private readonly Func<string, IList<AddDataListBoxItem>> searchDelegate;
		/// <summary>
		/// Rows currently shown, header rows included; list box indices map directly onto this
		/// list.
		/// </summary>
		private List<AddDataListBoxItem> items = new List<AddDataListBoxItem>();
		/// <summary>
		/// Local matches from the last refresh, kept so the worker-thread result can be appended
		/// after them.
		/// </summary>
		private List<AddDataListBoxItem> preLibraryResult = new List<AddDataListBoxItem>();

		/// <summary>
		/// Gate for PerformSearch: set on Enter and on keys other than Down, cleared once Down
		/// hands focus to the list.
		/// </summary>
		private bool searchTextBoxContainsUserData;
		/// <summary>
		/// Last searched pattern, used to skip repeat searches and restored when Up leaves the top
		/// row.
		/// </summary>
		private string searchPattern;
		private IContainer components;
		private TextBox searchTextBox;
		private System.Windows.Forms.Timer searchTimer;
		private VirtualListBox searchListBox;
		private ToolTip toolTip;
		private Label clearSearchFieldLabel;

		public AddDataListBox()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			var colorSet = new ControlColorSet
			{
				BackgroundColor = Color.White,
				HeaderBackgroundColor = Color.FromArgb(243, 243, 243),
				SelectedBackgroundColor = Color.FromArgb(196, 225, 255),
				TextColor = SystemColors.ControlText,
				SelectedTextColor = SystemColors.ControlText,
				FrameColor = Color.White,
				HeaderColor = Color.Black,
				LineColor = Color.FromArgb(128, 128, 128),
				MarkingBorderColor = Color.FromArgb(51, 153, 255),
			};
			searchTextBox.BackColor = Color.White;
			// Debounce delay for typing, never below 100 ms.
			searchTimer.Interval = Math.Max(100, SystemInformation.MenuShowDelay);
			searchListBox.ProvideVirtualItem += SearchListBoxProvideVirtualItem;
			searchListBox.MouseButtonPressed += SearchListBoxMouseButtonPressed;
			searchListBox.MouseMove += SearchListBoxMouseMove;
			searchListBox.KeyDownEvent += SearchListBoxKeyDownEvent;
			searchListBox.MouseDoubleClick += SearchListBoxOnMouseDoubleClick;
			searchListBox.AllowMultiSelection = false;
			searchListBox.SetColors(colorSet);

			clearSearchFieldLabel.Visible = false;
			searchListBox.TopMargin = 5;
			searchListBox.BottomMargin = 5;
			searchListBox.DrawTopLine = false;
			searchListBox.DrawMarkingBorder = true;
			searchListBox.LeftMargin = 11;

			// Forwards wheel events so scrolling works when the pointer is over the control rather
			// than the list.
			MouseWheel += (sender, args) => searchListBox.SendMouseWheel(sender, args);
		}

		/// <summary>
		/// The caller's list is copied into initialItems, then the list is filled at once.
		/// </summary>
		public AddDataListBox(IList<AddDataListBoxItem> items, Func<string, IList<AddDataListBoxItem>> searchDelegate) : this()
		{
			this.items = new List<AddDataListBoxItem>();
			initialItems = new List<AddDataListBoxItem>(items);

			this.searchDelegate = searchDelegate;
			RefreshItemListAndSearch();
		}

		/// <summary>
		/// The list box reports -1 when nothing is selected.
		/// </summary>
		private bool HasSelection => searchListBox.SelectedIndex != -1;

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			base.OnPaintBackground(e);
			if (!this.CanPaintDocumentModel())
			{
				return;
			}

			// Frame 6 px wider on each side and 2 px taller top and bottom; a 200x20 box at
			// (20,10) gives a 212x24 rectangle at (14,8).
			var searchBoundingRectangle = new Rectangle(searchTextBox.Left - 6, searchTextBox.Top - 2, searchTextBox.Size.Width + 12, searchTextBox.Size.Height + 4);
			using (var pen = new Pen(Color.FromArgb(243, 243, 243)))
			{
				e.Graphics.DrawRectangle(pen, searchBoundingRectangle);
			}
		}

		/// <summary>
		/// Returns null when the selection lies outside `items`.
		/// </summary>
		private AddDataListBoxItem GetSelectedItem()
		{
			if (searchListBox.SelectedIndex < 0 || searchListBox.SelectedIndex >= items.Count)
			{
				return null;
			}

			return items[searchListBox.SelectedIndex];
		}

		/// <summary>
		/// Used when Return is pressed in the text box: runs the selected item's action, then
		/// closes the form.
		/// </summary>
		private void OnChangeExpression()
		{
			AddDataListBoxItem selectedItem = GetSelectedItem();
			if (selectedItem == null)
			{
				return;
			}

			selectedItem.PerformAction();
			ParentForm?.Close();
		}

		private void PerformSearch()
		{
			// Skips searches not triggered by user input, e.g. the Leave that follows Down moving
			// focus to the list.
			if (!searchTextBoxContainsUserData)
			{
				return;
			}

			string pattern = searchTextBox.Text;
			// Case-insensitive, so "sum" after "Sum" does not search again; the first call
			// compares with null and always proceeds.
			if (pattern.Equals(searchPattern, StringComparison.OrdinalIgnoreCase))
			{
				return;
			}

			searchPattern = pattern;

			try
			{
				Cursor.Current = Cursors.WaitCursor;
				RefreshItemListAndSearch();

				// Selects the first non-header row so Return acts on a real item; rows [header, A,
				// B] select index 1.
				if (!HasSelection && searchListBox.VirtualListSize > 0)
				{
					int i = 0;
					foreach (AddDataListBoxItem item in items)
					{
						if (!item.IsHeader)
						{
							searchListBox.SelectedIndex = i;
							return;
						}

						i++;
					}
				}
			}
			finally
			{
				// Restores the control's own cursor even if the refresh throws.
				Cursor.Current = Cursor;
			}
		}

		private void RefreshItemListAndSearch()
		{
			// Clears the selection first so an old index cannot point at a different row of the
			// new list.
			searchListBox.SelectedIndex = -1;
			IList<AddDataListBoxItem> matches = new List<AddDataListBoxItem>();

			try
			{
				// An ArgumentException from FindAll leaves matches empty.
				matches = new List<AddDataListBoxItem>(SearchableCollection.FindAll(searchTextBox.Text, initialItems));
			}
			catch (ArgumentException)
			{
				// Do nothing. User input irregular expression.
			}

			// Saved so the asynchronous callback can put local matches before the delegate's
			// results.
			preLibraryResult = new List<AddDataListBoxItem>(matches);
			UpdateList(matches);

			if (searchDelegate == null)
			{
				return;
			}

			// Without this service only the local matches are shown.
			var ident = AnalysisServices.GetService<ApplicationThread>();
			if (ident == null)
			{
				return;
			}

			string searchText = searchTextBox.Text;
			if (string.IsNullOrWhiteSpace(searchText))
			{
				return;
			}

			if (searchDelegate == null)
			{
				return;
			}

			// The delegate runs on a worker thread with the captured text; its result is
			// marshalled back to the UI thread with BeginInvoke.
			ident.SafeExecuteOnWorkerThread(
				"Search",
				() =>
				{
					IList<AddDataListBoxItem> result = searchDelegate.Invoke(searchText);
					BeginInvoke(
						new MethodInvoker(
							() =>
							{
								// The control may be closed while the search runs; then the result
								// is dropped.
								if (IsDisposed || !IsHandleCreated)
								{
									return;
								}

								// Reads preLibraryResult when the callback runs; UpdateList then
								// regroups the merged list by category.
								var newList = new List<AddDataListBoxItem>(preLibraryResult);
								newList.AddRange(result);
								UpdateList(newList);
							}));
				});
		}

		private void UpdateList(IList<AddDataListBoxItem> matches)
		{
			// Groups rows by category, keeping their order within each category.
			var allItems = new Dictionary<string, List<AddDataListBoxItem>>();
			foreach (AddDataListBoxItem item in matches)
			{
				if (!allItems.TryGetValue(item.Category, out List<AddDataListBoxItem> items))
				{
					items = new List<AddDataListBoxItem>();
					allItems[item.Category] = items;
				}

				items.Add(item);
			}

			var joinedList = new List<AddDataListBoxItem>();
			var keys = new List<string>(allItems.Keys);
			// Category order comes from AddDataCategories.CategoryComparer.
			keys.Sort(AddDataCategories.CategoryComparer);

			foreach (string category in keys)
			{
				// Every category except General gets a header row; with B and C in Files and A in
				// General, Files yields a header then B and C, while A appears with no header.
				if (category != AddDataCategories.General)
				{
					bool isSubheader = AddDataCategories.IsSubheader(category);
					joinedList.Add(
						new AddDataListBoxItemCategory(category, isSubheader));
				}

				foreach (AddDataListBoxItem item in allItems[category])
				{
					joinedList.Add(item);
				}
			}

			items = joinedList;
			// The list box is virtual: the count sizes it and Invalidate makes it pull rows
			// through SearchListBoxProvideVirtualItem.
			searchListBox.VirtualListSize = items.Count;
			searchListBox.Invalidate();
		}

		private void SearchListBoxKeyDownEvent(object sender, KeyEventArgs e)
		{
			// Up on the first row gives focus back to the text box and restores the last searched
			// pattern.
			if (e.KeyCode == Keys.Up && searchListBox.SelectedIndex == 0)
			{
				searchListBox.SelectedIndex = -1;
				searchTextBox.Text = searchPattern;
				searchTextBox.Focus();
			}
			else if (e.KeyCode == Keys.Return)
			{
				AddDataListBoxItem selectedItem = GetSelectedItem();
				if (selectedItem != null)
				{
					selectedItem.PerformAction();
					ParentForm?.Close();
				}
			}
			else if (e.KeyCode == Keys.Left)
			{
				searchTextBox.Focus();
			}
		}

		private void SearchListBoxMouseButtonPressed(object sender, MouseEventArgs e)
		{
			// Only a left click on an enabled row runs its action.
			if (e.Button != MouseButtons.Left)
			{
				return;
			}

			var didGetItem = TryGetItemAtIndex(searchListBox.GetIndexAtCursor(), out AddDataListBoxItem item);

			if (didGetItem && item.IsEnabled)
			{
				item.PerformAction();
				ParentForm?.Close();
			}
		}

		private void SearchListBoxMouseMove(object sender, MouseEventArgs e)
		{
			// Empty tooltip when the pointer is over no row.
			string toolTipText = string.Empty;
			if (TryGetItemAtIndex(searchListBox.GetIndexAtCursor(), out AddDataListBoxItem item))
			{
				toolTipText = item.GetToolTipText();
			}

			searchListBox.SetToolTip(toolTip, toolTipText);
		}

		/// <summary>
		/// Bounds-checked lookup shared by painting, clicks and hover.
		/// </summary>
		private bool TryGetItemAtIndex(int getIndexAtCursor, out AddDataListBoxItem item)
		{
			if (getIndexAtCursor < 0 || getIndexAtCursor >= items.Count)
			{
				item = null;
				return false;
			}

			item = items[getIndexAtCursor];
			return true;
		}

		private void SearchListBoxOnMouseDoubleClick(object sender, MouseEventArgs mouseEventArgs)
		{
			// Re-raises the double click on this control only when a row is selected.
			if (HasSelection)
			{
				OnMouseDoubleClick(mouseEventArgs);
			}
		}

		private void SearchListBoxProvideVirtualItem(object sender, VirtualListBoxProviderVirtualItemEventArgs e)
		{
			// Out-of-range indices are drawn with empty text.
			if (!TryGetItemAtIndex(e.Index, out AddDataListBoxItem item))
			{
				e.Text = string.Empty;
				return;
			}

			e.Text = item.Name;
			e.IsBoldWithCheckMark = false;
			e.IsSectionHeader = item.IsHeader;
			e.DrawLineAfterText = false;
			e.WidthOffset = 0;
			e.DrawRightArrow = false;
			e.Enabled = item.IsEnabled;
			e.Indentation = item.Indentation;

			// Sub-headers are drawn as disabled plain rows with a line after the text, not in
			// section-header style.
			if (item.IsSubheader)
			{
				e.IsSectionHeader = false;
				e.DrawLineAfterText = true;
				e.Enabled = false;
			}
		}

		private void SearchTextBoxEnter(object sender, EventArgs e)
		{
			searchTextBoxContainsUserData = true;
		}

		private void SearchTextBoxKeyDown(object sender, KeyEventArgs e)
		{
			// Down runs any pending search at once, moves focus to the list and selects row 0 if
			// nothing is selected; Handled stops the text box from processing the key.
			if (e.KeyCode == Keys.Down && searchTextBox.Focused)
			{
				PerformSearch();
				searchTextBoxContainsUserData = false;
				searchListBox.Focus();
				if (searchListBox.SelectedIndex < 0)
				{
					searchListBox.SelectedIndex = 0;
				}

				e.Handled = true;
			}
			else
			{
				// Any other key marks the text as user input; Return searches first so the
				// selection reflects the current text, then runs the selected item.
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
			// Empty text searches at once and hides the clear label; other text restarts the
			// debounce timer.
			if (string.IsNullOrEmpty(searchTextBox.Text))
			{
				searchTimer.Enabled = false;
				PerformSearch();
				clearSearchFieldLabel.Visible = false;
			}
			else
			{
				clearSearchFieldLabel.Visible = true;
				searchTimer.Start();
				searchTimer.Enabled = true;
			}
		}

		private void OnClearSearchFieldLabelClick(object sender, EventArgs e)
		{
			// Setting the text fires TextChanged, which takes the empty-text path.
			searchTextBox.Text = string.Empty;
		}

		private void OnClearSearchFieldLabelMouseEnter(object sender, EventArgs e)
		{
			clearSearchFieldLabel.ForeColor = Color.FromArgb(0, 136, 224);
		}

		private void OnClearSearchFieldLabelMouseLeave(object sender, EventArgs e)
		{
			clearSearchFieldLabel.ForeColor = Color.FromArgb(153, 153, 153);
		}

		private void SearchTimerTick(object sender, EventArgs e)
		{
			// One-shot: the timer stops itself before searching.
			searchTimer.Stop();
			searchTimer.Enabled = false;
			PerformSearch();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Designer code")]
		protected override void Dispose(bool disposing)
		{
			// components owns the timer and tooltip.
			if (disposing && components != null)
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
			components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(AddDataListBox));
			searchTextBox = new TextBox();
			searchTimer = new System.Windows.Forms.Timer(components);
			toolTip = new ToolTip(components);
			clearSearchFieldLabel = new Label();
			searchListBox = new VirtualListBox();
			SuspendLayout();
			// 
			// searchTextBox
			// 
			resources.ApplyResources(searchTextBox, "searchTextBox");
			searchTextBox.BackColor = Color.Lime;
			searchTextBox.BorderStyle = BorderStyle.None;
			searchTextBox.Name = "searchTextBox";
			searchTextBox.TextChanged += SearchTextBoxTextChanged;
			searchTextBox.Enter += SearchTextBoxEnter;
			searchTextBox.KeyDown += SearchTextBoxKeyDown;
			searchTextBox.Leave += SearchTextBoxLeave;
			// 
			// searchTimer
			// 
			searchTimer.Tick += SearchTimerTick;
			// 
			// clearSearchFieldLabel
			// 
			resources.ApplyResources(clearSearchFieldLabel, "clearSearchFieldLabel");
			clearSearchFieldLabel.BackColor = SystemColors.Window;
			clearSearchFieldLabel.ForeColor = Color.FromArgb(153, 153, 153);
			clearSearchFieldLabel.Name = "clearSearchFieldLabel";
			clearSearchFieldLabel.Click += OnClearSearchFieldLabelClick;
			clearSearchFieldLabel.MouseEnter += OnClearSearchFieldLabelMouseEnter;
			clearSearchFieldLabel.MouseLeave += OnClearSearchFieldLabelMouseLeave;
			// 
			// searchListBox
			// 
			searchListBox.AccessibleRole = AccessibleRole.ListItem;
			searchListBox.AllowMultiSelection = false;
			resources.ApplyResources(searchListBox, "searchListBox");
			searchListBox.BottomMargin = 0;
			searchListBox.DrawMarkingBorder = false;
			searchListBox.DrawTopLine = false;
			searchListBox.LeftMargin = 0;
			searchListBox.MultiSelectMode = false;
			searchListBox.Name = "searchListBox";
			searchListBox.RightMargin = 0;
			searchListBox.SelectedIndex = -1;
			searchListBox.SelectedIndices =
				(Elteno.Dxp.Data.IndexSet)(resources.GetObject("searchListBox.SelectedIndices"));
			searchListBox.TopIndex = 0;
			searchListBox.TopMargin = 2;
			searchListBox.VirtualListSize = 0;
			// 
			// AddDataListBox
			// 
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			BackColor = SystemColors.Window;
			Controls.Add(clearSearchFieldLabel);
			Controls.Add(searchListBox);
			Controls.Add(searchTextBox);
			Name = "AddDataListBox";
			ResumeLayout(false);
			PerformLayout();
		}
	}

	/// <summary>
	/// One row: category, display name, optional tooltip, action and an enabled check.
	/// </summary>
	[DoNotUseOutsideAssembly]
	class AddDataListBoxItem : INamable
	{
		private readonly string tooltipText;
		private readonly Action action;
		private readonly Func<bool> enabledFunc;

		public AddDataListBoxItem(string category, string name, Action action, Func<bool> enabledFunc) : this(category, name, null, action, enabledFunc)
		{
		}

		public AddDataListBoxItem(string category, string name, string tooltipText, Action action, Func<bool> enabledFunc)
		{
			Category = category;
			Name = name.StripAccessKeys();
			this.tooltipText = tooltipText;
			this.action = action;
			this.enabledFunc = enabledFunc;
		}

		/// <summary>
		/// Clicking the row clicks the menu item, and its enabled state follows the menu item's
		/// Enabled.
		/// </summary>
		public AddDataListBoxItem(string category, ToolStripMenuItem menuItem) : this(category, menuItem.Text, menuItem.PerformClick, () => menuItem.Enabled)
		{
			MenuItem = menuItem;
		}

		public string Category { get; private set; }

		/// <summary>
		/// Evaluated on every read, so it tracks current state.
		/// </summary>
		public bool IsEnabled => enabledFunc.Invoke();

		public virtual bool IsHeader
		{
			get { return false; }
		}

		public virtual bool IsSubheader
		{
			get { return false; }
		}

		public virtual int Indentation { get; set; }

		public string Name { get; private set; }

		/// <summary>
		/// Joins name and category with a space: "Sum" in "Math" gives "Sum Math".
		/// </summary>
		string INamable.Name
		{
			get { return Name + " " + Category; }
		}

		public ToolStripMenuItem MenuItem { get; set; }

		public string GetToolTipText()
		{
			// Falls back to Name when no tooltip text is set or it is whitespace.
			return !string.IsNullOrWhiteSpace(tooltipText) ? tooltipText : Name;
		}

		public void PerformAction()
		{
			// A null action does nothing.
			action?.Invoke();
		}
	}

	/// <summary>
	/// Header row whose name and category are both the category string, with an empty action and
	/// always enabled.
	/// </summary>
	[DoNotUseOutsideAssembly]
	class AddDataListBoxItemCategory : AddDataListBoxItem
	{
		private readonly bool isSubheader;

		public AddDataListBoxItemCategory(string category, bool isSubheader) : base(category, category, () => { }, delegate () { return true; })
		{
			this.isSubheader = isSubheader;
		}

		public override bool IsHeader
		{
			get { return true; }
		}

		public override bool IsSubheader
		{
			get { return isSubheader; }
		}
	}
}
