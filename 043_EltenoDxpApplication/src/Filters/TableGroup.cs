namespace Elteno.Dxp.Application.Filters
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.Expressions;
	using Elteno.Dxp.Data.Selections;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Internal.Utilities.Collections;

/// <summary>
	/// Represents a group of filters.
	/// Synchronized with the data table. Note that a group that does not include all columns in a table can potentially remove existing filters when 
	/// calling <see cref="SynchronizeFilterHandles"/>
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 10)]
	public sealed class TableGroup : FilterGroup
	{

/// <summary>
/// The group's Name is read from the data table, so a rename of the table must raise a Name change
/// on this group; the trigger follows whichever table the DataTable property currently refers to.
/// </summary>
static readonly StatelessDependencyDeclarer TableNameTrigger = delegate(DocumentNode node) {
				return Trigger.CreateMutablePropertyTrigger<DataTable>(node, PrivatePropertyNames.DataTableReference, TableNameReferenceTrigger);
			};

		static readonly ReferenceTriggerDeclarer<DataTable> TableNameReferenceTrigger = delegate(DataTable dataTable) {
			return Trigger.CreatePropertyTrigger(dataTable, Elteno.Dxp.Data.DataTable.PropertyNames.Name);
		};

        /// <summary>
        /// Fires when filters are added to or removed from the collection, not when a single filter
        /// changes its own state.
        /// </summary>
        static readonly ReferenceTriggerDeclarer<FilterCollection> FilterCollectionChangedReferenceTrigger =
			delegate(FilterCollection filterCollection) {
        	return Trigger.CreatePropertyTrigger(filterCollection, DocumentNodeListBase<Filter>.PropertyNames.Items);
			};

		readonly UndoableCrossReferenceProperty<FilterCollection> filterCollection;
		readonly UndoableProperty<bool> autoSynchronizeFilters;
		readonly UndoableCrossReferenceProperty<DataTable> dataTable;

		internal TableGroup(FilterCollection filterCollection)
		{
			CreateProperty(PropertyNames.FilterCollectionReference, out this.filterCollection, filterCollection);
			CreateProperty(PropertyNames.AutoSynchronizeFilters, out this.autoSynchronizeFilters, true);
			// The table is copied from the filter collection at creation; later changes go through
			// FilterCollectionReference, which copies it again.
			CreateProperty(PrivatePropertyNames.DataTableReference, out this.dataTable, filterCollection.DataTableReference);
			InitRuntimeProperties();
		}

		void InitRuntimeProperties()
		{
			CreateEventRelay(FilterGroup.PropertyNames.Name, TableNameTrigger);
		}

		/// <summary>
		/// Properties are read back by name, so their order here need not match GetObjectData.
		/// </summary>
		TableGroup(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.AutoSynchronizeFilters, out this.autoSynchronizeFilters);
			DeserializeProperty(info, context, PropertyNames.FilterCollectionReference, out this.filterCollection);
			
			//V2.0 (with PersistenceVersion 2.0) did not store a reference to a DataTable, that was instead found from
			//the FilterCollectionReference
			//V2.0, PersistenceVersion 2.1 stored a reference to a DataTable
			if (GetPersistedVersion(info, context, typeof(TableGroup)).Equals(new PersistenceVersionAttribute(2, 0)))
				{
					// Data persisted as version 2.0 has no stored table, so it is taken from the
					// filter collection; this needs the filter collection to be deserialized
					// first, as it is above.
					CreateProperty(PrivatePropertyNames.DataTableReference, out this.dataTable, this.FilterCollectionReference.DataTableReference);
				}
			else
				{
					DeserializeProperty(info, context, PrivatePropertyNames.DataTableReference, out this.dataTable);
				}

			// Runtime relays are not persisted and must be set up again after deserialization, as
			// in the other constructor.
			InitRuntimeProperties();
		}

		/// <summary>
		/// Called by the framework when serializing this node.
		/// </summary>
		/// <remarks>
		/// Inheritors should call the base implementation first when serializing their own properties. Deserialization order
		/// can be controlled by changing the order in which base members are called. The derived class constructor should call
		/// this constructor in its base.
		/// </remarks>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, this.filterCollection);
			SerializeProperty(info, context, this.autoSynchronizeFilters);
			SerializeProperty(info, context, this.dataTable);
		}

		/// <summary>
		/// Returns the hame of the associated DataTable.
		/// </summary>
		[ApiVersion("2.0")]
		public override string Name
		{
			get
			{
				// Returns null rather than throwing while no table is set.
				if(DataTableReference == null)
					return null;
				return DataTableReference.Name;
			}
		}

		/// <summary>
		/// Gets the subgroups belonging to this filter group.
		/// </summary>
		[ApiVersion("2.0")]
		public IEnumerable<FilterSubGroup> SubGroups
		{
			get
			{
				foreach(FilterGroupItem item in Items)
				{
					FilterSubGroup subGroup = item as FilterSubGroup;
					if(subGroup != null)
					{
						yield return subGroup;
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the filter collection associated with this group.
		/// </summary>
		/// <remarks>
		/// This method sets or gets the filter collection of this group and modifies the scope of the filter group  
		/// if applicable.
		/// If the filter collection is set, the data table reference is updated to reflect the data table of the filter collection.
		/// </remarks>
		[ApiVersion("2.0")]
		public FilterCollection FilterCollectionReference
		{
			get
			{
				return this.filterCollection.Value;
			}
			internal set
			{
				// Setting null keeps the previous table reference, so the two can then disagree.
				this.filterCollection.Value = value;
				if (value != null)
				{
					DataTableReference = value.DataTableReference;
				}
			}
		}

		/// <summary>
		/// Gets or sets whether to automatically synchronize filters with filter in the corresponding data table.
		/// This setting is respected when synchronizing the filter handles.
		/// </summary>
		/// <remarks>
		/// If automaticall synchronization is activated, filters are synchronized every time the content of the 
		/// FilterHandleList changes (for example, by addition to or removal from the list, whereas changes to a handle
		/// that is already part of the list are not synchronized automatically).
		/// <para>
		/// The default value is <c>true</c>.
		/// </para>
		/// <para>
		/// This setting allows developers to control when filter handles are synchronized with filters.
		/// In most cases, setting this to false can improve performance if multiple filters are synchronized at the 
		/// same time. For instance, consider that default, when sorting the handles in this group by the 
		/// <see cref="FilterHandle.DataColumnReference"/>, the filter group sorting is synchronized each time a filter is added. 
		/// Furthermore, each addition triggers a change event to the <see cref="TableGroup.FilterCollectionReference"/> - the filter collection -
		/// which is typically used for rendering the filter panel, thus even more filters are re-added, but no sorting takes place (due to the
		/// fact that this change doesn't regard the filter handles). Setting this value to false should not have any other ramifications (the
		/// filter group may contain filters for columns that don't exist in the data table and/or that are not included in the filter collection,
		/// which is something that is not allowed otherwise, but the filter group should be cleaned out manually by the 
		/// <see cref="SynchronizeFilterHandles"/> method).
		/// </para>
		/// </remarks>
		[ApiVersion("2.0")]
		public bool AutoSynchronizeFilters
		{
			get
			{
				return this.autoSynchronizeFilters.Value;
			}
			set
			{
				this.autoSynchronizeFilters.Value = value;
			}
		}


		/// <summary>
		/// Stored in the transaction context rather than a field, so the flag lasts only for the
		/// current transaction and is never persisted or undone.
		/// </summary>
		private bool IsSynchronizing
		{
			get
			{
				bool isSynchronizing;
				if (TransactionContext.TryGetInfo<bool>(this, "IsSynchronizing", out isSynchronizing))
				{
					return isSynchronizing;
				}
				return false;
			}
			set
			{
				TransactionContext.SetInfo<bool>(this, "IsSynchronizing", value);
			}
		}

		/// <summary>
		/// Creates a new subgroup.
		/// </summary>
		/// <param name="name">The name of the new subgroup.</param>
		/// <returns>The new subgroup.</returns>
		[ApiVersion("2.0")]
		public FilterSubGroup AddNewSubGroup(string name)
		{
			// Items.Count counts filter handles as well as subgroups, so the new subgroup goes at
			// the very end of all items.
			return InsertNewSubGroup(name, Items.Count);
		}

		/// <summary>
		/// Creates a new subgroup in the specified location.
		/// </summary>
		/// <param name="name">The name of the new subgroup.</param>
		/// <param name="index">The index at which to insert the new subgroup (range: <c>0 &lt;= index &lt;= </c><see cref="TableGroup.SubGroups"/>.<c>Count</c>).</param>
		/// <returns>The new subgroup.</returns>
		[ApiVersion("2.0")]
		public FilterSubGroup InsertNewSubGroup(string name, int index)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
			// The upper bound is inclusive: index may equal Items.Count to append.
			Robustness.ValidateArgumentIndex("index", Items.Count + 1, index);
			// Names are unique with an ordinal, case-sensitive comparison, so "A" and "a" may both
			// exist.
			if(new List<FilterSubGroup>(this.TableGroup.SubGroups).Find(delegate(FilterSubGroup group) { return String.Equals(name, group.Name, StringComparison.Ordinal); }) != null)
			{
				throw new ArgumentException(Localization.FormatInvariant("The group name '{0}' is not unique.", name));
			}
			FilterSubGroup subGroup = new FilterSubGroup(name);
			Add(subGroup, index);
			return subGroup;
		}

		/// <summary>
		/// Removes the specified subgroup from the group.
		/// </summary>
		/// <param name="subGroup">The subgroup to remove.</param>
		/// <exception cref="ArgumentNullException"><paramref name="subGroup"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentException"><paramref name="subGroup"/> is not empty.</exception>
		[ApiVersion("2.0")]
		public void Remove(FilterSubGroup subGroup)
		{
			Robustness.ValidateArgumentNotNull("subGroup", subGroup);
			// Only empty subgroups can be removed, so handles are never dropped by this call; move
			// them out first.
			if (!subGroup.IsEmpty)
			{
				throw new ArgumentException("Specified group is not empty: " + subGroup.Name);
			}
			FilterGroup group = FindGroup(subGroup);
			if (group != null)
			{
				Items.Remove(group);
			}
		}

		/// <summary>
		/// Removes all subgroups from the group.
		/// </summary>
		[ApiVersion("2.0")]
		public void ClearSubGroups()
		{
			// Runs as one transaction so removing all subgroups is a single undoable step; a
			// non-empty subgroup makes Remove throw partway through.
			Transactions.ExecuteTransaction(delegate()
         {
            List<FilterSubGroup> groups = new List<FilterSubGroup>();	// create a copy to avoid changing state while iterating
            foreach (FilterSubGroup item in SubGroups)
            {
                groups.Add(item);
            }
            foreach (FilterSubGroup group in groups)
            {
                Remove(group);
            }
         });
		}

		/// <summary>
		/// Gets subgroup with the specified name.
		/// </summary>
		/// <param name="name">The name to search for.</param>
		/// <returns>The subgroup with specified name.</returns>
		[ApiVersion("2.0")]
		public FilterSubGroup GetSubGroup(string name)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
			foreach (FilterSubGroup g in SubGroups)
			{
				// Uses the same ordinal comparison as the uniqueness check in InsertNewSubGroup.
				if (g.Name == name)
				{
					return g;
				}
			}
			return null;
		}

		internal DataTable DataTableReference
		{
			get
			{
				return dataTable.Value;
			}
			set
			{
				dataTable.Value = value;
			}
		}

		/// <summary>
		/// Searches this group first, then each subgroup in order; the first match wins, and only
		/// one level of subgroups is searched.
		/// </summary>
		internal FilterHandle GetFilterRecursive(string name)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
			if (GetFilter(name) != null)
			{
				return GetFilter(name);
			}
			foreach (FilterGroup group in SubGroups)
			{
				if (group.GetFilter(name) != null)
				{
					return group.GetFilter(name);
				}
			}
			return null;
		}

		/// <summary>
		/// Synchronizes filters with filter in the corresponding data table.
		/// </summary>
		internal void SynchronizeFilterHandles()
		{
			// Guards against re-entry, since adding filters below changes the filter collection,
			// which raises FilterCollectionChanged again.
			if (IsSynchronizing)
			{
				return;
			}
			IsSynchronizing = true;
			// Makes the collection's item list consistent before it is read, so the handles are
			// matched against current filters.
			FilterCollectionReference.EnsureInvariantHolds(Elteno.Dxp.Framework.DocumentModel.DocumentNodeListBase<Filter>.PropertyNames.Items);
			IList<FilterHandle> handles = ListAllFilterHandles();
			// A group with no handles anywhere is filled with one handle per filter, in collection
			// order.
			if (handles.Count == 0)
			{
				foreach (Filter f in FilterCollectionReference)
				{
					Add(f);
				}
			}
			else
			{
				foreach (FilterHandle handle in handles)
				{
					// Detached handles are skipped and keep their old filter reference.
					if (handle.IsAttached)
					{
						DataColumn column = handle.DataColumnReference;
						if (column == null)
						{
							// A handle with no column of its own falls back to the column of the
							// filter it points at.
							column = FilterHandle.GetColumnForFilter(handle.FilterReference);
						}
						if (column != null)
						{
							if (FilterCollection.CanShowFilter(column))
							{
								Filter filter;
								// Reuses the column's existing filter, creating one only when the
								// column has none, so each column keeps at most one filter.
								if (!FilterCollectionReference.TryGetFilter(column, out filter))
								{
									filter = FilterCollectionReference.AddNewFilter(column);
								}
								handle.FilterReference = filter;
							}
						}
					}
				}
			}
			// If anything above throws, the flag stays set for the rest of the transaction and
			// further synchronization is skipped.
			IsSynchronizing = false;
		}

		/// <summary>
		/// Returns a new list of direct handles followed by subgroup handles, so callers can change
		/// the group while iterating it.
		/// </summary>
		internal IList<FilterHandle> ListAllFilterHandles()
		{
			IList<FilterHandle> allHandles = new List<FilterHandle>();
			foreach (FilterHandle h in FilterHandles)
			{
				allHandles.Add(h);
			}
			foreach (FilterSubGroup sub in SubGroups)
			{
				foreach (FilterHandle h in sub.FilterHandles)
				{
					allHandles.Add(h);
				}
			}
			return allHandles;
		}

        /// <summary>
        /// Called by the framework to let the node declare internal event handlers
        /// associated with this node type.
        /// </summary>
        /// <param name="eventManager">The event manager to use when declaring handlers.</param>
        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);

            // Deferred, so the handler runs once after the change instead of once per single item
            // change.
            eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, FilterCollectionChanged,
                Trigger.CreateMutablePropertyTrigger<FilterCollection>(this, PropertyNames.FilterCollectionReference,
                    FilterCollectionChangedReferenceTrigger));
        }

        void FilterCollectionChanged(DocumentNode changedNode, PropertyName propertyName)
        {
            if (this.IsSynchronizing || FilterCollectionReference == null)
            {
                return;
            }
            // Re-points existing handles first, so the mapped-column set built below reflects
            // current filters.
            SynchronizeFilterHandles();
            //don't want to synchronize the filter group if we are in the process of disposing the TableGroup
            if (AutoSynchronizeFilters && FilterCollectionReference != null)
            {
                IList<FilterHandle> handles = ListAllFilterHandles();
                // Collects columns already shown by some handle, so that a filter is added at most
                // once, for columns not yet shown.
                Set<DataColumn> mappedColumns = new Set<DataColumn>();
                foreach (FilterHandle handle in handles)
                {
                    if (handle.IsAttached && handle.FilterReference != null)
                    {
                        DataColumn column = FilterHandle.GetColumnForFilter(handle.FilterReference);
                        if (column != null)
                        {
                            mappedColumns.Add(column);
                        }
                    }
                }
                foreach (Filter f in FilterCollectionReference)
                {
                    DataColumn column = FilterHandle.GetColumnForFilter(f);
                    if (column != null && !mappedColumns.Contains(column))
                    {
                        // A filter whose column cannot be resolved is never added here.
                        Add(f);
                    }
                }
            }
        }

		/// <summary>
		/// Defines the property names of <c>TableGroup</c>.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : FilterGroup.PropertyNames
		{
			/// <summary>
			/// Protects class from being instantiated.
			/// </summary>
			protected PropertyNames() { }

			/// <summary>
			/// The filter collection associated with the group.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName FilterCollectionReference = CreatePropertyName("FilterCollection");

			/// <summary>
			/// Whether filters are synchronized automatically.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName AutoSynchronizeFilters = CreatePropertyName("AutoSynchronizeFilters");
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames() { }

			public static readonly PropertyName DataTableReference = CreatePropertyName("DataTable");
		}

	}
}
