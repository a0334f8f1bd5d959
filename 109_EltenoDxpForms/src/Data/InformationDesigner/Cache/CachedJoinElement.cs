/*
 * Keeps an editable, cached copy of a join between two tables, built from a stored JoinElement,
 * from a library entry, or from a set of join columns, and turned back into a JoinElement by
 * BuildCore. The join columns drive the rest: the distinct tables of those columns are the
 * candidates, and each target slot's list of possible tables holds those candidates minus the
 * table chosen for the other slot. Changing the columns re-picks both targets and rebuilds both
 * lists, while changing one target rebuilds only the other slot's list. Edits mark the element
 * dirty and, while it is new, also regenerate its suggested name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
	/// <summary>
	/// The CachedJoinElement is a cached wrapper representing a <see cref="JoinElement"/>.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class CachedJoinElement : CachedModelElement
	{
		/// <summary>
		/// Columns whose tables are the candidates for both target slots; its ItemsChanged handler
		/// re-picks the targets.
		/// </summary>
		private readonly CachedItemCollection<CachedDataSourceColumn> joinColumns;
		private readonly CachedItemReference<CachedDataSourceITable> targetTable1;
		/// <summary>
		/// Tables allowed in slot 1: every candidate table except the current TargetTable2. The
		/// TargetTable1 setter checks against this list.
		/// </summary>
		private readonly CachedItemCollection<CachedDataSourceITable> possibleFirstTables;
		private readonly CachedItemReference<CachedDataSourceITable> targetTable2;
		/// <summary>
		/// Tables allowed in slot 2: every candidate table except the current TargetTable1.
		/// </summary>
		private readonly CachedItemCollection<CachedDataSourceITable> possibleSecondTables;
		private string freehandExpression;
		private JoinConditionType joinConditionType;
		private bool isDefaultJoin;

		public event EventHandler FreehandExpressionChanged;
		/// <summary>
		/// Raised after PossibleTargetTables2 has been rebuilt, passing on the reference's own
		/// change arguments.
		/// </summary>
		public event EventHandler TargetTable1Changed;
		public event EventHandler TargetTable2Changed;

		internal CachedJoinElement(InformationModelCache cache, JoinElement element)
			: base(cache, element, Resources.JoinElementDisplayName)
		{
			List<DataSourceITable> tables = new List<DataSourceITable>();
			tables.Add(element.TargetTable1);
			tables.Add(element.TargetTable2);
			// The cast requires GetCachedItems to return a List, and the code relies on it keeping
			// input order, so index 0 maps to TargetTable1 and index 1 to TargetTable2.
			List<CachedDataSourceITable> cachedITables = (List<CachedDataSourceITable>)cache.GetCachedItems<CachedDataSourceITable, DataSourceITable>(tables);

			List<DataSourceColumn> initialJoinColumns = new List<DataSourceColumn>();
			foreach (DataSourceIColumn dataSourceIColumn in element.JoinCondition.JoinColumns)
			{
				// The explicit cast throws InvalidCastException for any join column that is not a
				// DataSourceColumn.
				initialJoinColumns.Add((DataSourceColumn)dataSourceIColumn);
			}

			Initialize(out joinColumns, out targetTable1, out targetTable2, out possibleFirstTables, out possibleSecondTables, Cache.GetCachedItems<CachedDataSourceColumn, DataSourceColumn>(initialJoinColumns), cachedITables[0], cachedITables[1]);
			freehandExpression = element.JoinCondition.FreehandExpression;
			joinConditionType = element.JoinCondition.JoinConditionType;
			isDefaultJoin = element.IsDefaultJoin;
		}

		/// <summary>
		/// Cache constructor that creates a cached join element, linked to the specified library item.
		/// </summary>
		internal CachedJoinElement(InformationModelCache cache, LibraryEntry item)
			: base(cache, item, Resources.JoinElementDisplayName)
		{
			// No columns and no targets, so both possible-table lists start empty; join type and
			// default flag keep their type defaults until Initiate overwrites them.
			Initialize(out joinColumns, out targetTable1, out targetTable2, out possibleFirstTables, out possibleSecondTables, new List<CachedDataSourceColumn>(), null, null);
			freehandExpression = string.Empty;
		}

		/// <summary>
		/// Creates a new cached join element instance in the given cache.
		/// </summary>
		/// <param name="cache">Cache.</param>
		/// <param name="name">Name of join element.</param>
		/// <param name="parent">Folder.</param>
		internal CachedJoinElement(InformationModelCache cache, string name, CachedFolderElement parent)
			: this(cache, name, new List<CachedDataSourceColumn>(), parent)
		{ }

		/// <summary>
		/// Creates a new cached join element in the given cache with given column elements as join columns.
		/// </summary>
		/// <param name="cache">Cache.</param>
		/// <param name="name">Name of join element.</param>
		/// <param name="initialColumns">Enumerable of columns to initialize as join columns.</param>
		/// <param name="parent">Folder.</param>
		internal CachedJoinElement(InformationModelCache cache, string name, IEnumerable<CachedDataSourceColumn> initialColumns, CachedFolderElement parent)
			: base(cache, name, parent, ElementType.Join, Resources.JoinElementDisplayName, initialColumns.GetEnumerator().MoveNext())
		{
			CachedDataSourceITable initialTargetTable1 = null;
			CachedDataSourceITable initialTargetTable2 = null;

			// Candidates come in order of first appearance. Columns A.x, B.y, A.z give [A, B], so
			// slot 1 gets A and slot 2 gets B; a single table fills only slot 1, and no columns
			// leave both slots null.
			ReadOnlyCollection<CachedDataSourceITable> startingTargetTables = GetAllApplicableTargetTables(initialColumns);
			if (startingTargetTables.Count == 1)
			{
				initialTargetTable1 = startingTargetTables[0];
			}
			else if (startingTargetTables.Count > 1)
			{
				initialTargetTable1 = startingTargetTables[0];
				initialTargetTable2 = startingTargetTables[1];
			}

			Initialize(out joinColumns, out targetTable1, out targetTable2, out possibleFirstTables, out possibleSecondTables, initialColumns, initialTargetTable1, initialTargetTable2);

			freehandExpression = string.Empty;
			// With no target chosen the name is left as given.
			if (initialTargetTable1 != null || initialTargetTable2 != null)
			{
				UpdateSuggestedName();
			}
		}

		/// <summary>
		/// Do all initiations for this element, used by the constructors.
		/// </summary>
		/// <param name="joinColumns">Will contain the joinColumns</param>
		/// <param name="targetTable1">Will contain the targetTable1</param>
		/// <param name="targetTable2">Will contain the targetTable2</param>
		/// <param name="targetTables1">Will contain the possible targetTables1</param>
		/// <param name="targetTables2">Will contain the possible targetTables2</param>
		/// <param name="initialJoinColumns">Enumerable of columns to initialize as join columns.</param>
		/// <param name="initialTable1">Initial value for targetTable1</param>
		/// <param name="initialTable2">Initial value for targetTable2</param>
		private void Initialize(out CachedItemCollection<CachedDataSourceColumn> joinColumns, out CachedItemReference<CachedDataSourceITable> targetTable1, out CachedItemReference<CachedDataSourceITable> targetTable2, out CachedItemCollection<CachedDataSourceITable> targetTables1, out CachedItemCollection<CachedDataSourceITable> targetTables2, IEnumerable<CachedDataSourceColumn> initialJoinColumns, CachedDataSourceITable initialTable1, CachedDataSourceITable initialTable2)
		{
			joinColumns = new CachedItemCollection<CachedDataSourceColumn>(initialJoinColumns);
			targetTable1 = new CachedItemReference<CachedDataSourceITable>(initialTable1);
			targetTable2 = new CachedItemReference<CachedDataSourceITable>(initialTable2);

			List<CachedDataSourceITable> initialPossibleFirstTables = new List<CachedDataSourceITable>();
			List<CachedDataSourceITable> initialPossibleSecondTables = new List<CachedDataSourceITable>();

			// If both initial tables are null, the possible lists stay empty even when columns
			// exist. With candidates [A, B, C], table 1 A and table 2 B, the lists become [A, C]
			// and [B, C].
			if (initialTable1 != null || initialTable2 != null)
			{
				foreach (CachedDataSourceITable dataSourceTable in GetAllApplicableTargetTables(initialJoinColumns))
				{
					if (dataSourceTable != initialTable2)
						initialPossibleFirstTables.Add(dataSourceTable);
					if (dataSourceTable != initialTable1)
						initialPossibleSecondTables.Add(dataSourceTable);
				}
			}

			targetTables1 = new CachedItemCollection<CachedDataSourceITable>(initialPossibleFirstTables);
			targetTables2 = new CachedItemCollection<CachedDataSourceITable>(initialPossibleSecondTables);

			// Handlers are attached only after the initial values are in place, so building them
			// raises nothing and does not mark the element dirty.
			joinColumns.ItemsChanged += this.joinColumns_ItemsChanged;

			targetTable1.ItemChanged += this.targetTable1_ItemChanged;
			targetTable2.ItemChanged += this.targetTable2_ItemChanged;

			// The element listens to its own events so that a new expression or join type renames
			// it before SetDirty runs in the setter.
			FreehandExpressionChanged += CachedJoinElement_FreehandExpressionChanged;
			JoinTypeChanged += CachedJoinElement_JoinTypeChanged;
		}

		/// <summary>
		/// Updates the suggested name automatically.
		/// </summary>
		private void CachedJoinElement_JoinTypeChanged(object sender, EventArgs e)
		{
			UpdateSuggestedName();
		}

		/// <summary>
		/// Updates the suggested name automatically.
		/// </summary>
		private void CachedJoinElement_FreehandExpressionChanged(object sender, EventArgs e)
		{
			UpdateSuggestedName();
		}

		/// <summary>
		/// The value of the old targettable 1 is possible again.
		/// the value of the old targettable 2 shouldn't be.
		/// </summary>
		private void targetTable1_ItemChanged(object sender, CachedItemChangedEventArgs e)
		{
			var possibles = new List<CachedDataSourceITable>();

			// Rebuilds only slot 2's list. While TargetTable1 is set, every candidate except it is
			// allowed; when it is cleared, the old value stays excluded. With [A, B, C], A to C
			// gives [A, B], and A to null gives [B, C].
			foreach (CachedDataSourceITable table in GetAllApplicableTargetTables(JoinColumns))
			{
				if (table != TargetTable1)
				{	
					if (TargetTable1 != null || table != e.OldValue)
						possibles.Add(table);
				}
			}

			PossibleTargetTables2.Replace(possibles);

			SetDirty();
			UpdateSuggestedName();

			if (TargetTable1Changed != null)
				TargetTable1Changed(this, e);
		}

		/// <summary>
		/// The value of the old targettable 2 is possible again.
		/// the value of the old targettable 1 shouldn't be.
		/// </summary>
		private void targetTable2_ItemChanged(object sender, CachedItemChangedEventArgs e)
		{
			var possibles = new List<CachedDataSourceITable>();

			// Mirror of targetTable1_ItemChanged: only slot 1's list is rebuilt, excluding the new
			// TargetTable2, or the old one when it was cleared.
			foreach (CachedDataSourceITable table in GetAllApplicableTargetTables(JoinColumns))
			{
				if (table != TargetTable2)
				{	
					if (TargetTable2 != null || table != e.OldValue)
						possibles.Add(table);	
				}
			}

			PossibleTargetTables1.Replace(possibles);

			SetDirty();
			UpdateSuggestedName();

			if (TargetTable2Changed != null)
				TargetTable2Changed(this, e);
		}

		/// <summary>
		/// Determines new table combinations after modification of join columns.
		/// </summary>
		private void joinColumns_ItemsChanged(object sender, EventArgs e)
		{
			List<CachedDataSourceITable> possibleTablesForTable1 = new List<CachedDataSourceITable>();
			List<CachedDataSourceITable> possibleTablesForTable2 = new List<CachedDataSourceITable>();

			ReadOnlyCollection<CachedDataSourceITable> allApplicableTargetTables = GetAllApplicableTargetTables(JoinColumns);

			bool containsPreviousSelected1 = false;
			bool containsPreviousSelected2 = false;
			// Records whether the current targets are still among the new candidates. Because of
			// the else, a table equal to both targets counts only for slot 2.
			foreach (CachedDataSourceITable allApplicableTargetTable in allApplicableTargetTables)
			{
				if (allApplicableTargetTable == this.TargetTable2)
					containsPreviousSelected2 = true;
				else if (allApplicableTargetTable == this.TargetTable1)
					containsPreviousSelected1 = true;

				if (containsPreviousSelected2 && containsPreviousSelected1)
					break;
			}

			CachedDataSourceITable previousSelectedTargetTable = null;
			CachedDataSourceITable previousSelectedTargetTable2 = null;

			// With one candidate, an existing target keeps its slot (slot 1 first); otherwise the
			// candidate goes to slot 1 and slot 2 is cleared.
			if (allApplicableTargetTables.Count == 1)
			{
				if (containsPreviousSelected1)
				{
					previousSelectedTargetTable = TargetTable1;
					previousSelectedTargetTable2 = null;
				}
				else if (containsPreviousSelected2)
				{
					previousSelectedTargetTable = null;
					previousSelectedTargetTable2 = TargetTable2;
				}
				else
				{
					previousSelectedTargetTable = allApplicableTargetTables[0];
					previousSelectedTargetTable2 = null;
				}
			}
			else if (allApplicableTargetTables.Count > 1)
			{
				// With several candidates, slot 1 keeps its table if still present. Otherwise it
				// takes the last candidate that is not TargetTable2 when that remains, or else the
				// first candidate. For [A, B, C] with TargetTable1 gone and TargetTable2 B, slot 1
				// becomes C.
				if (containsPreviousSelected1)
				{
					previousSelectedTargetTable = TargetTable1;
				}
				else if (containsPreviousSelected2)
				{
					foreach (CachedDataSourceITable previousTable in allApplicableTargetTables)
						if (previousTable != TargetTable2)
							previousSelectedTargetTable = previousTable;
				}
				else
				{
					previousSelectedTargetTable = allApplicableTargetTables[0];
				}

				if (containsPreviousSelected2)
				{
					previousSelectedTargetTable2 = TargetTable2;
				}
				else
				{
					// Slot 2 keeps its table if still present, otherwise it takes the last
					// candidate that differs from slot 1. For [A, B, C] with slot 1 A, slot 2
					// becomes C. With no candidates at all, both slots become null.
					foreach (CachedDataSourceITable previousTable in allApplicableTargetTables)
						if (previousTable != previousSelectedTargetTable)
							previousSelectedTargetTable2 = previousTable;
				}
			}

			foreach (CachedDataSourceITable allApplicableTargetTable in allApplicableTargetTables)
			{
				if(allApplicableTargetTable != previousSelectedTargetTable2)
					possibleTablesForTable1.Add(allApplicableTargetTable);
				if (allApplicableTargetTable != previousSelectedTargetTable)
					possibleTablesForTable2.Add(allApplicableTargetTable);
			}

			// Both lists are replaced before either target changes, and their events are let out
			// only after both targets are set, so anything reacting to them finds the final pair.
			PossibleTargetTables1.SuppressEvents();
			PossibleTargetTables1.Replace(possibleTablesForTable1);

			PossibleTargetTables2.SuppressEvents();
			PossibleTargetTables2.Replace(possibleTablesForTable2);

			// Reference events are suppressed because the item-changed handlers would otherwise
			// rebuild a possible list from one slot alone and raise TargetTable1Changed or
			// TargetTable2Changed.
			targetTable1.SuppressEvents();
			targetTable1.Value = previousSelectedTargetTable;
			targetTable1.ResumeEvents();

			targetTable2.SuppressEvents();
			targetTable2.Value = previousSelectedTargetTable2;
			targetTable2.ResumeEvents();

			PossibleTargetTables1.ReleaseEvents();
			PossibleTargetTables2.ReleaseEvents();
	
			SetDirty();
			UpdateSuggestedName();
		}

		/// <summary>
		/// Updates the element name to <code>tablename1 - tablename2</code> unless the name has been manually
		/// set, or the element has already been persisted.
		/// </summary>
		private void UpdateSuggestedName()
		{
			// Names are generated only while IsNew is true.
			if (IsNew)
			{
				if (JoinType == JoinConditionType.CrossJoin)
				{
					// Cross joins name every distinct column table in column order. Columns from
					// Orders then Customers give "Orders - Customers", then two spaces and the
					// join type's display name.
					Set<CachedDataSourceITable> foundTables = new Set<CachedDataSourceITable>();

					List<string> concatenatedName = new List<string>();

					foreach (CachedDataSourceColumn column in JoinColumns)
					{
						CachedDataSourceITable table = column.Table;
						if (!foundTables.Contains(table))
						{
							concatenatedName.Add(table.Name);
							foundTables.Add(table);
						}
					}

					SetName(string.Join(" - ", concatenatedName.ToArray()) + "  " + ResourceMapperService.GetDisplayName(JoinType));
				}
				else
				{
					// A missing table contributes an empty string, so with only slot 1 set the
					// result is "Orders - " followed by two spaces and the display name.
					string firstTableName = TargetTable1 != null ? TargetTable1.Name : string.Empty;
					string secondTableName = TargetTable2 != null ? TargetTable2.Name : string.Empty;
					SetName(firstTableName + " - " + secondTableName + "  " + ResourceMapperService.GetDisplayName(JoinType));
				}
			}
		}

		/// <summary>
		/// <see cref="CachedItem.Initiate(InformationModelElement)"/>.
		/// </summary>
		protected override void Initiate(InformationModelElement informationModelElement)
		{
			var je = (JoinElement)informationModelElement;

			// Events are suppressed so joinColumns_ItemsChanged does not pick targets itself; the
			// stored element's tables are applied below instead.
			joinColumns.SuppressEvents();
			
			List<DataSourceColumn> jConditionColumns = new List<DataSourceColumn>();
			foreach (DataSourceIColumn dataSourceIColumn in je.JoinCondition.JoinColumns)
			{
				jConditionColumns.Add((DataSourceColumn) dataSourceIColumn);
			}
			joinColumns.Replace(Cache.GetCachedItems<CachedDataSourceColumn, DataSourceColumn>(jConditionColumns));
			joinColumns.ResumeEvents();

			List<DataSourceITable> tables = new List<DataSourceITable>();
			tables.Add(je.TargetTable1);
			tables.Add(je.TargetTable2);
			// As in the first constructor, the list's order maps index 0 to TargetTable1 and index
			// 1 to TargetTable2.
			List<CachedDataSourceITable> cachedTargetTables = (List<CachedDataSourceITable>)Cache.GetCachedItems<CachedDataSourceITable, DataSourceITable>(tables);

			List<CachedDataSourceITable> possibleTables1 = new List<CachedDataSourceITable>();
			List<CachedDataSourceITable> possibleTables2 = new List<CachedDataSourceITable>();

			CachedDataSourceITable dstTable1 = cachedTargetTables[0];
			CachedDataSourceITable dstTable2 = cachedTargetTables[1];

			// Unlike Initialize, the lists are filled even when both stored tables are null; each
			// then holds every candidate.
			foreach (CachedDataSourceITable dataSourceTable in GetAllApplicableTargetTables(joinColumns))
			{
				if (dataSourceTable != dstTable2)
					possibleTables1.Add(dataSourceTable);
				if (dataSourceTable != dstTable1)
					possibleTables2.Add(dataSourceTable);
			}

			possibleFirstTables.SuppressEvents();
			possibleFirstTables.Replace(possibleTables1);
			possibleFirstTables.ResumeEvents();

			possibleSecondTables.SuppressEvents();
			possibleSecondTables.Replace(possibleTables2);
			possibleSecondTables.ResumeEvents();

			targetTable1.SuppressEvents();
			targetTable1.Value = dstTable1;
			targetTable1.ResumeEvents();

			targetTable2.SuppressEvents();
			targetTable2.Value = dstTable2;
			targetTable2.ResumeEvents();

			// The backing fields are set directly, so loading raises no change events, calls no
			// SetDirty and does not rename.
			freehandExpression = je.JoinCondition.FreehandExpression;
			joinConditionType = je.JoinCondition.JoinConditionType;
			isDefaultJoin = je.IsDefaultJoin;

			// The base call comes last, after every field of this type is loaded.
			base.Initiate(informationModelElement);
		}

		/// <summary>
		/// <see cref="CachedDataSourceItem{T}.DisposeCore"/>.
		/// </summary>
		protected override void DisposeCore()
		{
			// Detaches the self-subscriptions and the handlers added in Initialize before the
			// collection and references are disposed.
			FreehandExpressionChanged -= CachedJoinElement_FreehandExpressionChanged;
			JoinTypeChanged -= CachedJoinElement_JoinTypeChanged;
			joinColumns.ItemsChanged -= joinColumns_ItemsChanged;
			joinColumns.Dispose();
			targetTable1.ItemChanged -= targetTable1_ItemChanged;
			targetTable1.Dispose();
			targetTable2.ItemChanged -= targetTable2_ItemChanged;
			targetTable2.Dispose();

			base.DisposeCore();
		}

		public string FreehandExpression
		{
			get
			{
				LoadIfNecessary();
				return freehandExpression;
			}
			set
			{
				// Equal values are ignored. A real change first raises the event, which also
				// updates the suggested name, and then marks the element dirty.
				if (freehandExpression != value)
				{
					freehandExpression = value;
					if (FreehandExpressionChanged != null)
						FreehandExpressionChanged(this, new EventArgs());
					SetDirty();
				}
			}
		}

		public JoinConditionType JoinType
		{
			get
			{
				LoadIfNecessary();
				return joinConditionType;
			}
			set
			{
				// Same pattern as FreehandExpression; the element's own JoinTypeChanged handler
				// regenerates the name before SetDirty.
				if (joinConditionType != value)
				{
					joinConditionType = value;
					if (JoinTypeChanged != null)
						JoinTypeChanged(this, EventArgs.Empty);
					SetDirty();
				}
			}
		}

		public event EventHandler JoinTypeChanged;
	
		public bool IsDefault
		{
			get
			{
				LoadIfNecessary();
				return isDefaultJoin;
			}
			set
			{
				// Changes mark the element dirty but raise no event and leave the name alone.
				if (isDefaultJoin != value)
				{
					isDefaultJoin = value;
					SetDirty();
				}
			}
		}

		public CachedItemCollection<CachedDataSourceColumn> JoinColumns
		{
			get
			{
				LoadIfNecessary();
				return joinColumns;
			}
		}

		public CachedDataSourceITable TargetTable1
		{
			get
			{
				LoadIfNecessary();
				return targetTable1.Value;
			}
			set
			{
				// Null is always accepted and clears the slot. Any other table must already be in
				// PossibleTargetTables1, so the same table can never fill both slots through this
				// setter.
				if (value != null && ! PossibleTargetTables1.Contains(value))
				{
					throw ExceptionHelper.Argument("Table {0} has to be one of the join tables in possible tables 1", value.Path);
				}

				// Assigning through the reference triggers targetTable1_ItemChanged, which
				// rebuilds slot 2's list, marks the element dirty and renames it.
				targetTable1.Value = value;
			}
		}

		public CachedItemCollection<CachedDataSourceITable> PossibleTargetTables1
		{
			get
			{
				LoadIfNecessary();
				return possibleFirstTables;
			}
		}

		public CachedDataSourceITable TargetTable2
		{
			get
			{
				LoadIfNecessary();
				return targetTable2.Value;
			}
			set
			{
				// Same rule for slot 2: null clears it, and any other value must be in
				// PossibleTargetTables2.
				if (value != null && !PossibleTargetTables2.Contains(value))
				{
					throw ExceptionHelper.Argument("Table {0} has to be one of the join tables in possible tables 2", value.Path);
				}

				targetTable2.Value = value;
			}
		}

		public CachedItemCollection<CachedDataSourceITable> PossibleTargetTables2
		{
			get
			{
				LoadIfNecessary();
				return possibleSecondTables;
			}
		}

		/// <summary>
		/// Gets a list of all applicable tables for a target table based on the given list of columns.
		/// </summary>
		private static ReadOnlyCollection<CachedDataSourceITable> GetAllApplicableTargetTables(IEnumerable<CachedDataSourceColumn> joinColumns)
		{
			// Uniqueness is by reference, and order is first appearance. Columns A.x, B.y, A.z
			// give [A, B], and no columns give an empty collection.
			Set<CachedDataSourceITable> addedTables = new Set<CachedDataSourceITable>(ReferenceEqualityComparer<CachedDataSourceITable>.Default);
			List<CachedDataSourceITable> possibleTargetTables = new List<CachedDataSourceITable>();

			foreach (CachedDataSourceColumn column in joinColumns)
			{
				if (!addedTables.Contains(column.Table))
				{
					addedTables.Add(column.Table);
					possibleTargetTables.Add(column.Table);
				}
			}
			return possibleTargetTables.AsReadOnly();
		}

		/// <summary>
		/// <see cref="CachedModelElement.IsIncomplete"/>
		/// </summary>
		public override bool IsIncomplete
		{
			get
			{
				// True while either slot is empty; BuildCore needs both tables.
				return TargetTable1 == null || TargetTable2 == null;
			}
		}

		/// <summary>
		/// <see cref="CachedDataSourceItem{T}.BuildCore"/>
		/// </summary>
		protected override InformationModelElement BuildCore(Guid id, Guid parentId)
		{
			List<DataSourceIColumn> jconditionColumns = new List<DataSourceIColumn>();
			foreach (DataSourceColumn column in CachedDataSourceItem<DataSourceColumn>.GetItems<CachedDataSourceColumn, DataSourceColumn>(JoinColumns))
			{
				jconditionColumns.Add(column);
			}

		    // Calls Build on both target tables, so both must be set, that is IsIncomplete must be
		    // false; a null target would throw here.
		    return new JoinElement(TargetTable1.Build(), TargetTable2.Build(), new JoinCondition(JoinType, jconditionColumns, FreehandExpression), IsDefault, id, Name, Description, Properties, parentId);
		}

		/// <summary>
		/// <see cref="DataSourceItem.Icon"/>.
		/// </summary>
		public override Bitmap Icon
		{
			get { return Resources.JoinElement; }
		}
	}
}
