#pragma warning disable CA1507  // Name contains the word 'Private'.
#pragma warning disable CA1708  // Identifiers should differ by more than case.
#pragma warning disable CA1815  // Types should not extend equality.
#pragma warning disable CA1061  // Do not hide base class methods

namespace Elteno.Dxp.Data
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using System.Runtime.Serialization;

	using Elteno.Dxp.Data.Computations;
	using Elteno.Dxp.Data.Cxx;
	using Elteno.Dxp.Data.DataProperties;
	using Elteno.Dxp.Data.Expressions;
	using Elteno.Dxp.Data.Selections;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Internal.Utilities.Collections;


	[Serializable]
	[PersistenceVersion(11, 10)]
	[StateAwareSerialization]
	internal sealed class PartialExplicitSelection : PartialSelection, IDocumentNodeState
	{
		private readonly UndoableProperty<Selection> selection;

		// PartialExplicitSelection provides selection either through the 'selection' or (if that is null) through the 'lazySelection'.
		// The PartialExplicitSelections keyReferred to selection is replaced by a selection defined by a lambda function and this property.
		private readonly UndoableProperty<LazyUndoableValue<Selection>> lazySelection;

		/// <summary>
		/// Constructor used for serialization.
		/// </summary>
		/// <param name="dataTable"></param>
		/// <param name="dataSelectionOperation"></param>
		/// <param name="previousPrimaryKey"></param>
		/// <param name="previousSelection"></param>
		public PartialExplicitSelection(DataTable dataTable, DataSelectionOperation dataSelectionOperation, IList<CxxDataColumn> previousPrimaryKey, Selection previousSelection)
			: this(dataTable, dataSelectionOperation, (Selection)null, (LazyUndoableComputer<Selection>)null)
		{
			// The previous key columns and selection are kept so that UpdateNeeded can remap them
			// again whenever the table's row selection needs updating.
			previousPrimaryKeyColumns.SetValue(this, previousPrimaryKey);
			previousPrimaryKeySelection.SetValue(this, previousSelection);
			SetSelection(previousPrimaryKey, previousSelection);
		}

		/// <summary>
		/// Creates a new instance of the <see cref="Elteno.Dxp.Data.PartialExplicitSelection"/> type.
		/// </summary>
		/// <param name="dataTable">The ElementTree table</param>
		/// <param name="selection">An instance of the <see cref="Elteno.Dxp.Data.Selections.Selection"/> type, representing the partial selection.</param>
		/// <param name="dataSelectionOperation">The operator to be used when joining selections for different tables.</param>
		public PartialExplicitSelection(DataTable dataTable, DataSelectionOperation dataSelectionOperation, Selection selection)
			: this(dataTable, dataSelectionOperation, selection, null)
		{
		}

		/// <summary>
		/// Creates a new instance of the <see cref="Elteno.Dxp.Data.PartialExplicitSelection"/> type.
		/// </summary>
		/// <param name="dataTable">The ElementTree table</param>
		/// <param name="dataSelectionOperation">The operator to be used when joining selections for different tables.</param>
		/// <param name="computer">The computer that computes the selection from the table.</param>
		public PartialExplicitSelection(DataTable dataTable, DataSelectionOperation dataSelectionOperation, LazyUndoableComputer<Selection> computer)
			: this(dataTable, dataSelectionOperation, null, computer)
		{
		}

		private readonly DesignPatternViolationProperty<IList<CxxDataColumn>> previousPrimaryKeyColumns = new DesignPatternViolationProperty<IList<CxxDataColumn>>();
		private readonly DesignPatternViolationProperty<Selection> previousPrimaryKeySelection = new DesignPatternViolationProperty<Selection>();

		private PartialExplicitSelection(DataTable dataTable, DataSelectionOperation dataSelectionOperation, Selection selection, LazyUndoableComputer<Selection> computer)
			: base(GetDataTable(dataTable), dataSelectionOperation)
		{
			CreateProperty(PropertyNames.Selection, out this.selection, selection);
			LazyUndoableValue<Selection> lazySel = computer != null ? new LazyUndoableValue<Selection>(computer) : null;
			CreateProperty(PrivatePropertyNames.LazySelection, out lazySelection, lazySel);
		}

		/// <summary>
		/// A view is replaced by its root table, so the stored table reference survives reroot
		/// operations.
		/// </summary>
		private static DataTable GetDataTable(DataTable dataTable)
		{
			// Because of the complexity introduced by table management when using reroot operations in document model,
			// we want to explicitly make deep selections on partial-selections' to use the root table.
			// By doing so we ensure that the serialized selections table references will work
			// even if the root changes.
			DataView view = dataTable as DataView;
			if (view != null) dataTable = view.RootTable;

			return dataTable;
		}

		[SuppressMessage("Microsoft.Performance", "CA1903")]
		private PartialExplicitSelection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Selection, out this.selection);
			DeserializeProperty(info, context, PrivatePropertyNames.LazySelection, out this.lazySelection);
		}

		/// <summary>
		/// Gets the selection if available immediately.
		/// </summary>
		public bool TryGetSelection(out Selection selection)
		{
			// This never forces the lazy computation. It reports true only when a value is already
			// at hand.
			selection = this.selection.Value;
			if (selection != null) return true;
			if (lazySelection.Value.ValueContainer.IsComputed())
			{
				selection = lazySelection.Value.Value;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Gets the selection, which is guaranteed to be available.
		/// </summary>
		public override Selection Selection
		{
			get
			{
				// An explicit selection wins, and otherwise reading the lazy value may trigger its
				// computation.
				Selection value = this.selection.Value;
				if (value != null)
					return value;
				return lazySelection.Value.Value;
			}
		}

		/// <summary>
		/// Gets the selection if available immediately.
		/// </summary>
		public override bool TryGetSelectionValidInLive(out Selection selection)
		{
			selection = this.selection.Value;
			if (selection != null) return true;
			if (lazySelection.Value.ValueContainer.IsComputed())
			{
				selection = lazySelection.Value.Value;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns true if the selection matched a valid primary key marker when the table was saved last time.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal bool HasValidPrimaryKey
		{
			get { return Table.HasValidPrimaryKey; }
		}

		#region IDocumentNodeState Members

		object IDocumentNodeState.GetAdditionalStateData()
		{
			// The state captured here lets a row-index selection be restored by key values after
			// the rows change.
			return new PersistedSelection(Table, this.Selection);
		}

		bool IDocumentNodeState.IncludePropertyInState(UndoableNodeBase property)
		{ return true; }

		void IDocumentNodeState.OnPropertyStateChanged(Set<UndoableNodeBase> properties, object additionalData)
		{
			// The selection is restored only when the selection property itself is among the
			// changed properties and state data was captured.
			if (properties.Contains(this.selection) && additionalData != null)
			{
				PersistedSelection ps = (PersistedSelection)additionalData;
				SetSelection(ps.GetSelection(Table));
			}
		}

		#endregion

		[DoNotUseOutsideAssembly]
		internal void PopulateNameMapper(QualifiedNameMapper nameMapper)
		{
			// Only the explicit selection is visited here, and a lazy selection contributes no
			// names.
			Selection localSelection = this.selection.Value;
			if (localSelection != null)
			{
				WhereQueryNamesSelectionVisitor visitor = new WhereQueryNamesSelectionVisitor(nameMapper);
				localSelection.Accept(visitor);
			}
		}

		[DoNotUseOutsideAssembly]
		internal void SetSelection(Selection s)
		{
			// Both properties change inside one transaction, so undo reverts them together.
			// Clearing the lazy value makes the explicit selection the one that is used.
			InternalTransaction(new Executor(() =>
				{
					this.selection.Value = s;
					this.lazySelection.Value = null;
				}));
		}

		[DoNotUseOutsideAssembly]
		internal bool ReferringToDeletedTable()
		{
			Selection selection = this.Selection;
			if (selection == null)
				return false;

			using (var disposableCollection = new DisposableCollection())
			{
				DataManager dataManager = Context.GetService<DataManager>();
				ColumnExpressionParsed cep = selection.GetParsedWhereQuery(Table, disposableCollection, null);
				// An expression that does not parse is not reported as referring to a deleted
				// table.
				if (!cep.IsValid)
					return false;

				foreach (string tableName in cep.TableNames)
				{
					if (!dataManager.Tables.Contains(tableName))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Update selection on change of columns using where expressions in the explicit selection.
		/// The selection either gets updated to a better representation or the selection is removed.
		/// </summary>
		/// <param name="changedColumns">A hashset of columns with change in type or no longer existing.</param>
		/// <returns>True if the selection was cleared or changed</returns>
		[DoNotUseOutsideAssembly]
		internal bool UpdateSelectionOnColumnsChanged(HashSet<QualifiedName> changedColumns)
		{
			Selection selection = this.selection.Value;
			if (selection != null)
			{
				DataManager dataManager = Context.GetService<DataManager>();
				QualifiedTypeCheckContext tcc = new QualifiedTypeCheckContext(dataManager);

				using (var disposableCollection = new DisposableCollection())
				{
					// The callback registers any additional columns with the type check context,
					// so the type check below can resolve them.
					ColumnExpressionParsed cep = selection.GetParsedWhereQuery(Table, disposableCollection, (name, type, cxxId, origin) => tcc.AddAdditionalColumn(name, type.DefaultProperties, origin));

					if (cep.IsValid)
					{
						// The selection is emptied when any referred column has changed, or when
						// its table or the column itself no longer exists.
						if (selection.GetReferredColumns().Any(column =>
						{
							DataTable columnTable;
							return changedColumns.Contains(column) || !dataManager.Tables.TryGetValue(column.TableName, out columnTable) || !columnTable.ContainsColumn(column.Name);
						}))
						{
							// A column in the where expression has been removed or the type has been changed
							SetSelection(Selection.CreateEmpty());
							return true;
						}

						try
						{
							// This throws when the where condition does not type-check as boolean.
							cep.CreateTypecheckedExpression(tcc, Table.Name);
						}
						catch (Exceptions.ExpressionTypeException)
						{
							// Result type of the where condition expression is not boolean
							SetSelection(Selection.CreateEmpty());
							return true;
						}
					}

				}
			}
			return false;
		}

		[DoNotUseOutsideAssembly]
		internal void UpdateWhereQueries(QualifiedNameMapper nameMapper)
		{
			Selection selection = this.selection.Value;
			if (selection != null)
			{
				WhereQueryUpdateSelectionVisitor visitor = new WhereQueryUpdateSelectionVisitor(nameMapper);
				selection.Accept(visitor);
				// The transformed selection replaces the current one and clears any lazy
				// selection.
				SetSelection(visitor.GetTransformedSelection());
			}
		}

		/// <summary>
		/// This method is called when creating the document model.
		/// Override here to add custom event handler declarations.
		/// </summary>
		/// <param name="eventManager">
		/// The <see cref="Framework.DocumentModel.InternalEventManager"/> instance to use for declaring event handlers.
		/// </param>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);

			Trigger propertyChanged = Trigger.CreateMutablePropertyTrigger<DataTable>(this, PropertyNames.Table, UpdateNeededReferenceTrigger);

			// The handler runs deferred, after the triggering change has completed.
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInAffectedViews, UpdateNeeded, propertyChanged);
		}

		/// <summary>
		/// Populates the serialization info with the data needed to serialize this instance.
		/// </summary>
		/// <param name="info">An instance of the <see cref="System.Runtime.Serialization.SerializationInfo"/> type.</param>
		/// <param name="context">An instance of the <see cref="System.Runtime.Serialization.StreamingContext"/> type.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Both properties are serialized, matching the names read by the deserializing
			// constructor.
			SerializeProperty(info, context, this.selection);
			SerializeProperty(info, context, this.lazySelection);
		}

		private static readonly ReferenceTriggerDeclarer<DataTable> UpdateNeededReferenceTrigger =
			new ReferenceTriggerDeclarer<DataTable>(GetUpdateNeededReferenceTrigger);

		private static Trigger GetUpdateNeededReferenceTrigger(DataTable table)
		{
			// This fires when the table flags that its row selection needs updating, or when its
			// row indices change.
			Trigger changedRowSelTrigger = Trigger.CreatePropertyTrigger(table, DataTable.PropertyNames.RowSelectionNeedsUpdate);
			Trigger rowIndicesChanged = new RowSelectionUpdateTrigger(table);

			return Trigger.CreateCompositeTrigger(changedRowSelTrigger, rowIndicesChanged);
		}

		private void SetSelection(IEnumerable<CxxDataColumn> previousPrimaryKeys, Selection previousRowSelection)
		{
			// Create a Table of the old primary key values.
			List<CxxDataColumn> cxxDataColumns = new List<CxxDataColumn>(previousPrimaryKeys);

			// Convert the selection from referring to the primary key into referring to IndexSets. 
			PrimaryKeyColumnsMapping vcpkm = new PrimaryKeyColumnsMapping(Table, cxxDataColumns, Context.GetService<CxxSession>(), Context.GetService<GlobalMethodRegistry>());
			// The visitor rewrites key-value references in the previous selection into row index
			// sets on the current table.
			ReplaceDataTransformSelectionVisitor visitor = new ReplaceDataTransformSelectionVisitor(Table, vcpkm, false);
			previousRowSelection.Accept(visitor);
			Selection actualPartialSelection = visitor.GetTransformedSelection();

			SetSelection(actualPartialSelection);
		}

		private void UpdateNeeded(DocumentNode changedNode, PropertyName propertyName)
		{
			if (changedNode is DataTable)
			{
				DataSelection owner = this.Context.GetAncestor<DataSelection>();
				// An update without a DataSelection ancestor is treated as an error.
				if (owner == null)
				{
					throw new InvalidOperationException("Row selection needs update when owner is not set correctly.");
				}

				if ((propertyName == DataTable.PropertyNames.RowSelectionNeedsUpdate) && (Table == changedNode))
				{
					// Determine if the selection needs to be synchronized.
					IList<CxxDataColumn> previousPrimaryKeys = previousPrimaryKeyColumns.GetValue(this);
					// Saved primary key data takes precedence over updating a row-index selection
					// in place.
					if (previousPrimaryKeys != null)
					{
						Selection previousRowSelection = previousPrimaryKeySelection.GetValue(this);
						SetSelection(previousPrimaryKeys, previousRowSelection);
					}
					else if (Selection.IsRowIndexBased())
					{
						// Filters and markings are updated differently by the table.
						bool isFiltering = owner.Category == DataSelectionCategory.Filter;
						Selection newRowSelection = Table.UpdateRowSelection(this.Selection, isFiltering);
						// When the table cannot update the selection, the owner is treated as a
						// DataMarkingSelection and its selections for this table group are reset.
						if (newRowSelection != null)
						{
							SetSelection(newRowSelection);
							return;
						}

						((DataMarkingSelection)owner).ResetSelections(TableGroup);
					}
				}
			}
		}

		#region PersistedSelection
		/// <summary>
		/// Represents the details about a selection for persistence.  This is used for converting a row-index based selection
		/// to primary key selections.
		/// </summary>
		[Serializable]
		[PersistenceVersion(1, 0)]
		private class PersistedSelection : ISerializable
		{
			private const string KeyColumnIdString = "KeyColumnIds";
			private const string PreviousDistinctValuesIdString = "PreviousDistinctValues";
			private const string PreviousValueMapsIdString = "PreviousValueMaps";
			private const string SymbolicSelectionIdString = "SymbolicSelection";

			private readonly Selection symbolicSelection;
			private readonly List<Guid> keyColumnsIds = new List<Guid>();
			private readonly List<System.Collections.IList> previousDistinctValues = new List<System.Collections.IList>();
			private readonly List<ValueMap> previousValueMaps = new List<ValueMap>();


			/// <summary>
			/// Constructor for generating state data.
			/// </summary>
			public PersistedSelection(DataTable table, Selection selection)
			{
				// Save off symbolic selection state.
				if (!selection.IsRowIndexBased())
				{
					this.symbolicSelection = selection;
					return;
				}

				// Save off primary key information.
				if (table.HasValidPrimaryKey)
				{
					// Backup column information.  This information is used for converting the selection back to a selection
					// that is based on the indexset. 
					IndexSet rowSelectionIndexSet = selection.GetIndexSet(table);

					// Loop through and backup each primary key column's distinct values and value maps.	
					foreach (DataColumn dataColumn in table.PrimaryKey)
					{
						CxxDataColumn odc = dataColumn.AsCxxDataColumn();

						DistinctValues distinctValues = odc.DistinctValues;

						// This dispatches on the runtime element type of the distinct values. Any
						// type not listed falls through to the object version.
						if (distinctValues is DistinctValues<string>)
						{
							HandleDistinct<string>(rowSelectionIndexSet, odc, dataColumn.Id);
						}
						else if (distinctValues is DistinctValues<int>)
						{
							HandleDistinct<int>(rowSelectionIndexSet, odc, dataColumn.Id);
						}
						else if (distinctValues is DistinctValues<double>)
						{
							HandleDistinct<double>(rowSelectionIndexSet, odc, dataColumn.Id);
						}
						else if (distinctValues is DistinctValues<decimal>)
						{
							HandleDistinct<decimal>(rowSelectionIndexSet, odc, dataColumn.Id);
						}
						else if (distinctValues is DistinctValues<DateTime>)
						{
							HandleDistinct<DateTime>(rowSelectionIndexSet, odc, dataColumn.Id);
						}
						else if (distinctValues is DistinctValues<BinaryLargeObject>)
						{
							HandleDistinct<BinaryLargeObject>(rowSelectionIndexSet, odc, dataColumn.Id);
						}
						else if (distinctValues is DistinctValues<bool>)
						{
							HandleDistinct<bool>(rowSelectionIndexSet, odc, dataColumn.Id);
						}
						else if (distinctValues is DistinctValues<long>)
						{
							HandleDistinct<long>(rowSelectionIndexSet, odc, dataColumn.Id);
						}
						else if (distinctValues is DistinctValues<TimeSpan>)
						{
							HandleDistinct<TimeSpan>(rowSelectionIndexSet, odc, dataColumn.Id);
						}
						else
						{
							HandleDistinct<object>(rowSelectionIndexSet, odc, dataColumn.Id);
						}
					}
				}
			}

			/// <summary>
			/// Constructor for deserializing state data.
			/// </summary>
			protected PersistedSelection(SerializationInfo info, StreamingContext context)
			{
				keyColumnsIds = (List<Guid>)info.GetValue(KeyColumnIdString, typeof(List<Guid>));
				previousDistinctValues = (List<System.Collections.IList>)info.GetValue(PreviousDistinctValuesIdString, typeof(List<System.Collections.IList>));
				previousValueMaps = (List<ValueMap>)info.GetValue(PreviousValueMapsIdString, typeof(List<ValueMap>));
				symbolicSelection = (Selection)info.GetValue(SymbolicSelectionIdString, typeof(Selection));
			}

			/// <summary>
			/// Gets the selection represented by this persisted entity.
			/// </summary>
			/// <param name="dataTable">The DataTable that the selection belongs to. Current data state is used.</param>
			public Selection GetSelection(DataTable dataTable)
			{
				// A stored symbolic selection takes precedence over rebuilding from primary key
				// values.
				return symbolicSelection ?? MapToCurrentPrimaryKey(dataTable);
			}

			#region ISerializable Members

			public void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				info.AddValue(KeyColumnIdString, keyColumnsIds);
				info.AddValue(PreviousDistinctValuesIdString, previousDistinctValues);
				info.AddValue(PreviousValueMapsIdString, previousValueMaps);
				info.AddValue(SymbolicSelectionIdString, symbolicSelection);
			}

			#endregion

			private void HandleDistinct<T>(IndexSet rowSelectionIndexSet, CxxDataColumn odc, Guid id)
			{
				DistinctValues<T> distinctValues = (DistinctValues<T>)odc.DistinctValues;
				ValueMap distinctValueMap = odc.DistinctValueMap;

				List<int> rowValueIndexes = new List<int>();
				List<T> compactedValues = new List<T>();

				IndexSet valueIndexSet = distinctValueMap.GetValueIndexes(rowSelectionIndexSet);
				List<int> indexPointingIndexList = new List<int>(); //List of indexes which points to the least index of the relational hashtable/list

				using (IEnumerator<bool> itr = valueIndexSet.GetBooleanEnumerator())
				using (IEnumerator<T> tItr = distinctValues.GetEnumerator())
				{
					// Enumeration stops at the shorter of the value index set and the distinct
					// values.
					while (itr.MoveNext() && tItr.MoveNext())
					{
						if (itr.Current)
						{
							// This builds a map from each distinct-value index to its position in
							// compactedValues, using -1 for values that no selected row uses.
							// For example, with distinct values A, B and C and selected rows
							// holding only A and C, compactedValues becomes [A, C] and the map is [0, -1,
							// 1].
							indexPointingIndexList.Add(compactedValues.Count);
							compactedValues.Add(tItr.Current);
						}
						else
						{
							indexPointingIndexList.Add(-1);
						}
					}
				}

				// For each selected row, this records the compacted position of its key value, so
				// rows holding C, A give [1, 0]. The result is one entry per selected row, in row
				// order.
				foreach (int rowIndex in rowSelectionIndexSet)
				{
					int valueIndex = distinctValueMap.GetValueIndex(rowIndex);
					//Find out the least index of the value pointed by the distinctValueMap
					int indexPointeForValueIndex = indexPointingIndexList[valueIndex];
					rowValueIndexes.Add(indexPointeForValueIndex);
				}

				// These three lists stay parallel, holding one entry per primary key column in key
				// order. MapToCurrentPrimaryKey depends on that alignment.
				previousDistinctValues.Add(compactedValues);
				previousValueMaps.Add(new IndexMap(rowValueIndexes));
				keyColumnsIds.Add(id);
			}

			private Selection MapToCurrentPrimaryKey(DataTable table)
			{
				IndexSet newRowIndexSet = null;
				IList<DataColumn> newPrimaryKeyColumns = table.PrimaryKey;

				bool primaryKeyColumnOrderChanged = false;
				// The saved key is reused only when the column count matches, is non-zero, and
				// every column id matches at the same position. Otherwise the selection restores
				// as empty.
				if (newPrimaryKeyColumns.Count == keyColumnsIds.Count && newPrimaryKeyColumns.Count > 0)
				{
					for (int i = 0; i < newPrimaryKeyColumns.Count; i++)
					{
						if (newPrimaryKeyColumns[i].Id != keyColumnsIds[i])
						{
							primaryKeyColumnOrderChanged = true;
							break;
						}
					}
				}
				else
				{
					primaryKeyColumnOrderChanged = true;
				}

				if (!primaryKeyColumnOrderChanged)
				{
					// The distinct values and value maps must be pairs, one of each per key
					// column.
					if (previousDistinctValues.Count != previousValueMaps.Count)
					{
						throw new ArgumentException("The number of distinct values does not match the number of value maps.");
					}

					if (table.PrimaryKey.Count == previousValueMaps.Count)
					{
						var session = table.Context.GetService<CxxSession>();
						var globalMethodRegistry = table.Context.GetService<GlobalMethodRegistry>();

						CxxTableId tableId;
						List<ImmutableDataColumnProperties> immutableDataColumnPropertiesList = new List<ImmutableDataColumnProperties>();
						using (CxxTableBuilder builder = new CxxTableBuilder(session))
						{
							for (int i = 0; i < previousValueMaps.Count; i++)
							{
								var writer = builder.GetRowValuesWriter(newPrimaryKeyColumns[i].DataType.CxxDataType);
								newPrimaryKeyColumns[i].DataType.Accept(new ValueMapWriter(writer, previousValueMaps[i], previousDistinctValues[i]));
								immutableDataColumnPropertiesList.Add(newPrimaryKeyColumns[i].DataType.DefaultProperties);
							}

							tableId = builder.BuildTable();
						}

						List<CxxDataColumn> cxxDataColumns = new List<CxxDataColumn>();
						int i_newcol = 0;
						foreach (var columnId in session.ColumnManager.Tables.GetAllCurrentColumnIds(tableId))
						{
							// Each temporary column gets a fresh Guid name so that it cannot
							// collide with any existing column name.
							string cxxColumnName = Guid.NewGuid().ToString();
							ColumnOrigin origin = ColumnOrigin.SourceColumn(cxxColumnName, String.Empty, DataOrigin.Persistence);
							cxxDataColumns.Add(CxxDataColumn.Create(session, globalMethodRegistry, immutableDataColumnPropertiesList[i_newcol],
								columnId, tableId, cxxColumnName, origin));
							++i_newcol;
						}

						PrimaryKeyColumnsMapping vcpkm = new PrimaryKeyColumnsMapping(table, cxxDataColumns, session, table.Context.GetService<GlobalMethodRegistry>());
						// Every row of the rebuilt key table is treated as a candidate, and the
						// key mapping decides which current rows they match.
						IndexSet unknownSelection = new IndexSet(cxxDataColumns[0].RowCount, true);
						newRowIndexSet = vcpkm.GetNewRowIndexes(unknownSelection);

						CxxColumnManager ocm = new CxxColumnManager(session);
						// The temporary key table is removed once the mapping has been computed.
						ocm.Tables.Remove(tableId);
						// The index set is padded with unselected positions up to the table's row
						// count. For example, a capacity of 80 on a 100-row table appends 20 false
						// entries.
						newRowIndexSet.InsertIndexPositions(newRowIndexSet.Capacity, table.RowCount - newRowIndexSet.Capacity, false);
					}
				}

				if (newRowIndexSet == null)
					return Selection.CreateEmpty();

				return Selection.CreateFromIndexSet(newRowIndexSet, table);
			} 
			#endregion   // PersistedSelection
		}

		public abstract class PropertyNames : PartialSelection.PropertyNames
		{
			protected PropertyNames()
			{
			}
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames()
			{
			}

			/// <summary>
			/// Property name for the lazySelection property.
			/// </summary>
			public static readonly PropertyName LazySelection = CreatePropertyName("LazySelection");
		}
		private sealed class ValueMapWriter : IDataTypeVisitor
		{
			private readonly CxxWriter writer;
			private readonly ValueMap valueMap;
			private readonly System.Collections.IList distinctValues;
			public ValueMapWriter(CxxWriter writer, ValueMap valueMap, System.Collections.IList distinctValues)
			{
				this.writer = writer;
				this.valueMap = valueMap;
				this.distinctValues = distinctValues;
			}

			public void VisitUndefined()
			{
				throw ExceptionHelper.InvalidOperation("Undefined datatype not supported");
			}

			public void VisitString()
			{
				Write(CxxWriterUtilities.GetWriterMethodGetter<string>(DataType.String));
			}

			public void VisitInteger()
			{
				Write(CxxWriterUtilities.GetWriterMethodGetter<Int32>(DataType.Integer));
			}

			public void VisitReal()
			{
				Write(CxxWriterUtilities.GetWriterMethodGetter<Double>(DataType.Real));
			}

			public void VisitDate()
			{
				Write(CxxWriterUtilities.GetWriterMethodGetter<DateTime>(DataType.Date));
			}

			public void VisitDateTime()
			{
				Write(CxxWriterUtilities.GetWriterMethodGetter<DateTime>(DataType.DateTime));
			}

			public void VisitTime()
			{
				Write(CxxWriterUtilities.GetWriterMethodGetter<DateTime>(DataType.Time));
			}

			public void VisitCurrency()
			{
				Write(CxxWriterUtilities.GetWriterMethodGetter<decimal>(DataType.Currency));
			}

			public void VisitBinary()
			{
				Write(CxxWriterUtilities.GetWriterMethodGetter<BinaryLargeObject>(DataType.Binary));
			}

			public void VisitBoolean()
			{
				Write(CxxWriterUtilities.GetWriterMethodGetter<bool>(DataType.Boolean));
			}

			public void VisitLongInteger()
			{
				Write(CxxWriterUtilities.GetWriterMethodGetter<Int64>(DataType.LongInteger));
			}

			public void VisitTimeSpan()
			{
				Write(CxxWriterUtilities.GetWriterMethodGetter<TimeSpan>(DataType.TimeSpan));
			}

			public void VisitSingleReal()
			{
				Write(CxxWriterUtilities.GetWriterMethodGetter<Single>(DataType.SingleReal));
			}

			private void Write<T>(WriterMethodGetter<T> writerMethodGetter)
			{
				var wmt = writerMethodGetter(writer);
				ulong availableElements = 100;// is writer.Available ?? no!! writers internal buffersize should only be determining for how often the data is flushed to the actual cachefile
				bool[] nullMap = new bool[availableElements]; 
				T[] dataMap = new T[availableElements];
				int currentRowindex = 0;

				// The distinct values were stored as a List<T> by HandleDistinct<T>, so this cast
				// relies on the column's data type still matching the type used when the state was
				// captured.
				var tVals = (IList<T>)distinctValues;
				while (currentRowindex < valueMap.RowCount)
				{
					//Lets pipe data directly
					availableElements = Math.Min((ulong)(valueMap.RowCount - currentRowindex), writer.Available);
					// The scratch arrays are regrown to twice the chunk size whenever a chunk is
					// as long as or longer than them. For example, with the initial 100 slots, 300
					// rows left and writer.Available at 150, the chunk is 150 and both arrays
					// become 300 long.
					if ((ulong)nullMap.LongLength <= availableElements)
					{
						nullMap = new bool[availableElements*2];
						dataMap = new T[availableElements*2];
					}
					for (ulong x = 0; x < availableElements; x++)
					{
						int valueIndex = valueMap.GetValueIndex(currentRowindex);
						// A value index of -1 marks a row whose key value was not captured. Only
						// rows with a real value get their nullMap slot set to true and a data
						// value copied from the distinct list.
						if (valueIndex != -1)
						{
							nullMap[x] = true;
							dataMap[x] = tVals[valueIndex];
						}
						currentRowindex++;
					}
					// The chunk is handed over starting at offset 0 of the scratch arrays, and
					// then the writer is advanced by the same count so the next chunk lands after
					// it.
					wmt(0, dataMap, nullMap, availableElements);
					writer.Advance(availableElements);
				}
			}
		}
	}
}

#pragma warning restore CA1507  // Name contains the word 'Private'.
#pragma warning restore CA1708  // Identifiers should differ by more than case.
#pragma warning restore CA1815  // Types should not extend equality.
#pragma warning restore CA1061  // Do not hide base class methods
