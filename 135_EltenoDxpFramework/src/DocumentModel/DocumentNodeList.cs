using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// Represents an ordered collection of objects, which supports undo/redo operations.
	/// </summary>
	/// <remarks>
	/// This class uses a property named Items to store the contained objects in a undoable memory.
	/// Due to this mechanism the objects of this collection can never be garbage collected.
	/// However, the collection can be cleared to release any embedded resources of the items.
	/// </remarks>
	[Serializable]
	[ApiVersion("2.0")]
	[ApiExtendable]
	[PersistenceVersion(2, 0)]
	public abstract class DocumentNodeList<T> : DocumentNodeListBase<T>, IList<T>
	{
		/// <summary>
		/// Constructor
		/// </summary>
		[ApiVersion("2.0")]
		protected DocumentNodeList()
		{
		}

		/// <summary>
		/// Deserializes a document node from a stream.
		/// </summary>
		/// <param name="info"> Serialization info. </param>
		/// <param name="context"> Serialization context. </param>
		[ApiVersion("2.0")]
		protected DocumentNodeList(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Returns or sets the item at the given index.
		/// </summary>
		/// <param name="index"> The index of the item in this collection. </param>
		[ApiVersion("2.0")]
		public new T this[int index]
		{
			// Reads go through the base indexer, so OnAccessingItems runs before the item is
			// returned; writes skip that hook and go straight to the undoable list.
			get { return base[index]; }
			// Assignment goes through the undoable list, so replacing an item can be undone like
			// any other change.
			set { InternalSet(index, value); }
		}

		#region Instance Methods

		/// <summary>
		/// Adds an object to the end of this collection.
		/// </summary>
		/// <param name="item"> The object to add to this collection. </param>
		[ApiVersion("2.0")]
		public void Add(T item)
		{
			// Items are kept in the undoable Items property, so an added object stays reachable
			// from undo history until the collection is cleared.
			InternalAdd(item);
		}

		/// <summary>
		/// Inserts an item into the collection at the specified index.
		/// </summary>
		/// <param name="index"> The index at which item should be inserted. </param>
		/// <param name="item"> The object to insert into the collection. </param>
		[ApiVersion("2.0")]
		public void Insert(int index, T item)
		{
			InternalInsert(index, item);
		}

		/// <summary>
		/// Removes all items from this collection.
		/// </summary>
		/// <remarks>
		/// This method removes all items from this collection and clears undo history related to this collection.
		/// </remarks>
		[ApiVersion("2.0")]
		public void Clear()
		{
			// Clearing also drops undo history for this collection, so earlier changes to it can
			// no longer be undone afterwards.
			InternalClear();
		}

		/// <summary>
		/// Removes the first occurrence of the specified object from this collection.
		/// </summary>
		/// <param name="item"> The object to remove from this collection. </param>
		[ApiVersion("2.0")]
		public bool Remove(T item)
		{
			// Only the first equal occurrence is removed; the result is false when nothing matched
			// and the list is left unchanged.
			return InternalRemove(item);
		}

		/// <summary>
		/// Removes the item at the specified index from the collection.
		/// </summary>
		/// <param name="index"> The zero-based index of the element to remove. </param>
		[ApiVersion("2.0")]
		public void RemoveAt(int index)
		{
			InternalRemoveAt(index);
		}

		/// <summary>
		/// Adds the elements of the specified collection to the end of the current collection.
		/// </summary>
		/// <param name="collection"> The collection that contains elements to add at the end of this collection. </param>
		[ApiVersion("2.0")]
		public void AddRange(IEnumerable<T> collection)
		{
			// Appending is an insert at the current Count, so AddRange and InsertRange share one
			// code path. Count runs OnAccessingItems first.
			InternalInsertRange(Count, collection);
		}

		/// <summary>
		/// Inserts the elements of the specified collection into the current collection at the specified index.
		/// </summary>
		/// <param name="index"> The index at which the new elements should be inserted. </param>
		/// <param name="collection"> The collection containing the elements to insert. </param>
		[ApiVersion("2.0")]
		public void InsertRange(int index, IEnumerable<T> collection)
		{
			InternalInsertRange(index, collection);
		}

		/// <summary>
		/// Removes a range of elements from this collection.
		/// </summary>
		/// <param name="index"> The start index of the range to remove. </param>
		/// <param name="count"> The number of elements to remove (starting from the specifed index). </param>
		[ApiVersion("2.0")]
		public void RemoveRange(int index, int count)
		{
			InternalRemoveRange(index, count);
		}

		/// <summary>
		/// Removes all contents of this collection and copies the elements of the specified collection to the current collection.
		/// </summary>
		/// <param name="collection"> The collection containing the elements to replace with. </param>
		[ApiVersion("2.0")]
		public void ReplaceAll(IEnumerable<T> collection)
		{
			// The replacement is done by the undoable list in one call rather than as a Clear
			// followed by adds, so undo history is not cleared the way Clear clears it.
			InternalReplaceAll(collection);
		}

		/// <summary>
		/// Moves an item from a specified index to another index in the list.
		/// </summary>
		/// <param name="fromIndex"> Index of the item that is to be moved in the list. </param>
		/// <param name="toIndex"> Index of the location where the item is to be inserted in the list. </param>
		[ApiVersion("2.0")]
		public void Move(int fromIndex, int toIndex)
		{
			// Moving an item onto its own index would change nothing, so the call returns early
			// and no undoable change is recorded.
			if (fromIndex == toIndex) return;
			InternalMove(fromIndex, toIndex);
		}

		/// <summary>
		/// Sorts the elements in the entire generic DocumentNodeList using the specified comparer.
		/// </summary>
		/// <param name="comparison"> The System.Comparison to use when comparing elements. </param>
		internal void Sort(Comparison<T> comparison)
		{
			// Internal only, because a sort reorders the whole list in one undoable step.
			InternalSort(comparison);
		}

		#endregion

		#region IList<T> Members

		[ApiVersion("2.0")]
		void ICollection<T>.CopyTo(T[] array, int arrayIndex)
		{
			InternalCopyTo(array, arrayIndex);
		}

		[ApiVersion("2.0")]
		bool ICollection<T>.IsReadOnly
		{
			// Always false: every mutating member of IList is supported here.
			get { return false; }
		}

		[ApiVersion("5.0.0")]
		bool ICollection<T>.Contains(T item)
		{
			// The explicit members forward to the base methods, so OnAccessingItems still runs
			// when callers reach them through the interfaces.
			return Contains(item);
		}

		[ApiVersion("5.0.0")]
		int IList<T>.IndexOf(T item)
		{
			return IndexOf(item);
		}

		[ApiVersion("5.0.0")]
		int ICollection<T>.Count
		{
			get { return Count; }
		}
		#endregion
	}
}
