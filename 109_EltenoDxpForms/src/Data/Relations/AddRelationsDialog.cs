/*
 * A modal Windows Forms dialog for viewing, adding, editing and removing column relations between
 * data tables. It works on a private copy of the relation pairs, which callers read back through
 * RelationPairs. Both public constructors chain to a private one that fills the table filter
 * drop-down, and selecting an item there rebuilds the list. Add and edit open a RelationDialog
 * that receives a map of each table to its directly related tables, built from the current pairs.
 * After every change the list is rebuilt from the filtered, sorted pairs and the button states are
 * recomputed, so OK stays enabled only while every pair is valid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Forms.Data.Relations
{
	[DoNotUseOutsideAssembly]
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Generated in designer")]
	internal class AddRelationsDialog : Form
	{
		/// <summary>
		/// Tables keyed by name through KeyGetter, so AddToRelationDictionary can resolve the
		/// table-name strings stored in each pair.
		/// </summary>
		private readonly ReplaceableKeyedCollection<string, IDataTable> availableTables;
		private readonly DataManager dataManager;
		/// <summary>
		/// Working list changed by add, edit and remove; the constructor copies the caller's
		/// sequence into a new list.
		/// </summary>
		private readonly IList<RelationColumnPair> relationPairs;
		/// <summary>
		/// Passed unchanged to every RelationDialog; the DataManager-only constructor supplies an
		/// empty set.
		/// </summary>
		private readonly HashSet<IDataColumn> nonAllowedColumns;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private IContainer components;
		private Button addButton;
		private Button editButton;
		private Button removeButton;
		private Button helpButton;
		private Button okButton;
		private Button cancelButton;
		private Label relationsLabel;
		private DxpHelpProvider helpProvider;
		private Label showLabel;
		private ComboBox tableComboBox;
		private ListViewWithCustomHeader relationsListView;
		private ColumnHeader leftTableColumn;
		private ColumnHeader rightTableColumn;

		/// <summary>
		/// For callers that supply their own tables and pending relations; with no initial table
		/// the drop-down starts on the all-tables entry at index 0.
		/// </summary>
		public AddRelationsDialog(DataManager dataManager,
			IEnumerable<IDataTable> availableTables,
			IEnumerable<RelationColumnPair> changedRelations,
			HashSet<IDataColumn> nonAllowedColumns)
			: this(dataManager, availableTables, changedRelations, null, nonAllowedColumns)
		{
		}

		/// <summary>
		/// Takes the tables and existing relations from dataManager and preselects initialTable if
		/// it is one of those tables.
		/// </summary>
		public AddRelationsDialog(DataManager dataManager, IDataTable initialTable)
			: this(dataManager, GetAvailableTables(dataManager), GetRelations(dataManager), initialTable, new HashSet<IDataColumn>())
		{
		}

		/// <summary>
		/// Chains to the parameterless constructor first, so the controls exist before the
		/// drop-down is filled.
		/// </summary>
		private AddRelationsDialog(DataManager dataManager,
			IEnumerable<IDataTable> availableTables,
			IEnumerable<RelationColumnPair> relationPairs,
			IDataTable initialTable, HashSet<IDataColumn> nonAllowedColumns)
			: this()
		{
			this.dataManager = dataManager;
			this.availableTables = new ReplaceableKeyedCollection<string, IDataTable>(KeyGetter, availableTables);

			this.relationPairs = new List<RelationColumnPair>(relationPairs);
			this.nonAllowedColumns = nonAllowedColumns;
			// The all-tables entry sits at index 0 and carries a null DataTable, which means no
			// filter; table entries therefore start at index 1.
			tableComboBox.Items.Add(TableItem.All);

			// Fill drop-down
			int selectedIndex = 0;
			int index = 1;

			foreach (IDataTable table in availableTables)
			{
				tableComboBox.Items.Add(new TableItem(table));
				// Matches by reference; if initialTable is null or not found, selectedIndex stays
				// 0. Example: with tables A, B, C and initialTable B, B is at index 2.
				if (ReferenceEquals(table, initialTable))
				{
					selectedIndex = index;
				}
				index++;
			}

			// Changing SelectedIndex from -1 raises SelectedIndexChanged, and its handler fills
			// the list and sets the buttons, so no explicit refresh is needed here.
			tableComboBox.SelectedIndex = selectedIndex;
		}

		private AddRelationsDialog()
		{
			InitializeComponent();

			// Overrides the MultiSelect = false set in InitializeComponent, so RemoveButtonClick
			// can delete several rows at once.
			relationsListView.MultiSelect = true;
			relationsListView.SpaceTwoColumnsEqually();
		}

		public List<RelationColumnPair> RelationPairs
		{
			get
			{
				// Returns a fresh list on every call, so callers cannot change the working list;
				// the pair objects themselves are shared.
				return new List<RelationColumnPair>(relationPairs);
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "messages are ok")]
		private static IEnumerable<IDataTable> GetAvailableTables(DataManager dataManager)
		{
			return dataManager.Tables;
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "messages are ok")]
		private static IEnumerable<RelationColumnPair> GetRelations(DataManager dataManager)
		{
			return RelationColumnPair.DissectRelations(dataManager);
		}

		private static string KeyGetter(IDataTable table)
		{
			return table.Name;
		}

		/// <summary>
		/// Event handler for <see cref="Control.Click"/>.
		/// It opens a dialog so the user can enter a new relation.
		/// Require that the <see cref="tableComboBox"/> has an item selected. 
		/// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Want to catch all exceptions")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "messages are ok")]
		private void AddButtonClick(object sender, EventArgs e)
		{
			// The cast relies on an item being selected, which the constructor guarantees. The
			// all-tables entry passes a null table. The predicate excludes no pair, so every
			// current relation goes into the map.
			using (RelationDialog dialog = new RelationDialog(((TableItem)tableComboBox.SelectedItem).DataTable, dataManager, availableTables,
				BuildTableToDirectlyRelatedTables(x => false), relationPairs, nonAllowedColumns))
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					var newPair = dialog.RelationColumnPair;
					// Appended at the end; the displayed order comes from the sort in
					// GetOrderedListOfPairsToInclude, not from list position.
					relationPairs.Add(newPair);
					UpdateRelationsListView();
				}
			}
			// check checkbuttons
			UpdateButtonStates();
		}

		/// <summary>
		/// Constructs a table to directly related table dictionary
		/// </summary>
		/// <param name="excludePredicate">optional predicate on pairs to exclude</param>
		/// <returns></returns>
		private Dictionary<IDataTable, Set<IDataTable>> BuildTableToDirectlyRelatedTables(Predicate<RelationColumnPair> excludePredicate)
		{
			var tableToDirectlyRelatedTables = new Dictionary<IDataTable, Set<IDataTable>>();
			foreach (RelationColumnPair pair in RelationPairs.Where(pair => !excludePredicate(pair)))
			{
				AddToRelationDictionary(tableToDirectlyRelatedTables, pair);
			}

			return tableToDirectlyRelatedTables;
		}

		private void AddToRelationDictionary(Dictionary<IDataTable, Set<IDataTable>> tableToDirectlyRelatedTables, RelationColumnPair p)
		{
			// Pairs store table names, so both ends are looked up by name in availableTables.
			IDataTable leftTable = availableTables[p.LeftTable];
			IDataTable rightTable = availableTables[p.RightTable];

			Set<IDataTable> set;
			if (!tableToDirectlyRelatedTables.TryGetValue(leftTable, out set))
			{
				set = new Set<IDataTable>();
				tableToDirectlyRelatedTables[leftTable] = set;
			}

			// Each pair is entered in both directions, so the map is symmetric: a pair between A
			// and B gives A→{B} and B→{A}.
			set.Add(rightTable);

			if (!tableToDirectlyRelatedTables.TryGetValue(rightTable, out set))
			{
				set = new Set<IDataTable>();
				tableToDirectlyRelatedTables[rightTable] = set;
			}

			set.Add(leftTable);
		}

		/// <summary>
		/// Opens a <see cref="RelationDialog"/> to re-edit the selected relation
		/// </summary>
		/// <param name="sender">The event sender, generated on a click on button <see cref="editButton"/></param>
		/// <param name="e">Arguments for the event</param>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Want to catch all exceptions")]
		private void EditButtonClick(object sender, EventArgs e)
		{
			// meaningless to edit multiple items since this will open up a dialog for each item
			// to edit, and only let you edit one at a time, so only edit the first item..
			//
			// Requirement - the relationsListView should know what table is selected, and 
			// therefore only show the currently selected table..
			//
			var selectedPair = GetSelectedRelation();

			// Opens without a fixed table and passes the pair being edited. The map leaves that
			// pair out, so its own link does not count as an existing relation. The edit button is
			// enabled only for a single selected pair, so selectedPair is normally not null.
			using (RelationDialog dialog = new RelationDialog(null, dataManager, selectedPair, availableTables,
				BuildTableToDirectlyRelatedTables(pair => pair == selectedPair), relationPairs, nonAllowedColumns))
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					var newPair = dialog.RelationColumnPair;
					// The index is read before Remove, so the edited pair takes the original
					// position in the working list.
					var index = relationPairs.IndexOf(selectedPair);
					relationPairs.Remove(selectedPair);
					relationPairs.Insert(index, newPair);
					UpdateRelationsListView();
				}
			}
			// check checkbuttons
			UpdateButtonStates();
		}

		private IEnumerable<RelationColumnPair> GetOrderedListOfPairsToInclude()
		{
			// A null DataTable, from the all-tables entry, keeps every pair.
			var filter = ((TableItem)tableComboBox.SelectedItem).DataTable;

			List<RelationColumnPair> pairsFilteredOnTable = new List<RelationColumnPair>();

			foreach (var pair in this.relationPairs)
			{
				// If any tables are selected...
				if (filter == null || filter.Name == pair.LeftTable || filter.Name == pair.RightTable)
				{
					pairsFilteredOnTable.Add(pair);
				}
			}

			// order by pair 
			// order by lefttable, righttable, leftcolumns, rightcolumns
			return pairsFilteredOnTable.OrderBy(pair => pair.LeftTable)
				.ThenBy(pair => pair.RightTable).ThenBy(pair => pair.LeftColumn).ThenBy(pair => pair.RightColumn);
		}

		/// <summary>
		/// Returns the selected <see cref="RelationColumnPair"/> in the <see cref="relationsListView"/>.
		/// If none, return <code>null</code>
		/// </summary>
		/// <returns>The selected <see cref="RelationColumnPair"/></returns>
		private RelationColumnPair GetSelectedRelation()
		{
			if (relationsListView.SelectedItems.Count < 1)
				return null;

			// Only the first selected item counts. Items whose Tag is not a RelationColumnPair
			// give null, which disables edit and remove.
			return relationsListView.SelectedItems[0].Tag as RelationColumnPair;
		}

		/// <summary>
		/// Calls the Help.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "messages are ok")]
		private void HelpButtonClick(object sender, EventArgs e)
		{
			// Uses the help keyword and navigator that InitializeComponent registers on the form
			// itself.
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		/// <summary>
		/// Enforces a resize operation on the <see cref="relationsListView"/>
		/// </summary>
		private void RelationsListViewResize(object sender, EventArgs e)
		{
			// Keeps the two columns at equal widths whenever the list is resized.
			relationsListView.SpaceTwoColumnsEqually();
		}

		/// <summary>
		/// Handles change of index selection in the <see cref="relationsListView"/>
		/// </summary>
		private void RelationsListViewSelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateButtonStates();
		}

		/// <summary>
		/// Removes the selected relation from the list of relationPair
		/// </summary>
		/// <param name="sender">The event sender, generated on a click on button <see cref="removeButton"/></param>
		/// <param name="e">Arguments for the event</param>
		private void RemoveButtonClick(object sender, EventArgs e)
		{
			// With more than one row selected, a single confirmation covers all of them; rows
			// without a pair Tag are skipped.
			if (relationsListView.SelectedItems.Count > 1)
			{
				// Prompt user if multiple selection
				if (MessageBoxUtilities.ShowLocalized(this, Resources.RelationPartDeleteQuestionTitle, MessageBoxButtons.YesNo,
						MessageBoxDefaultButton.Button2, MessageBoxIcon.Warning, Resources.DeleteMultipleColumnRelations) == DialogResult.Yes)
				{
					// gather selected items
					foreach (ListViewItem item in relationsListView.SelectedItems)
					{
						var relation = item.Tag as RelationColumnPair;
						if (relation != null)
							relationPairs.Remove(relation);
					}
					// update the listview
					UpdateRelationsListView();
					// Check buttons
					UpdateButtonStates();
				}
			}
			else
			{
				// Single selection: the prompt shows both column expressions of the pair before it
				// is deleted.
				var selectedRelation = GetSelectedRelation();
				if (selectedRelation == null)
					return;

				if (MessageBoxUtilities.ShowLocalized(this, Resources.RelationPartDeleteQuestionTitle, MessageBoxButtons.YesNo,
						MessageBoxDefaultButton.Button2, MessageBoxIcon.Warning, Resources.RelationPartDeleteQuestionFormat,
						   selectedRelation.GetLeftExpression(true), selectedRelation.GetRightExpression(true)) ==
					DialogResult.Yes)
				{
					// remove it from the pairs,
					relationPairs.Remove(selectedRelation);
					// update the listview
					UpdateRelationsListView();
					// Check buttons
					UpdateButtonStates();
				}
			}
		}

		/// <summary>
		/// Event handler for <see cref="ComboBox.SelectedIndexChanged"/>.
		/// It calls updateList</summary>
		private void TableComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateRelationsListView();
			UpdateButtonStates();
		}

		/// <summary>
		/// Updates the buttons dependent on if a relation is selected
		/// </summary>
		private void UpdateButtonStates()
		{
			bool relationSelected = GetSelectedRelation() != null;
			// Edit needs exactly one selected row that holds a pair; remove only needs the first
			// selected row to hold one.
			editButton.Enabled = relationSelected && relationsListView.SelectedItems.Count == 1;
			removeButton.Enabled = relationSelected;

			// Checks every pair, including those hidden by the table filter. An empty list passes,
			// so OK is enabled when there are no relations.
			var allPairsAreValid = RelationPairs.All(pair => pair.IsValid);

			okButton.Enabled = allPairsAreValid;
		}

		/// <summary>
		/// Method that updates the items in the relation listview
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1806:DoNotIgnoreMethodResults", MessageId = "Elteno.Dxp.Data.Expressions.Expression.TryResolve(System.String,System.String@,System.String@)", Justification = "messages are ok")]
		private void UpdateRelationsListView()
		{
			// BeginUpdate and EndUpdate stop repainting while the list is cleared and rebuilt.
			relationsListView.BeginUpdate();
			relationsListView.Items.Clear();

			IEnumerable<RelationColumnPair> orderedListOfPairsToInclude = GetOrderedListOfPairsToInclude();
			string lastLeft = null;
			string lastRight = null;

			foreach (RelationColumnPair pair in orderedListOfPairsToInclude)
			{
				// Add Header before first item and subsequent first item occurances
				if (lastLeft == null || lastLeft != pair.LeftTable || lastRight == null || lastRight != pair.RightTable)
				{
					relationsListView.AddHeaderListViewItem(new string[] { pair.LeftTable, pair.RightTable });
					lastLeft = pair.LeftTable;
					lastRight = pair.RightTable;
				}

				ColumnExpressionParsed leftEx = pair.GetLeftExpression();
				ColumnExpressionParsed rightEx = pair.GetRightExpression();

				// Simple columns show their bare name; other expressions show their unqualified
				// text.
				var leftName = leftEx.IsSimpleColumn ? leftEx.FirstColumnName : leftEx.Unqualify().ToString();
				var rightName = rightEx.IsSimpleColumn ? rightEx.FirstColumnName : rightEx.Unqualify().ToString();

				// Tag links the row back to its pair for selection, edit and removal.
				ListViewItem item = new ListViewItem(new[] { leftName, rightName }) { Tag = pair };
				// Invalid pairs are drawn in red, matching the rule that disables OK.
				if (!pair.IsValid)
					item.ForeColor = Color.Red;
                
				relationsListView.Items.Add(item);
			}

			relationsListView.EndUpdate();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddRelationsDialog));
			this.addButton = new System.Windows.Forms.Button();
			this.editButton = new System.Windows.Forms.Button();
			this.removeButton = new System.Windows.Forms.Button();
			this.helpButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.relationsLabel = new System.Windows.Forms.Label();
			this.showLabel = new System.Windows.Forms.Label();
			this.tableComboBox = new System.Windows.Forms.ComboBox();
			this.helpProvider = new DxpHelpProvider();
			this.relationsListView = new ListViewWithCustomHeader();
			this.leftTableColumn = new System.Windows.Forms.ColumnHeader();
			this.rightTableColumn = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// addButton
			// 
			resources.ApplyResources(this.addButton, "addButton");
			this.addButton.Name = "addButton";
			this.helpProvider.SetShowHelp(this.addButton, ((bool)(resources.GetObject("addButton.ShowHelp"))));
			this.addButton.UseVisualStyleBackColor = true;
			this.addButton.Click += new System.EventHandler(this.AddButtonClick);
			// 
			// editButton
			// 
			resources.ApplyResources(this.editButton, "editButton");
			this.editButton.Name = "editButton";
			this.helpProvider.SetShowHelp(this.editButton, ((bool)(resources.GetObject("editButton.ShowHelp"))));
			this.editButton.UseVisualStyleBackColor = true;
			this.editButton.Click += new System.EventHandler(this.EditButtonClick);
			// 
			// removeButton
			// 
			resources.ApplyResources(this.removeButton, "removeButton");
			this.removeButton.Name = "removeButton";
			this.helpProvider.SetShowHelp(this.removeButton, ((bool)(resources.GetObject("removeButton.ShowHelp"))));
			this.removeButton.UseVisualStyleBackColor = true;
			this.removeButton.Click += new System.EventHandler(this.RemoveButtonClick);
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpProvider.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.HelpButtonClick);
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Name = "okButton";
			this.helpProvider.SetShowHelp(this.okButton, ((bool)(resources.GetObject("okButton.ShowHelp"))));
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.helpProvider.SetShowHelp(this.cancelButton, ((bool)(resources.GetObject("cancelButton.ShowHelp"))));
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// relationsLabel
			// 
			resources.ApplyResources(this.relationsLabel, "relationsLabel");
			this.relationsLabel.Name = "relationsLabel";
			this.helpProvider.SetShowHelp(this.relationsLabel, ((bool)(resources.GetObject("relationsLabel.ShowHelp"))));
			// 
			// showLabel
			// 
			resources.ApplyResources(this.showLabel, "showLabel");
			this.showLabel.Name = "showLabel";
			this.helpProvider.SetShowHelp(this.showLabel, ((bool)(resources.GetObject("showLabel.ShowHelp"))));
			// 
			// tableComboBox
			// 
			resources.ApplyResources(this.tableComboBox, "tableComboBox");
			this.tableComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.tableComboBox.FormattingEnabled = true;
			this.tableComboBox.Name = "tableComboBox";
			this.helpProvider.SetShowHelp(this.tableComboBox, ((bool)(resources.GetObject("tableComboBox.ShowHelp"))));
			this.tableComboBox.SelectedIndexChanged += new System.EventHandler(this.TableComboBoxSelectedIndexChanged);
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// relationsListView
			// 
			resources.ApplyResources(this.relationsListView, "relationsListView");
			this.relationsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.leftTableColumn,
				this.rightTableColumn});
			this.relationsListView.FullRowSelect = true;
			this.relationsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.relationsListView.MultiSelect = false;
			this.relationsListView.Name = "relationsListView";
			this.helpProvider.SetShowHelp(this.relationsListView, ((bool)(resources.GetObject("relationsListView.ShowHelp"))));
			this.relationsListView.UseCompatibleStateImageBehavior = false;
			this.relationsListView.View = System.Windows.Forms.View.Details;
			this.relationsListView.SelectedIndexChanged += new System.EventHandler(this.RelationsListViewSelectedIndexChanged);
			this.relationsListView.Resize += new System.EventHandler(this.RelationsListViewResize);
			// 
			// AddRelationsDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.relationsListView);
			this.Controls.Add(this.tableComboBox);
			this.Controls.Add(this.showLabel);
			this.Controls.Add(this.addButton);
			this.Controls.Add(this.editButton);
			this.Controls.Add(this.removeButton);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.relationsLabel);
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddRelationsDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private sealed class TableItem
		{
			/// <summary>
			/// The all-tables entry: it shows a localized label and has a null DataTable, which
			/// GetOrderedListOfPairsToInclude treats as no filter.
			/// </summary>
			public static readonly TableItem All = new TableItem(Elteno.Dxp.Forms.Properties.Resources.RelationsDialogAllDataTables);

			private readonly IDataTable dataTable;
			private readonly string displayName;

			public TableItem(IDataTable dataTable)
			{
				displayName = dataTable.Name;
				this.dataTable = dataTable;
			}

			private TableItem(string displayName)
			{
				this.displayName = displayName;
				dataTable = null;
			}

			public IDataTable DataTable
			{
				get
				{
					return dataTable;
				}
			}

			/// <summary>
			/// The ComboBox uses ToString for the text it shows, so each entry displays the table
			/// name or the all-tables label.
			/// </summary>
			public override string ToString()
			{
				return displayName;
			}
		}
	}
}
