namespace Elteno.Dxp.Data.Collections
{
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

/// <summary>
/// DataBufferBuilderIntAsByte stores an integer with limited range as one byte in the underlying data blocks.
/// </summary>
[DoNotUseOutsideAssembly]
internal class DataBufferBuilderIntAsByte : DataBufferBuilder<int>
{
	#region Private fields

	/// <summary>
	/// A raw byte array holding the unfinished last block; values are stored as value plus offset
	/// and become a DataBlockIntAsByte when added.
	/// </summary>
	private byte[] nativeCurrentBlock;
	/// <summary>
	/// Added on write and subtracted on read, so stored bytes stay within 0..255; for example,
	/// offset 5 fits values from -5 to 250.
	/// </summary>
	private int offset;

	#endregion

	#region DataBufferBuilderIntAsByte

	#region Construction

	/// <summary>
	/// Create an empty builder
	/// </summary>
	internal DataBufferBuilderIntAsByte(int offset)
	{
		// The item size is 1 byte, so itemsPerBlock equals the block size in bytes; allocation
		// must come after it to size the array.
		this.InitializeDefault(false, 1);
		this.AllocateNewCurrentBlock();
		this.offset = offset;
	}

	/// <summary>
	/// Creates a builder containing the values in the collection
	/// </summary>
	internal DataBufferBuilderIntAsByte(ICollection<int> items, int offset, bool allowRandomAccessWriting)
		: this(offset)
	{
		using (Timing.BeginBlock("DataBufferBuilderIntAsByte.DataBufferBuilderIntAsByte(IEnumerable<T> items, int offset)"))
		{
			this.StatusAllowRandomAccessWriting = allowRandomAccessWriting;
			this.AddRange(items);
		}
	}

	/// <summary>
	/// Creates a builder containing the values in the array
	/// </summary>
	internal DataBufferBuilderIntAsByte(int[] items, int offset, bool allowRandomAccessWriting)
		: this(offset)
	{
		using (Timing.BeginBlock("DataBufferBuilderIntAsByte.DataBufferBuilderIntAsByte(IEnumerable<T> items, int offset)"))
		{
			this.StatusAllowRandomAccessWriting = allowRandomAccessWriting;
			this.AddRange(items);
		}
	}

	/// <summary>
	/// Allocate blocks, setting each element to initialValue (default 0).
	/// </summary>
	internal DataBufferBuilderIntAsByte(int itemCount, int offset, int initialValue)
		: base(0)
	{
		// The offset is set before preallocation because CreatePreAllocatedBlocks adds it to
		// initialValue.
		this.offset = offset;
		this.InitializeDefault(false, 1);
		this.InitializePreallocated(itemCount, initialValue);
	}

	/// <summary>
	/// Allocate blocks, setting each element to 0.
	/// </summary>
	internal DataBufferBuilderIntAsByte(int itemCount, int offset)
		: this(itemCount, offset, 0)
	{
	}

	/// <summary>
	/// Copying constructor.
	/// </summary>
	private DataBufferBuilderIntAsByte(PrivateFields pf, ushort status, byte[] nativeCurrentBlock, int offset)
	{
		this.offset = offset;
		if (nativeCurrentBlock != null)
		{
			this.nativeCurrentBlock = new byte[nativeCurrentBlock.Length];
			nativeCurrentBlock.CopyTo(this.nativeCurrentBlock, 0);
		}
		this.status = status;

		if (pf != null)
		{
			this.pf = pf.Clone(this.AllowRandomAccesWriting);
		}
	}

	#endregion

	/// <summary>
	/// Adds noOfTimes default values at the end of the current content.
	/// </summary>
	/// <param name="noOfTimes">The number of times to add the default value.</param>
	internal override void AddMultipleDefault(int noOfTimes)
	{
		// With offset 0 the stored byte 0 means the value 0, so the base's bulk default path gives
		// the same content.
		if (offset == 0)
		{
			base.AddMultipleDefault(noOfTimes);
			return;
		}

		for (int i = 0; i < noOfTimes; i++)
		{
			// With a nonzero offset, each zero has to be stored as the byte equal to the offset,
			// so it goes through Add.
			this.Add((int)0);
		}
	}

	/// <summary>
	/// Clones the builder.
	/// </summary>
	/// <returns>A clone of this builder without disposing the original.</returns>
	internal override DataBufferBuilder<int> Clone()
	{
		// The native block array is copied, so later Adds on either builder do not show up in the
		// other.
		return new DataBufferBuilderIntAsByte(this.pf, this.status, this.nativeCurrentBlock, this.offset);
	}

	/// <summary>
	/// Re init before build to etablish final block size
	/// <para>
	/// Goes through all blocks, and readds the items to this builder. Blocks are discarded.
	/// </para>
	/// </summary>
	protected override void ReInitializeToFinalBlockSize()
	{
		using (Timing.BeginBlock("DataBufferBuilderIntAsByte.ReInitializeToFinalBlockSize"))
		{
			// Store block references
			List<DataBlock<int>> tmpBlocks = this.pf.dataBlocks;

			// Set before the re-adds so that blocks created from here on use the final block size.
			this.StatusBuildingFinalBuffer = true;
			this.StatusNonDefaultBlockSizeUsed = false;
			this.pf.dataBlocks = new List<DataBlock<int>>();
			// Every block is rebuilt at the page-file block size, and with fixed-size items
			// itemsPerBlock follows from it.
			this.pf.blockSizeDuringBuild = DataBlockStorage.BlockSizeInPageFile;
			this.StatusForceVariableSize = false;
			if (this.StatusIsFixedSize)
			{
				this.pf.itemsPerBlock = this.pf.blockSizeDuringBuild / this.pf.itemSize;
			}

			this.pf.totalSizeOfItems = 0;
			this.pf.firstIndex = 0;
			this.pf.count = 0;
			pf.currentIndex = 0;
			this.AllocateNewCurrentBlock();
			// Values are re-added one at a time in order; enumerating a block yields ints with the
			// offset already removed, and Add stores them again.
			foreach (DataBlock<int> block in tmpBlocks)
			{
				foreach (int item in block)
				{
					this.Add(item);
				}

				// Only blocks without disposable content are disposed here.
				if (!block.DisposableContent)
				{
					block.Dispose();
				}
			}

			tmpBlocks.Clear();
		}
	}

	/// <summary>
	/// Builds a new buffer from the content of the builder.
	/// </summary>
	/// <remarks>
	/// The builder object will be released, internal state is not maintained, further use is not possible.
	/// </remarks>
	internal override DataBuffer<int> Build()
	{
		using (Timing.BeginBlock("DataBufferBuilderIntAsByte.Build"))
		{
			if (this.StatusDisposed)
			{
				throw new InvalidOperationException("Attempt to build a DataBuffer from a DataBufferBuilder that has been disposed");
			}

			// The partly filled current block is trimmed to its used length; for example, a
			// currentIndex of 37 gives a 37-byte block.
			if (pf.currentIndex > 0)
			{
				// Add last block
				byte[] tmpBlock = new byte[pf.currentIndex];
				Buffer.BlockCopy(nativeCurrentBlock, 0, tmpBlock, 0, tmpBlock.Length);
				this.Add(tmpBlock);
				// Set to null so that the recursive Build after re-initialization does not add
				// this tail a second time.
				this.nativeCurrentBlock = null;
			}

			// Check if there are variable size blocks
			if (this.StatusNonDefaultBlockSizeUsed && pf.dataBlocks.Count > 1)
			{
				this.ReInitializeToFinalBlockSize();
				return this.Build();
			}

			for (int i = 0; i < pf.dataBlocks.Count; i++)
			{
				// The buffer receives read-only views, so builder-side writes cannot reach it.
				pf.dataBlocks[i] = (DataBlock<int>)pf.dataBlocks[i].AsReadOnly();
			}

			DataBuffer<int> returnBuffer = null;
			if (StatusDisableBlockCompression)
			{
				returnBuffer = new DataBuffer<int>(pf.dataBlocks, true, StatusDisableBlockCompression, StatusDisableBlockSharing);
			}
			else
			{
				returnBuffer = new DataBuffer<int>(pf.dataBlocks, true);
			}

			// Without this, disposing the builder would dispose blocks that now belong to the
			// returned buffer.
			pf.dataBlocks = null; // Ownership transferred, prevents disposal
			return returnBuffer;
		}
	}

	#region Overridden methods
	/// <summary>
	/// Get item at row index by using index to reference it:
	/// <code>T item = someBufferBuilder[index];</code>
	/// </summary>
	/// <param name="index">The index that should be used for lookup.</param>
	/// <returns>The value in the buffer at the specified index.</returns>
	public override int this[int index]
	{
		get
		{
			// Assumes every completed block holds itemsPerBlock items; for example, with 4096 per
			// block, index 5000 is item 904 of the current block once one block is full.
			int blockIndex = index / pf.itemsPerBlock;
			if (blockIndex < pf.dataBlocks.Count)
			{
				// The full index is passed, since each block's indexing starts from its own
				// firstIndex.
				return pf.dataBlocks[blockIndex][index]; 
			}
			if (blockIndex == pf.dataBlocks.Count)
			{
				int indexInBlock = index % pf.itemsPerBlock;
				return nativeCurrentBlock[indexInBlock] - this.offset;
			}

			throw new ArgumentOutOfRangeException("index", "Attempt to read a value outside a DataBufferBuilderIntAsByte.");
		}
		set
		{
			base[index] = value;
		}
	}

	/// <summary>
	/// Gets the offset to the byte values in the buffer.
	/// </summary>
	internal int Offset { get { return offset; } }

	/// <summary>
	/// Adding blocks without confirming access order is valid
	/// <para>
	/// If the blocks can be added directly all checks are performed.
	/// If not, all blocks will be added value by value.
	/// </para>
	/// </summary>
	/// <param name="blocks">The blocks to add.</param>
	protected override void AddBlocks(DataBlock<int>[] blocks)
	{
		if (blocks == null || blocks.Length == 0)
		{
			return;
		}

		// Only the first block's type is checked; the whole array takes the direct path when it is
		// a DataBlockIntAsByte.
		if (blocks[0] is DataBlockIntAsByte)
		{
			DoAddBlocks(blocks);
			return;
		}
	
		using (Timing.BeginBlock("DataBufferBuilderIntAsByte.AddBlocks"))
		{
			// Add by adding elements
			foreach (DataBlock<int> block in blocks)
			{
				foreach (int item in block)
				{
					this.Add(item);
				}
			}
		}
	}

	/// <summary>
	/// Add block in reverse order as used by <see cref="DataBufferBuilderIntAsByte.Reverse"/> method.
	/// </summary>
	/// <param name="block">The block that will be read in reverse order and added to buffer.</param>
	protected override void AddBlockInReverseOrder(DataBlock<int> block)
	{
		block.Lock();
		// Walks from the last index down to the first; Lock and Unlock bracket the reads.
		for (int i = block.LastIndex; i >= block.FirstIndex; i--)
		{
			this.Add(block[i]);
		}
		block.Unlock();
	}

	/// <summary>
	/// Adding values from index 0 to endIndex, in reverse order.
	/// </summary>
	/// <param name="endIndex">The end index, exclusive.</param>
	protected override void AddCurrentBlockInReverseOrder(int endIndex)
	{
		byte[] tmpBlock = nativeCurrentBlock;
		// A fresh array is allocated before re-adding, so the reversed values do not overwrite the
		// bytes still being read from tmpBlock.
		nativeCurrentBlock = new byte[this.pf.itemsPerBlock];
		for (int i = endIndex - 1; i >= 0; i--)
		{
			this.Add(tmpBlock[i] - this.offset);
		}
	}

	/// <summary>
	/// Stores _blockCount - 1 blocks with itemsPerBlock, and lastBlockLength items in last block.
	/// <para>
	/// All block content will be set to initial value (default is 0).
	/// </para>
	/// </summary>
	protected override void CreatePreAllocatedBlocks(int blockCount, int lastBlockLength, int initialValue)
	{
		// Range checks use the stored byte form; for example, offset 10 and initialValue -3 store
		// 7.
		initialValue += this.offset;

		if (initialValue < 0 || initialValue > byte.MaxValue)
		{
			throw new ArgumentOutOfRangeException("DataBufferBuilderIntAsByte: Attempt to create block with default value " + initialValue.ToString() + " in a byte array");
		}

		this.pf.firstIndex = 0;
		if (!this.StatusAllowRandomAccessWriting)
		{
			DataBlock<int> block = null;
			for (int blockIndex = 0; blockIndex < blockCount - 1; blockIndex++)
			{
				block = new DataBlockConstantValue<int>(initialValue - this.offset, pf.itemsPerBlock, this.pf.firstIndex);
				pf.dataBlocks.Add(block);
				this.pf.firstIndex += pf.itemsPerBlock;
			}
			block = new DataBlockConstantValue<int>(initialValue - this.offset, lastBlockLength, pf.firstIndex);
			pf.dataBlocks.Add(block);
			this.pf.firstIndex += pf.itemsPerBlock;
			return;
		}
		byte[] tmpBlock;
		for (int blockIndex = 0; blockIndex < blockCount - 1; blockIndex++)
		{
			tmpBlock = new byte[pf.itemsPerBlock];
			// A new byte array is already all zeros, so filling is needed only for a nonzero
			// stored value.
			if (initialValue != 0)
			{
				for (int i = 0; i < pf.itemsPerBlock; i++)
				{
					tmpBlock[i] = (byte)initialValue;
				}
			}
			Add(tmpBlock);
			// Add reads pf.firstIndex when a block is created, so it must advance after each
			// block.
			this.pf.firstIndex += pf.itemsPerBlock;
		}

		tmpBlock = new byte[lastBlockLength];
		if (initialValue != 0)
		{
			for (int i = 0; i < tmpBlock.Length; i++)
			{
				tmpBlock[i] = (byte)initialValue;
			}
		}
		Add(tmpBlock);
		return;
	}

	/// <summary>
	/// Allocate new native array that will be used a current block.
	/// </summary>
	protected override void AllocateNewCurrentBlock()
	{
		bool gcPerformed = false;
		try
		{
			this.nativeCurrentBlock = new byte[pf.itemsPerBlock];
		}
		catch (OutOfMemoryException)
		{
			DataBlockStorage.Instance.PerformGc(true);
			gcPerformed = true;
		}
		if (gcPerformed)
		{
			this.nativeCurrentBlock = new byte[pf.itemsPerBlock];
		}
	}

	/// <summary>
	/// Fill this.datablocks array with data currently in this.nativeCurrentBlock.
	/// </summary>
	protected override void CreateDataBlockFromArray()
	{
		this.Add(this.nativeCurrentBlock);
	}

	/// <summary>
	/// Update item at specific index in block
	/// </summary>
	protected override void UpdateBlock(int blockIndex, int indexInBlock, int item)
	{
		pf.dataBlocks[blockIndex][indexInBlock] = item;
	}

	/// <summary>
	/// Update item in current block
	/// </summary>
	protected override void UpdateCurrentBlock(int index, int item)
	{
		// The offset is applied before the range check; for example, with offset 5, an item of 251
		// becomes 256 and is rejected.
		item += this.offset;
		if (item < 0 || item > byte.MaxValue)
		{
			throw new ArgumentOutOfRangeException("item", "DataBufferBuilderIntAsByte: Attempt to store value " + item.ToString() + " in a byte array");
		}

		nativeCurrentBlock[index] = (byte)item;
	}

	/// <summary>
	/// Get enumerator enumerating over all the values in the builder.
	/// </summary>
	/// <returns>Enumerator enumerating over the values in the builder.</returns>
	public override IEnumerator<int> GetEnumerator()
	{
		// End is inclusive, so an empty builder passes -1.
		return new RangeEnumerator(this, 0, this.Count - 1, this.offset);
	}

	/// <summary>
	/// Disposes the builder, releasing the current block.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			this.nativeCurrentBlock = null;
		}

		base.Dispose(disposing);
	}
	#endregion

	#region Support methods and properties
	private void Add(byte[] block)
	{
		// Each block is stamped with the current firstIndex and the offset, so block reads return
		// the original ints.
		DataBlock<int> dataBlock = new DataBlockIntAsByte(block, this.pf.firstIndex, this.offset, StatusLowPriority, this.StatusNonPageableBlocks);
		if (this.StatusDisableBlockSharing)
		{
			dataBlock.NonSharableBlock = true;
		}
		dataBlock = TryCompactBlock(dataBlock);
		pf.dataBlocks.Add(dataBlock);
	}
	#endregion

	#region RangeEnumerator type
	private class RangeEnumerator : IEnumerator<int>
	{
		private IEnumerator<int> dataBlockEnumerator;

		private int currentValue;
		private int indexInCurrentBlock;
		private bool currentlyIteratingBlocks;
		private bool disposed;

		private DataBufferBuilderIntAsByte builder;
		private int offset;

		public RangeEnumerator(DataBufferBuilderIntAsByte builder, int start, int end, int offset)
		{
			this.builder = builder;
			this.offset = offset;
			int dataBlockCount = builder.pf.dataBlocks.Count;
			// When the start lies past the completed blocks, only the native current block is
			// walked.
			if (start / builder.pf.itemsPerBlock >= dataBlockCount)
			{
				currentlyIteratingBlocks = false;
				indexInCurrentBlock = -1;
			}
			else
			{
				currentlyIteratingBlocks = true;
				// Block enumeration is capped at the last completed block's index; the rest comes
				// from the native block in MoveNext.
				int lastDataBlockIndex = builder.pf.dataBlocks[dataBlockCount - 1].LastIndex;
				DataBlock<int>[] blocks = builder.pf.dataBlocks.ToArray();
				object[] iterator;
				DataBufferIterators.DetermineIterators(blocks, builder.StatusAllBlocksHaveTheSameType, builder.StatusNoBlockHaveArrayStorage, out iterator);

				DataBufferIterators.RangeEnumeratorDelegate<int> rangeEnumerator = (iterator[0] as DataBufferIterators.RangeEnumeratorDelegate<int>);
				this.dataBlockEnumerator = rangeEnumerator(blocks, start, end >= lastDataBlockIndex ? lastDataBlockIndex : end);
			}
		}

		~RangeEnumerator()
		{
			CorePerformanceCounters.DocumentModelFramework.FinalizerCalledData();

			// Don't throw an exception in the finalizer, it should be a quiet backup.
			Dispose(false);
		}

		#region Implementation of IEnumerator
		public bool MoveNext()
		{
			// Move over blocks
			if (this.currentlyIteratingBlocks)
			{
				if (this.dataBlockEnumerator.MoveNext())
				{
					this.currentValue = this.dataBlockEnumerator.Current;
					return true;
				}
	
				this.currentlyIteratingBlocks = false;
				// MoveNext increments first, so -1 makes the next read start at index 0 of the
				// current block.
				this.indexInCurrentBlock = -1;
			}

			// Move over current block
			this.indexInCurrentBlock++;
			// The bound is currentIndex, not the enumerator's end, so this part always runs to the
			// builder's current fill.
			if (this.indexInCurrentBlock < builder.pf.currentIndex)
			{
				this.currentValue = builder.nativeCurrentBlock[indexInCurrentBlock] - this.offset;
				return true;
			}

			return false;
		}

		public int Current
		{
            get
            {
                return this.currentValue;
            }
        }

		/// <summary>
		/// Resetting the enumerator is not supported.
		/// </summary>
		public void Reset()
		{
			throw new NotSupportedException();
		}
		#endregion

		#region Implementation of IDisposable
		protected void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				// Free other state (managed objects).
				if (this.dataBlockEnumerator != null)
				{
					this.dataBlockEnumerator.Dispose();
				}

				disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion

		#region Implementation of IEnumerator
		object IEnumerator.Current
		{
			get { return this.Current; }
		}
		#endregion
	}
	#endregion RangeEnumerator type
	#endregion DataBufferBuilderIntAsByte
}
}
