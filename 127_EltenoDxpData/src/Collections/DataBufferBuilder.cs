using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Collections;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Collections
{
	/// <summary>
	/// A base class and IList implementation of possible variable length that can hold an underlying buffer.
	/// </summary>
	/// <typeparam name="T">The type of the data buffer.</typeparam>
	[DoNotUseOutsideAssembly]
	internal class DataBufferBuilder<T> : IList<T>, IList, IDisposable
	{
		#region Protected member fields
		protected PrivateFields pf;

		protected ushort status;

		/// <summary>
		/// Each flag has a set mask with one bit and a clear mask with every other bit. A new flag
		/// needs both masks and must use an unused bit.
		/// </summary>
		const ushort IsMinimalBuilderSetMask = 0x0001;
		const ushort IsMinimalBuilderClearMask = 0xfffe;

		const ushort IsFixedSizeSetMask = 0x0002;
		const ushort IsFixedSizeClearMask = 0xfffd;

		const ushort IsForceVariableSizeSetMask = 0x0004;
		const ushort IsForceVariableSizeClearMask = 0xfffb;

		const ushort NonDefaultBlockSizeUsedSetMask = 0x0008;
		const ushort NonDefaultBlockSizeUsedClearMask = 0xfff7;

		const ushort BuildingFinalBufferSetMask = 0x0010;
		const ushort BuildingFinalBufferClearMask = 0xffef;

		const ushort AllowRandomAccessWritingSetMask = 0x0020;
		const ushort AllowRandomAccessWritingClearMask = 0xffdf;

		const ushort LowPrioritySetMask = 0x0040;
		const ushort LowPriorityClearMask = unchecked((ushort)~(LowPrioritySetMask));

		const ushort SortedSetMask = 0x0080;
		const ushort SortedClearMask = unchecked((ushort)~(SortedSetMask));

		const ushort DisposedSetMask = 0x0100;
		const ushort DisposedClearMask = unchecked((ushort)~(DisposedSetMask));

		const ushort NonPageableSetMask = 0x0200;
		const ushort NonPageableClearMask = unchecked((ushort)~(NonPageableSetMask));

		const ushort AllBlocksHaveTheSameTypeSetMask = 0x0400;
		const ushort AllBlocksHaveTheSameTypeClearMask = unchecked((ushort)~(AllBlocksHaveTheSameTypeSetMask));

		const ushort NoBlockHaveArrayStorageSetMask = 0x0800;
		const ushort NoBlockHaveArrayStorageClearMask = unchecked((ushort)~(NoBlockHaveArrayStorageSetMask));

		const ushort DisableBlockCompressionSetMask = 0x1000;
		const ushort DisableBlockCompressionClearMask = unchecked((ushort)~(DisableBlockCompressionSetMask));

		const ushort DisableBlockSharingSetMask = 0x2000;
		const ushort DisableBlockSharingClearMask = unchecked((ushort)~(DisableBlockSharingSetMask));

		/// <summary>
		/// The Clear masks already carry every bit except the one they clear, so ClearStatus ANDs
		/// the mask in directly. The ~ inverse is never taken here.
		/// </summary>
		void SetStatus(ushort mask)
		{
			status = (ushort)(status | mask);			
		}

		void ClearStatus(ushort mask)
		{
			status = (ushort)(status & mask);
		}

		bool GetStatus(ushort mask)
		{
			return (status & mask) != 0;
		}

		protected bool StatusIsMinimalBuilder
		{
			get { return GetStatus(IsMinimalBuilderSetMask); }
			set
			{
				if (value == true)
				{
					SetStatus(IsMinimalBuilderSetMask);
				}
				else
				{
					ClearStatus(IsMinimalBuilderClearMask);
				}
			}
		}

		protected bool StatusIsFixedSize
		{
			get { return GetStatus(IsFixedSizeSetMask); }
			set
			{
				if (value == true)
				{
					SetStatus(IsFixedSizeSetMask);
				}
				else
				{
					ClearStatus(IsFixedSizeClearMask);
				}
			}
		}

		protected bool StatusForceVariableSize
		{
			get { return GetStatus(IsForceVariableSizeSetMask); }
			set
			{
				// The setter does nothing unless the value actually changes, so that the
				// conversions below never run twice.
				if (value != GetStatus(IsForceVariableSizeSetMask))
				{
					if (value == true)
					{
						SetStatus(IsForceVariableSizeSetMask);
					}
					else
					{
						ClearStatus(IsForceVariableSizeClearMask);
					}
					if (pf != null)
					{
						// Switching a fixed-size builder to variable size moves the filled part of
						// the current array into itemList and adds up the item sizes. Without this
						// the items already collected would be lost when currentBlock is set to
						// null.
						if (value && StatusIsFixedSize)
						{
							pf.itemList = new MemoryOptimizedList<T>();
							pf.totalSizeOfItems = 0;
							if (pf.currentBlock != null)
							{
								for (int i = 0; i < pf.currentIndex; i++)
								{
									pf.itemList.Add(pf.currentBlock[i]);
									pf.totalSizeOfItems += DataType.SizeOf(pf.currentBlock[i]);
								}
							}
							pf.currentBlock = null;
						}
						else if (!value && StatusIsFixedSize)
						{
							AllocateNewCurrentBlock();
							pf.currentIndex = 0;
							if (pf.itemList != null && pf.itemList.Count > 0)
							{
								foreach (T item in pf.itemList)
								{
									UpdateCurrentBlock(pf.currentIndex++, item);
								}
							}
							pf.itemList = null;
						}
					}
				}
			}
		}


		/// <summary>
		/// If the size of the storage used when building the data buffer is different from the default size (pf.blockSizeDuringBuild)
		///  then a re-buffering operation might occur.  This union indicates a non-standard size was actually used for storage.
		/// </summary>
		protected bool StatusNonDefaultBlockSizeUsed
		{
			get { return GetStatus(NonDefaultBlockSizeUsedSetMask); }
			set
			{
				if (value == true)
				{
					SetStatus(NonDefaultBlockSizeUsedSetMask);
				}
				else
				{
					ClearStatus(NonDefaultBlockSizeUsedClearMask);
				}
			}
		}

        protected bool StatusBuildingFinalBuffer
        {
            get { return GetStatus(BuildingFinalBufferSetMask); }
            set
            {
                if (value == true)
                {
                    SetStatus(BuildingFinalBufferSetMask);
                }
                else
                {
                    ClearStatus(BuildingFinalBufferClearMask);
                }
            }
        }

        protected bool StatusAllowRandomAccessWriting
		{
			get { return GetStatus(AllowRandomAccessWritingSetMask); }
			set
			{
				if (value == true)
				{
					SetStatus(AllowRandomAccessWritingSetMask);
				}
				else
				{
					ClearStatus(AllowRandomAccessWritingClearMask);
				}
			}
		}

		protected bool StatusLowPriority
		{
            get { return GetStatus(LowPrioritySetMask); }
            set
            {
                if (value == true)
                {
                    SetStatus(LowPrioritySetMask);
                }
                else
                {
                    ClearStatus(LowPriorityClearMask);
                }
            }
		}

		protected bool StatusNonPageableBlocks
		{
            get { return GetStatus(NonPageableSetMask); }
            set
            {
                if (value == true)
                {
                    SetStatus(NonPageableSetMask);
                }
                else
                {
                    ClearStatus(NonPageableClearMask);
                }
            }
		}

		protected bool StatusSorted
		{
			get { return GetStatus(SortedSetMask); }
            set
            {
                if (value == true)
                {
                    SetStatus(SortedSetMask);
                }
                else
                {
                    ClearStatus(SortedClearMask);
                }
            }
		}

		protected bool StatusDisposed
		{
			get { return GetStatus(DisposedSetMask); }
			set
            {
                if (value == true)
                {
                    SetStatus(DisposedSetMask);
                }
                else
                {
                    ClearStatus(DisposedClearMask);
                }
            }
		}

		protected bool StatusAllBlocksHaveTheSameType
		{
			get { return GetStatus(AllBlocksHaveTheSameTypeSetMask); }
			set
			{
				if (value == true)
				{
					SetStatus(AllBlocksHaveTheSameTypeSetMask);
				}
				else
				{
					ClearStatus(AllBlocksHaveTheSameTypeClearMask);
				}
			}
		}

		protected bool StatusNoBlockHaveArrayStorage
		{
			get { return GetStatus(NoBlockHaveArrayStorageSetMask); }
			set
			{
				if (value == true)
				{
					SetStatus(NoBlockHaveArrayStorageSetMask);
				}
				else
				{
					ClearStatus(NoBlockHaveArrayStorageClearMask);
				}
			}
		}

		protected bool StatusDisableBlockCompression
		{
			get { return GetStatus(DisableBlockCompressionSetMask); }
			set
			{
				if (value == true)
				{
					SetStatus(DisableBlockCompressionSetMask);
				}
				else
				{
					ClearStatus(DisableBlockCompressionClearMask);
				}
			}
		}

		protected bool StatusDisableBlockSharing
		{
			get { return GetStatus(DisableBlockSharingSetMask); }
			set
			{
				if (value == true)
				{
					SetStatus(DisableBlockSharingSetMask);
				}
				else
				{
					ClearStatus(DisableBlockSharingClearMask);
				}
			}
		}

		protected class PrivateFields
		{
			#region Private member fields

			public int count;
			public int currentIndex;
			public int itemsPerBlock;
			public int totalSizeOfItems;
			public int firstIndex;
			public int itemSize;
			public T[] currentBlock = null;
			public MemoryOptimizedList<T> itemList = null;
			public List<DataBlock<T>> dataBlocks = null;
			// Data buffer can be constructed with different block size (Rebuffered) after being complete.
			public int blockSizeDuringBuild;

			#endregion

			// Perform a deep copy of this object (should only be used my the class DataBufferBuilder
			public PrivateFields Clone(bool writable)
			{
				// Data blocks are deep-copied, and the current array and item list are copied too,
				// so the clone and the source share no mutable storage. The writable flag is
				// passed on to each block copy.
				PrivateFields result = new PrivateFields();

				result.blockSizeDuringBuild = blockSizeDuringBuild;
				result.count = count;
				result.currentIndex = currentIndex;
				result.firstIndex = firstIndex;
				result.itemSize = itemSize;
				result.itemsPerBlock = itemsPerBlock;
				result.totalSizeOfItems = totalSizeOfItems;
				if (dataBlocks != null)
				{
					result.dataBlocks = new List<DataBlock<T>>(dataBlocks.Count);
					foreach ( DataBlock<T> block in dataBlocks )
					{
						result.dataBlocks.Add(block.DeepCopy(writable));
					}
				}

				if (currentBlock != null)
				{
					result.currentBlock = new T[currentBlock.Length];
					currentBlock.CopyTo(result.currentBlock, 0);
				}
				if (itemList != null)
				{
					result.itemList = new MemoryOptimizedList<T>(itemList);
				}

				return result;
			}
		}
		#endregion

		#region Constructors
		/// <summary>
		/// The default constructor for a <c>DataBufferBuilder</c> with writable blocks.
		/// </summary>
		protected DataBufferBuilder()
		{
			InitializeDefault(false, DataType.SizeOf(default(T)));
			if (StatusIsFixedSize)
			{
				AllocateNewCurrentBlock();
			}
			else
			{
				pf.itemList = new MemoryOptimizedList<T>();
			}
		}

		/// <summary>
		/// Constructor for a <c>DataBufferBuilder</c>.
		/// </summary>
		/// <param name="allowRandomAccessWriting">Indicating whether the builder should support random access writing.</param>
		internal DataBufferBuilder(bool allowRandomAccessWriting)
			: this()
		{
			StatusAllowRandomAccessWriting = allowRandomAccessWriting;
		}

		/// <summary>
		/// Constructor for a <c>DataBufferBuilder</c>.
		/// </summary>
		/// <param name="items">A collection of elements of element typ <c>T</c>.</param>
		/// <param name="allowRandomAccessWriting">Indicating whether the builder should support random access writing.</param>
		internal DataBufferBuilder(ICollection<T> items, bool allowRandomAccessWriting)
			: this()
		{
			using ( Timing.BeginBlock("DataBufferBuilder.DataBufferBuilder(IEnumerable<T> items)") )
			{
				StatusAllowRandomAccessWriting = allowRandomAccessWriting;
				AddRange(items);
			}
		}

		/// <summary>
		/// Constructor for a <c>DataBufferBuilder</c>.
		/// </summary>
		/// <param name="items">An array of elements of element typ <c>T</c>.</param>
		/// <param name="allowRandomAccessWriting">Indicating whether the builder should support random access writing.</param>
		internal DataBufferBuilder(T[] items, bool allowRandomAccessWriting)
			: this()
		{
			using ( Timing.BeginBlock("DataBufferBuilder.DataBufferBuilder(T[] items)") )
			{
				StatusAllowRandomAccessWriting = allowRandomAccessWriting;
				AddRange(items);
			}
		}


		/// <summary>
		/// Constructs a <c>DataBufferBuilder</c> by iterating n times.
		/// </summary>
		/// <remarks>
		/// Used when the data type is not trivial to be stack based (int, bool, float...).
		/// Tries to allocate stack based blocks if possible to save GC performance.
		/// Fastest way of creating a long Databuffer, see also LongDataBufferBuilder.
		/// </remarks>
		/// <param name="itemCount">Number of items to be created.</param>
		internal DataBufferBuilder(int itemCount)
			: this(itemCount, default(T))
		{
		}

		/// <summary>
		/// Constructs a <c>DataBufferBuilder</c> by iterating n times.
		/// </summary>
		/// <remarks>
		/// Used when the data type is not trivial to be stack based (int, bool, float...).
		/// Tries to allocate stack based blocks if possible to save GC performance.
		/// Fastest way of creating a long DataBuffer with a constant value, see also LongDataBufferBuilder.  It is assumed that a caller would always want the ability
		///  to write to the buffer - so it's allocated with that possibility.
		/// </remarks>
		/// <param name="itemCount">Number of items to be created.</param>
		/// <param name="initialValue">Initial value assigned to all created items.</param>
		internal DataBufferBuilder(int itemCount, T initialValue)
			: this(itemCount, initialValue, true)
		{
		}

		/// <summary>
		/// Constructs a <c>DataBufferBuilder</c> by iterating n times.
		/// </summary>
		/// <remarks>
		/// Used when the data type is not trivial to be stack based (int, bool, float...).
		/// Tries to allocate stack based blocks if possible to save GC performance.
		/// Fastest way of creating a long DataBuffer with a constant value, see also LongDataBufferBuilder.
		/// </remarks>
		/// <param name="itemCount">Number of items to be created.</param>
		/// <param name="initialValue">Initial value assigned to all created items.</param>
		/// <param name="allowRandomAccessWriting">Indicating whether the builder should support random access writing.</param>
		internal DataBufferBuilder( int itemCount, T initialValue, bool allowRandomAccessWriting )
		{
			using ( Timing.BeginBlock("DataBufferBuilder.DataBufferBuilder(int itemCount, T initialValue, bool allowRandomAccessWriting)") )
			{
				InitializeDefault(false, DataType.SizeOf(default(T)));

				StatusAllowRandomAccessWriting = allowRandomAccessWriting;

				// Since we know exactly how many values we're going to allocate we don't have to adjust between element sizes.
				// This is special handling for strings since they are so large.
				InitializePreallocated(itemCount, initialValue);
			}
		}


		/// <summary>
		/// Constructor for a <c>DataBufferBuilder</c>.
		/// </summary>
		/// <param name="bufferToCopy">The buffer instance whose values should be copied.</param>
		/// <param name="copyBlocks">Indicating whether the underlying data blocks should also be copied.</param>
		/// <param name="allowRandomAccessWriting">Indicating whether the builder should support random access writing.</param>
		internal DataBufferBuilder(DataBuffer<T> bufferToCopy, bool copyBlocks, bool allowRandomAccessWriting)
		{
			InitializeDefault(false, DataType.SizeOf(default(T)));
			AllowRandomAccesWriting = allowRandomAccessWriting;
			if (StatusIsFixedSize)
			{
				AllocateNewCurrentBlock();
			}
			else
			{
				pf.itemList = new MemoryOptimizedList<T>();
			}
			DataBlock<T>[] blocksToCopy = null;
			if (copyBlocks)
			{
				blocksToCopy = bufferToCopy.CopyDataBlocks(AllowRandomAccesWriting);
			}
			else
			{
				blocksToCopy = bufferToCopy.DataBlocks;
			}
            
			// Blocks that can be made mutable are replaced with writable versions. They are copied
			// only when copyBlocks is true.
			for (int i = 0; i < blocksToCopy.Length; i++)
			{
				if (blocksToCopy[i].CanBeSetInMutableState())
				{
					blocksToCopy[i] = (DataBlock<T>)blocksToCopy[i].AsWriteable(copyBlocks);
				}
			}
			if (blocksToCopy != null && blocksToCopy.Length != 0)
			{
				AddBlocks(blocksToCopy);
			}
		}

		/// <summary>
		/// Creates a new instance of the <c>DataBufferBuilder</c> class.
		/// </summary>
		/// <param name="pf">The <see cref="PrivateFields"/> instance containing the private fields.</param>
		/// <param name="status">The value of the builder status.</param>
		private DataBufferBuilder(PrivateFields pf, ushort status)
		{
			// The status bits are assigned first, because the Clone call below reads
			// AllowRandomAccesWriting from them.
			this.status = status;
			if (pf != null)
			{
				this.pf = pf.Clone(AllowRandomAccesWriting);
			}
		}

		/// <summary>
		/// When the minimal builder and the <b>DataBufferBuilder</b> are both derived from this class 
		/// they use this con to prevent any potentially costly operations from being executed.
		/// </summary>
		/// <param name="justRubbish">Just rubbish - to keep the compiler happy.</param>
		protected DataBufferBuilder(long justRubbish)
		{
		}

		/// <summary>
		/// Leaves minimal mode. The StatusAllowRandomAccessWriting flag is saved around
		/// InitializeDefault, because InitializeDefault resets it from the type. Variable size is
		/// forced here.
		/// </summary>
		protected void SwitchFromMinimal(MemoryOptimizedList<T> values)
		{
			StatusIsMinimalBuilder = false;
			StatusSorted = false;

			bool rapw = StatusAllowRandomAccessWriting;
			InitializeDefault(true, DataType.SizeOf(default(T)));

			StatusAllowRandomAccessWriting = rapw;

			if (values != null)
			{
				int size = DataType.SizeOfItems(values);

				// If the values don't fit in one build block, they are added one by one so the
				// normal splitting applies. Otherwise the list is taken over as it is, without
				// being copied.
				if (size > pf.blockSizeDuringBuild)
				{
					pf.itemList = new MemoryOptimizedList<T>();
					foreach (T item in values)
					{
						Add(item);
					}
				}
				else
				{
					pf.totalSizeOfItems = size;
					pf.itemList = values;
					pf.count = values.Count;
				}
			}
			else
			{
				pf.itemList = new MemoryOptimizedList<T>();
			}
		}

		#endregion

		/// <summary>
		/// Constructs a compact builder for holding an integer column.
		/// </summary>
		/// <remarks>
		/// The created column will have the smallest possible storage requirement. For example, if the
		/// integers cover a range that can be stored as unsigned chars (0-255), unsigned chars will be
		/// used as internal storage.
		/// </remarks>
		/// <param name="minValue">The minimum value in the column.</param>
		/// <param name="maxValue">The maximum value in the column.</param>
		/// <param name="allowRandomAccessWriting">Indicating whether the buffer should support random
		/// writing modifications.</param>
		internal static DataBufferBuilder<int> CreateCompactIntBuilder( int minValue, int maxValue, bool allowRandomAccessWriting )
		{
			DataBufferBuilder<int> builder = null;
            
			if ( maxValue < minValue )
			{
				int temp = maxValue;
				maxValue = minValue;
				minValue = temp;
			}
			// The range is worked out in long so that the full int span, minValue = int.MinValue
			// and maxValue = int.MaxValue, does not overflow.
			long range = ( long )maxValue - ( long )minValue;
			if ( range > 65535L )
				builder = new DataBufferBuilder<int>();
			else
			{
				// Values are stored with the offset -minValue added. For example, with min = -10
				// and max = 200, the range is 210, so byte storage is used and -10 is stored as 0.
				int offset = -minValue;
				if ( range > 255L )
				{
					builder = new DataBufferBuilderIntAsUShort( offset );
				}
				else
				{
					builder = new DataBufferBuilderIntAsByte( offset );
				}
			}

			builder.AllowRandomAccesWriting = allowRandomAccessWriting;

			return builder;
		}

		/// <summary>
		/// Constructs a new <c>DataBuffer</c> containing a specific number of values.
		/// </summary>
		/// <param name="value">The value all elements in the created buffer should have.</param>
		/// <param name="noOfValues">The number of values the created buffer should contain.</param>
		/// <returns>A <c>DataBuffer</c> containing a specific number of values with a certain value.</returns>
		internal static DataBuffer<T> CreateConstantReadonlyBuffer(T value, int noOfValues)
		{
			// A single constant block represents noOfValues copies of value, starting at index 0,
			// without allocating per-item storage.
			return new DataBuffer<T>( new List<DataBlock<T>>( 1 ) { new DataBlockConstantValue<T>( value, noOfValues, 0 ) }, DataType.HasFixedSize(typeof(T)) );
		}

		#region Public virtual members
		/// <summary>
		/// Gets the number of items added to the builder.
		/// </summary>
		public virtual int Count
		{
			get { return pf.count; }
		}

        internal bool IsSorted
        {
			get { return StatusSorted; }
        }

        internal virtual bool Sort()
        {
			return false;
        }

        internal virtual bool Sort(IComparer<T> comparer)
        {
			return false;
        }

        /// <summary>
		/// Adds a value to the builder.
		/// </summary>
		/// <param name="item">The value to add.</param>
		internal virtual void Add(T item)
		{
			if (!StatusIsFixedSize || StatusForceVariableSize)
			{
				int size = DataType.SizeOf(item);
				// The totalSizeOfItems > 0 test means an item is always added to an empty list,
				// even when that item alone is larger than the block size. Without it an empty
				// block would be sealed and the same overflow would come up again on every add.
				if (pf.totalSizeOfItems > 0 && pf.totalSizeOfItems + size > pf.blockSizeDuringBuild)
				{
					CreateDataBlockFromItemList();
					pf.totalSizeOfItems = 0;

					if (!StatusBuildingFinalBuffer)
					{
						pf.blockSizeDuringBuild = DataBlockStorage.Instance.BlockSizeDuringBufferBuild;
						if (pf.blockSizeDuringBuild != DataBlockStorage.BlockSizeInPageFile)
						{
							StatusNonDefaultBlockSizeUsed = true;
						}
					}

					// When a fixed-size type had been forced to variable size, that mode is
					// dropped at the first block boundary. Collection then goes back to array
					// blocks, and the overflowing item becomes slot 0 of the new current block.
					if ( StatusIsFixedSize )
					{
						StatusForceVariableSize = false;
						pf.itemList = null;

						AllocateNewCurrentBlock();
						pf.currentIndex = 0;
						UpdateCurrentBlock(pf.currentIndex, item);
						pf.currentIndex++;
					}
					else
					{
						AddToItemList(item);
						pf.totalSizeOfItems += size;
					}
				}
				else
				{
					AddToItemList(item);
					pf.totalSizeOfItems += size;
				}
			}
			else
			{
				UpdateCurrentBlock(pf.currentIndex, item);
				pf.currentIndex++;
				// The block is sealed only when it is exactly full. firstIndex then moves ahead by
				// the number of items it held, for example 0 → 2048 when itemsPerBlock is 2048.
				if ( pf.currentIndex == pf.itemsPerBlock )
				{
					CreateDataBlockFromArray();

					if (!StatusBuildingFinalBuffer)
					{
						pf.blockSizeDuringBuild = DataBlockStorage.Instance.BlockSizeDuringBufferBuild;
						// itemsPerBlock is worked out again from the new build block size. As an
						// example, 65536 bytes / 4 bytes per int gives 16384 items per block.
						pf.itemsPerBlock = (int)(pf.blockSizeDuringBuild / pf.itemSize);
						if (pf.blockSizeDuringBuild != DataBlockStorage.BlockSizeInPageFile)
						{
							StatusNonDefaultBlockSizeUsed = true;
						}
					}

					AllocateNewCurrentBlock();
					pf.firstIndex += pf.currentIndex;
					pf.currentIndex = 0;	
				}
			}
			pf.count++;
		}

		/// <summary>
		/// Adds a <c>DataBuffer</c>.
		/// </summary>
		/// <param name="buffer">The buffer to add.</param>
		internal virtual void Add(DataBuffer<T> buffer)
		{
			AddBuffer(buffer);
		}

		/// <summary>
		/// Adds a data block.
		/// </summary>
		/// <param name="block">The data block to add.</param>
		internal virtual void AddBlock(DataBlock<T> block)
		{
			foreach ( T item in block )
			{
				Add( item );
			}
		}

		/// <summary>
		/// Clones the buffer builder.
		/// </summary>
		/// <returns>The cloned builder.</returns>
		internal virtual DataBufferBuilder<T> Clone()
		{
			return new DataBufferBuilder<T>(pf, status);
		}

		/// <summary>
		/// Revert the builder to builder out an alternative final buffer that
		/// has the same format as the current default block size.
		/// </summary>
		/// <remarks>
		/// This function is used primarily by the DataBufferBuilder class but should be available to
		/// derived classes in case they override builder function or do something else different.  Derived
		/// classes must handle the details of what needs to be done to support the final buffer creation.
		/// (e.g. DataBufferBuilderInt converts %1 bytes per value to 4 bytes per value.)
		/// </remarks>
		protected virtual void ReInitializeToFinalBlockSize()
		{
			using ( Timing.BeginBlock("DataBufferBuilder.ReInitializeToFinalBlockSize") )
			{
				// The old blocks are kept here because pf.dataBlocks is replaced below and then
				// refilled from them.
				List<DataBlock<T>> tempList = pf.dataBlocks;
				// StatusBuildingFinalBuffer has to be set before the blocks are re-added. Without
				// it, Add would switch back to the build-time block size after each sealed block,
				// and the sizes could mix again.
				StatusBuildingFinalBuffer = true;

				StatusNonDefaultBlockSizeUsed = false;

				pf.dataBlocks = new List<DataBlock<T>>();

				pf.blockSizeDuringBuild = DataBlockStorage.BlockSizeInPageFile;

				StatusForceVariableSize = false;
				if (StatusIsFixedSize) pf.itemsPerBlock = (int) (pf.blockSizeDuringBuild / pf.itemSize);

				pf.totalSizeOfItems = 0;
				pf.firstIndex = 0;
				pf.count = 0;

				pf.currentIndex = 0;
				if (StatusIsFixedSize)
				{
					AllocateNewCurrentBlock();
				}
				else
				{
					pf.itemList = new MemoryOptimizedList<T>();
				}

				foreach (DataBlock<T> dataBlock in tempList)
				{
					AddBlock(dataBlock);
					// Blocks whose DisposableContent is false are disposed once their values have
					// been copied. Other blocks are left alone because their content may still be
					// held elsewhere.
					if (!dataBlock.DisposableContent)
					{
						dataBlock.Dispose();
					}
				}

				tempList.Clear();
			}
		}

		/// <summary>
		/// Builds the final <c>DataBuffer</c> based on the values added so far.
		/// </summary>
		/// <returns>A <c>DataBuffer</c> containing the added values.</returns>
		internal virtual DataBuffer<T> Build()
		{
			using ( Timing.BeginBlock("DataBufferBuilder.Build") )
			{
				if (StatusDisposed)
				{
					throw new InvalidOperationException("Attempt to build a DataBuffer from a DataBufferBuilder that has been disposed");
				}

				if (!StatusIsFixedSize)
				{
					if (pf.itemList.Count > 0)
					{
						CreateDataBlockFromItemList();
						pf.itemList.Clear();
						pf.itemList = null;
					}
				}
				else if (StatusForceVariableSize && pf.itemList.Count > 0)
				{
					T[] array = pf.itemList.ToArray();
					Add(array);
					pf.itemList.Clear();
					pf.itemList = null;
				}
				else if (pf.currentIndex > 0)
				{
					// Only the filled part of the current block is copied, so the last block holds
					// exactly currentIndex items.
					T[] array = new T[pf.currentIndex];
					Array.Copy(pf.currentBlock, 0, array, 0, array.Length);
					Add(array);
					pf.currentBlock = null;
				}

				// need to rebuild if datablocksizes are different because Buffer must contain datablocks with the same size except for the lastone.
				if (StatusNonDefaultBlockSizeUsed && pf.dataBlocks.Count > 1)
				{
					// This re-adds every item with StatusBuildingFinalBuffer set, so Add no longer
					// reads the build-time block size. The recursive Build then sees
					// StatusNonDefaultBlockSizeUsed as false and takes the else branch, which
					// stops the recursion.
					ReInitializeToFinalBlockSize();

					DataBuffer<T> retValue = Build();

					return retValue;
				}
				else
				{
					for ( int i = 0; i < pf.dataBlocks.Count; i++ )
					{
						// Every block is made read-only before it goes into the buffer.
						// pf.dataBlocks is then set to null, so the builder keeps no reference to
						// the blocks it handed over.
						pf.dataBlocks[ i ] = (DataBlock<T>)pf.dataBlocks[ i ].AsReadOnly();
					}

					DataBuffer<T> buffer = null;
					if (StatusDisableBlockCompression)
					{
						buffer = new DataBuffer<T>(pf.dataBlocks, StatusIsFixedSize, StatusDisableBlockCompression, StatusDisableBlockSharing);
					}
					else
					{
						buffer = new DataBuffer<T>(pf.dataBlocks, StatusIsFixedSize);
					}
					pf.dataBlocks = null;
					return buffer;
				}
			}
		}

		/// <summary>
		/// Adds a number of default values, as defined by typeof(default(T)).
		/// </summary>
		/// <param name="noOfTimes">The number of default values to add.</param>
		internal virtual void AddMultipleDefault( int noOfTimes )
		{
			// The fast path in AddDefaultBlocks can only be used with array blocks. In the list
			// modes each default value has to be added, so that its size is counted.
			if (!StatusIsFixedSize || StatusForceVariableSize)
			{
				for (int i = 0; i < noOfTimes; i++)
				{
					Add(default(T));
				}
			}
			else
			{
				AddDefaultBlocks(noOfTimes);
			}
		}

		/// <summary>
		/// Updates the value at a specific index.
		/// </summary>
		/// <param name="index">The index of the value to update.</param>
		/// <param name="item">The value.</param>
		internal virtual void UpdateAt(int index, T item)
		{
			Robustness.ValidateArgumentRange("index", 0, Count, index);
			if (!StatusAllowRandomAccessWriting)
			{
				throw new ArgumentException("Random writing is not allowed");
			}

			if (StatusIsFixedSize)
			{
				// With fixed-size blocks, the block index is index / itemsPerBlock. An index equal
				// to dataBlocks.Count points into the block still being collected.
				int blockIndex = index / pf.itemsPerBlock;
				if (blockIndex < pf.dataBlocks.Count)
				{
					UpdateBlock(blockIndex, index, item);
					return;
				}
				if (blockIndex == pf.dataBlocks.Count)
				{
					int realIndex = index % pf.itemsPerBlock;
					if (StatusForceVariableSize)
					{
						pf.itemList[realIndex] = item;
					}
					else
					{
						UpdateCurrentBlock(realIndex, item);
					}
					return;
				}
			}
			else
			{
				int blockIndex;
				// Variable-size blocks differ in length, so the block is found by binary search
				// over the FirstIndex and LastIndex ranges.
				if (pf.dataBlocks.Count > 0 && index <= pf.dataBlocks[pf.dataBlocks.Count - 1].LastIndex)
				{
					blockIndex = BinarySearch(index);
					UpdateBlock(blockIndex, index, item);
					return;
				}

				int realIndex = -1;
				if (pf.dataBlocks.Count > 0)
				{
					realIndex = index - (pf.dataBlocks[pf.dataBlocks.Count - 1].LastIndex + 1);
				}
				else
				{
					realIndex = index;
				}

				int newSize = DataType.SizeOf(item);
				// totalSizeOfItems is adjusted by the size difference, so the next block split
				// still sees the true size of the list.
				int oldSize = DataType.SizeOf(pf.itemList[realIndex]);

				pf.itemList[realIndex] = item;
				pf.totalSizeOfItems += newSize - oldSize;
			}
		}

		/// <summary>
		///    Adds the elements of the specified collection to the end of the <see cref="DataBufferBuilder`1"/>.
		/// </summary>
		/// <param name="items">
		/// The System.Collections.Generic.ICollection`1 whose elements should be added to the end  of
		/// the <see cref="DataBufferBuilder`1"/>. The collection itself cannot be <c>null</c>, but it can contain <c>null</c>
		/// elements if the type <c>T</c> is a reference type.
		/// </param>
		internal void AddRange(IEnumerable<T> items)
		{
			using ( Timing.BeginBlock("DataBufferBuilder.AddRange((IEnumerable<T>)") )
			foreach (T item in items)
			{
				Add(item);
			}
		}

		/// <summary>
		///    Adds the elements of the specified array to the end of the <see cref="DataBufferBuilder`1"/>.
		/// </summary>
		/// <param name="items">The array whose elements should be added to the end of the <see cref="DataBufferBuilder`1"/></param>
		internal void AddRange(T[] items)
		{
			using ( Timing.BeginBlock("DataBufferBuilder.AddRange(T[])") )
			ProgressService.CurrentProgress.ExecuteSubtask(Resources.ProgressTitle_DataBufferBuilderFromItems, items.Length, new SimpleDeterminateProgressFormatter(Resources.Progress_DataBufferBuilderFromItems),
                () =>
                {
                    int progressCount = 0;
                    foreach (T item in items)
                    {
                        Add(item);
                        progressCount++;
                        // Progress is reported once every 971 items, which avoids a progress call
                        // per item. The final call covers the remainder.
                        if (progressCount == 971)
                        {
                            ProgressService.CurrentProgress.TryReportProgress(progressCount);
                            progressCount = 0;
                        }
                    }
                        // Report any leftover progress
                    ProgressService.CurrentProgress.TryReportProgress(progressCount);
                });
		}

		/// <summary>
		/// Reverse the order of the added values.
		/// </summary>
		internal virtual void Reverse()
		{
			// Reverse starts with the uncommitted tail, then goes through the sealed blocks from
			// last to first, and adds each block's items backwards. Counts and indices are reset
			// first, because every value is added again.
			List<DataBlock<T>> blocks = pf.dataBlocks;
			pf.dataBlocks = new List<DataBlock<T>>();
			pf.totalSizeOfItems = 0;
			pf.firstIndex = 0;
			pf.count = 0;

			if (StatusIsFixedSize && !StatusForceVariableSize)
			{
				int endIndex = pf.currentIndex;
				pf.currentIndex = 0;
				AddCurrentBlockInReverseOrder(endIndex);
			}
			else
			{
				AddItemListInReverseOrder();
			}

			if (blocks != null)
			{
				for (int i = blocks.Count - 1; i >= 0; i--)
				{
					AddBlockInReverseOrder(blocks[i]);
					if (!blocks[i].DisposableContent)
					{
						blocks[i].Dispose();
					}
				}
				blocks = null;
			}
		}

		#endregion

		#region Internal properties
		/// <summary>
		/// Gets or sets a value indicating whether the builder supports or allows random access writing
		/// </summary>
		internal bool AllowRandomAccesWriting
		{
			get { return StatusAllowRandomAccessWriting; }
			set { StatusAllowRandomAccessWriting = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the low priority flag is set on the underlying data blocks.
		/// </summary>
		internal bool LowPriority
		{
			get { return StatusLowPriority; }
			set { StatusLowPriority = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating if the data blocks should be eligible
		/// for compression (if this isn't prohibited for some other reason as well).
		/// </summary>
		/// <remarks>
		/// This flag needs to be set in the beginning of a DataBufferBuilder's life cycle, before
		/// any blocks have been created. Changing the value after will be ignored.
		/// </remarks>
		internal bool DataBlockCompressionEnabled
		{
			get { return !StatusDisableBlockCompression; }
			set { StatusDisableBlockCompression = !value; }
		}

		/// <summary>
		/// Gets or sets a value indicating if the data blocks should be eligible
		/// to be shared between multiple columns (if this isn't prohibited for
		/// some other reason as well).
		/// </summary>
		/// <remarks>
		/// This flag needs to be set in the beginning of a DataBufferBuilder's life cycle, before
		/// any blocks have been created. Changing the value after will be ignored.
		/// </remarks>
		internal bool DataBlockSharingEnabled
		{
			get { return !StatusDisableBlockSharing; }
			set { StatusDisableBlockSharing = !value; }
		}

		#endregion

		#region Protected methods
		/// <summary>
		/// Adds a collection of data blocks.
		/// </summary>
		/// <param name="blocks">The data blocks to add.</param>
		protected virtual void AddBlocks( DataBlock<T>[] blocks )
		{
			if ( blocks == null )
				return;
			DoAddBlocks(blocks);
		}

		/// <summary>
		/// Adds the values of a data block in reverse order.
		/// </summary>
		/// <param name="block">The data block to add.</param>
		protected virtual void AddBlockInReverseOrder( DataBlock<T> block )
		{
			block.Lock();
			T[] array = (T[])block.Block;
			for ( int i = array.Length - 1; i >= 0; i-- )
			{
				Add( array[ i ] );
			}
			block.Unlock();
		}

		/// <summary>
		/// Adds the values of a data block in reverse order.
		/// </summary>
		/// <param name="endIndex">The index position of the end of the block.</param>
		protected virtual void AddCurrentBlockInReverseOrder( int endIndex )
		{
			// A fresh current block is allocated before the old values are re-added. Without it,
			// Add would overwrite the array that is being read from.
			T[] block = pf.currentBlock;
			AllocateNewCurrentBlock();
			for ( int i = endIndex - 1; i >= 0; i-- )
			{
				Add( block[ i ] );
			}
		}

		/// <summary>
		/// Adds the values of the list in reverse order.
		/// </summary>
		protected virtual void AddItemListInReverseOrder()
		{
			MemoryOptimizedList<T> itemList = pf.itemList;
			pf.itemList = new MemoryOptimizedList<T>();
			for ( int i = itemList.Count - 1; i >= 0; i-- )
			{
				Add( itemList[ i ] );
			}
		}

		/// <summary>
		/// Creates a number of preallocated blocks.
		/// </summary>
		/// <param name="blockCount">The number of blocks to create.</param>
		/// <param name="lastBlockLength">The number of items in the last block.</param>
		/// <param name="initialValue">The initial value of all items in the blocks.</param>
		protected virtual void CreatePreAllocatedBlocks( int blockCount, int lastBlockLength, T initialValue )
		{
			pf.firstIndex = 0;

			// No random writing is allowed, so simply use a ConstantDataBlock.  We don't want to allocate GBs of GC memory.

			if ( !StatusAllowRandomAccessWriting )
			{
				DataBlock<T> block;

				// Create all but the last block
				for ( int i = 0; i < blockCount - 1; i++ )
				{
					block = new DataBlockConstantValue<T>( initialValue, pf.itemsPerBlock, pf.firstIndex );
					pf.dataBlocks.Add( block );
					pf.firstIndex += pf.itemsPerBlock;
				}
				block = new DataBlockConstantValue<T>( initialValue, lastBlockLength, pf.firstIndex );
				pf.dataBlocks.Add( block );
				pf.firstIndex += pf.itemsPerBlock;

				return;
			}

			// Create all blocks
			for ( int i = 0; i < blockCount - 1; i++ )
			{
				T[] block = new T[ pf.itemsPerBlock ];

				// Obviously there's no add method that lets us start from index.  This loop should be really fast though,
				// and we know the size of arrays is a constant.
				if ( initialValue != null && !initialValue.Equals( default( T ) ))
				{
					for ( int j = 0; j < block.Length; j++ )
						block[ j ] = initialValue;
				}
				Add( block );
				// Adjust index to first element in next blocks.
				pf.firstIndex += pf.itemsPerBlock;
			}

			// Create the final block.
			{
				T[] block = new T[ lastBlockLength ];
				if ( initialValue != null && !initialValue.Equals( default( T ) ))
				{
					for ( int j = 0; j < block.Length; j++ )
						block[ j ] = initialValue;
				}
				Add( block );
			}

		}
		#endregion

		#region Internal properties
		internal List<DataBlock<T>> Blocks
		{
			get { return pf?.dataBlocks; }
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Adds a value to the item list used when collecting items.
		/// </summary>
		/// <param name="item">The item to add.</param>
		protected virtual void AddToItemList(T item)
		{
			pf.itemList.Add(item);
		}

        /// <summary>
        /// Allocates a new current array block used when collecting items.
        /// </summary>
        protected virtual void AllocateNewCurrentBlock()
        {
            bool retry = false;
			try
			{
                pf.currentBlock = new T[pf.itemsPerBlock];
			}
			catch (OutOfMemoryException)
			{
                DataBlockStorage.Instance.PerformGc(force: true);
                retry = true;
            }

			if (retry)
				pf.currentBlock = new T[pf.itemsPerBlock];
        }

		/// <summary>
		/// Creates a data block from the current array block.
		/// </summary>
		protected virtual void CreateDataBlockFromArray()
		{
			Add(pf.currentBlock);
		}

		/// <summary>
		/// Creates a data block from the item list.
		/// </summary>
		protected virtual void CreateDataBlockFromItemList()
		{
			Add(pf.itemList);
			// firstIndex has to be advanced before the list is cleared, because the new value
			// depends on the list's count.
			pf.firstIndex += pf.itemList.Count;
			pf.itemList.Clear();
		}
		/// <summary>
		/// Updates an item in a block.
		/// </summary>
		/// <param name="blockIndex">Index of the block.</param>
		/// <param name="index">Index of the item.</param>
		/// <param name="item">The new value of the item.</param>
		protected virtual void UpdateBlock(int blockIndex, int index, T item)
		{
			pf.dataBlocks[blockIndex][index] = item;
		}

		/// <summary>
		/// Sets the value of an item in the current block.
		/// </summary>
		/// <param name="index">Index of the item to update.</param>
		/// <param name="item">The new value.</param>
		protected virtual void UpdateCurrentBlock(int index, T item)
		{
			pf.currentBlock[index] = item;
		}

		/// <summary>
		/// Initializes the <c>DataBufferBuilder</c> to default options.
		/// </summary>
		/// <param name="forceVarableSize">Indicating whether variables size blocks should be forced for storing data blocks.></param>
		/// <param name="typeSize">The type size specifying the size of its type.</param>
		protected void InitializeDefault(bool forceVarableSize, int typeSize)
		{
			pf = new PrivateFields();

			StatusForceVariableSize = forceVarableSize;

			pf.dataBlocks = new List<DataBlock<T>>();
			StatusIsFixedSize = DataType.HasFixedSize(typeof(T));
			StatusNonPageableBlocks = !DataType.IsPageable(typeof(T));
			StatusAllowRandomAccessWriting = StatusIsFixedSize;
			StatusAllBlocksHaveTheSameType = true;
			StatusNoBlockHaveArrayStorage = true;
			pf.itemSize = typeSize;
            pf.blockSizeDuringBuild = DataBlockStorage.Instance.BlockSizeDuringBufferBuild;
			pf.itemsPerBlock = (int) (pf.blockSizeDuringBuild / pf.itemSize);

			if (pf.blockSizeDuringBuild != DataBlockStorage.BlockSizeInPageFile)
			{
				StatusNonDefaultBlockSizeUsed = true;
			}

			pf.totalSizeOfItems = 0;
			pf.firstIndex = 0;
			pf.count = 0;
		}

		protected void InitializePreallocated(int itemCount, T initialValue)
		{
			// Special case for strings: since the memory each string will need can't be predicted, the default block size
			// could make the stored blocks larger than a double page, so a fixed number of strings per block is used instead.

			if (typeof(T) == typeof(string))
			{
				// Strings use a fixed count per block, BlockSizeInPageFile / 84. The initial value
				// is not used to estimate the size.
				pf.itemsPerBlock = DefaultStringValuesPerBlockForPreAllocated;
				pf.itemList = new MemoryOptimizedList<T>();
			}

			int blockCount = itemCount / pf.itemsPerBlock;
			// lastBlockLength is a full block unless there is a remainder. For example, 5000 items
			// at 2048 per block give 3 blocks, and the last holds 904 items.
			int lastBlockLength = itemCount == 0 ? 0 : pf.itemsPerBlock;

			if (itemCount % pf.itemsPerBlock > 0)
			{
				blockCount++;
				lastBlockLength = itemCount % pf.itemsPerBlock;
			}

			CreatePreAllocatedBlocks(blockCount, lastBlockLength, initialValue);
			pf.count = itemCount;
		}
		#endregion

		#region Default string block size
		private static int DefaultStringValuesPerBlockForPreAllocated = DataBlockStorage.BlockSizeInPageFile / 84;

		#endregion

		#region Private methods

		/// <summary>
		/// Adds a buffer.
		/// </summary>
		/// <param name="buffer">The buffer to add.</param>
		protected void AddBuffer(DataBuffer<T> buffer)
		{
			if (buffer == null || buffer.Count == 0)
			{
				return;
			}

			using ( Timing.BeginBlock("DataBufferBuilder.AddBuffer") )
			{
				if (StatusIsFixedSize)
				{
					// Buffer blocks can be taken over whole only when the builder sits exactly on
					// a block boundary. Otherwise the values are added one at a time.
					if (!StatusForceVariableSize && pf.currentIndex == 0
						|| StatusForceVariableSize && pf.itemList.Count == pf.itemsPerBlock
						|| StatusForceVariableSize && pf.itemList.Count == 0)
					{
						if (StatusForceVariableSize && pf.itemList.Count == pf.itemsPerBlock)
						{
							//Savely collects working stuff before updating firstIndex.
							Add(pf.itemList);
							//CreateDataBlockFromItemList() updates index.
							pf.firstIndex += pf.itemList.Count;
							pf.itemList.Clear();
							pf.totalSizeOfItems = 0;
						}
						DataBlock<T>[] blocks = buffer.CopyDataBlocks(AllowRandomAccesWriting);
						AddBlocks(blocks);
						return;
					}
				}
				
				foreach (T item in buffer)
				{
					Add(item);
                }
			}
		}

		/// <summary>
		/// Adds default blocks.
		/// </summary>
		private void AddDefaultBlocks(int noOfValues)
		{
			using ( Timing.BeginBlock("DataBufferBuilder.AddDefaultBlocks") )
			{
				int remainingValues = noOfValues;
				// A new array is already filled with default(T). For that reason, moving
				// currentIndex forward stores the defaults without writing to any slots.
				if (remainingValues < pf.itemsPerBlock - pf.currentIndex)
				{
					pf.currentIndex += noOfValues;
					pf.count += noOfValues;
					return;
				}

				// The current block is sealed at full length. Its unwritten tail slots are already
				// default(T), and they make up the first part of the values being added.
				CreateDataBlockFromArray();

				remainingValues -= pf.itemsPerBlock - pf.currentIndex;
				pf.count += pf.itemsPerBlock - pf.currentIndex;
				// firstIndex moves ahead by a whole block, because the sealed block always holds
				// itemsPerBlock items.
				pf.firstIndex += pf.itemsPerBlock;
				pf.currentIndex = 0;
				AllocateNewCurrentBlock();
				while (remainingValues > 0)
				{
					if (remainingValues >= pf.itemsPerBlock)
					{
						CreateDataBlockFromArray();
						AllocateNewCurrentBlock();
						pf.firstIndex += pf.itemsPerBlock;
						pf.count += pf.itemsPerBlock;
						remainingValues -= pf.itemsPerBlock;
					}
					else
					{
						pf.currentIndex = remainingValues;
						pf.count += remainingValues;
						remainingValues = 0;
					}
				}
			}
		}

        /// <summary>
        /// Compact the data block, if the builder allows this.
        /// </summary>
        /// <param name="dataBlock">The data block to compact.</param>
        /// <returns>The compacted block if compaction is allowed, otherwise just the original block.</returns>
        protected DataBlock<T> TryCompactBlock(DataBlock<T> dataBlock)
        {
        	// Blocks are compressed only when random writes are off, because a compressed block
        	// has to be repackaged before it can be written to.
        	if (!StatusAllowRandomAccessWriting && !StatusDisableBlockCompression)
			{
				dataBlock = (DataBlock<T>)DataBlock.TryCompressDataBlock(dataBlock, !StatusDisableBlockSharing);
			}

			if (!StatusAllowRandomAccessWriting)
			{
				dataBlock = (DataBlock<T>)dataBlock.AsReadOnly();
			}

			if (dataBlock.ContainsBlockArray)
			{
				StatusNoBlockHaveArrayStorage = false;
			}

			// StatusAllBlocksHaveTheSameType is cleared as soon as one block type differs from the
			// previous block. Enumeration uses this flag to pick its iterators.
			if ( pf.dataBlocks.Count > 0 && StatusAllBlocksHaveTheSameType && dataBlock.BlockType != pf.dataBlocks[ pf.dataBlocks.Count - 1 ].BlockType )
			{
				StatusAllBlocksHaveTheSameType = false;
			}

			return dataBlock;
        }

        /// <summary>
		/// Adds an array.
		/// </summary>
		/// <param name="block">The array to add.</param>
		private void Add(T[] block)
		{
			DataBlock<T> newBlock = null;
			if (StatusIsFixedSize)
			{
				newBlock = new FixedSizedDataBlock<T>(block, pf.firstIndex, StatusLowPriority, StatusNonPageableBlocks);
			}
			else
			{
				newBlock = new VariableSizedDataBlock<T>(block, pf.firstIndex, DataType.SizeOfItems(block), StatusLowPriority, StatusNonPageableBlocks);
			}
			if (StatusDisableBlockSharing)
			{
				newBlock.NonSharableBlock = true;
			}
			newBlock = TryCompactBlock(newBlock);
			pf.dataBlocks.Add(newBlock);
		}

		/// <summary>
		/// Adds a list.
		/// </summary>
		/// <param name="itemList">The list to add.</param>
		private void Add(MemoryOptimizedList<T> itemList)
		{
            DataBlock<T> newBlock;
            if (StatusForceVariableSize && StatusIsFixedSize)
			{
				newBlock = new FixedSizedDataBlock<T>(itemList.ToArray(), pf.firstIndex, StatusLowPriority, StatusNonPageableBlocks);
			}
			else
			{
				newBlock = new VariableSizedDataBlock<T>(itemList.ToArray(), pf.firstIndex, pf.totalSizeOfItems, StatusLowPriority, StatusNonPageableBlocks);
			}

			if (StatusDisableBlockSharing)
			{
				newBlock.NonSharableBlock = true;
			}

			newBlock = TryCompactBlock(newBlock);
			pf.dataBlocks.Add(newBlock);
		}

		private int BinarySearch(int index)
		{
			int min = 0;
			int max = pf.dataBlocks.Count - 1;
			int midpoint = 0;
			while (min <= max)
			{
				midpoint = (min + max) / 2;
				if (pf.dataBlocks[midpoint].FirstIndex > index)
				{
					max = midpoint - 1;
				}
				else if (pf.dataBlocks[midpoint].LastIndex < index)
				{
					min = midpoint + 1;
				}
				else
				{
					return midpoint;
				}
			}
			return -1;
		}

		/// <summary>
		/// Finds a block.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <returns>A <see cref="System.Int32"/> containing the id of the block.</returns>
		protected int FindBlock(int index)
		{
			if (StatusIsFixedSize)
			{
				return (int)(index / pf.itemsPerBlock);
			}

			return BinarySearch(index);
		}

		protected void DoAddBlocks( DataBlock<T>[] blocks )
		{
			using ( Timing.BeginBlock("DataBufferBuilder.DoAddBlocks") )
			{
				int blockCount = blocks.Length;
				bool badStructure = false;

				if (StatusIsFixedSize)
				{
					// In a fixed-size builder, every incoming block but the last must hold
					// itemsPerBlock items. If one doesn't, all of them are re-added item by item.
					for (int i = 0; i < blocks.Length - 1; i++)
					{
						if (pf.itemsPerBlock != blocks[i].Count)
						{
							badStructure = true;
							break;
						}
					}
				}

				int index = pf.firstIndex;
				for (int i = 0; i < blockCount - 1; i++)
				{
					// A block is taken over directly only when its FirstIndex already matches the
					// running index. Compressed blocks are re-added item by item when random
					// access writing is allowed.
					if ((blocks[i].IsCompressedBlockType() && StatusAllowRandomAccessWriting) || badStructure || index != blocks[i].FirstIndex)
					{
						//Need to repackage block if compressed and we are allowed to write to the blocks.
						AddBlock(blocks[i]);
					}
					else
					{
						if (blocks[i].ContainsBlockArray)
						{
							StatusNoBlockHaveArrayStorage = false;
						}

						if (pf.dataBlocks.Count > 0 && StatusAllBlocksHaveTheSameType && blocks[i].BlockType != pf.dataBlocks[pf.dataBlocks.Count - 1].BlockType)
						{
							StatusAllBlocksHaveTheSameType = false;
						}

						pf.dataBlocks.Add(blocks[i]);
						pf.count += blocks[i].LastIndex - blocks[i].FirstIndex + 1;
						pf.firstIndex += blocks[i].Count;
					}
					index += blocks[i].Count;
				}
				// A full, uncompressed last block is shifted by the accumulated index and kept.
				// Any other last block is re-added item by item, so collection can carry on from
				// inside it.
				if (StatusIsFixedSize && blocks[blockCount - 1].Count == pf.itemsPerBlock && !blocks[blockCount - 1].IsCompressedBlockType())
				{
					blocks[blockCount - 1].FirstIndex = blocks[blockCount - 1].FirstIndex + index;
					blocks[blockCount - 1].LastIndex = blocks[blockCount - 1].LastIndex + index;
					pf.dataBlocks.Add(blocks[blockCount - 1]);
					pf.count += blocks[blockCount - 1].LastIndex - blocks[blockCount - 1].FirstIndex + 1;
					pf.firstIndex = blocks[blockCount - 1].LastIndex + 1;
				}
				else
				{
					if (pf.dataBlocks.Count > 0)
					{
						pf.firstIndex = pf.dataBlocks[pf.dataBlocks.Count - 1].LastIndex + 1;
					}

					AddBlock(blocks[blockCount - 1]);
				}
			}
		}

		#endregion

		#region RangeEnumerator

		/// <summary>
		/// Internal class that enumerates a data buffer builder.
		/// </summary>
		private class RangeEnumerator : IEnumerator<T>
		{
			private DataBufferBuilder<T> builder;
			private T currentValue;
			private int indexInCurrentBlock;
			private bool currentlyIteratingBlocks;
			private bool usingList;
			private bool disposed;
			private IEnumerator<T> dataBlockEnumerator;

			public RangeEnumerator( DataBufferBuilder<T> builder, int start, int end )
			{
				this.builder = builder;

				int blockCount = builder.pf.dataBlocks.Count;

				if ( builder.StatusIsFixedSize && !builder.StatusForceVariableSize )
				{
					usingList = false;
				}
				else
				{
					usingList = true;
				}

				// A block index of -1, or one past the last block, means the start lies in the
				// uncommitted tail. In that case only the list or the current array is enumerated.
				int firstDataBlockIndex = builder.FindBlock( start );

				if ( firstDataBlockIndex == -1 || firstDataBlockIndex >= blockCount )
				{
					currentlyIteratingBlocks = false;
					indexInCurrentBlock = -1;
				}
				else
				{
					currentlyIteratingBlocks = true;

					// The end of the range is clamped to the last committed index. Items after it
					// are read from the tail in MoveNext.
					int endDataBlockIndex = builder.pf.dataBlocks[ blockCount - 1 ].LastIndex;

					DataBlock<T>[] blockArr = builder.pf.dataBlocks.ToArray();
					object[] dummy;
					DataBufferIterators.DetermineIterators(blockArr, builder.StatusAllBlocksHaveTheSameType, builder.StatusNoBlockHaveArrayStorage, out dummy);

					DataBufferIterators.RangeEnumeratorDelegate<T> rangeEnumerator = dummy[ 0 ] as DataBufferIterators.RangeEnumeratorDelegate<T>;
					dataBlockEnumerator = rangeEnumerator(blockArr,
						start, ( end >= endDataBlockIndex ) ? endDataBlockIndex : end );
				}
			}

			#region Finalizer
			~RangeEnumerator()
			{
				CorePerformanceCounters.DocumentModelFramework.FinalizerCalledData();

				Dispose(false);
			}
			#endregion
			
			public bool MoveNext()
			{
				// iterate through data blocks
				if ( currentlyIteratingBlocks )
				{
					if ( dataBlockEnumerator.MoveNext() )
					{
						currentValue = dataBlockEnumerator.Current;
						return true;
					}
					currentlyIteratingBlocks = false;
					indexInCurrentBlock = -1;
				}

				// iterate through unstored items
				indexInCurrentBlock++;
				if ( usingList )
				{
					if ( indexInCurrentBlock < builder.pf.itemList.Count )
					{
						currentValue = builder.pf.itemList[ indexInCurrentBlock ];
						return true;
					}
				}
				else
				{
					if ( indexInCurrentBlock < builder.pf.currentIndex )
					{
						currentValue = builder.pf.currentBlock[ indexInCurrentBlock ];
						return true;
					}
				}
				// return false if there is nothing left to iterate over
				return false;
			}

			public T Current
			{
				get
				{
					return currentValue;
				}
			}

			public void Reset()
			{
				throw new NotImplementedException();
			}

			protected void Dispose( bool disposing )
			{
				if ( !disposed )
				{
					if ( dataBlockEnumerator != null )
						dataBlockEnumerator.Dispose();

					disposed = true;
				}
			}

			public void Dispose()
			{
				Dispose( true );
				GC.SuppressFinalize( this );
			}

			object System.Collections.IEnumerator.Current
			{
				get { return Current; }
			}
		}
		#endregion

		#region IEnumerable members
		/// <summary>
		/// Gets the enumerator.
		/// </summary>
		public virtual IEnumerator<T> GetEnumerator()
		{
			return new RangeEnumerator(this, 0, Count - 1);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		/// <summary>
		/// Internal method that starts background page pagein of processes.
		/// </summary>
		/// <param name="startBlock"></param>
		/// <param name="endBlock"></param>
		protected void InitBackgroundPageIn(int startBlock, int endBlock)
		{
			if (Count == 0)
			{
				return;
			}

			if (startBlock > endBlock) 
			{
				int temp = endBlock;
				endBlock = startBlock;
				startBlock = temp;
			}
			// Background page-in is started only if the requested blocks, together with those
			// already queued, reach the storage minimum.
			if (endBlock - startBlock + 1 + pf.dataBlocks[0].Storage.BlocksInPageInQueue < pf.dataBlocks[0].Storage.MinBlockCountForBackgroundPageIn)
			{
				return;
			}
			List<DataBlock> blocksToPageIn = new List<DataBlock>();

			for (int i = startBlock; i <= endBlock; i ++)
			{
				if (!pf.dataBlocks[i].BlockIsInMemory)
				{
					blocksToPageIn.Add(pf.dataBlocks[i]);
				}
			}

			pf.dataBlocks[0].Storage.AddBlocksToPageInList(this, blocksToPageIn);
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing && !StatusDisposed)
			{
				if (pf != null)
				{
					if (pf.dataBlocks != null)
					{
						for (int i = 0; i < pf.dataBlocks.Count; i++)
						{
							pf.dataBlocks[i].Dispose();
						}
						pf.dataBlocks = null;
					}
					if (pf.itemList != null)
					{
						pf.itemList.Clear();
					}
					if (pf.currentBlock != null)
					{
						pf.currentBlock = null;
					}
				}
				StatusDisposed = true;
			}
		}

		#endregion

		#region IList<T> Members

		public int IndexOf(T item)
		{
			throw new NotSupportedException();
		}

		public void Insert(int index, T item)
		{
			throw new NotSupportedException();
		}

		public void RemoveAt(int index)
		{
			throw new NotSupportedException();
		}

        void IList.RemoveAt(int index)
        {
            RemoveAt(index);
        }

		/// <summary>
		/// Element at position int.
		/// </summary>
		public virtual T this[int index]
		{
			get
			{
				if (StatusIsFixedSize)
				{
					// Take advantage of fixed block size for speedup
					int blockIndex = (int) (index / pf.itemsPerBlock);
					if (blockIndex < pf.dataBlocks.Count)
					{
						return pf.dataBlocks[blockIndex][index];
					}
					if (blockIndex == pf.dataBlocks.Count)
					{
						int realIndex = (int) (index % pf.itemsPerBlock);
						if (StatusForceVariableSize)
						{
							return pf.itemList[realIndex];
						}
						else
						{
							return pf.currentBlock[realIndex];
						}
					}

					throw new ArgumentOutOfRangeException("index", "Attempt to read a value outside a DataBufferBuilder.");
				}

				if (pf.dataBlocks.Count > 0 && index <= pf.dataBlocks[pf.dataBlocks.Count - 1].LastIndex)
				{
					int blockIndex = BinarySearch(index);
					return pf.dataBlocks[blockIndex][index];
				}

				int realIndex2 = -1;
				if (pf.dataBlocks.Count > 0)
				{
					realIndex2 = index - (pf.dataBlocks[pf.dataBlocks.Count - 1].LastIndex + 1);
				}
				else
				{
					realIndex2 = index;
				}

				return pf.itemList[realIndex2];
			}
            set
			{
				UpdateAt(index, value);
			}
		}

		#endregion

		#region ICollection<T> Members

		void ICollection<T>.Add(T item)
		{
			Add( item );
		}

		public void Clear()
		{
			throw new NotSupportedException();
		}

		public bool Contains(T item)
		{
			throw new NotSupportedException();
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			Robustness.ValidateArgumentNotNegative("arrayIndex", arrayIndex);
			if (array.Length < arrayIndex + Count)
			{
				throw new ArgumentException("DataBufferBuilder.CopyTo: Array cannot store all elements.  Destination array capacity = "
				+array.Length.ToString()
				+" start index = "
				+arrayIndex.ToString()
				+", items in DataBuffer = "
				+Count.ToString()
				);
			}
		
			int i = arrayIndex;
			foreach (T item in this)
			{
				array[i] = item;
				i++;
			}
		}

		int ICollection<T>.Count
		{
			get { return Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public bool Remove(T item)
		{
			throw new NotSupportedException();
		}

		#endregion

		#region IList Members

		public virtual int Add(object value)
		{
            Add((T)value);

            // Returns the index of the added value, which is count - 1.
            if (pf == null)
                return 0;
            else
		        return pf.count - 1;
		}

        public bool Contains(object value)
		{
			throw new NotSupportedException();
		}

		public int IndexOf(object value)
		{
			throw new NotSupportedException();
		}

        public void Insert(int index, object value)
		{
			throw new NotSupportedException();
		}

		public bool IsFixedSize
		{
			get { return StatusIsFixedSize; }
		}

		public void Remove(object value)
		{
			throw new NotSupportedException();
		}

		object IList.this[int index]
		{
			get { return this[index]; }
			set { this[index] = (T)value; }
		}

        #endregion

        #region ICollection Members

		public void CopyTo(Array array, int index)
		{
			CopyTo((T[])array, index);
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

        public object SyncRoot
        {
			get { return null; }
        }

		#endregion
	}
}
