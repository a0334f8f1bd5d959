/*
 * Exposes performance counters for data cache activity under the category "Elteno Data Cache". The
 * static holder owns a single DataCachePerformance instance. InstallCounters rebuilds the category
 * on Windows, and CreateCounters then binds the four producers that the update methods use to
 * record cache instances, items, bytes and background cleanups. Until that binding happens, every
 * update does nothing, because each producer is accessed through a null-conditional call.
 */
namespace Elteno.Dxp.Internal.Diagnostics
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;

	internal static class DataCachePerformanceCounters
	{
		#region Constants (1)

		private const string CategoryDesc = "Runtime statistics on the data cache functionality in Elteno.";

		#endregion

		#region Fields

		/// <summary>
		/// Created when the static class is initialized; all callers share this one instance
		/// through DataCache.
		/// </summary>
		private static readonly DataCachePerformance dataCachePerformance = new DataCachePerformance("Elteno Data Cache");

		#endregion

		#region Properties (1)

		internal static DataCachePerformance DataCache
		{
			get {
				return dataCachePerformance;
			}
		}

		#endregion

		#region Methods (2)
		internal static Dictionary<string, CounterCreationDataCollectionWrapper> InstallCounters(AvailabilityLevel availability)
		{
			Dictionary<string, CounterCreationDataCollectionWrapper> installedCounters = new Dictionary<string, CounterCreationDataCollectionWrapper>();
			// On any other OS nothing is deleted or created, and an empty dictionary is returned.
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				// The existing category is deleted first so a reinstall never keeps stale
				// counters; with Uninstall availability this removes the category and stops there.
				PerformanceCounterUtils.DeleteCategory("Elteno Data Cache");

				if (availability == AvailabilityLevel.Uninstall)
				{
					return installedCounters;
				}

				CounterCreationDataCollectionWrapper counterCreationDataCollection = DataCachePerformance.GetCounterCreationData(availability);

				PerformanceCounterUtils.CreateCountersToInstall("Elteno Data Cache", CategoryDesc, counterCreationDataCollection);
				// The dictionary maps a category name to the definitions created for it, so here
				// it holds at most one entry.
				installedCounters.Add("Elteno Data Cache", counterCreationDataCollection);
			}

			return installedCounters;
		}

		internal static void CreateCounters()
		{
			// Binds the producers of the shared instance; until this runs, its update methods
			// change nothing.
			DataCache.CreateCounters();
		}
		#endregion
	}

	internal class DataCachePerformance : PerformanceObject
	{
		#region Constants (4)

		private const string NumberOfCaches = "# DataCache instances";
		private const string BytesInCaches = "# DataCache bytes";
		private const string ItemsInCaches = "# DataCache items";
		private const string NumberOfBackgroundCleanups = "# DataCache background cleanups";

		#endregion

		#region Fields (4)

		private PerformanceCounterValueProducer numberOfCaches;
		private PerformanceCounterValueProducer bytesInCaches;
		private PerformanceCounterValueProducer itemsInCaches;
		private PerformanceCounterValueProducer numberOfBackgroundCleanups;

		#endregion

		#region Constructors (2)

		[DoNotUseOutsideAssembly]
		internal DataCachePerformance(string categoryName)
			: base(categoryName, GetCounterCreationData(AvailabilityLevel.Uninstall))
		{
		}

		[DoNotUseOutsideAssembly]
		internal static CounterCreationDataCollectionWrapper GetCounterCreationData(AvailabilityLevel availability)
		{
			CounterCreationDataCollectionWrapper countersToInstall = new CounterCreationDataCollectionWrapper();

			// Any level below All yields an empty collection.
			if (availability >= AvailabilityLevel.All)
			{
				countersToInstall.Add(new EltenoCounterCreationData(NumberOfCaches, EltenoPerformanceCounterType.Count));
				countersToInstall.Add(new EltenoCounterCreationData(BytesInCaches, EltenoPerformanceCounterType.Count));
				countersToInstall.Add(new EltenoCounterCreationData(ItemsInCaches, EltenoPerformanceCounterType.Count));
				countersToInstall.Add(new EltenoCounterCreationData(NumberOfBackgroundCleanups, EltenoPerformanceCounterType.Count));
			}

			return countersToInstall;
		}
		#endregion

		#region Methods (6)
		[DoNotUseOutsideAssembly]
		internal void CreateCounters()
		{
			// The first producer is created without a CategoryExists argument, and its reported
			// value is passed to the others, so this call must come first.
			numberOfCaches = CreatePerformanceCounter(NumberOfCaches);
			CategoryExists = numberOfCaches.CategoryExists;
			bytesInCaches = CreatePerformanceCounter(BytesInCaches, CategoryExists);
			itemsInCaches = CreatePerformanceCounter(ItemsInCaches, CategoryExists);
			numberOfBackgroundCleanups = CreatePerformanceCounter(NumberOfBackgroundCleanups, CategoryExists);
		}

		/// <summary>
		/// The instance count is balanced only when each creation is matched by one
		/// CacheInstanceWasRemoved call.
		/// </summary>
		public void CacheInstanceWasCreated()
		{
			numberOfCaches?.Increment();
		}

		public void CacheInstanceWasRemoved()
		{
			numberOfCaches?.Decrement();
		}

		/// <summary>
		/// ItemAdded and ItemRemoved must be called with the same size for an item; adding a
		/// 300-byte item and later removing it returns both the item and byte counters to their
		/// prior values.
		/// </summary>
		public void ItemAdded(int byteSize)
		{
			itemsInCaches?.Increment();
			bytesInCaches?.IncrementBy(byteSize);
		}
		public void ItemRemoved(int byteSize)
		{
			itemsInCaches?.Decrement();
			bytesInCaches?.DecrementBy(byteSize);
		}
		/// <summary>
		/// This count only grows.
		/// </summary>
		public void BackgroundCleanupPerformed()
		{
			numberOfBackgroundCleanups?.Increment();
		}
		#endregion
	}
}
