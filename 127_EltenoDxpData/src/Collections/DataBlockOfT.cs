/*
 * Holds a typed array of values for a range of global indices, which a DataBlockStorage can page
 * out of memory and back in. Callers bracket access with Lock and Unlock. Lock raises LockCount
 * and, if the array is paged out, asks storage to page it in and waits. Storage reports results
 * through BlockWasPagedIn and BlockWasPagedOut, which set or clear the cached array. The indexer
 * and the Block property do this bracketing themselves, and the enumerator holds a lock for its
 * whole lifetime.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Data.Collections
{
    [DoNotUseOutsideAssembly]
	[Serializable]
	internal abstract class DataBlock<T> : DataBlock, IEnumerable<T>, IEnumerable
	{
	    /// <summary>
	    /// The in-memory array, or null while the block is paged out; slot 0 holds the element at
	    /// FirstIndex.
	    /// </summary>
	    private T[] cachedBlock;

        /// <summary>
        /// Makes this data block read only, as <see cref="DataBlock.AsReadOnly"/> does, keeping its
        /// element type.
        /// </summary>
        internal new DataBlock<T> AsReadOnly()
        {
            return (DataBlock<T>)base.AsReadOnly();
        }

        internal override bool BlockIsInMemory
        {
            // Read without taking the lock, so the answer can be stale as soon as it returns.
            get { return (cachedBlock != null); }
        }

        internal override Array Block
        {
            get
            {
                lock (this)
                {
                    Array localBlock = cachedBlock;
                    // When paged out, Lock pages the array in, and the reference is taken before
                    // Unlock. The caller keeps the array even if storage pages it out again
                    // afterwards.
                    if (cachedBlock == null)
                    {
                        Lock();
                        localBlock = cachedBlock;
                        Unlock();
                    }
                    return localBlock;
                }
            }
            [Protected]
            set
            {
                ExecuteAfterWait(this,
                    delegate
                        {
                            // Replacing the array changes the content, so the cached hash code is
                            // marked stale.
                            cachedBlock = (T[])value;
                            HashCodeValid = false;
                        });
            }
        }

        protected T[] CachedBlock
        {
            get { return cachedBlock; }
            set { cachedBlock = value; }
        }

        internal abstract DataBlock<T> DeepCopy(bool writable);

        internal virtual T Offset
        {
            get
            {
                return default(T);
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Runs once per closed type T, and because StaticContentWrapper is nested in the generic
        /// class, each T gets its own pair of flags. GetInterfaces includes inherited interfaces,
        /// so any T implementing IDisposable marks content as disposable.
        /// </summary>
        static DataBlock()
        {
            foreach (Type i in typeof(T).GetInterfaces())
            {
                if (i == typeof(IDisposable))
                {
                    StaticContentWrapper.DisposableContent = true;
                }
            }
            // Blocks of BinaryLargeObject are flagged as not sharable; Init copies this flag into
            // NonSharableBlock.
            if (typeof(T) == typeof(BinaryLargeObject))
            {
                StaticContentWrapper.SharableType = false;
            }
        }

        protected static class StaticContentWrapper
        {
            private static bool disposableContent = false;
            private static bool sharableType = true;
            public static bool DisposableContent
            {
                get { return disposableContent; }
                set { disposableContent = value; }
            }
            public static bool SharableType
            {
                get { return sharableType; }
                set { sharableType = value; }
            }
        }

        internal abstract bool IsCompressedBlockType();

        internal virtual T this[int index]
        {
            get
            {
                lock (this)
                {
                    if (cachedBlock == null)
                    {
                        Lock();
                        // Indices are global: with FirstIndex 100, this[105] reads array slot 5.
                        // The element is read before Unlock, so the array stays resident during
                        // the read.
                        T localValue = cachedBlock[index - FirstIndex];
                        Unlock();
                        return localValue;
                    }
                    return cachedBlock[index - FirstIndex];
                }
            }
            set
            {
                // Before Initialized is set, writes pass this check whatever Writeable holds;
                // afterwards only writable blocks accept them.
                if (!Writeable && Initialized)
                {
                    throw new InvalidOperationException("Attempt to changed the value of a read-only DataBlock");
                }
                ExecuteAfterWait(this,
                    delegate
                        {
                            // Both branches write the element and, when a storage link exists,
                            // flag its paging info dirty; the paged-out branch first locks so the
                            // array is resident for the write.
                            if (cachedBlock == null)
                            {
                                Lock();
                                cachedBlock[index - FirstIndex] = value;
                                if (DataStorageLinkItem != null)
                                {
                                    DataStorageLinkItem.PagingInfo.Dirty = true;
                                }
                                Unlock();
                            }
                            else
                            {
                                cachedBlock[index - FirstIndex] = value;
                                if (DataStorageLinkItem != null)
                                {
                                    DataStorageLinkItem.PagingInfo.Dirty = true;
                                }
                            }
                            HashCodeValid = false;
                        });
            }
        }

        internal override bool DisposableContent
        {
            get { return StaticContentWrapper.DisposableContent; }
        }

		public virtual IEnumerator<T> GetEnumerator()
		{
			return new BlockEnumerator(this);
		}

	    IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

        /// <summary>
        /// Default for blocks that are not compressed: a deep copy that keeps the current
        /// writability.
        /// </summary>
        internal virtual DataBlock<T> CreateNonCompressedBlock() { return DeepCopy(Writeable); }

        internal override Type PayloadType
        {
            get { return typeof(T); }
        }

        internal override void Lock()
        {
            lock(this)
            {
                ++LockCount;

                // The counter records only the zero-to-one transition, and Unlock records the
                // matching one-to-zero transition, so nested locks count once.
                if (LockCount == 1)
                {
                    DataBlockStoragePerformanceCounters.DataBlockStorage.BlockInMemoryLocked();
                }

                // A disposed block can still be locked while its array is resident; only a
                // paged-out disposed block throws.
                if (cachedBlock == null)
                {
                    if (Disposed)
                    {
                        throw new InvalidOperationException("Attempt to lock a disposed DataBlock");
                    }

                    // Queues the block for page-in. Callers index the cached array right after
                    // Lock, so on return it is expected to be set.
                    Storage.AddBlockToPageInListAndWait(this);
                }
            }
        }

        internal override void Unlock()
        {
            lock(this)
            {
                --LockCount;
                if (LockCount == 0)
                {
                    DataBlockStoragePerformanceCounters.DataBlockStorage.BlockInMemoryUnLocked();
                }
            }
        }

        internal override void BlockWasPagedOut()
        {
            lock (this)
            {
                cachedBlock = null;
            }
        }

        internal override void BlockWasPagedIn(Array block)
        {
            lock (this)
            {
                cachedBlock = (T[])block;
            }
        }

        protected void Init(Array block, int byteSize, int firstIndex, DataBlockStorage storage)
        {
            // Covers a whole array: firstIndex 100 with 50 elements gives lastIndex 149 and count
            // 50.
            Init(block, byteSize, firstIndex, firstIndex + block.Length - 1, block.Length, storage);
        }

        /// <summary>
        /// Storage is assigned before Block is set and before Storage.Add registers the block.
        /// Initialized is set last, which turns on the read-only check in the indexer setter.
        /// </summary>
        protected void Init(Array block, int byteSize, int firstIndex, int lastIndex, int count, DataBlockStorage storage)
        {
            Writeable = true;
            ByteSize = byteSize;
            Count = count;
            FirstIndex = firstIndex;
            LastIndex = lastIndex;
            Storage = storage;
            InstantiatedVersion = 5;
            Block = block;
            Storage.Add(this, LowPriorityBlock, NonPageableBlock);
            HasBeenRegistred = true;
            WaitingForPageIn = false;
            NonSharableBlock = (!StaticContentWrapper.SharableType);
            Initialized = true;
        }

        protected override void Dispose(bool disposing)
        {
            lock (this)
            {
                if (!Disposed)
                {
                    if (disposing)
                    {
                        // A block that is still locked is left undisposed: the method returns
                        // without setting Disposed or removing it from storage.
                        if (Locked)
                        {
                            return;
                        }
                        // The hash is refreshed while the array is still present, because the
                        // array is cleared next and the removal calls below pass GetHashCode().
                        if (Shared && !HashCodeValid)
                        {
                            GetHashCode();
                        }
                        cachedBlock = null;
                    }
                    else
                    {
                        // On the finalizer path the cached array is not cleared; the share count
                        // is dropped to zero instead.
                        DecreaseShareToZero();
                    }
                    Disposed = true;
                    if (HasBeenRegistred)
                    {
                        // Removal uses the call that matches how Init registered the block through
                        // Storage.Add with NonPageableBlock.
                        if (NonPageableBlock)
                        {
                            Storage.RemoveNonPageableBlock(this, GetHashCode());
                        }
                        else
                        {
                            Storage.RemoveBlock(this, GetHashCode());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enumerates the array reference taken at construction. It holds a lock on the block until
        /// disposed, so the data stays paged in.
        /// </summary>
        private class BlockEnumerator : IEnumerator<T>
        {
            private DataBlock<T> block;
            private readonly T[] blockData;
            private int index;
            private readonly int blockSize;
            private bool disposed;

            /// <summary>
            /// Constructor.
            /// </summary>
            public BlockEnumerator(DataBlock<T> block)
            {
                this.block = block;
                // Count, not the array length, bounds the loop, so a block created with a count
                // smaller than its array yields only Count elements.
                blockSize = block.Count;
                // Lock comes before reading Block, so the array is resident and Block returns it
                // without another page-in.
                this.block.Lock();
                blockData = (T[]) block.Block;
                this.index = -1;
            }

            /// <summary>
            /// Destructor.
            /// </summary>
            ~BlockEnumerator()
            {
                // If the enumerator is never disposed, the finalizer still releases its lock so
                // the block can be paged out.
                CorePerformanceCounters.DocumentModelFramework.FinalizerCalledData();
                this.Dispose(false);
            }

            object IEnumerator.Current
            {
                get { return this.Current; }
            }

            public T Current
            {
                get { return blockData[index]; }
            }

            public bool MoveNext()
            {
                return (++index < blockSize);
            }

            public void Reset()
            {
                throw new NotImplementedException();
            }

            public void Dispose()
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected void Dispose(bool disposing)
            {
                if (!disposed)
                {
                    // Clearing block makes a second Dispose, or the finalizer after Dispose, skip
                    // the Unlock.
                    if (block != null)
                    {
                        block.Unlock();
                        block = null;
                    }
                    disposed = true;
                }
            }
        }
	}
}
