/*
 * Holds a list-box filter over one data column: which distinct values are selected, whether all
 * values or empty values are included, a search expression and display settings. The selection
 * lives in one of two nested state nodes. The table-backed state keeps an index set over the
 * column's distinct keys and mirrors it as a boolean column in a low-level view. The list state
 * keeps the selected values themselves, and CreateSelectedValuesState picks it when the table
 * streams or loads data on demand. Runtime properties compute the filtered rows, the values left
 * by other filters and the values left after searching, and triggers recompute them. Read and
 * CreateModifyAction serve paged reads and selection edits from the client script, applying edits
 * as actions on the attached live node.
 */
namespace Elteno.Dxp.Application.Filters
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Linq;
	using System.Runtime.Serialization;
	using System.Text;
	using log4net;
	using Elteno.Dxp.Application.Properties;
	using Elteno.Dxp.Application.Tools;
	using Elteno.Dxp.Application.Visuals.Components;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.Access.QueryExecution;
	using Elteno.Dxp.Data.Computations;
	using Elteno.Dxp.Data.Computations.Internals;
	using Elteno.Dxp.Data.Cursors;
	using Elteno.Dxp.Data.Cxx;
	using Elteno.Dxp.Data.DataProperties;
	using Elteno.Dxp.Data.Exceptions;
	using Elteno.Dxp.Data.Expressions;
	using Elteno.Dxp.Data.Hub;
	using Elteno.Dxp.Data.Persistence;
	using Elteno.Dxp.Data.Selections;
	using Elteno.Dxp.Data.Visuals;
	using Elteno.Dxp.Drawing;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.ImmutableCollections;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Diagnostics;
	using Elteno.Dxp.Internal.Search;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Internal.Utilities.Collections;
	using Elteno.Dxp.Json;

	/// <summary>
	/// Represents a (possibly filtered) list of a column's values, along with a selection of values in it.
	/// </summary>
	[Serializable]
	[PersistenceVersion(49, 0)]
	[PersistenceCompatibilityFieldAdded(24, 0, "CheckBoxMode", typeof(bool))]
	[PersistenceCompatibilityFieldAdded(36, 0, "SelectedValuesState", typeof(ListBoxFilter.SelectedValuesState))]
	[PersistenceCompatibilityFieldRemoved(36, 0, "SelectedValueIndexes", typeof(IndexSet))]
	[PersistenceCompatibilityFieldRemoved(36, 0, "FilterTableSelectionColumn", typeof(string))]
	[PersistenceCompatibilityFieldRemoved(36, 0, "ProducerKey", typeof(string))]
	[PersistenceCompatibilityFieldAdded(49, 0, "ShowAll", typeof(bool))]
	[ApiVersion("2.1.0")]
	[ToolContext]
	public sealed class ListBoxFilter : ColumnFilter, IDocumentNodeState, IListBoxFilter, IPersistentDataProvider
	{
		/// <summary>
		/// Represents the property names available for the <see cref="ListBoxFilter"/> type.
		/// </summary>
		[ApiVersion("2.1.0")]
		public new abstract class PropertyNames : ColumnFilter.PropertyNames
		{
			/// <summary>
			/// Represents the height property name.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName Height = DocumentNode.PropertyNames.CreatePropertyName("Height");
            /// <summary>
            /// Represents the include all values property name.
            /// </summary>
            [ApiVersion("2.1.0")]
			public static readonly PropertyName IncludeAllValues = DocumentNode.PropertyNames.CreatePropertyName("IncludeAllValues");
            /// <summary>
            /// Represents the include empty property name.
            /// </summary>
            [ApiVersion("2.1.0")]
			public static readonly PropertyName IncludeEmpty = DocumentNode.PropertyNames.CreatePropertyName("IncludeEmpty");
            /// <summary>
            /// Represents the search expression property name.
            /// </summary>
            [ApiVersion("2.1.0")]
			public static readonly PropertyName SearchExpression = DocumentNode.PropertyNames.CreatePropertyName("SearchExpression");
            /// <summary>
            /// Represents the search field visible property name.
            /// </summary>
            [ApiVersion("2.1.0")]
			public static readonly PropertyName SearchFieldVisible = DocumentNode.PropertyNames.CreatePropertyName("SearchFieldVisible");
            /// <summary>
            /// Represents the selected value list property name.
            /// </summary>
            [ApiVersion("2.1.0")]
			public static readonly PropertyName SelectedValues = DocumentNode.PropertyNames.CreatePropertyName("SelectedValues");
            /// <summary>
            /// Represents the check box mode enabled property name.
            /// </summary>
            [ApiVersion("7.6.0")]
            public static readonly PropertyName CheckBoxModeEnabled = DocumentNode.PropertyNames.CreatePropertyName("CheckBoxMode");
            /// <summary>
            /// Represents the show all property name.
            /// </summary>
            [ApiVersion("11.2.0")]
            public static readonly PropertyName ShowAll = DocumentNode.PropertyNames.CreatePropertyName("ShowAll");

            /// <summary>
            /// Internal names for runtime properties and event relays created in InitRuntimeNodes.
            /// SelectedValueIndexes is also the event name raised when the selection changes.
            /// ValueSetReference names the legacy value buffer property, which
            /// IncludePropertyInState keeps out of document state.
            /// </summary>
            internal static readonly PropertyName FilteredNodesByOthers = DocumentNode.PropertyNames.CreatePropertyName("FilteredNodesByOthers");
			internal static readonly PropertyName MultiSelectMode = DocumentNode.PropertyNames.CreatePropertyName("MultiSelectMode");
			internal static readonly PropertyName SelectedValueIndexes = DocumentNode.PropertyNames.CreatePropertyName("SelectedValueIndexes");
			internal static readonly PropertyName ValueSetReference = DocumentNode.PropertyNames.CreatePropertyName("ValueSetReference");
			internal static readonly PropertyName VisibleValues = DocumentNode.PropertyNames.CreatePropertyName("VisibleValues");
			internal static readonly PropertyName VisibleValuesDirect = DocumentNode.PropertyNames.CreatePropertyName("VisibleValuesDirect");
		}

		/// <summary>
		/// Holds the name of the undoable property that carries the selection state node. It is
		/// kept private so the concrete state types never appear in the public property names.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName SelectedValuesState = DocumentNode.PropertyNames.CreatePropertyName("SelectedValuesState");
		}

		/// <summary>
		/// Contract shared by the two selection representations. ListBoxFilter only calls these
		/// members, so the concrete node in selectedValuesState can be replaced by
		/// SwitchSelectionState without any other change. Each state is a child node of its filter
		/// and reaches the filtered column through that ancestor.
		/// </summary>
		[Serializable]
		[PersistenceVersion(36, 0)]
		[PersistenceCompatibilityTypeAdded(36, 0)]
		private abstract class SelectedValuesState : DocumentNode
		{
			public abstract int SelectedValuesCount { get; }
			public abstract IndexSet SelectedValueIndexes { get; }
			public abstract System.Collections.IList SelectedValues { get; }

			/// <summary>
			/// Returns a row Selection for the rows whose column value is selected; empty values
			/// are handled separately in ComputeFilteredRows. GetValuesForStateTypeChange returns
			/// the values to carry over when the representation is switched, or null when none can
			/// be read.
			/// </summary>
			public abstract Selection GetFilterExpression();
			internal abstract IList<object> GetValuesForStateTypeChange();
			/// <summary>
			/// Resolves what it needs at call time and returns an action to run later on the
			/// attached live node. Only the list state uses includeMissing, includeExtra and extra.
			/// </summary>
			public abstract Action CreateSetSelectedIndexiesAction(IndexSet selectedIndexes, bool includeMissing, bool includeExtra, object extra);
			public abstract void SetSelectedIndexes(IndexSet selectedIndexes);
			public abstract void SetSelectedValues(IList<object> selectedValues);
			public abstract void Reset();

			/// <summary>
			/// Writes this state's fields flat into the filter's SerializationInfo, in the layout
			/// used before persistence version 36 introduced the state node.
			/// </summary>
			public abstract void SerializeForOldVersion(SerializationInfo info, StreamingContext context);
			public abstract void GetPersistentData(PersistentDataContainerBuilder container);

			/// <summary>
			/// Remaps the selection after the column's values changed. bufferRef is the legacy
			/// value buffer, or null when the document has none.
			/// </summary>
			public abstract void HandleLegacyValueSetChanges(DataBufferReference bufferRef);
			public abstract void Pre60ButNot50Compability();

			public abstract Trigger GetSelectedValuesTrigger();
			public abstract Elteno.Dxp.Framework.ImmutableCollections.ImmutableList<object> GetValueForIndecies(IndexSet indicies);

			protected SelectedValuesState()
			{
			}

			protected SelectedValuesState(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
			}

			/// <summary>
			/// Resolved through the owning ListBoxFilter on every access. Any member that reads it
			/// needs the state to be attached beneath a ListBoxFilter.
			/// </summary>
			protected DataColumn DataColumnReference { get { return Context.GetAncestor<ListBoxFilter>().DataColumnReference; } }

			public new abstract class PropertyNames : DocumentNode.PropertyNames { }
		}

		/// <summary>
		/// Stores the selection as an IndexSet over the column's distinct keys and mirrors it into
		/// a low-level view of those keys that is published in the DataPool under producerKey. The
		/// filter expression is built by querying that view. When the value set changes,
		/// HandleValueSetChanges joins the old view against a fresh distinct-key view so that each
		/// selected value keeps its selection at its new position.
		/// </summary>
		[Serializable]
		[PersistenceVersion(36, 0)]
		[PersistenceCompatibilityTypeAdded(36, 0)]
		private class TableSelectedValuesState : SelectedValuesState, IDocumentNodeState
		{
			public new abstract class PropertyNames : SelectedValuesState.PropertyNames
			{
				/// <summary>
				/// FilterTableSelectionColumn holds the low-level id of the boolean selection
				/// column in the view. ProducerKey holds the DataPool key under which the view is
				/// published. DataReference is the runtime property that resolves that key.
				/// </summary>
				public static readonly PropertyName FilterTableSelectionColumn = CreatePropertyName("FilterTableSelectionColumn");
				public static readonly PropertyName SelectedValueIndexes = CreatePropertyName("SelectedValueIndexes");
				public static readonly PropertyName DataReference = CreatePropertyName("DataReference");
				public static readonly PropertyName ProducerKey = CreatePropertyName("ProducerKey");

				protected PropertyNames()
				{
				}
			}

			/// <summary>
			/// filterTableSelectionColumn and producerKey refer to objects in the current session,
			/// so IncludePropertyInState keeps them out of undo state. selectedValueIndexes holds
			/// positions in the distinct-key order, with capacity equal to the distinct value
			/// count.
			/// </summary>
			private readonly UndoableProperty<string> filterTableSelectionColumn;
			private readonly UndoableProperty<string> producerKey;
			private readonly UndoableProperty<IndexSet> selectedValueIndexes;

			/// <summary>
			/// Not serialized. It is recomputed by GetDataReference whenever ProducerKey changes,
			/// so it always follows the current key.
			/// </summary>
			[NonSerialized]
			private readonly RuntimeProperty<DataPoolReference> dataReference;

			/// <summary>
			/// Starts with no selection, no view and no selection column. The view is only created
			/// by the first SetSelectedIndexes call with a non-null set.
			/// </summary>
			public TableSelectedValuesState()
			{
				CreateProperty(PropertyNames.SelectedValueIndexes, out selectedValueIndexes, null);
				CreateProperty(PropertyNames.FilterTableSelectionColumn, out filterTableSelectionColumn, null);
				CreateProperty(PropertyNames.ProducerKey, out producerKey, null);

				InitRuntimeNodes(out dataReference);
			}

			/// <summary>
			/// Used when reading older persisted layouts. The stored values are taken as they are
			/// and no view is built here; the compatibility callbacks queued by
			/// ResolveCompatibility remap the selection later during configuration.
			/// </summary>
			public TableSelectedValuesState(IndexSet selectedValueIndexes, string filterTableSelectionColumn, string producerKey)
			{
				CreateProperty(PropertyNames.SelectedValueIndexes, out this.selectedValueIndexes, selectedValueIndexes);
				CreateProperty(PropertyNames.FilterTableSelectionColumn, out this.filterTableSelectionColumn, filterTableSelectionColumn);
				CreateProperty(PropertyNames.ProducerKey, out this.producerKey, producerKey);

				InitRuntimeNodes(out dataReference);
			}

			/// <summary>
			/// The runtime data reference is not part of the serialized data, so it is rebuilt
			/// after the three stored properties are read.
			/// </summary>
			private TableSelectedValuesState(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
				DeserializeProperty(info, context, PropertyNames.SelectedValueIndexes, out selectedValueIndexes);
				DeserializeProperty(info, context, PropertyNames.FilterTableSelectionColumn, out filterTableSelectionColumn);
				DeserializeProperty(info, context, PropertyNames.ProducerKey, out producerKey);

				InitRuntimeNodes(out dataReference);
			}

			public override int SelectedValuesCount
			{
				// A null selection counts as zero selected values.
				get { return SelectedValueIndexes?.Count ?? 0; }
			}

			public override IndexSet SelectedValueIndexes
			{
				get
				{
					// Lets the invariant keeper registered for this property in
					// DeclareInternalEventHandlers run first, so the indexes are read only after
					// any pending value-set change has been applied.
					EnsureInvariantHolds(PropertyNames.SelectedValueIndexes);

					var internalSelectedValue = this.selectedValueIndexes.Value;

					if (internalSelectedValue == null)
						return null;

					// Handed out read-only so callers cannot change the stored set without going
					// through SetSelectedIndexes.
					return internalSelectedValue.AsReadOnly();
				}
			}

			public override System.Collections.IList SelectedValues
			{
				get
				{
					// Maps the selected positions back to keys through DistinctKeys2.GetKeys. With
					// no selection the result is an empty read-only list, not null.
					var selectedValues = new List<object>();

					if (SelectedValueIndexes != null)
					{
						foreach (object value in DataColumnReference.Values.DistinctKeys2.GetKeys(SelectedValueIndexes))
							selectedValues.Add(value);
					}

					return selectedValues.AsReadOnly();
				}
			}

			private string FilterTableSelectionColumn
			{
				get { return filterTableSelectionColumn.Value; }
				set { filterTableSelectionColumn.Value = value; }
			}

			/// <summary>
			/// Null when no selection column name is stored; otherwise a new id is wrapped around
			/// the stored low-level name.
			/// </summary>
			private CxxColumnId FilterTableSelectionColumnId
			{
				get
				{
					if (FilterTableSelectionColumn == null)
						return null;

					return new CxxColumnId(FilterTableSelectionColumn);
				}
			}

			/// <summary>
			/// With no producer key there is no view. Otherwise the view is whatever the DataPool
			/// returns for the current key through dataReference.
			/// </summary>
			private CxxViewResult FilterTableReference
			{
				get
				{
					if (producerKey.Value == null)
						return null;

					return (CxxViewResult)dataReference.Value.ProducerResult;
				}
				// Setting null only clears the key. Setting a view publishes it under a new GUID
				// key. Reading the property back right afterwards goes through dataReference,
				// which ProducerKey just re-triggered, and an InvalidOperationException is thrown
				// if the view cannot be found under the new key.
				set
				{
					if (value == null)
					{
						producerKey.Value = null;
					}
					else
					{
						// A fresh key on every assignment means a new view never reuses the entry
						// of the view it replaces.
						producerKey.Value = Guid.NewGuid().ToString();
						Context.GetService<DataPool>().PushData(producerKey.Value, new ColumnProducerContext(), value);

						if (FilterTableReference == null)
							throw new InvalidOperationException();
					}
				}
			}

			/// <summary>
			/// Builds an expression of the form "(key) IN (...)" or "(key) NOT IN (...)". No
			/// selection, no selection column or no view gives an empty selection; all values
			/// selected gives a full one. Example: with 10 distinct values and 8 selected, 2 remain
			/// unselected, so the reverse form "NOT IN" is used with those 2 keys.
			/// </summary>
			public override Selection GetFilterExpression()
			{
				IndexSet indexSet = SelectedValueIndexes;
				CxxColumnId indicesColumn = FilterTableSelectionColumnId;

				if (indexSet == null || indicesColumn == null || FilterTableReference == null)
					return Selection.CreateEmpty();

				var filterTable = FilterTableReference.View;
				int selectionSize = indexSet.Count;
				// The number of distinct values that are not selected.
				int negatedSelectionSize = indexSet.Capacity - indexSet.Count;

				if (selectionSize == 0)
					return Selection.CreateEmpty();

				if (negatedSelectionSize == 0)
					return Selection.CreateFull();

				DataColumn column = DataColumnReference;
				DataType dataType = column.Properties.DataType;
				DataTable table = column.Context.GetAncestor<DataTable>();
				QualifiedName qualifiedInternalColumnName = new QualifiedName(indicesColumn.LowLevelRepresentation, filterTable.ViewName);
				CxxSession session = Context.GetService<CxxSession>();
				DataManager dataManager = Context.GetService<DataManager>();
				GlobalMethodRegistry globalMethodRegistry = Context.GetService<GlobalMethodRegistry>();
				IDataPropertyRegistry dataPropertyRegistry = Context.GetService<IDataPropertyRegistry>();

				var expressionBuilder = new StringBuilder();
				// The reverse form is used only when strictly fewer values are unselected than
				// selected, which keeps the key list shorter. With 5 of 10 selected the plain IN
				// form is used.
				bool reverseSelectionUsed = negatedSelectionSize < selectionSize;
				bool isExternal = table.IsExternal;

				// The Values column of the filter view holds the keys produced by
				// DistinctKeysQuery.
				var dsInternalColumnName = new QualifiedName(ValueSetColumnName, filterTable.ViewName);

				// The inner query selects the selected keys from the view, or the unselected keys
				// when the reverse form is used, by testing the boolean selection column.
				var innerQueryBuilder = new StringBuilder();
				innerQueryBuilder.Append("SELECT ");
				innerQueryBuilder.AppendIdentifier(dsInternalColumnName);
				innerQueryBuilder.Append(" FROM ");
				innerQueryBuilder.AppendIdentifier(filterTable.ViewName);
				innerQueryBuilder.Append(reverseSelectionUsed ? " WHERE NOT " : " WHERE ");
				innerQueryBuilder.AppendIdentifier(qualifiedInternalColumnName);

				// The selection column was added to the view by TransferIndexSet and is not among
				// the columns the view was created with. It is therefore declared to the type
				// checker and to the metadata as an extra boolean column.
				var innerTypeCheckContext = new QualifiedTypeCheckContext(globalMethodRegistry, dataPropertyRegistry, session);
				innerTypeCheckContext.Add(filterTable);
				innerTypeCheckContext.AddAdditionalColumn(qualifiedInternalColumnName, DataType.Boolean.DefaultProperties, ColumnOrigin.IndexSet);

				var innerMetadataBuilder = new MetadataBuilder(dataManager.Properties);
				innerMetadataBuilder.Add(session, globalMethodRegistry, filterTable)
					.AddExtraColumn(indicesColumn.LowLevelRepresentation, DataType.Boolean.DefaultProperties, indicesColumn);

				var innerMetadata = innerMetadataBuilder.Build();

				var innerExpression = QueryExpressionParsed.Create(innerQueryBuilder.ToString()).CreateTypecheckedExpression(innerTypeCheckContext, filterTable.ViewName);

				expressionBuilder.Append('(');
				// The outer expression compares the row's key expression for the column, so it
				// matches the keys held in the view.
				expressionBuilder.Append(table.GetKeyExpression(column.QualifiedName));
				expressionBuilder.Append(reverseSelectionUsed ? ") NOT IN (" : ") IN (");

				using (var context = new CxxQueryExecutionContext(session))
				{
					// For external tables the inner query is run now and each key is written as a
					// formatted constant. For example, selected keys 1, 5 and 9 give "(key) IN (1,
					// 5, 9)".
					if (isExternal)
					{
						CxxSelectStatement lowLevelQuery = innerExpression.CreateLowLevelQuery(session, innerMetadata, context);
						string separator = string.Empty;

						foreach (object o in CxxQueryExecutorUtilities.CalculateSingleColumnValues(session, lowLevelQuery, context))
						{
							expressionBuilder.Append(separator);
							separator = ", ";

							var constantFormatter = new FormatConstantVisitor(o);
							expressionBuilder.Append((string)dataType.Accept(constantFormatter));
						}
					}
					else
					{
						// For in-memory tables the low-level query text is embedded between '#'
						// characters as an escaped string literal, followed by the column's data
						// type name, so the row selection evaluates the subquery itself instead of
						// receiving a constant list.
						string temporaryTableQuery = innerExpression.CreateLowLevelQueryAsString(session, innerMetadata, true, context);

						expressionBuilder.Append('#');

						// The construct below guarantees that the value parser does not treat this as a column name.
						expressionBuilder.Append(ExpressionUtilities.EscapeStringLiteral(temporaryTableQuery));
						expressionBuilder.Append('#');
						expressionBuilder.Append(column.DataType.Name);
					}
				}

				expressionBuilder.Append(')');

				return Selection.CreateFromQuery(expressionBuilder.ToString(), table, 1);
			}

			/// <summary>
			/// Runs in one internal transaction. It stores the index set, creates the view on the
			/// first non-null selection, then transfers the set into the view as a new boolean
			/// column and records that column's id. A null set clears the column id but leaves any
			/// existing view in place.
			/// </summary>
			public override void SetSelectedIndexes(IndexSet selectedIndexes)
			{
				IndexSet validIndexSet = selectedIndexes;

				InternalTransaction(() =>
				{
					CorePerformanceCounters.Filter.IncrementListBoxFilterChangeCount();

					// Lets any pending invariant keeper for the selection run before the new value
					// is written.
					if (validIndexSet != null)
						EnsureInvariantHolds(PropertyNames.SelectedValueIndexes);

					this.selectedValueIndexes.Value = validIndexSet;

					if (FilterTableReference == null && validIndexSet != null)
						FilterTableReference = CreateListBoxFilterTable();

					if (FilterTableReference != null && validIndexSet != null)
					{
						FilterTableReference.SetPersistFreeColumns(true);
						CxxSession session = Context.GetService<CxxSession>();
						// Each call transfers a new selection column, and the stored id is
						// replaced by the id of that column.
						FilterTableSelectionColumn = CxxDataTransfer.TransferIndexSet(FilterTableReference.View.ViewId, validIndexSet, session).LowLevelRepresentation;
					}
					else
					{
						FilterTableSelectionColumn = null;
					}
				});
			}

			/// <summary>
			/// Drops null values and values whose runtime type is not exactly the column's
			/// representation type, so subclasses are dropped too. The rest are mapped to
			/// distinct-key positions. A null list clears the selection.
			/// </summary>
			public override void SetSelectedValues(IList<object> selectedValues)
			{
				if (selectedValues != null)
				{
					Type expectedType = DataColumnReference.DataType.RepresentationType;
					IEnumerable<object> validSelectedValues =
						selectedValues.Where(v => v != null && v.GetType() == expectedType);
					SetSelectedIndexes(DataColumnReference.Values.DistinctKeys2.GetIndicesFor(validSelectedValues));
				}
				else
				{
					SetSelectedIndexes(null);
				}
			}

			/// <summary>
			/// The key is cleared first. Because the view reference is then null,
			/// SetSelectedIndexes(null) does not build a new view and only clears the selection
			/// column id.
			/// </summary>
			public override void Reset()
			{
				FilterTableReference = null;
				SetSelectedIndexes(null);
			}

			/// <summary>
			/// Writes the same three properties as GetObjectData, but without the base node data,
			/// because they are stored directly under the filter.
			/// </summary>
			public override void SerializeForOldVersion(SerializationInfo info, StreamingContext context)
			{
				SerializeProperty(info, context, selectedValueIndexes);
				SerializeProperty(info, context, filterTableSelectionColumn);
				SerializeProperty(info, context, producerKey);
			}

			/// <summary>
			/// Adds the view's derived data to the container so the view is persisted together with
			/// the document. The reference is disposed even if AddData throws. With no producer key
			/// nothing is added.
			/// </summary>
			public override void GetPersistentData(PersistentDataContainerBuilder container)
			{
				if (producerKey.Value != null)
				{
					var sourceReference = Context.GetService<DataPool>().GetDerivedData(this, producerKey.Value, new ColumnProducerContext(), DataPoolReferenceType.ListBoxFilter);
					try
					{
						container.AddData(sourceReference);
					}
					finally
					{
						sourceReference.Dispose();
					}
				}
			}

			/// <summary>
			/// When there is no view yet, an empty or missing selection resets the state. With an
			/// old value buffer, a non-null old value whose data type differs from the column's
			/// type also resets the state; otherwise the old positions are remapped by value. In
			/// every other case the view-based HandleValueSetChanges does the remapping.
			/// </summary>
			public override void HandleLegacyValueSetChanges(DataBufferReference bufferRef)
			{
                if (FilterTableReference == null)
                {
                    if (SelectedValueIndexes == null || SelectedValueIndexes.IsEmpty)
                    {
                        Reset();
                        return;
                    }

                    if (bufferRef != null && bufferRef.DataBuffer != null)
                    {
                        System.Collections.IList oldValues = bufferRef.DataBuffer;
                        DataType columnDataType = DataColumnReference.DataType;

                        foreach (object value in oldValues)
                            if (value != null && DataType.ToDataType(value.GetType()) != columnDataType)
                            {
                                Reset();
                                return;
                            }

                        HandleValueSetChangesFromDocumentState(SelectedValueIndexes, oldValues);
                        return;
                    }
                }

                HandleValueSetChanges();
            }

			/// <summary>
			/// Only a view that exists but whose table ColumnManager reports as corrupt is acted
			/// on: the view is rebuilt and the user is warned through ResetAndNotifyInconsistency.
			/// </summary>
			public override void Pre60ButNot50Compability()
			{
				if (FilterTableReference == null)
				{
					return;
				}

				if (Context.GetService<CxxSession>().ColumnManager.IsTableCorrupt(FilterTableReference.TableId))
				{
					ResetAndNotifyInconsistency();
				}
			}

			public override Trigger GetSelectedValuesTrigger()
			{
				return Trigger.CreatePropertyTrigger(this, PropertyNames.SelectedValueIndexes);
			}

			/// <summary>
			/// The table state cannot list values for arbitrary positions and throws for every
			/// call.
			/// </summary>
			public override Elteno.Dxp.Framework.ImmutableCollections.ImmutableList<object> GetValueForIndecies(IndexSet indicies)
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// Only a handle is captured. When the action runs it sets the selection on the live
			/// node the handle is attached to, and does nothing if no live node is attached. The
			/// extra arguments are ignored.
			/// </summary>
			public override Action CreateSetSelectedIndexiesAction(IndexSet selectedIndexes, bool includeMissing, bool includeExtra, object extra)
			{
				var node = new DocumentNodeHandle<TableSelectedValuesState>(this);

				return () =>
				{
					var attachedLiveNode = node.AttachedLiveNode;
					if (attachedLiveNode != null)
					{
						attachedLiveNode.SetSelectedIndexes(selectedIndexes);
					}
				};
			}

			/// <summary>
			/// Reads the selected keys back from the view with "SELECT Values FROM view WHERE
			/// selectionColumn". Returns null when there is no column, no view, no selection
			/// column, or when the view's table is reported corrupt.
			/// </summary>
			internal override IList<object> GetValuesForStateTypeChange()
			{
				if (DataColumnReference == null)
					return null;

				CxxColumnId filterTableSelectionColumn = FilterTableSelectionColumnId;
				CxxViewResult filterTableReference = FilterTableReference;

                if (filterTableReference == null || filterTableSelectionColumn == null)
                    return null;

                CxxSession session = Context.GetService<CxxSession>();

                if (session.ColumnManager.IsTableCorrupt(filterTableReference.TableId))
                    return null;

                GlobalMethodRegistry globalMethodRegistry = Context.GetService<GlobalMethodRegistry>();
                IDataPropertyRegistry dataPropertyRegistry = Context.GetService<IDataPropertyRegistry>();

                CxxCreateViewResult filterTable = filterTableReference.View;
                var expressionBuilder = new StringBuilder();
                expressionBuilder.Append("SELECT ");
                expressionBuilder.AppendIdentifier(ValueSetColumnName, filterTable.ViewName);
                expressionBuilder.Append(" FROM ");
                expressionBuilder.Append(ExpressionUtilities.EscapeIdentifier(filterTable.ViewName));
                expressionBuilder.Append(" WHERE ");
                // The selection column is referenced by its stored low-level name, qualified with
                // the view name.
                expressionBuilder.Append(ExpressionUtilities.EscapeQualifiedName(FilterTableSelectionColumn,
                    filterTable.ViewName));

                var typeCheckContext = new QualifiedTypeCheckContext(globalMethodRegistry, dataPropertyRegistry,
                    session);
                typeCheckContext.Add(filterTable);

                var metadataBuilder = new MetadataBuilder(dataPropertyRegistry);
                metadataBuilder.Add(session, globalMethodRegistry, filterTable);

                using (var context = new CxxQueryExecutionContext(session))
                {
                    var lowlevelQuery = QueryExecutionUtilities.GetLowlevelQuery(
                        QueryExpressionParsed.Create(expressionBuilder.ToString()), typeCheckContext,
                        filterTable.ViewName, context, metadataBuilder);


                    return CxxQueryExecutorUtilities
                        .CalculateSingleColumnValues(session, lowlevelQuery, context).ToList();
                }
            }

            /// <summary>
            /// Pairs the selection with the distinct keys as they are at capture time. When the
            /// state is restored later, OnPropertyStateChanged uses them to find each selected
            /// value again by value.
            /// </summary>
            object IDocumentNodeState.GetAdditionalStateData()
			{
				if (SelectedValueIndexes == null)
					return null;

				return new KeyValuePair<IndexSet, System.Collections.IList>(SelectedValueIndexes,
					DataColumnReference.Values.DistinctKeys2.ObsoleteGetIListForKeys());
			}

			/// <summary>
			/// The producer key and the selection column id point at session views, so they are not
			/// restored. A restored selection gets a fresh view through SetSelectedIndexes.
			/// </summary>
			bool IDocumentNodeState.IncludePropertyInState(UndoableNodeBase property)
			{
				return property != this.producerKey && property != this.filterTableSelectionColumn;
			}

			/// <summary>
			/// Acts only when the captured data is present, the selection indexes are among the
			/// changed properties, and the captured index set is not null. For example, captured
			/// keys [a, b, c] with selection {2} and current keys [c, d] give {0}.
			/// </summary>
			void IDocumentNodeState.OnPropertyStateChanged(Set<UndoableNodeBase> properties, object additionalData)
			{
			    if (additionalData == null)
			        return;

			    if (!properties.Contains(this.selectedValueIndexes))
			        return;

			    var index = (KeyValuePair<IndexSet, System.Collections.IList>) additionalData;
			    if (index.Key != null)
			        HandleValueSetChangesFromDocumentState(index.Key, index.Value);
            }

			/// <summary>
			/// Registers HandleValueSetChanges as the invariant keeper for the selection. It fires
			/// when the filter's old data column property changes or, through the current column,
			/// when its row values or label values change.
			/// </summary>
			protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
			{
				base.DeclareInternalEventHandlers(eventManager);

				var ancestor = Context.GetAncestor<ListBoxFilter>();

				var oldDataColumnTrigger = Trigger.CreatePropertyTrigger(ancestor, ColumnFilter.PropertyNames.OldDataColumn);
				var newDataColumnTrigger =
					Trigger.CreateMutablePropertyTrigger<DataColumn>(ancestor, ColumnFilter.PropertyNames.DataColumnReference,
						ValueSetChangesReferenceTrigger);

				eventManager.AddInvariantKeeper(
					HandleValueSetChanges,
					PropertyNames.SelectedValueIndexes,
					Trigger.CreateCompositeTrigger(oldDataColumnTrigger, newDataColumnTrigger));
			}

			/// <summary>
			/// Combines the column's row-value changes with its display label changes. Either one
			/// can change the distinct keys that the stored positions refer to.
			/// </summary>
			private static Trigger ValueSetChangesReferenceTrigger(DataColumn column)
			{
				var selectedValuesTrigger = Trigger.CreatePropertyTrigger(column, DataColumn.PropertyNames.RowValues);
				var singleValuesTrigger = column.DisplayValueSettings.GetLabelValuesTrigger();

				return Trigger.CreateCompositeTrigger(selectedValuesTrigger, singleValuesTrigger);
			}

			/// <summary>
			/// Base node data is written first, then the three stored properties. The runtime data
			/// reference is not written.
			/// </summary>
			protected override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				base.GetObjectData(info, context);

				SerializeProperty(info, context, selectedValueIndexes);
				SerializeProperty(info, context, filterTableSelectionColumn);
				SerializeProperty(info, context, producerKey);
			}

			/// <summary>
			/// Static so that every instance shares one computer and one declarer; the framework
			/// passes the node in as an argument.
			/// </summary>
			private static readonly StatelessPropertyComputer<DataPoolReference> DataReferenceCompute =
				new StatelessPropertyComputer<DataPoolReference>(GetDataReference);

			private static readonly StatelessDependencyDeclarer DataReferenceTrigger =
				GetDataReferenceTrigger;

			private void InitRuntimeNodes(out RuntimeProperty<DataPoolReference> dataReferenceRtp)
			{
				CreateRuntimeProperty(PropertyNames.DataReference, out dataReferenceRtp, DataReferenceTrigger,
					DataReferenceCompute);
			}

			/// <summary>
			/// Rebuilds the view from the current distinct keys. It then adds a warning naming the
			/// column, its table and the filtering selection, but only when a notification service,
			/// the column, a filtering scheme and its filtering selection are all present. Finally
			/// it resets the whole owning filter, which also runs this state's Reset.
			/// </summary>
			private void ResetAndNotifyInconsistency()
			{
				FilterTableReference = CreateListBoxFilterTable();

				var notificationService = Context.GetService<Elteno.Dxp.Framework.ApplicationModel.NotificationService>();

				if (notificationService != null)
				{
					DataColumn column = DataColumnReference;

					if (column != null)
					{
						string columnName = column.Name;
						string tableName = column.Context.GetAncestor<DataTable>().Name;

						var scheme = Context.GetAncestor<FilteringScheme>();

						if (scheme != null && scheme.FilteringSelectionReference != null)
						{
							string selectionName = scheme.FilteringSelectionReference.Name;
							notificationService.AddWarningNotification(Resources.ListBoxFilter_Inconsistency_Title,
								Resources.ListBoxFilter_Inconsistency_Information.FormatInvariant(columnName, tableName,
									selectionName), string.Empty);
						}
					}
				}

				Context.GetAncestor<ListBoxFilter>().Reset();
			}

			/// <summary>
			/// Remaps by value. Example: old values [a, b, c] with selection {0, 2} give [a, c];
			/// with current keys [a, c, d] the new selection is {0, 1}. Values that are no longer
			/// present are passed to GetIndicesForPossiblyNonPresentValues. Without a column
			/// nothing changes.
			/// </summary>
			private void HandleValueSetChangesFromDocumentState(IndexSet selection, System.Collections.IList oldValues)
			{
				using (Timing.BeginBlock("ListBoxFilter.OnValueSetChanged"))
				{
					DataColumn column;
					IndexSet newIndexSet;
					var valuesToUpdate = new List<object>();
					if ((column = DataColumnReference) == null)
						return;
					
					var distinctValues = column.Values.DistinctKeys2;

					// Every selected position must be a valid index into oldValues, which is the
					// list the positions were captured against.
					foreach (int oldIndex in selection)
						valuesToUpdate.Add(oldValues[oldIndex]);

					newIndexSet = distinctValues.GetIndicesForPossiblyNonPresentValues(valuesToUpdate);

					SetSelectedIndexes(newIndexSet.SetReadOnly());
                }
			}

			/// <summary>
			/// Called whenever ProducerKey changes. It fetches the derived data for the current key
			/// from the DataPool.
			/// </summary>
			private static DataPoolReference GetDataReference(DocumentNode node)
			{
				var instance = (TableSelectedValuesState)node;

				return instance.Context.GetService<DataPool>().GetDerivedData(instance, instance.producerKey.Value,
					new ColumnProducerContext(), DataPoolReferenceType.ListBoxFilter);
			}

			private static Trigger GetDataReferenceTrigger(DocumentNode node)
			{
				return Trigger.CreatePropertyTrigger(node, PropertyNames.ProducerKey);
			}

			/// <summary>
			/// Runs DistinctKeysQuery against the column's distinct keys, giving a single Values
			/// column of keys whose value is not null, and wraps the result as a view in the
			/// current session.
			/// </summary>
			private CxxViewResult CreateListBoxFilterTable()
			{
				GlobalMethodRegistry globalMethodRegistry = Context.GetService<GlobalMethodRegistry>();
				return new CxxViewResult(
					DataColumnReference.Values.DistinctKeys2.ExecuteQuery(DistinctKeysQuery),
					new ResultProperties(), Context.GetService<CxxSession>(), globalMethodRegistry, true
				);
			}

			/// <summary>
			/// Carries the selection over to a changed value set. Without a column nothing happens.
			/// A missing view or selection column drops the view reference. A selection column the
			/// session no longer has triggers a rebuild with a warning. A view whose first column
			/// type differs from the column's type resets the state. Otherwise a fresh distinct-key
			/// view is left-outer-joined to the old view on Values. Example: old keys [a, b, c]
			/// with b selected and new keys [b, c, d] give the index set {0} with capacity 3.
			/// </summary>
			private void HandleValueSetChanges()
			{
				DataColumn column = DataColumnReference;

				if (column == null)
					return;

				CxxColumnId filterTableSelectionColumn = FilterTableSelectionColumnId;
				CxxViewResult filterTableReference = FilterTableReference;

				if (filterTableReference == null || filterTableSelectionColumn == null)
				{
					FilterTableReference = null;
					return;
				}

				CxxSession session = Context.GetService<CxxSession>();

				if (!session.ColumnManager.ColumnExists(FilterTableSelectionColumnId))
				{
					ResetAndNotifyInconsistency();
					return;
				}

				if (filterTableReference.Columns[0].Properties.DataType != column.DataType)
				{
					Reset();
					return;
				}

				CxxCreateViewResult filterTable = filterTableReference.View;

				// The temporary distinct-key view is disposed when this block ends, and evaluation
				// on the application thread is suppressed while the block runs.
				using (new Elteno.Dxp.Framework.Utilities.DataViewEvaluationOnApplicationThreadSuppression())
				using (var filterDataReference = CreateListBoxFilterTable())
				{
					CxxCreateViewResult newFilterTable = filterDataReference.View;

					GlobalMethodRegistry globalMethodRegistry = Context.GetService<GlobalMethodRegistry>();
					IDataPropertyRegistry dataPropertyRegistry = Context.GetService<IDataPropertyRegistry>();

					var selectedColumnName = new QualifiedName(filterTableSelectionColumn.LowLevelRepresentation,
						filterTable.ViewName);
					var internalColumnName = new QualifiedName(ValueSetColumnName, newFilterTable.ViewName);
					var dsInternalColumnName = new QualifiedName(ValueSetColumnName, filterTable.ViewName);

					var typeCheckContext = new QualifiedTypeCheckContext(globalMethodRegistry, dataPropertyRegistry,
						session);
					typeCheckContext.Add(filterTable);
					typeCheckContext.Add(newFilterTable);
					typeCheckContext.AddAdditionalColumn(selectedColumnName, DataType.Boolean.DefaultProperties,
						ColumnOrigin.IndexSet);

					QuerySource oldValuesSource =
						new QuerySourceFromViewHandle(filterTable, globalMethodRegistry, dataPropertyRegistry, session);
					oldValuesSource.QualifiedTypeCheckContext.AddAdditionalColumn(selectedColumnName,
						DataType.Boolean.DefaultProperties, ColumnOrigin.IndexSet);

					QuerySource newValuesSource =
						new QuerySourceFromViewHandle(newFilterTable, globalMethodRegistry, dataPropertyRegistry, session);
					// Each new key gets its row id as SortOrder, so the join output can be put
					// back into the order of the new distinct keys.
					QueryBuilder sortOrderQuery = QueryBuilder.CreateNonAggregated(newValuesSource.TableName, newValuesSource);
					sortOrderQuery.PropagateSourceColumn(ValueSetColumnName);
					sortOrderQuery.AddRowIdColumn("SortOrder");
					newValuesSource = new QuerySourceFromSubQuery(sortOrderQuery.Build());

					// Fresh GUID names keep the result view and its selection column from clashing
					// with existing names.
					string resultViewName = Guid.NewGuid().ToString();
					string selectionIndexName = Guid.NewGuid().ToString();
					string joinCondition = "{0} <=> {1}".FormatInvariant(
						ExpressionUtilities.EscapeQualifiedName(internalColumnName),
						ExpressionUtilities.EscapeQualifiedName(dsInternalColumnName));
					var joinedSource = new QuerySourceFromJoin(newValuesSource, oldValuesSource,
						InternalJoinType.LeftOuterJoin, joinCondition);

					QueryBuilder selectionQuery = QueryBuilder.CreateNonAggregated(resultViewName, joinedSource);
					selectionQuery.AddColumn(internalColumnName);
					selectionQuery.AddExpression(
						"SN({0}, False)".FormatInvariant(ExpressionUtilities.EscapeQualifiedName(selectedColumnName)),
						selectionIndexName, out ColumnOrigin _);
					selectionQuery.PropagateSourceColumn("SortOrder");
					selectionQuery.AddOrderBySpecification("SortOrder", SortOrder.Ascending);

					var selectionSource = new QuerySourceFromSubQuery(selectionQuery.Build());

					QueryBuilder finalQuery = QueryBuilder.CreateNonAggregated(resultViewName, selectionSource);
					finalQuery.PropagateSourceColumn(ValueSetColumnName);
					finalQuery.PropagateSourceColumn(selectionIndexName);

					CreateViewExpressionParsed finalExpressionParsed = CreateViewExpressionParsed.Create(
						"CREATE VIEW {0} AS {1}".FormatInvariant(
							ExpressionUtilities.EscapeIdentifier(resultViewName),
							finalQuery.Build().GetQuery()));

					// Type checking covers both views. In the metadata the old view also gets its
					// selection column as an extra boolean column, because that column was added
					// after the view was created.
					CreateViewExpressionTypeChecked checkedFinalExpression =
						finalExpressionParsed.CreateTypecheckedExpression(typeCheckContext, filterTable.ViewName);
					var finalTablesMetadataBuilder = new Dictionary<string, TableMetadata>()
					{
						{
							filterTable.ViewName,
							new TableMetadata(dataPropertyRegistry, new ResultProperties(), session, globalMethodRegistry,
								filterTable)
						},
						{
							newFilterTable.ViewName,
							new TableMetadata(dataPropertyRegistry, new ResultProperties(), session, globalMethodRegistry,
								newFilterTable)
						}
					};

					finalTablesMetadataBuilder[filterTable.ViewName].AddExtraColumn(filterTableSelectionColumn.LowLevelRepresentation,
						DataType.Boolean.DefaultProperties, filterTableSelectionColumn);

					var newView = CxxCreateViewResult.Create(
						checkedFinalExpression, new Metadata(dataPropertyRegistry, finalTablesMetadataBuilder),
						session);

					// Assigning the view publishes it under a new producer key. The selection
					// column id then points at the joined selection column of the new view.
					FilterTableReference = new CxxViewResult(newView, new ResultProperties(), session, globalMethodRegistry, true);
					FilterTableSelectionColumn = newView.GetIdentifier(selectionIndexName).LowLevelRepresentation;

					// Selects the row index of every row of the new view whose selection column is
					// true. The rows follow the SortOrder ordering set above, so each row index is
					// a position in the new distinct keys.
					var indexQueryBuilder = new StringBuilder();
					indexQueryBuilder.Append("SELECT _InternalRowIndex()");
					indexQueryBuilder.Append(" FROM ");
					indexQueryBuilder.Append(ExpressionUtilities.EscapeIdentifier(newView.ViewName));
					indexQueryBuilder.Append(" WHERE ");
					indexQueryBuilder.Append(ExpressionUtilities.EscapeQualifiedName(FilterTableSelectionColumn, newView.ViewName));

					var indexTypeCheckContext = new QualifiedTypeCheckContext(globalMethodRegistry, dataPropertyRegistry,
						session);
					indexTypeCheckContext.Add(newView);

					var indexMetadataBuilder = new MetadataBuilder(dataPropertyRegistry);
					indexMetadataBuilder.Add(session, globalMethodRegistry, newView);

					// The capacity matches the current distinct value count, so the resulting set
					// lines up with DistinctKeys2 positions.
					int distinctValueCount = DataColumnReference.Values.DistinctKeys2.Count;

					// Written straight to the property instead of through SetSelectedIndexes,
					// because the new view already carries its selection column and no further
					// transfer is needed.
					this.selectedValueIndexes.Value = QueryExecutionUtilities.CalculateIndexSet(indexQueryBuilder.ToString(),
						indexTypeCheckContext, indexMetadataBuilder, newView.ViewName, distinctValueCount);
                }
			}
		}

		/// <summary>
		/// Stores the selected values themselves as an immutable list and derives positions on
		/// demand by querying the distinct keys. CreateSelectedValuesState picks it when the table
		/// streams or loads data on demand. Values that are absent from the current data stay in
		/// the list.
		/// </summary>
		[Serializable]
		[PersistenceVersion(36, 0)]
		[PersistenceCompatibilityTypeAdded(36, 0)]
		private class ListSelectedValuesState : SelectedValuesState
		{
			public new abstract class PropertyNames : SelectedValuesState.PropertyNames
			{
				public static readonly PropertyName SelectedValues = CreatePropertyName("SelectedValues");

				protected PropertyNames()
				{
				}
			}

			private readonly UndoableProperty<Elteno.Dxp.Framework.ImmutableCollections.ImmutableList<object>> selectedValues;

			/// <summary>
			/// New states start with an empty list, while Reset and empty selections store null.
			/// GetQuery treats both as no selection.
			/// </summary>
			public ListSelectedValuesState()
			{
				CreateProperty(PropertyNames.SelectedValues, out selectedValues,
					new Elteno.Dxp.Framework.ImmutableCollections.ImmutableList<object>(Array.Empty<object>()));
			}

			private ListSelectedValuesState(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
				DeserializeProperty(info, context, PropertyNames.SelectedValues, out selectedValues);
			}

			public override int SelectedValuesCount
			{
				get { return SelectedValues.Count; }
			}

			/// <summary>
			/// Builds an IN clause over the distinct-key values column and asks the owning filter
			/// for the positions that match it. Returns null when no stored value is usable or when
			/// none of them is present in the data.
			/// </summary>
			public override IndexSet SelectedValueIndexes
			{
				get
				{
					var column = DataColumnReference;
					string whereQuery = GetQuery(DistinctKeys.ValuesColumnName, column.DataType);

					if (whereQuery == null)
						return null;

					var indexSet =
						Context.GetAncestor<ListBoxFilter>().GetDistinctValuesFromWhereQuery(whereQuery, useKeys: true);

					if (indexSet != null && !indexSet.IsEmpty)
						return indexSet;

					return null;
				}
			}

			/// <summary>
			/// Never null: a null stored list is reported as an empty list.
			/// </summary>
			public override System.Collections.IList SelectedValues =>
				selectedValues.Value ?? Elteno.Dxp.Framework.ImmutableCollections.ImmutableList<object>.Empty;

			/// <summary>
			/// Gives "[column] IN (...)" over the stored values whose type matches the column, or
			/// an empty selection when there are none.
			/// </summary>
			public override Selection GetFilterExpression()
			{
				DataColumn column = DataColumnReference;
				string query = GetQuery(column.QualifiedName, column.DataType);

				if (query == null)
					return Selection.CreateEmpty();

				return Selection.CreateFromQuery(query, column.Context.GetAncestor<DataTable>(), 1);
			}

			internal override IList<object> GetValuesForStateTypeChange()
			{
				return selectedValues.Value;
			}

			public override Elteno.Dxp.Framework.ImmutableCollections.ImmutableList<object> GetValueForIndecies(IndexSet indicies)
			{
				return GetValuesForIndex(indicies, false);
			}

			/// <summary>
			/// Runs DistinctKeysQuery into a temporary view, reads its first column with a cursor
			/// limited to the given positions, and optionally appends stored values that are no
			/// longer among the distinct values. Returns null when nothing was collected. It throws
			/// when the column has no distinct keys, and the temporary view is removed from
			/// ColumnManager even on failure.
			/// </summary>
			private Elteno.Dxp.Framework.ImmutableCollections.ImmutableList<object> GetValuesForIndex(IndexSet indexies,
				bool includeRemovedValues)
			{
				DataColumn column = DataColumnReference;
				CxxSession session = Context.GetService<CxxSession>();

				var distinctKeys = column.Values.DistinctKeys2;
				if (distinctKeys == null)
					throw ExceptionHelper.InvalidOperation("No distinct values table");

				CxxCreateViewResult distinctValuesView = distinctKeys.ExecuteQuery(DistinctKeysQuery);

				try
				{
					GlobalMethodRegistry globalMethodRegistry = Context.GetService<GlobalMethodRegistry>();

					var builder =
						new DataRowCursorBuilder(distinctValuesView, new ResultProperties(),
							Context.GetService<IDataPropertyRegistry>(), globalMethodRegistry, session);

					CxxDataColumn columnToFetch = distinctValuesView.CreateColumns(session, globalMethodRegistry)[0];

					IDataRowCompatibleCursor cursor = builder.Create(columnToFetch);
					builder.Where(indexies);
					var res = new Elteno.Dxp.Framework.ImmutableCollections.ImmutableListBuilder<object>(Array.Empty<object>());
					using (var enumerator = builder.Build())
					{
						while (enumerator.MoveNext())
							res.Add(cursor.CurrentValueAsObject);
					}

					// Keeps earlier selected values that have left the data. Example: stored [a,
					// x], x no longer present, positions {position of a} give [a, x].
					if (includeRemovedValues && selectedValues.Value != null)
					{
						foreach (var value in selectedValues.Value)
						{
							if (!columnToFetch.DistinctValues.Contains(value))
							{
								res.Add(value);
							}
						}
					}

					return res.Count > 0 ? res.Build() : null;
				}
				finally
				{
					session.ColumnManager.Tables.Remove(distinctValuesView.ViewId);
				}
			}

			/// <summary>
			/// A null or empty set stores null. Any other set is stored as the values at those
			/// positions, without values that have left the data.
			/// </summary>
			public override void SetSelectedIndexes(IndexSet selectedIndexes)
			{
				if (selectedIndexes == null || selectedIndexes.IsEmpty)
					selectedValues.Value = null;
				else
				{
					selectedValues.Value = GetValuesForIndex(selectedIndexes, false);
				}
			}

			/// <summary>
			/// Values are resolved now, on this node. includeMissing keeps stored values that are
			/// absent from the data, and includeExtra appends extra once. Example: positions {0, 1}
			/// give [a, b]; with includeExtra and extra x the result is [a, b, x]. A null set makes
			/// the action write null.
			/// </summary>
			public override Action CreateSetSelectedIndexiesAction(IndexSet selectedIndexes, bool includeMissing,
				bool includeExtra, object extra)
			{
				var node = new DocumentNodeHandle<ListSelectedValuesState>(this);
				Elteno.Dxp.Framework.ImmutableCollections.ImmutableList<object> values = null;

				if (selectedIndexes != null)
				{
					values = GetValuesForIndex(selectedIndexes, includeMissing);

					if (includeExtra)
					{
                        var valueList = new Elteno.Dxp.Framework.ImmutableCollections.ImmutableListBuilder<object>(Array.Empty<object>());

						if (values != null)
						{
							valueList.AddRange(values);
						}

						valueList.Add(extra);
						values = valueList.Build();
					}
				}

				return () =>
				{
					var attachedLiveNode = node.AttachedLiveNode;

					if (attachedLiveNode != null)
					{
						attachedLiveNode.selectedValues.Value = values;
					}
				};
			}

			/// <summary>
			/// Copies the list without filtering it; GetQuery skips null values and values of the
			/// wrong type later.
			/// </summary>
			public override void SetSelectedValues(IList<object> selectedValues)
			{
				this.selectedValues.Value = selectedValues != null
					? new Elteno.Dxp.Framework.ImmutableCollections.ImmutableList<object>(selectedValues)
					: null;
			}

			public override void Reset()
			{
				this.selectedValues.Value = null;
			}

			/// <summary>
			/// The list state has no positions and no view, so readers of the layout before version
			/// 36 get null for all three fields.
			/// </summary>
			public override void SerializeForOldVersion(SerializationInfo info, StreamingContext context)
			{
				info.AddValue("SelectedValueIndexes", null, typeof(IndexSet));
				info.AddValue("FilterTableSelectionColumn", null, typeof(string));
				info.AddValue("ProducerKey", null, typeof(string));
			}

			public override void GetPersistentData(PersistentDataContainerBuilder container)
			{
			}

			/// <summary>
			/// The list state cannot use an old value buffer: it throws when one is given and does
			/// nothing otherwise.
			/// </summary>
			public override void HandleLegacyValueSetChanges(DataBufferReference bufferRef)
			{
				if (bufferRef != null && bufferRef.DataBuffer != null)
				{
					throw ExceptionHelper.InvalidOperation(
						"Attempt to HandleLegacyValueSetChanges in a list representation.");
				}
			}

			public override void Pre60ButNot50Compability()
			{
			}

			public override Trigger GetSelectedValuesTrigger()
			{
				return Trigger.CreatePropertyTrigger(this, PropertyNames.SelectedValues);
			}

			protected override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				base.GetObjectData(info, context);
				SerializeProperty(info, context, selectedValues);
			}

			/// <summary>
			/// Example: values [3, "x", null] for a column whose representation type is that of 3
			/// give "[column] IN (3)". When no value passes the type check, includedValue stays
			/// true and null is returned.
			/// </summary>
			private string GetQuery(QualifiedName columnName, DataType dataType)
			{
				if (selectedValues.Value == null || selectedValues.Value.Count == 0)
					return null;

				var queryBuilder = new StringBuilder();

				queryBuilder.AppendIdentifier(columnName);

				string separator = " IN (";
				bool includedValue = true;

				foreach (object value in selectedValues.Value)
				{
					if (value == null || value.GetType() != dataType.RepresentationType)
						continue;
					includedValue = false;
					queryBuilder.Append(separator);
					separator = ", ";
					queryBuilder.Append((string)dataType.Accept(new FormatConstantVisitor(value)));
				}

				if (includedValue)
					return null;

				queryBuilder.Append(')');

				return queryBuilder.ToString();
			}
		}

		#region Fields

		/// <summary>
		/// Runtime properties are not serialized; InitRuntimeNodes recreates them in both
		/// constructors.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<ImmutableIndexSet> filteredNodesByOthers;

		[NonSerialized]
		private readonly RuntimeProperty<Selection> filteredRows;

		private readonly UndoableProperty<int> height;
		private readonly UndoableProperty<bool> includeAllValues;
		private readonly UndoableProperty<bool> checkBoxMode;
		private readonly UndoableProperty<bool> includeEmpty;
		/// <summary>
		/// Old value buffer read from earlier documents. It is excluded from state, cleared by
		/// Pre50CompabilityConfigure once handled, and HandleTableChanged does nothing while it is
		/// set.
		/// </summary>
		private readonly UndoableProperty<DataBufferReference> legacyValueSetReference;
		private readonly UndoableProperty<bool> multiSelectMode;
		private readonly UndoableProperty<string> searchExpression;
		private readonly UndoableProperty<bool> searchFieldVisible;
		/// <summary>
		/// Holds the current state node. SwitchSelectionState replaces the whole node rather than
		/// changing it in place.
		/// </summary>
		private readonly UndoableProperty<SelectedValuesState> selectedValuesState;
		private readonly UndoableProperty<bool> showAllOption;

		[NonSerialized]
		private readonly RuntimeProperty<ImmutableIndexSet> visibleValues;

		#endregion Fields

		/// <summary>
		/// Gets or sets whether the filter shows its values with check boxes.
		/// </summary>
		/// <remarks>
		/// Changing the mode while all values are included also sets <see cref="IncludeEmpty"/> to the new value.
		/// </remarks>
		[ApiVersion("7.6.0")]
		public bool CheckBoxModeEnabled
		{
			get { return this.checkBoxMode.Value; }
			[ApiVersion("7.6.0")]
			set
			{
				// Both changes are made in one transaction. Example: with IncludeAllValues true,
				// switching the mode from off to on also sets IncludeEmpty to true.
				Transactions.ExecuteTransaction((Executor)(() =>
				{
					if (this.checkBoxMode.Value != value && IncludeAllValues)
						IncludeEmpty = value;
					this.checkBoxMode.Value = value;
				}));
			}
		}

		/// <summary>
		/// Gets or sets the height of the list of values that are displayed in the filter control in Elteno (not including the heights of the other parts of the
		/// control, such as the search box).
		/// </summary>
		[ApiVersion("2.1.0")]
		public int Height
		{
			get { return this.height.Value; }
			[ApiVersion("2.1.0")]
			set
			{
				// Zero or a negative height is rejected before anything is stored.
				Robustness.ValidateArgumentRange(nameof(value), 1, int.MaxValue, value);
				this.height.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets whether all values are included in the filter expression.
		/// </summary>
		/// <remarks>
		/// To filter only certain values, clear this property and selecting the values to include in the <see cref="SelectedValues"/> property.
		/// </remarks>
		[ApiVersion("2.1.0")]
		public bool IncludeAllValues
		{
			get { return this.includeAllValues.Value; }
			[ApiVersion("2.1.0")]
			set { this.includeAllValues.Value = value; }
		}

		/// <summary>
		/// Gets or sets whether the empty value should be included in the filter expression. Only applicable
		/// when <see cref="ColumnFilter.DataColumnReference"/> is not set to <c>null</c>. 
		/// </summary>
		[ApiVersion("2.1.0")]
		public bool IncludeEmpty
		{
			get { return this.includeEmpty.Value; }
			[ApiVersion("2.1.0")]
			set { this.includeEmpty.Value = value; }
		}

		/// <summary>
		/// Gets or sets an expression used to filter the values displayed by the filter control in Elteno.
		/// </summary>
		[ApiVersion("2.1.0")]
		public string SearchExpression
		{
			get { return this.searchExpression.Value; }
			[ApiVersion("2.1.0")]
			set
			{
				// Null is rejected. An empty string, or "*", means no search in
				// ComputeVisibleValues.
				Robustness.ValidateArgumentNotNull(nameof(value), value);
				this.searchExpression.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets whether the search box should be visible in the filter control in Elteno.
		/// </summary>
		[ApiVersion("2.1.0")]
		public bool SearchFieldVisible
		{
			get { return this.searchFieldVisible.Value; }
			[ApiVersion("2.1.0")]
			set { this.searchFieldVisible.Value = value; }
		}

		/// <summary>
		/// Gets the current selection of values. Use <see cref="SetSelection(IEnumerable{object})"/> or
		/// <see cref="SetSelection(object[])"/> to modify the selection.
		/// </summary>
		[ApiVersion("2.1.0")]
		public System.Collections.IList SelectedValues
		{
			get
			{
				// The state decides how values are produced: the table state maps positions to
				// keys, while the list state returns its stored list.
				using (Timing.BeginBlock("ListBoxFilter.SelectedValueCompute"))
				{
					return selectedValuesState.Value.SelectedValues;
				}
			}
		}

		/// <summary>
		/// Returns <see cref="FilterTypeIdentifiers.ListBoxFilter"/>.
		/// </summary>
		public override TypeIdentifier TypeId
		{
			get { return FilterTypeIdentifiers.ListBoxFilter; }
		}

		/// <summary>
		/// Checks if a value is in the currently selected set of values.
		/// </summary>
		/// <param name="value">The value to check.</param>
		/// <returns><c>true</c> if it is selected, otherwise <c>false</c>.</returns>
		[ApiVersion("2.1.0")]
		public bool IsSelected(object value)
		{
			// Null is never reported as selected. Other values are matched with IList.Contains
			// against the current selection.
			if (value == null)
				return false;

			return SelectedValues.Contains(value);
		}

		/// <summary>
		/// Resets the filter to its default values.
		/// </summary>
		public override void Reset()
		{
			// IncludeEmpty follows the check-box mode, so a filter in check-box mode resets to
			// including empty values. All four steps land in one transaction.
			Transactions.ExecuteTransaction(() =>
			{
				IncludeAllValues = true;
				SearchExpression = string.Empty;
				IncludeEmpty = CheckBoxModeEnabled;
				selectedValuesState.Value.Reset();
			});
		}

		/// <summary>
		/// Sets the selected values.
		/// </summary>
		/// <param name="values">The selected values.</param>
		/// <exception cref="ArgumentNullException">Thrown when the values parameter is null.</exception>
		[ApiVersion("2.1.0")]
		public void SetSelection(IEnumerable<object> values)
		{
			// The input is copied so it is enumerated only once. ValidateValues throws on any null
			// value or value of the wrong type before the state is touched.
			var selectedValues = new List<object>(values);

			ValidateValues(selectedValues);
			selectedValuesState.Value.SetSelectedValues(selectedValues);
		}

		/// <summary>
		/// Sets the selected values.
		/// </summary>
		/// <param name="values">The selected values.</param>
		/// <exception cref="ArgumentNullException">Thrown when the values parameter is null.</exception>
		[ApiVersion("2.1.0")]
		public void SetSelection(params object[] values)
		{
			ValidateValues(values);
			selectedValuesState.Value.SetSelectedValues(values);
		}

		[ApiVersion("2.0")]
		public override string ToString()
		{
			return GetDescription(true);
		}

		#region IListBoxFilter Members

		bool IListBoxFilter.MultiSelectMode
		{
			get { return MultiSelectMode; }
			set { MultiSelectMode = value; }
		}

		/// <summary>
		/// Yields the current selection lazily. The setter goes through SetSelection and its
		/// validation.
		/// </summary>
		IEnumerable<object> IListBoxFilter.SelectedValues
		{
			get
			{
				foreach (object value in SelectedValues)
				{
					yield return value;
				}
			}
			set { SetSelection(value); }
		}

		#endregion IListBoxFilter Members

		#region IDocumentNodeState Members

		object IDocumentNodeState.GetAdditionalStateData()
		{
			return null;
		}

		bool IDocumentNodeState.IncludePropertyInState(UndoableNodeBase property)
		{
			// The legacy value buffer is kept out of undo state; every other filter property is
			// included.
			return property != legacyValueSetReference;
		}

		void IDocumentNodeState.OnPropertyStateChanged(Set<UndoableNodeBase> properties, object additionalData)
		{
		}

		#endregion IDocumentNodeState Members

		/// <summary>
		/// Null when the column's distinct keys are not available yet, so callers check for null.
		/// </summary>
		internal DistinctKeys DistinctKeys => DataColumnValues.DistinctKeys2;

		/// <summary>
		/// For external columns, or when no other filter restricts rows, the answer comes from the
		/// distinct keys' HasEmptyValues flag (false when there are no keys). Otherwise "SELECT
		/// Max([column] IS NULL) FROM table WHERE &lt;other filters&gt;" checks whether any row
		/// left by the other filters is empty; a null result counts as false.
		/// </summary>
		internal bool EmptyValueVisible
		{
			get
			{
				if (DataColumnValues.IsExternal || FilteredByOthers.IsFull())
				{
					return DataColumnValues.DistinctKeys2?.HasEmptyValues ?? false;
				}

				DataTable table = DataTable;
				DataColumn column = DataColumnReference;

				if (column == null || table == null)
					return false;

				var columnName = column.QualifiedName;

				using (var ds = new DisposableCollection())
				{
					string filteredQueryWhereClause = FilteredByOthers.GetWhereQuery(table, ds);
					var queryBuilder = new StringBuilder();

					queryBuilder.Append("SELECT ");
					queryBuilder.Append("Max(");
					queryBuilder.AppendIdentifier(columnName);
					queryBuilder.Append(" IS NULL ");
					queryBuilder.Append(')');
					queryBuilder.Append(" FROM ");
					queryBuilder.Append(table.NameEscapedForExpression);
					queryBuilder.Append(" WHERE ");
					queryBuilder.Append(filteredQueryWhereClause);

					object res = QueryExecutionUtilities.CalculateSingleRowOneColumn(queryBuilder.ToString(), table);

					return res != null && (bool)res;
				}
			}
		}

		internal override Selection FilterSelection
		{
			get { return filteredRows.Value; }
		}

		/// <summary>
		/// Positions of distinct keys that occur in rows left by the other filters, as computed by
		/// ComputeFilteredNodesByOthers.
		/// </summary>
		internal IndexSet FilteredNodesByOthers
		{
			get { return this.filteredNodesByOthers.Value.IndexSet; }
		}

		internal int FilteredValueCount
		{
			get { return FilteredNodesByOthers.Count; }
		}

		/// <summary>
		/// Even an unmodified filter goes into bookmarks when it has a non-empty search expression.
		/// </summary>
		internal override bool IncludeInBookmarkWhenNotModified
		{
			get { return !string.IsNullOrEmpty(SearchExpression); }
		}

		/// <summary>
		/// Gets a value that indicates if there are possibly differences between the filter
		/// and the configuration of a default one.
		/// </summary>
		internal override bool ModifiedSymbols
		{
			get { return !IncludeAllValues; }
		}

		internal bool MultiSelectMode
		{
			get { return multiSelectMode.Value; }
			set { multiSelectMode.Value = value; }
		}

		internal int SelectedValuesCount => selectedValuesState.Value.SelectedValuesCount;

		internal IndexSet SelectedValueIndexes => selectedValuesState.Value.SelectedValueIndexes;

		internal IndexSet VisibleValueIndexes
		{
			get { return this.visibleValues.Value.IndexSet; }
		}

		/// <summary>
		/// Full when the filter has no filter collection. Otherwise it is the collection's
		/// selection for this filter, looked up by the name of the ancestor Filter.
		/// </summary>
		private Selection FilteredByOthers
		{
			get
			{
				if (FilterCollection == null)
					return Selection.CreateFull();

				string myName = Context.GetAncestor<Filter>().Name;
				return FilterCollection.FilteredByOthers[myName];
			}
		}

		/// <summary>
		/// The row height used by GetClientHeightCore and by the selection overview image.
		/// </summary>
		private int ItemHeight
		{
			get
			{
				return CheckBoxModeEnabled ? 20 : 15;
			}
		}

		/// <summary>
		/// Rows in the client list: an optional all row, the visible values, and an optional empty
		/// row. Example: ShowAll on, 10 visible values and empty values visible give 12 rows: row 0
		/// is the all row, rows 1 to 10 are values and row 11 is the empty row.
		/// </summary>
		private int TotalVisibleValues
		{
			get { return (ShowAll ? 1 : 0) + VisibleValueIndexes.Count + (EmptyValueVisible ? 1 : 0); }
		}

		/// <summary>
		/// True for continuously streaming tables and for tables with a producer that loads data on
		/// demand. CreateSelectedValuesState and SwitchSelectionState use it to pick the list
		/// state.
		/// </summary>
		private bool UseSymbolicSelection
		{
			get
			{
				DataTable t = DataTable;
				return t != null && (t.IsContinuousStreaming || t.AnyProducerLoadsDataOnDemand);
			}
		}

		private bool HasSymbolicSelection
		{
			get { return this.selectedValuesState.Value is ListSelectedValuesState; }
		}

		/// <summary>
		/// Static computers and dependency declarers shared by every instance and registered in
		/// InitRuntimeNodes.
		/// </summary>
		private static readonly StatelessPropertyComputer<ImmutableIndexSet> FilteredNodesByOthersCompute =
			new StatelessPropertyComputer<ImmutableIndexSet>(ComputeFilteredNodesByOthers);

		private static readonly StatelessDependencyDeclarer FilteredNodesByOthersTrigger =
			(DocumentNode documentNode) => GetFilteredNodesByOthersTrigger(documentNode);

		private static readonly StatelessPropertyComputer<Selection> FilteredRowsCompute =
			new StatelessPropertyComputer<Selection>((DocumentNode node) => ComputeFilteredRows(node));

		private static readonly StatelessDependencyDeclarer FilteredRowsTrigger =
			(DocumentNode documentNode) => GetFilteredRowsTrigger(documentNode);

		private static readonly StatelessPropertyComputer<ImmutableIndexSet> VisibleValuesCompute =
			new StatelessPropertyComputer<ImmutableIndexSet>((DocumentNode node) => ComputeVisibleValues(node));

		private static readonly StatelessDependencyDeclarer VisibleValuesTrigger =
			(DocumentNode node) => GetVisibleValuesTrigger(node);

		private static readonly StatelessDependencyDeclarer SelectedValuesTrigger =
			(DocumentNode node) => GetSelectedValuesTrigger(node);

		internal const int DefaultHeight = 7;
		internal const bool DefaultIncludeAllValues = true;
		internal const bool DefaultCheckBoxMode = false;
		internal const bool DefaultMultiSelectMode = false;
		internal const bool DefaultSearchFieldVisible = true;
		internal const bool DefaultShowAll = true;
		/// <summary>
		/// The column alias used by both distinct queries and by every view built in this file.
		/// </summary>
		private const string ValueSetColumnName = "Values";
		/// <summary>
		/// Selects the keys column, aliased as Values, and skips rows whose value is null.
		/// DistinctValuesQuery selects the values column under the same alias.
		/// </summary>
		private const string DistinctKeysQuery = "SELECT CACHED DistinctKeys.Keys as Values FROM DistinctKeys WHERE DistinctKeys.Values IS NOT NULL";

		/// <summary>
		/// Creates every property with its default. The state node type is chosen by
		/// CreateSelectedValuesState from the table's streaming status at construction, and the
		/// runtime nodes are created last.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal ListBoxFilter(DataColumn dataColumn)
			: base(dataColumn)
		{
			CreateProperty(PropertyNames.IncludeAllValues, out this.includeAllValues, DefaultIncludeAllValues);
			CreateProperty(PropertyNames.IncludeEmpty, out this.includeEmpty, false);
			CreateProperty(PropertyNames.SearchExpression, out this.searchExpression, string.Empty);
			CreateProperty(PropertyNames.Height, out this.height, DefaultHeight);
			CreateProperty(PropertyNames.SearchFieldVisible, out this.searchFieldVisible, DefaultSearchFieldVisible);
			CreateProperty(PropertyNames.ValueSetReference, out this.legacyValueSetReference, null);
			CreateProperty(PropertyNames.MultiSelectMode, out this.multiSelectMode, DefaultMultiSelectMode);
			CreateProperty(PropertyNames.CheckBoxModeEnabled, out this.checkBoxMode, DefaultCheckBoxMode);
			CreateProperty(PrivatePropertyNames.SelectedValuesState, out this.selectedValuesState, CreateSelectedValuesState());
			CreateProperty(PropertyNames.ShowAll, out this.showAllOption, DefaultShowAll);
			InitRuntimeNodes(out this.filteredRows, out this.visibleValues, out this.filteredNodesByOthers);

		}

		#region Serialization

		private const string DistinctValuesQuery =
			"SELECT CACHED DistinctKeys.Values as Values FROM DistinctKeys WHERE DistinctKeys.Values IS NOT NULL";

		/// <summary>
		/// The persisted version decides how the selection state is rebuilt. Before 11 only
		/// positions exist, with compatibility tag Pre50. From 11 to 35 positions, the selection
		/// column and the producer key exist, tagged Pre60ButNot50 below 13 and PreStreaming
		/// otherwise. From 36 the state node itself is read. CheckBoxMode falls back to its default
		/// before 24, and ShowAll before 49.
		/// </summary>
		private ListBoxFilter(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.IncludeEmpty, out this.includeEmpty);
			DeserializeProperty(info, context, PropertyNames.IncludeAllValues, out this.includeAllValues);
			DeserializeProperty(info, context, PropertyNames.ValueSetReference, out this.legacyValueSetReference);
			DeserializeProperty(info, context, PropertyNames.SearchExpression, out this.searchExpression);
			DeserializeProperty(info, context, PropertyNames.Height, out this.height);
			DeserializeProperty(info, context, PropertyNames.SearchFieldVisible, out this.searchFieldVisible);
			DeserializeProperty(info, context, PropertyNames.MultiSelectMode, out this.multiSelectMode);

			PersistenceVersionAttribute readVersion = context.GetPersistedVersion(info, typeof(ListBoxFilter));

			if (readVersion.IsLessThan(11, 0))
			{
				AddCompatibilityItem(context, "Version", "Pre50");

				var selectedValueIndexes = GetSerializationInfoValue<IndexSet>(info, context, TableSelectedValuesState.PropertyNames.SelectedValueIndexes);

				// Defer computation (that can use the dispatcher) until later
				var tableSelectedValuesState = new TableSelectedValuesState(selectedValueIndexes, null, null);

				CreateProperty(PrivatePropertyNames.SelectedValuesState, out this.selectedValuesState, tableSelectedValuesState);
			}
			else if (readVersion.IsLessThan(36, 0))
			{
				if (readVersion.IsLessThan(13, 0))
				{
					AddCompatibilityItem(context, "Version", "Pre60ButNot50");
				}
				else
				{
					AddCompatibilityItem(context, "Version", "PreStreaming");
				}

				var selectedValueIndexes = GetSerializationInfoValue<IndexSet>(info, context,
					TableSelectedValuesState.PropertyNames.SelectedValueIndexes);

				var selectionColumn = GetSerializationInfoValue<string>(info, context,
					TableSelectedValuesState.PropertyNames.FilterTableSelectionColumn);

				var key = GetSerializationInfoValue<string>(info, context,
					TableSelectedValuesState.PropertyNames.ProducerKey);

				// Defer computation (that can use the dispatcher) until later
				var tableSelectedValuesState =
					new TableSelectedValuesState(selectedValueIndexes, selectionColumn, key);

				CreateProperty(PrivatePropertyNames.SelectedValuesState, out this.selectedValuesState,
					tableSelectedValuesState);
			}
			else
			{
				DeserializeProperty(info, context, PrivatePropertyNames.SelectedValuesState, out this.selectedValuesState);
			}

			if (readVersion.IsLessThan(24, 0))
				CreateProperty(PropertyNames.CheckBoxModeEnabled, out this.checkBoxMode, DefaultCheckBoxMode);
			else
				DeserializeProperty(info, context, PropertyNames.CheckBoxModeEnabled, out this.checkBoxMode);

			if (readVersion.IsLessThan(49, 0))
				CreateProperty(PropertyNames.ShowAll, out this.showAllOption, DefaultShowAll);
			else
				DeserializeProperty(info, context, PropertyNames.ShowAll, out this.showAllOption);

			InitRuntimeNodes(out this.filteredRows, out this.visibleValues, out this.filteredNodesByOthers);
		}

		/// <summary>
		/// When writing a version before 36 the state's fields are flattened into the filter
		/// through SerializeForOldVersion. ShowAll is only written from version 49. Base data is
		/// written last.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			SerializeProperty(info, context, this.includeEmpty);
			SerializeProperty(info, context, this.includeAllValues);
			SerializeProperty(info, context, this.legacyValueSetReference);
			SerializeProperty(info, context, this.searchExpression);
			SerializeProperty(info, context, this.height);
			SerializeProperty(info, context, this.searchFieldVisible);
			SerializeProperty(info, context, this.multiSelectMode);
			SerializeProperty(info, context, this.checkBoxMode);

			var writeVersion = context.GetPersistingVersion();

			if (writeVersion.IsGreaterThanOrEqual(36, 0))
			{
				SerializeProperty(info, context, this.selectedValuesState);
			}
			else

			{
				this.selectedValuesState.Value.SerializeForOldVersion(info, context);
			}

			if (writeVersion.IsGreaterThanOrEqual(49, 0))
			{
				SerializeProperty(info, context, this.showAllOption);
			}

			base.GetObjectData(info, context);
		}

		#endregion Serialization

		#region Configuration

		/// <summary>
		/// Returns before base.OnConfigure when the column is missing or invalid. Otherwise Height
		/// is taken from the user's list-box size preference on every configure, and then the state
		/// handles any legacy value buffer.
		/// </summary>
		protected override void OnConfigure()
		{
			using (Timing.BeginBlock("ListBoxFilter.OnConfigure"))
			{
				if (DataColumnReference == null || !DataColumnReference.IsValid)
					return;

                var preferenceManager = Context.GetService<Elteno.Dxp.Framework.Preferences.PreferenceManager>();

                var preference = preferenceManager.GetPreference<ListBoxFilterSizeSettings>();

				Height = preference.NumberOfLinesInListBoxFilter;

				selectedValuesState.Value.HandleLegacyValueSetChanges(legacyValueSetReference.Value);
			}

			base.OnConfigure();
		}

		#endregion Configuration

		#region Computation

		/// <summary>
		/// Returns an empty set when there are no distinct keys, and a full set when there is no
		/// table or ShowFilterByOthers says no. A full or empty selection from the other filters
		/// gives a full or empty set directly; only a partial one runs a query. Example: keys [a,
		/// b, c, d] with other filters leaving rows holding only b and d give {1, 3}.
		/// </summary>
		private static ImmutableIndexSet ComputeFilteredNodesByOthers(DocumentNode node)
		{
			var instance = (ListBoxFilter)node;

			using (Timing.BeginBlock("ListBoxFilter.FilteredNodesByOthersCompute"))
			{
				DistinctKeys distinctKeys = instance.DistinctKeys;
				if (distinctKeys == null)
					return new ImmutableIndexSet(new IndexSet().SetReadOnly());

				int distinctKeysCount = distinctKeys.Count;
				bool isExternal = instance.DataColumnValues.IsExternal;
				DataTable table = instance.DataTable;

				if (table == null || !ShowFilterByOthers(table))
				{
					return new ImmutableIndexSet(new IndexSet(distinctKeysCount, true).SetReadOnly());
				}

				Selection filteredByOthers = instance.FilteredByOthers;
				IndexSet filteredNodesByOthers;

				if (filteredByOthers.IsFull())
				{
					filteredNodesByOthers = new IndexSet(distinctKeysCount, true);
				}
				else if (filteredByOthers.IsEmpty())
				{
					filteredNodesByOthers = new IndexSet(distinctKeysCount, false);
				}
				else
				{
					using (var disposables = new DisposableCollection())
					{
						string filteredQueryWhereClause = filteredByOthers.GetWhereQuery(table, disposables);

						GlobalMethodRegistry globalMethodRegistry =
							table.Context.GetService<GlobalMethodRegistry>();
						IDataPropertyRegistry dataPropertyRegistry =
							table.Context.GetService<IDataPropertyRegistry>();
						CxxSession session = table.Context.GetService<CxxSession>();
						var typeCheckContext =
							new QualifiedTypeCheckContext(globalMethodRegistry, dataPropertyRegistry, session);
						var metadataBuilder = new MetadataBuilder(dataPropertyRegistry);
						QualifiedName columnName = null;
						ViewHandle distinctKeysView = null;

						if (isExternal)
						{
                            // external queries cannot reference in-memory tables because of not all databases supports it and not all columns will
                            // therefore be used in the query. We must therefore pull out the distinct list and use that as a constant expression in the query.
                            distinctKeysView =
                                ExternalQueryExecutionUtilities.ExecuteViewQuery(
                                    instance.GetDistinctQuery(true, filteredQueryWhereClause), table,
                                    "Filtered by others ListBoxFilter");

                            disposables.Add(distinctKeysView);

                            // If the external distinct query failed, every value is treated as
                            // left by the other filters.
                            if (distinctKeysView.Error != null)
                                return new ImmutableIndexSet(new IndexSet(distinctKeysCount, true).SetReadOnly());

                            // The fetched distinct view and the table's keys column are
                            // registered. The keys column is registered as a table under the
                            // table's name, so the query can select from that name.
                            typeCheckContext.Add(distinctKeysView.ViewResult);
                            metadataBuilder.Add(session, globalMethodRegistry, distinctKeysView.ViewResult);

                            var column =
                                instance.DataColumnReference.Values.GetKeysColumn(out bool _);
                            columnName =
                                new QualifiedName(column.Properties.Name, table.Name);

                            typeCheckContext.AddColumnAsTable(table.Name, column);
                            metadataBuilder.Add(table.Name,
                                new TableMetadata(dataPropertyRegistry, new[] { column }));
                        }
                        else
                        {
                            typeCheckContext.Add(table.TableGroup);
                            metadataBuilder.Add(table.TableGroup);
                        }

						// Numbers every distinct key with its row index, inner-joins the keys on
						// Values with the keys found in rows that pass the other filters, and
						// returns the row indexes that survive the join. Those indexes are
						// positions in the distinct keys, with capacity distinctKeysCount.
						var query = new StringBuilder();
						string distinctValues = Guid.NewGuid().ToString();

						// External tables join against the already fetched distinct values, while in-memory
						// tables perform a simple INNER JOIN on the values.

						query.Append(" SELECT ");
						query.AppendIdentifier(distinctValues, "SelectionTable");
						query.Append(" AS ");
						query.AppendIdentifier(distinctValues);
						query.Append(" FROM ");
						query.Append(" ( ");
						query.Append(" ( ");
						query.Append(" SELECT ");
						if (isExternal)
						{
							query.AppendIdentifier(columnName);
						}
						else
						{
							query.AppendIdentifier(ValueSetColumnName, "distinct");
						}
						query.Append(" AS ");
						query.AppendIdentifier(ValueSetColumnName);
						query.Append(", ");
						query.Append("_InternalRowIndex()");
						query.Append(" AS ");
						query.AppendIdentifier(distinctValues);
						query.Append(" FROM ");
						if (isExternal)
						{
							query.AppendIdentifier(table.Name);
						}
						else
						{
							query.Append('(');
							query.Append(instance.GetDistinctQuery(true, null));
							query.Append(") AS ");
							query.AppendIdentifier("distinct");
						}
						query.Append(" ) ");
						query.Append(" AS ");
						query.AppendIdentifier("SelectionTable");
						query.Append(" INNER JOIN ");
						if (isExternal)
						{
							query.AppendIdentifier(distinctKeysView.Name);
						}
						else
						{
							query.Append(" ( ");
							query.Append(instance.GetDistinctQuery(false, filteredQueryWhereClause));
							query.Append(" ) ");
						}
						query.Append(" AS ");
						query.AppendIdentifier("FilteredDistinctTable");
						query.Append(" ON ");
						query.AppendIdentifier(ValueSetColumnName, "SelectionTable");
						query.Append(" = ");
						query.AppendIdentifier(ValueSetColumnName, "FilteredDistinctTable");
						query.Append(')');

						filteredNodesByOthers = QueryExecutionUtilities.CalculateIndexSet(query.ToString(), typeCheckContext, metadataBuilder, table.Name, distinctKeysCount);
					}
				}

				return new ImmutableIndexSet(filteredNodesByOthers.SetReadOnly());
			}
		}

		/// <summary>
		/// Full when all values are included or there is no table or column. Otherwise the state's
		/// expression is combined with "IS NULL" by Or when empty values are included, and with "IS
		/// NOT NULL" by And otherwise. Example: a and b selected without IncludeEmpty give rows
		/// whose value is a or b and not null.
		/// </summary>
		private static Selection ComputeFilteredRows(DocumentNode node)
		{
			var instance = (ListBoxFilter)node;

			if (instance.IncludeAllValues)
				return Selection.CreateFull();

			DataTable table = instance.DataTable;
			DataColumn column = instance.DataColumnReference;

			if (column == null || table == null)
				return Selection.CreateFull();

			Selection selectionExpression = instance.selectedValuesState.Value.GetFilterExpression();
			QualifiedName columnName = column.QualifiedName;

			if (instance.IncludeEmpty)
			{
				var emptyValueQuery = new StringBuilder();
				emptyValueQuery.AppendIdentifier(columnName);
				emptyValueQuery.Append(" IS NULL");

				return selectionExpression.Or(Selection.CreateFromQuery(emptyValueQuery.ToString(), table, 1));
			}

			var qb = new StringBuilder();

			qb.AppendIdentifier(columnName);
			qb.Append(" IS NOT NULL");

			return selectionExpression.And(Selection.CreateFromQuery(qb.ToString(), table, 1));
		}

		/// <summary>
		/// Starts from the values left by the other filters. An empty search or "*" leaves them as
		/// they are. Any other search is fixed up and parsed, and the result is intersected with
		/// the matching keys. Parse errors leave the set unchanged, and a null DistinctKeys gives
		/// an empty set.
		/// </summary>
		private static ImmutableIndexSet ComputeVisibleValues(DocumentNode node)
		{
			var instance = (ListBoxFilter)node;
			IndexSet valueIndexes = instance.FilteredNodesByOthers;

			using (Timing.BeginBlock("ListBoxFilter.VisibleValuesCompute"))
			{
				using (Timing.BeginBlock("ListBoxFilter.SearchResultCompute"))
				{
					string search = instance.SearchExpression;

					if (!StringExtensionMethods.EqualsOrdinal("*", search) && !string.IsNullOrEmpty(search))
					{
						string fixedSearchExpression = ExpressionParser.FixSearchExpression(search);

						try
						{
							SearchExpression filteringExpression =
								ExpressionParser.ParseSearchExpression(fixedSearchExpression);

							// A zero-capacity set and an invalid parsed expression are skipped, so
							// the set is left as it was.
							if (valueIndexes.Capacity > 0 && filteringExpression != null &&
								filteringExpression.IsValid)
							{
								valueIndexes =
									instance.DistinctKeys?.GetIndicesMatching(filteringExpression).And(valueIndexes)
									?? new IndexSet();
							}
						}
						catch (ExpressionException)
						{
						}
						catch (ArgumentException)
						{
						}
					}
				}
			}

			return new ImmutableIndexSet(valueIndexes.SetReadOnly());
		}

		/// <summary>
		/// One row item of the client list: its display text and whether it shows as selected.
		/// </summary>
		private static JsonBundle CreateItemSettings(string text, bool selected)
		{
			return new JsonBundle
			{
				{"Text", text},
				{"Selected", selected}
			};
		}

		#endregion Computation

		#region Dependencies

		/// <summary>
		/// Recomputes when the old data column property changes, when the current column's row
		/// values or distinct keys change, or when the collection's filtered-by-others result
		/// changes. Without a collection that last part never fires.
		/// </summary>
		private static Trigger GetFilteredNodesByOthersTrigger(DocumentNode node)
		{
			var instance = (ListBoxFilter)node;

			Trigger tableDataTrigger = Trigger.CreatePropertyTrigger(instance, ColumnFilter.PropertyNames.OldDataColumn);
			Trigger visibleValuesTrigger = instance.GetRowValuesTrigger();
			Trigger filteredByOthersTrigger = instance.FilterCollection == null
				? Trigger.NeverTrigger
				: Trigger.CreatePropertyTrigger(instance.FilterCollection,
					Elteno.Dxp.Application.Filters.FilterCollection.PropertyNames.FilteredByOthers);

			return Trigger.CreateCompositeTrigger(tableDataTrigger, visibleValuesTrigger, filteredByOthersTrigger);
		}

		/// <summary>
		/// Recomputes on a table rename, on row-value changes of the current column, and on changes
		/// to the selection, the old data column, IncludeAllValues or IncludeEmpty.
		/// </summary>
		private static Trigger GetFilteredRowsTrigger(DocumentNode node)
		{
			var instance = (ListBoxFilter)node;

			Trigger oldColumnTrigger =
				Trigger.CreateMutablePropertyTrigger<DataColumn>(instance,
					ColumnFilter.PropertyNames.DataColumnReference, DataColumn.PropertyNames.RowValues);
			DataTable dataTable = instance.DataTable;
			Trigger oldTableTrigger = dataTable == null
				? Trigger.NeverTrigger
				: Trigger.CreatePropertyTrigger(dataTable, DataTable.PropertyNames.Name);

			return Trigger.CreateCompositeTrigger(oldTableTrigger, oldColumnTrigger,
				Trigger.CreatePropertyTrigger(instance, PropertyNames.SelectedValueIndexes, ColumnFilter.PropertyNames.OldDataColumn,
					PropertyNames.IncludeAllValues, PropertyNames.IncludeEmpty));
		}

		/// <summary>
		/// Recomputes on search or old column changes, on distinct-key changes, on the collection's
		/// filtered-by-others result, and on a rename of the ancestor Filter, whose name is the key
		/// used in FilteredByOthers.
		/// </summary>
		private static Trigger GetVisibleValuesTrigger(DocumentNode node)
		{
			var instance = (ListBoxFilter)node;
			var filter = instance.Context.GetAncestor<Filter>();
			Trigger distinctKeysTrigger = instance.GetRowValuesTrigger();
			Trigger filterPropertiesTrigger = Trigger.CreatePropertyTrigger(instance, PropertyNames.SearchExpression, ColumnFilter.PropertyNames.OldDataColumn);
			Trigger filterTrigger = filter == null ? Trigger.NeverTrigger : Trigger.CreatePropertyTrigger(filter, Filter.PropertyNames.Name);
			Trigger filteroptrigger = instance.FilterCollection == null
				? Trigger.NeverTrigger
				: Trigger.CreatePropertyTrigger(instance.FilterCollection,
					Elteno.Dxp.Application.Filters.FilterCollection.PropertyNames.FilteredByOthers);
			return Trigger.CreateCompositeTrigger(filterPropertiesTrigger, distinctKeysTrigger, filteroptrigger, filterTrigger);
		}

		/// <summary>
		/// Follows whichever state node is current, so replacing the node in SwitchSelectionState
		/// moves the trigger to the new node's selection property.
		/// </summary>
		private static Trigger GetSelectedValuesTrigger(DocumentNode node)
		{
			return
				Trigger.CreateMutablePropertyTrigger<SelectedValuesState>((ListBoxFilter)node,
					PrivatePropertyNames.SelectedValuesState, state => state.GetSelectedValuesTrigger());
		}

		#endregion Dependencies

		

		#region Compatibility

		/// <summary>
		/// The version tag set in the deserialization constructor selects the configure callbacks.
		/// Pre50 remaps the legacy buffer and Pre60ButNot50 checks for a corrupt view. Every tag
		/// ends with PreStreamingCompatibility, which switches the state type when the table's
		/// streaming status needs the other representation. An absent tag queues nothing.
		/// </summary>
		internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems,
			CompatibilityCallbackCollection compatibilityCallbacks)
		{
			string version = (string)compatibilityItems.Get(this, "Version");

			if (version == null)
				return;

			if (StringExtensionMethods.EqualsOrdinal(version, "Pre50"))
			{
				compatibilityCallbacks.AddCompatibilityConfigureCallback(this, CompatibilityCallback, false);
				compatibilityCallbacks.AddCompatibilityConfigureCallback(this, PreStreamingCompatibility, false);
			}
			else if (StringExtensionMethods.EqualsOrdinal(version, "Pre60ButNot50"))
			{
				compatibilityCallbacks.AddCompatibilityConfigureCallback(this, Pre60ButNot50Compability, false);
				compatibilityCallbacks.AddCompatibilityConfigureCallback(this, PreStreamingCompatibility, false);
			}
			else if (StringExtensionMethods.EqualsOrdinal(version, "PreStreaming"))
			{
				compatibilityCallbacks.AddCompatibilityConfigureCallback(this, PreStreamingCompatibility, false);
			}
		}

		private static void PreStreamingCompatibility(CompatibilityItemCollection c, DocumentNode node)
		{
			((ListBoxFilter)node).SwitchSelectionState();
		}

		/// <summary>
		/// Frozen nodes, snapshots and filters without a column are skipped; otherwise the work is
		/// delegated to the state.
		/// </summary>
		private static void Pre60ButNot50Compability(CompatibilityItemCollection compatibilityItems, DocumentNode node)
		{
			var instance = (ListBoxFilter)node;

			if (instance.IsFrozen)
				return;

			// Make sure to not generate any logs.
			if (instance.InternalNodeState == Framework.DocumentModel.InternalNodeState.Snapshot ||
				instance.DataColumnReference == null)
			{
				return;
			}

			instance.selectedValuesState.Value.Pre60ButNot50Compability();
		}

		private static void CompatibilityCallback(CompatibilityItemCollection compatibilityItems, DocumentNode node)
		{
			((ListBoxFilter)node).Pre50CompabilityConfigure();
		}

		#endregion Compatibility

		#region Misc private

		/// <summary>
		/// Fires when the column's table changes its RowSelectionNeedsUpdate property, and through
		/// a RowSelectionUpdateTrigger on that table.
		/// </summary>
		private static Trigger GetTableChangedTrigger(DataColumn dataColumn)
		{
			DataTable table = dataColumn.Context.GetAncestor<DataTable>();
			Trigger nameTrigger = Trigger.CreatePropertyTrigger(table, DataTable.PropertyNames.RowSelectionNeedsUpdate);
			Trigger tableUpdateTrigger = new RowSelectionUpdateTrigger(table);
			return Trigger.CreateCompositeTrigger(nameTrigger, tableUpdateTrigger);
		}

		/// <summary>
		/// The trigger follows the current data column, so HandleTableChanged keeps watching the
		/// right table after the column is replaced.
		/// </summary>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);
			eventManager.AddEventHandler(
				InternalEventExecutionMode.ExecuteInCurrentView,
				HandleTableChanged,
				Trigger.CreateMutablePropertyTrigger<DataColumn>(this, ColumnFilter.PropertyNames.DataColumnReference, GetTableChangedTrigger));
		}

		/// <summary>
		/// Ignored while the legacy buffer is still pending. The state type is reconsidered only
		/// when this filter's own table reports RowSelectionNeedsUpdate with a
		/// ReplaceDataSelectionUpdateArgument.
		/// </summary>
		private void HandleTableChanged(DocumentNode node, PropertyName changedProperty)
		{
			if (legacyValueSetReference.Value != null)
				return;

			var table = node as DataTable;

			if (table != null && changedProperty == DataTable.PropertyNames.RowSelectionNeedsUpdate &&
				table.UpdateArgument is ReplaceDataSelectionUpdateArgument && table == DataTable)
			{
				SwitchSelectionState();
			}
		}

		/// <summary>
		/// Switch SelectionState to or from streaming state
		/// If the SelectedValuesState is of type ListSelectedValuesState and the ListBoxFilter UseSymbolicSelection is false or
		/// If the SelectedValuesState is of type TableSelectedValuesState and the ListBoxFilter UseSymbolicSelection is true
		/// </summary>
		private void SwitchSelectionState()
		{
			// Switches only when the current type disagrees with UseSymbolicSelection. For
			// example, a list state on a table that no longer streams is replaced by a table
			// state. The values are read from the old node and set on the new one inside one
			// transaction.
			if ((this.selectedValuesState.Value is ListSelectedValuesState) != UseSymbolicSelection)
			{
				InternalTransaction(() =>
				{
					IList<object> selectedValues = this.selectedValuesState.Value.GetValuesForStateTypeChange();
					this.selectedValuesState.Value = CreateSelectedValuesState();
					this.selectedValuesState.Value.SetSelectedValues(selectedValues);
				});
			}
		}

		/// <summary>
		/// Translates a client row or value taken from another snapshot into a row in this one. A
		/// row given under indexName is first turned into its value on the snapshot. The value, or
		/// one parsed from objectName, is then located by a linear scan of the current keys with
		/// the column comparer, which stops at the first key not less than it.
		/// </summary>
		private void UpdatePosition(Snapshot<FilterBase> snapshot, JsonBundle args, JsonBundle result, string objectName,
			string indexName, string indexValidName)
		{
			int markIndex;
			DataType dataType = DataColumnReference.DataType;

			object anObject = null;
			bool hasObject = false;

			if (args.TryGet(indexName, out markIndex))
			{
				snapshot.Read(filter =>
				{
					var instance = (ListBoxFilter)filter;

					// When ShowAll is on, row 0 is the all row, so row r is the r-th visible
					// value; otherwise it is value r+1. NthSmallestIndex counts from 1 here, as in
					// Read.
					int visibleIndex = instance.ShowAll ? markIndex : markIndex + 1;

					ImmutableList<object> objects = instance
						.selectedValuesState.Value.GetValueForIndecies(new IndexSet(instance.VisibleValueIndexes.Capacity, new[] { instance.VisibleValueIndexes.NthSmallestIndex(visibleIndex) }));

					if (objects.Count > 0)
					{
						anObject = objects[0];
						hasObject = true;
						result[objectName] = dataType.StdfValueType.FormatValue(objects.First());
					}
				});
			}

			String arg = null;
			if (hasObject || args.TryGet(objectName, out arg))
			{
				// A value under objectName that fails to parse leaves the result without a
				// position.
				if (arg != null && !dataType.StdfValueType.TryParseValue(arg, out anObject))
					return;

				int anObjectIndex = 0;
				var exactMatch = false;
				var comparer = DataColumnReference.Properties.Comparer;
				foreach (object o in (IEnumerable<object>)DistinctKeys?.GetKeys((IndexSet)null) ?? Array.Empty<object>())
				{
					var compareTo = comparer.Compare(o, anObject);
					if (compareTo >= 0)
					{
						exactMatch = compareTo > 0;
						break;
					}

					anObjectIndex++;
				}

				// The row is derived from how many visible keys GetSubsetCount reports up to the
				// found position. indexValidName becomes true only when the scan stopped on an
				// equal key that is visible; running past the last key, or landing on a key that
				// is not visible, makes it false.
				var countOfVisibleValuesBeforeObject = VisibleValueIndexes.GetSubsetCount(0, anObjectIndex);

				var setCapacity = VisibleValueIndexes.Capacity;

				if (anObjectIndex >= setCapacity || !VisibleValueIndexes[anObjectIndex])
				{
					++countOfVisibleValuesBeforeObject;
					exactMatch = true;
				}

				if (!ShowAll)
				{
					--countOfVisibleValuesBeforeObject;
				}

				result[indexName] = countOfVisibleValuesBeforeObject;
				result[indexValidName] = !exactMatch;
			}
		}

		/// <summary>
		/// Fires when the filter's column is replaced, or when the current column's row values or
		/// distinct keys change.
		/// </summary>
		private Trigger GetRowValuesTrigger()
		{
			return Trigger.CreateMutablePropertyTrigger<DataColumn>(this, ColumnFilter.PropertyNames.DataColumnReference,
				DataColumn.PropertyNames.RowValues, DataColumn.PropertyNames.DistinctKeys2);
		}

		#endregion Misc private

		#region Filter update/initialize

		/// <summary>
		/// In streaming mode the filter subscribes to its column's distinct keys.
		/// </summary>
		internal override System.Func<DataColumnValues, StreamingSubscriptionHandle> GetSubscriptionDelegate()
		{
			return dcv => dcv.SubscribeToDistinctKeys();
		}

		/// <summary>
		/// Example: Height 7, check boxes off and search box visible give 15 * 7 + 24 + 6 = 135.
		/// </summary>
		internal override int GetClientHeightCore()
		{
			return ItemHeight * Height + (SearchFieldVisible ? 24 : 0) +
				(CheckBoxModeEnabled ? 0 : 6);
		}

		internal override Trigger GetClientHeightTriggerCore()
		{
			return Trigger.CreatePropertyTrigger(this, PropertyNames.Height, PropertyNames.SearchFieldVisible, PropertyNames.CheckBoxModeEnabled);
		}

		/// <summary>
		/// A change to SelectedValueIndexes is also reported under the public SelectedValues name,
		/// so listeners of either name are notified.
		/// </summary>
		internal override IEnumerable<KeyValuePair<DocumentNode, PropertyName>> GetEventTargets(
			DocumentNode changedNode, PropertyName propertyName)
		{
			IEnumerable<KeyValuePair<DocumentNode, PropertyName>> extendedList = base.GetEventTargets(changedNode,
				propertyName);

			foreach (var item in extendedList)
			{
				yield return item;
			}

			if (propertyName == PropertyNames.SelectedValueIndexes)
				yield return new KeyValuePair<DocumentNode, PropertyName>(this, PropertyNames.SelectedValues);
		}

		internal override Trigger GetAdditionalDescriptionTrigger()
		{
			return GetRowValuesTrigger();
		}

		internal override string GetFilteringDescription()
		{
			return GetDescription(false);
		}

		/// <summary>
		/// The bitmap is disposed if rendering throws. On success the caller owns the returned
		/// image and must dispose it.
		/// </summary>
		internal SfImage GetRenderSelectionOverview(Rectangle bounds)
		{
			var bitmap = new SfBitmap(bounds.Width, bounds.Height, Drawing.Enums.SfPixelFormat.Format32bppPArgb);
			try
			{
				using (var graphics = SfGraphics.FromImage(bitmap))
				{
					RenderSelectionOverview(graphics, bounds);
				}
			}
			catch
			{
				bitmap.Dispose();
				throw;
			}
			return bitmap;
		}

		/// <summary>
		/// Counts the selected values among those left by other filters; all of them count when
		/// every value is included. Up to 5 selected values are listed, each cut to 97 characters
		/// plus "..." when longer than 100. They are joined with commas, or put on separate lines
		/// when the estimated length exceeds 100. A line about empty values is added when the data
		/// has empty values and they are included.
		/// </summary>
		internal        string GetSelectionOverviewTooltip()
		{
			using (Timing.BeginBlock("ListBoxFilter.GetSelectionOverviewTooltip"))
			{
				DistinctKeys distinctValues = DistinctKeys;

				if (distinctValues == null)
					return string.Empty;

				IndexSet selectedIndexSet = SelectedValueIndexes;
				IndexSet filteredIndexSet = FilteredNodesByOthers;
				IndexSet filteredSelectedIndexSet = selectedIndexSet == null
					? new IndexSet(filteredIndexSet.Capacity, false)
					: IndexSet.And(filteredIndexSet, selectedIndexSet);
				int selectedValuesInFilteredCount = IncludeAllValues ? filteredIndexSet.Count : filteredSelectedIndexSet.Count;
				string posHint = selectedValuesInFilteredCount > 1 ? Resources.ListBoxFilter_FilteredValues : Resources.ListBoxFilter_FilteredValue;

				string tooltip = Localization.Format(posHint, selectedValuesInFilteredCount, filteredIndexSet.Count);
				if (!IncludeAllValues &&
					filteredSelectedIndexSet.Count <= 5)
				{
					string str = Resources.FormatPairWithColonSeparator;

					// The estimate adds the base text, the separator format and each value with
					// its comma, and only decides whether newlines are used.
					int expectedLength = tooltip.Length + str.Length;
					var selectionsInTooltip = new List<string>();

					bool first = true;
					foreach (int index in filteredSelectedIndexSet)
					{
						if (first)
							first = false;
						else
							expectedLength += ", ".Length;

						string value = distinctValues.GetFormattedValue(index);

						if (value.Length > 100)
						{
							value = Localization.Format("{0}...",
								value.Substring(0, 97));
						}

						selectionsInTooltip.Add(value);
						expectedLength += value.Length;
					}

					bool needNewlines = expectedLength > 100;

					first = true;
					var builder = new StringBuilder();

					foreach (string value in selectionsInTooltip)
					{
						if (!needNewlines)
						{
							if (first)
								first = false;
							else
								builder.Append(", ");
						}
						else
						{
							builder.Append("\r\n");
						}

						builder.Append(value);
					}

					if (selectionsInTooltip.Count > 0)
					{
						tooltip = Localization.Format(str, tooltip, builder);
					}
				}

				if (distinctValues.HasEmptyValues)
				{
					if (IncludeAllValues || IncludeEmpty)
					{
						tooltip = Localization.Format("{0}\r\n{1}", tooltip,
							Resources.ListBoxFilterEmptyValuesIncluded);
					}
				}

				return tooltip;
			}
		}

		/// <summary>
		/// Client updates follow the selection, inclusion flags, visible values, search settings,
		/// ShowAll and distinct-key changes.
		/// </summary>
		internal override Trigger GetUpdateTrigger()
		{
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(this, PropertyNames.IncludeAllValues, PropertyNames.IncludeEmpty,
					PropertyNames.SelectedValueIndexes,
					PropertyNames.VisibleValues, PropertyNames.SearchExpression, PropertyNames.SearchFieldVisible, PropertyNames.ShowAll),
				GetRowValuesTrigger());
		}

		/// <summary>
		/// Scrolling is disabled for every render purpose other than Display; the token is passed
		/// through to the client so it can match the reply.
		/// </summary>
		internal override void Initialize(StringBuilder scriptBuilder, string id, RenderPurpose renderPurpose, long token)
		{
			base.Initialize(scriptBuilder, id, renderPurpose, token);
			JsonBundle settings = CreateSettings(renderPurpose);
			settings["scrollbarDisabled"] = renderPurpose != RenderPurpose.Display;
			settings["token"] = token;
			scriptBuilder.AppendFormat("Elteno.Filters.ListBoxFilter.create('{0}', {1});", id, JsonSerializer.Serialize(settings));
		}

		[Protected]
        internal override PropertyName LookupPropertyNameCore(string name)
		{
			// The public SelectedValues name resolves to its own property name instead of going
			// through the base lookup.
			if (name == PropertyNames.SelectedValues.Internals.Name)
				return PropertyNames.SelectedValues;

			return base.LookupPropertyNameCore(name);
		}

		/// <summary>
		/// True only for the list state, whose select action writes values resolved when the action
		/// is built, whereas the table state's action writes index positions.
		/// </summary>
		internal override bool CanModifyFromStaleSnapshot
		{
			get { return HasSymbolicSelection; }
		}

		/// <summary>
		/// Logs the distinct value count of the snapshot filter and of this filter when debug logging is enabled.
		/// </summary>
		/// <param name="log">The log.</param>
		/// <param name="snapshot">The snapshot.</param>
		internal override void GetExtraLoggingFromStaleSnapshot(ILog log, Snapshot<FilterBase> snapshot)
		{
			base.GetExtraLoggingFromStaleSnapshot(log, snapshot);
			if (log.IsDebugEnabled)
			{
				var liveCount = DistinctKeys?.Count;

				int? snapshotDistinctValueCount = null;
				snapshot.Read((FilterBase fb) => snapshotDistinctValueCount = ((ListBoxFilter)fb).DistinctKeys?.Count);

				log.DebugFormat("ListBoxFilter snapshot distinct value count: {0}, live distinct value count: {1}",
					snapshotDistinctValueCount?.ToString() ?? "(null)", liveCount?.ToString() ?? "(null)");
			}
		}

		/// <summary>
		/// Handles two methods from the client. "SearchExpression" sets the search on the live
		/// node. "Select" turns each pendingSelects bundle into a PendingSelection; an operation
		/// name that fails to parse leaves Add, the enum's default value, and MissingAnchor is true
		/// when the bundle carries an anchorIndex. Any other method returns null.
		/// </summary>
		internal override Action CreateModifyAction(string arguments, FilterViewContext viewContext)
		{
			JsonBundle json = JsonBundle.Deserialize(arguments);
			string method = json.GetString("method");

			if ("SearchExpression".Equals(method, StringComparison.Ordinal))
			{
				string expression = json.GetString("expression");

				return this.CreateAction<ListBoxFilter>(attachedLiveNode => attachedLiveNode.SearchExpression = expression);
			}
			else if ("Select".Equals(method, StringComparison.Ordinal))
			{
				string anchorData;
				json.TryGet("anchorObject", out anchorData);

				var pendingSelects = json.GetBundles("pendingSelects").Select(bundle =>
				{
					Operation operation;
					Enum.TryParse(bundle.GetString("operation"), ignoreCase: true, result: out operation);

					int anchorIndex;
					return new ListBoxFilter.PendingSelection()
					{
						Low = bundle.GetInt("low", 0),
						High = bundle.GetInt("high", 0),
						Operation = operation,
						MissingAnchor = bundle.TryGet("anchorIndex", out anchorIndex)
					};
				});

				return CreateSelectAction(pendingSelects, anchorData);
			}
			else
			{
				return null;
			}
		}


		/// <summary>
		/// A client request over the row range Low to High inclusive, counted in client rows that
		/// include the all row and the empty row when those are shown.
		/// </summary>
		internal class PendingSelection
		{
			public PendingSelection()
			{
				this.MissingAnchor = false;
			}

			public int Low { get; set; }
			public int High { get; set; }
			public Operation Operation { get; set; }
			public bool MissingAnchor { get; set; }
		}

		/// <summary>
		/// Replays the pending selects on a copy of the selection, then returns an action that sets
		/// IncludeAllValues, IncludeEmpty and the selection on the live node in one transaction.
		/// Returns null when there are no distinct keys.
		/// </summary>
		internal Action CreateSelectAction(IEnumerable<PendingSelection> pendingSelects, string anchorData = null)
		{
			bool includeAll = this.IncludeAllValues;
			bool includeEmptyValues = this.IncludeEmpty;
			bool checkboxMode = this.CheckBoxModeEnabled;

			DistinctKeys distinctValues = DistinctKeys;

			if (distinctValues ==null) return null;
			
			bool hasAnchorData = false;
			object anchorValue = null;

			bool changeSelection = true;

			// The writable copy leaves the stored selection untouched. With no selection it starts
			// full only in check-box mode with all values included.
			IndexSet indexSet = SelectedValueIndexes?.AsWritable() ?? new IndexSet(distinctValues.Count, checkboxMode && includeAll);

			foreach (var sel in pendingSelects)
			{
				Operation operation = sel.Operation;
				int low = sel.Low;
				int high = sel.High;
				bool missingAnchor = sel.MissingAnchor;

				if (!hasAnchorData && missingAnchor)
				{
					// The anchor is parsed once, at the first select marked MissingAnchor. A value
					// that cannot be parsed throws; a null anchorData leaves anchorValue null.
					if (anchorData != null && !DataColumnReference.DataType.StdfValueType.TryParseValue(anchorData, out anchorValue))
						throw new InvalidOperationException("AnchorObject could not be parsed");
					hasAnchorData = true;
				}

				int selectedValuesCount = high - low + 1;

				// Replace starts again from an empty set with all values and empty values
				// excluded, and makes the final action drop stored values that are absent from the
				// data.
				if (operation == Operation.Replace)
				{
					indexSet = new IndexSet(distinctValues.Count, false);
					includeAll = false;
					includeEmptyValues = false;
					changeSelection = false;
				}

				// Without an all row, removing while all values are included starts from a full
				// set, so only the given range is taken out.
				if (this.ShowAll == false && includeAll && operation == Operation.Remove)
				{
					includeAll = false;
					indexSet = new IndexSet(distinctValues.Count, true);
				}

				// Outside check-box mode, adding picks values explicitly, so all values are no
				// longer included.
				if (!checkboxMode && operation == Operation.Add)
				{
					includeAll = false;
				}

				// A range starting at row 0 covers the all row. Example, in check-box mode: Add on
				// row 0 selects every key and empty values; Remove clears both.
				if (low == 0 && this.ShowAll)
				{
					includeAll = operation != Operation.Remove;

					--selectedValuesCount;

					if (checkboxMode)
					{
						if (includeAll)
						{
							indexSet = new IndexSet(distinctValues.Count, true);
							includeEmptyValues = true;
						}
						else
						{
							indexSet = new IndexSet(distinctValues.Count, false);
							includeEmptyValues = false;
							changeSelection = false;
						}
					}
				}

				// A range that ends on the last row covers the empty row, so that row toggles
				// IncludeEmpty instead of a key.
				if (EmptyValueVisible && high == TotalVisibleValues - 1)
				{
					includeEmptyValues = operation != Operation.Remove;
					--selectedValuesCount;
				}


				// A missing anchor whose value is null stands for the empty value, so it toggles
				// IncludeEmpty.
				if (missingAnchor && anchorValue == null)
				{
					includeEmptyValues = operation != Operation.Remove;
				}

				// Rows map to visible keys the same way as in Read.
				int index = this.ShowAll ? Math.Max(1, low) : low + 1;


				// Walks the visible keys from the first row of the range, adding or removing each
				// one until the range is used up or no visible keys remain.
				if (selectedValuesCount > 0 && VisibleValueIndexes.Count > 0 && index <= VisibleValueIndexes.Count)
				{
					using (var indexPos = new IndexSet.Enumerator(VisibleValueIndexes))
					{
						indexPos.Reset(VisibleValueIndexes.NthSmallestIndex(index));

						for (; selectedValuesCount > 0; --selectedValuesCount)
						{
							int actual = indexPos.Current;
							if (operation == Operation.Remove)
								indexSet.RemoveIndex(actual);
							else
								indexSet.AddIndex(actual);

							if (!indexPos.MoveNext())
								break;
						}
					}
				}
			}

			// In check-box mode IncludeAllValues is recomputed from the result. Example: ShowAll
			// on, empty values visible and 5 visible values give 7 rows; Add over rows 0 to 6
			// fills the set and includes empty values, so all values are included and the set
			// becomes null.
			if (checkboxMode)
			{
				includeAll = indexSet.IsFull && (!EmptyValueVisible || includeEmptyValues);
                
				//No need to keep a selectionverison if full.
				if (includeAll)
					indexSet = null;
			}

			// changeSelection becomes includeMissing, and the anchor value is appended as an extra
			// value only when it was parsed and is not null.
			var action = this.selectedValuesState.Value.CreateSetSelectedIndexiesAction(indexSet, changeSelection, hasAnchorData && anchorValue != null, anchorValue);

			// The flags are captured now and applied with the state action on the live node, so
			// all three changes land together.
			return this.CreateAction<ListBoxFilter>(attachedLiveNode =>
			{
				attachedLiveNode.Transactions.ExecuteTransaction(() =>
				{
					attachedLiveNode.IncludeAllValues = includeAll;
					attachedLiveNode.IncludeEmpty = includeEmptyValues;
					action();
				});
			});
		}
        /// <summary>
        /// Gets or sets if the option "Show all" should be visiible in the ListBox filter or not.
        /// </summary>
        [ApiVersion("11.2.0")]
		public bool ShowAll
		{
			get { return this.showAllOption.Value; }
			[ApiVersion("11.2.0")]
			set
			{
				InternalTransaction(() =>
				{
					this.showAllOption.Value = value;
				});

			}
		}

		/// <summary>
		/// "GetVisibleValues" returns the rows from low to high. Row 0 is the all row when ShowAll
		/// is on, and the last row is the empty row when it is shown and the page reaches it. The
		/// other rows are visible keys, formatted and truncated. "GetTotalVisibleValuesAndMask"
		/// returns the row count and the overview image.
		/// </summary>
		internal override JsonBundle Read(string arguments, FilterViewContext viewContext, Snapshot<FilterBase> otherSnapshot, Action<bool> invalidCallback)
		{
			JsonBundle args = JsonBundle.Deserialize(arguments);
			string method = args.GetString("method");

			if ("GetVisibleValues".Equals(method, StringComparison.Ordinal))
			{
				DistinctKeys distinctValues = this.DataColumnValues.DistinctKeys2;
				if (distinctValues == null)
					return null;

				var resultList = new List<JsonBundle>();

				int low = args.GetInt("low", 0);
				int high = args.GetInt("high", 0);

				int selectedValuesCount = high - low + 1;

				bool allValuesSelected = IncludeAllValues;

				if (low == 0 && this.ShowAll)
				{
					// The all row shows how many values are left by the other filters.
					var text = Localization.Format(Resources.ListBoxFilter_AllValuesFormat, FilteredValueCount);

					resultList.Add(CreateItemSettings(text, allValuesSelected));

					--selectedValuesCount;
				}

				bool emptyValueVisible = EmptyValueVisible && high == TotalVisibleValues - 1;

				if (emptyValueVisible)
				{
					--selectedValuesCount;
				}

				int index = this.ShowAll ? Math.Max(1, low) : low + 1;

				if (selectedValuesCount > 0 && VisibleValueIndexes.Count > 0 && index <= VisibleValueIndexes.Count)
				{
					using (var indexPos = new IndexSet.Enumerator(VisibleValueIndexes))
					{
						indexPos.Reset(VisibleValueIndexes.NthSmallestIndex(index));

						IndexSet selectedValues = SelectedValueIndexes;
						bool checkboxMode = CheckBoxModeEnabled;

						for (; selectedValuesCount > 0; --selectedValuesCount)
						{
							int actual = indexPos.Current;

							string text = Strings.Truncate(distinctValues.GetFormattedValue(actual), MaxFormattedValueLength);

							// With all values included a value shows as selected in check-box mode
							// or when there is no all row; otherwise it follows the selection.
							// Example: all included, ShowAll on, no check boxes: only the all row
							// shows as selected.
							bool isSelected = allValuesSelected
								? checkboxMode || !this.ShowAll
								: selectedValues != null && selectedValues[actual];

							resultList.Add(CreateItemSettings(text, isSelected));

							if (!indexPos.MoveNext())
								break;
						}
					}
				}

				if (emptyValueVisible)
				{
					resultList.Add(CreateItemSettings(Resources.EmptySelectedOptionText, IncludeEmpty));
				}

				return new JsonBundle
				{
					{"TopIndex", low},
					{"Items", resultList.ToArray()}
				};
			}
			else if ("GetTotalVisibleValuesAndMask".Equals(method, StringComparison.Ordinal))
			{
				JsonBundle maskSettings = CreateSelectionOverviewSettings();

				JsonBundle settings = new JsonBundle
				{
					{"TotalVisibleValues", TotalVisibleValues}
				};
				var result = new JsonBundle
				{
					{"settings", settings},
					{"mask", maskSettings}
				};

				// The empty-value flag is added only when the list state is in use.
				if (HasSymbolicSelection)
				{
					result["hasEmptyValues"] = EmptyValueVisible;
				}

				// Given another snapshot, the client's anchor and current rows are translated into
				// rows of this generation.
				if (otherSnapshot != null)
				{
					UpdatePosition(otherSnapshot, args, result, "anchorObject", "anchorIndex", "anchorValidInNewGen");
					UpdatePosition(otherSnapshot, args, result, "currentObject", "currentIndex", "currentValidInNewGen");
				}

				return result;
			}
			else
			{
				return base.Read(arguments, viewContext, otherSnapshot, invalidCallback);
			}
		}

        internal override ReadCancellationStrategy GetReadCancellationStrategy(string arguments)
        {
	        JsonBundle args = JsonBundle.Deserialize(arguments);
	        string method = args.GetString("method");

	        // A count-and-mask read is cancelled when dimming changes; other reads use the base
	        // strategy.
	        if ("GetTotalVisibleValuesAndMask".Equals(method, StringComparison.Ordinal))
	        {
		        return ReadCancellationStrategy.CancelOnDimmingChange;
	        }

	        return base.GetReadCancellationStrategy(arguments);
        }

		/// <summary>
		/// Add is the first member and so the default value, which is what a failed parse in
		/// CreateModifyAction leaves.
		/// </summary>
		internal enum Operation
		{
			Add,
			Replace,
			Remove
		}

		#endregion Read

		#region Render

		internal void RenderSelectionOverview(SfGraphics graphics, Rectangle bounds)
		{
			using (Timing.BeginBlock("ListBoxFilter.RenderSelectionOverview"))
			{
				RenderSelectionOverviewCore(graphics, bounds);
			}
		}

		/// <summary>
		/// A null or empty set resets the state, which for the table state also drops its view. Any
		/// other set is stored as a read-only clone, so later changes to the caller's set have no
		/// effect.
		/// </summary>
		internal        void SetSelection(IndexSet indexes)
		{
			using (Timing.BeginBlock("ListBoxFilter.SetSelection"))
			{
				if (indexes == null || indexes.IsEmpty)
					selectedValuesState.Value.Reset();
				else
					selectedValuesState.Value.SetSelectedIndexes(indexes.Clone().SetReadOnly());
			}
		}

		/// <summary>
		/// Validated the same way as SetSelection and then handed to the state, which decides how
		/// values absent from the data are handled.
		/// </summary>
		internal void SetSelectionIgnoreNonPresent(IEnumerable<object> values)
		{
			var selectedValues = new List<object>(values);
			ValidateTypes(selectedValues);
			selectedValuesState.Value.SetSelectedValues(selectedValues);
		}

		#region IListBoxFilter Members

		void IListBoxFilter.SetSelectionIgnoreNonPresent(System.Collections.Generic.IEnumerable<object> values)
		{
			SetSelectionIgnoreNonPresent(values);
		}

		#endregion IListBoxFilter Members

		/// <summary>
		/// Rebuilds the display settings on every update and adds the token and streaming flag
		/// before calling the client update with the generation.
		/// </summary>
		internal override void Update(StringBuilder scriptBuilder,
			string id,
			Application.WebView.UrlGenerator urlGenerator,
			int clientGeneration,
			long token,
			bool isStreaming)
		{
			base.Update(scriptBuilder, id, urlGenerator, clientGeneration, token, isStreaming);
			JsonBundle settings = CreateSettings(RenderPurpose.Display);
			settings["token"] = token;
			settings["isStreaming"] = isStreaming;
			scriptBuilder.AppendFormat("Elteno.Filters.ListBoxFilter.update('{0}', {1}, {2});", id, JsonSerializer.Serialize(settings), clientGeneration);
		}

		#region IPersistentDataProvider Members

		/// <summary>
		/// Only the table state contributes persistent data; the list state adds nothing.
		/// </summary>
		void IPersistentDataProvider.GetPersistentData(PersistentDataContainerBuilder container)
		{
			this.selectedValuesState.Value.GetPersistentData(container);
		}

		#endregion IPersistentDataProvider Members

		/// <summary>
		/// The overview image has width 3 and height Height * ItemHeight + 2. Example: Height 7
		/// without check boxes gives 107. FirstIndex is the first selected position, or -1 when
		/// nothing is selected. The image is disposed once its URL has been embedded.
		/// </summary>
		private JsonBundle CreateSelectionOverviewSettings()
		{
			var selectedValueIndexes = SelectedValueIndexes;
			var topIndex = (selectedValueIndexes == null || selectedValueIndexes.IsEmpty) ? -1 : selectedValueIndexes.First;
			var bounds = new Rectangle(0, 0, 3, Height * ItemHeight + 2);

			using (var mask = GetRenderSelectionOverview(bounds))
			{
				return new JsonBundle()
				{
					{"ImageUrl", mask.ToEmbeddedImageUrl(includeUrl: false)},
					{"ImageTooltip", GetSelectionOverviewTooltip()},
					{"FirstIndex", topIndex}
				};
			}
		}

		/// <summary>
		/// IsAwaitingStreamingUpdate is set while the distinct keys are not yet available, and any
		/// error from the distinct keys is added under Error.
		/// </summary>
		private JsonBundle CreateSettings(RenderPurpose purpose = RenderPurpose.Display)
		{
			DistinctKeys distinctKeys = DataColumnValues.DistinctKeys2;
			var result = new JsonBundle
			{
				{"SearchFieldVisible", SearchFieldVisible},
				{"SearchExpression", SearchExpression},
				{"Height", Height},
				{"ItemHeight", ItemHeight},
				{"CheckBoxMode", CheckBoxModeEnabled},
				{"SymbolicSelection", HasSymbolicSelection},
                {"ShowDiscreetProgress", FeatureToggles.ShowDiscreetFilterProgress },
                {"IsAwaitingStreamingUpdate", distinctKeys == null },
				{"ShowAll", this.ShowAll }
			};

			if (distinctKeys?.Error != null)
				result["Error"] = FilterError.CreateJsonBundle(distinctKeys.Error);

			return result;
		}

		/// <summary>
		/// The list state is used when the table streams or loads data on demand, and the table
		/// state otherwise.
		/// </summary>
		private SelectedValuesState CreateSelectedValuesState()
		{
			bool useSymbolicSelection = UseSymbolicSelection;
			return useSymbolicSelection
				? (SelectedValuesState)new ListSelectedValuesState()
				: new TableSelectedValuesState();
		}

        /// <summary>
        /// The argument is not the ShowAll property. True lists the all text or each selected
        /// value, plus the empty text when empty values are included and present; false uses the
        /// tooltip. The result is the filter name and a resource text, followed by the items in
        /// parentheses when there are any.
        /// </summary>
        private string GetDescription(bool showAll)
		{
			var posDesc = new List<string>();
			if (showAll)
			{
				if (IncludeAllValues)
				{
					posDesc.Add(Resources.AllSelectedOptionText);
				}
				else
				{
					foreach (object obj in SelectedValues)
						posDesc.Add(Formatter.Format(obj));
				}
				if (IncludeEmpty && HasEmptyValues)
					posDesc.Add(Resources.EmptySelectedOptionText);
			}
			else
			{
				string show = GetSelectionOverviewTooltip();
				if (!string.IsNullOrEmpty(show))
					posDesc.Add(show);
			}
			string[] arrayForReturn = posDesc.ToArray();
			return this.Context.GetAncestor<Filter>().Name + Resources.ListBoxToString + (arrayForReturn.Length > 0 ? "(" + string.Join(", ", arrayForReturn) + ")" : string.Empty);
		}

		private IndexSet GetDistinctValuesFromWhereQuery(string whereQuery, bool useKeys)
		{
			DistinctKeys keys = DistinctKeys;

			if (keys == null)
				return new IndexSet();

			CxxSession session = Context.GetService<CxxSession>();
			CxxCreateViewResult indexSetResult =
				keys.ExecuteQuery(useKeys ? DistinctKeysQuery : DistinctValuesQuery);

			try
			{
				string query = "SELECT _InternalRowIndex() AS [I] FROM {0} WHERE {1}".FormatInvariant(
					ExpressionUtilities.EscapeIdentifier("DistinctKeys"),
					whereQuery);

				var typeCheckContext =
					new QualifiedTypeCheckContext(Context.GetService<GlobalMethodRegistry>(),
						Context.GetService<IDataPropertyRegistry>(), session);
				typeCheckContext.AddEmptyFakeTable("DistinctKeys", typeCheckContext.GlobalMethodRegistry);
				typeCheckContext.AddAdditionalColumn(DistinctKeys.ValuesColumnName,
					indexSetResult.Properties[0], indexSetResult.ColumnOrigins[0]);

				var metadataBuilder = new MetadataBuilder(typeCheckContext.PropertyRegistry);
				metadataBuilder.AddEmpty("DistinctKeys", indexSetResult.ViewId).AddExtraColumn(
					DistinctKeys.ValuesColumnName.Name,
					indexSetResult.Properties[0], indexSetResult.ColumnIds[0]);

				return QueryExecutionUtilities.CalculateIndexSet(query, typeCheckContext, metadataBuilder, "DistinctKeys",
					keys.Count);
			}
			finally
			{
				session.ColumnManager.Tables.Remove(indexSetResult.ViewId);
			}
		}

		/// <summary>
		/// Both event relays reuse the triggers of the matching runtime properties, so changes are
		/// raised under VisibleValuesDirect and SelectedValueIndexes in the affected views.
		/// </summary>
		private void InitRuntimeNodes(out RuntimeProperty<Selection> filteredRowsRtp,
			out RuntimeProperty<ImmutableIndexSet> visibleValuesRtp,
			out RuntimeProperty<ImmutableIndexSet> filteredNodesByOthersRtp)
		{
			CreateRuntimeProperty(PropertyNames.FilteredRows, out filteredRowsRtp, FilteredRowsTrigger,
				FilteredRowsCompute);

			CreateEventRelay(PropertyNames.VisibleValuesDirect, VisibleValuesTrigger, EventRelayMode.PropagateEventsInAffectedViews);
			CreateEventRelay(PropertyNames.SelectedValueIndexes, SelectedValuesTrigger, EventRelayMode.PropagateEventsInAffectedViews);
			CreateRuntimeProperty(PropertyNames.VisibleValues, out visibleValuesRtp, VisibleValuesTrigger,
				VisibleValuesCompute);
			CreateRuntimeProperty(PropertyNames.FilteredNodesByOthers, out filteredNodesByOthersRtp, FilteredNodesByOthersTrigger, FilteredNodesByOthersCompute);
		}

		/// <summary>
		/// Skips frozen nodes, snapshots and filters without a column. Clearing the buffer
		/// afterwards stops it from being handled twice and lets HandleTableChanged react again.
		/// </summary>
		private void Pre50CompabilityConfigure()
		{
			if (IsFrozen)
				return;

			if (InternalNodeState == Framework.DocumentModel.InternalNodeState.Snapshot || DataColumnReference == null)
				return;

			selectedValuesState.Value.HandleLegacyValueSetChanges(this.legacyValueSetReference.Value);
			legacyValueSetReference.Value = null;
		}

		/// <summary>
		/// Squeezes the values left by other filters into at most bounds.Height slots and marks the
		/// slots holding selected values. Example: height 10, 40 values, selected values at
		/// positions 0 and 25: scaledHeight is 10 and scale 0.25, so slots 0 and 6 are marked. With
		/// all values included every slot is marked.
		/// </summary>
		private void RenderSelectionOverviewCore(SfGraphics graphics, Rectangle bounds)
		{
			Robustness.ValidateArgumentNotNull(nameof(graphics), graphics);

			IndexSet filteredValues = FilteredNodesByOthers;
			IndexSet selectedValues = SelectedValueIndexes;
			IndexSet selectedValuesInFiltered = selectedValues == null
				? new IndexSet(filteredValues.Capacity, false)
				: IndexSet.And(selectedValues, filteredValues);
			int height = bounds.Height;
			int filteredValueCount = filteredValues.Count;
			int scaledHeight = Math.Min(height, filteredValueCount);
			bool includeAllValues = IncludeAllValues;
			var scaledSelected = new IndexSet(scaledHeight, includeAllValues);

			int selectedValuesResultCount = selectedValuesInFiltered.Count;

			if (!includeAllValues)
			{
				int nhits = 0;

				using (IEnumerator<int> pos = filteredValues.GetEnumerator())
				{
					double filteredPos = 0;

					double scale = (double)scaledHeight / filteredValueCount;

					// Ends once every selected value has been found. This relies on those values
					// being a subset of the values enumerated here, which the And above ensures.
					while (nhits != selectedValuesResultCount)
					{
						pos.MoveNext();

						if (selectedValuesInFiltered.HasIndex(pos.Current))
						{
							int imagePos = (int)(filteredPos * scale);
							scaledSelected.AddIndex(imagePos);
							nhits += 1;
						}

						++filteredPos;
					}
				}
			}
			// Each image row y reads slot y * scaledHeight / height. With 5 slots and height 10
			// each slot covers two rows.
			double scaleRatio = (scaledHeight / (double)height);

			// When no values are left there are no slots, and every row is drawn in the plain
			// colour.
			if (scaledHeight == 0)
			{
				using (var pen = new SfPen(Color.FromArgb(204, 204, 204)))
				{
					for (int y = 0; y < height; y++)
					{
						graphics.DrawLine(pen, bounds.Left, bounds.Top + y, bounds.Right, bounds.Top + y);
					}
				}
			}
			else
			{
				var backgroundColor = Color.FromArgb(226, 226, 226);
				var hitBackgroundColor = Color.FromArgb(170, 170, 170);

				using (var pen = new SfPen(backgroundColor))
				using (var penHit = new SfPen(hitBackgroundColor))
				{
					for (var y = 0; y < height; y++)
					{
						var h = (int)(y * scaleRatio);
						SfPen p = scaledSelected.HasIndex(h) ? penHit : pen;

						graphics.DrawLine(p, bounds.Left, bounds.Top + y, bounds.Right, bounds.Top + y);
					}
				}
			}
		}

		/// <summary>
		/// Throws on a null list, a null value, or a value whose exact runtime type differs from
		/// the column's representation type. Nothing is changed when it throws.
		/// </summary>
		private void ValidateTypes(IEnumerable<object> values)
		{
			Type expectedType = DataColumnValues.DataType.RepresentationType;

			Robustness.ValidateArgumentNotNull(nameof(values), values);

			foreach (object value in values)
			{
				if (value == null)
					throw ExceptionHelper.Argument("Cannot set null value in listboxfilter");

				if (expectedType != value.GetType())
					throw new ArgumentException("The specified value type does not match the type of the column.");
			}
		}

		/// <summary>
		/// Uses the same checks as ValidateTypes and is what the public SetSelection overloads call
		/// before handing values to the state.
		/// </summary>
		private void ValidateValues(IEnumerable<object> values)
		{
			Type expectedType = DataColumnValues.DataType.RepresentationType;

			Robustness.ValidateArgumentNotNull(nameof(values), values);

			foreach (object value in values)
			{
				if (value == null)
					throw ExceptionHelper.Argument("Cannot set null value in listboxfilter");

				if (expectedType != value.GetType())
					throw new ArgumentException("The specified value type does not match the type of the column.");
			}
		}

		#endregion Render
	}
}
