using System.Collections;
using System.Collections.Generic;

namespace Elteno.Dxp.Framework.ImmutableCollections
{
	/// <summary>
	/// A list that cannot be changed once created. It holds its own copy of the items given to
	/// the constructor, so later changes to the source do not show through.
	/// </summary>
	/// <typeparam name="T">The item type.</typeparam>
	public sealed class ImmutableList<T> : IReadOnlyList<T>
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

		/// <inheritdoc />
		public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)this.items).GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
	}
}
