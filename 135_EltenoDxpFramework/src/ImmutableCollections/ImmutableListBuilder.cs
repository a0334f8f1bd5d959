using System.Collections;
using System.Collections.Generic;

namespace Elteno.Dxp.Framework.ImmutableCollections
{
	/// <summary>
	/// Collects items in order and then builds an <see cref="ImmutableList{T}"/> of them.
	/// </summary>
	/// <typeparam name="T">The item type.</typeparam>
	public sealed class ImmutableListBuilder<T> : IReadOnlyList<T>
	{
		private readonly List<T> items;

		/// <summary>
		/// Creates an empty builder.
		/// </summary>
		public ImmutableListBuilder()
		{
			this.items = new List<T>();
		}

		/// <summary>
		/// Creates an empty builder with room for the given number of items.
		/// </summary>
		/// <param name="capacity">The expected number of items.</param>
		public ImmutableListBuilder(int capacity)
		{
			this.items = new List<T>(capacity);
		}

		/// <summary>
		/// Creates a builder that starts with the given items.
		/// </summary>
		/// <param name="items">The first items.</param>
		public ImmutableListBuilder(IEnumerable<T> items)
		{
			this.items = new List<T>(items);
		}

		/// <summary>
		/// Creates a builder that starts with the given items.
		/// </summary>
		/// <param name="items">The first items.</param>
		public ImmutableListBuilder(params T[] items)
			: this((IEnumerable<T>)items)
		{
		}

		/// <summary>
		/// Gets the number of items added so far.
		/// </summary>
		public int Count => this.items.Count;

		/// <summary>
		/// Gets or replaces the item at the given index.
		/// </summary>
		public T this[int index]
		{
			get => this.items[index];
			set => this.items[index] = value;
		}

		/// <summary>
		/// Adds an item at the end.
		/// </summary>
		public void Add(T item) => this.items.Add(item);

		/// <summary>
		/// Adds the given items at the end, in their order.
		/// </summary>
		public void AddRange(IEnumerable<T> items) => this.items.AddRange(items);

		/// <summary>
		/// Removes the first occurrence of the given item; tells whether it was there.
		/// </summary>
		public bool Remove(T item) => this.items.Remove(item);

		/// <summary>
		/// Tells whether the given item has been added.
		/// </summary>
		public bool Contains(T item) => this.items.Contains(item);

		/// <summary>
		/// Builds an immutable list of the items added so far.
		/// </summary>
		public ImmutableList<T> Build() => new ImmutableList<T>(this.items);

		/// <inheritdoc />
		public IEnumerator<T> GetEnumerator() => this.items.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
	}
}
