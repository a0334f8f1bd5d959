using System.Collections.Generic;

namespace Elteno.Dxp.Internal.Utilities.Collections
{
	/// <summary>
	/// Implements an unordered set of distinct elements.
	/// </summary>
	/// <typeparam name="T">The element type.</typeparam>
	public class Set<T> : HashSet<T>, IImmutableSet<T>
	{
		/// <summary>
		/// Creates a new empty set.
		/// </summary>
		public Set()
		{
		}

		/// <summary>
		/// Creates a new empty set that compares elements with the given comparer.
		/// </summary>
		/// <param name="comparer">The equality comparer.</param>
		public Set(IEqualityComparer<T> comparer)
			: base(comparer)
		{
		}

		/// <summary>
		/// Creates a new set holding the distinct elements of the given sequence.
		/// </summary>
		/// <param name="items">The elements.</param>
		public Set(IEnumerable<T> items)
			: base(items)
		{
		}

		/// <summary>
		/// Creates a new set holding the distinct elements of the given sequence, compared with the given comparer.
		/// </summary>
		/// <param name="items">The elements.</param>
		/// <param name="comparer">The equality comparer.</param>
		public Set(IEnumerable<T> items, IEqualityComparer<T> comparer)
			: base(items, comparer)
		{
		}

		/// <summary>
		/// Adds each of the given elements that the set does not hold yet.
		/// </summary>
		/// <param name="items">The elements to add.</param>
		public void AddRange(IEnumerable<T> items)
		{
			UnionWith(items);
		}

		/// <summary>
		/// Removes one element, whichever the set yields first, and returns it.
		/// </summary>
		/// <returns>The removed element.</returns>
		/// <exception cref="System.InvalidOperationException">The set is empty.</exception>
		public T RemoveOne()
		{
			using (Enumerator enumerator = GetEnumerator())
			{
				if (!enumerator.MoveNext())
				{
					throw new System.InvalidOperationException("The set is empty.");
				}

				T item = enumerator.Current;
				Remove(item);
				return item;
			}
		}

		/// <summary>
		/// A new set holding the elements of both sets.
		/// </summary>
		public static Set<T> operator +(Set<T> left, Set<T> right)
		{
			Set<T> result = new Set<T>(left, left.Comparer);
			result.UnionWith(right);
			return result;
		}

		/// <summary>
		/// A new set holding the elements of <paramref name="left"/> that are not in <paramref name="right"/>.
		/// </summary>
		public static Set<T> operator -(Set<T> left, Set<T> right)
		{
			Set<T> result = new Set<T>(left, left.Comparer);
			result.ExceptWith(right);
			return result;
		}
	}
}
