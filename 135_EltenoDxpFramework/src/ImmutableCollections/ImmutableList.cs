using System;
using System.Collections;
using System.Collections.Generic;

namespace Elteno.Dxp.Framework.ImmutableCollections
{
	/// <summary>
	/// A list that cannot be changed once created. It holds its own copy of the items given to
	/// the constructor, so later changes to the source do not show through.
	/// </summary>
	/// <typeparam name="T">The item type.</typeparam>
	[Serializable]
	[Elteno.Dxp.Framework.Persistence.PersistenceVersion(1, 0)]
	public sealed class ImmutableList<T> : IReadOnlyList<T>, IList<T>, IList
	{
		private readonly T[] items;

		/// <summary>
		/// An empty list.
		/// </summary>
		public static readonly ImmutableList<T> Empty = new ImmutableList<T>(new T[0]);

		/// <summary>
		/// Creates an immutable list holding a copy of the given items, in their order.
		/// </summary>
		/// <param name="items">The items to hold.</param>
		public ImmutableList(IEnumerable<T> items)
		{
			this.items = new List<T>(items).ToArray();
		}

		/// <summary>
		/// Creates an immutable list holding the given items, in their order.
		/// </summary>
		/// <param name="items">The items to hold.</param>
		public ImmutableList(params T[] items)
			: this((IEnumerable<T>)items)
		{
		}

		/// <summary>
		/// Gets a builder that starts with the items of this list.
		/// </summary>
		public ImmutableListBuilder<T> ToBuilder() => new ImmutableListBuilder<T>(this.items);

		/// <summary>
		/// Gets whether the list holds no items.
		/// </summary>
		public bool IsEmpty => this.items.Length == 0;

		/// <summary>
		/// Gets whether the list holds exactly one item.
		/// </summary>
		public bool IsSingle => this.items.Length == 1;

		/// <summary>
		/// Gets the number of items.
		/// </summary>
		public int Count => this.items.Length;

		/// <summary>
		/// Gets the item at the given index.
		/// </summary>
		public T this[int index] => this.items[index];

		/// <summary>
		/// Tells whether the list holds the given item.
		/// </summary>
		public bool Contains(T item) => this.IndexOf(item) >= 0;

		/// <summary>
		/// Gets the index of the first occurrence of the given item, or -1.
		/// </summary>
		public int IndexOf(T item) => System.Array.IndexOf(this.items, item);

		/// <summary>
		/// Finds an item in a list sorted by the given comparer, by binary search. Returns the
		/// item's index, or a negative number when the item is not in the list.
		/// </summary>
		public int IndexOfSortedList(T item, IComparer<T> comparer) => System.Array.BinarySearch(this.items, item, comparer);

		/// <inheritdoc />
		public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)this.items).GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

		// The list interfaces let the list be passed where a read-only IList is read; every
		// change through them is refused.
		T IList<T>.this[int index] { get => this.items[index]; set => throw ReadOnly(); }

		bool ICollection<T>.IsReadOnly => true;

		void IList<T>.Insert(int index, T item) => throw ReadOnly();

		void IList<T>.RemoveAt(int index) => throw ReadOnly();

		void ICollection<T>.Add(T item) => throw ReadOnly();

		void ICollection<T>.Clear() => throw ReadOnly();

		bool ICollection<T>.Remove(T item) => throw ReadOnly();

		/// <summary>
		/// Copies the items into <paramref name="array"/>, starting at <paramref name="arrayIndex"/>.
		/// </summary>
		public void CopyTo(T[] array, int arrayIndex) => this.items.CopyTo(array, arrayIndex);

		object IList.this[int index] { get => this.items[index]; set => throw ReadOnly(); }

		bool IList.IsReadOnly => true;

		bool IList.IsFixedSize => true;

		int IList.Add(object value) => throw ReadOnly();

		void IList.Clear() => throw ReadOnly();

		bool IList.Contains(object value) => value is T item ? this.Contains(item) : value == null && this.Contains(default(T));

		int IList.IndexOf(object value) => value is T item ? this.IndexOf(item) : -1;

		void IList.Insert(int index, object value) => throw ReadOnly();

		void IList.Remove(object value) => throw ReadOnly();

		void IList.RemoveAt(int index) => throw ReadOnly();

		int ICollection.Count => this.items.Length;

		bool ICollection.IsSynchronized => false;

		object ICollection.SyncRoot => this.items.SyncRoot;

		void ICollection.CopyTo(System.Array array, int index) => this.items.CopyTo(array, index);

		private static System.NotSupportedException ReadOnly() => new System.NotSupportedException("The list cannot be changed.");
	}
}
