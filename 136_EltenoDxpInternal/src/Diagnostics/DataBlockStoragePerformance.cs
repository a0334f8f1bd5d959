/*
 * Tracks block paging and cache-size statistics as performance counters. GetCounterCreationData
 * lists the counter definitions to register for an availability level, CreateCounters binds a
 * value producer to each counter name, and the public methods adjust those producers as blocks are
 * added, move between memory and disk, get locked or are removed. Every update method goes through
 * a null check, so calls made before CreateCounters do nothing. The in-memory, on-disk and total
 * figures stay consistent only if callers report each block transition exactly once, with the same
 * size on both sides of a pair.
 */
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Internal.Diagnostics
{
	internal class DataBlockStoragePerformance : PerformanceObject
	{
		#region Constants (16)

		private const string MemoryHealthStatusDesc = "Indicates the web player memory health status, also related to block paging.";
		private const string BlocksPagedOutPerSecond = "# blocks paged out/sec";
		private const string BlocksPagedInPerSecond = "# blocks paged in/sec";
		private const string BytesPagedOutPerSecond = "# bytes paged out/sec";
		private const string BytesPagedInPerSecond = "# bytes paged in/sec";
		private const string BytesInMemory = "# bytes in memory";
		private const string BytesOnDisk = "# bytes on disk";
		private const string BytesTotal = "# bytes total";
		private const string BlocksInMemory = "# blocks in memory";
		private const string BlocksOnDisk = "# blocks on disk";
		private const string BlocksLockedInMemory = "# blocks locked in memory";
		private const string BlocksTotal = "# blocks total";
		private const string MaxCacheSizeMb = "max cache size in MB";
		private const string NumberOfCacheTrimmings = "# calls to TrimCache";
		private const string MbInCacheTrimmings = "latest # MB paged out";
		/// <summary>
		/// Equals 1,048,576 bytes; the MB counters divide byte values by this with integer
		/// division, so any remainder below one MiB is dropped.
		/// </summary>
		private const long Mb = 1024 * 1024;

		#endregion

		#region Fields (15)

		/// <summary>
		/// Every producer stays null until CreateCounters assigns it, which is why each update
		/// method checks for null before using one.
		/// </summary>
		private PerformanceCounterValueProducer memoryHealthStatus;
		private PerformanceCounterValueProducer blocksPagedOutPerSecond;
		private PerformanceCounterValueProducer blocksPagedInPerSecond;
		private PerformanceCounterValueProducer bytesPagedOutPerSecond;
		private PerformanceCounterValueProducer bytesPagedInPerSecond;
		private PerformanceCounterValueProducer bytesInMemory;
		private PerformanceCounterValueProducer bytesOnDisk;
		private PerformanceCounterValueProducer bytesTotal;
		private PerformanceCounterValueProducer blocksInMemory;
		private PerformanceCounterValueProducer blocksOnDisk;
		private PerformanceCounterValueProducer blocksLockedInMemory;
		private PerformanceCounterValueProducer blocksTotal;
		private PerformanceCounterValueProducer maxCacheSizeMb;
		private PerformanceCounterValueProducer numberOfCacheTrimmings;
		private PerformanceCounterValueProducer mBInCacheTrimmings;

		#endregion

		#region Constructors (2)

		/// <summary>
		/// Registers the definitions for AvailabilityLevel.All with the base object; the producers
		/// themselves are only bound later, in CreateCounters.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal DataBlockStoragePerformance(string categoryName) : base(categoryName, GetCounterCreationData(AvailabilityLevel.All))
		{
		}

		[DoNotUseOutsideAssembly]
		internal static CounterCreationDataCollectionWrapper GetCounterCreationData(AvailabilityLevel availability)
		{
			CounterCreationDataCollectionWrapper countersToInstall = new CounterCreationDataCollectionWrapper();

			// Each check uses >=, so any level at or above a threshold includes that group; a
			// level below both thresholds yields an empty collection.
			if (availability >= AvailabilityLevel.WebPlayer)
			{
				countersToInstall.Add(new EltenoCounterCreationData("Web Player memory health status", MemoryHealthStatusDesc, EltenoPerformanceCounterType.Count));
			}

			if (availability >= AvailabilityLevel.All)
			{
				countersToInstall.Add(new EltenoCounterCreationData(BlocksPagedOutPerSecond, EltenoPerformanceCounterType.RatePerSecond));
				countersToInstall.Add(new EltenoCounterCreationData(BlocksPagedInPerSecond, EltenoPerformanceCounterType.RatePerSecond));
				countersToInstall.Add(new EltenoCounterCreationData(BytesPagedOutPerSecond, EltenoPerformanceCounterType.RatePerSecond));
				countersToInstall.Add(new EltenoCounterCreationData(BytesPagedInPerSecond, EltenoPerformanceCounterType.RatePerSecond));
				countersToInstall.Add(new EltenoCounterCreationData(BytesInMemory, "# in memory bytes occupied by data cache blocks", EltenoPerformanceCounterType.Count));
				countersToInstall.Add(new EltenoCounterCreationData(BytesOnDisk, "# paged out bytes occupied by data cache blocks", EltenoPerformanceCounterType.Count));
				countersToInstall.Add(new EltenoCounterCreationData(BytesTotal, "Acc # bytes (in memory and on disk) occupied by data cache blocks", EltenoPerformanceCounterType.Count));
				countersToInstall.Add(new EltenoCounterCreationData(BlocksInMemory, EltenoPerformanceCounterType.Count));
				countersToInstall.Add(new EltenoCounterCreationData(BlocksOnDisk, "# data cache blocks that are paged out.", EltenoPerformanceCounterType.Count));
				countersToInstall.Add(new EltenoCounterCreationData(BlocksLockedInMemory, "# data cache blocks that are locked in memory", EltenoPerformanceCounterType.Count));
				countersToInstall.Add(new EltenoCounterCreationData(BlocksTotal, "Acc # (in memory and on disk) of data cache blocks", EltenoPerformanceCounterType.Count));
				countersToInstall.Add(new EltenoCounterCreationData(MaxCacheSizeMb, "The calculated maximum cache size in bytes", EltenoPerformanceCounterType.Count));
				countersToInstall.Add(new EltenoCounterCreationData(NumberOfCacheTrimmings, "Acc # attempts to reduce the cache size", EltenoPerformanceCounterType.Count));
				countersToInstall.Add(new EltenoCounterCreationData(MbInCacheTrimmings, "# MB paged out during latest call to TrimCache", EltenoPerformanceCounterType.Count));
			}

			return countersToInstall;
		}

		#endregion

		#region Methods (11)

		[DoNotUseOutsideAssembly]
		// ReSharper disable InconsistentNaming
		internal void CreateCounters()
		{
			// The first producer is created without a CategoryExists argument, and the
			// CategoryExists it reports is stored and passed to every later call, so this line
			// must stay first.
			blocksPagedOutPerSecond = CreatePerformanceCounter(BlocksPagedOutPerSecond);
			CategoryExists = blocksPagedOutPerSecond.CategoryExists;

			// The health-status producer is bound regardless of the availability level that was
			// installed.
			memoryHealthStatus = CreatePerformanceCounter("Web Player memory health status", CategoryExists);
			blocksPagedInPerSecond = CreatePerformanceCounter(BlocksPagedInPerSecond, CategoryExists);
			bytesPagedOutPerSecond = CreatePerformanceCounter(BytesPagedOutPerSecond, CategoryExists);
			bytesPagedInPerSecond = CreatePerformanceCounter(BytesPagedInPerSecond, CategoryExists);
			bytesInMemory = CreatePerformanceCounter(BytesInMemory, CategoryExists);
			bytesOnDisk = CreatePerformanceCounter(BytesOnDisk, CategoryExists);
			bytesTotal = CreatePerformanceCounter(BytesTotal, CategoryExists);
			blocksInMemory = CreatePerformanceCounter(BlocksInMemory, CategoryExists);
			blocksOnDisk = CreatePerformanceCounter(BlocksOnDisk, CategoryExists);
			blocksLockedInMemory = CreatePerformanceCounter(BlocksLockedInMemory, CategoryExists);
			blocksTotal = CreatePerformanceCounter(BlocksTotal, CategoryExists);
			maxCacheSizeMb = CreatePerformanceCounter(MaxCacheSizeMb, CategoryExists);
			numberOfCacheTrimmings = CreatePerformanceCounter(NumberOfCacheTrimmings, CategoryExists);
			mBInCacheTrimmings = CreatePerformanceCounter(MbInCacheTrimmings, CategoryExists);
		}

		public void SetMemoryHealthStatus(HealthStatus.Status level)
		{
			if (memoryHealthStatus != null)
			{
				// The enum is cast to int, so the counter shows the numeric value of the status
				// member.
				memoryHealthStatus.RawValue = (int) level;
			}
		}

		/// <summary>
		/// Moves one block from the memory figures to the disk figures and bumps the paged-out
		/// rates. For example, paging out a 4096-byte block lowers bytesInMemory by 4096, raises
		/// bytesOnDisk by 4096 and leaves the totals unchanged.
		/// </summary>
		public void BlockWasPagedOut(int blockSizeInBytes)
		{
			blocksPagedOutPerSecond?.Increment();
			bytesPagedOutPerSecond?.IncrementBy(blockSizeInBytes);
			blocksInMemory?.Decrement();
			blocksOnDisk?.Increment();
			bytesInMemory?.DecrementBy(blockSizeInBytes);
			bytesOnDisk?.IncrementBy(blockSizeInBytes);
		}

		/// <summary>
		/// Exact inverse of BlockWasPagedOut for the memory and disk figures; calling both with the
		/// same size restores them, while the two rate counters each grow.
		/// </summary>
		public void BlockWasPagedIn(int blockSizeInBytes)
		{
			blocksPagedInPerSecond?.Increment();
			bytesPagedInPerSecond?.IncrementBy(blockSizeInBytes);
			blocksInMemory?.Increment();
			blocksOnDisk?.Decrement();
			bytesInMemory?.IncrementBy(blockSizeInBytes);
			bytesOnDisk?.DecrementBy(blockSizeInBytes);
		}

		/// <summary>
		/// For a block discarded while resident: the in-memory and total figures fall together, so
		/// removing a 2048-byte block lowers both bytesInMemory and bytesTotal by 2048.
		/// </summary>
		public void BlockInMemoryRemoved(int blockSizeInBytes)
		{
			blocksInMemory?.Decrement();
			blocksTotal?.Decrement();
			bytesInMemory?.DecrementBy(blockSizeInBytes);
			bytesTotal?.DecrementBy(blockSizeInBytes);
		}

		/// <summary>
		/// Counterpart of BlockInMemoryRemoved; new blocks are counted as resident, and the disk
		/// figures only change through paging or BlockOnDiskRemoved.
		/// </summary>
		public void BlockInMemoryAdded(int blockSizeInBytes)
		{
			blocksInMemory?.Increment();
			blocksTotal?.Increment();
			bytesInMemory?.IncrementBy(blockSizeInBytes);
			bytesTotal?.IncrementBy(blockSizeInBytes);
		}

		/// <summary>
		/// For a block discarded while paged out: only the disk and total figures change, which
		/// keeps the total equal to memory plus disk.
		/// </summary>
		public void BlockOnDiskRemoved(int blockSizeInBytes)
		{
			blocksOnDisk?.Decrement();
			blocksTotal?.Decrement();
			bytesOnDisk?.DecrementBy(blockSizeInBytes);
			bytesTotal?.DecrementBy(blockSizeInBytes);
		}

		/// <summary>
		/// The locked count is independent of blocksInMemory and is balanced only when each lock is
		/// matched by one BlockInMemoryUnLocked call.
		/// </summary>
		public void BlockInMemoryLocked()
		{
			blocksLockedInMemory?.Increment();
		}

		public void BlockInMemoryUnLocked()
		{
			blocksLockedInMemory?.Decrement();
		}

		public void MaxCacheSizeUpdated(long newValue)
		{
			if (maxCacheSizeMb != null)
			{
				// Example: 1,572,864 bytes becomes 1, and any value below 1,048,576 shows as 0.
				maxCacheSizeMb.RawValue = newValue / Mb;
			}
		}

		public void CacheWasTrimmed(long bytesPagedOut)
		{
			// The trim count grows by one on every call, even when nothing was paged out.
			numberOfCacheTrimmings?.Increment();
			if (mBInCacheTrimmings != null)
			{
				// Overwritten on every call rather than accumulated, so it reflects only the
				// latest trim; for example, 3,500,000 bytes shows as 3.
				mBInCacheTrimmings.RawValue = bytesPagedOut / Mb;
			}
		}
		// ReSharper restore InconsistentNaming

		#endregion
	}
}
