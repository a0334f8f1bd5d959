using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Data.Collections {
	/// <summary>
	/// DataBlock used for stepwise constant dataTables in memory (no compression, no PagingIn/PagingOut)
	/// and nonPagable. A stepwiseConstant table contains a constant value over its range.
	/// A block containing a compressed stepwise constant range contains 2 arrays, one
	/// with switching points and one with the value between the switching points.
	/// </summary>
	[Serializable, DoNotUseOutsideAssembly]
	internal class DataBlockStepwiseConstant<T> : DataBlock<T>, ISerializable {
		/// <summary>
		/// indexes[i] is the first global row where values[i] applies; the arrays have equal length
		/// and indexes rise from FirstIndex. Rows 10..19 as indexes {10,15}, values {a,b} give a
		/// for 10..14 and b for 15..19.
		/// </summary>
		int[] indexes;
		T[] values;

		internal DataBlockStepwiseConstant(int[] indexes, T[] values, int count) : base() {
			if (indexes.Length != values.Length) {
				throw new ArgumentException("Attempt to create DataBlockStepwiseConstant with different sizes of indexes and values arrays");
			}
			this.indexes = indexes;
			this.values = values;
			Count = count;
			ByteSize = DataType.SizeOfItems<int>(indexes) + DataType.SizeOfItems<T>(values);
			// indexes[0] must exist, so an empty indexes array fails here.
			FirstIndex = indexes[0];
			LastIndex = FirstIndex + count - 1;
			Storage = DataBlockStorage.Instance;
			InstantiatedVersion = 5;
			Writeable = false;
			NonPageableBlock = true;
			// The block lives only in memory, so it is registered as non-pageable.
			Storage.Add(this, false, NonPageableBlock);
			HasBeenRegistred = true;
			WaitingForPageIn = false;
			Initialized = true;
		}

		// Creates a deep copy of a existing DataBlockConstantTable
		internal DataBlockStepwiseConstant(DataBlockStepwiseConstant<T> dataBlock) {
			// deep copy
			indexes = (int[])dataBlock.indexes.Clone();
			values = (T[])dataBlock.values.Clone();
			ByteSize = dataBlock.ByteSize;
			Count = dataBlock.Count;
			FirstIndex = dataBlock.FirstIndex;
			LastIndex = dataBlock.LastIndex;
			Storage = dataBlock.Storage;
			InstantiatedVersion = 5;
			CompressedVersion = dataBlock.CompressedVersion;
			this.Writeable = dataBlock.Writeable;
			this.NonPageableBlock = dataBlock.NonPageableBlock;
			Storage.Add(this, false, NonPageableBlock);
			HasBeenRegistred = true;
			WaitingForPageIn = false;
			Initialized = true;
		}

		DataBlockStepwiseConstant(SerializationInfo info, StreamingContext context) {
			SerializationInfoEnumerator enu = info.GetEnumerator();
			while (enu.MoveNext()) {
				switch (enu.Name) {
					case "Version":
						this.InstantiatedVersion = (byte)enu.Value;
						break;
					case "CompressedVersion":
						this.CompressedVersion = (byte)enu.Value;
						break;
					case "ByteSize":
						this.ByteSize = (int)enu.Value;
						break;
					case "FirstIndex":
						this.FirstIndex = (int)enu.Value;
						break;
					case "LastIndex":
						this.LastIndex = (int)enu.Value;
						break;
					case "BlockLength":
						this.Count = (int)enu.Value;
						break;
					case "LowPriority":
						this.LowPriorityBlock = (bool)enu.Value;
						break;
					case "NonPageable":
						this.NonPageableBlock = (bool)enu.Value;
						break;
					case "Indexes":
						this.indexes = (int[])enu.Value;
						break;
					case "Values":
						this.values = (T[])enu.Value;
						break;
				}
			}
			InstantiatedVersion = 5;
			CompressedVersion = 2;
			this.Writeable = false;
			this.WaitingForPageIn = false;
			this.Storage = DataBlockStorage.Instance;
			Storage.Add(this, this.LowPriorityBlock, this.NonPageableBlock);
			HasBeenRegistred = true;
			Initialized = true;
			this.IsDeserializedBlock = true;
		}


		internal override DataBlockType BlockType {
			get {
				return DataBlockType.DataBlockStepwiseConstant;
			}
		}


		internal override bool ContainsBlockArray {
			get {
				return false;
			}
		}


		internal override Array Block {
			get {
				return null;
			}

			set {
				throw new NotSupportedException("Cannot set a Block-array for a constant DataBlock");
			}
		}

		internal override bool BlockIsInMemory {
			get {
				return true;
			}
		}

		internal int[] Indexes {
			get {
				return indexes;
			}
		}

		internal T[] Values {
			get {
				return values;
			}
		}



		internal override T this[int index] {
			get {
				// An index outside FirstIndex..LastIndex yields -1, which makes the array access
				// throw.
				int valueIndex = FindValueIndex(index);
				return values[valueIndex];
			}

			set {
				throw new NotSupportedException("Illegal to write to a constant DataBlock");
			}
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			lock (this) {
				info.AddValue("Version", InstantiatedVersion);
				info.AddValue("CompressedVersion", CompressedVersion);
				info.AddValue("ByteSize", ByteSize);
				info.AddValue("FirstIndex", FirstIndex);
				info.AddValue("LastIndex", LastIndex);
				info.AddValue("BlockLength", Count);
				info.AddValue("LowPriority", LowPriorityBlock);
				info.AddValue("NonPageable", NonPageableBlock);
				info.AddValue("Indexes", indexes);
				info.AddValue("Values", values);
			}
		}

		// BlockEnumerator used between calls to dispose, ignore all Lock() UnLock() calls 
		// since they will never result in pageIn/PageOut calls
		class BlockEnumerator : IEnumerator<T>, IDisposable {
			readonly DataBlockStepwiseConstant<T> block;
			readonly int[] indexes;
			readonly T[] values;
			int index;                            // global Index (not adjusted for firstItem)
			int nextLocalIndexChange;             
			readonly int lastIndex;               // global lastIndex
			int localIndex;                       // local localIndex 
			readonly int localIndexLast;          // last local localIndex in table 
			bool disposed = false;
			T currentValue;

			public BlockEnumerator(DataBlockStepwiseConstant<T> block) {
				this.block = block;
				this.indexes = block.indexes;
				this.values = block.values;
				this.index = block.FirstIndex - 1;
				this.lastIndex = block.LastIndex;
				this.localIndex = 0;
				this.localIndexLast = indexes.Length - 1;
				// With one run, the change point is set past LastIndex so no switch ever happens.
				nextLocalIndexChange = (indexes.Length > 1) ? indexes[1] : (block.LastIndex + 1);
				currentValue = values[localIndex];
			}

			object System.Collections.IEnumerator.Current {
				get { return Current; }
			}

			public T Current {
				get {
					return currentValue;
				}
			}

			public bool MoveNext() {
				if (++index <= lastIndex) {
					// Each step moves at most one run, so the indexes are expected to be strictly
					// increasing.
					if (index == nextLocalIndexChange) {
						localIndex++;
						currentValue = values[localIndex];
						nextLocalIndexChange = (localIndex < localIndexLast) ? indexes[localIndex + 1] : (block.LastIndex + 1);
					}
					return true;
				}
				return false;
			}

			public void Reset() {
				throw new NotImplementedException();
			}

			public void Dispose() {
				this.Dispose(true);
				GC.SuppressFinalize(this);
			}

			protected void Dispose(bool disposing) {
				if (disposing && !disposed) {
					disposed = true;
				}
			}
		}

		public override IEnumerator<T> GetEnumerator() {
			return new BlockEnumerator(this);
		}








		// clones this DataBlockStepwiseConstant
		internal override DataBlock<T> DeepCopy(bool writable) {
			// Writable copies become plain arrays, since this type cannot be written.
			if (writable) {
				return CreateNonCompressedBlock(true);
			}
			if (Shared) {
				return (DataBlock<T>)Storage.ShareDataBlock(this);
			}
			return new DataBlockStepwiseConstant<T>(this);
		}


		internal override DataBlock<T> CreateNonCompressedBlock() {
			return CreateNonCompressedBlock(false);
		}

		internal override bool CanBeSetInMutableState() {
			return false;
		}

		internal override bool IsCompressedBlockType() {
			return true;
		}

		internal override void Lock() {
		}

		internal override void Unlock() {
		}



		internal int FindValueIndex(int index) {
			if (index < FirstIndex || index > LastIndex)
				return -1;

			int startRange = 0;     
			int endRange = indexes.Length - 1;
			int midpoint = 0;
			// Rows at or past the last change point belong to the last run, which also covers a
			// single-run block.
			if (indexes[endRange] <= index)
				return endRange;

			endRange--;

			// The loop keeps indexes[startRange] <= index and narrows until at most two candidates
			// remain, settled by the final comparison.
			while ((endRange - startRange) > 1) {  
				midpoint = (startRange + endRange) / 2;         
				if (index < indexes[midpoint]) {                  
					endRange = midpoint - 1;
				} else {
					startRange = midpoint;
				}
			}
			if (index < indexes[endRange])
				return startRange;
			else 
				return endRange;
		}












		// Creates a copy of this block with Writeable = true
		// This method is called while this dataBlock is in a PagedOut or PagedIn state
		// HasBeenRegistred variable intentionally do not set in HashedDataBlock
		// since it's dependent on the registration in the storage and will be set by
		// the storage when this instance is registered
		protected override DataBlock CreateWritableCopy() {
			return CreateNonCompressedBlock(true);
		}


		// Creates a copy of this block, intended to be used whle in the paged in state
		// HasBeenRegistred variable intentionally do not set in HashedDataBlock
		// since it's dependent on the registration in the storage and will be set by
		// the storage when this instance is registered
		protected override DataBlock CreateUnsharedCopy() {
			return new DataBlockStepwiseConstant<T>(this);   // deep copy
		}


		protected override void AddPayloadToHashValue(HashValueBuilder hashValueBuilder) {
			// Values and indexes are both hashed, so equal rows split into different runs hash
			// differently.
			hashValueBuilder.AddArray(values);
			hashValueBuilder.AddArray(indexes);
		}


		protected override bool IsPayloadEqual(DataBlock dataBlock) {
			DataBlockStepwiseConstant<T> block = (DataBlockStepwiseConstant<T>)dataBlock;
			T[] otherValues = block.Values;
			int[] otherIndexes = block.Indexes;
			// Equal value counts imply equal index counts by the constructor rule, so the loop can
			// index both arrays.
			bool areEqual = (otherValues.Length == values.Length); // need the same number of blocks ...
			if (!areEqual)
				return false;

			// check if the chunks and the indexes are the same
			IComparer<T> defaultComparer = Comparer<T>.Default;
			for (int i = 0; i < indexes.Length; i++) {
				if (defaultComparer.Compare(otherValues[i], values[i]) != 0 || otherIndexes[i] != indexes[i]) {
					areEqual = false;
					break;
				}
			}
			return areEqual;
		}


		DataBlock<T> CreateNonCompressedBlock(bool writeable) {
			T[] values = new T[Count];
			int i = 0;
			// Enumerating expands each run into one slot per row, filling exactly Count slots.
			foreach (T value in this) {
				values[i++] = value;
			}
			DataBlock<T> newBlock;
			// Types without a fixed size need the variable-sized block, which is given the byte
			// size of the values.
			if (DataType.HasFixedSize(typeof(T))) {
				newBlock = (new FixedSizedDataBlock<T>(values, FirstIndex));
			} else {
				newBlock = (new VariableSizedDataBlock<T>(values, FirstIndex, DataType.SizeOfItems(values)));
			}
			if (!writeable)
				newBlock = newBlock.AsReadOnly();
			return newBlock;
		}
	}
}
