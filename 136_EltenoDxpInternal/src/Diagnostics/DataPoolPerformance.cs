/*
 * Publishes four data-pool count counters in a performance category. GetCounterCreationData lists
 * their definitions, CreateCounters binds a value producer to each one, and the public methods
 * raise or lower those values. Until CreateCounters has run, every producer field is null, so each
 * update method does nothing because of its null-conditional call.
 */
#nullable disable
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Internal.Diagnostics
{
    internal class DataPoolPerformance: PerformanceObject
    {
        const string CachedContext = "# DP cached contexts";
        const string ProducerItems = "# DP producer items";
        const string SharingRoutinesCacheHits = "# DP Sharing Routines Cache Hits";
        const string UserSpecificDataLoadingCount = "# DP operations loading user specific data";

        const EltenoPerformanceCounterType Count = EltenoPerformanceCounterType.Count;

        PerformanceCounterValueProducer cachedContexts;
        PerformanceCounterValueProducer producerItems;
        PerformanceCounterValueProducer sharingRoutinesCacheHits;
        PerformanceCounterValueProducer userSpecificDataLoadingCount;

		/// <summary>
		/// The constructor always asks GetCounterCreationData for the full AvailabilityLevel.All
		/// set, so the base class receives all four definitions.
		/// </summary>
		[DoNotUseOutsideAssembly]
        public DataPoolPerformance(string categoryName) : base(categoryName, GetCounterCreationData(AvailabilityLevel.All))
        {
        }

		[DoNotUseOutsideAssembly]
		internal static CounterCreationDataCollectionWrapper GetCounterCreationData(AvailabilityLevel availability)
		{
			// Definitions are added only at AvailabilityLevel.All, so any lower level returns an
			// empty collection.
			var collection = new CounterCreationDataCollectionWrapper();
			if (availability >= AvailabilityLevel.All)
			{
				collection.Add(new EltenoCounterCreationData(CachedContext, "The number of frozen contexts", Count));
				collection.Add(new EltenoCounterCreationData(ProducerItems, "The number of shared column producer items", Count));
				collection.Add(new EltenoCounterCreationData(SharingRoutinesCacheHits, Count));
				collection.Add(new EltenoCounterCreationData(UserSpecificDataLoadingCount, Count));
			}

			return collection;
		}

		[DoNotUseOutsideAssembly]
		internal void CreateCounters()
		{
			// The first counter is created without a flag. Its CategoryExists result is stored and
			// passed to the other three, so all four follow that single category check.
			cachedContexts = CreatePerformanceCounter(CachedContext);
			CategoryExists = cachedContexts.CategoryExists;
			producerItems = CreatePerformanceCounter(ProducerItems, CategoryExists);
			sharingRoutinesCacheHits = CreatePerformanceCounter(SharingRoutinesCacheHits, CategoryExists);
			userSpecificDataLoadingCount = CreatePerformanceCounter(UserSpecificDataLoadingCount, CategoryExists);
		}

		public void IncrementUserSpecificDataLoadingCount()
        {
                userSpecificDataLoadingCount?.Increment();
        }

        public void IncrementSharingRoutinesCacheHits()
        {
            sharingRoutinesCacheHits?.Increment();
        }

        /// <summary>
        /// IncrementCachedContexts and DecrementCachedContexts work as a pair, as do the
        /// producer-item methods below. An unmatched call leaves the count off by one.
        /// </summary>
        public void IncrementCachedContexts()
        {
            cachedContexts?.Increment();
        }

        public void DecrementCachedContexts()
        {
            cachedContexts?.Decrement();
        }

        public void IncrementProducerItems()
        {
            producerItems?.Increment();
        }

        public void DecrementProducerItems()
        {
            producerItems?.Decrement();
        }
    }
}
