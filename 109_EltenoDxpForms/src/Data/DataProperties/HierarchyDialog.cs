/*
 * A modal dialog for defining or editing a hierarchy: an ordered list of columns from one data
 * table, where a level may carry a time level. The constructor selects a table, restricts the
 * column selector to simple non-cube columns, and may fill the level list from a parsed hierarchy
 * expression or from given level data. Add, remove and move handlers edit the list, and each one
 * refreshes the selector's exclude filter and the button states. The name is checked on every
 * edit, and the result of that check gates the OK button. Callers read HierarchyName,
 * HierarchyParts or Expression once the dialog closes with OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals.SelectColumns;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Hierarchies;
using Elteno.Dxp.Forms.Data.Transformations.Common;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.DataProperties
{
	internal sealed class HierarchyDialog : Form
	{
		/// <summary>
		/// True when creating a hierarchy; false when editing one, which lets the original name
		/// pass validation and changes the title.
		/// </summary>
		private readonly bool newMode;

		/// <summary>
		/// Cached result of the last ValidateHierarchyName call, read by UpdateButtonState and
		/// OkButton_Click so they do not re-run validation.
		/// </summary>
		private bool nameValidationResult = true;
		/// <summary>
		/// Set only by the first HierarchyName assignment, so later edits in the text box do not
		/// move it.
		/// </summary>
		private string originalName;

		private IContainer components;
		private Button cancelButton;
		private Button okButton;
		private Button helpButton;
		private Button moveDownButton;
		private Button moveUpButton;
		private Button removeButton;
		private Button addButton;
		private DataViewColumnSelector dataViewColumnSelector;
		private TextBox nameTextBox;
		private ToolTipListBox hierarchyListBox;
		private Label label2;
		private Label label3;
		private Label label1;
		private TableSelector tableSelector;
		private Panel panel1;
		private DxpHelpProvider helpProvider;
		private TableLayoutPanel layoutPanel;
		private Panel hierarchyPanel;
		private Panel buttonsPanel;
		private Panel availablePanel;
		private ErrorProvider generalErrorProvider;

		public HierarchyDialog(DataManager dataManager, DataTable selectedTable, bool allowTableChange)
			: this(dataManager, selectedTable, true, allowTableChange, null, null)
		{
		}

		public HierarchyDialog(DataManager dataManager, DataTable selectedTable, bool newMode, bool allowTableChange, string hierarchyExpression)
			: this(dataManager, selectedTable, newMode, allowTableChange, hierarchyExpression, null)
		{
		}

		public HierarchyDialog(DataManager dataManager, DataTable selectedTable, bool newMode, bool allowTableChange, List<HierarchyData> hierarchyData)
			: this(dataManager, selectedTable, newMode, allowTableChange, null, hierarchyData)
		{
		}

		private HierarchyDialog(DataManager dataManager, DataTable selectedTable, bool newMode, bool allowTableChange, string hierarchyExpression, List<HierarchyData> hierarchyData)
			: this()
		{
			this.newMode = newMode;

			if (!string.IsNullOrEmpty(hierarchyExpression))
			{
				// Pre-fills the name from the expression's alias; this also records it as
				// originalName for edit-mode validation.
				HierarchyName = HierarchyExpressionParsed.Create(hierarchyExpression).Alias;
			}

			// The selector ends up visible only when all three hold: new mode, more than one
			// table, and allowTableChange; for example, edit mode with five tables keeps it
			// hidden.
			bool doAllowTableChange = newMode && dataManager.Tables.Count > 1;
			tableSelector.Visible = doAllowTableChange;
			tableSelector.Initialize(dataManager.Tables);
			// Falls back to the active page's table, then to the default table, when the caller
			// passes no table.
			var def = dataManager.Context.GetService<Elteno.Dxp.Application.Document>().PageManager.ActiveTable ?? dataManager.Tables.DefaultTableReference;
			tableSelector.SelectedItem = selectedTable ?? def;

			// Offers only columns whose data type is simple; real data columns that are cube
			// measures or named sets (static or dynamic) are also hidden.
			dataViewColumnSelector.ColumnIncludePredicate = column =>
			{
				var b = true;
				var dataColumn = column as DataColumn;
				if (dataColumn != null)
				{
					b = !dataColumn.Values.IsCubeMeasure && !dataColumn.Values.IsNamedSet && !dataColumn.Values.IsDynamicNamedSet;
				}
				return column.Properties.DataType.IsSimple && b;
			};

			if (doAllowTableChange)
			{
				tableSelector.Visible = allowTableChange;
			}

			hierarchyListBox.SelectionMode = SelectionMode.MultiExtended;

			var headerToColumnMap = new Dictionary<string, string>();
			headerToColumnMap.Add("Name", Resources.NameColumn);
			dataViewColumnSelector.SetColumnProperties(headerToColumnMap);

			if (newMode)
			{
				// Replaces the designer's default text with a name that does not clash with the
				// selected table's columns.
				nameTextBox.Text = DataTable.Columns.CreateUniqueName(nameTextBox.Text);
				nameTextBox.Select();
			}
			else
			{
				Text = Resources.HierarchyDialog_EditTitle;
			}

			if (hierarchyExpression != null)
			{
				var data = new List<HierarchyData>();

				// Parsing happens after the table is chosen, because
				// TableSelector_SelectedIndexChanged empties the level list.
				var hierarchyExpressionParsed = HierarchyExpressionParsed.Create(hierarchyExpression);
				if (!hierarchyExpressionParsed.IsValid)
				{
					throw new ExpressionParseException(hierarchyExpressionParsed.ErrorMessage);
				}
				foreach (ColumnExpressionParsed levelExpression in hierarchyExpressionParsed.LevelExpressions)
				{
					// A level with exactly one method name is read as a time level. The name is
					// matched case-insensitively against the TimeHierarchyLevel names, and a name
					// matching none of them gives Other.
					if (levelExpression.MethodNames.Count == 1)
					{	// It is a time hierarchy
						var timeLevel = TimeHierarchyLevel.Other;
						foreach (var levelName in Enum.GetNames(typeof(TimeHierarchyLevel)))
						{
							if (levelName.Equals(new List<string>(levelExpression.MethodNames)[0], StringComparison.OrdinalIgnoreCase))
							{
								timeLevel = (TimeHierarchyLevel)Enum.Parse(typeof(TimeHierarchyLevel), levelName);
								break;
							}
						}

						data.Add(new HierarchyData(levelExpression.FirstColumnNameQualified.Name, timeLevel));
					}
					else
					{
						data.Add(new HierarchyData(levelExpression.FirstColumnNameQualified.Name));
					}
				}
				// The parsed levels take the place of any hierarchyData, so both inputs feed the
				// same loop below.
				hierarchyData = data;
			}

			if (hierarchyData != null)
			{
				foreach (HierarchyData item in hierarchyData)
				{
					// Levels whose column is missing from the selected table are dropped without
					// notice.
					if (tableSelector.SelectedItem.Columns.Contains(item.ColumnName))
					{
						if (item.HasLevel)
						{
							hierarchyListBox.Items.Add(new TimeHierarchyDataViewItem(DataTable, DataTable.Columns[item.ColumnName], item.TimeLevel));
						}
						else
						{
							hierarchyListBox.Items.Add(new DataColumnDataTableItem(DataTable, DataTable.Columns[item.ColumnName], new QualifiedName(item.ColumnName, DataTable.Name), null));
						}
					}
				}
				// Hides the columns already in the list from the selector so they cannot be added
				// twice.
				UpdateExcludeFilter();
			}
		}

		private HierarchyDialog()
		{
			InitializeComponent();
		}

		public DataTable DataTable
		{
			get { return (DataTable)tableSelector.SelectedItem; }
		}

		public string HierarchyName
		{
			get { return nameTextBox.Text; }
			set
			{
				if (originalName == null)
				{
					originalName = value;
				}
				nameTextBox.Text = value;
			}
		}

		public string Expression
		{
			// Builds the expression from the current name and the list order, so it reflects the
			// dialog at the moment it is read.
			get { return HierarchyData.GetExpression(HierarchyName, HierarchyParts); }
		}

		internal IList<HierarchyData> HierarchyParts
		{
			get
			{
				// Converts list items back to HierarchyData in display order; items of any other
				// type contribute nothing.
				var list = new List<HierarchyData>();
				foreach (object item in hierarchyListBox.Items)
				{
					var timeHierarchyItem = item as TimeHierarchyDataViewItem;
					var dataColumnItem = item as DataColumnDataTableItem;

					if (timeHierarchyItem != null)
					{
						list.Add(new HierarchyData(timeHierarchyItem.Column.Properties.Name, timeHierarchyItem.Level));
					}

					if (dataColumnItem != null)
					{
						list.Add(new HierarchyData(dataColumnItem.Column.Properties.Name));
					}
				}
				return list;
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			AccessKeyHelper.HandleDuplicateAndMissingAccessKeysExceptSpecified(this);
			base.OnLoad(e);
		}

		private void UpdateButtonState()
		{
			// Move up is disabled while the first row is selected and move down while the last row
			// is, so no selection can be pushed past either end.
			moveUpButton.Enabled = hierarchyListBox.SelectedIndices.Count > 0 && !hierarchyListBox.SelectedIndices.Contains(0);
			moveDownButton.Enabled = hierarchyListBox.SelectedIndices.Count > 0 && !hierarchyListBox.SelectedIndices.Contains(hierarchyListBox.Items.Count - 1);
			removeButton.Enabled = hierarchyListBox.SelectedItems.Count > 0;
			addButton.Enabled = dataViewColumnSelector.HasSelection;

			// OK needs at least one level and a name that passed the last validation.
			okButton.Enabled = hierarchyListBox.Items.Count > 0 && nameValidationResult;
		}

		private void NameTextBox_Validating(object sender, CancelEventArgs e)
		{
			// The trimmed text is what gets validated and what HierarchyName later returns.
			nameTextBox.Text = nameTextBox.Text.Trim();
			nameValidationResult = ValidateHierarchyName();
			e.Cancel = !nameValidationResult;
		}

		private bool ValidateHierarchyName()
		{
			// Clears any earlier error first, so only the rule that fails now is shown.
			generalErrorProvider.SetError(nameTextBox, string.Empty);

			if (nameTextBox.Text.Length == 0)
			{
				generalErrorProvider.SetError(nameTextBox, Resources.ColumnNameCannotBeEmpty);
				return false;
			}

			if (!NameString.IsValidName(nameTextBox.Text))
			{
				generalErrorProvider.SetError(nameTextBox, Resources.ColumnNameInvalid);
				return false;
			}

			// In edit mode, keeping the original name in any letter case passes without the
			// uniqueness check; for example, renaming "Geo" to "GEO" is accepted.
			if (!newMode && nameTextBox.Text.ToUpperInvariant().EqualsOrdinal(originalName.ToUpperInvariant()))
			{
				return true;
			}

			if (DataTable != null && !DataTable.Columns.IsValidName(nameTextBox.Text))
			{
				generalErrorProvider.SetError(nameTextBox, Resources.ColumnNameAlreadyExists);
				return false;
			}

			return true;
		}

		private void NameTextBox_TextChanged(object sender, EventArgs e)
		{
			nameValidationResult = ValidateHierarchyName();
			UpdateButtonState();
		}

		private void OkButton_Click(object sender, EventArgs e)
		{
			if (!nameValidationResult)
			{
				// okButton.DialogResult is OK in the designer, so setting None here keeps the
				// dialog open when the name is invalid.
				DialogResult = DialogResult.None;
				return;
			}

			DialogResult = DialogResult.OK;
			Close();
		}

		private void HelpButton_Click(object sender, EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		private void AddButton_Click(object sender, EventArgs e)
		{
			hierarchyListBox.BeginUpdate();
			foreach (DataTableItem item in dataViewColumnSelector.GetSelectedItems())
			{
				hierarchyListBox.Items.Add(item);
			}
			hierarchyListBox.EndUpdate();
			UpdateExcludeFilter();
			UpdateButtonState();
		}

		private void RemoveButton_Click(object sender, EventArgs e)
		{
			hierarchyListBox.BeginUpdate();
			// Always removes the first selected index, because each removal shifts the indices of
			// the rows after it.
			while (hierarchyListBox.SelectedIndices.Count > 0)
			{
				hierarchyListBox.Items.Remove(hierarchyListBox.Items[hierarchyListBox.SelectedIndices[0]]);
			}
			hierarchyListBox.EndUpdate();
			UpdateExcludeFilter();
			UpdateButtonState();
		}

		private void DataViewColumnSelector_ColumnSelectionDoubleClick(object sender, EventArgs e)
		{
			AddButton_Click(sender, e);
		}

		private void HierarchyListBox_DoubleClick(object sender, EventArgs e)
		{
			RemoveButton_Click(sender, e);
		}

		private void MoveUpButton_Click(object sender, EventArgs e)
		{
			// The indices are copied first because clearing the selection below empties
			// SelectedIndices.
			var selectedIndices = new List<int>();
			foreach (int index in hierarchyListBox.SelectedIndices)
			{
				selectedIndices.Add(index);
			}

			hierarchyListBox.BeginUpdate();
			hierarchyListBox.SelectedIndices.Clear();
			// Ascending order lets a block move together; for example, selected 1 and 2 swap with
			// 0 and then 1, leaving 0 and 1 selected.
			foreach (int index in selectedIndices)
			{
				if (index > 0)
				{
					object first = hierarchyListBox.Items[index];
					object second = hierarchyListBox.Items[index - 1];
					hierarchyListBox.Items[index] = second;
					hierarchyListBox.Items[index - 1] = first;
					hierarchyListBox.SelectedIndices.Add(index - 1);
				}
			}
			hierarchyListBox.EndUpdate();
			hierarchyListBox.Invalidate();
			UpdateButtonState();
		}

		private void MoveDownButton_Click(object sender, EventArgs e)
		{
			var selectedIndices = new List<int>();
			foreach (int index in hierarchyListBox.SelectedIndices)
			{
				selectedIndices.Add(index);
			}

			hierarchyListBox.BeginUpdate();
			hierarchyListBox.SelectedIndices.Clear();
			selectedIndices.Reverse(); // start with the last, since we are moving them down
			// For example, selected 0 and 1 are handled as 1 then 0, which ends with 1 and 2
			// selected.
			foreach (int index in selectedIndices)
			{
				if (index < hierarchyListBox.Items.Count - 1)
				{
					object first = hierarchyListBox.Items[index];
					object second = hierarchyListBox.Items[index + 1];
					hierarchyListBox.Items[index] = second;
					hierarchyListBox.Items[index + 1] = first;
				}
				hierarchyListBox.SelectedIndices.Add(index + 1);
			}
			hierarchyListBox.EndUpdate();
			hierarchyListBox.Invalidate();
			UpdateButtonState();
		}

		private void HierarchyListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateButtonState();
		}

		private void DataViewColumnSelector_ColumnSelectionChanged(object sender, EventArgs e)
		{
			UpdateButtonState();
		}

		private void TableSelector_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Clearing DataTable and the search pattern before assigning the new table resets the
			// selector's state from the old table.
			dataViewColumnSelector.DataTable = null;
			dataViewColumnSelector.ResetSearchPattern();
			dataViewColumnSelector.DataTable = tableSelector.SelectedItem;
			// Levels belong to the old table, so they are discarded; the name is then rechecked
			// against the new table's columns.
			hierarchyListBox.Items.Clear();
			nameValidationResult = ValidateHierarchyName();
			UpdateExcludeFilter();
			UpdateButtonState();
		}

		private void UpdateExcludeFilter()
		{
			// Casting assumes every list item is a DataTableItem, which holds for the items the
			// Add and constructor paths insert.
			var items = new List<DataTableItem>();
			foreach (object item in hierarchyListBox.Items)
			{
				items.Add((DataTableItem)item);
			}
			dataViewColumnSelector.SetFilter(items);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout: the form's AutoValidate mode lets focus leave the name box on invalid
		/// input, and validation state is tracked through nameValidationResult instead.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			var resources = new ComponentResourceManager(typeof(HierarchyDialog));
			cancelButton = new Button();
			okButton = new Button();
			helpButton = new Button();
			addButton = new Button();
			removeButton = new Button();
			moveUpButton = new Button();
			moveDownButton = new Button();
			label1 = new Label();
			label2 = new Label();
			hierarchyListBox = new ToolTipListBox();
			nameTextBox = new TextBox();
			label3 = new Label();
			panel1 = new Panel();
			layoutPanel = new TableLayoutPanel();
			hierarchyPanel = new Panel();
			availablePanel = new Panel();
			dataViewColumnSelector = new DataViewColumnSelector();
			buttonsPanel = new Panel();
			tableSelector = new TableSelector();
			helpProvider = new DxpHelpProvider();
			generalErrorProvider = new ErrorProvider(components);
			panel1.SuspendLayout();
			layoutPanel.SuspendLayout();
			hierarchyPanel.SuspendLayout();
			availablePanel.SuspendLayout();
			buttonsPanel.SuspendLayout();
			((ISupportInitialize)generalErrorProvider).BeginInit();
			SuspendLayout();
			// 
			// cancelButton
			// 
			resources.ApplyResources(cancelButton, "cancelButton");
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Name = "cancelButton";
			helpProvider.SetShowHelp(cancelButton, (bool)resources.GetObject("cancelButton.ShowHelp"));
			cancelButton.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			resources.ApplyResources(okButton, "okButton");
			okButton.DialogResult = DialogResult.OK;
			okButton.Name = "okButton";
			helpProvider.SetShowHelp(okButton, (bool)resources.GetObject("okButton.ShowHelp"));
			okButton.UseVisualStyleBackColor = true;
			okButton.Click += new EventHandler(OkButton_Click);
			// 
			// helpButton
			// 
			resources.ApplyResources(helpButton, "helpButton");
			helpButton.Name = "helpButton";
			helpProvider.SetShowHelp(helpButton, (bool)resources.GetObject("helpButton.ShowHelp"));
			helpButton.UseVisualStyleBackColor = true;
			helpButton.Click += new EventHandler(HelpButton_Click);
			// 
			// addButton
			// 
			resources.ApplyResources(addButton, "addButton");
			addButton.Name = "addButton";
			helpProvider.SetShowHelp(addButton, (bool)resources.GetObject("addButton.ShowHelp"));
			addButton.UseVisualStyleBackColor = true;
			addButton.Click += new EventHandler(AddButton_Click);
			// 
			// removeButton
			// 
			resources.ApplyResources(removeButton, "removeButton");
			removeButton.Name = "removeButton";
			helpProvider.SetShowHelp(removeButton, (bool)resources.GetObject("removeButton.ShowHelp"));
			removeButton.UseVisualStyleBackColor = true;
			removeButton.Click += new EventHandler(RemoveButton_Click);
			// 
			// moveUpButton
			// 
			resources.ApplyResources(moveUpButton, "moveUpButton");
			moveUpButton.Name = "moveUpButton";
			helpProvider.SetShowHelp(moveUpButton, (bool)resources.GetObject("moveUpButton.ShowHelp"));
			moveUpButton.UseVisualStyleBackColor = true;
			moveUpButton.Click += new EventHandler(MoveUpButton_Click);
			// 
			// moveDownButton
			// 
			resources.ApplyResources(moveDownButton, "moveDownButton");
			moveDownButton.Name = "moveDownButton";
			helpProvider.SetShowHelp(moveDownButton, (bool)resources.GetObject("moveDownButton.ShowHelp"));
			moveDownButton.UseVisualStyleBackColor = true;
			moveDownButton.Click += new EventHandler(MoveDownButton_Click);
			// 
			// label1
			// 
			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";
			helpProvider.SetShowHelp(label1, (bool)resources.GetObject("label1.ShowHelp"));
			// 
			// label2
			// 
			resources.ApplyResources(label2, "label2");
			label2.Name = "label2";
			helpProvider.SetShowHelp(label2, (bool)resources.GetObject("label2.ShowHelp"));
			// 
			// hierarchyListBox
			// 
			resources.ApplyResources(hierarchyListBox, "hierarchyListBox");
			hierarchyListBox.FormattingEnabled = true;
			hierarchyListBox.Name = "hierarchyListBox";
			helpProvider.SetShowHelp(hierarchyListBox, (bool)resources.GetObject("hierarchyListBox.ShowHelp"));
			hierarchyListBox.SelectedIndexChanged += new EventHandler(HierarchyListBox_SelectedIndexChanged);
			hierarchyListBox.DoubleClick += new EventHandler(HierarchyListBox_DoubleClick);
			// 
			// nameTextBox
			// 
			resources.ApplyResources(nameTextBox, "nameTextBox");
			nameTextBox.Name = "nameTextBox";
			helpProvider.SetShowHelp(nameTextBox, (bool)resources.GetObject("nameTextBox.ShowHelp"));
			nameTextBox.TextChanged += new EventHandler(NameTextBox_TextChanged);
			nameTextBox.Validating += new CancelEventHandler(NameTextBox_Validating);
			// 
			// label3
			// 
			resources.ApplyResources(label3, "label3");
			label3.Name = "label3";
			helpProvider.SetShowHelp(label3, (bool)resources.GetObject("label3.ShowHelp"));
			// 
			// panel1
			// 
			panel1.Controls.Add(layoutPanel);
			panel1.Controls.Add(cancelButton);
			panel1.Controls.Add(nameTextBox);
			panel1.Controls.Add(okButton);
			panel1.Controls.Add(helpButton);
			panel1.Controls.Add(label2);
			resources.ApplyResources(panel1, "panel1");
			panel1.Name = "panel1";
			helpProvider.SetShowHelp(panel1, (bool)resources.GetObject("panel1.ShowHelp"));
			// 
			// layoutPanel
			// 
			resources.ApplyResources(layoutPanel, "layoutPanel");
			layoutPanel.Controls.Add(hierarchyPanel, 2, 0);
			layoutPanel.Controls.Add(availablePanel, 0, 0);
			layoutPanel.Controls.Add(buttonsPanel, 1, 0);
			layoutPanel.Name = "layoutPanel";
			helpProvider.SetShowHelp(layoutPanel, (bool)resources.GetObject("layoutPanel.ShowHelp"));
			// 
			// hierarchyPanel
			// 
			hierarchyPanel.Controls.Add(label1);
			hierarchyPanel.Controls.Add(hierarchyListBox);
			resources.ApplyResources(hierarchyPanel, "hierarchyPanel");
			hierarchyPanel.Name = "hierarchyPanel";
			helpProvider.SetShowHelp(hierarchyPanel, (bool)resources.GetObject("hierarchyPanel.ShowHelp"));
			// 
			// availablePanel
			// 
			availablePanel.Controls.Add(label3);
			availablePanel.Controls.Add(dataViewColumnSelector);
			resources.ApplyResources(availablePanel, "availablePanel");
			availablePanel.Name = "availablePanel";
			helpProvider.SetShowHelp(availablePanel, (bool)resources.GetObject("availablePanel.ShowHelp"));
			// 
			// dataViewColumnSelector
			// 
			resources.ApplyResources(dataViewColumnSelector, "dataViewColumnSelector");
			dataViewColumnSelector.AutoSelect = true;
			dataViewColumnSelector.ColumnIncludePredicate = null;
			dataViewColumnSelector.ComboBoxMode = false;
			dataViewColumnSelector.DataTable = null;
			dataViewColumnSelector.MultipleSelection = true;
			dataViewColumnSelector.Name = "dataViewColumnSelector";
			dataViewColumnSelector.SearchPattern = "";
			dataViewColumnSelector.ShowDateParts = true;
			dataViewColumnSelector.ShowHeader = false;
			helpProvider.SetShowHelp(dataViewColumnSelector, (bool)resources.GetObject("dataViewColumnSelector.ShowHelp"));
			dataViewColumnSelector.ShowHierarchies = false;
			dataViewColumnSelector.ShowSearchBox = true;
			dataViewColumnSelector.ColumnSelectionDoubleClick += new EventHandler<EventArgs>(DataViewColumnSelector_ColumnSelectionDoubleClick);
			dataViewColumnSelector.ColumnSelectionChanged += new EventHandler<EventArgs>(DataViewColumnSelector_ColumnSelectionChanged);
			// 
			// buttonsPanel
			// 
			buttonsPanel.Controls.Add(addButton);
			buttonsPanel.Controls.Add(removeButton);
			buttonsPanel.Controls.Add(moveUpButton);
			buttonsPanel.Controls.Add(moveDownButton);
			resources.ApplyResources(buttonsPanel, "buttonsPanel");
			buttonsPanel.Name = "buttonsPanel";
			helpProvider.SetShowHelp(buttonsPanel, (bool)resources.GetObject("buttonsPanel.ShowHelp"));
			// 
			// tableSelector
			// 
			tableSelector.BackColor = SystemColors.ControlDark;
			resources.ApplyResources(tableSelector, "tableSelector");
			tableSelector.Name = "tableSelector";
			tableSelector.SelectedItem = null;
			helpProvider.SetShowHelp(tableSelector, (bool)resources.GetObject("tableSelector.ShowHelp"));
			tableSelector.SelectedIndexChanged += new EventHandler<EventArgs>(TableSelector_SelectedIndexChanged);
			// 
			// helpProvider
			// 
			resources.ApplyResources(helpProvider, "helpProvider");
			// 
			// generalErrorProvider
			// 
			generalErrorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
			generalErrorProvider.ContainerControl = this;
			// 
			// HierarchyDialog
			// 
			AcceptButton = okButton;
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			AutoValidate = AutoValidate.EnableAllowFocusChange;
			CancelButton = cancelButton;
			CausesValidation = false;
			Controls.Add(panel1);
			Controls.Add(tableSelector);
			helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "HierarchyDialog";
			helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
			ShowIcon = false;
			ShowInTaskbar = false;
			SizeGripStyle = SizeGripStyle.Hide;
			panel1.ResumeLayout(false);
			panel1.PerformLayout();
			layoutPanel.ResumeLayout(false);
			hierarchyPanel.ResumeLayout(false);
			hierarchyPanel.PerformLayout();
			availablePanel.ResumeLayout(false);
			availablePanel.PerformLayout();
			buttonsPanel.ResumeLayout(false);
			((ISupportInitialize)generalErrorProvider).EndInit();
			ResumeLayout(false);
		}
	}
}
