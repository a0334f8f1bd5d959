using System;
using System.Collections.Generic;
using System.Threading;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Threading;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework;
using log4net;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.Collections
{
	[DoNotUseOutsideAssembly]
	sealed internal class DataCacheStorage
	{
		/// <summary>
		/// The instance is built when the type is first touched, so the removal thread starts and
		/// the cache registers with DataBlockStorage at that moment.
		/// </summary>
		private static readonly DataCacheStorage privateInstance = new DataCacheStorage();
		private static readonly ILog log = LogManager.GetLogger(typeof(DataCacheStorage));

		/// <summary>
		/// Gives access to statistics about the memory usage of the cache.
		/// </summary>
		sealed internal class DataCacheStorageStatistics
		{

			public static int TotalItemCount
			{
				get
				{
					return Instance.TotalItemCount;
				}
			}

			public static long TotalByteSize
			{
				get
				{
					return Instance.TotalByteSize;
				}
			}

			public static long SizeWithChildren
			{
				get
				{
					return Instance.SizeWithChildren;
				}
			}

			public static TimeSpan DefaultMaxAge
			{
				get
				{
					return Instance.DefaultMaxAge;
				}
				set
				{
					Instance.DefaultMaxAge = value;
				}
			}
		}

		/// <summary>
		/// Doubly linked ring with the list as sentinel; the most recently added or read item sits
		/// right after the head, so walking PreviousItem visits oldest first.
		/// </summary>
		private readonly DataStorageList objects;
		/// <summary>
		/// Starts at long.MaxValue, so nothing is evicted for size until UpdateMaxStorageSize
		/// lowers it.
		/// </summary>
		private long maxBytesInCache;

		private readonly object cacheLock = new object();

		private TimeSpan defaultMaxAge;

		private Thread oldObjectsRemovalThread;
		private CancellationTokenSource oldObjectsRemovalCancellationSource;
		private DateTime lastOldObjectsRemovalStart;
		private int oldObjectsRemovalRestartCount;
		private int oldObjectsRemovalCheckInterval;

		/// <summary>
		/// Restart counting window: exceptions more than one minute after the thread started reset
		/// the count instead of raising it.
		/// </summary>
		private readonly TimeSpan threadRestartMeasurementInterval = new TimeSpan(0, 1, 0);
		private const int MaxNoOfThreadRestarts = 2;

		private DataCacheStorage()
		{
			// Settings are read before the thread starts, because the thread sleeps for
			// oldObjectsRemovalCheckInterval right away.
			ReadConfigurationSettings();
			objects = new DataStorageList("objects");
			maxBytesInCache = long.MaxValue;
			StartOldObjectsRemovalThread();
			DataBlockStorage.Instance.RegisterDataCacheStorage(this);
		}

		/// <summary>
		/// Gets the instance of the DataCacheStorage
		/// </summary>
		internal static DataCacheStorage Instance { get { return privateInstance; } }
		/// <summary>
		/// Gets the byte size of the content in the cache
		/// </summary>
		internal long TotalByteSize
		{
            get
			{
				return objects.TotalByteSize;
			}
		}
		/// <summary>
		/// Gets the byte size of the content in the cache
		/// </summary>
		internal long SizeWithChildren
		{
			get
			{
				lock (cacheLock)
				{
					long size= 0;
					for (DataStorageLink node = objects.NextItem; !node.Equals(objects); node = node.NextItem)
					{
						DataCacheStorageLink cacheNode = (DataCacheStorageLink)node;
						size += cacheNode.SizeWithChildren;
					}
					return size;
				}
			}
		}

		/// <summary>
		/// Gets the number of items in the cache
		/// </summary>
		internal int TotalItemCount
		{
			get
			{
				return objects.Count;
			}
		}


		/// <summary>
		/// Gets or sets the max age that should be used when no explicit max age is provided
		/// </summary>
		internal TimeSpan DefaultMaxAge
		{
			get
			{
				return defaultMaxAge;
			}
			set
			{
				defaultMaxAge = value;
			}
		}

		/// <summary>
		/// Gets or sets the check interval used by the thread implicitly removing objects.
		/// </summary>
		internal int OldObjectsRemovalCheckInterval
		{
			get { return oldObjectsRemovalCheckInterval; }
			set { oldObjectsRemovalCheckInterval = value; }
		}


		/// <summary>
		/// Adds an object to the cache, a reference to the added item is returned in the link parameter, this
		/// reference should be stored at the calling side to be used when getting and removing items.
		/// </summary>
		internal DataCacheStorageLink AddObject(object key, object payload, object owningObject, int objectSize, int sizeWithChildren)
		{
			return AddObject(key, payload, owningObject, objectSize, sizeWithChildren, defaultMaxAge);
		}

		/// <summary>
		/// Adds an object to the cache, a reference to the added item is returned in the link parameter, this
		/// reference should be stored at the calling side to be used when getting and removing items.
		/// </summary>
		internal DataCacheStorageLink AddObject(object key, object payload, object owningObject, int objectSize, int sizeWithChildren, TimeSpan maxAge)
		{
			// Zero or negative sizes would let items pile up without ever pushing TotalByteSize
			// over the limit.
			if (objectSize <= 0 || sizeWithChildren <= 0)
				throw new ArgumentException("Attempt to store an object with size <= 0 in DataCacheStorage");
			if (sizeWithChildren < objectSize)
				throw new ArgumentException("Argument sizeWithChildren cannot be less than objectSize");

			DataCacheStorageLink link = null;
			bool mustCollect = false;
			lock (cacheLock)
			{
				// The link records sizeWithChildren as its byte size, so the list total counts
				// children plus 60 bytes of overhead per item.
				link = new DataCacheStorageLink(owningObject, payload, key, sizeWithChildren, maxAge);
				objects.AddToList(link);

				DataCachePerformanceCounters.DataCache.ItemAdded(link.SizeWithChildren);
				if (maxBytesInCache < TotalByteSize)
				{
					mustCollect = true;
				}
			}

			// Eviction runs outside cacheLock because removal takes each item's lock and then
			// cacheLock; taking them in the other order could deadlock against Get or Remove.
			if (mustCollect)
			{
				// Crossing the limit evicts the oldest items down to it; the limit itself stays.
				UpdateMaxStorageSize(maxBytesInCache);
			}

			return link;
		}

		/// <summary>
		/// Tries to get the payload of a link. If the value of the timestamp is true, the timestamp is updated as well.
		/// The link may be broken or the payload may have been implicitly removed. In this case the return value is false and the payload
		/// is set to null as well.
		/// </summary>
		internal bool Get(DataCacheStorageLink cacheItem, out object payload)
		{
			return Get(cacheItem, true, out payload);

		}

		/// <summary>
		/// Tries to get the payload of a link. The link may be broken or the payload
		/// may have been implicitly removed. In this case the return value is false and the payload
		/// is set to null as well.
		/// </summary>
		internal bool Get(DataCacheStorageLink cacheItem, bool updateTimeStamp, out object payload)
		{
			// The item lock is always taken before cacheLock, the same order as in Remove and
			// UpdateObject.
			lock (cacheItem)
			{
				if (cacheItem.IsRemoved)
				{
					payload = null;
						return false;
				}
				// A reading that refreshes the timestamp never expires the item here; only a
				// reading without refresh checks its age.
				if (updateTimeStamp)
				{
					cacheItem.UpdateTimeStamp();
				}
				else
				{
					if (cacheItem.IsOutaged())
					{
							Remove(cacheItem);
							payload = null;
							return false;
					}
				}

				lock (cacheLock)
				{
					// Moving to the front makes this item the last candidate for size eviction,
					// which walks from the back.
					cacheItem.List.MoveFirst(cacheItem);
				}
				payload = cacheItem.Payload;
				return true;
			}
		}

		/// <summary>
		/// Updates object, i.e. the sizes and payload are changed. Referring objects must handle this as well.
		/// </summary>
		/// <returns>
		/// true if the object was updated, false otherwise (due to removal).
		/// </returns>
		internal bool UpdateObject(DataCacheStorageLink cacheItem, object newPayload, int newObjectSize, int newSizeWithChildren)
		{
			lock (cacheItem)
			{
				if (cacheItem.IsRemoved)
				{
					return false;
				}

				// The counters drop the old size first and add the new one at the end, so the net
				// change equals the size difference.
				DataCachePerformanceCounters.DataCache.ItemRemoved((int)cacheItem.SizeWithChildren);

				lock (cacheLock)
				{
					// The list total grows by the change in ByteSize; adding OverheadSize back
					// cancels the overhead that ByteSize already includes. Example: old payload
					// 100, new 150, overhead 60: delta is 150 - 160 + 60 = 50.
					cacheItem.List.UpdateSize(newObjectSize - cacheItem.ByteSize + cacheItem.OverheadSize);
					IDisposableDataCacheValueType iddcvt = cacheItem.Payload as IDisposableDataCacheValueType;
					if (iddcvt != null)
						iddcvt.Dispose();
					cacheItem.Payload = newPayload;
					cacheItem.ByteSize = newObjectSize;
					cacheItem.SizeWithChildren = newSizeWithChildren;

					cacheItem.UpdateTimeStamp();
					DataCachePerformanceCounters.DataCache.ItemAdded((int)cacheItem.SizeWithChildren);
				}
				return true;
			}
		}

		/// <summary>
		/// Removes an item from the cache.
		/// </summary>
		internal void Remove(DataCacheStorageLink cacheItem, bool forceDisposePayloadOnRemoval = false)
		{
			lock (cacheItem)
			{
				// Multiple threads may end up here, so make sure only one of them actually removes the item.
				if (cacheItem.IsRemoved)
				{
					return;
				}

				// IsRemoved is set before the payload is disposed, so another thread holding the
				// item lock sees it as gone and does not touch the disposed payload.
				cacheItem.IsRemoved = true;
				// Only a forced removal disposes any IDisposable payload; otherwise only
				// IDisposableDataCacheValueType payloads are disposed.
				if (forceDisposePayloadOnRemoval)
				{
					IDisposable id = cacheItem.Payload as IDisposable;
					if (id != null)
						id.Dispose();
				}
				else
				{
					IDisposableDataCacheValueType id = cacheItem.Payload as IDisposableDataCacheValueType;
					if (id != null)
						id.Dispose();
				}
				cacheItem.Payload = null;

				DataCachePerformanceCounters.DataCache.ItemRemoved((int)cacheItem.SizeWithChildren);
				lock (cacheLock)
				{
					cacheItem.List.Remove(cacheItem);
					cacheItem.Dispose();
					
				}
			}
		}

		internal void UpdateMaxStorageSize(long maxBytesInStorage)
		{
			lock (cacheLock)
				maxBytesInCache = maxBytesInStorage;

			if (maxBytesInCache < TotalByteSize)
			{
				List<DataCacheStorageLink> itemList = new List<DataCacheStorageLink>();
				// Uses the new limit, not the old one. When the limit is zero or negative, the
				// loop below never stops early and every item is collected.
				long bytesToRemove = TotalByteSize - maxBytesInStorage;
				long bytesFound = 0;
				lock (cacheLock)
				{
					for (DataStorageLink node = objects.PreviousItem; !node.Equals(objects); node = node.PreviousItem)
					{
						if (bytesFound >= bytesToRemove && maxBytesInStorage > 0)
							break;
						if ( !node.Equals(objects) )
						{
							DataCacheStorageLink cacheNode = (DataCacheStorageLink)node;
							itemList.Add(cacheNode);
							bytesFound += cacheNode.SizeWithChildren;
						}
					}
				}
				// Items are gathered under cacheLock but removed after releasing it, because
				// removal locks each item first.
				ImplicitlyRemoveFromCache(itemList);
				DataBlockStorage.Instance.PerformGc(false);
			}
			// A size change also restarts the removal thread if it ended after repeated
			// exceptions, but not once the process exits: Mono then aborts the background threads,
			// and a thread started while it does crashes the runtime.
			if ((oldObjectsRemovalThread == null || !oldObjectsRemovalThread.IsAlive) && !Environment.HasShutdownStarted)
			{
				StartOldObjectsRemovalThread();
			}
		}
		
		private void ImplicitlyRemoveFromCache(List<DataCacheStorageLink> itemList)
		{
			var anItemWasRemoved = false;
			foreach (DataCacheStorageLink cacheItem in itemList)
			{
				lock (cacheItem)
				{
					if (!cacheItem.IsRemoved)
					{
						ImplicitlyRemoveFromStorage(cacheItem);
						anItemWasRemoved = true;
					}
				}
			}

			if (anItemWasRemoved)
			{
				DataCachePerformanceCounters.DataCache.BackgroundCleanupPerformed();
			}
		}

		private void ReadConfigurationSettings()
		{
			defaultMaxAge = Settings.Default.DataCacheStorage_MaxAgeForObjects;
			oldObjectsRemovalCheckInterval = Settings.Default.DataCacheStorage_OldObjectsRemovalCheckTimeout;
		}

		private void StartOldObjectsRemovalThread()
		{
			// Locks on the instance so that concurrent calls start at most one removal thread.
			lock (this)
			{
				if (oldObjectsRemovalThread != null && oldObjectsRemovalThread.IsAlive)
					return;

				oldObjectsRemovalThread = new Thread(RemoveOldObjects) { Priority = ThreadPriority.BelowNormal };
				oldObjectsRemovalCancellationSource = new CancellationTokenSource();
				BackgroundThread.SetupBackgroundThread("DataCacheStorage.OldObjectsRemovalThread", oldObjectsRemovalThread, ApartmentState.Unknown, false);
				oldObjectsRemovalThread.Start(oldObjectsRemovalCancellationSource.Token);
			}
		}

		private void RemoveOldObjects(object cancellationTokenObj)
		{
			// The thread will continuously check for items that can be removed due to the item 
			// being outdated or having had its owner removed.

			var cancellationToken = (CancellationToken)cancellationTokenObj;
			lastOldObjectsRemovalStart = DateTime.UtcNow;
			try
			{
				while (true)
				{
					if (cancellationToken.IsCancellationRequested)
						break;
					// Sleeps first, so the first check comes one interval after the thread starts.
					Thread.Sleep(oldObjectsRemovalCheckInterval);
					if (cancellationToken.IsCancellationRequested)
						break;
					DoRemoveOldObjects();
				}
			}
			catch (ThreadAbortException)
			{
				Thread.ResetAbort();
			}
			catch (Exception exception)
			{
				log?.Error("Unhandled exception in DataCache.RemoveOldObjects", exception);
				// An exception ends the loop either way; a restart only happens later through
				// UpdateMaxStorageSize. Rethrowing on the third quick failure within a minute lets
				// the exception leave the thread.
				if (DateTime.UtcNow.Subtract(lastOldObjectsRemovalStart) > threadRestartMeasurementInterval)
				{
					oldObjectsRemovalRestartCount = 0;
				}
				else
				{
					oldObjectsRemovalRestartCount++;
					if (oldObjectsRemovalRestartCount > MaxNoOfThreadRestarts)
					{
						throw;
					}
				}
			}
		}

		private void DoRemoveOldObjects()
		{
			// Perform removal
			List<DataCacheStorageLink> itemList = new List<DataCacheStorageLink>();
			lock (cacheLock)
			{
				for (DataStorageLink node = objects.PreviousItem; !node.Equals(objects); node = node.PreviousItem)
				{
					DataCacheStorageLink cacheNode = (DataCacheStorageLink)node;
					if (cacheNode.IsOutaged())
					{
						itemList.Add(cacheNode);
					}
					else
					{
						// A link made with a null owner, or whose owner has been collected, reads
						// as null here and is removed on the next pass.
						if (cacheNode.OwningObject == null)
						{
							itemList.Add(cacheNode);
						}
					}
				}
			}
			foreach (DataCacheStorageLink node in itemList)
			{
				ImplicitlyRemoveFromStorage(node);
			}

			if (itemList.Count > 0)
			{
				DataCachePerformanceCounters.DataCache.BackgroundCleanupPerformed();
			}
			itemList.Clear();
			itemList = null;

		}

		private void ImplicitlyRemoveFromStorage(DataCacheStorageLink cacheItem)
		{
			lock (cacheItem)
			{
				object key = cacheItem.Key;

				IDataCache dataCache = cacheItem.OwningObject as IDataCache;
				if (dataCache != null)
				{
					object cacheScopedLock = dataCache.SyncRoot;
					// If the owning cache is busy, the item stays in place and is tried again on a
					// later pass instead of blocking this thread.
					if (!Monitor.TryEnter(cacheScopedLock))
						return;
					try
					{
						dataCache.ObjectWasRemovedFromCache(key);
					}
					finally
					{
						Monitor.Exit(cacheScopedLock);
					}
				}
				// Remove takes the item lock again; Monitor locks are re-entrant, so this does not
				// block.
				Remove(cacheItem);
			}
		}
	}
}
