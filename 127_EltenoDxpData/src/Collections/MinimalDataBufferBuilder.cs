namespace Elteno.Dxp.Data.Collections
{
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

/// <summary>
/// Builder for data buffers.
/// <para>
/// This class is intended to be used when values are added one by one to the buffer.
/// DataBuffer and DataBufferBuilder are not thread safe.
/// </para>
/// </summary>
/// <remarks>
/// Once a builder is being disposed it cannot be used further as all values are released and disposed, internal state is not maintained.
/// </remarks>
/// <typeparam name="T">The type of values contained in the buffer.</typeparam>
/// <seealso cref="DataBuffer{T}"/>
[DoNotUseOutsideAssembly]
internal class MinimalDataBufferBuilder<T> : DataBufferBuilder<T>
{
	#region Private Members

	/// <summary>
	/// Exposed through MaxNoOfStrings; the string cap in the constructor uses the literal 1000, so
	/// a change here does not move that cap.
	/// </summary>
	private static int maxNoOfStrings = 1000;

	/// <summary>
	/// Capacity of the compact list; once it holds this many values, the next addition moves
	/// everything to block storage.
	/// </summary>
	private ushort allowedValues;
	/// <summary>
	/// Null until the first value is added, and set back to null by SwitchToBase; while null, Count
	/// reads 0 and enumeration yields nothing.
	/// </summary>
	private MemoryOptimizedList<T> minimalBufferItems;

	#endregion

	#region Construction/disposing

	/// <summary>
	/// Constructor creating an empty DataBuffer.
	/// <para>
	/// The buffer will not be minimized.
	/// </para>
	/// </summary>
	/// <param name="allowRandomAccessWriting">Indicates if <see cref="DataBufferBuilder{T}.UpdateAt"/> is supported.</param>
	internal MinimalDataBufferBuilder(bool allowRandomAccessWriting)
		: this((ushort)(DataBlockStorage.Instance.BlockSizeDuringBufferBuild / DataType.SizeOf<T>(default(T))), allowRandomAccessWriting)
	{
	}

	/// <summary>
	/// Constructor creating an empty DataBuffer. It will hold up to allowedValues values before switching to base implementation with block based storage.
	/// </summary>
	/// <param name="allowedValues">Tells the number of values the builder can contain before using the base implementation with block based storage.</param>
	/// <param name="allowRandomAccessWriting">Indicates if <see cref="DataBufferBuilder{T}.UpdateAt"/> is supported.</param>
	internal MinimalDataBufferBuilder(ushort allowedValues, bool allowRandomAccessWriting)
		: base(0)
	{
		this.AllowRandomAccesWriting = allowRandomAccessWriting;
		this.StatusIsMinimalBuilder = true;
		this.StatusIsFixedSize = DataType.HasFixedSize(typeof(T));
		// Strings are capped at 1000 values, since their size is not fixed and the block-size
		// division below would not limit them.
		if (typeof(T) == typeof(string))
		{
			this.allowedValues = allowedValues > 1000 ? (ushort)1000 : allowedValues;
		}
		else
		{
			// Limits the compact list to one build block's worth of values; the ushort cast
			// truncates if this quotient exceeds 65535.
			int maxValues = DataBlockStorage.Instance.BlockSizeDuringBufferBuild / DataType.SizeOf<T>(default(T)); 
			this.allowedValues = allowedValues > maxValues ? (ushort)maxValues : allowedValues;
		}

		this.StatusAllowRandomAccessWriting = allowRandomAccessWriting;
		// An empty builder counts as sorted; every Add or write into the compact list clears the
		// flag.
		this.StatusSorted = true;
	}

	/// <summary>
	/// Copying constructor
	/// </summary>
	/// <param name="pf"></param>
	/// <param name="status"></param>
	/// <param name="allowedValues"></param>
	/// <param name="minimalBufferItems"></param>
	private MinimalDataBufferBuilder(PrivateFields pf, ushort status, ushort allowedValues, MemoryOptimizedList<T> minimalBufferItems)
	{
		this.allowedValues = allowedValues;
		if (minimalBufferItems != null)
		{
			// Copies the list so the clone and the source can each add values without affecting
			// the other.
			this.minimalBufferItems = new MemoryOptimizedList<T>(minimalBufferItems);
		}

		this.status = status;

		if (pf != null)
		{
			// Private fields are cloned only when the source has switched or created them; a clone
			// of a compact-stage builder keeps compact mode through the copied status.
			this.pf = pf.Clone(this.AllowRandomAccesWriting);
		}
	}
	#endregion Construction/disposing

	#region methods
	/// <summary>
	/// Add new value at the end of the collection.
	/// </summary>
	/// <param name="item">The value to be added.</param>
	internal override void Add(T item)
	{
		if (this.StatusIsMinimalBuilder)
		{
			if (minimalBufferItems == null)
			{
				minimalBufferItems = new MemoryOptimizedList<T>(1);
			}

			// The list is full, so this value and all later ones go to block storage; with
			// allowedValues 0, the first Add switches at once.
			if (minimalBufferItems.Count >= allowedValues)
			{
				SwitchToBase();
				base.Add(item);
				return;
			}

			minimalBufferItems.Add(item);
			this.StatusSorted = false;
		}
		else
		{
			base.Add(item);
		}
	}

	/// <summary>
	/// Add values from another buffer at the end of the collection.
	/// </summary>
	/// <param name="buffer">Buffer to copy values from.</param>
	internal override void Add(DataBuffer<T> buffer)
	{
		// Whole buffers are never merged into the compact list; the builder switches first and
		// then adds through the block path.
		if (this.StatusIsMinimalBuilder)
		{
			SwitchToBase();
		}

		base.Add(buffer);
	}

	/// <summary>
	/// Adding whole block.
	/// <para>
	/// The DataBuffer takes over ownership of the block; it could either be added directly to the
	/// buffer if it is a compatible block, or copied to a new block and disposed.
	/// </para>
	/// </summary>
	/// <param name="block">Block to add.</param>
	internal override void AddBlock(DataBlock<T> block)
	{
		if (this.StatusIsMinimalBuilder)
		{
			SwitchToBase();
		}

		base.AddBlock(block);
	}

	/// <summary>
	/// Add block in reverse order as used by <see cref="Reverse"/> method.
	/// </summary>
	/// <param name="block">The block that will be read in reverse order and added to buffer.</param>
	protected override void AddBlockInReverseOrder(DataBlock<T> block)
	{
		if (this.StatusIsMinimalBuilder)
		{
			SwitchToBase();
		}

		base.AddBlockInReverseOrder(block);
	}

	/// <summary>
	/// Clone the builder.
	/// <para>
	/// This can be used if you have built up a DataBufferBuilder and want to build a DataBuffer with the contents
	/// of the builder but without disposing it.
	/// </para>
	/// </summary>
	/// <returns>A clone of this builder.</returns>
	internal override DataBufferBuilder<T> Clone()
	{
		return new MinimalDataBufferBuilder<T>(pf, this.status, allowedValues, this.minimalBufferItems);
	}

	/// <summary>
	/// The number of values this builder contains.
	/// </summary>
	public override int Count
	{
		get
		{
			if (this.StatusIsMinimalBuilder)
			{
				// Before the first Add there is no list, so zero is reported rather than
				// dereferencing null.
				return minimalBufferItems == null ? 0 : minimalBufferItems.Count;
			}

			return base.Count;
		}
	}

	/// <summary>
	/// Build a new buffer from the data in this builder.
	/// </summary>
	/// <returns>A new buffer containing the same data as the builders.</returns>
	internal override DataBuffer<T> Build()
	{
		if (this.StatusIsMinimalBuilder)
		{
			// Building always goes through block storage, even for a builder holding only a few
			// values.
			SwitchToBase();
		}

		return base.Build();
	}

	/// <summary>
	/// Adds noOfTimes default values at the end of the current content.
	/// </summary>
	/// <param name="noOfTimes">The number of times to add the default value.</param>
	internal override void AddMultipleDefault(int noOfTimes)
	{
		if (this.StatusIsMinimalBuilder)
		{
			if (minimalBufferItems == null)
			{
				// The whole run must fit, or nothing is stored in the list; for example,
				// allowedValues 100 and noOfTimes 150 switches first and adds all 150 as blocks.
				if (noOfTimes <= allowedValues)
				{
					minimalBufferItems = new MemoryOptimizedList<T>(noOfTimes);
					for (int noOfValuesToAdd = 0; noOfValuesToAdd < noOfTimes; noOfValuesToAdd++)
					{
						minimalBufferItems.Add(default(T));
					}

					// StatusSorted stays set here, since a list of default values only is still in
					// order.
					return;
				}
				SwitchToBase();
				base.AddMultipleDefault(noOfTimes);
				return;
			}
			else
			{
				// With existing values, the run and the current count together must fit the cap;
				// otherwise the switch happens before any default is added.
				if (noOfTimes + minimalBufferItems.Count <= allowedValues)
				{
					for (int noOfValuesToAdd = 0; noOfValuesToAdd < noOfTimes; noOfValuesToAdd++)
					{
						minimalBufferItems.Add(default(T));
					}

					this.StatusSorted = false;
					return;
				}
			
				SwitchToBase();
			}
		}

		base.AddMultipleDefault(noOfTimes);
	}

	/// <summary>
	/// Update value at the given row index.
	/// </summary>
	/// <param name="index">The row index where value should be written.</param>
	/// <param name="item">The value to be written.</param>
	internal override void UpdateAt(int index, T item)
	{
		if (this.StatusIsMinimalBuilder)
		{
			if (!this.StatusAllowRandomAccessWriting)
			{
				throw new ArgumentException("Random writing is not allowed");
			}

			// UpdateAt assumes the list exists; the range check runs only after that.
			Robustness.ValidateArgumentRangeAfterContractBlock("index", 0, minimalBufferItems.Count, index);
			minimalBufferItems[index] = item;
		}
		else
		{
			base.UpdateAt(index, item);
		}
	}

	/// <summary>
	/// Reverses the content of this DataBufferBuilder.
	/// </summary>
	internal override void Reverse()
	{
		if (this.StatusIsMinimalBuilder)
		{
			SwitchToBase();
		}

		base.Reverse();
	}
 
	/// <summary>
	/// Get item at row index by using index to reference it:
	/// <code>T item = someBufferBuilder[index];</code>
	/// </summary>
	/// <param name="index">The index that should be used for lookup.</param>
	/// <returns>The value in the buffer at the specified index.</returns>
	public override T this[int index]
	{
		get
		{
			if (this.StatusIsMinimalBuilder)
			{
				if (minimalBufferItems == null)
				{
					throw new ArgumentOutOfRangeException("index", "No values in collection");
				}

				// Indices past the compact list are not rejected here; the builder switches to
				// blocks, and the base indexer decides whether the index is valid.
				if (index < minimalBufferItems.Count)
				{
					return minimalBufferItems[index];
				}

				this.SwitchToBase();
			}

			return base[index];
		} 
		set
		{
			if (this.StatusIsMinimalBuilder)
			{
				if(minimalBufferItems == null)
				{
					throw new ArgumentOutOfRangeException("index", "No values in collection");
				}

				if (index < minimalBufferItems.Count)
				{
					minimalBufferItems[index] = value;
					this.StatusSorted = false;
					return;
				}
				else
				{
					// Writing past the compact list changes storage mode; the base indexer then
					// handles the write.
					this.SwitchToBase();
				}
			}

			// Reached in block mode or after a switch, so the value goes through the base indexer.
			base[index] = value;
		}
	}

	/// <summary>
	/// Adding blocks without confirming access order is valid
	/// <para>
	/// If the blocks can be added directly all checks are performed.
	/// If not, all blocks will be added value by value.
	/// </para>
	/// </summary>
	/// <param name="blocks">The blocks to add.</param>
	protected override void AddBlocks(DataBlock<T>[] blocks)
	{
		if (this.StatusIsMinimalBuilder)
		{
			this.SwitchToBase();
		}

		base.AddBlocks(blocks);
	}

	/// <summary>
	/// Get enumerator enumerating over all the values in the buffer.
	/// </summary>
	/// <returns>Enumerator enumerating over the values in the buffer.</returns>
	public override IEnumerator<T> GetEnumerator()
	{
		if (this.StatusIsMinimalBuilder)
		{
			return EnumerateMinimalValues();
		}

		return base.GetEnumerator();
	}

	private void SwitchToBase()
	{
		// The list is handed to the base before it is released; after this, StatusIsMinimalBuilder
		// is expected to read false so that every override delegates.
		this.SwitchFromMinimal(this.minimalBufferItems);
		this.minimalBufferItems = null;
	}

	/// <summary>
	/// The maximum number of strings.
	/// </summary>
	internal static int MaxNoOfStrings
	{
		get { return maxNoOfStrings; }
	}

	/// <summary>
	/// Sorts this buffer in ascending order.
	/// </summary>
	internal override bool Sort()
	{
		return Sort(Comparer<T>.Default);
	}

	/// <summary>
	/// Sorts this buffer using the provided comparer.
	/// <para>
	/// If the two elements in the comparison are T.null the comparison should return 0. Error free implementation will handle T.null without any special code.
	/// Refer to the base method in the class <see cref="Comparer{T}"/>.
	/// </para>
	/// </summary>
	/// <param name="comparer">The comparer to use to determine sorting order.</param>
	internal override bool Sort(IComparer<T> comparer)
	{
		// Sorting only works on the compact list; after a switch with the flag cleared, this
		// returns false instead of sorting blocks.
		if (this.StatusSorted)
		{
			return true;
		}

		if (minimalBufferItems == null)
		{
			return false;
		}

		if (minimalBufferItems.Count > 1)
		{
			// A single value is already in order, so the list sort is skipped.
			minimalBufferItems.Sort(comparer);
		}

		this.StatusSorted = true;
		return true;
	}

	/// <summary>
	/// A separate iterator method, because GetEnumerator must return either this or the base
	/// enumerator, and an iterator block cannot contain a plain return.
	/// </summary>
	private IEnumerator<T> EnumerateMinimalValues()
	{
		if (minimalBufferItems == null)
		{
			yield break;
		}

		foreach (T item in minimalBufferItems)
		{
			yield return item;
		}
	}

	/// <summary>
	/// Disposes the builder, releasing any resources.
	/// </summary>
	/// <remarks>
	/// Once a builder is being disposed it cannot be used further as all values are released and disposed, internal state is not maintained.
	/// </remarks>
	protected override void Dispose(bool disposing)
	{
		if (disposing && minimalBufferItems != null)
		{
			// Clearing first releases references held by the list before it is dropped.
			minimalBufferItems.Clear();
			minimalBufferItems = null;
		}

		base.Dispose(disposing);
	}

	#endregion methods
}
}
