/*
 * Collects int values in a ushort-backed buffer by storing each value plus a fixed offset, so only
 * values from -offset to 65535-offset fit. Values are written into a native ushort current block,
 * and each finished array is wrapped as a DataBlockIntAsUShort by the private Add(ushort[]) and
 * appended to pf.dataBlocks. Build flushes a partial current block, re-cuts the data to the
 * page-file block size when a non-default size was used and there are several blocks, marks every
 * block read-only and hands the list to a new DataBuffer. The indexer and RangeEnumerator read
 * completed blocks directly and take the rest from the native current block, subtracting the
 * offset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Collections
{
	/// <summary>
	/// Data buffer builder (similar to StringBuilder) with native storage of ushort[].
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	sealed internal class DataBufferBuilderIntAsUShort : DataBufferBuilder<int> {
		/// <summary>
		/// The block being filled, sized pf.itemsPerBlock and holding offset-shifted values;
		/// pf.currentIndex is the number of filled slots.
		/// </summary>
		ushort[] nativeCurrentBlock;
		/// <summary>
		/// Added to each value when it is stored in a ushort and subtracted when it is read back
		/// from the native current block.
		/// </summary>
		int offset;

		internal DataBufferBuilderIntAsUShort(int offset)
		{
			InitializeDefault(false, 2);
			AllocateNewCurrentBlock();
			
			this.offset = offset;
		}

		internal DataBufferBuilderIntAsUShort(ICollection<int> items, int offset, bool allowRandomAccessWriting)
			: this( offset )
		{
			using (Timing.BeginBlock("DataBufferBuilderIntAsUShort.DataBufferBuilderIntAsUShort(IEnumerable<T> items, int offset)"))
			{
				StatusAllowRandomAccessWriting = allowRandomAccessWriting;
				AddRange((IEnumerable<int>) items);
			}
		}

		internal DataBufferBuilderIntAsUShort(int[] items, int offset, bool allowRandomAccessWriting) 
			: this( offset )
		{
			using (Timing.BeginBlock("DataBufferBuilderIntAsUShort.DataBufferBuilderIntAsUShort(IEnumerable<T> items, int offset)"))
			{
				StatusAllowRandomAccessWriting = allowRandomAccessWriting;
				AddRange(items);
			}
		}

		/// <exception cref="ArgumentOutOfRangeException">Thrown if itemCount is negative.</exception>
		internal DataBufferBuilderIntAsUShort(int itemCount, int offset, int initialValue) : base( 0 )
		{
			// The offset is assigned before InitializePreallocated, because
			// CreatePreAllocatedBlocks shifts the initial value by it and wraps blocks with it.
			this.offset = offset;
			InitializeDefault(false, 2);
			InitializePreallocated(itemCount, initialValue);
		}

		/// <exception cref="ArgumentOutOfRangeException">Thrown if itemCount is negative.</exception>
		internal DataBufferBuilderIntAsUShort(int itemCount, int offset) : this ( itemCount, offset, 0 )
		{
		}

		/// <summary>
		/// Used only by Clone, and does not call InitializeDefault. The current block is copied, so
		/// later writes to the clone leave the original's array untouched.
		/// </summary>
		DataBufferBuilderIntAsUShort(PrivateFields pf, ushort status, ushort[] nativeCurrentBlock, int offset)
		{
			this.offset = offset;
			if (nativeCurrentBlock != null)
			{
				this.nativeCurrentBlock = new ushort[nativeCurrentBlock.Length];
				nativeCurrentBlock.CopyTo(this.nativeCurrentBlock, 0);
			}
			this.status = status;
			if (pf != null)
				this.pf = pf.Clone(AllowRandomAccesWriting);
		}

		internal override void AddMultipleDefault(int noOfTimes)
		{
			// With a nonzero offset, a stored zero would read back as -offset, so each default is
			// added as the value 0, one at a time.
			if (offset == 0)
			{
				base.AddMultipleDefault(noOfTimes);
				return;
			}

			for (int i = 0; i < noOfTimes; i++)
				Add(0);
		}

		internal override DataBufferBuilder<int> Clone()
		{
			return new DataBufferBuilderIntAsUShort(pf, status, nativeCurrentBlock, offset);
		}

		protected override void ReInitializeToFinalBlockSize()
		{
			using (Timing.BeginBlock("DataBufferBuilderIntAsUShort.ReInitializeToFinalBlockSize"))
			{
				// Keeps the old blocks so their items can be replayed through Add after the
				// counters are reset.
				List<DataBlock<int>> blocks = pf.dataBlocks;
				StatusBuildingFinalBuffer = true;
				StatusNonDefaultBlockSizeUsed = false;
				pf.dataBlocks = new List<DataBlock<int>>();
				pf.blockSizeDuringBuild = DataBlockStorage.BlockSizeInPageFile;
				StatusForceVariableSize = false;
				if (StatusIsFixedSize)
					pf.itemsPerBlock = pf.blockSizeDuringBuild / pf.itemSize;
				pf.totalSizeOfItems = 0;
				pf.firstIndex = 0;
				pf.count = 0;
				pf.currentIndex = 0;
				AllocateNewCurrentBlock();
				foreach (DataBlock<int> block in blocks)
				{
					foreach (int item in block)
						Add(item);
					if (!block.DisposableContent)
						block.Dispose();
				}
				blocks.Clear();
			}
		}

		internal override DataBuffer<int> Build()
		{
			using (Timing.BeginBlock("DataBufferBuilderIntAsUShort.Build"))
			{
				if (StatusDisposed)
					throw new InvalidOperationException("Attempt to build a DataBuffer from a DataBufferBuilder that has been disposed");

				// Create last block
				if (pf.currentIndex > 0)
				{
					// The partial block is trimmed to exactly pf.currentIndex items. BlockCopy
					// counts bytes, so 3 items copy 6 bytes.
					ushort[] block = new ushort[pf.currentIndex];
					Buffer.BlockCopy(nativeCurrentBlock, 0, block, 0, block.Length * 2);
					Add(block);
					nativeCurrentBlock = null;
				}

				// ReInitializeToFinalBlockSize clears StatusNonDefaultBlockSizeUsed, so the
				// recursive Build call goes through this check only once.
				if (StatusNonDefaultBlockSizeUsed && pf.dataBlocks.Count > 1)
				{
					ReInitializeToFinalBlockSize();
					return Build();
				}

				// All blocks are complete and won't change, convert them to read-only
				for (int i = 0; i < pf.dataBlocks.Count; i++)
					pf.dataBlocks[i] = (DataBlock<int>) pf.dataBlocks[i].AsReadOnly();

				DataBuffer<int> buffer = null;
				if (StatusDisableBlockCompression)
					buffer = new DataBuffer<int>(pf.dataBlocks, true, StatusDisableBlockCompression, StatusDisableBlockSharing);
				else
					buffer = new DataBuffer<int>(pf.dataBlocks, true);
				// The list now belongs to the buffer, so the builder drops its reference to it.
				pf.dataBlocks = null;
				return buffer;
			}
		}


		public override int this[int index]
		{
			get
			{
				// Completed blocks are indexed by the global index, while the current block uses
				// the remainder. For example, with 1000 items per block, two completed blocks and
				// index 2500, this reads slot 500 of nativeCurrentBlock minus the offset.
				int blockIndex = index/pf.itemsPerBlock;
				if (blockIndex < pf.dataBlocks.Count)
					return pf.dataBlocks[blockIndex][index];
				else if (blockIndex == pf.dataBlocks.Count)
				{
					int indexInBlock = index % pf.itemsPerBlock;
					return nativeCurrentBlock[indexInBlock] - offset;
				}
				throw new ArgumentOutOfRangeException("index", "Attempt to read a value outside a DataBufferBuilderIntAsUShort.");
			}
			// Writes go through the base indexer, which calls UpdateBlock or UpdateCurrentBlock.
			set { base[index] = value; }
		}

		internal int Offset
		{
			get { return offset; }
		}

		#region Protected overridden functions

		/// <summary>
		/// Add one block to an existing data buffer. Partially filled blocks may only appear as the last block.
		/// </summary>
		/// <param name="blocks">Blocks to add</param>
		///<exception cref="ArgumentException">Thrown if the block's is not the same as the current buffer, if block is partially
		/// full and not the last block being added, or if already added block is partially full.</exception>
		protected override void AddBlocks(DataBlock<int>[] blocks)
		{
			if (blocks == null || blocks.Length == 0)
				return;
			// The choice is made from the first block: DataBlockIntAsUShort input goes to
			// DoAddBlocks as whole blocks, and any other input is re-added item by item.
			if (blocks[0] is DataBlockIntAsUShort)
			{
				DoAddBlocks(blocks);
				return;
			}

			using (Timing.BeginBlock("DataBufferBuilderIntAsUShort.AddBlocks"))
			{
				DataBlock<int>[] dataBlocks = blocks;
				if (dataBlocks != null)
				{
					for (int i = 0; i < dataBlocks.Length; i++)
					{
						foreach (int item in dataBlocks[i])
							Add(item);
					}
				}
			}
		}


		protected override void AddBlockInReverseOrder(DataBlock<int> block)		
		{
			// The block is locked while it is read from LastIndex down to FirstIndex.
			block.Lock();
			for (int i = block.LastIndex; i >= block.FirstIndex; i--)
				Add(block[i]);
			block.Unlock();
		}

		protected override void AddCurrentBlockInReverseOrder(int endIndex)
		{
			// The old array is kept for reading while a fresh one takes the new writes. The offset
			// is removed because adding the value shifts it again.
			ushort[] tmpBlock = nativeCurrentBlock;
			nativeCurrentBlock = new ushort[pf.itemsPerBlock];
			for (int i = endIndex - 1; i >= 0; i--)
				Add( tmpBlock[i] - offset );
		}

		protected override void CreatePreAllocatedBlocks(int blockCount, int lastBlockLength, int initialValue)
        {
            // The value is shifted before the range check. For example, with offset 5, -5 becomes
            // 0 and is accepted, while -6 becomes -1 and throws.
            initialValue += offset;
			
            if (initialValue < 0 || initialValue > ushort.MaxValue)
				throw new ArgumentOutOfRangeException("DataBufferBuilderIntAsUShort: Attempt to create block with default value " + initialValue + " in a ushort array");
			
            pf.firstIndex = 0;

			ushort[] block;
			// Without random-access writing, no arrays are allocated; every block, including the
			// last one of length lastBlockLength, is a constant-value block.
			if (!StatusAllowRandomAccessWriting)
			{
				DataBlock<int> blockConstantValue = null;
				for (int i = 0; i < blockCount - 1; i++)
				{
					// Without random-access writing, constant-value blocks stand in for real
					// arrays. They are given the value without the offset, since they are
					// not DataBlockIntAsUShort.
					blockConstantValue = new DataBlockConstantValue<int>(initialValue - offset, pf.itemsPerBlock, pf.firstIndex);
					pf.dataBlocks.Add(blockConstantValue);
					pf.firstIndex += pf.itemsPerBlock;
				}
				blockConstantValue = new DataBlockConstantValue<int>(initialValue - offset, lastBlockLength, pf.firstIndex);
				pf.dataBlocks.Add(blockConstantValue);
				pf.firstIndex += pf.itemsPerBlock;
				return;
			}
			for (int i = 0; i < blockCount - 1; i++)
			{
				block = new ushort[pf.itemsPerBlock];
				// A new ushort array is already all zero, so filling is only needed for a nonzero
				// shifted value.
				if (initialValue != 0)
				{
					for (int j = 0; j < pf.itemsPerBlock; j++)
						block[j] = (ushort) initialValue;
				}
				Add(block);
				pf.firstIndex += pf.itemsPerBlock;
			}
			block = new ushort[lastBlockLength];
			if (initialValue != 0)
			{
				for (int j = 0; j < block.Length; j++)
					block[j] = (ushort) initialValue;
			}
			Add(block);
		}

		protected override void AllocateNewCurrentBlock()
		{
			// If the first allocation runs out of memory, a full collection is requested and the
			// allocation is tried once more; a second OutOfMemoryException propagates.
			bool retry = false;
			try
			{
				nativeCurrentBlock = new ushort[pf.itemsPerBlock];
			}
			catch (OutOfMemoryException)
			{
				DataBlockStorage.Instance.PerformGc(true);
				retry = true;
			}

			if (retry)
                nativeCurrentBlock = new ushort[pf.itemsPerBlock];
        }

		protected override void CreateDataBlockFromArray()
		{
			Add(nativeCurrentBlock);
		}

		protected override void UpdateBlock(int blockIndex, int indexInBlock, int item)
		{
			// The value is passed to the block's indexer unshifted, unlike UpdateCurrentBlock,
			// which adds the offset itself.
			pf.dataBlocks[blockIndex][indexInBlock] = item;
		}

		protected override void UpdateCurrentBlock(int index, int item)
		{
			// For example, with offset 100, -100 is stored as 0, while 65436 becomes 65536 and
			// throws.
			item += offset;
			if (item < 0 || item > ushort.MaxValue)
				throw new ArgumentOutOfRangeException("item", "DataBufferBuilderIntAsUShort: Attempt to store value " + item + " in a unsigned short array");
			nativeCurrentBlock[index] = (ushort) item;
		}

		#endregion

		#region Private

		private void Add(ushort[] block)
		{
			// Each block carries its starting index, the offset and the builder's priority and
			// paging flags. TryCompactBlock may return a different block to store.
			DataBlock<int> dataBlock = new DataBlockIntAsUShort(block, pf.firstIndex, offset, StatusLowPriority, StatusNonPageableBlocks);
			if (StatusDisableBlockSharing)
				dataBlock.NonSharableBlock = true;
			dataBlock = TryCompactBlock(dataBlock);
			pf.dataBlocks.Add(dataBlock);
		}

		#endregion

		public override IEnumerator<int> GetEnumerator ()
		{
			// Enumerates the whole range from 0 to Count-1.
			return new RangeEnumerator(this, 0, Count - 1, offset);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				nativeCurrentBlock = null;
			base.Dispose(disposing);
		}


		/// <summary>
		/// Walks the completed blocks first, using the iterator that DataBufferIterators picks for
		/// them, and then reads the native current block up to pf.currentIndex.
		/// </summary>
		private class RangeEnumerator : IEnumerator<int>
		{
			DataBufferBuilderIntAsUShort builder;
			int currentValue;

			int indexInCurrentBlock;
			bool currentlyIteratingBlocks;
			bool disposed = false;			
			int offset;

			public RangeEnumerator(DataBufferBuilderIntAsUShort builder, int start, int end, int offset) 			
			{
				this.builder = builder;
				this.offset = offset;
				int dummyIndex = builder.pf.dataBlocks.Count;
				int blockIndex = start/builder.pf.itemsPerBlock;
				// When start lies past every completed block, iteration goes straight to the
				// native current block. The index starts at -1, so the first MoveNext reads slot
				// 0.
				if (blockIndex >= dummyIndex)
				{
					currentlyIteratingBlocks = false;
					indexInCurrentBlock = -1;
				}
				else
				{    
					currentlyIteratingBlocks = true;
					// The end is clamped to the last completed index; anything beyond it comes
					// from the native current block.
					int last = builder.pf.dataBlocks[dummyIndex - 1].LastIndex;
					DataBlock<int>[] blocks = builder.pf.dataBlocks.ToArray();
					object[] funcs;
					DataBufferIterators.DetermineIterators<int>(blocks,
															builder.StatusAllBlocksHaveTheSameType,
															builder.StatusNoBlockHaveArrayStorage,
															out funcs);
					DataBufferIterators.RangeEnumeratorDelegate<int> funcUShort =
						funcs[0] as DataBufferIterators.RangeEnumeratorDelegate<int>;
					dataBlockEnumerator = funcUShort(blocks, start, end >= last ? last : end);
				}
			}

			~RangeEnumerator()
			{
				CorePerformanceCounters.DocumentModelFramework.FinalizerCalledData();
				Dispose(false);
			}

			public bool MoveNext()
			{	
				if (currentlyIteratingBlocks)
				{
					if (dataBlockEnumerator.MoveNext())
					{
						currentValue = dataBlockEnumerator.Current;
						return true;
					}

					// Once the completed blocks are exhausted, reading switches to the native
					// block from slot 0.
					currentlyIteratingBlocks = false;
					indexInCurrentBlock = -1;
				}
				indexInCurrentBlock += 1;
				// pf.currentIndex is read on each call, so the live fill level bounds the read.
				if (indexInCurrentBlock < builder.pf.currentIndex)
				{					
					currentValue = builder.nativeCurrentBlock[indexInCurrentBlock] - offset;
					return true;					
				}
				return false;
			}
	
			public int Current
			{
				get { return currentValue; }
			}

			public void Reset()
			{
				throw new NotSupportedException();
			}

			protected void Dispose(bool disposing)
			{
				if (!disposed)
				{
					if (dataBlockEnumerator != null)
						dataBlockEnumerator.Dispose();
					disposed = true;
				}
			}

			public void Dispose()
			{
				Dispose(true);
				// After an explicit Dispose, the finalizer is suppressed and the performance
				// counter is not recorded.
				GC.SuppressFinalize(this);
			}

			private IEnumerator<int> dataBlockEnumerator;

			#region IEnumerator interface
		
			object IEnumerator.Current
			{
				get { return Current; }
			}

			#endregion
		}
	}
}
