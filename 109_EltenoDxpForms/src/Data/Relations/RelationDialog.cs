/*
 * A Windows Forms dialog for choosing two tables, one column from each and an optional row method
 * per side, which together make a RelationColumnPair. Changes cascade through event handlers: a
 * table choice points its column selector at that table and refills the opposite table box; a
 * column choice limits which columns the other side offers and fills its method list; a method
 * choice recomputes the sample value and the OK button state. The constructor first builds lookup
 * structures from the existing pairs, leaving out the pair being edited. On OK, BuildPair orders
 * the pair by table name, and ValidateRelation checks types, cube KeyOf usage and cycles before
 * the result is stored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Forms.Data.Ncfe;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Forms.Data.Relations
{
	/// <summary>
	/// Dialog for editing a relation between two columns.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal sealed class RelationDialog : Form
	{
		/// <summary>
		/// Used only by ValidateRelation, to build the type-check context for the candidate pair.
		/// </summary>
		private readonly LicensedMethodRegistry licensedMethodRegistry;
		private readonly DataPropertyRegistry propertyRegistry;
		private readonly Elteno.Dxp.Data.Cxx.CxxSession session;

		/// <summary>
		/// The pair being edited, or null when adding. The handlers read it for the column and
		/// method names to preselect. It is replaced only when OK passes validation, so after a
		/// rejected OK it still holds the old value.
		/// </summary>
		private RelationColumnPair relationColumnPair;

		private readonly DialogMode dialogMode;
		/// <summary>
		/// Keyed by table name through KeyGetter, because pairs refer to tables by name only.
		/// </summary>
		private readonly ReplaceableKeyedCollection<string, IDataTable> availableTables;
		/// <summary>
		/// A copy of the caller's map. The cycle check uses it to tell whether two tables are
		/// already directly related.
		/// </summary>
		private readonly Dictionary<IDataTable, Set<IDataTable>> tableToDirectlyRelatedTables;
		/// <summary>
		/// Symmetric: a pair of columns a and b is recorded both as a→b and as b→a, so a lookup
		/// works from either side of the dialog.
		/// </summary>
		private readonly Dictionary<QualifiedName, Set<QualifiedName>> existingColumnRelations; //Used to quickly tell existing relations
		/// <summary>
		/// Maps each table that appears in an existing pair to the id of its connected group.
		/// Tables with no relation are absent. Ids start at 1.
		/// </summary>
		private readonly Dictionary<IDataTable, int> tableToGroup;

		/// <summary>
		/// Kept by reference, not copied. IsSelectableColumn reads it on every query.
		/// </summary>
		private readonly HashSet<IDataColumn> nonAllowedColumns;
		/// <summary>
		/// The existing pairs without the one being edited, so the edited pair never conflicts with
		/// itself in the group, column or cube checks.
		/// </summary>
		private readonly Set<RelationColumnPair> existingRelationPairs;

		private IContainer components;
		private Button cancelButton;
		private Button okButton;
		private Button helpButton;
		private Label leftTableLabel;
		private ComboBox leftTableComboBox;
		private Label leftColumnLabel;
		private ColumnSelectorComboBox leftColumnComboBox;
		private Label leftMethodLabel;
		private ComboBox leftMethodComboBox;
		private Label leftSampleLabel;
		private TextBox leftSampleTextBox;
		private Label rightTableLabel;
		private ComboBox rightTableComboBox;
		private Label rightColumnLabel;
		private Label rightMethodLabel;
		private ComboBox rightMethodComboBox;
		private Label rightSampleLabel;
		private TextBox rightSampleTextBox;
		private ErrorProvider errorProvider;
		private Panel errorProviderHelper2;
		private Panel errorProviderHelper1;
		private DxpHelpProvider helpProvider;
		private ColumnSelectorComboBox rightColumnSelectorComboBox;
		private TableLayoutPanel layoutPanel;
		private Panel leftPanel;
		private Panel rightPanel;

		/// <summary>
		/// Both column selectors start with IsSelectableColumn as their filter.
		/// ColumnSelectionChanged later swaps the opposite side's filter whenever a column is
		/// picked.
		/// </summary>
		private RelationDialog()
		{
			InitializeComponent();

			leftColumnComboBox.ColumnIncludePredicate = IsSelectableColumn;
			leftColumnComboBox.SelectedColumnChanged += leftColumnSelector_ColumnSelectionChanged;

			rightColumnSelectorComboBox.ColumnIncludePredicate = IsSelectableColumn;
			rightColumnSelectorComboBox.SelectedColumnChanged += rightColumnSelector_ColumnSelectionChanged;
		}

		/// <summary>
		/// Create a new dialog.
		/// </summary>
		/// <param name="tableOfInterest">The table the relation editor was opened from (used for initial table selection).</param>
		/// <param name="dataManager">The data manager for retrieving a method registry.</param>
		/// <param name="availableTables">All tables that can be selected.</param>
		/// <param name="tableToDirectlyRelatedTables">Existing relations, to be able to search the table graph.</param>
		/// <param name="pairToEdit">Existing column pair if we are editing (in that case, pass null to create a new pair).</param>
		/// <param name="existingPairs">Existing relations, not to allow interactions of a certain direction in the UI.</param>
		/// <param name="nonAllowedColumns">Columns that should not be included in the column selector.</param>
		public RelationDialog(IDataTable tableOfInterest, DataManager dataManager, RelationColumnPair pairToEdit,
			IEnumerable<IDataTable> availableTables, IDictionary<IDataTable, Set<IDataTable>> tableToDirectlyRelatedTables,
			IEnumerable<RelationColumnPair> existingPairs, HashSet<IDataColumn> nonAllowedColumns) : this()
		{
			// The registry and session taken here are kept for the type checks that run when OK is
			// pressed.
			Robustness.ValidateArgumentNotNull("dataManager", dataManager);

			licensedMethodRegistry = dataManager.Context.GetService<LicensedMethodRegistry>();
			propertyRegistry = dataManager.Properties;
			session = dataManager.Context.GetService<Elteno.Dxp.Data.Cxx.CxxSession>();

			this.availableTables = new ReplaceableKeyedCollection<string, IDataTable>(KeyGetter, availableTables);
			this.nonAllowedColumns = nonAllowedColumns;
			this.tableToDirectlyRelatedTables = new Dictionary<IDataTable, Set<IDataTable>>(tableToDirectlyRelatedTables);

			// Each table box leaves out the table chosen in the other box, so with fewer than two
			// tables one side would be empty.
			if (this.availableTables.Count < 2)
			{
				throw new ArgumentException("A relation has to work on at least two tables.");
			}

			// Setup relation definitions, which controls which column pairings are not allowed

			relationColumnPair = pairToEdit;

			// Duplicate pairs collapse in the Set before the edited pair is removed.
			existingRelationPairs = new Set<RelationColumnPair>();
			existingRelationPairs.AddRange(existingPairs);

			if (relationColumnPair != null)
			{
				existingRelationPairs.Remove(relationColumnPair);
			}

			// Calculate existing groups so we can figure out which tables that are related
			tableToGroup = new Dictionary<IDataTable, int>();
			// Merges tables into connected groups. Trace for the pairs A–B, C–D, B–C: A gets 1 and
			// B gets 2, then B merges into 1; C gets 3 and D gets 4, then D merges into 3; B (1)
			// and C (3) differ, so C and D move to 1 and group 3 is dropped.
			var groups = new Dictionary<int, Set<IDataTable>>();
			var groupCount = 1;
			foreach (RelationColumnPair pair in existingRelationPairs)
			{
				// Every existing pair must name tables that are in availableTables, since lookup
				// here is by name.
				IDataTable leftTable = this.availableTables[pair.LeftTable];
				IDataTable rightTable = this.availableTables[pair.RightTable];

				int leftGroupId;
				if (!tableToGroup.TryGetValue(leftTable, out leftGroupId))
				{
					leftGroupId = groupCount++;
					groups[leftGroupId] = new Set<IDataTable> {leftTable};
					tableToGroup[leftTable] = leftGroupId;
				}

				int rightGroupId;
				if (!tableToGroup.TryGetValue(rightTable, out rightGroupId))
				{
					rightGroupId = groupCount++;
					groups[rightGroupId] = new Set<IDataTable> {rightTable};
					tableToGroup[rightTable] = rightGroupId;
				}

				// The right group always folds into the left one. Each table in it is relabelled,
				// so tableToGroup stays consistent with groups.
				if (leftGroupId != rightGroupId) // Merge groups
				{
					Set<IDataTable> rightGroup = groups[rightGroupId];
					foreach (IDataTable table in rightGroup)
					{
						tableToGroup[table] = leftGroupId;
					}
					groups[leftGroupId].AddRange(rightGroup);
					groups.Remove(rightGroupId);
				}
			}


			// Built with the same existing pairs, so the pair under edit is never reported as
			// already existing for its own columns.
			existingColumnRelations = new Dictionary<QualifiedName, Set<QualifiedName>>();
			foreach (var pair in existingRelationPairs)
			{
				var leftQn = new QualifiedName(pair.LeftColumn, pair.LeftTable);
				var rightQn = new QualifiedName(pair.RightColumn, pair.RightTable);

				Set<QualifiedName> leftRelations;
				if (!existingColumnRelations.TryGetValue(leftQn, out leftRelations))
				{
					leftRelations = new Set<QualifiedName>();
					existingColumnRelations[leftQn] = leftRelations;
				}
				leftRelations.Add(rightQn);

				Set<QualifiedName> rightRelations;
				if (!existingColumnRelations.TryGetValue(rightQn, out rightRelations))
				{
					rightRelations = new Set<QualifiedName>();
					existingColumnRelations[rightQn] = rightRelations;
				}
				rightRelations.Add(leftQn);
			}

			// Setup the actual dialog

			dialogMode = (pairToEdit == null) ? DialogMode.Add : DialogMode.Edit;

			// Both the title and the initial selection depend on whether a pair was passed in.
			Text = (dialogMode == DialogMode.Add) ? Resources.RelationDialogTitleAdd : Resources.RelationDialogTitleEdit;

			// The edited pair's left table wins, then the table the editor was opened from; with
			// neither, the first table in the list is chosen.
			string desiredTableName = relationColumnPair != null ? relationColumnPair.LeftTable : (tableOfInterest == null ? null : tableOfInterest.Name);

			// Filling the left box fires its handler, which fills the left columns and then the
			// right table box. This sets up the whole dialog in one cascade.
			PopulateTableComboBox(leftTableComboBox, rightTableComboBox, desiredTableName, leftTableComboBox_SelectedIndexChanged);
		}

		/// <summary>
		/// Add-mode overload: it passes null as the pair to edit.
		/// </summary>
		public RelationDialog(IDataTable tableOfInterest, DataManager dataManager, IEnumerable<IDataTable> availableTables,
			IDictionary<IDataTable, Set<IDataTable>> tableToDirectlyRelatedTables, IEnumerable<RelationColumnPair> existingPairs,
			HashSet<IDataColumn> nonAllowedColumns)
			: this(tableOfInterest, dataManager, null, availableTables, tableToDirectlyRelatedTables, existingPairs, nonAllowedColumns)
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The selected or edited relation pair.
		/// </summary>
		/// <remarks>
		/// Will be swapped so that the table alphabetically first is on the left hand side (for consistency).
		/// </remarks>
		public RelationColumnPair RelationColumnPair { get { return relationColumnPair; } }

		/// <summary>
		/// Table names are the keys of availableTables, so lookups by name depend on them.
		/// </summary>
		private static string KeyGetter(IDataTable table)
		{
			return table.Name;
		}

		/// <summary>
		/// Filter used by both column selectors. It rejects columns whose data type is not simple,
		/// columns the caller excluded, and DataColumns whose values are a cube measure.
		/// </summary>
		private bool IsSelectableColumn(IDataColumn column)
		{
			if (!column.Properties.DataType.IsSimple) // only simple data types are allowed
			{
				return false;
			}

			if (nonAllowedColumns.Contains(column))
			{
				return false;
			}

			var dataColumn = column as DataColumn;
			if (dataColumn != null && dataColumn.Values.IsCubeMeasure)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Holds the table itself while the combo box shows its Name through ToString.
		/// </summary>
		private sealed class DataTableComboBoxItem
		{
			private readonly IDataTable dataTable;

			public DataTableComboBoxItem(IDataTable dataTable)
			{
				this.dataTable = dataTable;
			}

			public IDataTable Value { get { return dataTable; } }

			public override string ToString()
			{
				return dataTable.Name;
			}
		}

		/// <summary>
		/// Returns null when the box has no selection, for example while it is empty.
		/// </summary>
		private static IDataTable GetTable(ComboBox comboBox)
		{
			var tableItem = (DataTableComboBoxItem) comboBox.SelectedItem;

			return (tableItem == null) ? null : tableItem.Value;
		}

		/// <summary>
		/// Refills one table box, leaving out the table selected in the other box. It keeps the
		/// current selection if that table is still listed; otherwise it uses previousTableName
		/// (consulted only when nothing was selected yet) or falls back to the first item. The
		/// handler runs afterwards only if the selection could not be kept or the box had no table
		/// before. For example, if left is A and right is B, switching left to B drops B from the
		/// right box, so right moves to its first item and its handler resets the right columns.
		/// </summary>
		private void PopulateTableComboBox(ComboBox boxToPopulate, ComboBox otherTableBox, string previousTableName,
			EventHandler selectedIndexChanged)
		{
			boxToPopulate.BeginUpdate();

			IDataTable lastExcludedTable = GetTable(otherTableBox);
			IDataTable currentTable = GetTable(boxToPopulate);
			IDataTable previousTable = currentTable;

			boxToPopulate.Items.Clear();

			// Unregister this event handler to prevent resetting columns and methods in SelectedIndexChanged
			boxToPopulate.SelectedIndexChanged -= selectedIndexChanged;

			if ((currentTable == null) && !string.IsNullOrEmpty(previousTableName))
			{
				availableTables.TryGetValue(previousTableName, out currentTable);
			}

			DataTableComboBoxItem selectedItem = null;
			foreach (IDataTable table in availableTables)
			{
				if (table == lastExcludedTable)
				{
					continue;
				}

				var tableEntry = new DataTableComboBoxItem(table);
				boxToPopulate.Items.Add(tableEntry);
				if (table == currentTable)
				{
					selectedItem = tableEntry;
				}
			}

			// The box is disabled when the only table is the one already taken by the other side.
			var anyTableLeftInBox = boxToPopulate.Items.Count > 0;
			boxToPopulate.Enabled = anyTableLeftInBox;

			if (selectedItem != null)
			{
				boxToPopulate.SelectedItem = selectedItem;
			}
			else if (anyTableLeftInBox)
			{
				boxToPopulate.SelectedIndex = 0;
			}

			boxToPopulate.SelectedIndexChanged += selectedIndexChanged;

			boxToPopulate.EndUpdate();

			// This condition also ends the mutual recursion. When the right handler refills the
			// left box, the left table is still listed and was already selected, so the left
			// handler does not fire again.
			if (selectedItem == null || previousTable == null)
			{
				selectedIndexChanged(boxToPopulate, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Leaves only the None entry, disabled. Selecting it raises the method box handler, so the
		/// sample text and the OK button are refreshed.
		/// </summary>
		private static void EmptyMethodComboBox(ComboBox methodComboBox)
		{
			methodComboBox.BeginUpdate();
			methodComboBox.Items.Clear();
			methodComboBox.Items.Add(MethodComboBoxItem.None);
			methodComboBox.SelectedIndex = 0;
			methodComboBox.EndUpdate();
			methodComboBox.Enabled = false;
		}

		/// <summary>
		/// A method currently selected in the box takes precedence over previousMethod. This keeps
		/// the user's choice across a column change whenever the new column still offers that
		/// method; otherwise None is selected.
		/// </summary>
		private static void PopulateMethodComboBox(ComboBox methodComboBox, IDataTable table, IDataColumn column, string previousMethod)
		{
			methodComboBox.BeginUpdate();

			if ((methodComboBox.SelectedItem != MethodComboBoxItem.None) && (methodComboBox.SelectedItem != null))
			{
				// Only None and PublicMethodItem entries are ever added, so any other selection
				// can be cast.
				previousMethod = ((PublicMethodItem) methodComboBox.SelectedItem).Method.Name;
			}

			methodComboBox.Items.Clear();
			methodComboBox.Items.Add(MethodComboBoxItem.None);

			MethodComboBoxItem selectedItem = MethodComboBoxItem.None;
			foreach (IPublicMethod method in GetUsableMethods(table, column))
			{
				var methodItem = new PublicMethodItem(method);

				methodComboBox.Items.Add(methodItem);
				if (previousMethod == method.Name)
				{
					selectedItem = methodItem;
				}
			}

			methodComboBox.SelectedItem = selectedItem;

			methodComboBox.EndUpdate();

			methodComboBox.Enabled = true;
		}

		/// <summary>
		/// Collects the table's column methods that can be applied to this column. A method is
		/// dropped if its section is empty or in the excluded sections, or if its name is one of
		/// the three listed. A data-adapter row method qualifies if it takes one argument whose
		/// type is in the column type's lossless cast set. A row-based NCFE method qualifies if it
		/// returns a type for at least one of those lossless types. Names are compared
		/// case-insensitively, and the result is sorted by display name.
		/// </summary>
		private static IEnumerable<IPublicMethod> GetUsableMethods(IDataTable table, IDataColumn column)
		{
			var lossLess = column.Properties.DataType.CastsWithoutPrecisionLoss;
			var uniqueIds = new Set<string>(StringComparer.OrdinalIgnoreCase);

			var retval = new List<IPublicMethod>(); // Order is important, thats why we don't use Set

			const string MarkAsDocProperty = "DataTableProperty";
			const string MarkAsColumnProperty  = "DocumentProperty";
			const string InfoDesignerPropertyMethodName = "ColumnProperty";
			Set <string> invalidMethods = new Set<string>(StringComparer.OrdinalIgnoreCase)
			{
				MarkAsDocProperty,
				MarkAsColumnProperty,
				InfoDesignerPropertyMethodName,
			};

			Set <string> invalidSections = new Set<string>(StringComparer.OrdinalIgnoreCase)
			{
				Sections.Operators,
				Sections.BinningFunctions,
				Sections.StatisticalFunctions,
				Sections.MathFunctions,
				Sections.LogicalFunctions,
				Sections.RankingFunctions,
			};


			Predicate<IPublicMethod> invalidCheck = method =>
			{
				if (string.IsNullOrEmpty(method.Section)) return true;

				if (invalidSections.Contains(method.Section)) return true;

				if (invalidMethods.Contains(method.Name)) return true;

				return false;
			};

			foreach (var method in table.MethodRegistry.GetPublicMethods(DataMethodCategory.ColumnMethod))
			{
				// A name is recorded only when a method is accepted, so a later method with the
				// same name can still be taken if an earlier one was rejected.
				var isNotDuplicate = !uniqueIds.Contains(method.Name);
				var isAdequate = !invalidCheck(method);

				if (isAdequate && isNotDuplicate)
				{
					var dataAdapter = method as DataAdapterMethodWrapper;
					var functionAdapter = method as Elteno.Dxp.Data.Computations.Internals.INcfeMethod;

					if (dataAdapter != null && dataAdapter.IsRowMethod && dataAdapter.ArgumentTypes.Count == 1)
					{
						var argType = dataAdapter.ArgumentTypes[0];
						if (argType.DataType != null && lossLess.Contains(argType.DataType))
						{
							uniqueIds.Add(method.Name);
							retval.Add(method);
							// Skips the function-adapter test so a method that matches both kinds
							// is added only once.
							continue;
						}
					}

					if (functionAdapter != null && functionAdapter.RowBased)
					{
						foreach (var dataType in lossLess)
						{
							if (functionAdapter.GetReturnType(new[] { dataType.CalculationType }) != null)
							{
								uniqueIds.Add(method.Name);
								retval.Add(method);
								break;
							}
						}
					}

				}
			}

			retval.Sort((a, b) => string.Compare(a.DisplayName, b.DisplayName, StringComparison.OrdinalIgnoreCase));
			return retval;
		}

		/// <summary>
		/// None is a single shared instance, and the rest of the dialog compares against it by
		/// reference.
		/// </summary>
		private abstract class MethodComboBoxItem
		{
			public static MethodComboBoxItem None { get { return none; } }

			private static readonly NoneMethodComboBoxItem none = new NoneMethodComboBoxItem();

			private readonly string displayName;

			protected MethodComboBoxItem(string displayName)
			{
				this.displayName = displayName;
			}

			private sealed class NoneMethodComboBoxItem : MethodComboBoxItem
			{
				public NoneMethodComboBoxItem() : base(Resources.NoneString)
				{
				}
			}

			public override string ToString()
			{
				return displayName;
			}
		}

		private sealed class PublicMethodItem : MethodComboBoxItem
		{
			private readonly IPublicMethod method;

			public PublicMethodItem(IPublicMethod method) : base(method.DisplayName)
			{
				this.method = method;
			}

			public IPublicMethod Method { get { return method; } }
		}

		private enum DialogMode
		{
			Add = 0,
			Edit = 1,
		}

		private void leftTableComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Passes the edited pair's left column name and its right table name, so the cascade
			// can restore the edited selection.
			var originalTableName = relationColumnPair != null ? relationColumnPair.LeftColumn : null;
			var prevOtherTable = relationColumnPair != null ? relationColumnPair.RightTable : null;
			TableChanged(leftTableComboBox, rightTableComboBox, leftColumnComboBox, originalTableName, prevOtherTable,
				rightTableComboBox_SelectedIndexChanged);
		}

		/// <summary>
		/// Points the column selector at the table chosen in tableBox and preselects
		/// originalColumnName if that table has it and the current filter allows it. It then
		/// refills the opposite table box so it leaves out this table.
		/// </summary>
		private void TableChanged(ComboBox tableBox, ComboBox otherBox, ColumnSelectorComboBox columnBox, string originalColumnName, string otherPreviousTableName, EventHandler otherSelectedIndexChanged)
		{
			var leftTable = GetTable(tableBox);
			columnBox.DataTable = leftTable;

			IDataColumn originalLeftColumn;
			if (!string.IsNullOrEmpty(originalColumnName) && leftTable.TryGetColumn(originalColumnName, out originalLeftColumn) && columnBox.ColumnIncludePredicate(originalLeftColumn))
			{
				columnBox.SelectedColumn = originalLeftColumn;
			}
			PopulateTableComboBox(otherBox, tableBox, otherPreviousTableName, otherSelectedIndexChanged);
		}

		/// <summary>
		/// OK is enabled exactly when BuildPair succeeds, which means both a left and a right
		/// column are selected.
		/// </summary>
		private void UpdateButtons()
		{
			RelationColumnPair pair = BuildPair();

			okButton.Enabled = (pair != null);
		}

		private void rightTableComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			var originalTableName = relationColumnPair != null ? relationColumnPair.RightColumn : null;
			var prevOtherTable = relationColumnPair != null ? relationColumnPair.LeftTable : null;
			TableChanged(rightTableComboBox, leftTableComboBox, rightColumnSelectorComboBox, originalTableName, prevOtherTable, leftTableComboBox_SelectedIndexChanged);
		}

		private void leftColumnSelector_ColumnSelectionChanged(object sender, EventArgs e)
		{
			var prevMethod = relationColumnPair != null ? relationColumnPair.LeftMethodId : null;
			ColumnSelectionChanged(leftColumnComboBox, leftTableComboBox, rightColumnSelectorComboBox, rightTableComboBox, leftMethodComboBox, prevMethod);
		}

		/// <summary>
		/// With no column selected, the other side gets the plain filter and the method box is
		/// emptied. Otherwise the other side's filter also hides columns already related to the
		/// selected one. The other table is looked up each time the filter runs, not when it is
		/// built.
		/// </summary>
		private void ColumnSelectionChanged(ColumnSelectorComboBox columnBox, ComboBox tableBox, ColumnSelectorComboBox otherColumnBox, ComboBox otherTableBox, ComboBox methodBox, string previousMethod)
		{
			var selectedColumn = columnBox.SelectedColumn;
			if (selectedColumn == null)
			{
				otherColumnBox.ColumnIncludePredicate = IsSelectableColumn;
				EmptyMethodComboBox(methodBox);
			}
			else
			{
				var currentTable = GetTable(tableBox);

				Set<QualifiedName> existingRelations;
				if (existingColumnRelations.TryGetValue(new QualifiedName(selectedColumn.Properties.Name, currentTable.Name),
					out existingRelations))
				{
					otherColumnBox.ColumnIncludePredicate = delegate(IDataColumn otherColumn)
					{
						if (!IsSelectableColumn(otherColumn))
						{
							return false;
						}

						return !existingRelations.Contains(new QualifiedName(otherColumn.Properties.Name, GetTable(otherTableBox).Name));
					};
				}
				else
				{
					otherColumnBox.ColumnIncludePredicate = IsSelectableColumn;
				}

				PopulateMethodComboBox(methodBox, currentTable, selectedColumn, previousMethod);
			}
		}

		private void rightColumnSelector_ColumnSelectionChanged(object sender, EventArgs e)
		{
			var prevMethod = relationColumnPair != null ? relationColumnPair.RightMethodId : null;
			ColumnSelectionChanged(rightColumnSelectorComboBox, rightTableComboBox, leftColumnComboBox, leftTableComboBox, rightMethodComboBox, prevMethod);
		}

		/// <summary>
		/// Shows the result of evaluating the column, or method(column), on the current table. A
		/// DataColumn with external values gets a fixed message instead. An ExpressionException
		/// leaves the NotApplicable text. The OK button state is refreshed afterwards in every
		/// case.
		/// </summary>
		private void UpdateSampleValue(ColumnSelectorComboBox columnComboBox, ComboBox methodComboBox, TextBox sampleTextBox)
		{
			string calculatedSampleValue = Resources.NotApplicable;

			var selectedColumn = columnComboBox.SelectedColumn;
			var currentTable = columnComboBox.DataTable;

			if (selectedColumn != null)
			{

				var dataColumn = selectedColumn as DataColumn;
				if (dataColumn != null && dataColumn.Values.IsExternal)
				{
					calculatedSampleValue = Resources.ColumnSampleExternalData;
				}
				else
				{
					// Find the correct expression string

					var expressionString = methodComboBox.SelectedItem != MethodComboBoxItem.None
						? Localization.FormatInvariant("{0}({1})", ((PublicMethodItem) methodComboBox.SelectedItem).Method.Name, Elteno.Dxp.Data.Expressions.ExpressionUtilities.EscapeIdentifier(selectedColumn.Properties.Name))
						: Elteno.Dxp.Data.Expressions.ExpressionUtilities.EscapeIdentifier(selectedColumn.Properties.Name);

					// Compute the sample value

					try
					{
						IDataFormatter outputFormatter;
						DataValue value = SampleValueCapableExpression.CalculateSampleValue(currentTable, expressionString, false, false, out outputFormatter);

						calculatedSampleValue = value.HasValidValue ? outputFormatter.Format(value.ValidValue) : outputFormatter.FormatInvalid(null);
					}
					catch (ExpressionException)
					{
						// Faulty method combination, just means that we won't compute the sample value
					}
				}
			}

			sampleTextBox.Text = calculatedSampleValue;

			UpdateButtons();
		}

		/// <summary>
		/// The OK button carries DialogResult.OK, so the form closes after this handler unless the
		/// result is reset to None.
		/// </summary>
		private void okButton_Click(object sender, EventArgs e)
		{
			//Build relation column pair

			IDataColumn leftColumn;
			IDataColumn rightColumn;
			RelationColumnPair tmpRelationColumnPair = BuildPair(out leftColumn, out rightColumn);

			if (! ValidateRelation(tmpRelationColumnPair, leftColumn, rightColumn))
			{
				this.DialogResult = DialogResult.None;
				return;
			}

			this.relationColumnPair = tmpRelationColumnPair;
		}

		private RelationColumnPair BuildPair()
		{
			IDataColumn leftColumn;
			IDataColumn rightColumn;
			return BuildPair(out leftColumn, out rightColumn);
		}

		/// <summary>
		/// Returns null, with both out columns null, if either side has no column. The columns,
		/// method ids and display names are swapped together with the tables, so the out columns
		/// always match the pair's LeftTable and RightTable.
		/// </summary>
		private RelationColumnPair BuildPair(out IDataColumn leftColumn, out IDataColumn rightColumn)
		{
			var leftTable = GetTable(leftTableComboBox);
			var rightTable = GetTable(rightTableComboBox);
			leftColumn = leftColumnComboBox.SelectedColumn; //BuildPair only makes sense in the context of a dialog.

			if (leftColumn == null)
			{
				rightColumn = null;
				return null;
			}

			rightColumn = rightColumnSelectorComboBox.SelectedColumn;

			if (rightColumn == null)
			{
				leftColumn = null;
				return null;
			}

			// Get method ids and display names
			string leftMethodId = null;
			string leftMethodDisplayName = null;

			if (leftMethodComboBox.SelectedItem != MethodComboBoxItem.None)
			{
				var leftMethodItem = (PublicMethodItem) leftMethodComboBox.SelectedItem;

				leftMethodId = leftMethodItem.Method.Name;
				leftMethodDisplayName = leftMethodItem.Method.DisplayName;
			}

			string rightMethodId = null;
			string rightMethodDisplayName = null;

			if (rightMethodComboBox.SelectedItem != MethodComboBoxItem.None)
			{
				var rightMethodItem = (PublicMethodItem) rightMethodComboBox.SelectedItem;

				rightMethodId = rightMethodItem.Method.Name;
				rightMethodDisplayName = rightMethodItem.Method.DisplayName;
			}

			// Swap columns to be consistent
			if (rightTable.Name.CompareToOrdinal(leftTable.Name) < 0)
			{
				Swap(ref leftTable, ref rightTable);
				Swap(ref leftColumn, ref rightColumn);
				Swap(ref leftMethodId, ref rightMethodId);
				Swap(ref leftMethodDisplayName, ref rightMethodDisplayName);
			}

			var pair = new RelationColumnPair(leftTable.Name, rightTable.Name, leftColumn.Properties.Name, rightColumn.Properties.Name, leftMethodId, rightMethodId, leftMethodDisplayName, rightMethodDisplayName, true, relationColumnPair != null ? relationColumnPair.LeftCastType : null, relationColumnPair != null ? relationColumnPair.RightCastType : null);

			// The first pair carries the edited pair's cast types. If RelationColumnPair.Equals
			// finds any difference, the pair is rebuilt with null cast types.
			if (!pair.Equals(relationColumnPair))
			{
				// column(s) has changed - remove any previous user defined cast type
				pair = new RelationColumnPair(leftTable.Name, rightTable.Name, leftColumn.Properties.Name, rightColumn.Properties.Name, leftMethodId, rightMethodId, leftMethodDisplayName, rightMethodDisplayName, true, null, null);
			}
			
			return pair;
		}

		private static void Swap<T>(ref T lhs, ref T rhs)
		{
			T tmp = lhs;
			lhs = rhs;
			rhs = tmp;
		}

		private bool ValidateRelation(RelationColumnPair pair, IDataColumn leftColumn, IDataColumn rightColumn)
		{
			var typeCheckCtx = new QualifiedTypeCheckContext(licensedMethodRegistry.GlobalMethodRegistry, propertyRegistry, session);

			var leftTable = availableTables[pair.LeftTable];
			var rightTable = availableTables[pair.RightTable];

			typeCheckCtx.AddFakeTable(
				pair.LeftTable,
				new ImmutableList<string>(new[] { leftColumn.Properties.Name }),
				new ImmutableList<ImmutableDataColumnProperties>(new[] { ImmutableDataColumnProperties.CreateForTypeCheck(leftColumn.Properties, propertyRegistry) }),
				new ImmutableList<ColumnOrigin>(new[] { ColumnOrigin.Temporary }),
				leftTable.MethodRegistry.TypeCheckMethodRegistry);
			typeCheckCtx.AddFakeTable(
				pair.RightTable,
				new ImmutableList<string>(new[] { rightColumn.Properties.Name }),
				new ImmutableList<ImmutableDataColumnProperties>(new[] { ImmutableDataColumnProperties.CreateForTypeCheck(rightColumn.Properties, propertyRegistry) }),
				new ImmutableList<ColumnOrigin>(new[] { ColumnOrigin.Temporary }),
				rightTable.MethodRegistry.TypeCheckMethodRegistry);

			var leftExpr = pair.GetLeftExpression();
			var rightExpr = pair.GetRightExpression();

			ColumnOrigin origin;
			var leftType = leftExpr.GetExpressionReturnType(typeCheckCtx, pair.LeftTable, out origin);
			var rightType = rightExpr.GetExpressionReturnType(typeCheckCtx, pair.RightTable, out origin);


			// The types only need to cast one way. For example, if one side casts losslessly to
			// the other but not back, the check still passes.
			bool leftCasts = leftType.CastsWithoutPrecisionLoss.Contains(rightType);
			bool rightCasts = rightType.CastsWithoutPrecisionLoss.Contains(leftType);

			if (!leftCasts && !rightCasts)
			{
				MessageBoxUtilities.ShowLocalizedInformation(this, Localization.FormatInvariant(Resources.NoImplicitCast, leftType.Name, rightType.Name));
				return false;
			}

			IList<Exception> errors;
			if (!RelationsPairUtilities.TryValidateRelationPair(typeCheckCtx, pair, out errors))
			{
				// Falls back to the exception message when no user-facing text is available.
				var msgStr = ExceptionHelper.GetUserMessage(errors[0]);
				if (string.IsNullOrEmpty(msgStr))
				{
					msgStr = errors[0].Message;
				}
				MessageBox.Show(msgStr, Text, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, MessageBoxUtilities.GetMessageBoxOptions(this));
				return false;
			}

			if (!ValidateCubeRelation(leftTable, rightTable, pair))
			{
				return false;
			}

			// Verify adding the pair to existing ones doesn't introduce cyclical relations

			int leftGroup = 0;
			int rightGroup = 0;
			// Two tables that are already in the same group are connected through existing
			// relations. A new edge between them is accepted only if they are already directly
			// related, which adds another column pair to an existing link. For example, with A–B
			// and B–C, a new A–C is rejected and a second A–B pair is allowed.
			if (tableToGroup.TryGetValue(leftTable, out leftGroup)
				&& tableToGroup.TryGetValue(rightTable, out rightGroup)
				&& leftGroup == rightGroup)
			{
				Set<IDataTable> set = null;
				if (tableToDirectlyRelatedTables.TryGetValue(leftTable, out set) && !set.Contains(rightTable))
				{
					MessageBoxUtilities.ShowLocalizedInformation(this, Resources.RelationWillBecomeCyclical);
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// A table that does not support unaggregated queries counts as a cube. For every existing
		/// pair between the same two tables, in either order and with names compared
		/// case-insensitively, each cube side must use the KeyOf method exactly when the existing
		/// pair uses it on that same table.
		/// </summary>
		private bool ValidateCubeRelation(IDataTable leftTable, IDataTable rightTable, RelationColumnPair pair)
		{
			var isLeftCube = !leftTable.SupportsUnaggregatedQueries;
			var isRightCube = !rightTable.SupportsUnaggregatedQueries;
			// nothing to validate if neither side is a cube
			if (!isLeftCube && !isRightCube) return true;

			var leftName = pair.LeftTable;
			var rightName = pair.RightTable;
			var leftMethodId = pair.LeftMethodId;
			var rightMethodId = pair.RightMethodId;
			var isLeftKeyOf = isLeftCube && !string.IsNullOrEmpty(leftMethodId) && leftMethodId.Equals("KeyOf", StringComparison.OrdinalIgnoreCase);
			var isRightKeyOf = isRightCube && !string.IsNullOrEmpty(rightMethodId) && rightMethodId.Equals("KeyOf", StringComparison.OrdinalIgnoreCase);

			Func<RelationColumnPair, string, bool, string, bool> validateKeyOfUsage = (other, tableName, isKeyOf, otherTableName) =>
			{
				// Picks the existing pair's method on the side that matches tableName, because the
				// stored pair may have the tables in the opposite order.
				var otherTableMethodId = tableName.Equals(other.LeftTable, StringComparison.OrdinalIgnoreCase) ? other.LeftMethodId : other.RightMethodId;
				var isOtherKeyOf = !string.IsNullOrEmpty(otherTableMethodId) && otherTableMethodId.Equals("KeyOf", StringComparison.OrdinalIgnoreCase);
				if (isKeyOf && !isOtherKeyOf)
				{
					MessageBoxUtilities.ShowLocalizedInformation(this, Localization.Format(Resources.RelationDialog_KeyOfNotUsedPreviouslyError, tableName, otherTableName));
					return false;
				}
				if (!isKeyOf && isOtherKeyOf)
				{
					MessageBoxUtilities.ShowLocalizedInformation(this, Localization.Format(Resources.RelationDialog_KeyOfUsedPreviouslyError, tableName, otherTableName));
					return false;
				}
				return true;
			};

			foreach (var relationPair in existingRelationPairs.Where(rcp => (rcp.LeftTable.Equals(leftName, StringComparison.OrdinalIgnoreCase) && rcp.RightTable.Equals(rightName, StringComparison.OrdinalIgnoreCase)) ||
				(rcp.LeftTable.Equals(rightName, StringComparison.OrdinalIgnoreCase) && rcp.RightTable.Equals(leftName, StringComparison.OrdinalIgnoreCase))))
			{
				if (isLeftCube && !validateKeyOfUsage.Invoke(relationPair, leftName, isLeftKeyOf, rightName)) return false;
				if (isRightCube && !validateKeyOfUsage.Invoke(relationPair, rightName, isRightKeyOf, leftName)) return false;
			}

			return true;
		}

		/// <summary>
		/// Clears any error icons when focus leaves the OK button.
		/// </summary>
		private void okButton_Leave(object sender, EventArgs e)
		{
			errorProvider.Clear();
		}

		private void helpButton_Click(object sender, EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		/// <summary>
		/// A method change alters the expression, so the sample value and the OK state are
		/// recomputed.
		/// </summary>
		private void leftMethodComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateSampleValue(leftColumnComboBox, leftMethodComboBox, leftSampleTextBox);
		}

		private void rightMethodComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateSampleValue(rightColumnSelectorComboBox, rightMethodComboBox, rightSampleTextBox);
		}

		/// <summary>
		/// Designer layout. The text, positions and help flags come from the form's resources. OK
		/// and Cancel set their DialogResult and act as the Accept and Cancel buttons. The table
		/// and method box handlers are wired here, while the column selector filters and handlers
		/// are set afterwards in the private constructor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(RelationDialog));
			this.cancelButton = new Button();
			this.okButton = new Button();
			this.helpButton = new Button();
			this.leftTableLabel = new Label();
			this.leftTableComboBox = new ComboBox();
			this.leftColumnLabel = new Label();
			this.leftMethodLabel = new Label();
			this.leftMethodComboBox = new ComboBox();
			this.leftSampleLabel = new Label();
			this.leftSampleTextBox = new TextBox();
			this.rightTableLabel = new Label();
			this.rightTableComboBox = new ComboBox();
			this.rightColumnLabel = new Label();
			this.rightMethodLabel = new Label();
			this.rightMethodComboBox = new ComboBox();
			this.rightSampleLabel = new Label();
			this.rightSampleTextBox = new TextBox();
			this.errorProviderHelper2 = new Panel();
			this.errorProvider = new ErrorProvider(this.components);
			this.errorProviderHelper1 = new Panel();
			this.rightColumnSelectorComboBox = new ColumnSelectorComboBox();
			this.leftColumnComboBox = new ColumnSelectorComboBox();
			this.helpProvider = new DxpHelpProvider();
			this.layoutPanel = new TableLayoutPanel();
			this.leftPanel = new Panel();
			this.rightPanel = new Panel();
			((ISupportInitialize)(this.errorProvider)).BeginInit();
			this.layoutPanel.SuspendLayout();
			this.leftPanel.SuspendLayout();
			this.rightPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.helpProvider.SetShowHelp(this.cancelButton, ((bool)(resources.GetObject("cancelButton.ShowHelp"))));
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Name = "okButton";
			this.helpProvider.SetShowHelp(this.okButton, ((bool)(resources.GetObject("okButton.ShowHelp"))));
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new EventHandler(this.okButton_Click);
			this.okButton.Leave += new EventHandler(this.okButton_Leave);
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpProvider.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new EventHandler(this.helpButton_Click);
			// 
			// leftTableLabel
			// 
			resources.ApplyResources(this.leftTableLabel, "leftTableLabel");
			this.leftTableLabel.Name = "leftTableLabel";
			this.helpProvider.SetShowHelp(this.leftTableLabel, ((bool)(resources.GetObject("leftTableLabel.ShowHelp"))));
			// 
			// leftTableComboBox
			// 
			resources.ApplyResources(this.leftTableComboBox, "leftTableComboBox");
			this.leftTableComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.leftTableComboBox.FormattingEnabled = true;
			this.leftTableComboBox.Name = "leftTableComboBox";
			this.helpProvider.SetShowHelp(this.leftTableComboBox, ((bool)(resources.GetObject("leftTableComboBox.ShowHelp"))));
			this.leftTableComboBox.SelectedIndexChanged += new EventHandler(this.leftTableComboBox_SelectedIndexChanged);
			// 
			// leftColumnLabel
			// 
			resources.ApplyResources(this.leftColumnLabel, "leftColumnLabel");
			this.leftColumnLabel.Name = "leftColumnLabel";
			this.helpProvider.SetShowHelp(this.leftColumnLabel, ((bool)(resources.GetObject("leftColumnLabel.ShowHelp"))));
			// 
			// leftMethodLabel
			// 
			resources.ApplyResources(this.leftMethodLabel, "leftMethodLabel");
			this.leftMethodLabel.Name = "leftMethodLabel";
			this.helpProvider.SetShowHelp(this.leftMethodLabel, ((bool)(resources.GetObject("leftMethodLabel.ShowHelp"))));
			// 
			// leftMethodComboBox
			// 
			resources.ApplyResources(this.leftMethodComboBox, "leftMethodComboBox");
			this.leftMethodComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.leftMethodComboBox.FormattingEnabled = true;
			this.leftMethodComboBox.Name = "leftMethodComboBox";
			this.helpProvider.SetShowHelp(this.leftMethodComboBox, ((bool)(resources.GetObject("leftMethodComboBox.ShowHelp"))));
			this.leftMethodComboBox.SelectedIndexChanged += new EventHandler(this.leftMethodComboBox_SelectedIndexChanged);
			// 
			// leftSampleLabel
			// 
			resources.ApplyResources(this.leftSampleLabel, "leftSampleLabel");
			this.leftSampleLabel.Name = "leftSampleLabel";
			this.helpProvider.SetShowHelp(this.leftSampleLabel, ((bool)(resources.GetObject("leftSampleLabel.ShowHelp"))));
			// 
			// leftSampleTextBox
			// 
			resources.ApplyResources(this.leftSampleTextBox, "leftSampleTextBox");
			this.leftSampleTextBox.Name = "leftSampleTextBox";
			this.leftSampleTextBox.ReadOnly = true;
			this.helpProvider.SetShowHelp(this.leftSampleTextBox, ((bool)(resources.GetObject("leftSampleTextBox.ShowHelp"))));
			this.leftSampleTextBox.TabStop = false;
			// 
			// rightTableLabel
			// 
			resources.ApplyResources(this.rightTableLabel, "rightTableLabel");
			this.rightTableLabel.Name = "rightTableLabel";
			this.helpProvider.SetShowHelp(this.rightTableLabel, ((bool)(resources.GetObject("rightTableLabel.ShowHelp"))));
			// 
			// rightTableComboBox
			// 
			resources.ApplyResources(this.rightTableComboBox, "rightTableComboBox");
			this.rightTableComboBox.BackColor = System.Drawing.Color.White;
			this.rightTableComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.rightTableComboBox.FormattingEnabled = true;
			this.rightTableComboBox.Name = "rightTableComboBox";
			this.helpProvider.SetShowHelp(this.rightTableComboBox, ((bool)(resources.GetObject("rightTableComboBox.ShowHelp"))));
			this.rightTableComboBox.SelectedIndexChanged += new EventHandler(this.rightTableComboBox_SelectedIndexChanged);
			// 
			// rightColumnLabel
			// 
			resources.ApplyResources(this.rightColumnLabel, "rightColumnLabel");
			this.rightColumnLabel.Name = "rightColumnLabel";
			this.helpProvider.SetShowHelp(this.rightColumnLabel, ((bool)(resources.GetObject("rightColumnLabel.ShowHelp"))));
			// 
			// rightMethodLabel
			// 
			resources.ApplyResources(this.rightMethodLabel, "rightMethodLabel");
			this.rightMethodLabel.Name = "rightMethodLabel";
			this.helpProvider.SetShowHelp(this.rightMethodLabel, ((bool)(resources.GetObject("rightMethodLabel.ShowHelp"))));
			// 
			// rightMethodComboBox
			// 
			resources.ApplyResources(this.rightMethodComboBox, "rightMethodComboBox");
			this.rightMethodComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.rightMethodComboBox.FormattingEnabled = true;
			this.rightMethodComboBox.Name = "rightMethodComboBox";
			this.helpProvider.SetShowHelp(this.rightMethodComboBox, ((bool)(resources.GetObject("rightMethodComboBox.ShowHelp"))));
			this.rightMethodComboBox.SelectedIndexChanged += new EventHandler(this.rightMethodComboBox_SelectedIndexChanged);
			// 
			// rightSampleLabel
			// 
			resources.ApplyResources(this.rightSampleLabel, "rightSampleLabel");
			this.rightSampleLabel.Name = "rightSampleLabel";
			this.helpProvider.SetShowHelp(this.rightSampleLabel, ((bool)(resources.GetObject("rightSampleLabel.ShowHelp"))));
			// 
			// rightSampleTextBox
			// 
			resources.ApplyResources(this.rightSampleTextBox, "rightSampleTextBox");
			this.rightSampleTextBox.Name = "rightSampleTextBox";
			this.rightSampleTextBox.ReadOnly = true;
			this.helpProvider.SetShowHelp(this.rightSampleTextBox, ((bool)(resources.GetObject("rightSampleTextBox.ShowHelp"))));
			this.rightSampleTextBox.TabStop = false;
			// 
			// errorProviderHelper2
			// 
			resources.ApplyResources(this.errorProviderHelper2, "errorProviderHelper2");
			this.errorProviderHelper2.BackColor = System.Drawing.Color.Red;
			this.errorProviderHelper2.Name = "errorProviderHelper2";
			this.helpProvider.SetShowHelp(this.errorProviderHelper2, ((bool)(resources.GetObject("errorProviderHelper2.ShowHelp"))));
			// 
			// errorProvider
			// 
			this.errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
			this.errorProvider.ContainerControl = this;
			// 
			// errorProviderHelper1
			// 
			resources.ApplyResources(this.errorProviderHelper1, "errorProviderHelper1");
			this.errorProviderHelper1.BackColor = System.Drawing.Color.Red;
			this.errorProviderHelper1.Name = "errorProviderHelper1";
			this.helpProvider.SetShowHelp(this.errorProviderHelper1, ((bool)(resources.GetObject("errorProviderHelper1.ShowHelp"))));
			// 
			// rightColumnSelectorComboBox
			// 
			this.rightColumnSelectorComboBox.AllowExpression = false;
			this.rightColumnSelectorComboBox.AllowNoneSelection = false;
			resources.ApplyResources(this.rightColumnSelectorComboBox, "rightColumnSelectorComboBox");
			this.rightColumnSelectorComboBox.ColumnIncludePredicate = null;
			this.rightColumnSelectorComboBox.Expression = null;
			this.rightColumnSelectorComboBox.Name = "rightColumnSelectorComboBox";
			this.rightColumnSelectorComboBox.SelectedColumnSelectorItem = null;
			this.helpProvider.SetShowHelp(this.rightColumnSelectorComboBox, ((bool)(resources.GetObject("rightColumnSelectorComboBox.ShowHelp"))));
			// 
			// leftColumnComboBox
			// 
			this.leftColumnComboBox.AllowExpression = false;
			this.leftColumnComboBox.AllowNoneSelection = false;
			resources.ApplyResources(this.leftColumnComboBox, "leftColumnComboBox");
			this.leftColumnComboBox.ColumnIncludePredicate = null;
			this.leftColumnComboBox.Expression = null;
			this.leftColumnComboBox.Name = "leftColumnComboBox";
			this.leftColumnComboBox.SelectedColumnSelectorItem = null;
			this.helpProvider.SetShowHelp(this.leftColumnComboBox, ((bool)(resources.GetObject("leftColumnComboBox.ShowHelp"))));
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// layoutPanel
			// 
			resources.ApplyResources(this.layoutPanel, "layoutPanel");
			this.layoutPanel.Controls.Add(this.leftPanel, 0, 0);
			this.layoutPanel.Controls.Add(this.rightPanel, 1, 0);
			this.layoutPanel.Name = "layoutPanel";
			// 
			// leftPanel
			// 
			this.leftPanel.Controls.Add(this.leftTableLabel);
			this.leftPanel.Controls.Add(this.leftSampleTextBox);
			this.leftPanel.Controls.Add(this.leftSampleLabel);
			this.leftPanel.Controls.Add(this.leftMethodComboBox);
			this.leftPanel.Controls.Add(this.errorProviderHelper1);
			this.leftPanel.Controls.Add(this.leftMethodLabel);
			this.leftPanel.Controls.Add(this.leftColumnComboBox);
			this.leftPanel.Controls.Add(this.leftColumnLabel);
			this.leftPanel.Controls.Add(this.leftTableComboBox);
			resources.ApplyResources(this.leftPanel, "leftPanel");
			this.leftPanel.Name = "leftPanel";
			// 
			// rightPanel
			// 
			this.rightPanel.Controls.Add(this.rightTableLabel);
			this.rightPanel.Controls.Add(this.rightColumnSelectorComboBox);
			this.rightPanel.Controls.Add(this.rightSampleTextBox);
			this.rightPanel.Controls.Add(this.rightSampleLabel);
			this.rightPanel.Controls.Add(this.errorProviderHelper2);
			this.rightPanel.Controls.Add(this.rightTableComboBox);
			this.rightPanel.Controls.Add(this.rightMethodComboBox);
			this.rightPanel.Controls.Add(this.rightColumnLabel);
			this.rightPanel.Controls.Add(this.rightMethodLabel);
			resources.ApplyResources(this.rightPanel, "rightPanel");
			this.rightPanel.Name = "rightPanel";
			// 
			// RelationDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.layoutPanel);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RelationDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			((ISupportInitialize)(this.errorProvider)).EndInit();
			this.layoutPanel.ResumeLayout(false);
			this.leftPanel.ResumeLayout(false);
			this.leftPanel.PerformLayout();
			this.rightPanel.ResumeLayout(false);
			this.rightPanel.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
