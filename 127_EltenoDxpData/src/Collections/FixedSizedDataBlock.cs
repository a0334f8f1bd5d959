using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Data.Collections
{
	[DoNotUseOutsideAssembly]
	[Serializable]
	internal class FixedSizedDataBlock<T> : DataBlock<T>, ISerializable
	{

		#region Constructor(s)

		/// <summary>
		/// Constructor creating a datablock from an array and registers it in the global
		/// datablock storage
		/// </summary>
		internal FixedSizedDataBlock(T[] block, Int32 firstIndex)
		{
			// Pageability comes from the element type here; the other constructor takes it from
			// its caller.
			NonPageableBlock = !DataType.IsPageable(typeof(T));
			Init(block, DataType.SizeOfItems<T>(block), firstIndex, DataBlockStorage.Instance);
		}

		/// <summary>
		/// Constructor creating a datablock from an array and registers it in the global
		/// datablock storage
		/// </summary>
		internal FixedSizedDataBlock(T[] block, Int32 firstIndex, Boolean lowPriorityBlock, Boolean nonPageableBlock)
		{
			this.LowPriorityBlock = lowPriorityBlock;
			this.NonPageableBlock = nonPageableBlock;
			Init(block, DataType.SizeOfItems<T>(block), firstIndex, DataBlockStorage.Instance);
		}
		
		/// <summary>
		/// Constructor making a deep copy.
		/// </summary>
		/// <param name="dataBlock">the data block to make a copy of</param>
		internal FixedSizedDataBlock(FixedSizedDataBlock<T> dataBlock)
		{
			// Clone copies the array only; reference-type elements stay shared with the source
			// block.
			T[] dataBlockCopy = (T[])dataBlock.Block.Clone();
			this.LowPriorityBlock = dataBlock.LowPriorityBlock;
			this.NonPageableBlock = dataBlock.NonPageableBlock;
			Init(dataBlockCopy, dataBlock.ByteSize, dataBlock.FirstIndex, dataBlock.Storage);
			this.Writeable = dataBlock.Writeable;
			this.InstantiatedVersion = dataBlock.InstantiatedVersion;
			this.CompressedVersion = dataBlock.CompressedVersion;
		}

		/// <summary>
		/// This constructure is used if a serialized version failed with an exception. If this happens. 
		/// Data is usually lost, therefore all data entering this block will be lost instantly.
		/// </summary>
		protected internal FixedSizedDataBlock()
		{

		}

		/// <summary>
		/// datblock constructor required by ISerializable
		/// When deserializing a data block, it is added to the storage, but not inserted in the list of blocks. The blockstorage will perfom the serialization when all 
		/// deserialized blocks have jumped back inte the chain.
		/// </summary>
		protected FixedSizedDataBlock(SerializationInfo info, StreamingContext context)
		{
			this.CompressedVersion = 0;
			this.InstantiatedVersion = 0;
			T[] block = null;
			SerializationInfoEnumerator enumerator = info.GetEnumerator();
			while (enumerator.MoveNext())
			{
				switch (enumerator.Name)
				{
					case "Version":
						this.InstantiatedVersion = (Byte)enumerator.Value;
						break;
					case "CompressedVersion":
						this.CompressedVersion = (Byte)enumerator.Value;
						break;
					case "ByteSize":
						this.ByteSize = (Int32)enumerator.Value;
						break;
					case "FirstIndex":
						this.FirstIndex = (Int32)enumerator.Value;
						break;
					case "LastIndex":
						this.LastIndex = (Int32)enumerator.Value;
						break;
					case "BlockLength":
						this.Count = (Int32)enumerator.Value;
						break;
					case "LowPriority":
						this.LowPriorityBlock = (Boolean)enumerator.Value;
						break;
					case "NonPageable":
						this.NonPageableBlock = (bool)enumerator.Value;
						break;
					case "Block":
						block = (T[])enumerator.Value;
						break;
				}
			}

			// Blocks saved with versions 3 or 4 holding BinaryLargeObject get marked non-pageable
			// on load.
			if (InstantiatedVersion > 2 && InstantiatedVersion < 5)
			{
				// This is a workaround for the problem that some datapropertyview were created with wrong blocktype.
				if (!NonPageableBlock && typeof(T) == typeof(BinaryLargeObject))
					NonPageableBlock = true;
			}
			// Whatever version was read, the block counts as version 5 from now on.
			InstantiatedVersion = 5;

			if (CompressedVersion > 0)
			{
				// This was included after it was discovered that some blocks were getting a hash value in the compressed version 3.
				CompressedVersion = 2;
			}
			this.Writeable = false;
			this.WaitingForPageIn = false;
			this.CachedBlock = block;
			Storage = DataBlockStorage.Instance;
			// A block read without an array is not registered in storage and stays uninitialized.
			if (block != null)
			{
				Storage.Add(this, LowPriorityBlock, NonPageableBlock);
				HasBeenRegistred = true;
				Initialized = true;
			}
			IsDeserializedBlock = true;
		}


		#endregion


		internal override DataBlockType BlockType
		{
			get
			{
				return DataBlockType.FixedSizedDataBlock;
			}
		}

		internal override Boolean ContainsBlockArray
		{
			get
			{
				return true;
			}
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			lock (this)
			{
				info.AddValue("Version", this.InstantiatedVersion);
				info.AddValue("CompressedVersion", this.CompressedVersion);
				info.AddValue("ByteSize", this.ByteSize);
				info.AddValue("FirstIndex", this.FirstIndex);
				info.AddValue("LastIndex", this.LastIndex);
				info.AddValue("BlockLength", this.Count);
				info.AddValue("LowPriority", this.LowPriorityBlock);
				info.AddValue("NonPageable", this.NonPageableBlock);
				// The block's own Lock is taken around the array read so CachedBlock holds the
				// data while it is serialized.
				Lock();
				info.AddValue("Block", this.CachedBlock, typeof(T[]));
				Unlock();
			}
		}



		#region Block handling functions


		internal override DataBlock<T> DeepCopy(Boolean writable)
		{
			// Check if shared or not.
			if (!writable && this.Shared)
			{
				return (DataBlock<T>)Storage.ShareDataBlock(this);
			}
			else
			{
				//Create a new datablock
				return new FixedSizedDataBlock<T>(this) {Writeable = writable};
			}
		}

		internal override Boolean CanBeSetInMutableState()
		{
			return true;
		}

		internal override Boolean IsCompressedBlockType()
		{
			return false;
		}

		protected override DataBlock CreateWritableCopy()
		{
			return new FixedSizedDataBlock<T>(this) {Writeable = true};
		}

		protected override DataBlock CreateUnsharedCopy()
		{
			return new FixedSizedDataBlock<T>(this);
		}

		protected override void AddPayloadToHashValue(HashValueBuilder hashValueBuilder)
		{
			hashValueBuilder.AddArray(Block);
		}


		protected override bool IsPayloadEqual(DataBlock dataBlock)
		{
			// First fix locks, always lock objects in the same order.
			FixedSizedDataBlock<T> otherPeer = ((FixedSizedDataBlock<T>)dataBlock);

			lock (otherPeer)
			{
				if (otherPeer.Disposed)
				{
					return false;
				}
				else
				{
					otherPeer.Lock();
				}
			}
			
			T[] otherPeerBlock = (T[])otherPeer.Block;
			Lock();
			T[] thisBlock = this.CachedBlock;
			bool isEqual = true;
			IComparer<T> comparer = Comparer<T>.Default;
			// Only this block's Count is compared; the other block must hold at least that many
			// items.
			for (int i = 0; i < Count; i++)
			{
				if (comparer.Compare(otherPeerBlock[i], thisBlock[i]) != 0)
				{
					isEqual = false;
					break;
				}
			}
			otherPeer.Unlock();
			Unlock();
			return isEqual;
		}

		#endregion
	}
}
