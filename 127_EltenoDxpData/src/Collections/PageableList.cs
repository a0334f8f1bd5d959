/*
 * Holds values of one supported scalar type and switches between two backing stores: a
 * DataBufferBuilder while the list is writable and a DataBuffer once it is read-only. The `list`
 * field refers to whichever store is current, so reads and enumeration go through it, while every
 * mutation checks `isReadOnly` first. MakeReadOnly builds a buffer from the builder and drops the
 * builder, and MakeWritable wraps the buffer in a new builder. Sort uses both: it goes read-only,
 * because sorting is done by the buffer, and then restores the writable state. Serialization needs
 * the buffer form, and cache sizing walks either the buffer or the builder's blocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Collections
{
	/// <summary>
	/// A pageable list of values of a supported data type.
	/// </summary>
	[Serializable]
	[ApiVersion("2.1.0")]
	[PersistenceVersion(3, 0)]
	public sealed class PageableList<T> : IList, IList<T>, IDisposable, ISerializable, IDataCacheValueType
	{
		/// <summary>
		/// This holds the data as a builder if the list isn't read-only.
		/// </summary>
		private DataBufferBuilder<T> listAsBuilder;

		/// <summary>
		/// This holds the data as a DataBuffer if the list is read-only.
		/// </summary>
		private DataBuffer<T> listAsBuffer;
		/// <summary>
		/// Either listAsBuilder or listAsBuffer, typed as IList&lt;T&gt;, so indexer reads, Count
		/// and enumeration need not know which mode is active.
		/// </summary>
		private IList<T> list;
		/// <summary>
		/// Used only by the writable branch of IndexOf, so a match means Compare returns 0, not
		/// that Equals returns true.
		/// </summary>
		private Comparer<T> comparer;
		private bool isReadOnly;
		private bool disposed;
		/// <summary>
		/// Decides whether the typed indexer setter may replace values. It is passed to every
		/// builder created here, so the setting survives Clear, Insert, RemoveAt, read-only round
		/// trips and serialization.
		/// </summary>
		private bool allowRandomAccessInBuilderMode;
		/// <summary>
		/// A fixed byte count reported as ByteSize and used as the base of SizeWithChildren.
		/// </summary>
		private const int overheadSize = 28;

		[ApiVersion("2.1.0")]
		[Obsolete("Use PageableList(PageableListSettings settings) instead")]
		public PageableList()
		{
			// Checked before any storage exists, so an unsupported T fails at construction rather
			// than on first use.
			if (!ValidateType(typeof(T)))
			{
				throw new ArgumentException("Unsupported type for PagableList");
			}
			// Legacy path: replacement is always allowed, which matches the settings constructor
			// when CanReplaceValue is true.
			listAsBuilder = new DataBufferBuilder<T>(true);
			list = listAsBuilder;
			comparer = Comparer<T>.Default;
			allowRandomAccessInBuilderMode = true;
		}

		[ApiVersion("3.0.0")]
		public PageableList(PageableListSettings settings)
		{
			if (!ValidateType(typeof(T)))
			{
				throw new ArgumentException("Unsupported type for PagableList");
			}
			// One flag drives both the builder and the indexer check. A default
			// PageableListSettings has it false, so the indexer setter throws on such lists.
			listAsBuilder = new DataBufferBuilder<T>(settings.CanReplaceValue);
			list = listAsBuilder;
			comparer = Comparer<T>.Default;
			allowRandomAccessInBuilderMode = settings.CanReplaceValue;
		}

		[ApiVersion("2.1.0")]
		[Obsolete("Use PageableList(PageableListSettings settings, IEnumerable<T> values) instead")]
		public PageableList(IEnumerable<T> values)
		{
			if (!ValidateType(typeof(T)))
			{
				throw new ArgumentException("Unsupported type for PagableList");
			}
			if (values == null)
			{
				throw new ArgumentNullException("values");
			}
			listAsBuilder = new DataBufferBuilder<T>(true);
			listAsBuilder.AddRange(values);
			list = listAsBuilder;
			comparer = Comparer<T>.Default;
			allowRandomAccessInBuilderMode = true;
		}

		[ApiVersion("3.0.0")]
		public PageableList(PageableListSettings settings, IEnumerable<T> values)
			: this(settings)
		{
			// The chained constructor has already validated T and created the builder before this
			// null check runs.
			if (values == null)
			{
				throw new ArgumentNullException("values");
			}
			listAsBuilder.AddRange(values);
		}

		private static bool ValidateType(Type type)
		{
			// Only exact type matches pass, so int? or any other nullable form is rejected.
			if (type == typeof(double) || type == typeof(int) || type == typeof(bool) || type == typeof(long) || type == typeof(float) || type == typeof(TimeSpan) || type == typeof(string) || type == typeof(DateTime) || type == typeof(decimal) || type == typeof(BinaryLargeObject))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Makes the PageableList read-only and returns this PageableList.
		/// </summary>
		[ApiVersion("2.1.0")]
		public PageableList<T> SetReadOnly()
		{
			// Changes this instance in place. Afterwards the builder is gone and Add, Insert,
			// RemoveAt and Clear throw.
			return MakeReadOnly();
		}

		/// <summary>
		/// Returns this list if it is writable, otherwise a writable copy.
		/// </summary>
		[ApiVersion("2.1.0")]
		public PageableList<T> AsWritable()
		{
			if (!IsReadOnly)
			{
				return this;
			}

			// A read-only source yields a separate writable instance, and this list stays
			// read-only.
			return Clone();
		}

		/// <summary>
		/// Returns this list if it is read-only, otherwise a read-only copy.
		/// </summary>
		[ApiVersion("2.1.0")]
		public PageableList<T> AsReadOnly()
		{
			if (!IsReadOnly)
			{
				// The clone is made read-only, and this list remains writable.
				return Clone().MakeReadOnly();
			}

			return this;
		}

		[ApiVersion("2.2.0")]
		public void Sort()
		{
			Sort((IComparer<T>)Comparer<T>.Default);
		}

		[ApiVersion("2.2.0")]
		public void Sort(IComparer<T> comparer)
		{
			if (comparer == null)
			{
				comparer = Comparer<T>.Default;
			}

			// DataBuffer provides the sort, so a writable list is first built into a buffer. For
			// example, writable [3,1,2] is built, sorted to [1,2,3] and wrapped in a new builder,
			// and IsReadOnly is false again.
			bool wasReadOnly = isReadOnly;
			if (!isReadOnly)
			{
				MakeReadOnly();
			}

			listAsBuffer.Sort(comparer);

			if (!wasReadOnly)
			{
				MakeWritable();
			}
		}

		[ApiVersion("2.2.0")]
		public void Sort<S>(PageableList<S> valueList)
		{
			Sort(valueList, (IComparer<T>)Comparer<T>.Default);
		}

		[ApiVersion("2.2.0")]
		public void Sort<S>(PageableList<S> valueList, IComparer<T> comparer)
		{
			if (comparer == null)
			{
				comparer = Comparer<T>.Default;
			}

			// Both lists must be in buffer form because the buffer sort receives valueList's
			// buffer. Each list's original mode is recorded and restored on its own.
			bool isReadOnlyList = isReadOnly;
			bool isReadOnlyValueList = valueList.IsReadOnly;
			if (!isReadOnly)
			{
				this.MakeReadOnly();
			}
			if (!isReadOnlyValueList)
			{
				valueList.MakeReadOnly();
			}

			listAsBuffer.Sort(valueList.listAsBuffer, comparer);

			if (!isReadOnlyList)
			{
				MakeWritable();
			}
			if (!isReadOnlyValueList)
			{
				valueList.MakeWritable();
			}
		}

		/// <summary>
		/// Constructor creating a mutable data list from DataBuffer and DataBufferBuilder
		/// </summary>
		internal PageableList(DataBufferBuilder<T> listAsBuilder, DataBuffer<T> listAsBuffer, bool isReadOnly, bool allowRandomAccessInBuilderMode)
		{
			// Used by Clone. The new instance is writable either way, since `isReadOnly` keeps its
			// default of false. A read-only source has its buffer wrapped in a new builder, and a
			// writable source has its builder cloned.
			if (isReadOnly)
			{
				this.listAsBuilder = new DataBufferBuilder<T>(listAsBuffer, true, allowRandomAccessInBuilderMode);
			}
			else
			{
				this.listAsBuilder = listAsBuilder.Clone();
			}

			this.allowRandomAccessInBuilderMode = allowRandomAccessInBuilderMode;
			list = this.listAsBuilder;
			comparer = Comparer<T>.Default;
		}

		/// <summary>
		/// Constructor creating a read-only data list from DataBuffer
		/// </summary>
		internal PageableList(DataBuffer<T> listAsBuffer, bool allowRandomAccessInBuilderMode)
		{
			// Wraps an existing buffer with no builder, so every mutation throws until
			// MakeWritable runs.
			isReadOnly = true;
			this.listAsBuffer = listAsBuffer;
			this.allowRandomAccessInBuilderMode = allowRandomAccessInBuilderMode;
			list = this.listAsBuffer;
			comparer = Comparer<T>.Default;
		}

		private PageableList<T> MakeReadOnly()
		{
			if (!isReadOnly)
			{
				// Does nothing when already read-only and returns this for chaining. Clearing
				// listAsBuilder matters because Dispose, GetObjectData and SizeWithChildren tell
				// the mode apart by which store is null.
				listAsBuffer = listAsBuilder.Build();
				list = listAsBuffer;
				isReadOnly = true;

				listAsBuilder = null;
			}

			return this;
		}

		private void MakeWritable()
		{
			if (isReadOnly)
			{
				// allowRandomAccessInBuilderMode is passed for both flag arguments. The buffer
				// reference is then cleared so only the builder is live.
				listAsBuilder = new DataBufferBuilder<T>(listAsBuffer, allowRandomAccessInBuilderMode, allowRandomAccessInBuilderMode);

				list = listAsBuilder;
				isReadOnly = false;

				listAsBuffer = null;
			}
		}

		private PageableList<T> Clone()
		{
			// Both stores are passed, and the constructor picks one based on isReadOnly.
			return new PageableList<T>(listAsBuilder, listAsBuffer, isReadOnly, allowRandomAccessInBuilderMode);
		}

		[ApiVersion("2.1.0")]
		public int IndexOf(T item)
		{
			// Read-only lists search through the buffer. Writable lists scan linearly and return
			// the first match, so searching [5,7,7] for 7 gives 1.
			if (IsReadOnly)
			{
				return listAsBuffer.IndexOf(item);
			}

			int position = 0;
			foreach (T current in list)
			{
				if (comparer.Compare(current, item) == 0)
				{
					return position;
				}
				position++;
			}

			return -1;
		}

		[ApiVersion("2.1.0")]
		public void Insert(int index, T item)
		{
			if (IsReadOnly)
			{
				throw new InvalidOperationException("Attempt to modify a read-only PageableList");
			}

			// An index equal to Count means append, and that case skips the rebuild below.
			if (index < 0 || index > Count)
			{
				throw new ArgumentOutOfRangeException("index", "PageableList");
			}

			if (index == list.Count)
			{
				list.Add(item);
				return;
			}

			// Every value is copied into a new builder, and the item is added just before the
			// element at index. Inserting x at 1 into [a,b,c] adds a, then x and b, then c, which
			// gives [a,x,b,c].
			DataBufferBuilder<T> newBuilder = new DataBufferBuilder<T>(allowRandomAccessInBuilderMode);
			int position = 0;
			foreach (T current in list)
			{
				if (position == index)
				{
					newBuilder.Add(item);
				}
				newBuilder.Add(current);
				position++;
			}

			// The old builder is disposed only after the copy, because the loop above enumerates
			// it.
			if (listAsBuilder != null)
			{
				listAsBuilder.Dispose();
			}
			listAsBuilder = newBuilder;
			list = newBuilder;
		}

		[ApiVersion("2.1.0")]
		public void RemoveAt(int index)
		{
			if (IsReadOnly)
			{
				throw new InvalidOperationException("Attempt to modify a read-only PageableList");
			}

			if (index < 0 || index >= Count)
			{
				throw new ArgumentOutOfRangeException("index", "PageableList");
			}

			// The same rebuild, skipping one position: removing index 1 from [a,b,c] leaves [a,c].
			DataBufferBuilder<T> newBuilder = new DataBufferBuilder<T>(allowRandomAccessInBuilderMode);
			int position = 0;
			foreach (T current in list)
			{
				if (position != index)
				{
					newBuilder.Add(current);
				}
				position++;
			}

			if (listAsBuilder != null)
			{
				listAsBuilder.Dispose();
			}
			listAsBuilder = newBuilder;
			list = newBuilder;
		}

		[ApiVersion("5.0.0")]
		void IList.RemoveAt(int index)
		{
			RemoveAt(index);
		}

		[ApiVersion("2.1.0")]
		public T this[int index]
		{
			[ApiVersion("2.1.0")]
			get
			{
				return list[index];
			}
			[ApiVersion("2.1.0")]
			set
			{
				// The read-only check comes first, then the replacement setting; both failures
				// throw InvalidOperationException.
				if (isReadOnly)
				{
					throw new InvalidOperationException("Attempt to modify a read-only PageableList");
				}
				if (!allowRandomAccessInBuilderMode)
				{
					throw new InvalidOperationException("Attempt to modify a value of a PageableList with CanReplaceValue set to false");
				}
				list[index] = value;
			}
		}

		[ApiVersion("2.1.0")]
		public void Add(T item)
		{
			if (isReadOnly)
			{
				throw new InvalidOperationException("Attempt to modify a read-only PageableList");
			}
			list.Add(item);
		}

		[ApiVersion("2.1.0")]
		public void Clear()
		{
			if (isReadOnly)
			{
				throw new InvalidOperationException("Attempt to modify a read-only PageableList");
			}

			// Clearing swaps in a fresh empty builder with the same replacement setting instead of
			// removing values one by one.
			if (listAsBuilder != null)
			{
				listAsBuilder.Dispose();
			}
			listAsBuilder = new DataBufferBuilder<T>(allowRandomAccessInBuilderMode);
			list = listAsBuilder;
		}

		[ApiVersion("2.1.0")]
		public bool Contains(T item)
		{
			return IndexOf(item) >= 0;
		}

		[ApiVersion("2.1.0")]
		public void CopyTo(T[] array, int arrayIndex)
		{
			if (array == null)
			{
				throw new ArgumentNullException("array");
			}

			if (arrayIndex < 0)
			{
				throw new ArgumentOutOfRangeException("arrayIndex");
			}

			// Checks room from arrayIndex onward. With a length of 10, an arrayIndex of 8 and a
			// Count of 3, only 2 slots remain, so the call throws.
			if (array.Length - arrayIndex < this.Count)
			{
				throw new ArgumentException("Array length is too small to contain the list");
			}

			int position = arrayIndex;
			foreach (T current in list)
			{
				array[position++] = current;
			}
		}

		[ApiVersion("2.1.0")]
		public int Count
		{
			[ApiVersion("2.1.0")]
			get 
			{
				return list.Count;
			}
		}

		[ApiVersion("2.1.0")]
		public bool IsReadOnly
		{
			[ApiVersion("2.1.0")]
			get 
			{
				return isReadOnly;
			}
		}

		[ApiVersion("2.1.0")]
		public bool Remove(T item)
		{
			// Removes only the first match. On a read-only list a missing item returns false,
			// while a found item reaches RemoveAt, which throws.
			int index = IndexOf(item);

			if (index >= 0)
			{
				RemoveAt(index);
				return true;
			}

			return false;
		}

		[ApiVersion("2.1.0")]
		public IEnumerator<T> GetEnumerator()
		{
			return list.GetEnumerator();
		}

		[ApiVersion("2.1.0")]
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Enumerates the values at the given indexes. The list must be read-only.
		/// </summary>
		[ApiVersion("2.2.0")]
		public IEnumerable<T> Enumerate(IndexSet indexes)
		{
			// EnumerateForwards exists only on the buffer, so builder mode is refused.
			if (!IsReadOnly)
			{
				throw new InvalidOperationException("Indexed based enumeration can only be performed on a read-only PageableList");
			}

			return listAsBuffer.EnumerateForwards(indexes);
		}

		#region IList Implementation

		[ApiVersion("2.1.0")]
		public int Add(object value)
		{
			// The runtime type must equal T exactly, so derived types are rejected.
			if (typeof(T) != value.GetType())
			{
				throw new ArgumentException("Attempt to store an object of type " + value.GetType() + " in PageableList of type " + typeof(T));
			}

			Add((T)value);

			// After Add the new item is last, so its index is Count - 1.
			return list.Count - 1;
		}

		[ApiVersion("2.1.0")]
		public bool Contains(object value)
		{
			if (typeof(T) != value.GetType())
			{
				// A wrong type returns false here, whereas IndexOf, Insert and Remove throw
				// ArgumentException.
				return false;
			}

			return Contains((T)value);
		}

		[ApiVersion("2.1.0")]
		public int IndexOf(object value)
		{
			if (typeof(T) != value.GetType())
			{
				throw new ArgumentException("Attempt to search for an object of type " + value.GetType() + " in PageableList of type " + typeof(T));
			}
			return IndexOf((T)value);
		}

		[ApiVersion("2.1.0")]
		public void Insert(int index, object value)
		{
			if (typeof(T) != value.GetType())
			{
				throw new ArgumentException("Attempt to insert an object of type " + value.GetType() + " in PageableList of type " + typeof(T));
			}
			Insert(index, (T)value);
		}

		[ApiVersion("2.1.0")]
		public bool IsFixedSize
		{
			[ApiVersion("2.1.0")]
			get 
			{
				// Mirrors IsReadOnly, because only the writable mode can grow or shrink.
				return isReadOnly;
			}
		}

		[ApiVersion("2.1.0")]
		public void Remove(object value)
		{
			if (typeof(T) != value.GetType())
			{
				throw new ArgumentException("Attempt to remove an object of type " + value.GetType() + " from PageableList of type " + typeof(T));
			}
			Remove((T)value);
		}

		[ApiVersion("2.1.0")]
		object IList.this[int index]
		{
			[ApiVersion("2.1.0")]
			get
			{
				return list[index];
			}

			[ApiVersion("2.1.0")]
			set
			{
				// The type check runs before the read-only check, so a wrong type reports
				// ArgumentException even on a read-only list.
				if (typeof(T) != value.GetType())
				{
					throw new ArgumentException("Attempt to store an object of type " + value.GetType() + " in PageableList of type " + typeof(T));
				}
				if (isReadOnly)
				{
					throw new InvalidOperationException("Attempt to modify a read-only PageableList");
				}
				list[index] = (T)value;
			}
		}

		#endregion

		#region ICollection Implementation

		[ApiVersion("2.1.0")]
		public void CopyTo(Array array, int index)
		{
			if (array == null)
			{
				throw new ArgumentNullException("array");
			}

			if (index < 0)
			{
				throw new ArgumentOutOfRangeException("index");
			}

			if (array.Length - index < this.Count)
			{
				throw new ArgumentException("Array length is too small to contain the list");
			}
			// The checks above are repeated by the typed overload. An array whose element type is
			// not T fails this cast with InvalidCastException.
			this.CopyTo((T[])array, index);
		}

		[ApiVersion("2.1.0")]
		public bool IsSynchronized
		{
			[ApiVersion("2.1.0")]
			get 
			{
				return false;
			}
		}

		[ApiVersion("2.1.0")]
		public object SyncRoot
		{
			[ApiVersion("2.1.0")]
			get 
			{
				return this;
			}
		}

		#endregion

		#region Implementation of IDisposable

		[ApiVersion("2.1.0")]
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing) 
		{
			// Releases whichever store is current, then sets `disposed` so later calls do nothing.
			if (disposing && !disposed)
			{
				if (listAsBuilder != null)
				{
					listAsBuilder.Dispose();
					list = null;
					listAsBuilder = null;
				}
				else
				{
					listAsBuffer.Dispose();
					list = null;
					listAsBuffer = null;
				}
				disposed = true;
			}
		}

		#endregion

		#region Implementation of ISerializable

		[ApiVersion("2.1.0")]
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Only the buffer form is written, as two named entries.
			if (listAsBuilder != null)
			{
				throw new InvalidOperationException("Attempt to serialize a mutable PageableList. Make sure to call SetReadOnly() before serializing");
			}
			info.AddValue("listAsBuffer", listAsBuffer, typeof(DataBuffer<T>));
			info.AddValue("allowRandomAccessInBuilderMode", allowRandomAccessInBuilderMode);
		}

		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The streaming context.</param>
		private PageableList(SerializationInfo info, StreamingContext context)
		{
			SerializationInfoEnumerator infoEnumerator = info.GetEnumerator();
			// Defaults to true when the entry is absent. Entries are matched by name, so their
			// order does not matter and unknown names are ignored.
			allowRandomAccessInBuilderMode = true;

			while (infoEnumerator.MoveNext())
			{
				switch (infoEnumerator.Name)
				{
					case "listAsBuffer":
						listAsBuffer = (DataBuffer<T>)infoEnumerator.Value;
						break;
					case "allowRandomAccessInBuilderMode":
						allowRandomAccessInBuilderMode = (bool)infoEnumerator.Value;
						break;
				}
			}
			this.list = listAsBuffer;
			this.comparer = Comparer<T>.Default;
			// A deserialized list always starts read-only, whatever its mode was when it was
			// saved.
			isReadOnly = true;
		}

		#endregion

		#region Implementation of IDataCacheValueType

		int IDataCacheValueType.ByteSize
		{ 
			get
			{
				// Counts only this object's fixed overhead, not its data.
				return overheadSize;
			}
		}

		bool IDataCacheValueType.Immutable
		{
			get
			{
				return isReadOnly;
			}
		}

		int IDataCacheValueType.SizeWithChildren
		{
			get
			{
				// Adds the buffer's size when read-only. Otherwise it adds 100 plus each block's
				// size: two blocks of 500 and 300 give 28 + 100 + 800 = 928.
				int size = overheadSize;
				IDataCacheValueType bufferAsCacheValue = listAsBuffer;
				if (bufferAsCacheValue != null)
				{
					size += bufferAsCacheValue.SizeWithChildren;
				}
				else
				{
					List<DataBlock<T>> blocks = listAsBuilder.Blocks;
					// 100 is a magic number representing a base administrational size
					size += 100;
					if (blocks != null)
					{
						for (int i = 0; i < blocks.Count; ++i)
						{
							size += blocks[i].SizeWithChildren;
						}
					}
				}
				return size;
			}
		}

		#endregion

		#region Internal methods

		/// <summary>
		/// Exposes the raw stores; depending on the mode, one of them is null.
		/// </summary>
		internal DataBufferBuilder<T> _ListAsBuilder
		{
			get { return listAsBuilder; }
		}

		internal DataBuffer<T> _ListAsBuffer
		{
			get { return listAsBuffer; }
		}

		internal bool _AllowRandomAccessInBuilderMode
		{
			get { return allowRandomAccessInBuilderMode; }
		}

		#endregion
	}
}
