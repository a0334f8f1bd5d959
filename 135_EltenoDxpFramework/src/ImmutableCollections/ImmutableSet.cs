using System;
using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Framework.ImmutableCollections
{
	/// <summary>
	/// A set that cannot be changed once created. It holds its own copy of the items given to the
	/// constructor, so later changes to the source do not show through.
	/// </summary>
	/// <typeparam name="T">The item type.</typeparam>
	[Serializable]
	[Elteno.Dxp.Framework.Persistence.PersistenceVersion(1, 0)]
	public sealed class ImmutableSet<T> : IImmutableSet<T>
	{
		private readonly HashSet<T> items;

		/// <summary>
		/// An empty set.
		/// </summary>
		public static readonly ImmutableSet<T> Empty = new ImmutableSet<T>();

		/// <summary>
		/// Creates an empty set.
		/// </summary>
		public ImmutableSet()
		{
			this.items = new HashSet<T>();
		}

		/// <summary>
		/// Creates a set of the given items.
		/// </summary>
		/// <param name="items">The items to hold.</param>
		public ImmutableSet(IEnumerable<T> items)
		{
			this.items = new HashSet<T>(items);
		}

		/// <summary>
		/// Creates a set of the given items, compared with the given comparer.
		/// </summary>
		/// <param name="items">The items to hold.</param>
		/// <param name="comparer">The comparer of the items.</param>
		public ImmutableSet(IEnumerable<T> items, IEqualityComparer<T> comparer)
		{
			this.items = new HashSet<T>(items, comparer);
		}

		/// <summary>
		/// Gets the number of items.
		/// </summary>
		public int Count => this.items.Count;

		/// <summary>
		/// Tells whether the set holds the given item.
		/// </summary>
		public bool Contains(T item) => this.items.Contains(item);

		/// <summary>
		/// Tells whether this set and the given items hold the same items.
		/// </summary>
		public bool SetEquals(IEnumerable<T> other) => this.items.SetEquals(other);

		/// <summary>
		/// Tells whether this set and the given items have an item in common.
		/// </summary>
		public bool Overlaps(IEnumerable<T> other) => this.items.Overlaps(other);

		/// <summary>
		/// Tells whether every item of this set is among the given items.
		/// </summary>
		public bool IsSubsetOf(IEnumerable<T> other) => this.items.IsSubsetOf(other);

		/// <summary>
		/// Tells whether every one of the given items is in this set.
		/// </summary>
		public bool IsSupersetOf(IEnumerable<T> other) => this.items.IsSupersetOf(other);

		/// <inheritdoc />
		public IEnumerator<T> GetEnumerator() => this.items.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
	}
}
