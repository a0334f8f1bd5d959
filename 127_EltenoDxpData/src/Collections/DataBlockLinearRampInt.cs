using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Data.Collections
{
	/// <summary>
	/// Class used for holding a block of integers where the integers has a constant step
	/// between each integer.
	/// </summary>
	[DoNotUseOutsideAssembly]
	[Serializable]
	internal class DataBlockLinearRampInt : DataBlock<int>, ISerializable
	{
		private int startValue;
		private int step;

		internal DataBlockLinearRampInt(int startValue, int step, int count, int firstIndex)
		{
			this.startValue = startValue;
			this.step = step;
			// Only the start and the step are held, so the size is that of two ints, whatever the
			// count.
			ByteSize = 2 * DataType.SizeOf(startValue);
			Count = count;
			FirstIndex = firstIndex;
			// A count of 0 gives LastIndex = FirstIndex - 1, so every index read throws.
			LastIndex = firstIndex + count - 1;
			Storage = DataBlockStorage.Instance;
			InstantiatedVersion = 5;
			CompressedVersion = 2;
			Writeable = false;
			NonPageableBlock = true; // No sense in paging out, since block does not hold data
			Storage.Add(this, false, NonPageableBlock);
			HasBeenRegistred = true;
			WaitingForPageIn = false;
			Initialized = true;
		}

		internal DataBlockLinearRampInt(DataBlockLinearRampInt dataBlock)
		{
			startValue = dataBlock.startValue;
			step = dataBlock.step;
			ByteSize = dataBlock.ByteSize;
			Count = dataBlock.Count;
			FirstIndex = dataBlock.FirstIndex;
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

		private DataBlockLinearRampInt(SerializationInfo info, StreamingContext context)
		{
			SerializationInfoEnumerator enumerator = info.GetEnumerator();
			while (enumerator.MoveNext())
			{
				switch (enumerator.Name)
				{
					case "Version":
						InstantiatedVersion = (byte)enumerator.Value; break;
					case "CompressedVersion":
						CompressedVersion = (byte)enumerator.Value; break;
					case "ByteSize":
						ByteSize = (int)enumerator.Value; break;
					case "FirstIndex":
						FirstIndex = (int)enumerator.Value; break;
					case "LastIndex":
						LastIndex = (int)enumerator.Value; break;
					case "BlockLength":
						Count = (int)enumerator.Value; break;
					case "LowPriority":
						LowPriorityBlock = (bool)enumerator.Value; break;
					case "NonPageable":
						NonPageableBlock = (bool)enumerator.Value; break;
					case "StartValue":
						startValue = (int)enumerator.Value; break;
					case "Step":
						step = (int)enumerator.Value; break;
				}
			}

			// Now everything is converted to the late format, so
			InstantiatedVersion = 5;
			// Both versions are forced to the current format, whatever the stream held.
			CompressedVersion = 2;

			Writeable = false;
			WaitingForPageIn = false;

			// Always use the global storage
			Storage = DataBlockStorage.Instance;

			// Deserialized ramps always register with the global storage and are read-only.
			Storage.Add(this, LowPriorityBlock, NonPageableBlock);
			HasBeenRegistred = true;
			Initialized = true;
			IsDeserializedBlock = true;
		}

		/// <summary>
		/// The Block type
		/// </summary>
		internal override DataBlockType BlockType
		{
			get { return DataBlockType.DataBlockLinearRampInt; }
		}

		internal override bool ContainsBlockArray
		{
			get { return false; }
		}

		/// <summary>
		/// The underlying Block array. This block holds no array, so null is returned
		/// and setting it is not supported.
		/// </summary>
		internal override Array Block
		{
			get { return null; }
			set { throw new NotSupportedException("Cannot set a Block-array for a constant DataBlock"); }
		}

		internal override bool BlockIsInMemory
		{
			get { return true; }
		}

		/// <summary>
		/// Start value property
		/// </summary>
		internal int StartValue
		{
			get { return startValue; }
		}

		/// <summary>
		/// Step property
		/// </summary>
		internal int Step
		{
			get { return step; }
		}

		/// <summary>
		/// Value accessor. The value is computed from the start value and the step.
		/// Writing is not supported.
		/// </summary>
		internal override int this[int index]
		{
			get {
				// The bounds are checked explicitly because there is no array to raise an
				// out-of-range error.
				if (index < FirstIndex || index > LastIndex)
					throw new ArgumentException("Attempt to read outside a block");
				// Example: start 10, step 3, FirstIndex 100 gives 16 at index 102. Large steps or
				// counts overflow and wrap silently.
				return startValue + step * (index - FirstIndex);
			}
			set { throw new NotSupportedException("Illegal to write to a constant DataBlock"); }
		}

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
				info.AddValue("StartValue", startValue);
				info.AddValue("Step", step);
			}
		}

		public override IEnumerator<int> GetEnumerator()
		{
			return new BlockEnumerator(this);
		}

		/// <summary>
		/// Returns a deep copy of the current data block.
		/// </summary>
		/// <param name="writable">Wether the returned block should be writeable or not</param>
		/// <returns>A deep copy of the block</returns>
		internal override DataBlock<int> DeepCopy(bool writable)
		{
			// If the block is writeable, we actually need to create a non-compressed block with
			// each and every value
			if (writable)
			{
				// A ramp cannot be written, so a writable copy must expand every value into a
				// plain int array.
				return CreateNonCompressedBlock(true);
			}
			else 
			{
				// If the original block is not shared, tighten so we actually return a new block
				if (Shared)
				{
					// A read-only copy of a shared ramp comes from storage. An unshared ramp gets
					// a fresh registered copy.
					DataBlock<int> sharedBlock = (DataBlock<int>)Storage.ShareDataBlock(this);
					return sharedBlock;
				}
				else
				{
					return new DataBlockLinearRampInt(this);
				}
			}
		}

		internal override DataBlock<int> CreateNonCompressedBlock()
		{
			// The expanded block is always read-only here, since a ramp itself is never writable.
			return CreateNonCompressedBlock(false);
		}

		internal override bool CanBeSetInMutableState()
		{
			// Values are computed, so the block cannot be made mutable in place.
			return false;
		}

		internal override bool IsCompressedBlockType()
		{
			return true;
		}

		/// <summary>
		/// Locks the block in memory. Does not guarantee that this block is present any other time.
		/// </summary>
		internal override void Lock()
		{
		}

		/// <summary>
		/// Unlocks the block and let the block be paged by the storage. Since it is not possible to
		/// guarantee that the block stay in memory, this method does nothing.
		/// </summary>
		internal override void Unlock()
		{
		}

		protected override DataBlock CreateWritableCopy()
		{
			return CreateNonCompressedBlock(true);
		}

		protected override DataBlock CreateUnsharedCopy()
		{
			return new DataBlockLinearRampInt(this);
		}

		/// <summary>
		/// Add a number of uniquely identfying bytes to the hash code object. This method will be called
		/// once for each hash code object that needs to be calculated.
		/// Items added to the object must be uniquely defining this object (that is different values should result
		/// in different hashcodes). The items are not required to use the same order each time they are called.
		/// </summary>
		/// <param name="hashValueBuilder">The hash object to update</param>
		protected override void AddPayloadToHashValue(HashValueBuilder hashValueBuilder)
		{
			hashValueBuilder.Add(startValue);
			hashValueBuilder.Add(step);
		}

		protected override bool IsPayloadEqual(DataBlock dataBlock)
		{
			DataBlockLinearRampInt otherBlock = (DataBlockLinearRampInt)dataBlock;
			// Start and step define the payload. Count and indexes are not compared here.
			return otherBlock.StartValue == startValue && otherBlock.Step == step;
		}

		//
		// Helper methods
		//

		private DataBlock<int> CreateNonCompressedBlock(bool writeable)
		{
			int[] newBlock = new int[Count];
			for (int i = 0; i < newBlock.Length; i++)
			{
				// The expanded array is indexed from 0, so this matches the indexer's offset from
				// FirstIndex.
				newBlock[i] = startValue + step * i;
			}

			DataBlock<int> nonCompressedBlock = new FixedSizedDataBlock<int>(newBlock, FirstIndex);
			if (!writeable)
				nonCompressedBlock = (DataBlock<int>)nonCompressedBlock.AsReadOnly();

			return nonCompressedBlock;
		}

		private class BlockEnumerator : IEnumerator<int>
		{
			private int currentValue;
			private int index;
			private readonly int blockSize;
			private readonly int step;


			public BlockEnumerator(DataBlockLinearRampInt block)
			{
				step = block.step;
				// The value starts one step back, so the first MoveNext yields startValue.
				// Example: start 5, step 2 gives 5, 7, 9.
				currentValue = block.startValue - block.step;
				blockSize = block.Count;
				index = -1;
			}

			object IEnumerator.Current
			{
				get { return Current; }
			}

			public int Current
			{
				get { return currentValue; }
			}

			public bool MoveNext()
			{
				// An empty ramp returns false on the first call and Current stays one step before
				// the start.
				if (++index < blockSize)
				{
					currentValue += step;
					return true;
				}
				return false;
			}

			public void Reset()
			{
				throw new NotSupportedException();
			}

			bool disposed = false;

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			protected void Dispose(bool disposing)
			{
				if (!disposed)
				{
					disposed = true;
				}
			}
		}
	}
}
