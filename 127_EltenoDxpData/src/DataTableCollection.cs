using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Loader;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.DataOperations;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Producers.Visitors;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.ApplicationModel;
using static Elteno.Dxp.Framework.ApplicationModel.Notification;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data
{
	/// <summary>
	///  The collection of tables in a data manager.
	/// </summary>
	/// <remarks>
	/// <para>
	/// A <see cref="DataTableCollection"/> contains the tables of the <see cref="DataManager"/> that contains the
	/// <see cref="DataTableCollection"/>.
	/// </para>
	/// <para>
	/// Note: It is not allowed to perform any changes to the data and data tables while the collection enumerator is running.
	/// This may for instance happen during a refresh.
	/// This would raise an <see cref="T:InvalidOperationException"/> with the message
	/// <c>The collection was modified after the enumerator was instantiated.</c>
	/// Another onsequence is that one cannot create or edit expression filters using data tables while the enumerator is running.
	/// It won't raise an exception, but the filters will not be availible to this data table or columns expression working on the table.
	/// </para>
	/// </remarks>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(20, 0)]
	[PersistenceCompatibilityFieldAdded(20, 0, "PreferredSorting", typeof(Elteno.Dxp.Framework.ImmutableCollections.ImmutablePair<DataTableSortMode, Elteno.Dxp.Data.SortOrder>))]
	public sealed class DataTableCollection : DocumentNode, IEnumerable<DataTable>
	{
		private static readonly StatelessDependencyDeclarer TableNamesTrigger = TableNamesTrigger_;
		private static readonly StatelessPropertyComputer<ImmutableSet<string>> TableNamesCompute =
			TableNamesCompute_;

		private readonly UndoableKeyedZombieCollection<string, DataTable, RemovedDataTable> tables;
		private readonly DataTableGroupCollection groupCollection;
		private readonly UndoableCrossReferenceProperty<DataTable> defaultTable;
		private readonly UndoableProperty<ImmutablePair<DataTableSortMode, Elteno.Dxp.Data.SortOrder>> preferredSorting;

		[NonSerialized] private readonly RuntimeProperty<ImmutableSet<string>> tableNames;

		[ApiVersion("2.0")]
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			[ApiVersion("2.0")] public static readonly PropertyName Items = CreatePropertyName("Items");
			[ApiVersion("2.0")] public static readonly PropertyName DefaultTableReference = CreatePropertyName("DefaultTable");
			internal static readonly PropertyName PreferredSorting = CreatePropertyName("PreferredSorting");

			protected PropertyNames()
			{
			}
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName GroupCollection = CreatePropertyName("GroupCollection");
			public static readonly PropertyName TableNames = CreatePropertyName("TableNames");

			protected PrivatePropertyNames() : base()
			{
			}
		}

		[DoNotUseOutsideAssembly]
		internal abstract class Edge
		{
			public abstract DataTable FromNode { get; }
			public abstract DataTable ToNode { get; }
			public abstract bool Included { get; }
			public abstract bool IsValid { get; }

			public abstract Selection Translate(Selection fromRowSelection);

			public virtual Selection Translate(Selection fromRowSelection, DataSelection selection)
			{
				return Translate(fromRowSelection);
			}
		}

		[DoNotUseOutsideAssembly]
		internal class EdgeTableToTable : Edge
		{
			private readonly DataTable from;
			private readonly DataTable to;
			private readonly DataRelation relation;
			private readonly bool included;

			public EdgeTableToTable(DataTable from, DataTable to, DataRelation relation, bool included)
			{
				this.from = from;
				this.to = to;
				this.relation = relation;
				this.included = included;
			}

			public override DataTable FromNode
			{
				get { return from; }
			}

			public override DataTable ToNode
			{
				get { return to; }
			}

			public override bool Included
			{
				get { return included; }
			}

			public DataRelation Relation
			{
				get { return relation; }
			}

			public override bool IsValid
			{
				get { return relation.IsValid; }
			}

			public override Selection Translate(Selection fromSelection)
			{
				return DoTranslate(fromSelection, false);
			}

			/// <summary>
			/// Resolves whether to propagate and whether to include non-matching rows. The defaults
			/// come from the selection category: NoFilter blocks propagation, and only Filter
			/// includes non-matching rows. A relation configuration on the selection overrides both
			/// defaults.
			/// </summary>
			public override Selection Translate(Selection fromRowSelection, DataSelection selection)
			{
				FilterRelationConfiguration config = selection.FindRelationConfiguration(relation);
				bool shouldPropagateToTable = selection.Category != DataSelectionCategory.NoFilter;
				if (config != null)
				{
					shouldPropagateToTable = config.ShouldPropagateToTable(to);
				}
				if (!shouldPropagateToTable)
				{
					// When the selection does not propagate to this table, the target gets the
					// selection's default instead of an empty or translated set.
					return selection.GetDefaultSelection();
				}

				bool includeNonMatching = selection.Category == DataSelectionCategory.Filter;
				if (config != null)
				{
					includeNonMatching = config.ShouldIncludeNonMatching(to);
				}

				return DoTranslate(fromRowSelection, includeNonMatching);
			}

			private Selection DoTranslate(Selection fromSelection, bool includeNonMatching)
			{
				// The relation is not directed, so the side this edge starts from decides which of
				// the two translations to use.
				return relation.IsLeftTable(from)
							? relation.GetRightSelection(fromSelection, includeNonMatching)
							: relation.GetLeftSelection(fromSelection, includeNonMatching);
			}
		}

		[DoNotUseOutsideAssembly]
		internal class EdgeDataTableToDataView : Edge
		{
			private readonly DataTable from;
			private readonly DataView to;

			public EdgeDataTableToDataView(DataTable from, DataView to)
			{
				this.from = from;
				this.to = to;
			}

			public override DataTable FromNode
			{
				get { return from; }
			}

			public override DataTable ToNode
			{
				get { return to; }
			}

			public override bool Included
			{
				get { return true; }
			}

			public override bool IsValid
			{
				get { return true; }
			}

			/// <summary>
			/// Maps the selected base rows to the rows of the view that derive from them.
			/// </summary>
			public override Selection Translate(Selection fromRowSelection)
			{
				IndexSet set = fromRowSelection.GetIndexSet(from);
				IndexSet derivedRows = to.BaseMap.GetDerivedRowIndexes(set);
				return Selection.CreateFromIndexSet(derivedRows, to);
			}
		}

		[DoNotUseOutsideAssembly]
		internal class EdgeDataViewToDataTable : Edge
		{
			private readonly DataView from;
			private readonly DataTable to;

			public EdgeDataViewToDataTable(DataView from, DataTable to)
			{
				this.from = from;
				this.to = to;
			}

			public override DataTable FromNode
			{
				get { return from; }
			}

			public override DataTable ToNode
			{
				get { return to; }
			}

			public override bool Included
			{
				get { return true; }
			}

			public override bool IsValid
			{
				get { return true; }
			}

			/// <summary>
			/// Maps the selected view rows back to the base rows they came from.
			/// </summary>
			public override Selection Translate(Selection fromRowSelection)
			{
				IndexSet baseRows = from.BaseMap.GetBaseRowIndexes(fromRowSelection.GetIndexSet(from));
				return Selection.CreateFromIndexSet(baseRows, to);
			}
		}

		[DoNotUseOutsideAssembly]
		internal class EdgeDataViewToDataView : Edge
		{
			private readonly DataView from;
			private readonly DataView to;

			public EdgeDataViewToDataView(DataView from, DataView to)
			{
				this.from = from;
				this.to = to;
			}

			public override DataTable FromNode
			{
				get { return from; }
			}

			public override DataTable ToNode
			{
				get { return to; }
			}

			public override bool Included
			{
				get { return true; }
			}

			public override bool IsValid
			{
				get { return true; }
			}

			public override Selection Translate(Selection fromRowSelection)
			{
				// Moving from a view to its own base table maps rows down to base indexes.
				// Otherwise the target is treated as derived from the source and rows are mapped
				// up into it.
				if (from.BaseTable == to)
				{
					IndexSet baseRows = from.BaseMap.GetBaseRowIndexes(fromRowSelection.GetIndexSet(from));
					return Selection.CreateFromIndexSet(baseRows, to);
				}

				// Reached only when the target is not the source's base table.
				if (to == null)
				{
					throw new InvalidOperationException("Invalid route.");
				}

				IndexSet set = fromRowSelection.GetIndexSet(from);
				IndexSet derivedRows = to.BaseMap.GetDerivedRowIndexes(set);
				return Selection.CreateFromIndexSet(derivedRows, to);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DataTableCollection"/> class.
		/// This constructor is obsolete. Always use <see cref="DataManager.Tables"/> to get the data manager's data
		/// table collection.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal DataTableCollection()
		{
			CreateProperty(PropertyNames.Items, DataTable.PropertyNames.Name, RemovedDataTable.Create, out tables);
			CreateProperty(PropertyNames.DefaultTableReference, out defaultTable, null);
			CreateReadOnlyProperty(PrivatePropertyNames.GroupCollection, new DataTableGroupCollection(), out groupCollection);
			CreateProperty(PropertyNames.PreferredSorting, out preferredSorting, new ImmutablePair<DataTableSortMode, Elteno.Dxp.Data.SortOrder>(DataTableSortMode.Categorized, Elteno.Dxp.Data.SortOrder.Ascending));

			InitRuntimeProperties(out tableNames);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DataTableCollection"/> class.
		/// </summary>
		private DataTableCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Documents saved before persistence version 20 have no stored sorting, so they get
			// the same default the new-document constructor uses.
			if (GetPersistedVersion(info, context, typeof(DataTableCollection)).GreaterThanOrEqual(20, 0))
			{
				DeserializeProperty(info, context, PropertyNames.PreferredSorting, out preferredSorting);
			}
			else
			{
				CreateProperty(PropertyNames.PreferredSorting, out preferredSorting, new ImmutablePair<DataTableSortMode, Elteno.Dxp.Data.SortOrder>(DataTableSortMode.Categorized, Elteno.Dxp.Data.SortOrder.Ascending));
			}
			DeserializeProperty(info, context, PropertyNames.Items, DataTable.PropertyNames.Name, RemovedDataTable.Create, out tables);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.GroupCollection, out groupCollection);
			DeserializeProperty(info, context, PropertyNames.DefaultTableReference, out defaultTable);
			InitRuntimeProperties(out tableNames);
		}

		/// <summary>
		/// Gets the number of tables in the collection.
		/// </summary>
		[ApiVersion("2.0")]
		public int Count
		{
			[ApiVersion("2.0")]
			get { return tables.Count; }
		}

		/// <summary>
		/// Gets or sets the default table for this data manager. The default table is the table that the
		/// Tables and Columns panel shows in "Table" mode when it is opened the first time. In other cases
		/// the default table is used as default inserted table when inserting a new item in a report and no
		/// context information exists.
		/// The default implementation returns the first table in the collection that shows up in the Tables
		/// and Columns panel if no previous Tables and Columns tab and its location can be found based on the
		/// current layout of the application.
		/// Setting the value will change the default table permanently to the specified table.
		/// </summary>
		/// <exception cref="ArgumentNullException">The specified data table is null.</exception>
		/// <exception cref="ArgumentException">The specified data table is not a part of the Data Manager.</exception>
		public DataTable DefaultTableReference
		{
			[ApiVersion("2.0")]
			get
			{
				// When no default is stored, a default is worked out on each read without being
				// saved.
				return defaultTable.Value ?? GetNewDefaultTable();
			}

			[ApiVersion("2.0")]
			set
			{
				Robustness.ValidateArgumentNotNull("value", value);
				if (!Contains(value))
				{
					throw new ArgumentException("The data table is not part of this Data Managers tables collection", "value");
				}
				defaultTable.Value = value;
			}
		}

		internal ImmutablePair<DataTableSortMode, Elteno.Dxp.Data.SortOrder> PreferredSorting
		{
			get
			{
				return preferredSorting.Value;
			}
			set
			{
				preferredSorting.Value = value;
			}
		}

		internal DataTableGroupCollection Groups
		{
			get
			{
				return groupCollection;
			}
		}

		private ImmutableSet<string> TableNames
		{
			get { return tableNames.Value; }
		}

		#region Collection

		/// <summary>
		/// Gets a <see cref="DataTable"/> by name.
		/// </summary>
		/// <param name="name">The name of the table.</param>
		/// <exception cref="T:System.ArgumentException">A table with the name <paramref name="name"/> does not exist
		/// in the collection.</exception>
		/// <exception cref="T:System.ArgumentNullException">The <paramref name="name"/> parameter is null.</exception>
		[ApiVersion("2.0")]
		public DataTable this[string name]
		{
			[ApiVersion("2.0")]
			get
			{
				Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
				DataTable table;
				if (!tables.TryGetValue(name, out table))
				{
					throw new ArgumentException(Localization.FormatInvariant("The table named '{0}' does not exist in the data table collection", name));
				}
				return table;
			}
		}

		/// <summary>
		/// Gets a <see cref="DataTable"/> by its globally unique identifier.
		/// </summary>
		/// <param name="id">The id of the table.</param>
		/// <exception cref="T:System.ArgumentException">A table with the id <paramref name="id"/> does not exist
		/// in the collection.</exception>
		/// <exception cref="ArgumentNullException">The <paramref name="id"/> parameter is null.</exception>
		[ApiVersion("2.0")]
		public DataTable this[Guid id]
		{
			[ApiVersion("2.0")]
			get
			{
				Robustness.ValidateArgumentNotNull("id", id);
				DataTable dataTable = tables.Find(t => t.Id.Equals(id));
				if (dataTable == null)
				{
					throw new ArgumentException(Localization.FormatInvariant("No table with id '{0}' exists in the data table collection.", id));
				}

				return dataTable;
			}
		}

		/// <summary>
		/// Checks if a <see cref="DataTable"/> with the specified name exists in the collection.
		/// </summary>
		/// <param name="name">The name to search for.</param>
		/// <returns>True if a table with that name exists, otherwise false.</returns>
		[ApiVersion("2.0")]
		public bool Contains(string name)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
			return tables.ContainsKey(name);
		}

		/// <summary>
		/// Checks if a <see cref="DataTable"/> with the specified id exists in the collection.
		/// </summary>
		/// <param name="id">The id to search for.</param>
		/// <returns>True if a table with that id exists, otherwise false.</returns>
		[ApiVersion("2.0")]
		public bool Contains(Guid id)
		{
			Robustness.ValidateArgumentNotNull("id", id);
			return tables.Find(t => t.Id.Equals(id)) != null;
		}

		/// <summary>
		/// Checks if the specified <see cref="DataTable"/> exists in the collection.
		/// </summary>
		/// <param name="dataTable">The table to search for.</param>
		/// <returns>True if the specified table exists in the collection, otherwise false.</returns>
		/// <exception cref="ArgumentNullException">The specified table is null.</exception>
		[ApiVersion("2.0")]
		public bool Contains(DataTable dataTable)
		{
			Robustness.ValidateArgumentNotNull("dataTable", dataTable);
			return tables.Contains(dataTable);
		}

		/// <summary>
		/// Gets the table with the given name - if possible. Use to avoid exceptions caused by Contains and the indexer using different compares.
		/// </summary>
		/// <param name="name">The name to look for.</param>
		/// <param name="dataTable">The data table with the given name.</param>
		/// <returns>True if there is a table with that name and false if not.</returns>
		[ApiVersion("2.0")]
		public bool TryGetValue(string name, out DataTable dataTable)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("name", name);

			return tables.TryGetValue(name, out dataTable);
		}

		/// <summary>
		/// Attempts to get the <see cref="DataTable"/> with the specified globally unique identifier.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <param name="dataTable">When this method returns <c>true</c>, this parameter is set to the specified
		/// table; otherwise it is set to <c>null</c>.</param>
		/// <returns><c>true</c> if a table with the specified id exists in the collection; otherwise <c>false</c>.</returns>
		/// <exception cref="ArgumentException">The specified table id is empty.</exception>
		/// <remarks>
		/// Use this method instead of Contains in combination with the indexer when setting filter overrides to avoid
		/// exceptions caused by <see cref="Contains(Guid)"/> and the indexer using different compares due to culture
		/// differences.
		/// </remarks>
		[ApiVersion("2.1.0")]
		public bool TryGetValue(Guid id, out DataTable dataTable)
		{
			Robustness.ValidateArgumentNotNull("id", id);
			// An empty id throws here, whereas Contains with an empty id only returns false.
			Robustness.ValidateArgumentNotEmptyGuid("id", id);

			dataTable = tables.Find(t => t.Id.Equals(id));
			return dataTable != null;
		}

		/// <summary>
		/// Create a new <c>DataTable</c> from a <see cref="DataSource"/>.
		/// 
		/// The name may not be empty or null.
		/// 
		/// The source may not be null.
		/// 
		/// The table will automatically create the group shown in the Filter panel if not disabled in the <see cref="DataImportSettings"/>.
		/// </summary>
		/// <param name="dataTableName">The name of the new data table.</param>
		/// <param name="dataSource">The source for the data table.</param>
		/// <returns>The created data table.</returns>
		[ApiVersion("2.0")]
		public DataTable Add(string dataTableName, DataSource dataSource)
		{
			return Add(dataTableName, dataSource, this.GetService<DataImportSettings>().AutoCreateFilters);
		}

		/// <summary>
		/// Create a new <c>DataTable</c> from a <see cref="DataSource"/>.
		/// 
		/// The name may not be empty or null.
		/// 
		/// The source may not be null.
		/// 
		/// A filter panel filter group will automatically be created for the table if the
		/// autoCreateFilter is true.
		/// </summary>
		/// <param name="dataTableName">The name of the new data table.</param>
		/// <param name="dataSource">The source for the data table.</param>
		/// <param name="autoCreateFilters">If true, a filter panel filter group will automatically be created.</param>
		/// <returns>The created data table.</returns>
		[ApiVersion("10.1.0")]
		public DataTable Add(string dataTableName, DataSource dataSource, bool autoCreateFilters)
		{
			return Add(dataTableName, dataSource, autoCreateFilters, true, this.GetService<DataImportSettings>().ShowColumnMatchPrompts);
		}

		/// <summary>
		/// Create a new <c>DataTable</c> from a <see cref="DataSource"/>.
		/// </summary>
		/// <param name="dataTableName">The name of the new data table.</param>
		/// <param name="dataSource">The source for the data table.</param>
		/// <param name="autoCreateFilters">If true, a filter panel filter group will automatically be created.</param>
		/// <param name="includeInAxisControls">If true, includes this table in the Axis picker controls.</param>
		/// <param name="skipAllColumnMatchPrompts">If true, skip any column match prompts that would have been shown when stored filter settings are applied to the new table.
		/// </param>
		/// <returns>The created data table.</returns>
		internal DataTable Add(string dataTableName, DataSource dataSource, bool autoCreateFilters, bool includeInAxisControls, bool skipAllColumnMatchPrompts)
		{
			Robustness.ValidateArgumentNotNull("dataSource", dataSource);
			Robustness.ValidateArgumentNotNullOrEmptyString("dataTableName", dataTableName);
			// Leading and trailing whitespace is removed before validation, so " A " and "A" count
			// as the same name. The overload that takes a producer does not trim.
			dataTableName = dataTableName.Trim();
			ValidateName(dataTableName);
			return Add(new DataTable(dataTableName, dataSource, autoCreateFilters, includeInAxisControls, skipAllColumnMatchPrompts));
		}

		/// <summary>
		/// Removes a <see cref="DataTable"/> from the collection. This will also remove any data relations
		/// that have the data table as one of their relation tables.
		/// </summary>
		/// <param name="dataTable">The data table to remove.</param>
		/// <exception cref="T:System.ArgumentNullException">The specified data table is null.</exception>
		/// <exception cref="T:System.ArgumentException">The specified table does not exist in the collection.</exception>
		[ApiVersion("2.0")]
		public void Remove(DataTable dataTable)
		{
			Robustness.ValidateArgumentNotNull("dataTable", dataTable);
			Transactions.ExecuteTransaction(() =>
			{
				if (!tables.Contains(dataTable))
				{
					throw new ArgumentException(Localization.FormatInvariant("The table '{0}' does not exist in the collection", dataTable.Name));
				}
				// Relations and column relations that use the table are removed first, so none are
				// left pointing at a removed table. All of it happens in one transaction.
				DataManager dataManager = Context.GetAncestor<DataManager>();
				dataManager.Relations.RemoveAll(relation => relation.ConnectsTable(dataTable));
				dataManager.ColumnRelations.RemoveAll(relation => relation.ConnectsTable(dataTable));
				InternalTransaction(() =>
				{
					tables.Remove(dataTable.Name);
					groupCollection.TableRemoved(dataTable);
					// If the removed table was the default, the stored reference is expected to
					// become null, which makes this pick a replacement.
					SetNewDefaultTableIfNeeded();
				});
			});
		}

		/// <summary>
		/// Removes a <see cref="DataTable"/> from the collection. This will also remove any data relations
		/// that have the data table as one of their relation tables.
		/// </summary>
		/// <param name="dataTableId">The globally unique identifier of the table to remove.</param>
		/// <exception cref="T:System.ArgumentException">A table with the specified id does not exist in the collection.</exception>
		/// <exception cref="T:System.ArgumentNullException">The specified identifier is null.</exception>
		internal void Remove(Guid dataTableId)
		{
			if (!Contains(dataTableId))
			{
				throw new ArgumentException(Localization.FormatInvariant("The table '{0}' does not exist in the collection", dataTableId));
			}

			Remove(this[dataTableId]);
		}

		/// <summary>
		/// Removes a <see cref="DataTable"/> from the collection. This will also remove any data relations
		/// that have the data table as one of their relation tables.
		/// </summary>
		/// <param name="tableName">The name of the table to remove.</param>
		/// <exception cref="T:System.ArgumentException">The specified table does not exist in the collection.</exception>
		[ApiVersion("2.0")]
		public void Remove(string tableName)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("tableName", tableName);
			if (!Contains(tableName))
			{
				throw new ArgumentException(Localization.FormatInvariant("A table named '{0}' does not exist in the collection", tableName));
			}

			Remove(this[tableName]);
		}

		/// <summary>
		/// Creates a unique name string based on the provided name. If the name already exists a number will
		/// be appended on the end of the name.
		/// </summary>
		/// <param name="tableName">A string that will be used to create the new unique name.</param>
		/// <returns>A string containing a unique data table name.</returns>
		[ApiVersion("2.0")]
		public string CreateUniqueName(string tableName)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("tableName", tableName);
			return NameString.CreateUniqueNameUsingSet(tableName, TableNames);
		}

		/// <summary>
		/// Checks if the specified string is valid as a table name in the collection.
		/// </summary>
		/// <param name="tableName">The string to check.</param>
		/// <returns>True if the string is a valid and unique name, otherwise false.</returns>
		[ApiVersion("2.0")]
		public bool IsValidName(string tableName)
		{
			string error;
			return NameString.IsValidUniqueNameFromNames(tableName, TableNames, out error);
		}

		#endregion
		#region Refresh

		/// <summary>
		/// Requests a complete refresh of all <see cref="DataTable"/>s in the collection.
		/// </summary>
		/// <returns> True if the refresh was successful; false if it was canceled by the user.</returns>
		/// <exception cref="DataLoadException">In case of a data access error.</exception>
		/// <exception cref="CancelException">If the user clicks Cancel in the refresh progress dialog.</exception>
		/// <exception cref="Elteno.Dxp.Framework.ApplicationModel.CancelException"> if the user clicked cancel on a prompt.</exception>
		/// <exception cref="DataCyclicDependencyException">If any table refers to another table that in turn refers to another table and eventually refers to back to itself.
		/// This can happen when one or more tables are merged, appended or joined".
		/// </exception>
		[ApiVersion("2.1.0"), Obsolete("Use one of the ReloadAllData, ReloadLinkedData or RefreshOnDemandData methods instead.")]
		public bool RefreshAll()
		{
			return Refresh(this);
		}

		/// <summary>
		/// Requests a complete refresh of the collection of <see cref="DataTable"/>s passed as a parameter.
		/// </summary>
		/// <param name="tablesToRefresh"> The collection of tables that should be refreshed.</param>
		/// <remarks>
		/// A refresh of a data table reruns the query used to create the data table.
		/// This means that changes to underlying database are visible but also that data could disappear
		/// in case of a database update. Data tables created with duplicate columns, not exposed columns etc.
		/// are refreshed as the are normal data tables. This means that for example a refresh will not exclude
		/// a duplicate column in the same way as the first import did.
		/// .
		/// </remarks>
		/// <returns> True if the refresh was successful; false if it was canceled by the user.</returns>
		/// <exception cref="DataLoadException">In case of a data access error.</exception>
		/// <exception cref="CancelException">If the user clicks Cancel in the refresh progress dialog.</exception>
		/// <exception cref="Elteno.Dxp.Framework.ApplicationModel.CancelException"> if the user clicked cancel on a prompt.</exception>
		/// <exception cref="DataCyclicDependencyException">If any table refers to another table that in turn refers to another table and eventually refers to back to itself.
		/// This can happen when one or more tables are merged, appended or joined".
		/// </exception>
		[ApiVersion("2.1.0"), Obsolete("Use one of the ReloadAllData, ReloadLinkedData or RefreshOnDemandData methods instead.")]
		public bool Refresh(IEnumerable<DataTable> tablesToRefresh)
		{
			return Refresh(tablesToRefresh, dt => dt.EmbedAllSourceData());
		}

		/// <summary>
		/// Requests a complete refresh of the collection of <see cref="DataTable"/>s passed as a parameter.
		/// </summary>
		/// <param name="tablesToRefresh"> The collection of tables that should be refreshed.</param>
		/// <param name="refreshStoredSources"> When this method returns <c>true</c>, this result indicates that all sources in the passed data tables should refresh.
		/// When this property returns <c>false</c>, the sources of the passed data tables are restored from the document when the document is saved.
		/// Setting this property is a way to improve performance when saving. It should be used with caution as it can lead to inconsistent documents.
		/// </param>
		/// <remarks>
		/// A refresh of a data table reruns the query used to create the data table.
		/// This means that changes to underlying database are visible but also that data could disappear
		/// in case of a database update. Data tables created with duplicate columns, not exposed columns etc.
		/// are refreshed as the are normal data tables. This means that for example a refresh will not exclude
		/// a duplicate column in the same way as the first import did.
		/// .
		/// </remarks>
		/// <returns> True if the refresh was successful; false if it was canceled by the user.</returns>
		/// <exception cref="DataLoadException">In case of a data access error.</exception>
		/// <exception cref="CancelException">If the user clicks Cancel in the refresh progress dialog.</exception>
		/// <exception cref="Elteno.Dxp.Framework.ApplicationModel.CancelException"> if the user clicked cancel on a prompt.</exception>
		/// <exception cref="DataCyclicDependencyException">If any table refers to another table that in turn refers to another table and eventually refers to back to itself.
		/// This can happen when one or more tables are merged, appended or joined".
		/// </exception>
		internal bool Refresh(IEnumerable<DataTable> tablesToRefresh, Predicate<DataTable> refreshStoredSources)
		{
			// The external data cache is cleared once if any table is external, before the refresh
			// loads data again.
			List<DataTable> tables = tablesToRefresh.ToList();
			foreach (DataTable table in tables)
			{
				if (table.IsExternal)
				{
					Context.GetService<DataAccessManager>().ClearCache();
					break;
				}
			}
			
			CachedDataInConnectionsVisitor cachedDataInConnectionsVisitor = new CachedDataInConnectionsVisitor(false);
			foreach (DataTable table in tables)
			{
				table.Producer.Accept(cachedDataInConnectionsVisitor);
			}
			
			var loadSettings = new DataLoadSettings(true, true, this, true, cachedDataInConnectionsVisitor.Result);
			return RefreshProducers(tables, true, p => true, loadSettings, refreshStoredSources);
		}

		/// <summary>
		/// Begins a asynchronous complete refresh of the all the <see cref="DataTable"/>s in the collection that are refreshable. All tables depending on a refreshing table will also be refreshed.
		/// </summary>
		[ApiVersion("7.0.0"), Obsolete("Use one of the ReloadAllData, ReloadLinkedData or RefreshOnDemandData methods instead.")]
		public void RefreshAsync(IEnumerable<DataTable> tablesToRefresh)
		{
			RefreshAsync(tablesToRefresh, e =>
			{
				if (e != null)
				{
					throw e;
				}
			});
		}

		/// <summary>
		/// Begins a asynchronous complete refresh of the collection of <see cref="DataTable"/> passed as a parameter.
		/// </summary>
		/// <param name="tablesToRefresh">The list of data tables to refresh.</param>
		/// <param name="callback">The callback to be called after the refresh has completed or been canceled: called with null in the case of success, ThreadCanceledException or CanceledException in the case of cancellation or an exception in the case of an error.</param>
		/// <remarks> During an async refresh, the metadata of the columns must remain the same. Renaming/adding/removing/reordering columns might lead to corrupted data.
		/// A refresh of a data table reruns the query used to create the data table.
		/// This means that changes to underlying database are visible but also that data could disappear
		/// in case of a database update. Data tables created with duplicate columns, not exposed columns etc.
		/// are refreshed as the are normal data tables. This means that for example a refresh will not exclude
		/// a duplicate column in the same way as the first import did.
		/// </remarks>
		[ApiVersion("7.0.0"), Obsolete("Use one of the ReloadAllData, ReloadLinkedData or RefreshOnDemandData methods instead.")]
		public void RefreshAsync(IEnumerable<DataTable> tablesToRefresh, Action<Exception> callback)
		{
			RefreshAsync(tablesToRefresh, callback, dt => dt.EmbedAllSourceData());
		}

		/// <summary>
		/// Begins a asynchronous complete refresh of the collection of <see cref="DataTable"/> passed as a parameter.
		/// </summary>
		/// <param name="tablesToRefresh">The list of data tables to refresh.</param>
		/// <param name="callback">The callback to be called after the refresh has completed or been canceled: called with null in the case of success, ThreadCanceledException or CanceledException in the case of cancellation or an exception in the case of an error.</param>
		/// <param name="refreshStoredSources"> When this method returns <c>true</c>, this result indicates that all sources in the specified data tables should refresh.
		/// When this property returns <c>false</c>, the sources of the specified data tables are restored from the document when the document is saved.
		/// Setting this property is a way to improve performance when saving. It should be used with caution as it can lead to inconsistent documents.
		/// </param>
		/// <remarks> During an async refresh, the metadata of the columns must remain the same. Renaming/adding/removing/reordering columns might lead to corrupted data.
		/// A refresh of a data table reruns the query used to create the data table.
		/// This means that changes to underlying database are visible but also that data could disappear
		/// in case of a database update. Data tables created with duplicate columns, not exposed columns etc.
		/// are refreshed as the are normal data tables. This means that for example a refresh will not exclude
		/// a duplicate column in the same way as the first import did.
		/// </remarks>
		internal void RefreshAsync(IEnumerable<DataTable> tablesToRefresh, Action<Exception> callback, Predicate<DataTable> refreshStoredSources)
		{
			// Each table's refresh starts only from the completion callback of the previous one,
			// in dependency order. This method returns as soon as the first refresh has started.
			List<DataTable> tables = tablesToRefresh.ToList();
			foreach (DataTable table in tables)
			{
				if (table.IsExternal)
				{
					Context.GetService<DataAccessManager>().ClearCache();
					break;
				}
			}

			Queue<DataTable> refreshableTables = new Queue<DataTable>();
			foreach (DataTable table in GetTablesSortedByDependency(tables))
			{
				// Every table is checked before any refresh starts, but tables checked earlier
				// have already been marked as refreshing when a later one fails.
				if (!ReferenceEquals(table.Context.GetAncestor<DataTableCollection>(), this))
				{
					throw new ArgumentException("Table " + table.Name + " is not a member of this DataTableCollection");
				}

				if (table.Producer.IsRefreshable(refreshStoredSources(table)))
				{
					refreshableTables.Enqueue(table);
					table.Refreshing = true;
				}
			}

			if (refreshableTables.Count == 0)
			{
				return;
			}

			HashSet<DataTable> tablesQueuedForRefresh = new HashSet<DataTable>(refreshableTables, ReferenceEqualityComparer<DataTable>.Default);

			CachedDataInConnectionsVisitor cachedDataInConnectionsVisitor = new CachedDataInConnectionsVisitor(false);
			foreach (DataTable table in refreshableTables)
			{
				table.Producer.Accept(cachedDataInConnectionsVisitor);
			}

			using (TransactionHandle transaction = BeginInternalTransaction())
			{
				var loadSettings = new DataLoadSettings(true, true, this, true, cachedDataInConnectionsVisitor.Result);
				Action<Exception> continuation = null;
				bool exceptionOccured = false; // error occured and the refresh shouldn't be committed
				// Called first with null, then once after each table finishes. Once an exception
				// occurs, every remaining table is dequeued and cleared without being refreshed,
				// and that exception is passed on. When the queue is empty, the callback gets the
				// last exception or null.
				continuation = exception =>
				{
					exceptionOccured |= exception != null;
					if (refreshableTables.Count == 0)
					{
						callback(exception);
						return;
					}
					
					TransactionContext.SetInfo(this, "TablesQueuedForRefresh", tablesQueuedForRefresh);
					DataTable table = refreshableTables.Dequeue();
					using (DisposableCollection disposableCollection = new DisposableCollection())
					{
						ProgressService.CurrentProgress.ExecuteSubtask(Localization.Format(Resources.RefreshDataTableProgressDescription, table.Name));
						if (exception != null)
						{
							// Something went wrong in the query -> show empty table and continue.
							table.Refreshing = false;
							continuation(exception);
						}
						else
						{
							table.BeginRefresh(false, true, exception2 =>
							{
								table.Refreshing = false;
								continuation(exception2);
							}, disposableCollection, p => true, refreshStoredSources(table), loadSettings);
						}
					}
				};
				continuation(null);

				// Reads the flag when the first refresh returns. It can only see errors raised
				// before that point, and an asynchronous refresh may not have finished yet.
				if (!exceptionOccured) transaction.FlagForCommit();
			}
		}

		/// <summary>
		/// Determines whether any table in this data table collection supports reloading data through all its source queries.
		/// </summary>
		/// <returns>True if any table offers this capability, otherwise false.</returns>
		/// <remarks>
		/// <para>
		/// The <see cref="ReloadAllData()"/> method will reload all data in all 
		/// data tables that support it. If none of the data tables in the
		/// collection support it, the method will throw an exception.
		/// This method can be used to determine if the <see cref="ReloadAllData()"/> method 
		/// can be executed without throwing an exception.
		/// </para>
		/// <para>
		/// A different way to avoid the exception is to use the method <see cref="ReloadLinkedData()"/>.
		/// That method will only reload data from external sources that have
		/// not been embedded in the document.
		/// </para>
		/// <para>
		/// In addition, the <see cref="RefreshOnDemandData()"/> method is available. This method will only
		/// refresh data that has been declared refresh-on-demand, regardless of whether it has
		/// been embedded or not.
		/// </para>
		/// </remarks>
		[ApiVersion("10.3.0")]
		public bool CanReloadAllData()
		{
			return CanReloadAllData(this);
		}

		/// <summary>
		/// Determines whether any table the specified collection of data tables supports reloading data through 
		/// all its source queries.
		/// </summary>
		/// <param name="tables">The data tables to check.</param>
		/// <returns>True if any table offers this capability, otherwise false.</returns>
		/// <remarks>
		/// <para>
		/// The <see cref="ReloadAllData(IEnumerable{DataTable})"/> method will reload all data in all 
		/// data tables that support it. If none of the data tables in the
		/// collection support it, the method will throw an exception.
		/// This method can be used to determine if the <see cref="ReloadAllData(IEnumerable{DataTable})"/> method 
		/// can be executed without throwing an exception.
		/// </para>
		/// <para>
		/// A different way to avoid the exception is to use the method <see cref="ReloadLinkedData(IEnumerable{DataTable})"/>.
		/// That method will only reload data from external sources that have
		/// not been embedded in the document.
		/// </para>
		/// <para>
		/// In addition, the <see cref="RefreshOnDemandData(IEnumerable{DataTable})"/> method is available. This method will only
		/// refresh data that has been declared refresh-on-demand, regardless of whether it has
		/// been embedded or not.
		/// </para>
		/// </remarks>
		[ApiVersion("10.3.0")]
		public bool CanReloadAllData(IEnumerable<DataTable> tables)
		{
			Robustness.ValidateArgumentNotNull("tables", tables);
			return tables.Any(dt => dt.CanReloadAllData());
		}

		/// <summary>
		/// Determines whether any table in this data table collection supports reloading data
		/// from external sources that are not embedded.
		/// </summary>
		/// <returns>True if any table offers this capability, otherwise false.</returns>
		/// <remarks>
		/// The <see cref="ReloadLinkedData()"/> method will reload data from external, 
		/// non-embedded sources. If all of the data tables in the
		/// collection only have source information that is embedded, the method will throw an exception.
		/// This method can be used to determine if the <see cref="ReloadLinkedData()"/> method 
		/// can be executed without throwing an exception.
		/// </remarks>
		[ApiVersion("10.3.0")]
		public bool CanReloadLinkedData()
		{
			return CanReloadLinkedData(this);
		}

		/// <summary>
		/// Determines whether any table in the specified collection of data tables supports reloading data
		/// from external sources that are not embedded.
		/// </summary>
		/// <param name="tables">The list of external data tables to check.</param>
		/// <returns>True if any table offers this capability, otherwise false.</returns>
		/// <remarks>
		/// The <see cref="ReloadLinkedData(IEnumerable{DataTable})"/> method will reload data from external, 
		/// non-embedded sources. If all of the data tables in the
		/// collection only have source information that is embedded, the method will throw an exception.
		/// This method can be used to determine if the <see cref="ReloadLinkedData(IEnumerable{DataTable})"/> method 
		/// can be executed without throwing an exception.
		/// </remarks>
		[ApiVersion("10.3.0")]
		public bool CanReloadLinkedData(IEnumerable<DataTable> tables)
		{
			Robustness.ValidateArgumentNotNull("tables", tables);
			return tables.Any(dt => dt.CanReloadLinkedData());
		}

		/// <summary>
		/// Reloads data from all data columns producers in the collection that will reload from all their source queries. To avoid exceptions thrown by this method, 
		/// call <see cref="CanReloadAllData()"/> first to make sure that there are data columns producers that will reload data from all their source queries.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This method will reload all data in all 
		/// data tables that support it. To reload only data from non-embedded sources,
		/// use the <see cref="ReloadLinkedData()"/> method instead.
		/// </para>
		/// <para>
		/// If such data column producers includes an <c>OracleDocStore</c> column, the data from the <c>OracleDocStore</c>
		/// columns will be rebuilt.
		/// 
		/// The data from the other data column producers in the Columns collection will be refreshed.
		/// </para>
		/// <para>
		/// The data from all predicate columns held by the Filtering Scheme for each loaded data table 
		/// will be updated to account for  any differences between them and the data they are based on 
		/// after reloading the associated data tables
		/// </para>
		/// </remarks>
		[ApiVersion("10.3.0")]
		public void ReloadAllData()
		{
			if (!CanReloadAllData())
				throw ExceptionHelper.InvalidOperation("Cannot reload all data for any data tables");

			ReloadAllData(this);
		}

		/// <summary>
		/// Reloads data from all data columns in the passed collection for data tables that support such operations. To avoid exceptions thrown by this method, 
		/// call <see cref="CanReloadAllData(IEnumerable&lt;DataTable&gt;)"/> first to make sure that there are data tables that will reload data from all their source queries.
		/// </summary>
		/// <param name="tables">The list of data tables to reload.</param>
		/// <remarks>
		/// <para>
		/// This method will reload all data in all 
		/// data tables that support it. To reload only data from non-embedded sources,
		/// use the <see cref="ReloadLinkedData(IEnumerable{DataTable})"/> method instead.
		/// </para>
		/// <para>
		/// If such data column producers includes an <c>OracleDocStore</c> column, the data from the <c>OracleDocStore</c>
		/// columns will be rebuilt.
		/// 
		/// The data from the other data column producers in the Columns collection will be refreshed.
		/// </para>
		/// <para>
		/// The data from all predicate columns held by the Filtering Scheme for each loaded data table 
		/// will be updated to account for  any differences between them and the data they are based on 
		/// after reloading the associated data tables
		/// </para>
		/// </remarks>
		[ApiVersion("10.3.0")]
		public void ReloadAllData(IEnumerable<DataTable> tables)
		{
			Robustness.ValidateArgumentNotNull("tables", tables);
			// Materialised once so the check and the reload go over the same sequence.
			List<DataTable> tables2 = tables.ToList();
			if (!CanReloadAllData(tables2))
				throw ExceptionHelper.InvalidOperation("Cannot reload all data for any of the specified data tables");

			PromptService promptService = Context.GetService<PromptService>();
			foreach (PromptRequest request in ReloadSynchronously(tables2, dt => true))
			{
				request.PromptResult = promptService.Prompt(request.PromptModel);
				request.ValidateAndThrowExceptionIfNecessary();
			}
		}

		/// <summary>
		/// Reloads the data from all data columns producers contained in the collection that will reload from an external
		/// source that does not have its data embedded in this document.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This method will reload data from external, 
		/// non-embedded sources. To also reload data from embedded sources,
		/// use the <see cref="ReloadAllData()"/> method instead.
		/// </para>
		/// <para>
		/// If this data table collection includes data column producers that originates from external sources that
		/// and which not have their data embedded in this document, the data from it is fully reloaded. This means that:
		/// </para>
		/// <para>
		/// Should the data column producer include an <c>OracleDocStore</c> column, the data from the <c>OracleDocStore</c>
		/// columns will be rebuilt.
		/// 
		/// The data from the other data column producers in the Columns collection will be refreshed.
		/// </para>
		/// <para>
		/// The data from all predicate columns held by the Filtering Scheme for each loaded data table 
		/// will be updated to account for  any differences between them and the data they are based on 
		/// after reloading the associated data tables
		/// </para>
		/// </remarks>
		[ApiVersion("10.3.0")]
		public void ReloadLinkedData()
		{
			if (!CanReloadLinkedData())
				throw ExceptionHelper.InvalidOperation("Cannot reload linked data for any data tables");

			ReloadLinkedData(this);
		}

		/// <summary>
		/// Reloads the data from all data columns producers in the passed collection of data tables that
		/// will reload from an external source that does not have its data embedded in this document.
		/// </summary>
		/// <param name="tables">The list of external data tables to reload.</param>
		/// <remarks>
		/// <para>
		/// This method will reload data from external, 
		/// non-embedded sources. To also reload data from embedded sources,
		/// use the <see cref="ReloadAllData(IEnumerable{DataTable})"/> method instead.
		/// </para>
		/// <para>
		/// If this data table collection includes data column producers that originates from external sources that
		/// and which not have their data embedded in this document, the data from it is fully reloaded. This means that:
		/// </para>
		/// <para>
		/// Should the data column producer include an <c>OracleDocStore</c> column, the data from the <c>OracleDocStore</c>
		/// columns will be rebuilt.
		/// 
		/// The data from the other data column producers in the Columns collection will be refreshed.
		/// </para>
		/// <para>
		/// The data from all predicate columns held by the Filtering Scheme for each loaded data table 
		/// will be updated to account for  any differences between them and the data they are based on 
		/// after reloading the associated data tables
		/// </para>
		/// </remarks>
		[ApiVersion("10.3.0")]
		public void ReloadLinkedData(IEnumerable<DataTable> tables)
		{
			Robustness.ValidateArgumentNotNull("tables", tables);
			List<DataTable> tables2 = tables.ToList();
			if (!CanReloadLinkedData(tables2))
				throw ExceptionHelper.InvalidOperation("Cannot reload linked data for any of the specified data tables");

			PromptService promptService = Context.GetService<PromptService>();
			// Only tables that do not embed all their source data are reloaded, and embedded
			// sources are never refreshed.
			foreach (PromptRequest request in ReloadSynchronously(tables2.Where(dt => !dt.EmbedAllSourceData()), dt => false))
			{
				request.PromptResult = promptService.Prompt(request.PromptModel);
				request.ValidateAndThrowExceptionIfNecessary();
			}
		}

		/// <summary>
		/// Reloads data from data tables that have been declared refresh-on-demand, regardless of 
		/// whether the data has been embedded or not.
		/// </summary>
		/// <remarks>
		/// If this data table collection includes data tables that have been declared refresh-on-demand,
		/// the data from them is fully reloaded. This means that:
		/// <list type="bullet">
		///		<item>Should the data column producer include an <c>OracleDocStore</c> column, the data from the <c>OracleDocStore</c>
		///		columns will be rebuilt.</item>
		///		<item>The data from all predicate columns held by the Filtering Scheme for each loaded data table 
		///		will be updated to account for  any differences between them and the data they are based on 
		///		after reloading the associated data tables.</item></list>
		/// </remarks>
		[ApiVersion("10.3.0")]
		public void RefreshOnDemandData()
		{
			RefreshOnDemandData(this, () => { });
		}

		/// <summary>
		/// Reloads data from data tables that have been declared refresh-on-demand, regardless of 
		/// whether the data has been embedded or not. The callback method will be called as the refresh
		/// completes, either successfully or with an error.
		/// </summary>
		/// <param name="callback">The method to be called after the refresh has completed, either with a success or with an error.</param>
		/// <remarks>
		/// If this data table collection includes data tables that have been declared refresh-on-demand,
		/// the data from them is fully reloaded. This means that:
		/// <list type="bullet">
		///		<item>Should the data column producer include an <c>OracleDocStore</c> column, the data from the <c>OracleDocStore</c>
		///		columns will be rebuilt.</item>
		///		<item>The data from all predicate columns held by the Filtering Scheme for each loaded data table 
		///		will be updated to account for  any differences between them and the data they are based on 
		///		after reloading the associated data tables.</item></list>
		/// </remarks>
		[ApiVersion("10.3.0")]
		public void RefreshOnDemandData(Action callback)
		{
			Robustness.ValidateArgumentNotNull("callback", callback);
			RefreshOnDemandData(this, callback);
		}

		/// <summary>
		/// Reloads data from data tables in the specified collection that have been declared refresh-on-demand, regardless 
		/// of whether the data has been embedded or not.
		/// </summary>
		/// <param name="tables">The collection of data tables to refresh.</param>
		/// <remarks>
		/// If this data table collection includes data tables that have been declared refresh-on-demand,
		/// the data from them is fully reloaded. This means that:
		/// <list type="bullet">
		///		<item>Should the data column producer include an <c>OracleDocStore</c> column, the data from the <c>OracleDocStore</c>
		///		columns will be rebuilt.</item>
		///		<item>The data from all predicate columns held by the Filtering Scheme for each loaded data table 
		///		will be updated to account for  any differences between them and the data they are based on 
		///		after reloading the associated data tables.</item></list>
		/// </remarks>
		[ApiVersion("10.3.0")]
		public void RefreshOnDemandData(IEnumerable<DataTable> tables)
		{
			Robustness.ValidateArgumentNotNull("tables", tables);
			RefreshOnDemandData(tables, () => { });
		}

		/// <summary>
		/// Reloads data from data tables in the specified collection that have been declared refresh-on-demand, regardless 
		/// of whether the data has been embedded or not. The callback method will be called as the refresh
		/// completes, either successfully or with an error.
		/// </summary>
		/// <param name="tables">The collection of data tables to refresh.</param>
		/// <param name="callback">The method to be called after the refresh has completed, either with a success or with an error.</param>
		/// <remarks>
		/// If this data table collection includes data tables that have been declared refresh-on-demand,
		/// the data from them is fully reloaded. This means that:
		/// <list type="bullet">
		///		<item>Should the data column producer include an <c>OracleDocStore</c> column, the data from the <c>OracleDocStore</c>
		///		columns will be rebuilt.</item>
		///		<item>The data from all predicate columns held by the Filtering Scheme for each loaded data table 
		///		will be updated to account for  any differences between them and the data they are based on 
		///		after reloading the associated data tables.</item></list>
		/// </remarks>
		[ApiVersion("10.3.0")]
		public void RefreshOnDemandData(IEnumerable<DataTable> tables, Action callback)
		{
			Robustness.ValidateArgumentNotNull("tables", tables);
			Robustness.ValidateArgumentNotNull("callback", callback);
			// Tables are refreshed one at a time, each started from the completion of the previous
			// one. Tables that are not refreshable by need, or do not currently need it, are
			// skipped. The shared set stops a refresh computer from running twice. The callback
			// runs once the queue is empty, and also when there are no tables at all.
			Queue<DataTable> queue = new Queue<DataTable>(GetTablesSortedByDependency(tables));
			HashSet<IExternalColumnProducerUpdater> handledRefreshComputers = new HashSet<IExternalColumnProducerUpdater>(ReferenceEqualityComparer<IExternalColumnProducerUpdater>.Default);
			if (queue.Count>0)
			{
				Transactions.ExecuteTransaction(() =>
				{
					void Invoke()
					{
						if (queue.Count > 0)
						{
							DataTable table = queue.Dequeue();
							if (table.IsRefreshableByNeed && table.NeedsRefresh)
							{
								table.BeginRefreshNeedsRefreshable(handledRefreshComputers, Invoke);
							}
							else
							{
								Invoke();
							}
						}
						else
						{
							callback();
						}
					}

					Invoke();
				});
			}
			else
			{
				callback();
			}
		}

		/// <summary>
		/// Runs lazily as an iterator: nothing happens, and no transaction is opened, until the
		/// caller enumerates it. The caller answers each yielded prompt before asking for the next.
		/// Producers refresh in topological order, so upstream data is loaded before the producers
		/// that depend on it.
		/// </summary>
		internal IEnumerable<PromptRequest> ReloadSynchronously(IEnumerable<DataTable> tables, Predicate<DataTable> refreshEmbeddedSources)
		{
			Dictionary<DataTable, ViewHandle> refreshingTables = new Dictionary<DataTable, ViewHandle>(ReferenceEqualityComparer<DataTable>.Default);
			var pendingProducers = new HashSet<DataColumnProducer>(ReferenceEqualityComparer<DataColumnProducer>.Default);

			var notifications = new List<BasicMessage>();
			using (TransactionHandle transactionHandle = BeginInternalTransaction())
			{
				try
				{
					CachedDataInConnectionsVisitor cachedDataInConnectionsVisitor = new CachedDataInConnectionsVisitor(true);
					foreach (DataTable table in tables)
					{
						ICollection<DataColumnProducer> refreshableProducers = table.GetRefreshableProducers(refreshEmbeddedSources(table));
						if (refreshableProducers.Count > 0)
						{
							table.Refreshing = true;
							pendingProducers.AddRange(refreshableProducers);
							// The key is held until the finally block, where it is disposed.
							// Columns read from it before the refresh are later passed to
							// UpdateAfterRefreshCore.
							refreshingTables.Add(table, table.GetPrimaryKeyForRefresh());
							table.Producer.Accept(cachedDataInConnectionsVisitor);
						}
					}

					DataLoadSettings loadSettings = new DataLoadSettings(true, true, true, this, true, cachedDataInConnectionsVisitor.Result);
					ICollection<DataColumnProducer> sortedProducers = DataTable.SortProducersTopologically(pendingProducers.ToList(), true);
					HashSet<IExternalColumnProducerUpdater> visitedRefreshComputers = new HashSet<IExternalColumnProducerUpdater>(ReferenceEqualityComparer<IExternalColumnProducerUpdater>.Default);
					// Other code in the same transaction can read this info to see which tables
					// are queued.
					TransactionContext.SetInfo(this, "TablesQueuedForRefresh", new HashSet<DataTable>(refreshingTables.Keys, ReferenceEqualityComparer<DataTable>.Default));
					TransactionContext.SetInfo(DataManager.LoadTransactionMarker, "PendingProducers", pendingProducers);

					DataLoadReport loadReport = Context.GetAncestor<DataManager>().LoadReport;
					foreach (DataColumnProducer producer in sortedProducers)
					{
						ProgressService.CurrentProgress.CheckCancel();
						DataTable table = producer.Context.GetAncestor<DataTable>();
						// Once a producer of a table has failed, the table's later producers are
						// skipped, but the table is still finished when its table producer comes
						// up.
						bool broken = loadSettings.BrokenTables.Contains(table);
						// Check if the producer refers to a refresh computer that we've already refreshed and if so just return everything downstream
						// broken will determine the outcome.
						bool needsRefreshComputer = producer is ExternalColumnProducer ecp && !visitedRefreshComputers.Add(ecp.NeedsRefreshComputer);

						if (!broken && !needsRefreshComputer)
						{
							foreach (PromptRequest request in HandleExceptions(PromptAndValidate(producer.RefreshSynchronously(loadSettings)), producer, table, loadSettings))
							{
								yield return request;
							}
						}
						pendingProducers.Remove(producer);
						// The table producer is finished last in topological order, so the columns
						// are matched and the table updated only after all its producers have run.
						if (producer == table.Producer)
						{
							ViewHandle handle = refreshingTables[table];
							ColumnsChangedBehavior mode = 
								ColumnsChangedBehavior.RenameColumnsToMatchProducer |
								ColumnsChangedBehavior.ReorderColumnsToMatchProducer |
								ColumnsChangedBehavior.PromptForMatchIfNeeded;
							List<CxxDataColumn> columnsBefore = new List<CxxDataColumn>();
							if (handle != null)
							{
								for (int i = 0; i < handle.ColumnCount; i++)
								{
									columnsBefore.Add(handle.GetColumn(i));
								}
							}
							ColumnsChangedResult result = table.UpdateAfterRefreshCore(columnsBefore, mode);
							table.RefreshAdditionalProducers();
							table.EnsureAllDataTypeInvariants();
							table.TryCacheDistinctValueCount();

							loadReport?.AddTableChanges(result, table);

							List<KeyValuePair<DataColumnProducer, Exception>> kvpList =
								loadSettings.GetProducersWithOldDataForTable(table).ToList();

							// Producers that kept their old data are reported: as partial when
							// others in the table got new data and the table is not broken,
							// otherwise as not reloaded.
							if (kvpList.Count > 0)
							{
								string header;
								if (!broken && loadSettings.GetProducersWithNewDataForTable(table).Any())
								{
									header = Localization.Format(Resources.DataTablePartiallyReloaded, table.Name);
								}
								else
								{
									header = Localization.Format(Resources.DataTableCouldNotBeReloaded, table.Name);
								}

								// Failures where the user chose to keep existing data are dropped
								// from the message. The header is still chosen from the full list
								// before filtering.
								kvpList = kvpList.Where(IsNotKeepExistingData).ToList();

								if (kvpList.Count > 1)
								{
									StringBuilder messageBuilder = new StringBuilder();
									bool first = true;
									foreach (KeyValuePair<DataColumnProducer, Exception> kvp in kvpList)
									{
										if (first)
										{
											first = false;
										}
										else
										{
											messageBuilder.AppendLine();
										}

										string opName = kvp.Key.Accept(new DataOperationCreator()).DisplayName;
										messageBuilder.AppendLine(Localization.Format(Resources.DataSourceCouldNotBeReloaded, opName));
										messageBuilder.AppendLine(ExceptionHelper.GetUserMessageOrMessage(kvp.Value));
									}
									BasicMessage notification = new BasicMessage(header, Resources.MultipleDataSourcesCouldNotBeReloaded, messageBuilder.ToString());
									notifications.Add(notification);
								}
								else if (kvpList.Count == 1)
								{
									KeyValuePair<DataColumnProducer, Exception> kvp = kvpList.First();
									string opName = kvp.Key.Accept(new DataOperationCreator()).DisplayName;
									BasicMessage notification = new BasicMessage(header, Localization.Format(Resources.DataSourceCouldNotBeReloaded, opName), ExceptionHelper.GetUserMessageOrMessage(kvp.Value));
									notifications.Add(notification);
								}
							}
						}
					}
				}
				finally
				{
					// Always clears the Refreshing flag and disposes the keys, even on cancel or
					// error, so no table stays marked as refreshing.
					foreach (var kvp in refreshingTables)
					{
						kvp.Key.Refreshing = false;
						kvp.Value?.Dispose();
					}
				}

				if (notifications.Count > 0)
				{
					var notificationService = Context.GetService<NotificationService>();
					foreach (var bm in notifications)
					{
						notificationService.AddNotification(NotificationType.Warning, bm);
					}
				}

				// Notifications and the commit are reached only when enumeration finishes. If the
				// caller stops enumerating early, the transaction is disposed without being
				// flagged for commit.
				transactionHandle.FlagForCommit();
			}
		}

		/// <summary>
		/// Each request is validated only after the caller resumes enumeration, which is after the
		/// caller has set a prompt result.
		/// </summary>
		private static IEnumerable<PromptRequest> PromptAndValidate(IEnumerable<PromptRequest> requests)
		{
			foreach (PromptRequest request in requests)
			{
				yield return request;
				request.ValidateAndThrowExceptionIfNecessary();
			}
		}

		private enum ExceptionResult
		{
			Return, Rethrow
		}

		/// <summary>
		/// Turns failures in one producer into recorded broken-table state so the reload can go on.
		/// Cancellation is always rethrown.
		/// </summary>
		private static IEnumerable<PromptRequest> HandleExceptions(IEnumerable<PromptRequest> promptRequests, DataColumnProducer producer, DataTable table, DataLoadSettings loadSettings)
		{
			var exceptionOccured = false;
			foreach (var request in promptRequests.EnumerateWithExceptionHandling<PromptRequest, DataException>(e =>
				{
					exceptionOccured = true;
					return HandleException(e) == ExceptionResult.Rethrow;
				}))
			{
				yield return request;
			}
			if (!exceptionOccured)
			{
				try
				{
					// Forces the columns to be computed now, so a failure surfaces here and is
					// handled the same way as a refresh failure.
					if (producer.HasData)
					{
						producer.ForceColumnsRuntimeProperty();
					}
				}
				catch (DataException e)
				{
					if (HandleException(e) == ExceptionResult.Rethrow)
					{
						throw;
					}
				}
			}

			ExceptionResult HandleException(Exception exception)
			{
				// Unwrap wrapped DataExceptions
				Exception ex = exception;

				// Unwraps ImportException layers so the real cause can be classified.
				while (ex is ImportException iex && iex.InnerException != null)
				{
					ex = iex.InnerException;
				}

				if (ex is CanceledException)
				{
					// Cancel
					throw ex;
				}
				if (ex is KeepExistingDataException)
				{
					loadSettings.BrokenTables.Add(table);
					loadSettings.ProducersWithOldData.Add(producer, new KeepExistingDataException());
					return ExceptionResult.Return;
				}
				else
				{
					// Without permission to load empty, any other data error ends the reload. With
					// it, only a table producer's failure is absorbed, and the table is marked
					// broken.
					if (!loadSettings.CanLoadEmpty)
					{
						return ExceptionResult.Rethrow;
					}
					if (producer.IsTableProducer)
					{
						loadSettings.BrokenTables.Add(table);
						loadSettings.ProducersWithOldData.Add(producer, exception);
						return ExceptionResult.Return;
					}
					return ExceptionResult.Rethrow;
				}
			}

			
		}

		[DoNotUseOutsideAssembly]
		internal bool RefreshProducers(IEnumerable<DataTable> tablesToRefresh, bool reportColumnsChangedResultToNotificationService, Predicate<DataColumnProducer> isLeafAffected, DataLoadSettings loadSettings, Predicate<DataTable> refreshStoredSources)
		{
			// Set to true when at least one table actually refreshed. Prompts are answered only
			// when a prompt service exists and allows prompting; otherwise they go unanswered.
			var value = DataValue.Create(false);
			foreach (PromptRequest request in RefreshProducersYield(tablesToRefresh, reportColumnsChangedResultToNotificationService, isLeafAffected, loadSettings, refreshStoredSources, value))
			{
				if (loadSettings.PromptService != null && loadSettings.PromptService.IsPromptingAllowed)
				{
					request.PromptResult = loadSettings.PromptService.Prompt(request.PromptModel);
					request.ValidateAndThrowExceptionIfNecessary();
				}
			}

			return value.ValidValue;
		}

		[DoNotUseOutsideAssembly]
		internal IEnumerable<PromptRequest> RefreshProducersYield(IEnumerable<DataTable> tablesToRefresh, bool reportColumnsChangedResultToNotificationService, Predicate<DataColumnProducer> isLeafAffected, DataLoadSettings loadSettings)
		{
			return RefreshProducersYield(tablesToRefresh, reportColumnsChangedResultToNotificationService, isLeafAffected,
				loadSettings, dt => dt.EmbedAllSourceData(), DataValue.Create(false));
		}

		[DoNotUseOutsideAssembly]
		internal IEnumerable<PromptRequest> RefreshProducersYield(IEnumerable<DataTable> tablesToRefresh, bool reportColumnsChangedResultToNotificationService, Predicate<DataColumnProducer> isLeafAffected, DataLoadSettings loadSettings, Predicate<DataTable> refreshStoredSources, DataValue<bool> didRefresh)
		{
			List<DataTable> refreshableTables = new List<DataTable>();
			// Dependencies come before dependents. A circular dependency throws before any table
			// is marked as refreshing.
			foreach (DataTable table in GetTablesSortedByDependency(tablesToRefresh))
			{
				if (!ReferenceEquals(table.Context.GetAncestor<DataTableCollection>(), this))
				{
					throw new ArgumentException("Table " + table.Name + " is not a member of this DataTableCollection");
				}

				if (table.Producer.IsRefreshable(refreshStoredSources(table)))
				{
					refreshableTables.Add(table);
					table.Refreshing = true;
				}
			}

			if (refreshableTables.Count == 0)
			{
				yield break;
			}

			using (TransactionHandle transactionHandle = BeginInternalTransaction())
			{
				try
				{
					// Unlike the other refresh paths, this set uses the table's own equality
					// rather than comparing by reference.
					TransactionContext.SetInfo(this, "TablesQueuedForRefresh", new HashSet<DataTable>(refreshableTables));

					foreach (DataTable table in refreshableTables)
					{
						ProgressService.CurrentProgress.ExecuteSubtask(Localization.Format(Resources.RefreshDataTableProgressDescription, table.Name));

						// Checked again just before refreshing, because refreshing an earlier
						// table in the loop can change whether this one is still refreshable.
						if (table.Producer.IsRefreshable(refreshStoredSources(table)))
						{
							foreach (PromptRequest request in table.RefreshWithReturnedPrompts(reportColumnsChangedResultToNotificationService,
								isLeafAffected, refreshStoredSources(table), loadSettings))
							{
								yield return request;
							}
							
							didRefresh.ValidValue = true;
						}
					}
				}
				finally
				{
					foreach (DataTable table in refreshableTables)
					{
						table.Refreshing = false;
					}
				}
				transactionHandle.FlagForCommit();
			}
		}

		#endregion
		#region IEnumerable<DataTable> Members

		/// <summary>
		/// Returns an enumerator that iterates through all <see cref="DataTable"/>s in the collection.
		/// 
		/// The order of the data tables in the collection is the order they were added.
		/// </summary>
		/// <returns> An enumerator for this collection.</returns>
		[ApiVersion("2.0")]
		public IEnumerator<DataTable> GetEnumerator()
		{
			return tables.GetEnumerator();
		}

		#endregion
		#region IEnumerable Members

		/// <summary>
		/// Returns an enumerator that iterates through all <see cref="DataTable"/>s in the collection.
		/// 
		/// The order of the data tables in the collection is the order they were added.
		/// </summary>
		/// <returns> An enumerator for this collection.</returns>
		[ApiVersion("2.0")]
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		/// <summary>
		/// Checks if the tables are related. Two tables are considered related if they are part of
		/// the same table group.
		/// </summary>
		/// <param name="dataTable1">The first table.</param>
		/// <param name="dataTable2">The second table.</param>
		/// <returns>True if the tables are related, otherwise false.</returns>
		internal static bool AreRelated(DataTable dataTable1, DataTable dataTable2)
		{
			if (ReferenceEquals(dataTable1, dataTable2))
			{
				return true;
			}

			DataTableGroup tableGroup1 = dataTable1.TableGroup;
			DataTableGroup tableGroup2 = dataTable2.TableGroup;

			return ReferenceEquals(tableGroup1, tableGroup2);
		}

		internal static bool AreRelated(DataView2 dataTable1, DataTable dataTable2)
		{
			return AreRelated(dataTable1.GetRootTable(), dataTable2);
		}

		[DoNotUseOutsideAssembly]
		internal void RenameColumnsUsingReservedNames()
		{
			foreach (DataTable table in this)
			{
				foreach (DataColumn column in table.Columns)
				{
					string name = column.Name;
					// Column names that start with a reserved prefix are rewritten with an
					// underscore and then made unique. The second check uses the original name, so
					// a column that matches both prefixes is renamed twice.
					if (name.StartsWith("Axis.", StringComparison.OrdinalIgnoreCase))
					{
						column.Name = table.Columns.CreateUniqueName(name.ReplaceOrdinal("Axis.", "Axis_"));
					}
					if (name.StartsWith("Hierarchy.", StringComparison.OrdinalIgnoreCase))
					{
						column.Name = table.Columns.CreateUniqueName(name.ReplaceOrdinal("Hierarchy.", "Hierarchy_"));
					}
				}
			}
		}

		internal void EnsureConsistency()
		{
			Groups.EnsureConsistency();

			// Compares by reference, so each calculation shared by several producers is checked
			// only once.
			HashSet<Calculation> calculations = new HashSet<Calculation>(ReferenceEqualityComparer<Calculation>.Default);
			foreach (DataTable t in this)
			{
				foreach (DataColumnProducer p in t.Producers)
				{
					if (p is CalculationColumnProducer cp && cp.Calculation != null)
					{
						calculations.Add(cp.Calculation);
					}
				}
			}

			foreach (Calculation c in calculations)
			{
				c.EnsureConsistency();
			}
		}

		/// <summary>
		/// Creates a new data table from a column producer; the filters are created as the
		/// <see cref="DataImportSettings"/> say, as for <see cref="Add(string, DataSource)"/>.
		/// </summary>
		internal DataTable Add(string dataTableName, DataColumnProducer dataColumnProducer)
		{
			return Add(dataTableName, dataColumnProducer, this.GetService<DataImportSettings>().AutoCreateFilters);
		}

		internal DataTable Add(string dataTableName, DataColumnProducer dataColumnProducer, bool autoCreateFilters, bool includeInAxisControls = true)
		{
			Robustness.ValidateArgumentNotNull("dataColumnProducer", dataColumnProducer);
			Robustness.ValidateArgumentNotNullOrEmptyString("dataTableName", dataTableName);
			ValidateName(dataTableName);
			return Add(new DataTable(dataTableName, dataColumnProducer, autoCreateFilters, includeInAxisControls, this.GetService<DataImportSettings>().ShowColumnMatchPrompts));
		}

		internal HashSet<DataColumnProducer> UpdateConnectionDependentProducers(ManagedDataConnection dataConnection, Dictionary<Guid, Guid> virtualJoinViewsIdsToUpdate, bool willRefreshDataAfterUpdate, List<Action> actionsToPerformBeforeLoadingOnDemand)
		{
			HashSet<DataColumnProducer> affectedProducers = new HashSet<DataColumnProducer>();
			InternalTransaction(() =>
			{
				foreach (DataTable table in GetTablesSortedByDependency(this))
				{
					affectedProducers.AddRange(table.UpdateConnectionDependentProducers(dataConnection, virtualJoinViewsIdsToUpdate, willRefreshDataAfterUpdate, actionsToPerformBeforeLoadingOnDemand));
				}
			});
			return affectedProducers;
		}

		private static Trigger TableNamesTrigger_(DocumentNode node)
		{
			// The set is recomputed when the list of tables changes or when any table is renamed.
			Trigger itemsTrigger = Trigger.CreatePropertyTrigger(node, PropertyNames.Items);
			Trigger tableNameTrigger = Trigger.CreateSubTreeTrigger(node, typeof(DataTable), DataTable.PropertyNames.Name);
			return Trigger.CreateCompositeTrigger(itemsTrigger, tableNameTrigger);
		}

		/// <summary>
		/// Names are gathered case-insensitively under the current culture, so uniqueness checks
		/// treat "Sales" and "sales" as the same name. The name lookup on the table map may compare
		/// names differently.
		/// </summary>
		private static ImmutableSet<string> TableNamesCompute_(DocumentNode node)
		{
			DataTableCollection collection = (DataTableCollection)node;

			ImmutableSetBuilder<string> tableNames = new ImmutableSetBuilder<string>(StringComparer.CurrentCultureIgnoreCase);
			foreach (DataTable dataTable in collection.tables)
			{
				tableNames.Add(dataTable.Name);
			}

			return tableNames.Build();
		}

		/// <summary>
		/// Looks only at the innermost exception, so a KeepExistingDataException wrapped inside
		/// other exceptions is still recognised.
		/// </summary>
		internal static bool IsNotKeepExistingData(KeyValuePair<DataColumnProducer, Exception> kvp)
		{
			Exception exception = kvp.Value;
			while (exception.InnerException != null)
			{
				exception = exception.InnerException;
			}
			return !(exception is KeepExistingDataException);
		}

		private static List<DataTable> GetTablesSortedByDependency(IEnumerable<DataTable> tables)
		{
			List<DataTable> sortedTables;
			// Throws when the tables depend on each other in a cycle, instead of returning a
			// partial order.
			bool success = TopologicalSort.SortTopologically(tables, dt => dt.DependsOnDataTables, out sortedTables);
			if (!success)
			{
				throw new InvalidOperationException("Circular reference found in table collection");
			}

			return sortedTables;
		}

		private static void AddHierarchies(DataTable dataTable)
		{
			ConnectorImportColumnProducer connectorProducer = dataTable.Producer as ConnectorImportColumnProducer;
			if (connectorProducer == null)
			{
				return;
			}
			// Throws if two columns share the same non-empty external id.
			Dictionary<string, DataColumn> externalIdToColumn = dataTable.Columns.Where(c => !string.IsNullOrEmpty(c.ExternalId)).ToDictionary(c => c.ExternalId);
			foreach (DataHierarchySchema hierarchy in connectorProducer.TableSchema.Hierarchies)
			{
				bool allColumnsExists = true;
				
				foreach (DataColumnSchema hierarchyColumn in hierarchy.Columns)
				{
					// A hierarchy is added only when all of its levels map to existing columns by
					// external id.
					if (!externalIdToColumn.ContainsKey(hierarchyColumn.Name))
					{
						allColumnsExists = false;
					}
				}

				if (allColumnsExists)
				{
					List<string> expressions = hierarchy.Columns.Select(c => externalIdToColumn[c.Name].NameEscapedForExpression + " AS " + ExpressionUtilities.EscapeIdentifier(c.Caption)).ToList();
					dataTable.Columns.AddHierarchyColumn(hierarchy.GetDisplayName(), new HierarchyDefinition(HierarchyNestingMode.Nested, expressions));
				}
			}
		}

		/// <summary>
		/// Creates the edges to go through when translating between data tables that are not part of any group.
		/// </summary>
		/// <param name="dataManager">The data manager.</param>
		/// <param name="selection">The selection. Must be valid at the time of the call.</param>
		/// <param name="relationConfigurations">A mapping of relation configurations that match the relations in the specified data manager and selection.</param>
		/// <returns>The edges.</returns>
		internal static List<Edge> GetRelationEdges(DataManager dataManager, DataSelection selection, Dictionary<DataRelation, FilterRelationConfiguration> relationConfigurations)
		{
			// Each relation gives two directed edges, one each way. An edge's Included flag tells
			// whether the selection may travel along it toward its ToNode.
			List<Edge> edges = new List<Edge>();
			foreach (DataRelation relation in dataManager.Relations)
			{
				bool includeLeft = true;
				bool includeRight = true;

				if (selection != null)
				{
					// When there is a selection but no configuration for this relation, a NoFilter
					// selection blocks propagation in both directions. With no selection at all,
					// both directions stay open.
					includeRight = selection.Category != DataSelectionCategory.NoFilter;
					includeLeft = includeRight;

					FilterRelationConfiguration config;
					if (relationConfigurations.TryGetValue(relation, out config))
					{
						// The left-to-right edge uses the right flag, and the right-to-left edge
						// uses the left flag. Here includeRight means propagating into the right
						// table is allowed, which the configuration reports for the left table.
						// Keep this crossed pairing as it is.
						includeRight = config.ShouldPropagateToTable(relation.LeftTable);
						includeLeft = config.ShouldPropagateToTable(relation.RightTable);
					}
				}

				// If both directions are excluded, the relation is left out of the graph entirely,
				// so the search cannot reach past it. If only one direction is excluded, both
				// edges stay, and the excluded one fails the route when the path is rebuilt.
				if (includeLeft || includeRight)
				{
					edges.Add(new EdgeTableToTable(relation.LeftTable, relation.RightTable, relation, includeLeft));
					edges.Add(new EdgeTableToTable(relation.RightTable, relation.LeftTable, relation, includeRight));
				}
			}
			return edges;
		}

		/// <summary>
		/// Builds two-way edges for each level of the view chain, from the given view down to its
		/// first base table that is not itself a view. With null, the loop does nothing and the
		/// result is empty.
		/// </summary>
		private static IList<Edge> GetEdgesToBaseTable(DataView dataView)
		{
			List<Edge> es = new List<Edge>();
			for (DataView view = dataView; view != null;)
			{
				DataTable baseTable = view.BaseTable;
				DataView baseView = baseTable as DataView;
				if (baseView == null)
				{
					es.Add(new EdgeDataViewToDataTable(view, baseTable));
					es.Add(new EdgeDataTableToDataView(baseTable, view));
				}
				else
				{
					es.Add(new EdgeDataViewToDataView(view, baseView));
					es.Add(new EdgeDataViewToDataView(baseView, view));
				}
				view = baseView;
			}
			return es;
		}

		/// <summary>
		/// Checks whether a route is valid between two data tables using the given user selection. This method considers route that includes invaldi relations as valid.
		/// </summary>
		/// <param name="origin">Origin table.</param>
		/// <param name="destination">Destination table.</param>
		/// <param name="selection">User selection.</param>
		/// <param name="edges">The edges that go from origin to destination if valid, or null.</param>
		/// <returns>True if there was a route through the filters and relations, otherwise false.</returns>
		internal bool GetRouteIncludingInvalidRelations(DataTable origin, DataTable destination, DataSelection selection, out IList<Edge> edges)
		{
			DataManager dataManager = Context.GetAncestor<DataManager>();
			Dictionary<DataRelation, FilterRelationConfiguration> relationConfigurations = BuildRelationConfigurationsMap(dataManager, selection);

			Dictionary<DataTable, HashSet<DataTable>> nodeToNeighbours = CreateNodeToNeighbours(GetRelationEdges(dataManager, selection, relationConfigurations), origin, destination, out Dictionary<DataTable, Dictionary<DataTable, HashSet<Edge>>> edgeMapping);
			return GetRouteImpl(origin, destination, true, nodeToNeighbours, edgeMapping, out edges);
		}

		/// <summary>
		/// Checks whether a route is valid between two data tables using the given user selection. This method does not consider routes that includes invalid relations as valid.
		/// </summary>
		/// <param name="origin">Origin table.</param>
		/// <param name="destination">Destination table.</param>
		/// <param name="selection">User selection.</param>
		/// <param name="edges">The edges that go from origin to destination if valid, or null.</param>
		/// <returns>True if there was a route through the filters and relations, otherwise false.</returns>
		[DoNotUseOutsideAssembly]
		internal bool GetRoute(DataTable origin, DataTable destination, DataSelection selection, out IList<Edge> edges)
		{
			DataManager dataManager = Context.GetAncestor<DataManager>();
			Dictionary<DataRelation, FilterRelationConfiguration> relationConfigurations = BuildRelationConfigurationsMap(dataManager, selection);

			Dictionary<DataTable, HashSet<DataTable>> nodeToNeighbours = CreateNodeToNeighbours(GetRelationEdges(dataManager, selection, relationConfigurations), origin, destination, out Dictionary<DataTable, Dictionary<DataTable, HashSet<Edge>>> edgeMapping);
			return GetRouteImpl(origin, destination, false, nodeToNeighbours, edgeMapping, out edges);
		}

		internal static Dictionary<DataRelation, FilterRelationConfiguration> BuildRelationConfigurationsMap(DataManager dataManager, DataSelection selection)
		{
			var relationConfigurations = new Dictionary<DataRelation, FilterRelationConfiguration>();
			if (selection != null)
			{
				foreach (DataRelation relation in dataManager.Relations)
				{
					FilterRelationConfiguration config = selection.FindRelationConfiguration(relation);
					if (config != null)
					{
						relationConfigurations.Add(relation, config);
					}
				}
			}
			return relationConfigurations;
		}

		/// <summary>
		/// Views are not part of the relation graph, so edges linking an origin or destination view
		/// to its base tables are added here. Tables that are not views add no edges.
		/// </summary>
		internal static Dictionary<DataTable, HashSet<DataTable>> CreateNodeToNeighbours(IList<Edge> relationEdgesForSelection, DataTable possibleViewOrigin,
																	   DataTable possibleViewDestination, out Dictionary<DataTable, Dictionary<DataTable, HashSet<Edge>>> fromToEdges)
		{
			// Duplicate the list because we need to add stuff to it.
			List<Edge> es = new List<Edge>();
			es.AddRange(relationEdgesForSelection);

			DataView origin = possibleViewOrigin as DataView;
			es.AddRange(GetEdgesToBaseTable(origin));

			DataView destination = possibleViewDestination as DataView;
			es.AddRange(GetEdgesToBaseTable(destination));

			return CreateNodeToNeighbours(es, out fromToEdges);
		}

		/// <summary>
		/// Maps each node to its neighbours and to the edges that reach each neighbour. All maps
		/// compare tables by reference, so two distinct tables never merge even if they compare
		/// equal.
		/// </summary>
		internal static Dictionary<DataTable, HashSet<DataTable>> CreateNodeToNeighbours(IList<Edge> edges, out Dictionary<DataTable, Dictionary<DataTable, HashSet<Edge>>> fromToEdges)
		{
			Dictionary<DataTable, HashSet<DataTable>> nodeToNeighbours = new Dictionary<DataTable, HashSet<DataTable>>(ReferenceEqualityComparer<DataTable>.Default);
			fromToEdges = new Dictionary<DataTable, Dictionary<DataTable, HashSet<Edge>>>(ReferenceEqualityComparer<DataTable>.Default);
			foreach (Edge edge in edges)
			{
				HashSet<DataTable> neighbors;
				if (!nodeToNeighbours.TryGetValue(edge.FromNode, out neighbors))
				{
					neighbors = new HashSet<DataTable>(ReferenceEqualityComparer<DataTable>.Default);
					nodeToNeighbours[edge.FromNode] = neighbors;
				}

				neighbors.Add(edge.ToNode);

				Dictionary<DataTable, HashSet<Edge>> outgoing;
				if (!fromToEdges.TryGetValue(edge.FromNode, out outgoing))
				{
					outgoing = new Dictionary<DataTable, HashSet<Edge>>(ReferenceEqualityComparer<DataTable>.Default);
					fromToEdges.Add(edge.FromNode, outgoing);
				}

				HashSet<Edge> all;
				if (!outgoing.TryGetValue(edge.ToNode, out all))
				{
					all = new HashSet<Edge>(ReferenceEqualityComparer<Edge>.Default);
					outgoing.Add(edge.ToNode, all);
				}

				all.Add(edge);
			}
			return nodeToNeighbours;
		}

		/// <summary>
		/// Checks whether a route is valid between two data tables using the given user selection. This method does not consider routes that includes invalid relations as valid.
		/// </summary>
		/// <param name="origin">Origin table.</param>
		/// <param name="destination">Destination table.</param>
		/// <param name="nodeToNeighbours">A mapping of data table neighbours.</param>
		/// <param name="edges">A mapping of edges in between data tables.</param>
		/// <param name="path">The edges that go from origin to destination if valid, or null.</param>
		/// <returns>True if there was a route through the filters and relations, otherwise false.</returns>
		[DoNotUseOutsideAssembly]
		internal bool GetRoute(DataTable origin, DataTable destination, Dictionary<DataTable, HashSet<DataTable>> nodeToNeighbours, Dictionary<DataTable, Dictionary<DataTable, HashSet<Edge>>> edges, out IList<Edge> path)
		{
			return GetRouteImpl(origin, destination, false, nodeToNeighbours, edges, out path);
		}

		// Uses Dijkstra
		private static bool GetRouteImpl(DataTable origin, DataTable destination, bool includeInvalidRelations,
			Dictionary<DataTable, HashSet<DataTable>> nodeToNeighbours, 
			Dictionary<DataTable, Dictionary<DataTable, HashSet<Edge>>> edges, out IList<Edge> path)
		{
			if (ReferenceEquals(origin, destination))
			{
				path = new List<Edge>();
				return true;
			}

			Dictionary<DataTable, int> distance = new Dictionary<DataTable, int>(ReferenceEqualityComparer<DataTable>.Default);
			Dictionary<DataTable, int> q = new Dictionary<DataTable, int>(ReferenceEqualityComparer<DataTable>.Default);

			HashSet<DataTable> visited = new HashSet<DataTable>(ReferenceEqualityComparer<DataTable>.Default);

			distance[origin] = 0;
			q[origin] = 0;
			DataTable node = origin;

			while (node != null)
			{
				HashSet<DataTable> neighbourTables;
				if (nodeToNeighbours.TryGetValue(node, out neighbourTables))
				{
					int d = distance[node];
					foreach (DataTable neighbour in neighbourTables)
					{
						if (!visited.Contains(neighbour))
						{
							int currentDistance;
							if (!distance.TryGetValue(neighbour, out currentDistance))
							{
								currentDistance = int.MaxValue;
							}

							int newDistance = d + 1;
							if (newDistance < currentDistance)
							{
								distance[neighbour] = newDistance;
								q[neighbour] = newDistance;
							}
						}
					}
				}

				visited.Add(node);
				q.Remove(node);

				int distanceToMin = int.MaxValue;
				node = null;
				foreach (KeyValuePair<DataTable, int> tuple in q)
				{
					if (tuple.Value < distanceToMin)
					{
						distanceToMin = tuple.Value;
						node = tuple.Key;
					}
				}
			}

			if (!distance.ContainsKey(destination))
			{
				path = null;
				return false;
			}

			// Walks back from the destination, at each step choosing the neighbour with the
			// smallest recorded distance, or the origin as soon as it is adjacent. This relies on
			// edges being added in both directions, so a node's neighbours are also its
			// predecessors.
			DataTable current = destination;
			path = new List<Edge>();
			HashSet<Edge> visitedEdges = new HashSet<Edge>(ReferenceEqualityComparer<Edge>.Default);
			while (true)
			{
				int min = int.MaxValue;
				DataTable minNode = null;
				HashSet<DataTable> neighbourTables;
				if (current == null || !nodeToNeighbours.TryGetValue(current, out neighbourTables))
				{
					return false;
				}

				bool done = false;
				foreach (DataTable neighbour in neighbourTables)
				{
					if (ReferenceEquals(origin, neighbour))
					{
						done = true;
						minNode = neighbour;
						break;
					}

					// Every neighbour of a node on the found path was reached during the search,
					// so it has an entry in distance. A one-way edge leading into an unreached
					// node would make this lookup throw.
					int neighbourDistance = distance[neighbour];
					if (neighbourDistance < min)
					{
						min = neighbourDistance;
						minNode = neighbour;
					}
				}
				if (minNode == null)
				{
					return false;
				}
				if (!edges.TryGetValue(minNode, out var currentMapping) || !currentMapping.TryGetValue(current, out var edgesBetween))
				{
					return false;
				}
				bool added = false;
				// All edges between the two nodes are added, not just one. If any of them is
				// excluded by the selection, the whole route is rejected.
				foreach (Edge edge in edgesBetween)
				{
					// An excluded edge ends the search with false instead of trying another route.
					// Exclusion is applied only here, while the path is rebuilt, not during the
					// search.
					if (!edge.Included)
					{
						return false;
					}

					// Guards against the same edge being added twice when the walk revisits a node
					// pair.
					if (visitedEdges.Contains(edge))
					{
						continue;
					}

					path.Insert(0, edge);
					added = true;
					visitedEdges.Add(edge);
					current = minNode;
				}

				// If every edge between the pair was already used, the walk would loop forever on
				// the same node, so it stops here.
				if (!added)
				{
					// No edges between them - something has gone wrong
					return false;
				}

				if (done)
				{
					break;
				}
			}

			// Relations that have become invalid still count during the search. They only fail the
			// route here, unless the caller asked for invalid relations to be included.
			if (!includeInvalidRelations)
			{
				return path.All(e => e.IsValid);
			}

			return true;
		}

		/// <summary>
		/// Translates the selection in one data table to rows in another data table, going along the data relation lines in the Data Manager, taking filter state into account.
		/// </summary>
		/// <param name="input">the table that the passed selection refers to.</param>
		/// <param name="output">the table that you would like the translated selection to refer to.</param>
		/// <param name="rows">the selection of the input table.</param>
		/// <returns>the rows in the output table that correspond to the selected rows in the input table.</returns>
		internal Selection TranslateRows(DataTable input, DataTable output, Selection rows)
		{
			// The same table returns the selection unchanged without searching for a route.
			if (ReferenceEquals(input, output))
			{
				return rows;
			}

			IList<Edge> route;
			if (!GetRoute(input, output, null, out route))
			{
				// With no route, the result is an invalid empty selection marked as a broken
				// relation instead of null.
				return Selection.CreateInvalid(SelectionValidity.BrokenRelation, Selection.CreateEmpty());
			}

			if (route.Count == 0)
			{
				return rows;
			}

			foreach (Edge edge in route)
			{
				rows = edge.Translate(rows);
				// Stops at the first edge that gives null or an invalid selection, and returns it
				// as it is.
				if (rows == null || !rows.IsValid)
				{
					return rows;
				}
			}

			return rows;
		}

		#region ISerializable members

		/// <inheritdoc />
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			SerializeProperty(info, context, tables);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.GroupCollection, groupCollection);
			SerializeProperty(info, context, defaultTable);
			SerializeProperty(info, context, preferredSorting);
		}

		#endregion

		#region PrivateMethods

		#region Runtime properties

		private void InitRuntimeProperties(out RuntimeProperty<ImmutableSet<string>> tableNames)
		{
			CreateRuntimeProperty(PrivatePropertyNames.TableNames, out tableNames, TableNamesTrigger, TableNamesCompute);
		}

		#endregion

		private void ValidateName(string tableName)
		{
			string errorMessage;
			if (!NameString.IsValidUniqueNameFromNames(tableName, TableNames, out errorMessage))
			{
				var argumentException = new ArgumentException(Localization.Format("The name '{0}' is not a valid table name since {1}.", tableName, errorMessage));
				ExceptionHelper.SetUserMessage(argumentException, errorMessage, true);
				throw argumentException;
			}
		}

		/// <summary>
		/// The table is initialised and given its group, hierarchies and a default table inside a
		/// single transaction, after it has been added to the list.
		/// </summary>
		private DataTable Add(DataTable dataTable)
		{
			InternalTransaction(() =>
			{
				tables.Add(dataTable);
				dataTable.Initialize();
				groupCollection.TableAdded(dataTable);
				AddHierarchies(dataTable);
				SetNewDefaultTableIfNeeded();
			});
			return dataTable;
		}

		private void SetNewDefaultTableIfNeeded()
		{
			if (defaultTable.Value == null)
			{
				defaultTable.Value = GetNewDefaultTable();
			}
		}

		private DataTable GetNewDefaultTable()
		{
			if (tables.Count == 0)
			{
				return null;
			}
			// Prefers the first table shown in axis controls. If none is, the first table is used,
			// and null is returned when the collection is empty.
			return tables.FirstOrDefault(t => t.IncludeInAxisControls) ?? tables[0];
		}

		#endregion
	}
}
