using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using log4net;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.Collections
{
	/// <summary>
	/// The internal storage for Column, which is also used for building columns.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Contains a list of blocks containing all data, and a state indicating if the
	/// current content is sorted.
	/// </para>
	/// <para>
	/// Subclasses codecontain type TContent which may be different from the type of the payload (TPayload).
	/// TStorage is a data structure made of TContents for efficient storage.
	/// </para>
	/// </remarks>
	/// <typeparam name="T">the type of the payload (value in one single cell for a BinaryLargeObject column for example)</typeparam>
	[Serializable]
	[DoNotUseOutsideAssembly]
	internal class DataBuffer<T> : DataBuffer, IList<T>, IList, ISerializable, IDisposable, IDataCacheValueType
	{
		#region Fields

		private const int OverheadSize = 64;
		private readonly bool offsetFieldFoundDuringDeserialization;
		private readonly int compatibilityOffset;
		private bool sorted;
		private bool disposed;
		private bool isFixedSize;
		private bool allBlocksHaveTheSameType;
		private bool noBlockHaveArrayStorage;
		private bool disableCompression;
		private bool disableSharing;
		private int itemCount;
		private int itemsPerBlock;
		private DataBlock<T>[] dataBlocks;
		private IComparer<T> comparer;
		private DataBufferIterators.RangeEnumeratorDelegate<T> rangeEnumeratorDelegate;
		private DataBufferIterators.ForwardEnumeratorDelegate<T> forwardEnumeratorDelegate;
		private DataBufferIterators.GetValuesEnumeratorDelegate<T> getValuesEnumeratorDelegate;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="blocks">blocks</param>
		/// <param name="isFixedSize"></param>
		public DataBuffer(IList<DataBlock<T>> blocks, bool isFixedSize)
		{
			using (Timing.BeginBlock("DataBuffer.DataBuffer(IList<DataBlock<T>> blocks, bool isFixedSize)"))
			{
				Init(blocks, isFixedSize);
				if (dataBlocks.Length > 0)
				{
					// This constructor always compresses and allows sharing. The four-argument
					// constructor lets the caller turn these off.
					DataBlock.TryCompressDataBlocks<T>(
						dataBlocks, true, out allBlocksHaveTheSameType, out noBlockHaveArrayStorage);
				}
				AssignIterators(this);
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="blocks">Data block containing the buffer's data.</param>
		/// <param name="isFixedSize">Flag indicating if the data size is fixed.</param>
		/// <param name="disableCompression">Disable compression of the column data.</param>
		/// <param name="disableSharing">Disable sharing of data blocks.</param>
		public DataBuffer(IList<DataBlock<T>> blocks, bool isFixedSize, bool disableCompression, bool disableSharing)
		{
			using (Timing.BeginBlock("DataBuffer.DataBuffer(IList<DataBlock<T>> blocks, bool isFixedSize)"))
			{
				Init(blocks, isFixedSize);
				this.disableCompression = disableCompression;
				this.disableSharing = disableSharing;
				if (!disableCompression)
				{
					DataBlock.TryCompressDataBlocks<T>(dataBlocks, !this.disableSharing, out allBlocksHaveTheSameType, out noBlockHaveArrayStorage);
				}
				AssignIterators(this);
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="dataBuffer">Original data buffer</param>
		public DataBuffer(DataBuffer<T> dataBuffer)
		{
			using (Timing.BeginBlock("DataBuffer.DataBuffer(DataBuffer<T> dataBuffer)"))
			{
				itemCount = dataBuffer.Count;
				isFixedSize = dataBuffer.IsFixedSize;

				// Only an exact type match is accepted, because the iterator delegates copied
				// below were chosen for the source buffer's blocks.
				if (dataBuffer.GetType() != GetType())
				{
					throw new InvalidOperationException(string.Empty);
				}
				dataBlocks = new DataBlock<T>[dataBuffer.BlockCount];
				for (int i = 0; i < dataBlocks.Length; ++i)
				{
					// Deep copies keep the new buffer's blocks independent of the source buffer's
					// blocks.
					dataBlocks[i] = dataBuffer.DataBlocks[i].DeepCopy(false);
				}

				if (isFixedSize)
				{
					if (itemCount > 0)
					{
						itemsPerBlock = dataBlocks[0].Count;
					}
					else
					{
						// An empty fixed-size buffer takes its block capacity from the page file
						// block size divided by the item size.
						itemsPerBlock = DataBlockStorage.BlockSizeInPageFile / DataType.SizeOf<T>(default(T));
					}
				}
				sorted = dataBuffer.Sorted;
				if (sorted)
				{
					comparer = dataBuffer.Comparer;
				}
				allBlocksHaveTheSameType = dataBuffer.AllBlocksHaveTheSameType;

				forwardEnumeratorDelegate = dataBuffer.ForwardEnumeratorDelegate;
				rangeEnumeratorDelegate = dataBuffer.RangeEnumeratorDelegate;
				getValuesEnumeratorDelegate = dataBuffer.GetValuesEnumeratorDelegate;
			}
		}

		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		private DataBuffer(SerializationInfo info, StreamingContext context)
		{
			SerializationInfoEnumerator enumerator = info.GetEnumerator();
			while (enumerator.MoveNext())
			{
				switch (enumerator.Name)
				{
					case "ItemCount":
						itemCount = (int)enumerator.Value;
						break;
					case "Sorted":
						sorted = (bool)enumerator.Value;
						break;
					case "IsFixedSize":
						isFixedSize = (bool)enumerator.Value;
						break;
					case "Comparer":
						comparer = (IComparer<T>)enumerator.Value;
						break;
					case "DataBlocks":
						dataBlocks = (DataBlock<T>[])enumerator.Value;
						break;
					// If the Offset field is present, it is applied to the byte and ushort int
					// blocks after deserialization. See PostDeserialization.
					case "Offset":
						compatibilityOffset = (int)enumerator.Value;
						offsetFieldFoundDuringDeserialization = true;
						break;
					case "AllBlocksHaveTheSameType":
						allBlocksHaveTheSameType = (bool)enumerator.Value;
						break;
				}
			}

			// Default iterators are used until PostDeserialization has inspected the blocks and
			// can assign specialised ones.
			forwardEnumeratorDelegate = DataBufferIterators.CreateDefaultForwardEnumerator<T>;
			rangeEnumeratorDelegate = DataBufferIterators.CreateDefaultRangeEnumerator<T>;
			getValuesEnumeratorDelegate = DataBufferIterators.CreateDefaultGetValuesEnumerator<T>;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Flag indicating if compression shall be disabled or not.
		/// </summary>
		public bool DisableCompression
		{
			get
			{
				return disableCompression;
			}
			set
			{
				disableCompression = value;
			}
		}

		/// <summary>
		/// Flag indicating if sharing of data blocks shall be disabled or not.
		/// </summary>
		public bool DisableSharing
		{
			get
			{
				return disableSharing;
			}
			set
			{
				disableSharing = value;
			}
		}

		/// <summary>
		/// Gets whether the contents are sorted or not.
		/// </summary>
		public bool Sorted
		{
			get { return sorted; }

			[Protected]
			set { sorted = value; }
		}

		/// <summary>
		/// Gets the IComparer instance used to sort the contents, if Sorted returns true
		/// </summary>
		public IComparer<T> Comparer
		{
			get { return comparer; }
		}


		/// <summary>
		/// Returns number of data blocks in the buffer.
		/// </summary>
		public int BlockCount
		{
			get { return dataBlocks.Length; }
		}

		/// <summary>
		/// Holds the entire buffer of data.
		/// </summary>
		public DataBlock<T>[] DataBlocks
		{
			get { return dataBlocks; }
			set
			{
				// Careful! This property will only work if a new buffer is built,
				// then the DataBlocks are loaded from this one, put in a list and
				// then the DataBlock property for the new buffer is set with this list
				if (value != null && value.Length > 0)
				{
					dataBlocks = value;
					itemCount = 0;
					for (int i = 0; i < dataBlocks.Length; ++i)
					{
						itemCount += dataBlocks[i].Count;
					}
					if (isFixedSize)
					{
						itemsPerBlock = dataBlocks[0].Count;
					}
				}
				else
				{
					dataBlocks = Array.Empty<DataBlock<T>>();
					itemCount = 0;
					if (isFixedSize)
					{
						itemsPerBlock = DataBlockStorage.BlockSizeInPageFile / DataType.SizeOf<T>(default(T));
					}
				}
				sorted = false;
			}
		}

		/// <summary>
		/// Returns true if all blocks have the same type.
		/// </summary>
		public bool AllBlocksHaveTheSameType
		{
			get { return allBlocksHaveTheSameType; }
			set { allBlocksHaveTheSameType = value; }
		}

		/// <summary>
		/// Returns true if no block uses array as storage.
		/// </summary>
		public bool NoBlockHaveArrayStorage
		{
			get { return noBlockHaveArrayStorage; }
			set { noBlockHaveArrayStorage = value; }
		}

		/// <summary>
		/// Gets the number of items in the buffer.
		/// </summary>
		public int Count
		{
			get { return itemCount; }
		}

		/// <summary>
		/// Gets whether the buffer is read only.
		/// </summary>
		public bool IsReadOnly
		{
			get { return false; }
		}

		/// <summary>
		/// Gets whether access to the buffer is synchronized.
		/// </summary>
		public bool IsSynchronized
		{
			get { return false; }
		}

		/// <summary>
		/// Gets the object used to synchronize access to the buffer.
		/// </summary>
		public object SyncRoot
		{
			get { return null; }
		}

		/// <summary>
		/// Gets whether all blocks hold a fixed number of items.
		/// </summary>
		public bool IsFixedSize
		{
			get { return isFixedSize; }
		}


		#endregion

		#region Delegate overrides

		/// <summary>
		/// Delgate used by GetEnumerator.
		/// Exchanging this public delegate is a potential performance optimization.
		/// </summary>
		protected DataBufferIterators.RangeEnumeratorDelegate<T> RangeEnumeratorDelegate
		{
			get { return rangeEnumeratorDelegate; }
			set { rangeEnumeratorDelegate = value; }
		}

		/// <summary>
		/// Delegate used in EnumerateForwards
		/// Exchanging this public delegate is a potential performance optimization.
		/// </summary>
		protected DataBufferIterators.ForwardEnumeratorDelegate<T> ForwardEnumeratorDelegate
		{
			get { return forwardEnumeratorDelegate; }
			set { forwardEnumeratorDelegate = value; }
		}

		/// <summary>
		/// Delegate used in the GetValues function.
		/// Exchanging this public delegate is a potential performance optimization.
		/// </summary>
		protected DataBufferIterators.GetValuesEnumeratorDelegate<T> GetValuesEnumeratorDelegate
		{
			get { return getValuesEnumeratorDelegate; }
			set { getValuesEnumeratorDelegate = value; }
		}
		#endregion
		#region IList<Tpayload> Members

		/// <summary>
		/// Retrieves the value at the specified index
		/// </summary>
		public virtual T this[int index]
		{
			get
			{
				int blockIndex = FindBlock(index);
				// The block is indexed with the buffer-wide index, not with an offset inside the
				// block.
				return dataBlocks[blockIndex][index];
			}

			set
			{
				int blockIndex = FindBlock(index);
				dataBlocks[blockIndex][index] = value;
			}
		}

		#endregion

		#region IList Members

		object IList.this[int index]
		{
			get { return this[index]; }
			set { this[index] = (T)value; }
		}

		/// <summary>
		/// Initializes asynchronous page-in of data stored in currently pagedout blocks in the given data blocks.
		/// Paged-out blocks containing values needed to access the given indexes will be queued for background page in.
		/// </summary>
		/// <param name="dataBlocks"></param>
		/// <param name="indexes"></param>
		public static void InitBackgroundPageIn(DataBlock<T>[] dataBlocks, IEnumerable<int> indexes)
		{
			if (dataBlocks == null || dataBlocks.Length == 0)
			{
				return;
			}
			int maxIndex = -1;
			int minIndex = -1;
			List<DataBlock> blocksToPageIn = new List<DataBlock>();

			DataBlock<T> block = null;
			int maxIndexInDataBlocks = dataBlocks[dataBlocks.Length - 1].LastIndex;
			bool isFixedSizeType = DataType.HasFixedSize(typeof(T));
			int fixSize = dataBlocks[0].Count;
			int blockId;
			foreach (int index in indexes)
			{
				// Consecutive indexes that fall inside the block found last are skipped without a
				// lookup, so indexes in ascending order touch each block only once.
				if (index > maxIndex || index < minIndex)
				{
					if (index <= maxIndexInDataBlocks)
					{
						// Only need to find the address of the blocks of the index if it is not already in ram
						if (isFixedSizeType)
						{
							// For a fixed-size type every block is assumed to hold as many items
							// as block 0. Example: with 1000 items per block, index 2500 is in
							// block 2.
							blockId = index / fixSize;
						}
						else
						{
							blockId = DataBlock.FindBlock(dataBlocks, index);
						}
						block = dataBlocks[blockId];
						if (!block.BlockIsInMemory)
						{
							blocksToPageIn.Add(block);
						}
						maxIndex = block.LastIndex;
						minIndex = block.FirstIndex;
					}
					else
					{
						ILog log = LogManager.GetLogger(typeof(DataBuffer<T>));
						if (log.IsWarnEnabled)
						{
							log.Warn("DataBuffer: InitBackgroundPageIn called with index=" + index + ". Largest allowed index=" + maxIndexInDataBlocks);
						}
						// The first index beyond the last block ends the scan. Blocks collected
						// before it are still queued.
						break;
					}
				}
			}

			// Blocks are handed to the storage only when the new blocks plus those already queued
			// reach the storage's minimum count for a background page-in.
			if (blocksToPageIn.Count + dataBlocks[0].Storage.BlocksInPageInQueue >= dataBlocks[0].Storage.MinBlockCountForBackgroundPageIn)
			{
				dataBlocks[0].Storage.AddBlocksToPageInList(dataBlocks, blocksToPageIn);
			}
			blocksToPageIn = null;
			block = null;
		}

		/// <summary>
		/// Initializes asynchronous page-in of data stored in currently pagedout blocks in the given data blocks in the
		/// given range of blocks. Paged-out blocks containing values needed to access the given indexes will be queued
		/// for background page in.
		/// </summary>
		/// <param name="dataBlocks"></param>
		/// <param name="startBlock"></param>
		/// <param name="endBlock"></param>
		public static void InitBackgroundPageIn(DataBlock<T>[] dataBlocks, int startBlock, int endBlock)
		{
			if (dataBlocks.Length == 0)
			{
				return;
			}

			// startBlock and endBlock are inclusive and may be given in either order.
			if (startBlock > endBlock)
			{
				int temp = startBlock;
				startBlock = endBlock;
				endBlock = temp;
			}

			// When the requested range plus the blocks already queued stays below the minimum
			// count, nothing is queued at all. This check runs before the blocks are scanned.
			if (((endBlock - startBlock) + 1) + dataBlocks[0].Storage.BlocksInPageInQueue <
			    dataBlocks[0].Storage.MinBlockCountForBackgroundPageIn)
			{
				return;
			}

			List<DataBlock> blocksToPageIn = new List<DataBlock>();
			for (int i = startBlock; i <= endBlock; i++)
			{
				if (!dataBlocks[i].BlockIsInMemory)
				{
					blocksToPageIn.Add(dataBlocks[i]);
				}
			}

			dataBlocks[0].Storage.AddBlocksToPageInList(dataBlocks, blocksToPageIn);
		}

		/// <summary>
		/// Copy all the data block in this DataBuffer. This method can make sure that all copied data blocks can be random access write.
		/// </summary>
		/// <param name="allowRandomAccessWriting"></param>
		/// <returns></returns>
		public DataBlock<T>[] CopyDataBlocks(bool allowRandomAccessWriting)
		{
			DataBlock<T>[] dataBlocksCopy = new DataBlock<T>[dataBlocks.Length];
			for (int i = 0; i < dataBlocks.Length; i++)
			{
				dataBlocksCopy[i] = dataBlocks[i].DeepCopy(allowRandomAccessWriting);
			}
			return dataBlocksCopy;
		}

		/// <summary>
		/// Tries to free memory by forcing page outs of the entire buffer
		/// </summary>
		/// <param name="forcePageOut">forcePageOut</param>
		public void MinimizeMemoryFootprint(bool forcePageOut)
		{
			if (Count <= 0)
			{
				return;
			}

			// Each large object frees its own memory first, and after that the blocks of this
			// buffer are offered for page-out.
			if (typeof(T) == typeof(BinaryLargeObject))
			{
				for (int i = 0; i < dataBlocks.Length; i++)
				{
					foreach (T blob in dataBlocks[i])
					{
						if (blob != null)
						{
							(blob as BinaryLargeObject).MinimizeMemoryFootprint(forcePageOut);
						}
					}
				}
			}
			dataBlocks[0].Storage.BlocksCanBePagedOut(dataBlocks, forcePageOut);
		}


		/// <summary>
		/// Pages in all blocks, to make sure that all data is in memory for fast access to the blocks.
		/// </summary>
		public void EnsureBlocksInMemory()
		{
			if (Count > 0)
			{
				dataBlocks[0].Storage.PageInBlocks(dataBlocks);
			}
		}

		/// <summary>
		/// Locates the block in which the given index is found.
		/// </summary>
		/// <param name="index">the index</param>
		/// <returns>the block</returns>
		public int FindBlock(int index)
		{
			if (isFixedSize)
			{
				// Fixed-size buffers locate a block by division. Example: with 500 items per
				// block, index 1234 is in block 2.
				return index / itemsPerBlock;
			}
			else
			{
				return DataBlock.FindBlock(dataBlocks, index);
			}
		}

		#endregion

		#region IEnumerable<T> Members

		/// <summary>
		/// Returns an enumerator that iterates through the buffer.
		/// </summary>
		/// <returns>an enumerator</returns>
		public IEnumerator<T> GetEnumerator()
		{
			return rangeEnumeratorDelegate(DataBlocks, 0, Count - 1);
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		#region Enumerate API

		/// <summary>
		/// Returns an iterable within one buffer
		/// Note the need to use using blocks to ensure any pinned memory is freed,
		/// see AttributesBuffer for usage
		/// </summary>
		/// <param name="start"></param>
		/// <param name="end"></param>
		/// <returns></returns>
		public IEnumerable<T> Enumerate(int start, int end)
		{
			return new DataBufferIterators.RangeEnumerable<T>(rangeEnumeratorDelegate, DataBlocks, start, end);
		}

		/// <summary>
		/// Returns an iterator over the data object.
		/// It is the responsibility of the caller to make sure the
		/// the iterator can be forwards iterated by passing an ordered IList.
		/// Otherwise this function is equivalent to calling each element in turn as opposed
		/// to the GetValues method where the ordering of the values actually passed in can differ
		/// </summary>
		/// <param name="indexes"></param>
		/// <returns></returns>
		public IEnumerable<T> EnumerateForwards(IEnumerable<int> indexes)
		{
			return new DataBufferIterators.ForwardEnumerable<T>(forwardEnumeratorDelegate, DataBlocks, indexes);
		}

		/// <summary>
		/// Initializes backgound page in for the given indexes.
		/// </summary>
		/// <param name="indexes">The indexes.</param>
		public void InitGetValues(IEnumerable<int> indexes)
		{
			if (Count > 0 && dataBlocks[0].Storage.PagedOutItemCount > 0)
			{
				if (indexes == null)
				{
					// The non-pageable branch pages in the byte blocks held by each
					// BinaryLargeObject. The indexes are then treated as positions in that
					// combined byte block list.
					if (!DataType.IsPageable(typeof(T)))
					{
						InitBackgroundPageInPagableContent(indexes);
					}
					else
					{
						InitBackgroundPageIn(dataBlocks, 0, dataBlocks.Length - 1);
					}
				}
				else
				{
					if (!DataType.IsPageable(typeof(T)))
					{
						InitBackgroundPageInPagableContent(indexes);
					}
					else
					{
						InitBackgroundPageIn(dataBlocks, indexes);
					}
				}
			}
		}

		/// <summary>
		/// Will get the values stored in the dataobject in a given range.
		/// The array storeArray must have the same or larger size (it can be larger in this case) than stop-start
		/// Note that start may be greater than stop as this is expected to store the values in the same order as the ordering
		/// of the in node apart from being offset by a global offset equal to start.
		/// </summary>
		/// <param name="start">Start index (inclusive, so that this value itself will be included) for the collection of values.</param>
		/// <param name="stop">Stop index (not inclusive, so that this value will never be included) for the collection of values.</param>
		/// <param name="storeArray">Storage of the values.</param>
		public void GetValues(int start, int stop, T[] storeArray)
		{
			if (storeArray == null)
			{
				throw new ArgumentException("Attempt to retrieve values from GetValues with argument equal to null");
			}
			if (stop < start)
			{
				throw new ArgumentException("Stop is smaller than start.");
			}
			if (start < 0)
			{
				throw new ArgumentException("Start is less than zero.");
			}
			if (stop >= Count)
			{
				throw new ArgumentException("Stop is greater than or equal to count.");
			}
			// stop is treated as inclusive here, so the array needs stop - start + 1 slots.
			// Example: start 10 and stop 19 need 10 slots.
			if (storeArray.Length < stop - start + 1)
			{
				throw new ArgumentException("Attempt to retrieve more values from GetValues than can be stored in result array");
			}

			getValuesEnumeratorDelegate(this).GetTheValues(start, stop, storeArray);
		}

		#endregion

		#region Sort API

		/// <summary>
		/// Mark the content of the buffer as sorted, given the provided IComparer (which can be null if you need a default comparer for the payload)
		/// </summary>
		/// <param name="comparer"></param>
		public void SetSorted(IComparer<T> comparer)
		{
			sorted = true;
			this.comparer = comparer ?? Comparer<T>.Default;
		}

		/// <summary>
		/// Empties the BinaryLargeObjectStore and sorts all elements using the default comparer.
		/// </summary>
		public void Sort()
		{
			Sort(Comparer<T>.Default, false);
		}

		/// <summary>
		/// Empties the BinaryLargeObjectStore and sorts all the elements according to the
		/// original unsorted order. Optionally returns the original unsorted order in a new Column.
		/// Note that even though the name of this routine is very similar to the equivalent
		/// in the DataColumn class, the semantics is too different to allow us to use
		/// equivalent notation
		/// </summary>
		/// <param name="comparer">the comparer to use for comparison</param>
		public void Sort(IComparer<T> comparer)
		{
			Sort(comparer, false);
		}

		/// <summary>
		/// Empties the BinaryLargeObjectStore and sorts all the elements according to the
		/// given comparer. Optionally returns the original unsorted order in a new Column.
		/// </summary>
		/// <param name="comparer">the comparer to use</param>
		/// <param name="returnSortedToUnsortedMap">
		/// flag indicating if the column with sorted to unsorted map should be returned
		/// </param>
		/// <returns>column with sorted to unsorted map or null</returns>
		public DataBuffer<int> Sort(IComparer<T> comparer, bool returnSortedToUnsortedMap)
		{
			DataBuffer<int> bufferWithSortedOrder;
			using (Timing.BeginBlock("DataBuffer.Sort"))
			{
				// Sort dataBlocks entirely in memory

				this.comparer = comparer;

				// With 0 or 1 items the buffer is already in order, so it is only flagged as
				// sorted. If a map is requested it is built as empty or as a single 0.
				if (Count <= 1) // Do not try to sort an empty list of just a single element
				{
					// This does not mean that the data still is in memory...
					sorted = true;
					if (returnSortedToUnsortedMap)
					{
						DataBufferBuilder<int> builder = new DataBufferBuilderIntAsByte(0);

						if (Count == 1)
						{
							builder.Add(0);
						}

						return builder.Build();
					}

					return null;
				}

				if (!returnSortedToUnsortedMap)
				{
					// Plain sort

					DoSort(comparer);

					// The sorted blocks are made read-only again before compression and before the
					// iterators are chosen, because both depend on the final block types.
					MakeBlocksImmutable<T>(dataBlocks, false);

					// Compress the dataBlocks, if applicable.
					if (!disableCompression)
					{
						DataBlock.TryCompressDataBlocks<T>(
							dataBlocks, !disableSharing, out allBlocksHaveTheSameType, out noBlockHaveArrayStorage);
					}

					// The iterators are picked from the current block types, so this call must
					// follow TryCompressDataBlocks, which may change those types.
					AssignIterators<T>(this);

					sorted = true;
					return null;
				}
				else
				{
					// Each slot starts out holding its own position, for example 0, 1, 2, 3. After
					// the paired sort, slot k holds the original index of the item that now sits
					// at position k.
					DataBlock<int>[] originalIndexes = CreateListForSortedIndexes();

					this.DoSort<int>(ref originalIndexes, comparer);

					MakeBlocksImmutable<T>(dataBlocks, false);

					// Compress the dataBlocks, if applicable.
					if (!disableCompression)
					{
						DataBlock.TryCompressDataBlocks<T>(
							dataBlocks, !disableSharing, out allBlocksHaveTheSameType, out noBlockHaveArrayStorage);
					}

					AssignIterators<T>(this);

					sorted = true;

					// Every value in originalIndexes lies in the range 0 to Count - 1, which
					// allows the smallest integer storage. The source int blocks are disposed
					// while they are copied.
					bufferWithSortedOrder = CreateCompactIntBuffer(originalIndexes, 0, Count - 1);
				}
			}
			return bufferWithSortedOrder;
		}

		/// <summary>
		/// Sorts this buffer and another buffer identically.
		/// </summary>
		/// <typeparam name="TValue">the other buffer's content type.</typeparam>
		/// <param name="valueBuffer">the buffer to sort identically.</param>
		public void Sort<TValue>(DataBuffer<TValue> valueBuffer)
		{
			Sort<TValue>(valueBuffer, null);
		}

		/// <summary>
		/// Sorts this buffer and another buffer identically.
		/// </summary>
		/// <typeparam name="TValue">the other buffer's content type.</typeparam>
		/// <param name="valueBuffer">the buffer to sort identically.</param>
        /// <param name="comparer">Compares objects according to their relative order.</param>
        public void Sort<TValue>(DataBuffer<TValue> valueBuffer, IComparer<T> comparer)
		{
			// The value buffer is marked unsorted even when nothing is moved.
			if (this.Count <= 1)
			{
				this.sorted = true;
				this.comparer = comparer ?? this.comparer ?? Comparer<T>.Default;
				valueBuffer.Sorted = false;
				return;
			}

			// The value type must have a fixed size.
			if (!DataType.HasFixedSize(typeof(TValue)))
			{
				throw new ArgumentException("DataBuffer.Sort<TValue> called with variable sized type for TValue");
			}
			if (this.Count != valueBuffer.Count)
			{
				throw new ArgumentException("DataBuffer.Sort<TValue> called with different sizes of the buffers");
			}

			DataBlock<TValue>[] valueBlocks = valueBuffer.DataBlocks;

			Type valueBufferType = valueBuffer.GetType();
			Type thisType = this.GetType();


			bool unsharableValueBuffer = true;

			// If the value buffer is of a different buffer type, its values are copied into
			// fixed-size blocks shaped like this buffer's blocks, and those copies are sorted
			// instead.
			if (thisType != valueBufferType)
			{
				valueBlocks = this.BuildValueListForSorting(valueBuffer);
				unsharableValueBuffer = false;
			}

			this.DoSort(ref valueBlocks, comparer);

			MakeBlocksImmutable<T>(dataBlocks, false);
			// When the sort worked directly on the value buffer's own blocks, they only need to be
			// made read-only again before being handed back.
			if (unsharableValueBuffer)
			{
				// The sort action operated directly on the value block
				MakeBlocksImmutable<TValue>(valueBlocks, false);
				// Assigning DataBlocks recounts the items and clears the value buffer's Sorted
				// flag.
				valueBuffer.DataBlocks = valueBlocks;
			}
			else
			{
				// The sort action operated on a copy, needs to be rebuilt
				valueBuffer.DataBlocks = RebuildValueBlocksAfterSorting(valueBlocks);
			}


			this.sorted = true;
			this.comparer = comparer ?? this.comparer ?? Comparer<T>.Default;
			// The value buffer follows this buffer's order, which is not its own sort order, so it
			// is marked unsorted.
			valueBuffer.Sorted = false;

			// Compress the dataBlocks, if applicable.
			if (!disableCompression)
			{
				DataBlock.TryCompressDataBlocks<T>(dataBlocks, !disableSharing, out allBlocksHaveTheSameType, out noBlockHaveArrayStorage);
			}

			AssignIterators(this);

			// Compress the dataBlocks if applicable.
			if (valueBuffer.DisableCompression == false)
			{
				bool allBlocksHaveTheSameValueType;
				bool noblockHaveArrayStorage;
				DataBlock.TryCompressDataBlocks<TValue>(valueBuffer.DataBlocks,
					!valueBuffer.DisableSharing, out allBlocksHaveTheSameValueType, out noblockHaveArrayStorage);
				valueBuffer.AllBlocksHaveTheSameType = allBlocksHaveTheSameValueType;
				valueBuffer.NoBlockHaveArrayStorage = noblockHaveArrayStorage;
			}

			// The value buffer's iterators are reassigned after its blocks have been replaced and
			// possibly compressed.
			AssignIterators(valueBuffer);
		}
		#endregion

		#region ISerializable Members

		/// <summary>
		/// For serialization.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("ItemCount", Count);
			info.AddValue("BlockCount", BlockCount);
			info.AddValue("Sorted", sorted);
			info.AddValue("IsFixedSize", isFixedSize);
			// The comparer is written only when the buffer is sorted. The deserialization
			// constructor reads whatever fields are present.
			if (sorted)
			{
				info.AddValue("Comparer", comparer);
			}

			// For a string buffer whose first block has InstantiatedVersion 0, the blocks are
			// rebuilt through a builder before they are written. The old blocks are disposed as
			// they are copied.
			if (typeof(T) == typeof(string) && (BlockCount > 0 && dataBlocks[0].InstantiatedVersion == 0))
			{
				EnsureBlocksInMemory();
				DataBufferBuilder<T> builder = new DataBufferBuilder<T>(false);
				for (int i = 0; i < dataBlocks.Length; i++)
				{
					builder.AddRange((T[])(object)dataBlocks[i].Block);
					if (!dataBlocks[i].DisposableContent)
					{
						dataBlocks[i].Dispose();
					}
				}
				DataBuffer<T> updatedDataBuffer = builder.Build();
				dataBlocks = updatedDataBuffer.DataBlocks;
			}

			info.AddValue("AllBlocksHaveTheSameType", allBlocksHaveTheSameType);
			info.AddValue("DataBlocks", dataBlocks, typeof(DataBlock<T>[]));
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Dispose
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		#region IList members

		/// <summary>
		/// Not supported
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public int Add(object value)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Determines if the column contains a specific value.
		/// </summary>
		/// <param name="value">value</param>
		/// <returns>true if the column contains the given value</returns>
		public bool Contains(object value)
		{
			return (value is T && Contains((T)value));
		}

		/// <summary>
		/// Retrieves the index for a given value. If it is not found -1 is returned.
		/// </summary>
		/// <param name="value">value</param>
		/// <returns>index of the value</returns>
		public int IndexOf(object value)
		{
			return (value is T ? IndexOf((T)value) : -1);
		}

		/// <summary>
		/// Not supported
		/// </summary>
		/// <param name="index"></param>
		/// <param name="value"></param>
		public void Insert(int index, object value)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Not supported
		/// </summary>
		/// <param name="value"></param>
		public void Remove(object value)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Copies the contents of this buffer to an array
		/// </summary>
		/// <param name="array">Destination</param>
		/// <param name="index">Start index</param>
		public void CopyTo(Array array, int index)
		{
			CopyTo((T[])array, index);
		}

		#endregion

		#region IList<TPayload> members

		/// <summary>
		/// Locates the index of a given item
		/// </summary>
		/// <param name="item">the item</param>
		/// <returns>the index, or -1 if not found</returns>
		public int IndexOf(T item)
		{
			if (sorted)
			{
				// A sorted buffer is searched with its comparer, so with duplicates the index
				// returned may be any matching position rather than the first one.
				return BinarySearch(item);
			}

			int localCount = 0;
			foreach (T current in this)
			{
				// The linear search calls Equals on item, so a null item throws for reference
				// types.
				if (item.Equals(current))
				{
					return localCount;
				}
				++localCount;
			}

			return -1;
		}

		/// <summary>
		/// Not supported
		/// </summary>
		/// <param name="index"></param>
		/// <param name="item"></param>
		public void Insert(int index, T item)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Not supported
		/// </summary>
		/// <param name="index"></param>
		void IList.RemoveAt(int index)
		{
			RemoveAt(index);
		}


		#endregion

		#region ICollection members

		/// <summary>
		/// Not supported
		/// </summary>
		/// <param name="item"></param>
		public void Add(T item)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Not supported
		/// </summary>
		/// <param name="index"></param>
		public void RemoveAt(int index)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Not supported
		/// </summary>
		public void Clear()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Determines if the column contains a given value
		/// </summary>
		/// <param name="item">the item</param>
		/// <returns>true iff the item is found</returns>
		public bool Contains(T item)
		{
			return (IndexOf(item) != -1);
		}

		/// <summary>
		/// Copies the contents of this buffer to an array
		/// </summary>
		/// <param name="array">Destination</param>
		/// <param name="arrayIndex">Start index of the destination</param>
		public void CopyTo(T[] array, int arrayIndex)
		{
			Robustness.ValidateArgumentNotNegative("arrayIndex", arrayIndex);

			// Example: 100 items copied at arrayIndex 5 need an array of at least 105 elements.
			if (array.Length < arrayIndex + Count)
			{
				throw new ArgumentException("DataBuffer.CopyTo: Array cannot store all elements.  Destination array capacity = " + array.Length + " start index = " + arrayIndex + ", items in DataBuffer = " + Count);
			}
			int counter = arrayIndex;
			foreach (T element in this)
			{
				array[counter] = element;
				++counter;
			}
		}

		/// <summary>
		/// Not supported
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public bool Remove(T item)
		{
			throw new NotSupportedException();
		}

		#endregion

		#region IDataCacheValueType Members

		int IDataCacheValueType.ByteSize
		{
			get
			{
				// The size counts a fixed overhead plus 4 bytes per block reference. The blocks'
				// own contents are added in SizeWithChildren.
				int size = OverheadSize;
				if (dataBlocks != null)
				{
					size += sizeof(uint) * dataBlocks.Length;
				}
				return size;
			}
		}

		bool IDataCacheValueType.Immutable
		{
			get
			{
				if (dataBlocks != null)
				{
					for (int i = 0; i < dataBlocks.Length; i++)
					{
						if (dataBlocks[i].Immutable == false)
						{
							return false;
						}
					}
				}
				return true;
			}
		}

		int IDataCacheValueType.SizeWithChildren
		{
			get
			{
				int size = ((IDataCacheValueType)this).ByteSize;
				if (dataBlocks != null)
				{
					for (int i = 0; i < dataBlocks.Length; i++)
					{
						// Blocks that can be paged out count only their in-memory overhead,
						// because their data may not be resident.
						if (dataBlocks[i].NonPageableBlock)
						{
							size += dataBlocks[i].SizeWithChildren;
						}
						else
						{
							// If not in a non pageable page in file then only add overhead
							size += DataBlock.OverheadSizeInMemory;
						}

					}
				}
				return size;
			}
		}
		#endregion

		#region protected

		/// <summary>
		/// Gets the block count of some block.
		/// </summary>
		/// <param name="index">the index of the block, must between [0, (number of blocks -1)]</param>
		/// <returns>the count of elements in the input block.</returns>
		private int BlockSize(int index)
		{
			if (index < dataBlocks.Length)
			{
				return dataBlocks[index].Count;
			}
			throw new ArgumentException("DataBuffer.BlockSize called with index larger than block count");
		}

		/// <summary>
		/// Disposes managed and unmanaged resources.
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The disposed flag keeps the blocks from being disposed twice if Dispose is
				// called again.
				if (!disposed)
				{
					for (int i = 0; i < dataBlocks.Length; i++)
					{
						dataBlocks[i].Dispose();
					}
				}
				disposed = true;
			}
		}
		#endregion

		#region private

		/// <summary>
		/// This replaces each block with a read-only block, or, for a deserialized block that is
		/// already shared, only increases its share count. It runs as a cancellable progress
		/// subtask, so CheckCancel can throw partway through and leave some blocks converted and
		/// others not.
		/// </summary>
		private static void MakeBlocksImmutable<TPayload>(DataBlock<TPayload>[] dataBlocks, bool fromDeserializationCode)
		{
			ProgressService.CurrentProgress.ExecuteSubtask(
				Resources.ProgressTitle_OptimizingMemoryAfterSorting, dataBlocks.Length,
				new SimpleDeterminateProgressFormatter(Resources.Progress_OptimizingMemoryAfterSorting),
				delegate
				{
					for (int i = 0; i < dataBlocks.Length; i++)
					{
						// A deserialized shared block keeps its identity so that other buffers
						// that reference it still point to the same instance. It only takes one
						// more share.
						if (fromDeserializationCode && dataBlocks[i].IsDeserializedBlock && dataBlocks[i].Shared)
						{
							dataBlocks[i].IncreaseShare();
						}
						else
						{
							// AsReadOnly will produce a new block if the current one isn't readonly, so assigning the result is important.
							dataBlocks[i] = (DataBlock<TPayload>)(object)dataBlocks[i].AsReadOnly();
						}

						ProgressService.CurrentProgress.TryReportProgress();
						ProgressService.CurrentProgress.CheckCancel();
					}
				});
		}

		private static DataBlock<TValue>[] RebuildValueBlocksAfterSorting<TValue>(DataBlock<TValue>[] valueBlocks)
		{
			DataBuffer<TValue> sortedValueBuffer;
			using (Timing.BeginBlock("DataBuffer.RebuildValueBlocksAfterSorting"))
			{
				DataBufferBuilder<TValue> builder = new DataBufferBuilder<TValue>(false);

				for (int blockOffset = 0; blockOffset < valueBlocks.Length; blockOffset++)
				{
					// Each block is locked while the builder copies it. A block without disposable
					// content is disposed after its data has been copied.
					valueBlocks[blockOffset].Lock();
					builder.AddBlock(valueBlocks[blockOffset]);
					valueBlocks[blockOffset].Unlock();
					if (valueBlocks[blockOffset].DisposableContent == false)
					{
						valueBlocks[blockOffset].Dispose();
					}
				}
				sortedValueBuffer = builder.Build();
			}
			return sortedValueBuffer.DataBlocks;
		}

		/// <summary>
		///  Assume that all elements in intBlocks only have value between minValue, maxValue
		///  Thus create the smallest possible buffer using either IntAsNibble, IntAsByte or IntAsShort
		///  and copies the contents into the new buffer.
		/// </summary>
		/// <param name="intBlocks"></param>
		/// <param name="minValue"></param>
		/// <param name="maxValue"></param>
		/// <returns></returns> 
		private static DataBuffer<int> CreateCompactIntBuffer(DataBlock<int>[] intBlocks, int minValue, int maxValue)
		{
			DataBufferBuilder<int> compactIntBuilder;
			using (Timing.BeginBlock("DataBuffer.CreateCompactIntBuffer"))
			{
				compactIntBuilder = DataBufferBuilder<int>.CreateCompactIntBuilder(minValue, maxValue, false);

				ProgressService.CurrentProgress.ExecuteSubtask(
					Resources.ProgressTitle_OptimizingMemoryUsage, intBlocks.Length,
					new SimpleDeterminateProgressFormatter(Resources.Progress_OptimizingMemoryUsage),
					delegate
					{
						for (int i = 0; i < intBlocks.Length; i++)
						{
							intBlocks[i].Lock();
							compactIntBuilder.AddBlock(intBlocks[i]);
							intBlocks[i].Unlock();
							intBlocks[i].Dispose();
							ProgressService.CurrentProgress.TryReportProgress();
							ProgressService.CurrentProgress.CheckCancel();
						}
					});
			}
			return compactIntBuilder.Build();
		}

		/// <summary>
		/// Assigns the iterators during construction.
		/// </summary>
		/// <typeparam name="TStorage"></typeparam>
		/// <param name="buffer"></param>
		private static void AssignIterators<TStorage>(DataBuffer<TStorage> buffer)
		{
			object[] iterators;
			DataBufferIterators.DetermineIterators<TStorage>(
				buffer.DataBlocks, buffer.AllBlocksHaveTheSameType, buffer.NoBlockHaveArrayStorage, out iterators);
			buffer.RangeEnumeratorDelegate = iterators[0] as DataBufferIterators.RangeEnumeratorDelegate<TStorage>;
			buffer.ForwardEnumeratorDelegate = iterators[1] as DataBufferIterators.ForwardEnumeratorDelegate<TStorage>;
			buffer.GetValuesEnumeratorDelegate = iterators[2] as DataBufferIterators.GetValuesEnumeratorDelegate<TStorage>;
		}

		/// <summary>
		/// Common constructor helper.
		/// </summary>
		/// <param name="blocks"></param>
		/// <param name="isFixedSize"></param>

		private void Init(IList<DataBlock<T>> blocks, bool isFixedSize)
		{
			dataBlocks = new DataBlock<T>[blocks.Count];
			itemCount = 0;
			for (int i = 0; i < blocks.Count; i++)
			{
				dataBlocks[i] = blocks[i];
				itemCount += blocks[i].Count;
			}
			this.isFixedSize = isFixedSize;

			if (isFixedSize)
			{
				if (itemCount > 0)
				{
					itemsPerBlock = dataBlocks[0].Count;
				}
				else
				{
					itemsPerBlock = DataBlockStorage.BlockSizeInPageFile / DataType.SizeOf<T>(default(T));
				}
			}

			allBlocksHaveTheSameType = true;
			noBlockHaveArrayStorage = true;
			if (dataBlocks.Length > 0)
			{
				DataBlock.DataBlockType blockType = dataBlocks[0].BlockType;
				if (dataBlocks[0].ContainsBlockArray)
				{
					noBlockHaveArrayStorage = false;
				}
				// Set allBlocksHaveTheSameType to false if there are 2 or more blocks that are of different types.
				// Also set noBlockHaveArrayStorage to false if some block use array as block storage.
				for (int i = 1; i < dataBlocks.Length; i++)
				{
					// The scan stops early once both flags are false, since neither flag can
					// change back.
					if (allBlocksHaveTheSameType == false && noBlockHaveArrayStorage == false)
					{
						break;
					}
					if (dataBlocks[i].BlockType != blockType)
					{
						allBlocksHaveTheSameType = false;
					}
					if (dataBlocks[i].ContainsBlockArray)
					{
						noBlockHaveArrayStorage = false;
					}
				}
			}
		}

		/// <summary>
		/// The byte blocks of all non-null large objects are collected in order into one array, so
		/// the indexes refer to that flattened list and not to rows.
		/// </summary>
		private void InitBackgroundPageInPagableContent(IEnumerable<int> indexes)
		{
			if (typeof(T) == typeof(BinaryLargeObject))
			{
				List<DataBlock<byte>> blocksToPageIn = new List<DataBlock<byte>>();
				for (int i = 0; i < dataBlocks.Length; i++)
				{
					foreach (T blob in dataBlocks[i])
					{
						if (blob != null)
						{
							DataBlock<byte>[] thisBlock = (blob as BinaryLargeObject).Value;
							for (int j = 0; j < thisBlock.Length; j++)
							{
								blocksToPageIn.Add(thisBlock[j]);
							}
						}
					}
				}
				if (indexes == null)
				{
					DataBuffer<byte>.InitBackgroundPageIn(blocksToPageIn.ToArray(), 0, blocksToPageIn.Count - 1);
				}
				else
				{
					DataBuffer<byte>.InitBackgroundPageIn(blocksToPageIn.ToArray(), indexes);
				}
			}
		}

		/// <summary>
		/// Called after object is deserialized.
		/// </summary>
		/// <param name="context"></param>
		[OnDeserialized]
		private void PostDeserialization(StreamingContext context)
		{
			// itemsPerBlock is recomputed here because it is not a serialized field.
			if (itemCount > 0)
			{
				itemsPerBlock = dataBlocks[0].Count;
			}
			else
			{
				itemsPerBlock = DataBlockStorage.BlockSizeInPageFile / DataType.SizeOf<T>(default(T));
			}

			// If we deserialized a structure using the Offset field, then we go look at each block and 
			// update the offset for all the datablocks in the array so that further constructions know.
			if (offsetFieldFoundDuringDeserialization == true && dataBlocks != null)
			{
				for (int i = 0; i < dataBlocks.Length; ++i)
				{
					DataBlockIntAsByte bytaBlock = dataBlocks[i] as DataBlockIntAsByte;
					if (bytaBlock != null)
					{
						bytaBlock.Offset = compatibilityOffset;
						continue;
					}
					DataBlockIntAsUShort ushortBlock = dataBlocks[i] as DataBlockIntAsUShort;
					if (ushortBlock != null)
					{
						ushortBlock.Offset = compatibilityOffset;
						continue;
					}
				}
				// In old serializations, allBlocksHaveTheSameType was not a bool, and might not be set. Force it to TRUE
				// so that it will be re-evaluated in DataBlock.TryCompressDataBlocks.
				allBlocksHaveTheSameType = true;

				DataBlock.TryCompressDataBlocks<T>(dataBlocks, true, out allBlocksHaveTheSameType, out noBlockHaveArrayStorage);
			}
			else
			{
				DataBlock.TryCompressDataBlocks<T>(
					dataBlocks, true, out allBlocksHaveTheSameType, out noBlockHaveArrayStorage);
			}

			// Compression runs before the blocks are made read-only, and the iterators are chosen
			// last from the resulting block types.
			MakeBlocksImmutable<T>(dataBlocks, true);
			AssignIterators<T>(this);
		}

		private int BinarySearch(T item)
		{
			if (!sorted)
			{
				throw new InvalidOperationException();
			}

			int lo = 0;
			int hi = Count - 1;
			int index = 0;
			while (lo <= hi)
			{
				index = (lo + hi) / 2;
				T current = this[index];
				int cmp = comparer.Compare(item, current);
				if (cmp == 0)
				{
					return index;
				}
				if (cmp < 0)
				{
					hi = index - 1;
				}
				else
				{
					lo = index + 1;
				}
			}
			return -1;
		}

		/// <summary>
		/// Sorts the DataBuffer
		/// </summary>
		/// <param name="comparer"></param>
		private void DoSort(IComparer<T> comparer)
		{
			// This one must also replace the blocks with modifiable version int the IBufferBackedColumn.BackingDataObject.
			for (int i = 0; i < dataBlocks.Length; i++)
			{
				// Compressed blocks are expanded first so the sorter gets blocks that can be
				// written element by element.
				if (dataBlocks[i].IsCompressedBlockType())
				{
					dataBlocks[i] = dataBlocks[i].CreateNonCompressedBlock();
				}
				// AsUnshared returns a block that can be written, so sorting cannot change data
				// held by another buffer that shares this block. The result has to be assigned
				// back.
				dataBlocks[i] = (DataBlock<T>)(object)dataBlocks[i].AsUnshared(true); // cast ok, blocks of same type as this buffer

			}
			// dataBlocks is passed by ref because the sorter may replace the array itself.
			BlockAwareSorter.Sort(ref dataBlocks, comparer);
		}

		/// <summary>
		/// Sorts the DataBuffer, values in another buffer follows.
		/// </summary>
		/// <param name="comparer"></param>
		/// <typeparam name="TValue"></typeparam>
		/// <param name="valueBlocks">the block of the other buffer get sorted on the same index as this buffer. Array of different length block will be rearranged to array of the same length blocks as this buffer.</param>
		private void DoSort<TValue>(ref DataBlock<TValue>[] valueBlocks, IComparer<T> comparer)
		{
			// A null comparer falls back first to the comparer stored with this buffer and then to
			// the default comparer for T.
			if (null == comparer)
			{
				if (null != this.Comparer)
				{
					comparer = this.Comparer;
				}
				else
				{
					comparer = Comparer<T>.Default;
				}
			}

			// This one must also replace the blocks with modifiable version int the IBufferBackedColumn.BackingDataObject.
			ProgressService.CurrentProgress.ExecuteSubtask(
				Resources.ProgressTitle_PreparingForSorting, dataBlocks.Length,
				new SimpleDeterminateProgressFormatter(Resources.Progress_PreparingForSorting),
				delegate
				{
					for (int i = 0; i < dataBlocks.Length; i++)
					{
						if (dataBlocks[i].IsCompressedBlockType())
						{
							dataBlocks[i] = dataBlocks[i].CreateNonCompressedBlock();
						}
						dataBlocks[i] =
							(DataBlock<T>)(object)dataBlocks[i].AsUnshared(true); // cast ok, blocks are of same type

						ProgressService.CurrentProgress.TryReportProgress();
						ProgressService.CurrentProgress.CheckCancel();
					}
				});

            //make a flag to check if valueBlocks(datablocks) are not compressed and their structure is same
            bool notCompressed = true;
            for (int i = 0; i < valueBlocks.Length; i++)
            {
                // If any value block holds a different number of items than the matching key
                // block, the value blocks cannot be sorted in place and are rebuilt below with the
                // key block sizes. The loop indexes dataBlocks by the value block index, so the
                // value buffer must not have more blocks than this buffer.
                if (valueBlocks[i].Count != dataBlocks[i].Count)
                {
                    notCompressed = false;
                    break;
                }
            }
            if (notCompressed)
            {
                DataBlock<TValue>[] valueBlocksReference = valueBlocks;
				ProgressService.CurrentProgress.ExecuteSubtask(
					Resources.ProgressTitle_PreparingForSorting, dataBlocks.Length,
					new SimpleDeterminateProgressFormatter(Resources.Progress_PreparingForSorting),
					delegate
					{
						for (int i = 0; i < valueBlocksReference.Length; i++)
						{
							if (valueBlocksReference[i].IsCompressedBlockType())
							{
								valueBlocksReference[i] = valueBlocksReference[i].CreateNonCompressedBlock();
							}
							valueBlocksReference[i] =
								(DataBlock<TValue>)(object)valueBlocksReference[i].AsUnshared(true);
							ProgressService.CurrentProgress.TryReportProgress();
							ProgressService.CurrentProgress.CheckCancel();
						}
					});
                valueBlocks = valueBlocksReference;
            }
            else
            {
                DataBlock<TValue>[] newValueBlocks = new DataBlock<TValue>[dataBlocks.Length];
                int blockIndex = 0;
                int indexInBlock = 0;
                // The rebuilt value blocks take their sizes from this buffer's blocks, so block i
                // of the values lines up item for item with block i of the keys before the paired
                // sort. Every block has dataBlocks[0].Count items except the last one, which takes
                // whatever is left over.
                int firstIndex = valueBlocks[0].FirstIndex;
                int newValueBlockSize = dataBlocks[0].Count;
                List<TValue> newValues = new List<TValue>();
                DataBlock<TValue>[] valueBlocksReference = valueBlocks;
				ProgressService.CurrentProgress.ExecuteSubtask(
					Resources.ProgressTitle_PreparingForSorting, dataBlocks.Length,
					new SimpleDeterminateProgressFormatter(Resources.Progress_PreparingForSorting),
					delegate
					{
						foreach (DataBlock<TValue> block in valueBlocksReference)
						{
							foreach (TValue value in block)
							{
								newValues.Add(value);
								if (++indexInBlock == newValueBlockSize)
								{
									newValueBlocks[blockIndex++] = new FixedSizedDataBlock<TValue>(newValues.ToArray(), firstIndex);
									firstIndex += newValueBlockSize;
									indexInBlock = 0;
									newValues.Clear();
									newValues = new List<TValue>();
								}
							}

							ProgressService.CurrentProgress.TryReportProgress();
							ProgressService.CurrentProgress.CheckCancel();
						}
					});
                valueBlocks = valueBlocksReference;
                // Whatever is left after the last full block becomes the final, shorter block.
                // Example: 10 values with key blocks of 4 give blocks of 4, 4 and 2.
                if (newValues.Count > 0)
                 {
                    // Add remaining values to the last block
                    newValueBlocks[blockIndex] = new FixedSizedDataBlock<TValue>(newValues.ToArray(), firstIndex);
                }

                // The old value blocks are disposed only after their items have been copied into
                // newValueBlocks. Blocks flagged DisposableContent are left alone.
                for (int i = 0; i < valueBlocks.Length; i++)
                {
                    if (valueBlocks[i].DisposableContent == false)
                    {
                        valueBlocks[i].Dispose();
                    }
                }
                valueBlocks = newValueBlocks;
            }
            // Both arrays are passed by ref because the sorter may replace the block arrays. The
            // value blocks are permuted exactly as the keys are.
            BlockAwareSorter.Sort(ref dataBlocks, ref valueBlocks, comparer);
		}

		/// <summary>
		/// Create DataBlock list according to the valueBuffer values for sorting.
		/// Assume the valueBuffer have the same structure as this buffer.
		/// </summary>
		/// <typeparam name="TValue"></typeparam>
		/// <param name="valueBuffer"></param>
		/// <returns></returns>
		private DataBlock<TValue>[] BuildValueListForSorting<TValue>(DataBuffer<TValue> valueBuffer)
		{
			DataBlock<TValue>[] valueBlocks;
			using (Timing.BeginBlock("DataBuffer.BuildValueListForSorting"))
			{
				// 1. build the index column of each index must only appear once and must be sorted from the valueColumn
				// Take is for granted that the valueColumn cannot miss any value

				valueBlocks = new FixedSizedDataBlock<TValue>[this.BlockCount];

				int blockCounter = 0;
				int indexInBlock = 0;
				int jBlock = 0;
				TValue[] blockArray = new TValue[this.BlockSize(blockCounter)];

				foreach (TValue value in valueBuffer)
				{
					blockArray[indexInBlock++] = value;
					if (indexInBlock >= blockArray.Length)
					{
						// jBlock tracks the first index of the next block, so the copied blocks
						// get the same index ranges as this buffer's blocks.
						valueBlocks[blockCounter++] = new FixedSizedDataBlock<TValue>(blockArray, jBlock);
						jBlock += indexInBlock;
						indexInBlock = 0;
						if (blockCounter < this.BlockCount)
						{
							blockArray = new TValue[this.BlockSize(blockCounter)];
						}
					}
				}
			}

			return valueBlocks;
		}


		private DataBlock<int>[] CreateListForSortedIndexes()
		{
			DataBlock<int>[] originalIndexes;
			using (Timing.BeginBlock("DataBuffer.CreateListForSortedIndexes"))
			{
				int originalIndexCount = 0;

				originalIndexes = new DataBlock<int>[this.dataBlocks.Length];
				for (int iBlock = 0; iBlock < dataBlocks.Length; iBlock++)
				{
					int[] intArray = new int[dataBlocks[iBlock].Count];
					for (int indexInBlock = 0; indexInBlock < dataBlocks[iBlock].Count; ++indexInBlock)
					{
						intArray[indexInBlock] = originalIndexCount++;
					}
					originalIndexes[iBlock] = new FixedSizedDataBlock<int>(intArray, dataBlocks[iBlock].FirstIndex);
				}
			}
			return originalIndexes;
		}

		#endregion
	}
}
