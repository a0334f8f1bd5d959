using System;
using System.Collections;
using System.Collections.Generic;

namespace Elteno.Dxp.Internal.Utilities.Collections
{
	/// <summary>
	/// An <see cref="IList{T}"/> over an array. Indexing an array through IList&lt;T&gt; goes
	/// through the runtime's slow array interface stubs; this sealed class indexes the array
	/// directly, so the sorters wrap arrays that reach them as lists.
	/// </summary>
	internal sealed class ArrayWrapper<T> : IList<T>
	{
		private readonly T[] array;

		private ArrayWrapper(T[] array)
		{
			this.array = array;
		}

		/// <summary>
		/// Wraps <paramref name="list"/> when it is an array; returns any other list (null, an
		/// ArrayWrapper or another list) as it is.
		/// </summary>
		internal static IList<T> WrapIfNeeded(IList<T> list)
		{
			var asArray = list as T[];
			return asArray != null ? new ArrayWrapper<T>(asArray) : list;
		}

		public T this[int index]
		{
			get { return array[index]; }
			set { array[index] = value; }
		}

		public int Count
		{
			get { return array.Length; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public int IndexOf(T item)
		{
			return Array.IndexOf(array, item);
		}

		public bool Contains(T item)
		{
			return Array.IndexOf(array, item) >= 0;
		}

		public void CopyTo(T[] target, int arrayIndex)
		{
			Array.Copy(array, 0, target, arrayIndex, array.Length);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return ((IEnumerable<T>)array).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return array.GetEnumerator();
		}

		public void Insert(int index, T item)
		{
			throw new NotSupportedException("An array has a fixed size.");
		}

		public void RemoveAt(int index)
		{
			throw new NotSupportedException("An array has a fixed size.");
		}

		public void Add(T item)
		{
			throw new NotSupportedException("An array has a fixed size.");
		}

		public void Clear()
		{
			throw new NotSupportedException("An array has a fixed size.");
		}

		public bool Remove(T item)
		{
			throw new NotSupportedException("An array has a fixed size.");
		}
	}
}
