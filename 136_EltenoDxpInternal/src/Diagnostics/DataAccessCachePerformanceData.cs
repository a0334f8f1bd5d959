/*
 * Tracks runtime statistics for the data access cache through six counter producers, none of which
 * exist until CreateCounters assigns them. GetCounterCreationData supplies the counter definitions
 * for an availability level, and the constructor hands the base class the definitions built for
 * AvailabilityLevel.Uninstall. The Register and Set methods update the producers, and the getters
 * read their raw values back. Until CreateCounters has run, the getters return 0 and the update
 * methods skip their counters. RegisterCacheRequest also keeps a hit rate over the latest 1000
 * requests, using a bit ring buffer guarded by lockObject.
 */
using System;
using System.Collections;

namespace Elteno.Dxp.Internal.Diagnostics
{
	/// <summary>
	/// Storage of performance counters related to the data access cache.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DataAccessCachePerformanceData : PerformanceObject
	{
		#region Constants

		private const string CurrentItemCountName = "Current # items in the the data access cache";
		private const string TotalRequestCountName = "Acc # requests";
		private const string TotalHitCountName = "# hits";
		private const string WeakTableLossesCountName = "# weak table losses";
		private const string GarbageCollectedItemsCountName = "Acc # GC items collected";
		private const string MovingHitRateName = "% cache hits in the last 1000 requests";

		#endregion

		#region Private Data Members

		private PerformanceCounterValueProducer currentItemCountProducer;
		private PerformanceCounterValueProducer totalRequestCountProducer;
		private PerformanceCounterValueProducer totalHitCountProducer;
		private PerformanceCounterValueProducer weakTableLossesCountProducer;
		private PerformanceCounterValueProducer garbageCollectedItemsCountProducer;
		private PerformanceCounterValueProducer movingHitRateProducer;
		/// <summary>
		/// This is a ring buffer that holds the hit or miss outcome of the most recent requests, up
		/// to 1000 of them. movingHitCount is the number of true bits in it, and movingHitIndex is
		/// the next slot to overwrite.
		/// </summary>
		private readonly BitArray movingHitArray = new BitArray(1000);
		private int movingHitCount = 0;
		private int movingHitIndex = 0;
		/// <summary>
		/// Counts requests registered while the request, item or rate producer was still null.
		/// Those requests update no other counter.
		/// </summary>
		private long missedRequestCount = 0;
		private readonly object lockObject = new object();

		#endregion

		#region Constructors

		/// <summary>
		/// Custom constructor for counters.
		/// </summary>
		/// <param name="categoryName">Performance Category Name to use.</param>
		[DoNotUseOutsideAssembly]
		internal DataAccessCachePerformanceData(string categoryName)
			: base(categoryName, GetCounterCreationData(AvailabilityLevel.Uninstall))
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the TotalRequestCount value.
		/// </summary>
		public long TotalRequestCount
		{
			get
			{
				// Each getter returns 0 until CreateCounters has assigned its producer.
				return (totalRequestCountProducer != null)
				       	? totalRequestCountProducer.RawValue
				       	: 0;
			}
		}


		/// <summary>
		/// Gets the TotalHitCount value.
		/// </summary>
		public long TotalHitCount
		{
			get
			{
				return (totalHitCountProducer != null)
				       	? totalHitCountProducer.RawValue
				       	: 0;
			}
		}

		/// <summary>
		/// Gets the WeakTableLossesCount value.
		/// </summary>
		public long WeakTableLossesCount
		{
			get
			{
				return (weakTableLossesCountProducer != null)
				       	? weakTableLossesCountProducer.RawValue
				       	: 0;
			}
		}

		/// <summary>
		/// Gets the GarbageCollectedItemsCount value.
		/// </summary>
		public long GarbageCollectedItemsCount
		{
			get
			{
				return (garbageCollectedItemsCountProducer != null)
				       	? garbageCollectedItemsCountProducer.RawValue
				       	: 0;
			}
		}

		/// <summary>
		/// Gets the CurrentItemCount value.
		/// </summary>
		public int CurrentItemCount
		{
			get
			{
				// The long raw value is narrowed to int here.
				return (currentItemCountProducer != null)
				       	? (int) currentItemCountProducer.RawValue
				       	: 0;
			}
		}

		/// <summary>
		/// Gets the MovingHitRate value.
		/// </summary>
		public int MovingHitRate
		{
			get
			{
				return (movingHitRateProducer != null) ? (int) movingHitRateProducer.RawValue : 0;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Registers performance statistics on each cache requests.
		/// Will NEVER throw exceptions back to the management client
		/// due to bug/backtrace logging failures.
		/// </summary>
		/// <param name="cacheHit"></param>
		public void RegisterCacheRequest(bool cacheHit)
		{
			// The lock keeps the ring buffer, movingHitCount and movingHitIndex consistent with
			// each other when several threads register requests at the same time.
			lock (lockObject)
			{
				if (totalRequestCountProducer != null &&
						currentItemCountProducer != null &&
							movingHitRateProducer != null)
				{
					totalRequestCountProducer.Increment();

					// Before the window is full, the rate is taken over every request so far, so
					// the denominator is the total request count, which already includes this
					// request.
					long movingHitDenominator = totalRequestCountProducer.RawValue;

					// After 1000 requests, the slot at movingHitIndex holds the oldest outcome.
					// Its hit is removed from the count before the slot is overwritten, and the
					// denominator stays capped at 1000. For example, on request 1001 the index has
					// wrapped to 0, so the outcome of request 1 is dropped.
					if (movingHitDenominator > movingHitArray.Length)
					{
						movingHitCount -= movingHitArray[movingHitIndex] ? 1:0;
						movingHitDenominator = movingHitArray.Length;
					}

					movingHitCount += cacheHit ? 1 : 0;
					movingHitArray[movingHitIndex] = cacheHit;
					// The rate is a truncated percentage. If 2 of 3 requests were hits, 100.0*2/3
					// is about 66.67, which is stored as 66.
					movingHitRateProducer.RawValue = (long) (100.0*movingHitCount/movingHitDenominator);
					movingHitIndex = (movingHitIndex + 1)%movingHitArray.Length;

					if (cacheHit)
					{
						totalHitCountProducer.Increment();
					}
					else
					{
						// Each miss raises the current item count by one. SetCurrentItemCount can
						// later overwrite the count with an absolute value.
						currentItemCountProducer.Increment();
					}
				}
				else
				{
					missedRequestCount++;
				}

			}
		}

		/// <summary>
		/// Registers the performance stats for lost weak tables.
		/// </summary>
		public void RegisterLostWeakTable()
		{
			if (weakTableLossesCountProducer != null)
			{
				weakTableLossesCountProducer.Increment();
			}
		}

		/// <summary>
		/// Collects each garbage collection event.
		/// </summary>
		/// <param name="count"></param>
		public void RegisterGarbageCollection(long count)
		{
			if (garbageCollectedItemsCountProducer != null)
			{
				garbageCollectedItemsCountProducer.IncrementBy(count);
			}
		}

		public void SetCurrentItemCount(long value)
		{
			if (currentItemCountProducer != null)
			{
				currentItemCountProducer.RawValue = value;
			}
		}

		#endregion

		#region GetCounterCreationData

		/// <summary>
		/// Returns a collection of CounterCreationData that are derived based on the availability level.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static CounterCreationDataCollectionWrapper GetCounterCreationData(AvailabilityLevel availability)
		{
			CounterCreationDataCollectionWrapper collection = new CounterCreationDataCollectionWrapper();
			// Availability levels are compared by their order, so every level at or above
			// DevelopmentOnly gets all six counters and the lower levels get an empty collection.
			if (availability >= AvailabilityLevel.DevelopmentOnly)
			{
				collection.Add(new EltenoCounterCreationData(CurrentItemCountName, EltenoPerformanceCounterType.Count));
				collection.Add(new EltenoCounterCreationData(TotalRequestCountName, EltenoPerformanceCounterType.Count));
				collection.Add(new EltenoCounterCreationData(TotalHitCountName, EltenoPerformanceCounterType.Count));
				collection.Add(new EltenoCounterCreationData(WeakTableLossesCountName, EltenoPerformanceCounterType.Count));
				collection.Add(new EltenoCounterCreationData(GarbageCollectedItemsCountName, EltenoPerformanceCounterType.Count));
				collection.Add(new EltenoCounterCreationData(MovingHitRateName, EltenoPerformanceCounterType.Count));
			}

			return collection;

		}

		[DoNotUseOutsideAssembly]
		internal void CreateCounters()
		{
			// The first producer is created without a category flag, and its CategoryExists result
			// is then passed on to the other five. That is why this call has to come first.
			currentItemCountProducer = CreatePerformanceCounter(CurrentItemCountName);
			CategoryExists = currentItemCountProducer.CategoryExists;

			totalRequestCountProducer = CreatePerformanceCounter(TotalRequestCountName, CategoryExists);
			totalHitCountProducer = CreatePerformanceCounter(TotalHitCountName, CategoryExists);
			weakTableLossesCountProducer = CreatePerformanceCounter(WeakTableLossesCountName, CategoryExists);
			garbageCollectedItemsCountProducer = CreatePerformanceCounter(GarbageCollectedItemsCountName, CategoryExists);
			movingHitRateProducer = CreatePerformanceCounter(MovingHitRateName, CategoryExists);
		}
		#endregion
	}
}
