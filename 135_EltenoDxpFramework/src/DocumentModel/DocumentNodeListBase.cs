using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// Base class for ordered collections of objects, which support undo/redo operations.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[ApiExtendable]
	[PersistenceVersion(2, 0)]
	public abstract class DocumentNodeListBase<T> : DocumentNode, IEnumerable<T>
	{
		/// <summary>
		/// All contents live in this undoable property. That keeps them out of garbage collection
		/// until cleared, and makes every change undoable.
		/// </summary>
		private readonly UndoableList<T> items;

		/// <summary>
		/// Standard constructor
		/// </summary>
		[ApiVersion("2.0")]
		protected DocumentNodeListBase()
		{
			// The field is bound to the Items property name. A subclass must not create another
			// property under that name.
			CreateProperty(PropertyNames.Items, out items);
		}

		#region Instance Properties

		/// <summary>
		/// Gets the number of items contained in this collection.
		/// </summary>
		[ApiVersion("2.0")]
		public int Count
		{
			get
			{
				// The hook runs before every read so a derived class can settle lazily pending
				// state before items are seen.
				OnAccessingItems();
				return items.Count;
			}
		}

		/// <summary>
		/// Gets the item at the given index.
		/// </summary>
		/// <param name="index"> The index of the item in this collection. </param>
		[ApiVersion("2.0")]
		public T this[int index]
		{
			get
			{
				OnAccessingItems();
				return items[index];
			}
		}

		#endregion

		#region Instance Methods

		/// <summary>
		/// Checks if the specified object is found in this collection.
		/// </summary>
		/// <param name="value"> The object to locate in this collection. </param>
		/// <returns> True if input value is an element of this collection, false otherwise. </returns>
		[ApiVersion("2.0")]
		public bool Contains(T value)
		{
			OnAccessingItems();
			return items.Contains(value);
		}

		/// <summary>
		/// Returns an enumerator that iterates through the elements of this collection.
		/// </summary>
		/// <returns> An IEnumerator that iterates through the elements of this collection. </returns>
		[ApiVersion("2.0")]
		public IEnumerator<T> GetEnumerator()
		{
			OnAccessingItems();
			return items.GetEnumerator();
		}

		[ApiVersion("2.0")]
		IEnumerator IEnumerable.GetEnumerator()
		{
			OnAccessingItems();
			return items.GetEnumerator();
		}

		/// <summary>
		/// Returns the index of the provided value in this collection.
		/// </summary>
		/// <param name="value"> The item for which to find the item's index. </param>
		/// <returns> The index of the item.</returns>
		[ApiVersion("2.0")]
		public int IndexOf(T value)
		{
			OnAccessingItems();
			return items.IndexOf(value);
		}

		/// <summary>
		/// Copies the elements of this collection to a new array.
		/// </summary>
		[ApiVersion("2.0")]
		public T[] ToArray()
		{
			OnAccessingItems();
			return items.ToArray();
		}

		/// <summary>
		/// Sets the item at the given index to the given value.
		/// </summary>
		/// <param name="index"> The index of the item in this collection. </param>
		/// <param name="item"> The object to put in the slot. </param>
		[ApiVersion("2.0")]
		protected void InternalSet(int index, T item)
		{
			// Write paths such as this one do not call OnAccessingItems; only the public read
			// members do.
			items[index] = item;
		}

		/// <summary>
		/// Copies the elements of this collection to an array, starting at a particular index.
		/// </summary>
		/// <param name="array"> The array to copy items to. </param>
		/// <param name="arrayIndex"> The index of the array where copying begins. </param>
		[ApiVersion("2.0")]
		protected void InternalCopyTo(T[] array, int arrayIndex)
		{
			items.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Adds an object to the end of this collection.
		/// </summary>
		/// <param name="item"> The object to add to this collection. </param>
		[ApiVersion("2.0")]
		protected internal void InternalAdd(T item)
		{
			items.Add(item);
		}

		/// <summary>
		/// Removes all items from this collection.
		/// </summary>
		/// <remarks>
		/// This method removes all items from this collection and clears undo history related to this collection.
		/// </remarks>
		[ApiVersion("2.0")]
		protected internal void InternalClear()
		{
			items.Clear();
		}

		/// <summary>
		/// Removes the first occurrence of the specified object from this collection.
		/// </summary>
		/// <param name="item"> The object to remove from this collection. </param>
		[ApiVersion("2.0")]
		protected internal bool InternalRemove(T item)
		{
			return items.Remove(item);
		}

		/// <summary>
		/// Removes all elements matching the provided predicate test.
		/// </summary>
		/// <param name="match"> A System.Predicate(T), which defines the conditions of the elements to remove. </param>
		internal void InternalRemoveAll(Predicate<T> match)
		{
			// Removes every item the predicate matches, as one change on the undoable list.
			items.RemoveAll(match);
		}

		internal IList<T> InternalItems
		{
			// Exposes the live undoable list itself, so changes made through it are recorded like
			// those made through the methods here.
			get { return items; }
		}

		/// <summary>
		/// Inserts an item into the collection at the specified index.
		/// </summary>
		/// <param name="index"> The index at which item should be inserted. </param>
		/// <param name="item"> The object to insert into the collection. </param>
		[ApiVersion("2.0")]
		protected void InternalInsert(int index, T item)
		{
			items.Insert(index, item);
		}

		/// <summary>
		/// Removes the item at the specified index from the collection.
		/// </summary>
		/// <param name="index"> The zero-based index of the element to remove. </param>
		[ApiVersion("2.0")]
		protected internal void InternalRemoveAt(int index)
		{
			items.RemoveAt(index);
		}

		/// <summary>
		/// Adds the elements of the specified collection to the end of the current collection.
		/// </summary>
		/// <param name="collection"> The collection that contains elements to add at the end of this collection. </param>
		[ApiVersion("2.0")]
		protected void InternalInsertRange(int index, IEnumerable<T> collection)
		{
			items.InsertRange(index, collection);
		}

		/// <summary>
		/// Removes a range of elements from this collection.
		/// </summary>
		/// <param name="index"> The start index of the range to remove. </param>
		/// <param name="count"> The number of elements to remove (starting from the specifed index). </param>
		[ApiVersion("2.0")]
		protected void InternalRemoveRange(int index, int count)
		{
			items.RemoveRange(index, count);
		}

		/// <summary>
		/// Removes all contents of this collection and copies the elements of the specified collection to the current collection.
		/// </summary>
		/// <param name="collection"> The collection containing the elements to replace with. </param>
		[ApiVersion("2.0")]
		protected internal void InternalReplaceAll(IEnumerable<T> collection)
		{
			items.ReplaceAll(collection);
		}

		/// <summary>
		/// Moves an item from a specified index to another index in the list.
		/// </summary>
		/// <param name="fromIndex"> Index of the item that is to be moved in the list. </param>
		/// <param name="toIndex"> Index of the location where the item is to be inserted in the list. </param>
		[ApiVersion("2.0")]
		protected void InternalMove(int fromIndex, int toIndex)
		{
			items.Move(fromIndex, toIndex);
		}

		/// <summary>
		/// Sorts the elements in the entire generic DocumentNodeList using the specified comparer.
		/// </summary>
		/// <param name="comparison"> The System.Comparison to use when comparing elements. </param>
		[ApiVersion("2.0")]
		protected void InternalSort(Comparison<T> comparison)
		{
			items.Sort(comparison);
		}

		/// <summary>
		/// Find, FindAll and InternalGetArray read the list directly and skip OnAccessingItems,
		/// unlike the public read members.
		/// </summary>
		internal T Find(Predicate<T> match)
		{
			return items.Find(match);
		}

		internal Collection<T> FindAll(Predicate<T> match)
		{
			return items.FindAll(match);
		}

		internal T[] InternalGetArray()
		{
			return items.ToArray();
		}

		/// <summary>
		/// When overridden in derived classes the derived class will remove any undoable versions of any items.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This method will be called when the <see cref="Items"/> property is about to be accessed giving the derived class the
		/// possibility of removing any undoable version that is not the result of an undo operation.
		/// </para>
		/// <para>
		/// An example of the need for this additional code could be if a derived class wanted to create a collection of tools,
		/// that should clean themselves when accessed, but do it in a lazy fashion. If many tools in the collection could change
		/// state when the collection is accessed, it is not efficient to access the Items property of this list, and then go through
		/// and activate each tool directly afterwards.
		/// </para>
		/// </remarks>
		[Protected]
		internal virtual void OnAccessingItems() { }

		#endregion

		/// <summary>
		/// Deserializes this class from a serialization stream.
		/// </summary>
		/// <param name="info"> The object that holds serialized data. </param>
		/// <param name="context"> An object that describes the source and the destination of the given serialized stream. </param>
		[ApiVersion("2.0")]
		protected DocumentNodeListBase(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Deserialization fills the same field that the default constructor would create, so
			// both paths end with one Items property.
			DeserializeProperty(info, context, PropertyNames.Items, out items);
		}

		/// <summary>
		/// Serializes the given instance to the given serialization stream.
		/// </summary>
		/// <param name="info"> The object to fill with data. </param>
		/// <param name="context"> An object that describes the source and the destination of the given serialized stream. </param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			// Persistence saving goes through a virtual hook so subclasses can write items
			// differently. Other serialization always writes the property as it is.
			if (context.IsPersistenceSerialization())
			{
				// The property name is passed so an override can write under the same name that
				// the deserializing constructor reads.
				SerializeItemsForPersistence(info, context, items.Name);
				return;
			}

			SerializeProperty(info, context, items);
		}

		internal virtual void SerializeItemsForPersistence(SerializationInfo info, StreamingContext context, string itemsPropertyName)
		{
			SerializeProperty(info, context, items);
		}

		#region PropertyNamesClass Class

		/// <summary>
		/// This class contains the list of names that correspond to the public properties in this class.
		/// </summary>
		[ApiVersion("2.0")]
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Property name of: Items
			/// </summary>
			[ApiVersion("2.0")]
			[ActionModsApi("2.0",
				ActionModsApproval.Approved,
				ActionModCapability.Functional,
				"Elteno.Dxp.Framework.DocumentModel.DocumentNode.PropertyNames",
				false)]
			public static readonly PropertyName Items = CreatePropertyName(nameof(Items));
		}
		#endregion
	}
}
