using System.Collections;
using System.Collections.Generic;

namespace Elteno.Dxp.Framework.ImmutableCollections
{
	/// <summary>
	/// Collects distinct items and then builds an <see cref="ImmutableSet{T}"/> of them.
	/// </summary>
	/// <typeparam name="T">The item type.</typeparam>
	public sealed class ImmutableSetBuilder<T> : IReadOnlyCollection<T>
	{
		private readonly HashSet<T> items;

		/// <summary>
		/// Creates an empty builder.
		/// </summary>
		public ImmutableSetBuilder()
		{
			this.items = new HashSet<T>();
		}

		/// <summary>
		/// Creates an empty builder that compares items with the given comparer.
		/// </summary>
		public ImmutableSetBuilder(IEqualityComparer<T> comparer)
		{
			this.items = new HashSet<T>(comparer);
		}

		/// <summary>
		/// Gets the number of items added so far.
		/// </summary>
		public int Count => this.items.Count;

		/// <summary>
		/// Adds an item; returns false when it was there already.
		/// </summary>
		public bool Add(T item) => this.items.Add(item);

		/// <summary>
		/// Adds the given items.
		/// </summary>
		public void AddRange(IEnumerable<T> items) => this.items.UnionWith(items);

		/// <summary>
		/// Tells whether the given item has been added.
		/// </summary>
		public bool Contains(T item) => this.items.Contains(item);

		/// <summary>
		/// Builds an immutable set of the items added so far.
		/// </summary>
		public ImmutableSet<T> Build() => new ImmutableSet<T>(this.items, this.items.Comparer);

		/// <inheritdoc />
		public IEnumerator<T> GetEnumerator() => this.items.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
	}
}
