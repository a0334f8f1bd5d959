using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Forms.Data.Transformations.Common
{
	[DoNotUseOutsideAssembly]
	sealed class SimpleColumnSelector : UserControl
	{
		readonly List<Pair<string, ItemGetter>> itemGetters;
		bool allowNoneSelection;
		bool firstTabPress = true;
		bool allowExpression;
		string expression;
		bool autoSelecting;
		Predicate<IDataColumn> columnIncludePredicate;
		IDataTable dataTable;
		bool hideSelection;
		bool includeHierarchies;
		string searchPattern = String.Empty;
		bool selectWithMouseOver;
		bool showDataType;
		SwitchTab switchTab;
		bool textSearchBoxContainsUserData;
		bool updating;
		List<ListViewItem> virtualItems;
		private bool isNoneIncluded;

		IContainer components;
		System.Windows.Forms.Timer searchTimer;
		TextBox searchTextBox;
		DataGridView columnsDataGridView;
		DataGridViewTextBoxColumn nameColumn;

		public event EventHandler<EventArgs> ColumnSelectionChanged;
		public event EventHandler<EventArgs> ColumnSelectionClick;
		public event EventHandler<EventArgs> ColumnSelectionDoubleClick;
		public event EventHandler EscapePressed;

		public SimpleColumnSelector()
		{
			InitializeComponent();

			searchTimer.Interval = Math.Max(100, SystemInformation.MenuShowDelay);
			itemGetters = new List<Pair<string, ItemGetter>>();
			itemGetters.Add(new Pair<string, ItemGetter>(Forms.Properties.Resources.NameColumn, delegate(IDataColumn c) { return c.Properties.Name; }));
			columnsDataGridView.MouseClick += ColumnsListViewClick;
			columnsDataGridView.KeyDown += ColumnsListViewKeyDown;
			columnsDataGridView.KeyPress += ColumnsListViewKeyPress;
			columnsDataGridView.KeyUp += ColumnsListViewKeyUp;
			columnsDataGridView.MouseDoubleClick += ColumnsListViewDoubleClick;
			this.Load += SimpleColumnSelectorLoad;
			SetSearchText(searchTextBox.ContainsFocus);
			RefreshColumnList();
		}

		public bool AllowNoneSelection
		{
			get { return allowNoneSelection; }
			set { allowNoneSelection = value; }
		}

		public bool AllowExpression
		{
			get { return allowExpression; }
			set { allowExpression = value; }
		}

		public string Expression
		{
			get { return expression; }
			set { expression = value; }
		}

		public Predicate<IDataColumn> ColumnIncludePredicate
		{
			get { return columnIncludePredicate; }
			set
			{
				columnIncludePredicate = value;
				if (!updating)
					RefreshColumnList();
			}
		}

		public IDataTable DataTable
		{
			get { return dataTable; }
			set
			{
				if (dataTable == value)
					return;

				columnsDataGridView.RowCount = 0;
				dataTable = value;
				if (dataTable != null && !updating)
					RefreshColumnList();
			}
		}

		public bool HasSelection
		{
			get { return columnsDataGridView.SelectedRows.Count > 0; }
		}

		[Description("Gets or sets a value indicating whether to hide column selection.")]
		public bool HideSelection
		{
			get { return hideSelection; }
			set
			{
				hideSelection = value;
				SetSelectionVisibility(hideSelection);
			}
		}

		public bool IncludeHierarchies
		{
			get { return includeHierarchies; }
			set { includeHierarchies = value; }
		}

		public bool MultiSelection
		{
			get { return columnsDataGridView.MultiSelect; }
			set { columnsDataGridView.MultiSelect = value; }
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string SearchPattern
		{
			get { return searchPattern; }
			set
			{
				searchTextBox.Text = value;
				searchPattern = value;
				if (dataTable != null && !updating)
					RefreshColumnList();
			}
		}

		public bool SelectWithMouseOver
		{
			get { return selectWithMouseOver; }
			set { selectWithMouseOver = value; }
		}

		public bool ShowDataType
		{
			get { return showDataType; }
			set
			{
				showDataType = value;
				if (showDataType)
				{
					if (itemGetters.Count == 1 ||
						(itemGetters.Count > 1 && !itemGetters[1].First.Equals(Forms.Properties.Resources.DataTypeColumn)))
					{
						itemGetters.Insert(1, new Pair<string, ItemGetter>(
							Forms.Properties.Resources.DataTypeColumn, delegate(IDataColumn c) { return c.Properties.DataType.Name; }));
					}
				}
				else
				{
					if (itemGetters.Count > 1 &&	itemGetters[1].First.Equals(Forms.Properties.Resources.DataTypeColumn))
						itemGetters.RemoveAt(1);
				}
				UpdateColumnHeaders();
				RefreshColumnList();
			}
		}

		public SwitchTab SwitchTab
		{
			get { return switchTab; }
			set { switchTab = value; }
		}

		public void AddItemGetter(Pair<string, ItemGetter> itemGetter)
		{
			itemGetters.Add(itemGetter);
			UpdateColumnHeaders();
			RefreshColumnList();
		}

		public void BeginUpdate()
		{
			updating = true;
		}

		public void EndUpdate()
		{
			updating = false;
			RefreshColumnList();
		}

		public void FocusSearchTextBox()
		{
			searchTextBox.Focus();
		}

		public IList<ColumnSelectorItem> GetSelection()
		{
			List<ColumnSelectorItem> results = new List<ColumnSelectorItem>();
			foreach (DataGridViewRow row in columnsDataGridView.SelectedRows)
			{
				ListViewItem item = virtualItems[row.Index];
				results.Add((ColumnSelectorItem)item.Tag);
			}
			results.Reverse();
			return new Elteno.Dxp.Framework.ImmutableCollections.ImmutableList<ColumnSelectorItem>(results);
		}

		public IList<string> GetColumnSelection()
		{
			using (Timing.BeginBlock("SimpleColumnSelector.GetColumnSelection"))
			{
				List<string> results = new List<string>();
				foreach (DataGridViewRow row in columnsDataGridView.SelectedRows)
				{
					string value = (string)row.Cells[0].Value;
					results.Add(value);
				}
				results.Reverse();
				return results.AsReadOnly();
			}
		}

		public IList<int> GetSelectedIndexes()
		{
			List<int> indexes = new List<int>();
			foreach (DataGridViewRow row in columnsDataGridView.SelectedRows)
				indexes.Add(row.Index);
			indexes.Reverse();
			return indexes;
		}

		public ColumnSelectorItem GetFirstColumnSelectorItem()
		{
			return (ColumnSelectorItem)virtualItems[0].Tag;
		}

		public void SetSelectedIndexes(IList<int> indexes)
		{
			columnsDataGridView.SuspendLayout();
			columnsDataGridView.ClearSelection();
			foreach (int index in indexes)
			{
				if (index < columnsDataGridView.RowCount)
					columnsDataGridView[0, index].Selected = true;
			}
			columnsDataGridView.ResumeLayout();
		}

		public void RefreshColumnList()
		{			
			using (Timing.BeginBlock("RefreshColumnList"))
			{
				if (!IsDataInTable())
				{
					columnsDataGridView.RowCount = 0;
					return;
				}

				int selectionIndex = columnsDataGridView.SelectedRows.Count > 0 ? columnsDataGridView.SelectedRows[0].Index : 0;
				columnsDataGridView.SuspendLayout();
				UpdateColumnHeaders();

				try
				{
					string lowerPattern = searchPattern == null ? string.Empty : searchPattern.Trim();
					string pattern = ExpressionParser.FixColumnSearchExpression(lowerPattern);

					virtualItems = new List<ListViewItem>();

					List<IDataColumn> matchingColumns = new List<IDataColumn>(dataTable.FindAll(pattern));
					if (columnIncludePredicate != null)
						matchingColumns = matchingColumns.FindAll(columnIncludePredicate);

					isNoneIncluded = AllowNoneSelection && string.IsNullOrEmpty(lowerPattern);
					if (isNoneIncluded)
						AddNoneItem();

					foreach (IDataColumn column in matchingColumns)
					{						
						DataColumn internalColumn = column as DataColumn;
						
						if (internalColumn != null && internalColumn.Visible == false)
						{
							continue;
						}

						if (!IncludeHierarchies && column.Properties.HasPropertyValue("ColumnType") && (DataColumnType.Hierarchy == column.Properties.ColumnType))
							continue;
						else
							AddColumnItem(column);
					}
					if (AllowExpression)
					{
						if (this.expression == null)
							AddExpressionItem(string.Empty);
						else
							AddExpressionItem(this.expression);
					}
				}
				catch (System.ArgumentException)
				{
					// Ignore expression, most likely because user have written an invalid pattern
				}

				columnsDataGridView.RowCount = virtualItems.Count;
				int lastItemIndex = columnsDataGridView.RowCount - 1;

				if (lastItemIndex >= 0 && 0 < columnsDataGridView.SelectedRows.Count)
				{
					selectionIndex = selectionIndex > lastItemIndex ? lastItemIndex : selectionIndex;
					autoSelecting = true;
					this.Select(selectionIndex);
					autoSelecting = false;
				}
				columnsDataGridView.ResumeLayout();
			}			
		}

		private void ScrollToSelection()
		{
			if (columnsDataGridView.SelectedRows.Count > 0)
			{
				DataGridViewRow selectedRow = columnsDataGridView.SelectedRows[0];

				int displayedRowCount = columnsDataGridView.DisplayedRowCount(false);
				if (selectedRow.Index < displayedRowCount)
				{
					columnsDataGridView.FirstDisplayedScrollingRowIndex = 0;
				}
				else
				{
					columnsDataGridView.FirstDisplayedScrollingRowIndex = selectedRow.Index - (displayedRowCount / 2);
				}
			}
		}

		public void Select(int index)
		{
			if (index < columnsDataGridView.RowCount)
			{
				columnsDataGridView.SuspendLayout();
				columnsDataGridView.ClearSelection();
				columnsDataGridView[0, index].Selected = true;
				columnsDataGridView.ResumeLayout();
			}
		}

		public void Select(string columnName)
		{
			int index = 0;
			foreach (DataGridViewRow r in columnsDataGridView.Rows)
			{
				if (((string)r.Cells[0].Value).CompareTo(columnName) == 0)
				{
					Select(index);
					return;
				}
				index++;
			}
		}

		public void SelectExpressionItem()
		{
			this.Select(columnsDataGridView.Rows.Count - 1);
		}

		[DoNotUseOutsideAssembly]
		internal void ResetSearchPattern()
		{
			searchPattern = string.Empty;
			SetSearchText(false);
			columnsDataGridView.Focus();
			RefreshColumnList();
		}

		void AddNoneItem()
		{
			ListViewItem item = new ListViewItem(Forms.Properties.Resources.NoneString);
			item.Tag = ColumnSelectorItem.CreateNone();
			for (int i = 1; i < itemGetters.Count; i++)
			{
				item.SubItems.Add(string.Empty);
			}
			virtualItems.Add(item);
		}

		void AddColumnItem(IDataColumn dataColumn)
		{
			ListViewItem item = new ListViewItem(itemGetters[0].Second(dataColumn));
			item.Tag = ColumnSelectorItem.CreateColumn(dataColumn, new QualifiedName(dataColumn.Properties.Name, dataTable.Name));
			for (int i = 1; i < itemGetters.Count; i++)
			{
				item.SubItems.Add(itemGetters[i].Second(dataColumn));
			}
			virtualItems.Add(item);
		}

		void AddExpressionItem(string expr)
		{
			ListViewItem item = new ListViewItem(Forms.Properties.Resources.CustomExpression);
			item.Tag = ColumnSelectorItem.CreateExpression(expr);
			for (int i = 1; i < itemGetters.Count; i++)
			{
				item.SubItems.Add(string.Empty);
			}
			virtualItems.Add(item);
		}

		void DoInteractiveSearch(string pattern)
		{
			try
			{
				// indicate to user that a delayed search task is being performed:
				if (searchPattern != pattern)
				{
					Cursor.Current = Cursors.WaitCursor;
					searchPattern = pattern;

					if (!updating)
						RefreshColumnList();
				}
			}
			finally
			{
				Cursor.Current = Cursor;
			}
		}

		bool IsDataInTable()
		{
			if (dataTable == null)
				return false;

			if (dataTable.ColumnCount < 1)
				return false;

			return true;
		}

		void OnEscapePressed()
		{
			if (EscapePressed != null)
				EscapePressed(this, EventArgs.Empty);
		}

		void RetrieveSearchText()
		{
			if (textSearchBoxContainsUserData)
				DoInteractiveSearch(searchTextBox.Text);
		}

		void SetSearchText(bool hasFocus)
		{
			if (searchPattern.Length == 0 && !hasFocus)
			{
				textSearchBoxContainsUserData = false;
				searchTextBox.Text = Forms.Properties.Resources.TypeToSearch;
				searchTextBox.ForeColor = GlobalColors.Frame.ToColor();
			}
			else
			{
				textSearchBoxContainsUserData = true;
				searchTextBox.Text = searchPattern;
				searchTextBox.ForeColor = Color.Black;
			}
		}

		void SetSelectionVisibility(bool hide)
		{
			if (hide)
			{
				columnsDataGridView.DefaultCellStyle.SelectionBackColor = SystemColors.Window;
				columnsDataGridView.DefaultCellStyle.SelectionForeColor = SystemColors.ControlText;
				
			}
			else
			{
				columnsDataGridView.DefaultCellStyle.SelectionBackColor = SystemColors.Highlight;
				columnsDataGridView.DefaultCellStyle.SelectionForeColor = SystemColors.HighlightText;
				
			}
		}

		void SimpleColumnSelectorEnabledChanged(object sender, EventArgs e)
		{
			if (!hideSelection)
				SetSelectionVisibility(!Enabled);
		}

		void SimpleColumnSelectorLoad(object sender, EventArgs e)
		{
			SetSelectionVisibility(hideSelection || !Enabled);
			ScrollToSelection();
			this.EnabledChanged += SimpleColumnSelectorEnabledChanged;
		}

		void UpdateColumnHeaders()
		{
			columnsDataGridView.SuspendLayout();
			columnsDataGridView.Columns.Clear();
			foreach (Pair<string, ItemGetter> getter in itemGetters)
			{
				columnsDataGridView.Columns.Add(getter.First, getter.First);
			}
			columnsDataGridView.ColumnHeadersVisible = (1 < columnsDataGridView.Columns.Count);
			columnsDataGridView.ResumeLayout();
		}

		void ColumnsDataGridViewCellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
		{
			string itemText = GetItemText(e.RowIndex, e.ColumnIndex);
			e.Value = itemText;
		}

		void ColumnsDataGridViewCellTooltipNeeded(object sender, DataGridViewCellToolTipTextNeededEventArgs e)
		{
			string itemText = GetItemText(e.RowIndex, e.ColumnIndex);
			e.ToolTipText = itemText;
		}

		string GetItemText(int rowIndex, int columnIndex)
		{
			if (rowIndex < 0 || rowIndex >= virtualItems.Count || columnIndex < 0 || columnIndex >= itemGetters.Count)
			{
				return null;
			}

			return virtualItems[rowIndex].SubItems[columnIndex].Text;
		}

		void ColumnsListViewClick(object sender, MouseEventArgs e)
		{
			if (e != null)
			{
				DataGridView.HitTestInfo hit = columnsDataGridView.HitTest(e.X, e.Y);
				if (hit == null || hit.Type == DataGridViewHitTestType.ColumnHeader)
					return;
			}
			EventHandler<EventArgs> handler = ColumnSelectionClick;
			if (handler != null)
				handler(this, e);
		}

		void ColumnsListViewDoubleClick(object sender, MouseEventArgs e)
		{
			DataGridView.HitTestInfo hit = columnsDataGridView.HitTest(e.X, e.Y);
			if (hit == null || hit.Type == DataGridViewHitTestType.ColumnHeader)
				return;

			EventHandler<EventArgs> handler = ColumnSelectionDoubleClick;
			if (handler != null)
				handler(this, e);
		}

		void ColumnsListViewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Enter)
			{
				if (ColumnSelectionClick != null)
					ColumnSelectionClick(this, EventArgs.Empty);
				e.Handled = true;
			}
			Focus();
			if (e.KeyCode == Keys.Escape)
				OnEscapePressed();
		}

		void ColumnsListViewKeyPress(object sender, KeyPressEventArgs e)
		{
			if (!char.IsControl(e.KeyChar))
			{
				if (textSearchBoxContainsUserData == true)
				{
					searchTextBox.Text += e.KeyChar.ToString();
				}
				else
				{
					textSearchBoxContainsUserData = true;
					searchTextBox.ForeColor = Color.Black;
					searchTextBox.Text = new string(e.KeyChar, 1);
				}
			}

			if (e.KeyChar == (char)Keys.Back && textSearchBoxContainsUserData == true)
			{
				if (!string.IsNullOrEmpty(searchTextBox.Text))
				{
					searchTextBox.Text = searchTextBox.Text.Substring(0, searchTextBox.Text.Length - 1);
				}
			}
		}

		void ColumnsListViewKeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Tab)
			{
				if (firstTabPress)
				{
					firstTabPress = false;
					return;
				}
				if (switchTab != null)
				{
					searchTextBox.Focus();
					switchTab();
					e.Handled = true;
					firstTabPress = true;
				}
			}
		}

		void ColumnsListViewMouseMove(object sender, MouseEventArgs e)
		{
			if (SelectWithMouseOver)
			{
				DataGridView.HitTestInfo hit = columnsDataGridView.HitTest(e.X, e.Y);
				if (hit != null && hit.RowIndex >= 0)
				{
					Select(hit.RowIndex);
				}
			}
		}

		void ColumnsListViewSelectedIndexChanged(object sender, EventArgs e)
		{
			EventHandler<EventArgs> handler = ColumnSelectionChanged;
			bool isSelectingProgrammatically = autoSelecting && SelectWithMouseOver;
			if (handler != null && !isSelectingProgrammatically)
				handler(this, e);
		}

		void SearchTextBoxEnter(object sender, EventArgs e)
		{
			SetSearchText(true);
		}

		void SearchTextBoxKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
			{
				DoInteractiveSearch(string.Empty);
				SetSearchText(searchTextBox.ContainsFocus);
				e.Handled = true;
				e.SuppressKeyPress = true;
				OnEscapePressed();
			}
			else if (e.KeyCode == Keys.Down)
			{
				firstTabPress = false;
				columnsDataGridView.Focus();
			}
			else if (e.KeyCode == Keys.Return && columnsDataGridView.SelectedRows.Count > 0)
			{
				ColumnsListViewClick(this, null);
			}
		}

		void SearchTextBoxLeave(object sender, EventArgs e)
		{
			RetrieveSearchText();
			SetSearchText(false);
		}

		void SearchTextBoxTextChanged(object sender, EventArgs e)
		{
			searchTimer.Stop();
			searchTimer.Start();
			searchTimer.Enabled = true;
		}

		void SearchTimerTick(object sender, EventArgs e)
		{
			searchTimer.Stop();
			searchTimer.Enabled = false;
			RetrieveSearchText();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		void InitializeComponent()
		{
			components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(SimpleColumnSelector));
			searchTimer = new System.Windows.Forms.Timer(components);
			searchTextBox = new TextBox();
			columnsDataGridView = new DataGridView();
			nameColumn = new DataGridViewTextBoxColumn();
			((ISupportInitialize)columnsDataGridView).BeginInit();
			this.SuspendLayout();
			// 
			// searchTimer
			// 
			searchTimer.Tick += SearchTimerTick;
			// 
			// searchTextBox
			// 
			resources.ApplyResources(searchTextBox, "searchTextBox");
			searchTextBox.Name = "searchTextBox";
			searchTextBox.TextChanged += SearchTextBoxTextChanged;
			searchTextBox.KeyDown += SearchTextBoxKeyDown;
			searchTextBox.Leave += SearchTextBoxLeave;
			searchTextBox.Enter += SearchTextBoxEnter;
			// 
			// columnsDataGridView
			// 
			columnsDataGridView.AllowUserToAddRows = false;
			columnsDataGridView.AllowUserToDeleteRows = false;
			columnsDataGridView.AllowUserToResizeRows = false;
			columnsDataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			columnsDataGridView.BackgroundColor = SystemColors.Window;
			columnsDataGridView.BorderStyle = BorderStyle.Fixed3D;
			columnsDataGridView.CausesValidation = false;
			columnsDataGridView.CellBorderStyle = DataGridViewCellBorderStyle.None;
			columnsDataGridView.ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
			columnsDataGridView.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
			columnsDataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			columnsDataGridView.ColumnHeadersVisible = false;
			columnsDataGridView.Columns.AddRange(new DataGridViewColumn[] { nameColumn });
			resources.ApplyResources(columnsDataGridView, "columnsDataGridView");
			columnsDataGridView.Name = "columnsDataGridView";
			columnsDataGridView.ReadOnly = true;
			columnsDataGridView.RowHeadersVisible = false;
			columnsDataGridView.RowTemplate.Height = 16;
			columnsDataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			columnsDataGridView.StandardTab = true;
			columnsDataGridView.VirtualMode = true;
			columnsDataGridView.MouseMove += ColumnsListViewMouseMove;
			columnsDataGridView.CellValueNeeded += ColumnsDataGridViewCellValueNeeded;
			columnsDataGridView.SelectionChanged += ColumnsListViewSelectedIndexChanged;
			columnsDataGridView.CellToolTipTextNeeded += ColumnsDataGridViewCellTooltipNeeded;
			// 
			// nameColumn
			// 
			resources.ApplyResources(nameColumn, "nameColumn");
			nameColumn.Name = "nameColumn";
			nameColumn.ReadOnly = true;
			// 
			// SimpleColumnSelector
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(columnsDataGridView);
			this.Controls.Add(searchTextBox);
			this.MinimumSize = new Size(110, 97);
			this.Name = "SimpleColumnSelector";
			((ISupportInitialize)columnsDataGridView).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		internal abstract class ColumnSelectorItem
		{
			public static ColumnSelectorItem CreateNone()
			{
				return new NoneItem();
			}

			public static ColumnSelectorItem CreateColumn(IDataColumn column, QualifiedName qualifiedColumnName)
			{
				return new DataColumnItem(column, qualifiedColumnName);
			}

			public static ColumnSelectorItem CreateExpression(string expression)
			{
				return new ExpressionItem(expression);
			}

			public abstract bool IsNone { get; }

			public abstract bool IsColumn { get; }

			public abstract bool IsExpression { get; }

			public QualifiedName QualifiedColumnName
			{
				get { return IsNone ? null : ((DataColumnItem)this).QualifiedColumnName; }
			}

			public IDataColumn Column
			{
				get { return IsNone ? null : ((DataColumnItem)this).Column; }
			}

			public string Expression
			{
				get { return ((ExpressionItem)this).Expression; }
				set { ((ExpressionItem)this).Expression = value; }
			}

			private class NoneItem : ColumnSelectorItem
			{
				public override bool IsNone
				{
					get
					{
						return true;
					}
				}

				public override bool IsColumn
				{
					get
					{
						return false;
					}
				}

				public override bool IsExpression
				{
					get
					{
						return false;
					}
				}
			}

			private class DataColumnItem : ColumnSelectorItem
			{
				private readonly QualifiedName qualifiedColumnName;
				private readonly IDataColumn column;

				public DataColumnItem(IDataColumn column, QualifiedName qualifiedColumnName)
				{
					Robustness.ValidateArgumentNotNull("column", column);

					this.column = column;
					this.qualifiedColumnName = qualifiedColumnName;
				}

				public override bool IsNone
				{
					get { return false; }
				}

				public override bool IsColumn
				{
					get { return true; }
				}

				public override bool IsExpression
				{
					get { return false; }
				}

				public QualifiedName QualifiedColumnName
				{
					get { return qualifiedColumnName; }
				}

				public IDataColumn Column
				{
					get { return column; }
				}
			}

			private class ExpressionItem : ColumnSelectorItem
			{
				private string expression;

				public ExpressionItem(string expression)
				{
					this.expression = expression;
				}

				public override bool IsNone
				{
					get { return false; }
				}

				public override bool IsColumn
				{
					get { return false; }
				}

				public override bool IsExpression
				{
					get { return true; }
				}

				public string Expression
				{
					get { return expression; }
					set { expression = value; }
				}
			}
		}
	}
}
