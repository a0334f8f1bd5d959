using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Application.Properties;

namespace Elteno.Dxp.Application.Filters
{
	/// <summary>
	/// A node that contains a collection of filters and subgroups.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Filters are stabilized using <see cref="FilterHandle"/>, while groups are 
	/// <see cref="DocumentNodeContainer{T}">DocumentNodes</see>.
	/// </para>
	/// </remarks>
	[PersistenceVersion(2, 0)]
	[Serializable]
	[ApiVersion("2.0")]
	public abstract class FilterGroup : FilterGroupItem
	{
		/// <summary>
		/// Undoable, so expanding or collapsing takes part in undo and redo.
		/// </summary>
		private readonly UndoableProperty<bool> expanded;

		private readonly FilterGroupItemCollection items;

		/// <summary>
		/// PropertyNames for <see cref="FilterGroup"/>.
		/// </summary>
		/// <seealso cref="DocumentNode.DeclareProperties(PropertyNameCollection)"/>
		[ApiVersion("2.0")]
		public abstract new class PropertyNames : FilterGroupItem.PropertyNames
		{
			/// <summary>
			/// The property name for <see cref="FilterGroup.Name"/>.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Name = DocumentNode.PropertyNames.CreatePropertyName("Name");

			/// <summary>
			/// The property name for <see cref="FilterGroup.Expanded"/>.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Expanded = DocumentNode.PropertyNames.CreatePropertyName("Expanded");
		}

		private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName Items = DocumentNode.PropertyNames.CreatePropertyName("Items");
		}

		/// <summary>
		/// Gets the name of the <see cref="FilterGroup"/>.
		/// </summary>
		[ApiVersion("2.0")]
		public abstract string Name { get; }

		/// <summary>
		/// Deserialization constructor.
		/// Called by the .NET serialization code.
		/// </summary>
		protected FilterGroup(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Order and property names must match GetObjectData for persisted documents to load.
			DeserializeProperty(info, context, PropertyNames.Expanded, out expanded);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Items, out items);
		}

		/// <summary>
		/// Handles serialization of the <see cref="DocumentNode"/>.
		/// Called by the .NET serialization code.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, expanded);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Items, items);
		}

		/// <summary>
		/// New groups start expanded.
		/// </summary>
		internal FilterGroup()
			: this(true)
		{ }

		[DoNotUseOutsideAssembly]
		internal FilterGroup(bool expanded)
		{
			CreateProperty(PropertyNames.Expanded, out this.expanded, expanded);
			CreateReadOnlyProperty(PrivatePropertyNames.Items, new FilterGroupItemCollection(), out items);
		}

		/// <summary>
		/// Get an object of the specified type, or null if no such object is present in the document.
		/// </summary>
		/// <seealso cref="DocumentNode.GetService(Type)"/>
		protected override object GetService(Type serviceType)
		{
			if (serviceType == typeof(FilterGroup))
			{
				return this;
			}
			return base.GetService(serviceType);
		}

		/// <summary>
		/// Internal event handler implementation.
		/// </summary>
		/// <remarks>
		/// Derived classes should override this method and delegate event handling to event
		/// handler objects.
		/// </remarks>
		/// <param name="eventManager">The internal event manager.</param>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);
			// Watches FilterReference on any FilterHandle below Items so handles whose filter is
			// cleared are dropped.
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, FilterReferenceChanged, Trigger.CreateSubTreeTrigger(Items, typeof(FilterHandle), FilterHandle.PropertyNames.FilterReference));
		}

		private void FilterReferenceChanged(DocumentNode node, PropertyName name)
		{
			FilterHandle filterHandle = node as FilterHandle;
			// A handle with no filter is removed, so FilterHandles never yields a null reference
			// from this path.
			if (filterHandle != null && filterHandle.FilterReference == null)
			{
				Items.Remove(filterHandle);
			}
		}

		/// <summary>
		/// Gets the filter panel.
		/// </summary>
		[ApiVersion("2.0")]
		public FilterPanel Panel
		{
			get
			{
				// Null when the group is not under a FilterPanel.
				return Context.GetAncestor<FilterPanel>();
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the filter group element is expanded.
		/// </summary>
		[ApiVersion("2.0")]
		public bool Expanded
		{
			get
			{
				return expanded.Value;
			}
			set
			{
				expanded.Value = value;
			}
		}

		/// <summary>
		/// Gets a list of the <see cref="FilterHandle"/>s contained within the group.
		/// </summary>
		[ApiVersion("2.0")]
		public IEnumerable<FilterHandle> FilterHandles
		{
			get
			{
				foreach (FilterGroupItem item in Items)
				{
					FilterHandle filterHandle = item as FilterHandle;
					if (filterHandle != null)
					{
						yield return filterHandle;
					}
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the filter group element has no items in it.
		/// </summary>
		[ApiVersion("2.0")]
		public bool IsEmpty
		{
			get
			{
				return Items.Count == 0;
			}
		}

		/// <summary>
		/// Gets the items (filter handles and groups) contained within the group.
		/// </summary>
		[ApiVersion("2.0")]
		public FilterGroupItemCollection Items
		{
			get
			{
				return items;
			}
		}

		/// <summary>
		/// Adds the filter to the group.
		/// </summary>
		/// <remarks>
		/// If the filter is already added to the group it will be added once more, so using this
		/// method consecutively may result in several filter handles being added.
		/// 
		/// For example <c>group.Add(filter); group.Add(filter);</c> will add the same filter twice.
		/// </remarks>
		/// <param name="filter">The filter.</param>
		[ApiVersion("2.0")]
		public FilterHandle Add(Filter filter)
		{
			Robustness.ValidateArgumentNotNull("filter", filter);
			FilterHandle filterHandle = new FilterHandle(filter);
			Items.Add(filterHandle);
			return filterHandle;
		}

		/// <summary>
		/// Removes the first occurrence of the filter from the group.
		/// </summary>
		/// <param name="filter">The filter.</param>
		[ApiVersion("2.0")]
		public void Remove(Filter filter)
		{
			Robustness.ValidateArgumentNotNull("filter", filter);
			FilterHandle filterHandle = FindFilter(filter);
			if (filterHandle != null)
			{
				Items.Remove(filterHandle);
			}
		}

		/// <summary>
		/// Removes all child <see cref="FilterHandle"/>s from the group.
		/// </summary>
		[ApiVersion("2.0")]
		public void ClearFilters()
		{
			// Filters are copied to a list first because Remove changes Items while FilterHandles
			// is still enumerating it.
			Transactions.ExecuteTransaction(delegate
			{
				List<Filter> list = new List<Filter>();
				foreach (FilterHandle filterHandle in FilterHandles)
				{
					list.Add(filterHandle.FilterReference);
				}
				foreach (Filter item in list)
				{
					Remove(item);
				}
			});
		}

		/// <summary>
		/// Gets the filter with the given name.
		/// </summary>
		[ApiVersion("2.0")]
		public FilterHandle GetFilter(string name)
		{
			// Throws for null or empty names; returns the first handle whose filter has the name,
			// or null.
			Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
			foreach (FilterHandle filterHandle in FilterHandles)
			{
				if (filterHandle.FilterReference.Name == name)
				{
					return filterHandle;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		[ApiVersion("2.0")]
		public override string ToString()
		{
			return Resources.FilterGroupDisplayName + Resources.ColonWithSpaceStringForDisplay + Name;
		}

		/// <summary>
		/// Sorts the contained filters and filter groups by name - ascending.
		/// </summary>
		[ApiVersion("2.0")]
		public void SortMembersAscending()
		{
			Transactions.ExecuteTransaction(delegate
			{
				Items.Sort(delegate(FilterGroupItem a, FilterGroupItem b)
				{
					// Items are either FilterHandle or FilterGroup; any other item type would fail
					// the cast.
					string value2 = ((a is FilterHandle) ? ((FilterHandle)(object)a).FilterReference.Name : ((FilterGroup)(object)a).Name);
					string value = ((b is FilterHandle) ? ((FilterHandle)(object)b).FilterReference.Name : ((FilterGroup)(object)b).Name);
					// Numeric-aware comparison, so a name with 2 sorts before one with 10.
					return Localization.CompareNumericStrings(value2, value);
				});
			});
		}

		/// <summary>
		/// Sorts the contained filters and filter groups by name - descending.
		/// </summary>
		[ApiVersion("2.0")]
		public void SortMembersDescending()
		{
			Transactions.ExecuteTransaction(delegate
			{
				Items.Sort(delegate(FilterGroupItem a, FilterGroupItem b)
				{
					string value = ((a is FilterHandle) ? ((FilterHandle)(object)a).FilterReference.Name : ((FilterGroup)(object)a).Name);
					string value2 = ((b is FilterHandle) ? ((FilterHandle)(object)b).FilterReference.Name : ((FilterGroup)(object)b).Name);
					// Descending order comes from swapping the arguments of the same comparison.
					return Localization.CompareNumericStrings(value2, value);
				});
			});
		}

		[DoNotUseOutsideAssembly]
		[Protected]
		internal void Add(FilterGroup group, int index)
		{
			Robustness.ValidateArgumentNotNull("group", group);
			// Only table groups may hold subgroups, which keeps nesting to one level.
			if (!(this is TableGroup))
			{
				throw new InvalidOperationException("Nested groups are not supported.");
			}
			// Groups in any other node state are silently not inserted.
			if (group.InternalNodeState == Framework.DocumentModel.InternalNodeState.New || group.InternalNodeState == Framework.DocumentModel.InternalNodeState.Detached)
			{
				Items.Insert(index, group);
			}
		}

		internal FilterGroup FindGroup(FilterGroup group)
		{
			foreach (FilterGroupItem item in Items)
			{
				FilterGroup filterGroup = item as FilterGroup;
				// Matches by reference and returns the same instance, or null.
				if (filterGroup != null && item == group)
				{
					return filterGroup;
				}
			}
			return null;
		}

		internal FilterHandle FindFilter(Filter filter)
		{
			Robustness.ValidateArgumentNotNull("filter", filter);
			foreach (FilterHandle filterHandle in FilterHandles)
			{
				if (filterHandle.FilterReference == filter)
				{
					return filterHandle;
				}
			}
			return null;
		}

		internal bool HasFilter(Filter filter)
		{
			Robustness.ValidateArgumentNotNull("filter", filter);
			foreach (FilterHandle filterHandle in FilterHandles)
			{
				// Compares by name, unlike FindFilter, so a different filter with the same name
				// counts as present.
				if (filterHandle.FilterReference.Name == filter.Name)
				{
					return true;
				}
			}
			return false;
		}
	}
}
