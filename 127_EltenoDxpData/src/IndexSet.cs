using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data;

/// <summary>
/// A set of zero-based indexes that is bounded by a capacity. An IndexSet typically represents
/// a set of rows.
/// <para>
/// Modifying an index set once it has been read-only is not allowed.
/// </para>
/// </summary>
[Serializable]
[ApiVersion("2.0")]
[PersistenceVersion(2, 0)]
public sealed class IndexSet : IEnumerable<int>, IEnumerable, IDataCacheValueType, ISerializable
{
	/// <summary>
	/// Cursor used by GetNextIndex. nIndex is the current index, and nRepeats is the number of
	/// consecutive set indexes after it that are known without searching.
	/// </summary>
	internal sealed class Enumerator : IEnumerator<int>, IDisposable, IEnumerator
	{
		/// <summary>
		/// Do not use outside the assembly.
		/// Used to efficiently set internal fields
		/// </summary>
		[DoNotUseOutsideAssembly]
		private readonly IndexSet indexSet;

		/// <summary>
		/// Do not use outside the assembly.
		/// Used to efficiently set internal fields
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal int nIndex;

		/// <summary>
		/// Do not use outside the assembly.
		/// Used to efficiently set internal fields
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal int nRepeats;

		object IEnumerator.Current => nIndex;

		public int Current
		{
			get
			{
				return nIndex;
			}
			// Setting Current places the enumerator just before value, so the next MoveNext
			// returns value itself if it is set.
			set
			{
				if ((uint)value >= indexSet.Capacity)
				{
					indexSet.RaiseIndexException(value);
				}
				// The cached run is dropped so the following MoveNext searches again from the new
				// position.
				nIndex = value - 1;
				nRepeats = 0;
			}
		}

		internal Enumerator(IndexSet indexSet)
		{
			this.indexSet = indexSet;
			Reset();
		}

		/// <summary>
		/// When nRepeats is positive, the next index is known to be set and is returned without a
		/// search. Otherwise FindNext looks for it.
		/// </summary>
		public bool MoveNext()
		{
			if (nRepeats == 0)
			{
				bool result = indexSet.FindNext(this);
				// Any index equal to Capacity is treated as the end of the enumeration.
				if (result && nIndex == indexSet.Capacity)
				{
					result = false;
				}
				return result;
			}
			nIndex++;
			nRepeats--;
			if (nIndex == indexSet.Capacity)
			{
				return false;
			}
			return true;
		}

		public void Reset()
		{
			Reset(-1);
		}

		public void Reset(int index)
		{
			// Positions below -1 are clamped, so an enumeration never starts before index 0.
			nIndex = Math.Max(-1, index);
			nRepeats = 0;
		}

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// Serializable mirror of BitBlock, since the runtime serializer stores the struct array as
	/// these objects.
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	[PersistenceVersion(2, 0)]
	internal class Block
	{
		public int Count;

		public uint[] Data;

		public Block()
		{
		}

		/// <summary>
		/// The Data array is shared with the BitBlock and not copied.
		/// </summary>
		public Block(ref BitBlock b)
		{
			Count = b.Count;
			Data = b.Data;
		}
	}

	/// <summary>
	/// One 2048-bit block with 64 words. When Data is null, a Count of 0 means no index in the
	/// block is set. A positive Count means all indexes of the block are set.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal struct BitBlock
	{
		public const int BitsPerWord = 32;

		public const int WordsPerBlock = 64;

		public const int BitsPerBlock = 2048;

		/// <summary>
		/// Number of set indexes in this block. The bits are the only source of truth when Data is
		/// present.
		/// </summary>
		public int Count;

		public uint[] Data;
	}

	private const int IntSize = 4;

	private static readonly int[] FirstBitTable = CreateFirstBitTable();

	private static readonly int[] BitRunsTable = CreateBitRunsTable();

	/// <summary>
	/// Block n covers indexes n*2048 to n*2048+2047. Only the final block may be shorter, covering
	/// capacity % 2048 indexes.
	/// </summary>
	private BitBlock[] blocks;

	/// <summary>
	/// Number of blocks that hold a full 2048 indexes. It is one less than blocks.Length when a
	/// shorter tail block exists.
	/// </summary>
	private int fullBlockCount;

	private int capacity;

	private int count;

	private bool isReadOnly;

	/// <summary>
	/// Used to efficiently compute min and max.
	/// </summary>
	private int first = -1;

	/// <summary>
	/// Used to efficiently compute min and max.
	/// </summary>
	private int last = -1;

	/// <summary>
	/// Do not use outside the assembly.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal BitBlock[] Blocks => blocks;

	/// <summary>
	/// Do not use outside of the assembly
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal int FullBlockCount => fullBlockCount;

	/// <summary>
	/// Gets and sets the indexes capacity. Setting the capacity clears the set counts.
	/// </summary>
	[ApiVersion("2.0")]
	public int Capacity
	{
		[ApiVersion("2.0")]
		get
		{
			return capacity;
		}
		[ApiVersion("2.0")]
		set
		{
			CheckReadOnly();
			capacity = value;
			// The block count is rounded up, using long so that values near int.MaxValue do not
			// overflow. Capacity 5000 gives 3 blocks, and since 5000 % 2048 = 904, fullBlockCount
			// is 2. Capacity 4096 gives 2 full blocks.
			int numberOfBlocks = (int)(((long)value + 2048 - 1) / 2048);
			// All blocks start with no Data and Count 0, so every earlier index is cleared without
			// being visited.
			blocks = new BitBlock[numberOfBlocks];
			fullBlockCount = ((value % 2048 == 0) ? numberOfBlocks : (numberOfBlocks - 1));
			count = 0;
			first = (last = -1);
		}
	}

	/// <summary>
	/// Gets the number of set indexes in the set.
	/// </summary>
	[ApiVersion("2.0")]
	public int Count
	{
		[ApiVersion("2.0")]
		get
		{
			return count;
		}
	}

	/// <summary>
	/// Gets if the set contains no indexes.
	/// </summary>
	[ApiVersion("2.0")]
	public bool IsEmpty
	{
		[ApiVersion("2.0")]
		get
		{
			return count == 0;
		}
	}

	/// <summary>
	/// Gets if all instances of the set index is set.
	/// </summary>
	[ApiVersion("2.0")]
	public bool IsFull
	{
		[ApiVersion("2.0")]
		get
		{
			return count == capacity;
		}
	}

	/// <summary>
	/// Gets if this instance is read only.
	/// </summary>
	[ApiVersion("2.0")]
	public bool IsReadOnly
	{
		[ApiVersion("2.0")]
		get
		{
			return isReadOnly;
		}
	}

	/// <summary>
	/// Gets the first index in set.
	/// </summary>
	[ApiVersion("2.0")]
	public int First
	{
		[ApiVersion("2.0")]
		get
		{
			if (count == 0)
			{
				throw new ArgumentException("IndexSet is empty");
			}
			// A -1 cache means unknown, so the first index is recomputed and then cached.
			if (first == -1)
			{
				first = NthSmallestIndex(1);
			}
			return first;
		}
	}

	/// <summary>
	/// Gets the last index in set.
	/// </summary>
	[ApiVersion("2.0")]
	public int Last
	{
		[ApiVersion("2.0")]
		get
		{
			if (count == 0)
			{
				throw new ArgumentException("IndexSet is empty");
			}
			if (last == -1)
			{
				int lastIndex = -1;
				// Blocks are scanned from the highest down, because the first nonzero block found
				// holds the largest index.
				for (int blockIndex = Blocks.Length - 1; blockIndex >= 0; blockIndex--)
				{
					BitBlock block = Blocks[blockIndex];
					uint[] data = block.Data;
					if (data == null)
					{
						if (block.Count <= 0)
						{
							continue;
						}
						// A full final block ends at capacity - 1, not at the block's 2048
						// boundary.
						if (blockIndex == Blocks.Length - 1)
						{
							lastIndex = capacity - 1;
							break;
						}
						lastIndex = blockIndex * 2048 + 2047;
						break;
					}
					// Words are scanned from the highest, and within a word bits are scanned from
					// bit 31 down.
					for (int wordIndex = 63; wordIndex >= 0; wordIndex--)
					{
						uint word = data[wordIndex];
						if (word != 0)
						{
							int bitIndex = 31;
							uint mask = 1u << 31;
							for (; mask != 0; mask >>= 1)
							{
								if ((word & mask) != 0)
								{
									break;
								}
								bitIndex--;
							}
							lastIndex = blockIndex * 2048 + wordIndex * 32 + bitIndex;
							// A bit at or past capacity is not an index. It is cleared from the
							// word, and wordIndex is increased so that the same word is scanned again.
							if (lastIndex < capacity)
							{
								break;
							}
							data[wordIndex] = word & ~mask;
							wordIndex++;
						}
					}
					if (lastIndex != -1)
					{
						break;
					}
				}
				last = lastIndex;
			}
			return last;
		}
	}

	/// <summary>
	/// Performs an AND operation on two IndexSets, returning a new IndexSet.
	/// </summary>
	/// <param name="set1">First IndexSet</param>
	/// <param name="set2">Second IndexSet</param>
	/// <exception cref="T:System.ArgumentNullException">Set1 or set2 is null.</exception>
	/// <exception cref="T:System.ArgumentException">Set1 capacity differs from set2 capacity.</exception>
	/// <returns>The resulting IndexSet</returns>
	[ApiVersion("2.0")]
	public static IndexSet And(IndexSet set1, IndexSet set2)
	{
		if (set1 == null)
		{
			throw new ArgumentNullException("set1");
		}
		if (set2 == null)
		{
			throw new ArgumentNullException("set2");
		}
		if (set1.Capacity != set2.Capacity)
		{
			throw new ArgumentException("IndexSet capacity differs.");
		}
		// Trivial cases. If the sets are the same object, set1 is empty, or set2 is full, the
		// result equals set1.
		if ((object)set1 == set2 || set1.IsEmpty || set2.IsFull)
		{
			return set1.Clone();
		}
		if (set1.IsFull)
		{
			return set2.Clone();
		}
		IndexSet indexSet = new IndexSet(set1.Capacity, filled: false);
		if (set2.IsEmpty)
		{
			return indexSet;
		}
		// Cached bounds that do not overlap prove the intersection is empty, but this holds only
		// when both values are known, not -1.
		if (set1.last != -1 && set2.first != -1 && set1.last < set2.first)
		{
			return indexSet;
		}
		if (set1.first != -1 && set2.last != -1 && set1.first > set2.last)
		{
			return indexSet;
		}
		// With one element whose position is cached, a single lookup in the other set decides the
		// result.
		if (set1.Count == 1 && (set1.first >= 0 || set1.last >= 0))
		{
			int singleIndex = ((set1.first >= 0) ? set1.first : set1.last);
			if (set2[singleIndex])
			{
				indexSet.UnsafeAddIndex(singleIndex);
			}
			return indexSet;
		}
		if (set2.Count == 1 && (set2.first >= 0 || set2.last >= 0))
		{
			int singleIndex = ((set2.first >= 0) ? set2.first : set2.last);
			if (set1[singleIndex])
			{
				indexSet.UnsafeAddIndex(singleIndex);
			}
			return indexSet;
		}
		int blockIndex = 0;
		while (blockIndex < set1.fullBlockCount)
		{
			BitBlock block1 = set1.blocks[blockIndex];
			BitBlock block2 = set2.blocks[blockIndex];
			int count1 = block1.Count;
			int count2 = block2.Count;
			if (count1 != 0 && count2 != 0)
			{
				// A full block ANDed with another block equals the other block. Copying it keeps
				// the result's Data shared-free and its Count exact.
				if (count1 == 2048)
				{
					if (count2 != 2048)
					{
						CopyBlock(ref block2, ref indexSet.blocks[blockIndex]);
					}
					indexSet.blocks[blockIndex].Count = count2;
					indexSet.count += count2;
				}
				else if (count2 == 2048)
				{
					CopyBlock(ref block1, ref indexSet.blocks[blockIndex]);
					indexSet.blocks[blockIndex].Count = count1;
					indexSet.count += count1;
				}
				else
				{
					// The result block stays unallocated unless at least one word overlaps, so an
					// empty result never holds an all-zero Data array.
					bool overlaps = false;
					for (int i = 0; i < 64; i++)
					{
						if ((block1.Data[i] & block2.Data[i]) != 0)
						{
							overlaps = true;
							break;
						}
					}
					if (overlaps)
					{
						AllocateEmptyBlock(ref indexSet.blocks[blockIndex]);
						int bitCount = 0;
						uint[] data = indexSet.blocks[blockIndex].Data;
						for (int j = 0; j < 64; j++)
						{
							data[j] = block1.Data[j] & block2.Data[j];
							bitCount += CountBits(data[j]);
						}
						indexSet.blocks[blockIndex].Count = bitCount;
						indexSet.count += bitCount;
					}
				}
			}
			blockIndex++;
		}
		if (blockIndex < indexSet.blocks.Length)
		{
			// The tail block holds capacity % 2048 indexes. It is compared against that size
			// instead of 2048 to test for full.
			int tailSize = indexSet.capacity % 2048;
			BitBlock tailBlock1 = set1.blocks[blockIndex];
			BitBlock tailBlock2 = set2.blocks[blockIndex];
			int tailCount1 = tailBlock1.Count;
			int tailCount2 = tailBlock2.Count;
			if (tailCount1 != 0 && tailCount2 != 0)
			{
				if (tailCount1 == tailSize)
				{
					if (tailCount2 != tailSize)
					{
						CopyBlock(ref tailBlock2, ref indexSet.blocks[blockIndex]);
					}
					indexSet.blocks[blockIndex].Count = tailCount2;
					indexSet.count += tailCount2;
				}
				else if (tailCount2 == tailSize)
				{
					CopyBlock(ref tailBlock1, ref indexSet.blocks[blockIndex]);
					indexSet.blocks[blockIndex].Count = tailCount1;
					indexSet.count += tailCount1;
				}
				else
				{
					int fullWordCount = tailSize / 32;
					bool overlaps = false;
					for (int k = 0; k < fullWordCount; k++)
					{
						if ((tailBlock1.Data[k] & tailBlock2.Data[k]) != 0)
						{
							overlaps = true;
							break;
						}
					}
					int partialBits = tailSize % 32;
					if (partialBits > 0)
					{
						// Only the low partialBits bits of the last tail word lie inside capacity. For a
						// tail of 904, fullWordCount = 28 and partialBits = 8, so the mask is 0xFF.
						overlaps |= (((int)tailBlock1.Data[fullWordCount] & (int)tailBlock2.Data[fullWordCount] & ((1 << partialBits) - 1)) != 0);
					}
					if (overlaps)
					{
						AllocateEmptyBlock(ref indexSet.blocks[blockIndex]);
						int bitCount = 0;
						uint[] tailData = indexSet.blocks[blockIndex].Data;
						for (int l = 0; l < fullWordCount; l++)
						{
							tailData[l] = tailBlock1.Data[l] & tailBlock2.Data[l];
							bitCount += CountBits(tailData[l]);
						}
						if (partialBits > 0)
						{
							tailData[fullWordCount] = (uint)((int)tailBlock1.Data[fullWordCount] & (int)tailBlock2.Data[fullWordCount] & ((1 << partialBits) - 1));
							bitCount += CountBits(tailData[fullWordCount]);
						}
						indexSet.blocks[blockIndex].Count = bitCount;
						indexSet.count += bitCount;
					}
				}
			}
		}
		// The first index of both inputs is in the intersection only when both inputs start there,
		// so only then is it cached.
		if (set1.first >= 0 && set1.first == set2.first)
		{
			indexSet.first = set1.first;
		}
		if (set1.last >= 0 && set1.last == set2.last)
		{
			indexSet.last = set1.last;
		}
		return indexSet;
	}

	/// <summary>
	/// Performs an OR operation on two IndexSets, returning a new IndexSet.
	/// </summary>
	/// <param name="set1">First IndexSet</param>
	/// <param name="set2">Second IndexSet</param>
	/// <exception cref="T:System.ArgumentNullException">Set1 or set2 is null.</exception>
	/// <exception cref="T:System.ArgumentException">Set1 capacity differs from set2 capacity.</exception>
	/// <returns>The resulting IndexSet</returns>
	[ApiVersion("2.0")]
	public static IndexSet Or(IndexSet set1, IndexSet set2)
	{
		IndexSet indexSet = new IndexSet(set1);
		indexSet.Or(set2);
		return indexSet;
	}

	/// <summary>
	/// Performs an Xor operation on two IndexSets, returning a new IndexSet.
	/// </summary>
	/// <param name="set1">First IndexSet</param>
	/// <param name="set2">Second IndexSet</param>
	/// <exception cref="T:System.ArgumentNullException">Set1 or set2 is null.</exception>
	/// <exception cref="T:System.ArgumentException">Set1 capacity differs from set2 capacity.</exception>
	/// <returns>The resulting IndexSet</returns>
	[ApiVersion("2.0")]
	public static IndexSet Xor(IndexSet set1, IndexSet set2)
	{
		IndexSet indexSet = new IndexSet(set1);
		indexSet.Xor(set2);
		return indexSet;
	}

	/// <summary>
	/// Performs a subtraction operation on two IndexSets, returning a new IndexSet.
	/// </summary>
	/// <param name="set1">First IndexSet</param>
	/// <param name="set2">Second IndexSet</param>
	/// <exception cref="T:System.ArgumentNullException">Set1 or set2 is null.</exception>
	/// <exception cref="T:System.ArgumentException">Set1 capacity differs from set2 capacity.</exception>
	/// <returns>The resulting IndexSet</returns>
	[ApiVersion("2.0")]
	public static IndexSet Subtract(IndexSet set1, IndexSet set2)
	{
		IndexSet indexSet = new IndexSet(set1);
		indexSet.Subtract(set2);
		return indexSet;
	}

	/// <summary>
	/// Performs a logical NOT operation on one IndexSets, returning a new IndexSet. Only the indices which are present in
	/// capacity and not present in the IndexSet are set.
	/// </summary>
	/// <param name="set">Set whose indexes are to be inverted</param>
	/// <returns>The index complement</returns>
	[ApiVersion("2.1.0")]
	public static IndexSet Not(IndexSet set)
	{
		IndexSet indexSet = new IndexSet(set);
		indexSet.Not();
		return indexSet;
	}

	/// <summary>
	/// Builds a table that gives, for each byte value, the number of trailing zero bits. Byte 0
	/// maps to 0.
	/// </summary>
	private static int[] CreateFirstBitTable()
	{
		int[] array = new int[256];
		for (uint byteValue = 0u; byteValue < 256; byteValue++)
		{
			uint bits = byteValue;
			int zeroCount;
			for (zeroCount = 0; bits != 0 && ((uint)((int)bits & 1) == 0); bits >>= 1)
			{
				zeroCount++;
			}
			array[byteValue] = zeroCount;
		}
		return array;
	}

	/// <summary>
	/// Builds a table that gives, for each byte value, the number of consecutive one bits starting
	/// at bit 0. For 0x07 this is 3, and for 0x06 it is 0.
	/// </summary>
	private static int[] CreateBitRunsTable()
	{
		int[] array = new int[256];
		for (uint byteValue = 0u; byteValue < 256; byteValue++)
		{
			int runLength;
			for (runLength = 0; ((int)byteValue & (1 << runLength)) != 0; runLength++)
			{
			}
			array[byteValue] = runLength;
		}
		return array;
	}

	/// <summary>
	/// Constructs an empty IndexSet. A set is empty until it capacity has been assigned.
	/// </summary>
	[ApiVersion("2.0")]
	public IndexSet()
		: this(0, filled: false)
	{
	}

	/// <summary>
	/// Constructs a new IndexSet with the given capacity.
	/// </summary>
	/// <param name="capacity">Maximum size of the set.</param>
	/// <param name="filled">Specifies if all indexes should be added.</param>
	[ApiVersion("2.0")]
	public IndexSet(int capacity, bool filled)
	{
		Capacity = capacity;
		if (filled)
		{
			Fill();
		}
	}

	/// <summary>
	/// Constructs a new, empty IndexSet with the given capacity.
	/// </summary>
	/// <param name="capacity">Maximum size of the set.</param>
	[ApiVersion("2.0")]
	public IndexSet(int capacity)
		: this(capacity, filled: false)
	{
	}

	/// <summary>
	/// Constructs a new IndexSet with the given capacity and included indexes.
	/// </summary>
	/// <param name="capacity">Maximum size of the set.</param>
	/// <param name="includedIndexes">The indexes to add.</param>
	/// <exception cref="T:System.ArgumentNullException">If includedIndexes is null</exception>
	[ApiVersion("2.0")]
	public IndexSet(int capacity, IEnumerable<int> includedIndexes)
	{
		Capacity = capacity;
		AddIndexes(includedIndexes);
	}

	/// <summary>
	/// Constructs a identical set as another.
	/// </summary>
	/// <param name="that">The IndexSet to clone.</param>
	/// <exception cref="T:System.ArgumentNullException">If that is null.</exception>
	[ApiVersion("2.0")]
	public IndexSet(IndexSet that)
	{
		Assign(that);
	}

	/// <summary>
	/// Constructs a new IndexSet from an ASCII string of bits. Indexes specified in the string are set.
	/// Example:&quot;101000&quot; initializes a set with capacity 6, with index 0 and 2 set.
	/// </summary>
	/// <param name="bits">A string of ASCII '1's and '0's.</param>
	/// <exception cref="T:System.ArgumentNullException">If bits is null.</exception>
	/// <exception cref="T:System.ArgumentException">If bits contains characters ought than '1' and '0' or is empty.</exception>
	[DoNotUseOutsideAssembly]
	internal IndexSet(string bits)
	{
		Robustness.ValidateArgumentNotNull("bits", bits);
		Capacity = bits.Length;
		// Each character maps to an index in order. "101000" gives capacity 6 with indexes 0 and 2
		// set.
		for (int i = 0; i < bits.Length; i++)
		{
			if (bits[i] != '0' && bits[i] != '1')
			{
				throw new ArgumentException("Attempt to initialize IndexSet from invalid characters.", "bits");
			}
			if (bits[i] == '1')
			{
				this[i] = true;
			}
		}
	}

	/// <summary>
	/// Creates a readonly version of the IndexSet.
	/// </summary>
	/// <returns>A readonly instance of the IndexSet.</returns>
	[ApiVersion("2.0")]
	public IndexSet AsReadOnly()
	{
		// A read-only copy is made, so locking the result never freezes a set another caller is
		// still changing.
		if (!IsReadOnly)
		{
			return Clone().SetReadOnly();
		}
		return this;
	}

	/// <summary>
	/// Creates a writable version of the IndexSet. If the IndexSet not readonly an instance refernce to itself is returned.
	/// </summary>
	/// <returns>A writable instance of the IndexSet.</returns>
	[ApiVersion("2.0")]
	public IndexSet AsWritable()
	{
		if (!IsReadOnly)
		{
			return this;
		}
		return Clone();
	}

	/// <summary>
	/// Gets and sets if the specified index is set.
	/// </summary>
	/// <exception cref="T:System.IndexOutOfRangeException">If index is out of bounds.</exception>
	/// <exception cref="T:System.InvalidOperationException">If attempting to set an index of a read-only IndexSet.</exception>
	[ApiVersion("2.0")]
	public bool this[int index]
	{
		[ApiVersion("2.0")]
		get
		{
			return HasIndex(index);
		}
		[ApiVersion("2.0")]
		set
		{
			if (value)
			{
				AddIndex(index);
			}
			else
			{
				RemoveIndex(index);
			}
		}
	}

	/// <summary>
	/// Checks if the specified index is set.
	/// </summary>
	/// <param name="index">The index to check.</param>
	/// <returns>True if the index is set.</returns>
	/// <exception cref="T:System.IndexOutOfRangeException">If index is out of bounds.</exception>
	[ApiVersion("2.0")]
	public bool HasIndex(int index)
	{
		if ((uint)index >= capacity)
		{
			RaiseIndexException(index);
		}
		int blockIndex = index / 2048;
		BitBlock block = blocks[blockIndex];
		if (block.Data == null)
		{
			return block.Count > 0;
		}
		// Word within the block and bit within the word. For index 2100, the word is 2100/32 % 64
		// = 1 and the bit is 2100 % 32 = 20.
		int wordIndex = index / 32 % 64;
		int bitIndex = index % 32;
		uint word = block.Data[wordIndex];
		if (word == 0)
		{
			return false;
		}
		// Checking for 0 and all ones first avoids the shift for uniform words.
		if (word == uint.MaxValue)
		{
			return true;
		}
		return (word & (1 << bitIndex)) != 0;
	}

	/// <summary>
	/// Sets the specified index.
	/// </summary>
	/// <param name="index">Index to set.</param>
	/// <exception cref="T:System.InvalidOperationException">If attempting to set an index of a read-only IndexSet.</exception>
	/// <exception cref="T:System.IndexOutOfRangeException">If index is out of bounds.</exception>
	[ApiVersion("2.0")]
	public void AddIndex(int index)
	{
		CheckReadOnly();
		UnsafeAddIndex(index);
	}

	/// <summary>
	/// Do not use outside assembly
	/// Unsafe does not check read only flag.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal void UnsafeAddIndex(int index)
	{
		if ((uint)index >= capacity)
		{
			RaiseIndexException(index);
		}
		// first is moved only when it is known. A -1 cache stays unknown unless the set was empty,
		// where the new index is both first and last.
		if (first != -1)
		{
			first = Math.Min(first, index);
		}
		else if (count == 0)
		{
			first = index;
		}
		if (last != -1)
		{
			last = Math.Max(last, index);
		}
		else if (count == 0)
		{
			last = index;
		}
		int blockIndex = index / 2048;
		uint[] dataArray = blocks[blockIndex].Data;
		if (dataArray == null)
		{
			// A block with no Data and a positive Count is already full, so the index is already
			// set.
			if (blocks[blockIndex].Count > 0)
			{
				return;
			}
			AllocateEmptyBlock(ref blocks[blockIndex]);
			dataArray = blocks[blockIndex].Data;
		}
		int wordIndex = index / 32 % 64;
		uint mask = (uint)(1 << index % 32);
		if ((dataArray[wordIndex] & mask) == 0)
		{
			// The size of a full block is 2048, or capacity % 2048 for the tail block.
			int blockSize = ((blockIndex < fullBlockCount) ? 2048 : (capacity % 2048));
			count++;
			// When the block becomes full, its Data is dropped instead of setting the last bit. A
			// full block is always represented with no Data.
			if (++blocks[blockIndex].Count != blockSize)
			{
				dataArray[wordIndex] |= mask;
			}
			else
			{
				FreeBlock(ref blocks[blockIndex]);
			}
		}
	}

	/// <summary>
	/// Clears the specified index.
	/// <param name="index">The index to unset.</param>
	/// <exception cref="T:System.InvalidOperationException">If attempting to set an index of a read-only IndexSet.</exception>
	/// <exception cref="T:System.IndexOutOfRangeException">If index is out of bounds.</exception>
	/// </summary>
	[ApiVersion("2.0")]
	public void RemoveIndex(int index)
	{
		CheckReadOnly();
		if ((uint)index >= capacity)
		{
			RaiseIndexException(index);
		}
		// Removing the cached first or last index makes the cache unknown. Unknown caches stay
		// unknown.
		if (first == -1 || index == first)
		{
			first = -1;
		}
		if (last == -1 || index == last)
		{
			last = -1;
		}
		int blockIndex = index / 2048;
		uint[] data = blocks[blockIndex].Data;
		if (data == null)
		{
			if (blocks[blockIndex].Count == 0)
			{
				return;
			}
			// A full tail block is expanded to explicit bits only up to capacity. Bits past
			// capacity stay zero, so word counts stay accurate.
			if (blockIndex == fullBlockCount)
			{
				AllocateEmptyBlock(ref blocks[blockIndex]);
				data = blocks[blockIndex].Data;
				int tailSize = capacity % 2048;
				int fullWordCount = tailSize / 32;
				for (int i = 0; i < fullWordCount; i++)
				{
					data[i] = uint.MaxValue;
				}
				int lastWordIndex = fullWordCount;
				int partialBits = tailSize % 32;
				if (partialBits > 0)
				{
					data[lastWordIndex] = 0xFFFFFFFFu & ((1u << partialBits) - 1);
				}
			}
			else
			{
				AllocateFullBlock(ref blocks[blockIndex]);
				data = blocks[blockIndex].Data;
			}
		}
		int wordIndex = index / 32 % 64;
		int bitIndex = index % 32;
		uint mask = (uint)(1 << bitIndex);
		if ((data[wordIndex] & mask) != 0)
		{
			count--;
			// A block that becomes empty drops its Data, so an empty block is always represented
			// as Data null with Count 0.
			if (--blocks[blockIndex].Count == 0)
			{
				FreeBlock(ref blocks[blockIndex]);
			}
			else
			{
				data[wordIndex] &= ~mask;
			}
		}
	}

	/// <summary>
	/// Tries to set the 'count' indexes starting at 'startIndex'.
	/// </summary>
	/// <param name="startIndex">Index of first index to set.</param>
	/// <param name="count">Number of indexes to set.</param>
	/// <exception cref="T:System.IndexOutOfRangeException">If one or more indexes are out of bounds.</exception>
	[ApiVersion("2.0")]
	public void AddIndexes(int startIndex, int count)
	{
		CheckReadOnly();
		if (startIndex < 0)
		{
			RaiseIndexException(startIndex);
		}
		// The index of the last element in the range. Its bound is checked before any change, so
		// an out-of-range call leaves the set unchanged.
		int lastIndex = startIndex + count - 1;
		if (lastIndex >= capacity)
		{
			RaiseIndexException(lastIndex);
		}
		if (count == 0)
		{
			return;
		}
		// This update only happens when first is known, since -1 is never greater than startIndex.
		if (startIndex < first)
		{
			first = startIndex;
		}
		if (last != -1 && lastIndex > last)
		{
			last = lastIndex;
		}
		int currentIndex = startIndex;
		int blockIndex = currentIndex / 2048;
		int nextBlockStart = blockIndex * 2048;
		// nextWordStart is the start of the current word, and wordIndex is that word's position within the
		// block.
		int nextWordStart = currentIndex / 32 * 32;
		int wordIndex = (nextWordStart - nextBlockStart) / 32;
		int totalCount = this.count;
		while (count > 0)
		{
			int blockStart = nextBlockStart;
			nextBlockStart += 2048;
			uint[] dataArray = blocks[blockIndex].Data;
			int blockCount = blocks[blockIndex].Count;
			if (dataArray == null)
			{
				if (blockCount == 0)
				{
					// An empty block that the range covers completely is marked full by its Count
					// alone, with no Data allocated.
					if (currentIndex == blockStart)
					{
						int blockSize = Math.Min(capacity - currentIndex, 2048);
						if (count >= blockSize)
						{
							blocks[blockIndex].Count = blockSize;
							count -= blockSize;
							currentIndex += blockSize;
							nextWordStart = nextBlockStart;
							totalCount += blockSize;
							blockIndex++;
							wordIndex = 0;
							continue;
						}
					}
					AllocateEmptyBlock(ref blocks[blockIndex]);
					dataArray = blocks[blockIndex].Data;
				}
				else
				{
					// A block that is already full is skipped. The indexes in it only reduce the
					// remaining count.
					int remainingInBlock = nextBlockStart - currentIndex;
					count -= remainingInBlock;
					if (count <= 0)
					{
						break;
					}
					currentIndex += remainingInBlock;
					nextWordStart = nextBlockStart;
					blockIndex++;
					wordIndex = 0;
					continue;
				}
			}
			while (currentIndex >= blockStart && currentIndex < nextBlockStart)
			{
				int wordStart = nextWordStart;
				nextWordStart += 32;
				uint word = dataArray[wordIndex];
				// A full word only consumes the part of the range that falls inside it.
				if (word == uint.MaxValue)
				{
					count -= nextWordStart - currentIndex;
					currentIndex = nextWordStart;
				}
				else if (currentIndex == wordStart && count >= 32)
				{
					int newBits = 32 - CountBits(word);
					if (newBits != 0)
					{
						dataArray[wordIndex] = uint.MaxValue;
						blockCount += newBits;
						totalCount += newBits;
					}
					count -= 32;
					currentIndex += 32;
				}
				else
				{
					uint oldWord = word;
					// A partial word is filled bit by bit from the start offset until the range
					// ends or the word ends.
					uint mask = (uint)(1 << currentIndex - wordStart);
					while (mask != 0 && count-- > 0)
					{
						word |= mask;
						mask <<= 1;
					}
					currentIndex = nextWordStart;
					// Only the newly set bits are added to the counts, so indexes that were
					// already set are not counted twice.
					int newBits = CountBits(word & ~oldWord);
					dataArray[wordIndex] = word;
					blockCount += newBits;
					totalCount += newBits;
				}
				if (count <= 0)
				{
					break;
				}
				wordIndex++;
			}
			wordIndex = 0;
			// A block left full drops its Data. This covers the 2048 case and the shorter tail
			// block.
			if (blockCount == 2048)
			{
				FreeBlock(ref blocks[blockIndex]);
			}
			else if (blockIndex == blocks.Length - 1)
			{
				int tailSize = capacity - 2048 * (blocks.Length - 1);
				if (blockCount == tailSize)
				{
					FreeBlock(ref blocks[blockIndex]);
				}
			}
			blocks[blockIndex].Count = blockCount;
			blockIndex++;
		}
		this.count = totalCount;
	}

	/// <summary>
	/// Tries to set all indexes in the supllied IEnumerable collection.
	/// </summary>
	/// <param name="indexes">The enumeration of indexes to set.</param>
	/// <exception cref="T:System.InvalidOperationException">If attempting to modify an read-only IndexSet.</exception>
	/// <exception cref="T:System.IndexOutOfRangeException">If one or more index is out of bounds.</exception>
	[ApiVersion("2.0")]
	public void AddIndexes(IEnumerable<int> indexes)
	{
		Robustness.ValidateArgumentNotNull("indexes", indexes);
		CheckReadOnly();
		if (!TrySetFast(indexes))
		{
			// Indexes are buffered 32 at a time, so SetRange can group neighbours without copying
			// the whole enumeration.
			int[] array = new int[32];
			int bufferedCount = 0;
			foreach (int item in indexes)
			{
				array[bufferedCount++] = item;
				if (bufferedCount == array.Length)
				{
					SetRange(array, 0, bufferedCount);
					bufferedCount = 0;
				}
			}
			if (bufferedCount != 0)
			{
				SetRange(array, 0, bufferedCount);
			}
		}
	}

	/// <summary>
	/// Tries to unset the 'count' indexes starting at 'startIndex'.
	/// </summary>
	/// <param name="startIndex">Index of first index to clear.</param>
	/// <param name="count">Number of indices to clear.</param>
	/// <exception cref="T:System.IndexOutOfRangeException">If one or more indexes are out of bounds.</exception>
	[ApiVersion("2.0")]
	public void RemoveIndexes(int startIndex, int count)
	{
		int endIndex = startIndex + count;
		for (int i = startIndex; i < endIndex; i++)
		{
			RemoveIndex(i);
		}
	}

	/// <summary>
	/// Tries to unset all indexes in the supllied IEnumerable collection.
	/// </summary>
	/// <param name="indexes">The enumeration of indexes to clear.</param>
	/// <exception cref="T:System.ArgumentNullException">If indexes is null.</exception>
	/// <exception cref="T:System.InvalidOperationException">If attempting to modify an read-only IndexSet.</exception>
	/// <exception cref="T:System.IndexOutOfRangeException">If one or more index is out of bounds.</exception>
	[ApiVersion("2.0")]
	public void RemoveIndexes(IEnumerable<int> indexes)
	{
		Robustness.ValidateArgumentNotNull("indexes", indexes);
		// A set with the same capacity is removed with one block-wise Subtract instead of index by
		// index.
		if (indexes is IndexSet indexSet && capacity == indexSet.capacity)
		{
			Subtract(indexSet);
			return;
		}
		foreach (int index in indexes)
		{
			RemoveIndex(index);
		}
	}

	/// <summary>
	/// Inserts a certain number of new index positions into the IndexSet at a certain row position, and
	/// the new index positions can be added to the set.
	/// <para>The method creates a new underlying index set with insertCount extra rows and
	/// then re-insert all indices. This method is very heavy.</para>
	/// </summary>
	/// <param name="startIndex">The start index for insert</param>
	/// <param name="count">The number to insert</param>
	/// <param name="add">True if they should be added to the set</param>
	[ApiVersion("2.0")]
	public void InsertIndexPositions(int startIndex, int count, bool add)
	{
		IndexSet indexSet = new IndexSet(Capacity + count, filled: false);
		int startBlock = startIndex / 2048;
		for (int i = 0; i < startBlock; i++)
		{
			// Whole blocks before the insert point are copied by value. The copied structs refer
			// to the same Data arrays as this set, and those arrays are handed over by the Swap
			// that follows.
			indexSet.blocks[i] = blocks[i];
			indexSet.count += indexSet.blocks[i].Count;
		}
		// The indexes between the block boundary and startIndex are copied one at a time, because
		// everything from startIndex onward is shifted by count.
		for (int j = startBlock * 2048; j < startIndex; j++)
		{
			indexSet[j] = this[j];
		}
		for (int k = startIndex; k < Capacity; k++)
		{
			indexSet[k + count] = this[k];
		}
		if (add)
		{
			indexSet.AddIndexes(startIndex, count);
		}
		// The rebuilt set's state is swapped into this instance, which leaves the old state in
		// indexSet.
		Swap(indexSet);
	}

	/// <summary>
	/// Deletes a certain number of index positions from the IndexSet at a certain row position.
	/// <para>The method creates a new underlying index set with (Capacity - insertCount) rows and
	/// then re-inserts all indices displaced. This method is heavy.</para>
	/// </summary>
	[ApiVersion("2.0")]
	public void DeleteIndexPositions(int startIndex, int count)
	{
		IndexSet indexSet = new IndexSet(Capacity - count, filled: false);
		// Indexes before startIndex keep their position. Indexes after the deleted range move down
		// by count.
		for (int i = 0; i < startIndex; i++)
		{
			indexSet[i] = this[i];
		}
		for (int j = startIndex + count; j < Capacity; j++)
		{
			indexSet[j - count] = this[j];
		}
		Swap(indexSet);
	}

	/// <summary>
	/// Gets the index bits from the set.
	/// </summary>
	/// <param name="bits">Array to fill with bits.</param>
	/// <exception cref="T:System.ArgumentNullException">If bits is null.</exception>
	/// <exception cref="T:System.ArgumentException">Array size must be ((capacity + 31) / 32).</exception>
	[ApiVersion("2.0")]
	[CLSCompliant(false)]
	public void GetBits(uint[] bits)
	{
		Robustness.ValidateArgumentNotNull("bits", bits);
		// The array holds one uint per 32 indexes, rounded up. Capacity 70 needs 3 words.
		if (bits.Length != (capacity + 31) / 32)
		{
			throw new ArgumentException("Unsupported array size.");
		}
		int outputWord = 0;
		for (int i = 0; i < fullBlockCount; i++)
		{
			if (blocks[i].Data == null)
			{
				// A block with no Data is written as all zero or all one words, depending on its
				// Count.
				uint uniformWord = (uint)((blocks[i].Count != 0) ? (-1) : 0);
				for (int j = 0; j < 64; j++)
				{
					bits[outputWord] = uniformWord;
					outputWord++;
				}
			}
			else
			{
				for (int k = 0; k < 64; k++)
				{
					bits[outputWord] = blocks[i].Data[k];
					outputWord++;
				}
			}
		}
		if (fullBlockCount >= blocks.Length)
		{
			return;
		}
		int tailSize = capacity % 2048;
		int fullWordCount = tailSize / 32;
		int partialBits = tailSize % 32;
		if (blocks[fullBlockCount].Data == null)
		{
			uint uniformWord = (uint)((blocks[fullBlockCount].Count != 0) ? (-1) : 0);
			for (int l = 0; l < fullWordCount; l++)
			{
				bits[outputWord] = uniformWord;
				outputWord++;
			}
			if (partialBits > 0)
			{
				// Bits past capacity in the last word are always written as zero.
				bits[outputWord] = uniformWord & ((1u << partialBits) - 1);
			}
			return;
		}
		for (int m = 0; m < fullWordCount; m++)
		{
			bits[outputWord] = blocks[fullBlockCount].Data[m];
			outputWord++;
		}
		if (partialBits > 0)
		{
			bits[outputWord] = blocks[fullBlockCount].Data[fullWordCount] & ((1u << partialBits) - 1);
		}
	}

	/// <summary>
	/// Assigns the contents of another set to this instance.
	/// </summary>
	/// <param name="that">The IndexSet to assign to this set.</param>
	/// <returns>This instance for chaining.</returns>
	/// <exception cref="T:System.InvalidOperationException">If attempting to modify an read-only IndexSet.</exception>
	/// <exception cref="T:System.ArgumentNullException">If that is null.</exception>
	[ApiVersion("2.0")]
	public IndexSet Assign(IndexSet that)
	{
		Robustness.ValidateArgumentNotNull("that", that);
		CheckReadOnly();
		if ((object)this == that)
		{
			return this;
		}
		// Reallocating is skipped when this set is already empty with the same capacity, because
		// blocks are then all clear.
		if (Capacity == 0 || Capacity != that.Capacity || Count > 0)
		{
			Capacity = that.capacity;
		}
		if (that.Count == 1)
		{
			// A single index is added through UnsafeAddIndex, which avoids walking every block.
			UnsafeAddIndex(that.First);
		}
		else if (that.count > 1)
		{
			for (int i = 0; i < blocks.Length; i++)
			{
				if (that.blocks[i].Count > 0)
				{
					// Blocks with Count 0 in that set are left unchanged, because this set is
					// empty at this point.
					CopyBlock(ref that.blocks[i], ref blocks[i]);
				}
			}
		}
		// The counts and bound caches are copied as they are, including a -1 meaning unknown.
		count = that.count;
		first = that.first;
		last = that.last;
		return this;
	}

	/// <summary>
	/// Assign this set with the specified index bits.
	/// </summary>
	/// <param name="capacity">Index capacity.</param>
	/// <param name="bits">Array of bits.</param>
	/// <exception cref="T:System.InvalidOperationException">If attempting to set an index of a read-only IndexSet.</exception>
	/// <exception cref="T:System.ArgumentNullException">If bits is null.</exception>
	/// <exception cref="T:System.ArgumentException">If the length of the array is wrong.</exception>
	[ApiVersion("2.0")]
	[CLSCompliant(false)]
	public IndexSet Assign(int capacity, uint[] bits)
	{
		Robustness.ValidateArgumentNotNull("bits", bits);
		CheckReadOnly();
		first = -1;
		last = -1;
		// The length is checked against the capacity, computed in long so it cannot overflow.
		// Capacity 70 needs 3 words.
		if (bits.Length != (int)(((long)capacity + 31L) / 32L))
		{
			throw new ArgumentException("Unsupported array size.");
		}
		Capacity = capacity;
		int inputWord = 0;
		for (int i = 0; i < fullBlockCount; i++)
		{
			AllocateEmptyBlock(ref blocks[i]);
			for (int j = 0; j < 64; j++)
			{
				blocks[i].Data[j] = bits[inputWord];
				blocks[i].Count += CountBits(bits[inputWord]);
				inputWord++;
			}
			count += blocks[i].Count;
			// Blocks that are all clear or all set drop their Data, to keep the single
			// representation for uniform blocks.
			if (blocks[i].Count == 0 || blocks[i].Count == 2048)
			{
				FreeBlock(ref blocks[i]);
			}
		}
		if (fullBlockCount < blocks.Length)
		{
			AllocateEmptyBlock(ref blocks[fullBlockCount]);
			int tailSize = capacity % 2048;
			int fullWordCount = tailSize / 32;
			for (int k = 0; k < fullWordCount; k++)
			{
				blocks[fullBlockCount].Data[k] = bits[inputWord];
				blocks[fullBlockCount].Count += CountBits(bits[inputWord]);
				inputWord++;
			}
			int partialBits = tailSize % 32;
			if (partialBits > 0)
			{
				// Input bits past capacity are masked off, so they are never counted or stored.
				blocks[fullBlockCount].Data[fullWordCount] = bits[inputWord] & ((1u << partialBits) - 1);
				blocks[fullBlockCount].Count += CountBits(bits[inputWord] & ((1u << partialBits) - 1));
			}
			count += blocks[fullBlockCount].Count;
			if (blocks[fullBlockCount].Count == 0 || blocks[fullBlockCount].Count == tailSize)
			{
				FreeBlock(ref blocks[fullBlockCount]);
			}
		}
		return this;
	}

	/// <summary>
	/// Assigns the contents from the complement of that set.
	/// </summary>
	/// <param name="that">IndexSet to assign.</param>
	/// <returns>This instance of IndexSet for chaining.</returns>
	/// <exception cref="T:System.InvalidOperationException">If attempting to set an index of a read-only IndexSet.</exception>
	[ApiVersion("2.0")]
	public IndexSet AssignComplement(IndexSet that)
	{
		CheckReadOnly();
		first = -1;
		last = -1;
		// A set that complements itself must not first overwrite itself with Assign.
		if ((object)this != that)
		{
			Assign(that);
		}
		return Not();
	}

	/// <summary>
	/// Swaps the data in this set with another set, in a highly efficient way (pointer swap).
	/// Useful internally when performing long calculations that only results in one change to a bitvector, since it avoids
	/// making a copy every time. The original of this set can still be obtained via the 'that' argument.
	/// </summary>
	/// <param name="that">The IndexSet with the original set data.</param>
	/// <exception cref="T:System.ArgumentNullException">If that is null.</exception>
	/// <exception cref="T:System.InvalidOperationException">Both sets must be bound to read/write.</exception>
	[DoNotUseOutsideAssembly]
	internal void Swap(IndexSet that)
	{
		Robustness.ValidateArgumentNotNull("that", that);
		CheckReadOnly();
		that.CheckReadOnly();
		Swap(ref first, ref that.first);
		Swap(ref last, ref that.last);
		Swap(ref capacity, ref that.capacity);
		Swap(ref count, ref that.count);
		Swap(ref fullBlockCount, ref that.fullBlockCount);
		BitBlock[] array = blocks;
		blocks = that.blocks;
		that.blocks = array;
	}

	/// <summary>
	/// Clears all index bits.
	/// </summary>
	/// <returns>This instance for chaining.</returns>
	/// <exception cref="T:System.InvalidOperationException">If attempting to set an index of a read-only IndexSet.</exception>
	[ApiVersion("2.0")]
	public IndexSet Clear()
	{
		CheckReadOnly();
		// A single element is removed directly, which avoids reallocating all blocks.
		if (count == 1)
		{
			RemoveIndex(First);
		}
		else if (count > 0)
		{
			// Reassigning Capacity rebuilds empty blocks and resets count and the cached bounds.
			Capacity = Capacity;
		}
		return this;
	}

	/// <summary>
	/// Sets all the index bits.
	/// </summary>
	/// <returns>This instance for chaining.</returns>
	/// <exception cref="T:System.InvalidOperationException">If attempting to set an index of a read-only IndexSet.</exception>
	[ApiVersion("2.0")]
	public IndexSet Fill()
	{
		CheckReadOnly();
		// An empty-capacity set has no first index. last becomes -1 in that case too, since
		// capacity - 1 is -1.
		first = ((capacity == 0) ? (-1) : 0);
		last = capacity - 1;
		if (IsFull)
		{
			return this;
		}
		for (int i = 0; i < fullBlockCount; i++)
		{
			// Full blocks are marked by Count alone, with no Data.
			blocks[i].Count = 2048;
			FreeBlock(ref blocks[i]);
		}
		if (fullBlockCount < blocks.Length)
		{
			int tailSize = capacity % 2048;
			FreeBlock(ref blocks[fullBlockCount]);
			blocks[fullBlockCount].Count = tailSize;
		}
		count = capacity;
		return this;
	}

	/// <summary>
	/// Performs a logical 'AND' on this IndexSet and another IndexSet.
	/// </summary>
	/// <param name="that">The set to 'AND' with.</param>
	/// <returns>This instance for chaining.</returns>
	/// <exception cref="T:System.ArgumentNullException">If that is null.</exception>
	/// <exception cref="T:System.InvalidOperationException">If attempting to set an index of a read-only IndexSet.</exception>
	/// <exception cref="T:System.ArgumentException">Set capacities differ.</exception>
	[ApiVersion("2.0")]
	public IndexSet And(IndexSet that)
	{
		CheckReadOnly();
		if (that == null)
		{
			throw new ArgumentNullException("that");
		}
		if (Capacity != that.Capacity)
		{
			throw new ArgumentException("IndexSet capacity differs.");
		}
		if ((object)this == that || IsEmpty || that.IsFull)
		{
			return this;
		}
		if (that.IsEmpty)
		{
			return Clear();
		}
		if (IsFull)
		{
			return Assign(that);
		}
		// A cached bound stays valid only when both sets share it. Otherwise it becomes unknown.
		if (first != that.first)
		{
			first = -1;
		}
		if (last != that.last)
		{
			last = -1;
		}
		int blockIndex = 0;
		while (blockIndex < fullBlockCount)
		{
			int blockCount = blocks[blockIndex].Count;
			BitBlock thatBlock = that.blocks[blockIndex];
			// An empty block of this set, or a full block of that set, leaves this block
			// unchanged.
			if (blockCount == 0 || thatBlock.Count == 2048)
			{
				blockIndex++;
				continue;
			}
			// This block's count is removed from the total first and the new count is added back,
			// which keeps count equal to the sum of block counts.
			this.count -= blockCount;
			uint[] data = blocks[blockIndex].Data;
			if (thatBlock.Count == 0)
			{
				FreeBlock(ref blocks[blockIndex]);
				blocks[blockIndex].Count = 0;
			}
			else if (blockCount == 2048)
			{
				// A full block ANDed with that block becomes a copy of that block.
				CopyBlock(ref thatBlock, ref blocks[blockIndex]);
				this.count += thatBlock.Count;
			}
			else
			{
				blockCount = 0;
				for (int i = 0; i < 64; i++)
				{
					data[i] &= thatBlock.Data[i];
					blockCount += CountBits(data[i]);
				}
				blocks[blockIndex].Count = blockCount;
				this.count += blockCount;
				if (blockCount == 0)
				{
					FreeBlock(ref blocks[blockIndex]);
				}
			}
			blockIndex++;
		}
		if (blockIndex < blocks.Length)
		{
			int tailSize = capacity % 2048;
			int tailCount = blocks[blockIndex].Count;
			BitBlock thatTailBlock = that.blocks[blockIndex];
			if (tailCount == 0 || thatTailBlock.Count == tailSize)
			{
				return this;
			}
			this.count -= tailCount;
			uint[] tailData = blocks[blockIndex].Data;
			if (thatTailBlock.Count == 0)
			{
				FreeBlock(ref blocks[blockIndex]);
				blocks[blockIndex].Count = 0;
			}
			else if (tailCount == tailSize)
			{
				CopyBlock(ref thatTailBlock, ref blocks[blockIndex]);
				this.count += thatTailBlock.Count;
			}
			else
			{
				tailCount = 0;
				int fullWordCount = tailSize / 32;
				for (int j = 0; j < fullWordCount; j++)
				{
					tailData[j] &= thatTailBlock.Data[j];
					tailCount += CountBits(tailData[j]);
				}
				int partialBits = tailSize % 32;
				if (partialBits > 0)
				{
					// Tail bits past capacity are masked off, so the count only includes real
					// indexes.
					tailData[fullWordCount] &= thatTailBlock.Data[fullWordCount] & ((1u << partialBits) - 1);
					tailCount += CountBits(tailData[fullWordCount]);
				}
				blocks[blockIndex].Count = tailCount;
				this.count += tailCount;
				if (tailCount == 0)
				{
					FreeBlock(ref blocks[blockIndex]);
				}
			}
		}
		return this;
	}

	/// <summary>
	/// Performs a logical OR on this IndexSet and another IndexSet.
	/// </summary>
	/// <param name="that">The set to OR with.</param>
	/// <returns>This instance for chaining.</returns>
	/// <exception cref="T:System.InvalidOperationException">If attempting to set an index of a read-only IndexSet.</exception>
	/// <exception cref="T:System.ArgumentNullException">If that is null.</exception>
	/// <exception cref="T:System.ArgumentException">If that has different capacity.</exception>
	[ApiVersion("2.0")]
	public IndexSet Or(IndexSet that)
	{
		CheckReadOnly();
		if (that == null)
		{
			throw new ArgumentNullException("that");
		}
		if (Capacity != that.Capacity)
		{
			throw new ArgumentException("IndexSet capacity differs.");
		}
		if ((object)this == that || IsFull || that.IsEmpty)
		{
			return this;
		}
		if (that.IsFull)
		{
			return Fill();
		}
		if (IsEmpty)
		{
			return Assign(that);
		}
		// The union's first is the smaller of the two firsts, but only when both are known.
		first = ((first == -1 || that.first == -1) ? (-1) : Math.Min(first, that.first));
		last = ((last == -1 || that.last == -1) ? (-1) : Math.Max(last, that.last));
		int blockIndex = 0;
		while (blockIndex < fullBlockCount)
		{
			int blockCount = blocks[blockIndex].Count;
			uint[] data = blocks[blockIndex].Data;
			BitBlock thatBlock = that.blocks[blockIndex];
			// A full block of this set, or an empty block of that set, leaves this block
			// unchanged.
			if (blockCount == 2048 || thatBlock.Count == 0)
			{
				blockIndex++;
				continue;
			}
			this.count -= blockCount;
			if (thatBlock.Count == 2048)
			{
				// When that block is full, the union is full. It is stored as Count only.
				FreeBlock(ref blocks[blockIndex]);
				blocks[blockIndex].Count = 2048;
				this.count += 2048;
			}
			else if (blockCount == 0)
			{
				CopyBlock(ref thatBlock, ref blocks[blockIndex]);
				this.count += thatBlock.Count;
			}
			else
			{
				blockCount = 0;
				for (int i = 0; i < 64; i++)
				{
					data[i] |= thatBlock.Data[i];
					blockCount += CountBits(data[i]);
				}
				blocks[blockIndex].Count = blockCount;
				this.count += blockCount;
				if (blockCount == 2048)
				{
					FreeBlock(ref blocks[blockIndex]);
				}
			}
			blockIndex++;
		}
		if (blockIndex < blocks.Length)
		{
			int tailSize = capacity % 2048;
			int tailCount = blocks[blockIndex].Count;
			uint[] tailData = blocks[blockIndex].Data;
			BitBlock thatTailBlock = that.blocks[blockIndex];
			if (tailCount == tailSize || thatTailBlock.Count == 0)
			{
				return this;
			}
			this.count -= tailCount;
			if (thatTailBlock.Count == tailSize)
			{
				FreeBlock(ref blocks[blockIndex]);
				blocks[blockIndex].Count = tailSize;
				this.count += tailSize;
			}
			else if (tailCount == 0)
			{
				CopyBlock(ref thatTailBlock, ref blocks[blockIndex]);
				this.count += thatTailBlock.Count;
			}
			else
			{
				tailCount = 0;
				int fullWordCount = tailSize / 32;
				for (int j = 0; j < fullWordCount; j++)
				{
					tailData[j] |= thatTailBlock.Data[j];
					tailCount += CountBits(tailData[j]);
				}
				int partialBits = tailSize % 32;
				if (partialBits > 0)
				{
					tailData[fullWordCount] |= thatTailBlock.Data[fullWordCount];
					// Only bits inside capacity are counted, even though the whole tail word is
					// ORed.
					tailCount += CountBits(tailData[fullWordCount] & ((1u << partialBits) - 1));
				}
				blocks[blockIndex].Count = tailCount;
				this.count += tailCount;
				if (tailCount == tailSize)
				{
					FreeBlock(ref blocks[blockIndex]);
				}
			}
		}
		return this;
	}

	/// <summary>
	/// Performs a logical XOR on this IndexSet and another IndexSet.
	/// </summary>
	/// <param name="that">The set to exclusive OR with.</param>
	/// <returns>This instance for chaining.</returns>
	/// <exception cref="T:System.InvalidOperationException">If attempting to set an index of a read-only IndexSet.</exception>
	/// <exception cref="T:System.ArgumentNullException">If that is null.</exception>
	/// <exception cref="T:System.ArgumentException">If that has different capacity.</exception>
	[ApiVersion("2.0")]
	public IndexSet Xor(IndexSet that)
	{
		CheckReadOnly();
		if (that == null)
		{
			throw new ArgumentNullException("that");
		}
		if (Capacity != that.Capacity)
		{
			throw new ArgumentException("IndexSet capacity differs.");
		}
		if ((object)this == that)
		{
			return Clear();
		}
		if (IsEmpty)
		{
			return Assign(that);
		}
		if (that.IsEmpty)
		{
			return this;
		}
		// The XOR keeps this.first only when it lies strictly before that.first, because that
		// index is then not in the other set.
		if (first == -1 || that.first == -1 || first >= that.first)
		{
			first = -1;
		}
		if (last == -1 || that.last == -1 || last <= that.last)
		{
			last = -1;
		}
		int blockIndex = 0;
		while (blockIndex < fullBlockCount)
		{
			BitBlock thatBlock = that.blocks[blockIndex];
			if (thatBlock.Count == 0)
			{
				blockIndex++;
				continue;
			}
			int blockCount = blocks[blockIndex].Count;
			uint[] data = blocks[blockIndex].Data;
			this.count -= blockCount;
			if (blockCount == 0)
			{
				CopyBlock(ref thatBlock, ref blocks[blockIndex]);
				this.count += thatBlock.Count;
			}
			else if (blockCount == 2048)
			{
				// XOR with a full block is the complement of that block.
				CopyBlockInverted(ref thatBlock, ref blocks[blockIndex]);
				this.count += blocks[blockIndex].Count;
			}
			else if (thatBlock.Count == 2048)
			{
				// When that block is full, this block is inverted in place. It is neither empty
				// nor full here, so it keeps its Data.
				for (int i = 0; i < 64; i++)
				{
					data[i] = ~data[i];
				}
				blockCount = 2048 - blockCount;
				blocks[blockIndex].Count = blockCount;
				this.count += blockCount;
			}
			else
			{
				blockCount = 0;
				for (int j = 0; j < 64; j++)
				{
					data[j] ^= thatBlock.Data[j];
					blockCount += CountBits(data[j]);
				}
				blocks[blockIndex].Count = blockCount;
				this.count += blockCount;
				if (blockCount == 0 || blockCount == 2048)
				{
					FreeBlock(ref blocks[blockIndex]);
				}
			}
			blockIndex++;
		}
		if (blockIndex < blocks.Length)
		{
			int tailSize = capacity % 2048;
			BitBlock thatTailBlock = that.blocks[blockIndex];
			if (thatTailBlock.Count == 0)
			{
				return this;
			}
			int tailCount = blocks[blockIndex].Count;
			uint[] tailData = blocks[blockIndex].Data;
			this.count -= tailCount;
			if (tailCount == 0)
			{
				CopyBlock(ref thatTailBlock, ref blocks[blockIndex]);
				this.count += thatTailBlock.Count;
			}
			else if (tailCount == tailSize)
			{
				CopyBlockInverted(ref thatTailBlock, ref blocks[blockIndex]);
				// CopyBlockInverted assumes a 2048 block, so the count is recomputed against the
				// tail size.
				tailCount = tailSize - thatTailBlock.Count;
				blocks[blockIndex].Count = tailCount;
				this.count += tailCount;
			}
			else if (thatTailBlock.Count == tailSize)
			{
				for (int k = 0; k < 64; k++)
				{
					tailData[k] = ~tailData[k];
				}
				tailCount = tailSize - tailCount;
				blocks[blockIndex].Count = tailCount;
				this.count += tailCount;
			}
			else
			{
				tailCount = 0;
				int fullWordCount = tailSize / 32;
				for (int l = 0; l < fullWordCount; l++)
				{
					tailData[l] ^= thatTailBlock.Data[l];
					tailCount += CountBits(tailData[l]);
				}
				int partialBits = tailSize % 32;
				if (partialBits > 0)
				{
					tailData[fullWordCount] ^= thatTailBlock.Data[fullWordCount];
					tailCount += CountBits(tailData[fullWordCount] & ((1u << partialBits) - 1));
				}
				blocks[blockIndex].Count = tailCount;
				this.count += tailCount;
				if (tailCount == 0 || tailCount == tailSize)
				{
					FreeBlock(ref blocks[blockIndex]);
				}
			}
		}
		return this;
	}

	/// <summary>
	/// Performs a logical SUBTRACT on this IndexSet and another IndexSet.
	/// </summary>
	/// <param name="that">The set to subtract.</param>
	/// <returns>This instance for chaining.</returns>
	/// <exception cref="T:System.InvalidOperationException">If attempting to set an index of a read-only IndexSet.</exception>
	/// <exception cref="T:System.ArgumentNullException">If that is null.</exception>
	/// <exception cref="T:System.ArgumentException">If that has different capacity.</exception>
	[ApiVersion("2.0")]
	public IndexSet Subtract(IndexSet that)
	{
		CheckReadOnly();
		if (that == null)
		{
			throw new ArgumentNullException("that");
		}
		if (Capacity != that.Capacity)
		{
			throw new ArgumentException("IndexSet capacity differs.");
		}
		if ((object)this == that || that.IsFull)
		{
			return Clear();
		}
		if (IsEmpty || that.IsEmpty)
		{
			return this;
		}
		if (IsFull)
		{
			return AssignComplement(that);
		}
		// Sets whose cached ranges do not overlap have nothing to remove.
		if (first != -1 && that.last != -1 && first > that.last)
		{
			return this;
		}
		if (last != -1 && that.first != -1 && last < that.first)
		{
			return this;
		}
		// As with Xor, the bound cache survives only when it lies strictly outside the other set's
		// bounds.
		if (first == -1 || that.first == -1 || first >= that.first)
		{
			first = -1;
		}
		if (last == -1 || that.last == -1 || last <= that.last)
		{
			last = -1;
		}
		int blockIndex = 0;
		while (blockIndex < fullBlockCount)
		{
			int blockCount = blocks[blockIndex].Count;
			BitBlock thatBlock = that.blocks[blockIndex];
			if (blockCount == 0 || thatBlock.Count == 0)
			{
				blockIndex++;
				continue;
			}
			uint[] data = blocks[blockIndex].Data;
			this.count -= blockCount;
			// A full block in that set clears this block completely.
			if (thatBlock.Count == 2048)
			{
				FreeBlock(ref blocks[blockIndex]);
				blocks[blockIndex].Count = 0;
			}
			else if (blockCount == 2048)
			{
				AllocateEmptyBlock(ref blocks[blockIndex]);
				data = blocks[blockIndex].Data;
				for (int i = 0; i < 64; i++)
				{
					// A full block minus that block is the complement of that block.
					data[i] = ~thatBlock.Data[i];
				}
				blockCount = 2048 - thatBlock.Count;
				blocks[blockIndex].Count = blockCount;
				this.count += blockCount;
			}
			else
			{
				blockCount = 0;
				for (int j = 0; j < 64; j++)
				{
					data[j] &= ~thatBlock.Data[j];
					blockCount += CountBits(data[j]);
				}
				blocks[blockIndex].Count = blockCount;
				this.count += blockCount;
				if (blockCount == 0)
				{
					FreeBlock(ref blocks[blockIndex]);
				}
			}
			blockIndex++;
		}
		if (blockIndex < blocks.Length)
		{
			int tailSize = capacity % 2048;
			int tailCount = blocks[blockIndex].Count;
			BitBlock thatTailBlock = that.blocks[blockIndex];
			if (tailCount == 0 || thatTailBlock.Count == 0)
			{
				return this;
			}
			uint[] tailData = blocks[blockIndex].Data;
			this.count -= tailCount;
			if (thatTailBlock.Count == tailSize)
			{
				FreeBlock(ref blocks[blockIndex]);
				blocks[blockIndex].Count = 0;
			}
			else if (tailCount == tailSize)
			{
				AllocateEmptyBlock(ref blocks[blockIndex]);
				tailData = blocks[blockIndex].Data;
				// The word count is rounded up so the partial last word is inverted too. Its bits
				// past capacity may become set, but the Count is taken from the tail size.
				int wordCount = (tailSize + 32 - 1) / 32;
				for (int k = 0; k < wordCount; k++)
				{
					tailData[k] = ~thatTailBlock.Data[k];
				}
				tailCount = tailSize - thatTailBlock.Count;
				blocks[blockIndex].Count = tailCount;
				this.count += tailCount;
			}
			else
			{
				tailCount = 0;
				int fullWordCount = tailSize / 32;
				for (int l = 0; l < fullWordCount; l++)
				{
					tailData[l] &= ~thatTailBlock.Data[l];
					tailCount += CountBits(tailData[l]);
				}
				int partialBits = tailSize % 32;
				if (partialBits > 0)
				{
					// Bits past capacity are masked off, so they cannot be counted.
					tailData[fullWordCount] &= ~thatTailBlock.Data[fullWordCount] & ((1u << partialBits) - 1);
					tailCount += CountBits(tailData[fullWordCount]);
				}
				blocks[blockIndex].Count = tailCount;
				this.count += tailCount;
				if (tailCount == 0)
				{
					FreeBlock(ref blocks[blockIndex]);
				}
			}
		}
		return this;
	}

	/// <summary>
	/// Performs a logical NOT operation on this IndexSet. Only the indices which are present in capacity are
	/// complemented and set.
	/// </summary>
	/// <returns>This IndexSet for chaining.</returns>
	/// <exception cref="T:System.InvalidOperationException">If attempting to modify an read-only IndexSet. To bypass this check, you can write-bind the
	/// set by calling AsWritable .</exception>
	[ApiVersion("2.0")]
	public IndexSet Not()
	{
		CheckReadOnly();
		// A known first of at least 1 means index 0 was clear, so after complementing the first
		// index is 0.
		if (first >= 1)
		{
			first = 0;
		}
		else
		{
			first = -1;
		}
		// In the same way, a known last below capacity - 1 means the top index becomes set.
		if (last != -1 && last < capacity - 1)
		{
			last = capacity - 1;
		}
		else
		{
			last = -1;
		}
		count = capacity - count;
		int blockIndex;
		for (blockIndex = 0; blockIndex < fullBlockCount; blockIndex++)
		{
			// Full and empty blocks without Data swap roles by their Count alone.
			blocks[blockIndex].Count = 2048 - blocks[blockIndex].Count;
			uint[] data = blocks[blockIndex].Data;
			if (data != null)
			{
				for (int i = 0; i < 64; i++)
				{
					data[i] = ~data[i];
				}
			}
		}
		if (blockIndex < blocks.Length)
		{
			int tailSize = capacity % 2048;
			blocks[blockIndex].Count = tailSize - blocks[blockIndex].Count;
			uint[] tailData = blocks[blockIndex].Data;
			if (tailData != null)
			{
				int fullWordCount = tailSize / 32;
				for (int j = 0; j < fullWordCount; j++)
				{
					tailData[j] = ~tailData[j];
				}
				int partialBits = tailSize % 32;
				if (partialBits > 0)
				{
					// Bits past capacity are kept clear after the inversion.
					tailData[fullWordCount] = ~tailData[fullWordCount] & ((1u << partialBits) - 1);
				}
			}
		}
		return this;
	}

	/// <summary>
	/// Checks if two IndexSets have at least one element whose index is set in both sets.
	/// </summary>
	/// <param name="that">The set to check with.</param>
	/// <returns>True if at least on index is set in both sets</returns>
	/// <exception cref="T:System.ArgumentNullException">If that is null.</exception>
	/// <exception cref="T:System.ArgumentException">If that has different capacity.&gt;</exception>
	[ApiVersion("2.1.0")]
	public bool Intersects(IndexSet that)
	{
		if (that == null)
		{
			throw new ArgumentNullException("that");
		}
		if (Capacity != that.Capacity)
		{
			throw new ArgumentException("IndexSet capacity differs.");
		}
		if (IsEmpty || that.IsEmpty)
		{
			return false;
		}
		// By counting, if the two counts add up to more than the capacity the sets must share an
		// index. For capacity 10, counts 6 and 5 must overlap.
		if (Count + that.Count > Capacity)
		{
			return true;
		}
		// Cached bounds that touch or are disjoint decide the result. The sets can only meet at
		// that.last.
		if (first != -1 && that.last != -1 && first >= that.last)
		{
			return first == that.last;
		}
		if (last != -1 && that.first != -1 && last <= that.first)
		{
			return last == that.first;
		}
		if ((first != -1 && that.first != -1 && first == that.first) || (last != -1 && that.last != -1 && last == that.last))
		{
			return true;
		}
		int blockIndex = 0;
		while (blockIndex < fullBlockCount)
		{
			int blockCount = blocks[blockIndex].Count;
			BitBlock thatBlock = that.blocks[blockIndex];
			if (blockCount == 0 || thatBlock.Count == 0)
			{
				blockIndex++;
				continue;
			}
			// The same counting argument is applied to a single block.
			if (blockCount + thatBlock.Count > 2048)
			{
				return true;
			}
			uint[] data = blocks[blockIndex].Data;
			for (int i = 0; i < 64; i++)
			{
				if ((data[i] & thatBlock.Data[i]) != 0)
				{
					return true;
				}
			}
			blockIndex++;
		}
		if (blockIndex < blocks.Length)
		{
			int tailSize = capacity % 2048;
			int tailCount = blocks[blockIndex].Count;
			BitBlock thatTailBlock = that.blocks[blockIndex];
			if (tailCount == 0 || thatTailBlock.Count == 0)
			{
				return false;
			}
			if (tailCount + thatTailBlock.Count > tailSize)
			{
				return true;
			}
			uint[] tailData = blocks[blockIndex].Data;
			int fullWordCount = tailSize / 32;
			for (int j = 0; j < fullWordCount; j++)
			{
				if ((tailData[j] & thatTailBlock.Data[j]) != 0)
				{
					return true;
				}
			}
			int partialBits = tailSize % 32;
			// Only tail bits inside capacity are compared.
			if (partialBits > 0 && ((tailData[fullWordCount] & thatTailBlock.Data[fullWordCount]) & ((1 << partialBits) - 1)) != 0)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Checks if the set contains another set.
	/// </summary>
	/// <param name="that">The other set to check with.</param>
	/// <returns>True if this set is a superset of that</returns>
	/// <exception cref="T:System.ArgumentNullException">If that is null.</exception>
	/// <exception cref="T:System.ArgumentException">If that has different capacity.</exception>
	[ApiVersion("2.1.0")]
	public bool Contains(IndexSet that)
	{
		if (that == null)
		{
			throw new ArgumentNullException("that");
		}
		if (Capacity != that.Capacity)
		{
			throw new ArgumentException("IndexSet capacity differs.");
		}
		if (Count < that.Count)
		{
			return false;
		}
		// With equal counts, this set contains that set only if the two are equal.
		if (Count == that.Count)
		{
			return Equals(that);
		}
		if (first >= 0 && that.first >= 0 && that.first < first)
		{
			return false;
		}
		if (last >= 0 && that.last >= 0 && that.last > last)
		{
			return false;
		}
		// this set contains that set exactly when every index of that set is also in the
		// intersection.
		return IntersectCount(that) == that.Count;
	}

	/// <summary>
	/// Counts the indexes common to both sets without allocating a result set.
	/// </summary>
	private int IntersectCount(IndexSet that)
	{
		if (that == null)
		{
			throw new ArgumentNullException("that");
		}
		if (Capacity != that.Capacity)
		{
			throw new ArgumentException("IndexSet capacity differs.");
		}
		if ((object)this == that || IsEmpty || that.IsFull)
		{
			return Count;
		}
		if (that.IsEmpty)
		{
			return 0;
		}
		if (IsFull)
		{
			return that.Count;
		}
		if (first != -1 && that.last != -1 && first > that.last)
		{
			return 0;
		}
		if (last != -1 && that.first != -1 && last < that.first)
		{
			return 0;
		}
		int commonCount = 0;
		int blockIndex = 0;
		while (blockIndex < fullBlockCount)
		{
			int blockCount = blocks[blockIndex].Count;
			BitBlock thatBlock = that.blocks[blockIndex];
			if (blockCount == 0)
			{
				blockIndex++;
				continue;
			}
			// A full block in that set contributes all of this block's count, and the reverse
			// check below does the same.
			if (thatBlock.Count == 2048)
			{
				commonCount += blockCount;
				blockIndex++;
				continue;
			}
			uint[] data = blocks[blockIndex].Data;
			if (thatBlock.Count == 0)
			{
				blockIndex++;
				continue;
			}
			if (blockCount == 2048)
			{
				commonCount += thatBlock.Count;
				blockIndex++;
				continue;
			}
			for (int i = 0; i < 64; i++)
			{
				commonCount += CountBits(data[i] & thatBlock.Data[i]);
			}
			blockIndex++;
		}
		if (blockIndex < blocks.Length)
		{
			int tailSize = capacity % 2048;
			int tailCount = blocks[blockIndex].Count;
			BitBlock thatTailBlock = that.blocks[blockIndex];
			if (tailCount == 0)
			{
				return commonCount;
			}
			if (thatTailBlock.Count == tailSize)
			{
				commonCount += tailCount;
				return commonCount;
			}
			uint[] tailData = blocks[blockIndex].Data;
			if (thatTailBlock.Count == 0)
			{
				return commonCount;
			}
			if (tailCount == tailSize)
			{
				commonCount += thatTailBlock.Count;
				return commonCount;
			}
			int fullWordCount = tailSize / 32;
			for (int j = 0; j < fullWordCount; j++)
			{
				commonCount += CountBits(tailData[j] & thatTailBlock.Data[j]);
			}
			int partialBits = tailSize % 32;
			if (partialBits > 0)
			{
				commonCount += CountBits(tailData[fullWordCount] & (thatTailBlock.Data[fullWordCount] & ((1u << partialBits) - 1)));
			}
		}
		return commonCount;
	}

	/// <summary>
	/// Checks if the two sets are equal. Two sets are equal iff they have the same capacity and
	/// contain the same indexes.
	/// </summary>
	/// <param name="that">The set to check with.</param>
	/// <returns>True if the sets are equal.</returns>
	[ApiVersion("2.0")]
	public bool Equals(IndexSet that)
	{
		if (that == null)
		{
			return false;
		}
		if ((object)this == that)
		{
			return true;
		}
		if (Capacity != that.Capacity || Count != that.Count)
		{
			return false;
		}
		// Two empty or two full sets with the same capacity are always equal.
		if (IsEmpty || IsFull)
		{
			return true;
		}
		if (first != -1 && that.first != -1 && first != that.first)
		{
			return false;
		}
		if (last != -1 && that.last != -1 && last != that.last)
		{
			return false;
		}
		// When one set caches its single index and the other does not, one lookup decides
		// equality.
		if (count == 1)
		{
			if (first != -1 && that.first == -1)
			{
				return that[first];
			}
			if (that.first != -1 && first == -1)
			{
				return this[that.first];
			}
			if (last != -1 && that.last == -1)
			{
				return that[last];
			}
			if (that.last != -1 && last == -1)
			{
				return this[that.last];
			}
		}
		for (int i = fullBlockCount, j = 0; j < i; j++)
		{
			BitBlock block = blocks[j];
			BitBlock thatBlock = that.blocks[j];
			if (block.Count != thatBlock.Count)
			{
				return false;
			}
			// Blocks with equal Count where either has no Data are both uniform, so their bits
			// need no comparison.
			if (block.Data != null && thatBlock.Data != null)
			{
				for (int k = 0; k < 64; k++)
				{
					if (block.Data[k] != thatBlock.Data[k])
					{
						return false;
					}
				}
			}
		}
		if (fullBlockCount < blocks.Length && !EqualsFinalBlock(blocks[fullBlockCount], that.blocks[fullBlockCount], capacity - fullBlockCount * 2048))
		{
			return false;
		}
		return true;
	}

	private static bool EqualsFinalBlock(BitBlock b1, BitBlock b2, int capacity)
	{
		if (b1.Count != b2.Count)
		{
			return false;
		}
		if (b1.Data != null && b2.Data != null)
		{
			int lastWordIndex = (capacity - 1) / 32;
			for (int i = 0; i < lastWordIndex; i++)
			{
				if (b1.Data[i] != b2.Data[i])
				{
					return false;
				}
			}
			int mask = (1 << (capacity - 1) % 32) - 1;
			if (((b1.Data[lastWordIndex] ^ b2.Data[lastWordIndex]) & mask) != 0)
			{
				return false;
			}
		}
		return true;
	}

	[ApiVersion("2.0")]
	public override bool Equals(object obj)
	{
		return Equals(obj as IndexSet);
	}

	[ApiVersion("2.0")]
	public override int GetHashCode()
	{
		// The hash mixes capacity with per-block counts only, rotating left by 3 for each block.
		// Equal sets have equal block counts, so equal sets always hash alike.
		int hash = 77397 * capacity;
		for (int i = 0; i < blocks.Length; i++)
		{
			hash = (hash << 3) | (hash >> 29);
			hash ^= blocks[i].Count;
		}
		return hash;
	}

	/// <summary>
	/// view a text representation. a '1' is one, a '0' is zero.
	/// </summary>
	[ApiVersion("2.0")]
	public override string ToString()
	{
		return ToString(-1);
	}

	internal string ToString(int maxLength)
	{
		int shownLength = capacity;
		if (maxLength >= 0 && shownLength > maxLength)
		{
			// Three characters are reserved for the "..." marker, so the result never exceeds
			// maxLength.
			shownLength = maxLength - 3;
		}
		StringBuilder stringBuilder = new StringBuilder(shownLength + 3);
		for (int i = 0; i < shownLength; i++)
		{
			stringBuilder.Append(HasIndex(i) ? "1" : "0");
		}
		if (shownLength < capacity)
		{
			stringBuilder.Append("...");
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Returns a clone of this instance.
	/// </summary>
	/// <returns>A identical clone of this instance</returns>
	[ApiVersion("2.0")]
	public IndexSet Clone()
	{
		return new IndexSet(this);
	}

	/// <summary>
	/// Copies all the set indexes to array starting at the given index.
	/// </summary>
	/// <param name="array">Array to copy set indexes to.</param>
	/// <param name="index">Index of where to start writing the indexes.</param>
	[ApiVersion("2.0")]
	public void CopyTo(int[] array, int index)
	{
		foreach (int item in this)
		{
			array[index] = item;
			index++;
		}
	}

	/// <summary>
	/// Gets the n:th smallest index in the set.
	/// </summary>
	/// <param name="indexOrdinalNumber">the n:th smallest index, starting from smallest is indexOrdinalNumber 1.</param>
	/// <returns>The n:th smallest index.</returns>
	[ApiVersion("2.0")]
	public int NthSmallestIndex(int indexOrdinalNumber)
	{
		if (indexOrdinalNumber <= 0 || indexOrdinalNumber > Count)
		{
			throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "IndexSet count is {0}, index ordinal number was {1}.", Count, indexOrdinalNumber));
		}
		if (first >= 0 && indexOrdinalNumber == 1)
		{
			return first;
		}
		if (last >= 0 && indexOrdinalNumber == Count)
		{
			return last;
		}
		int index = 0;
		int countBefore = 0;
		int blockIndex = 0;
		uint word;
		while (blockIndex < blocks.Length)
		{
			// Blocks are skipped until the cumulative count reaches the wanted ordinal.
			if (countBefore + blocks[blockIndex].Count >= indexOrdinalNumber)
			{
				break;
			}
			countBefore += blocks[blockIndex].Count;
			index += 2048;
			blockIndex++;
		}
		word = 0u;
		uint[] data = blocks[blockIndex].Data;
		if (data == null)
		{
			// In a full block, the wanted index is at a direct offset. For ordinal 5 with 2
			// indexes before a full block at 2048, the result is 2048 - 1 + 5 - 2 = 2050.
			return index - 1 + indexOrdinalNumber - countBefore;
		}
		for (int i = 0; i < data.Length; i++)
		{
			int bitCount = CountBits(data[i]);
			if (bitCount + countBefore >= indexOrdinalNumber)
			{
				word = data[i];
				break;
			}
			countBefore += bitCount;
			index += 32;
		}
		// rankInWord is the rank of the wanted index within the chosen word.
		int rankInWord = indexOrdinalNumber - countBefore;
		int seenBits = 0;
		for (int j = 0; j < 32; j++)
		{
			uint mask = (uint)(1 << j);
			if ((word & mask) == mask)
			{
				seenBits++;
			}
			if (rankInWord == seenBits)
			{
				break;
			}
			index++;
		}
		return index;
	}

	[ApiVersion("2.0")]
	public int GetSubsetCount(int startIndex, int endIndex)
	{
		if (IsEmpty)
		{
			return 0;
		}
		if (startIndex < 0)
		{
			startIndex = 0;
		}
		if (endIndex >= capacity)
		{
			endIndex = capacity - 1;
		}
		if (IsFull)
		{
			return endIndex - startIndex + 1;
		}
		// A range that spans both bounds counts every index without scanning.
		if (startIndex <= First && endIndex >= Last)
		{
			return Count;
		}
		// The start is pulled back only to the block boundary of First, so whole-block counts can
		// be used.
		if (startIndex < First)
		{
			startIndex = First / 2048 * 2048;
		}
		if (endIndex > Last)
		{
			endIndex = (Last / 2048 + 1) * 2048;
			if (endIndex >= Capacity)
			{
				endIndex = Capacity - 1;
			}
		}
		int startBlock = startIndex / 2048;
		int endBlock = endIndex / 2048;
		int startWord = (startIndex - startBlock * 2048) / 32;
		int endWord = (endIndex - endBlock * 2048) / 32;
		int startBit = startIndex % 32;
		int endBit = endIndex % 32;
		int subsetCount = 0;
		if (startBlock == endBlock)
		{
			if (blocks[startBlock].Count == 0)
			{
				return 0;
			}
			if (blocks[startBlock].Data == null && blocks[startBlock].Count > 0)
			{
				return endIndex - startIndex + 1;
			}
			return GetSubsetCount(startBlock, startWord, endWord, startBit, endBit);
		}
		if (startIndex == startBlock * 2048)
		{
			subsetCount += blocks[startBlock].Count;
		}
		else if (blocks[startBlock].Count != 0)
		{
			if (blocks[startBlock].Data == null && blocks[startBlock].Count > 0)
			{
				subsetCount += (startBlock + 1) * 2048 - startIndex;
			}
			else
			{
				// The block is counted up to its last word, 63, and that word's last bit, 31.
				subsetCount += GetSubsetCount(startBlock, startWord, 60 + 3, startBit, 28 + 3);
			}
		}
		for (int i = startBlock + 1; i < endBlock; i++)
		{
			subsetCount += blocks[i].Count;
		}
		if (blocks[endBlock].Count != 0)
		{
			if (blocks[endBlock].Data == null && blocks[endBlock].Count > 0)
			{
				// Within a full end block, the count is the number of indexes from the block start
				// to endIndex inclusive.
				subsetCount += endIndex - endBlock * 2048 + 1;
			}
			else
			{
				subsetCount += GetSubsetCount(endBlock, 0, endWord, 0, endBit);
			}
		}
		return subsetCount;
	}

	/// <summary>
	/// A fast path for inputs that support bulk updates. It returns false when the caller must
	/// enumerate instead.
	/// </summary>
	internal bool TrySetFast(IEnumerable<int> indexes)
	{
		if (indexes is IndexSet indexSet && Capacity == indexSet.Capacity)
		{
			Or(indexSet);
			return true;
		}
		if (indexes is int[] array)
		{
			SetRange(array, 0, array.Length);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Sets the indexes in a range of the given array.
	/// </summary>
	internal void SetRange(int[] indexes, int offset, int length)
	{
		SetRangeImpl(indexes, offset, length, compatibilityPre50: false);
	}

	/// <summary>
	/// Sets the indexes in a range of the given array, keeping the pre 5.0 handling of the final block.
	/// </summary>
	internal void SetRange_PRE50_COMPATIBILITY_HACK_DO_NOT_USE(int[] indexes, int offset, int length)
	{
		SetRangeImpl(indexes, offset, length, compatibilityPre50: true);
	}

	/// <summary>
	/// Sets the indexes in a range of the given array.
	/// </summary>
	private void SetRangeImpl(int[] indexes, int offset, int length, bool compatibilityPre50)
	{
		CheckReadOnly();
		if (length == 0)
		{
			return;
		}
		int indexLimit = capacity;
		// Every index is validated before any change, so an out-of-range index leaves the set
		// unchanged.
		for (int i = 0; i < length; i++)
		{
			int index = indexes[offset + i];
			if (index < 0 || index >= indexLimit)
			{
				RaiseIndexException(index);
			}
		}
		int currentIndex = indexes[offset++];
		length--;
		int totalCount = count;
		bool done = false;
		while (!done)
		{
			int blockIndex = currentIndex / 2048;
			int blockStart = 2048 * blockIndex;
			int nextBlockStart = blockStart + 2048;
			uint[] dataArray = blocks[blockIndex].Data;
			if (dataArray == null && blocks[blockIndex].Count == 0)
			{
				AllocateEmptyBlock(ref blocks[blockIndex]);
				dataArray = blocks[blockIndex].Data;
			}
			// A full block already contains its indexes. Consecutive inputs inside it are skipped
			// without changes.
			if (dataArray == null)
			{
				while (length-- != 0)
				{
					currentIndex = indexes[offset++];
					if (currentIndex < blockStart || currentIndex >= nextBlockStart)
					{
						break;
					}
				}
				if (length < 0)
				{
					done = true;
				}
				continue;
			}
			int blockCount = blocks[blockIndex].Count;
			// Consecutive inputs in the same block, and in the same word, are applied to one word
			// before it is stored back. This works best on sorted input.
			while (currentIndex >= blockStart && currentIndex < nextBlockStart)
			{
				int wordStart = currentIndex / 32 * 32;
				int nextWordStart = wordStart + 32;
				int wordIndex = (wordStart - blockStart) / 32;
				uint word = dataArray[wordIndex];
				uint oldWord = word;
				while (currentIndex >= wordStart && currentIndex < nextWordStart)
				{
					if (totalCount == 0 && first == -1)
					{
						first = currentIndex;
					}
					if (totalCount == 0 && last == -1)
					{
						last = currentIndex;
					}
					if (first != -1)
					{
						first = Math.Min(first, currentIndex);
					}
					if (last != -1)
					{
						last = Math.Max(last, currentIndex);
					}
					uint mask = (uint)(1 << currentIndex % 32);
					word |= mask;
					if (length-- == 0)
					{
						done = true;
						break;
					}
					currentIndex = indexes[offset++];
				}
				dataArray[wordIndex] = word;
				// Only newly set bits are counted, so duplicate or already present indexes do not
				// raise the counts.
				int newBits = CountBits(word & ~oldWord);
				blockCount += newBits;
				totalCount += newBits;
				if (done)
				{
					break;
				}
			}
			// A tail block that reaches capacity % 2048 is freed only without the compatibility
			// flag. With the flag it keeps its Data.
			if (blockCount == 2048 || (!compatibilityPre50 && blockIndex == fullBlockCount && blockCount == capacity % 2048))
			{
				FreeBlock(ref blocks[blockIndex]);
			}
			blocks[blockIndex].Count = blockCount;
		}
		count = totalCount;
	}

	/// <summary>
	/// Counts set bits in one block between (startWord, startBit) and (endWord, endBit), with both
	/// ends included.
	/// </summary>
	private int GetSubsetCount(int blockIndex, int startWord, int endWord, int startBit, int endBit)
	{
		BitBlock block = blocks[blockIndex];
		int subsetCount = 0;
		if (startWord == endWord)
		{
			uint onlyWord = block.Data[startWord];
			if (onlyWord == 0)
			{
				return 0;
			}
			if (onlyWord == uint.MaxValue)
			{
				return endBit - startBit + 1;
			}
			if (startBit > 0)
			{
				// The shift clears the bits below startBit. For startBit 4 the mask is 0xFFFFFFF0.
				onlyWord &= 0xFFFFFFFFu << startBit;
			}
			if (endBit < 31)
			{
				// The mask keeps bits up to and including endBit. Bit 31 is excluded from masking
				// because 1u << 32 would wrap.
				onlyWord &= (1u << endBit + 1) - 1;
			}
			return CountBits(onlyWord);
		}
		uint word = block.Data[startWord];
		if (word != 0)
		{
			if (startBit > 0)
			{
				word &= 0xFFFFFFFFu << startBit;
			}
			subsetCount += CountBits(word);
		}
		for (int i = startWord + 1; i < endWord; i++)
		{
			word = block.Data[i];
			if (word != 0)
			{
				subsetCount += CountBits(word);
			}
		}
		word = block.Data[endWord];
		if (word != 0)
		{
			if (endBit < 31)
			{
				word &= (1u << endBit + 1) - 1;
			}
			subsetCount += CountBits(word);
		}
		return subsetCount;
	}

	/// <summary>
	/// Locks this instance from modifications.
	/// <para>To bypass this check, you can write-bind the IndexSet by calling <see cref="M:Elteno.Dxp.Data.IndexSet.AsWritable" />.</para>
	/// </summary>
	/// <returns>This instance used for chaining.</returns>
	[ApiVersion("2.0")]
	public IndexSet SetReadOnly()
	{
		isReadOnly = true;
		return this;
	}

	/// <summary>
	/// Returns an enumerator that traverses all the set indexes.
	/// </summary>
	/// <returns>An IEnumerator interface on this IndexSet.</returns>
	[ApiVersion("2.0")]
	public IEnumerator<int> GetEnumerator()
	{
		int offset = 0;
		// A full set is enumerated as a plain sequence, with no block walk.
		if (count == capacity)
		{
			offset = 0;
			while (offset < capacity)
			{
				yield return offset;
				int num = offset + 1;
				offset = num;
			}
			yield break;
		}
		int i;
		for (i = 0; i < fullBlockCount; i++)
		{
			uint[] data = blocks[i].Data;
			if (data != null)
			{
				for (int j = 0; j < data.Length; j++)
				{
					uint word = data[j];
					if (word == 0)
					{
						// offset always tracks the index of bit 0 of the current word, so zero
						// words only advance it by 32.
						offset += 32;
						continue;
					}
					int nextWordStart = offset + 32;
					while (word != 0)
					{
						if ((word & 1) != 0)
						{
							yield return offset;
						}
						word >>= 1;
						int num = offset + 1;
						offset = num;
					}
					// The bit loop stops at the highest set bit, so offset is realigned to the
					// next word.
					offset = nextWordStart;
				}
				continue;
			}
			int blockCount = blocks[i].Count;
			if (blockCount > 0)
			{
				// A block without Data and with a positive Count is fully set, and its indexes are
				// produced as one run.
				int runEnd = offset + blockCount;
				while (offset < runEnd)
				{
					int num = offset;
					offset = num + 1;
					yield return num;
				}
			}
			else
			{
				offset += 2048;
			}
		}
		if (i >= blocks.Length)
		{
			yield break;
		}
		uint[] tailData = blocks[i].Data;
		if (tailData != null)
		{
			int remainingBits = capacity - offset;
			int nWords = remainingBits / 32;
			if (remainingBits - nWords * 32 > 0)
			{
				nWords++;
			}
			if (nWords <= 0)
			{
				yield break;
			}
			int j;
			for (j = 0; j < nWords - 1; j++)
			{
				uint word = tailData[j];
				if (word == 0)
				{
					offset += 32;
					continue;
				}
				int nextWordStart = offset + 32;
				while (word != 0)
				{
					if ((word & 1) != 0)
					{
						yield return offset;
					}
					word >>= 1;
					int num = offset + 1;
					offset = num;
				}
				offset = nextWordStart;
			}
			if (j < nWords)
			{
				uint word = tailData[j];
				// The last tail word is read only up to capacity, so stray bits beyond it are
				// never returned.
				while (offset < Capacity)
				{
					if ((word & 1) != 0)
					{
						yield return offset;
					}
					word >>= 1;
					int num = offset;
					offset = num + 1;
				}
			}
		}
		else
		{
			if (blocks[i].Count <= 0)
			{
				yield break;
			}
			while (offset < Capacity)
			{
				int num = offset;
				offset = num + 1;
				yield return num;
			}
		}
	}

	[ApiVersion("2.0")]
	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	/// <summary>
	/// Returns an enumerator that traverses all bits as boolean values in order.
	/// </summary>
	internal IEnumerator<bool> GetBooleanEnumerator()
	{
		int offset = 0;
		// Produces one value for every index, including clear ones, so the output length always
		// equals capacity.
		if (count == capacity)
		{
			offset = 0;
			while (offset < capacity)
			{
				yield return true;
				int num = offset + 1;
				offset = num;
			}
			yield break;
		}
		int i;
		for (i = 0; i < fullBlockCount; i++)
		{
			uint[] data = blocks[i].Data;
			if (data != null)
			{
				for (int j = 0; j < data.Length; j++)
				{
					uint word = data[j];
					if (word == 0)
					{
						for (int l = 0; l < 32; l++)
						{
							yield return false;
						}
						offset += 32;
						continue;
					}
					int nextWordStart = offset + 32;
					while (offset < nextWordStart)
					{
						yield return (word & 1) != 0;
						word >>= 1;
						int num = offset;
						offset = num + 1;
					}
				}
				continue;
			}
			int blockCount = blocks[i].Count;
			if (blockCount > 0)
			{
				int runEnd = offset + blockCount;
				while (offset < runEnd)
				{
					yield return true;
					int num = offset;
					offset = num + 1;
				}
			}
			else
			{
				for (int k = 0; k < 2048; k++)
				{
					yield return false;
				}
				offset += 2048;
			}
		}
		if (i >= blocks.Length)
		{
			yield break;
		}
		uint[] tailData = blocks[i].Data;
		if (tailData != null)
		{
			int remainingBits = capacity - offset;
			int nWords = remainingBits / 32;
			if (remainingBits - nWords * 32 > 0)
			{
				nWords++;
			}
			if (nWords <= 0)
			{
				yield break;
			}
			int j;
			for (j = 0; j < nWords - 1; j++)
			{
				uint word = tailData[j];
				if (word == 0)
				{
					for (int m = 0; m < 32; m++)
					{
						yield return false;
					}
					offset += 32;
					continue;
				}
				int nextWordStart = offset + 32;
				while (offset < nextWordStart)
				{
					yield return (word & 1) != 0;
					word >>= 1;
					int num = offset;
					offset = num + 1;
				}
			}
			if (j >= nWords)
			{
				yield break;
			}
			uint lastWord = tailData[j];
			while (offset < capacity)
			{
				yield return (lastWord & 1) != 0;
				lastWord >>= 1;
				int num = offset;
				offset = num + 1;
			}
		}
		else if (blocks[i].Count > 0)
		{
			while (offset < capacity)
			{
				yield return true;
				int num = offset;
				offset = num + 1;
			}
		}
		else
		{
			while (offset < capacity)
			{
				yield return false;
				int num = offset;
				offset = num + 1;
			}
		}
	}

	[ApiVersion("2.0")]
	public int GetNextIndex(int index)
	{
		// A new cursor placed just after index, so the result is the smallest set index greater
		// than index, or -1.
		Enumerator enumerator = new Enumerator(this);
		enumerator.Reset(index);
		if (!enumerator.MoveNext())
		{
			return -1;
		}
		return enumerator.Current;
	}

	[ApiVersion("2.0")]
	public int GetPreviousIndex(int index)
	{
		// Nothing lies before the cached first index.
		if (index <= first || IsEmpty)
		{
			return -1;
		}
		if (last >= 0 && index >= Capacity)
		{
			return last;
		}
		index = Math.Min(index, Capacity);
		while (--index >= 0)
		{
			if (HasIndex(index))
			{
				return index;
			}
		}
		return -1;
	}

	[DoNotUseOutsideAssembly]
	internal static int CountBits(uint v)
	{
		// Counts the set bits of a 32-bit word with parallel bit sums. For 0xF0 the result is 4.
		v -= (v >> 1) & 0x55555555u;
		v = (v & 0x33333333u) + ((v >> 2) & 0x33333333u);
		return (int)((((v + (v >> 4)) & 0xF0F0F0Fu) * 16843009) >> 24);
	}


	internal void Write(BinaryWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		// Bytes per stored number, taken from the number of bits in Capacity. Capacity 1000 gives
		// log2 of about 9.97, /8 + 1 gives 2.25, so 2 bytes. More than 4 bytes cannot be
		// represented.
		byte size = (byte)(Math.Log(Capacity, 2.0) / 8.0 + 1.0);
		if (size > 4)
		{
			throw ExceptionHelper.InvalidOperation("Index set capacity too large.");
		}
		// The smaller of the set and cleared counts decides whether to list indexes or write a
		// bitmap.
		int smallerCount = Math.Min(Count, Capacity - Count);
		// A bitmap is chosen when the index list would be at least as large. For capacity 1000
		// with 10 set, 10 * 2 = 20 bytes is less than 125, so the set indexes are listed.
		byte format = ((smallerCount * size >= (Capacity + 7) / 8) ? ((byte)66) : ((Count == smallerCount) ? ((byte)83) : ((byte)67)));
		writer.Write(size);
		writer.Write(format);
		// Capacity and count are always written next, in the same byte width.
		WriteCapacityAndCount(size, this, writer);
		switch (format)
		{
		case 66:
			WriteBitArray(writer);
			break;
		case 83:
			WriteSetBits(size, this, writer);
			break;
		case 67:
			WriteClearedBits(size, this, writer);
			break;
		}
	}

	/// <summary>
	/// Reads the layout written by Write: width byte, format byte, capacity and count, then the
	/// body.
	/// </summary>
	internal static IndexSet Read(BinaryReader reader)
	{
		IndexSet indexSet = new IndexSet();
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		int storedCount = 0;
		int storedCapacity = 0;
		byte size = reader.ReadByte();
		if (size > 4)
		{
			throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Illegal word length {0}.", size));
		}
		byte format = reader.ReadByte();
		ReadCapacityAndCount(size, reader, ref storedCapacity, ref storedCount);
		switch (format)
		{
		case 66:
			ReadBitArray(storedCapacity, indexSet, reader);
			break;
		case 83:
			indexSet.Capacity = storedCapacity;
			ReadSetBits(size, storedCount, indexSet, reader);
			break;
		case 67:
			indexSet.Capacity = storedCapacity;
			// In the cleared layout, the stored list holds capacity - count entries.
			ReadClearedBits(size, storedCapacity - storedCount, indexSet, reader);
			break;
		}
		return indexSet;
	}

	private static void WriteSetBits(byte size, IndexSet i, BinaryWriter writer)
	{
		if (size == 4)
		{
			using IEnumerator<int> enumerator = i.GetEnumerator();
			while (enumerator.MoveNext())
			{
				writer.Write(enumerator.Current);
			}
			return;
		}
		int writtenCount = 0;
		// Each index is stored in its lowest size bytes, in BitConverter byte order.
		byte[] array = new byte[size * i.Count];
		foreach (int item in i)
		{
			Array.Copy(BitConverter.GetBytes(item), 0, array, size * writtenCount, size);
			writtenCount++;
		}
		writer.Write(array);
	}

	private static void WriteClearedBits(byte size, IndexSet i, BinaryWriter writer)
	{
		// A copy is inverted, so the set being written is not changed.
		IndexSet complement = new IndexSet(i);
		complement.Not();
		WriteSetBits(size, complement, writer);
	}

	private static void WriteCapacityAndCount(byte size, IndexSet i, BinaryWriter writer)
	{
		byte[] array = new byte[size * 2];
		Array.Copy(BitConverter.GetBytes(i.Capacity), 0, array, 0, size);
		Array.Copy(BitConverter.GetBytes(i.Count), 0, array, size, size);
		writer.Write(array);
	}

	private static void ReadBitArray(int capacity, IndexSet indexSet, BinaryReader reader)
	{
		uint[] array = new uint[(capacity + 31) / 32];
		// The bitmap takes only the bytes needed for capacity. 70 indexes need 9 bytes, which is 2
		// whole words and 1 extra byte.
		int byteCount = (capacity + 7) / 8;
		int fullWordCount = byteCount / 4;
		int extraBytes = byteCount % 4;
		for (int i = 0; i < fullWordCount; i++)
		{
			array[i] = reader.ReadUInt32();
		}
		if (extraBytes > 0)
		{
			byte[] lastWordBytes = new byte[4];
			// The leftover bytes are padded with zeros up to a whole word.
			Array.Copy(reader.ReadBytes(extraBytes), 0, lastWordBytes, 0, extraBytes);
			array[array.Length - 1] = BitConverter.ToUInt32(lastWordBytes, 0);
		}
		indexSet.Assign(capacity, array);
	}

	private static void ReadSetBits(byte size, int count, IndexSet indexSet, BinaryReader reader)
	{
		if (size == 4)
		{
			for (int i = 0; i < count; i++)
			{
				indexSet.AddIndex(reader.ReadInt32());
			}
			return;
		}
		byte[] array = new byte[4];
		for (int j = 0; j < count; j++)
		{
			Array.Copy(reader.ReadBytes(size), 0, array, 0, size);
			indexSet.AddIndex(BitConverter.ToInt32(array, 0));
		}
	}

	private static void ReadClearedBits(byte size, int count, IndexSet indexSet, BinaryReader reader)
	{
		// The cleared indexes are added and then complemented, which yields the set indexes.
		ReadSetBits(size, count, indexSet, reader);
		indexSet.Not();
	}

	private static void ReadCapacityAndCount(byte size, BinaryReader reader, ref int capacity, ref int count)
	{
		if (size == 4)
		{
			capacity = reader.ReadInt32();
			count = reader.ReadInt32();
			return;
		}
		byte[] array = new byte[4];
		// Narrow values are read into a zeroed 4-byte buffer, so the upper bytes are zero.
		Array.Copy(reader.ReadBytes(size), 0, array, 0, size);
		capacity = BitConverter.ToInt32(array, 0);
		Array.Copy(reader.ReadBytes(size), 0, array, 0, size);
		count = BitConverter.ToInt32(array, 0);
	}

	private void WriteBitArray(BinaryWriter writer)
	{
		uint[] array = new uint[(Capacity + 31) / 32];
		GetBits(array);
		// This must match the byte count used by ReadBitArray.
		int byteCount = (Capacity + 7) / 8;
		int fullWordCount = byteCount / 4;
		int extraBytes = byteCount % 4;
		for (int i = 0; i < fullWordCount; i++)
		{
			writer.Write(array[i]);
		}
		if (extraBytes > 0)
		{
			byte[] bytes = BitConverter.GetBytes(array[array.Length - 1]);
			for (int j = 0; j < extraBytes; j++)
			{
				writer.Write(bytes[j]);
			}
		}
	}

	private void RaiseIndexException(int index)
	{
		throw new IndexOutOfRangeException(string.Format(CultureInfo.InvariantCulture, "IndexSet capacity is {0}, index was {1}.", capacity, index));
	}

	private void CheckReadOnly()
	{
		if (isReadOnly)
		{
			throw new InvalidOperationException("Could not change setting. Object is read only.");
		}
	}

	/// <summary>
	/// Consecutive next bit search algorithm adapted to this index set format.
	/// </summary>
	/// <param name="ie">The enumerator to initialize.</param>
	private bool FindNext(Enumerator ie)
	{
		int i = ie.Current + 1;
		if (i >= capacity)
		{
			return false;
		}
		int blockIndex = i / 2048;
		uint word = 0u;
		bool found = false;
		uint[] array = blocks[blockIndex].Data;
		if (array != null)
		{
			int wordIndex = i / 32 % 64;
			int bit = i % 32;
			// Negating (1 << bit) as a uint keeps the bits at and above the start bit. For bit = 3
			// the mask is 0xFFFFFFF8, so lower indexes in the word are never found again.
			word = array[wordIndex] & (uint)(-(int)(1u << bit));
			if (word != 0)
			{
				// i is moved back to the start of the word, because the byte scan below adds bit
				// offsets starting from bit 0 of the word.
				i = blockIndex * 2048 + wordIndex * 32;
				found = true;
			}
			else
			{
				while (++wordIndex < 64)
				{
					if (array[wordIndex] != 0)
					{
						word = blocks[blockIndex].Data[wordIndex];
						i = blockIndex * 2048 + wordIndex * 32;
						found = true;
						break;
					}
				}
			}
		}
		else
		{
			int blockCount = blocks[blockIndex].Count;
			if (blockCount > 0)
			{
				// A block with no Data and a positive Count is fully set, so every index from i to
				// the end of the block forms one run.
				ie.nIndex = i;
				// In a full block, nRepeats is the number of indexes left after i. For i = 2050 in
				// block 1 with Count 2048, 2048 - (2050 - 2048) - 1 = 2045 further indexes follow.
				ie.nRepeats = blockCount - (i - blockIndex * 2048) - 1;
				return true;
			}
		}
		while (!found && ++blockIndex < blocks.Length)
		{
			array = blocks[blockIndex].Data;
			if (array != null)
			{
				for (int k = 0; k < 64; k++)
				{
					if (array[k] != 0)
					{
						word = array[k];
						i = blockIndex * 2048 + k * 32;
						found = true;
						break;
					}
				}
				continue;
			}
			int blockCount = blocks[blockIndex].Count;
			if (blockCount > 0)
			{
				ie.nIndex = blockIndex * 2048;
				ie.nRepeats = blockCount - 1;
				return true;
			}
		}
		if (!found)
		{
			return false;
		}
		uint lowByte;
		// word is known to be nonzero here, so skipping zero bytes always stops within four steps.
		while ((lowByte = word & 0xFF) == 0)
		{
			word >>= 8;
			i += 8;
		}
		// FirstBitTable gives the number of trailing zero bits in a byte, and lowByte is nonzero
		// at this point. For 0x28 the shift is 3.
		int shift = FirstBitTable[lowByte];
		i += shift;
		ie.nIndex = i;
		// The word is shifted past the found bit, so its low byte now starts at the next index.
		word >>= shift + 1;
		// BitRunsTable gives the number of consecutive one bits from bit 0 of a byte. Only up to 8
		// bits of a run are cached, and MoveNext calls back here for the rest.
		int runs = BitRunsTable[word & 0xFF];
		// A run that would reach capacity is not cached. Tail bits past capacity in the final
		// block must not be reported as indexes.
		if (i + runs < capacity)
		{
			ie.nRepeats = runs;
			return true;
		}
		return i < capacity;
	}

	private static void AllocateEmptyBlock(ref BitBlock block)
	{
		block.Data = new uint[64];
	}

	private static void AllocateFullBlock(ref BitBlock block)
	{
		uint[] array = new uint[64];
		for (int i = 0; i < 64; i++)
		{
			array[i] = uint.MaxValue;
		}
		block.Data = array;
	}

	private static void FreeBlock(ref BitBlock block)
	{
		block.Data = null;
	}

	private static void CopyBlock(ref BitBlock source, ref BitBlock destination)
	{
		// Uniform source blocks share no array. Otherwise the words are copied into the
		// destination's own Data.
		if (source.Data == null)
		{
			FreeBlock(ref destination);
		}
		else
		{
			if (destination.Data == null)
			{
				AllocateEmptyBlock(ref destination);
			}
			Array.Copy(source.Data, destination.Data, destination.Data.Length);
		}
		destination.Count = source.Count;
	}

	private static void CopyBlockInverted(ref BitBlock source, ref BitBlock destination)
	{
		if (source.Data == null)
		{
			FreeBlock(ref destination);
		}
		else
		{
			if (destination.Data == null)
			{
				AllocateEmptyBlock(ref destination);
			}
			for (int i = 0; i < 64; i++)
			{
				destination.Data[i] = ~source.Data[i];
			}
		}
		// The count is complemented against 2048, so callers must fix it for a shorter tail block.
		destination.Count = 2048 - source.Count;
	}

	private static void Swap(ref int from, ref int to)
	{
		int temp = from;
		from = to;
		to = temp;
	}

	/// <summary>
	/// Checks the block invariants. Blocks with Data are neither empty nor full, blocks without
	/// Data are uniform, and the counts add up.
	/// </summary>
	private static void VerifyLight(IndexSet s)
	{
		Robustness.Validate(s.Count >= 0, "IndexSet is internally inconsistent: Count is negative");
		Robustness.Validate(s.Count <= s.Capacity, "IndexSet is internally inconsistent: Count > Capacity");
		int totalCount = 0;
		int numberOfBlocks = ((s.Blocks == null) ? 0 : s.Blocks.Length);
		for (int i = 0; i < numberOfBlocks; i++)
		{
			totalCount += s.Blocks[i].Count;
			uint[] data = s.Blocks[i].Data;
			if (data != null)
			{
				int blockSize = ((i < s.FullBlockCount) ? 2048 : (s.Capacity % 2048));
				int fullWordCount = blockSize / 32;
				int bitCount = 0;
				for (int j = 0; j < fullWordCount; j++)
				{
					bitCount += CountBits(data[j]);
				}
				int partialBits = blockSize % 32;
				if (partialBits > 0)
				{
					bitCount += CountBits(data[fullWordCount] & ((1u << partialBits) - 1));
				}
				Robustness.Validate(bitCount != 0, "If block count is zero, then the entire block should have been deallocated!");
				Robustness.Validate(bitCount != blockSize, "If block count is the full block, then the entire block should have been deallocated!");
				Robustness.Validate(bitCount == s.Blocks[i].Count, "IndexSet is internally inconsistent: Block count differs from block bits");
			}
			else if (s.Blocks[i].Count > 0)
			{
				Robustness.Validate(((i < s.FullBlockCount) ? 2048 : (s.Capacity % 2048)) == s.Blocks[i].Count, "IndexSet is internally inconsistent: Full block is not full!");
			}
		}
		Robustness.Validate(totalCount == s.Count, "IndexSet is internally inconsistent: Total Block counts don't add up");
		if (s.Count != 0)
		{
			Robustness.Validate(s.NthSmallestIndex(1) == s.First, "IndexSet is internally inconsistent: 'First' not calculated/cached correctly?");
			Robustness.Validate(s.NthSmallestIndex(s.Count) == s.Last, "IndexSet is internally inconsistent: 'Last' not calculated/cached correctly?");
		}
	}

	/// <summary>
	/// Also checks that enumeration order matches NthSmallestIndex for every ordinal.
	/// </summary>
	private static void Verify(IndexSet s)
	{
		VerifyLight(s);
		int ordinal = 0;
		foreach (int item in s)
		{
			ordinal++;
			Robustness.Validate(item == s.NthSmallestIndex(ordinal), "IndexSet is internally inconsistent: foreach iteration does not match NthSmallestIndex sequence.");
		}
		Robustness.Validate(ordinal == s.Count, "IndexSet is internally inconsistent: foreach iteration failed.");
	}

	/// <summary>
	/// Initializes a new instance of the class associated with the specified
	/// <see cref="T:System.Runtime.Serialization.SerializationInfo" /> data.
	/// </summary>
	/// <remarks>This constructor is used during deserialization. It should only be called by code generated by the
	/// serialization infrastructure. Application code should always use the public constructors instead.</remarks>
	/// <param name="info">A structure containing the serialization information.</param>
	/// <param name="context">The streaming context.</param>
	private IndexSet(SerializationInfo info, StreamingContext context)
	{
		capacity = info.GetInt32("Capacity");
		count = info.GetInt32("Count");
		fullBlockCount = info.GetInt32("FullBlockCount");
		isReadOnly = info.GetBoolean("IsReadOnly");
		first = info.GetInt32("First");
		last = info.GetInt32("Last");
		Block[] array = (Block[])info.GetValue("Blocks", typeof(Block[]));
		blocks = new BitBlock[array.Length];
		for (int i = 0; i < blocks.Length; i++)
		{
			blocks[i].Count = array[i].Count;
			// Empty or full blocks drop their Data on load, to restore the single representation
			// for uniform blocks.
			blocks[i].Data = ((blocks[i].Count != 0 && blocks[i].Count != 2048) ? array[i].Data : null);
		}
		int lastBlockIndex = blocks.Length - 1;
		// A full tail block is also stored without Data.
		if (lastBlockIndex >= 0 && blocks[lastBlockIndex].Count == capacity % 2048)
		{
			blocks[lastBlockIndex].Data = null;
		}
	}

	/// <summary>
	/// Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo" /> with the data needed to serialize the current object.
	/// </summary>
	/// <param name="info">A structure containing the serialization information.</param>
	/// <param name="context">The streaming context.</param>
	[ApiVersion("2.0")]
	public void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		info.AddValue("Capacity", capacity);
		info.AddValue("Count", count);
		info.AddValue("FullBlockCount", fullBlockCount);
		info.AddValue("IsReadOnly", isReadOnly);
		info.AddValue("First", first);
		info.AddValue("Last", last);
		Block[] array = new Block[blocks.Length];
		for (int i = 0; i < array.Length; i++)
		{
			array[i] = new Block(ref blocks[i]);
		}
		// BlockCount is written, but the constructor takes the length from the Blocks array
		// itself.
		info.AddValue("BlockCount", array.Length);
		info.AddValue("Blocks", array);
	}

	/// <summary>
	/// Pre60 hashes raw block arrays and counts. Otherwise only bits inside capacity are fed in, so
	/// tail bits past capacity never affect the hash.
	/// </summary>
	internal void AddToHashValue(HashValueBuilder hvb)
	{
		if (hvb.Compatibility == CompatibilityHashVersion.Pre60)
		{
			for (int i = 0; i < blocks.Length; i++)
			{
				if (blocks[i].Data != null)
				{
					hvb.AddArray(blocks[i].Data);
				}
				hvb.Add(blocks[i].Count);
			}
			return;
		}
		int remainingBits = capacity;
		int lastBlockIndex = blocks.Length - 1;
		for (int j = 0; j < blocks.Length; j++)
		{
			// A block with Data and 2048 indexes left is a whole block. Its words are hashed and
			// the remaining capacity drops by 2048.
			if (blocks[j].Data != null && remainingBits >= 2048)
			{
				hvb.AddArray(blocks[j].Data);
				remainingBits -= 2048;
			}
			else if (blocks[j].Data == null && j < lastBlockIndex)
			{
				hvb.Add(blocks[j].Count);
				remainingBits -= 2048;
			}
		}
		if (remainingBits <= 0)
		{
			return;
		}
		if (blocks[lastBlockIndex].Data == null)
		{
			hvb.Add(blocks[lastBlockIndex].Count);
			return;
		}
		uint[] data = blocks[lastBlockIndex].Data;
		int fullWordCount = remainingBits / 32;
		if (fullWordCount > 0)
		{
			hvb.AddArray(data, 0, fullWordCount);
			remainingBits -= fullWordCount * 32;
		}
		uint lastWord = data[fullWordCount];
		// The tail word is added one bit at a time, only for the bits below capacity.
		for (int k = 0; k < remainingBits; k++)
		{
			hvb.Add((long)(lastWord >> k & 1));
		}
	}

	int IDataCacheValueType.ByteSize => 28;

	bool IDataCacheValueType.Immutable => IsReadOnly;

	int IDataCacheValueType.SizeWithChildren
	{
		get
		{
			int size = ((IDataCacheValueType)this).ByteSize;
			BitBlock[] array = blocks;
			foreach (BitBlock block in array)
			{
				// Each block takes 8 bytes, plus 256 bytes for 64 uints when Data is allocated.
				size += 8;
				if (block.Data != null)
				{
					size += 256;
				}
			}
			return size;
		}
	}
}
