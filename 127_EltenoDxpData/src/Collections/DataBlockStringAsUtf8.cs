using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Data.Collections
{
	/// <summary>
	/// Low memory usage string DataBlock
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	internal sealed class DataBlockStringAsUtf8 : VariableSizedDataBlock<string>
	{
		#region Private fields

		/// <summary>
		/// Holds one UTF-8 byte array per row, or null for a null string. It is null while the
		/// block is paged out, so every access must go through Lock/Unlock or check for null first.
		/// </summary>
		private byte[][] nativeCachedBlock;

		#endregion

		#region Constructors

		internal DataBlockStringAsUtf8(byte[][] block, int firstIndex, int byteSize)
		{
			Init(block, byteSize, firstIndex, DataBlockStorage.Instance);
			CompressedVersion = 2;
		}

		internal DataBlockStringAsUtf8(byte[][][] block, int firstIndex, int byteSize, bool lowPriorityBlock, bool nonPageableBlock)
		{
			LowPriorityBlock = lowPriorityBlock;
			NonPageableBlock = nonPageableBlock;
			Init(block, byteSize, firstIndex, DataBlockStorage.Instance);
			CompressedVersion = 2;
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="dataBlock"></param>
		internal DataBlockStringAsUtf8(VariableSizedDataBlock<string> dataBlock)
		{
			byte[][] block = null;
			int byteSize = dataBlock.ByteSize;
			// A source block of the same type already holds byte arrays, so a shallow clone of the
			// outer array is enough. Any other source holds string[] and has to be encoded, which
			// also changes the byte size.
			if (dataBlock.BlockType == DataBlock.DataBlockType.DataBlockStringAsUtf8) {
				block = (byte[][])dataBlock.Block.Clone();
			} else {
				// Convert string[] to byte[][] and update byte size
				block = ConvertToUtf8Array((string[])dataBlock.Block, out byteSize);
			}

			LowPriorityBlock = dataBlock.LowPriorityBlock;
			NonPageableBlock = dataBlock.NonPageableBlock;
			Init(block, byteSize, dataBlock.FirstIndex, DataBlockStorage.Instance);
			Writeable = dataBlock.Writeable;
			InstantiatedVersion = 5;
			CompressedVersion = 2;
		}

		/// <summary>
		/// Deserialization constructor
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		private DataBlockStringAsUtf8(SerializationInfo info, StreamingContext context)
		{
			// The old format sends the jagged array under "Block". The newer format sends
			// "Lengths" plus "Bytes", and when both are present they override "Block".
			byte[][] block = null;
			int[] lengths = null;
			byte[] bytes = null;
			SerializationInfoEnumerator infoEnumerator = info.GetEnumerator();
			while (infoEnumerator.MoveNext()) {
				switch (infoEnumerator.Name) {
					case "Version":
						InstantiatedVersion = (byte)infoEnumerator.Value;
						break;
					case "CompressedVersion":
						CompressedVersion = (byte)infoEnumerator.Value;
						break;
					case "ByteSize":
						ByteSize = (int)infoEnumerator.Value;
						break;
					case "FirstIndex":
						FirstIndex = (int)infoEnumerator.Value;
						break;
					case "LastIndex":
						LastIndex = (int)infoEnumerator.Value;
						break;
					case "BlockLength":
						Count = (int)infoEnumerator.Value;
						break;
					case "LowPriority":
						LowPriorityBlock = (bool)infoEnumerator.Value;
						break;
					case "NonPageable":
						NonPageableBlock = (bool)infoEnumerator.Value;
						break;
					case "Block":
						// Old compressed block version
						block = (byte[][])infoEnumerator.Value;
						break;
					case "Lengths":
						lengths = (int[])infoEnumerator.Value;
						break;
					case "Bytes":
						bytes = (byte[])infoEnumerator.Value;
						break;
				}
			}
			// Whatever version came in the stream, the in-memory block is now in the current
			// layout.
			InstantiatedVersion = 5;
			CompressedVersion = 2;
			if (lengths != null && bytes != null) {
				block = ConvertIndexedArrayToJaggedArray(lengths, bytes);
			}

			// The block is set directly instead of going through Init. The block is then
			// registered with storage by hand, with the flags that Init would otherwise set.
			nativeCachedBlock = block;
			Writeable = false; // Deserialized blocks are NEVER writeable

			WaitingForPageIn = false;
			Storage = DataBlockStorage.Instance;
			Storage.Add(this, LowPriorityBlock, NonPageableBlock);

			HasBeenRegistred = true;
			Initialized = true;
			IsDeserializedBlock = true;
		}

		#endregion

		#region Public structures

		internal override Elteno.Dxp.Data.Collections.DataBlock.DataBlockType BlockType
		{
			get { return DataBlockType.DataBlockStringAsUtf8; }
		}

		/// <summary>
		/// Subclasses store their data in inner arrays, the outer DataBlock array reference refers to the
		/// first inner array. Mainly used when paging data blocks in to and out of disk.
		/// </summary>
		internal override bool ContainsBlockArray
		{
			get { return true; }
		}

		internal override Array Block
		{
			get
			{
				// If the block is paged out, Lock waits for the page-in. The reference is then
				// read before Unlock, so the caller gets the array even if it is paged out again
				// right after.
				lock (this) {
					Array block = nativeCachedBlock;
					if (nativeCachedBlock == null) {
						Lock();
						block = nativeCachedBlock;
						Unlock();
					}
					return block;
				}
			}
			[Protected]
			set
			{
				ExecuteAfterWait(this, delegate ()
					{
						nativeCachedBlock = (byte[][])value;
					}
				);
			}
		}

		internal override bool BlockIsInMemory
		{
			get
			{
				return nativeCachedBlock != null;
			}
		}

		internal override int ByteSizeInMemory
		{
			get
			{
				return ByteSize; // For easy access
			}
		}

		/// <summary>
		/// DataBlock string value bracet operator. Only valid if FirstIndex is not IntMax i.e. not a shared block
		/// </summary>
		internal override string this[int index]
		{
			get
			{
				lock (this) {
					byte[] value = null;
					// When paged out, Lock pages the block in before indexing, so the read after
					// the if also sees a loaded array.
					if (nativeCachedBlock == null) {
						Lock();
						// Rows are addressed by absolute index, so index 0 of the array holds row
						// FirstIndex. For example, FirstIndex 100 and index 103 give slot 3.
						value = nativeCachedBlock[index - FirstIndex];
						Unlock();
					}
					value = nativeCachedBlock[index - FirstIndex];
					if (value == null) {
						return null;
					}
					return StaticContentWrapperUtf8.Utf8Encoder.GetString(value);
				}
			}
			set
			{
				// Writes are refused only once the block is initialized. This lets Init and the
				// constructors fill a block that is not writeable.
				if (!Writeable && Initialized) {
					throw new InvalidOperationException("Attempt to changed the value of a read-only DataBlock");
				}
				ExecuteAfterWait(this, delegate ()
				{
					byte[] oldValue = null;
					byte[] newValue = value == null ? null : StaticContentWrapperUtf8.Utf8Encoder.GetBytes(value);
					if (nativeCachedBlock == null) {
						Lock();
						oldValue = nativeCachedBlock[index - FirstIndex];
						nativeCachedBlock[index - FirstIndex] = newValue;
						Unlock();
					} else {
						oldValue = nativeCachedBlock[index - FirstIndex];
						nativeCachedBlock[index - FirstIndex] = newValue;
					}
					
					// Update the byte size
					int sizeDiff = DataType.SizeOf(newValue) - DataType.SizeOf(oldValue);
					if (sizeDiff != 0) {
						Storage.UpdatePagingInfoForVariableSize(this, sizeDiff);
					}
					// Any change in the payload makes the cached hash stale. The hash is used to
					// find identical shared blocks.
					HashCodeValid = false;
				}
				);
			}
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Implement this method to serialize data. The method is called 
		/// on serialization.
		/// </summary>
		/// <param name="info">The SerializationInfo to populate with data. </param>
		/// <param name="context">The destination (see StreamingContext) for this serialization. </param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			lock (this) {
				info.AddValue("Version", InstantiatedVersion);
				info.AddValue("CompressedVersion", CompressedVersion);
				info.AddValue("ByteSize", ByteSize); // Debug
				info.AddValue("FirstIndex", FirstIndex);
				info.AddValue("LastIndex", LastIndex);
				info.AddValue("BlockLength", Count);
				info.AddValue("LowPriority", LowPriorityBlock);
				info.AddValue("NonPageable", NonPageableBlock);
				int[] lengths;
				byte[] bytes;
				// Lock makes sure the block is paged in, because the flattened copy needs the live
				// arrays.
				Lock();
				ConvertJaggedArrayToIndexedArray(nativeCachedBlock, out lengths, out bytes);
				Unlock();
				info.AddValue("Lengths", lengths, typeof(int[]));
				info.AddValue("Bytes", bytes, typeof(byte[]));
			}
		}

		/// <summary>
		/// Returns an enumerator that iterates through the data block.
		/// </summary>
		/// <returns>An <see cref="IEnumerator{T}"/> that can be used to iterate through the collection.</returns>
		/// <seealso cref="IEnumerable{T}"/>
		/// <example>
		/// In many cases you can use <c>foreach</c> instead since that will use the
		/// enumerator which this methods returns automatically.
		/// </example>
		/// <example>
		/// <code language="CS">
		/// <![CDATA[
		/// // Enumerate a DataBlock<string>
		/// int count = 0;
		/// IEnumerator<string> enumerator = block.GetEnumerator();
		/// while (enumerator.MoveNext()) {
		///    count++;
		///    System.Diagnostics.Trace.WriteLine(enumerator.Current);
		/// }
		/// ]]>
		/// </code>
		/// </example>
		public override IEnumerator<string> GetEnumerator()
		{
			return new BlockEnumerator(this);
		}

		#endregion

		#region Internal methods and properties

		/// <summary>
		/// Flattens rows into one length table and one byte buffer, and marks null rows with -1 so
		/// they are kept apart from empty strings (length 0). For example, {"ab", null, ""} gives
		/// lengths {2,-1,0} and 2 bytes.
		/// </summary>
		internal static void ConvertJaggedArrayToIndexedArray(byte[][] jaggedArray, out int[] lengths, out byte[] bytes)
		{
			// A paged-out or empty block serializes as null for both arrays, and the reverse
			// conversion maps that back to null.
			if (jaggedArray == null) {
				lengths = null;
				bytes = null;
				return;
			}
			int length = jaggedArray.Length;

			lengths = new int[length];
			int bytesBlockLength = 0;
			for (int i = 0; i < length; i++) {
				byte[] jaggedStr = jaggedArray[i];
				if (jaggedStr != null) {
					bytesBlockLength += jaggedStr.Length;
					lengths[i] = jaggedStr.Length;
				} else {
					lengths[i] = -1;
				}
			}
			bytes = new byte[bytesBlockLength];

			int byteIndex = 0;
			for (int i = 0; i < length; i++) {
				byte[] jaggedStr = jaggedArray[i];
				if (jaggedStr != null) {
					Array.Copy(jaggedStr, 0, bytes, byteIndex, jaggedStr.Length);
					byteIndex += jaggedStr.Length;
				}
			}
		}

		/// <summary>
		/// The reverse of ConvertJaggedArrayToIndexedArray. Each length below zero becomes a null
		/// row and takes no bytes. The lengths must add up to at most bytes.Length, or Array.Copy
		/// throws.
		/// </summary>
		internal static byte[][] ConvertIndexedArrayToJaggedArray(int[] lengths, byte[] bytes)
		{
			if (lengths == null || bytes == null) {
				return null;
			}
			int length = lengths.Length;
			byte[][] jaggedArray = new byte[length][];

			int byteIndex = 0;
			for (int i = 0; i < length; i++) {
				if (lengths[i] < 0) {
					jaggedArray[i] = null;
				} else {
					byte[] str = new byte[lengths[i]];
					Array.Copy(bytes, byteIndex, str, 0, lengths[i]);
					byteIndex += lengths[i];
					jaggedArray[i] = str;
				}
			}
			return jaggedArray;
		}

		#endregion

		#region Protected methods

		internal override DataBlock<String> DeepCopy(bool writable)
		{
			// A read-only copy of a shared block reuses the shared instance through storage
			// instead of duplicating the data.
			if (!writable && Shared) {
				return (DataBlock<string>)Storage.ShareDataBlock(this);
			}
			return new DataBlockStringAsUtf8(this) { Writeable = writable };
		}

		internal override DataBlock<string> CreateNonCompressedBlock()
		{
			return CreateNonCompressedBlock(Writeable);
		}

		internal override bool CanBeSetInMutableState()
		{
			return true;
		}

		internal override bool IsCompressedBlockType()
		{
			return true;
		}

		internal override void Lock()
		{
			// LockCount is reentrant. The performance counter is told only on the first lock, and
			// every Lock must be matched by an Unlock.
			lock (this) {
				LockCount++;
				if (LockCount == 1) {
					DataBlockStoragePerformanceCounters.DataBlockStorage.BlockInMemoryLocked();
				}
				if (nativeCachedBlock == null) {
					if (Disposed) {
						throw new InvalidOperationException("Attempt to lock a disposed DataBlock");
					}
					// This blocks the calling thread until storage pages the data back in through
					// BlockWasPagedIn.
					Storage.AddBlockToPageInListAndWait(this);
				}
			}
		}

		/// <summary>
		/// Called by storage. The data then lives only on disk until the next Lock.
		/// </summary>
		internal override void BlockWasPagedOut()
		{
			lock (this) {
				nativeCachedBlock = null;
			}
		}

		internal override void BlockWasPagedIn(Array block)
		{
			lock (this) {
				nativeCachedBlock = (byte[][])block;
			}
		}

		protected override DataBlock CreateWritableCopy()
		{
			return new DataBlockStringAsUtf8(this) { Writeable = true };
		}

		protected override DataBlock CreateUnsharedCopy()
		{
			return new DataBlockStringAsUtf8(this);
		}

		protected override bool IsPayloadEqual(DataBlock dataBlock)
		{
			DataBlockStringAsUtf8 otherDataBlockStringAsUtf8 = (DataBlockStringAsUtf8)dataBlock;
			if(otherDataBlockStringAsUtf8 == null) {
				return false;
			}
			// The other block is checked and locked under its own monitor, so it cannot be
			// disposed between the check and the lock.
			lock (otherDataBlockStringAsUtf8) {
				// Ok to Dispose recently shared block
				if (otherDataBlockStringAsUtf8.Disposed) {
					return false;
				}
				otherDataBlockStringAsUtf8.Lock();
			}
			
			Array array = otherDataBlockStringAsUtf8.Block;
			if (array == null) {
				return false;
			}
			byte[][] otherDataBlockStringAsUtf8NativeBlock = (byte[][])array;

			// Both blocks stay locked during the comparison, so neither can be paged out midway.
			// Every exit path below unlocks both.
			Lock();
			bool result = true;
			if (otherDataBlockStringAsUtf8NativeBlock == null || nativeCachedBlock == null || nativeCachedBlock.Length != otherDataBlockStringAsUtf8NativeBlock.Length) {
				otherDataBlockStringAsUtf8.Unlock();
				Unlock();
				return false;
			}

			for (int i = 0; i < nativeCachedBlock.Length; i++) {
				byte[] value0 = otherDataBlockStringAsUtf8NativeBlock[i];
				byte[] value1 = nativeCachedBlock[i];

				if (value0 == null) {
					if (value1 == null) {
						continue;
					}
					result = false;
					break;
				} else if (value1 == null) {
					result = false;
					break;
				}

				if (value1.Length != value0.Length) {
					result = false;
					break;
				}

				for (int j = 0; j < value1.Length; j++) {
					if (value1[j] != value0[j]) {
						result = false;
						break;
					}
				}
				if (!result) {
					break;
				}
			}
			otherDataBlockStringAsUtf8.Unlock();
			Unlock();
			return result;
		}

		protected override void Dispose(bool disposing)
		{
			lock (this) {
				if (!Disposed) {
					if (disposing) {
						// A locked block is still in use, and disposal is skipped here so it can
						// be attempted again later.
						if (Locked) {
							return; // Try later
						}
						if (Shared && !HashCodeValid) {
							// Storage removes a block by its hash code, so the hash has to be
							// current before the payload is dropped.
							GetHashCode(); // Force hash code validation before dispose since it MUST be valid for every shared variant when it is disposed
						}
						nativeCachedBlock = null;
					} else { // Destructor
						DecreaseShareToZero();
					}
					Disposed = true;
					// Check if the block have been registered (created from ctor or deserialized)
					if (HasBeenRegistred) {
						lock (this) {
							Storage.RemoveBlock(this, GetHashCode());
						}
					}
				}
			}
		}

		#endregion

		#region Private methods and properties

		private static byte[][] ConvertToUtf8Array(string[] strings, out int byteSize) 
		{
			// A separate encoder instance is used here. Nulls stay null rows, so the null/empty
			// distinction survives the conversion from string[].
			UTF8Encoding encoder = new UTF8Encoding();
			byteSize = 0;
			byte[][] result = new byte[strings.Length][];
			for (int i = 0; i < result.Length; i++) {
				if (strings[i] == null) {
					result[i] = null;
				} else {
					result[i] = encoder.GetBytes(strings[i]);
				}
			}

			byteSize = DataType.SizeOfItems(result);
			return result;
		}

		private DataBlock<string> CreateNonCompressedBlock(bool writeable)
		{
			string[] block = new string[this.Count];
			Lock();
			for (int i = 0; i < block.Length; i++) {
				block[i] = nativeCachedBlock[i] == null ? null : StaticContentWrapperUtf8.Utf8Encoder.GetString(nativeCachedBlock[i]);
			}
			Unlock();

			DataBlock<string> result = new VariableSizedDataBlock<string>(block, FirstIndex, DataType.SizeOfItems(block));
			if (!writeable) {
				result = result.AsReadOnly();
			}
			return result;
		}
		#endregion

		#region Private classes

		/// <exclude/>
		private static class StaticContentWrapperUtf8
		{
			#region Public properties

			public static UTF8Encoding Utf8Encoder
			{
				get
				{
					return utf8Encoder;
				}
			}

			#endregion

			#region Private static readonly
			private static readonly UTF8Encoding utf8Encoder = new UTF8Encoding();
			#endregion
		}

		/// <summary>
		/// Enumerates DataBlocks. Support multi-threading as long as the enumerated block is locked during the entire enumeration
		/// </summary>
		private class BlockEnumerator : IEnumerator<string>, IDisposable
		{
			#region Constructor, destructor, dispose

			/// <summary>
			/// Constructor
			/// </summary>
			public BlockEnumerator(DataBlockStringAsUtf8 block)
			{
				this.block = block;
				blockSize = block.Count;
				this.block.Lock();
				// The array is captured once after locking, so MoveNext indexes it without further
				// locking.
				blockData = (byte[][])block.Block;
				index = -1;
			}

			/// <summary>
			/// Destructor
			/// </summary>
			~BlockEnumerator()
			{
				CorePerformanceCounters.DocumentModelFramework.FinalizerCalledData();
				// The finalizer also releases the block lock if the caller never called Dispose.
				Dispose(false);
			}

			object IEnumerator.Current
			{
				get { return Current; }
			}

			/// <summary>
			/// Gets the element in the collection at the current position of the enumerator.
			/// </summary>
			/// <returns>The element in the collection at the current position of the enumerator.</returns>
			public string Current
			{
				get
				{
					return currentValue;
				}
			}

			/// <summary>
			/// Advances the enumerator to the next element of the collection.
			/// </summary>
			/// <returns>
			/// true if the enumerator was successfully advanced to the next element; false if the enumerator has passed the end of the collection.
			/// </returns>
			public bool MoveNext()
			{
				if (++index < blockSize) {
					byte[] strData = blockData[index];
					if (strData == null) {
						currentValue = null;
					} else {
						// Each row is decoded once per step. Current then returns the cached
						// string.
						currentValue = StaticContentWrapperUtf8.Utf8Encoder.GetString(strData);
					}
					return true;
				} else {
					return false;
				}
			}

			/// <summary>
			/// Resetting is not supported.
			/// </summary>
			public void Reset()
			{
				throw new System.NotSupportedException();
			}

			/// <summary>
			/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
			/// </summary>
			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			/// <summary>
			/// Releases unmanaged and - optionally - managed resources.
			/// </summary>
			/// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
			protected void Dispose(bool disposing)
			{
				if (!disposed) {
					if (block != null) {
						block.Unlock();
						block = null;
					}
					disposed = true;
				}
			}

			#endregion

			#region Private fields

			/// <summary>
			/// The DataBlockStringAsUtf8 instance being enumerated.
			/// </summary>
			private DataBlockStringAsUtf8 block;

			/// <summary>
			/// The native data array, i.e. block.Block.
			/// </summary>
			private readonly byte[][] blockData;

			/// <summary>
			/// The current index.
			/// </summary>
			private int index;

			/// <summary>
			/// The block size.
			/// </summary>
			private readonly int blockSize;

			/// <summary>
			/// True after Dispose() is called.
			/// </summary>
			private bool disposed;

			private string currentValue;
			#endregion
		}
		#endregion
	}
}
