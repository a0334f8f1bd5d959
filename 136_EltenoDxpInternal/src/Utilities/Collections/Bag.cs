using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Elteno.Dxp.Internal.Utilities.Collections
{
	/// <summary>
	/// Implements a multiset of elements.
	/// </summary>
	/// <typeparam name="T">The element type.</typeparam>
	[SuppressMessage("Microsoft.Usage", "CA2237:MarkISerializableTypesWithSerializable",
	  Justification="FindBugs says this should be serializable, however we don't need that for now.")]
	internal sealed class Bag<T> : LinearSearchDictionary<T, int>, IBag<T>
	{
		/// <summary>
		/// Creates a new bag with a default capacity.
		/// </summary>
		public Bag()
		{
		}

		/// <summary>
		/// Creates a new bag with a specified capacity.
		/// </summary>
		/// <param name="capacity">The capacity.</param>
		public Bag(int capacity)
		{
			// Only checked for being negative; the value is not otherwise used.
			Robustness.ValidateArgumentNotNegative("capacity", capacity);
		}

		/// <summary>
		/// Creates a new bag that contains the key/multiplicity pairs from the passed object
		/// </summary>
		/// <param name="dictionary">The dictionary.</param>
		public Bag(IDictionary<T, int> dictionary)
		{
			// Each pair goes in as its stored multiplicity; a key seen twice throws instead of
			// adding counts.
			foreach (KeyValuePair<T, int> pair in dictionary)
			{
				Add(pair);
			}
		}

		/// <summary>
		/// Creates a new Bag using the provided IEqualityComparer.
		/// </summary>
		/// <param name="comparer">The comparer.</param>
		public Bag(IEqualityComparer<T> comparer) : base(comparer)
		{
		}

		/// <summary>
		/// Creates a new Bag using the provided IEqualityComparer and provided capacity.
		/// </summary>
		/// <param name="capacity">The capacity.</param>
		/// <param name="comparer">The comparer.</param>
		public Bag(int capacity, IEqualityComparer<T> comparer)
			: base(comparer)
		{
			Robustness.ValidateArgumentNotNegative("capacity", capacity);
		}

		#region InsertDeleteAll
		/// <summary>
		/// Removes the items from the collection.
		/// </summary>
		/// <param name="items">The items.</param>
		public void RemoveAll(IEnumerable<T> items)
		{
			foreach (T t in items)
			{
				Remove(t);
			}
		}

		/// <summary>
		/// Removes the items from the collection.
		/// </summary>
		/// <param name="items">The items.</param>
		public void RemoveAll(IEnumerable items)
		{
			// Each element is cast to T; an element of any other type throws InvalidCastException
			// partway through.
			foreach (T t in items)
			{
				Remove(t);
			}
		}

		/// <summary>
		/// Adds the items into the collection.
		/// </summary>
		/// <param name="items">The items.</param>
		public void AddRange(IEnumerable<T> items)
		{
			foreach (T t in items)
			{
				Add(t);
			}
		}

		/// <summary>
		/// Adds the items into the collection.
		/// </summary>
		/// <param name="items">The items.</param>
		public void AddRange(IEnumerable items)
		{
			// Cast as in RemoveAll; items added before a bad element stay added.
			foreach (T t in items)
			{
				Add(t);
			}
		}
		#endregion

		#region ICollection<T> Members

		/// <summary>
		/// Count is the number of distinct items, not the sum of multiplicities.
		/// </summary>
		int ICollection<T>.Count
		{
			get { return Count; }
		}

		void ICollection<T>.Clear()
		{
			Clear();
		}

		#endregion

		#region IBag<T> Members

		/// <summary>
		/// Adds the specified item to the bag.
		/// If the bag already contains the item its
		/// multiplicity is increased by one.
		/// </summary>
		/// <param name="item">The item to add.</param>
		public void Add(T item)
		{
			int multiplicity;
			// A missing item leaves multiplicity at 0, so the first Add stores 1.
			TryGetValue(item, out multiplicity);
			this[item] = multiplicity + 1;
		}

		/// <summary>
		/// Returns true if the specified item is member
		/// of this set.
		/// </summary>
		/// <param name="item">The item to check.</param>
		/// <returns>True if the item is a member of this set.</returns>
		public bool Contains(T item)
		{
			return ContainsKey(item);
		}

		/// <summary>
		/// Copies all elements to an array.
		/// </summary>
		/// <param name="array">The destination.</param>
		/// <param name="arrayIndex">The index to start at.</param>
		public void CopyTo(T[] array, int arrayIndex)
		{
			// Copies each distinct item once, whatever its multiplicity.
			Keys.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Removes one occurrence of the specified item from the bag.
		/// </summary>
		/// <param name="item">The item to remove.</param>
		/// <returns>True if the item was present.</returns>
		public bool Remove(T item)
		{
			int multiplicity;
			if (TryGetValue(item, out multiplicity))
			{
				multiplicity--;
				// The entry is dropped at zero, so a stored multiplicity is always at least 1 and
				// Contains matches GetMultiplicity > 0.
				if (multiplicity == 0)
				{
					base.Remove(item);
				}
				else
				{
					this[item] = multiplicity;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Enumerates the bag.
		/// </summary>
		/// <returns>An enumerator that can be used enumerate the elements of this Bag.</returns>
		public IEnumerator<T> GetEnumerator()
		{
			// Each distinct item is enumerated once; multiplicities are not expanded.
			return Keys.GetEnumerator();
		}

		/// <summary>
		/// Enumerates the bag.
		/// </summary>
		/// <returns>An enumerator that can be used enumerate the elements of this Bag.</returns>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return Keys.GetEnumerator();
		}

		/// <summary>
		/// Returns the multiplicity (number of occurrences) of an item.
		/// </summary>
		/// <param name="item">The item to check</param>
		/// <returns>The number of times the item is present in the map.</returns>
		public int GetMultiplicity(T item)
		{
			int multiplicity;
			if (TryGetValue(item, out multiplicity))
			{
				return multiplicity;
			}
			return 0;
		}
		#endregion
	}
}
