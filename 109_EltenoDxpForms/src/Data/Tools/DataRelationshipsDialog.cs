/*
 * Hosts a prompt page where the user picks a source table, a comparison method and two column
 * lists (Y and X), and on Ok writes the calculation name, both lists and the method back into a
 * DataRelationshipsCalculationSettings. The settings constructor chooses the table and fills the
 * table selector, the column selectors and the method combo box; the Load handler then selects the
 * saved method, whose change handler sets column predicates and rebuilds both lists from the
 * settings. Every add or remove goes through AddItems or RemoveItems, which pass the list's
 * remaining items to the selector's filter and then call ValidateArguments to recompute IsValid.
 * The name check and ValidateArguments share one ErrorProvider on the name text box and the
 * dataRelationshipsNameValid flag, and they narrow or widen that text box by the error icon's
 * width.
 */
#pragma warning disable SA1001    // Commas must be spaced correctly
#pragma warning disable SA1306    // Field names must begin with lower-case letter
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Calculations;
using Elteno.Dxp.Application.Calculations.DataRelationships;
using Elteno.Dxp.Application.Visuals.SelectColumns;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Data.Transformations.Common;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Panel = System.Windows.Forms.Panel;

namespace Elteno.Dxp.Forms.Data.Tools
{
	[DoNotUseOutsideAssembly]
	internal class DataRelationshipsDialog : PromptControl
	{
		/// <summary>
		/// Only the settings constructor assigns this field and settings, and the Load handler and
		/// ValidateArguments read both of them.
		/// </summary>
		private readonly DataManager dataManager;
		private readonly DataRelationshipsCalculationSettings settings;
		private IContainer components;
		private TableLayoutPanel tableLayoutPanel1;
		private TextBox createNewViewTextBox;
		private ComboBox comparisonMethodComboBox;
		private Label label3;
		private ErrorProvider errorProvider1;
		private Panel panel3;
		private Label label6;
		private TableLayoutPanel tableLayoutPanel5;
		private TableLayoutPanel tableLayoutPanel6;
		private Label label4;
		private ToolTipListBox YListBox;
		private DataViewColumnSelector YdataViewColumnSelector;
		private Panel panel1;
		private Button addToYButton;
		private Button removeAllYButton;
		private Button removeFromYButton;
		private Label label1;
		private Label label5;
		private DataViewColumnSelector XdataViewColumnSelector;
		private Label label2;
		private Panel panel2;
		private Button removeAllXButton;
		private Button addToXButton;
		private Button removeFromXButton;
		private ToolTipListBox XListBox;
		private ToolTip toolTip1;
		private ToolTip toolTipComparisonName;
		private TableSelector tableSelector;

		/// <summary>
		/// Applied to Y (and to X for the regression and Spearman methods): a column passes if its
		/// type is numeric or TimeSpan.
		/// </summary>
		private readonly Predicate<IDataColumn> numericalDataTypesPredicate = column => column.Properties.DataType.IsNumeric || column.Properties.DataType == DataType.TimeSpan;
		/// <summary>
		/// Used where a method accepts any simple data type, such as X for Anova and
		/// Kruskal-Wallis, or both lists for ChiSquare.
		/// </summary>
		private readonly Predicate<IDataColumn> onlySimpleDataTypesPredicate = column => column.Properties.DataType.IsSimple;

		/// <summary>
		/// False while the name text box shows a name error from the key-up check;
		/// ValidateArguments requires it together with the settings' own validation.
		/// </summary>
		private bool dataRelationshipsNameValid = true;

		public DataRelationshipsDialog()
		{
			this.InitializeComponent();
			this.Title = Resources.DataRelationshipsName;
			this.TopicId = "311000";
		}

		/// <summary>
		/// ParentForm is null until the control is hosted, so the border is changed only when a
		/// hosting form exists.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			if (this.ParentForm != null)
			{
				this.ParentForm.FormBorderStyle = FormBorderStyle.Sizable;
			}
		}

		/// <summary>
		/// Runs the designer setup first, so every control already exists before the settings are
		/// read.
		/// </summary>
		public DataRelationshipsDialog(DataRelationshipsCalculationSettings settings) : this()
		{
			this.settings = settings;
			this.dataManager = settings.Context.GetService<DataManager>();

			// These predicates apply until a comparison method is selected, at which point
			// ComparisonMethodSelectedIndexChanged replaces them.
			this.YdataViewColumnSelector.ColumnIncludePredicate = column => column.Properties.DataType.IsSimple;
			this.XdataViewColumnSelector.ColumnIncludePredicate = column => column.Properties.DataType.IsSimple;

			DataTable table;
			// The stored table is reused only if a table with the same name is still in the data
			// manager; otherwise the active page table is used, then the default table.
			if (settings.SourceDataTable == null || !this.dataManager.Tables.TryGetValue(settings.SourceDataTable.Name, out table))
			{
				table = settings.Context.GetService<Document>().PageManager.ActiveTable ?? this.dataManager.Tables.DefaultTableReference;
			}

			// External tables are excluded here just as InitTableSelector leaves them out, so the
			// column selectors get no table at all.
			if (table.IsExternal)
			{
				table = null;
			}

			this.InitTableSelector(table);
			this.InitDataViewColumnSelectors(table);
			this.InitComparisonMethodComboBox();
			// The name, the method and the table can only be changed while the calculation is new.
			this.createNewViewTextBox.Enabled = this.settings.IsNew;
			this.createNewViewTextBox.Text = this.settings.Context.GetAncestor<Calculation>().Name;
			this.toolTipComparisonName.SetToolTip(this.createNewViewTextBox, this.createNewViewTextBox.Text);

			// These handlers are removed again in Dispose.
			this.XListBox.MouseMove += this.XListBoxMouseMove;
			this.YListBox.MouseMove += this.YListBoxMouseMove;
		}

		/// <summary>
		/// Renames the calculation first and then copies the lists and the method into the
		/// settings; it always returns true, so it relies on IsValid to block invalid input.
		/// </summary>
		public override bool Ok()
		{
			string newName = this.createNewViewTextBox.Text;
			if (!string.IsNullOrEmpty(newName))
			{
				/* use Trim() to remove leading and trailing spaces which
				   in some cases cause a problem, because some other code, like
				   renaming calculation, calls also Trim to normalize the value */
				newName = newName.Trim();
			}

			this.settings.Context.GetAncestor<Calculation>().SetName(newName);

			this.UpdateSettings(this.settings);
			return true;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}

			this.XListBox.MouseMove -= this.XListBoxMouseMove;
			this.YListBox.MouseMove -= this.YListBoxMouseMove;
			base.Dispose(disposing);
		}

		/// <summary>
		/// A snapshot is returned because RemoveItems deletes items while it loops, and
		/// SelectedItems changes as items are removed.
		/// </summary>
		private static IEnumerable<object> GetSelection(ListBox listBox)
		{
			return listBox.SelectedItems.Cast<object>().ToList();
		}

		/// <summary>
		/// Appends whatever the selector has selected, then passes every list item (old and new) to
		/// SetFilter, so each item in the list must be a DataTableItem or the cast throws.
		/// </summary>
		private void AddItems(DataViewColumnSelector selector, ListBox listBox)
		{
			listBox.SuspendLayout();
			foreach (var item in selector.GetSelectedItems())
			{
				listBox.Items.Add(item);
			}
			listBox.ResumeLayout();

			var items = listBox.Items.Cast<DataTableItem>().ToList();
			selector.SetFilter(items);
			this.ValidateArguments();
		}

		private void AddToXButtonClick(object sender, EventArgs e)
		{
			this.AddItems(this.XdataViewColumnSelector, this.XListBox);
		}

		private void AddToYButtonClick(object sender, EventArgs e)
		{
			this.AddItems(this.YdataViewColumnSelector, this.YListBox);
		}

		/// <summary>
		/// Widens the text box only when an error is currently shown, which mirrors
		/// SetCreateNewViewTextBoxError so the icon width is added back once per error.
		/// </summary>
		private void ClearCreateNewViewTextBoxError()
		{
			if (!string.IsNullOrEmpty(this.errorProvider1.GetError(this.createNewViewTextBox)))
			{
				this.createNewViewTextBox.Width += this.errorProvider1.Icon.Width;
			}

			this.errorProvider1.Clear();
			this.dataRelationshipsNameValid = true;
			this.ValidateArguments();
		}

		/// <summary>
		/// Empties both lists and resets each selector's filter and selection, ready for
		/// UpdateSelectors to refill them from the settings.
		/// </summary>
		private void ClearSelection()
		{
			this.YListBox.Items.Clear();
			this.YdataViewColumnSelector.ClearFilter();
			this.YdataViewColumnSelector.ClearSelection();

			this.XListBox.Items.Clear();
			this.XdataViewColumnSelector.ClearFilter();
			this.XdataViewColumnSelector.ClearSelection();
		}

		/// <summary>
		/// Each method restricts the columns offered on each side, and the lists are then rebuilt
		/// from the saved settings, which replaces any unsaved edits in the lists.
		/// </summary>
		private void ComparisonMethodSelectedIndexChanged(object sender, EventArgs e)
		{
			switch (((DataComparisonMethodElement)this.comparisonMethodComboBox.SelectedItem).Value)
			{
				case ComparisonMethod.LinearRegression:
				case ComparisonMethod.Spearman:
				case ComparisonMethod.LinearRegressionWithInterceptAndSlope:
					this.YdataViewColumnSelector.ColumnIncludePredicate = this.numericalDataTypesPredicate;
					this.XdataViewColumnSelector.ColumnIncludePredicate = this.numericalDataTypesPredicate;
					break;
				case ComparisonMethod.Anova:
				case ComparisonMethod.KruskalWallis:
					this.YdataViewColumnSelector.ColumnIncludePredicate = this.numericalDataTypesPredicate;
					this.XdataViewColumnSelector.ColumnIncludePredicate = this.onlySimpleDataTypesPredicate;
					break;
				case ComparisonMethod.ChiSquare:
					this.YdataViewColumnSelector.ColumnIncludePredicate = this.onlySimpleDataTypesPredicate;
					this.XdataViewColumnSelector.ColumnIncludePredicate = this.onlySimpleDataTypesPredicate;
					break;
			}

			this.UpdateSelectors(this.settings);
		}

		/// <summary>
		/// Checks the trimmed text on each key release: "  abc  " becomes "abc" and passes, spaces
		/// alone count as empty, and 51 characters fail the 50-character limit.
		/// </summary>
		private void CreateNewViewTextBoxKeyUp(object sender, KeyEventArgs e)
		{
			string text = this.createNewViewTextBox.Text;

			if (!string.IsNullOrEmpty(text))
			{
				/* use Trim() to remove leading and trailing spaces which
				   in some cases cause a problem, because some other code, like
				   renaming calculation, calls also Trim to normalize the value */
				text = text.Trim();
			}

			if (string.IsNullOrEmpty(text))
			{
				this.SetCreateNewViewTextBoxError(Resources.DataRelationshipsEmptyCalculationNameNotAllowed);
			}
			else if (text.Length > 50)
			{
				this.SetCreateNewViewTextBoxError(Resources.DataRelationshipsLenghtRestricted);
			}
			else
			{
				this.ClearCreateNewViewTextBoxError();
			}
		}

		/// <summary>
		/// Runs on Load, after the constructor has filled the combo box, so a matching saved method
		/// can be selected.
		/// </summary>
		private void DataRelationshipsArgumentsControlLoad(object sender, EventArgs e)
		{
			this.UpdateControl(this.settings);
		}

		/// <summary>
		/// The order of the Add calls is the order shown in the drop-down list.
		/// </summary>
		private void InitComparisonMethodComboBox()
		{
			this.comparisonMethodComboBox.Items.Add(new DataComparisonMethodElement(Resources.ComparisonMethod_Linear, ComparisonMethod.LinearRegression));
			this.comparisonMethodComboBox.Items.Add(new DataComparisonMethodElement(Resources.ComparisonMethod_LinearWithInterceptAndSlope, ComparisonMethod.LinearRegressionWithInterceptAndSlope));
			this.comparisonMethodComboBox.Items.Add(new DataComparisonMethodElement(Resources.ComparisonMethod_Spearman, ComparisonMethod.Spearman));
			this.comparisonMethodComboBox.Items.Add(new DataComparisonMethodElement(Resources.ComparisonMethod_Avova, ComparisonMethod.Anova));
			this.comparisonMethodComboBox.Items.Add(new DataComparisonMethodElement(Resources.ComparisonMethod_KruskalWallis, ComparisonMethod.KruskalWallis));
			this.comparisonMethodComboBox.Items.Add(new DataComparisonMethodElement(Resources.ComparisonMethod_ChiSquare, ComparisonMethod.ChiSquare));
			this.comparisonMethodComboBox.Enabled = this.settings.IsNew;
		}

		/// <summary>
		/// Maps column property keys to their display labels. A null table leaves the selectors'
		/// current table as it is, which is why TableSelectorSelectedIndexChanged clears the table
		/// first.
		/// </summary>
		private void InitDataViewColumnSelectors(DataTable dataTable)
		{
			var properties = new Dictionary<string, string>();
			properties.Add("Name", Resources.DataColumnProperty_Name);
			properties.Add("DataType", Resources.DataColumnProperty_DataType);

			this.YdataViewColumnSelector.SetColumnProperties(properties);
			this.YdataViewColumnSelector.ShowHeader = true;
			this.YdataViewColumnSelector.ShowHierarchies = false;

			this.XdataViewColumnSelector.SetColumnProperties(properties);
			this.XdataViewColumnSelector.ShowHeader = true;
			this.XdataViewColumnSelector.ShowHierarchies = false;

			if (dataTable != null)
			{
				this.YdataViewColumnSelector.DataTable = dataTable;
				this.XdataViewColumnSelector.DataTable = dataTable;
			}
		}

		/// <summary>
		/// The selector is hidden when there is at most one non-external table to choose from.
		/// </summary>
		private void InitTableSelector(DataTable activeTable)
		{
			this.tableSelector.Initialize(this.dataManager.Tables.Where(table => !table.IsExternal));
			this.tableSelector.SelectedItem = activeTable;
			this.tableSelector.Enabled = this.settings.IsNew;
			this.tableSelector.Visible = this.tableSelector.TableCount > 1;
		}

		/// <summary>
		/// Once the list is cleared nothing is selected, so the remove-selected button ends up
		/// disabled.
		/// </summary>
		private void RemoveAllXButtonClick(object sender, EventArgs e)
		{
			this.XListBox.Items.Clear();
			this.XdataViewColumnSelector.ClearFilter();
			this.ValidateArguments();
			this.removeFromXButton.Enabled = this.XListBox.SelectedItems.Count > 0;
		}

		private void RemoveAllYButtonClick(object sender, EventArgs e)
		{
			this.YListBox.Items.Clear();
			this.YdataViewColumnSelector.ClearFilter();
			this.ValidateArguments();
			this.removeFromYButton.Enabled = this.YListBox.SelectedItems.Count > 0;
		}

		private void RemoveFromXButtonClick(object sender, EventArgs e)
		{
			this.RemoveItems(this.XdataViewColumnSelector, this.XListBox);
		}

		private void RemoveFromYButtonClick(object sender, EventArgs e)
		{
			this.RemoveItems(this.YdataViewColumnSelector, this.YListBox);
		}

		/// <summary>
		/// Removes over a snapshot of the selection. An empty list clears the selector's filter;
		/// otherwise the remaining items become the new filter.
		/// </summary>
		private void RemoveItems(DataViewColumnSelector selector, ListBox listBox)
		{
			listBox.SuspendLayout();
			foreach (var item in GetSelection(listBox))
			{
				listBox.Items.Remove(item);
			}

			listBox.ResumeLayout();

			if (listBox.Items.Count == 0)
			{
				selector.ClearFilter();
			}
			else
			{
				var items = listBox.Items.Cast<DataTableItem>().ToList();
				selector.SetFilter(items);
			}

			this.ValidateArguments();
		}

		/// <summary>
		/// Narrows the text box only for the first error, so later errors just replace the message
		/// without shrinking it again.
		/// </summary>
		private void SetCreateNewViewTextBoxError(string errorMessage)
		{
			if (string.IsNullOrEmpty(this.errorProvider1.GetError(this.createNewViewTextBox)))
			{
				this.createNewViewTextBox.Width -= this.errorProvider1.Icon.Width;
			}

			this.errorProvider1.SetError(this.createNewViewTextBox, errorMessage);
			this.dataRelationshipsNameValid = false;
			this.ValidateArguments();
		}

		/// <summary>
		/// Shows the item text as a tooltip only when the text is wider than the list's client
		/// area; when no item is under the pointer, IndexFromPoint gives -1 and every tooltip is
		/// removed.
		/// </summary>
		private void SetToolTipToListBoxItem(ListBox listBox, Point mousePositionInClientCoords)
		{
			int index = listBox.IndexFromPoint(mousePositionInClientCoords);

			if (index > -1)
			{
				var text = listBox.Items[index].ToString();
				// The Graphics object is used only to measure the text and is disposed on this
				// branch.
				Graphics g = listBox.CreateGraphics();

				// Determine if we need to show the tooltip, at all.
				if (g.MeasureString(text, listBox.Font).Width > listBox.ClientRectangle.Width)
				{
					this.toolTip1.SetToolTip(listBox, text);
				}
				else
				{
					this.toolTip1.SetToolTip(listBox, null);
				}

				g.Dispose();
			}
			else
			{
				this.toolTip1.RemoveAll();
			}
		}

		/// <summary>
		/// Detaches both selectors, clears their search text and reattaches them to the new table,
		/// then empties both lists; the saved columns are not restored for the new table.
		/// </summary>
		private void TableSelectorSelectedIndexChanged(object sender, EventArgs e)
		{
			this.XdataViewColumnSelector.DataTable = null;
			this.YdataViewColumnSelector.DataTable = null;
			this.XdataViewColumnSelector.ResetSearchPattern();
			this.YdataViewColumnSelector.ResetSearchPattern();
			this.InitDataViewColumnSelectors((DataTable)this.tableSelector.SelectedItem);
			this.XListBox.Items.Clear();
			this.XdataViewColumnSelector.ClearFilter();
			this.YListBox.Items.Clear();
			this.YdataViewColumnSelector.ClearFilter();
			this.ValidateArguments();
		}

		/// <summary>
		/// Setting SelectedItem raises ComparisonMethodSelectedIndexChanged, which already calls
		/// UpdateSelectors, so the lists are rebuilt twice. If no element matches, nothing is
		/// selected and the constructor's simple-type predicates stay in place.
		/// </summary>
		private void UpdateControl(DataRelationshipsCalculationSettings calculationSettings)
		{
			foreach (var obj in this.comparisonMethodComboBox.Items)
			{
				var element = (DataComparisonMethodElement)obj;
				if (element.Value.Equals(calculationSettings.ComparisonMethod))
				{
					this.comparisonMethodComboBox.SelectedItem = element;
					break;
				}
			}

			this.UpdateSelectors(calculationSettings);
			this.ValidateArguments();
		}

		/// <summary>
		/// Selects the saved columns by name in each selector, then AddItems moves that selection
		/// into the matching list and sets the filter.
		/// </summary>
		private void UpdateSelectors(DataRelationshipsCalculationSettings calculationSettings)
		{
			this.ClearSelection();

			foreach (DataColumn column in calculationSettings.XColumns)
			{
				this.XdataViewColumnSelector.Select(column.Name);
			}

			this.AddItems(this.XdataViewColumnSelector, this.XListBox);

			foreach (DataColumn column in calculationSettings.YColumns)
			{
				this.YdataViewColumnSelector.Select(column.Name);
			}

			this.AddItems(this.YdataViewColumnSelector, this.YListBox);
		}

		/// <summary>
		/// Each list item is cast to DataColumnDataTableItem, and its Column is cast to DataColumn,
		/// before the lists replace the stored X and Y columns.
		/// </summary>
		private void UpdateSettings(DataRelationshipsCalculationSettings calculationSettings)
		{
			var xcolumns = new List<DataColumn>();

			foreach (var item in this.XListBox.Items)
			{
				xcolumns.Add((DataColumn)((DataColumnDataTableItem)item).Column);
			}

			calculationSettings.XColumns.ReplaceAll(xcolumns);

			var ycolumns = new List<DataColumn>();

			foreach (var item in this.YListBox.Items)
			{
				ycolumns.Add((DataColumn)((DataColumnDataTableItem)item).Column);
			}

			calculationSettings.YColumns.ReplaceAll(ycolumns);

			calculationSettings.ComparisonMethod = ((DataComparisonMethodElement)this.comparisonMethodComboBox.SelectedItem).Value;
		}

		/// <summary>
		/// Collects X then Y columns and validates them against one filtering selection with no
		/// marking selections; it also refreshes the enabled state of the remove-all buttons.
		/// </summary>
		private void ValidateArguments()
		{
			var allColumns = new List<DataColumn>();
			foreach (var item in this.XListBox.Items)
			{
				allColumns.Add((DataColumn)((DataColumnDataTableItem)item).Column);
			}

			foreach (var item in this.YListBox.Items)
			{
				allColumns.Add((DataColumn)((DataColumnDataTableItem)item).Column);
			}

			var filteringSelections = new List<DataFilteringSelection>();
			// Uses the settings' own filtering selection when one is set, and otherwise the
			// document's active one.
			filteringSelections.Add(this.settings.DataFilteringSelectionReference ?? this.dataManager.Context.GetAncestor<Document>().ActiveFilteringSelectionReference);
			var result = this.settings.ValidateSettings(allColumns, filteringSelections, new List<DataMarkingSelection>());

			// Besides passing validation and having a valid name, both lists need at least one
			// column: two Y columns and an empty X list stays invalid.
			if (result.IsValid && this.dataRelationshipsNameValid && this.YListBox.Items.Count > 0 && this.XListBox.Items.Count > 0)
			{
				this.IsValid = true;
			}
			else
			{
				// Only the first validation error is shown, and it appears on the name text box;
				// the name flag is left as it is.
				if (result.Errors.Count > 0)
				{
					if (string.IsNullOrEmpty(this.errorProvider1.GetError(this.createNewViewTextBox)))
					{
						this.createNewViewTextBox.Width -= this.errorProvider1.Icon.Width;
					}

					this.errorProvider1.SetError(this.createNewViewTextBox, result.Errors[0]);
				}

				this.IsValid = false;
			}

			this.removeAllXButton.Enabled = this.XListBox.Items.Count > 0;
			this.removeAllYButton.Enabled = this.YListBox.Items.Count > 0;
		}

		private void XListBoxMouseMove(object sender, MouseEventArgs e)
		{
			this.SetToolTipToListBoxItem(this.XListBox, new Point(e.X, e.Y));
		}

		private void XListBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			this.removeFromXButton.Enabled = this.XListBox.SelectedItems.Count > 0;
		}

		/// <summary>
		/// The add button is enabled only while the selector has at least one selected column.
		/// </summary>
		private void XdataViewColumnSelectorColumnSelectionChanged(object sender, EventArgs e)
		{
			this.addToXButton.Enabled = this.XdataViewColumnSelector.GetSelectedItems().Count > 0;
		}

		/// <summary>
		/// A double-click adds the selector's current selection, just as the add button does.
		/// </summary>
		private void XdataViewColumnSelectorMouseDoubleClick(object sender, MouseEventArgs e)
		{
			this.AddItems(this.XdataViewColumnSelector, this.XListBox);
		}

		private void YListBoxMouseMove(object sender, MouseEventArgs e)
		{
			this.SetToolTipToListBoxItem(this.YListBox, new Point(e.X, e.Y));
		}

		private void YListBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			this.removeFromYButton.Enabled = this.YListBox.SelectedItems.Count > 0;
		}

		private void YdataViewColumnSelectorColumnSelectionChanged(object sender, EventArgs e)
		{
			this.addToYButton.Enabled = this.YdataViewColumnSelector.GetSelectedItems().Count > 0;
		}

		private void YdataViewColumnSelectorMouseDoubleClick(object sender, MouseEventArgs e)
		{
			this.AddItems(this.YdataViewColumnSelector, this.YListBox);
		}

		/// <summary>
		/// Designer-generated layout: the Y selector, buttons and list fill row 1 and the X ones
		/// fill row 3, while resources supply text, sizes and positions.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			var resources = new ComponentResourceManager(typeof(DataRelationshipsDialog));
			this.toolTip1 = new ToolTip(this.components);
			this.toolTipComparisonName = new ToolTip(this.components);
			this.tableLayoutPanel1 = new TableLayoutPanel();
			this.panel3 = new Panel();
			this.comparisonMethodComboBox = new ComboBox();
			this.createNewViewTextBox = new TextBox();
			this.label6 = new Label();
			this.label3 = new Label();
			this.tableLayoutPanel5 = new TableLayoutPanel();
			this.tableLayoutPanel6 = new TableLayoutPanel();
			this.label4 = new Label();
			this.YListBox = new ToolTipListBox();
			this.YdataViewColumnSelector = new DataViewColumnSelector();
			this.panel1 = new Panel();
			this.addToYButton = new Button();
			this.removeAllYButton = new Button();
			this.removeFromYButton = new Button();
			this.label5 = new Label();
			this.XdataViewColumnSelector = new DataViewColumnSelector();
			this.panel2 = new Panel();
			this.removeAllXButton = new Button();
			this.addToXButton = new Button();
			this.removeFromXButton = new Button();
			this.XListBox = new ToolTipListBox();
			this.label2 = new Label();
			this.label1 = new Label();
			this.tableSelector = new TableSelector();
			this.errorProvider1 = new ErrorProvider(this.components);
			this.tableLayoutPanel1.SuspendLayout();
			this.panel3.SuspendLayout();
			this.tableLayoutPanel5.SuspendLayout();
			this.tableLayoutPanel6.SuspendLayout();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			((ISupportInitialize)(this.errorProvider1)).BeginInit();
			this.SuspendLayout();
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.panel3, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel5, 0, 1);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// panel3
			// 
			resources.ApplyResources(this.panel3, "panel3");
			this.panel3.Controls.Add(this.comparisonMethodComboBox);
			this.panel3.Controls.Add(this.createNewViewTextBox);
			this.panel3.Controls.Add(this.label6);
			this.panel3.Controls.Add(this.label3);
			this.panel3.Name = "panel3";
			// 
			// comparisonMethodComboBox
			// 
			resources.ApplyResources(this.comparisonMethodComboBox, "comparisonMethodComboBox");
			this.comparisonMethodComboBox.DisplayMember = "Name";
			this.comparisonMethodComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comparisonMethodComboBox.FormattingEnabled = true;
			this.comparisonMethodComboBox.Name = "comparisonMethodComboBox";
			this.comparisonMethodComboBox.SelectedIndexChanged += new EventHandler(this.ComparisonMethodSelectedIndexChanged);
			// 
			// createNewViewTextBox
			// 
			resources.ApplyResources(this.createNewViewTextBox, "createNewViewTextBox");
			this.createNewViewTextBox.Name = "createNewViewTextBox";
			this.createNewViewTextBox.KeyUp += new KeyEventHandler(this.CreateNewViewTextBoxKeyUp);
			// 
			// label6
			// 
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// tableLayoutPanel5
			// 
			resources.ApplyResources(this.tableLayoutPanel5, "tableLayoutPanel5");
			this.tableLayoutPanel5.Controls.Add(this.tableLayoutPanel6, 0, 0);
			this.tableLayoutPanel5.Name = "tableLayoutPanel5";
			// 
			// tableLayoutPanel6
			// 
			resources.ApplyResources(this.tableLayoutPanel6, "tableLayoutPanel6");
			this.tableLayoutPanel6.Controls.Add(this.label4, 2, 0);
			this.tableLayoutPanel6.Controls.Add(this.YListBox, 2, 1);
			this.tableLayoutPanel6.Controls.Add(this.YdataViewColumnSelector, 0, 1);
			this.tableLayoutPanel6.Controls.Add(this.panel1, 1, 1);
			this.tableLayoutPanel6.Controls.Add(this.label5, 2, 2);
			this.tableLayoutPanel6.Controls.Add(this.XdataViewColumnSelector, 0, 3);
			this.tableLayoutPanel6.Controls.Add(this.panel2, 1, 3);
			this.tableLayoutPanel6.Controls.Add(this.XListBox, 2, 3);
			this.tableLayoutPanel6.Controls.Add(this.label2, 0, 2);
			this.tableLayoutPanel6.Controls.Add(this.label1, 0, 0);
			this.tableLayoutPanel6.Name = "tableLayoutPanel6";
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// YListBox
			// 
			resources.ApplyResources(this.YListBox, "YListBox");
			this.YListBox.FormattingEnabled = true;
			this.YListBox.Name = "YListBox";
			this.YListBox.SelectionMode = SelectionMode.MultiExtended;
			this.YListBox.SelectedIndexChanged += new EventHandler(this.YListBoxSelectedIndexChanged);
			// 
			// YdataViewColumnSelector
			// 
			resources.ApplyResources(this.YdataViewColumnSelector, "YdataViewColumnSelector");
			this.YdataViewColumnSelector.AutoSelect = true;
			this.YdataViewColumnSelector.ColumnIncludePredicate = null;
			this.YdataViewColumnSelector.ComboBoxMode = false;
			this.YdataViewColumnSelector.DataTable = null;
			this.YdataViewColumnSelector.MultipleSelection = true;
			this.YdataViewColumnSelector.Name = "YdataViewColumnSelector";
			this.YdataViewColumnSelector.SearchPattern = "";
			this.YdataViewColumnSelector.ShowDateParts = false;
			this.YdataViewColumnSelector.ShowHeader = false;
			this.YdataViewColumnSelector.ShowHierarchies = false;
			this.YdataViewColumnSelector.ShowSearchBox = true;
			this.YdataViewColumnSelector.ColumnSelectionChanged += new EventHandler<EventArgs>(this.YdataViewColumnSelectorColumnSelectionChanged);
			this.YdataViewColumnSelector.MouseDoubleClick += new MouseEventHandler(this.YdataViewColumnSelectorMouseDoubleClick);
			// 
			// panel1
			// 
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Controls.Add(this.addToYButton);
			this.panel1.Controls.Add(this.removeAllYButton);
			this.panel1.Controls.Add(this.removeFromYButton);
			this.panel1.Name = "panel1";
			// 
			// addToYButton
			// 
			resources.ApplyResources(this.addToYButton, "addToYButton");
			this.addToYButton.Name = "addToYButton";
			this.addToYButton.UseVisualStyleBackColor = true;
			this.addToYButton.Click += new EventHandler(this.AddToYButtonClick);
			// 
			// removeAllYButton
			// 
			resources.ApplyResources(this.removeAllYButton, "removeAllYButton");
			this.removeAllYButton.Name = "removeAllYButton";
			this.removeAllYButton.UseVisualStyleBackColor = true;
			this.removeAllYButton.Click += new EventHandler(this.RemoveAllYButtonClick);
			// 
			// removeFromYButton
			// 
			resources.ApplyResources(this.removeFromYButton, "removeFromYButton");
			this.removeFromYButton.Name = "removeFromYButton";
			this.removeFromYButton.UseVisualStyleBackColor = true;
			this.removeFromYButton.Click += new EventHandler(this.RemoveFromYButtonClick);
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// XdataViewColumnSelector
			// 
			this.XdataViewColumnSelector.AutoSelect = true;
			this.XdataViewColumnSelector.ColumnIncludePredicate = null;
			this.XdataViewColumnSelector.ComboBoxMode = false;
			this.XdataViewColumnSelector.DataTable = null;
			resources.ApplyResources(this.XdataViewColumnSelector, "XdataViewColumnSelector");
			this.XdataViewColumnSelector.MultipleSelection = true;
			this.XdataViewColumnSelector.Name = "XdataViewColumnSelector";
			this.XdataViewColumnSelector.SearchPattern = "";
			this.XdataViewColumnSelector.ShowDateParts = false;
			this.XdataViewColumnSelector.ShowHeader = false;
			this.XdataViewColumnSelector.ShowHierarchies = false;
			this.XdataViewColumnSelector.ShowSearchBox = true;
			this.XdataViewColumnSelector.ColumnSelectionChanged += new EventHandler<EventArgs>(this.XdataViewColumnSelectorColumnSelectionChanged);
			this.XdataViewColumnSelector.MouseDoubleClick += new MouseEventHandler(this.XdataViewColumnSelectorMouseDoubleClick);
			// 
			// panel2
			// 
			resources.ApplyResources(this.panel2, "panel2");
			this.panel2.Controls.Add(this.removeAllXButton);
			this.panel2.Controls.Add(this.addToXButton);
			this.panel2.Controls.Add(this.removeFromXButton);
			this.panel2.Name = "panel2";
			// 
			// removeAllXButton
			// 
			resources.ApplyResources(this.removeAllXButton, "removeAllXButton");
			this.removeAllXButton.Name = "removeAllXButton";
			this.removeAllXButton.UseVisualStyleBackColor = true;
			this.removeAllXButton.Click += new EventHandler(this.RemoveAllXButtonClick);
			// 
			// addToXButton
			// 
			resources.ApplyResources(this.addToXButton, "addToXButton");
			this.addToXButton.Name = "addToXButton";
			this.addToXButton.UseVisualStyleBackColor = true;
			this.addToXButton.Click += new EventHandler(this.AddToXButtonClick);
			// 
			// removeFromXButton
			// 
			resources.ApplyResources(this.removeFromXButton, "removeFromXButton");
			this.removeFromXButton.Name = "removeFromXButton";
			this.removeFromXButton.UseVisualStyleBackColor = true;
			this.removeFromXButton.Click += new EventHandler(this.RemoveFromXButtonClick);
			// 
			// XListBox
			// 
			resources.ApplyResources(this.XListBox, "XListBox");
			this.XListBox.FormattingEnabled = true;
			this.XListBox.Name = "XListBox";
			this.XListBox.SelectionMode = SelectionMode.MultiExtended;
			this.XListBox.SelectedIndexChanged += new EventHandler(this.XListBoxSelectedIndexChanged);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// tableSelector
			// 
			this.tableSelector.BackColor = SystemColors.ControlDark;
			resources.ApplyResources(this.tableSelector, "tableSelector");
			this.tableSelector.Name = "tableSelector";
			this.tableSelector.SelectedItem = null;
			this.tableSelector.SelectedIndexChanged += new EventHandler<EventArgs>(this.TableSelectorSelectedIndexChanged);
			// 
			// errorProvider1
			// 
			this.errorProvider1.BlinkStyle = ErrorBlinkStyle.NeverBlink;
			this.errorProvider1.ContainerControl = this;
			// 
			// DataRelationshipsDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Controls.Add(this.tableSelector);
			this.Name = "DataRelationshipsDialog";
			this.Load += new EventHandler(this.DataRelationshipsArgumentsControlLoad);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.panel3.PerformLayout();
			this.tableLayoutPanel5.ResumeLayout(false);
			this.tableLayoutPanel6.ResumeLayout(false);
			this.tableLayoutPanel6.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			((ISupportInitialize)(this.errorProvider1)).EndInit();
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Pairs a display text with a ComparisonMethod; the combo box shows Name through
		/// DisplayMember, so Name has to stay a public property.
		/// </summary>
		internal class DataComparisonMethodElement
		{
			private readonly string name;
			private readonly ComparisonMethod value;

			internal DataComparisonMethodElement(string name, ComparisonMethod value)
			{
				this.name = name;
				this.value = value;
			}

			public string Name
			{
				get
				{
					return this.name;
				}
			}

			/// <summary>
			/// Read back through casts in the selection-changed handler, in UpdateControl and in
			/// UpdateSettings.
			/// </summary>
			internal ComparisonMethod Value
			{
				get
				{
					return this.value;
				}
			}
		}
	}
}
