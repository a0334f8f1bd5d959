using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.ObjectModel;
/* Elteno.Dxp.Internal.Utilities.Collections.MemoryOptimizedList.cs */

// =============================================================================
// MemoryOptimizedList.cs
// A replacement for .NET's generic List
// Much more memory efficient for small lists
// Except for implementation details, the behaviour is indentical to .NET's List
// =============================================================================

namespace Elteno.Dxp.Internal.Utilities.Collections
{
	/// <summary>
	/// A container similar to <see cref="List{T}"/> except smaller memory footprint for empty lists and small lists.
	/// Similar implementation to pre 2.0 List.
	/// This class is serializable if T is serializable.
	/// </summary>
	/// <typeparam name="T">Type of items to be held in list.</typeparam>
	[Serializable]
	internal sealed class MemoryOptimizedList<T> : IList<T>, IList
	{
		/// <summary>
		/// Growth runs 0 → 1 → 2 → 3 → 4 one slot at a time, then doubles up to 262144, then adds
		/// 262144 per step. For example, 4 → 8 → … → 262144 → 524288 → 786432.
		/// </summary>
		private const int InitialCapacity = 1;
		private const int LowerLimitForDoublingSize = 4;
		private const int UpperLimitForDoublingSize = 262144;
		private const int SizeAdditionForLargeList = 262144;

		private T[] values;
		private int valueCount;

		#region Static initializers
		// Used to avoid static initializer being always run.
		// http://blogs.msdn.com/suzcook/archive/2003/05/29/57143.aspx
		private static class StaticContentWrapper
		{
			/// <summary>
			/// This one shared zero-length array stands for every empty list, so an empty list
			/// allocates no array of its own.
			/// </summary>
			public static T[] emptyArray = new T[0];
		}
		#endregion

		#region Constructors

		internal MemoryOptimizedList()
		{
			values = StaticContentWrapper.emptyArray;
		}

		internal MemoryOptimizedList(int capacity)
		{
			// The message string is passed as the paramName argument of the exception.
			if (capacity < 0)
			{
				throw new ArgumentOutOfRangeException("Attempt to create an MemoryOptimizedList<T> with negative capacity");
			}
			if (capacity == 0)
			{
				values = StaticContentWrapper.emptyArray;
			}
			else
			{
				values = new T[capacity];
			}
		}

		internal MemoryOptimizedList(IEnumerable<T> initialValues)
			: this()
		{
			if (initialValues != null)
			{
				AddRange(initialValues);
			}
		}

		#endregion

		#region Capacity handling

		private void IncreaseCapacity()
		{
			var currentSize = values.Length;
			if (currentSize == 0)
			{
				// This is the first allocation after the shared empty array; the setter copies
				// nothing because valueCount is 0.
				Capacity = InitialCapacity;
			}
			else if (currentSize < LowerLimitForDoublingSize)
			{
				Capacity = currentSize + 1;
			}
			else if (currentSize < UpperLimitForDoublingSize)
			{
				Capacity = currentSize * 2;
			}
			else
			{
				Capacity = currentSize + SizeAdditionForLargeList;
			}
		}

		/// <summary>
		/// Exposes a read only copy of this container as a <see cref="ReadOnlyCollection{T}"/>.
		/// </summary>
		/// <returns>A read only copy of this container as a <see cref="ReadOnlyCollection{T}"/>.</returns>
		internal ReadOnlyCollection<T> AsReadOnly()
		{
			return new ReadOnlyCollection<T>(this);
		}

		#endregion Capacity handling

		#region Sorting

		/// <summary>
		/// Uses the default comparer to sort all values in this container.
		/// </summary>
		internal void Sort()
		{
			Sort(0, valueCount, null);
		}

		/// <summary>
		/// Uses the given comparer to sort all values in this container.
		/// </summary>
		/// <param name="comparer">The comparer to sort with.</param>
		internal void Sort(IComparer<T> comparer)
		{
			Sort(0, valueCount, comparer);
		}

		/// <summary>
		/// Sorts the values in the given range using the given comparer.
		/// </summary>
		/// <param name="index">Start index for sort.</param>
		/// <param name="count">Number of elements to sort.</param>
		/// <param name="comparer">Comparer to sort on. Can be null for default comparer.</param>
		internal void Sort(int index, int count, IComparer<T> comparer)
		{
			if ((index < 0) || (count < 0))
			{
				throw new ArgumentOutOfRangeException("Attempt to sort with negative index or count");
			}
			// This is written as a subtraction so that index + count cannot overflow. For example,
			// with valueCount 5, index 3 and count 3 it throws, since 5 − 3 < 3.
			if (valueCount - index < count)
			{
				throw new ArgumentException("Attempt to sort outside valid range");
			}
			// Only the first valueCount slots are sorted; spare capacity never takes part. A null
			// comparer means the default comparer.
			Array.Sort(values, index, count, comparer);
		}

		#endregion

		#region Accessors and misc

		internal int Capacity
		{
			get
			{
				return values.Length;
			}
			set
			{
				// A value of 0 with valueCount 0 passes the check but allocates nothing, so the
				// current array is kept.
				if (value != values.Length)
				{
					if (value < valueCount)
					{
						throw new ArgumentOutOfRangeException("Attempt to set Capacity lower that the current item count");
					}
					else if (value > 0)
					{
						var newArray = new T[value];
						if (valueCount > 0)
						{
							Array.Copy(values, newArray, valueCount);
						}
						values = newArray;
					}
				}
			}
		}

		/// <summary>
		/// Returns the contents of the list as an array. 
		/// </summary>
		/// <returns>An array with the contents of the list.</returns>
		internal T[] ToArray()
		{
			var result = new T[valueCount];
			Array.Copy(values, result, valueCount);
			return result;
		}

		/// <summary>
		/// Append a number of objects to the end of this list.
		/// </summary>
		/// <param name="valuesToAdd">An IEnumerable containing values to append.</param>
		internal void AddRange(IEnumerable<T> valuesToAdd)
		{
			if (valuesToAdd == null)
			{
				throw new ArgumentException("AddRange called with null parameter");
			}
			if (valuesToAdd is ICollection<T> collection)
			{
				var count = collection.Count;
				if (count > 0)
				{
					if (valueCount + count > values.Length)
					{
						// The capacity grows to exactly the needed size here, not by the usual
						// growth steps.
						Capacity = valueCount + count;
					}

					// The items are copied into a temporary array first because ICollection.CopyTo
					// can only write starting at index 0 of a fresh array.
					var arrayToAdd = new T[count];
					collection.CopyTo(arrayToAdd, 0);
					arrayToAdd.CopyTo(values, valueCount);
					valueCount += count;
				}
			}
			else
			{
				foreach (var item in valuesToAdd)
				{ 
					Add(item);
				}
			}
		}

		/// <summary>
		/// Find item in list for which <paramref name="match"/> returns true.
		/// </summary>
		/// <param name="match">The predicate to use.</param>
		/// <returns>Index of the found item.</returns>
		internal int FindIndex(Predicate<T> match)
		{
			return FindIndex(0, valueCount, match);
		}
		/// <summary>
		/// Find item in list for which <paramref name="match"/> returns true but only from position <paramref name="startIndex"/> to the end of the list.
		/// </summary>
		/// <param name="startIndex">Start index to search from.</param>
		/// <param name="match">The predicate to use.</param>
		/// <returns>Index of the found item.</returns>
		internal int FindIndex(int startIndex, Predicate<T> match)
		{
			return FindIndex(startIndex, valueCount - startIndex, match);
		}
		/// <summary>
		/// Find item in list for which <paramref name="match"/> returns true but only from position <paramref name="startIndex"/> up to <paramref name="startIndex"/> + <paramref name="count"/>.
		/// </summary>
		/// <param name="startIndex">Start index to search from.</param>
		/// <param name="count">Number of values to search.</param>
		/// <param name="match">The predicate to use.</param>
		/// <returns>Index of the found item.</returns>
		internal int FindIndex(int startIndex, int count, Predicate<T> match)
		{
			if (startIndex > valueCount || startIndex < 0)
			{
				throw new ArgumentOutOfRangeException("startIndex is not within the number of values in the list");
			}
			// This is written as a subtraction to avoid overflow; startIndex + count must not
			// exceed valueCount.
			if (count < 0 || startIndex > valueCount - count)
			{
				throw new ArgumentOutOfRangeException("(startIndex + count) is higher than the number of values in the list");
			}
			if (match == null)
			{
				throw new ArgumentException("match is null");
			}
			var endIndex = startIndex + count;
			for (var i = startIndex; i < endIndex; i++)
			{
				if (match(values[i]))
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Checks if list contains any value for which <paramref name="match"/> is true.
		/// </summary>
		/// <param name="match">The predicate to use.</param>
		/// <returns>True if list contains match.</returns>
		internal bool Exists(Predicate<T> match)
		{
			return FindIndex(match) != -1;
		}

		#endregion

		#region IList<T> Members

		public int IndexOf(T item)
		{
			// The search covers only the occupied part of the array, so leftover default values in
			// spare slots never match.
			return Array.IndexOf<T>(values, item, 0, valueCount);
		}

		public void Insert(int index, T item)
		{
			// Negative indexes are not checked here; a negative index fails later inside the array
			// access.
			if (index > valueCount)
			{
				throw new ArgumentOutOfRangeException("Attempt to insert a value outside the valid range");
			}

			// Increase capacity if needed
			if (valueCount == values.Length)
			{
				IncreaseCapacity();
			}

			// Insert into array. Shift all items after the insertion point.
			if (index < valueCount) 
			{
				Array.Copy(values, index, values, index + 1, valueCount - index);
			}
			values[index] = item;
			valueCount++;
		}

		public void RemoveAt(int index)
		{
			if (index >= valueCount)
			{
				throw new ArgumentOutOfRangeException("Attempt to remove a value outside the valid range");
			}
			valueCount--;
			if (index < valueCount)
			{
				Array.Copy(values, index + 1, values, index, valueCount - index);
			}
			if (valueCount == 0)
			{
				// When the list becomes empty it releases its array and goes back to the shared
				// empty one.
				values = StaticContentWrapper.emptyArray;
			}
			else
			{
				// The vacated slot is cleared so the array does not keep a reference to the
				// removed item.
				values[valueCount] = default;
			}
		}

		public T this[int index]
		{
			get
			{
				// Only the upper bound is checked; a negative index reaches the array and throws
				// IndexOutOfRangeException there.
				if (index >= valueCount)
				{
					throw new ArgumentOutOfRangeException("Index out of range in MemoryOptimizedList<T>");
				}
				return values[index];
			}
			set
			{
				if (index >= valueCount)
				{
					throw new ArgumentOutOfRangeException("Index out of range in MemoryOptimizedList<T>");
				}
				values[index] = value;
			}
		}

		#endregion

		#region ICollection<T> Members

		public void Add(T item)
		{
			// Increase capacity if needed
			if (valueCount == values.Length)
			{
				IncreaseCapacity();
			}
			// Add value
			values[valueCount++] = item;
		}


		public void Clear()
		{
			if (valueCount > 0)
			{
				// The array is cleared so it holds no references, but its capacity is kept; only
				// RemoveAt goes back to the empty array.
				Array.Clear(values, 0, valueCount);
				valueCount = 0;
			}
		}

		public bool Contains(T item)
		{
			// Try to avoid overhead of EqualityComparer for trivial types
			if ((object)item == null)
			{
				for (var i = 0; i < valueCount; i++)
				{
					if ((object)values[i] == null)
					{
						return true;
					}
				}
				return false;
			}
			else
			{
				var c = EqualityComparer<T>.Default;
				for (var i = 0; i < valueCount; i++)
				{
					if (c.Equals(values[i], item))
					{
						return true;
					}
				}
				return false;
			}
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			Array.Copy(values, 0, array, arrayIndex, valueCount);
		}

		public int Count
		{
			get
			{
				return valueCount;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		public bool Remove(T item)
		{
			var index = IndexOf(item);
			if (index >= 0)
			{
				RemoveAt(index);
				return true;
			}
			return false;
		}

		#endregion

		#region IEnumerable<T> Members

		//Explicit enumerator creation
		public IEnumerator<T> GetEnumerator()
		{
			// The enumerator takes the current array and count at creation. Later changes to the
			// list are not detected, and a write into an existing slot may still be seen.
			return new Enumerator(values, valueCount);
		}

		#endregion

		#region Enumerator

		internal struct Enumerator : IEnumerator<T>
		{
			private T[] array;
			private T currentValue;
			private int valueCount;
			private int currentIndex;

			internal Enumerator(T[] array, int valueCount)
			{
				this.array = array;
				this.valueCount = valueCount;
				currentIndex = -1;
				currentValue = default;
			}

			public T Current
			{
				get
				{
					return currentValue;
				}
			}

			public void Dispose()
			{
			}

			object IEnumerator.Current
			{
				get
				{
					return Current;
				}
			}

			public bool MoveNext()
			{
				if (++currentIndex < valueCount)
				{
					currentValue = array[currentIndex];
					return true;
				}
				return false;
			}

			public void Reset()
			{
				currentIndex = -1;
			}
		}
		#endregion Enumerator

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return new Enumerator(values, valueCount);
		}

		#endregion

		#region IList Members

		public int Add(object value)
		{
			Add((T)value);
			return valueCount - 1;
		}

		public bool Contains(object value)
		{
			return Contains((T)value);
		}

		public int IndexOf(object value)
		{
			return IndexOf((T)value);
		}

		public void Insert(int index, object value)
		{
			Insert(index, (T)value);
		}

		public bool IsFixedSize
		{
			get
			{
				return false;
			}
		}

		public void Remove(object value)
		{
			Remove((T)value);
		}

		void IList.RemoveAt(int index)
		{
			RemoveAt(index);
		}

		object IList.this[int index]
		{
			get
			{
				return this[index];
			}
			set
			{
				this[index] = (T)value;
			}
		}

		#endregion

		#region ICollection Members

		public void CopyTo(Array array, int index)
		{
			// This throws InvalidCastException unless array is really a T[].
			CopyTo((T[])array, index);
		}

		public bool IsSynchronized
		{
			get
			{
				return false;
			}
		}

		public object SyncRoot
		{
			get
			{
				return this;
			}
		}

		#endregion
	}
}
