/*
 * Represents a run of Count identical values with a single stored value, so the block holds no
 * array. Reads inside FirstIndex..LastIndex return that value, and writes through the indexer or
 * Block throw. Because there is nothing to page, Lock and Unlock do nothing, and the block reports
 * itself as always in memory and non-pageable. When a writable or uncompressed form is needed,
 * CreateNonCompressedBlock fills a new array with Count copies and wraps it in a fixed- or
 * variable-sized block. Serialization stores the value alongside the common block fields, and a
 * restored block is registered with the default storage.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Collections
{
	/// <summary>
	/// DataBlockConstantValue stores repeated values in a single value.
	/// </summary>
	/// <typeparam name="T">The type of the constant value.</typeparam>
	[Serializable]
	[DoNotUseOutsideAssembly]
	internal sealed class DataBlockConstantValue<T> : DataBlock<T>, ISerializable
	{
		#region Private variables

		private T value;
		#endregion

		#region Constructors

		internal DataBlockConstantValue(T value, int count, int firstIndex)
		{
			this.value = value;
			// ByteSize is the size of the single value, not Count times that size.
			ByteSize = DataType.SizeOf(value);
			this.Count = count;
			this.FirstIndex = firstIndex;
			// The index range is inclusive: first index 10 with count 5 gives LastIndex 14.
			LastIndex = firstIndex + count - 1;
			Storage = DataBlockStorage.Instance;               // Default DataBlockStore

			InstantiatedVersion = 5;
			CompressedVersion = 2;
			Writeable = false;
			NonPageableBlock = true;

			// Registered as not low priority and as non-pageable, then marked initialized with no
			// page-in pending.
			Storage.Add(this, false, NonPageableBlock);
			HasBeenRegistred = true;
			WaitingForPageIn = false;
			Initialized = true;
		}

		internal DataBlockConstantValue(DataBlockConstantValue<T> dataBlock)
		{
			// The copy holds the same value; for a reference type T that is the same object.
			this.value = dataBlock.value;
			ByteSize = dataBlock.ByteSize;
			this.Count = dataBlock.Count;
			this.FirstIndex = dataBlock.FirstIndex;
			LastIndex = dataBlock.LastIndex;
			Storage = dataBlock.Storage;

			InstantiatedVersion = 5;
			CompressedVersion = 2;
			Writeable = dataBlock.Writeable;
			NonPageableBlock = dataBlock.NonPageableBlock;

			Storage.Add(this, false, NonPageableBlock);
			HasBeenRegistred = true;
			WaitingForPageIn = false;
			Initialized = true;
		}

		/// <summary>
		/// Every known entry is read, but the version numbers are then overwritten with the current
		/// ones. The restored block is always read-only and bound to the default storage, whatever
		/// the source's settings were.
		/// </summary>
		DataBlockConstantValue(SerializationInfo info, StreamingContext context)
		{
			SerializationInfoEnumerator enumerator = info.GetEnumerator();
			while (enumerator.MoveNext())
			{
				switch (enumerator.Name)
				{
					case "Version":
						InstantiatedVersion = (byte)enumerator.Value;
						break;
					case "CompressedVersion":
						CompressedVersion = (byte)enumerator.Value;
						break;
					case "ByteSize":
						this.ByteSize = (int)enumerator.Value;
						break;
					case "FirstIndex":
						this.FirstIndex = (int)enumerator.Value;
						break;
					case "LastIndex":
						this.LastIndex = (int)enumerator.Value;
						break;
					case "BlockLength":
						this.Count = (int)enumerator.Value;
						break;
					case "LowPriority":
						LowPriorityBlock = (bool)enumerator.Value;
						break;
					case "NonPageable":
						NonPageableBlock = (bool)enumerator.Value;
						break;
					case "Value":
						this.value = (T)enumerator.Value;
						break;
				}
			}
			InstantiatedVersion = 5;
			CompressedVersion = 2;
			Writeable = false;
			WaitingForPageIn = false;
			Storage = DataBlockStorage.Instance; // Default DataBlockStore

			Storage.Add(this, LowPriorityBlock, NonPageableBlock);
			HasBeenRegistred = true;
			Initialized = true;
			IsDeserializedBlock = true;
		}

		#endregion

		#region Internal explicit implementations

		internal override DataBlockType BlockType
		{
			get { return DataBlockType.DataBlockConstantValue; }
		}

		internal override bool ContainsBlockArray
		{
			get { return false; }
		}

		internal override Array Block
		{
			get { return null; }
			set { throw new NotSupportedException("Cannot set a Block-array for a constant DataBlock"); }
		}

		internal override bool BlockIsInMemory
		{
			get { return true; }
		}
		#endregion

		#region Public properties

		internal T Value
		{
			get { return value; }
		}
		#endregion

		#region Explicit interface implementations

		internal override T this[int index]
		{
			get { 
				// Both ends are inclusive; an index outside the range throws ArgumentException
				// rather than IndexOutOfRangeException.
				if(index < FirstIndex || index > LastIndex)
					throw new ArgumentException("Attempt to read outside a block");
				return value;
			}
			set { throw new NotSupportedException("Illegal to write to a constant DataBlock"); }
		}
		#endregion

		#region Serialization Methods

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			lock (this)
			{
				info.AddValue("Version", InstantiatedVersion);
				info.AddValue("CompressedVersion", CompressedVersion);
				info.AddValue("ByteSize", ByteSize);
				info.AddValue("FirstIndex", FirstIndex);
				info.AddValue("LastIndex", LastIndex);
				info.AddValue("BlockLength", Count);
				info.AddValue("LowPriority", LowPriorityBlock);
				info.AddValue("NonPageable", NonPageableBlock);
				info.AddValue("Value", value);
			}
		}

		#endregion

		#region Enumeration methods

		public override IEnumerator<T> GetEnumerator()
		{
			return new BlockEnumerator(this);
		}
		#endregion

		#region Copy management

		internal override DataBlock<T> DeepCopy(bool writable)
		{
			// A writable copy cannot stay constant, so it is expanded into a writable array block.
			// A read-only copy is shared through storage when this block is shared, and duplicated
			// otherwise.
			if (writable)
				return CreateNonCompressedBlock(true);

			if (Shared)
				return ((DataBlock<T>)Storage.ShareDataBlock(this));

			return new DataBlockConstantValue<T>(this);
		}

		internal override DataBlock<T> CreateNonCompressedBlock()
		{
			return CreateNonCompressedBlock(false);
		}

		internal override bool CanBeSetInMutableState()
		{
			// Returns false because a single stored value cannot take per-item changes.
			return false;
		}

		internal override bool IsCompressedBlockType()
		{
			return true;
		}

		#endregion

		#region Locking

		/// <summary>
		/// Lock and Unlock are no-ops because the value is always present.
		/// </summary>
		internal override void Lock()
		{ }

		internal override void Unlock()
		{ }

		#endregion

		#region DataBlock implementations

		protected override DataBlock CreateWritableCopy()
		{
			return CreateNonCompressedBlock(true);
		}

		protected override DataBlock CreateUnsharedCopy()
		{
			return new DataBlockConstantValue<T>(this);
		}

		protected override void AddPayloadToHashValue(HashValueBuilder hashValueBuilder)
		{
			// The value is hashed as a one-element array.
			hashValueBuilder.AddArray(new[] { value });
		}

		protected override bool IsPayloadEqual(DataBlock dataBlock)
		{
			// Compares with Comparer<T>.Default, which throws if T implements neither
			// IComparable<T> nor IComparable.
			return Comparer<T>.Default.Compare(((DataBlockConstantValue<T>)dataBlock).Value, value) == 0;
		}

		#endregion

		#region Private helper methods

		/// <summary>
		/// Create a non-compressed data-block.
		/// </summary>
		/// <param name="writeable">If set the the created block will be writeable.</param>
		/// <returns>The non-compressed data-block.</returns>
		DataBlock<T> CreateNonCompressedBlock(bool writeable)
		{
			// Fills Count copies of the value: value 7 with Count 3 gives {7, 7, 7}.
			var tmpStore = new T[Count];
			DataBlock<T> dataBlock;

			for (int i = 0; i < tmpStore.Length; i++)
			{
				tmpStore[i] = value;
			}

			// Types with a fixed size get a fixed-sized block. Other types get a variable-sized
			// block, which is passed the total size measured over the filled array.
			if (DataType.HasFixedSize(typeof(T)))
				dataBlock = new FixedSizedDataBlock<T>(tmpStore, FirstIndex);
			else
				dataBlock = new VariableSizedDataBlock<T>(tmpStore, FirstIndex, DataType.SizeOfItems(tmpStore));

			if (!writeable)
				return (DataBlock<T>)dataBlock.AsReadOnly();

			return dataBlock;
		}
		#endregion

		#region Nested helper class

		/// <summary>
		/// Takes no lock because nothing can be paged out. Current returns the stored value for
		/// every position.
		/// </summary>
		private class BlockEnumerator : IEnumerator<T>
		{
			private readonly T blockValue;
			private int index;
			private readonly int blockSize;
			private bool disposed;

			public BlockEnumerator(DataBlockConstantValue<T> block)
			{
				blockValue = block.value;
				this.blockSize = block.Count;

				index = -1;
			}

			#region IEnumerator<T> Members

			object System.Collections.IEnumerator.Current
			{
				get { return Current; }
			}

			public  T Current
			{
				get
				{
					return blockValue;
				}
			}

			public bool MoveNext()
			{
				// Yields exactly Count items, from the Count taken at construction.
				return ++this.index < blockSize;
			}

			public void Reset()
			{
				throw new NotImplementedException();
			}

			#endregion

			#region IDisposable Members

			public void Dispose()
			{
				this.Dispose(true);
				GC.SuppressFinalize(this);
			}

			#endregion

			protected void Dispose(bool disposing)
			{
				if (disposing && !disposed)
				{
					disposed = true;
				}
			}
		}
		#endregion
	}
}
