using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Application.Visuals.Maps
{
	//
	// Summary:
	//     Represents a collection of references to tables used for a geocoding column mapping.
	[Serializable]
	[PersistenceVersion(14, 0)]
	[ApiVersion("6.5.0")]
	public sealed class GeocodingTableReferenceCollection : DocumentNode, System.Collections.Generic.IEnumerable<GeocodingTableReference>, System.Collections.IEnumerable
	{
		//
		// Summary:
		//     Provides names for all properties of the Elteno.Dxp.Application.Visuals.Maps.GeocodingTableReferenceCollection
		//     class.
		[ApiVersion("6.5.0")]
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			//
			// Summary:
			//     The item property name.
			[ApiVersion("6.5.0")]
			public static readonly PropertyName Items;

			static PropertyNames()
			{
				Items = DocumentNode.PropertyNames.CreatePropertyName("Items");
			}

			protected PropertyNames()
			{
			}
		}

		/// <summary>
		/// Undoable list, so Add, Remove, Clear and ReplaceAll take part in the document's undo
		/// history.
		/// </summary>
		private readonly UndoableList<GeocodingTableReference> items;

		//
		// Summary:
		//     Gets the number of table references in the collection.
		public int Count
		{
			[ApiVersion("6.5.0")]
			get
			{
				return items.Count;
			}
		}

		//
		// Summary:
		//     Gets the table reference at the specified index.
		public GeocodingTableReference this[int index]
		{
			[ApiVersion("6.5.0")]
			get
			{
				return items[index];
			}
		}

		internal GeocodingTableReferenceCollection()
		{
			// Registering the list as the Items property lets document triggers and serialization
			// find it by that name.
			CreateProperty(Elteno.Dxp.Application.Visuals.Maps.GeocodingTableReferenceCollection.PropertyNames.Items, out items);
		}

		private GeocodingTableReferenceCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Restores the same Items property that GetObjectData writes; the two must keep using
			// one property name.
			DeserializeProperty(info, context, Elteno.Dxp.Application.Visuals.Maps.GeocodingTableReferenceCollection.PropertyNames.Items, out items);
		}

		//
		// Summary:
		//     Removes all tables from the collection.
		[ApiVersion("6.5.0")]
		public void Clear()
		{
			items.Clear();
		}

		//
		// Summary:
		//     Adds the specified data table to the collection.
		//
		// Parameters:
		//   dataTable:
		//     The data table.
		[ApiVersion("6.5.0")]
		public void Add(DataTable dataTable)
		{
			Robustness.ValidateArgumentNotNull("dataTable", dataTable);
			// A table may appear only once; a second Add of the same table throws rather than
			// adding a duplicate.
			if (Contains(dataTable))
			{
				throw new InvalidOperationException("Data table already exists in this collection.");
			}
			items.Add(GeocodingTableReference.Create(dataTable));
		}

		//
		// Summary:
		//     Adds the specified library item to the collection. This method creates a table
		//     reference so the table can be added to the analysis automatically when it is used
		//     in the visualization.
		//
		// Parameters:
		//   libraryItem:
		//     The library item.
		[ApiVersion("6.5.0")]
		public void Add(LibraryItem libraryItem)
		{
			Robustness.ValidateArgumentNotNull("libraryItem", libraryItem);
			// Builds a library-only reference with no table, which is checked to be an SBDF file
			// before it is added.
			Add(new LibraryEntry(libraryItem));
		}

		//
		// Summary:
		//     Adds a table with a link to the library to the collection. This method creates
		//     a table reference to the table and a library reference to the library.
		//
		// Parameters:
		//   dataTable:
		//     The data table.
		//
		//   libraryItem:
		//     The library item.
		[ApiVersion("6.5.0")]
		public void Add(DataTable dataTable, LibraryItem libraryItem)
		{
			Robustness.ValidateArgumentNotNull("dataTable", dataTable);
			Robustness.ValidateArgumentNotNull("libraryItem", libraryItem);
			// Links a table and its library source in one reference; the table's ExternalId must
			// match the library item's id.
			Add(dataTable, new LibraryEntry(libraryItem));
		}

		//
		// Summary:
		//     Removes the specified table from the collection
		//
		// Parameters:
		//   dataTable:
		//     The data table.
		//
		// Returns:
		//     Returns true if the table is removed, otherwise returns false.
		[ApiVersion("6.5.0")]
		public bool Remove(DataTable dataTable)
		{
			Robustness.ValidateArgumentNotNull("dataTable", dataTable);
			// Table-only and linked references are both found here, since the match is on the
			// table alone.
			int index = IndexOf(dataTable);
			if (index < 0)
			{
				return false;
			}
			items.RemoveAt(index);
			return true;
		}

		//
		// Summary:
		//     Removes the table with a reference to the specified library item from the collection.
		//
		// Parameters:
		//   libraryItem:
		//     The library item.
		//
		// Returns:
		//     Returns true if the table is removed, otherwise returns false.
		[ApiVersion("6.5.0")]
		public bool Remove(LibraryItem libraryItem)
		{
			Robustness.ValidateArgumentNotNull("libraryItem", libraryItem);
			// Matches on library id only, so a reference that holds a table as well as the library
			// link is also removed.
			return Remove(new LibraryEntry(libraryItem));
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		//
		// Summary:
		//     Gets an enumerator that iterates over the collection.
		//
		// Returns:
		//     An enumerator that iterates over the collection.
		[ApiVersion("6.5.0")]
		public System.Collections.Generic.IEnumerator<GeocodingTableReference> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		internal void Add(DataTable table, LibraryEntry entry)
		{
			Robustness.ValidateArgumentNotNull("table", table);
			Robustness.ValidateArgumentNotNull("entry", entry);
			if (Contains(table))
			{
				throw new InvalidOperationException("Data table already exists in the collection.");
			}
			// Library ids are unique too, so one library item cannot back two references.
			if (Contains(entry.Id))
			{
				throw new InvalidOperationException("The library reference already exists in the collection.");
			}
			items.Add(GeocodingTableReference.Create(table, entry));
		}

		internal void Add(LibraryEntry entry)
		{
			Robustness.ValidateArgumentNotNull("entry", entry);
			if (Contains(entry.Id))
			{
				throw new InvalidOperationException("The library reference already exists in the collection.");
			}
			items.Add(GeocodingTableReference.Create(entry));
		}

		internal bool Contains(DataTable table)
		{
			if (table == null)
			{
				return false;
			}
			// References without a table are skipped, so a library-only entry never matches a
			// table.
			foreach (GeocodingTableReference item in this)
			{
				if (item.HasTableReference && object.Equals(table, item.DataTableReference))
				{
					return true;
				}
			}
			return false;
		}

		internal bool Contains(Guid libraryId)
		{
			// Guid.Empty is never treated as a stored id, so it always reports false.
			if (libraryId == Guid.Empty)
			{
				return false;
			}
			foreach (GeocodingTableReference item in this)
			{
				if (item.HasLibraryReference && object.Equals(libraryId, item.LibraryId))
				{
					return true;
				}
			}
			return false;
		}

		[DoNotUseOutsideAssembly]
		internal System.Collections.Generic.IEnumerable<DataTable> GetTables()
		{
			using System.Collections.Generic.IEnumerator<GeocodingTableReference> enumerator = GetEnumerator();
			// Lazy iterator over the live list; changing the collection while enumerating it may
			// fail.
			while (enumerator.MoveNext())
			{
				GeocodingTableReference current = enumerator.Current;
				if (current.HasTableReference)
				{
					yield return current.DataTableReference;
				}
			}
		}

		[DoNotUseOutsideAssembly]
		internal int IndexOf(DataTable item)
		{
			for (int i = 0; i < items.Count; i++)
			{
				GeocodingTableReference geocodingTableReference = items[i];
				// No HasTableReference check here. With a null item, a library-only reference
				// (null table) matches and its index is returned.
				if (object.Equals(geocodingTableReference.DataTableReference, item))
				{
					return i;
				}
			}
			return -1;
		}

		[DoNotUseOutsideAssembly]
		internal int IndexOf(Guid libraryId)
		{
			// The empty guid never matches, which keeps the IndexOf(Guid) removals below from
			// taking an arbitrary entry.
			if (libraryId == Guid.Empty)
			{
				return -1;
			}
			for (int i = 0; i < items.Count; i++)
			{
				GeocodingTableReference geocodingTableReference = items[i];
				if (geocodingTableReference.HasLibraryReference && object.Equals(geocodingTableReference.LibraryId, libraryId))
				{
					return i;
				}
			}
			return -1;
		}

		[DoNotUseOutsideAssembly]
		internal void InitializeFromPre65(GeocodingTableReferenceCollection other)
		{
			System.Collections.Generic.List<GeocodingTableReference> list = new System.Collections.Generic.List<GeocodingTableReference>();
			foreach (GeocodingTableReference item in other)
			{
				// Each reference is duplicated so that this collection does not share nodes with
				// the other document tree.
				GeocodingTableReference geocodingTableReference = item.Duplicate();
				list.Add(geocodingTableReference);
			}
			// Replaces the whole content in one step instead of adding items one by one.
			items.ReplaceAll(list);
		}

		internal bool Remove(LibraryEntry entry)
		{
			Robustness.ValidateArgumentNotNull("entry", entry);
			// Only the first match is removed; the Add checks keep library ids unique, so there is
			// at most one.
			int index = IndexOf(entry.Id);
			if (index < 0)
			{
				return false;
			}
			items.RemoveAt(index);
			return true;
		}

		internal bool Remove(Guid libraryId)
		{
			int index = IndexOf(libraryId);
			if (index < 0)
			{
				return false;
			}
			items.RemoveAt(index);
			return true;
		}

		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);
			// Runs after any reference's table link changes, for example when the table it pointed
			// to leaves the analysis.
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteWithoutView, RemoveRemovedTables, Trigger.CreateSubTreeTrigger(this, typeof(GeocodingTableReference), GeocodingTableReference.PropertyNames.DataTableReference));
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, items);
		}

		private void RemoveRemovedTables(DocumentNode changedNode, PropertyName propertyName)
		{
			GeocodingTableReference geocodingTableReference = (GeocodingTableReference)changedNode;
			// A reference left with neither a table nor a library link can no longer be resolved
			// and is dropped. One that still has a library link is kept, so the table can be added
			// again later.
			if (!geocodingTableReference.HasTableReference && !geocodingTableReference.HasLibraryReference)
			{
				items.Remove(geocodingTableReference);
			}
		}
	}
}
