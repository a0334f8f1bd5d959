/*
 * Keeps a fixed set of filters for one data table and derives the rows they jointly select.
 * FilteredRows is a runtime property: FilteredRowsCompute ANDs each filter's selection, starting
 * from a full selection. FilteredRowsTrigger_ marks the result stale when the table reference, the
 * table's row count, the list of filters or any filter's own FilteredRows changes. The runtime
 * property is not serialized, so both constructors rebuild it after creating or restoring the
 * stored properties. TableFilterSetSnapshotCollection is a serializable list of such snapshots
 * with no behaviour of its own.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Filters
{
	#region DataTypes [Filters/ProxyClasses/Constants/Enums]

	/// <summary>
	/// TableFilterSetSnapshot
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 0)]
	internal class TableFilterSetSnapshot : DocumentNode
	{
		/// <summary>
		/// PropertyNames class
		/// </summary>
		public abstract new class PropertyNames : DocumentNode.PropertyNames
		{
			protected PropertyNames() { }
			internal static readonly PropertyName FilteredRows = CreatePropertyName("FilteredRows");
		}

		#region Private [Constructor/Initialize/Methods/Properties/Indexers]

		/// <summary>
		/// PrivatePropertyNames class
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames() { }
			/// <summary>
			/// The stored name of this property is "DataTable", not the member name, so persisted
			/// data and triggers use that key.
			/// </summary>
			public static readonly PropertyName DataTableReference = CreatePropertyName("DataTable");
			public static readonly PropertyName FilteringSnapshotSelectionProvider = CreatePropertyName("FilteringSnapshotSelectionProvider");
			public static readonly PropertyName Filters = CreatePropertyName("Filters");
		}

		#endregion Private [Constructor/Initialize/Methods/Properties/Indexers]

		/// <summary>
		/// A stateless computation shared by every instance; it receives the node as input and
		/// reads only that node's Filters.
		/// </summary>
		private static readonly StatelessPropertyComputer<Selection> FilteredRowsCompute = node =>
		{
			var snapshot = (TableFilterSetSnapshot)node;
			// Starting from the full selection means an empty filter set selects every row, and
			// each AND can only narrow it. For example, filters selecting rows {1,2,3} and {2,3,4}
			// give {2,3}.
			Selection sel = Selection.CreateFull();
			foreach (FilterBase filterBase in snapshot.Filters)
			{
				sel = sel.And(filterBase.FilterSelection);
			}
			return sel;
		};

		#region Protected [Comparison/Cloning/InitializationOrSerialization/EventHandlingOrInitialization/NodeTreeManagement]

		#region Initializing

		#region Constructors

		/// <summary>
		/// Creates a new TableFilterSetSnapshot with a DataTable reference.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal TableFilterSetSnapshot(DataTable dataTable)
		{
			// The table is an undoable cross reference, while the filters collection and the
			// selection provider are read-only child properties created once and owned by this
			// node.
			CreateProperty(PrivatePropertyNames.DataTableReference, out this.dataTable, dataTable);
			CreateReadOnlyProperty(PrivatePropertyNames.Filters, new FilterSnapshotCollection(), out this.filters);
			CreateReadOnlyProperty(PrivatePropertyNames.FilteringSnapshotSelectionProvider, new FilteringSnapshotSelectionProvider(), out this.filteringSnapshotSelectionProvider);
			InitRuntimeProperties(out this.filteredRows);
		}

		#endregion Constructors

		#region Serialization

		internal TableFilterSetSnapshot(SerializationInfo info, StreamingContext context)
			:
			base(info, context)
		{
			// Restores the read-only children and the table reference under the same names and in
			// the same order that GetObjectData writes them.
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Filters, out this.filters);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.FilteringSnapshotSelectionProvider, out this.filteringSnapshotSelectionProvider);
			DeserializeProperty(info, context, PrivatePropertyNames.DataTableReference, out this.dataTable);
			// filteredRows is marked NonSerialized, so it is recreated here instead of being read
			// from the stream.
			InitRuntimeProperties(out this.filteredRows);
		}

#pragma warning disable 61042
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
#pragma warning restore 61042
		{
			base.GetObjectData(info, context);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Filters, this.filters);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.FilteringSnapshotSelectionProvider, this.filteringSnapshotSelectionProvider);
			SerializeProperty(info, context, this.dataTable);
		}

		#endregion Serialization
		#endregion Initializing

		#endregion Protected

		#region Public [Methods/Properties/Indexers]

		[DoNotUseOutsideAssembly]
		public DataTable DataTableReference
		{
			get
			{
				return this.dataTable.Value;
			}
		}

		public IndexSet FilteredRows
		{
			get
			{
				// Resolves the stored Selection to row indexes against the currently referenced
				// table, so the result reflects that table's rows at the time of reading.
				return this.filteredRows.Value.GetIndexSet(this.dataTable.Value);
			}
		}

		public Selection Selection
		{
			get
			{
				// Returns the raw selection, before it is resolved against any table.
				return this.filteredRows.Value;
			}
		}

		public bool TryGetSelectionValidInLive(out Selection selection)
		{
			// Value is read only after IsEvaluatedAndValidInLive reports true; otherwise the out
			// value is null and the method returns false.
			if (this.filteredRows.IsEvaluatedAndValidInLive)
			{
				selection = this.filteredRows.Value;
				return true;
			}
			selection = null;
			return false;
		}

		public FilteringSnapshotSelectionProvider SelectionProvider
		{
			get { return this.filteringSnapshotSelectionProvider; }
		}

		[DoNotUseOutsideAssembly]
		internal FilterSnapshotCollection Filters
		{
			[DoNotUseOutsideAssembly]
			get
			{
				return this.filters;
			}
		}

		#endregion Public [Methods/Properties/Indexers]

		#region Private

		/// <summary>
		/// It is called from static constructor, so it has to be static!
		/// </summary>
		private static Trigger FilteredRowsTableReferenceTrigger_(DataTable dataTable)
		{
			// Watching RowCount makes the snapshot's selection go stale whenever the referenced
			// table's row count changes.
			return Trigger.CreatePropertyTrigger(dataTable, DataTable.PropertyNames.RowCount);
		}

		/// <summary>
		/// It is called from static constructor, so it has to be static!
		/// </summary>
		private static Trigger FilteredRowsTrigger_(DocumentNode node)
		{
			var @this = (TableFilterSetSnapshot)node;
			// Three sources mark FilteredRows stale: a change to the table reference, which also
			// brings in that table's RowCount via FilteredRowsTableReferenceTrigger; adding or
			// removing items in Filters; and a FilteredRows change on any FilterBase inside the
			// Filters subtree.
			return Trigger.CreateCompositeTrigger(
					Trigger.CreateMutablePropertyTrigger(@this, PrivatePropertyNames.DataTableReference, FilteredRowsTableReferenceTrigger),
					Trigger.CreatePropertyTrigger(@this.Filters, FilterSnapshotCollection.PropertyNames.Items),
					Trigger.CreateSubTreeTrigger(@this.Filters, typeof(FilterBase), FilterBase.PropertyNames.FilteredRows));
		}

		private void InitRuntimeProperties(out RuntimeProperty<Selection> filteredRows)
		{
			CreateRuntimeProperty(PropertyNames.FilteredRows, out filteredRows, FilteredRowsTrigger, FilteredRowsCompute);
		}

		/// <summary>
		/// These declarers wrap the static methods above, so one trigger definition serves every
		/// instance and receives the node or table as an argument.
		/// </summary>
		private static readonly ReferenceTriggerDeclarer<DataTable> FilteredRowsTableReferenceTrigger = new ReferenceTriggerDeclarer<DataTable>(FilteredRowsTableReferenceTrigger_);
		private static readonly StatelessDependencyDeclarer FilteredRowsTrigger = new StatelessDependencyDeclarer(FilteredRowsTrigger_);

		#endregion Private

		private readonly UndoableCrossReferenceProperty<DataTable> dataTable;

		/// <summary>
		/// Holds derived state only, so it is left out of serialization and rebuilt by
		/// InitRuntimeProperties in both constructors.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<Selection> filteredRows;

		private readonly FilteringSnapshotSelectionProvider filteringSnapshotSelectionProvider;

		private readonly FilterSnapshotCollection filters;
	}

	/// <summary>
	/// TableFilterSetSnapshotCollection
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	[PersistenceVersion(2, 0)]
	internal sealed class TableFilterSetSnapshotCollection : DocumentNodeList<TableFilterSetSnapshot>
	{
		/// <summary>
		/// PropertyNames class
		/// </summary>
		public new abstract class PropertyNames : DocumentNodeListBase<TableFilterSetSnapshot>.PropertyNames
		{
			protected PropertyNames() { }
		}

		#region Protected [Comparison/Cloning/InitializationOrSerialization/EventHandlingOrInitialization/NodeTreeManagement]

		#region Initializing

		#region Constructors

		/// <summary>
		/// Creates a new TableFilterSetSnapshotCollection object.
		/// </summary>
		internal TableFilterSetSnapshotCollection() { }

		#endregion Constructors
		#region Serialization

		/// <summary>
		/// Adds no state of its own. Serialization is handled by the DocumentNodeList base, and
		/// GetObjectData only forwards to it.
		/// </summary>
		internal TableFilterSetSnapshotCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

#pragma warning disable 61042
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
#pragma warning restore 61042
		{
			base.GetObjectData(info, context);
		}

		#endregion Serialization
		#endregion Initializing
		#endregion Protected [Comparison/Cloning/InitializationOrSerialization/EventHandlingOrInitialization/NodeTreeManagement]
	}

	#endregion DataTypes [Filters/ProxyClasses/Constants/Enums]
}
